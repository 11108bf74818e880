/*
 * Serializable data record for an ability. It extends SkillBase with paired per-element damage and
 * multiplier values, targeting and usage flags, range limits and AOE display settings, and has no
 * behaviour of its own. Other code reads and writes its public fields directly. WardController,
 * for example, reads skillName, skill_Lvl, dmgMult and cappedLevel when a ward built from this
 * ability applies a stat change.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class AbilityBase : SkillBase
{
    public string monsterTypeAdvantage;
    public float dmgMod;
    public float dmgMult;
    public bool hasAOEHighlight;
    public bool canStack;
    public float magicDmg;
    public float magicMult;
    public float earthDmg;
    public float earthMult;
    public float fireDmg;
    public float fireMult;
    public float iceDmg;
    public float iceMult;
    public float shockDmg;
    public float shockMult;
    public float acidDmg;
    public float acidMult;
    public float poisonDmg;
    public float poisonMult;
    public float holyDmg;
    public float holyMult;
    public float slashingDmg;
    public float slashingMult;
    public float piercingDmg;
    public float piercingMult;
    public float bluntDmg;
    public float bluntMult;
    public bool iAmAbility;
    public bool lineOfSight;
    public bool doesNotEndTurn;
    public bool usableOncePerTurn;
    public bool usedThisTurn;
    public bool abilityDamageOnly;
    public float breakEffectMod;
    public int usedThisCombat;
    public int usedThisDay;
    public bool stun;
    public bool freeze;
    public int minAbilityRange;
    public int maxAbilityRange;
    public float mastery;
    public bool isMastered;
    public List<string> conditionsForUse = new List<string>();
    public string givesAbility;
    public string lockedBy;
    /// <summary>
    /// WardController clamps skill_Lvl between 1 and this value before scaling ward effects, so
    /// levels above it add nothing there.
    /// </summary>
    public int cappedLevel = 99;
    public string soundName = "";
    public float AOEspread = 3f;
    public float AOEx = 1f;
    public float AOEy = 1f;
    public string AOEColor = "1/0/0";
    public bool usableWithRanged = true;
    public bool usableWithMelee = true;
    public int timesPerCombat = 9999;
    public int timesPerDay = 9999;
}
