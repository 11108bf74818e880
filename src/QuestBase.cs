/*
 * Serializable quest record holding its text, giver, rewards, status flags and an ordered list of
 * phases. SetQuestType copies the quest type from the entry with the same name in the database's
 * default quest holder.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class QuestBase
{
    [Header("QUEST DESCRIPTION")]
    public string questName;
    public string description;

    public enum QuestType
    {
        Generic,
        Fetch,
        Kill,
        Lead
    }
    public QuestType m_QuestType;

    public void SetQuestType()
    {
        // Find index in Default Database
        int foundIndex = Parser.GetQuestNum(Tracker.ST.database.defaultQuestHolder.myQuests, questName);
        // Returns without change when questName is not in the default list, so the current type is
        // kept.
        if (foundIndex == -1) { return; }
        // Converts through the enum member's name; both sides use this same QuestType enum, so
        // this is a copy of the default entry's type.
        m_QuestType = (QuestType)System.Enum.Parse(typeof(QuestType), Tracker.ST.database.defaultQuestHolder.myQuests[foundIndex].m_QuestType.ToString());
    }

    public string questGiver;
    public string wordToGiveQuestGiver;

    // REWARKDS //
    public int expReward;
    public int skillPointReward;
    public List<string> itemRewards;

    // QUEST TYPES //
    public bool sideQuest;
    public bool mainQuest;

    [Header("STATUS")]
    public bool known;
    public bool completed;
    public bool hidden;
    public bool seen;

    public bool orderDependant;


    [Header("PHASES")]
    public List<QuestPhaseBase> phases = new List<QuestPhaseBase>();
}
