using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Walking and the party's trail, travel, a level's population, sneaking and spotting,
// field talents and spells — on a new game's party (the Wanderer and the dog) at (15, -35).
public abstract class OverworldTests : GameTest
{
    protected OverworldTests()
    {
        Assert.True(GameScene.StartNewGame());
        // The same rolls every run (wandering, spot checks, spawns).
        Random.InitState(1115);
    }

    protected static PlayerController Player
    {
        get { return ST.playerController; }
    }

    // A collider on a layer, as a level's designer places walls, doors and exits.
    public static GameObject Block(string layer, Vector2 at, Vector2 size)
    {
        GameObject block = new GameObject(layer + at);
        block.layer = LayerMask.NameToLayer(layer);
        block.transform.position = at;
        block.AddComponent<BoxCollider2D>().size = size;
        return block;
    }

    // A left click (press and release) on a world point.
    protected static void Click(Vector2 at)
    {
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(at);
        EngineInput.SetMouseButton(0, true);
        EngineLoop.RunFrames(1);
        EngineInput.SetMouseButton(0, false);
        EngineLoop.RunFrames(1);
    }

    // An exit as a level's designer places one: its area (none: a spot in this area), where it
    // puts the player, its click collider on the exit layer.
    protected static LoadNewArea Exit(Vector2 at, string level, Vector2Int to)
    {
        GameObject go = Block("ExitLayers", at, Vector2.one);
        go.SetActive(false);
        LoadNewArea exit = go.AddComponent<LoadNewArea>();
        exit.levelName = level;
        exit.colliderName = go.GetComponent<Collider2D>();
        exit.playerNewLocX = to.x;
        exit.playerNewLocY = to.y;
        exit.m_locationState = LoadNewArea.LocationState.Indoor;
        go.SetActive(true);
        return exit;
    }

    protected static bool WalkTo(Vector2 at, int frames = 600)
    {
        return EngineLoop.RunUntil(() => (Vector2)ST.player.transform.position == at && !Player.currentlyMoving, frames);
    }
}

// Move the hero and have the party follow.
public class WalkingTests : OverworldTests
{
    [Fact]
    public void ClickWalksTheHeroAroundAWallWithTheDogOnItsTrail()
    {
        // A wall three tiles high stands between the hero (15, -35) and the clicked tile (19, -35).
        Bounds wall = Block("Obstructions", new Vector2(17, -35), new Vector2(1, 3)).GetComponent<Collider2D>().bounds;
        ST.partyController.PartyFollow();
        EntityController dog = ST.partyController.allCharacterControllers[1];
        Click(new Vector2(19, -35));
        bool dogOnTrail = true;
        bool throughWall = false;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            Vector3 at = ST.player.transform.position;
            throughWall |= wall.Contains(new Vector3(at.x, at.y, 0));
            // While the hero walks, member n heads for trail point 3n.
            dogOnTrail &= !Player.currentlyMoving || Player.followList.Count <= 3 || (Vector2)dog.pos == Player.followList[3];
            return (Vector2)at == new Vector2(19, -35) && !Player.currentlyMoving;
        }, 600));
        Assert.False(throughWall);
        Assert.True(dogOnTrail);
        // Round the wall's top: 2 diagonal and 4 straight steps (4 + 2√2 tiles).
        Assert.Equal(4 + 2 * Mathf.Sqrt(2), ST.gameVariables.myVariables.statTracker.tilesTraversed, 2);
        Assert.InRange(Vector2.Distance(dog.transform.position, ST.player.transform.position), 0.25f, 2f);
        // A click on a tile to his left in the screen's middle, round the wall again (no closed
        // window's part stands over the field).
        float walked = ST.gameVariables.myVariables.statTracker.tilesTraversed;
        Click(new Vector2(15, -34));
        Assert.True(WalkTo(new Vector2(15, -34)));
        // The shortest way: over the wall's top, 2 diagonal and 3 straight steps.
        Assert.Equal(3 + 2 * Mathf.Sqrt(2), ST.gameVariables.myVariables.statTracker.tilesTraversed - walked, 2);
    }

    [Fact]
    public void KeysWalkTheHeroOffAWallAndTheTrailKeeps25PointsAQuarterTileApart()
    {
        // Holding "D" walks right; a wall straight ahead turns the step 30° aside.
        Bounds wall = Block("Obstructions", new Vector2(17, -35), new Vector2(1, 1)).GetComponent<Collider2D>().bounds;
        EngineInput.PressKey(KeyCode.D);
        bool throughWall = false;
        for (int i = 0; i < 150; i++)
        {
            EngineLoop.RunFrames(1);
            Vector3 at = ST.player.transform.position;
            throughWall |= wall.Contains(new Vector3(at.x, at.y, 0));
        }
        Assert.False(throughWall);
        Assert.True(ST.player.transform.position.x > 19);
        // Letting go stops the hero where he stands.
        EngineInput.ReleaseKey(KeyCode.D);
        EngineLoop.RunFrames(2);
        Assert.Equal(Player.pos, ST.player.transform.position);
        Assert.Empty(Player.movementList);
        List<Vector2> trail = Player.followList;
        Assert.Equal(25, trail.Count);
        for (int i = 1; i < trail.Count; i++)
        {
            Assert.InRange(Vector2.Distance(trail[i - 1], trail[i]), 0.25f, 0.31f);
        }
    }
}

