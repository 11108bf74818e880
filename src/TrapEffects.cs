using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data-only record, serializable so Unity can show and save it; nothing here enforces that
/// lowClamp is below highClamp or that debuffType and modAmount have matching lengths.
/// </summary>
[System.Serializable]
public class TrapEffects
{
    // This is the ability effect, identified by its name (e.g. Bite, Burst) and the type of value it modifies. E.g. for "Fireball", debuffType would be (HP) because the fire damage it deals over 3 turns is changing (lowering) the target's HP
    public int abilityLvl;              // if there is a level attached keep track of it here
    public string debuffName;           // literally just the name of the ability
    public string debuff_name;          // this is the representation of the title as seen on the XML side (e.g. Beast_Bite, Fire Elemental burst)
    /// <summary>
    /// Parallel to modAmount: entry i of this list is changed by modAmount[i], so both lists should
    /// be edited together.
    /// </summary>
    public List<string> debuffType;     // what is being affected. HP, MP, ATK, speed, all boosted status stats, etc.
    public List<float> modAmount;       // how much the stat is being altered (usually set to 0); negative values = damage
    public float lowClamp;              // the lowest value it can reach, this can be a negative value
    public float highClamp;             // the highest value it can reach
    public float overrideValue;         // if there is any testing or whatnot, how much is overriding its trigger. Most notably, for the tutorial.
    /// <summary>
    /// Kept as a string code, so a typo is not caught at compile time.
    /// </summary>
    public string statModType;          // for the XML side of things, this helps define how to cycle the effect through. E.g. OT for typical ongoing effects, DB for combat only ongoing effects, CL for cycles on the caster player
    public bool ongoingEffect;          // will this effect remain in the player condition tab in the left corner of the main game screen?
    public bool combatOnly;             // does this ability apply only during combat?
    public bool cycleOnCaster;          // does this effect cycle on the caster rather than the affected target?
}
