// The start's part for the overworld (walking and the party's trail, travel between
// areas, populating a level, sneaking and spotting, field talents and spells): what the first
// scene's designer set on the player, and the placeholder prefabs these jobs load by name.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    static void WireOverworld()
    {
        // The player follows an object only when a cutscene gives it one: none in the scene.
        PlayerController player = Manager<PlayerController>();
        Object.DestroyImmediate(player.targetMatch);
        player.targetMatch = null;
        // The camera follows the player.
        CameraController camera = Manager<CameraController>();
        Object.DestroyImmediate(camera.followTarget);
        camera.followTarget = player.gameObject;
        // The stealth button's looks: walking, sneaking.
        while (player.stealthSprites.Count < 2)
        {
            player.stealthSprites.Add(BlankSprite());
        }
        // The player finds its own paths (as the hero: hero blockers stop it).
        player.findPaths = player.gameObject.AddComponent<FindPathing>();

        // The teleport and whisper menu: a hidden location button (its loader takes the player to
        // the button's place), a hidden magic-word button (it enters the word it is named for),
        // each a label and two parts that measure a row, then a title.
        Transform menu = Manager<UIController>().locationSelectMenu.transform;
        // It opens mid-screen, over the field.
        menu.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        Transform location = Child("LocationButton", menu, true);
        LoadNewArea loader = location.gameObject.AddComponent<LoadNewArea>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(location.gameObject.AddComponent<Button>().onClick, loader.ActivateOnMouseDown);
        Transform word = Child("WordButton", menu, true);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(word.gameObject.AddComponent<Button>().onClick, Manager<UIController>().inputController.ApplyStringToInput);
        foreach (Transform button in new[] { location, word })
        {
            button.gameObject.SetActive(false);
            Labels(button.gameObject, 3, 0);
        }
        Children(menu.gameObject, 3);

        // The map's own camera, off until the map opens (spot checks pause while it shows).
        UIController mapUI = Manager<UIController>();
        mapUI.mapCamera = Child("MapCamera", mapUI.mapController.transform, false).gameObject.AddComponent<Camera>();
        mapUI.mapCamera.gameObject.SetActive(false);

        // The action and lore dropdowns: their picks (the last one blank, shown when nothing is
        // picked) call their handlers.
        UIController ui = Manager<UIController>();
        foreach (Dropdown dropdown in new[] { ui.actionDropdown, ui.loreDropdown })
        {
            while (dropdown.options.Count < 6)
            {
                dropdown.options.Add(new Dropdown.OptionData(dropdown.name + dropdown.options.Count));
            }
            dropdown.value = 5;
        }
        UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(ui.actionDropdown.onValueChanged, ui.ActionOption);
        UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(ui.loreDropdown.onValueChanged, ui.LoreOption);
        // The search dropdown: what to look for (ore, ingredients, monsters, secrets, items,
        // traps), the last pick blank.
        while (ui.searchDropdown.options.Count < 7)
        {
            ui.searchDropdown.options.Add(new Dropdown.OptionData("Search" + ui.searchDropdown.options.Count));
        }
        ui.searchDropdown.value = 6;
        UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(ui.searchDropdown.onValueChanged, ui.SearchOption);

        // What a dig may turn up: a loaf of bread (always).
        Manager<GameVariables>().stashBuriedPotentials.Add("Food/bread_loaf_1-1/Default/100");

        // A spell a hero may learn: Heal (protection magic, 3 MP and half that more a level, one
        // hero at a time), and the side buttons that cast a hero's spells (a button, its lock, two
        // parts spacing the row), cast out of combat.
        Manager<Database>().defaultSkillsHolder.mySpells.Add(Placeholders.Data(new SpellBase { iAmSpell = true, skillName = "Heal", skill_Text = "Heal", skill_Lvl = 1, cappedLevel = 5,
            skill_Cost = 3, skill_CostMultiplier = 0.5f, m_MagicType = SpellBase.MagicType.Protection, singleTarget = true, displayOnSideBar = true, inSpellBook = true, spellTier = 1 }));
        GameObject spellButton = ui.spellButton;
        Children(spellButton, 4);
        Button cast = spellButton.transform.GetChild(0).gameObject.AddComponent<Button>();
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(cast.onClick, Manager<SpellDetails>().SpellOutOfCombat, false);
        WireCastLevel(Manager<SpellDetails>());
        WireFieldWheel(Manager<UIJoystickController>(), Manager<RadialController>());

        // The floating text shown over the world (a text and an icon, each played by its
        // animator), in the two fonts it is written in.
        GameVariables gameVariables = Manager<GameVariables>();
        GameObject popUp = EngineLoop.NewPrefab("PopUpText");
        popUp.AddComponent<RectTransform>();
        CombatTextRiser riser = popUp.AddComponent<CombatTextRiser>();
        riser.combatText = Child("Text", popUp.transform, true).gameObject.AddComponent<Text>();
        riser.combatText.gameObject.AddComponent<Outline>();
        riser.combatTextAnimator = riser.combatText.gameObject.AddComponent<Animator>();
        riser.combatIconAnimator = Child("Icon", popUp.transform, true).gameObject.AddComponent<Animator>();
        riser.combatIconAnimator.gameObject.AddComponent<Image>();
        gameVariables.popUpGameObject = riser;
        while (gameVariables.popUpFont.Count < 2)
        {
            gameVariables.popUpFont.Add(new Font());
        }
        // Where each battle tune (a bank of 64) starts playing.
        SoundController sound = Manager<SoundController>();
        while (sound.combatMusicTime.Count < sound.combatMusic.Count)
        {
            sound.combatMusicTime.Add(0);
        }
    }
}