// The grid path finding that walking rests on (FindPathing.FindPath, as PlayerController and
// EntityController call it).
public class PathFindingTests : GameTest
{
    static float Length(List<Vector2> path)
    {
        float length = 0;
        for (int i = 1; i < path.Count; i++)
        {
            Assert.True(Vector2.Distance(path[i - 1], path[i]) < 1.5f, "a step skips a tile");
            length += Vector2.Distance(path[i - 1], path[i]);
        }
        return length;
    }

    [Fact]
    public void PathsGoRoundWallsStopShortOnRequestAndHeroBlockersStopOnlyTheHero()
    {
        // A room (x 0–8, y 0–5) with a divider at x 4 from y 0 up to 3.
        OverworldTests.Block("Obstructions", new Vector2(4, -1), new Vector2(11, 1));
        OverworldTests.Block("Obstructions", new Vector2(4, 6), new Vector2(11, 1));
        OverworldTests.Block("Obstructions", new Vector2(-1, 2.5f), new Vector2(1, 6));
        OverworldTests.Block("Obstructions", new Vector2(9, 2.5f), new Vector2(1, 6));
        OverworldTests.Block("Obstructions", new Vector2(4, 1.5f), new Vector2(1, 4));
        FindPathing hero = ST.playerController.findPaths;
        EntityStats stats = ST.player.GetComponent<EntityStats>();
        // Over the divider: up and down two diagonals each, 4 straight steps (no corner cutting).
        hero.FindPath(false, stats, new Vector3(1, 1, -1), new Vector2(7, 1));
        Assert.Equal(new Vector2(1, 1), hero.closedList[0]);
        Assert.Equal(new Vector2(7, 1), hero.closedList[hero.closedList.Count - 1]);
        Assert.Equal(4 + 4 * Mathf.Sqrt(2), Length(hero.closedList), 3);
        // Outside the room: no path.
        hero.FindPath(false, stats, new Vector3(1, 1, -1), new Vector2(12, 1));
        Assert.Empty(hero.closedList);
        // Near mode stops beside a blocked target.
        hero.FindPath(false, stats, new Vector3(1, 1, -1), new Vector2(4, 1), null, null, true);
        Assert.Equal(new Vector2(3, 1), hero.closedList[hero.closedList.Count - 1]);
        // A hero blocker across the left half shuts the hero in; the shared path finder walks through.
        OverworldTests.Block("HeroBlocker", new Vector2(2, 3), new Vector2(5, 1));
        hero.FindPath(false, stats, new Vector3(1, 1, -1), new Vector2(1, 5));
        Assert.Empty(hero.closedList);
        ST.testPather.FindPath(false, stats, new Vector3(1, 1, -1), new Vector2(1, 5));
        Assert.Equal(4, Length(ST.testPather.closedList));
    }
}

// Travel between areas.
public class TravelTests : OverworldTests
{
    const string Town = "town_Emerisk_indoors";

    [Fact]
    public void ClickingAFarExitWalksThereAndTravelsToItsArea()
    {
        SceneBase firstArea = SceneController.sceneController.thisScene;
        Exit(new Vector2(19, -35), Town, new Vector2Int(3, 4));
        Click(new Vector2(19, -35));
        Assert.True(EngineLoop.RunUntil(() => SceneController.sceneController.sceneName == Town && SceneController.sceneController.finishedLoading, 300));
        Assert.Equal(new Vector3(3, 4, -1), ST.player.transform.position);
        Assert.Equal(new Vector3(3.5f, 4.25f, -25), ST.camera.transform.position);
        Assert.Equal("Indoor", ST.dayNightController.m_locationState.ToString());
        // The area left keeps its exit; the new area has its own record.
        Assert.Equal(Town + "/19/-35", Assert.Single(firstArea.exitNames).exitName);
        Assert.Same(SceneController.sceneController.thisScene, ST.database._lookupScene.Find(s => s.sceneName == Town));
    }

