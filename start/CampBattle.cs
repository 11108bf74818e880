// The start's part for a battle begun while the party camps: the campfire is
// also a prop of the battle field (its flame the prop's sprite), the field's torch hides its
// second part's sprite when the fire lights the field instead, and a watcher who spots a monster
// points at it with the scanner.
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene
{
    static void WireCampfireProp(GameObject fire)
    {
        SpriteRenderer flame = fire.transform.GetChild(3).GetComponent<SpriteRenderer>();
        flame.sprite = BlankSprite();
        CombatPropController prop = fire.AddComponent<CombatPropController>();
        prop.mySpriteRenderers = new List<SpriteRenderer> { flame };
        prop.overLayerSpriteRenderers = new List<SpriteRenderer>();
        prop.overLayerSpriteRenderers2 = new List<SpriteRenderer>();
        prop.underLayerSpriteRenderers = new List<SpriteRenderer>();
        GameObject scanner = Prefab("scanner_1-1", typeof(SpriteRenderer), typeof(FadeToNothing));
        EngineLoop.RegisterAsset("Prefabs/Spells/scanner_1-1", scanner);
    }
}
