/*
 * Holds public lists of heroes, abilities, spells and quests, plus one quest and one trait; the
 * constructor fills three of the lists from its arguments, while the quest list keeps its empty
 * starting list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SacrificialScript : MonoBehaviour
{
    public System.Collections.Generic.List<HeroBase> tempHeroBase = new System.Collections.Generic.List<HeroBase>();
    public System.Collections.Generic.List<AbilityBase> abilityBase = new System.Collections.Generic.List<AbilityBase>();
    public System.Collections.Generic.List<SpellBase> spellBase = new System.Collections.Generic.List<SpellBase>();
    public System.Collections.Generic.List<QuestBase> myQuests = new System.Collections.Generic.List<QuestBase>();

    public QuestBase questBase = new QuestBase();

    public TraitBase traitBase = new TraitBase();

    public SacrificialScript(System.Collections.Generic.List<HeroBase> tempHeroBaseX, System.Collections.Generic.List<AbilityBase> abilityBaseX, System.Collections.Generic.List<SpellBase> spellBaseX)
    {
        // The lists are stored as given, not copied, so changes made through the caller's
        // reference show here too.
        tempHeroBase = tempHeroBaseX;
        abilityBase = abilityBaseX;
        spellBase = spellBaseX;
    }

}