    [Fact]
    public void ExitsWantTheirItemsOpenTheirDoorFirstAndSpotsTeleportWithinTheArea()
    {
        // A spot within the area: the player and the party are put there.
        LoadNewArea spot = Exit(new Vector2(16, -35), "", new Vector2Int(40, -20));
        Click(new Vector2(16, -35));
        Assert.Equal(new Vector3(40, -20, -1), ST.player.transform.position);
        Assert.Equal(new Vector3(40, -20, -1), ST.partyController.partyMembers[1].transform.position);
        // An exit wanting a key the party lacks turns the player back.
        LoadNewArea locked = Exit(new Vector2(41, -20), Town, new Vector2Int(3, 4));
        locked.itemReqToPass.Add("silver_key_1-1");
        Click(new Vector2(41, -20));
        EngineLoop.RunFrames(5);
        Assert.True(Vector2.Distance(ST.player.transform.position, new Vector2(40, -20)) < 0.2f);
        Assert.Empty(Player.movementList);
        Assert.NotEqual(Town, SceneController.sceneController.sceneName);
        // An exit through a closed door: the first click opens the door, the second goes through.
        LoadNewArea doorway = Exit(new Vector2(39, -20), Town, new Vector2Int(3, 4));
        GameObject door = new GameObject("Door");
        door.transform.position = new Vector3(39, -20, 0);
        doorway.doorController = door.AddComponent<DoorController>();
        EngineLoop.RunFrames(1);
        Click(new Vector2(39, -20));
        EngineLoop.RunFrames(5);
        Assert.True(doorway.doorController.doorBase.open);
        Assert.NotEqual(Town, SceneController.sceneController.sceneName);
        Click(new Vector2(39, -20));
        Assert.True(EngineLoop.RunUntil(() => SceneController.sceneController.sceneName == Town, 10));
    }

    [Fact]
    public void TheLoreMenuTeleportsToAnActivatedStone()
    {
        SceneBase town = new SceneBase { sceneName = Town };
        town.summoningStones.Add(new StoneBase { stoneName = "Town Stone", sceneName = Town, stoneX = 5.7f, stoneY = 6, activated = true });
        town.summoningStones.Add(new StoneBase { stoneName = "Dark Stone", sceneName = Town, activated = false });
        town.summoningStones.Add(new StoneBase { stoneName = "Key Stone", sceneName = Town, activated = true, keyStone = true });
        ST.database._lookupScene.Add(town);
        ST.gameVariables.myVariables.bookTeleportOption = true;
        // Lore menu → Teleport: a button per activated stone that is no key stone.
        ST.uiController.loreDropdown.value = 2;
        Transform menu = ST.uiController.locationSelectMenu.transform;
        Assert.True(menu.gameObject.activeSelf);
        Assert.Equal(4, menu.childCount);
        Transform stone = menu.GetChild(3);
        Assert.Equal("Town Stone", stone.GetChild(0).GetComponent<Text>().text);
        EngineInput.mousePosition = stone.position;
        stone.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        Assert.False(menu.gameObject.activeSelf);
        Assert.Equal(Town, SceneController.sceneController.sceneName);
        // Stones stand on whole tiles.
        Assert.Equal(new Vector3(5, 6, -1), ST.player.transform.position);
    }

