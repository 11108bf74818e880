// The start's part for abilities in battle: the prefabs the abilities load by name.
// Values are made up for the run.
using System.Linq;
using UnityEngine;

public static partial class Placeholders
{
    // The spell effects the abilities load by name: a sprite (Split Shot's puncture line), a
    // projectile that only shows (Wall of Force's wall).
    static void RegisterAbilities()
    {
        Prefab("Prefabs/Spells/puncture_effect_1-1");
        EngineLoop.RegisterAsset("Prefabs/Spells/wall_of_force_1-1", Projectile(EngineLoop.NewPrefab("wall_of_force_1-1")));
        // The hit a charging or leaping ability lands shows its weapon's damage type, or a natural
        // weapon's own kind (bare fists: none).
        foreach (string hit in System.Enum.GetNames(typeof(ItemBase.DamageType)).Concat(new[] { "Teeth", "Claws", "Slime", "Suck" }))
        {
            Prefab("Prefabs/Effects/" + hit.ToLower() + "_attack_1-1");
        }
        // The undead Remnant raises (a skeleton or a crypt knight), stood in by the rat.
        foreach (string undead in new[] { "skeleton_1-1", "crypt_knight_1-1" })
        {
            EngineLoop.RegisterAsset("Prefabs/Monsters/" + undead, Resources.Load<GameObject>("Prefabs/Monsters/" + Rat));
        }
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
