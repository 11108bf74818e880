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

public static partial class Placeholders
{
    // The spell effects the abilities load by name: a sprite (Split Shot's puncture line), a
    // projectile that only shows (Wall of Force's wall).
    static void RegisterAbilities()
    {
        GameObject puncture = EngineLoop.NewPrefab("puncture_effect_1-1");
        puncture.AddComponent<SpriteRenderer>().sprite = GameScene.BlankSprite();
        EngineLoop.RegisterAsset("Prefabs/Spells/puncture_effect_1-1", puncture);
        EngineLoop.RegisterAsset("Prefabs/Spells/wall_of_force_1-1", Projectile(EngineLoop.NewPrefab("wall_of_force_1-1")));
    }

    static GameObject Projectile(GameObject effect)
    {
        ProjectileController projectile = effect.AddComponent<ProjectileController>();
        projectile.nullSpell = true;
        projectile.myRenderer = projectile.mySpriteRenderer = effect.AddComponent<SpriteRenderer>();
        projectile.mySpriteRenderer.sprite = GameScene.BlankSprite();
        return effect;
    }
}