    [Fact]
    public void TeleportPickedWhileDisabledLeavesTimeRunning()
    {
        ST.gameVariables.myVariables.teleportDisabled = true;
        Time.timeScale = 1;
        ST.uiController.loreDropdown.value = 2;
        Assert.False(ST.uiController.locationSelectMenu.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }
}

// Populate a scene with monsters (the crypt: spider markers, a patch where spiders come back).
public class PopulationTests : OverworldTests
{
    [Fact]
    public void ACryptSpawnsItsSpidersFromMarkersAndRebuildsThemFromItsRecord()
    {
        SceneController.sceneController.loadNewArea.TeleporTo(0, 0, GameScene.Crypt);
        EngineLoop.RunFrames(2);
        SceneController crypt = SceneController.sceneController;
        Assert.True(crypt.finishedLoading);
        Assert.Equal(new[] { "crypt_spider_1-1/1", "crypt_spider_1-1/2/Brute/0.5", "crypt_spider_1-1/3/Petrified" }, crypt.thisScene._lookup_entityNames);
        Dictionary<string, EntityController> spiders = Spiders();
        Assert.Equal(new Vector2(6, 0), (Vector2)spiders["crypt_spider_1-1/1"].transform.position);
        Assert.Equal(0.5f, spiders["crypt_spider_1-1/2/Brute/0.5"].entityState.forcedBrute);
        Assert.True(spiders["crypt_spider_1-1/3/Petrified"].entityState.petrified);
        // Each spider's group is drawn; the patch's pool holds the spider twice (its spawn rate).
        Assert.All(spiders.Values, s => Assert.Contains("crypt_spider_1-1", s.entityState.mySpawnables));
        Assert.Equal(2, crypt.spawnEntities.spawnController.spawnChooser.Count);

        // Spider 1 wanders off, spider 3 is beaten; the party leaves for two and a half days.
        spiders["crypt_spider_1-1/1"].transform.position = new Vector3(2, 2, -1);
        crypt.thisScene._lookup_entities[2].removedAfterCombat = true;
        crypt.loadNewArea.TeleporTo(3, 4, "town_Emerisk_indoors");
        EngineLoop.RunFrames(2);
        ST.dayNightController.globalTime += 2.5;
        SceneController.sceneController.loadNewArea.TeleporTo(0, 0, GameScene.Crypt);
        EngineLoop.RunFrames(2);
        // Back from the record: spider 1 where it was left, no spider 3; two days brought two
        // spiders back on the patch (cells -20..-18 of row -20, a cell up and right).
        spiders = Spiders();
        Assert.Equal(new Vector2(2, 2), (Vector2)spiders["crypt_spider_1-1/1"].transform.position);
        Assert.False(spiders.ContainsKey("crypt_spider_1-1/3/Petrified"));
        List<EntityController> spawned = new List<EntityController>(spiders.Values).FindAll(s => s.name.EndsWith("/Spawned"));
        Assert.Equal(2, spawned.Count);
        Assert.All(spawned, s => Assert.InRange(s.transform.position.x, -19, -17));
        Assert.All(spawned, s => Assert.Equal(-19, s.transform.position.y));
    }

    // A fourth marker, of a spider whose name starts with a capital and carries a Petrified field
    // (Crypt_spider_1-1/Petrified): the level records it on the first visit and, back twice,
    // still holds that one spider.
    [Fact]
    public void AMarkerWithACapitalAndAPetrifiedFieldIsRecordedOnce()
    {
        EngineLoop.RegisterAsset("Prefabs/Monsters/Crypt_spider_1-1", Resources.Load<GameObject>("Prefabs/Monsters/crypt_spider_1-1"));
        System.Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> design = (scene, mode) =>
        {
            if (scene.name == GameScene.Crypt)
            {
                GameObject marker = new GameObject("Crypt_spider_1-1/Petrified", typeof(SpriteRenderer));
                marker.transform.SetParent(Object.FindObjectOfType<SpawnEntites>().transform);
                marker.transform.position = new Vector3(-6, -3, 0);
            }
        };
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += design;
        try
        {
            for (int visit = 0; visit < 3; visit++)
            {
                SceneController.sceneController.loadNewArea.TeleporTo(0, 0, GameScene.Crypt);
                EngineLoop.RunFrames(2);
                SceneController.sceneController.loadNewArea.TeleporTo(3, 4, "town_Emerisk_indoors");
                EngineLoop.RunFrames(2);
            }
        }
        finally
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= design;
        }
        Assert.Single(Parser.GetScene(ST.database._lookupScene, GameScene.Crypt)._lookup_entityNames, n => n == "Crypt_spider_1-1/Petrified");
    }

    [Fact]
    public void SpidersComeBackOnTheirPatchADayApartUpToFour()
    {
        SceneController.sceneController.loadNewArea.TeleporTo(0, 0, GameScene.Crypt);
        EngineLoop.RunFrames(2);
        SpawnController patch = SceneController.sceneController.spawnEntities.spawnController;
        Assert.Equal(3, patch.transform.childCount);
        // A game day on: a spider on the patch; another day: none, four are about.
        patch.spawnCounter = 1.01f;
        EngineLoop.RunFrames(1);
        EntityController spawned = Spiders()["crypt_spider_1-1/" + (ST.database._numberIterator - 1) + "/Spawned"];
        Assert.Equal(-19, spawned.transform.position.y);
        Assert.Equal(0, patch.spawnCounter, 2);
        patch.spawnCounter = 1.01f;
        EngineLoop.RunFrames(1);
        Assert.Equal(4, patch.transform.childCount);
    }

    [Fact]
    public void ATownswomanKeepsHerDailyRound()
    {
        // Her forty steps span the day: at noon (0.5) she is at step 19 (x 19), floor(0.5 × 39).
        SceneController.sceneController.loadNewArea.TeleporTo(10, -5, GameScene.Town);
        EngineLoop.RunFrames(2);
        EntityController ysolde = SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(0).GetComponent<EntityController>();
        Assert.Contains(ysolde, SceneController.sceneController.allTownsfolk);
        Assert.Equal(new Vector3(19, 0, -1), ysolde.transform.position);
        // A 39th of a day later she walks on to step 20.
        ST.dayNightController.currentTimeOfDay = 0.53f;
        Assert.True(EngineLoop.RunUntil(() => ysolde.transform.position == new Vector3(20, 0, -1) && !ysolde.currentlyMoving, 120));
        Assert.Equal(20, ysolde.dbController.currentTimeStep);
    }

