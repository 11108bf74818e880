// The start's part for abilities and spells in battle (job 36): what the combat scene's designer
// gave the turn engine for aiming (the area markers a held target click shows) and the spell
// prefabs the abilities load by name. Values are made up for the run.
using UnityEngine;

public static partial class GameScene
{
    // The small and the large area marker (a sprite that fades when the click is released).
    static void WireAreaMarkers(CombatCycler cycler)
    {
        cycler.areaOfEffectHighlighter1 = AreaMarker("aoe_highlighter_large");
        cycler.areaOfEffectHighlighter2 = AreaMarker("aoe_highlighter_small");
    }

    static FadeToNothing AreaMarker(string name)
    {
        GameObject marker = EngineLoop.NewPrefab(name);
        marker.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        FadeToNothing fade = marker.AddComponent<FadeToNothing>();
        fade.destroyOnFade = true;
        return fade;
    }
}
