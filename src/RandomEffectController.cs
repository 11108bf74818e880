using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives out-of-combat buffs: a random one from campingEffects after camp music or a night at the
/// inn, and set ones from talents. Each effect is a StatChange on the hero whose SB field, named by
/// the stat, is written by reflection, and it counts down with the party's heal ticks.
/// </summary>
public class RandomEffectController : MonoBehaviour
{
    /// <summary>
    /// Names of StatChangeBase fields (such as "modSTR" or "modHealthRegen") a random effect can
    /// raise.
    /// </summary>
    public List<string> campingEffects = new List<string>();

    /// <summary>
    /// Picks a stat from effects and buffs every target by amount for time days. One pick covers
    /// the whole party unless eachTargetRolls, when every target gets its own. The buff icon is
    /// "buff_" plus the skill's name, and the pop-up shows over the musician (the player at an inn).
    /// </summary>
    public void DetermineRandomEffect(EntityStats musician, SkillBase skill, List<GameObject> targets, List<string> effects, float time, string title, int amount, bool eachTargetRolls = false)
    {
        string chosenStat = effects[Random.Range(0, effects.Count)];
        // Status effects count down once per heal tick, cyclerPerDay times a day.
        float duration = time * Tracker.ST.dayNightController.cyclerPerDay;
        string buffName = "buff_" + skill.skillName.ToLower();

        for (int i = 0; i < targets.Count; i++)
        {
            if (eachTargetRolls)
            {
                chosenStat = effects[Random.Range(0, effects.Count)];
            }
            List<string> stats = new List<string>();
            stats.Add(chosenStat);
            StartCoroutine(AttachEffect(targets[i], targets[i].GetComponent<CombatController>(), duration, stats, title, 1, 9999, buffName, amount, 0));
        }

        Transform popUpLocation = Tracker.ST.player.transform;
        if (musician != null)
        {
            popUpLocation = musician.transform;
        }
        // Field names carry a three-character prefix, so "modSTR" shows as "STR".
        string shownStat = eachTargetRolls ? title : GF.FirstCharToUpper(chosenStat.Substring(3, chosenStat.Length - 3));
        print("Random effect " + title + ": " + chosenStat + " +" + amount);
        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(shownStat + " +" + amount, popUpLocation, Vector3.zero, 2, 0.5f, Color.green, Color.black, true, false, 0f, true, PopTextLocs.OABOVE, true));
    }

    /// <summary>
    /// After delay seconds, adds one StatChange to the target that raises each named SB field by
    /// amount (clamped to lowClamp..highClamp) for duration heal ticks, with the buff icon buffName
    /// on the target's CombatController. One change holds all the stats, because changes sharing a
    /// title replace each other.
    /// </summary>
    public IEnumerator AttachEffect(GameObject target, CombatController targetCC, float duration, List<string> stats, string title, int lowClamp, int highClamp, string buffName, int amount, int delay)
    {
        // Without a delay the effect lands at once, before the callers recalculate bonuses.
        if (delay > 0)
        {
            yield return new WaitForSecondsRealtime(delay);
        }

        StatChange newStatChange = target.AddComponent<StatChange>();
        newStatChange.Awake();
        SpriteRenderer buffIcon = GF.GenerateBuffDebuff(buffName, targetCC);

        newStatChange.attachedTo = target;
        for (int i = 0; i < stats.Count; i++)
        {
            newStatChange.SB.GetType().GetField(stats[i]).SetValue(newStatChange.SB, (float)Mathf.Clamp(amount, lowClamp, highClamp));
        }
        newStatChange.SB.statTimer = duration;
        newStatChange.buffController = Tracker.ST.buffController;
        newStatChange.icons.Add(buffIcon);
        newStatChange.SB.statChangeTitle = title;
        newStatChange.SB.statModType = "buff_effect_1-1";
        newStatChange.clearAtEndOfCombat = false;

        newStatChange.Initiate();
        Tracker.ST.gameVariables.globalStatChangesList.Add(newStatChange);

        Tracker.ST.uiController.UpdateStatSlider();
    }
}
