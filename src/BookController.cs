/*
 * Runs the panel used both for talking to a character and for reading a book item, with the
 * DialogueGraph's current node as the single cursor that every method reads and moves. OpenBook
 * prepares the UI, music, party state and topic lists, then resets the cursor and shows the first
 * text. For characters, PopulateTopics builds topic buttons from the known topic words. Clicking
 * one calls FollowTopic, which moves the cursor to the matching option and then checks quests,
 * items to hand over, invoke chains and flag conditions on the node it reached. For books, pages
 * are shown two at a time, and page and chapter flips walk the node list. CloseBook restores what
 * OpenBook hid, paused or replaced, so the two must stay paired.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XNode.Examples.DialogueGraph;

/// <summary>
/// Most public fields are scene references set in the inspector; the others are per-conversation
/// state that OpenBook resets and that the methods below read from and write to each other.
/// </summary>
public class BookController : MonoBehaviour
{
    /// <summary>
    /// Main text area: the left page of a book spread, or the single page of a conversation.
    /// </summary>
    public Text displayText;
    /// <summary>
    /// Receives the left page's text once a book is past its opening spread, while displayText is
    /// then cleared.
    /// </summary>
    public Text displayTextAlt;
    /// <summary>
    /// Right-hand page, enabled only for books, where it holds the page after pageNumber.
    /// </summary>
    public Text displayText2;
    public Image characterImage;
    public Text characterNameBox;
    /// <summary>
    /// The GameObject being talked to, or the item holder when a book is open.
    /// </summary>
    public GameObject thisSpeaker;
    /// <summary>
    /// The party member currently asking; the dialogue branch shown is the option named after this
    /// member.
    /// </summary>
    public GameObject currentAsker;
    public GameObject acceptQuestButton;
    public GameObject giveItemButton;
    public GameObject takeBlinker;
    public GameObject takeItemButton;
    public Text giveButtonText;
    public Button closeButtonUnder;
    public Button shopButton;
    public Button shopButtonProxy;

    public GameObject questButton;
    public GameObject questButtonProxy;
    public GameObject talkButton;
    public GameObject talkButtonProxy;

    /// <summary>
    /// The next three are set by CheckForQuestToAdd (and the quest checks in FollowTopic) and read
    /// later by GiveQuestItem when the give button is pressed.
    /// </summary>
    public QuestBase thisQuest;
    public QuestPhaseBase thisPhase;
    public QuestListener thisQuestListener;
    /// <summary>
    /// Index into partyMembers; the matching asker tab sits at sibling index 5 minus this value
    /// after ResetAskerTabs.
    /// </summary>
    public int currentAskerNum;
    public int characterInt;

    public Sprite upTab;
    public Sprite downTab;

    public Color normalColor;
    public Color fadeColor;
    public DialogueGraph currentDialogue;

    public EntityController entityController;

    /// <summary>
    /// Index into the current node's whatIHaveToSay list; for books it is the left page of the
    /// spread.
    /// </summary>
    public int pageNumber;
    /// <summary>
    /// Extra pages skipped per flip: 1 for books, so each flip moves by a whole two-page spread,
    /// and 0 for conversations, so each flip moves by one page.
    /// </summary>
    public int bookOffset = 0;
    /// <summary>
    /// Count chapter moves made with the chapter buttons; any value above 0 means the view is past
    /// the opening spread, which hides the portrait.
    /// </summary>
    public int bookPageNumber1 = 0;
    public int bookPageNumber2 = 1;
    public List<Image> infoTabImages = new List<Image>();
    public List<Sprite> infoTabImageSelection = new List<Sprite>();

    public GameObject pageButtonForward;
    public GameObject pageButtonBack;
    public GameObject chapterButtonForward;
    public GameObject chapterButtonBack;
    public GameObject flipPageDummy1;
    public GameObject flipPageDummy2;

    [Header("Topics")]
    public Transform buttonHolder;
    public GameObject topicButton;
    public GameObject topicButtonShort;
    public GameObject topicButtonLong;
    /// <summary>
    /// The rebuilt topic button whose name matches the last clicked word; the highlighter is sent
    /// back to it after FollowTopic and AddQuest.
    /// </summary>
    public GameObject lastWordClicked;
    public string currentWord;
    public ItemBase itemBase;
    public bool isABook;
    public bool showConversation = true;
    /// <summary>
    /// Parallel to indexAmountsToGive: entry i is a child index in the speaker's carried-item
    /// holder and entry i of the other list is how many to hand over.
    /// </summary>
    public List<int> indexesToGives = new List<int>();
    public List<int> indexAmountsToGive = new List<int>();
    /// <summary>
    /// Filled by SplitTextIntoChunks with pieces of text whose measured length reached 1000.
    /// </summary>
    public List<string> bookBreakdown = new List<string>();
    /// <summary>
    /// Cleared on each CheckforHighlightWords call and filled with glyph positions by PrintPos.
    /// </summary>
    public List<Vector3> secondaryWordLocs = new List<Vector3>();
    /// <summary>
    /// Copy of the known topic words, saved before the speaker with the hard-coded object name
    /// replaces them with info words; CloseBook restores from it.
    /// </summary>
    public List<string> preservedTopicWords = new List<string>();
    public Color characterNames;
    public Color bookNames;

    [Header("Tabs")]
    public List<GameObject> askerTabs;
    public Transform askerTabsHolder;

    public Database database;

    public HeroBase thisSpeakerHeroBase;

    public bool showQuests = false;
    public Button inviteButton;
    public Button renameButton;
    public Button dismissButton;

    /// <summary>
    /// Counts how many exit-connected steps CheckForInvoke has taken, so that it can make the same
    /// number of return calls afterwards.
    /// </summary>
    public int pathTrace;
    /// <summary>
    /// Editor-side fields: TranscribeBook copies these Text pages into bookToTranscribe's current
    /// node, and TranscribeBookReverse copies them back out.
    /// </summary>
    public List<Text> bookSetupPages;
    public DialogueGraph bookToTranscribe;

    [Header("Info")]
    public Text returnToMasterTopic;
    /// <summary>
    /// Info mode replaces the topic list with the keyword node's options; sub-info mode narrows it
    /// further to the current node's subInfoWords.
    /// </summary>
    public bool infoMode;
    public bool subInfoMode;
    /// <summary>
    /// Set by ReturnToTopTopic so that the next FollowTopic does not drop straight back into
    /// sub-info mode; it is cleared after one use.
    /// </summary>
    public bool returnMode;
    /// <summary>
    /// Row height and column width of the topic button template, measured between its children 1
    /// and 2 and used to lay out buttons in PopulateTopics.
    /// </summary>
    public float populateHeight;
    public float populateWidth;
    /// <summary>
    /// True only while OpenBook runs, so that DialogueButtonSetup moves the highlighter to the top
    /// topic word only on first open.
    /// </summary>
    public bool initialOpen;

    private void Awake()
    {
        // Caches the shared database from the Tracker singleton; the quest and hero lookups below
        // read it directly.
        database = Tracker.ST.database;
    }

    /// <summary>
    /// The order of steps matters: the UI and player are frozen first, then the book or character
    /// branch fills the speaker state, ResetPosition moves the cursor to the asker's branch and
    /// pauses time, and only then are topics, quests and buttons built from that node.
    /// </summary>
    public void OpenBook(GameObject speaker, DialogueGraph dialogue, Sprite speakerImage, bool isBook)
    {
        Tracker.ST.uiController.tooltipButton.SetActive(false);

        initialOpen = true;
        // Example: if child 1 is at y = 100 and child 2 at y = 70, the distance to the point (x1,
        // 70) gives populateHeight = 30; populateWidth is measured the same way along x.
        populateHeight = Vector2.Distance(topicButton.transform.GetChild(1).transform.position, new Vector2(topicButton.transform.GetChild(1).transform.position.x, topicButton.transform.GetChild(2).transform.position.y));
        populateWidth = Vector2.Distance(topicButton.transform.GetChild(1).transform.position, new Vector2(topicButton.transform.GetChild(2).transform.position.x, topicButton.transform.GetChild(1).transform.position.y));

        // Any spell ring still shown and any spell buttons are removed, and casting is cancelled,
        // so none stay active behind the panel.
        Destroy(Tracker.ST.spellDetails.newRing);
        pathTrace = 0;
        returnToMasterTopic.transform.gameObject.SetActive(false);
        //turn off unique spell buttons
        foreach (Transform go in Tracker.ST.uiController.skillAbilitySpellButtonHolder)
        {
            Destroy(go.gameObject);
        }
        Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);

        // Chatter bubbles and quest alerts are hidden here and are switched back on in CloseBook.
        for (int i = 0; i < Tracker.ST.uiController.chatterList.Count; i++)
        {
            Tracker.ST.uiController.chatterList[i].myImage.enabled = false;
            Tracker.ST.uiController.chatterList[i].myText.enabled = false;
        }

        for (int i = 0; i < Tracker.ST.uiController.questAlertHolder.childCount; i++)
        {
            Tracker.ST.uiController.questAlertHolder.GetChild(i).gameObject.SetActive(false);
        }

        characterImage.transform.parent.gameObject.SetActive(true);
        print("STOPPED MOVEMENT");
        // Stops the player moving before the panel takes input; CloseBook hands control back by
        // resetting the joystick and time scale.
        Tracker.ST.playerController.StopPlayerMovement(false, false);
        inviteButton.gameObject.SetActive(false);
        renameButton.gameObject.SetActive(false);
        thisSpeaker = speaker;
        thisQuest = null;
        thisPhase = null;
        thisQuestListener = null;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[0], 1 * Tracker.ST.settingsController.masterSoundVolume);
        Tracker.ST.uiController.interactionJoystick.destinationVisible = false;
        Tracker.ST.uiController.ToggleJoystick(false);
        showConversation = true;
        showQuests = false;
        // Moving the second info tab to sibling 0 draws it behind the first tab; PopulateTopics
        // repeats this when the tab changes.
        infoTabImages[1].transform.SetSiblingIndex(0);

        displayTextAlt.text = "";
        // A new book starts at chapter count 0, so the opening spread shows the portrait and name.
        bookPageNumber1 = 0;
        bookPageNumber2 = 1;

        // The bottom and upper-left HUD buttons are all hidden; CloseBook turns them back on one
        // by one, following the game's enable flags.
        for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            Tracker.ST.uiController.buttonLineUp[i].SetActive(false);
        }
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        }

        Tracker.ST.uiController.talking = true;

        isABook = isBook;

        chapterButtonForward.SetActive(false);
        chapterButtonBack.SetActive(false);

        currentDialogue = dialogue;
        characterImage.sprite = speakerImage;
        characterImage.transform.localScale = Vector3.one;

        // Every open starts from the graph's starting node, whatever node was current when the
        // panel was last used.
        currentDialogue.current = currentDialogue.startingNode;

        // The quest and talk tabs exist only for characters, and the accept button stays hidden
        // until CheckForQuestToAdd finds a new quest.
        questButton.SetActive(!isABook);
        questButtonProxy.SetActive(!isABook);
        talkButton.SetActive(!isABook);
        talkButtonProxy.SetActive(!isABook);
        acceptQuestButton.SetActive(false);

        entityController = thisSpeaker.GetComponent<EntityController>();

        // Only the speaker with this exact object name uses info mode; its current known topic
        // words are saved so CloseBook can put them back after PopulateTopics overwrites the list.
        if (entityController && entityController.name == "cat_3-2")
        {
            preservedTopicWords.AddRange(Tracker.ST.database._knownTopicWords);
        }
        if (isABook == true)
        {
            // The selected item's keyword field holds '/'-separated words, each added to the
            // dictionary; for example "a/b" adds "a" and then "b".
            ItemBase currentItemBase = Tracker.ST.uiController.currentItem.GetComponent<ItemHolder>().itemBase;
            if(currentItemBase.keyword != null)
            {
                string[] splitRecipes = currentItemBase.keyword.Split('/');
                for (int i = 0; i < splitRecipes.Length; i++)
                {
                    Tracker.ST.invoker.AddWordToDictionary(splitRecipes[i]);
                }
            }
            takeItemButton.SetActive(false);
            giveItemButton.SetActive(false);
            shopButton.gameObject.SetActive(false);
            shopButtonProxy.gameObject.SetActive(false);
            // The item being read comes from the speaker object's holder, separate from the
            // currently selected item read above.
            itemBase = speaker.GetComponent<ItemHolder>().itemBase;
            print("Active?: " + this.gameObject.activeSelf.ToString());
            // A one-time lore reward: it runs only when invokeOnGenerate is this exact string and
            // the item is not yet marked used, and it marks the item used only when a lore type
            // was actually picked.
            if ((itemBase.invokeOnGenerate == "SelectLowestLoreType") && !itemBase.used)
            {
                // The panel is activated before StartCoroutine below, because Unity cannot start a
                // coroutine on an inactive GameObject.
                this.gameObject.SetActive(true);
                if (itemBase.itemAttributeModifiers[0].SelectLowestLoreType(itemBase) != null)
                {
                    print("MMOOOOOOOOO");
                    StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Learned " + itemBase.setName + " Lore!", Tracker.ST.player.transform, Vector3.zero, 2, 0.75f,
                        Color.green, Color.black, true, false, .375f, true, 0, true));
                    string message = Tracker.ST.uiController.characterStats.displayName + "<color=#D742FF>" + " has learned " + "</color>" + "<color=#AFFBFF>" + itemBase.setName + " Lore" + "</color>";
                    Tracker.ST.messageQueuer.messageQueue.Add(message);
                    itemBase.used = true;
                }
            }
            displayText2.enabled = true;
            // Books show two pages per spread, so flips step by bookOffset + 1 = 2 pages.
            bookOffset = 1;
            characterNameBox.color = bookNames;
            askerTabsHolder.gameObject.SetActive(false);
            displayText.fontSize = 26;
            displayText2.fontSize = 26;
            displayTextAlt.fontSize = 26;
            displayText.resizeTextMaxSize = 26;
            displayText2.resizeTextMaxSize = 26;
            displayTextAlt.resizeTextMaxSize = 26;
            // For books the forward page button sits over the right-hand page and is drawn
            // visibly; the character branch moves it to the other dummy and hides its image.
            pageButtonForward.transform.position = flipPageDummy2.transform.position;
            pageButtonForward.GetComponent<Image>().enabled = true;
        }
        else
        {
            bool heroMusicPlaying = false;
            // The playing clip is remembered so that CloseBook can swap back to it; the field is
            // set to null below when no hero theme starts, which makes CloseBook skip the restore.
            SceneController.sceneController.musicController.swapBackAfterTalk = SceneController.sceneController.musicController.targetSource.clip;
            for (int i = 0; i < Tracker.ST.partyController.partyCollection.Count; i++)
            {
                // The match is made on uiController.currentTalker's name, not on the speaker
                // argument, and the party collection index selects the same index in heroMusic.
                if (Tracker.ST.partyController.partyCollection[i].name == Tracker.ST.uiController.currentTalker.name)
                {
                    SceneController.sceneController.musicController.transitionMusicSourceTargetV = .25f;
                    SceneController.sceneController.musicController.previousTransitionSpeed = SceneController.sceneController.musicController.fadeSpeed;
                    SceneController.sceneController.musicController.campMusicTime = SceneController.sceneController.musicController.targetSource.time;
                    SceneController.sceneController.musicController.PlayTransitionMusic(Tracker.ST.soundController.heroMusic[i], 10, true);
                    heroMusicPlaying = true;
                }
            }
            if (!heroMusicPlaying)
            {
                SceneController.sceneController.musicController.swapBackAfterTalk = null;
            }
            // The portrait is scaled by the speaker's iconSize on x and y; z stays 1.
            float heroCharacterScale = speaker.GetComponent<EntityStats>().iconSize;
            characterImage.transform.localScale = new Vector3(heroCharacterScale, heroCharacterScale, 1);
            // The temporary topic list is replaced with this speaker's words, and FollowTopic
            // searches this list along with the known and info words.
            Tracker.ST.database._tempTopicWords.Clear();
            Tracker.ST.database._tempTopicWords.AddRange(entityController.wordsToAdd);
            bool newWord = false;
            // Each word not yet known is added once; if any was new, every entity and townsfolk is
            // marked to check its words again.
            for (int i = 0; i < entityController.wordsToAdd.Count; i++)
            {
                if (!Tracker.ST.database._knownTopicWords.Contains(entityController.wordsToAdd[i]))
                {
                    Tracker.ST.database._knownTopicWords.Add(entityController.wordsToAdd[i]);
                    newWord = true;
                    Tracker.ST.achievementController.TestAchivement("ACH_LEARN_ALL_TOPIC_WORDS");
                }
            }
            if (newWord)
            {
                for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++)
                {
                    if (SceneController.sceneController.allEntities[i] != null)
                    {
                        SceneController.sceneController.allEntities[i].wordsChecked = false;
                    }
                }
                for (int i = 0; i < SceneController.sceneController.allTownsfolk.Count; i++)
                {
                    if (SceneController.sceneController.allTownsfolk[i] != null)
                    {
                        SceneController.sceneController.allTownsfolk[i].wordsChecked = false;
                    }
                }
            }

            // Invite and rename appear only for speakers who can join; invite is usable only when
            // the speaker is not already a party member.
            if (entityController.entityStats.heroBase.canJoinParty)
            {
                print("can join party");
                inviteButton.gameObject.SetActive(true);
                renameButton.gameObject.SetActive(true);
                inviteButton.interactable = !Tracker.ST.partyController.partyMembers.Contains(entityController.gameObject);
            }

            // Dismiss appears when the hero base allows it and is usable only for current party
            // members.
            dismissButton.gameObject.SetActive(entityController.entityStats.heroBase.canBeDismissed);
            dismissButton.interactable = Tracker.ST.partyController.partyMembers.Contains(entityController.gameObject);

            shopButton.gameObject.SetActive(true);
            shopButtonProxy.gameObject.SetActive(true);
            if(thisSpeakerHeroBase.additionalQuestWords == null)
            {
                thisSpeakerHeroBase.additionalQuestWords = new List<string>();
            }
            // Each conversation starts with the first party member asking, matching tab index 0.
            currentAsker = Tracker.ST.partyController.partyMembers[0];
            currentAskerNum = 0;
            bookOffset = 0;
            displayText2.enabled = false;
            characterNameBox.color = characterNames;
            thisSpeakerHeroBase = entityController.entityStats.heroBase;
            // Fills additionalQuestWords from quests this speaker gave out; it depends on
            // thisSpeakerHeroBase having just been set on the line above.
            CheckForAdditionalQuestWords();
            if (thisSpeakerHeroBase.additionalQuestWords == null)
            {
                thisSpeakerHeroBase.additionalQuestWords = new List<string>();
            }
            // The quest tab is usable when the speaker has at least one quest word from either its
            // own list or additionalQuestWords; the proxy button copies the same state.
            questButton.GetComponent<Button>().interactable = entityController.questWords.Count > 0 || thisSpeakerHeroBase.additionalQuestWords.Count > 0;
            questButtonProxy.GetComponent<Button>().interactable = questButton.GetComponent<Button>().interactable;
            // The shop stays usable only when a shop controller exists and offers goods, offers
            // goods now, or offers services.
            shopButton.interactable = (entityController.shopController != null);
            shopButtonProxy.interactable = shopButton.interactable;
            if (entityController.shopController != null)
            {
                if (!entityController.shopController.offersGoods && !entityController.shopController.shopBase.offersGoodsNow && !entityController.shopController.offersServices)
                {
                    shopButton.interactable = false;
                    shopButtonProxy.interactable = false;
                }
            }
            else
            {
                shopButton.interactable = false;
                shopButtonProxy.interactable = false;
            }

            // Tabs are put back in their fixed order before PopAskerTab lifts tab 0; PopAskerTab
            // also calls FollowTopic, and an empty currentWord there is treated as "greet".
            ResetAskerTabs();
            PopAskerTab();
            askerTabsHolder.gameObject.SetActive(true);

            //Clean up talking tabs
            for (int i = 0; i < 6; i++)
            {
                if (i < Tracker.ST.partyController.partyMembers.Count)
                {
                    askerTabs[i].SetActive(true);
                }
                else
                {
                    askerTabs[i].SetActive(false);
                }
            }
            displayText.fontSize = 26;
            displayText2.fontSize = 26;
            displayText.resizeTextMaxSize = 26;
            displayText2.resizeTextMaxSize = 26;
            pageButtonForward.transform.position = flipPageDummy1.transform.position;
            pageButtonForward.GetComponent<Image>().enabled = false;

            //manage achievement progress
            if(entityController && entityController.emeriskLocal && !Tracker.ST.gameVariables.myVariables.statTracker.emeriskTalkedTo.Contains(entityController.name))
            {
                Tracker.ST.gameVariables.myVariables.statTracker.emeriskTalkedTo.Add(entityController.name);
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_ALL_EMERISK").tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.emeriskTalkedTo.Count;
            }
            if (entityController && entityController.kalindraurLocal && !Tracker.ST.gameVariables.myVariables.statTracker.kalindraurTalkedTo.Contains(entityController.name))
            {
                Tracker.ST.gameVariables.myVariables.statTracker.kalindraurTalkedTo.Add(entityController.name);
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_ALL_KALINDRAUR").tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.kalindraurTalkedTo.Count;
            }
        }

        Tracker.ST.uiController.aMenuIsOpen = true;
        // ResetPosition activates the panel, pauses time with timeScale 0 and moves the cursor to
        // the asker's branch before any topic is built.
        ResetPosition();
        if (isABook == false)
        {
            closeButtonUnder.gameObject.SetActive(false);
            // A speaker found in the database's hero list uses that entry; a result of -1 falls
            // back to the hero base on the speaker's own stats.
            int heroNum = Parser.GetHeroNum(database._heroBase, thisSpeaker.name);
            if(heroNum == -1)
            {
                thisSpeakerHeroBase = entityController.entityStats.heroBase;
            }
            else
            {
                thisSpeakerHeroBase = database._heroBase[heroNum];
            }
            // The name box shows the display name unless the hero was renamed, in which case it
            // shows the new name.
            if(thisSpeakerHeroBase.originalName == thisSpeakerHeroBase.renamedName)
            {
                characterNameBox.text = entityController.entityStats.displayName;

            }
            else
            {
                characterNameBox.text = thisSpeakerHeroBase.renamedName;
            }

            currentWord = "greet";
            PopulateTopics("showConversation");
            // Child 0 of buttonHolder is the template kept across rebuilds, so child 1 is the
            // first generated topic button and is tinted as selected.
            buttonHolder.GetChild(1).GetComponent<UnityEngine.UI.Image>().color = new Color(.7f, .7f, .7f, 1);
            // The speaker's collider and the party colliders are turned off while talking;
            // CloseBook turns both back on for character conversations.
            thisSpeaker.GetComponent<BoxCollider2D>().enabled = false;
            print("Speaking with: " + thisSpeaker.name);
            Tracker.ST.partyController.TogglePartyColliders(false);
            // "greet" is recorded as asked, so DarkenSelected colours it as already heard.
            if (!thisSpeakerHeroBase.beenAskedTheseWords.Contains("greet"))
            {
                thisSpeakerHeroBase.beenAskedTheseWords.Add("greet");
            }
            if (!Tracker.ST.gameVariables.myVariables.statTracker.peopleTalkedTo.Contains(thisSpeakerHeroBase.originalName))
            {
                Tracker.ST.gameVariables.myVariables.statTracker.peopleTalkedTo.Add(thisSpeakerHeroBase.originalName);
            }
            characterNameBox.color = new Color(0, 6f / 255f, 55f / 255f);

            CheckForItemsToGive();
        }
        else
        {
            closeButtonUnder.gameObject.SetActive(true);
            // Books show the item's unidentified name in a fixed grey.
            characterNameBox.text = itemBase.unidentifiedName;
            characterNameBox.color = new Color(50f / 255f, 50f / 255f, 50f / 255f);
            print("Checking for weird quotes 6");
            CheckForOddQuotes();
        }
        // Quest checks may move the cursor past the first node; DialogueButtonSetup(true) then
        // points the controller highlighter at the first navigable button.
        CheckForQuestToAdd();
        Tracker.ST.uiController.interactionJoystick.CleanseInteraction();
        DialogueButtonSetup(true);

        //Open the shop content
        if(!isABook && entityController.noTalking && entityController.shopController != null)
        {
            Tracker.ST.uiController.ToggleShop(entityController);
        }
        initialOpen = false;
    }

    //This function handles UI and current word for conversation topics
    public void FollowTopic(Text topicToFollow)
    {
        print("Following Topic: " + topicToFollow.text);
        print(currentDialogue.current.nodeName);
        Tracker.ST.partyController.imagesToDisplay.Clear();
        print(" 2 TOPIC PARENT NAME: " + topicToFollow.transform.parent.name);
        //Select word
        if (topicToFollow.text == "")
        {
            currentWord = "greet";
        }
        else
        {
            currentWord = topicToFollow.text;
        }
        print("Current word: " + currentWord);

        //Handle unique statistic
        if (!thisSpeakerHeroBase.beenAskedTheseWords.Contains(currentWord) && currentWord != "greet")
        {
            Tracker.ST.gameVariables.myVariables.statTracker.uniqueConversations++;
            Tracker.ST.achievementController.TestAchivement("ACH_HEAR_ALL_CONVERSATIONS");
        }
        else
        {
            print("Adding Greeting: " + currentAsker.name);
            print("To : " + thisSpeakerHeroBase.originalName);
            if(thisSpeakerHeroBase.whoHasBeenGreeted == null)
            {
                thisSpeakerHeroBase.whoHasBeenGreeted = new List<string>();
            }
            if (currentWord == "greet" && !thisSpeakerHeroBase.whoHasBeenGreeted.Contains(currentAsker.name))
            {
                print("Added unique");
                thisSpeakerHeroBase.whoHasBeenGreeted.Add(currentAsker.name);
                Tracker.ST.gameVariables.myVariables.statTracker.uniqueConversations++;
                Tracker.ST.achievementController.TestAchivement("ACH_HEAR_ALL_CONVERSATIONS");
                // For one hard-coded asker and speaker pair, the achievement is only marked ready
                // here and is completed in CloseBook.
                if(currentAsker.name == "Arbo" && entityController && entityController.entityStats.displayName == "Tassie")
                {
                    Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_TASSIE").prepToComplete = true;
                }
            }
            else if (currentWord == "greet" && thisSpeakerHeroBase.whoHasBeenGreeted.Contains(currentAsker.name))
            {
                if (currentAsker.name == "Arbo" && entityController && entityController.entityStats.displayName == "Tassie")
                {
                    Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_TASSIE").prepToComplete = true;
                }
            }
        }

        // The cursor is reset to the asker's branch before each topic, so options are always
        // searched from the same place rather than from the last topic's node.
        ResetPosition();
        string popType = "";
        if (showConversation)
        {
            popType = "showConversation";
        }
        else if(showQuests)
        {
            popType = "showQuests";
        }

        // The clicked button's name is saved now, because the buttons are rebuilt during
        // highlighting and the later search looks up the new button with the same name.
        string searchName = topicToFollow.transform.parent.gameObject.name;
        if (currentWord == "greet")
        {
            // The greeting is the first page of the asker's node, with names, magic words and
            // highlight words applied.
            displayText.text = CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[0], currentDialogue.current.highlightWords, popType);
        }
        else
        {
            print("Word is not greet");
            print(currentDialogue.current.nodeName);
            print(topicToFollow.text);
            currentDialogue.current.MoveNext(99);
            // Known, temporary and info words are combined and Distinct removes duplicates, so
            // each candidate word is tested once.
            List<string> wordsToSearch = new List<string>();
            wordsToSearch.AddRange(Tracker.ST.database._knownTopicWords);
            wordsToSearch.AddRange(Tracker.ST.database._tempTopicWords);
            wordsToSearch.AddRange(Tracker.ST.database._infoWords);
            wordsToSearch = wordsToSearch.Distinct().ToList();
            print(currentDialogue.current.nodeName);
            for (int j = 0; j < wordsToSearch.Count; j++)
            {
                // CheckWordForVariants lets a candidate match the clicked text in singular or
                // plural form; for example, candidate "herb" with clicked "herbs" returns "herbs",
                // which then equals the clicked text.
                string variationCorrectedWord = wordsToSearch[j];
                if (topicToFollow.text != wordsToSearch[j])
                {
                    variationCorrectedWord = CheckWordForVariants(wordsToSearch[j], topicToFollow.text);
                }

                string topicText = topicToFollow.text;
                // A button label can show a renamed hero, so the label is turned back into the
                // original name before comparing, since the candidate lists hold original names.
                for(int k = 0; k < Tracker.ST.database._heroBaseCollection.Count; k++)
                {
                    if(topicText == Tracker.ST.database._heroBaseCollection[k].renamedName)
                    {
                        topicText = Tracker.ST.database._heroBaseCollection[k].originalName;
                    }
                }
                bool success = false;
                if (variationCorrectedWord == topicText)
                {
                    print(currentDialogue.current.nodeName);
                    // First, the current node's options are matched against the exact clicked
                    // text; when one matches, the cursor moves to it and the first page is shown.
                    for (int i = 0; i < currentDialogue.current.options.Count; i++)
                    {
                        if (currentDialogue.current.options[i].text == topicToFollow.text)
                        {
                            print("This is the word: " + currentDialogue.current.options[i].text);
                            print(currentDialogue.current.nodeName);
                            currentDialogue.current.MoveNext(i);
                            print(currentDialogue.current.nodeName);
                            displayText.text = CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[0], currentDialogue.current.highlightWords, popType);
                            print("a: " + displayText.text);
                            // Every page is passed through highlighting, with the results
                            // discarded, so that highlight words on later pages are also added to
                            // the dictionary and the topic list.
                            for (int q = 0; q < currentDialogue.current.whatIHaveToSay.Count; q++)
                            {
                                CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[q], currentDialogue.current.highlightWords, popType);
                            }
                            CheckPageFlip();
                            success = true;
                            break;
                        }
                    }
                    // When the asker's node has no such option, the search restarts from the
                    // starting node and matches options against the original (not renamed) name.
                    if (!success)
                    {
                        print("Did not find this word yet");
                        currentDialogue.current = currentDialogue.startingNode;
                        topicText = topicToFollow.text;
                        for (int k = 0; k < Tracker.ST.database._heroBaseCollection.Count; k++)
                        {
                            if (topicText == Tracker.ST.database._heroBaseCollection[k].renamedName)
                            {
                                topicText = Tracker.ST.database._heroBaseCollection[k].originalName;
                            }
                        }
                        for (int i = 0; i < currentDialogue.current.options.Count; i++)
                        {
                            if (currentDialogue.current.options[i].text == topicText)
                            {
                                print(currentDialogue.current.nodeName);
                                currentDialogue.current.MoveNext(i);
                                print(currentDialogue.current.nodeName);
                                displayText.text = CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[0], currentDialogue.current.highlightWords, popType);
                                print("a: " + displayText.text);
                                for (int q = 0; q < currentDialogue.current.whatIHaveToSay.Count; q++)
                                {
                                    CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[q], currentDialogue.current.highlightWords, popType);
                                }
                                CheckPageFlip();
                                break;
                            }
                        }
                    }
                }
            }
        }

            print(" 3 TOPIC PARENT NAME: " + topicToFollow.transform.parent.name);
        print("1");
        // For non-members, invite and rename show when the node asks for them or the hero can
        // join; once invite is visible, canJoinParty is saved as true so the buttons stay
        // available on later visits.
        if (!Tracker.ST.partyController.partyMembers.Contains(thisSpeaker))
        {
            inviteButton.gameObject.SetActive(currentDialogue.current.showInviteButton || entityController.entityStats.heroBase.canJoinParty);
            renameButton.gameObject.SetActive(currentDialogue.current.showInviteButton || entityController.entityStats.heroBase.canJoinParty);
            inviteButton.interactable = !Tracker.ST.partyController.partyMembers.Contains(thisSpeaker);
        }
        if (inviteButton.gameObject.activeSelf)
        {
            entityController.entityStats.heroBase.canJoinParty = true;
        }

            print("2");
            print(currentDialogue.current.nodeName);
        // CheckForQuestToAdd can move the cursor on to thank-you or holding text, so the steps
        // after it read whichever node it left.
        CheckForQuestToAdd();
            print("3");
            print(currentDialogue.current.nodeName);
        // Asking a word the speaker was waiting for removes it from unmetKeywords and destroys the
        // speaker's action alert marker.
        if (thisSpeakerHeroBase.unmetKeywords.Contains(currentWord))
        {
            print("Found unmet keywords");
            thisSpeakerHeroBase.unmetKeywords.Remove(currentWord);
            Destroy(entityController.actionAlert);
        }
        if (!thisSpeakerHeroBase.beenAskedTheseWords.Contains(currentWord))
        {
            thisSpeakerHeroBase.beenAskedTheseWords.Add(currentWord);
        }


        print("4");
        // Runs after the asked list is updated, so the clicked word is shown selected and no
        // longer coloured as unasked.
        DarkenSelected();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[4], .5f * Tracker.ST.settingsController.masterSoundVolume);
        print(currentDialogue.current.nodeName);
        print("5");
        CheckForItemsToGive();
        print("6");
        print(currentDialogue.current.nodeName);
        print(" 4 TOPIC PARENT NAME: " + topicToFollow.transform.parent.name);
        // For each named quest on the node, every listed phase is checked; phases are looked up by
        // name in the player's quest copy, and empty quest names are skipped.
        for (int q = 0; q < currentDialogue.current.questsToCheck.Count; q++)
        {
            if (currentDialogue.current.questsToCheck[q] != "")
            {
                thisQuest = Parser.GetQuest(Tracker.ST.gameVariables.myQuests, currentDialogue.current.questsToCheck[q]);
                if (thisQuest != null)
                {
                    print("Checking Quest: " + thisQuest.questName);
                    for (int i = 0; i < currentDialogue.current.phasesToComplete.Count; i++)
                    {
                        QuestPhaseBase tempPhase = Parser.GetQuestPhase(thisQuest.phases, currentDialogue.current.phasesToComplete[i]);
                        print("This Phase: " + tempPhase.phaseName);
                        print(tempPhase.phaseName + " was completed already: " + tempPhase.completed);

                        if (!tempPhase.completed)
                        {
                            bool completedMet = false;
                            // A phase with nothing left to collect completes when the quest does
                            // not depend on order or when it is the first phase; with
                            // unlockNextOnCompletion, the phase at the next index is revealed.
                            if (tempPhase.remainingNumber <= 0)
                            {
                                if (!thisQuest.orderDependant || tempPhase.completed || Parser.GetQuestPhaseNum(thisQuest.phases, currentDialogue.current.phasesToComplete[i]) == 0)
                                {
                                    print("Completing Phase: " + tempPhase.phaseName);
                                    tempPhase.completed = true;
                                    tempPhase.known = true;
                                    tempPhase.hidden = false;
                                    if (tempPhase.unlockNextOnCompletion)
                                    {
                                        print("Need to unlock next phase now");
                                        int thisnum = Parser.GetQuestPhaseNum(thisQuest.phases, tempPhase.phaseName);
                                        thisQuest.phases[thisnum + 1].known = true;
                                        thisQuest.phases[thisnum + 1].hidden = false;
                                    }
                                    completedMet = true;
                                }
                            }
                            // Talk phases complete when the previous phase is done. Clamp keeps
                            // index 0 from reading phases[-1], so phase 0 compares with itself and
                            // then passes the index == 0 test.
                            if (tempPhase.solveMethod == "Talk")
                            {
                                print("Method is Talk");
                                int index = thisQuest.phases.IndexOf(tempPhase);
                                QuestPhaseBase tempPhase2 = thisQuest.phases[Mathf.Clamp(index - 1, 0, 999)];

                                if (!thisQuest.orderDependant || tempPhase2.completed)
                                {
                                    if (index == 0 || thisQuest.phases[index - 1].completed)
                                    {
                                        print("Previous phase was completed");
                                        //Special case for one-offs only
                                        if (tempPhase.conditionalQuest != null && tempPhase.conditionalQuest != "")
                                        {

                                            if (Parser.GetQuestPhase(Parser.GetQuest(Tracker.ST.gameVariables.myQuests, tempPhase.conditionalQuest).phases, tempPhase.conditionalPhase).completed)
                                            {
                                                tempPhase.completed = true;
                                                completedMet = true;
                                            }
                                        }
                                        else
                                        {
                                            tempPhase.completed = true;
                                            completedMet = true;
                                        }
                                    }
                                }
                            }
                            if (!Parser.CheckQuestCompletion(thisQuest))
                            {
                                print("Checked for Quest Completetion");
                            }
                            // After a phase completes, FollowTopic runs again with the same button
                            // so that the text reflects the new quest state; on that second pass
                            // the phase is already completed and takes the else branch, which ends
                            // the repeat.
                            if (completedMet)
                            {
                                print("Run One more time");
                                FollowTopic(topicToFollow);
                            }
                        }
                        else
                        {
                            // Phases that are already complete are only made visible and, if
                            // flagged, reveal the next phase.
                            tempPhase.known = true;
                            tempPhase.hidden = false;
                            if (tempPhase.unlockNextOnCompletion)
                            {
                                print("Need to unlock next phase now");
                                int thisnum = Parser.GetQuestPhaseNum(thisQuest.phases, tempPhase.phaseName);
                                thisQuest.phases[thisnum + 1].known = true;
                                thisQuest.phases[thisnum + 1].hidden = false;
                            }
                        }
                    }
                }
            }
            print("7");
        }
        print(" 5 TOPIC PARENT NAME: " + topicToFollow.transform.parent.name);
        print("8");
        print(currentDialogue.current.nodeName);
        // The invite and rename check runs again because the quest steps above may have moved the
        // cursor to a node with a different showInviteButton value.
        if (!Tracker.ST.partyController.partyMembers.Contains(thisSpeaker))
        {
            inviteButton.gameObject.SetActive(currentDialogue.current.showInviteButton || entityController.entityStats.heroBase.canJoinParty);
            renameButton.gameObject.SetActive(currentDialogue.current.showInviteButton || entityController.entityStats.heroBase.canJoinParty);
        }
        if (inviteButton.gameObject.activeSelf)
        {
            entityController.entityStats.heroBase.canJoinParty = true;
        }
        print("Checking for Invoke Node");
        // Invoke chains hang off the node reached; CheckForBoolsCompleted then advances the cursor
        // once for each listed flag that is true.
        if (currentDialogue.current.attachedInvokeNode)
        {
            CheckForInvoke();
        }
        CheckForBoolsCompleted();

        print("Finished on node: " + currentDialogue.current.nodeName);

        // false keeps the highlighter's current target; it is moved to the clicked word just
        // below.
        DialogueButtonSetup(false);
        // Finds the rebuilt button that has the clicked button's name; this is skipped when the
        // clicked Text's parent is this panel itself.
        for (int i = 0; i < buttonHolder.childCount; i++)
        {
            if (buttonHolder.transform.GetChild(i) != null)
            {
                if (buttonHolder.GetChild(i).name == searchName)
                {
                    if (topicToFollow.transform.parent.gameObject != this.gameObject)
                    {
                        lastWordClicked = buttonHolder.GetChild(i).gameObject;
                        break;
                    }
                }
            }
        }
        if (!Tracker.ST.uiController.alertController.alertOpen)
        {
            Tracker.ST.buttonHighlighter.myTarget = lastWordClicked;
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
        }
        // In info mode, a node that has sub-info words switches the topic list to those words,
        // shows a return button named after the node, and ends FollowTopic early; returnMode
        // blocks that switch for one call after ReturnToTopTopic.
        if (infoMode)
        {
            if (!returnMode)
            {
                if (currentDialogue.current.subInfoWords.Count > 0)
                {
                    subInfoMode = true;
                }
                else
                {
                    subInfoMode = false;
                }

                returnToMasterTopic.transform.parent.gameObject.SetActive(subInfoMode || currentDialogue.current.subInfoWord);
                if (subInfoMode)
                {
                    Tracker.ST.database._subInfoWords.Clear();
                    Tracker.ST.database._subInfoWords.AddRange(currentDialogue.current.subInfoWords);
                    returnToMasterTopic.text = currentDialogue.current.name;
                    returnToMasterTopic.transform.parent.gameObject.name = currentDialogue.current.name;
                    PopulateTopics("showConversation");
                    return;
                }
            }
            else
            {
                returnMode = false;
            }
        }
    }
    /// <summary>
    /// Puts the highlighter on the first real topic button, and only when a controller is in use.
    /// </summary>
    public void SetHighlighterToTopWord()
    {
        print("SETTING HIGHLIGHTER");
        if (!Tracker.ST.database.usingController)
        {
            return;
        }
        if (buttonHolder && buttonHolder.childCount > 1)
        {
            for(int i = 0; i < buttonHolder.childCount; i++)
            {
                // Buttons renamed "_" are waiting to be destroyed (Unity removes them only at the
                // end of the frame), and the template keeps its own name; both are skipped.
                if(buttonHolder.transform.GetChild(i).gameObject.name == "_" || buttonHolder.transform.GetChild(i).gameObject.name == "Button_template")
                {

                }
                else
                {
                    Tracker.ST.buttonHighlighter.myTarget = buttonHolder.GetChild(i).gameObject;
                    if (!Tracker.ST.buttonHighlighter.myTarget)
                    {
                        break;
                    }
                    Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds the info word list from the keyword node, leaving out sub-info words, and points
    /// the known topic list at that same list instance, so later changes to one show in the other.
    /// </summary>
    public void ReturnToTopTopic()
    {
        subInfoMode = false;
        infoMode = true;
        for (int i = 0; i < currentDialogue.keywordsNode.options.Count; i++)
        {
            if (!Tracker.ST.database._infoWords.Contains(currentDialogue.keywordsNode.options[i].text) && !currentDialogue.keywordsNode.options[i].subInfoWord)
            {
                Tracker.ST.database._infoWords.Add(currentDialogue.keywordsNode.options[i].text);
            }
        }
        Tracker.ST.database._knownTopicWords = Tracker.ST.database._infoWords;
        returnMode = true;
    }
    /// <summary>
    /// Example for a three-page node: at page 0 forward shows and back hides; at page 1 both show;
    /// at page 2 only back shows. A single-page node hides both.
    /// </summary>
    private void CheckPageFlip()
    {
        if (pageNumber < currentDialogue.current.whatIHaveToSay.Count - 1 && currentDialogue.current.whatIHaveToSay.Count > 1)
        {
            pageButtonForward.SetActive(true);
            pageButtonBack.SetActive(false);
            if (pageNumber > 0)
            {
                pageButtonBack.SetActive(true);
            }
        }
        if (pageNumber >= currentDialogue.current.whatIHaveToSay.Count - 1 && currentDialogue.current.whatIHaveToSay.Count > 1)
        {
            pageButtonForward.SetActive(false);
            pageButtonBack.SetActive(true);
        }
        if (currentDialogue.current.whatIHaveToSay.Count == 1)
        {
            pageButtonForward.SetActive(false);
            pageButtonBack.SetActive(false);
        }
        if (isABook == true)
        {
            print("This is a book");
            // A book spread shows pageNumber and pageNumber + 1, so at Count - 2 the last page is
            // already visible on the right and forward is hidden.
            if(pageNumber == currentDialogue.current.whatIHaveToSay.Count-2)
            {
                pageButtonForward.SetActive(false);
            }
            // The chapter buttons appear only at the ends: forward on the last spread when the
            // exit port leads on, and back on page 0 when the enter port has a link.
            if (currentDialogue.current.GetOutputPort("exit").IsConnected && pageNumber >= currentDialogue.current.whatIHaveToSay.Count-2)
                {
                chapterButtonForward.SetActive(true);
            }
            else
            {
                chapterButtonForward.SetActive(false);
            }
            if (currentDialogue.current.GetInputPort("enter").IsConnected && pageNumber == 0)
            {
                chapterButtonBack.SetActive(true);
            }
            else
            {
                chapterButtonBack.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Changes node only when the last spread is showing, then refills from page 0 and raises both
    /// chapter counters.
    /// </summary>
    public void FlipChapterForward()
    {
        if (isABook == true)
        {
            displayTextAlt.text = "";
            if (pageNumber >= currentDialogue.current.whatIHaveToSay.Count - 2)
            {
                print("There is an exit node");
                currentDialogue.current.MoveNext(9991);
                FillBookPages(0);
                bookPageNumber1++;
                bookPageNumber2++;
            }
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[2], .75f * Tracker.ST.settingsController.masterSoundVolume);
            // Past the opening spread, the left page text moves to displayTextAlt and the portrait
            // and name are hidden; on the opening spread they are shown.
            if (bookPageNumber1 > 0 || pageNumber > 0)
            {
                displayTextAlt.text = displayText.text;
                displayText.text = "";
                characterImage.transform.parent.gameObject.SetActive(false);
                characterNameBox.text = "";
            }
            else
            {
                characterImage.transform.parent.gameObject.SetActive(true);
                characterNameBox.text = itemBase.unidentifiedName;
            }
        }
        print("Checking for weird quotes 5");
        CheckForOddQuotes();
    }
    /// <summary>
    /// From page 0, moves to the linked node and opens it at its last spread; for example, a node
    /// with 6 pages starts at page 4, showing pages 4 and 5.
    /// </summary>
    public void FlipChapterBack()
    {
        if (isABook == true)
        {
            displayTextAlt.text = "";
            if (pageNumber == 0)
            {
                print("There is an enter node");
                currentDialogue.current.MoveNext(9990);
                FillBookPages(currentDialogue.current.whatIHaveToSay.Count - 2);
                bookPageNumber1--;
                bookPageNumber2--;
            }
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[1], .75f * Tracker.ST.settingsController.masterSoundVolume);
            if (bookPageNumber1 > 0 || pageNumber > 0)
            {
                displayTextAlt.text = displayText.text;
                displayText.text = "";
                characterImage.transform.parent.gameObject.SetActive(false);
                characterNameBox.text = "";
            }
            else
            {
                characterImage.transform.parent.gameObject.SetActive(true);
                characterNameBox.text = itemBase.unidentifiedName;
            }
        }
        print("Checking for weird quotes 4");
        CheckForOddQuotes();
    }
    /// <summary>
    /// Only the lower bound is clamped, so a start of Count - 2 = -1 for a one-page node becomes 0;
    /// the right page is left empty when no next page exists.
    /// </summary>
    public void FillBookPages(int startPage)
    {
        pageNumber = startPage;
        pageNumber = Mathf.Clamp(pageNumber, 0, 9999);
        print("Filling Pages");
        if (isABook == true)
        {
            displayText.text = currentDialogue.current.whatIHaveToSay[pageNumber];
            print("1");
            if (currentDialogue.current.whatIHaveToSay.Count > pageNumber + 1)
            {
                displayText2.text = currentDialogue.current.whatIHaveToSay[pageNumber + 1];
            }
            else
            {
                displayText2.text = "";
            }
            print("2");
            CheckPageFlip();
            print("3");
            CheckForOddQuotes();
        }
    }
    /// <summary>
    /// Steps by 1 page in conversations and by 2 in books, clamped to the last page. Example: a
    /// book with 5 pages at page 2 moves to 4, and since index 5 is not below 5 the right page is
    /// left empty.
    /// </summary>
    public void FlipPageForward()
    {
        displayTextAlt.text = "";
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[2], .75f * Tracker.ST.settingsController.masterSoundVolume);
        pageNumber = pageNumber + bookOffset + 1;
        pageNumber = Mathf.Clamp(pageNumber, 0, currentDialogue.current.whatIHaveToSay.Count - 1);
        print("1: " + currentDialogue.current.nodeName);
        // A null populate type makes any highlight-triggered PopulateTopics use the short button
        // template without changing the tab state.
        displayText.text = CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[pageNumber], currentDialogue.current.highlightWords, null);
        if (isABook == true)
        {

            displayText.text = CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[pageNumber], currentDialogue.current.highlightWords, null);
            if (pageNumber+bookOffset < currentDialogue.current.whatIHaveToSay.Count)
            {
                displayText2.text = CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[pageNumber + bookOffset], currentDialogue.current.highlightWords, null);
            }
            else
            {
                displayText2.text = "";
            }
            if (bookPageNumber1 > 0 || pageNumber > 0)
            {
                displayTextAlt.text = displayText.text;
                displayText.text = "";
                characterImage.transform.parent.gameObject.SetActive(false);
                characterNameBox.text = "";
            }
            else
            {
                characterImage.transform.parent.gameObject.SetActive(true);
                characterNameBox.text = itemBase.unidentifiedName;
            }
        }
        CheckForOddQuotes();
        CheckPageFlip();
    }
    public void FlipPageBack()
    {
        displayTextAlt.text = "";
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[1], .75f * Tracker.ST.settingsController.masterSoundVolume);
        // Steps back by the same amount as the forward flip, never going below page 0.
        pageNumber = pageNumber - bookOffset - 1;
        pageNumber = Mathf.Clamp(pageNumber, 0, 9999);
        displayText.text = CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[pageNumber], currentDialogue.current.highlightWords, null);
        if (isABook == true)
        {
            displayText.text = CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[pageNumber], currentDialogue.current.highlightWords, null);
            // The right-page test here compares against Count - 1, unlike the forward flip's
            // Count.
            if (pageNumber + bookOffset < currentDialogue.current.whatIHaveToSay.Count-1)
            {
                displayText2.text = CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[pageNumber + bookOffset], currentDialogue.current.highlightWords, null);
            }
            else
            {
                displayText2.text = "";
            }
            if (bookPageNumber1 > 0 || pageNumber > 0)
            {
                displayTextAlt.text = displayText.text;
                displayText.text = "";
                characterImage.transform.parent.gameObject.SetActive(false);
                characterNameBox.text = "";
            }
            else
            {
                characterImage.transform.parent.gameObject.SetActive(true);
                characterNameBox.text = itemBase.unidentifiedName;
            }
        }
        CheckForOddQuotes();
        CheckPageFlip();
    }

    /// <summary>
    /// Undoes OpenBook: restores topic lists, HUD buttons, colliders, time scale and music, and
    /// then settles achievements noted during the conversation.
    /// </summary>
    public void CloseBook()
    {
        // Read before the panel is deactivated further down, so the inventory refresh at the end
        // knows whether the panel had been open.
        bool wasParentOn = gameObject.activeSelf;
        if (infoMode || subInfoMode)
        {
            // A new list is made before _infoWords is cleared, because in info mode
            // _knownTopicWords may be the same list instance, and clearing it first would wipe the
            // restored words.
            Tracker.ST.database._knownTopicWords = new List<string>();
            Tracker.ST.database._knownTopicWords.AddRange(preservedTopicWords);
            preservedTopicWords.Clear();

            Tracker.ST.database._infoWords.Clear();
            Tracker.ST.database._subInfoWords.Clear();
            infoMode = false;
            subInfoMode = false;
        }
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[7], 1 * Tracker.ST.settingsController.masterSoundVolume);
        Tracker.ST.uiController.interactionJoystick.destinationVisible = true;
        Tracker.ST.uiController.interactionJoystick.interactionJoystickInUse = false;
        Tracker.ST.uiController.inputScroll.gameObject.SetActive(false);
        for (int i = 0; i < Tracker.ST.uiController.questAlertHolder.childCount; i++)
        {
            Tracker.ST.uiController.questAlertHolder.GetChild(i).gameObject.SetActive(true);
        }
        inviteButton.gameObject.SetActive(false);
        renameButton.gameObject.SetActive(false);
        dismissButton.gameObject.SetActive(false);

        for (int i = 0; i < Tracker.ST.uiController.chatterList.Count; i++)
        {
            Tracker.ST.uiController.chatterList[i].myImage.enabled = true;
            Tracker.ST.uiController.chatterList[i].myText.enabled = true;
        }

        // Generated buttons start at child 1, and child 0 stays as the template; they are renamed
        // "_" because Destroy takes effect only at the end of the frame and other lookups by name
        // run before then.
        for (int i = 1; i < buttonHolder.childCount; i++)
        {
            buttonHolder.transform.GetChild(i).gameObject.name = "_";
            Destroy(buttonHolder.transform.GetChild(i).gameObject);
        }

        this.gameObject.SetActive(false);
        if (!isABook)
        {
            if (thisSpeaker != null)
            {
                thisSpeaker.GetComponent<BoxCollider2D>().enabled = true;
            }
            Tracker.ST.partyController.TogglePartyColliders(true);

        }
        // Menu state is handed back only when no alert or full-screen menu is still open; time
        // resumes unless the stash is open, and the joystick returns unless a floating menu is
        // open.
        if (!Tracker.ST.uiController.alertController.gameObject.activeSelf && !Tracker.ST.uiController.screenIsCoveredByMenu)
        {
            Tracker.ST.uiController.aMenuIsOpen = false;

            if (!Tracker.ST.uiController.aFloatingMenuIsOpen)
            {
                Tracker.ST.uiController.ToggleJoystick(Tracker.ST.database._myVariables.joystickUse);
            }
            if (!Tracker.ST.uiController.stashIsOpen)
            {
                print("Timescale to 1 in book");
                Time.timeScale = 1;
            }
        }
        // The cursor goes back to the start so the next open of the same graph does not begin
        // mid-conversation.
        if (currentDialogue != null)
        {
            currentDialogue.current = currentDialogue.startingNode;
        }

        currentWord = "";
        if (Tracker.ST.gameVariables.myVariables.campEnabled)
        {
            Tracker.ST.uiController.buttonLineUp[2].GetComponent<Button>().interactable = true;
        }

        //BUTTONLINE STUFF
        if (Tracker.ST.uiController.inventoryToggle == false)
        {
            // Outside camping, slot 0 always shows and slots 1 to 6 each follow their own enable
            // flag; while camping only slots 2, 3 and 5 can return.
            if (Tracker.ST.toggleLight.camping == false)
            {
                for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
                {
                    if (i == 0)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 1 && Tracker.ST.gameVariables.myVariables.searchEnabled == true)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 2 && Tracker.ST.gameVariables.myVariables.campEnabled == true)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 3 && Tracker.ST.gameVariables.myVariables.handEnabled == true)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 4 && Tracker.ST.gameVariables.myVariables.talentEnabled == true)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 5 && Tracker.ST.gameVariables.myVariables.mapEnabled == true)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 6 && Tracker.ST.gameVariables.myVariables.stealthEnabled == true)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                }
            }
            else
            {
                if (Tracker.ST.gameVariables.myVariables.campEnabled == true)
                {
                    Tracker.ST.uiController.buttonLineUp[2].SetActive(true);
                }
                if (Tracker.ST.gameVariables.myVariables.handEnabled == true)
                {
                    Tracker.ST.uiController.buttonLineUp[3].SetActive(true);
                }
                if (Tracker.ST.gameVariables.myVariables.mapEnabled == true)
                {
                    Tracker.ST.uiController.buttonLineUp[5].SetActive(true);
                }
            }
        }
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            // Upper-left slot 1 depends on the lore flag; every other slot is always shown again.
            if (i == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled == true)
            {
                Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
            }
            else if(i != 1)
            {
                Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
            }
        }
        Tracker.ST.uiController.talking = false;

        Tracker.ST.partyController.imagesToDisplay.Clear();
        Tracker.ST.playerController.upClickDamper = 2;
        // music controller stuff

        if (!Tracker.ST.uiController.brewing && SceneController.sceneController.musicController.swapBackAfterTalk != null)
        {
            if (SceneController.sceneController.musicController.previousTransitionSpeed == 0)
            {
                SceneController.sceneController.musicController.previousTransitionSpeed = .15f;
            }
            SceneController.sceneController.musicController.fadeSpeed = SceneController.sceneController.musicController.previousTransitionSpeed;
            float previousTargetVolume = SceneController.sceneController.musicController.transitionMusicSourceTargetV;
            SceneController.sceneController.musicController.transitionMusicSourceTargetV = SceneController.sceneController.musicController.dayMusicSourceMaxV;
            SceneController.sceneController.musicController.PlayTransitionMusic(SceneController.sceneController.musicController.swapBackAfterTalk, SceneController.sceneController.musicController.fadeSpeed, false);
            SceneController.sceneController.musicController.transitionMusicSourceTargetV = previousTargetVolume;
            SceneController.sceneController.musicController.targetSource.Play();
        }
        else
        {
            // When there is nothing to restore, or brewing is in progress, the brewing flag is
            // cleared instead.
            Tracker.ST.uiController.brewing = false;
        }
        if (!isABook && entityController)
        {
            // The speaker re-checks its words and is marked unchecked, so topic words learned in
            // this conversation are picked up.
            entityController.CheckForNewWords();
            entityController.wordsChecked = false;
        }
        Tracker.ST.uiController.tooltipButton.SetActive(true);
        Tracker.ST.uiJoystickController.SetWindowState("None");
        Tracker.ST.database.SetMenuButtons();
        if (Tracker.ST.uiController.displayInventory && wasParentOn)
        {
            Tracker.ST.uiController.SetUpInventoryButtons();
        }
        if (Tracker.ST.toggleLight.camping && !Tracker.ST.uiController.displayInventory)
        {
            Tracker.ST.toggleLight.SetCampingHighlightButtons();
        }
        if(entityController && entityController.entityStats.displayName == "Yssandra")
        {
            Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_YSSANDRA").CompleteAchievement();
        }
        if (Tracker.ST.gameVariables.checkForBooksAndNotes)
        {
            Tracker.ST.achievementController.TestAchivement("ACH_GATHER_ALL_BOOKS_NOTES");
        }
        // A ready flag set in FollowTopic is turned into a completed achievement only here, when
        // the conversation closes.
        if(Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_TASSIE").prepToComplete)
        {
            Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_TASSIE").CompleteAchievement();
        }

        Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_ALL_KALINDRAUR").CheckTally();
        Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_ALL_EMERISK").CheckTally();

    }
    /// <summary>
    /// Used before every topic: it rewinds to page 0 and the starting node, then moves into the
    /// option named after the current asker's party member and shows its first page.
    /// </summary>
    public void ResetPosition()
    {
        pageNumber = 0;
        currentDialogue.current = currentDialogue.startingNode;
        if (isABook == true)
        {
            FillBookPages(0);
        }
        for (int i = 0; i < currentDialogue.current.options.Count; i++)
        {
            print(currentDialogue.current.nodeName);
            print(currentDialogue.current.options[i].text);
            print(Tracker.ST.partyController.partyMembers[0].name);
            if (currentDialogue.current.options[i].text == Tracker.ST.partyController.partyMembers[currentAskerNum].name)
            {
                currentDialogue.current.MoveNext(i);
                print(currentDialogue.current.nodeName);
                string popType = "";
                if (showConversation)
                {
                    popType = "showConversation";
                }
                else if(showQuests)
                {
                    popType = "showQuests";
                }
                displayText.text = CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[0], currentDialogue.current.highlightWords, popType);
                CheckPageFlip();
                break;
            }
        }
        // The panel is made active and the game is paused; CloseBook sets timeScale back to 1.
        gameObject.SetActive(true);
        Time.timeScale = 0;
    }
    /// <summary>
    /// Rebuilds the topic button column. "showConversation" or "showQuests" also switches the tab
    /// art and the button template, while null keeps the tabs and uses the short template.
    /// </summary>
    public void PopulateTopics(string whatToShow)
    {
        // Old buttons are cleared both before and after measuring the template, and each is
        // renamed "_" before Destroy since removal is deferred to the end of the frame.
        for (int i = 1; i < buttonHolder.childCount; i++)
        {
            buttonHolder.transform.GetChild(i).gameObject.name = "_";
            Destroy(buttonHolder.transform.GetChild(i).gameObject);
        }
        acceptQuestButton.SetActive(false);
        if (whatToShow != null)
        {
            if (whatToShow == "showConversation")
            {
                showConversation = true;
                showQuests = false;
                topicButton = topicButtonShort;
                infoTabImages[0].sprite = infoTabImageSelection[0];
                infoTabImages[1].sprite = infoTabImageSelection[3];
                infoTabImages[1].transform.SetSiblingIndex(0);
            }
            else if (whatToShow == "showQuests")
            {
                showConversation = false;
                showQuests = true;
                topicButton = topicButtonLong;
                infoTabImages[0].sprite = infoTabImageSelection[1];
                infoTabImages[1].sprite = infoTabImageSelection[2];
                infoTabImages[0].transform.SetSiblingIndex(0);

            }
        }
        else
        {
            topicButton = topicButtonShort;
        }

        // Measured again because the template may have changed between the short and long buttons.
        populateHeight = Vector2.Distance(topicButton.transform.GetChild(1).transform.position, new Vector2(topicButton.transform.GetChild(1).transform.position.x, topicButton.transform.GetChild(2).transform.position.y));
        populateWidth = Vector2.Distance(topicButton.transform.GetChild(1).transform.position, new Vector2(topicButton.transform.GetChild(2).transform.position.x, topicButton.transform.GetChild(1).transform.position.y));


        for (int i = 1; i < buttonHolder.childCount; i++)
        {
            buttonHolder.transform.GetChild(i).gameObject.name = "_";
            Destroy(buttonHolder.transform.GetChild(i).gameObject);
        }

        bool newWord = false;
        // Quest words are added to the known topic words, and any new word makes every entity and
        // townsfolk re-check its words, the same as in OpenBook.
        for (int i = 0; i < entityController.questWords.Count; i++)
        {
            if (!Tracker.ST.database._knownTopicWords.Contains(entityController.questWords[i]))
            {
                Tracker.ST.database._knownTopicWords.Add(entityController.questWords[i]);
                newWord = true;
                Tracker.ST.achievementController.TestAchivement("ACH_LEARN_ALL_TOPIC_WORDS");
            }
        }
        if (newWord)
        {
            for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++)
            {
                if (SceneController.sceneController.allEntities[i] != null)
                {
                    SceneController.sceneController.allEntities[i].wordsChecked = false;
                }
            }
            for (int i = 0; i < SceneController.sceneController.allTownsfolk.Count; i++)
            {
                if (SceneController.sceneController.allTownsfolk[i] != null)
                {
                    SceneController.sceneController.allTownsfolk[i].wordsChecked = false;
                }
            }
        }


        // The info-mode speaker shows keyword-node words in place of the known topics, or only
        // sub-info words when in sub-info mode; _knownTopicWords then points at that same list.
        if (entityController && entityController.name == "cat_3-2")
        {
            infoMode = true;
            for (int i = 0; i < currentDialogue.keywordsNode.options.Count; i++)
            {
                if (!Tracker.ST.database._infoWords.Contains(currentDialogue.keywordsNode.options[i].text) && !currentDialogue.keywordsNode.options[i].subInfoWord)
                {
                    Tracker.ST.database._infoWords.Add(currentDialogue.keywordsNode.options[i].text);
                }
            }
            Tracker.ST.database._knownTopicWords = Tracker.ST.database._infoWords;
            if (subInfoMode)
            {
                Tracker.ST.database._knownTopicWords = Tracker.ST.database._subInfoWords;
            }
        }

        List<string> topicWords = Tracker.ST.database._knownTopicWords;
        List<string> infoTopics = new List<string>();
        // By default a known word becomes a button only when the keyword node offers it with
        // showInMainTopicArea; the quest tab instead uses the speaker's quest words plus
        // additionalQuestWords.
        for (int i = 0; i < currentDialogue.keywordsNode.options.Count; i++)
        {
            if (currentDialogue.keywordsNode.options[i].showInMainTopicArea == true)
            {
                infoTopics.Add(currentDialogue.keywordsNode.options[i].text);
            }
        }
        if (showQuests)
        {
            infoTopics = entityController.questWords;
            if(thisSpeakerHeroBase.additionalQuestWords == null)
            {
                thisSpeakerHeroBase.additionalQuestWords = new List<string>();
            }
            infoTopics.AddRange(thisSpeakerHeroBase.additionalQuestWords);
        }
        Vector3 positionMod = topicButton.transform.position;
        int modCounter = 0;
        for (int i = 0; i < topicWords.Count; i++)
        {
            string addWord = "";
            bool addCheck = false;
            // Empty words are skipped, which also keeps Substring(0, Length - 1) from running on a
            // zero-length string. Example matches: known "herbs" with offered "herb" by dropping
            // the last letter, and known "herb" with offered "herbs" by adding "s".
            if (topicWords[i] != "")
            {
                for (int j = 0; j < infoTopics.Count; j++)
                {
                    if (infoTopics[j] == topicWords[i])
                    {
                        addWord = infoTopics[j];
                        addCheck = true;
                    }
                    else if (infoTopics[j] == topicWords[i].Substring(0, topicWords[i].Length - 1))
                    {
                        addWord = infoTopics[j];
                        addCheck = true;
                    }
                    else if (infoTopics[j] == topicWords[i] + "s")
                    {
                        addWord = infoTopics[j];
                        addCheck = true;
                    }

                }
                if (addCheck)
                {
                    GameObject newButton = Instantiate(topicButton, topicButton.transform.position, Quaternion.identity);
                    // The object name keeps the original word, which FollowTopic searches for by
                    // name, while the label shows a renamed hero's current name.
                    newButton.name = addWord;
                    Text newButtonText = newButton.transform.GetChild(0).GetComponent<Text>();
                    newButtonText.text = addWord;
                    for (int k = 0; k < Tracker.ST.database._heroBaseCollection.Count; k++)
                    {
                        if (addWord == Tracker.ST.database._heroBaseCollection[k].originalName)
                        {
                            newButtonText.text = Tracker.ST.database._heroBaseCollection[k].renamedName;
                        }
                    }
                    newButton.transform.SetParent(buttonHolder, true);
                    newButton.transform.position = positionMod;
                    newButton.transform.localScale = topicButton.transform.localScale;
                    newButton.SetActive(true);
                    // Each button sits 1.15 row heights below the previous one; for example, with
                    // populateHeight 30 the step is 34.5. When the 13th button is placed, x moves
                    // over by 1.1 column widths and y returns to the top.
                    positionMod[1] -= populateHeight*1.15f;
                    modCounter++; 
                    if (modCounter == 13)
                    {
                        positionMod[0] += populateWidth*1.1f;
                        positionMod[1] = topicButton.transform.position.y;
                    }
                }
            }
        }

        DarkenSelected();
    }
    /// <summary>
    /// Colours each generated button: the selected word gets a grey background, unasked words are
    /// blue and asked words grey, and keyword options with a quest override this with dark blue
    /// when unasked or orange when asked.
    /// </summary>
    public void DarkenSelected()
    {
        for (int i = 1; i < buttonHolder.childCount; i++)
        {
            Text thisButtonText = buttonHolder.GetChild(i).transform.GetChild(0).GetComponent<Text>();
            if (thisButtonText.text == currentWord)
            {
                buttonHolder.GetChild(i).GetComponent<Image>().color = new Color(.7f, .7f, .7f, 1);
                thisButtonText.color = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1);
            }
            else
            {
                buttonHolder.GetChild(i).GetComponent<Image>().color = new Color(1, 1, 1, 1);
                if (!thisSpeakerHeroBase.beenAskedTheseWords.Contains(thisButtonText.text))
                {
                    thisButtonText.color = new Color(0, 100f / 255, 1, 1);
                }
                else
                {
                    thisButtonText.color = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1);
                }
            }
            for (int j = 0; j < currentDialogue.keywordsNode.options.Count; j++)
            {
                if (currentDialogue.keywordsNode.options[j].text == thisButtonText.text
                    && currentDialogue.keywordsNode.options[j].hasQuest && !thisSpeakerHeroBase.beenAskedTheseWords.Contains(thisButtonText.text))
                {
                    thisButtonText.color = new Color(0, .3f, .6f, 1);
                }
                if (currentDialogue.keywordsNode.options[j].text == thisButtonText.text
                    && currentDialogue.keywordsNode.options[j].hasQuest && thisSpeakerHeroBase.beenAskedTheseWords.Contains(thisButtonText.text))
                {
                    thisButtonText.color = new Color(1, .375f, .08f, 1);
                }
            }
        }
    }
    /// <summary>
    /// Replaces '#' with a character name and '@' markers with magic words, then colours each
    /// highlight word and refreshes the topic buttons. Only the returned string is styled, so
    /// callers that discard it use it just for the dictionary and topic side effects.
    /// </summary>
    public string CheckforHighlightWords(string dialogueText, List<string> highlightText, string shortOrLong)
    {
        secondaryWordLocs.Clear();
        string changeText = CheckForCharacterNames(dialogueText);
        changeText = CheckForMagicWords(changeText);

        for (int i = 0; i < highlightText.Count; i++)
        {
            print("Checking Highlight Word: " + highlightText[i]);
            if (highlightText[i] != "" && highlightText[i] != null)
            {
                // Presence is tested on the raw text and needs a following comma, period, space,
                // semicolon, "!" or "?", so a word at the very end of the text is not matched;
                // Replace then wraps every occurrence in the rich-text colour tag.
                if (dialogueText.Contains(highlightText[i] + ",")
                || dialogueText.Contains(highlightText[i] + ".")
                || dialogueText.Contains(highlightText[i] + " ")
                || dialogueText.Contains(highlightText[i] + ";")
                || dialogueText.Contains(highlightText[i] + "!")
                || dialogueText.Contains(highlightText[i] + "?"))
                {
                    changeText = changeText.Replace(highlightText[i], "<color=#934141>" + highlightText[i] + "</color>");
                    // The word is added to the dictionary unless its form without the last letter,
                    // or its plural, is already known.
                    if (!Tracker.ST.database._knownTopicWords.Contains(highlightText[i].Substring(0, highlightText[i].Length - 1)) && !Tracker.ST.database._knownTopicWords.Contains(highlightText[i] + "s"))
                    {
                        Tracker.ST.invoker.AddWordToDictionary(highlightText[i]);
                    }
                    // Topics are rebuilt for each matching word, so newly added words appear as
                    // buttons straight away.
                    PopulateTopics(shortOrLong);
                }
            }
        }
        return changeText;
    }
    public string CheckForMagicWords(string dialogueText)
    {

        string[] split1;
        string s = dialogueText;
        // After splitting on '@', odd segments start with one digit that indexes the magic word
        // list. Example: "Speak @2@ now" splits to "Speak ", "2", " now" and becomes "Speak " +
        // magicWords[2] + " now".
        split1 = s.Split('@');
        string stringToReturn = "";
        stringToReturn += split1[0];
        List<string> magicWordSet = new List<string>();
        for (int i = 1; i < split1.Length; i++)
        {
            string splitString = split1[i];
            if (i % 2 != 0)
            {
                print("Attempting Substring");
                // Only the first character is parsed, so indexes run from 0 to 9, and a non-digit
                // there makes int.Parse throw.
                int wordNum = int.Parse(splitString.Substring(0, 1));
                splitString = splitString.Remove(0, 1);
                // AddNewMagicWord is called with the index before the list is read at that index.
                Tracker.ST.database.gameObject.GetComponent<MagicWordGenerator>().AddNewMagicWord(wordNum);
                print(Tracker.ST.gameVariables.myVariables.magicWords[wordNum]);
                string thisMagicWord = Tracker.ST.gameVariables.myVariables.magicWords[wordNum];
                magicWordSet.Add(thisMagicWord);
                stringToReturn = stringToReturn + thisMagicWord + splitString;
            }
            else
            {
                stringToReturn += split1[i];
            }
        }
        // Each inserted magic word is then wrapped in the rich-text colour tag wherever it appears
        // in the result.
        for (int i = 0; i < magicWordSet.Count; i++)
        {
            stringToReturn = stringToReturn.Replace(magicWordSet[i], "<color=#416493>" + magicWordSet[i] + "</color>");
        }
        return stringToReturn;
    }
    public string CheckForCharacterNames(string dialogueText)
    {
        string tempCharacterName = "";
        print(dialogueText);
        print(currentDialogue.current.nodeName);
        print(currentDialogue.current.referencedCharacterName);
        // '#' is replaced by the current renamed name of the character the node references, or
        // else by the speaker's original name; if neither is available, each '#' is removed.
        if (currentDialogue.current.referencedCharacterName != "")
        {
            int heroBaseNum = Parser.GetHeroNum(Tracker.ST.database._heroBaseCollection, currentDialogue.current.referencedCharacterName);
            print(heroBaseNum);
            tempCharacterName = Tracker.ST.database._heroBaseCollection[heroBaseNum].renamedName;
            print("Subname: " + tempCharacterName);
        }
        else if(thisSpeakerHeroBase != null)
        {
            print("Could not find name for some reason. Using original");
            tempCharacterName = thisSpeakerHeroBase.originalName;
        }
        return dialogueText.Replace("#", tempCharacterName);
    }
    public void ResetAskerTabs()
    {
        //get the asker tab num
        for (int i = 0; i < 6; i++)
        {
            //Update the active partyCharacter
            for (int j = 0; j < 6; j++)
            {
                if (askerTabsHolder.transform.GetChild(j).gameObject.name.Contains(i.ToString()))
                {
                    askerTabsHolder.transform.GetChild(j).gameObject.transform.SetSiblingIndex((5-i));
                }
            }
        }
        //update the image
        for (int i = 0; i < 6; i++)
        {
            if (i < Tracker.ST.partyController.partyMembers.Count)
            {
                // Portraits are filled only for existing party members, using their first sprite;
                // the x scale of -1 mirrors the image, and both axes are multiplied by the
                // member's iconSize.
                string[] splitString = Tracker.ST.partyController.partyMembers[i].GetComponent<SpriteRenderer>().sprite.name.Split('_');
                int.Parse(splitString[splitString.Length - 1]);
                askerTabsHolder.transform.GetChild(5 - i).transform.GetChild(1).gameObject.GetComponent<Image>().sprite = Tracker.ST.partyController.partyMembers[i].GetComponent<EntityController>().mySprites[0];
                askerTabsHolder.transform.GetChild(5-i).transform.GetChild(1).transform.localScale = new Vector3(-1, 1, 1) * Tracker.ST.partyController.allCharacterStats[i].iconSize;
            }
        }
    }
    /// <summary>
    /// Expects the fixed order from ResetAskerTabs: it fades every tab, moves the asker's tab
    /// (child 5 - index) to the last sibling so it draws over the others, then styles child 5 as
    /// raised.
    /// </summary>
    public void PopAskerTab()
    {
        for (int i = 0; i < 6; i++)
        {
            askerTabsHolder.transform.GetChild(i).transform.GetChild(0).GetComponent<Image>().color = fadeColor;
            askerTabsHolder.transform.GetChild(i).transform.GetChild(1).GetComponent<Image>().color = fadeColor;
            askerTabsHolder.transform.GetChild(i).GetComponent<Image>().sprite = downTab;
        }
        askerTabsHolder.transform.GetChild(5 - currentAskerNum).gameObject.transform.SetSiblingIndex(5);
        askerTabsHolder.transform.GetChild(5).GetComponent<Image>().sprite = upTab;
        askerTabsHolder.transform.GetChild(5).transform.GetChild(0).GetComponent<Image>().color = normalColor;
        askerTabsHolder.transform.GetChild(5).transform.GetChild(1).GetComponent<Image>().color = normalColor;
        askerTabsHolder.GetComponent<Text>().text = currentWord;
        FollowTopic(askerTabsHolder.GetComponent<Text>());
    }
    public void SetAkerButton(int buttonNum)
    {
        // Tabs are reset before the index changes, because PopAskerTab relies on the 5 - index
        // position that holds only in the fixed order.
        ResetAskerTabs();
        currentAskerNum = buttonNum;
        currentAsker = Tracker.ST.partyController.partyMembers[currentAskerNum];
        PopAskerTab();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[4], .5f * Tracker.ST.settingsController.masterSoundVolume);
        CheckPageFlip();
    }

    /// <summary>
    /// Hides the give and accept buttons, then decides per quest named on the node: an unknown
    /// quest shows accept, a completed one moves on to its thank-you node, and an open one moves to
    /// its holding text and may offer a give button.
    /// </summary>
    public void CheckForQuestToAdd()
    {
        print("Checking for Quest To Add");
        giveItemButton.gameObject.SetActive(false);
        acceptQuestButton.SetActive(false);
        print("Quest Count in Node: " + currentDialogue.current.questsToAdd.Count.ToString());
        for (int i = 0; i < currentDialogue.current.questsToAdd.Count; i++)
        {
            // The first empty or null quest entry ends the whole check, so later entries are never
            // looked at.
            if (currentDialogue.current.questsToAdd[i] == "" || currentDialogue.current.questsToAdd[i] == null)
            {
                acceptQuestButton.SetActive(false);
                print("None found");
                return;
            }

            thisQuest = Parser.GetQuest(Tracker.ST.gameVariables.myQuests, currentDialogue.current.questsToAdd[i]);
            if (thisQuest == null)
            {
                print("Need To show Add Quest Button");
                acceptQuestButton.SetActive(true);
            }
            else
            {
                if (thisQuest.completed)
                {
                    print("Quest is complete. Show Thank you.");
                    currentDialogue.current.MoveNext(1); //Skips to the next node
                    displayText.text = currentDialogue.current.whatIHaveToSay[0];
                    CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[0], currentDialogue.current.highlightWords, "showConversation");
                    print("Checking for Invoke Node");
                    if (currentDialogue.current.attachedInvokeNode)
                    {
                        CheckForInvoke();
                    }
                }
                else
                {
                    print("Quest is incomplete. Show holding statement.");
                    currentDialogue.current.MoveNext(0); //Skips to the next node
                    displayText.text = currentDialogue.current.whatIHaveToSay[0];

                    //If this is a give item quest and you delete the item
                    if (currentDialogue.current.options.Count >= 3 && !DoIStillHaveQuestItem())
                    {
                        print("Moving forward to item taken text");
                        if (currentDialogue.current.options.Count >= 3)
                        {
                            currentDialogue.current.MoveNext(2); //Choose this dialogue if the quest item was taken
                            displayText.text = currentDialogue.current.whatIHaveToSay[0];
                        }
                    }

                    // Only listeners for this quest are checked; each one found also becomes
                    // thisPhase and thisQuestListener for GiveQuestItem.
                    for (int j = 0; j < Tracker.ST.gameVariables.questListeners.Count; j++)
                    {
                        if (thisQuest.questName == Tracker.ST.gameVariables.questListeners[j].thisPhase.parentQuestName)
                        {
                            //Need to generate condition-specific give buttons
                            if (Tracker.ST.gameVariables.questListeners[j].thisPhase.solveMethod.Contains("Give"))
                            {
                                // numberNeeded of 9999 means a '/'-separated list of items; the
                                // give button shows only when every item is found and the phase
                                // targets this speaker, and it shows the sprite of the last item
                                // found.
                                if (Tracker.ST.gameVariables.questListeners[j].thisPhase.numberNeeded == 9999)
                                {
                                    print("Multiples");
                                    bool foundAll = true;
                                    GameObject lastFoundItem = null;
                                    string[] requestedItem = Tracker.ST.gameVariables.questListeners[j].thisPhase.itemToAcquire.Split('/');
                                    for (int k = 0; k < requestedItem.Length; k++)
                                    {
                                        lastFoundItem = Parser.FindItemInGroupInvAndChestsWNumReq(requestedItem[k], 0);
                                        if (lastFoundItem == null)
                                        {
                                            lastFoundItem = Parser.FindItemInAllCharInv(requestedItem[k]); //requestedItem[k] in character inventory
                                        }
                                        if (lastFoundItem == null)
                                        {
                                            lastFoundItem = Parser.FindItemInAllCharInv(requestedItem[k]); //requestedItem[k] in character inventory
                                        }
                                        thisPhase = Tracker.ST.gameVariables.questListeners[j].thisPhase;
                                        thisQuestListener = Tracker.ST.gameVariables.questListeners[j];
                                        if (lastFoundItem != null && thisPhase.entitiesToTarget[0] == thisSpeaker.name)
                                        {
                                            print("Found " + k.ToString());
                                        }
                                        else
                                        {
                                            foundAll = false;
                                        }
                                    }
                                    if (foundAll)
                                    {
                                        giveItemButton.gameObject.SetActive(true);
                                        Tracker.ST.uiController.currentItem = lastFoundItem;
                                        giveItemButton.gameObject.transform.GetChild(2).gameObject.GetComponent<Image>().sprite = lastFoundItem.GetComponent<SpriteRenderer>().sprite;
                                    }
                                }
                                else if (Tracker.ST.gameVariables.questListeners[j].thisPhase.numberNeeded <= 1)
                                {
                                    GameObject foundQuestItem = Parser.FindItemInGroupInv(Tracker.ST.gameVariables.questListeners[j].thisPhase.itemToAcquire, 0);
                                    if (foundQuestItem == null)
                                    {
                                        foundQuestItem = Parser.FindItemInAllCharInv(Tracker.ST.gameVariables.questListeners[j].thisPhase.itemToAcquire);
                                    }
                                    if (foundQuestItem == null)
                                    {
                                        foundQuestItem = Parser.FindItemInAllCharInv(Tracker.ST.gameVariables.questListeners[j].thisPhase.itemToAcquire);
                                    }
                                    thisPhase = Tracker.ST.gameVariables.questListeners[j].thisPhase;
                                    thisQuestListener = Tracker.ST.gameVariables.questListeners[j];
                                    if (foundQuestItem != null && thisPhase.entitiesToTarget[0] == thisSpeaker.name)
                                    {
                                        giveItemButton.gameObject.SetActive(true);
                                        Tracker.ST.uiController.currentItem = foundQuestItem;
                                        giveItemButton.gameObject.transform.GetChild(2).gameObject.GetComponent<Image>().sprite = foundQuestItem.GetComponent<SpriteRenderer>().sprite;
                                    }
                                }
                                else if (Tracker.ST.gameVariables.questListeners[j].thisPhase.numberNeeded > 1)
                                {
                                    // For larger amounts the goal must already be reached; if it
                                    // is not, the method returns and skips the remaining listeners
                                    // and the final highlight call.
                                    if (Tracker.ST.gameVariables.questListeners[j].ReachedAcquireGoal())
                                    {
                                        if (Tracker.ST.gameVariables.questListeners[j].thisPhase.entitiesToTarget[0] == thisSpeaker.name)
                                        {
                                            giveItemButton.gameObject.SetActive(true);
                                            //Need to collect each item and give it on press

                                            GameObject foundItem = Parser.FindItemInGroupInvAndChestsWNumReq(Tracker.ST.gameVariables.questListeners[j].thisPhase.itemToAcquire, 0);
                                            print(foundItem.name);
                                            giveItemButton.gameObject.transform.GetChild(2).gameObject.GetComponent<Image>().sprite = foundItem.GetComponent<SpriteRenderer>().sprite;

                                            thisQuestListener = Tracker.ST.gameVariables.questListeners[j];
                                        }
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                            }
                            else if (Tracker.ST.gameVariables.questListeners[j].thisPhase.solveMethod == "Confirm")
                            {
                                // For Confirm phases, a GetMonstersNum result of 99 skips the
                                // listener, 999999 only records it, and any other value indexes
                                // _knownMonsters, showing the button with the monster prefab's
                                // sprite once kills reach numberNeeded.
                                if (Parser.GetMonstersNum(Tracker.ST.gameVariables.questListeners[j].thisPhase.entitiesToTarget) == 99)
                                {
                                    continue;
                                }
                                else
                                {
                                    if (Parser.GetMonstersNum(Tracker.ST.gameVariables.questListeners[j].thisPhase.entitiesToTarget) != 999999)
                                    {
                                        if (database._knownMonsters[Parser.GetMonstersNum(Tracker.ST.gameVariables.questListeners[j].thisPhase.entitiesToTarget)].kills >= Tracker.ST.gameVariables.questListeners[j].thisPhase.numberNeeded)
                                        {
                                            GameObject updatedMonster = Resources.Load("Prefabs/Monsters/" + Tracker.ST.gameVariables.questListeners[j].thisPhase.entitiesToTarget[0]) as GameObject;
                                            giveItemButton.gameObject.transform.GetChild(2).gameObject.GetComponent<Image>().sprite = updatedMonster.GetComponent<SpriteRenderer>().sprite;
                                            giveItemButton.gameObject.SetActive(true);
                                            thisQuestListener = Tracker.ST.gameVariables.questListeners[j];
                                        }

                                    }
                                    else
                                    {
                                        thisQuestListener = Tracker.ST.gameVariables.questListeners[j];

                                    }
                                }
                            }

                        }
                    }
                    CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[0], currentDialogue.current.highlightWords, "showConversation");
                }
            }
        }
    }
    /// <summary>
    /// Uses the listener saved by CheckForQuestToAdd; Give and Confirm phases both test against
    /// this speaker, and the button text becomes the current word.
    /// </summary>
    public void GiveQuestItem()//when the give button is pressed
    {
        print("Giving Quest Item");
        Tracker.ST.uiController.currentTalker = thisSpeaker;
        if (thisQuestListener.thisPhase.solveMethod == "Give")
        {
            print("Solve Method is Give");
            thisQuestListener.TestOnCommand(entityController);
            giveButtonText.text = currentWord;
            // Handing over an item whose name contains "follow" also removes the player's pet.
            if (Tracker.ST.uiController.currentItem.name.Contains("follow"))
            {
                print("Item contains word: follow");
                Tracker.ST.playerController.RemovePet();
            }
        }
        else if(thisQuestListener.thisPhase.solveMethod == "Confirm")
        {
            thisQuestListener.TestOnCommand(entityController);
            giveButtonText.text = currentWord;

        }

    }
    /// <summary>
    /// For each quest on the node, it records the node name as an extra quest word for this
    /// speaker, copies the quest from the default holder, refreshes the quest tab, and then moves
    /// the cursor on from the accept text.
    /// </summary>
    public void AddQuest()//when the accept quest is pressed
    {
        print("Adding Quest");
        var questNode = currentDialogue.current;
        for (int i = 0; i < questNode.questsToAdd.Count; i++)
        {
            if(thisSpeakerHeroBase.additionalQuestWords == null)
            {
                thisSpeakerHeroBase.additionalQuestWords = new List<string>();
            }
            if (!thisSpeakerHeroBase.additionalQuestWords.Contains(questNode.nodeName))
            {
                thisSpeakerHeroBase.additionalQuestWords.Add(questNode.nodeName);
            }
            int thisNum = Parser.GetQuestNum(Tracker.ST.database.defaultQuestHolder.myQuests, questNode.questsToAdd[i]);
            thisQuest = Tracker.ST.uiController.AddQuest(Tracker.ST.database.defaultQuestHolder.myQuests[thisNum], true, true);
            acceptQuestButton.SetActive(false);
            questButton.GetComponent<Button>().interactable = entityController.questWords.Count > 0 || thisSpeakerHeroBase.additionalQuestWords.Count > 0;
            questButtonProxy.GetComponent<Button>().interactable = questButton.GetComponent<Button>().interactable;
            print("Added Quest");
            // With the quest now present, CheckForQuestToAdd takes its completed or holding
            // branch, which can move the cursor before the MoveNext(0) that follows.
            CheckForQuestToAdd();
            print("MOVING FORWARD NEXT");
            currentDialogue.current.MoveNext(0); //Skips to the next node
            displayText.text = currentDialogue.current.whatIHaveToSay[0];
            CheckForItemsToGive();
        }
        CheckforHighlightWords(currentDialogue.current.whatIHaveToSay[0], currentDialogue.current.highlightWords, "showConversation");
        entityController.ShowQuestMarker();
        DialogueButtonSetup(true);
        if (!Tracker.ST.uiController.alertController.alertOpen)
        {
            Tracker.ST.buttonHighlighter.myTarget = lastWordClicked;
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
        }
    }
    /// <summary>
    /// Collects which carried items to hand over from the node's giveOnSpeak and itemsToGive
    /// entries. Index j is used both on myCarriedItems and on the children of the carried-item
    /// holder, so the two must line up index for index.
    /// </summary>
    public void CheckForItemsToGive()
    {
        print("Check for Items to Give");
        indexesToGives.Clear();
        indexAmountsToGive.Clear();
        EntityStats entityStats = thisSpeaker.GetComponent<EntityStats>();
        if (currentDialogue.current.giveOnSpeak.Count > 0)
        {
            {
                print("Checking for items to GIVE ON SPEAK");
                for (int j = 0; j < thisSpeakerHeroBase.myCarriedItems.Count; j++)
                {
                    print(j.ToString() + " " + thisSpeakerHeroBase.myCarriedItems[j].prefabName);
                    for (int i = 0; i < currentDialogue.current.giveOnSpeak.Count; i++)
                    {
                        // Entries are "name/amount"; for example, "potion/3" gives 3, while
                        // "potion", "potion/1" or "potion/0" give 1.
                        string[] splitString = currentDialogue.current.giveOnSpeak[i].Split('/');
                        if (splitString[0] == entityStats.myCarriedHolder.GetChild(j).gameObject.name)
                        {
                            indexesToGives.Add(j);
                            if (splitString.Length > 1)
                            {
                                if (int.Parse(splitString[1]) > 1)
                                {
                                    indexAmountsToGive.Add(int.Parse(splitString[1]));
                                }
                                else
                                {
                                    indexAmountsToGive.Add(1);
                                }
                            }
                            else
                            {
                                indexAmountsToGive.Add(1);
                            }
                        }
                    }
                }
            }
        }

        if (currentDialogue.current.itemsToGive.Count > 0)
        {

            {
                print("Checking for items to GIVE");
                print("Potential Items To Give: " + currentDialogue.current.itemsToGive.Count.ToString());
                print("Carried Items Num: " + thisSpeakerHeroBase.myCarriedItems.Count.ToString());
                for (int j = 0; j < entityStats.myCarriedHolder.childCount; j++)
                {
                    print(j);
                    print("Carried items Count: " + thisSpeakerHeroBase.myCarriedItems.Count.ToString());
                    print(j.ToString() + " " + entityStats.myCarriedHolder.GetChild(j).name);
                    for (int i = 0; i < currentDialogue.current.itemsToGive.Count; i++)
                    {
                        string[] splitString = currentDialogue.current.itemsToGive[i].Split('/');
                        if (splitString[0] == entityStats.myCarriedHolder.GetChild(j).gameObject.name)
                        {
                            print("Found Item To Give: " + splitString[0]);
                            indexesToGives.Add(j);
                            if (splitString.Length > 1)
                            {
                                if (int.Parse(splitString[1]) > 1)
                                {
                                    indexAmountsToGive.Add(int.Parse(splitString[1]));
                                }
                                else
                                {
                                    indexAmountsToGive.Add(1);
                                }
                            }
                            else
                            {
                                indexAmountsToGive.Add(1);
                            }
                            // Only itemsToGive matches add sprites to the images shown by the
                            // party controller.
                            Tracker.ST.partyController.imagesToDisplay.Add(entityStats.myCarriedHolder.GetChild(j).GetComponent<SpriteRenderer>().sprite);
                        }
                    }
                }
            }
        }
        print("Found a total of " + indexesToGives.Count.ToString() + " items");
        if (indexesToGives.Count > 0)
        {
            takeItemButton.gameObject.SetActive(true);
            for (int i = 0; i < entityStats.myCarriedHolder.childCount; i++)
            {
                print("Checking indexed item: " + entityStats.myCarriedHolder.GetChild(i));
                // The take button shows the sprite of the item named by the first entry of either
                // list.
                if (currentDialogue.current.giveOnSpeak.Count > 0)
                {
                    string[] splitString = currentDialogue.current.giveOnSpeak[0].Split('/');
                    if (entityStats.myCarriedHolder.GetChild(i).name == splitString[0])
                    {
                        takeItemButton.gameObject.transform.GetChild(2).gameObject.GetComponent<Image>().sprite = entityStats.myCarriedHolder.GetChild(i).gameObject.GetComponent<SpriteRenderer>().sprite;
                    }
                }
                if (currentDialogue.current.itemsToGive.Count > 0)
                {
                    string[] splitString = currentDialogue.current.itemsToGive[0].Split('/');
                    if (entityStats.myCarriedHolder.GetChild(i).name == splitString[0])
                    {
                        takeItemButton.gameObject.transform.GetChild(2).gameObject.GetComponent<Image>().sprite = entityStats.myCarriedHolder.GetChild(i).gameObject.GetComponent<SpriteRenderer>().sprite;
                    }
                }
            }
        }
        else
        {
            print("I am going wrong here?");
            print(currentDialogue.current.nodeName);
            takeItemButton.gameObject.SetActive(false);
            // When nothing is left to give and the item is gone, the cursor takes option 0 and
            // then option 2 to reach the item-taken text.
            if (currentDialogue.current.options.Count >= 3 && !DoIStillHaveQuestItem())
            {
                print("Moving forward to item taken text");
                currentDialogue.current.MoveNext(0);
                currentDialogue.current.MoveNext(2); //Choose this dialogue if the quest item was taken
                displayText.text = currentDialogue.current.whatIHaveToSay[0];
            }
        }
    }
    public void GiveItemsToPlayer()
    {
        print("Giving item/s to Player");
        EntityStats entityStats = thisSpeaker.GetComponent<EntityStats>();
        // Runs from the last index down, so RemoveAt on a higher index never shifts a lower index
        // still to be processed.
        for (int i = indexesToGives.Count - 1; i > -1; i--)
        {
            bool removeInfoFromAiChar = false;
            bool destroyObj = false;
            //Get Game Object and Remove
            GameObject item = entityStats.myCarriedHolder.GetChild(indexesToGives[i]).gameObject;
            print("Giving " + item.name + "as Item " + i.ToString());
            print(indexAmountsToGive.Count);
            // The speaker's stack is reduced and a clone carries the amount given; for example, a
            // stack of 5 giving 2 leaves 3 and the clone holds 2. The local itemBase here hides
            // the class field of the same name.
            entityStats.myCarriedHolder.GetChild(indexesToGives[i]).GetComponent<ItemHolder>().itemBase.numberInStack -= indexAmountsToGive[i];
            item = Instantiate(item, Vector3.zero, Quaternion.identity);
            ItemBase itemBase = item.GetComponent<ItemHolder>().itemBase;
            itemBase.numberInStack = indexAmountsToGive[i];
            if(itemBase.boolsOnTake != null)
            {
                for (int j = 0; j < itemBase.boolsOnTake.Count; j++)
                {
                    // Each name in boolsOnTake is looked up by reflection as a field on the game
                    // variables object and set to true.
                    Tracker.ST.gameVariables.myVariables.GetType().GetField(itemBase.boolsOnTake[j]).SetValue(Tracker.ST.gameVariables.myVariables, true);

                }
            }
            if (itemBase.bookOrNote)
            {
                Tracker.ST.gameVariables.checkForBooksAndNotes = true;
            }
            // An emptied stack removes both the speaker's item record and its holder object.
            if (thisSpeakerHeroBase.myCarriedItems[indexesToGives[i]].numberInStack <= 0)
            {

                removeInfoFromAiChar = true;
                destroyObj = true;
            }
            // The clone is parented under the combat items holder and then sent to a free
            // shared-inventory slot; the holder's first child is destroyed afterwards.
            item.transform.SetParent(Tracker.ST.uiController.combatItemsHolder.transform);
            Tracker.ST.partyController.imagesToDisplay.Add(item.GetComponent<SpriteRenderer>().sprite);
            Tracker.ST.uiController.SendItemToSharedInventory(Tracker.ST.uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform), item, itemBase);
            if (removeInfoFromAiChar)
            {
                thisSpeakerHeroBase.myCarriedItems.RemoveAt(indexesToGives[i]);
            }
            if (destroyObj)
            {
                Destroy(entityStats.myCarriedHolder.GetChild(indexesToGives[i]).gameObject);
            }
            Destroy(Tracker.ST.uiController.combatItemsHolder.transform.GetChild(0).gameObject);
            // The pickup sound is chosen by the item's material type used as an index.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[((int)itemBase.m_MaterialType)], 1*Tracker.ST.settingsController.masterSoundVolume);
            // Recipes are learned through AddRecipe and their slot is replaced with a blank.
            if (itemBase.m_ItemType.ToString() == "Recipe")
            {
                Tracker.ST.gameVariables.AddRecipe(itemBase);
                Tracker.ST.uiController.ReplaceItemWithBlank(item, Tracker.ST.partyController.inventoryHolder, item.transform.GetSiblingIndex(), true);
            }
        }
        takeItemButton.gameObject.SetActive(false);
        //If there's more than three options, the one with three options is always is the one that checks for taken away items
        if (currentDialogue.current.options.Count >= 3 && !DoIStillHaveQuestItem())
        {
            print("Moving forward to item taken text");
            currentDialogue.current.MoveNext(0);
            currentDialogue.current.MoveNext(2); //Choose this dialogue if the quest item was taken
            displayText.text = currentDialogue.current.whatIHaveToSay[0];
        }
        CheckPageFlip();
        DialogueButtonSetup(true);
    }


    /// <summary>
    /// Returns true as soon as any giveOnSpeak entry matches a carried item by prefab name, with a
    /// stack at least the requested amount when one is given. Example: "gem/2" with a stack of 1
    /// keeps looking, and ends false if nothing else matches. An empty list returns false.
    /// </summary>
    public bool DoIStillHaveQuestItem()
    {
        EntityStats entityStats = thisSpeaker.GetComponent<EntityStats>();
        print("Check if give item exists");
        print(currentDialogue.current.nodeName);
        for (int i = 0; i < currentDialogue.current.giveOnSpeak.Count; i++)
        {
            string[] splitString = currentDialogue.current.giveOnSpeak[i].Split('/');
            print("Checking for " + currentDialogue.current.giveOnSpeak[i]);

            for (int j = 0; j < entityStats.heroBase.myCarriedItems.Count; j++)
            {
                print("Checking against " + entityStats.heroBase.myCarriedItems[j].prefabName);
                if (splitString[0] == entityStats.heroBase.myCarriedItems[j].prefabName)
                {
                    if (splitString.Length > 1)
                    {
                        if (entityStats.heroBase.myCarriedItems[j].numberInStack >= int.Parse(splitString[1]))
                        {
                            print("Found " + currentDialogue.current.giveOnSpeak[i]);
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }
        print("Returning false here");
        return false;
    }

    /// <summary>
    /// The panel is closed first in both cases. With six members, the replace menu opens with this
    /// speaker held as tempInvited; otherwise a temporary invoker copy adds the speaker to the
    /// party and removes the world character.
    /// </summary>
    public void InviteToParty()
    {
        if (Tracker.ST.partyController.partyMembers.Count >= 6)
        {
            Tracker.ST.partyController.inviteReplace = true;
            CloseBook();
            Tracker.ST.partyController.PopulateSwapChocies();
            Tracker.ST.partyController.tempInvited = thisSpeaker;
            Tracker.ST.uiController.charSelectMenu.transform.GetChild(3).GetChild(0).gameObject.SetActive(true);
            Tracker.ST.partyController.trainingTextTitle.text = "Choose a Character to Replace";
            Tracker.ST.partyController.trainingText.text = "The replaced character will find a place to rest in Kalindraur, or the Town Hall";
            Tracker.ST.partyController.SetCharacterButtons();
        }
        else
        {
            CloseBook();
            dismissButton.gameObject.SetActive(false);
            inviteButton.gameObject.SetActive(false);
            renameButton.gameObject.SetActive(false);
            GameObject tempInvoker = Instantiate(Tracker.ST.invoker.gameObject, Vector3.zero, Quaternion.identity);
            Invoker invoker = tempInvoker.GetComponent<Invoker>();
            invoker.otherName = thisSpeaker.name;
            invoker.genericBool = true;
            invoker.substituteName = thisSpeaker.name;
            invoker.genericBool2 = true;
            invoker.AddNewMemberToParty();
            invoker.RemoveCharacter();
            // Any kiosk training this speaker is settled with CheckForSkillAdvancement and then
            // freed.
            for(int i = 0; i < SceneController.sceneController.allKiosks.Count; i++)
            {
                if (SceneController.sceneController.allKiosks[i].kioskBase.characterAssigned == thisSpeaker.name)
                {
                    SceneController.sceneController.allKiosks[i].CheckForSkillAdvancement();
                    SceneController.sceneController.allKiosks[i].kioskBase.characterAssigned = "";
                    SceneController.sceneController.allKiosks[i].charImage.sprite=null;
                    SceneController.sceneController.allKiosks[i].trainingImage.gameObject.transform.localPosition = new Vector3(0, 0 ,0);
                }
            }
            Tracker.ST.uiController.UpdateStatSlider();
            // Party slot images are refreshed from each member's first sprite.
            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                Tracker.ST.uiController.ui_playerSlotsI[i].sprite = Tracker.ST.partyController.allCharacterControllers[i].mySprites[0];
            }
        }
    }
    /// <summary>
    /// Walks the chain of nodes after the current one. Each invoker node with a function spawns an
    /// invoker copy, which is destroyed one second after its delay, and the walk continues while an
    /// exit port is connected.
    /// </summary>
    public void CheckForInvoke()
    {
        print("Trying an Invoke node");
        currentDialogue.current.MoveNext(99);
        InvokerNode invokeNode = currentDialogue.current as InvokerNode;

        if (invokeNode != null && invokeNode.invokeFunction != null && invokeNode.invokeFunction != "")
        {
            GameObject newInvoker = Instantiate(Tracker.ST.invoker.gameObject, Vector3.zero, Quaternion.identity);
            Invoker invoker = newInvoker.GetComponent<Invoker>();
            invoker.functionToInvoke = invokeNode.invokeFunction;
            invoker.otherName = invokeNode.invokeString;
            invoker.substituteName = invokeNode.substituteName;
            invoker.amount = invokeNode.amount;
            invoker.indexNum = invokeNode.indexNum;
            invoker.genericBool = invokeNode.invokeBool;
            invoker.genericBool2 = invokeNode.invokeBool2;
            invoker.listOfThings = invokeNode.listOfThings;
            invoker.invokeDelay = invokeNode.invokeDelay;
            newInvoker.SetActive(true);
            print("GOT HERE WITH INVOKER!");

            StartCoroutine(invoker.DestroyMe(invokeNode.invokeDelay + 1));
        }
        if (currentDialogue.current.GetOutputPort("exit").IsConnected)
        {
            // Example: two linked nodes step forward once, find a connected exit (pathTrace 1),
            // step again, find none, then call MoveNext(9990) twice and reset pathTrace to 0.
            pathTrace++;
            print("Path Trace = " + pathTrace.ToString());
            CheckForInvoke();
        }
        else
        {
            for (int i = 0; i < pathTrace + 1; i++)
            {
                currentDialogue.current.MoveNext(9990);
            }
            pathTrace = 0;
        }
    }
    /// <summary>
    /// Each listed field name is read by reflection as a bool; every one that is true advances the
    /// cursor along option 0 once and shows the first page.
    /// </summary>
    public void CheckForBoolsCompleted()
    {
        for (int i = 0; i < currentDialogue.current.boolsToCheck.Count; i++)
        {
            if ((bool)(Tracker.ST.gameVariables.myVariables.GetType().GetField(currentDialogue.current.boolsToCheck[i]).GetValue(Tracker.ST.gameVariables.myVariables)))
            {
                currentDialogue.current.MoveNext(0);
                displayText.text = currentDialogue.current.whatIHaveToSay[0];
                CheckPageFlip();
            }
        }
    }
    /// <summary>
    /// Adds each character's measured length until the total reaches 1000, then stores that chunk
    /// and starts again; a final remainder below 1000 is not stored, and the printed total is only
    /// that remainder.
    /// </summary>
    public void SplitTextIntoChunks(Text textToCheck)
    {
        int textLength = 0;
        string currentChunk = "";
        for (int j = 0; j < textToCheck.text.Length; j++)
        {
            textLength += SceneController.sceneController.CalculateLengthOfMessage(textToCheck, textToCheck.font, textToCheck.fontSize, textToCheck.text[j]);
            currentChunk += textToCheck.text[j].ToString();
            if (textLength >= 1000)
            {
                bookBreakdown.Add(currentChunk);
                currentChunk = "";
                textLength = 0;
            }
        }
        print("TOTAL LENGTH OF TEXT: " + textLength.ToString());
    }
    /// <summary>
    /// Returns true when the text's preferred width would reach into the right margin; for example,
    /// a width of 500, a margin of 20 and a preferred width of 490 give true.
    /// </summary>
    public bool CheckTextWidth(RectTransform parentRect, Text text, int longestCharWidth)
    {
        var preferredWidth = LayoutUtility.GetPreferredWidth(text.rectTransform);
        var width = parentRect.rect.width;
        return preferredWidth > (width - longestCharWidth);
    }
    /// <summary>
    /// Estimates a character's on-screen position as the average of its four glyph vertices. The
    /// vertex start is charIndex * 4, plus 4 per earlier newline, minus 4 per earlier space; for
    /// example, index 10 after one space gives 36.
    /// </summary>
    void PrintPos(Text textComp, int charIndex, string thisText)
    {
        string txt = textComp.text;
        print("Button Text: " + thisText);
        if (charIndex >= txt.Length) return;
        TextGenerator gen = new TextGenerator(txt.Length);
        Vector2 extents = textComp.gameObject.GetComponent<RectTransform>().rect.size;
        gen.Populate(txt, textComp.GetGenerationSettings(extents));
        int numNewlines = txt.Substring(0, charIndex).Split('\n').Length - 1;
        int numOfSpaces = txt.Substring(0, charIndex).Split(' ').Length - 1;
        int charA = charIndex * 4 + numNewlines * 4 - numOfSpaces*4;
        Vector3 posA = (gen.verts[charA].position + gen.verts[charA + 1].position + gen.verts[charA + 2].position + gen.verts[charA + 3].position) / 4f;
        secondaryWordLocs.Add(posA);
        print(posA);
        PrintWorldPos(textComp, posA, thisText);
    }
    /// <summary>
    /// The incoming point is replaced by the sum of the text's and the dialogue book's anchored
    /// positions; four template copies are then placed from that point and its world transform in
    /// different ways.
    /// </summary>
    void PrintWorldPos(Text textComp, Vector3 testPoint, string myText)
    {
        testPoint = displayText.GetComponent<RectTransform>().anchoredPosition + Tracker.ST.uiController.dialogueBook.GetComponent<RectTransform>().anchoredPosition;
        print("Test Point: " + testPoint);
        Vector3 wPos = textComp.transform.TransformPoint(testPoint);
        print("World Point: " + wPos);

        GameObject newButton = Instantiate(topicButton, testPoint, Quaternion.identity);
        newButton.transform.SetParent(this.transform);
        newButton.SetActive(true);
        newButton.GetComponent<RectTransform>().anchoredPosition = testPoint;
        newButton.transform.GetChild(0).GetComponent<Text>().text = myText;

        GameObject newButton2 = Instantiate(topicButton, wPos, Quaternion.identity);
        newButton2.transform.SetParent(this.transform);
        newButton2.SetActive(true);
        newButton2.GetComponent<RectTransform>().anchoredPosition = wPos;
        newButton2.transform.GetChild(0).GetComponent<Text>().text = myText;

        GameObject newButton3 = Instantiate(topicButton, wPos, Quaternion.identity);
        newButton3.transform.SetParent(this.transform);
        newButton3.SetActive(true);
        newButton3.GetComponent<RectTransform>().anchoredPosition /= (Tracker.ST.uiController.canvasScale * Tracker.ST.uiController.windowAdjustment * Tracker.ST.uiController.scaleFix);
        newButton3.transform.GetChild(0).GetComponent<Text>().text = myText;

        GameObject newButton4 = Instantiate(topicButton, wPos, Quaternion.identity);
        newButton4.transform.SetParent(this.transform);
        newButton4.SetActive(true);
        newButton4.GetComponent<RectTransform>().anchoredPosition = wPos;
        newButton4.GetComponent<RectTransform>().anchoredPosition += displayText.GetComponent<RectTransform>().anchoredPosition;
        newButton4.transform.GetChild(0).GetComponent<Text>().text = myText;

    }
    /// <summary>
    /// Copies the editor page Texts into the current node in order, stopping at the first empty
    /// page, after first clearing the node's pages.
    /// </summary>
    public void TranscribeBook()
    {

        if (bookToTranscribe == null)
        {
            return;
        }

        bookToTranscribe.current.whatIHaveToSay.Clear();
        for (int i = 0; i < bookSetupPages.Count; i++)
        {
            if (bookSetupPages[i].text == "")
            {
                return;
            }
            bookToTranscribe.current.whatIHaveToSay.Add(bookSetupPages[i].text);
        }

    }
    /// <summary>
    /// Blanks every editor page, then fills them from the node's pages in order.
    /// </summary>
    public void TranscribeBookReverse()
    {
        if (bookToTranscribe == null)
        {
            return;
        }
        for (int i = 0; i < bookSetupPages.Count; i++)
        {
            bookSetupPages[i].text = "";
        }
        for (int i = 0; i < bookToTranscribe.current.whatIHaveToSay.Count; i++)
        {
            bookSetupPages[i].text = bookToTranscribe.current.whatIHaveToSay[i];
        }
    }

    public void CheckForOddQuotes()
    {
    }
    /// <summary>
    /// Returns the word without its last letter or with an added "s" when that equals matchThis,
    /// and otherwise the word unchanged; an empty word is returned as is, which keeps Substring
    /// from getting a length of -1.
    /// </summary>
    public string CheckWordForVariants(string wordToCheck, string matchThis)
    {
        string newWord = "";

        if(wordToCheck == "")
        {
            return wordToCheck;
        }
        newWord = wordToCheck.Substring(0, wordToCheck.Length - 1);
        if (matchThis == newWord)
        {
            print(newWord);
            return newWord;
        }
        newWord = wordToCheck + "s";
        if (matchThis == newWord)
        {
            print(newWord);
            return newWord;
        }
        return wordToCheck;
    }
    public void ManualRenameHero()
    {
        // Renames through the party controller, using the object name of the current conversation
        // partner's stats.
        Tracker.ST.partyController.SetGlobalHeroName(Tracker.ST.uiController.bookController.entityController.entityStats.gameObject.name);
    }
    /// <summary>
    /// Each quest with a non-empty wordToGiveQuestGiver whose questGiver equals the speaker's
    /// original name adds that word once to additionalQuestWords, creating the list if needed.
    /// </summary>
    public void CheckForAdditionalQuestWords()
    {
        for(int i = 0; i < Tracker.ST.gameVariables.myQuests.Count; i++)
        {
            print("a");
            if(Tracker.ST.gameVariables.myQuests[i] != null)
            {
                print("b");
                if(Tracker.ST.gameVariables.myQuests[i].wordToGiveQuestGiver != null)
                {
                    print("c");
                    if (Tracker.ST.gameVariables.myQuests[i].wordToGiveQuestGiver != "")
                    {
                        print("d");
                        if (thisSpeakerHeroBase != null)
                        {
                            if(thisSpeakerHeroBase.additionalQuestWords == null)
                            {
                                thisSpeakerHeroBase.additionalQuestWords = new List<string>();
                            }
                            print("e");
                            if (Tracker.ST.gameVariables.myQuests[i].questGiver == thisSpeakerHeroBase.originalName)
                            {
                                print("f");
                                if (!thisSpeakerHeroBase.additionalQuestWords.Contains(Tracker.ST.gameVariables.myQuests[i].wordToGiveQuestGiver))
                                {
                                    print("g");
                                    thisSpeakerHeroBase.additionalQuestWords.Add(Tracker.ST.gameVariables.myQuests[i].wordToGiveQuestGiver);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Builds the controller navigation list from the generated topic buttons plus the fixed talk
    /// buttons, then places the highlighter; nothing happens while an alert is open.
    /// </summary>
    public void DialogueButtonSetup(bool changeTarget)
    {
        print("GETTING Dialogue BUTTONS");
        if (Tracker.ST.uiController.alertController.alertOpen)
        {
            return;
        }
        print("Finished Dialogue buttons");
        Tracker.ST.uiJoystickController.SetWindowState("Dialogue");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetListFromGeneratedList(
            Tracker.ST.uiController.bookController.buttonHolder,
            false,
            0, 1);//One is for the dismiss, rename buttons which should be on mouse only, not keyboard

        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.talkDialogueButtons);
        print(Tracker.ST.uiJoystickController.objectsList.Count);
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
            Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
        }
        // With changeTarget set, the first object in the list is targeted; a nearest-button result
        // then overrides it, and the highlighter is hidden when only the template child exists.
        if (changeTarget)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        if (Tracker.ST.uiController.bookController.buttonHolder.transform.childCount == 1)
        {
            Tracker.ST.buttonHighlighter.gameObject.SetActive(false);
        }

        GameObject closestOne = Tracker.ST.uiJoystickController.FindNearestButton(Tracker.ST.uiJoystickController.objectsList);
        if (closestOne)
        {
            Tracker.ST.buttonHighlighter.myTarget = closestOne;
            print("newT: " + closestOne.name);
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }

        // Books send the highlighter to the close button; for characters, moving up from the first
        // list entry leads to the rename button.
        if (isABook)
        {
            Tracker.ST.buttonHighlighter.myTarget = closeButtonUnder.gameObject;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        else
        {
            if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
            {
                ButtonTile name = Tracker.ST.uiJoystickController.objectsList[0].GetComponent<ButtonTile>();
                if (name)
                {
                    name.upButton = renameButton.GetComponent<ButtonTile>();
                }
            }

        }
        // Only on first open is the highlighter moved to the top topic word.
        if (initialOpen)
        {
            SetHighlighterToTopWord();
        }
    }
}
