// The start's part for the world jobs (interaction, doors and traps, fog of war, the clock, camp):
// the designer's data that the managers carry (the fog-of-war test rings, the camp music effects),
// the fog of war that every level holds, the map's, the camp panel's and the lock panel's parts and
// buttons, objects a level's designer places (a trap among them), and the placeholder prefabs those
// jobs instantiate.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    // Radii of the fog test rings: in the dark, by night and by day.
    const int DarkSight = 2, NightSight = 4, DaySight = 6;

    static void WireWorldData(SceneController sceneController)
    {
        sceneController.fogBlockerTilemap.GetComponent<FogInteractionController>().playerCollider = PlayerCollider();
        // The collider that clears the fog it touches is a body (fog tiles are static), on the
        // layer that clicks and queries pass through.
        PlayerCollider().AddComponent<Rigidbody2D>();
        PlayerCollider().layer = LayerMask.NameToLayer("Ignore Raycast");
        WireMap();
        GameVariables gameVariables = Manager<GameVariables>();
        Ring(gameVariables.fogRingTestLocationsDark, DarkSight);
        Ring(gameVariables.fogRingTestLocationsNight, NightSight);
        Ring(gameVariables.fogRingTestLocationsDay, DaySight);
        // A random camp effect raises one of the six stats.
        Manager<RandomEffectController>().campingEffects.AddRange(new[] { "modSTR", "modAGI", "modMND", "modSPI", "modRES", "modSPD" });
    }

    // What the world jobs' managers hold when the scene opens (the map has no waypoint dropped),
    // the camp panel's parts, the retry timers' warnings, the interaction disc's node, and the
    // buttons of the camp, map and lock panels.
    static void WireWorldState()
    {
        MapController map = Manager<MapController>();
        Object.DestroyImmediate(map.wayPoint);
        map.wayPoint = null;
        // The camp panel: its centre, the tiredness display (holding the tiredness text) and the
        // display beside it.
        UIController ui = Manager<UIController>();
        Transform campPanel = Child("CampPanel", ui.transform, true);
        ui.campCenter.transform.SetParent(campPanel, false);
        Children(campPanel.gameObject, 3);
        Manager<ToggleLight>().tiredText.transform.SetParent(campPanel.GetChild(1), false);
        // The camp duties: the hero button template (an icon), and per duty (aid, watch, music)
        // its holder, whose first part is the empty seat, and the icon template of the hero on it.
        foreach (GameObject template in new[] { ui.playerButton, ui.assignedFAHero, ui.assignedKWHero, ui.assignedPMHero })
        {
            Children(template, 1);
            template.SetActive(false);
        }
        foreach (Transform holder in new[] { ui.fAHeroHolder, ui.kWHeroHolder, ui.pMHeroHolder })
        {
            Children(holder, 1);
        }
        // The pop-up of a gem found shows the gem as its first part.
        Children(ui.popUpGem, 1);
        // The identify button's timer is one of its own, following the chosen item's identify
        // counter (the lock panel's timer follows the lock).
        ui.identifyButtonTimer = Child("IdentifyTimer", ui.transform, true).gameObject.AddComponent<ButtonTimer>();
        ui.identifyButtonTimer.identify = true;
        ui.identifyButtonTimer.warningText = Child("IdentifyWarning", ui.identifyButtonTimer.transform, true).gameObject.AddComponent<Text>();
        // A retry timer's warning (shown while the timer runs) is a text in a box of its own.
        foreach (ButtonTimer timer in Object.FindObjectsOfType<ButtonTimer>(true))
        {
            Transform box = Child(timer.name + "Warning", timer.transform, true);
            box.gameObject.AddComponent<UnityEngine.UI.Image>();
            timer.warningText.transform.SetParent(box, false);
        }
        // The interaction disc's node: the button standing for one object in reach, whose first part
        // is the object's icon and whose second the mark of a trap on it (hidden).
        Object.DestroyImmediate(ui.interactionJoystick.proxyTest);
        GameObject node = Prefab("ProxyNode", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(InteractionProxy));
        InteractionProxy proxy = node.GetComponent<InteractionProxy>();
        proxy.thisRect = (RectTransform)node.transform;
        proxy.mySprite = node.GetComponent<UnityEngine.UI.Image>();
        Children(node, 2);
        proxy.myChildsImage = node.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>();
        node.transform.GetChild(1).gameObject.SetActive(false);
        ui.interactionJoystick.proxyTest = node;
        // The duty buttons list the heroes who may take their duty (the controller knows them as
        // its camp buttons 24 to 26); a hero's button (its icon named for hero and duty) gives
        // that hero the duty. The last camp button stops a rest (it shows while time runs on).
        RectTransform[] duties = { ui.firstAidButton, ui.keepWatchButton, ui.playMusicButton };
        string[] dutyNames = { "Aid", "Watch", "Music" };
        for (int i = 0; i < duties.Length; i++)
        {
            UnityEditor.Events.UnityEventTools.AddStringPersistentListener(duties[i].gameObject.AddComponent<Button>().onClick, ui.GeneratePlayerButtons, dutyNames[i]);
        }
        GameObject hero = ui.playerButton.transform.GetChild(0).gameObject;
        Button pick = hero.AddComponent<Button>();
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<GameObject>(pick.onClick, ui.SelectCharacter, hero);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(pick.onClick, ui.SetPlayerRole);
        GameObject stop = ui.campingButtonLineUp[ui.campingButtonLineUp.Count - 1];
        stop.name = "StopResting";
        UnityEditor.Events.UnityEventTools.AddPersistentListener(stop.GetComponent<Button>().onClick, Manager<TimeController>().StopAdvance);
        WireCampButtons(ui);
        WireDials(Manager<DayNightController>());

        // The map's buttons: close it, drop a waypoint, walk to the waypoint.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(map.closeButton.onClick, map.CloseDelay);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(map.waypointButton.onClick, map.PrepareToDropMarker);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(map.walkerButton.onClick, map.WalkToWaypoint);
        WireMapButtonsHover(map);

        // The lock panel's buttons: pick the lock, use the key, disarm the trap, break in with a
        // pickaxe, close. The controller steps through them (the key's second).
        DisarmController disarm = ui.disarmController;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(disarm.pickLockButton.onClick, disarm.PickLock);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(disarm.unlockButton.onClick, disarm.UseKey);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(disarm.disarmButton.onClick, disarm.DisarmTrap);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(disarm.pickAxeButton.onClick, disarm.PickAxe);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(disarm.closeButton.onClick, disarm.CloseDisarmController);
        Manager<ButtonLists>().disarmButtons.Clear();
        foreach (Button button in new[] { disarm.pickLockButton, disarm.unlockButton, disarm.disarmButton, disarm.pickAxeButton, disarm.closeButton })
        {
            Manager<ButtonLists>().disarmButtons.Add(button.gameObject);
        }
        WireCarriedStashLock(disarm);
    }

    // While the pointer is over one of the map's buttons, a press or release there neither drags
    // the map nor drops a waypoint under the button.
    static void WireMapButtonsHover(MapController map)
    {
        foreach (Button button in new[] { map.closeButton, map.waypointButton, map.walkerButton })
        {
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(OnPointer(button.gameObject, EventTriggerType.PointerEnter), map.DoNotDrag);
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(OnPointer(button.gameObject, EventTriggerType.PointerExit), map.YouMayDrag);
        }
    }

    // A locked or trapped stash carried in the inventory shows its own pick and disarm buttons
    // beside the inventory's open-chest button (hidden until such a stash is picked); the pick
    // button's retry timer follows the stash's lock, its warning in a box of its own.
    static void WireCarriedStashLock(DisarmController disarm)
    {
        disarm.uiPickLockButton.transform.SetParent(Manager<UIController>().openChestButton.transform.parent, false);
        disarm.uiDisarmButton.transform.SetParent(Manager<UIController>().openChestButton.transform.parent, false);
        ButtonTimer timer = disarm.uiPickLockButton.gameObject.AddComponent<ButtonTimer>();
        timer.pickLockStash = true;
        timer.thisSlider = Child("PickLockTimer", disarm.uiPickLockButton.transform, true).gameObject.AddComponent<Slider>();
        Transform box = Child("PickLockWarning", disarm.uiPickLockButton.transform, true);
        box.gameObject.AddComponent<UnityEngine.UI.Image>();
        timer.warningText = Child("Text", box, true).gameObject.AddComponent<Text>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(disarm.uiPickLockButton.onClick, disarm.PickLock);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(disarm.uiDisarmButton.onClick, disarm.DisarmTrap);
        disarm.uiPickLockButton.gameObject.SetActive(false);
        disarm.uiDisarmButton.gameObject.SetActive(false);
    }

    // The camp panel's time buttons, in the order the controller knows them: time on at 3× (0)
    // and at 2× (1), each of which stays while the rest hide; rest 1, 2, 4, 8, 12 and 24 hours
    // (2–7); till night (8, hidden at night); till healed (9, where a stop sends the pad: "continue
    // resting"; hidden at an inn); till morning (10, hidden by day); the days chosen (11); the stop
    // (12, the last). The code fixes 0, 1, 8, 10 and the last; the others keep the order of the
    // controller's handlers. Beside the days count its arrows (a camping count may drop to 0), and
    // the two moon buttons, shown once the word "zenith" is known. Beside the action bar's camp
    // button, the inn's offer: it asks to stay for the scene's price.
    static void WireCampButtons(UIController ui)
    {
        // The camp's parts stand in the camp window (campingUIElements[0], which ToggleCampingUI
        // shows, as the time buttons' panel does): the days, the moon buttons, the duty buttons.
        Transform camp = ui.campingUIElements[0].transform;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("SuggestInnStay", ui.buttonLineUp[2].transform.parent).onClick, ui.SuggestInnStay);
        TimeController time = Manager<TimeController>();
        UnityEngine.Events.UnityAction[] rests = { time.AdvanceTime2X, time.AdvanceTime, time.AdvanceTime1H, time.AdvanceTime2H, time.AdvanceTime4H,
            time.AdvanceTime8H, time.AdvanceTime12H, time.AdvanceTime24H, time.RestUntilNight, time.RestUntilHealed, time.RestUntilMorning, time.AdvanceTimeXDays };
        for (int i = 0; i < rests.Length; i++)
        {
            ui.campingButtonLineUp[i].name = rests[i].Method.Name;
            UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.campingButtonLineUp[i].GetComponent<Button>().onClick, rests[i]);
        }
        Transform days = Child("CampDays", camp, true);
        ui.campDaysNumberDisplay.transform.SetParent(days, false);
        foreach (int step in new[] { -1, 1 })
        {
            Button arrow = NamedButton(step < 0 ? "DaysDown" : "DaysUp", days);
            UnityEditor.Events.UnityEventTools.AddIntPersistentListener(arrow.onClick, ui.ChangeAmountToImpliment, step);
        }
        foreach (UnityEngine.Events.UnityAction rest in new UnityEngine.Events.UnityAction[] { time.RestUntilMoonRise, time.RestUntilMoonSet })
        {
            Button moon = NamedButton(rest.Method.Name, camp);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(moon.onClick, rest);
            time.moonButtons.Add(moon.gameObject);
            moon.gameObject.SetActive(false);
        }
        // The pad's camp buttons (ToggleLight.SetCampingHighlightButtons): the time buttons in
        // their order (0–12; at a camp the pad starts on 9, till healed), the days' down arrow and
        // the moon buttons (13–15); no part stands at 16–23 (their blanks stay hidden); the duty
        // buttons (24–26, which the code reads); the days' up arrow (27: at an inn, where the
        // nights are chosen first, the pad starts there).
        List<GameObject> lists = Manager<ButtonLists>().campingButtons;
        List<GameObject> parts = new List<GameObject>(ui.campingButtonLineUp) { days.Find("DaysDown").gameObject };
        parts.AddRange(time.moonButtons);
        while (parts.Count < 24)
        {
            lists[parts.Count].SetActive(false);
            parts.Add(lists[parts.Count]);
        }
        parts.AddRange(new[] { ui.firstAidButton.gameObject, ui.keepWatchButton.gameObject, ui.playMusicButton.gameObject, days.Find("DaysUp").gameObject });
        PadButtons(lists, 4, parts.ToArray());
        InWindow(camp, ui.firstAidButton, ui.keepWatchButton, ui.playMusicButton);
        // The pad's hero buttons (ToggleLight puts them over the seated heroes): a press is that
        // hero's click (UIJoystickController.CharacterButtonInteract).
        List<GameObject> heroes = Manager<ButtonLists>().characterButtons;
        for (int i = 0; i < heroes.Count; i++)
        {
            UnityEditor.Events.UnityEventTools.AddIntPersistentListener(heroes[i].AddComponent<Button>().onClick, Manager<UIJoystickController>().CharacterButtonInteract, i);
        }
    }

    // The sun and moon dials (their angle in radians): the sun first (the moon rests skip it, Sun
    // Nova reads its risen), tied to the day cycle, a turn a day: up at noon, down at midnight;
    // then the moons where the code reads them (Tethrys 1, Gammon 2, Miala 3), tied to the global
    // time, a turn in 3, 4 and 5 days. The code finds a moon's bonus and gem by its name. The
    // list's four entries were the one dial the scene builder made; the moons are copies of it.
    static void WireDials(DayNightController dayNight)
    {
        string[] names = { "SunDial", "MoonDialTethrys", "MoonDialGammon", "MoonDialMiala" };
        float[] days = { 1, 3, 4, 5 };
        RotationController sun = dayNight.rotationControllers[0];
        for (int i = 0; i < names.Length; i++)
        {
            RotationController dial = i == 0 ? sun : Object.Instantiate(sun, sun.transform.parent);
            dial.name = names[i];
            dial.tiedToDayCycle = i == 0;
            dial.tiedToGlobalTime = i > 0;
            dial.rotateSpeed = 2 * Mathf.PI / days[i];
            dayNight.rotationControllers[i] = dial;
        }
    }

    // The cells on a circle of the given radius around the origin.
    static void Ring(List<Vector3Int> cells, int radius)
    {
        for (int x = -radius; x <= radius; x++)
        {
            for (int y = -radius; y <= radius; y++)
            {
                if (Mathf.Abs(Mathf.Sqrt(x * x + y * y) - radius) < 0.5f)
                {
                    cells.Add(new Vector3Int(x, y, 0));
                }
            }
        }
    }

    // A level's fog of war: a tilemap on the Fog layer under the level's grid, whose collider the
    // player's sight lines hit by the name FogBlocker. The level's designer paints its tiles.
    static void WireFog(SceneController sceneController)
    {
        Transform grid = Child("Grid", sceneController.transform, false);
        grid.gameObject.AddComponent<Grid>();
        // Fog cell c covers the world tile centred on c + 1 (tiles are centred on whole numbers).
        grid.position = new Vector3(0.5f, 0.5f, 0f);
        GameObject fog = Child("FogBlocker", grid, false).gameObject;
        fog.layer = LayerMask.NameToLayer("Fog");
        sceneController.fogBlockerTilemap = fog.AddComponent<Tilemap>();
        fog.AddComponent<TilemapRenderer>();
        fog.AddComponent<TilemapCollider2D>();
        fog.AddComponent<FogInteractionController>().playerCollider = PlayerCollider();
        // The map's pins are drawn on two tilemaps under the fog: the pins and their colours.
        Child("MapPins", fog.transform, false).gameObject.AddComponent<Tilemap>();
        Child("MapPinColours", fog.transform, false).gameObject.AddComponent<Tilemap>();
    }

    // The map: its canvas (hidden until the map opens), the pins' tiles, the waypoint marker and
    // the trail templates (its camera is the overworld's).
    static void WireMap()
    {
        UIController ui = Manager<UIController>();
        MapController map = Manager<MapController>();
        ui.mainCanvasComp = ui.GetComponent<Canvas>();
        ui.mapCanvasComp = Child("MapCanvas", map.transform, true).gameObject.AddComponent<Canvas>();
        ui.mapCanvasComp.enabled = false;
        ui.playerPositionTile = PinTile("player");
        ui.charPositionTile = PinTile("hero");
        ui.greenHighLightTile = PinTile("door");
        foreach (LoadNewArea.ExitDirection direction in System.Enum.GetValues(typeof(LoadNewArea.ExitDirection)))
        {
            ui.exitTiles.Add(PinTile("exit_" + direction));
        }
        for (int i = 0; i < 8; i++)
        {
            ui.stashTiles.Add(PinTile("stash_" + i));
        }
        map.wayPointMarker = Prefab("waypoint_marker", typeof(SpriteRenderer), typeof(WaypointChecker));
        map.dropTrail = Trail("map_trail");
        map.dropTrack = Trail("track_trail");
    }

    static Tile PinTile(string name)
    {
        Tile tile = ScriptableObject.CreateInstance<Tile>();
        tile.name = name;
        tile.sprite = BlankSprite();
        return tile;
    }

    // A trail mark: a sprite that fades once the player has passed it.
    static WaypointChecker Trail(string name)
    {
        GameObject trail = Prefab(name, typeof(SpriteRenderer), typeof(FadeToNothing), typeof(WaypointChecker));
        WaypointChecker checker = trail.GetComponent<WaypointChecker>();
        checker.ftn = trail.GetComponent<FadeToNothing>();
        checker.ftn.thisSpriteR = trail.GetComponent<SpriteRenderer>();
        return checker;
    }

    // The collider that the camera carries around the player (its fourth child), once it is made.
    static GameObject PlayerCollider()
    {
        Transform camera = Manager<CameraController>().transform;
        return camera.childCount > 3 ? camera.GetChild(3).gameObject : null;
    }

    // The prefabs the world jobs instantiate: a butterfly caught, the coin that pops from a pot,
    // the campfire (its light first, its flame's sprite fourth) and the inn's lantern.
    static void RegisterWorldPrefabs()
    {
        // What a caught butterfly gives.
        Placeholders.Item("Prefabs/Items/Ingredient/butterfly_1-1", new ItemBase { prefabName = "butterfly_1-1", m_ItemType = ItemBase.ItemType.Ingredient, identifiedName = "Butterfly", numberInStack = 1 });
        EngineLoop.RegisterAsset("Prefabs/Effects/coin_pop_1-1", Prefab("coin_pop_1-1", typeof(SpriteRenderer)));
        foreach (string name in new[] { "campfire_1-1", "lantern_1-1" })
        {
            GameObject fire = Prefab(name, typeof(AudioSource));
            Child("Light", fire.transform, false).gameObject.AddComponent<Light>();
            Child("Smoke", fire.transform, false);
            Child("Sparks", fire.transform, false);
            Child("Flame", fire.transform, false).gameObject.AddComponent<SpriteRenderer>();
            EngineLoop.RegisterAsset("Prefabs/Effects/" + name, fire);
        }
        WireCampfireProp(Resources.Load<GameObject>("Prefabs/Effects/campfire_1-1"));
    }

    // An object that a level's designer placed: its sprite and collider, the script with the values
    // set in the Inspector (design), woken as the level loads.
    public static T Place<T>(string name, Vector3 position, System.Action<T> design) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        go.AddComponent<BoxCollider2D>();
        T script = go.AddComponent<T>();
        design(script);
        go.SetActive(true);
        return script;
    }

    // A trap that a level's designer placed: the trap (its save, difficulty and damage set by
    // design), the trigger the player steps on (it fires the trap at once) and the secret that
    // hides it. The trap's parent holds the three; a spent trap hides it.
    public static TrapController PlaceTrap(string name, Vector3 position, System.Action<TrapController> design)
    {
        GameObject holder = new GameObject(name);
        holder.SetActive(false);
        holder.transform.position = position;
        SecretController secret = Part<SecretController>(name + "Secret", holder.transform);
        secret.m_SecretType = SecretController.SecretType.Trap;
        secret.highlighter = Child("Highlighter", secret.transform, false).gameObject;
        TriggerController trigger = Part<TriggerController>(name + "Trigger", holder.transform);
        trigger.invokeFunction = "ActivateThisTrap";
        trigger.makeInstant = true;
        trigger.colliderBounds = trigger.GetComponent<BoxCollider2D>();
        trigger.secretLink = secret;
        secret.triggerController = trigger;
        TrapController trap = Part<TrapController>(name + "Spikes", holder.transform);
        trap.thisCollider = trap.GetComponent<BoxCollider2D>();
        trap.triggerController = trigger;
        trigger.trapLink = trap;
        design(trap);
        holder.SetActive(true);
        return trap;
    }

    // A part of a placed object: its sprite, its collider and its script.
    static T Part<T>(string name, Transform parent) where T : Component
    {
        GameObject go = Child(name, parent, false).gameObject;
        go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        go.AddComponent<BoxCollider2D>();
        return go.AddComponent<T>();
    }

    static GameObject Prefab(string name, params System.Type[] parts)
    {
        GameObject prefab = EngineLoop.NewPrefab(name);
        foreach (System.Type part in parts)
        {
            prefab.AddComponent(part);
        }
        return prefab;
    }
}
