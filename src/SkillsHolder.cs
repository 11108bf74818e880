/*
 * Holds a character's name, its skill, ability, spell and trait lists and one stat-change record,
 * grouped under Inspector headers; all start non-null and empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillsHolder : MonoBehaviour
{
    public string characterName;
    [Header("SKILLS")]
    public List<SkillBase> mySkills = new List<SkillBase>();
    [Header("ABILITIES")]
    public List<AbilityBase> myAbilities = new List<AbilityBase>();
    [Header("SPELLS")]
    public List<SpellBase> mySpells = new List<SpellBase>();
    [Header("TRAITS")]
    public List<TraitBase> myTraits = new List<TraitBase>();
    /// <summary>
    /// A blank header only adds spacing in the Inspector.
    /// </summary>
    [Header("          ")]
    [Header("STAT CHANGES")]
    public StatChangeBase statChangeBase = new StatChangeBase();
}
