using UnityEngine;
using Xunit;

// Open doors, pick locks, disarm traps.
public class DoorTrapTests : GameTest
{
    static DoorController Door(string name, int difficulty)
    {
        return GameScene.Place<DoorController>(name, Tracker.ST.player.transform.position + Vector3.right, d =>
        {
            d.lockDifficulty = difficulty;
            d.doorBase.locked = true;
            d.thisDoor.Add(d.GetComponent<SpriteRenderer>());
        });
    }

    [Fact]
    public void ClickingALockedDoorOpensTheLockPanelAndAPickOpensTheDoor()
    {
        Assert.True(GameScene.StartNewGame());
        DoorController door = Door("CellDoor", -1);
        EngineLoop.RunFrames(1);
        // The pointer is on the door.
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(door.transform.position);
        door.OnMouseDown();
        DisarmController panel = ST.uiController.disarmController;
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal("Locked", panel.titleText.text);
        Assert.Same(door, panel.doorController);
        Assert.Equal(0f, Time.timeScale);
        // Closed by its button, the panel leaves the door locked; opened again, the pick button.
        panel.closeButton.onClick.Invoke();
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        door.OnMouseDown();
        Assert.False(door.doorBase.open);
        panel.pickLockButton.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => !panel.gameObject.activeSelf, 200));
        Assert.True(door.doorBase.open);
        Assert.False(door.doorBase.locked);
        Assert.Equal(LayerMask.NameToLayer("Holding"), door.gameObject.layer);
        Assert.Equal(1f, Time.timeScale);
    }

    // A click on the door with the pointer on it; the panel's timer runs a frame.
    static DisarmController ClickDoor(DoorController door)
    {
        EngineInput.mousePosition = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(door.transform.position);
        door.OnMouseDown();
        EngineLoop.RunFrames(1);
        return Tracker.ST.uiController.disarmController;
    }

    static void PickLock(DisarmController panel)
    {
        panel.pickLockButton.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => !panel.gameObject.activeSelf, 200));
    }

    [Fact]
    public void AFailedPickMakesTheLockThirtyHarderForThirtySecondsOfPlay()
    {
        Assert.True(GameScene.StartNewGame());
        DayNightController clock = ST.dayNightController;
        clock.playTime = 600;
        EntityStats hero = ST.partyController.allCharacterStats[0];
        int skill = (int)Parser.GetSkillLvl(hero, hero.skillsHolder.mySkills, "Disarm");
        // The party picked a lock it never failed: the panel's timer showed no countdown.
        DoorController store = Door("StoreDoor", skill - 1);
        EngineLoop.RunFrames(1);
        PickLock(ClickDoor(store));
        clock.playTime = 600;
        // An easy lock (the lowest roll opens it) that the party failed to pick 5 s ago.
        DoorController door = Door("CellDoor", skill - 1);
        door.doorBase.unlockTimeLog = 595;
        EngineLoop.RunFrames(1);
        DisarmController panel = ClickDoor(door);
        Assert.InRange(door.doorBase.unlockCounter, 24.9f, 25f);
        PickLock(panel);
        Assert.True(door.doorBase.locked);
        Assert.Equal(30f, door.doorBase.unlockCounter);
        Assert.InRange(door.doorBase.unlockTimeLog, 601f, 601.1f);
        // 12 s on, the panel's timer shows 18 of the 30 s left; the panel lists each button once.
        clock.playTime += 12;
        ClickDoor(door);
        Assert.InRange(panel.unlockTimer.thisSlider.value, 0.59f, 0.6f);
        Assert.Equal(ST.uiJoystickController.objectsList.Count, new System.Collections.Generic.HashSet<GameObject>(ST.uiJoystickController.objectsList).Count);
        // Once 30 s have passed, the lock is back to its own difficulty.
        clock.playTime += 18;
        EngineLoop.RunFrames(1);
        Assert.Equal(0f, door.doorBase.unlockCounter);
        PickLock(panel);
        Assert.True(door.doorBase.open);
    }

    // The panel's other buttons: the key opens its door (the key is used up), the pickaxe breaks
    // through rubble, disarm makes a seen trap safe (the lowest roll does it); a carried stash's
    // own pick and disarm buttons.
    [Fact]
    public void TheKeyPickaxeAndDisarmButtonsDoTheirWork()
    {
        Assert.True(GameScene.StartNewGame());
        Placeholders.Item("Prefabs/Items/Special/cell_key_1-1", new ItemBase { prefabName = "cell_key_1-1", m_ItemType = ItemBase.ItemType.Special, identifiedName = "Cell Key", numberInStack = 1 });
        Placeholders.Item("Prefabs/Items/Special/pickaxe_1-1", new ItemBase { prefabName = "pickaxe_1-1", m_ItemType = ItemBase.ItemType.Special, identifiedName = "Pickaxe", numberInStack = 1 });
        GF.AddWeakItem("Special/cell_key_1-1");
        GF.AddWeakItem("Special/pickaxe_1-1");
        DoorController door = Door("CellDoor", 100);
        door.doorBase.keyName = "Cell Key";
        DoorController rubble = GameScene.Place<DoorController>("Rubble", ST.player.transform.position + Vector3.left, d => d.doorBase.requiresPickAxe = true);
        TrapController trap = GameScene.PlaceTrap("Trap", ST.player.transform.position + Vector3.up, t =>
        {
            t.difficulty = -50;
            t.triggerController.secretLink.thisSecret.found = true;
        });
        EngineLoop.RunFrames(1);
        // With the key at hand, the controller's highlight waits on the key's button.
        DisarmController panel = ClickDoor(door);
        Assert.Same(panel.unlockButton.gameObject, ST.buttonHighlighter.myTarget);
        panel.unlockButton.onClick.Invoke();
        Assert.True(door.doorBase.open);
        Assert.DoesNotContain(ST.partyController.inventoryItems, i => i.prefabName == "cell_key_1-1");
        ClickDoor(rubble).pickAxeButton.onClick.Invoke();
        Assert.True(rubble.doorBase.open);
        trap.OnMouseDown();
        Assert.Equal("TRAP!", panel.titleText.text);
        panel.disarmButton.onClick.Invoke();
        Assert.True(trap.disabled);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        // A strongbox carried in the inventory, locked and trapped (its trap part seen): picked
        // there, it shows its own pick and disarm buttons; they open its lock and make its trap
        // safe.
        Placeholders.Item("Prefabs/Items/Chest/strongbox_1-1", new ItemBase { prefabName = "strongbox_1-1", m_ItemType = ItemBase.ItemType.Chest, identifiedName = "Strongbox", chest = true })
            .AddComponent<StashController>();
        GF.AddWeakItem("Chest/strongbox_1-1");
        int slot = ST.partyController.inventoryItems.FindIndex(i => i.prefabName == "strongbox_1-1");
        StashController box = ST.partyController.inventoryHolder.GetChild(slot).GetComponent<StashController>();
        box.trapController = GameScene.PlaceTrap("BoxTrap", new Vector3(100, 100, 0), t => t.triggerController.secretLink.thisSecret.found = true);
        box.trapController.transform.parent.SetParent(box.transform);
        box.stashBase.locked = box.stashBase.trapped = box.stashBase.trapSeen = true;
        box.stashBase.lockDifficulty = box.stashBase.trapDifficulty = -100;
        ST.uiController.ToggleInventory();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ST.uiController.ItemInvSlot[slot]);
        ST.uiController.FetchInventoryItemStats();
        Press(panel.uiPickLockButton.gameObject);
        Assert.False(box.stashBase.locked);
        Assert.False(panel.uiPickLockButton.gameObject.activeSelf);
        Press(panel.uiDisarmButton.gameObject);
        Assert.True(box.trapController.disabled);
        Assert.False(box.stashBase.trapped);
    }

    // A locked strongbox with no trap, picked in the inventory, opens and hides its pick button.
    [Fact]
    public void ALockedStrongboxWithoutATrapOpensWhenPickedInTheInventory()
    {
        Assert.True(GameScene.StartNewGame());
        Placeholders.Item("Prefabs/Items/Chest/strongbox_1-1", new ItemBase { prefabName = "strongbox_1-1", m_ItemType = ItemBase.ItemType.Chest, identifiedName = "Strongbox", chest = true })
            .AddComponent<StashController>();
        GF.AddWeakItem("Chest/strongbox_1-1");
        int slot = ST.partyController.inventoryItems.FindIndex(i => i.prefabName == "strongbox_1-1");
        StashController box = ST.partyController.inventoryHolder.GetChild(slot).GetComponent<StashController>();
        box.stashBase.locked = true;
        box.stashBase.lockDifficulty = -100;
        ST.uiController.ToggleInventory();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ST.uiController.ItemInvSlot[slot]);
        ST.uiController.FetchInventoryItemStats();
        DisarmController panel = ST.uiController.disarmController;
        Press(panel.uiPickLockButton.gameObject);
        Assert.False(box.stashBase.locked);
        Assert.False(panel.uiPickLockButton.gameObject.activeSelf);
    }

    [Fact]
    public void AClickOpensAnUnlockedDoorAndASecondClosesItBringingBackWhatItHid()
    {
        Assert.True(GameScene.StartNewGame());
        GameObject shadow = new GameObject("DoorShadow");
        GameObject frame = new GameObject("DoorFrame");
        DoorController door = GameScene.Place<DoorController>("Door", ST.player.transform.position + Vector3.right, d =>
        {
            d.thisDoor.Add(d.GetComponent<SpriteRenderer>());
            d.disableOnOpen = shadow;
            d.disableTheseOnOpen.Add(frame);
        });
        EngineLoop.RunFrames(1);
        ClickDoor(door);
        Assert.True(door.doorBase.open);
        Assert.Equal(LayerMask.NameToLayer("Holding"), door.gameObject.layer);
        Assert.False(shadow.activeSelf || frame.activeSelf);
        ClickDoor(door);
        Assert.False(door.doorBase.open);
        Assert.Equal(LayerMask.NameToLayer("Gates"), door.gameObject.layer);
        Assert.True(shadow.activeSelf && frame.activeSelf);
    }

    [Fact]
    public void ASteppedOnTrapHurtsUnlessTheSaveMeetsItsDifficultyAndAnUnseenTrapCostsTen()
    {
        Assert.True(GameScene.StartNewGame());
        EntityStats hero = ST.partyController.allCharacterStats[0];
        // The save's roll: the trap's first draw from the seeded generator.
        Random.InitState(7);
        int roll = Random.Range(1, 21);
        var cases = new[]
        {
            // A seen trap whose difficulty the save just meets: no harm.
            (TrapController.SaveType.Reflex, hero.reflex, true, 0, false, 0),
            // Unseen, the same save falls 10 short of a difficulty 9 lower.
            (TrapController.SaveType.Reflex, hero.reflex, false, -9, false, 2),
            (TrapController.SaveType.Will, hero.willpower, true, 1, false, 2),
            // A save against a half-damage trap halves it.
            (TrapController.SaveType.Fear, hero.resistFear, true, 0, true, 1),
        };
        foreach (var (save, stat, seen, offset, half, damage) in cases)
        {
            TrapController trap = GameScene.PlaceTrap("Trap" + save + offset, ST.player.transform.position, t =>
            {
                t.m_SaveType = save;
                t.difficulty = (int)stat + roll + offset;
                t.dmgMin = t.dmgMax = 2;
                t.numberToDamage = 1;
                t.damageInOrder = true;
                t.halfDamageOnSave = half;
                t.triggerController.secretLink.thisSecret.found = seen;
            });
            float hp = hero.hitPoints;
            Random.InitState(7);
            trap.triggerController.TriggerInitiate();
            Assert.Equal(damage, hp - hero.hitPoints);
            Assert.True(trap.disabled);
            Assert.False(trap.transform.parent.gameObject.activeSelf);
        }
    }

    [Fact]
    public void ATrapsSaveRollIsADTwentyThatCanComeUpTwenty()
    {
        Assert.True(GameScene.StartNewGame());
        EntityStats hero = ST.partyController.allCharacterStats[0];
        // Seen traps that only a roll of 20 (or of 21) would save against, stepped on 60 times each.
        Random.InitState(20);
        int[] saved = new int[2];
        for (int i = 0; i < 120; i++)
        {
            int need = 20 + i % 2;
            TrapController trap = GameScene.PlaceTrap("Trap" + i, ST.player.transform.position, t =>
            {
                t.m_SaveType = TrapController.SaveType.Reflex;
                t.difficulty = (int)hero.reflex + need;
                t.dmgMin = t.dmgMax = 1;
                t.numberToDamage = 1;
                t.damageInOrder = true;
                t.triggerController.secretLink.thisSecret.found = true;
            });
            float hp = hero.hitPoints = hero.totalHitPoints = 50;
            trap.triggerController.TriggerInitiate();
            saved[need - 20] += hero.hitPoints == hp ? 1 : 0;
        }
        Assert.InRange(saved[0], 1, 10);
        Assert.Equal(0, saved[1]);
    }
}
