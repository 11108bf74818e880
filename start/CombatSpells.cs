// The start's part for spells in battle: the area markers that follow the pointer while a
// hero holds a spell over its target (the combat manager's two marker prefabs, small and large,
// whose copies fade out and go when released);
// the designer's offsets of the two rings of tiles round one, which area spells search; the health
// bar template a summoned fighter's bar is copied from (its fill image under its second part, its
// fourth part showing the hit points).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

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
        GameObject bar = Manager<UIController>().combatStatSlider;
        if (bar.GetComponent<Slider>() == null)
        {
            bar.AddComponent<Slider>();
            Children(bar, 4);
            Children(bar.transform.GetChild(1), 1);
            bar.transform.GetChild(3).gameObject.AddComponent<Text>();
        }
    }

    static FadeToNothing Marker(string name)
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
    // The spells' effect prefabs the runs reach (blank sprites), and the icons that stay on a
    // creature after it dies (a buff icon carries its fader).
    static void RegisterSpells()
    {
        foreach (string effect in new[] { "Spells/destabilize_1-1", "Effects/summon_beams_1-1" })
        {
            Prefab("Prefabs/" + effect);
        }
        Prefab("Prefabs/Effects/Buffs/debuff_mark_1-1").AddComponent<FadeToNothing>();
        // Bonds of Zakerunda's chains, held still on the bound creature.
        GameObject chains = Prefab("Prefabs/Spells/chains_1-1");
        chains.AddComponent<ProjectileController>().nullSpell = true;
        chains.AddComponent<LayerPositionMatcher>().mySpriteRenderer = chains.GetComponent<SpriteRenderer>();
        // The critters SummonDistraction calls up: level 1, biting like the rat.
        foreach (string critter in new[] { "squirrel_1-1", "rabbit_1-1" })
        {
            Sheet("Characters/" + critter + "_atlas_1");
            EntityStats stats = Fighter(Entity("Prefabs/Monsters/" + critter)).GetComponent<EntityStats>();
            stats.isMonster = stats.isAnimal = true;
            stats.displayName = critter;
            stats.LVL = 1;
            stats.STR = stats.AGI = stats.MND = stats.SPI = stats.RES = stats.SPD = 6;
            stats.hitPointBase = 4;
            stats.naturalWeapon = "teeth_1-1";
            stats.minDamage = stats.maxDamage = stats.naturalRange = 1;
            stats.potentialActions.Add("Attack Nearest Weapon Basic");
            stats.GetComponent<EntityController>().isMonster = true;
        }
    }
}