    [Fact]
    public void ATownspersonCarriesEachItemTheDesignerGaveHerOnce()
    {
        // A miller with a sword worn and three loaves carried.
        EntityController miller = GameScene.PlaceTownsfolk("Miller", ST.player.transform.position + Vector3.right, GameScene.Conversation("Hello."), e =>
        {
            e.entityStats.initialItems = new List<string> { "Weapon/short_sword_1-1/Default/Standard", "Food/bread_loaf_1-1/Default/Carried/3" };
        });
        EngineLoop.RunFrames(2);
        Assert.Equal("short_sword_1-1", Assert.Single(miller.entityStats.heroBase.myStandardItems).prefabName);
        Assert.Equal(3, Assert.Single(miller.entityStats.heroBase.myCarriedItems).numberInStack);
        Assert.Equal("bread_loaf_1-1", Assert.Single(miller.entityStats.myCarriedHolder.GetComponentsInChildren<ItemHolder>(true)).name);
    }

    // A miller with three loaves and a baker with five, of the same prefab: each keeps her own.
    [Fact]
    public void TownsfolkGivenTheSameItemEachKeepTheirOwn()
    {
        EntityController miller = GameScene.PlaceTownsfolk("Miller", ST.player.transform.position + Vector3.right, GameScene.Conversation("Hello."), e =>
        {
            e.entityStats.initialItems = new List<string> { "Food/bread_loaf_1-1/Default/Carried/3" };
        });
        EntityController baker = GameScene.PlaceTownsfolk("Baker", ST.player.transform.position + Vector3.left, GameScene.Conversation("Hello."), e =>
        {
            e.entityStats.initialItems = new List<string> { "Food/bread_loaf_1-1/Default/Carried/5" };
        });
        EngineLoop.RunFrames(2);
        Assert.Equal(3, Assert.Single(miller.entityStats.heroBase.myCarriedItems).numberInStack);
        Assert.Equal(5, Assert.Single(baker.entityStats.heroBase.myCarriedItems).numberInStack);
    }

    // Met again after her designer listed loaves for her twice, the miller carries one new stack
    // of them, as she would any new item, however many entries name it.
    [Fact]
    public void ATownspersonMetAgainGetsANewItemOnce()
    {
        GameScene.PlaceTownsfolk("Miller", ST.player.transform.position + Vector3.right, GameScene.Conversation("Hello."), e =>
        {
            e.entityStats.initialItems = new List<string> { "Weapon/short_sword_1-1/Default/Standard" };
        });
        EngineLoop.RunFrames(2);
        EntityController miller = GameScene.PlaceTownsfolk("Miller", ST.player.transform.position + Vector3.right, GameScene.Conversation("Hello."), e =>
        {
            e.entityStats.initialItems = new List<string> { "Weapon/short_sword_1-1/Default/Standard", "Food/bread_loaf_1-1/Default/Carried/3", "Food/bread_loaf_1-1/Default/Carried/3" };
        });
        EngineLoop.RunFrames(2);
        Assert.Equal(3, Assert.Single(miller.entityStats.heroBase.myCarriedItems).numberInStack);
        Assert.Equal("bread_loaf_1-1", Assert.Single(miller.entityStats.myCarriedHolder.GetComponentsInChildren<ItemHolder>(true)).name);
    }

    // The level's monsters by name (a name holds '/', which Transform.Find reads as a path).
    public static Dictionary<string, EntityController> Spiders()
    {
        Dictionary<string, EntityController> spiders = new Dictionary<string, EntityController>();
        foreach (Transform spider in SceneController.sceneController.containerDataHandler.entityContainerTransform)
        {
            spiders[spider.name] = spider.GetComponent<EntityController>();
        }
        return spiders;
    }
}

// Sneak, spot and get into fights (in the crypt, two tiles from a watchful spider).
public class SpottingTests : OverworldTests
{
    SceneController crypt;
    EntityController spider;

    public SpottingTests()
    {
        SceneController.sceneController.loadNewArea.TeleporTo(2, 0, GameScene.Crypt);
        EngineLoop.RunFrames(2);
        crypt = SceneController.sceneController;
        spider = PopulationTests.Spiders()["crypt_spider_1-1/1"];
        // The new game's torch is lit: its flag and its light.
        Assert.True(ST.toggleLight.torchStatus);
        Assert.Equal(-20, ST.toggleLight.torchLight);
    }

