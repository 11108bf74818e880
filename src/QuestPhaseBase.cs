/*
 * Serializable data for one quest phase: its text, experience reward, the solveMethod string that
 * QuestListener branches on, its targets and counts, and its status flags.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class QuestPhaseBase
{
    [Header("PHASE")]
    public string phaseName;
    public string parentQuestName;
    public string description;
    public int expReward;
    /// <summary>
    /// Compared as an exact string: Kill, Acquire, ClearArea, Give, Gather or Confirm.
    /// </summary>
    public string solveMethod;
    /// <summary>
    /// Depending on solveMethod, read as monster names, entity-name fragments or a scene-title
    /// fragment.
    /// </summary>
    public List<string> entitiesToTarget;
    public string itemToAcquire;

    [Header("STATUS")]
    public bool known;
    public bool completed;

    public bool unlockNextOnCompletion;
    public bool needsTriggerToUnlock;
    public bool needsListener;
    public bool finalized;

    [Header("DETAILS")]
    public int numberNeeded;
    public int remainingNumber;

    [TextArea(5, 20)]
    public string phaseDetails = "";

    public string conditionalQuest;
    public string conditionalPhase;

    public List<string> itemRewards = new List<string>();

    public bool hidden = true;
}
