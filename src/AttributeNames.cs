/*
 * Holds an attribute's names and marks the attribute known based on the character's Survival skill
 * level.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AttributeNames
{
	public List<string> progressiveNames = new List<string>();

	public string attributeName;

	public bool attributeKnown;

	public int attributeDifficult;

	public void EvaluateKnowledge()
	{
		// An equal skill level counts as known; this only ever sets the flag to true and never
		// clears it.
		if (attributeDifficult <= Parser.GetSkillLvl(Tracker.ST.uiController.characterStats, Tracker.ST.uiController.characterStats.skillsHolder.mySkills, "Survival"))
		{
			attributeKnown = true;
		}
	}
}