    [Fact]
    public void AWatchfulSpiderSpotsTheTorchLitHeroChasesHimAndStartsABattle()
    {
        bool chased = false;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            chased |= spider && spider.entityState.pursuing;
            return SceneController.sceneController != crypt;
        }, 600));
        Assert.True(chased);
        // The battle takes the spider's group and loads the crypt's battle scene, keeping the way back.
        Assert.Equal("crypt_spider_1-1/1", ST.database._enemyToRemove);
        Assert.Contains("crypt_spider_1-1", ST.generateMonsterRoster.monsterRoster);
        Assert.Equal(GameScene.Crypt, ST.database._sceneName);
        Assert.Equal(crypt.combatName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ASpiderTouchingTheDogStartsTheBattleToo()
    {
        // The spiders stand still, harmless, while the party walks off.
        foreach (EntityController still in PopulationTests.Spiders().Values)
        {
            still.enabled = false;
            still.entityState.combatSafety = 100;
        }
        ST.partyController.PartyFollow();
        Click(new Vector2(2, -3));
        Assert.True(WalkTo(new Vector2(2, -3)));
        // The spider comes upon the dog, trailing behind the hero.
        Transform dog = ST.partyController.partyMembers[1].transform;
        Assert.True(Vector2.Distance(dog.position, ST.player.transform.position) > 0.6f);
        spider.transform.position = dog.position;
        spider.entityState.combatSafety = -1;
        EngineLoop.RunFrames(1);
        Assert.True(Player.enteringBattle);
        Assert.Equal("crypt_spider_1-1/1", ST.database._enemyToRemove);
    }

    [Fact]
    public void SpottingWeighsTheHidersValueAgainstTheSpottersRange()
    {
        EntityController hero = Player.myEntityController;
        // The spider spots 5 tiles far when the torch is lit, 4 when it is out.
        spider.transform.position = new Vector3(6.5f, 0, -1);
        Assert.True(spider.SpotCheck(hero));
        Assert.Equal(-18, hero.hideValue);
        ST.toggleLight.ToggleTorch();
        Assert.False(spider.SpotCheck(hero));
        // Hiding: torch out +10, standing still +2, sneaking + the party's Stealth.
        Assert.Equal(12, hero.hideValue);
        Player.ToggleStealth(false);
        Assert.True(hero.entityState.hidden);
        hero.CalulateHideValue(true);
        Assert.Equal(12 + ST.partyController.GetSharedSkill(ST.partyController.partyMembers[0], "Stealth", false), hero.hideValue);
        // Sneaking halves the walk (1.75 plus the speed bonus, capped at 1).
        Assert.Equal(1.75f, Player.baseSpeed);
        EngineLoop.RunFrames(1);
        Assert.Equal(1.75f + Mathf.Clamp((ST.partyController.allCharacterStats[0].totalSPD - 10) / 10, 0, 1), Player.moveSpeed, 3);
        // The party spots a hidden monster when d10 + Awareness reaches its hide value + level.
        spider.entityState.hidden = true;
        spider.hideValue = 50;
        spider.entityState.spotAttempted = 0;
        Player.EnemySpotCheck();
        Assert.True(spider.entityState.hidden);
        spider.hideValue = -20;
        spider.entityState.spotAttempted = 0;
        Player.EnemySpotCheck();
        Assert.False(spider.entityState.hidden);
    }

    [Fact]
    public void ATownspersonSpottedFirstDoesNotHideTheSpiderBehind()
    {
        // The spider comes into view after a guard: both easy to spot.
        spider.transform.position = new Vector3(60, 0, -1);
        EngineLoop.RunFrames(1);
        EntityController guard = GameScene.PlaceTownsfolk("Guard", new Vector3(3, 1, -1), GameScene.Conversation("Halt."));
        EngineLoop.RunFrames(1);
        spider.transform.position = new Vector3(5, 0, -1);
        EngineLoop.RunFrames(1);
        Assert.True(crypt.nearbyEntityController.IndexOf(guard) < crypt.nearbyEntityController.IndexOf(spider));
        guard.hideValue = spider.hideValue = -20;
        guard.entityState.spotAttempted = spider.entityState.spotAttempted = 0;
        spider.entityState.hidden = true;
        Player.EnemySpotCheck();
        Assert.False(spider.entityState.hidden);
    }
}

