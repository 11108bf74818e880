/*
 * Completes one named quest phase, either when its object is clicked while enterExitTrigger and
 * thisEnabled are set, or when LocationTrigger is called while locationalTrigger is set. Either
 * way the phase is marked completed and shown, the next phase is unhidden, and Parser checks the
 * quest. Awake fetches the shared game variables and clears thisEnabled for an already completed
 * quest. Start then resolves the quest, phase and phase index by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuestTrigger : MonoBehaviour
{
    public bool enterExitTrigger;
    public bool locationalTrigger;

    public string questLink;
    public string phaseLink;
    public GameVariables gameVariables;

    public QuestBase thisQuest;
    public QuestPhaseBase thisPhase;
    public int phaseNum;

    public bool thisEnabled = true;

    void Awake()
    {
        gameVariables = Tracker.ST.gameVariables;
        // The GetQuestNum result is used as an index unchecked, so questLink must exist in the
        // saved quest list.
        if (gameVariables.myQuests[Parser.GetQuestNum(gameVariables.myQuests, questLink)].completed)
        {
            thisEnabled = false;
        }
    }

    void Start()
    {
        thisQuest = Parser.GetQuest(gameVariables.myQuests, questLink);
        phaseNum = Parser.GetQuestPhaseNum(thisQuest.phases, phaseLink);
        thisPhase = Parser.GetQuestPhase(thisQuest.phases, phaseLink);

    }

    private void OnMouseDown()
    {
        // Enter Exit Trigger
        if (enterExitTrigger && thisEnabled)
        {
            print("YOU EXITED QUESTS STYLE");
            thisPhase.completed = true;
            thisPhase.hidden = false;
            // Protects the last phase: when phaseNum is the final index, there is no next phase to
            // reveal.
            if (thisQuest.phases.Count > phaseNum + 1)
            {
                thisQuest.phases[phaseNum + 1].hidden = false;
            }
            Parser.CheckQuestCompletion(thisQuest);
        }
    }

    // Locational Trigger
    public void LocationTrigger()
    {
        if (locationalTrigger)
        {
            thisPhase.completed = true;
            thisPhase.hidden = false;
            if (thisQuest.phases.Count > phaseNum + 1)
            {
                thisQuest.phases[phaseNum + 1].hidden = false;
            }
            Parser.CheckQuestCompletion(thisQuest);
        }
    }


}
