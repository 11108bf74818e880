/*
 * Evaluates the completion rule of one quest phase. When the rule is met, it marks the phase
 * completed, grants the phase's experience and asks Parser to check whether the whole quest is now
 * complete. TestGoals handles the passive rules Kill, Acquire and ClearArea, and only outside
 * combat. TestOnCommand handles Give, Gather and Confirm for a given entity and reports to its
 * caller whether the phase completed. Both return early once the phase is marked completed. Awake
 * caches the shared game variables and database from Tracker, and Start uses them to clear
 * thisEnabled when the linked quest is already completed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class QuestListener : MonoBehaviour
{
    private void Awake()
    {
        // Done in Awake rather than Start because Start itself reads gAndV.
        gAndV = Tracker.ST.gameVariables;
        database = Tracker.ST.database;

    }

    // Passives //
    public float updateCycle = 1.99f;
    /// <summary>
    /// Scratch total shared by ReachedKillGoal and ReachedAcquireGoal. It can go negative; only the
    /// kill path clamps the copy it stores on the phase.
    /// </summary>
    public int remainingNumTrigger;
    public bool thisEnabled = true;

    void Start()
    {
        // GetQuestNum's result is used as an index without a check, so questLink must name a quest
        // in gAndV.myQuests.
        if (gAndV.myQuests[Parser.GetQuestNum(gAndV.myQuests, questLink)].completed)
        {
            thisEnabled = false;
        }
    }

    /// <summary>
    /// Quest name looked up in gAndV.myQuests by Start and by every completion check.
    /// </summary>
    public string questLink;
    public int questNum;
    public int phaseNum;
    /// <summary>
    /// The phase this listener evaluates. All triggers read and write this object's fields
    /// directly, so any other holder of the same QuestPhaseBase instance sees the changes.
    /// </summary>
    public QuestPhaseBase thisPhase;

    public GameVariables gAndV;
    public Database database;

    // Solving TRIGGERS

    public IEnumerator TestGoalsIE()
    {
        // The check runs at once when the coroutine first advances; the yield only makes it usable
        // with StartCoroutine.
        TestGoals();
        yield return null;
    }

    // Kill Trigger
    public void TestGoals()
    {
        // A completed phase is not re-evaluated or rewarded again by this method.
        if (thisPhase.completed) { return; }
        // Kill progress comes from the database's kill counts, and like the other passive rules it
        // is tested only when not in combat.
        if (thisPhase.solveMethod == "Kill" && !SceneController.sceneController.inCombat)
        {
            if (ReachedKillGoal())
            {
                print("Kill goal reached");
                thisPhase.completed = true;
                // Rewards
                GiveRewards(thisPhase);
                Parser.CheckQuestCompletion(Parser.GetQuest(gAndV.myQuests, thisPhase.parentQuestName));
            }


        }

        // Acquire  Trigger =============
        else if (thisPhase.solveMethod == "Acquire" && !SceneController.sceneController.inCombat)
        {
            // Called for its side effect of refreshing remainingNumber; its result is not used
            // here.
            ReachedAcquireGoal();
            // For a need of one or less, a single matching item in group or chest storage or in
            // any character inventory is enough; larger needs use the counted check below.
            if (thisPhase.numberNeeded <= 1)
            {
                if (Parser.FindItemListInGroupAndChestInv(thisPhase.itemToAcquire, 0) != null ||
                Parser.FindItemInAllCharInv(thisPhase.itemToAcquire) != null)
                {
                    print("Item Acquired");
                    thisPhase.completed = true;
                    // Rewards
                    GiveRewards(thisPhase);
                    Parser.CheckQuestCompletion(Parser.GetQuest(gAndV.myQuests, thisPhase.parentQuestName));
                }
            }
            else
            {
                // Larger needs rely on ReachedAcquireGoal's count from group and chest storage.
                if (!ReachedAcquireGoal())
                { return; }
                print("Items Acquired");
                thisPhase.completed = true;
                // Rewards
                GiveRewards(thisPhase);
                Parser.CheckQuestCompletion(Parser.GetQuest(gAndV.myQuests, thisPhase.parentQuestName));
            }
        }

        // ClearArea Test
        else if (thisPhase.solveMethod == "ClearArea" && !SceneController.sceneController.inCombat)
        {
            // Each call starts a new coroutine, which first waits for the scene to finish loading.
            StartCoroutine(WaitForClearArea());
        }
    }

    public bool TestOnCommand(EntityController eC)
    {
        // Returns false without acting on a completed phase, so a repeated command gives nothing
        // twice.
        if (thisPhase.completed) { return false; }

        //Give Trigger ============= 
        if (thisPhase.solveMethod == "Give" && !SceneController.sceneController.inCombat)
        {
            // eC matches when an entry is null or empty, which matches any entity, or when the
            // entry is contained in eC's GameObject name; for example, the entry "Guard" matches
            // "Guard_02".
            for (int n = 0; n < thisPhase.entitiesToTarget.Count; n++)
            {
                if (thisPhase.entitiesToTarget[n] == null || thisPhase.entitiesToTarget[n] == "" ||
                (thisPhase.entitiesToTarget[n] != "" && eC.gameObject.name.Contains(thisPhase.entitiesToTarget[n])))
                {
                    print("Found this entity");
                    // Test All Items
                    string[] itemsNeeded = thisPhase.itemToAcquire.Split('/');
                    // Every item must be present before any is taken.
                    for (int i = 0; i < itemsNeeded.Length; i++)
                    {
                        // A numberNeeded of 9999 is checked as 1; any other value, for example 3,
                        // is checked as it is.
                        int numToCheck = thisPhase.numberNeeded == 9999 ? 1 : thisPhase.numberNeeded;
                        // An item fails only when group and chest storage lack the count and no
                        // character inventory holds it; the character search takes no count.
                        if (Parser.FindItemListInGroupAndChestInv(itemsNeeded[i], numToCheck) == null &&
                        Parser.FindItemInAllCharInv(itemsNeeded[i]) == null)
                        { return false; }
                    }
                    // The second pass hands the items over in list order, using the same 9999-to-1
                    // rule for the amount.
                    for (int i = 0; i < itemsNeeded.Length; i++)
                    {
                        print("Giving item: " + itemsNeeded[i]);
                        int numToGive = thisPhase.numberNeeded;
                        if (numToGive == 9999) { numToGive = 1; }
                        // Queried again after the check; the result can list several partial
                        // stacks of the same item.
                        List<GameObject> itemHolders = Parser.FindItemListInGroupAndChestInv(itemsNeeded[i], numToGive);
                        // Debug Chest and Group Inventory
                        print("******************************");
                        if (itemHolders != null)
                        {
                            for (int j = 0; j < itemHolders.Count; j++)
                            {
                                print(itemHolders[j].GetComponent<ItemHolder>().itemBase.numberInStack);
                                print(itemHolders[j].name);
                            }
                            print("******************************");
                        }

                        // Search Party Inv
                        GameObject foundItemHolder = Parser.FindItemInAllCharInv(itemsNeeded[i]);

                        // When neither source yields the item now, nothing is given for it in this
                        // pass.
                        if (itemHolders != null || foundItemHolder != null)
                        {
                            // Combin Items in split Stacks
                            if (itemHolders != null)
                            {
                                // Later stacks are drained into the first until it holds
                                // numToGive. For example, with stacks 2, 3 and 4 and 5 needed, 3
                                // moves from the second stack, the first reaches 5, the emptied
                                // second is blanked and the third is left alone.
                                ItemBase foundItemBase = itemHolders[0].GetComponent<ItemHolder>().itemBase;
                                for (int j = 1; j < itemHolders.Count; j++)
                                {
                                    if (foundItemBase.numberInStack < numToGive)
                                    {
                                        ItemBase tempItemBase = itemHolders[j].GetComponent<ItemHolder>().itemBase;
                                        // The clamp never takes more than the donor stack holds
                                        // and never pushes the first stack past numToGive.
                                        int deductAmount = Mathf.Clamp(numToGive - foundItemBase.numberInStack, 0, tempItemBase.numberInStack);
                                        foundItemBase.numberInStack += deductAmount;
                                        tempItemBase.numberInStack -= deductAmount;
                                        if (tempItemBase.numberInStack <= 0)
                                        {
                                            // An emptied donor stack is replaced by a blank at the
                                            // same parent and sibling index, so the slot order is
                                            // kept.
                                            Tracker.ST.uiController.ReplaceItemWithBlank(itemHolders[j], itemHolders[j].transform.parent,
                                            itemHolders[j].transform.GetSiblingIndex(), true);
                                        }
                                    }
                                }
                                print("Found Shared Item: " + itemHolders[0].name);
                                // Sets the UI controller's current item and item base before
                                // GiveItem, which is passed only a parent transform and a count.
                                Tracker.ST.uiController.currentItem = itemHolders[0];
                                Tracker.ST.uiController.currentItemBase = foundItemBase;
                                Tracker.ST.uiController.GiveItem(itemHolders[0].transform.parent, numToGive);
                                print("I HAVE ENOUGH!");
                            }
                            // Take Items From Char Inv
                            else if (foundItemHolder != null)
                            {
                                // Character inventories are used only when group and chest storage
                                // returned nothing for this item.
                                print("Found Char Item: " + foundItemHolder.name);
                                Tracker.ST.uiController.currentItem = foundItemHolder;
                                Tracker.ST.uiController.currentItemBase = foundItemHolder.GetComponent<ItemHolder>().itemBase;
                                Tracker.ST.uiController.GiveItem(foundItemHolder.transform.parent.transform, numToGive);
                            }

                            // Trigger Completion
                            if (i >= itemsNeeded.Length - 1)
                            {
                                // Reached only while handling the last listed item; for example,
                                // with "Key/Ring" the phase completes after Ring is handed over.
                                thisPhase.completed = true;
                                GiveRewards(thisPhase);
                                Parser.CheckQuestCompletion(Parser.GetQuest(gAndV.myQuests, thisPhase.parentQuestName));
                                return true;
                            }
                        }
                    }
                }
            }
        }
        // Gather Trigger =============
        else if (thisPhase.solveMethod == "Gather")
        {
            // Gather completes only when remainingNumber is exactly zero, and unlike the passive
            // rules this is not blocked during combat.
            if (thisPhase.remainingNumber == 0)
            {
                thisPhase.completed = true;
                // Rewards
                GiveRewards(thisPhase);
                Parser.CheckQuestCompletion(Parser.GetQuest(gAndV.myQuests, thisPhase.parentQuestName));
                return true;
            }
        }
        // Confirm Trigger =============
        else if (thisPhase.solveMethod == "Confirm") // This is simple, can only be triggered by onCommand
        {
            // There is no condition, so any command on a Confirm phase completes it, even in
            // combat.
            thisPhase.completed = true;
            // Rewards
            GiveRewards(thisPhase);
            Parser.CheckQuestCompletion(Parser.GetQuest(gAndV.myQuests, thisPhase.parentQuestName));
            return true;
        }
        // Also reached when no listed entity matches eC or the solve method is not one of the
        // three handled here.
        return false;
    }

    /// <summary>
    /// Experience is granted only when positive; the phase's items come from
    /// Parser.CheckQuestCompletion, which every completion calls next.
    /// </summary>
    public void GiveRewards(QuestPhaseBase currentPhase)
    {
        if (currentPhase.expReward > 0)
        {
            Tracker.ST.partyController.EXPTrigger(currentPhase.expReward, 0f);
        }
    }

    public bool ReachedKillGoal()
    {
        print("TESTING KILL GOALS");
        // When GetMonstersNum returns 999999, the remaining count resets to the full need and the
        // goal is not reached.
        if (Parser.GetMonstersNum(thisPhase.entitiesToTarget) == 999999)
        {
            thisPhase.remainingNumber = thisPhase.numberNeeded;
            return false;
        }
        print("FOUND MONSTER: " + thisPhase.entitiesToTarget[0]);
        // Starts from the full need before the kills are subtracted.
        remainingNumTrigger = thisPhase.numberNeeded;
        for (int n = 0; n < thisPhase.entitiesToTarget.Count; n++)
        {
            // Kills of every listed monster count toward one shared total, e.g. 10 needed with 4
            // and 3 kills leaves 3. A target not met yet (99, not found) has no kills.
            int monsterNum = Parser.GetMonsterNum(thisPhase.entitiesToTarget[n]);
            if (monsterNum != 99)
            {
                remainingNumTrigger -= database._knownMonsters[monsterNum].kills;
            }
        }
        print("-KILLS: " + remainingNumTrigger);
        // The stored value is clamped to 0..9999, while the unclamped total decides the result;
        // for example, a total of -2 is stored as 0 and still counts as reached.
        thisPhase.remainingNumber = Mathf.Clamp(remainingNumTrigger, 0, 9999);
        print("REMAINIGN: " + thisPhase.remainingNumber);
        if (remainingNumTrigger <= 0)
        {
            return true;
        }

        return false;
    }

    public bool ReachedAcquireGoal()
    {
        // Remaining is the need minus what EnoughItemsInGroupAndChestInv reports; for example, 5
        // needed and 3 reported leaves 2. Unlike the kill goal, this value is stored without
        // clamping, so it can be negative.
        remainingNumTrigger = thisPhase.numberNeeded - Parser.EnoughItemsInGroupAndChestInv(thisPhase.itemToAcquire, thisPhase.numberNeeded);
        thisPhase.remainingNumber = remainingNumTrigger;
        if (remainingNumTrigger <= 0)
        {
            return true;
        }

        return false;
    }

    public IEnumerator WaitForClearArea()
    {
        // Polls every 0.01 seconds, so the entity container holds the new scene's entities before
        // they are counted.
        while (!SceneController.sceneController.finishedLoading)
        {
            yield return new WaitForSeconds(.01f);
        }
        print("Checking for Cleared Area");
        print(SceneController.sceneController.sceneTitle);
        print(thisPhase.entitiesToTarget[0]);
        // For ClearArea, entitiesToTarget[0] is a fragment of the scene title; in any other scene
        // nothing is checked or changed.
        if (SceneController.sceneController.sceneTitle.Contains(thisPhase.entitiesToTarget[0]))
        {
            int remainingEnemies = 0;
            print("Checking whether area has been cleared");
            // Counnt Remaining Enemies
            for (int i = 0; i < SceneController.sceneController.containerDataHandler.entityContainerTransform.childCount; i++)
            {
                // Counts the container's children whose names contain itemToAcquire, so for
                // ClearArea that field holds an entity name fragment.
                if (SceneController.sceneController.containerDataHandler.entityContainerTransform.GetChild(i).gameObject.name.Contains(thisPhase.itemToAcquire))
                {
                    remainingEnemies += 1;
                }
            }

            // The live count overwrites numberNeeded rather than remainingNumber.
            thisPhase.numberNeeded = remainingEnemies;

            // Trigger Area Clear
            if (remainingEnemies <= 0)
            {
                print("Area Cleared");
                thisPhase.completed = true;
                // Reward
                GiveRewards(thisPhase);
                Parser.CheckQuestCompletion(Parser.GetQuest(gAndV.myQuests, thisPhase.parentQuestName));
            }
        }
    }
}