// Field talents, dig, whisper and out-of-combat spells.
public class FieldActionTests : OverworldTests
{
    [Fact]
    public void TheActionMenusHealMendsTheWandererForItsManaAndTeachesIt()
    {
        // The Wanderer holds a spell book with Heal (not yet learned) and is hurt.
        EntityStats hero = ST.partyController.allCharacterStats[0];
        ST.partyController.AddSpellsToHero(0, new List<string> { "Heal" }, false);
        hero.myWornEquipmentIB[6].attributeList.Add("Heal");
        // At Heal 3 the player casts it at level 1, for its level-1 cost: inventory → spells →
        // Heal, the cast level's arrows (down stops at 1, up goes back to 2, down to 1 again).
        SpellBase healing = hero.skillsHolder.mySpells[0];
        healing.skill_Lvl = 3;
        ST.uiController.ToggleInventory();
        Press(ST.uiController.spellsButton);
        Press(ST.uiController.combatSkillsHolder.transform.GetChild(0).gameObject);
        Assert.Equal("3", ST.spellDetails.spellLevelDisplayText.text);
        Transform castLevel = ST.spellDetails.spellLevelSetup.transform;
        for (int i = 0; i < 3; i++)
        {
            Press(castLevel.Find("CastLevelDown").gameObject);
        }
        Assert.Equal(1, healing.cappedLevel);
        Assert.Equal("<color=#FF0000>1</color>", ST.spellDetails.spellLevelDisplayText.text);
        Press(castLevel.Find("CastLevelUp").gameObject);
        Assert.Equal(2, healing.cappedLevel);
        Press(castLevel.Find("CastLevelDown").gameObject);
        ST.uiController.ToggleInventory();
        hero.totalHitPoints = 1;
        float mana = hero.totalManaPoints;
        // Actions → Spells: a button per castable spell ("hero/spell"); it asks for a target.
        ST.uiController.actionDropdown.value = 0;
        GameObject heal = ST.uiController.skillAbilitySpellButtonHolder.GetChild(0).GetChild(0).gameObject;
        Assert.Equal("0/Heal", heal.name);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(heal);
        heal.GetComponent<Button>().onClick.Invoke();
        Assert.True(ST.spellDetails.castingSpell);
        Assert.Equal(0f, Time.timeScale);
        // The Wanderer's portrait takes it: healed (15, more than the wound), 3 MP, a tenth of
        // MND/10 learned.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ST.uiController.ui_playerSlots[0]);
        ST.uiController.ToggleInventory();
        Assert.Equal(hero.totalMaxHP, hero.totalHitPoints);
        Assert.Equal(mana - 3, hero.totalManaPoints);
        Assert.Equal(0.1f * hero.totalMND / 10, hero.skillsHolder.mySpells[0].percentLearned, 4);
        Assert.False(ST.spellDetails.castingSpell);
        Assert.Equal(1f, Time.timeScale);
        // The action key opens the menu: its repeat option shows Heal's icon and casts it again.
        ST.gameVariables.myVariables.handEnabled = true;
        ST.database.SetMenuButtonsAvailable();
        Tap(ST.keyMapperController.actionKey);
        Transform repeat = ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(5);
        Assert.Same(ST.uiController.lastSpellImage, repeat.GetChild(0).GetComponent<Image>().sprite);
        repeat.GetComponent<Toggle>().isOn = true;
        Assert.True(ST.spellDetails.castingSpell);
    }

