/*
 * Manages one in-world container. On Awake it either adopts the saved StashBase whose stashName
 * matches this object's name plus the scene abbreviation, or builds a fresh one from the
 * slash-separated specs in genericItems. Items are instantiated as inactive children of
 * itemContainer and tracked twice: as GameObjects in itemsInContainer and as ItemBase data in
 * stashBase.myItems. String keys of the form "Type/prefab/Material" in recordedItems and
 * randomItems let a later load tell which specs were already generated and what each Random slot
 * rolled. CheckChestInventory and SetSprite pick sprites from the empty, open and growth state,
 * and the mouse handlers open the stash, start the disarm dialog for locked stashes, or walk the
 * player to it. Drop chests are rebuilt through CreateDropStash, which clears the stash records
 * and then calls Awake and Start directly.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class StashController : MonoBehaviour {
    public enum MaterialNeeded {
        None,
        Iron,
        Silver,
        Corundum
    }

    /// <summary>
    /// Awake and OnMouseDown compare m_StashType.ToString() with the literals "Ingredient", "Ore"
    /// and "Item", so renaming a member silently changes which regrowth list or ore statistic
    /// applies.
    /// </summary>
    public enum StashType {
        Item,
        Ingredient,
        Ore,
        Monster,
        Secret
    }

    public SceneController          sceneController;
    public Sprite                   proxySprite;
    public GameObject               thePlayer;
    public SpriteRenderer           mySpriteRenderer;
    public SpriteRenderer           myShadowSpriteRenderer;
    public SpriteMask               mySpriteMask;
    public GameObject               highlighter;
    public SubStashController       subStashController;
    /// <summary>
    /// When true, the stash is never added to sceneStashes or allStashControllers, OnMouseDown
    /// skips the reach and UI-pointer checks, and the sprite-setting code leaves
    /// mySpriteRenderer.sprite untouched.
    /// </summary>
    public bool                     dropStash;
    public bool                     chestStash;
    public bool                     changeOnEmpty;
    public bool                     changeOnOpen;
    public bool                     changeOnClose;
    public bool                     noShadowOnEmpty;
    /// <summary>
    /// While true, OnMouseDown does not reject clicks that land over UI; OnMouseUp sets it back to
    /// false once it runs to its end.
    /// </summary>
    public bool                     usingProxy;
    /// <summary>
    /// When true, CheckForNewItems generates nothing, BackfillRandomItemsList keeps the "/Random/"
    /// specs unreplaced, and a realtime regrowth resets genericItems to the original names and
    /// drops the saved random rolls.
    /// </summary>
    public bool                     refreshRandomness;
    public bool                     randomGold;
    public StashType                m_StashType;
    public MaterialNeeded           m_MaterialNeeded;
    public int                      difficulty;
    public Transform                itemContainer;
    /// <summary>
    /// Each entry is split on '/': field 0 is a type or directory, field 1 a prefab name or
    /// "Random", and field 2 a material or "Default". For Random specs field 3 is an integer passed
    /// to the generator. A "*" in field 3 or 4 forces an enchantment, and "|" in field 3 makes
    /// field 4 the stack count.
    /// </summary>
    public List<string>             genericItems;
    /// <summary>
    /// Copied into genericItems when a stash with no saved record has no specs of its own.
    /// </summary>
    public List<string>             alwaysFilledSlots;
    public int                      randomIterator;
    /// <summary>
    /// CheckChestInventory treats this list as empty when it has no entries or when every entry
    /// compares equal to null, which is how Unity reports destroyed objects.
    /// </summary>
    public List<GameObject>         itemsInContainer;
    public Sprite                   halfFullSprite;
    public Sprite                   threeQuarterSprite;
    public Sprite                   fullSprite;
    public Sprite                   emptySprite;
    public Sprite                   closedSprite;
    public Sprite                   openNotEmptySprite;
    public GameObject               itemPrefab;
    public BoxCollider2D            boxCollider;
    /// <summary>
    /// Stash position shifted by the sprite pivot in Start; OnMouseDown measures the player's reach
    /// from this point rather than from the transform.
    /// </summary>
    public Vector3                  roundedPos;
    /// <summary>
    /// growthTimer floored to a quarter step; SetSprite compares it against 0.25, 0.5, 0.75 and 1
    /// to pick a growth sprite.
    /// </summary>
    public float                    stashRegen;
    public Animator                 anim;
    public TrapController           trapController;
    public int                      lockDifficulty;
    public GameObject               stashLight;
    public SystemTimer              myTimer;
    /// <summary>
    /// When set here or on stashBase, Awake stops right after recording the layer names, so no
    /// items are loaded or generated.
    /// </summary>
    public bool                     noAwakeUntilReady;
    private bool                    foundThisStash;
    /// <summary>
    /// Layers are swapped between emptyLayerName and filledLayerName only when the filled layer is
    /// "NightEffect"; see CheckChestInventory.
    /// </summary>
    public string                   emptyLayerName;
    public string                   filledLayerName;
    /// <summary>
    /// Indices into uiJoystickController.showKeys whose reference images CheckForControllerAssist
    /// shows or hides.
    /// </summary>
    public List<int>                helperIndexs = new List<int>();

    /// <summary>
    /// Reach is this value plus the player's telekinesis range clamped to telekinesisLimit; with a
    /// telekinesis range of 25, the reach is 1.65 + 20 = 21.65.
    /// </summary>
    public float                    rangeToReach        = 1.65f;
    public float                    rangeToSee          = 10f;
    public float                    telekinesisLimit    = 20f;
    /// <summary>
    /// Regrowth in SetSprite adds items only while myItems.Count is below this; drop stashes
    /// overwrite it with the chest item's holdAmount.
    /// </summary>
    public int                      maxItems            = 10;
    /// <summary>
    /// Filled by RegisterOriginalNames in Awake, which appends and does not replace, and then
    /// assigned to stashBase.originalItemNames.
    /// </summary>
    public List<string>             originalItemNames   = new List<string>();
    public StashBase                stashBase           = new StashBase();

    #region Sounds
    [Header("SOUNDS")]
    public List<AudioClip>          openSound           = new List<AudioClip>();
    public List<AudioClip>          closeSound          = new List<AudioClip>();
    #endregion

    public SecretController         secretLink          = new SecretController();
    public bool                     showInteraction     = true;

    /// <summary>
    /// Order matters: layers first, then the early return, then restore-or-create, then
    /// registration in a regrowth list. That last step can swap stashBase again, so the work after
    /// it (empty sprite, name copy, lock, visibility, ore tally) runs on whichever record finally
    /// won.
    /// </summary>
    public void Awake() {
        if (mySpriteRenderer) {
            // Captured before the early return so CheckChestInventory can still switch layers even
            // when loading is deferred.
            filledLayerName = LayerMask.LayerToName(mySpriteRenderer.gameObject.layer);
            emptyLayerName = "Default";
        }

        if (noAwakeUntilReady || stashBase.noAwakeUntilReady) {
            return;
        }

        stashBase.myItems.Clear();
        RegisterOriginalNames();
        sceneController = SceneController.sceneController;
        // This key identifies the saved record, so two stashes with the same object name in one
        // scene resolve to the same saved record.
        stashBase.stashName = gameObject.name + "/" + sceneController.sceneAbbrev;

        foundThisStash = false;
        // A match destroys any existing children of itemContainer and replaces the fresh stashBase
        // with the saved one, so the myItems cleared above is discarded and the saved list is used
        // instead.
        for (int i = 0; i < sceneController.thisScene.sceneStashes.Count; i++) {
            if (sceneController.thisScene.sceneStashes[i].stashName == stashBase.stashName) {
                foundThisStash = true;
                ClearExistingItems();
                stashBase = sceneController.thisScene.sceneStashes[i];

                // Generate brew differently from the rest of the stashes
                if (name.Contains("Brew")) {
                    // Saved item data is rebuilt as-is when present; a brew stash with no saved
                    // items regenerates from its specs.
                    if (stashBase.myItems.Count > 0) {
                        GenerateItems(stashBase);
                    } else {
                        GenerateStringItems();
                    }
                } else {
                    // Saved items beyond the current spec count are trimmed before the saved
                    // random rolls are written back into the "/Random/" specs. This way
                    // CheckForNewItems finds those specs already recorded and does not roll them
                    // again.
                    CheckForOverflowItems();

                    if (stashBase.randomItems == null) {
                        stashBase.randomItems = new List<string>();
                    }

                    BackfillRandomItemsList();

                    // Existing items are recorded only when the record is shorter than the spec
                    // list and the stash does not regenerate, so a stash that has been regrown
                    // keeps its current record.
                    if (stashBase.recordedItems.Count < genericItems.Count && !stashBase.regenerate) {
                        RegisterItems();
                    }

                    // Specs added to genericItems after the save was made show up here as new
                    // ItemBase data and are appended before instantiation.
                    stashBase.myItems.AddRange(CheckForNewItems());

                    // A stash saved as empty with no items gets no GameObjects, so
                    // itemsInContainer stays empty and CheckChestInventory can show it as empty.
                    if (!stashBase.empty || stashBase.myItems.Count > 0) {
                        GenerateItems(stashBase);
                    }
                }
                CheckChestInventory(stashBase);
            }
        }

        // First visit: drop stashes stay out of sceneStashes because CreateDropStash manages them,
        // and gold is rolled only when randomGold is set. GenerateStringItems builds and records
        // the items, and RegisterItems then skips the keys that are already recorded.
        if (!foundThisStash) {
            if (!dropStash) {
                sceneController.thisScene.sceneStashes.Add(stashBase);
            }

            if (genericItems.Count == 0) {
                genericItems.AddRange(alwaysFilledSlots);
            }

            if (randomGold) {
                GenerateRandomGold();
            }

            GenerateItems(null);
            GenerateStringItems();
            CheckChestInventory(stashBase);
            RegisterItems();
        }

        // Regrowing stashes are also tracked in a per-type scene list. If an entry with the same
        // name already exists there, stashBase switches to that entry, so both lists share one
        // record. Item stashes join only when they have no realtime regrow hours, because those
        // get a SystemTimer in Start instead.
        if (stashBase.regenerate && m_StashType.ToString() == "Ingredient") {
            bool foundAlready = false;
            if (sceneController.thisScene.plantStashes == null) {
                sceneController.thisScene.plantStashes = new List<StashBase>();
            }
            for (int i = 0; i < sceneController.thisScene.plantStashes.Count; i++) {
                if (sceneController.thisScene.plantStashes[i].stashName == stashBase.stashName) {
                    foundAlready = true;
                    stashBase = sceneController.thisScene.plantStashes[i];
                    break;
                }
            }
            if (!foundAlready) {
                sceneController.thisScene.plantStashes.Add(stashBase);
            }
        } else if (stashBase.regenerate && m_StashType.ToString() == "Ore") {
            bool foundAlready = false;
            if (sceneController.thisScene.oreStashes == null) {
                sceneController.thisScene.oreStashes = new List<StashBase>();
            }
            for (int i = 0; i < sceneController.thisScene.oreStashes.Count; i++) {
                if (sceneController.thisScene.oreStashes[i].stashName == stashBase.stashName) {
                    foundAlready = true;
                    stashBase = sceneController.thisScene.oreStashes[i];
                    break;
                }
            }
            if (!foundAlready) {
                sceneController.thisScene.oreStashes.Add(stashBase);
            }
        } else if (stashBase.regenerate && m_StashType.ToString() == "Item" && stashBase.hoursToRegrowRealtime == 0) {
            bool foundAlready = false;
            if (sceneController.thisScene.itemStashes == null) {
                sceneController.thisScene.itemStashes = new List<StashBase>();
            }
            for (int i = 0; i < sceneController.thisScene.itemStashes.Count; i++) {
                if (sceneController.thisScene.itemStashes[i].stashName == stashBase.stashName) {
                    foundAlready = true;
                    stashBase = sceneController.thisScene.itemStashes[i];
                    break;
                }
            }
            if (!foundAlready) {
                sceneController.thisScene.itemStashes.Add(stashBase);
            }
        }

        // Stops the animation and shows the empty sprite on the renderer, mask and shadow; anim
        // must be assigned for animated stashes, since it is not null-checked here.
        if (stashBase.animated && stashBase.empty) {
            anim.enabled = false;
            mySpriteRenderer.sprite = emptySprite;
            if (mySpriteMask != null) {
                mySpriteMask.sprite = emptySprite;
            }

            if (myShadowSpriteRenderer != null) {
                myShadowSpriteRenderer.sprite = emptySprite;
            }
        }

        // Copied after every possible swap of stashBase, so whichever record is kept carries the
        // current spec names and drop flag.
        stashBase.originalItemNames = originalItemNames;
        stashBase.dropStash = dropStash;

        // A lock difficulty of 0 in the inspector means the saved value is used instead.
        if (lockDifficulty == 0) {
            lockDifficulty = stashBase.lockDifficulty;
        }

        SetVisiblity();

        // oreRegistered guarantees each ore stash adds to oreFound once; the achievement's tally
        // is set to the running total rather than incremented.
        if (stashBase.found && !stashBase.oreRegistered && m_StashType.ToString() == "Ore") {
            stashBase.oreRegistered = true;
            Tracker.ST.gameVariables.myVariables.statTracker.oreFound++;

            AchievementBase ach = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_FIND_ALL_ORES");
            ach.tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.oreFound;
            ach.CheckTally();
        }
    }

    /// <summary>
    /// Runs after Awake; CreateDropStash also calls it directly, which is why it reads the player
    /// and sprites again.
    /// </summary>
    public void Start() {
        thePlayer = Tracker.ST.player;

        if (stashBase.open) {
            mySpriteRenderer.sprite = emptySprite;
            if (mySpriteMask != null) {
                mySpriteMask.sprite = emptySprite;
            }

            if (myShadowSpriteRenderer != null) {
                myShadowSpriteRenderer.sprite = emptySprite;
            }
        }

        roundedPos = gameObject.transform.position;
        if (mySpriteRenderer != null && mySpriteRenderer.sprite != null) {
            // Pivot is in pixels, and each pixel below 16 shifts the point up by 1/32: a pivot y
            // of 0 adds 0.5, and a pivot y of 16 adds nothing.
            roundedPos[1] += (16 - mySpriteRenderer.sprite.pivot.y) * 0.03125f;
        }
        // The world position is stored on the record so it is available from the saved StashBase.
        stashBase.myXLoc = transform.position.x;
        stashBase.myYLoc = transform.position.y;

        if (!dropStash) {
            // Only scene stashes join allStashControllers; drop stashes are created and reset
            // separately.
            SceneController.sceneController.allStashControllers.Add(this);
        }

        // Stashes that regrow in real time get their own SystemTimer UI instance, parented under
        // systemTimerHolder and pointing back to this controller.
        if (stashBase.hoursToRegrowRealtime != 0) {
            GameObject newTimer = Instantiate(Tracker.ST.uiController.systemTimerTemplate, Vector3.zero, Quaternion.identity);
            myTimer = newTimer.GetComponent<SystemTimer>();
            myTimer.stashController = this;
            newTimer.SetActive(true);
            newTimer.transform.SetParent(Tracker.ST.uiController.systemTimerHolder, false);
            newTimer.transform.localScale = Vector3.one * 1.2f;
        }
    }

    /// <summary>
    /// A chain of guards comes first, and any one of them ends the click. After that the player is
    /// turned toward the stash, reach is checked, and the stash either opens or, when locked, the
    /// disarm dialog is shown.
    /// </summary>
    public void OnMouseDown() {
        if (Tracker.ST.uiJoystickController.dropDownOpen) {
            return;
        }

        if (Tracker.ST.mapController.inMap) {
            return;
        }

        if (stashBase.buried || stashBase.hidden) {
            return;
        }

        // Right after a scene loads, clicks on scene stashes are ignored; drop stashes are exempt.
        if (SceneController.sceneController.withinFirstHalfSecond && !dropStash) {
            return;
        }

        if (Tracker.ST.uiController.inputScroll.gameObject.activeSelf) {
            return;
        }

        Tracker.ST.playerController.CheckFlip(transform.position.x, Tracker.ST.player.transform.position.x);

        if (!dropStash) {
            if (sceneController.clickingDeactivated || sceneController.disableAllClicking) {
                return;
            }

            if (!usingProxy && Tracker.ST.uiController.IsPointerOverUIObject()) {
                return;
            }
        }

        // Example: with a telekinesis range of 5, a stash more than 1.65 + 5 = 6.65 units from the
        // player ignores the click; drop stashes skip this test.
        if (!dropStash && Vector2.Distance(Tracker.ST.player.transform.position, roundedPos) > rangeToReach + Mathf.Clamp(Tracker.ST.spellDetails.telekinesisRange, 0, telekinesisLimit)) {
            return;
        }

        if (!stashBase.locked) {
            // Hands the record, this object and the live item objects to the stash UI.
            Tracker.ST.uiController.OpenStash(stashBase, gameObject, itemsInContainer);
            Tracker.ST.gameVariables.tutorialObject = gameObject;

            if (secretLink && !secretLink.thisSecret.found) {
                secretLink.SecretFound();
            }

            if (openSound.Count > 0) {
                // Random.Range with int bounds excludes the upper bound, so the index stays within
                // the list of open sounds.
                int randomSoundIndex = Random.Range(0, openSound.Count);
                AudioClip meow = openSound[randomSoundIndex];
                float volume = 0.50f;
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(meow, volume * Tracker.ST.settingsController.masterSoundVolume);
            }

            // found is set before the ore check, so that check depends only on oreRegistered and
            // the stash type.
            stashBase.found = true;
            if (stashBase.found && !stashBase.oreRegistered && m_StashType.ToString() == "Ore") {
                stashBase.oreRegistered = true;
                Tracker.ST.gameVariables.myVariables.statTracker.oreFound++;

                AchievementBase ach = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_FIND_ALL_ORES");
                ach.tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.oreFound;
                ach.CheckTally();
            }
            CheckChestInventory(stashBase);
        } else {
            // A locked stash is ignored while another stash window is open; otherwise the disarm
            // dialog is reset and bound to this stash with the "Locked" state.
            if (Tracker.ST.uiController.currentStash != null) {
                return;
            }

            Tracker.ST.uiController.disarmController.ResetControllers();

            Tracker.ST.uiController.disarmController.stashController = this;
            Tracker.ST.uiController.disarmController.gameObject.SetActive(true);
            Tracker.ST.uiController.disarmController.SetButtonStates("Locked", stashBase.locked, false, false, false);
            // Pauses the game while the disarm dialog is open; this method does not set the time
            // scale back.
            Time.timeScale = 0;
            Tracker.ST.partyController.SetDisarmButtons();
        }
    }

    /// <summary>
    /// Acts only on stashes that are closed, or open with stayOpen set, and not empty. It queues a
    /// walk to the stash instead of opening it.
    /// </summary>
    public void OnMouseUp() {
        if (Tracker.ST.uiController.aMenuIsOpen) {
            return;
        }

        if (SceneController.sceneController.disableAllClicking || SceneController.sceneController.clickingDeactivated) {
            return;
        }

        if (stashBase.buried || stashBase.hidden) {
            return;
        }

        if (Tracker.ST.uiController.inputScroll.gameObject.activeSelf) {
            return;
        }

        if ((stashBase.open && !stashBase.stayOpen) || stashBase.empty) {
            return;
        }

        // Set before the move starts; the player controller reads this value.
        Tracker.ST.playerController.upClickDamper = 2;

        // The walk is started only when GF reports the area around the stash as valid; the old
        // path is cleared so GoToLocation plans from scratch.
        if (GF.GetSurroundingValidity(transform.position)) {
            Tracker.ST.playerController.clickPointFloat = transform.position;
            Tracker.ST.playerController.moveToStash = true;
            Tracker.ST.playerController.moveToThisStash = this;
            Tracker.ST.playerController.movementList.Clear();
            Tracker.ST.playerController.GoToLocation(true);
        }
        usingProxy = false;
    }

    /// <summary>
    /// Instantiates a GameObject for every entry of stashBase.myItems, using the prefab at
    /// "Prefabs/Items/{type}/{prefabName}". The argument is only compared with null to choose how
    /// saved data and fresh prefab data are merged; the items themselves always come from
    /// stashBase.
    /// </summary>
    public void GenerateItems(StashBase stashToGenerate) {
        for (int i = 0; i < stashBase.myItems.Count; i++) {
            if (stashBase.myItems.Count > 1 && stashBase.myItems[0] == stashBase.myItems[1]) {
                print("WTF!");
            }

            itemPrefab = Resources.Load("Prefabs/Items/" + stashBase.myItems[i].m_ItemType.ToString() + "/" + stashBase.myItems[i].prefabName) as GameObject;
            // A missing prefab returns from the whole method, so later entries in myItems get no
            // GameObject either.
            if (itemPrefab == null) {
                return;
            }
            GameObject newItem = Instantiate(itemPrefab, transform.position, Quaternion.identity);
            // Taken from the prefab rather than the instance, so bookOrNote is copied from the
            // prefab even when the instance adopts saved data below.
            ItemBase itemBook = itemPrefab.GetComponent<ItemHolder>().itemBase;
            newItem.SetActive(false);
            newItem.transform.parent = itemContainer;
            newItem.name = stashBase.myItems[i].prefabName;

            // For a restored stash, the fresh prefab data wins only when both the prefab and the
            // saved entry are marked generateFromScratch. The saved stack count is kept, and the
            // list entry is replaced by the instance's ItemBase. In every other case the instance
            // takes over the saved ItemBase.
            if (stashToGenerate != null) {
                //If the item in the list is supposed to be generated from scratch, overwrite the items in the dropItemList with new items
                if (newItem.GetComponent<ItemHolder>().itemBase.generateFromScratch && stashBase.myItems[i].generateFromScratch) {
                    int stackCount = stashBase.myItems[i].numberInStack;
                    ItemHolder ih = new ItemHolder();
                    stashBase.myItems[i] = newItem.GetComponent<ItemHolder>().itemBase;
                    ih.itemBase = stashBase.myItems[i];
                    stashBase.myItems[i].numberInStack = stackCount;
                } else {
                    newItem.GetComponent<ItemHolder>().itemBase = stashBase.myItems[i];
                }
                itemsInContainer.Add(newItem);
            } else {
                // Without a restored stash, a saved entry marked generateFromScratch is replaced
                // by the instance's data, and here the stack count is not carried over.
                if (!stashBase.myItems[i].generateFromScratch)
                {
                    newItem.GetComponent<ItemHolder>().itemBase = stashBase.myItems[i];
                } else {
                    stashBase.myItems[i] = newItem.GetComponent<ItemHolder>().itemBase;
                }
                itemsInContainer.Add(newItem);

            }

            // Shared post-processing: ring and necklace extras are chosen by a case-sensitive
            // substring of the object name, chest contents by item type, and material adjustments
            // run once per ItemBase before the value is recalculated.
            ItemBase thisItemBase = newItem.GetComponent<ItemHolder>().itemBase;
            thisItemBase.bookOrNote = itemBook.bookOrNote;

            if (newItem.name.Contains("ring")) {
                GF.CheckForRingThings(newItem, thisItemBase);
            }

            if (newItem.name.Contains("necklace")) {
                GF.CheckForNecklaceThings(newItem, thisItemBase);
            }

            if (thisItemBase.m_ItemType.ToString() == "Chest") {
                GF.CheckForStashThings(newItem, thisItemBase);
            }

            if (!thisItemBase.madeAdjustments) {
                thisItemBase.MakeMaterialAdjustments();
            }
            thisItemBase.CalculateValue();
        }
    }

    /// <summary>
    /// Same instantiation and post-processing as GenerateItems, but for one item, and myItems is
    /// not touched. When the fresh prefab data wins, only the local parameter is reassigned, so the
    /// caller's ItemBase is left unchanged.
    /// </summary>
    public void GenerateSingleItem(ItemBase itemToGenerate) {
        itemPrefab = Resources.Load("Prefabs/Items/" + itemToGenerate.m_ItemType.ToString() + "/" + itemToGenerate.prefabName) as GameObject;
        if (itemPrefab == null) {
            return;
        }
        GameObject newItem = Instantiate(itemPrefab, transform.position, Quaternion.identity);

        newItem.SetActive(false);
        newItem.transform.parent = itemContainer;
        newItem.name = itemToGenerate.prefabName;

        //If the item in the list is supposed to be generated from scratch, overwrite the items in the dropItemList with new items
        if (newItem.GetComponent<ItemHolder>().itemBase.generateFromScratch && itemToGenerate.generateFromScratch) {
            ItemHolder ih = new ItemHolder();
            itemToGenerate = newItem.GetComponent<ItemHolder>().itemBase;
            ih.itemBase = itemToGenerate;
        } else {
            newItem.GetComponent<ItemHolder>().itemBase = itemToGenerate;
        }
        itemsInContainer.Add(newItem);

        ItemBase thisItemBase = newItem.GetComponent<ItemHolder>().itemBase;
        if (newItem.name.Contains("ring")) {
            GF.CheckForRingThings(newItem, thisItemBase);
        }

        if (newItem.name.Contains("necklace")) {
            GF.CheckForNecklaceThings(newItem, thisItemBase);
        }

        if (thisItemBase.m_ItemType.ToString() == "Chest") {
            GF.CheckForStashThings(newItem, thisItemBase);
        }

        if (!thisItemBase.madeAdjustments) {
            thisItemBase.MakeMaterialAdjustments();
        }
        thisItemBase.CalculateValue();
    }

    /// <summary>
    /// Builds one GameObject per spec in genericItems, appends its ItemBase to myItems and records
    /// it. Random specs are rolled by GF.GenerateItem; plain specs load
    /// "Prefabs/Items/{field0}/{field1}". Each call appends items for the whole list, even if some
    /// already exist.
    /// </summary>
    public void GenerateStringItems() {
        List<string> stashControllerList = new List<string>();
        for (int i = 0; i < genericItems.Count; i++) {
            string[] thisString = genericItems[i].Split('/');
            // A spec needs at least two fields, and a Random spec needs a numeric field 3, or the
            // indexing and int.Parse below throw.
            string prefabNameForCheck = thisString[0] + "/" + thisString[1];

            GameObject randomGenerateAttribute = null;
            List<string> ignoredTypes = new List<string>();
            // A numeric field 0 is used directly as the directory index, and drop stashes exclude
            // Chest and SpellBook results. A named field 0 matches every directory whose only
            // entry equals that name, and each match rolls again, so the last match wins.
            if (thisString[1] == "Random") // Actually random!
            {
                int result;
                if (int.TryParse(thisString[0], out result)) {
                    if (dropStash) {
                        ignoredTypes.Add("Chest");
                        ignoredTypes.Add("SpellBook");
                    }
                    randomGenerateAttribute = GF.GenerateItem(int.Parse(thisString[3]), int.Parse(thisString[0]), "", ignoredTypes);
                } else {
                    for (int i2 = 0; i2 < Tracker.ST.gameVariables.listOfDirectories.Count; i2++) {
                        if (Tracker.ST.gameVariables.listOfDirectories[i2].itemDirectory.Count == 1 && Tracker.ST.gameVariables.listOfDirectories[i2].itemDirectory[0] == thisString[0]) {
                            randomGenerateAttribute = GF.GenerateItem(int.Parse(thisString[3]), i2, "", stashControllerList);
                        }
                    }
                }
            }

            GameObject newItem;

            // If no roll was made or the roll returned null, the spec is loaded as a plain prefab
            // path. A missing prefab then returns and skips every remaining spec.
            if (randomGenerateAttribute != null) {
                newItem = randomGenerateAttribute;
            } else {
                itemPrefab = Resources.Load("Prefabs/Items/" + prefabNameForCheck) as GameObject;
                if (itemPrefab == null) {
                    return;
                }
                newItem = Instantiate(itemPrefab, transform.position, Quaternion.identity);

                newItem.SetActive(false);

                // Plain items are named after field 1; rolled items keep the name GF gave them.
                newItem.name = thisString[1];
            }
            newItem.transform.parent = itemContainer;
            ItemBase thisItemBase = newItem.GetComponent<ItemHolder>().itemBase;

            itemsInContainer.Add(newItem);

            //Attach the items material, if there is one.
            if (thisString.Length > 2 && thisString[2] != "Default") {
                // Clearing generateFromScratch makes GenerateItems keep this chosen material when
                // the stash is restored, instead of taking the prefab's.
                thisItemBase.generateFromScratch = false;
                // "RandomMetal" changes only Iron items, to one of randomMetals[0] to
                // randomMetals[2]; other items have their own material applied again.
                if (thisString[2] == "RandomMetal") {
                    if (thisItemBase.m_MaterialType.ToString() == "Iron") {
                        thisItemBase.SetMaterialType(Tracker.ST.gameVariables.randomMetals[Random.Range(0, 3)]);
                    } else {
                        thisItemBase.SetMaterialType(thisItemBase.m_MaterialType.ToString());
                    }
                } else {
                    thisItemBase.SetMaterialType(thisString[2]);
                }
            }
            // Iron armor may be upgraded here even after an explicit material was set.
            ResetArmorMaterial(thisItemBase);

            if ((thisString.Length > 4 && thisString[4] == "*") || (thisString.Length > 3 && thisString[3] == "*")) {
                thisItemBase.forcedEnchant = true;
                thisItemBase.generateFromScratch = false;
                ItemAttributeModifier am = GF.FindEnchantedAttributeModifier(thisItemBase);
                am.ApplyBonuses(thisItemBase, Tracker.ST.gameVariables.itemAttributes, SceneController.sceneController.sceneLevel);
            }

            // Example: "Type/name/Default/|/3" sets the stack to 3; field 4 must be an integer.
            if (thisString.Length > 3 && thisString[3] == "|") {
                thisItemBase.numberInStack = int.Parse(thisString[4]);
            }

            stashBase.myItems.Add(thisItemBase);

            //Add more properties if it is a ring or necklace
            if (newItem.name.Contains("ring")) {
                GF.CheckForRingThings(newItem, thisItemBase);
            }

            if (newItem.name.Contains("necklace")) {
                GF.CheckForNecklaceThings(newItem, thisItemBase);
            }

            if (thisItemBase.m_ItemType.ToString() == "Chest") {
                GF.CheckForStashThings(newItem, thisItemBase);
            }

            if (!thisItemBase.madeAdjustments) {
                thisItemBase.MakeMaterialAdjustments();
            }
            thisItemBase.CalculateValue();

            RegisterSingleItem(thisItemBase);
        }
    }

    /// <summary>
    /// Only the argument's goldCoins is read; everything else comes from stashBase. The sprite
    /// blocks run in sequence and later ones override earlier ones: closed, then open with items,
    /// then empty, then the growth sprite for regrowing stashes. The light follows the final
    /// sprite.
    /// </summary>
    public void CheckChestInventory(StashBase thisStash) {
        // Buried stashes keep whatever sprite and collider they already have.
        if (stashBase.buried) {
            return;
        }

        if (!dropStash && mySpriteRenderer == null) {
            mySpriteRenderer = GetComponent<SpriteRenderer>();
        }

        bool noActiveItems = true;
        for (int i = 0; i < itemsInContainer.Count; i++) {
            if (itemsInContainer[i] != null) {
                noActiveItems = false;
            }
        }

        // A stash counts as emptied only when changeOnEmpty is set and no gold is left. It then
        // shows the empty sprite, loses its collider and highlight, and is marked empty.
        if (itemsInContainer.Count == 0 || noActiveItems) {
            if (changeOnEmpty) {
                if (thisStash.goldCoins <= 0) {
                    if (!dropStash) {
                        mySpriteRenderer.sprite = emptySprite;
                    }
                    if (mySpriteMask != null) {
                        mySpriteMask.sprite = emptySprite;
                    }
                    if (myShadowSpriteRenderer != null) {
                        myShadowSpriteRenderer.sprite = emptySprite;
                    }
                    BoxCollider2D myBoxColl = gameObject.GetComponent<BoxCollider2D>();
                    if (myBoxColl != null) {
                        myBoxColl.enabled = false;
                    }

                    if (highlighter != null) {
                        highlighter.SetActive(false);
                    }

                    stashBase.empty = true;

                    if (anim != null) {
                        anim.enabled = false;
                    }
                }
            }
        }

        // Closed Chest Sprite
        if (!stashBase.open) {
            if (!dropStash) {
                mySpriteRenderer.sprite = closedSprite;
            }
        }

        if (stashBase.hasBeenOpened) {
            if (secretLink && !secretLink.thisSecret.found) {
                secretLink.SecretFound();
            }
        }

        // Open and has item Chest Sprite
        if (stashBase.open || (stashBase.stayOpen && stashBase.hasBeenOpened)) {
            if (itemsInContainer.Count > 0) {
                if (!dropStash) {
                    mySpriteRenderer.sprite = openNotEmptySprite;
                }
            }
        }

        // Open and no items Chest Sprite
        if ((stashBase.stayOpen && stashBase.hasBeenOpened) || stashBase.empty) {
            if (!dropStash) {
                mySpriteRenderer.sprite = emptySprite;
            }

            if (mySpriteMask != null) {
                mySpriteMask.sprite = emptySprite;
            }

            if (myShadowSpriteRenderer != null) {
                myShadowSpriteRenderer.sprite = emptySprite;
            }
        }

        if (stashBase.regenerate) {
            SetSprite(true);
        }

        // The third child is hidden when the stash is hidden, or empty with noShadowOnEmpty set;
        // SetVisiblity is where it is turned back on.
        if (transform.childCount > 2) {
            if ((stashBase.empty && noShadowOnEmpty) || stashBase.hidden) {
                transform.GetChild(2).gameObject.SetActive(false);
            }
        }

        // The light is on only while the three-quarter or full sprite is showing.
        if (stashLight != null) {
            stashLight.SetActive(mySpriteRenderer.sprite == threeQuarterSprite || mySpriteRenderer.sprite == fullSprite);
        }

        // Only stashes whose renderer starts on "NightEffect" move to "Default" when empty and
        // move back when filled.
        if (filledLayerName == "NightEffect") {
            if (stashBase.empty) {
                mySpriteRenderer.gameObject.layer = LayerMask.NameToLayer(emptyLayerName);
            } else {
                mySpriteRenderer.gameObject.layer = LayerMask.NameToLayer(filledLayerName);
            }
        }
    }

    //Record all items
    public void RegisterItems() {
        // Adds a key for each item not already recorded, and mirrors the key into
        // dropChestGenericItems for drop stashes and into randomItems for rolled items.
        for (int i = 0; i < stashBase.myItems.Count; i++) {
            string materialName = stashBase.myItems[i].m_MaterialType.ToString();
            string enchantedString = "";
            if (stashBase.myItems[i].forcedEnchant) {
                enchantedString = "/*";
            }

            string recordName = stashBase.myItems[i].m_ItemType.ToString() + "/" + stashBase.myItems[i].prefabName + "/" + materialName;
            // An enchanted item may be recorded with or without its "/*" suffix (a random roll is
            // recorded without it), so either form counts as recorded.
            if (!stashBase.recordedItems.Contains(recordName) && !stashBase.recordedItems.Contains(recordName + enchantedString)) {
                stashBase.recordedItems.Add(stashBase.myItems[i].m_ItemType.ToString() + "/" + stashBase.myItems[i].prefabName + "/" + materialName + enchantedString);

                if (dropStash) {
                    stashBase.dropChestGenericItems.Add(stashBase.myItems[i].m_ItemType.ToString() + "/" + stashBase.myItems[i].prefabName + "/" + materialName + enchantedString);
                }

                if (stashBase.myItems[i].randomlyGenerated) {
                    stashBase.randomItems.Add(stashBase.myItems[i].m_ItemType.ToString() + "/" + stashBase.myItems[i].prefabName + "/" + materialName + enchantedString);
                }
            }
        }
    }

    //Record one item
    public void RegisterSingleItem(ItemBase singleItem) {
        string materialName = singleItem.m_MaterialType.ToString();

        string enchantedString = "";
        if (singleItem.forcedEnchant) {
            enchantedString = "/*";
        }

        stashBase.recordedItems.Add(singleItem.m_ItemType.ToString() + "/" + singleItem.prefabName + "/" + materialName + enchantedString);
        if (dropStash) {
            stashBase.dropChestGenericItems.Add(singleItem.m_ItemType.ToString() + "/" + singleItem.prefabName + "/" + materialName + enchantedString);
        }
        if (singleItem.randomlyGenerated) {
            stashBase.randomItems.Add(singleItem.m_ItemType.ToString() + "/" + singleItem.prefabName + "/" + materialName + enchantedString);
        }
    }

    public void UnregisterItem(ItemBase unregisterThis) {
        string checker = unregisterThis.m_ItemType.ToString() + "/" + unregisterThis.prefabName + "/" + unregisterThis.m_MaterialType.ToString();
        int recordedIndex = 999;
        int dropChestGenericIndex = 999;
        int randomIndex = 999;
        int originalNameIndex = 999;
        int myItemIndex = 999;

        for (int i = 0; i < stashBase.recordedItems.Count; i++) {
            if (stashBase.recordedItems[i].Contains(checker)) {
                recordedIndex = i;
            }
        }
        for (int i = 0; i < stashBase.dropChestGenericItems.Count; i++) {
            if (stashBase.dropChestGenericItems[i].Contains(checker)) {
                dropChestGenericIndex = i;
            }
        }
        for (int i = 0; i < stashBase.randomItems.Count; i++) {
            if (stashBase.randomItems[i].Contains(checker)) {
                randomIndex = i;
            }
        }
        for (int i = 0; i < stashBase.originalItemNames.Count; i++) {
            if (stashBase.originalItemNames[i].Contains(checker)) {
                originalNameIndex = i;
            }
        }
        for (int i = 0; i < stashBase.myItems.Count; i++) {
            if (stashBase.myItems[i].prefabName == unregisterThis.prefabName) {
                myItemIndex = i;
            }
        }

        if (recordedIndex < 999) {
            stashBase.recordedItems.RemoveAt(recordedIndex);
        }
        if (dropChestGenericIndex < 999) {
            stashBase.dropChestGenericItems.RemoveAt(dropChestGenericIndex);
        }
        if (randomIndex < 999) {
            stashBase.randomItems.RemoveAt(randomIndex);
        }
        if (originalNameIndex < 999) {
            stashBase.originalItemNames.RemoveAt(originalNameIndex);
        }
        if (myItemIndex < 999) {
            stashBase.myItems.RemoveAt(myItemIndex);
        }

    }

    /// <summary>
    /// Returns ItemBase data, with no GameObjects, for each spec whose exact text is not yet in
    /// recordedItems, and records it as it goes. It returns an empty list whenever
    /// refreshRandomness is set. The caller appends the result to myItems before instantiating.
    /// </summary>
    public List<ItemBase> CheckForNewItems() {
        List<ItemBase> finalItems = new List<ItemBase>();

        for (int i = 0; i < genericItems.Count; i++) {
            string[] thisString = genericItems[i].Split('/');
            string prefabNameForCheck = thisString[0] + "/" + thisString[1];
            if (!stashBase.recordedItems.Contains(genericItems[i]) && !refreshRandomness) {//New item recorded
                ItemBase newItemBase = new ItemBase();

                if (thisString[1] == "Random") {
                    int result;
                    if (int.TryParse(thisString[0], out result)) {
                        // Rolls item data the same way GenerateStringItems rolls objects; the key
                        // of the rolled item, not the spec, goes into randomItems and
                        // recordedItems.
                        newItemBase = GF.GenerateItemBase(int.Parse(thisString[3]), int.Parse(thisString[0]));
                    } else {
                        for (int i2 = 0; i2 < Tracker.ST.gameVariables.listOfDirectories.Count; i2++) {
                            if (Tracker.ST.gameVariables.listOfDirectories[i2].itemDirectory.Count == 1 && Tracker.ST.gameVariables.listOfDirectories[i2].itemDirectory[0] == thisString[0]) {
                                newItemBase = GF.GenerateItemBase(int.Parse(thisString[3]), i2);
                            }
                        }
                    }


                    newItemBase.randomlyGenerated = true;

                    // Attach the items material, if there is one.
                    if (thisString.Length > 2 && thisString[2] != "Default") {
                        newItemBase.generateFromScratch = false;
                        newItemBase.SetMaterialType(thisString[2]);
                    }
                    ResetArmorMaterial(newItemBase);

                    stashBase.randomItems.Add(newItemBase.m_ItemType.ToString() + "/" + newItemBase.prefabName + "/" + newItemBase.m_MaterialType.ToString());
                    stashBase.recordedItems.Add(newItemBase.m_ItemType.ToString() + "/" + newItemBase.prefabName + "/" + newItemBase.m_MaterialType.ToString());
                } else {
                    itemPrefab = Resources.Load("Prefabs/Items/" + prefabNameForCheck) as GameObject;
                    if (itemPrefab == null) {
                        print("Could not find: " + prefabNameForCheck);
                        // A missing prefab stops the scan of the remaining specs, and the items
                        // built so far are still returned.
                        break;
                    }
                    // A throwaway instance is created only to read the prefab's ItemBase, and is
                    // then destroyed.
                    GameObject checkItem = Instantiate(itemPrefab, Vector3.zero, Quaternion.identity);
                    checkItem.SetActive(false);
                    newItemBase = checkItem.GetComponent<ItemHolder>().itemBase;
                    Destroy(checkItem);

                    string checkerForEnchantment = "";
                    if (thisString.Length > 3 && thisString[3] == "*") {
                        checkerForEnchantment = "/*";
                    }

                    // Do not recreate item generation if it exsits in the save data
                    if (stashBase.recordedItems.Contains(thisString[0] + "/" + thisString[1] + "/" + newItemBase.m_MaterialType.ToString() + checkerForEnchantment)) {
                        continue;
                    }

                    // Attach the items material, if there is one.
                    if (thisString.Length > 2 && thisString[2] != "Default") {
                        newItemBase.generateFromScratch = false;
                        newItemBase.SetMaterialType(thisString[2]);
                    }

                    //Try and attach it to the stash record
                    stashBase.recordedItems.Add(genericItems[i]);
                }

                //Apply spefic enchanted attribute if there is one
                if ((thisString.Length > 4 && thisString[4] == "*") || (thisString.Length > 3 && thisString[3] == "*")) {
                    newItemBase.forcedEnchant = true;
                    newItemBase.generateFromScratch = false;
                    ItemAttributeModifier am = GF.FindEnchantedAttributeModifier(newItemBase);
                    am.ApplyBonuses(newItemBase, Tracker.ST.gameVariables.itemAttributes, SceneController.sceneController.sceneLevel);
                }

                finalItems.Add(newItemBase);
                // Any new item marks the stash as not empty, so Awake will instantiate it.
                stashBase.empty = false;

                //Add more properties if it is a ring or necklace
                if (newItemBase.m_ItemType.ToString() == "Ring") {
                    GF.CheckForRingThings(null, newItemBase);
                }

                if (newItemBase.m_ItemType.ToString() == "Necklace") {
                    GF.CheckForNecklaceThings(null, newItemBase);
                }

                if (newItemBase.m_ItemType.ToString() == "Chest") {
                    GF.CheckForStashThings(null, newItemBase);
                }

                if (!newItemBase.madeAdjustments) {
                    newItemBase.MakeMaterialAdjustments();
                }
                newItemBase.CalculateValue();
            }
        }
        return finalItems;
    }

    public void ReconcileRecordedItems() {
        // Remove any items that have previously been removed from the world
        for (int i = stashBase.myItems.Count - 1; i > -1; i--) {
            if (stashBase.itemsTaken.Contains(stashBase.myItems[i].m_ItemType.ToString() + "/" + stashBase.myItems[i].prefabName + "/" + stashBase.myItems[i].m_MaterialType.ToString())) {
                stashBase.myItems.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Unity calls this when a renderer on this object becomes visible to a camera. The stash joins
    /// the nearby lists once, and its growth sprite is refreshed, which can also trigger regrowth.
    /// </summary>
    public void OnBecameVisible() {
        if (!sceneController.nearbyStashes.Contains(gameObject)) {
            sceneController.nearbyStashes.Add(gameObject);
        }

        if (!sceneController.nearbyStashController.Contains(this)) {
            sceneController.nearbyStashController.Add(this);
        }

        enabled = true;
        SetSprite(true);
    }

    /// <summary>
    /// The reverse of OnBecameVisible: the stash leaves both nearby lists and the component is
    /// disabled.
    /// </summary>
    public void OnBecameInvisible() {
        sceneController.nearbyStashes.Remove(gameObject);
        sceneController.nearbyStashController.Remove(this);
        enabled = false;
    }

    /// <summary>
    /// Only regrowing stashes are affected. The growth sprite comes from the game-time and realtime
    /// timers, and when a timer reaches 1 and the conditions allow, the items are regenerated.
    /// </summary>
    public void SetSprite(bool checkForVisibility) {
        if (!stashBase.regenerate) {
            return;
        }

        // Examples: 0.6 becomes floor(2.4) / 4 = 0.5, 0.99 becomes 0.75, and 1.2 becomes 1.0.
        stashRegen = Mathf.Floor(stashBase.growthTimer * 4) / 4;
        float stashRegenRealTime = Mathf.Floor(stashBase.growthTimerRealtime * 4) / 4;

        //Set the sprite for different states of growth
        if (stashRegen <= 0.25f || stashRegenRealTime == 0.25f) {
            if (!dropStash) {
                mySpriteRenderer.sprite = emptySprite;
            }
            if (mySpriteMask != null) {
                mySpriteMask.sprite = emptySprite;
            }

            if (myShadowSpriteRenderer != null) {
                myShadowSpriteRenderer.sprite = emptySprite;
            }
        }

        if (stashRegen == 0.5f || stashRegenRealTime == 0.50f) {
            if (!dropStash) {
                mySpriteRenderer.sprite = halfFullSprite;
            }
        }

        if (stashRegen == 0.75f || stashRegenRealTime == 0.75f) {
            if (!dropStash) {
                mySpriteRenderer.sprite = threeQuarterSprite;
            }
        }

        // Full growth applies when the game-time step is exactly 1, or when the realtime step is
        // at least 1 or items remain, provided no stash window is open. Stashes without
        // regenIfVisible regrow only during the first half second after load.
        if (stashRegen == 1 || ((stashRegenRealTime >= 1 || stashBase.myItems.Count > 0) && !Tracker.ST.uiController.stashIsOpen)) {
            if (stashBase.regenIfVisible || (!stashBase.regenIfVisible && SceneController.sceneController.withinFirstHalfSecond)) {
                if (!dropStash) {
                    mySpriteRenderer.sprite = fullSprite;
                }

                // Items regrow only from a full timer, and only while the stash is empty or under
                // maxItems. GenerateStringItems appends the whole spec list, so with maxItems 10,
                // 4 specs and 8 items the stash ends with 12.
                if (stashBase.empty || stashBase.myItems.Count < maxItems) {
                    if (stashRegen == 1 || stashRegenRealTime >= 1) {
                        GenerateStringItems();
                        stashBase.empty = false;
                        boxCollider.enabled = true;
                        if (stashRegenRealTime >= 1 && refreshRandomness) {
                            // genericItems now refers to the same list object as
                            // stashBase.originalItemNames, so later edits to either list show in
                            // both.
                            genericItems = stashBase.originalItemNames;
                            stashBase.randomItems.Clear();
                        }
                    }
                }
            }
        }

        // An open stash that still holds item objects overrides the growth sprite with the
        // open-with-items sprite.
        if ((stashBase.open && !stashBase.empty) || (stashBase.stayOpen && stashBase.hasBeenOpened)) {
            if (itemsInContainer.Count > 0) {
                if (!dropStash) {
                    mySpriteRenderer.sprite = openNotEmptySprite;
                }
            }
        }

        if (stashLight != null) {
            stashLight.SetActive(mySpriteRenderer.sprite == threeQuarterSprite || mySpriteRenderer.sprite == fullSprite);
        }
    }

    /// <summary>
    /// Writes each saved random roll over the first spec in genericItems that still contains
    /// "/Random/". Example: specs ["3/Random/Default/5", "Type/name/Iron"] with randomItems
    /// ["Armor/helm/Iron"] become ["Armor/helm/Iron", "Type/name/Iron"]. A spec needs a field after
    /// "Random" to match.
    /// </summary>
    public void BackfillRandomItemsList() {
        //since the random item list was not there, and no items were spawned at all, loop and override all random items until a number in randomItems list and genericlist are the same,
        //if possible
        for (int i = 0; i < stashBase.randomItems.Count; i++) {
            for (int i2 = 0; i2 < genericItems.Count; i2++) {
                if (genericItems[i2].Contains("/Random/")) {
                    // With refreshRandomness set, the Random specs are left unchanged so they are
                    // rolled again.
                    if (refreshRandomness) {
                        break;
                    }
                    genericItems[i2] = stashBase.randomItems[i];
                    break;
                }
            }
        }
    }

    public void ClearExistingItems() {
        // DestroyImmediate removes the objects at once rather than at the end of the frame, before
        // Awake instantiates the restored items.
        foreach (Transform child in itemContainer) {
            DestroyImmediate(child.gameObject);
        }
    }

    public bool TestVisibility() {
        bool isVisible = false;
        // Viewport coordinates run from 0 to 1 across the screen, so the ±1.5 bounds also accept
        // points up to a screen and a half beyond each edge; for example, x = 1.4 counts as
        // visible.
        Vector3 viewPos = Tracker.ST.cameraController.thisCamera.WorldToViewportPoint(transform.position);
        if (viewPos[0] < 1.5 && viewPos[0] > -1.5 && viewPos[1] < 1.5 && viewPos[1] > -1.5) {
            isVisible = true;
        }

        // Until the scene has finished loading, every stash counts as visible.
        if (!SceneController.sceneController.finishedLoading) {
            isVisible = true;
        }

        return isVisible;
    }

    /// <summary>
    /// Finds myItems entries that compare equal with ==, meaning entries shared between slots, and
    /// replaces them with fresh copies from their prefabs. Each entry in a duplicate group is
    /// collected, not only the extras. Example: [A, B, A] becomes [B, A1, A2], where A1 and A2 are
    /// new prefab copies appended at the end.
    /// </summary>
    public void DifferentiateDuplicateItems() {

        List<ItemBase> extras = new List<ItemBase>();
        List<int> toRemove = new List<int>();
        //Collect all the items that have a duplicate
        for (int i = stashBase.myItems.Count; i > 0; i--) {
            for (int i2 = stashBase.myItems.Count; i2 > 0; i2--) {
                if (i - 1 != i2 - 1) {
                    if (stashBase.myItems[i - 1] == stashBase.myItems[i2 - 1]) {
                        if (!toRemove.Contains(i - 1)) {
                            toRemove.Add(i - 1);
                        }
                    }
                }
            }
        }

        //Remove them, saving the references
        toRemove.Sort();
        // Indices are removed from highest to lowest so earlier removals do not shift the later
        // ones.
        toRemove.Reverse();
        for (int i = 0; i < toRemove.Count; i++) {
            extras.Add(stashBase.myItems[toRemove[i]]);
            stashBase.myItems.RemoveAt(toRemove[i]);
        }

        //Actually create a new item to avoid dupes
        for (int i = 0; i < extras.Count; i++) {
            ItemBase newItemBase = new ItemBase();

            itemPrefab = Resources.Load("Prefabs/Items/" + extras[i].m_ItemType.ToString() + "/" + extras[i].prefabName) as GameObject;

            GameObject checkItem = Instantiate(itemPrefab, Vector3.zero, Quaternion.identity);
            checkItem.SetActive(false);
            newItemBase = checkItem.GetComponent<ItemHolder>().itemBase;
            Destroy(checkItem);

            stashBase.myItems.Add(newItemBase);
        }
    }

    /// <summary>
    /// Picks numberOfItems specs from itemsToAdd by rejection sampling, using field 3 as a percent
    /// weight. Example: "Type/name/Iron/30" is accepted when the roll from 0 to 99 is 30 or less, a
    /// 31% chance. After 9999 rejections the last pick is used anyway.
    /// </summary>
    public void PrepNewStash(int numberOfItems, int maxTier, List<string> itemsToAdd) {
        for (int i = 0; i < numberOfItems; i++) {
            int getChance = Random.Range(0, 100);
            string[] result = itemsToAdd[Random.Range(0, itemsToAdd.Count)].Split('/');
            for (int i2 = 0; i2 < 9999; i2++) {
                if (int.Parse(result[3]) >= getChance) {
                    break;
                }
                getChance = Random.Range(0, 100);
                result = itemsToAdd[Random.Range(0, itemsToAdd.Count)].Split('/');
            }
            // Only the first three fields are kept. Random picks get maxTier as field 3, so
            // "3/Random/Default/50" with maxTier 4 becomes "3/Random/Default/4".
            string maxTierTacked = "";
            if (result[1] == "Random") {
                maxTierTacked = "/" + maxTier;
            }
            genericItems.Add(result[0] + "/" + result[1] + "/" + result[2] + maxTierTacked);
        }
    }

    /// <summary>
    /// Appends rather than replaces, so each Awake that reaches this point adds the current specs
    /// to originalItemNames again.
    /// </summary>
    public void RegisterOriginalNames() {
        for (int i = 0; i < genericItems.Count; i++) {
            originalItemNames.Add(genericItems[i]);
        }
    }

    /// <summary>
    /// Applies the hidden, empty and found flags to the renderer, collider, third child and
    /// highlighter. When the sprite renderer sits on another object, a SubStashController linking
    /// back to this stash is added to that object.
    /// </summary>
    public void SetVisiblity() {
        if ((mySpriteRenderer) && mySpriteRenderer.gameObject != gameObject) {
            subStashController = mySpriteRenderer.gameObject.AddComponent<SubStashController>();
            subStashController.myParentStashC = this;
        }

        // For opened stashes, the linked secret is initialised if needed and then marked found.
        if (stashBase.hasBeenOpened) {
            if (secretLink && !secretLink.hasRun) {
                secretLink.Awake();
            }
            if (secretLink && !secretLink.thisSecret.found) {
                secretLink.SecretFound();
            }
        }

        if (mySpriteRenderer != null) {
            mySpriteRenderer.enabled = !stashBase.hidden;
        }
        // An empty stash keeps its collider off even when it is not hidden, so it cannot be
        // clicked.
        if (boxCollider != null) {
            boxCollider.enabled = !stashBase.hidden;
            if (stashBase.empty) {
                boxCollider.enabled = false;
            }
        }

        if (transform.childCount > 2 && (!stashBase.empty && !stashBase.hidden)) {
            transform.GetChild(2).gameObject.SetActive(true);
        }

        if (stashBase.found && !stashBase.empty && highlighter) {
            highlighter.SetActive(true);
        }
    }

    /// <summary>
    /// Rebuilds this drop chest from its own ItemHolder data. It writes new specs, clears every
    /// record, runs Awake and Start directly to generate the items, and then turns the recorded
    /// keys back into concrete specs so a later reload does not roll again.
    /// </summary>
    public void CreateDropStash(bool fillChest) {
        print("Creating Drop Stash");

        ItemBase thisItemBase = GetComponent<ItemHolder>().itemBase;

        // Random.Range with int bounds excludes the upper bound, so the roll is between 1 and
        // holdAmount inclusive.
        int newMax = Random.Range(1, thisItemBase.holdAmount + 1);

        //Remove any items already in the chest.
        for (int i = itemContainer.childCount - 1; i > -1; i--) {
            Destroy(itemContainer.GetChild(i).gameObject);
            stashBase.myItems.RemoveAt(i);
        }

        //Clear out the GenericItemList
        genericItems.Clear();

        if (fillChest) {
            // Fill the chest with random items
            for (int i = 0; i < newMax; i++) {
                // Each roll appends the scene level as an extra slash field, which
                // GenerateStringItems reads as field 3 for Random specs.
                genericItems.Add(thisItemBase.attributeList[Random.Range(0, thisItemBase.attributeList.Count)] + "/" + SceneController.sceneController.sceneLevel);
                genericItems[i] = genericItems[genericItems.Count - 1];
            }
        }

        genericItems.Reverse();

        //Fill with blank items.
        while (genericItems.Count < thisItemBase.holdAmount) {
            genericItems.Add("Blank/blank_item/Default");
        }

        //Clear out the stashbase items
        stashBase.myItems.Clear();
        itemsInContainer.Clear();
        stashBase.recordedItems.Clear();
        stashBase.randomItems.Clear();
        stashBase.itemsTaken.Clear();
        stashBase.originalItemNames.Clear();
        if (!fillChest) {
            stashBase.dropChestGenericItems = new List<string>();
        } else {
            stashBase.dropChestGenericItems.Clear();
        }

        //Execute a fake Awake to finish the random generation
        Awake();
        Start();

        // Record the final list of items.
        for (int i = 0; i < genericItems.Count; i++) {
            stashBase.dropChestGenericItems.Add(genericItems[i]);
        }

        // The first recordedItems.Count entries of all three lists are overwritten with concrete
        // keys, so Random specs become the items actually rolled; each list must be at least that
        // long.
        for (int i = 0; i < stashBase.recordedItems.Count; i++) {
            genericItems[i] = stashBase.recordedItems[i];
            stashBase.dropChestGenericItems[i] = stashBase.recordedItems[i];
            stashBase.originalItemNames[i] = stashBase.recordedItems[i];
        }

        // Any spec that still mentions "Random" is dropped from the saved list, so
        // ReawakenDropStash never rolls again.
        for (int i = stashBase.dropChestGenericItems.Count - 1; i > -1; i--) {
            if (stashBase.dropChestGenericItems[i].Contains("Random")) {
                stashBase.dropChestGenericItems.RemoveAt(i);
            }
        }

        maxItems = thisItemBase.holdAmount;

        // Only filled chests can roll a lock and a trap.
        if (fillChest) {
            DetermineLock();
            DetermineTrap();
        }
    }

    /// <summary>
    /// Restores a saved drop chest without rerolling. Specs come from dropChestGenericItems, and
    /// generateFromScratch is cleared on every saved item during GenerateItems so each object
    /// adopts its saved ItemBase. The flags are restored afterwards.
    /// </summary>
    public void ReawakenDropStash() {
        ItemBase thisItemBase = GetComponent<ItemHolder>().itemBase;
        //Avoid Random
        genericItems = stashBase.dropChestGenericItems;
        List<bool> reGenBools = new List<bool>();
        for (int i = 0; i < stashBase.myItems.Count; i++) {
            reGenBools.Add(stashBase.myItems[i].generateFromScratch);
        }
        for (int i = 0; i < reGenBools.Count; i++) {
            stashBase.myItems[i].generateFromScratch = false;
        }
        GenerateItems(stashBase);
        for (int i = 0; i < reGenBools.Count; i++) {
            stashBase.myItems[i].generateFromScratch = reGenBools[i];
        }
        stashBase.itemsTaken.Clear();

        maxItems = thisItemBase.holdAmount;

        if (trapController != null) {
            trapController.difficulty = stashBase.trapDifficulty;
        }
    }

    /// <summary>
    /// trapController must be present even for the lock roll. The roll from 0 to 19 must reach 19
    /// minus the scene level: 5% at level 0, 20% at level 3, and always at level 19 or higher. The
    /// difficulty is 10 plus the level plus a value from -3 to 3, so level 3 gives 10 to 16.
    /// </summary>
    public void DetermineLock() {
        if (trapController == null) {
            return;
        }

        //Roll a lock
        if (Random.Range(0, 20) >= 19 - SceneController.sceneController.sceneLevel) {
            stashBase.locked = true;
            lockDifficulty = 10 + SceneController.sceneController.sceneLevel + Random.Range(-3, 4);
            stashBase.lockDifficulty = lockDifficulty;
        }
    }

    /// <summary>
    /// Same odds and difficulty formula as DetermineLock. RandomizeTrap runs whether or not a trap
    /// was rolled.
    /// </summary>
    public void DetermineTrap() {
        if (trapController == null) {
            return;
        }

        //Roll a trap
        if (Random.Range(0, 20) >= 19 - SceneController.sceneController.sceneLevel) {
            stashBase.trapped = true;
            trapController.difficulty = 10 + SceneController.sceneController.sceneLevel + Random.Range(-3, 4);
            stashBase.trapDifficulty = trapController.difficulty;
        }
        trapController.RandomizeTrap();
    }

    public void UnlockDropStash() {
    }

    public void DisarmDropStash() {
    }

    /// <summary>
    /// A value from 0 to 6 decides the outcome. 0 (one in seven) gives no gold; any other value
    /// gives between 3 and 10 coins per scene level inclusive, and 6 doubles that. At level 2 that
    /// is 6 to 20 coins, or 12 to 40 when doubled. At level 0 the result is always 0.
    /// </summary>
    public void GenerateRandomGold() {
        int randomNum = Random.Range(0, 7);
        int randomNum2 = SceneController.sceneController.sceneLevel * 10;

        if (randomNum > 0) {
            stashBase.goldCoins = Random.Range(SceneController.sceneController.sceneLevel * 3, randomNum2 + 1);
        }
        if (randomNum == 0) {
            stashBase.goldCoins = 0;
        }

        if (randomNum == 6) {
            stashBase.goldCoins *= 2;
        }
    }

    /// <summary>
    /// For non-drop, non-regrowing stashes, saved items beyond the spec count are trimmed from the
    /// end. Example: 7 items and 5 specs remove indices 6 and 5. randomItems is trimmed to the same
    /// length only when myItems overflowed.
    /// </summary>
    public void CheckForOverflowItems() {
        if (!dropStash) {
            if (!stashBase.regenerate) {
                if (stashBase.myItems.Count > genericItems.Count) {
                    for (int i = stashBase.myItems.Count - 1; i > genericItems.Count - 1; i--) {
                        stashBase.myItems.RemoveAt(i);
                    }
                    for (int i = stashBase.randomItems.Count - 1; i > genericItems.Count - 1; i--) {
                        stashBase.randomItems.RemoveAt(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Iron armor upgrades on a roll of 95 or more out of 0 to 99 (5%). Of those upgrades, 10%
    /// become Corundum and the rest Silver, which gives 0.5% Corundum and 4.5% Silver overall.
    /// </summary>
    public void ResetArmorMaterial(ItemBase newItemBase) {
        if (newItemBase.m_ItemType.ToString() == "Armor" && newItemBase.m_MaterialType.ToString() == "Iron") {
            if (Random.Range(0, 100) > 94) {
                if (Random.Range(0, 100) > 89) {
                    newItemBase.SetMaterialType("Corundum");
                } else {
                    newItemBase.SetMaterialType("Silver");
                }
            }
        }
    }

    /// <summary>
    /// Shows the listed key hints only when a controller is in use on a platform other than
    /// Android, but hides them in every case, so deactivation always goes through.
    /// </summary>
    public void CheckForControllerAssist(bool activateSet) {
        if ((Tracker.ST.database.usingController && !Tracker.ST.database.onAndroid) || !activateSet) {
            for (int i = 0; i < helperIndexs.Count; i++) {
                print(i);
                print(helperIndexs[i]);
                Tracker.ST.uiJoystickController.showKeys[helperIndexs[i]].referenceImage.gameObject.SetActive(activateSet);
            }
        }
    }
}
