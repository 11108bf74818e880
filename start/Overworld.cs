// The start's part for the overworld (jobs 11–15: walking and the party's trail, travel between
// areas, populating a level, sneaking and spotting, field talents and spells): what the first
// scene's designer set on the player, and the placeholder prefabs these jobs load by name.
using UnityEngine;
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
        // The player finds its own paths (as the hero: hero blockers stop it).
        player.findPaths = player.gameObject.AddComponent<FindPathing>();

        // The teleport menu: a hidden location button (its loader takes the player to the
        // button's place; a label and two parts that measure a row), then a title and a back part.
        Transform menu = Manager<UIController>().locationSelectMenu.transform;
        Transform location = Child("LocationButton", menu, true);
        location.gameObject.SetActive(false);
        Labels(location.gameObject, 3, 0);
        LoadNewArea loader = location.gameObject.AddComponent<LoadNewArea>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(location.gameObject.AddComponent<Button>().onClick, loader.ActivateOnMouseDown);
        Children(menu.gameObject, 3);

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
    }
}

public static partial class Placeholders
{
    static void RegisterOverworld()
    {
        // The marker left where the player clicked to walk.
        Prefab("Prefabs/Highlighters/position_highlighter");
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
