/*
 * Sets up the persistent UI controller and runs the opening and closing of item containers. Awake
 * keeps a single instance across scene loads. Start pulls shared services from Tracker.ST, fits
 * the layout to the screen, restores saved thumbstick placement and size, and tunes the drag
 * threshold. OpenStash pauses time, stores the container in currentStash and currentStashC, and
 * fills the stash slots from itemsInContainer. CloseStash reads those fields, does nothing when
 * currentStashC is null, clears currentStash, restarts time when no other panel still needs the
 * pause, and fires the triggers queued in builtUpTriggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public partial class UIController : MonoBehaviour
{
	/// <summary>
	/// The first instance to wake marks iExist and survives scene loads. Any later copy destroys
	/// its own GameObject, so only one controller stays in play.
	/// </summary>
	private void Awake()
	{
		if (!iExist)
        {
			iExist = true;
			// Don't destroy this object when loading a new scene
			DontDestroyOnLoad(transform.gameObject);
            sceneController = SceneController.sceneController;
        }
		else
        {
			Destroy(gameObject);
        }

		// This runs on both branches, so a copy that is about to be destroyed still reads
		// toggleLight before the destroy takes effect at the end of the frame.
		toggleLight = Tracker.ST.toggleLight;
	}

	public void Start()
	{

		// The alert's starting positions are saved before anything moves it, so later animations
		// can return it to these spots.
		alertStartPos = alertController.alertRect.localPosition;
		alertController.longStartPos = alertController.longParchment.transform.position;
		loreDropdown.value = 5;
		actionDropdown.value = actionDropdown.options.Count;
		searchDropdown.value = 6;

		// Every canvas element drawn with the default UI material now uses _defaultGUIShader,
		// because that material is shared.
		Canvas.GetDefaultCanvasMaterial().shader = _defaultGUIShader;

		database = Tracker.ST.database;
        leveler = Tracker.ST.leveler;
        generateMonsterRoster = Tracker.ST.generateMonsterRoster;
        partyManager = Tracker.ST.partyManager;
        sceneController = SceneController.sceneController;

        InitializeUI ();
		ToggleSettings ();

		// A hidden blank item is built once and parented under this controller, so it survives
		// scene loads with the controller and can be used as an empty placeholder.
		GameObject blankAsset = Resources.Load ("Prefabs/Items/Blank/blank_item") as GameObject;
		blankItem = Instantiate(blankAsset, Vector3.zero, UnityEngine.Quaternion.identity);
		blankItem.GetComponent<ItemHolder> ().itemBase.SetMaterialType ("Blank");
		blankItem.name = "blank_item";
		blankItem.SetActive (false);
		blankItem.transform.SetParent (transform);

		// The turn buttons are placed a fixed distance from the right screen edge, and the flee
		// button from the left, with each distance multiplied by canvasScale. For example, a width
		// of 1920 and canvasScale 1.5 put the skip button at 1920 - 150 = 1770.
		skipTurnButton.GetComponent<RectTransform> ().position = new Vector3 (Screen.width - (100 * canvasScale), skipTurnButton.transform.position.y,  skipTurnButton.transform.position.z);
		delayTurnButton.GetComponent<RectTransform> ().position = new Vector3 (Screen.width - (145 * canvasScale), delayTurnButton.transform.position.y,  delayTurnButton.transform.position.z);
		fleeButton.GetComponent<RectTransform> ().position = new Vector3 (32 * canvasScale, fleeButton.transform.position.y,  fleeButton.transform.position.z);

		// scaleFix is rounded to two decimals and then reduced by 0.025. For example, 1.234 gives
		// 123.4, which rounds to 123, becomes 1.23 and ends as 1.205.
		float scaleToRemove = (float)Math.Round (scaleFix * 100) / 100 - 0.025f;
		print ("Amount To Scale by: " + scaleToRemove.ToString ());
		// The background shrink applies only when the camera's scaleheight is above 1. Null
		// entries in backgroundsToScale are skipped.
		if (Tracker.ST.cameraController.scaleheight > 1)
        {
			for (int i = 0; i < backgroundsToScale.Count; i++)
            {
				if (backgroundsToScale[i])
                {
					backgroundsToScale[i].localScale = new Vector3 (backgroundsToScale [i].localScale.x * scaleToRemove, backgroundsToScale [i].localScale.y * scaleToRemove, 1);
				}
			}
		}

		// The thumbstick positions and scales from the scene layout are stored before any saved
		// values are applied, so ResetThumbstickPositions and later code can restore them.
		Tracker.ST.buttonLocManager.startingLeftThumbstickPos = fixedJoystick.transform.position;
		Tracker.ST.buttonLocManager.startingRightThumbstickPos = iaJoyStick.transform.position;
		Tracker.ST.buttonLocManager.startingLeftThumbstickScale = fixedJoystick.transform.localScale;
		Tracker.ST.buttonLocManager.startingRightThumbstickScale = iaJoyStick.transform.localScale;

		// Each missing PlayerPrefs key is filled with the current joystick position, so the
		// loading block further down always finds a value for a key written here.
		if (!PlayerPrefs.HasKey ("RightThumbStickX")) {
			PlayerPrefs.SetFloat ("RightThumbStickX", Tracker.ST.uiController.iaJoyStick.transform.position.x);
		}
		if (!PlayerPrefs.HasKey ("RightThumbStickY")) {
			PlayerPrefs.SetFloat ("RightThumbStickY", Tracker.ST.uiController.iaJoyStick.transform.position.y);
		}
		if (!PlayerPrefs.HasKey ("LeftThumbStickX")) {
			PlayerPrefs.SetFloat ("LeftThumbStickX", Tracker.ST.uiController.fixedJoystick.transform.position.x);
		}
		if (!PlayerPrefs.HasKey ("LeftThumbStickY")) {
			PlayerPrefs.SetFloat ("LeftThumbStickY", Tracker.ST.uiController.fixedJoystick.transform.position.y);
		}
		// The first run with no FirstTimeThumbControls key writes the flag and resets the
		// thumbsticks once. Later runs keep the player's saved layout.
		if (!PlayerPrefs.HasKey ("FirstTimeThumbControls")) {
			PlayerPrefs.SetFloat ("FirstTimeThumbControls", 1);
			Tracker.ST.buttonLocManager.ResetThumbstickPositions ();
		}

		if (Tracker.ST.cameraController.aspectRatio >= 2)
        {
			inventoryUIElements [0].GetComponent<RectTransform> ().offsetMax = new Vector2 (0, -10);
		}

		// The right panel's width goes down as the aspect ratio goes up. For example, an aspect
		// ratio of 2 gives 400 / 2 = 200, and its height is left unchanged.
		rightPanel.sizeDelta = new Vector2(400 / Tracker.ST.cameraController.aspectRatio, rightPanel.sizeDelta.y);
		// windowAdjustment is the x scale of the first background after the shrink above, so it
		// already includes scaleToRemove whenever that shrink ran.
		windowAdjustment = (float)(backgroundsToScale [0].localScale [0]);
		print ("Window Adjustment: " + windowAdjustment.ToString ());

		inventorySlots = 15;

		// The last stats button shows the first expand sprite at startup.
		statsLineUp[statsLineUp.Count - 1].transform.GetChild(0).GetComponent<Image>().sprite = expandButtons[0];
        PopulateSlots(3, 5);

		advanceBy = 15;
		// The drag threshold grows with screen DPI and is clamped between 10 and roughly 27.5% of
		// one sixth of the screen height. For example, a base of 10 at 320 dpi gives 400, and on a
		// 1080-pixel screen the upper bound is RoundToInt(180 * 0.275) = 50, so the result is 50.
		// The value is copied into gameVariables for other code to use.
		int dragThreshold = EventSystem.current.pixelDragThreshold;
		print ("Drag Threshold: " + dragThreshold.ToString());
		EventSystem.current.pixelDragThreshold = Mathf.Clamp(Mathf.Max(dragThreshold, (int)(dragThreshold * Screen.dpi / 8f)), 10, Mathf.RoundToInt(Screen.height / 6 * 0.275f));
		Tracker.ST.gameVariables.dragThreshold = EventSystem.current.pixelDragThreshold;
		print ("Screen DPI: " + Screen.dpi.ToString ());
		print ("Drag Threshold: " + EventSystem.current.pixelDragThreshold.ToString());

		// SetParent takes the child out of its old parent and re-indexes the rest. Each of the
		// three identical passes therefore moves whatever child sits at index 1 at that moment,
		// and three successive children leave each player slot for its slot place.
		ui_playerSlots [0].transform.GetChild (1).transform.SetParent (ui_SlotPlace_1.transform);
		ui_playerSlots [1].transform.GetChild (1).transform.SetParent (ui_SlotPlace_2.transform);
		ui_playerSlots [2].transform.GetChild (1).transform.SetParent (ui_SlotPlace_3.transform);
		ui_playerSlots [3].transform.GetChild (1).transform.SetParent (ui_SlotPlace_4.transform);
		ui_playerSlots [4].transform.GetChild (1).transform.SetParent (ui_SlotPlace_5.transform);
		ui_playerSlots [5].transform.GetChild (1).transform.SetParent (ui_SlotPlace_6.transform);

		ui_playerSlots [0].transform.GetChild (1).transform.SetParent (ui_SlotPlace_1.transform);
		ui_playerSlots [1].transform.GetChild (1).transform.SetParent (ui_SlotPlace_2.transform);
		ui_playerSlots [2].transform.GetChild (1).transform.SetParent (ui_SlotPlace_3.transform);
		ui_playerSlots [3].transform.GetChild (1).transform.SetParent (ui_SlotPlace_4.transform);
		ui_playerSlots [4].transform.GetChild (1).transform.SetParent (ui_SlotPlace_5.transform);
		ui_playerSlots [5].transform.GetChild (1).transform.SetParent (ui_SlotPlace_6.transform);

		ui_playerSlots [0].transform.GetChild (1).transform.SetParent (ui_SlotPlace_1.transform);
		ui_playerSlots [1].transform.GetChild (1).transform.SetParent (ui_SlotPlace_2.transform);
		ui_playerSlots [2].transform.GetChild (1).transform.SetParent (ui_SlotPlace_3.transform);
		ui_playerSlots [3].transform.GetChild (1).transform.SetParent (ui_SlotPlace_4.transform);
		ui_playerSlots [4].transform.GetChild (1).transform.SetParent (ui_SlotPlace_5.transform);
		ui_playerSlots [5].transform.GetChild (1).transform.SetParent (ui_SlotPlace_6.transform);

		spellAbilityButtonScale = skillAbilitySpellButtonHolder.transform.localScale.x;
		float aspectRatio = Tracker.ST.cameraController.aspectRatio;

		// This just sets the joystick location and size to prior sessions
		if (PlayerPrefs.HasKey ("LeftThumbStickX"))
        {
			fixedJoystick.fakeHandle.transform.SetParent (mainCanvas.transform);
			fixedJoystick.transform.position = new Vector3 (PlayerPrefs.GetFloat ("LeftThumbStickX"), PlayerPrefs.GetFloat ("LeftThumbStickY"), 0);
			fixedJoystick.fakeHandle.transform.SetParent (fixedJoystick.transform);
        }
		if (PlayerPrefs.HasKey ("RightThumbStickX"))
		{
			Tracker.ST.uiController.iaJoyStick.transform.position = new Vector3(PlayerPrefs.GetFloat("RightThumbStickX"), PlayerPrefs.GetFloat("RightThumbStickY"), 0);
			interactionJoystick.buttonDiscImage.gameObject.transform.position = new Vector3(PlayerPrefs.GetFloat("RightThumbStickX"), PlayerPrefs.GetFloat("RightThumbStickY"), 0);
		}
		// PlayerPrefs.GetFloat returns 0 for an absent key. These multiplications therefore depend
		// on LeftThumbStickSizeMod and RightThumbStickSizeMod having been saved earlier, or the
		// scales go to zero.
		Tracker.ST.buttonLocManager.leftDummyThumbstick.transform.localScale *= PlayerPrefs.GetFloat ("LeftThumbStickSizeMod");
		Tracker.ST.buttonLocManager.rightDummyThumbstick.transform.GetChild (0).transform.localScale *= PlayerPrefs.GetFloat ("RightThumbStickSizeMod");
		// The handle is taken off again during the scale change so that only the joystick body is
		// resized, and then it is put back under the joystick.
		fixedJoystick.fakeHandle.transform.SetParent (mainCanvas.transform);
		fixedJoystick.transform.localScale *= PlayerPrefs.GetFloat ("LeftThumbStickSizeMod");
		fixedJoystick.fakeHandle.transform.SetParent (fixedJoystick.transform);
		iaJoyStick.transform.GetChild(2).transform.localScale *= PlayerPrefs.GetFloat ("RightThumbStickSizeMod");

		// The saved opacity is pushed into the slider first, because ChangeThumbstickOpacity reads
		// its value from that slider.
		Tracker.ST.buttonLocManager.thumbstickOpacitySlider.value = PlayerPrefs.GetFloat ("ThumbstickOpacity");
		Tracker.ST.buttonLocManager.ChangeThumbstickOpacity (Tracker.ST.buttonLocManager.thumbstickOpacitySlider);
		Tracker.ST.buttonLocManager.SetDynamicThumbsticks ();
	}

	/// <summary>
	/// The Done button flag is set before the null check, so it is recorded even when no stash is
	/// open.
	/// </summary>
	public void CloseStash()
    {
		if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.name == "DoneButton")
        {
			closedStashWithButton = true;
        }

		print ("Closing Stash");
		if (currentStashC == null)
        {
			return;
        }

		if (noteController.gameObject.activeSelf)
        {
			noteController.CloseScroll ();
        }

		// Time restarts only for a non-drop stash, and only when neither the inventory nor the
		// give-item panel is open and no spell is being cast. Otherwise the game stays paused for
		// them.
		if (!currentStashC.dropStash) {
			if (!inventoryUIElements [0].activeSelf && !giveItemUIElements [0].activeSelf && !Tracker.ST.spellDetails.castingSpell) {
				print ("Restarting Time");
				Time.timeScale = 1f;
			}
		}

		interactionJoystick.destinationVisible = true;
		interactionJoystick.interactionJoystickInUse = false;


		foreach (GameObject uiElement in stashInventoryElements)
        {
			uiElement.SetActive (false);
        }

		if (!currentStashC.stashBase.stayOpen)
        {
			currentStashC.stashBase.open = false;
		}

		// The closing sound plays only if the stash was actually shown, is not kept open, and
		// still holds something. The clip is picked at random from closeSound.
		if (stashIsOpen)
        {
			// Only play the sound of closing if you saw the chest opening
			if (currentStashC.closeSound.Count > 0 && !currentStashC.stashBase.stayOpen && !currentStashC.stashBase.empty)
            {
				int randomPitch = UnityEngine.Random.Range (0, currentStashC.closeSound.Count);
				AudioClip soundEffect = currentStashC.closeSound [randomPitch];
				float volumeAdjust = 0.5f;
				Tracker.ST.soundController.sfxPlayer.PlayOneShot (soundEffect, volumeAdjust * Tracker.ST.settingsController.masterSoundVolume);
			}
        }

		// itemsInContainer and stashBase.myItems are parallel lists, so a destroyed item is
		// removed from both at the same index. The loop walks backwards so that removals do not
		// shift the indexes still to be visited.
		List <GameObject> stashedItems = currentStashC.itemsInContainer;
		if (!currentStashC.dropStash) {
			for (int i = stashedItems.Count - 1; i > -1; i--) {
				if (stashedItems [i] == null) {
					stashedItems.RemoveAt (i);
					if (currentStashC.stashBase.myItems.Count > 0) {
						currentStashC.stashBase.myItems.RemoveAt (i);
					}
				}
			}
		}


		// Combat loot icons are cleared only when the combat resolution panel is not showing, so
		// an open combat result keeps its items.
		if (!combatResolutionUIElements [0].activeSelf) {
			foreach (Transform child in combatItemsHolder.transform) {
				Destroy (child.gameObject);
			}
		}

		

		Destroy (itemHighlighter);
		Destroy (availabilityHighlighter);

		if (stashIsOpen)
        {
			Tracker.ST.soundController.sfxPlayer.PlayOneShot (Tracker.ST.soundController.menuSounds [9], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        }

		// A stash that was opened and is now empty becomes the tutorial object.
		if (stashIsOpen && currentStashC.stashBase.myItems.Count == 0)
        {
			Tracker.ST.gameVariables.tutorialObject = currentStashC.itemContainer.gameObject;
        }

		// stashIsOpen is cleared before CheckChestInventory and the controller-assist call, so
		// they see the stash as closed.
		stashIsOpen = false;

		currentStashC.CheckChestInventory (currentStashC.stashBase);

		currentStashC.CheckForControllerAssist (false);
		currentStash = null;

		// A normal stash closed while no other panel is open brings back the joystick (outside
		// combat) and the button lineup. A drop stash, or any stash closed while the inventory or
		// give-item panel is open, instead refreshes the shared inventory and shows the body slots
		// again, which OpenStash hid for drop stashes.
		if (!currentStashC.dropStash && !inventoryUIElements[0].activeSelf && !giveItemUIElements[0].activeSelf)
        {
			if (!SceneController.sceneController.inCombat)
            {
				ToggleJoystick(database._myVariables.joystickUse);
			}
			itemStatsDisplay.SetActive(false);
			markForSaleButton.SetActive(false);
			aFloatingMenuIsOpen = false;
			ToggleButtonLineup();
		}
		else {
			PopulateSharedInventory ();
			for (int i = 0; i < bodySlots.Count; i++) {
				bodySlots [i].gameObject.SetActive (true);
				bodySlotFrames [i].gameObject.SetActive (true);
			}
		}
		print ("cs: 9");
		// Triggers collected while the stash was open fire now, in order, skipping destroyed
		// entries. The list is then cleared so that none fire twice.
		for (int i = 0; i < SceneController.sceneController.builtUpTriggers.Count; i ++) {
			if (SceneController.sceneController.builtUpTriggers [i] != null) {
				SceneController.sceneController.builtUpTriggers [i].TriggerInitiate ();
			}
		}
		print ("cs: 10");
		splitSetupGroup.SetActive (false);
		SceneController.sceneController.builtUpTriggers.Clear ();
		// upClickDamper is set to 2, the same value OpenStash sets.
		Tracker.ST.playerController.upClickDamper = 2;

		SetTutorialState (true);
		print ("cs: 11");
		// Highlight buttons are reset only when no inventory, combat or shop is active. If the
		// first north gamepad mapping is set, uiJoystickController.tempStopButtons is turned on.
		if (!inventoryToggle && !SceneController.sceneController.inCombat && !shopping) {
			Tracker.ST.database.ResetHighlightButtons ();
			if (Tracker.ST.keyMapperController.gpadNorth[0])
            {
				Tracker.ST.uiJoystickController.tempStopButtons = true;
            }
		}
		if (interactionJoystick.selectionHighlighter)
        {
			interactionJoystick.selectionHighlighter.SetActive (false);
        }
		
		if (Tracker.ST.gameVariables.checkForBooksAndNotes)
        {
			Tracker.ST.achievementController.TestAchivement ("ACH_GATHER_ALL_BOOKS_NOTES");
        }

		if (!inventoryToggle && !SceneController.sceneController.inCombat)
        {
			JoyStickButton (true);
        }

		// With dynamic thumbsticks, the opacity is first set again from the slider outside combat
		// and inventory, and then the joystick alpha is set to 0.
		if (!SceneController.sceneController.inCombat && Tracker.ST.buttonLocManager.useDynamicThumbstick && !inventoryToggle)
        {
			print ("DOING THIS");
			Tracker.ST.buttonLocManager.ChangeThumbstickOpacity (Tracker.ST.buttonLocManager.thumbstickOpacitySlider);
        }

		if (Tracker.ST.buttonLocManager.useDynamicThumbstick)
        {
			Tracker.ST.uiController.JoystickToggleAlpha (0);
        }
	}


	/// <summary>
	/// A second open is refused while a stash or menu is already open, unless the new stash is a
	/// drop stash.
	/// </summary>
	public void OpenStash(StashBase thisStash, GameObject stash, List <GameObject> itemsInContainer)
    {
		if (stashIsOpen || aMenuIsOpen) {
			if (!thisStash.dropStash) {
				return;
			}
		}

		// The joystick images are hidden so the stash panel receives the input.
		fixedJoystick.GetComponent<Image> ().enabled = false;
		fixedJoystick.transform.GetChild (0).GetComponent<Image> ().enabled = false;
		interactionJoystick.transform.GetChild (2).GetComponent<Image> ().enabled = false;
		interactionJoystick.buttonDiscImage.enabled = false;

		Tracker.ST.floatingToolTip.SetActive (false);
		Destroy (Tracker.ST.toolTipItemHighlighter);
		Tracker.ST.floatingToolTip2.SetActive (false);
		Tracker.ST.leftTooltip.SetActive (false);

		Tracker.ST.playerController.upClickDamper = 2;
		print ("Opened Stash");

		foreach (GameObject item in stashInventoryElements)
        {
			item.SetActive (false);
        }

		// Reset the Item Number Holder
		for (int i = 0; i < invStashItemNumberHolder.childCount; i++)
        {
			invStashItemNumberHolder.GetChild (i).gameObject.SetActive (false);
        }
		foreach (Transform child in invStashItemNumberHolder)
        {
			Destroy (child.gameObject);
        }

		for (int i = 0; i < stashSlots.Count; i++)
		{
			stashSlots [i].sprite = itemMaterialFrames [0];
		}

		thisStash.hasBeenOpened = true;
		ToggleJoystick(false);
		if (!thisStash.dropStash)
        {
			aFloatingMenuIsOpen = true;
		}
		ToggleButtonLineup ();
		stashIsOpen = true;
		thisStash.open = true;
		currentStashC = stash.GetComponent<StashController>();
		currentStash = stash;

		// The selection highlighter is first placed over the stash's screen position. For a
		// non-drop stash it may be moved again at the end to currentStashC.highlighter.
		if (currentStash)
        {
			interactionJoystick.selectionHighlighter.SetActive (true);
			interactionJoystick.selectionHighlighterRect.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint (currentStash.transform.position);
		}

		currentStashC.CheckForControllerAssist(true);

		// An armed trap goes off when a normal stash opens, or when a drop stash is flagged as
		// trapped. Its trigger object is then disabled so it cannot fire again.
		if (currentStashC.trapController != null && !currentStashC.trapController.disabled) {
			if (!currentStashC.stashBase.dropStash || currentStashC.stashBase.trapped) {
				print("C");
				currentStashC.trapController.triggerController.ActivateThisTrap ();
				currentStashC.trapController.triggerController.gameObject.SetActive (false);
			}
		}

		// Setting timeScale to 0 pauses the game while the stash is open, and CloseStash sets it
		// back to 1.
		Time.timeScale = 0f;

		int shift = 0;
		int dropCounter = 0;
		// stashInventoryElements holds two groups of six elements. Normal stashes use indexes 0 to
		// Count-7, drop stashes use index 6 onwards, and dropCounter shifts the fixed offsets 2 to
		// 5 into the right group. For example, the gold display is element 4 for a normal stash
		// and element 10 for a drop stash.
		if (currentStashC.dropStash)
        {
			dropCounter = 6;
		}
		stashInventoryElements [3 + dropCounter].GetComponent<Button>().interactable = true;
		if (thisStash.stayOpen)
        {
			currentStashC.mySpriteRenderer.sprite = currentStashC.emptySprite;
		}

		if (!currentStashC.dropStash)
        {
			for (int i = 0; i < stashInventoryElements.Count - 6; i++)
            {
				stashInventoryElements [i].SetActive (true);
			}
		}
		else {
			for (int i = 6; i < stashInventoryElements.Count; i++)
            {
				stashInventoryElements [i].SetActive (true);
			}
		}
		if (!currentStashC.dropStash)
        {
			stashInventoryElements [5 + dropCounter].SetActive (false);
			pickAxeOutliner.enabled = false;
		}
		stashInventoryElements [2 + dropCounter].SetActive (false);

		SetTutorialState (false);

		foreach (Image slot in stashSlots)
        {
			slot.gameObject.SetActive (false);
        }

		// The gold display is hidden when the stash holds no coins. Otherwise its first child
		// shows the amount.
		if (thisStash.goldCoins <= 0)
        {
			stashInventoryElements [4 + dropCounter].SetActive (false);
		}
		else {
			stashInventoryElements [4 + dropCounter].transform.GetChild (0).gameObject.GetComponent<Text> ().text = thisStash.goldCoins.ToString ();
		}

		// For a normal stash, the number of visible slots is the item count rounded up to an even
		// number, except that one item shows one slot. For example, 3 items show 4 slots and 7
		// items show 8. A count above 14 matches no branch and leaves shift at 0. A drop stash
		// shows exactly one slot per item.
		if (!currentStashC.dropStash)
        {
			if (itemsInContainer.Count <= 1)
            {
				shift = 1;
			}
			else if (itemsInContainer.Count <= 2)
            {
				shift = 2;
			}
			else if (itemsInContainer.Count <= 4)
            {
				shift = 4;
			}
			else if (itemsInContainer.Count <= 6)
            {
				shift = 6;
			}
			else if (itemsInContainer.Count <= 8)
            {
				shift = 8;
			}
			else if (itemsInContainer.Count <= 10)
            {
				shift = 10;
			}
			else if (itemsInContainer.Count <= 12)
            {
				shift = 12;
			}
			else if (itemsInContainer.Count <= 14)
            {
				shift = 14;
			}
		}
		else {
			shift = itemsInContainer.Count;
		}
		int counterShiftDrop = 0;
		// Drop stashes use stashSlots from index 14 onwards and hide the body slots. CloseStash
		// shows the body slots again.
		if (thisStash.dropStash)
        {
			counterShiftDrop = 14;
			for (int i = 0; i < bodySlots.Count; i++)
            {
				bodySlots[i].gameObject.SetActive(false);
				bodySlotFrames[i].gameObject.SetActive(false);
			}
		}

		if (counterShiftDrop == 14)
        {
			// Each of the holdAmount slots starts blank and disabled, with a quality badge on the
			// slot's last child. This assumes stashBase.myItems has at least holdAmount entries.
			// For each modifier, honed beats fine, which beats exquisite, and superior overrides
			// all three. A later modifier can replace the badge set by an earlier one.
			ItemBase itemBase = currentStashC.GetComponent<ItemHolder>().itemBase;
			for (int i = 0; i < itemBase.holdAmount; i++)
            {
				stashSlots [i + counterShiftDrop].gameObject.SetActive (true);
				stashSlots [i + counterShiftDrop].gameObject.transform.GetChild (0).transform.localScale = new Vector3 (1, 1, 1);
				stashSlots [i + counterShiftDrop].sprite = itemMaterialFrames [0];
				stashSlots [i + counterShiftDrop].gameObject.transform.GetChild (0).GetComponent<Image> ().sprite = blankSlot;
				stashSlots [i + counterShiftDrop].gameObject.transform.GetChild (0).GetComponent<Button> ().interactable = false;
				ItemBase thisItem = currentStashC.stashBase.myItems [i];
				int abilityCount = stashSlots [i + counterShiftDrop].transform.childCount - 1;
				stashSlots [i + counterShiftDrop].transform.GetChild (abilityCount).gameObject.SetActive (false);

				for (int j = 0; j < thisItem.itemAttributeModifiers.Count; j++)
                {
					if (thisItem.itemAttributeModifiers [j].modHoned > 0)
                    {
						stashSlots [i + counterShiftDrop].transform.GetChild (abilityCount).gameObject.SetActive (true);
						stashSlots [i + counterShiftDrop].transform.GetChild (abilityCount).GetComponent<Image> ().sprite = uniqueFrames [1];
					}
					else if (thisItem.itemAttributeModifiers [j].modFine > 0)
                    {
						stashSlots [i + counterShiftDrop].transform.GetChild (abilityCount).gameObject.SetActive (true);
						stashSlots [i + counterShiftDrop].transform.GetChild (abilityCount).GetComponent<Image> ().sprite = uniqueFrames [2];
					}
					else if (thisItem.itemAttributeModifiers [j].modExquisite > 0)
                    {
						stashSlots [i + counterShiftDrop].transform.GetChild (abilityCount).gameObject.SetActive (true);
						stashSlots [i + counterShiftDrop].transform.GetChild (abilityCount).GetComponent<Image> ().sprite = uniqueFrames [3];
					}
					if (thisItem.itemAttributeModifiers [j].superior)
                    {
						stashSlots [i + counterShiftDrop].transform.GetChild (abilityCount).gameObject.SetActive (true);
						stashSlots [i + counterShiftDrop].transform.GetChild (abilityCount).GetComponent<Image> ().sprite = uniqueFrames [4];
					}
				}
			}
		}

		// Slots past the end of itemsInContainer show nullItem. Null entries show blankSlot. Real
		// items get their sprite, scale and a frame based on material type.
		for (int i = counterShiftDrop; i < shift + counterShiftDrop; i++)
        {
			if (!stashSlots[i].gameObject.activeSelf)
            {
				stashSlots[i].gameObject.SetActive(true);
            }
			if (i <= itemsInContainer.Count - 1 + counterShiftDrop)
            {
				ItemBase itemBase = null;
				if (itemsInContainer[i - counterShiftDrop] != null)
                {
					stashSlots[i].gameObject.transform.GetChild(0).GetComponent<Button>().interactable = true;
					stashSlots[i].gameObject.transform.GetChild(0).GetComponent<Image>().sprite = itemsInContainer[i - counterShiftDrop].GetComponent<SpriteRenderer>().sprite;
					itemBase = itemsInContainer[i - counterShiftDrop].GetComponent<ItemHolder>().itemBase;
					stashSlots[i].gameObject.transform.GetChild(0).transform.localScale = new Vector3(itemBase.imageScale, itemBase.imageScale, 1);
					// Blank items, ingredients and food keep the default frame. Enchanted items
					// use the enchanted frame set, and unique items other than notes take the
					// unique frame instead.
					if (itemBase.prefabName != "blank_item_1-1" && itemBase.m_ItemType.ToString () != "Ingredient" && itemBase.m_ItemType.ToString () != "Food")
                    {
						if (FindEnchantment (itemBase)) {
							stashSlots [i].sprite = itemEnchantedMaterialFrames [(int)itemBase.m_MaterialType];
						} else {
							stashSlots [i].sprite = itemMaterialFrames [(int)itemBase.m_MaterialType];
						}
						if (itemBase.unique && itemBase.m_ItemType.ToString () != "Note") {
							stashSlots[i].sprite = uniqueFrames[0];
						}

					}
					if (itemBase.prefabName != "blank_item")
                    {
						if (itemBase.numberInStack > 1)
                        {
							// The stack count is written into itemDisplayTextBox before
							// itemDisplayBox is cloned. The count comes from stashBase.myItems at
							// the same index as itemsInContainer. With the inventory closed and no
							// brewing, only normal stashes get count boxes.
							if (inventoryUIElements[0].activeSelf || brewing)
                            {
								itemDisplayTextBox.text = currentStashC.stashBase.myItems[i - counterShiftDrop].numberInStack.ToString();
								GameObject newItemDisplayBox = Instantiate(itemDisplayBox, Vector3.zero, UnityEngine.Quaternion.identity);
								newItemDisplayBox.transform.SetParent(invStashItemNumberHolder);
								Vector3 newPos = stashSlots[i].transform.position;
								newItemDisplayBox.transform.position = newPos;
								newItemDisplayBox.transform.localScale = new Vector3(1, 1, 1);
								newItemDisplayBox.SetActive(true);
							}
							else if (counterShiftDrop == 0 && itemBase.numberInStack > 1 && itemBase.prefabName != "blank_item")
	                        {
								itemDisplayTextBox.text = currentStashC.stashBase.myItems[i - counterShiftDrop].numberInStack.ToString();
								GameObject newItemDisplayBox = Instantiate(itemDisplayBox, Vector3.zero, UnityEngine.Quaternion.identity);
								newItemDisplayBox.transform.SetParent(invStashItemNumberHolder);
								Vector3 newPos = stashSlots[i].transform.position;
								newItemDisplayBox.transform.position = newPos;
								newItemDisplayBox.transform.localScale = new Vector3(1, 1, 1);
								newItemDisplayBox.SetActive(true);
							}
						}
					}
				}
				else {
					stashSlots[i].gameObject.transform.GetChild(0).GetComponent<Image>().sprite = blankSlot;
					stashSlots[i].gameObject.transform.GetChild(0).transform.localScale = new Vector3(1, 1, 1);
				}
			}
			else {
				stashSlots[i].gameObject.transform.GetChild(0).GetComponent<Image>().sprite = nullItem;
				stashSlots[i].gameObject.transform.GetChild(0).transform.localScale = new Vector3(1, 1, 1);
				stashSlots[i].sprite = itemMaterialFrames[0];
			}
		}

		interactionJoystick.destinationVisible = false;
		// stashItems keeps the list for later selection and transfer handlers.
		stashItems = itemsInContainer;
		

		// A stash that holds a single mineral or plant item selects that item's button right away
		// and shows its stats.
		if (thisStash.myItems.Count == 1)
        {
			if (thisStash.myItems [0].m_MaterialType.ToString() == "Mineral" || thisStash.myItems [0].m_MaterialType.ToString() == "Plant")
            {
				EventSystem.current.SetSelectedGameObject(stashSlots[0].transform.GetChild(0).gameObject);
				FetchStashItemStats("");
			}
		}
		// For a normal stash, the highlighter moves to currentStashC.highlighter when one exists,
		// and SetStashButtons runs last, after the slots are filled.
		if (currentStashC && !currentStashC.dropStash)
        {
			if (currentStashC.highlighter)
            {
				interactionJoystick.selectionHighlighter.SetActive (true);
				interactionJoystick.selectionHighlighterRect.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint (currentStashC.highlighter.transform.position);
			}
			SetStashButtons ();
		}
	}
}
