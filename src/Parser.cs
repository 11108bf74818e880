/*
 * Name-keyed lookups over the game's skill, ability, spell, trait, quest, hero, scene, item,
 * monster, stone and sound data, all static methods that scan a list linearly and compare a string
 * field against the query. Lists come either from the caller or from the shared Tracker.ST
 * singleton (party controller, database, UI, sound, settings), so the Tracker-based methods need
 * that singleton in place before they run. Methods differ in whether the first or the last match
 * wins and in what a miss returns (false, null, an empty string, 0, -1, 99, 999999, element 0, or
 * a fresh object), so check each one before reusing its result. Several change game state: the Set
 * methods, ToggleBookSpell, CheckQuestCompletion, DestroyAllSharedItemsWithName and the FindFirst
 * fallbacks. Inventory lookups rely on inventoryItems[i] lining up with child i of
 * inventoryHolder, and on chest item t sitting at child t of that slot's first child.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Deriving from MonoBehaviour lets the static methods below call Unity's print unqualified for
/// console logging.
/// </summary>
public class Parser : MonoBehaviour
{
	static public Parser ParserInstance;

	//Specifically for Skills that a are part of the SkillBase Holder
	//Gets Bool
	public static bool HasSkill(List<SkillBase> skillBase, string theSkillName)
	{
		// Comparison is exact and case-sensitive on skillName; the loop keeps going after a hit,
		// so the result is true if any entry matches and false for an empty list.
		bool HasSkillBool = false;
		for (int i=0; i<skillBase.Count; i++)
		{
			if (skillBase[i].skillName == theSkillName)
			{
				HasSkillBool = true;
			}
		}
		return HasSkillBool;
	}
	//Gets Skill Number (SACS)
	public static int GetSkillNum(List<SkillBase> skillBase, string theSkillName)
	{
		// The loop never stops early, so with duplicate names the index of the last match is
		// returned; a miss also returns 0, the same as a match at index 0, so pair this with
		// HasSkill when the difference matters.
		int skillNum = 0;
		for (int i=0; i<skillBase.Count; i++)
		{
			if (skillBase[i].skillName == theSkillName)
			{
				skillNum = i;
			}
		}
		return skillNum;
	}
	//Gets Skill Level Value
	public static float GetSkillLvl(EntityStats entityStats, List<SkillBase> skillBase, string theSkillName)
	{
		// Starts at 0 so a missing skill still flows through the bonus multiplication below and
		// comes out as 0.
		float skillLvlNum = 0;
		for (int i=0; i<skillBase.Count; i++)
		{
			if (skillBase[i].skillName == theSkillName)
			{
				// Base level plus the flat outside enhancement of the last matching entry; with
				// duplicates, earlier matches are overwritten.
				skillLvlNum = skillBase[i].skill_Lvl + Parser.GetOutsideEnhancements(skillBase[i]);
			}
		}
		// The party bonus multiplier is applied after the flat enhancement and the product is
		// rounded, e.g. level 4 plus enhancement 1 with a bonus of 1.25 gives 5 × 1.25 = 6.25,
		// stored as 6. Mathf.RoundToInt sends exact halves to the even neighbour, so 6.5 becomes 6
		// and 7.5 becomes 8. This call runs even when no skill matched and needs
		// Tracker.ST.partyController to exist.
		skillLvlNum = Mathf.RoundToInt(skillLvlNum * Tracker.ST.partyController.GetSkillBonuses(entityStats, theSkillName));
		return skillLvlNum;
	}

	public static float GetOutsideEnhancements(SkillBase skillBase)
	{
		// GetSkillLvl adds this value to skill_Lvl before the party bonus is applied; a null
		// skillBase throws here.
		return skillBase.outsideEnhancement;
	}
	//Sets Skill Level Value
	public static void SetSkillLvl(List<SkillBase> skillBase, string theSkillName, float setValue)
	{
		// Every entry with the matching name is updated, not only the first; an unknown name
		// changes nothing and raises no error.
		for (int i=0; i<skillBase.Count; i++)
		{
			if (skillBase[i].skillName == theSkillName)
			{
				skillBase[i].skill_Lvl = setValue;
			}
		}
	}
	//Gets Skill Text
	public static string GetSkillText(List<SkillBase> skillBase, string theSkillName)
	{
		// Returns the text of the last matching entry, or an empty string when none matches.
		string skillText = "";
		for (int i=0; i<skillBase.Count; i++)
		{
			if (skillBase[i].skillName == theSkillName)
			{
				skillText = skillBase[i].skill_Text;
			}
		}
		return skillText;
	}
	//Gets Skill Progress Value
	public static float GetSkillProgress(List<SkillBase> skillBase, string theSkillName)
	{
		// Last match wins; a miss returns 0, which cannot be told apart from a real progress of 0.
		float skillProgNum = 0;
		for (int i=0; i<skillBase.Count; i++)
		{
			if (skillBase[i].skillName == theSkillName)
			{
				skillProgNum = skillBase[i].skill_Progress;
			}
		}
		return skillProgNum;
	}
	//Sets Skill Progress Value
	public static void SetSkillProgress(List<SkillBase> skillBase, string theSkillName, float setValue)
	{
		// Like SetSkillLvl, writes to every matching entry and silently does nothing on a miss.
		for (int i=0; i<skillBase.Count; i++)
		{
			if (skillBase[i].skillName == theSkillName)
			{
				skillBase[i].skill_Progress = setValue;
			}
		}
	}
	//Get Skill
	public static SkillBase GetSkillBase(List<SkillBase> skillBase, string theSkillName)
	{
		// Null on a miss, so callers must check before dereferencing; with duplicate names the
		// last entry is returned.
		SkillBase theSkillBase = null;
		for (int i=0; i<skillBase.Count; i++)
		{
			if (skillBase[i].skillName == theSkillName)
			{
				theSkillBase = skillBase[i];
			}
		}
		return theSkillBase;
	}
	//TRAITS

	public static int GetTraitNum(List<TraitBase> traitBase, string theSkillName)
	{
		// Matches on actualName; last match wins and a miss returns 0, the same as the first slot,
		// so use FindTrait to check presence.
		int traitNum = 0;
		for (int i=0; i<traitBase.Count; i++)
		{
			if (traitBase[i].actualName == theSkillName)
			{
				traitNum = i;
			}
		}

		return traitNum;
	}
	//Get Trait
	public static TraitBase GetTraitBase(List<TraitBase> traitBase, string theTraitName)
	{
		// Unlike the skill lookups, this returns at the first match; null when nothing matches.
		TraitBase theTraitBase = null;
		for (int i=0; i<traitBase.Count; i++)
		{
			if (traitBase[i].actualName == theTraitName)
			{
				theTraitBase = traitBase[i];
				return theTraitBase;
			}

		}
		return theTraitBase;
	}

	//Get Achievement
	public static AchievementBase GetAchievementBase(List<AchievementBase> achievementBase, string achievementName)
	{
		// Returns the first achievement whose achievementName matches, or null.
		AchievementBase theAchievementBase = null;
		for (int i=0; i<achievementBase.Count; i++)
		{
			if (achievementBase[i].achievementName == achievementName)
			{
				theAchievementBase = achievementBase[i];
				return theAchievementBase;
			}
		}
		return theAchievementBase;
	}

	//Get Trait
	public static TraitBase GetAllTraits(string theTraitName)
	{
		// Searches four database lists in a fixed order: the default skills holder's myTraits,
		// then typeTraits, bodyTraits and speciesTraits. The first hit returns immediately, so a
		// name present in more than one list resolves to the earliest list; null if none contains
		// it.
		TraitBase theTraitBase = null;
		for (int i=0; i<Tracker.ST.database.defaultSkillsHolder.myTraits.Count; i++)
		{
			if (Tracker.ST.database.defaultSkillsHolder.myTraits[i].actualName == theTraitName)
			{
				theTraitBase = Tracker.ST.database.defaultSkillsHolder.myTraits[i];
				return theTraitBase;
			}
				
		}
		for (int i=0; i<Tracker.ST.database.traitHolder.typeTraits.Count; i++)
		{
			if (Tracker.ST.database.traitHolder.typeTraits[i].actualName == theTraitName)
			{
				theTraitBase = Tracker.ST.database.traitHolder.typeTraits[i];
				return theTraitBase;
			}

		}
		for (int i=0; i<Tracker.ST.database.traitHolder.bodyTraits.Count; i++)
		{
			if (Tracker.ST.database.traitHolder.bodyTraits[i].actualName == theTraitName)
			{
				theTraitBase = Tracker.ST.database.traitHolder.bodyTraits[i];
				return theTraitBase;
			}

		}
		for (int i=0; i<Tracker.ST.database.traitHolder.speciesTraits.Count; i++)
		{
			if (Tracker.ST.database.traitHolder.speciesTraits[i].actualName == theTraitName)
			{
				theTraitBase = Tracker.ST.database.traitHolder.speciesTraits[i];
				return theTraitBase;
			}

		}
		return theTraitBase;
	}

	//Find Trait
	public static bool FindTrait(List<TraitBase> traitBase, string theSkillName)
	{
		// True if any trait's actualName equals the query; false for an empty list.
		bool HasSkill = false;

		for (int i=0; i<traitBase.Count; i++)
		{
			if (traitBase[i].actualName == theSkillName)
			{
				HasSkill = true;
			}
		}

		return HasSkill;
	}

	//ABILITIES
	//Get Ability
	public static AbilityBase GetAbilityBase(List<AbilityBase> skillBase, string theSkillName)
	{
		// The last match is returned and each match is logged, so duplicate names produce several
		// log lines but only the final entry comes back; null on a miss.
		AbilityBase theSkillBase = null;
		for (int i=0; i<skillBase.Count; i++)
		{

			if (skillBase[i].skillName == theSkillName)
			{
				print ("Matched: " + skillBase[i].skillName);
				theSkillBase = skillBase[i];
			}
		}
		return theSkillBase;
	}

	public static SpellBase GetSpellBase(List<SpellBase> skillBase, string theSkillName)
	{
		// Same last-match, null-on-miss rule as GetAbilityBase, without logging.
		SpellBase theSkillBase = null;
		for (int i=0; i<skillBase.Count; i++)
		{
			if (skillBase[i].skillName == theSkillName)
			{
				theSkillBase = skillBase[i];
			}
		}
		return theSkillBase;
	}


	//Gets Skill Number (SACS)
	public static int GetAbilityNum(List<AbilityBase> abilityBase, string theSkillName)
	{
		// Returns 0 on a miss, whereas GetSpellNum returns -1; last match wins.
		int skillNum = 0;
		for (int i=0; i<abilityBase.Count; i++)
		{
			if (abilityBase[i].skillName == theSkillName)
			{
				skillNum = i;
			}
		}
		return skillNum;
	}
	//Gets Skill Type Bool
	public static bool DetermineIfAbility(List<AbilityBase> abilityBase, string theSkillName)
	{
		// Same result as FindAbility: true when any entry's skillName matches.
		bool IsAbility = false;
		for (int i=0; i<abilityBase.Count; i++)
		{
			if (abilityBase[i].skillName == theSkillName)
			{
				IsAbility = true;
			}
		}
		return IsAbility;
	}
	//Gets Skill Level Value
	public static float GetAbilityLvl(List<AbilityBase> abilityBase, string theSkillName)
	{
		// Returns the raw skill_Lvl with no outside enhancement or party bonus, unlike
		// GetSkillLvl; 0 on a miss.
		float skillLvlNum = 0;
		for (int i=0; i<abilityBase.Count; i++)
		{
			if (abilityBase[i].skillName == theSkillName)
			{
				skillLvlNum = abilityBase[i].skill_Lvl;
			}
		}
		return skillLvlNum;
	}
	//Sets Skill Level Value
	public static void SetAbilityLvl(List<AbilityBase> abilityBase, string theSkillName, float setValue)
	{
		// Updates every matching ability; no effect on a miss.
		for (int i=0; i<abilityBase.Count; i++)
		{
			if (abilityBase[i].skillName == theSkillName)
			{
				abilityBase[i].skill_Lvl = setValue;
			}
		}
	}
	//Gets Skill Text
	public static string GetAbilityText(List<AbilityBase> abilityBase, string theSkillName)
	{
		// Empty string on a miss, text of the last match otherwise.
		string skillText = "";
		for (int i=0; i<abilityBase.Count; i++)
		{
			if (abilityBase[i].skillName == theSkillName)
			{
				skillText = abilityBase[i].skill_Text;
			}
		}
		return skillText;
	}
	//Gets Skill Progress Value
	public static float GetAbilityProgress(List<AbilityBase> abilityBase, string theSkillName)
	{
		// skill_Progress of the last match, or 0.
		float skillProgNum = 0;
		for (int i=0; i<abilityBase.Count; i++)
		{
			if (abilityBase[i].skillName == theSkillName)
			{
				skillProgNum = abilityBase[i].skill_Progress;
			}
		}
		return skillProgNum;
	}

	public static float GetAbilityStats(List<AbilityBase> abilityBase, string theSkillName)
	{
		// Reads skill_Progress exactly as GetAbilityProgress does, so the two return the same
		// value for the same input.
		float skillProgNum = 0;
		for (int i=0; i<abilityBase.Count; i++)
		{
			if (abilityBase[i].skillName == theSkillName)
			{
				skillProgNum = abilityBase[i].skill_Progress;
			}
		}
		return skillProgNum;
	}

	//Sets Skill Progress Value
	public static void SetAbilityProgress(List<AbilityBase> abilityBase, string theSkillName, float setValue)
	{
		// Writes the new progress to every matching ability; no effect on a miss.
		for (int i=0; i<abilityBase.Count; i++)
		{
			if (abilityBase[i].skillName == theSkillName)
			{
				abilityBase[i].skill_Progress = setValue;
			}
		}
	}
	//Get Cost for Ability
	public static float GetAbilityCost(EntityStats thisES, List<AbilityBase> abilityBase, string theSkillName, bool isEnemy)
	{
		// Stays 0 when no ability matches, so the result then depends only on the reduction and
		// clamp below.
		float skillLvlTempValueNum = 0;
		for (int i=0; i<abilityBase.Count; i++)
		{
			if (abilityBase[i].skillName == theSkillName)
			{
				if (!isEnemy)
				{
					// Player cost grows linearly with level: base + base × multiplier × (level −
					// 1), with level clamped to 1..cappedLevel. Example: cost 10, multiplier 0.5,
					// level 3, cap 5 gives 10 + 10 × 0.5 × 2 = 20; at level 8 the cap holds it at
					// level 5, giving 30.
					skillLvlTempValueNum = Mathf.RoundToInt((abilityBase[i].skill_Cost) + (abilityBase[i].skill_Cost * (abilityBase[i].skill_CostMultiplier*(Mathf.Clamp(abilityBase[i].skill_Lvl,1,abilityBase[i].cappedLevel)-1))));
				}
				else
				{
					// Enemies pay only the rounded base cost, whatever their level.
					skillLvlTempValueNum = Mathf.RoundToInt((abilityBase[i].skill_Cost));
				}

			}

		}
		// The caster's flat mana cost reduction is subtracted after rounding, so the value can
		// drop below 1 before the clamp.
		skillLvlTempValueNum -= thisES.modManaCostReduction;
		if (theSkillName != "Blank")
		{
			// Any name other than "Blank" is clamped to 1..999999, so a cost of 20 with a
			// reduction of 25 becomes 1; "Blank" skips the clamp and may return 0 or a negative
			// value.
			skillLvlTempValueNum = Mathf.Clamp(skillLvlTempValueNum,1,999999);
		}
		return skillLvlTempValueNum;
	}
	//Find Ability
	public static bool FindAbility(List<AbilityBase> abilityBase, string theSkillName)
	{
		// True if the list holds an ability with this exact skillName.
		bool HasSkill = false;

		for (int i=0; i<abilityBase.Count; i++)
		{
			if (abilityBase[i].skillName == theSkillName)
			{
				HasSkill = true;
			}
		}

		return HasSkill;
	}

	// SPELLS
	//Gets Skill Number (SACS)
	public static int GetSpellNum(List<SpellBase> spellBase, string theSkillName)
	{
		// -1 signals a miss here, so callers can test for it before indexing; last match wins.
		int skillNum = -1;
		for (int i=0; i<spellBase.Count; i++)
		{
			if (spellBase[i].skillName == theSkillName)
			{
				skillNum = i;
			}
		}
		return skillNum;
	}
	//Get Cost for Spell
	public static float GetSpellCost(EntityStats thisES, List<SpellBase> spellBase, string theSkillName, bool isEnemy)
	{
		float skillLvlTempValueNum = 0;
		for (int i=0; i<spellBase.Count; i++)
		{
			if (spellBase[i].skillName == theSkillName)
			{
				if (!isEnemy)
				{
					// Same formula as GetAbilityCost: cost 8, multiplier 0.25, level 5, cap 10
					// gives 8 + 8 × 0.25 × 4 = 16.
					skillLvlTempValueNum = Mathf.RoundToInt((spellBase[i].skill_Cost) + (spellBase[i].skill_Cost * (spellBase[i].skill_CostMultiplier*(Mathf.Clamp(spellBase[i].skill_Lvl,1,spellBase[i].cappedLevel)-1))));
				}
				else
				{
					skillLvlTempValueNum = Mathf.RoundToInt((spellBase[i].skill_Cost));
				}

			}

		}
		// Reduction is subtracted after rounding, as in GetAbilityCost.
		skillLvlTempValueNum -= thisES.modManaCostReduction;
		if (theSkillName != "Blank")
		{
			// Every name except "Blank", including one not found in the list, comes back as at
			// least 1.
			skillLvlTempValueNum = Mathf.Clamp(skillLvlTempValueNum,1,999999);
		}
		return skillLvlTempValueNum;
	}
	//Find Spell
	public static bool FindSpell(List<SpellBase> spellBase, string theSkillName)
	{
		// True if any spell's skillName matches exactly.
		bool HasSkill = false;

		for (int i=0; i<spellBase.Count; i++)
		{
			if (spellBase[i].skillName == theSkillName)
			{
				HasSkill = true;
			}
		}

		return HasSkill;
	}

	public static void ToggleBookSpell(SpellBase spellBase, List<ItemBase> itemsToCheck)
	{
		// Starts false so the flag is cleared when no item carries the spell; the method both
		// grants and revokes.
		bool FoundSpell = false;
		for (int i=0; i<itemsToCheck.Count; i++)
		{
			// An item provides the spell if its attribute list contains the spell's name or any of
			// its attribute modifiers names it as an extra spell.
			if (itemsToCheck[i].attributeList.Contains(spellBase.skillName))
			{
				FoundSpell = true;
			}

			for (int t=0; t<itemsToCheck[i].itemAttributeModifiers.Count; t++)
			{
				if (itemsToCheck[i].itemAttributeModifiers[t].modExtraSpell == spellBase.skillName)
				{
					FoundSpell = true;
				}
			}
		}

		// The spell's inSpellBook flag is overwritten on every call, so it reflects only the items
		// passed in this time.
		spellBase.inSpellBook = FoundSpell;
	}

	public static bool CheckForSpellOnItems(SpellBase spellBase, List<ItemBase> itemsToCheck)
	{
		// Same check as ToggleBookSpell, but it only reports the result and leaves the spell
		// untouched; scanning continues after a hit, so every matching modifier is logged.
		bool FoundSpell = false;
		for (int i=0; i<itemsToCheck.Count; i++)
		{
			if (itemsToCheck[i].attributeList.Contains(spellBase.skillName))
			{
				FoundSpell = true;
			}

			for (int t=0; t<itemsToCheck[i].itemAttributeModifiers.Count; t++)
			{
				if (itemsToCheck[i].itemAttributeModifiers[t].modExtraSpell == spellBase.skillName)
				{
					print ("FOUIND SPELL on ITEM: " + itemsToCheck[i].prefabName);
					FoundSpell = true;
				}
			}
		}

		return FoundSpell;
	}



	// QUESTS!!!!
	//Determine whether or not the quest exists at all or not!
	//This is used before adding a new Quest or adding a Quest Phase
	public static bool DoesQuestExist(List<QuestBase> questBaseList, QuestBase questBase)
	{
		// Existence is judged by questName only, so a different QuestBase object with the same
		// name counts as present.
		bool questExist = false;

		for (int i=0; i<questBaseList.Count; i++)
		{
			if (questBaseList[i].questName == questBase.questName)
			{
				questExist = true;
			}

		}
		return questExist;
	}
	//Gets the number index of a particular Quest
	public static int GetQuestNum(List<QuestBase> questBase, string questName)
	{
		// -1 on a miss; last match wins.
		int QuestNum = -1;

		for (int i = 0; i < questBase.Count; i++) 
		{
			if (questBase [i].questName == questName) 
			{
				QuestNum = i;
			}

		}
		return QuestNum;
	}

	//Gets the number index of a particular Recipe
	public static int GetRecipeNum(List<RecipeList> recipeList, string recipeName)
	{
		// Same -1 convention for recipes; last match wins.
		int recipeNum = -1;

		for (int i = 0; i < recipeList.Count; i++) 
		{
			if (recipeList [i].recipeName == recipeName) 
			{
				recipeNum = i;
			}

		}
		return recipeNum;
	}

	//Gets the number index of a particular Quest Phase
	public static int GetQuestPhaseNum(List<QuestPhaseBase> questPhaseBase, string phaseName)
	{
		// Returns 0 on a miss, which points at the first phase rather than signalling absence.
		int QuestPhaseNum = 0;

		for (int i = 0; i < questPhaseBase.Count; i++) 
		{
			if (questPhaseBase [i].phaseName == phaseName) 
			{
				QuestPhaseNum = i;
			}

		}
		return QuestPhaseNum;
	}

	//Gets the Quest
	public static QuestBase GetQuest(List<QuestBase> questBase, string questName)
	{
		// Null on a miss; last match wins.
		QuestBase returnQuest = null;
		for (int i = 0; i < questBase.Count; i++) 
		{
			if (questBase [i].questName == questName) 
			{
				returnQuest = questBase [i];
			}
		}
		return returnQuest;
	}

	//Gets the Quest Phase
	public static QuestPhaseBase GetQuestPhase(List<QuestPhaseBase> questPhaseBase, string phaseName)
	{
		// Falls back to index 0, so an unknown phase name yields the first phase instead of null.
		int QuestPhaseNum = 0;

		for (int i = 0; i < questPhaseBase.Count; i++) 
		{
			if (questPhaseBase [i].phaseName == phaseName) 
			{
				QuestPhaseNum = i;
			}

		}
		// An empty phase list makes this indexing throw ArgumentOutOfRangeException.
		return questPhaseBase [QuestPhaseNum];
	}

	public static bool CheckQuestCompletion(QuestBase questBase)
	{
		print (questBase);
		print ("Checking Quest for Completion: " + questBase.questName);
		// Counts every completed phase, whether finalized on this call or earlier. Example: phases
		// A (completed, finalized), B (completed, not finalized), C (open): A counts 1; B is
		// finalized, rewarded and C revealed, count 2; C adds nothing, so 2 ≠ 3 and false is
		// returned.
		int phasesComplete = 0;
		bool completeQuest = false;
		for (int i=0; i<questBase.phases.Count; i++)
		{
			// this phase has been completed. Give rewards.
			if (questBase.phases[i].completed && !questBase.phases[i].finalized)
			{
				// Marking finalized first means a phase's alert, sound and rewards happen once: on
				// later calls it falls into the completed-and-finalized branch and is only
				// counted.
				questBase.phases[i].finalized = true;
				phasesComplete += 1;

				print ("Opening Alert from Parser Quest Update: Phase " + (i+1));
				Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(questBase.questName,0,false,"Quest Updated!");
				Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[4],0.3f * (Tracker.ST.settingsController.masterSoundVolume));

				// Phase rewards are handed out before the next phase is revealed.
				Tracker.ST.partyController.GiveRewards(questBase.phases[i].itemRewards);

				// unlock nexts.
				// if it is order dependant, unlock the next if not triggered:
				if (questBase.orderDependant && !questBase.phases[Mathf.Clamp(i+1,0,questBase.phases.Count-1)].needsTriggerToUnlock)
				{
					// For an order-dependent quest the next phase is revealed unless it needs a
					// trigger; the index is clamped to the last phase, so finishing the final
					// phase re-marks that phase itself as known and visible instead of running
					// past the end.
					print ("Unlocking next Quest Phase: " + questBase.phases[Mathf.Clamp(i+1,0,questBase.phases.Count-1)].phaseName);

					questBase.phases[Mathf.Clamp(i+1,0,questBase.phases.Count-1)].known = true;
					questBase.phases[Mathf.Clamp(i+1,0,questBase.phases.Count-1)].hidden = false;

					if (phasesComplete > i+1 && !questBase.phases[i+1].completed)
					{
						break;
					}
				}

				// if it is not order dependant or overall it is unlocked:
				else if (questBase.phases[i].unlockNextOnCompletion)
				{
					// Reached when the quest is not order-dependent or the next phase needs a
					// trigger; the finished phase's own unlockNextOnCompletion flag then decides
					// whether the next phase is revealed, with the same clamping.
					print ("Unlocking next Quest Phase: " + questBase.phases[Mathf.Clamp(i+1,0,questBase.phases.Count-1)].phaseName);

					questBase.phases[Mathf.Clamp(i+1,0,questBase.phases.Count-1)].known = true;
					questBase.phases[Mathf.Clamp(i+1,0,questBase.phases.Count-1)].hidden = false;

					if (phasesComplete > i+1 && !questBase.phases[i+1].completed)
					{
						break;
					}
				}

			}
			else if (questBase.phases[i].completed && questBase.phases[i].finalized)
			{
				// Phases finalized on earlier calls still count toward the total.
				phasesComplete += 1;
			}

			
		}

		print ("Number of Phases: " + phasesComplete);
		print ("Quest Phases: " + questBase.phases.Count);

		// Requires every phase completed and the quest not already completed, so quest rewards,
		// experience, alert and shake fire only on the call that sets completed, and only that
		// call returns true.
		if (phasesComplete == questBase.phases.Count && !questBase.completed)
		{
			print ("Competing Quest in Parser");
			questBase.completed = true;
			completeQuest = true;
			print ("Opening Alert from Parser Quest Complete");

			Tracker.ST.partyController.GiveRewards(questBase.itemRewards);
			Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(questBase.questName,0,false,"Quest Completed!");
			Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[5],0.3f * (Tracker.ST.settingsController.masterSoundVolume));
			Tracker.ST.uiJoystickController.ShakeGamePad(0.2f,0.5f,0.5f);
			// Experience is granted only for a positive expReward.
			if (questBase.expReward > 0)
			{
				Tracker.ST.partyController.EXPTrigger(questBase.expReward,0);
			}
			Tracker.ST.achievementController.TestAchivement("ACH_LEARN_ALL_TOPIC_WORDS");
		}

		return completeQuest;

	}

	public static bool MetPhaseCondition(string questPhaseCondition)
	{
		bool metCondition = false;
		// An empty condition returns true at once without searching.
		if (questPhaseCondition == "")
		{
			return true;
		}
		// find the relevant quest

		for (int r=0; r<Tracker.ST.database._myQuests.Count; r++)
		{
			// Every phase of every quest in the database's _myQuests is checked; the condition is
			// met if any phase with this name is completed, so phase names act as keys across all
			// quests.
			for (int c=0; c<Tracker.ST.database._myQuests[r].phases.Count; c++)
			{
				// if proper phase and complete:
				if (Tracker.ST.database._myQuests[r].phases[c].phaseName == questPhaseCondition && Tracker.ST.database._myQuests[r].phases[c].completed)
				{
					metCondition = true;
				}
			}

		}

		return metCondition;
	}

	public static bool CheckQuestAlerts(List<QuestBase> questBase)
	{
		// True if any quest in the list has not been seen; false for an empty list.
		bool thereAreNewQuests = false;
		for (int i=0; i<questBase.Count; i++)
		{
			if (!questBase[i].seen)
			{
				thereAreNewQuests = true;
			}
		}
		return thereAreNewQuests;
	}
		


	//Gets the Hero GameObject based off name (needed for weird renaming)
	public static GameObject GetHeroGameObject(List<GameObject> partyMembers, string heroName)
	{
		// Matches on the GameObject's name and returns the first hit, or null.
		GameObject returnHeroGameObject = null;
		for (int i = 0; i < partyMembers.Count; i++) 
		{
			if (partyMembers[i].name == heroName) 
			{
				returnHeroGameObject = partyMembers [i];
				return returnHeroGameObject;
			}
		}
		return returnHeroGameObject;
	}

	//Gets the Hero Index based off string heroname
	public static int GetHeroIndex(string heroName)
	{
		// Position in partyController.partyMembers of the first member whose GameObject name
		// matches, or -1.
		int heroIndex = -1;
		for (int i=0; i<Tracker.ST.partyController.partyMembers.Count; i++)
		{
			if (Tracker.ST.partyController.partyMembers[i].name == heroName)
			{
				return i;
			}
		}
		return heroIndex;
	}
	//Gets the number index of a particular Hero from current group
	public static int GetHeroNum(List<HeroBase> heroBase, string heroName)
	{
		// Matches originalName, not the renamed name; -1 on a miss, last match wins.
		int HeroNum = -1;

		for (int i = 0; i < heroBase.Count; i++) 
		{
			if (heroBase [i].originalName == heroName) 
			{
				HeroNum = i;
			}

		}
		return HeroNum;
	}

	//Gets the Renamed Hero Name
	public static string GetRenamedName(string originalName)
	{
		// Looks the hero up by originalName in the database's hero collection and returns the
		// first match's renamedName.
		for (int i=0; i<Tracker.ST.database._heroBaseCollection.Count; i++)
		{
			if (Tracker.ST.database._heroBaseCollection[i].originalName == originalName)
			{
				return Tracker.ST.database._heroBaseCollection[i].renamedName;
			}
		}

		// An unknown hero gets the passed-in name back unchanged.
		return originalName;
	}

	//Gets the number index of a particular Hero from prefabs
	public static int GetUniversalHeroNum(List<UnityEngine.Object> partyCollection, string heroName)
	{
		// Matches Unity Object names; 0 on a miss, last match wins.
		int HeroNum = 0;

		for (int i = 0; i < partyCollection.Count; i++) 
		{
			if (partyCollection [i].name == heroName) 
			{
				HeroNum = i;
			}
		}
		return HeroNum;
	}



	//Determine whether a hero is currently in the active party
	public static bool IsHeroInParty(List<HeroBase> heroBase, string heroName)
	{
		// True if any entry's originalName matches; false for an empty list.
		bool heroInParty = false;
		for (int i=0; i<heroBase.Count; i++)
		{
			if (heroBase[i].originalName == heroName)
			{
				heroInParty = true;
			}
		}

		return heroInParty;
	}


	//Determine whether a hero is currently in the universal character holder collection
	public static bool GetHero(List<HeroBase> heroBase, string heroName)
	{
		// Returns a bool, not a hero: the same originalName test as IsHeroInParty, on whatever
		// list is passed.
		bool heroInParty = false;
		for (int i=0; i<heroBase.Count; i++)
		{
			if (heroBase[i].originalName == heroName)
			{
				heroInParty = true;
			}
		}

		return heroInParty;
	}
	//Get the HeroBase based off its Character GameObject Name
	public static HeroBase GetHeroBase(List<HeroBase> heroBase, string heroName)
	{
		// First hero with this originalName, or null.
		for (int i=0; i<heroBase.Count; i++)
		{
			if (heroBase[i].originalName == heroName)
			{
				return heroBase[i];
			}
		}
		return null;
	}

	//Get the EntityStats based off its Display Name
	public static EntityStats GetHeroStats(List<EntityStats> entityStats, string heroName)
	{
		// Matches displayName, which can differ from the object name used by
		// GetHeroStatsByOrigName; first hit or null.
		for (int i=0; i<entityStats.Count; i++)
		{
			if (entityStats[i].displayName == heroName)
			{
				return entityStats[i];
			}
		}
		return null;
	}

	public static EntityStats GetHeroStatsByOrigName(List<EntityStats> entityStats, string heroName)
	{
		// Matches the component's object name; first hit or null.
		for (int i=0; i<entityStats.Count; i++)
		{
			if (entityStats[i].name == heroName)
			{
				return entityStats[i];
			}
		}
		return null;
	}

	public static Sprite GetHeroSprite(string heroName)
	{
		for (int i=0; i<Tracker.ST.partyController.partyMembers.Count; i++)
		{
			if (Tracker.ST.partyController.partyMembers[i].name == heroName)
			{
				// Assumes partyMembers and allCharacterControllers share indices: the controller
				// at the matched member's index supplies its first sprite; null if no member
				// matches.
				return Tracker.ST.partyController.allCharacterControllers[i].mySprites[0];
			}
		}
		return null;
	}

	//Scene !Parser
	//Find Scene
	public static bool SceneExist (List<SceneBase> sceneBase, string sceneName)
	{
		// Returns true at the first match, false otherwise.
		bool sceneExist = false;
		for (int i = 0; i < sceneBase.Count; i++)
		{
			if (sceneBase [i].sceneName == sceneName) 
			{
				sceneExist = true;
				return sceneExist;
			}
		}
		return sceneExist;
	}

	public static SceneBase GetScene (List<SceneBase> sceneBase, string sceneName)
	{
		int sceneNum = 0;
		for (int i = 0; i < sceneBase.Count; i++) 
		{
			if (sceneBase [i].sceneName == sceneName) 
			{
				sceneNum = i;
			}
		}
		// Falls back to index 0 when the name is missing, so an unknown scene returns the first
		// scene; an empty list throws.
		return sceneBase [sceneNum];
	}


	//ITEMS
	//Find all the actual Game Object items in the group and chest inv lists until enough are found
	public static List<GameObject> FindItemListInGroupAndChestInv(string itemName, int numRequirement)
	{
		// Only the query is lowercased; stored names are lowercased and stripped of the quality
		// words below, so the query should be the plain name without those words.
		itemName = itemName.ToLower ();
		List<GameObject> FoundChestItemList = new List<GameObject> ();
		List<GameObject> FoundItemList = new List<GameObject> ();
		int itemCount = 0;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{
			
			// The four quality words are removed wherever they appear, in this order, so "Superior
			// Fine Axe" becomes "superior axe" after the first Replace and "axe" at the end.
			if (Tracker.ST.partyController.inventoryItems[i].identifiedName.ToLower().Replace("fine ","").Replace("honed ","").Replace("exquisite ","").Replace("superior ","") == itemName)
			{
				// Relies on inventoryItems[i] being the item held by inventoryHolder child i.
				FoundChestItemList.Add (Tracker.ST.partyController.inventoryHolder.GetChild (i).gameObject);
				itemCount += Tracker.ST.partyController.inventoryItems [i].numberInStack;
				if (itemCount >= numRequirement)
				{
					// Stops as soon as the running total of stack sizes reaches the requirement; a
					// requirement of 0 or less returns after the first matching stack.
					return FoundChestItemList;
				}
			}
		}
		for (int i = 0; i < Tracker.ST.partyController.inventoryItemsSB.Count; i++)
		{
			// Only chest slots flagged dropStash are searched here; other chests are skipped.
			if (Tracker.ST.partyController.inventoryItemsSB [i].dropStash)
			{
				for (int t = 0; t < Tracker.ST.partyController.inventoryItemsSB [i].myItems.Count; t++) 
				{

					if (Tracker.ST.partyController.inventoryItemsSB [i].myItems [t].identifiedName.ToLower().Replace("fine ","").Replace("honed ","").Replace("exquisite ","").Replace("superior ","") == itemName) 
					{
						// The chest item object is child t of the first child of inventoryHolder
						// child i, so chest slot i must line up with inventory slot i.
						FoundItemList.Add (Tracker.ST.partyController.inventoryHolder.GetChild (i).
							transform.GetChild (0).GetChild (t).gameObject.gameObject);
						itemCount += Tracker.ST.partyController.inventoryItemsSB [i].myItems [t].numberInStack;
						if (itemCount >= numRequirement)
						{
							// Example: requirement 5, a group stack of 3 and a chest stack of 4:
							// the group adds 3, the chest brings the total to 7, and both objects
							// are returned, group items first.
							FoundChestItemList.AddRange (FoundItemList);
							return FoundChestItemList;
						}
					}
				}
			}
		}
		// Null means the combined total never reached the requirement, even if some matching
		// stacks were found.
		return null;
	}

	public static int EnoughItemsInGroupAndChestInv(string itemName, int numRequirement)
	{
		// Same scan and name normalisation as FindItemListInGroupAndChestInv, but returns the
		// count instead of the objects.
		itemName = itemName.ToLower ();
		List<GameObject> FoundChestItemList = new List<GameObject> ();
		List<GameObject> FoundItemList = new List<GameObject> ();
		int itemCount = 0;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{

			if (Tracker.ST.partyController.inventoryItems[i].identifiedName.ToLower().Replace("fine ","").Replace("honed ","").Replace("exquisite ","").Replace("superior ","") == itemName)
			{
				FoundChestItemList.Add (Tracker.ST.partyController.inventoryHolder.GetChild (i).gameObject);
				itemCount += Tracker.ST.partyController.inventoryItems [i].numberInStack;
				if (itemCount >= numRequirement)
				{
					// Early returns mean the count can stop at any value at or above the
					// requirement, so compare with >= rather than equality.
					return itemCount;
				}
			}
		}
		for (int i = 0; i < Tracker.ST.partyController.inventoryItemsSB.Count; i++)
		{
			if (Tracker.ST.partyController.inventoryItemsSB [i].dropStash)
			{
				for (int t = 0; t < Tracker.ST.partyController.inventoryItemsSB [i].myItems.Count; t++) 
				{

					if (Tracker.ST.partyController.inventoryItemsSB [i].myItems [t].identifiedName.ToLower().Replace("fine ","").Replace("honed ","").Replace("exquisite ","").Replace("superior ","") == itemName) 
					{
						FoundItemList.Add (Tracker.ST.partyController.inventoryHolder.GetChild (i).
							transform.GetChild (0).GetChild (t).gameObject.gameObject);
						itemCount += Tracker.ST.partyController.inventoryItemsSB [i].myItems [t].numberInStack;
						if (itemCount >= numRequirement)
						{
							return itemCount;
						}
					}
				}
			}
		}
		// When the requirement is not met this is the full total across the group inventory and
		// dropStash chests.
		return itemCount;
	}

	//Find the first actual Game Object in the group inv list
	public static GameObject FindItemInGroupInv(string itemName, int numRequirement)
	{
		// Returns the first single stack large enough by itself; stacks are not summed, so two
		// stacks of 3 fail a requirement of 5.
		itemName = itemName.ToLower ();
		GameObject FoundItem = null;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{

			if (Tracker.ST.partyController.inventoryItems[i].identifiedName.ToLower().Replace("fine ","").Replace("honed ","").Replace("exquisite ","").Replace("superior ","") == itemName)
			{
				
				// A requirement of 0 accepts the first matching stack whatever its size.
				if (Tracker.ST.partyController.inventoryItems [i].numberInStack >= numRequirement || numRequirement == 0) 
				{
					
					FoundItem = Tracker.ST.partyController.inventoryHolder.GetChild (i).gameObject;
					return FoundItem;
				}
			}
		}
		return FoundItem;
	}

	public static GameObject FindItemInGroupInvAndChestsWNumReq(string itemName, int numRequirement)
	{
		itemName = itemName.ToLower ();
		GameObject FoundItem = null;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{

			// Compares the full lowercased name without stripping quality words, so "Fine Axe"
			// does not match "axe".
			if (Tracker.ST.partyController.inventoryItems[i].identifiedName.ToLower() == itemName)
			{

				if (Tracker.ST.partyController.inventoryItems [i].numberInStack >= numRequirement || numRequirement == 0) 
				{

					FoundItem = Tracker.ST.partyController.inventoryHolder.GetChild (i).gameObject;
					return FoundItem;
				}
			}
		}
		// Every chest slot is searched here, not only dropStash ones.
		for (int i = 0; i < Tracker.ST.partyController.inventoryItemsSB.Count; i++) 
		{
			

			for (int t = 0; t < Tracker.ST.partyController.inventoryItemsSB [i].myItems.Count; t++) 
			{
				
				if (Tracker.ST.partyController.inventoryItemsSB [i].myItems [t].identifiedName.ToLower() == itemName) 
				{
					print ("Matched");
					if (Tracker.ST.partyController.inventoryItemsSB [i].myItems [t].numberInStack >= numRequirement || numRequirement == 0) {

						FoundItem = Tracker.ST.partyController.inventoryHolder.GetChild (i).
							transform.GetChild (0).GetChild (t).gameObject.gameObject;
						return FoundItem;
					}
				}
			}
		}
		return FoundItem;
	}


	public static GameObject FindItemInGroupInvAndChests(string itemName)
	{
		// First item whose lowercased name equals the query, group inventory before chests; null
		// if neither has it.
		itemName = itemName.ToLower ();
		GameObject FoundItem = null;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{

			if (Tracker.ST.partyController.inventoryItems[i].identifiedName.ToLower() == itemName)
			{

				FoundItem = Tracker.ST.partyController.inventoryHolder.GetChild (i).gameObject;
				return FoundItem;

			}
		}
		for (int i = 0; i < Tracker.ST.partyController.inventoryItemsSB.Count; i++) 
		{


			for (int t = 0; t < Tracker.ST.partyController.inventoryItemsSB [i].myItems.Count; t++) 
			{

				if (Tracker.ST.partyController.inventoryItemsSB [i].myItems [t].identifiedName.ToLower() == itemName) 
				{

					FoundItem = Tracker.ST.partyController.inventoryHolder.GetChild (i).
						transform.GetChild (0).GetChild (t).gameObject.gameObject;
					return FoundItem;

				}
			}
		}
		return FoundItem;
	}

	public static int GetItemNumberInGroupInvAndChests(string itemName)
	{
		itemName = itemName.ToLower ();

		// Adds up stack sizes of every case-insensitive exact match in the group inventory and all
		// chests, with no early stop; 0 if none.
		int itemNumber = 0;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{

			if (Tracker.ST.partyController.inventoryItems[i].identifiedName.ToLower() == itemName)
			{

				itemNumber += Tracker.ST.partyController.inventoryItems[i].numberInStack;

			}
		}
		for (int i = 0; i < Tracker.ST.partyController.inventoryItemsSB.Count; i++) 
		{


			for (int t = 0; t < Tracker.ST.partyController.inventoryItemsSB [i].myItems.Count; t++) 
			{

				if (Tracker.ST.partyController.inventoryItemsSB [i].myItems [t].identifiedName.ToLower() == itemName) 
				{

					itemNumber += Tracker.ST.partyController.inventoryItemsSB[i].myItems [t].numberInStack;

				}
			}
		}
		return itemNumber;
	}
	//Gets all matching itembases in the group inv
	public static List<ItemBase> FindItemsInGroupInv(string itemName)
	{
		// Group inventory only, with quality words stripped as in FindItemListInGroupAndChestInv;
		// a miss gives an empty list, not null.
		itemName = itemName.ToLower ();
		List<ItemBase> FoundItemBase = new List<ItemBase> ();
		ItemBase FoundItem = null;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{

			if (Tracker.ST.partyController.inventoryItems[i].identifiedName.ToLower().Replace("fine ","").Replace("honed ","").Replace("exquisite ","").Replace("superior ","") == itemName)
			{
				FoundItem = Tracker.ST.partyController.inventoryItems [i];
				FoundItemBase.Add (FoundItem);
			}
		}
		return FoundItemBase;
	}

	//Find the index of the first equippable item in the group inv list
	public static int FindFirstEquippableItem()
	{
		// 999999 is the not-found value returned to callers.
		int FoundItem = 999999;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{
			if (Tracker.ST.partyController.inventoryItems[i].canBeEquipped)
			{

					print (Tracker.ST.partyController.inventoryItems[i].prefabName);
					return i;

			}
		}

		if (FoundItem == 999999)
		{
			// Reached only when no item is equippable: GF.AddWeakItem is called with a fallback
			// item path, and this call still returns 999999 rather than an index.
			GF.AddWeakItem("Weapon/shepherds_crook_1-1");
		}
		return FoundItem;
	}

	//Find the index of the first food item in the group inv list
	public static int FindFirstConsumableItem()
	{
		int FoundItem = 999999;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{
// Compares the enum member's name as text, so it must read exactly "Food".
if (Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString() == "Food")
			{

							print (Tracker.ST.partyController.inventoryItems[i].prefabName);

					return i;

			}
		}

		if (FoundItem == 999999)
		{
			// Same fallback as FindFirstEquippableItem, with a food item path; the return is still
			// 999999.
			GF.AddWeakItem("Food/moldy_bread_1-1");
		}
		return FoundItem;
	}
	public static int FindFirstItemOfType(string thisType)
	{
		// Same first-match scan for any item type name, but with no fallback: a miss just returns
		// 999999.
		int FoundItem = 999999;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{
			if (Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString() == thisType)
			{

				print (Tracker.ST.partyController.inventoryItems[i].prefabName);

				return i;

			}
		}
		return FoundItem;
	}


	//Returns the Inventory Slot Index of a particular item from the group inventory
	public static int FindItemIndexInGroupInv(string itemName)
	{
		// First case-insensitive exact match in the group inventory, quality words not stripped;
		// 999999 on a miss.
		itemName = itemName.ToLower ();
		int indexForItem = 999999;

		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{

			if (Tracker.ST.partyController.inventoryItems[i].identifiedName.ToLower() == itemName)
			{
				return i;
			}
		}

		return indexForItem;
	}
	//Returns the a list of inventory item objects that match the strung in both the chests and group inventory
	public static List<GameObject> FindItemObjInGroupInv(string itemName)
	{
		// Collects matches from the group inventory and then from every chest slot; an empty list
		// on a miss.
		itemName = itemName.ToLower ();
		List<GameObject> foundItems = new List<GameObject> ();

		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{

			if (Tracker.ST.partyController.inventoryItems[i].identifiedName.ToLower() == itemName)
			{
				foundItems.Add (Tracker.ST.partyController.inventoryHolder.GetChild (i).gameObject);
			}
		}
		for (int i = 0; i < Tracker.ST.partyController.inventoryItemsSB.Count; i++) 
		{


			for (int t = 0; t < Tracker.ST.partyController.inventoryItemsSB [i].myItems.Count; t++) 
			{

				if (Tracker.ST.partyController.inventoryItemsSB [i].myItems [t].identifiedName.ToLower() == itemName) 
				{
					foundItems.Add (Tracker.ST.partyController.inventoryHolder.GetChild (i).
						transform.GetChild (0).GetChild (t).gameObject.gameObject);
				}
			}
		}

		return foundItems;
	}

	public static void DestroyAllSharedItemsWithName(string itemToDestroy)
	{
		for (int r=0; r<Tracker.ST.partyController.inventoryItems.Count; r++)
		{
			// A substring test on prefabName, so any prefab whose name contains the text is
			// replaced, not only exact matches.
			if (Tracker.ST.partyController.inventoryItems[r].prefabName.Contains(itemToDestroy))
			{
				// Each match is passed to the UI controller's ReplaceItemWithBlank together with
				// the holder and its sibling index.
				Tracker.ST.uiController.ReplaceItemWithBlank( Tracker.ST.partyController.inventoryHolder.GetChild(r).gameObject,Tracker.ST.partyController.inventoryHolder,Tracker.ST.partyController.inventoryHolder.GetChild(r).transform.GetSiblingIndex(),true);
			}
		}
	}

	//Returns how many of the named item are in the group inventory, stopping once enough are found
	public static int EnoughItemsInGroupInv(string itemName,int numberToFind)
	{
		int itemNum = 0;
		for (int i=0; i<Tracker.ST.partyController.inventoryItems.Count; i++)
		{

			// Group inventory only, exact case-sensitive match on identifiedName with no
			// quality-word stripping; returns once the running total reaches numberToFind,
			// otherwise the full total.
			if (Tracker.ST.partyController.inventoryItems[i].identifiedName == itemName)
			{
				itemNum += Tracker.ST.partyController.inventoryItems[i].numberInStack;
				if (itemNum >= numberToFind)
				{
					return itemNum;

				}
			}
		}
		return itemNum;
	}


	//EQUIPMENT
	//Returns the first character inventory item object that matches the string
	public static GameObject FindItemInAllCharInv(string itemName)
	{
		GameObject foundItem = null;
		for (int i=0; i<Tracker.ST.partyController.partyMembers.Count; i++)
		{

			for (int t=0; t<Tracker.ST.partyController.partyMembers[i].GetComponent<EntityStats>().equipmentHolder.transform.childCount; t++)
			{
				// Searches each party member's equipmentHolder children in party order; quality
				// words are stripped in capitalised form and the test stays case-sensitive, so
				// "Fine Axe" matches "Axe" but "fine axe" does not. Every child needs an
				// ItemHolder.
				if (Tracker.ST.partyController.partyMembers[i].GetComponent<EntityStats>().equipmentHolder.transform.GetChild(t).GetComponent<ItemHolder>().itemBase.identifiedName.Replace("Fine ","").Replace("Honed ","").Replace("Exquisite ","").Replace("Superior ","") == itemName)
				{

					foundItem = Tracker.ST.partyController.partyMembers[i].GetComponent<EntityStats>().equipmentHolder.transform.GetChild(t).gameObject;

					return foundItem;
				}
			}

		}

		return foundItem;
	}

	//Returns the a list character inventory item objects that match the string
	public static List<ItemBase> FindItemsInAllCharInv(string itemName)
	{
		// Same matching as FindItemInAllCharInv, but collects the ItemBase of every match; an
		// empty list on a miss.
		List<ItemBase> foundItems = new List<ItemBase> ();
		ItemBase foundItem = null;
		for (int i=0; i<Tracker.ST.partyController.partyMembers.Count; i++)
		{
			
			for (int t=0; t<Tracker.ST.partyController.partyMembers[i].GetComponent<EntityStats>().equipmentHolder.transform.childCount; t++)
			{
				if (Tracker.ST.partyController.partyMembers[i].GetComponent<EntityStats>().equipmentHolder.transform.GetChild(t).GetComponent<ItemHolder>().itemBase.identifiedName.Replace("Fine ","").Replace("Honed ","").Replace("Exquisite ","").Replace("Superior ","") == itemName)
				{

					foundItem = Tracker.ST.partyController.partyMembers[i].GetComponent<EntityStats>().equipmentHolder.transform.GetChild(t).gameObject.GetComponent<ItemHolder>().itemBase;
					foundItems.Add (foundItem);
				}
			}

		}

		return foundItems;
	}
	//Returns the attribute types of the equipped items
	public static List<string> FindItemAttributesForThisCharInv(EntityStats characterStats)
	{
		List<string> attributeTypes = new List<string>();
		for (int i=0; i<characterStats.myWornEquipment.Count; i++)
		{
			// Slots whose object is named "blank_item" are skipped.
			if (characterStats.myWornEquipment[i].name != "blank_item")
			{
				ItemBase itemBase = characterStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase;
				// Each worn item adds four strings in a fixed order (weapon class, weapon type,
				// item type, material) and duplicates are kept, so two worn items give eight
				// entries.
				attributeTypes.Add(itemBase.m_WeaponClass.ToString());
				attributeTypes.Add(itemBase.m_WeaponType.ToString());
				attributeTypes.Add(itemBase.m_ItemType.ToString());
				attributeTypes.Add(itemBase.m_MaterialType.ToString());
			}

		}

		return attributeTypes;
	}
	//OTHER 

	//Returns the Inventory Slot in the group inventory for the item in question
	public static GameObject ReturnSlotInGroupInv(string itemName)
	{
		List<GameObject> itemSlotList = Tracker.ST.uiController.ItemInvSlot;
		GameObject foundItem = null;

		for (int i=0; i<itemSlotList.Count; i++)
		{

			// Indexes inventoryItems with the slot index, so the UI slot list must line up with
			// inventoryItems and inventoryItems needs at least as many entries as there are slots;
			// exact, case-sensitive, first hit.
			if (Tracker.ST.partyController.inventoryItems[i].identifiedName == itemName)
			{
				foundItem = itemSlotList[i];
				return foundItem;
			}
		}

		return foundItem;
	}
	//Returns the first group inventory item object that matches the string
	public static GameObject ReturnItemInGroupInv(string itemName)
	{
		List<ItemBase> groupItemInventory = Tracker.ST.partyController.inventoryItems;
		GameObject foundItem = null;

		for (int i=0; i<groupItemInventory.Count; i++)
		{
			// The empty-name check keeps an empty query from matching items whose identifiedName
			// is empty; otherwise exact and case-sensitive.
			if (groupItemInventory[i].identifiedName == itemName && groupItemInventory[i].identifiedName != "")
			{
				foundItem = Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject;
				return foundItem;
			}
		}
		return foundItem;
	}

	//Returns the first character inventory item object that matches the string
	public static GameObject ReturnItemInCharInv(string itemName)
	{
		List<GameObject> charactersItemInventory = Tracker.ST.partyController.partyMembers;
		GameObject foundItem = null;
		for (int i = 0; i < charactersItemInventory.Count; i++) 
		{

			for (int t = 0; t < charactersItemInventory[i].GetComponent<EntityStats> ().equipmentHolder.transform.childCount; t++) 
			{
				// Walks each party member's equipment children in order; the same empty-name guard
				// applies below.
				ItemBase itemBase = charactersItemInventory[i].GetComponent<EntityStats>().equipmentHolder.transform.GetChild(t).GetComponent<ItemHolder>().itemBase;
				if (itemBase.identifiedName == itemName && itemBase.identifiedName != "") 
				{
					foundItem = charactersItemInventory[i].GetComponent<EntityStats>().equipmentHolder.transform.GetChild(t).gameObject;
					return foundItem;
				}
			}
		}
		return foundItem;
	}

	//Returns the first character weapon object that matches the string
	public static GameObject ReturnWeaponInCharInv(string itemName)
	{
		List<EntityStats> charactersItemInventory = Tracker.ST.partyController.allCharacterStats;
		GameObject foundItem = null;
		for (int i=0; i<charactersItemInventory.Count; i++)
		{
				// Checks the _ItemWeapon of each entry in allCharacterStats; each must hold a
				// weapon object with an ItemHolder.
				if (charactersItemInventory[i]._ItemWeapon.GetComponent<ItemHolder>().itemBase.identifiedName == itemName)
				{
					foundItem = charactersItemInventory[i]._ItemWeapon;
					return foundItem;
				}

		}
		return foundItem;
	}

	//MONSTER !PARSER

	public static int GetMonsterNum (string monsterName)
	{
		// 99 on a miss; last match wins.
		int monsterNum = 99;
		for (int i=0; i<Tracker.ST.database._knownMonsters.Count; i++)
		{
			if (Tracker.ST.database._knownMonsters[i].monsterName == monsterName)
			{
				monsterNum = i;
			}
		}
		return monsterNum;
	}

	public static int GetMonstersNum (List<string> monsterNames)
	{
		int monsterNum = 999999;
		for (int i=0; i<Tracker.ST.database._knownMonsters.Count; i++)
		{
			for (int t=0; t<monsterNames.Count; t++)
			{
				// Index of the last known monster matching any name in the list, e.g. known [Bat,
				// Rat, Wolf] and names [Wolf, Bat] gives 2; 999999 when none match.
				if (Tracker.ST.database._knownMonsters[i].monsterName == monsterNames[t])
				{
					monsterNum = i;
				}
			}
		}
		return monsterNum;
	}

	public static MonsterBase GetMonsterBase (string monsterName)
	{
		// A miss returns a newly constructed MonsterBase rather than null; last match wins.
		MonsterBase monsterBase = new MonsterBase();
		for (int i=0; i<Tracker.ST.database._knownMonsters.Count; i++)
		{
			if (Tracker.ST.database._knownMonsters[i].monsterName == monsterName)
			{
				monsterBase = Tracker.ST.database._knownMonsters [i];
			}
		}
		return monsterBase;
	}
	//!PARSER

	public static StoneController GetSummoningStoneController(SceneBase sceneBase, string summoningStoneName)
	{
		StoneController myStoneController = null;
		for (int i=0; i<SceneController.sceneController.stonesContainer.transform.childCount; i++)
		{
			// Every child of the current scene controller's stonesContainer needs a
			// StoneController; the first whose stone name matches is returned, or null.
			StoneController thisStoneController = SceneController.sceneController.stonesContainer.transform.GetChild (i).GetComponent<StoneController> ();
			print (thisStoneController.thisStone.stoneName);
			print (summoningStoneName);
			if (thisStoneController.thisStone.stoneName == summoningStoneName)
			{
				return thisStoneController;
			}
		}
		return myStoneController;
	}


	//!PARSER
	public static GameObject GetNearestSummoningStone(SceneBase thisScene, Transform stonesContainer)
	{

		GameObject nearestSS = null;
		// Starting at 10000 means only stones closer than 10000 units can be picked.
		float closestRange = 10000.0f;
		float distance = closestRange;
		// If the scene lists no summoning stones the container is not searched and null is
		// returned.
		if (thisScene.summoningStones.Count > 0)
		{
			foreach (Transform childTransform in stonesContainer.transform)
			{
				// Only activated stones are candidates.
				if (childTransform.GetComponent<StoneController>().thisStone.activated)
				{
					// Distance uses x and y only, since the Vector2 casts drop z; only a strictly
					// smaller distance replaces the current pick, so on a tie the earlier child
					// wins.
					distance = Vector2.Distance((Vector2)Tracker.ST.player.transform.position, (Vector2)childTransform.position);
					if (distance < closestRange)
					{
						closestRange = distance;
						nearestSS = childTransform.gameObject;

					}
				}
			}
		}
		return nearestSS;
	}

	//!PARSER
	public static int GetSoundNum(string soundName)
	{
		// 0 on a miss, pointing at the first sound; last match wins.
		int SoundNum = 0;
		for (int i = 0; i < Tracker.ST.soundController.soundFXBank.Count; i++) 
		{
			if (Tracker.ST.soundController.soundFXBank [i].name == soundName) 
			{
				SoundNum = i;
			}
		}
		return SoundNum;
	}
	//!PARSER
	public static List<string> GetAttributeModifiedName(string modName)
	{
		// Drops the first three characters, e.g. "abcPower" becomes "Power"; names shorter than
		// three characters make Substring throw.
		modName = modName.Substring (3, modName.Length - 3);
		for (int i = 0; i < Tracker.ST.gameVariables.attributeNames.Count; i++) 
		{
			if (Tracker.ST.gameVariables.attributeNames [i].attributeName == modName) 
			{
				// Returns the progressiveNames of the first attribute whose name matches the
				// trimmed text.
				return Tracker.ST.gameVariables.attributeNames [i].progressiveNames;
			}
		}
		// Null when no attribute name matches.
		return null;
	}
}
