/*
 * Resets the game to a fresh new-game state and drives the title intro. SetInitialData is a
 * coroutine that clears Database and controller state, loads or reuses the "menu_start" scene,
 * builds the first hero from the character-creation values held on uiController, gives three
 * starting items, and rebuilds _myVariables before pointing gameVariables at the Database's quest,
 * variable and recipe collections. BeginIntroScrolling sets Time.timeScale to 0 and scrolls the
 * intro art on unscaled time until it reaches screenBot. SkipIntroAnimation jumps to that same end
 * state once the scroll has set readyToSkipAnimation, and both finish by showing introButtons and
 * calling SetMenuButtons. SkipIntro stops this component's coroutines and puts the party at the
 * cavern start with the dog companion, the first quest and a lit torch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public partial class Database : MonoBehaviour {

	/// <summary>
	/// Runs as a coroutine because it must yield. When the start scene has to be loaded it waits
	/// 0.1 s before placing the player, and near the end it waits a frame before preloading combat.
	/// Every Database list it uses is cleared before being refilled, so a second new game starts
	/// from the same state as the first.
	/// </summary>
	public IEnumerator SetInitialData ()
    {
        Tracker.ST.leaveReviewRequest.gameObject.SetActive (false);
		if (redoCamera) {
			Tracker.ST.cameraController.ResetCameraAfterWindowed ();
			redoCamera = false;
		}
		Tracker.ST.gameVariables.passThroughScene = false;
		Tracker.ST.uiController.scrollController.finished = true;
		SetMenuButtonsAvailable ();
		dayNightController.waitingShops.Clear();
		Tracker.ST.uiController.tooltipButton.SetActive (false);
		Tracker.ST.gameVariables.tutorialObject = null;
		ClearBlinkers ();
		ClearSpellData ();
		runningIntro = true;
		_heroBaseCollection.Clear ();
		_myVariables.versionNumber = currentVersion;
		TestBackwardsCompatibility ();
		uiController.tooltipNum = 0;
		uiController.infoTipNum = 0;
		uiController.detailedInfoTipNum = 0;
		foreach (Transform child in Tracker.ST.universalInvoker.transform) {
			child.GetComponent<Invoker> ().activationCount = 0;
		}
		_myVariables.tooltipAlerts.Clear ();
		_myVariables.tooltipPointers.Clear ();

		// Pads formationNames to exactly 12 entries with empty strings so that fixed formation
		// indexes can be written without a bounds error. A null list becomes 12 blanks, and a list
		// of 15 is left alone.
		if (_myVariables.formationNames == null) {
			_myVariables.formationNames = new List<string> ();
		}
		while (_myVariables.formationNames.Count < 12) {
			_myVariables.formationNames.Add ("");
		}

		_myVariables.versionNumber = currentVersion;
		Sprite blankSprite = uiController.blankItem.GetComponent<SpriteRenderer> ().sprite;
		// Slot 0 is skipped, so only player slots 1 to 5 are blanked and rescaled. The hero's slot
		// is set at the end from the generated sprites.
		for (int i = 1; i < 6; i++) {
			uiController.ui_playerSlots [i].GetComponent<Image> ().sprite = blankSprite;
			uiController.ui_playerSlots [i].GetComponent<RectTransform> ().localScale = uiController.scaleFixer;
		}
		_lookupScene.Clear ();
		print ("Scene Name: " + SceneController.sceneController.sceneName);
		// If another scene is active, the start menu scene is loaded with the default spawn point.
		// Otherwise the player is moved directly, using startPos when it is not the zero vector.
		if (SceneController.sceneController.sceneName != "menu_start") {
			SceneController.sceneController.loadNewArea.StartNewGame ("menu_start", new Vector3 (-22f, 0f, -1f));
			_lookupScene.Clear ();

			// Gives the newly loaded scene a moment before the player and camera are forced to the
			// spawn point. The camera sits 0.5 right of, and 0.25 above, the player.
			yield return new WaitForSeconds (0.1f);
			Tracker.ST.player.transform.position = new Vector3 (-22f, 0f, -1f);
			Tracker.ST.playerController.pos = new Vector3 (-22f, 0f, -1f);
			Tracker.ST.camera.transform.position = new Vector3 (-21.5f, 0.25f, -25f);
		} else {
			
			Tracker.ST.player.transform.position = new Vector3 (-22f, 0f, -1f);
			if (startPos != Vector3.zero) {
				Tracker.ST.player.transform.position = startPos;
			}
			Tracker.ST.playerController.pos = startPos;
			// Uses the same camera offset as the load branch, taken from wherever the player ended
			// up: a player at (-22, 0) gives a camera at (-21.5, 0.25, -25).
			Tracker.ST.camera.transform.position = new Vector3 (Tracker.ST.player.transform.position.x + 0.5f, Tracker.ST.player.transform.position.y + 0.25f, -25f);
		}

		dayNightController.globalTime = 0.0;
		dayNightController.playTime = 0.0;
		// Starts the clock at 0.42 of a day with day flags set, in outdoor mode, before the
		// day/night log is copied into the save variables.
		Tracker.ST.dayNightController.currentTimeOfDay = 0.42f;
		Tracker.ST.dayNightController.dayTime = true;
		Tracker.ST.dayNightController.nightTime = false;
		Tracker.ST.dayNightController.SetSceneType ("Outdoor");
		_myVariables._dayNightLog = dayNightController.dayNightLog;

		print ("Scene Name: " + SceneController.sceneController.sceneName);

		_heroBase.Clear ();

		_knownMonsters.Clear ();
		_lookup_secretNames.Clear ();
		_lookup_secretValues.Clear ();
		_knownCharacters.Clear ();
		_knownTopicWords.Clear ();
		// The list was just cleared, so each of these six topic words is added exactly once,
		// giving the starting dialogue vocabulary.
		if (!_knownTopicWords.Contains ("greet")) {
			_knownTopicWords.Add ("greet");
		}
		if (!_knownTopicWords.Contains ("job")) {
			_knownTopicWords.Add ("job");
		}
		if (!_knownTopicWords.Contains ("fog")) {
			_knownTopicWords.Add ("fog");
		}
		if (!_knownTopicWords.Contains ("exit")) {
			_knownTopicWords.Add ("exit");
		}
		if (!_knownTopicWords.Contains ("treasure")) {
			_knownTopicWords.Add ("treasure");
		}
		if (!_knownTopicWords.Contains ("arcane")) {
			_knownTopicWords.Add ("arcane");
		}
		// Destroys the inventory GameObjects before the item lists are cleared, so nothing from
		// the previous game stays parented to the inventory holder.
		foreach (Transform child in partyController.inventoryHolder) {
			Destroy (child.gameObject);
		}
		_inventoryItems.Clear ();
		_inventoryItemsSB.Clear ();
		partyController.partyMembers.Clear ();
		partyController.allCharacterStats.Clear ();
		partyController.allCharacterControllers.Clear ();
		partyController.allCharacterCC.Clear ();

		// The first hero always comes from entry 0 of _heroBaseCollection, which was cleared
		// earlier in this method, so that collection must be filled again before this line runs or
		// indexing fails. Formation index 5 matches the formation name written further down.
		_heroBase.Add (_heroBaseCollection [0]);
		_heroBase [0].formationIndex = 5;
		// Creates three placeholder entries so indexes 0 to 2 exist. Each is then replaced by an
		// item base read from a prefab under Resources; only the satchel at index 2 also gets a
		// stash base.
		for (int i = 0; i < 3; i++) {
			_inventoryItems.Add (new ItemBase ());
			_inventoryItemsSB.Add (new StashBase ());

			_inventoryItems [i].prefabName = "blank_item";
		}
		GameObject tempItem = Resources.Load<GameObject> ("Prefabs/Items/Weapon/shepherds_crook_1-1");
		_inventoryItems [0] = tempItem.GetComponent<ItemHolder> ().itemBase;

		tempItem = Resources.Load<GameObject> ("Prefabs/Items/Food/bread_loaf_1-1");
		_inventoryItems [1] = tempItem.GetComponent<ItemHolder> ().itemBase;

		tempItem = Resources.Load<GameObject> ("Prefabs/Items/Chest/satchel_1-1");
		_inventoryItems [2] = tempItem.GetComponent<ItemHolder> ().itemBase;
		_inventoryItemsSB [2] = tempItem.GetComponent<StashController> ().stashBase;

		_heroBase [0].myTextureIndex = charSexIndex;
		// allCharacterStats was cleared above and is indexed at 0 right after this call, so
		// GenerateParty has to create the stats for the hero just added to _heroBase.
		partyController.GenerateParty ();
		_heroBase [0].renamedName = "Wanderer";
		_heroBase [0].canJoinParty = true;

		_heroBaseCollection [1].renamedName = "Dog";

		// The creation values are floats on uiController; the int cast truncates them, so 7.9
		// becomes 7. The same values are written to _heroBase below, which keeps the save data and
		// the live stats equal.
		partyController.allCharacterStats [0].STR = (int)uiController.tempSTR;
		partyController.allCharacterStats [0].AGI = (int)uiController.tempAGI;
		partyController.allCharacterStats [0].MND = (int)uiController.tempMND;
		partyController.allCharacterStats [0].SPI = (int)uiController.tempSPI;
		partyController.allCharacterStats [0].RES = (int)uiController.tempRES;
		partyController.allCharacterStats [0].SPD = (int)uiController.tempSPD;
		partyController.allCharacterStats [0].heroBase = _heroBase [0];

		partyController.allCharacterStats [0].entityController.entityState = _heroBase [0].entityState;

		// Each of the two chosen starting abilities adds two entries, its skill name and the
		// ability it grants, so this list has four entries. Only the skill names go into the first
		// two quick-choice slots.
		partyController.allCharacterStats [0].myRevisedStartingAbilities.Add (startingAbilitiesSelected [0].skillName);
		partyController.allCharacterStats [0].myRevisedStartingAbilities.Add (startingAbilitiesSelected [0].givesAbility);
		partyController.allCharacterStats [0].myRevisedStartingAbilities.Add (startingAbilitiesSelected [1].skillName);
		partyController.allCharacterStats [0].myRevisedStartingAbilities.Add (startingAbilitiesSelected [1].givesAbility);

		partyController.allCharacterStats [0].myQuickChoices [0] = startingAbilitiesSelected [0].skillName;
		partyController.allCharacterStats [0].myQuickChoices [1] = startingAbilitiesSelected [1].skillName;

		partyController.allCharacterStats [0].myStartingAbilities = partyController.allCharacterStats [0].myRevisedStartingAbilities;
		_heroBase [0].myRevisedStartingAbilities = partyController.allCharacterStats [0].myRevisedStartingAbilities;
		// The hero's ability list is emptied first so that AddAbilitiesToHero rebuilds it only
		// from the starting abilities, and the chosen trait is then added on top.
		partyController.allCharacterStats [0].skillsHolder.myAbilities.Clear ();
        Tracker.ST.partyController.AddAbilitiesToHero(0, partyController.allCharacterStats[0].myStartingAbilities);
		partyController.allCharacterStats [0].skillsHolder.myTraits.Add (startingTraitSelected);

		_heroBase [0].STR = (int)uiController.tempSTR;
		_heroBase [0].AGI = (int)uiController.tempAGI;
		_heroBase [0].MND = (int)uiController.tempMND;
		_heroBase [0].SPI = (int)uiController.tempSPI;
		_heroBase [0].RES = (int)uiController.tempRES;
		_heroBase [0].SPD = (int)uiController.tempSPD;
		// Experience starts at 1 and is copied to the live stats. It has to be set before traits,
		// health/mana and equipment bonuses are worked out from those stats.
		_heroBase [0].experiencePoints = 1;

		partyController.allCharacterStats [0].experiencePoints = _heroBase [0].experiencePoints;
		partyController.allCharacterStats [0].AssignTraits ();

		partyController.SetInitialHealthAndMana (partyController.allCharacterStats [0]);
		partyController.allCharacterStats[0].CalculateEquipmentBonuses();

		partyController.AssignTrueNames ();
		partyController.SwapPlayerSprites ();

		_myVariables._playerLocationX = -25f;
		_myVariables._playerLocationY = 77f;
		_myVariables._playerLocationZ = -1f;
		uiController.CreateStatSliders ();
        // Syncs each member's feat clock with the day/night clock, which was zeroed above, and
        // strips any buffs or debuffs left over from a previous game.
        for(int p = 0; p < partyController.partyMembers.Count; p++)
        {
            {
                partyController.allCharacterCC[p].featController.globalTime = Tracker.ST.dayNightController.globalTime;
                partyController.allCharacterCC[p].featController.playTime = Tracker.ST.dayNightController.playTime;
            }
            
            partyController.allCharacterCC[p].featController.RemoveAllBuffsAndDebuffs();

        }
        _myQuests.Clear ();

		// Replaces the whole variable object, so the values set on the old _myVariables earlier in
		// this method belong to the discarded object. Because of this, the padding to 12 formation
		// names is repeated here before index 5 is written.
		_myVariables = new VariableBase ();

		if (_myVariables.formationNames == null) {
			_myVariables.formationNames = new List<string> ();
		}
		while (_myVariables.formationNames.Count < 12) {
			_myVariables.formationNames.Add ("");
		}




		_myVariables.formationNames [5] = "Lannon";


		_myVariables.combatGridStatus = true;
		_myVariables.firstCamping = true;
		_myVariables.joystickUse = false;
		// The joystick setting stays off on Android and is on everywhere else.
		if (!onAndroid) {
			_myVariables.joystickUse = true;
		}

		_myVariables.versionNumber = currentVersion;

		// Works from the last listener down to the first, so each RemoveAt removes the tail and
		// the remaining indexes stay valid while the list shrinks.
		for (int i = Tracker.ST.gameVariables.questListeners.Count; i > 0; i--) { //Reverse so some lag is avoided
			Destroy (Tracker.ST.gameVariables.questListeners [i - 1]);
			Tracker.ST.gameVariables.questListeners.RemoveAt (i - 1);
		}

		// From here on, gameVariables reads the Database's quest, variable and recipe collections,
		// so the clears below go through it to the objects just assigned.
		Tracker.ST.gameVariables.myQuests = _myQuests;
		Tracker.ST.gameVariables.myVariables = _myVariables;
		Tracker.ST.gameVariables.myRecipes = _myRecipes;

		Tracker.ST.gameVariables.myRecipes.Clear ();
		Tracker.ST.gameVariables.myVariables.magicWords.Clear ();
		Tracker.ST.gameVariables.myVariables.usedPrefix.Clear ();
		Tracker.ST.gameVariables.myVariables.usedSuffix.Clear ();
		// Fills 99 placeholder entries, indexes 0 to 98, so each magic word slot can be addressed
		// and starts as "unlearned".
		for (int i = 0; i < 99; i++) {
			Tracker.ST.gameVariables.myVariables.magicWords.Add ("unlearned");
		}

		Tracker.ST.uiController.settingsToggle = true;
		// Clicking is re-enabled here for ToggleSettings and the setup that follows, then
		// disableAllClicking is turned back on below so the intro stays non-interactive until
		// SkipIntro clears it.
		SceneController.sceneController.disableAllClicking = false;
		SceneController.sceneController.disableUIClicking = false;
		SceneController.sceneController.clickingDeactivated = false;
		uiController.ToggleSettings ();

		for (int i = 0; i < dayNightController.rotationControllers.Count; i++) {

			dayNightController.rotationControllers [i].rotaterObject.SetActive (true);
		}

		uiController.questNum = 0;
		uiController.currentCharacter = partyController.partyMembers [0];
		uiController.characterStats = uiController.currentCharacter.GetComponent<EntityStats> ();
		Tracker.ST.cameraController.cameraMoveSpeed = 10f;
		Tracker.ST.cameraController.lerpMove = true;
		Tracker.ST.playerController.moveSpeed = 3.5f;
		Tracker.ST.playerController.anim.speed = 1f;
		Tracker.ST.gameVariables.myVariables.firstIntro = true;
		Time.timeScale = 1.0f;
		SceneController.sceneController.disableAllClicking = true;
		Tracker.ST.dayNightController.globalTime = 0.0;
		Tracker.ST.dayNightController.playTime = 0.0;


		// Records the current scene as a fresh entry in _lookupScene, with its global time taken
		// from the clock zeroed above (0). _sceneName is set to the cavern level that SkipIntro
		// moves the party into.
		SceneController.sceneController.thisScene = new SceneBase();
		_lookupScene.Add (SceneController.sceneController.thisScene);
		SceneController.sceneController.thisScene.sceneName = SceneController.sceneController.sceneName;
		SceneController.sceneController.thisScene.oldSceneGlobalTime = (float)Tracker.ST.dayNightController.globalTime;
		print ("Scene Name: " + SceneController.sceneController.sceneName);
		print (SceneController.sceneController.timelines.Count);
		_sceneName = "underground_Undermoor_Caverns_lvl1";


		ClearBlinkers ();
		Tracker.ST.playerController.myFakeRimLighterRenedrer = Tracker.ST.playerFakeRimLighterRenedrer;

        // Fires the one-time, item-change and moon-rise/fall trait hooks for every party member,
        // then recalculates equipment bonuses so the stats include any effect those traits apply.
        for(int i = 0; i < partyController.partyMembers.Count; i++)
        {
            partyController.allCharacterCC[i].featController.RunTraits("oneTime", "SendMessage");
            partyController.allCharacterCC[i].featController.RunTraits("onItemChange", "SendMessage");
            partyController.allCharacterCC[i].featController.RunTraits("moonRiseFall", "SendMessage");
            partyController.allCharacterStats[i].CalculateEquipmentBonuses();
        }

        uiController.SetInventoryOnlyState(false);
        ResetHighlightButtons();
    uiController.skillSelectionMenu.SetActive(false);

		TestBackwardsCompatibility ();

		// Hides the upper-left buttons, the button line-up and stats line-up entry 7 so the menu
		// starts clean for the intro.
		for (int i = 0; i < uiController.upperLeftButtons.Count; i++) {
			uiController.upperLeftButtons [i].SetActive (false);
		}
		for (int i = 0; i < uiController.buttonLineUp.Count; i++) {
			uiController.buttonLineUp [i].SetActive (false);
		}
		Tracker.ST.uiController.statsLineUp [7].SetActive (false);

		// avoidConditions is true only for the duration of this torch call and is cleared right
		// after it.
		toggleLight.avoidConditions = true;
		toggleLight.torchStatus = false;
		// With both flags false, ToggleTorch takes its third branch, so the new game starts with
		// the torch out (the flag set to true is flipped back by toggleLight.ToggleTorch).
		_myVariables._torchStatus = false;
		ToggleTorch ();
		toggleLight.avoidConditions = false;

	
		Tracker.ST.toggleLight.SetCampValues ();

		for (int i = 0; i < 6; i++) {
			Tracker.ST.uiController.ui_skillIndicators [i].SetActive (false);
		}

		// Waits one frame after the UI changes before preloading combat, re-running the hero's
		// texture swap and copying each member's first sprite into the player slot images.
		yield return new WaitForEndOfFrame ();

		SceneController.sceneController.loadNewArea.PreLoadCombat ();
        Tracker.ST.fullScreenBlocker.SetActive (false);
		Tracker.ST.partyController.partyMembers [0].GetComponent<SwappedTextures> ().Start ();
		Tracker.ST.partyController.SwapPlayerSprites ();
		for (int i = 0; i < partyController.partyMembers.Count; i++) {
			Tracker.ST.uiController.ui_playerSlotsI [i].sprite = partyController.allCharacterControllers [i].mySprites [0];
		}
		print ("CoL Version: " + _myVariables.versionNumber);

    }

	/// <summary>
	/// Acts on the pair (_myVariables._torchStatus, toggleLight.torchStatus). Both true clears the
	/// light's flag before toggling, both false sets it before toggling, and saved-on with the
	/// light off toggles directly, moving the torch image only when _flipX is set. Saved-off with
	/// the light on matches no branch and does nothing.
	/// </summary>
	public void ToggleTorch() {
		if (_myVariables._torchStatus && !toggleLight.torchStatus) {
			toggleLight.ToggleTorch (false);
			if (_myVariables._flipX) {
				torchImage.transform.localPosition = new Vector3 (-0.3f, 0.3f, 0f);
			}
		} else if (_myVariables._torchStatus && toggleLight.torchStatus) {
			torchImage.transform.localPosition = new Vector3 (-0.3f, 0.3f, 0f);
			toggleLight.torchStatus = false;
			toggleLight.ToggleTorch (false);
		} else if (!_myVariables._torchStatus && !toggleLight.torchStatus) {
			toggleLight.torchStatus = true;
			toggleLight.ToggleTorch (false);
		}
	}

	/// <summary>
	/// Ignored while the save/load tab or character creation is open. Otherwise it always plays the
	/// menu click at half the master volume, but the skip itself only runs once BeginIntroScrolling
	/// has set readyToSkipAnimation.
	/// </summary>
	public void SkipIntroAnimation() {
		if (Tracker.ST.uiController.saveLoadTab.activeSelf || Tracker.ST.uiController.characterCreationUI.activeSelf) {
			return;
		}
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[0], 0.5f*Tracker.ST.settingsController.masterSoundVolume);
		if (readyToSkipAnimation) {
			// Moves the version label's parent under the first intro button so it appears together
			// with the menu buttons.
			versionNumber.transform.parent.transform.SetParent(introButtons[0].transform);
			versionNumber.transform.parent.gameObject.SetActive(true);
			initiatingNewGame = true;
			// Stops the running scroll, then snaps the art to its end: first the anchored y is set
			// to targetPos, then the world y is set to screenBot's, which is the position the
			// scroll loop stops at.
			StopCoroutine (scrollIntro);
			Vector3 anchoredPos = introImage.anchoredPosition;
			anchoredPos.y = targetPos;
			introImage.anchoredPosition = anchoredPos;

			introImage.transform.position = new Vector3(introImage.transform.position.x, screenBot.transform.position.y, 0);

			print ("Target Pos: " + targetPos.ToString ());

			print ("Anchored Pos Y: " + introImage.anchoredPosition.y.ToString ());

			for (int i = 0; i < introButtons.Count; i++) {
				introButtons [i].SetActive (true);
			}
			if (introImage.gameObject.activeSelf) {
				StartCoroutine (Tracker.ST.gameVariables.SlowDropUIOBject (introLogo, 50f * Tracker.ST.uiController.canvasScale, introLogo.transform.position, 1.5f));
			}
			// After at least 20 hours played, and only on platforms other than Android and Apple,
			// the review request is lined up horizontally with child 4 of the second intro button
			// and shown.
			if (PlayerPrefs.GetInt ("HoursSpentInGame") >= 20) {
				if (!onAndroid && !onApple) {
					Tracker.ST.leaveReviewRequest.transform.position = new Vector3 (introButtons [1].transform.GetChild (4).transform.position.x, Tracker.ST.leaveReviewRequest.transform.position.y, Tracker.ST.leaveReviewRequest.transform.position.z);
					Tracker.ST.leaveReviewRequest.gameObject.SetActive (true);
				}
			}
			// Turns off the art's click, Escape and Enter handlers and clears
			// readyToSkipAnimation, so any later press only plays the click sound and cannot run
			// the skip again.
			introImage.GetComponent<Button> ().enabled = false;
			introImage.GetComponent<EscController> ().enabled = false;
			introImage.GetComponent<EnterController> ().enabled = false;
			readyToSkipAnimation = false;
			introImagePullback.gameObject.SetActive(false);
			Tracker.ST.cameraController.SetCameraFloorSizes();
			Tracker.ST.uiJoystickController.SetWindowState ("MainMenu");
			SetMenuButtons ();
		}
	}

	/// <summary>
	/// Starts with the volume at zero and waits in real time, so the delay still ends while
	/// Time.timeScale is 0 during the intro. Playback then starts 1.5 s into the clip at the master
	/// music volume.
	/// </summary>
	IEnumerator PlayStartingMusic() {
		introAudioSource.volume = 0f;
		yield return new WaitForSecondsRealtime (0.35f);
		introAudioSource.clip = introAudioClip;
		introAudioSource.time = 1.5f;
		introAudioSource.volume = 1f * Tracker.ST.settingsController.masterMusicVolume;
		introAudioSource.Play ();
		yield return null;
	}

	/// <summary>
	/// The first two waits use scaled time and therefore have to come before timeScale is set to 0,
	/// or they would never finish. The scroll then runs entirely on unscaled time.
	/// </summary>
	IEnumerator BeginIntroScrolling(RectTransform thisRect, float extraDelay=0) {
		print ("*******************************************************************--------------=============================================");
		yield return new WaitForSeconds(0.05f);

		yield return new WaitForSeconds (extraDelay);
		Tracker.ST.cameraController.SetCameraFloorSizes();

		// Moves the intro art up one level in the hierarchy and puts the pullback art under the
		// same new parent, so the two move independently.
		introImage.transform.SetParent(introImage.transform.parent.parent);
		introImagePullback.transform.SetParent(introImage.transform.parent);

		// targetPos is one screen height in canvas units, below the origin. For example, a
		// 1080-pixel-high screen with canvasScale 2 gives -540.
		targetPos = -(Screen.height / Tracker.ST.uiController.canvasScale);
		Time.timeScale = 0;
		yield return new WaitForSecondsRealtime(.3f);
		// The skip becomes available only after 0.3 real seconds of the frozen-time pause.
		readyToSkipAnimation = true;

		Vector3 currentPos = thisRect.anchoredPosition;

		Vector3 introArtPositionPullback = introImagePullback.anchoredPosition;
		float transitionSpeed = 0;
		float timer = 0;

		float pullBackOffset = 0;

		// Scales speed by the distance still to cover, divided by 285. With 570 units to go, the
		// mod is 2: speed grows by 3 units per second each second and stops growing at 100 units
		// per second.
		float maxSpeedMod = Vector2.Distance (introImage.transform.position, screenBot.transform.position) / (260+25);
		while (introImage.transform.position.y != screenBot.transform.position.y) {
			float step = transitionSpeed * Time.unscaledDeltaTime;
			float tempPosX = introImage.transform.position.x;
			introImage.transform.position = Vector3.MoveTowards (introImage.transform.position, screenBot.transform.position, step);
			// After 3 seconds the pullback multiplier grows by 0.5 per second until it passes 1.2
			// (about 2.4 s more), so the pullback layer starts moving late and slower than the
			// main art.
			if (timer > 3f && pullBackOffset < 1.2f) {
				pullBackOffset += (1f * Time.unscaledDeltaTime)/2f;
			}
			introArtPositionPullback.y = Mathf.MoveTowards (introArtPositionPullback.y, targetPos, step*pullBackOffset);
			if (transitionSpeed < 50 * maxSpeedMod) {
				transitionSpeed += 1.5f * maxSpeedMod * Time.unscaledDeltaTime;
			}
			// Puts the x position back each frame so MoveTowards only affects height; the art does
			// not drift sideways toward screenBot.
			introImage.transform.position = new Vector3(tempPosX, introImage.transform.position.y, 0);
			introImagePullback.anchoredPosition = introArtPositionPullback;
			timer += 1f * Time.unscaledDeltaTime;
			yield return new WaitForEndOfFrame ();
			// Stops once within 1 unit, because the exact equality test in the loop condition may
			// never be met with float steps.
			if (Mathf.Abs(introImage.transform.position.y - screenBot.transform.position.y) < 1f) {
				break;
			}
		}

		for (int i = 0; i < introButtons.Count; i++) {
			introButtons [i].SetActive (true);
		}
		// This end sequence repeats SkipIntroAnimation's, except that the review request here is
		// not limited by platform. timeScale is left at 0 and is only set back to 1 in
		// SetInitialData.
		if (introImage.gameObject.activeSelf) {
			StartCoroutine (Tracker.ST.gameVariables.SlowDropUIOBject (introLogo, 50f * Tracker.ST.uiController.canvasScale, introLogo.transform.position, 1.5f));
		}
		if (PlayerPrefs.GetInt ("HoursSpentInGame") >= 20) {
			Tracker.ST.leaveReviewRequest.transform.position = new Vector3 (introButtons [1].transform.GetChild (4).transform.position.x, Tracker.ST.leaveReviewRequest.transform.position.y, Tracker.ST.leaveReviewRequest.transform.position.z);
			Tracker.ST.leaveReviewRequest.gameObject.SetActive (true);
		}
		Tracker.ST.uiJoystickController.SetWindowState ("MainMenu");
		SetMenuButtons ();
		yield return null;
	}

	/// <summary>
	/// StopAllCoroutines ends every coroutine started on this component, including the intro scroll
	/// and any unfinished SetInitialData, before the cavern start state is applied.
	/// </summary>
	public void SkipIntro() {

		StopAllCoroutines ();
		skipButton.gameObject.SetActive (false);
		Tracker.ST.settingsCover.gameObject.SetActive (true);

		Tracker.ST.uiController.scrollController.InstantClose ();
		Tracker.ST.playerController.anim.SetBool ("Falling", false);
		Tracker.ST.playerController.anim.SetBool ("Sleeping", false);
		Tracker.ST.playerController.anim.SetBool ("Sitting", false);
		Tracker.ST.playerController.anim.SetFloat ("MoveX", 0);
		Tracker.ST.uiController.scrollController.gameObject.SetActive (false);

		SceneController.sceneController.sceneName = "underground_Undermoor_Caverns_lvl1";

		Tracker.ST.dayNightController.currentTimeOfDay = 0.5f;
		Tracker.ST.dayNightController.SetSceneType ("Underground");

		// Adds the dog companion only if it is missing, so calling this again cannot add it twice.
		// The empty-weapon call then assumes the party has a second member at index 1.
		if (!Parser.IsHeroInParty (_heroBase, "Arbo")) {
			Tracker.ST.partyController.AddNewMemberToParty ("Arbo", false, "Dog", false);
		}

		partyController.SetEmptyWeapon (Tracker.ST.partyController.allCharacterStats [1]);

		// The index found for the "Seeking The Light" quest is used directly on
		// defaultQuestHolder's quest list.
		int thisQ = Parser.GetQuestNum (Tracker.ST.database.defaultQuestHolder.myQuests, "Seeking The Light");
		Tracker.ST.uiController.AddQuest (Tracker.ST.database.defaultQuestHolder.myQuests [thisQ], false, false);

		// Uses the same camera offset as in SetInitialData: the player at (15, -35) puts the
		// camera at (15.5, -34.75, -25).
		Tracker.ST.player.transform.position = new Vector3 (15, -35, -1);
		Tracker.ST.playerController.pos = new Vector3 (15, -35, -1);

		Tracker.ST.cameraController.thisCamera.transform.position = new Vector3 (15.5f, -34.75f, -25f);
		// Clears the clicking lock that SetInitialData set for the intro and ends the intro state.
		SceneController.sceneController.disableAllClicking = false;
		Tracker.ST.gameVariables.passThroughScene = false;
		runningIntro = false;
		// Lights the torch only if it is out, so the cavern always starts lit.
		if (!Tracker.ST.toggleLight.torchStatus) Tracker.ST.toggleLight.ToggleTorch (false);
		Tracker.ST.uiController.aMenuIsOpen = false;


	}





}
