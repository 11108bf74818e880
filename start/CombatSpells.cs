// The start's part for spells in battle (job 36): the area markers that follow the pointer while a
// hero holds a spell over its target (the combat manager's two marker prefabs, small and large);
// the designer's offsets of the two rings of tiles round one, which area spells search.
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene
{
    static void WireCombatSpells(CombatCycler cycler)
    {
        cycler.areaOfEffectHighlighter1 = Marker("aoe_highlighter_large");
        cycler.areaOfEffectHighlighter2 = Marker("aoe_highlighter_small");
        cycler.surroundingTilesTwoLayers = new List<Vector3>();
        foreach (Vector2 offset in GF.GetSpiralNum(2, 0, 0, 0, true))
        {
            cycler.surroundingTilesTwoLayers.Add(offset);
        }
    }

    static FadeToNothing Marker(string name)
    {
        GameObject marker = EngineLoop.NewPrefab(name);
        marker.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        return marker.AddComponent<FadeToNothing>();
    }
}

public static partial class Placeholders
{
    // The spells' effect prefabs the runs reach (blank sprites), and the icons that stay on a
    // creature after it dies (a buff icon carries its fader).
    static void RegisterSpells()
    {
        foreach (string effect in new[] { "Spells/destabilize_1-1" })
        {
            GameObject prefab = EngineLoop.NewPrefab(effect.Substring(effect.IndexOf('/') + 1));
            prefab.AddComponent<SpriteRenderer>().sprite = GameScene.BlankSprite();
            EngineLoop.RegisterAsset("Prefabs/" + effect, prefab);
        }
        foreach (string icon in new[] { "debuff_mark_1-1" })
        {
            GameObject prefab = EngineLoop.NewPrefab(icon);
            prefab.AddComponent<SpriteRenderer>().sprite = GameScene.BlankSprite();
            prefab.AddComponent<FadeToNothing>();
            EngineLoop.RegisterAsset("Prefabs/Effects/Buffs/" + icon, prefab);
        }
    }
}
