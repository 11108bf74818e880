// The start's part for the overworld (jobs 11–15: walking and the party's trail, travel between
// areas, populating a level, sneaking and spotting, field talents and spells): what the first
// scene's designer set on the player, and the placeholder prefabs these jobs load by name.
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    static void WireOverworld()
    {
        // The player follows an object only when a cutscene gives it one: none in the scene.
        PlayerController player = Manager<PlayerController>();
        Object.DestroyImmediate(player.targetMatch);
        player.targetMatch = null;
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
