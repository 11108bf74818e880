// The start's part for battles: a combat scene (a scene whose name contains "combat")
// as its designer laid it out — the combat manager with its turn engine, resolver and abilities,
// the field's tilemaps (where each side may stand, the flee edges, the ground strips), the torch,
// the loot stash — and the first scene's parts that battles use (the formation's places on the
// field, the ward template). Field: x -7..7, y -4..4; heroes enter from the left, monsters from the
// right; a tilemap cell (x, y) is the tile (x+1, y+1) in the world, as the code reads them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    // The battle scene that a level (or the start scene's intro) loads for its fights.
    static string CombatNameOf(string sceneName)
    {
        return sceneName == FirstScene ? "combat_intro" : "combat_" + sceneName;
    }

    // The first scene's parts that battles use.
    static void WireCombatManagers()
    {
        GameVariables gameVariables = Manager<GameVariables>();
        // The twelve formation places: four rows from the back (x -3) to the front (x 0), three
        // files (y 2, 0, -2); slot 4n+3 is a front place, 4n a back place.
        gameVariables.formationPositions = new List<Vector2Int>();
        for (int i = 0; i < 12; i++)
        {
            gameVariables.formationPositions.Add(new Vector2Int(-3 + i % 4, 2 - 2 * (i / 4)));
        }
        // The pop-up colours of the ten damage kinds (index 9 is a defence break).
        gameVariables.damageColor = new List<Color> { Color.white, Color.gray, Color.red, Color.cyan, Color.yellow, Color.green, Color.magenta, Color.blue, Color.white, Color.gray };
        // Each combat music clip (a sound bank: 64 clips) starts at a set time.
        Manager<SoundController>().combatMusicTime = new List<float>(new float[64]);
        // The loading screen that splits open when a battle begins: its lower and upper halves.
        UIController ui = Manager<UIController>();
        ui.loadingScreenSplit = Child("loadingScreenSplit", ui.transform, true).gameObject;
        Children(ui.loadingScreenSplit, 2);
        // The battle's quick bar: eight slots (Slot_1 … Slot_8, each pressing the quick-slot
        // handler, which reads the slot's number from its name) and the button that the full
        // list's buttons are copied from (they press the full list's handler).
        GameObject bar = Child("CombatQuickSlots", ui.transform, true).gameObject;
        ui.quickSlotLineUp = new List<GameObject> { bar };
        for (int i = 1; i <= 9; i++)
        {
            GameObject slot = Child(i < 9 ? "Slot_" + i : "FullList", bar.transform, true).gameObject;
            QuickSlotButton button = slot.AddComponent<QuickSlotButton>();
            button.buttonImage = slot.AddComponent<Image>();
            button.thisButton = slot.AddComponent<Button>();
            UnityEditor.Events.UnityEventTools.AddPersistentListener(button.thisButton.onClick, i < 9 ? Manager<QuickSlotButton>().invokeAbility : (UnityEngine.Events.UnityAction)Manager<QuickSlotButton>().invokeFromFullList);
        }
        // The turn order: a row of icons cloned from the frame template (its portrait first;
        // the gap between its parts 1 and 2 spaces the icons) into the holder.
        ui.turnOrderHolder = Child("TurnOrderHolder", ui.transform, true);
        ui.turnOrderHolder.gameObject.AddComponent<Image>();
        ui.turnOrderFrame = Child("TurnOrderFrame", ui.turnOrderHolder, true).gameObject;
        ui.turnOrderFrame.AddComponent<Image>();
        Children(ui.turnOrderFrame, 3);
        ui.turnOrderFrame.transform.GetChild(2).localPosition = new Vector3(0, -40, 0);
        ui.turnOrderFrame.SetActive(false);
        // The skip-turn button.
        ui.skipTurnButton = Child("SkipTurnButton", ui.transform, true).gameObject;
        ui.skipTurnButton.AddComponent<Image>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.skipTurnButton.AddComponent<Button>().onClick, ui.SkipTurnProxy);
        WireTurnButtons(ui);
        // The turn's movement panel: its count and buttons (the code reaches parts 2 and 3).
        ui.movementDisplay = Child("MovementDisplay", ui.transform, true).gameObject;
        Children(ui.movementDisplay, 4);
        // The message column: a new line is placed at the last line's anchor (its first part).
        MessageQueuer messages = Manager<MessageQueuer>();
        messages.messageHolder = Child("MessageHolder", ui.transform, true);
        messages.messageTemplate = Child("MessageTemplate", messages.messageHolder, true).gameObject.AddComponent<Text>();
        messages.messageTemplate.font = new Font();
        Child("Anchor", messages.messageTemplate.transform, true);
        messages.messageTemplate.gameObject.SetActive(false);
        // The loot of a battle gathers in the game manager's third part, which the results
        // panel lists as the combat items.
        Transform loot = Child("CombatItems", Manager<Database>().transform, false);
        loot.SetSiblingIndex(2);
        ui.combatItemsHolder = loot.gameObject;
        // The battle's results panel: its report is a text in a scroll (scroll, viewport,
        // content), and a line break is read from its own text box.
        ui.combatResolutionUIElements = new List<GameObject> { Child("CombatResolution", ui.transform, true).gameObject };
        // Its twelve loot slots (three rows of four: the battle fills the loot up to twelve with
        // blanks), each in its frame with a quality mark, named by their 1-based place (a
        // pressed slot picks the loot it shows, read from its name), are the panel's elements 1
        // to 12.
        ui.combatInventorySlots = new List<GameObject>();
        for (int i = 0; i < 12; i++)
        {
            GameObject frame = Child("CombatSlotFrame" + i, ui.combatResolutionUIElements[0].transform, true).gameObject;
            frame.AddComponent<Image>();
            Children(frame, 2);
            ui.combatInventorySlots.Add(frame.transform.GetChild(0).gameObject);
            frame.transform.GetChild(0).name = "CombatInv_Slot-" + (i + 1);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(frame.transform.GetChild(0).gameObject.AddComponent<Button>().onClick, ui.FetchInventoryItemStats);
        }
        ui.combatResolutionUIElements.AddRange(ui.combatInventorySlots);
        Transform content = Child("Content", Child("Viewport", Child("ResultsScroll", ui.combatResolutionUIElements[0].transform, true), true), true);
        ui.combatResolutionTextBox = Child("ResultsText", content, true).gameObject;
        ui.combatResolutionTextBox.AddComponent<Text>().font = new Font();
        ui.newLineTextBox = Child("NewLine", ui.combatResolutionUIElements[0].transform, true).gameObject;
        ui.newLineTextBox.AddComponent<Text>().text = "\n";
        // Its continue button leaves the battle (asking first while loot is left).
        ui.combatContinue = Child("CombatContinue", ui.combatResolutionUIElements[0].transform, true).gameObject.AddComponent<Button>();
        ui.combatContinue.gameObject.AddComponent<Image>();
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(ui.combatContinue.onClick, ui.UnloadCombat, true);
        ui.combatResolutionUIElements[0].SetActive(false);
        // Wards are tilemaps copied from a template, under holders named by ward type.
        WardMasterController wards = Manager<WardMasterController>();
        wards.wardTempalte = Child("WardTemplate", wards.transform, false).gameObject.AddComponent<Tilemap>();
        wards.wardTempalte.gameObject.AddComponent<WardController>();
        wards.wardTempalte.gameObject.SetActive(false);
        wards.blockingTile = Tile("WardTile");
    }

    // The first scene as its designer left it: no chest open (a battle's loot is taken from its
    // holder only then); the results panel's tabs page through the loot a row of four at a
    // time, and its take button takes the picked loot.
    static void WireCombat()
    {
        UIController ui = Manager<UIController>();
        Object.DestroyImmediate(ui.currentStash);
        ui.currentStash = null;
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.combatDownTab.onClick, ui.IncreaseCombatStartNum, 4);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.combatUpTab.onClick, ui.IncreaseCombatStartNum, -4);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.combatTakeButton.onClick, ui.TakeItem);
        WireAutoTurn(ui);
        WireCancelCasting();
        WireCombatSpellButtons(ui);
        // The spells and flip buttons show with the turn's movement panel on a hero's turn (after
        // its four parts: the code reaches parts 2 and 3); that panel and the turn's buttons, which
        // the battle shows, start hidden; the results panel's tabs and take button sit in it.
        Transform turn = ui.movementDisplay.transform;
        ui.transform.Find("SpellsButton").SetParent(turn, true);
        ui.transform.Find("FlipButton").SetParent(turn, true);
        foreach (GameObject part in new[] { ui.movementDisplay, ui.combatSummonButton.gameObject, ui.autoTurnButton, ui.delayTurnButton, ui.skipTurnButton, ui.fleeButton })
        {
            part.SetActive(false);
        }
        InWindow(ui.combatResolutionUIElements[0].transform, ui.combatUpTab, ui.combatDownTab, ui.combatTakeButton);
        // The pad's battle bar (Select shows it) along the foot of the screen, over no more of the
        // field than the bottom row's lower edge: the quick slots in a row, under them the turn's
        // buttons (the UI's Start moves delay and skip to the right edge, flee to the left), the
        // flee button last (index 14); the results panel's loot slots, then its continue button
        // (index 12: the pad goes back to it when the player stays for the loot).
        ButtonLists lists = Manager<ButtonLists>();
        Transform bar = ui.quickSlotLineUp[0].transform;
        PadButtons(lists.combatButtons, 8, new Vector3(200, 50, 0), bar.GetChild(0).gameObject, bar.GetChild(1).gameObject, bar.GetChild(2).gameObject, bar.GetChild(3).gameObject,
            bar.GetChild(4).gameObject, bar.GetChild(5).gameObject, bar.GetChild(6).gameObject, bar.GetChild(7).gameObject, turn.Find("SpellsButton").gameObject,
            ui.combatSummonButton.gameObject, turn.Find("FlipButton").gameObject, ui.autoTurnButton, ui.delayTurnButton, ui.skipTurnButton, ui.fleeButton);
        List<GameObject> endParts = new List<GameObject>(ui.combatInventorySlots) { ui.combatContinue.gameObject };
        PadButtons(lists.combatEndButtons, 4, endParts.ToArray());
        // The battle's info button carries its pad key hint (hidden until shown), which a question
        // answered in battle shows while the pad is in use.
        ShowKeyController keyHint = ui.combatTooltipButton.AddComponent<ShowKeyController>();
        keyHint.referenceImage = Child("KeyHint", ui.combatTooltipButton.transform, true).gameObject.AddComponent<Image>();
        keyHint.referenceImage.gameObject.SetActive(false);
    }

    // A combat scene: the combat manager and the field.
    static void BuildCombat(Transform sceneRoot, Dictionary<Type, Component> local)
    {
        GameObject manager = new GameObject("CombatManager");
        CombatCycler cycler = manager.AddComponent<CombatCycler>();
        CombatCalculator calculator = manager.AddComponent<CombatCalculator>();
        CombatAbilities abilities = manager.AddComponent<CombatAbilities>();
        local[typeof(CombatCycler)] = cycler;
        local[typeof(CombatCalculator)] = calculator;
        local[typeof(CombatAbilities)] = abilities;
        calculator.combatManager = manager;
        abilities.combatManager = manager;

        Transform field = Child("Field", sceneRoot, false);
        field.gameObject.AddComponent<Grid>();
        cycler.combatGrid = Tiles("CombatGrid", field, -8, 6, -5, 3).gameObject;
        cycler.entireSpawnField = Tiles("EntireSpawnField", field, -8, 6, -5, 3);
        // Monsters stand just right of the middle (x 1..2), allies of the party left of it; an
        // ambush puts everyone in the middle.
        cycler.allSpotsTile = Tiles("EnemySpots", field, 0, 1, -3, 1);
        cycler.allySpots = Tiles("AllySpots", field, -7, -3, -4, 2);
        cycler.ambushedLineSpotsTile = Tiles("AmbushedSpots", field, -4, 2, -3, 1);
        cycler.frontLineSpotsTile = Tiles("FrontLineSpots", field, -4, -4, -4, 2);
        cycler.midLineSpotsTile = Tiles("MidLineSpots", field, -5, -5, -4, 2);
        cycler.rearLineSpotsTile = Tiles("RearLineSpots", field, -6, -6, -4, 2);
        cycler.noStaticSpawns = Tiles("NoStaticSpawns", field, 0, -1, 0, -1);
        // The walls round the field (x -8 and 8, y -5 and 5), raised when the round begins.
        cycler.arenaBarrier = Child("ArenaBarrier", field, false).gameObject;
        cycler.arenaBarrier.layer = LayerMask.NameToLayer("Obstructions");
        foreach (Rect wall in new[] { new Rect(-8, 0, 1, 11), new Rect(8, 0, 1, 11), new Rect(0, 5, 17, 1), new Rect(0, -5, 17, 1) })
        {
            BoxCollider2D collider = cycler.arenaBarrier.AddComponent<BoxCollider2D>();
            collider.offset = wall.position;
            collider.size = wall.size;
        }
        cycler.arenaBarrier.SetActive(false);
        // Heroes flee over the left edge.
        cycler.fleeTiles = Tiles("FleeTiles", field, -8, -8, -5, 3);
        // The ground: strips of tiles that the battle pans sideways ("perm" strips always show).
        cycler.TileHolder = Child("TileHolder", field, false).gameObject;
        Tiles("Ground", Child("tileStrip_Ground_perm", cycler.TileHolder.transform, false), -12, 12, -6, 4);
        cycler.propHolder = Child("Props", field, false);
        cycler.propBlockersHolder = Child("PropBlockers", field, false);
        // The designer's neighbour offsets: the eight tiles around one.
        cycler.surroundingTiles = new List<Vector3>();
        foreach (Vector2 offset in GF.GetSpiralNum(1, 0, 0, 0, true))
        {
            cycler.surroundingTiles.Add(offset);
        }
        // The torch that lights the field (its picture, shown where a hero drops it; part 1 its
        // flame), and the stash that collects the loot: a chest of the field, with its picture
        // (not a drop stash, whose taken items leave blanks in the stash's own lists: the loot
        // is taken from the results panel, which keeps its own).
        cycler.combatTorchImage = Child("CombatTorch", manager.transform, false).gameObject;
        cycler.combatTorchImage.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        Children(cycler.combatTorchImage, 2);
        cycler.combatTorchImage.transform.GetChild(1).gameObject.AddComponent<SpriteRenderer>();
        cycler.combatStashObj = Child("CombatStash", manager.transform, false).gameObject;
        cycler.combatStashObj.AddComponent<SpriteRenderer>();
        cycler.combatStashObj.AddComponent<StashController>();

        // The rest as a loaded scene has it; what the battle picks as it goes (whose turn, the
        // target, the highlighters it makes, a swapped hero...) starts empty.
        foreach (Component part in new Component[] { cycler, calculator, abilities })
        {
            Fill(part, local, 0);
            foreach (System.Reflection.FieldInfo selection in part.GetType().GetFields())
            {
                if (Array.IndexOf(combatSelections, selection.Name) >= 0)
                {
                    selection.SetValue(part, null);
                }
            }
        }
        local.Remove(typeof(CombatCycler));
        local.Remove(typeof(CombatCalculator));
        local.Remove(typeof(CombatAbilities));
        SceneController sceneController = (SceneController)local[typeof(SceneController)];
        sceneController.combatCycler = cycler;
        sceneController.combatCalculator = calculator;
        WireCombatSpells(cycler);
    }

    static readonly string[] combatSelections =
    {
        "currentEntity", "currentTarget", "swappedCharacter", "originalSwap", "campFire", "combatTorchDup", "mainLightWard",
        "dummyLightObj", "cascader", "animated_movement_highlighter", "final_animated_movement_highlighter", "prefab",
        "turnCycleHighlighter", "pathHighlighter", "areaOfEffectHighlighter",
        "attacker", "currentDefender", "attackerWeapon", "lastHitEntity", "alternateItemBaseObj", "lastEffect", "waterSwap", "tempBlockers",
    };

    // A tilemap under the field's grid holding tiles on cells x0..x1, y0..y1.
    static Tilemap Tiles(string name, Transform parent, int x0, int x1, int y0, int y1)
    {
        Tilemap tilemap = Child(name, parent, false).gameObject.AddComponent<Tilemap>();
        TileBase tile = Tile(name + "Tile");
        for (int x = x0; x <= x1; x++)
        {
            for (int y = y0; y <= y1; y++)
            {
                tilemap.SetTile(new Vector3Int(x, y, 0), tile);
            }
        }
        return tilemap;
    }

    static TileBase Tile(string name)
    {
        Tile tile = ScriptableObject.CreateInstance<Tile>();
        tile.name = name;
        tile.sprite = BlankSprite();
        return tile;
    }

    // A battle as the game starts one from another source (Invoker.StartCombatWithMonster): a
    // monster in the world beside the player, whose spawn list is the roster, fights the party.
    // Runs until every fighter has entered the field and the round has begun (the first battle
    // after a new game is the intro's, which offers the tutorial: the player declines), then until
    // a hero's turn waits for the player or the battle is over.
    public static bool StartBattle(params string[] roster)
    {
        GameObject monster = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Monsters/" + roster[0]), Tracker.ST.player.transform.position + Vector3.right, Quaternion.identity);
        EntityController controller = monster.GetComponent<EntityController>();
        controller.entityState.mySpawnables = new List<string>(roster);
        Tracker.ST.playerController.TriggerCombatFromOtherSource(controller, null);
        if (!EngineLoop.RunUntil(() => SceneController.sceneController.combatCycler != null && SceneController.sceneController.combatCycler.roundBegun, 3000))
        {
            return false;
        }
        if (Tracker.ST.binaryChoiceController.gameObject.activeSelf)
        {
            Tracker.ST.binaryChoiceController.NoButton();
        }
        CombatCycler cycler = SceneController.sceneController.combatCycler;
        return EngineLoop.RunUntil(() => cycler.roundOverPreEmpt || HeroWaits(cycler), 3000);
    }

    // Runs the battle until a hero's next turn waits for the player (true), or the battle is over
    // (false).
    public static bool NextHeroTurn(int maxFrames = 3000)
    {
        CombatCycler cycler = SceneController.sceneController.combatCycler;
        int turn = cycler.entityCycleNum;
        int round = cycler.roundCounter;
        EngineLoop.RunUntil(() => cycler.roundOverPreEmpt || (cycler.entityCycleNum != turn || cycler.roundCounter != round) && HeroWaits(cycler), maxFrames);
        return !cycler.roundOverPreEmpt && HeroWaits(cycler);
    }

    static bool HeroWaits(CombatCycler cycler)
    {
        return cycler.currentEntity != null && cycler.heroesList.Contains(cycler.currentEntity) && !cycler.turnCycleStarted && !SceneController.sceneController.disableAllClicking && cycler.quickSlots.activeSelf;
    }
}
