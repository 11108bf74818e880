/*
 * A serializable record for one skill: level and progress, cost and cost multiplier, flags for
 * ownership, quick slots, sharing, teaching, which kinds of creature may pick or use it, armor and
 * targeting, plus text edited in multi-line Inspector fields. It holds no behavior; other code
 * reads and changes these fields directly.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SkillBase
{
    public bool iAmSkill = false;
    public string skillName;
    public int max_Level = 15;
    public float skill_Lvl;
    public float skill_Progress;
    public float skill_Cost;
    public float skill_CostMultiplier;
    public bool doIHaveThisSkill;
    public bool quickSlottable;
    public bool shareable;
    public bool teachable;
    public bool pickableOnlyByHumanoids;
    public bool pickableOnlyByAnimals;
    public bool usableOnlyByHumanoids;
    public bool usableOnlyByAnimals;
    public bool ignoresArmor;
    public string skill_Text;
    [TextArea(5, 20)]
    public string skill_Description;

    [TextArea(5, 20)]
    public string skill_Detail;
    public List<string> helperStats;
    public bool displayOnSideBar;
    public bool singleTarget;
    public bool allTarget;
    [Header("Item Modifiers change this")]
    public float outsideEnhancement;
}