    [Fact]
    public void TheWanderersTalentZoomsTheViewOutAndBackAfterItsWait()
    {
        CameraController view = ST.cameraController;
        float size = view.thisCamera.orthographicSize;
        // Not before ten seconds have passed.
        ST.abilityDetails.ChooseTalent();
        EngineLoop.RunFrames(1);
        Assert.False(view.cameraIsZoomed);
        Assert.True(EngineLoop.RunUntil(() => Player.abilityTicker >= 10, 700));
        // The pad's wheel (which pauses the game) has a wedge for the talent: a press on it
        // closes the wheel and uses the talent.
        ST.gameVariables.myVariables.talentEnabled = true;
        ST.database.SetMenuButtonsAvailable();
        ST.uiJoystickController.ActivateRadialOutside(true);
        Press(ST.radialControllerOutside.icons[3].gameObject);
        Assert.False(ST.radialControllerOutside.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        EngineLoop.RunFrames(150);
        Assert.True(view.cameraIsZoomed);
        Assert.Equal(6, ST.abilityDetails.zoomLightRangeBonus);
        Assert.InRange(view.thisCamera.orthographicSize, size * 1.2f, size * 1.25f);
        // Half a second later it may zoom back.
        ST.abilityDetails.ChooseTalent();
        EngineLoop.RunFrames(150);
        Assert.False(view.cameraIsZoomed);
        Assert.Equal(2, ST.abilityDetails.zoomLightRangeBonus);
        Assert.Equal(size, view.thisCamera.orthographicSize, 2);
    }

    [Fact]
    public void DiggingBuriesAStashOnARollOfZeroAndTurnsUpOneUnderfoot()
    {
        Transform stashes = SceneController.sceneController.stashContainer.transform;
        // A roll above zero: a hole, nothing buried.
        Seed(r => r > 0);
        ST.uiController.actionDropdown.value = 2;
        Assert.Equal(0, stashes.childCount);
        // A roll of zero buries a stash (a loaf of bread) underfoot.
        Seed(r => r == 0);
        ST.uiController.actionDropdown.value = 2;
        StashController stash = Assert.Single(stashes.GetComponentsInChildren<StashController>());
        Assert.True(stash.stashBase.buried);
        Assert.Equal("Food/bread_loaf_1-1/Default", Assert.Single(stash.genericItems));
        // Digging there again turns it up.
        EngineLoop.RunFrames(1);
        ST.uiController.actionDropdown.value = 2;
        Assert.False(stash.stashBase.buried);
        Assert.True(stash.stashBase.open);
        Assert.Equal(1, stashes.childCount);
    }

    [Fact]
    public void ADigBonusRaisesTheChanceOfBuryingAStash()
    {
        // The leader's gear gives +5 to find buried items: a roll of 3 now buries a stash.
        ST.partyController.allCharacterStats[0].modDigChance = 5;
        Seed(r => r == 3);
        ST.uiController.actionDropdown.value = 2;
        Assert.Single(SceneController.sceneController.stashContainer.GetComponentsInChildren<StashController>());
    }

    [Fact]
    public void WhisperingTakesALowerCasedWordAndLetsTheGameGoOn()
    {
        ST.gameVariables.myVariables.magicWords[0] = "Rune-Kal";
        ST.uiController.actionDropdown.value = 3;
        InputController input = ST.uiController.inputController;
        Assert.True(input.gameObject.activeSelf);
        Assert.True(input.speaking);
        Assert.Equal(0f, Time.timeScale);
        // The menu lists the words learned: a word's button enters it.
        GameObject word = ST.uiController.locationSelectMenu.transform.GetChild(3).gameObject;
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(word);
        word.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Rune-Kal", input.inputField.text);
        input.ApplyInputField();
        Assert.Equal("rune-kal", input.inputEntry);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(SceneController.sceneController.disableAllClicking);
    }

    // Seeking Lights cast in the crypt, its first spider moved 14 tiles off: the one orb (level 1)
    // follows the spider the shortest path reaches, the brute 8 tiles away.
    [Fact]
    public void SeekingLightsSendsItsOrbToTheNearestSpider()
    {
        SceneController.sceneController.loadNewArea.TeleporTo(2, 0, GameScene.Crypt);
        EngineLoop.RunFrames(2);
        PopulationTests.Spiders()["crypt_spider_1-1/1"].transform.position = new Vector3(-12, 0, -1);
        Placeholders.Sheet("Characters/seeking_lights_1-1_atlas_1");
        GameObject orb = Placeholders.Entity("Prefabs/Spells/seeking_lights_1-1");
        orb.GetComponent<EntityController>().addToEntityList = false;
        orb.AddComponent<FollowerController>().neutralOrbiter = true;
        ST.database.defaultSkillsHolder.mySpells.Add(Placeholders.Data(new SpellBase { iAmSpell = true, skillName = "SeekingLights", skill_Lvl = 1, cappedLevel = 5,
            skill_Cost = 3, m_MagicType = SpellBase.MagicType.Protection, allTarget = true, displayOnSideBar = true, inSpellBook = true, spellTier = 1 }));
        ST.partyController.AddSpellsToHero(0, new List<string> { "SeekingLights" }, false);
        ST.partyController.allCharacterStats[0].myWornEquipmentIB[6].attributeList.Add("SeekingLights");
        List<string> log = new List<string>();
        Debug.logHook = (message, type) => log.Add(message);
        ST.uiController.actionDropdown.value = 0;
        GameObject cast = ST.uiController.skillAbilitySpellButtonHolder.GetChild(0).GetChild(0).gameObject;
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(cast);
        cast.GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => log.Exists(l => l.StartsWith("Choosing to Follow")), 600));
        Assert.Equal("Choosing to Follow: crypt_spider_1-1/2/Brute/0.5/0", log.Find(l => l.StartsWith("Choosing to Follow")));
    }

    // Seeds the random numbers so that the next 0–99 roll passes the test.
    static void Seed(System.Func<int, bool> roll)
    {
        for (int seed = 0; ; seed++)
        {
            Random.InitState(seed);
            if (roll(Random.Range(0, 100)))
            {
                Random.InitState(seed);
                return;
            }
        }
    }
}
