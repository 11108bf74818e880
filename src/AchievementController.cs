/*
 * Tracks achievement progress and shows it on screen. Each AchievementBase holds a tally that
 * CheckTally compares against its target, and CompleteAchievement marks the entry done once and
 * forwards its name to the pop-up, Steam and iOS handlers. EnableAchievementWindow recomputes
 * tallies through TestAchivement, which counts game state for each achievement name, then runs
 * CheckTally on every entry and redraws the icon grid with PopulateAchievements. PopAchievement
 * clones a pop-up template and hands it to the ScaleAndWait coroutine, which grows it, keeps it
 * for a few seconds and destroys it, while numberOfPopUps staggers pop-ups that overlap in time.
 * All shared state is reached through Tracker.ST.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable so that lists of these show in the Inspector and are saved with the object that
/// holds them.
/// </summary>
[System.Serializable]
public class AchievementBase
{
    /// <summary>
    /// Key passed to the platform handlers and matched by PopAchievement and TestAchivement;
    /// comparisons are exact string matches.
    /// </summary>
    public string achievementName;
    public int myIndex;
    /// <summary>
    /// Resource name under "Achievements/"; PopulateAchievements appends "_UF" for the unfinished
    /// art, and DisplayAchievment strips it again to find this entry.
    /// </summary>
    public string achievementSpriteName;
    public string displayName;
    /// <summary>
    /// TextArea gives this field a multi-line box in the Inspector, 5 to 20 lines tall.
    /// </summary>
    [TextArea(5,20)]
    public string displayRequirements;
    public bool prepToComplete;
    public bool completed;

    public bool hidden;


    /// <summary>
    /// Target for CheckTally; a value of zero or below turns off tally-based completion, so such
    /// entries complete only through a direct CompleteAchievement call.
    /// </summary>
    public float tallyNeeded;
    /// <summary>
    /// A float, so fractional counters can be stored; DisplayAchievment floors it before showing
    /// it.
    /// </summary>
    public float tallyRecieved;

    /// <summary>
    /// Completes the entry once received reaches needed: 49 of 50 does nothing, 50 of 50 completes.
    /// It returns early for finished entries or when the database turns achievements off.
    /// </summary>
    public void CheckTally ()
    {
        if (completed == true || !Tracker.ST.database.useAchievements)
        {
            return;
        }

        if (tallyRecieved >= tallyNeeded && tallyNeeded > 0)
            CompleteAchievement();
    }

    /// <summary>
    /// Marks the entry done and notifies the pop-up, Steam and iOS handlers in that order. The
    /// guard makes repeat calls do nothing while completed stays true, so each handler hears of a
    /// completion once.
    /// </summary>
    public void CompleteAchievement ()
    {
        if (completed == true || !Tracker.ST.database.useAchievements)
        {
            return;
        }

        // Set before notifying, so any call that reaches CheckTally or CompleteAchievement during
        // the notifications stops at the guard.
        completed = true;
        // PopAchievement may show nothing (first half second of a scene, or no matching name), but
        // completed is already set and the Steam and iOS calls still run.
        Tracker.ST.achievementController.PopAchievement(achievementName);
        Tracker.ST.steamAchievements.UpdateSteamAchievement(achievementName);
        Tracker.ST.iOSAchievements.UpdateAchievemenmt(achievementName);
    }

}


public class AchievementController : MonoBehaviour
{
    public List<AchievementBase> allAchievements;
    /// <summary>
    /// Filled in step with the game variables' achievement list: entry i draws into
    /// achievementImages[i], so this list needs at least as many images as that list has entries.
    /// </summary>
    public List<Image> achievementImages;


    /// <summary>
    /// The parent of popUpImage is the template cloned for every pop-up; its sprite and text are
    /// set on the template before cloning, so each clone carries them.
    /// </summary>
    public Image popUpImage;
    public Text popUpText;

    /// <summary>
    /// Raised when ScaleAndWait starts and lowered when it finishes; PopAchievement reads it to
    /// offset a new pop-up from those still on screen.
    /// </summary>
    public int numberOfPopUps;

    /// <summary>
    /// Detail panel fields; each is shown or hidden through its parent object, not by itself.
    /// </summary>
    public Image displayImage;
    public Text achievementNameText;
    public Text descriptionText;
    public Text numbersText;

    /// <summary>
    /// Refreshes and opens the achievement window. The order matters: TestAchivement refreshes
    /// tallies first, then CheckTally completes any that reached target (several TestAchivement
    /// branches only set the tally), and only then does PopulateAchievements draw, so new
    /// completions show their finished art.
    /// </summary>
    public void EnableAchievementWindow ()
    {
        // Removes the selection marker left by DisplayAchievment; the detail panels stay hidden
        // until an icon is clicked again.
        Destroy(Tracker.ST.uiController.availabilityHighlighter);

        displayImage.transform.parent.gameObject.SetActive(false);
        achievementNameText.transform.parent.gameObject.SetActive(false);
        descriptionText.transform.parent.gameObject.SetActive(false);
        numbersText.transform.parent.gameObject.SetActive(false);

        // Each name goes through TestAchivement's chain; names it does not list are left
        // untouched.
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.allAchievements.Count; i ++)
        {
            TestAchivement (Tracker.ST.gameVariables.myVariables.allAchievements[i].achievementName);
        }

        // Completes entries whose fresh tallies reached target; for branches that only set
        // tallyRecieved this is where completion happens.
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.allAchievements.Count; i++)
        {
            Tracker.ST.gameVariables.myVariables.allAchievements[i].CheckTally();
        }

        PopulateAchievements();

        // Turns on the first of the UI controller's achievement elements, then lets the database
        // set up its buttons.
        Tracker.ST.uiController.achievementElements[0].SetActive(true);

        Tracker.ST.database.SetAchievementButtons();
    }

    /// <summary>
    /// Shows details for a clicked icon. The icon's sprite name with "_UF" removed is matched to
    /// achievementSpriteName, so locked and unlocked icons find the same entry; "x_UF" becomes "x".
    /// The first match fills name and requirements; with no match the texts keep their previous
    /// values.
    /// </summary>
    public void DisplayAchievment (Image thisImage)
    {
        displayImage.sprite = thisImage.sprite;
        displayImage.transform.parent.gameObject.SetActive(true);
        achievementNameText.transform.parent.gameObject.SetActive(true);
        descriptionText.transform.parent.gameObject.SetActive(true);
        // The counter panel starts hidden and is shown again only for entries with a positive
        // tallyNeeded.
        numbersText.transform.parent.gameObject.SetActive(false);

        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.allAchievements.Count; i++)
        {
            string imageName = thisImage.sprite.name.Replace("_UF", "");

            if (Tracker.ST.gameVariables.myVariables.allAchievements[i].achievementSpriteName == imageName)
            {
                achievementNameText.text = Tracker.ST.gameVariables.myVariables.allAchievements[i].displayName;
                descriptionText.text = Tracker.ST.gameVariables.myVariables.allAchievements[i].displayRequirements;

                if (Tracker.ST.gameVariables.myVariables.allAchievements[i].tallyNeeded > 0)
                {
                    // Received is floored and needed printed as is, so 12.7 of 50 reads "12 / 50".
                    numbersText.text = Mathf.Floor(Tracker.ST.gameVariables.myVariables.allAchievements[i].tallyRecieved).ToString() + " / " + Tracker.ST.gameVariables.myVariables.allAchievements[i].tallyNeeded.ToString();
                    numbersText.transform.parent.gameObject.SetActive(true);
                }

                break;
            }
        }

     
        // Replaces any earlier marker so only one icon is highlighted at a time.
        Destroy(Tracker.ST.uiController.availabilityHighlighter);
                    GameObject buttonHighlighter = Resources.Load("Prefabs/Highlighters/item_highlighter") as GameObject;
                    Tracker.ST.uiController.availabilityHighlighter = Instantiate(buttonHighlighter, Vector3.zero, Quaternion.identity);
                    Tracker.ST.uiController.availabilityHighlighter.name = buttonHighlighter.gameObject.name;
                    Tracker.ST.uiController.availabilityHighlighter.transform.position = thisImage.transform.position;
                    Tracker.ST.uiController.availabilityHighlighter.SetActive(true);
                    Tracker.ST.uiController.availabilityHighlighter.GetComponent<Image>().enabled = true;
                    // SetParent keeps world position and scale, so the next two lines recentre the
                    // marker on the icon's anchor and reset its scale to 1.
                    Tracker.ST.uiController.availabilityHighlighter.transform.SetParent(thisImage.transform);
                    Tracker.ST.uiController.availabilityHighlighter.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
                    Tracker.ST.uiController.availabilityHighlighter.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// Redraws every icon: completed entries load the plain sprite, the rest the "_UF" sprite, and
    /// entries with some progress get a tint. The color is reset to white first so a tint never
    /// carries over from an earlier draw.
    /// </summary>
    public void PopulateAchievements()
    {
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.allAchievements.Count; i ++)
        {
            achievementImages[i].color = Color.white;
            print (i.ToString() + " " + Tracker.ST.gameVariables.myVariables.allAchievements[i].achievementName);

            if (Tracker.ST.gameVariables.myVariables.allAchievements[i].completed == true)
            {
                achievementImages[i].sprite = Resources.Load<Sprite>("Achievements/" + Tracker.ST.gameVariables.myVariables.allAchievements[i].achievementSpriteName);
            }

            else
            {
                achievementImages[i].sprite = Resources.Load<Sprite>("Achievements/" + Tracker.ST.gameVariables.myVariables.allAchievements[i].achievementSpriteName + "_UF");

                if (Tracker.ST.gameVariables.myVariables.allAchievements[i].tallyRecieved > 0 && Tracker.ST.gameVariables.myVariables.allAchievements[i].completed == false)
                {
                    achievementImages[i].color = new Color (1, 0.951709f, 0.7783019f);
                }

            }
        }
    }

    /// <summary>
    /// Shows a completion pop-up for the named entry. Nothing appears during the scene's first half
    /// second, when achievements are off, or when no entry has that name.
    /// </summary>
    public void PopAchievement (string achivementToDisplay)
    {
        if (SceneController.sceneController.withinFirstHalfSecond || !Tracker.ST.database.useAchievements)
        {
            return;
        }

        print ("Popping Achivement!!!!!");
        bool foundIt = false;
        
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.allAchievements.Count; i ++)
        {
            if (Tracker.ST.gameVariables.myVariables.allAchievements[i].achievementName == achivementToDisplay)
            {
                // Fills the template before it is cloned below; the first entry with the name
                // wins.
                popUpImage.sprite = Resources.Load<Sprite>("Achievements/" + Tracker.ST.gameVariables.myVariables.allAchievements[i].achievementSpriteName);
                popUpText.text = Tracker.ST.gameVariables.myVariables.allAchievements[i].displayName;
                foundIt = true;
                break;
            }
        }

        if (foundIt == false)
        {
            return;
        }

        print ("Achievement Found to Pop");
        // The clone's spawn position at the player is overwritten a few lines below before it is
        // shown.
        GameObject onScreenAchievement = Instantiate(popUpImage.transform.parent.gameObject, Tracker.ST.player.transform.position, Quaternion.identity);
        // Vertical step between stacked pop-ups: 80 scaled by canvas scale, DPI value and window
        // adjustment, so a combined factor of 1.5 gives 120 units.
        Vector3 spacing = new Vector3(0, 80, 0) * (Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue) * Tracker.ST.uiController.windowAdjustment;

        onScreenAchievement.transform.SetParent (Tracker.ST.uiController.mainCanvas.transform);
        // Starts at zero scale; ScaleAndWait grows it toward full size.
        onScreenAchievement.transform.localScale = new Vector3(0, 0, 0);
        // Base spot is the screen centre raised by a sixth of the screen height; Screen.height / 6
        // is integer division, so 1080 gives 180.
        onScreenAchievement.transform.position = (Vector3)GF.GetScreenCenter() + new Vector3(0, Screen.height / 6, 0);

        // With no pop-up active the new one takes the base spot; with 1 it goes one step above,
        // with 2 one step below, with 3 two steps below; 4 or more fall back to the base spot.
        if (numberOfPopUps == 1)
        {
            onScreenAchievement.transform.position = (Vector3)GF.GetScreenCenter() + new Vector3(0, Screen.height / 6, 0) + spacing;
        }
        else if (numberOfPopUps == 2)
        {
            onScreenAchievement.transform.position = (Vector3)GF.GetScreenCenter() + new Vector3(0, Screen.height / 6, 0) - spacing;
        }
        else if (numberOfPopUps == 3)
        {
            onScreenAchievement.transform.position = (Vector3)GF.GetScreenCenter() + new Vector3(0, Screen.height / 6, 0) - spacing * 2;
        }

        onScreenAchievement.SetActive(true);

        // StartCoroutine runs ScaleAndWait up to its first yield before returning, so
        // numberOfPopUps is already raised if another pop-up arrives in the same frame. The
        // arguments give full size 1, speed 8.75 and four seconds on screen.
        StartCoroutine (ScaleAndWait(onScreenAchievement, onScreenAchievement.transform.position, 1f, 8.75f, 4f, "" ));

        // Plays a menu sound at the master sound volume.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[57], 1f * Tracker.ST.settingsController.masterSoundVolume);
        // Kept in flyingButtons while on screen; ScaleAndWait removes it when done.
        Tracker.ST.uiController.flyingButtons.Add(onScreenAchievement);
    }

    /// <summary>
    /// Grows the object toward endSize, then destroys it after timeNeeded seconds of unscaled time,
    /// so it keeps running when the game's time scale is zero. Each frame closes a fraction
    /// unscaledDeltaTime × scaleSpeed of the remaining gap: at 60 fps with speed 8.75 that is about
    /// 0.15, so the pop-up is near full size within half a second.
    /// </summary>
    public IEnumerator ScaleAndWait(GameObject objectToSW, Vector3 targetLocation, float endSize, float scaleSpeed, float timeNeeded, string boolToEnable)
    {
        numberOfPopUps += 1;
        objectToSW.SetActive(true);


        Vector3 endSizeVec = new Vector3(endSize, endSize, endSize);
        float timer = 0f;

        // The loop also stops if the object is destroyed elsewhere, and the check after the yield
        // leaves without touching the removed object.
        while (timer < timeNeeded && objectToSW)
        {
            timer += Time.unscaledDeltaTime;
            objectToSW.transform.localScale = Vector3.Lerp(objectToSW.transform.localScale, endSizeVec, Time.unscaledDeltaTime * scaleSpeed);
            yield return new WaitForEndOfFrame();

            if (objectToSW == null)
            {
                yield break;
            }
        }

        Tracker.ST.uiController.flyingButtons.Remove(objectToSW);

        // DestroyImmediate removes the pop-up at once instead of at the end of the frame.
        DestroyImmediate(objectToSW);

        // Frees this slot so PopAchievement's placement can reuse it.
        numberOfPopUps -= 1;
    }

    /// <summary>
    /// Recomputes one achievement's tally by name from current game state; unknown names do
    /// nothing. Each branch fetches its entry through Parser.GetAchievementBase. Some branches call
    /// CheckTally at once; the others only set tallyRecieved and rely on a later CheckTally such as
    /// the loop in EnableAchievementWindow.
    /// </summary>
    public void TestAchivement (string toTest)
    {
        if (toTest == "ACH_GATHER_ALL_BOOKS_NOTES")
        {
            // Counts book or note items in the party inventory, the stash boxes and the standard
            // items of joined heroes, skipping "decomposing_book_1-1"; every held copy adds one.
            int totalBooks = 0;

            for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
            {
                if (Tracker.ST.partyController.inventoryItems[i] != null)
                {
                    if (Tracker.ST.partyController.inventoryItems[i].bookOrNote == true && Tracker.ST.partyController.inventoryItems[i].prefabName != "decomposing_book_1-1")
                    {
                        totalBooks += 1;
                    }
                }
            }

            for (int i = 0; i < Tracker.ST.partyController.inventoryItemsSB.Count; i++)
            {
                // Walks every stash box on its own index, apart from the party inventory.
                for (int b = 0; b < Tracker.ST.partyController.inventoryItemsSB[i].myItems.Count; b++)
                {
                    if (Tracker.ST.partyController.inventoryItemsSB[i].myItems[b].bookOrNote == true && Tracker.ST.partyController.inventoryItemsSB[i].myItems[b].prefabName != "decomposing_book_1-1")
                    {
                        totalBooks += 1;
                    }
                }

            }

            for (int i = 0; i < Tracker.ST.database._heroBaseCollection.Count; i ++)
            {
                if (Tracker.ST.database._heroBaseCollection[i] != null && Tracker.ST.database._heroBaseCollection[i].hasJoined == true)
                {
                    if (Tracker.ST.database._heroBaseCollection[i].myStandardItems != null)
                    {
                        for (int b = 0; b < Tracker.ST.database._heroBaseCollection[i].myStandardItems.Count; b++)
                        {
                            if (Tracker.ST.database._heroBaseCollection[i].myStandardItems[b] != null)
                            {
                                if (Tracker.ST.database._heroBaseCollection[i].myStandardItems[b].bookOrNote == true && Tracker.ST.database._heroBaseCollection[i].myStandardItems[b].prefabName != "decomposing_book_1-1")
                                {
                                    totalBooks += 1;
                                }
                            }
                        }
                    }
                }
            }
            



            // Clears the game's books-and-notes flag on every recount.
            Tracker.ST.gameVariables.checkForBooksAndNotes = false;

            AchievementBase allBooks = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_GATHER_ALL_BOOKS_NOTES");
            allBooks.tallyRecieved = totalBooks;
            allBooks.CheckTally();
        }
        else
        if (toTest == "ACH_HEAR_ALL_CONVERSATIONS")
        {
            AchievementBase talks = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_HEAR_ALL_CONVERSATIONS");
            talks.tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.uniqueConversations;
            talks.CheckTally();
        }
        else if (toTest == "ACH_LEARN_ALL_TOPIC_WORDS")
        {
            int knownWordCount = 0;
            // Empty strings are skipped, so blank slots in the known word list add no progress.
            for (int i = 0; i < Tracker.ST.database._knownTopicWords.Count; i ++)
            {
                if (Tracker.ST.database._knownTopicWords[i] != "")
                {
                    knownWordCount += 1;
                }
            }
            AchievementBase topics = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_LEARN_ALL_TOPIC_WORDS");
            topics.tallyRecieved = knownWordCount;
            topics.CheckTally();
        }
        else if (toTest == "ACH_COMPLETE_ALL_QUESTS")
        {
            int completedQuestCount = 0;
            for (int i = 0; i < Tracker.ST.gameVariables.myQuests.Count; i ++)
            {
                if (Tracker.ST.gameVariables.myQuests[i].completed == true)
                {
                    completedQuestCount += 1;
                }
            }

            AchievementBase questsDone = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_COMPLETE_ALL_QUESTS");
            questsDone.tallyRecieved = completedQuestCount;
            questsDone.CheckTally();

        }
        else if (toTest == "ACH_LEARN_ALL_TRAITS")
        {
            AchievementBase learnTraits = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_LEARN_ALL_TRAITS");

            // Refreshed only while below target, so once the target is reached the stored tally
            // stays even if a later count is lower. This branch does not call CheckTally.
            if (learnTraits.tallyRecieved < learnTraits.tallyNeeded)
            {
                int toReturn = Tracker.ST.generateMonsterRoster.GetAllSpeciesKnown();
                learnTraits.tallyRecieved = toReturn;
            }
        }
        else if (toTest == "ACH_LEARN_ALL_CHARACTERISTICS")
        {
            AchievementBase learnChar = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_LEARN_ALL_CHARACTERISTICS");

            if (learnChar.tallyRecieved < learnChar.tallyNeeded)
            {
                int toReturn = Tracker.ST.generateMonsterRoster.GetAllKnownCharacteristics();
                learnChar.tallyRecieved = toReturn;
            }
        }
        else if (toTest == "ACH_BREW_EVERY_POTION")
        {
            int brewedPotionCount = 0;
            for (int i = 0; i < Tracker.ST.gameVariables.myRecipes.Count; i++)
            {
                // Only recipes that have been made and whose category is exactly "Potion" count.
                if (Tracker.ST.gameVariables.myRecipes[i].hasMade == true && Tracker.ST.gameVariables.myRecipes[i].category == "Potion")
                {
                    brewedPotionCount += 1;
                }
            }

            AchievementBase brewedPotions = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_BREW_EVERY_POTION" );
            brewedPotions.tallyRecieved = brewedPotionCount;
            brewedPotions.CheckTally();
        }

        else if (toTest == "ACH_FIND_ALL_OBELISKS")
        {
            // Each entry in the obelisksFound list counts as one.
            int obeliskCount = Tracker.ST.gameVariables.myVariables.statTracker.obelisksFound.Count;

            AchievementBase foundObelisks = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements , "ACH_FIND_ALL_OBELISKS");
            foundObelisks.tallyRecieved = obeliskCount;
            foundObelisks.CheckTally();
        }

        else if (toTest == "ACH_COLLECT_50_BUTTERFLIES")
        {
            int butterflyCount = Parser.GetItemNumberInGroupInvAndChests("Butterfly");
            AchievementBase buttFirms = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_COLLECT_50_BUTTERFLIES");
            buttFirms.tallyRecieved = butterflyCount;
            buttFirms.CheckTally();
        }

        else if (toTest == "ACH_ACTIVATE_ALL_ANGELS")
        {
            // The number counter under "SentinelWingsOpen" becomes the tally unchanged.
            float getMyActivation = GF.GetNumberCounter("SentinelWingsOpen");
            AchievementBase angelBase = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_ACTIVATE_ALL_ANGELS");
            angelBase.tallyRecieved = getMyActivation;
            angelBase.CheckTally();
        }
        else if (toTest == "ACH_FIND_ALL_UNIQUE_WEAPONS")
        {

            // Sums unique weapons over the party inventory, the stash boxes and joined heroes.
            int totalUniqueWeapons = 0;

            // first check all party members

            for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i ++)
            {
                if (Tracker.ST.partyController.inventoryItems[i] != null && Tracker.ST.partyController.inventoryItems[i].unique == true && Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString() == "Weapon")
                {
                    totalUniqueWeapons += 1;
                }
            }

            // check all stash boxes

            for (int i = 0; i < Tracker.ST.partyController.inventoryItemsSB.Count; i ++)
            {
                for (int b = 0; b < Tracker.ST.partyController.inventoryItemsSB[i].myItems.Count; b ++)
                {
                    if (Tracker.ST.partyController.inventoryItemsSB[i].myItems[b].unique == true && Tracker.ST.partyController.inventoryItemsSB[i].myItems[b].m_ItemType.ToString() == "Weapon")
                        {
                            totalUniqueWeapons += 1;
                        }
                }
            }

            // check all hero saved inventories

            for (int i = 0; i < Tracker.ST.database._heroBaseCollection.Count; i++)
            {
                if (Tracker.ST.database._heroBaseCollection[i] != null && Tracker.ST.database._heroBaseCollection[i].hasJoined == true)
                {
                    if (Tracker.ST.database._heroBaseCollection[i].myStandardItems != null)
                    {
                        // For joined heroes only the item at index 3 of myStandardItems is
                        // checked, and only its unique flag; the list needs at least four entries
                        // here.
                        if (Tracker.ST.database._heroBaseCollection[i].myStandardItems[3] != null)
                        {
                            if (Tracker.ST.database._heroBaseCollection[i].myStandardItems[3].unique == true)
                            {
                                totalUniqueWeapons += 1;
                            }
                        }
                    }
                }
            }

            AchievementBase weapBase = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_FIND_ALL_UNIQUE_WEAPONS");
            weapBase.tallyRecieved = totalUniqueWeapons;
            weapBase.CheckTally();
        }

        else if (toTest == "ACH_MEMORIZE_ALL_SPELLBOOK_SPELLS")
        {
            // find the highest number of learned spells, not tagged as "notInSpellbook", held by any party member

            int highestAmount = 0;

            // The tally is the best single party member, not a sum: members holding 5 and 8 such
            // spells give 8.
            for (int i = 0; i < Tracker.ST.partyController.allCharacterStats.Count; i ++)
            {
                int amountMemorized = 0;

                for (int b = 0; b < Tracker.ST.partyController.allCharacterStats[i].skillsHolder.mySpells.Count; b ++)
                {
                    if (Tracker.ST.partyController.allCharacterStats[i].skillsHolder.mySpells[b].isLearned == true && Tracker.ST.partyController.allCharacterStats[i].skillsHolder.mySpells[b].notInSpellbook == false)
                    {
                        amountMemorized += 1;
                    }
                }

                if (amountMemorized > highestAmount)
                {
                    highestAmount = amountMemorized;
                }
            }

            AchievementBase spellBase = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_MEMORIZE_ALL_SPELLBOOK_SPELLS");
            // This branch does not call CheckTally.
            spellBase.tallyRecieved = highestAmount;
        }

        else if (toTest == "ACH_FIND_ALL_SECRETS")
        {
            int foundSecrets = 0;
            int totalSecrets = 0;

            for (int i = 0; i < Tracker.ST.database._lookupScene.Count; i ++)
            {
                for (int b = 0; b < Tracker.ST.database._lookupScene[i].sceneSecrets.Count; b ++)
                {
                    // Hazard and Trap entries are left out of the secret count.
                    if (Tracker.ST.database._lookupScene[i].sceneSecrets[b].secretType != "Hazard" && Tracker.ST.database._lookupScene[i].sceneSecrets[b].secretType != "Trap")
                    {
                        totalSecrets += 1;

                        if (Tracker.ST.database._lookupScene[i].sceneSecrets[b].found == true)
                        {
                            foundSecrets += 1;
                        }
                    }

                    
                }
            }

            for (int i = 0; i < Tracker.ST.database._lookupScene.Count; i ++)
            {
                for (int b = 0; b < Tracker.ST.database._lookupScene[i].sceneDoors.Count; b ++)
                {
                    // Secret doors count as secrets and as found once their hidden flag is false.
                    if (Tracker.ST.database._lookupScene[i].sceneDoors[b].secret == true)
                    {
                        totalSecrets += 1;

                        if (Tracker.ST.database._lookupScene[i].sceneDoors[b].hidden == false)
                        {
                            foundSecrets += 1;
                        }
                    }
                }
            }

            AchievementBase secretBase = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_FIND_ALL_SECRETS");
            // Only the found count becomes the tally; this branch does not call CheckTally.
            secretBase.tallyRecieved = foundSecrets;
            
        }

        else if (toTest == "ACH_DECALCIFY_ALL_BLEAK_HALLS")
        {
            // first we get the level 1.  if there is no "Petrified" monster, that means there are no ENTITIES tagged as petrified and we should put the tally to 7, and we would only do that if tally is incremented after we find a version of the bleak halls

            int count = 0;
            // Becomes true only if the lookup holds the level 1 scene.
            bool reset = false;

            for (int i = 0; i < Tracker.ST.database._lookupScene.Count; i ++)
            {
                if (Tracker.ST.database._lookupScene[i].sceneName == "underground_Bleak_Halls_lvl1")
                {
                    for (int b = 0; b < Tracker.ST.database._lookupScene[i]._lookup_entities.Count; b ++)
                    {
                        if (Tracker.ST.database._lookupScene[i]._lookup_entities[b].petrified == true && Tracker.ST.database._lookupScene[i]._lookup_entities[b].removedAfterCombat == false)
                        {
                            count += 1;
                        }
                    }

                    reset = true;

                }
            }

            

            AchievementBase monsterMash = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_DECALCIFY_ALL_BLEAK_HALLS");

            // Tally is 7 minus the petrified entities still present: 3 left gives 4, none left
            // gives 7. If the scene is missing from the lookup, the tally is set to 0.
            monsterMash.tallyRecieved = 7 - count;
            if (reset == false)
            {
                monsterMash.tallyRecieved = 0;
            }
        }

        else if (toTest == "ACH_TAKE_50000_DAMAGE")
        {
            // The damage stats are copied as they stand; neither damage branch calls CheckTally.
            int damageTakenTallied = Tracker.ST.gameVariables.myVariables.statTracker.damageTaken;
            AchievementBase takeDam = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TAKE_50000_DAMAGE");
            takeDam.tallyRecieved = damageTakenTallied;
        }

        else if (toTest == "ACH_DEAL_200000_DAMAGE")
        {
            int damageDealtTallied = Tracker.ST.gameVariables.myVariables.statTracker.damageDealt;
            AchievementBase giveDam = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_DEAL_200000_DAMAGE");
            giveDam.tallyRecieved = damageDealtTallied;
        }

        else if (toTest == "ACH_TALK_TO_ALL_KALINDRAUR")
        {
            AchievementBase talkKal = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_ALL_KALINDRAUR");
            // Tally is the number of names recorded so far.
            talkKal.tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.kalindraurTalkedTo.Count;
        }

        else if (toTest == "ACH_TALK_TO_ALL_EMERISK")
        {
            AchievementBase talkKal = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_ALL_EMERISK");
            talkKal.tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.emeriskTalkedTo.Count;
        }

        else if (toTest == "ACH_BREAK_CALLORS_POTTERY")
        {
            int brokenPotCount = 0;
                
            for (int i = 0; i < Tracker.ST.database._lookupScene.Count; i ++)
            {
                // Only the first scene with this name is counted because of the break; if none
                // matches, the tally keeps its old value.
                if (Tracker.ST.database._lookupScene[i].sceneName == "underground_RenaultsShelter")
                {
                    for (int b = 0; b < Tracker.ST.database._lookupScene[i].toggleBases.Count; b ++)
                    {
                        if (Tracker.ST.database._lookupScene[i].toggleBases[b].addedToCallorPottery == true)
                        {
                            brokenPotCount += 1;
                        }
                    }

                    Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_BREAK_CALLORS_POTTERY").tallyRecieved = brokenPotCount;
                    Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_BREAK_CALLORS_POTTERY").CheckTally();
                    break;
                }
            }
            
        }
    }
}
