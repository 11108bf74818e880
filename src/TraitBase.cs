/*
 * Serializable definition of a trait, holding identifiers, invoke names and values, an alternate
 * invoke set, clearing rules, timing enums, lore text and usage limits. It holds data only, and
 * Unity attributes shape how its fields appear in the inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TraitBase
{
    [Header("IDENTIFIERS")]
    public string assignmentIdentifier;
    public string displayName;
    public string actualName;

    public string invokeFunction;
    public float traitValue;
    public int goodOrBad;
    public string invokeString;
    public string secondInvokeString;
    public string tertiaryInvokeString;

    public string altInvokeFunction;
    public string altInvokeString;
    public string altSecondaryInvokeString;
    public float altTraitValue;

    public bool clearEachScene;
    public bool clearAtDayNightChange;
    public bool hasHalfEffect;


    /// <summary>
    /// preLoad is the first member, so m_ImplimentTime on a new trait defaults to preLoad.
    /// </summary>
    public enum ImplimentTime { preLoad, oneTime, eachRound, eachTurn, preMove, preAttack, postAttack, preDefense, postDefense, preDamage, postDamage, onDeath, onExitUnderGround, onEnterUnderground, onItemChange, afterStatCalc, postPositioning, preCombatStart, turnStart, moonRiseFall, dayNightChange, preDamageCalc, preLevel, preDefenderCycle, postMove }
    public ImplimentTime m_ImplimentTime;

    public int strReq;

    [Header("MONSTER LORE")]
    public float amountKnown;
    public string lockedByMonster = "";

    /// <summary>
    /// TextArea gives this text a box of 5 to 20 lines in the inspector.
    /// </summary>
    [TextArea(5, 20)]
    public string traitInfo;
    [TextArea(5, 20)]
    public string traitDetail;

    public bool typeTrait;
    public bool bodyTrait;
    public bool speciesTrait;
    public bool individualTrait;

    /// <summary>
    /// Starts empty, and each entry must match the MonsterTraits signature of amount,
    /// weakOrStrength and effectString.
    /// </summary>
    public List<MonsterTraits> oneTimeConditions = new List<MonsterTraits>();
    public delegate void MonsterTraits(float amount, int weakOrStrength, string effectString);

    /// <summary>
    /// Unlike ImplimentTime, this enum starts with none, so it defaults to none and every shared
    /// name sits one value higher: preLoad is 0 in ImplimentTime and 1 here.
    /// </summary>
    public enum ImplimentTime2 { none, preLoad, oneTime, eachRound, eachTurn, preMove, preAttack, postAttack, preDefense, postDefense, preDamage, postDamage, onDeath, onExitUnderGround, onEnterUnderground, onItemChange, afterStatCalc, postPositioning, preCombatStart, turnStart, moonRiseFall, dayNightChange, preDamageCalc, preLevel }
    public ImplimentTime2 m_ImplimentTime2;
    
    public bool usableOnlyByAnimals;
    public bool usableOnlyByHumanoids;

    [Header ("MONSTER LORE")]
    public string iconName = "";
}
