/*
 * Component holding one named character's serializable list of quests.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuestHolder : MonoBehaviour
{
    public string characterName;

    [Header("QUESTS")]
    public List<QuestBase> myQuests = new List<QuestBase>();
}