public static partial class GameScene
{
    // The cast level shown for the ability or spell picked on the skills panel has its arrows.
    static void WireCastLevel(SpellDetails spellDetails)
    {
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(NamedButton("CastLevelDown", spellDetails.spellLevelSetup.transform).onClick, spellDetails.ChangeCastLevel, -1);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(NamedButton("CastLevelUp", spellDetails.spellLevelSetup.transform).onClick, spellDetails.ChangeCastLevel, 1);
    }

    // The field wheel's eight wedges (their icons, each with its picture): a press closes the
    // wheel and takes the wedge's action (act, lore, sneak, talent, camp, map, torch, search), as
    // the pad's release does. The wedge and centre highlights are pictures of their own: the pad
    // acts only while the highlight is not the centre's.
    static void WireFieldWheel(UIJoystickController joystick, RadialController wheel)
    {
        wheel.radialWheel8Highlighter = BlankSprite("radialWheel8Highlighter");
        wheel.radialWheel8CenterHighlighter = BlankSprite("radialWheel8CenterHighlighter");
        while (wheel.iconSprites.Count < wheel.icons.Count)
        {
            wheel.iconSprites.Add(BlankSprite());
        }
        UnityEngine.Events.UnityAction[] options = { joystick.AttemptOption0, joystick.AttemptOption1, joystick.AttemptOption2, joystick.AttemptOption3,
            joystick.AttemptOption4, joystick.AttemptOption5, joystick.AttemptOption6, joystick.AttemptOption7 };
        for (int i = 0; i < options.Length; i++)
        {
            Button wedge = wheel.icons[i].gameObject.AddComponent<Button>();
            UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(wedge.onClick, joystick.ActivateRadialOutside, false);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(wedge.onClick, options[i]);
        }
    }

    // A level laid out for the overworld jobs: a crypt with spiders.
    public const string Crypt = "underground_Bleak_Halls_lvl1";

    // What a level's designer placed in it: the spawner's markers, the spawn areas.
    static void DesignLevel(string sceneName, SpawnEntites spawner)
    {
        if (sceneName == FirstScene)
        {
            // The first level is readied by the new game itself (Database.NewGame makes its record
            // and preloads its battle): its spawner is kept switched off, as a level's spawner is
            // once it has spawned, and its spawn controller points at the clock.
            spawner.gameObject.SetActive(false);
            spawner.spawnController.dnController = Manager<DayNightController>();
        }
        if (sceneName == Town)
        {
            DesignTown(spawner.transform.parent);
        }
        if (sceneName != Crypt)
        {
            return;
        }
        // Spiders (name/number), one a brute half again as big, one petrified.
        Marker(spawner, "crypt_spider_1-1/1", new Vector2(6, 0));
        Marker(spawner, "crypt_spider_1-1/2/Brute/0.5", new Vector2(9, 4));
        Marker(spawner, "crypt_spider_1-1/3/Petrified", new Vector2(-8, 3));
        // Spiders may come back, one every game day, up to four, on a patch of floor.
        SpawnController spawnController = spawner.spawnController;
        spawnController.maxMonsters = 4;
        spawnController.dungeonSpawnInterval = 1;
        GameObject area = new GameObject("SpawnArea", typeof(Tilemap));
        area.transform.SetParent(spawner.transform.parent, false);
        Tile floor = ScriptableObject.CreateInstance<Tile>();
        for (int x = 0; x < 3; x++)
        {
            area.GetComponent<Tilemap>().SetTile(new Vector3Int(-20 + x, -20, 0), floor);
        }
        SpawnRules rules = area.AddComponent<SpawnRules>();
        rules.whoCanSpawnHere = new List<string> { "crypt_spider_1-1" };
        spawnController.spawnRuleAreas.Add(rules);
    }

    // A town laid out for the overworld jobs: a townswoman who walks her day along a street.
    public const string Town = "town_Emerisk";

