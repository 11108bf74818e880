// The start's scene building: plays the part of the engine loading the game's scenes, which are
// not in the repository. The first scene gets one GameObject per manager that Tracker names (with
// that component, Tracker's fields pointing at them); every scene gets its SceneController and the
// services it points at. Serialized references that a loaded scene would have filled are filled
// the way the engine's deserializer would: a manager type gets the one manager, another component
// or a GameObject gets a child object of its own, an asset gets a blank placeholder.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    public const string FirstScene = "menu_start";

    // Components of the managers made for the first scene, by type.
    static readonly Dictionary<Type, Component> managers = new Dictionary<Type, Component>();

    // Per-scene services: a new instance in every scene, pointed at by that scene's SceneController.
    static readonly Type[] sceneServices = { typeof(ContainerDataHandler), typeof(MusicController), typeof(LoadNewArea) };

    // How many entries the designer gave the lists that the code indexes (the highest index the
    // code reads, or the count the code's comments and loops name).
    static readonly Dictionary<string, int> listSizes = new Dictionary<string, int>
    {
        { "BookController.infoTabImages", 2 }, { "ButtonHighlighter.mySprites", 2 }, { "BookController.infoTabImageSelection", 4 },
        { "ButtonLists.introButtons", 6 }, { "ButtonLists.saveLoadButtons", 13 }, { "ButtonLists.creditsButtons", 1 },
        { "ButtonLists.playerButtons", 6 }, { "ButtonLists.disarmButtons", 2 }, { "ButtonLists.sortButtons", 2 },
        { "ButtonLists.campingButtons", 28 }, { "ButtonLists.characterButtons", 6 },
        { "ButtonLocationManager.simplerUIDisbale", 3 }, { "ButtonLists.informationButtons", 2 },
        { "ButtonLists.controlsButtons", 1 }, { "CardController.allCards", 1 }, { "Database.introButtons", 6 },
        { "Database.selectAbilityButtons", 2 }, { "DayNightController.rotationControllers", 4 },
        { "Database.charImages", 2 },
        { "DayNightController.moonGems", 3 }, { "ExchangeController.toolSprites", 2 },
        { "GameVariables.chatBubbleSprites", 4 }, { "InteractionJoystick.characterMenus", 2 },
        { "KeyMapperController.textForJoystickReassignment", 8 }, { "RadialController.icons", 8 },
        { "RadialController.campSprite", 2 }, { "RespecController.statDisplays", 6 },
        { "RespecController.enhancedStatDisplays", 6 }, { "SceneController.innRestSpots", 12 },
        { "ToggleLight.campGroups", 3 }, { "UIController.subSpritesLore", 3 }, { "UIController.stashTiles", 7 },
        { "UIController.saveLoadButtons", 13 }, { "UIController.buttonLineUp", 8 }, { "UIController.statsLineUp", 8 },
        { "UIController.upperLeftButtons", 3 }, { "UIController.quickSlotLineUp", 1 },
        { "UIController.campingButtonLineUp", 13 }, { "UIController.abilityPointsDisplays", 3 },
        { "UIController.ui_playerSlots", 6 }, { "UIController.ui_playerSlotsI", 6 }, { "UIController.ui_SlotImages", 6 },
        { "UIController.ui_skillIndicators", 6 }, { "UIController.ui_abilityIndicators", 6 }, { "UIController.ui_traitIndicators", 6 },
        { "UIController.ui_playerSlotsLocs", 6 }, { "UIController.allIconPositions", 8 }, { "UIController.levelUpTabs", 6 },
        { "UIController.inventoryUIElements", 1 }, { "UIController.expandButtons", 4 }, { "UIController.borderUIElements", 1 },
        { "UIController.achievementElements", 1 }, { "UIController.settingsPreferencesElements", 1 },
        { "UIController.settingsUIElements", 1 }, { "UIController.creditsUIElements", 1 },
        { "UIController.combatResolutionUIElements", 1 }, { "UIController.monsterStatisticsUIElements", 1 },
        { "UIController.recipeUIElements", 1 }, { "UIController.detailedUIInfoUIElements", 1 },
        { "UIController.tutorialUIInfoUIElements", 1 }, { "UIController.questUIElements", 1 },
        { "UIController.instructionsUIElements", 1 }, { "UIController.campingUIElements", 1 },
        { "UIController.stashInventoryElements", 12 }, { "UIController.giveItemUIElements", 1 },
        { "UIController.ItemInvSlot", 4 }, { "UIController.stashSlots", 1 }, { "UIController.serviceButtons", 5 },
        { "UIController.itemMaterialFrames", 10 }, { "UIController.uniqueFrames", 5 },
        { "UIController.cycleQuestItemButtons", 2 }, { "UIController.backgroundsToScale", 1 },
        { "UIJoystickController.objectsList", 28 },
    };

    static readonly List<Component> composed = new List<Component>();

    static Sprite blankSprite;
    static readonly Assembly gameAssembly = typeof(Tracker).Assembly;

    // Starts the engine's part: the scene builder and the placeholder assets, then the first scene.
    public static void Boot()
    {
        EngineLoop.sceneBuilder = Build;
        Placeholders.Register();
        RegisterWorldPrefabs();
        SceneManager.LoadScene(FirstScene);
        EngineLoop.RunFrames(1);
    }

    // Boots and runs the player loop until the intro has scrolled and the main menu waits.
    public static bool BootToMenu()
    {
        Boot();
        return EngineLoop.RunUntil(InMenu, 3000);
    }

    public static bool InMenu()
    {
        // The intro shows the menu's buttons when it has scrolled (or been skipped).
        return Tracker.ST != null && Tracker.ST.database.introButtons[0].activeSelf;
    }

    // A fresh engine for the next run in the same process: no objects, no singletons.
    public static void Reset()
    {
        EngineLoop.Reset();
        // Fresh placeholder assets too: a run may have changed a prefab's data.
        EngineLoop.ClearAssets();
        EngineInput.Reset();
        PlayerPrefs.DeleteAll();
        managers.Clear();
        foreach (Type type in gameAssembly.GetTypes())
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.IsLiteral || field.IsInitOnly)
                {
                    continue;
                }
                // The "one instance" flags and singleton references the game's Awakes set.
                bool existFlag = field.FieldType == typeof(bool) && field.Name.ToLower().Contains("exist");
                bool singleton = field.FieldType == type;
                if (existFlag || singleton)
                {
                    field.SetValue(null, existFlag ? (object)false : null);
                }
            }
        }
    }

    // Managers that keep themselves across scene loads with DontDestroyOnLoad: root objects.
    static readonly Type[] persistentRoots =
    {
        typeof(CameraController), typeof(DayNightController), typeof(PlayerController), typeof(ShadowController),
        typeof(SoundController), typeof(UIController),
    };

    // The first scene holds the managers: Tracker's object comes first so that its Awake runs first,
    // then the scene's SceneController (UIController.Awake reads it), then the rest, the Database on
    // the GameManager root that it keeps across loads.
    static void Build(string sceneName)
    {
        bool firstScene = Tracker.ST == null;
        GameObject root = null;
        // Images kept from an earlier scene show what the game has put on them.
        HashSet<Image> kept = new HashSet<Image>(Object.FindObjectsOfType<Image>(true));
        if (firstScene)
        {
            managers.Clear();
            AddManager(typeof(Tracker), new GameObject("Tracker"), null);
        }
        GameObject sceneRoot = new GameObject("SceneManager");
        SceneController sceneController = sceneRoot.AddComponent<SceneController>();
        sceneController.sceneName = sceneName;
        sceneController.inMenu = sceneName.StartsWith("menu");
        sceneController.inCombat = sceneName.Contains("combat");
        sceneController.combatName = CombatNameOf(sceneName);
        Dictionary<Type, Component> local = new Dictionary<Type, Component> { { typeof(SceneController), sceneController } };
        if (firstScene)
        {
            // The managers, the UI controller (which orchestrates the panels at Start) after them,
            // and the Database (which starts the game) last, on the GameManager root that it keeps
            // across loads and that holds the other managers.
            List<Type> order = new List<Type>();
            foreach (FieldInfo field in typeof(Tracker).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType;
                if (typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly == gameAssembly && !order.Contains(type)
                    && type != typeof(Tracker) && type != typeof(UIController) && type != typeof(Database))
                {
                    order.Add(type);
                    AddManager(type, new GameObject(field.Name), null);
                }
            }
            AddManager(typeof(UIController), new GameObject("MainCanvas", typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.EventSystems.EventSystem)), null);
            root = new GameObject("GameManager");
            AddManager(typeof(Database), root, null);
            Manager<Tracker>().transform.SetParent(root.transform, false);
            foreach (Type type in order)
            {
                if (Array.IndexOf(persistentRoots, type) < 0)
                {
                    managers[type].transform.SetParent(root.transform, false);
                }
            }
            // The key mapper is a part of its window in the settings UI (it hides that window).
            managers[typeof(KeyMapperController)].transform.SetParent(Child("KeyMappingWindow", Manager<UIController>().transform, false), false);
            // The info tips panel is a window of the UI: its parts are UI objects.
            managers[typeof(InfoController)].gameObject.AddComponent<RectTransform>().SetParent(Manager<UIController>().transform, false);
        }
        foreach (Type type in sceneServices)
        {
            GameObject service = new GameObject(type.Name);
            service.transform.SetParent(sceneRoot.transform, false);
            local[type] = service.AddComponent(type);
        }
        WireFog(sceneController);
        if (sceneController.inCombat)
        {
            BuildCombat(sceneRoot.transform, local);
        }
        else if (!sceneController.inMenu || sceneName == FirstScene)
        {
            // A level has a spawner, whose entity container carries the level's spawn rules. The
            // first scene is the first level too: a new game goes on in it under the level's name.
            SpawnEntites spawner = Child("SpawnEntites", sceneRoot.transform, false).gameObject.AddComponent<SpawnEntites>();
            spawner.entityContainer = Child("EntityContainer", sceneRoot.transform, false).gameObject;
            spawner.spawnController = spawner.entityContainer.AddComponent<SpawnController>();
            // The scene's container data points at that same entity container (SpawnEntites.Awake
            // takes it from there).
            ((ContainerDataHandler)local[typeof(ContainerDataHandler)]).entityContainerTransform = spawner.entityContainer.transform;
            // The heroes it places go in the scene's hero container.
            spawner.heroContainer = Child("HeroContainer", sceneRoot.transform, false).gameObject;
            ((ContainerDataHandler)local[typeof(ContainerDataHandler)]).heroContainerTransform = spawner.heroContainer.transform;
            local[typeof(SpawnEntites)] = spawner;
            DesignLevel(sceneName, spawner);
            DesignTrainingGrounds(sceneName, spawner);
        }
        if (firstScene)
        {
            WireManagers(root);
            WireWorldData(sceneController);
            WireCombatManagers();
            foreach (Component manager in new List<Component>(managers.Values))
            {
                Fill(manager, local, 0);
            }
            foreach (Component part in composed)
            {
                if (part is MonoBehaviour)
                {
                    Fill(part, local, 0);
                }
            }
            composed.Clear();
            WireChildren();
            WireCharacterCreation();
            WireOverworld();
            WireWorldState();
            WireTutorials(local);
            WireStory();
            WireProgression();
            WireCrafting();
            WireShop();
            WireCombat();
        }
        foreach (Component component in local.Values)
        {
            Fill(component, local, 0);
        }
        // Missing art is a blank placeholder: an image that the designer placed shows a sprite.
        foreach (Image image in Object.FindObjectsOfType<Image>(true))
        {
            if (image.sprite == null && !kept.Contains(image))
            {
                image.sprite = BlankSprite();
            }
        }
    }

    // What the first scene's designer put together by hand: objects shared by several managers,
    // the parts of the player and the camera, and the lists that the managers index.
    static void WireManagers(GameObject root)
    {
        Tracker tracker = Manager<Tracker>();
        tracker.gameManager = root;
        tracker.player = Manager<PlayerController>().gameObject;
        tracker.camera = Manager<CameraController>().gameObject;
        tracker.partyManager = Manager<PartyController>().gameObject;
        tracker.universalInvoker = Manager<Invoker>().gameObject;
        tracker.testRunner = Manager<FindPathing>().gameObject;
        tracker.itemInvoker = Manager<ItemUseController>().gameObject;

        // The player is the leading hero's body in the world, kept with the managers; its control
        // is off in the menu until a new game turns it on (Database.NewGame).
        Manager<PlayerController>().enabled = false;
        tracker.player.transform.SetParent(root.transform, false);
        tracker.player.name = "Player";
        Compose(tracker.player, typeof(EntityController), typeof(SwappedTextures), typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D));
        Compose(Child("Rim", tracker.player.transform, false).gameObject);
        Compose(Child("RimLighting", tracker.player.transform.GetChild(0), false).gameObject, typeof(FakeRimLighting), typeof(SpriteRenderer), typeof(SpriteMask));
        Compose(Child("Shadows", tracker.player.transform, false).gameObject, typeof(EntityShadow));

        CameraController cameraController = Manager<CameraController>();
        cameraController.tag = "MainCamera";
        for (int i = 0; i < 4; i++)
        {
            // The camera's fourth child is the collider that clears the fog around the player.
            Child(i == 3 ? "PlayerCollider" : "CameraChild" + i, cameraController.transform, false);
        }
        cameraController.transform.GetChild(3).gameObject.AddComponent<BoxCollider2D>();
        for (int i = 0; i < 13; i++)
        {
            // The main camera and the twelve layer cameras.
            GameObject go = i == 0 ? cameraController.gameObject : Child("LayerCamera" + i, cameraController.transform, false).gameObject;
            cameraController.cameras.Add(go.AddComponent<Camera>());
            cameraController.pixelCameras.Add(go.AddComponent<UnityEngine.U2D.PixelPerfectCamera>());
        }
        // Each layer's camera field points at its own layer camera (it draws into that layer's
        // texture; the main camera draws to the screen).
        string[] layerCameras = { "lightCam", "secondaryLightCam", "shadowCasterCam", "subGlowCam", "entityCam", "glowCam", "topGlowCam", "fogCam", "topsCam", "shadowsCam", "noShadowsCam", "secondFloorShadowCam" };
        for (int i = 0; i < layerCameras.Length; i++)
        {
            typeof(CameraController).GetField(layerCameras[i]).SetValue(cameraController, cameraController.cameras[i + 1]);
        }
        Manager<PlayerController>().mainCamera = cameraController.cameras[0];
        UIController ui = Manager<UIController>();
        // The fog mask sits on a holder that is sized to the view (the camera keeps its own scale).
        ui.fogMaskRenderer = Child("FogMask", Child("FogMaskHolder", cameraController.transform, false), false).gameObject.AddComponent<SpriteRenderer>();
        Children(ui.fogMaskRenderer, 4);

        GameVariables gameVariables = Manager<GameVariables>();
        for (int i = 0; i < 8; i++)
        {
            // One surface tilemap each for dirt, grass, grit, wood, stone, water, path and carpet.
            gameVariables.surfaceNameGenerators.Add(Child("SurfaceNames" + i, gameVariables.transform, false).gameObject.AddComponent<UnityEngine.Tilemaps.Tilemap>());
        }
    }

    // Parts of an object that the scene's designer put together; their scripts are filled later.
    static void Compose(GameObject go, params Type[] parts)
    {
        foreach (Type part in parts)
        {
            composed.Add(go.AddComponent(part));
        }
    }

    // Objects whose children the code reaches by index: the children the designer gave them; and
    // the scene's starting state.
    static void WireChildren()
    {
        UIController ui = Manager<UIController>();
        // Panels that open on demand are hidden in the scene.
        foreach (GameObject panel in new[] { ui.scrollController.gameObject, ui.inputScroll, ui.inputController.gameObject, ui.alertScroll, ui.alertController.gameObject, ui.bookController.gameObject, ui.noteController.gameObject,
            Manager<StatTrackerController>().gameObject })
        {
            panel.SetActive(false);
        }
        // The menu's buttons appear when the intro has scrolled.
        foreach (GameObject button in Manager<Database>().introButtons)
        {
            button.SetActive(false);
        }
        // The scene opens with the settings flag set: UIController.Start's ToggleSettings closes
        // every panel, and CheckForMenus restarts time, so that the intro can scroll.
        ui.settingsToggle = true;
        Children(ui.saveLoadTab, 1);
        foreach (GameObject button in ui.saveLoadButtons)
        {
            Children(button, 1);
        }
        Children(ui.iaJoyStick, 3);
        foreach (GameObject slot in ui.ui_playerSlots)
        {
            // A party slot's parts after the first are moved onto their slot places at start.
            Children(slot, 4);
        }
        // The camping panel's first part is its camp-or-leave button.
        Children(ui.campingUIElements[0], 1);
        // The ability-point counters each sit on a badge of their own (shown while points wait).
        foreach (Text display in ui.abilityPointsDisplays)
        {
            display.transform.SetParent(Child(display.name + "Badge", ui.transform, true), false);
        }
        // The inventory slot template: a frame holding the slot that shows the item.
        Children(ui.slotTemplate, 1);
        foreach (GameObject button in ui.statsLineUp)
        {
            Children(button, 1);
        }
        // The on-screen thumbsticks and their settings dummies: a ring image holding its handle.
        ButtonLocationManager sticks = Manager<ButtonLocationManager>();
        foreach (GameObject stick in new[] { sticks.leftDummyThumbstick, sticks.rightDummyThumbstick, ui.fixedJoystick.gameObject, ui.iaJoyStick })
        {
            if (stick.GetComponent<Image>() == null)
            {
                stick.AddComponent<Image>();
            }
            Children(stick, 3);
        }
        Children(sticks.dynamicThumbsticksButton, 2);
        Children(Manager<ButtonLocationManager>().rightDummyThumbstick, 1);
        WireOptions();
    }

    static void Children(Object parent, int count)
    {
        Transform transform = parent is GameObject go ? go.transform : ((Component)parent).transform;
        while (transform.childCount < count)
        {
            // A UI object's parts are images.
            Transform child = Child(parent.name + "Child" + transform.childCount, transform, false);
            if (child is RectTransform)
            {
                child.gameObject.AddComponent<Image>();
            }
        }
    }

    static T Manager<T>() where T : Component
    {
        return (T)managers[typeof(T)];
    }

    static Component AddManager(Type type, GameObject go, Transform parent)
    {
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        Component component = go.AddComponent(type);
        managers[type] = component;
        return component;
    }

    // Fills the null serialized references of a script the way a loaded scene would have them.
    static void Fill(Component script, Dictionary<Type, Component> local, int depth)
    {
        // The spawner's children are its spawn markers and the party manager's its heroes (both are
        // cleared and read as such): what they point at stands beside them.
        Transform holder = script is SpawnEntites || script is PartyController ? script.transform.parent : script.transform;
        // The script's own classes and the outside packages' base classes (not the engine's).
        for (Type type = script.GetType(); type != null && type != typeof(MonoBehaviour) && (type.Namespace == null || !type.Namespace.StartsWith("UnityEngine")); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (!IsSerialized(field))
                {
                    continue;
                }
                if (field.GetValue(script) is System.Collections.IList list && list.Count == 0 && !field.FieldType.IsArray)
                {
                    Type element = field.FieldType.GetGenericArguments()[0];
                    int size;
                    if (!listSizes.TryGetValue(type.Name + "." + field.Name, out size) && element == typeof(AudioClip))
                    {
                        // Sound banks: the code picks clips by index or at random.
                        size = 64;
                    }
                    for (int i = 0; i < size; i++)
                    {
                        list.Add(Make(element, field.Name + i, holder, local, depth + 1) ?? (element.IsValueType ? Activator.CreateInstance(element) : null));
                    }
                    continue;
                }
                if (!IsNull(field.GetValue(script)))
                {
                    continue;
                }
                object value = Make(field.FieldType, field.Name, holder, local, depth);
                if (value != null)
                {
                    field.SetValue(script, value);
                }
            }
        }
    }

    static bool IsNull(object value)
    {
        return value == null || (value is Object obj && obj == null);
    }

    static bool IsSerialized(FieldInfo field)
    {
        if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized || field.IsDefined(typeof(HideInInspector), true))
        {
            return false;
        }
        return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
    }

    static object Make(Type type, string name, Transform parent, Dictionary<Type, Component> local, int depth)
    {
        if (local.TryGetValue(type, out Component service) || managers.TryGetValue(type, out service))
        {
            return service;
        }
        if (typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type) && (type.Assembly != gameAssembly || name.StartsWith("my")))
        {
            // The script's own object's parts ("anim", "mySpriteRenderer", "myEntityController").
            Component own = parent.GetComponent(type) ?? (name.StartsWith("my") ? parent.GetComponentInChildren(type) : null);
            if (own != null)
            {
                return own;
            }
        }
        if (type == typeof(GameObject))
        {
            GameObject go = Child(name, parent, false).gameObject;
            if (go.transform is RectTransform && name.EndsWith("Box") && !name.ToLower().EndsWith("checkbox"))
            {
                // A box (not a check box) is a label that the code writes into.
                go.AddComponent<Text>().font = new Font();
            }
            else if (go.transform is RectTransform)
            {
                // Most parts of the UI are images; the ones named buttons are buttons.
                go.AddComponent<Image>();
            }
            if (name.Contains("Button"))
            {
                // A button: its image, with an icon and a label.
                go.AddComponent<Button>();
                Children(go, 2);
            }
            return go;
        }
        if (type == typeof(Transform) || type == typeof(RectTransform))
        {
            Transform transform = Child(name, parent, type == typeof(RectTransform));
            if (transform is RectTransform)
            {
                transform.gameObject.AddComponent<Image>();
            }
            return transform;
        }
        if (type == typeof(Camera) && managers.ContainsKey(typeof(CameraController)))
        {
            // The scene's camera.
            return Manager<CameraController>().GetComponent<Camera>();
        }
        if (type == typeof(Sprite))
        {
            return BlankSprite();
        }
        if (type == typeof(Font))
        {
            return new Font();
        }
        if (type == typeof(Material))
        {
            return new Material(Shader.Find("Sprites/Default"));
        }
        if (type == typeof(TextAsset))
        {
            return new TextAsset("");
        }
        if (type == typeof(AudioClip))
        {
            return AudioClip.Create(name, 44100, 1, 44100, false);
        }
        if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && (type.Assembly != gameAssembly || depth <= 1 && !IsWorldObject(type)))
        {
            // UI parts (graphics, controls, pointer receivers) sit on UI objects.
            bool ui = typeof(Graphic).IsAssignableFrom(type) || typeof(UnityEngine.EventSystems.IEventSystemHandler).IsAssignableFrom(type);
            Transform child = Child(name, parent, ui);
            Component component = child.gameObject.AddComponent(type);
            if (component is Text text)
            {
                text.font = new Font();
            }
            if (component is AudioSource source)
            {
                // A source has the clip the designer set on it.
                source.clip = AudioClip.Create(name, 44100, 1, 44100, false);
            }
            if (component is Selectable && child.GetComponent<Graphic>() == null)
            {
                // A control shows itself with an image.
                child.gameObject.AddComponent<Image>();
            }
            if (type.Assembly == gameAssembly)
            {
                // A script the scene holds once: every reference to its type points at it.
                managers[type] = component;
                Fill(component, local, depth + 1);
            }
            return component;
        }
        if (type == typeof(Collider2D))
        {
            return Child(name, parent, false).gameObject.AddComponent<BoxCollider2D>();
        }
        return null;
    }

    // Things in the world (characters, items, combat, clickable or visible objects) are placed in
    // a scene by its designer or spawned by the game: a reference to one is a selection, left empty.
    static readonly Type[] worldTypes =
    {
        typeof(EntityStats), typeof(CombatCycler), typeof(CombatCalculator), typeof(ItemBase), typeof(WeaponController),
        typeof(ShieldController), typeof(ShopController), typeof(FeatController), typeof(StatChange), typeof(TutorialController),
        typeof(CombatAbilities), typeof(SpawnEntites), typeof(ProjectileController), typeof(QuestListener), typeof(CombatTextRiser), typeof(InteractionProxy),
    };

    static bool IsWorldObject(Type type)
    {
        const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        return Array.IndexOf(worldTypes, type) >= 0 || type.GetMethod("OnMouseDown", any) != null
            || type.GetMethod("OnMouseUp", any) != null || type.GetMethod("OnBecameVisible", any) != null;
    }

    // A child object; under a UI object children are UI objects too.
    static Transform Child(string name, Transform parent, bool rect)
    {
        GameObject go = rect || parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    // A button that the designer put in a panel, named for what it does.
    static Button NamedButton(string name, Transform panel)
    {
        Transform part = Child(name, panel, true);
        part.gameObject.AddComponent<Image>();
        return part.gameObject.AddComponent<Button>();
    }

    // The buttons of a window that the code hands the pad and the keys (a ButtonLists list): the
    // window's parts in the order the code's indexes imply, placed as the designer laid them out,
    // in rows of `columns` from the top left (the pad finds the next button by its place), or
    // from `origin` where the window sits beside another that the pad walks with it.
    static void PadButtons(List<GameObject> list, int columns, params GameObject[] parts)
    {
        PadButtons(list, columns, new Vector3(200, 600, 0), parts);
    }

    static void PadButtons(List<GameObject> list, int columns, Vector3 origin, params GameObject[] parts)
    {
        list.Clear();
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].transform.position = origin + new Vector3(150 * (i % columns), -40 * (i / columns), 0);
            list.Add(parts[i]);
        }
    }

    // Parts that stand in a window, so that they show and hide with it, moved there with their
    // places kept (the pad finds the next part by its place).
    static void InWindow(Transform window, params Component[] parts)
    {
        foreach (Component part in parts)
        {
            part.transform.SetParent(window, true);
        }
    }

    static void InWindow(Transform window, params GameObject[] parts)
    {
        InWindow(window, System.Array.ConvertAll(parts, part => part.transform));
    }

    // What a pointer event on a part of the UI calls (its event trigger's entry for that event).
    static UnityEngine.EventSystems.EventTrigger.TriggerEvent OnPointer(GameObject part, UnityEngine.EventSystems.EventTriggerType eventID)
    {
        UnityEngine.EventSystems.EventTrigger trigger = part.GetComponent<UnityEngine.EventSystems.EventTrigger>() ?? part.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger.triggers.Add(new UnityEngine.EventSystems.EventTrigger.Entry { eventID = eventID });
        return trigger.triggers[trigger.triggers.Count - 1].callback;
    }

    public static Sprite BlankSprite()
    {
        if (blankSprite == null)
        {
            blankSprite = BlankSprite("Blank");
        }
        return blankSprite;
    }

    // Missing art of its own: a blank picture under the name the code reads.
    static Sprite BlankSprite(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32);
        sprite.name = name;
        return sprite;
    }
}