    static void DesignTown(Transform sceneRoot)
    {
        SceneController scene = sceneRoot.GetComponent<SceneController>();
        ContainerDataHandler containers = sceneRoot.GetComponentInChildren<ContainerDataHandler>();
        containers.townsfolkContainerTransform = Child("Townsfolk", sceneRoot, false);
        GameObject ysolde = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Townsfolk/Ysolde"), containers.townsfolkContainerTransform);
        ysolde.name = "Ysolde";
        // Her day: forty steps along the street, x 0 to 39.
        scene.townsfolkPathHolder = Child("TownsfolkPaths", sceneRoot, false);
        Transform path = Child("YsoldePath", scene.townsfolkPathHolder, false);
        for (int i = 0; i < 40; i++)
        {
            Transform step = Child("Step" + i, path, false);
            step.position = new Vector3(i, 0, -1);
            step.gameObject.AddComponent<TownsfolkPaths>();
        }
    }

    static void Marker(SpawnEntites spawner, string name, Vector2 at)
    {
        Transform marker = Child(name, spawner.transform, false);
        marker.position = at;
        marker.gameObject.AddComponent<SpriteRenderer>();
    }
}

public static partial class Placeholders
{
    static void RegisterOverworld()
    {
        // The marker left where the player clicked to walk.
        Prefab("Prefabs/Highlighters/position_highlighter");
        // The marks over a creature that notices something (?, !, lost, not worth it).
        for (int i = 1; i <= 4; i++)
        {
            Prefab("Prefabs/Highlighters/Attention" + i);
        }
        // The hole a dig leaves, one for each kind of ground.
        foreach (string surface in new[] { "dirt", "grass", "grit", "wood", "stone", "water", "path" })
        {
            Prefab("Prefabs/Effects/dig_spot_" + surface + "_1-1");
        }
        // A stash buried where a dig turned something up: it waits to be filled before it wakes,
        // holds its items in a container, and shows a highlighter once found.
        GameObject buried = Prefab("Prefabs/Items/buried_stash_1");
        StashController stash = buried.AddComponent<StashController>();
        stash.mySpriteRenderer = buried.GetComponent<SpriteRenderer>();
        stash.boxCollider = buried.AddComponent<BoxCollider2D>();
        stash.stashBase.noAwakeUntilReady = stash.stashBase.buried = true;
        stash.itemContainer = Part(buried, "Items").transform;
        stash.highlighter = Part(buried, "Highlighter");
        stash.highlighter.SetActive(false);
        stash.secretLink = null;

        // A townswoman who keeps a daily round.
        Sheet("Characters/Ysolde_atlas_1");
        GameObject ysolde = Entity("Prefabs/Townsfolk/Ysolde");
        EntityController townsfolk = ysolde.GetComponent<EntityController>();
        townsfolk.isTownsfolk = townsfolk.dailyBehaviors = true;
        townsfolk.findPaths = ysolde.AddComponent<FindPathing>();
        townsfolk.walkSpeed = townsfolk.animalMoveSpeed = 2;
        townsfolk.dbController = ysolde.AddComponent<DailyBehaviorController>();
        townsfolk.dbController.entityController = townsfolk;

        // The crypt's spider: a level 2 monster that wanders, comes in groups of one to three
        // and spawns twice as often as a monster of rate 1.
        Sheet("Characters/crypt_spider_1-1_atlas_1");
        EntityStats spider = Entity("Prefabs/Monsters/crypt_spider_1-1").GetComponent<EntityStats>();
        spider.isMonster = spider.entityController.isMonster = true;
        spider.LVL = 2;
        spider.STR = spider.AGI = spider.MND = spider.SPI = spider.RES = spider.SPD = 8;
        spider.myBuffer = Part(spider.gameObject, "Buffer");
        spider.entityController.findPaths = spider.gameObject.AddComponent<FindPathing>();
        spider.entityController.waterOverlay = Part(spider.gameObject, "WaterOverlay").AddComponent<SpriteRenderer>();
        spider.entityController.walkSpeed = spider.entityController.animalMoveSpeed = 2;
        spider.entityController.waitTime = 2;
        // It keeps watch and never stops to rest or work.
        spider.entityController.entityState.watching = true;
        spider.entityController.idles = spider.entityController.works = false;
        FeatController feats = spider.GetComponent<FeatController>();
        feats.spawnRate = 2;
        feats.maxSpawnNumber = 3;
        feats.defaultSpawnNumber = 1;
    }

    // A prefab with nothing but a sprite.
    public static GameObject Prefab(string path)
    {
        GameObject prefab = EngineLoop.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
        prefab.AddComponent<SpriteRenderer>().sprite = GameScene.BlankSprite();
        EngineLoop.RegisterAsset(path, prefab);
        return prefab;
    }
}
