/*
 * Copies a loaded save, held on Database in fields such as _myVariables, _heroBase and _myQuests,
 * into the live scene objects reached through the Tracker.ST singleton. It runs in stages: it
 * first resets leftover UI, camera, tutorial and camping state, then fills null or short save
 * lists with defaults, then rebuilds the party and copies each hero's stats into it, and then
 * restores time of day, the level, quests, stat bars, traits and inventory. Several stages index
 * parallel lists by the same i (the _heroBase list, the partyController lists, ui_playerSlots and
 * statSliders), so their order must match. The order of stages matters: GenerateParty must run
 * before the hero copy loop, and CreateStatSliders must run before the slider loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class Database : MonoBehaviour
{
	/// <summary>
	/// Reads many Database fields and writes into both those fields and the Tracker.ST objects, so
	/// it expects the save to be already parsed into _myVariables, _heroBase, _myQuests, _myRecipes
	/// and _questNum.
	/// </summary>
	public void DistributeTransferData()
	{
		// The first block clears transient flags and panels that may still be set from a running
		// session, so that loading over an active game starts from a neutral UI.
		Tracker.ST.leaveReviewRequest.gameObject.SetActive( false );
		// The flag is cleared after use, so ResetCameraAfterWindowed runs once each time
		// redoCamera is set.
		if (redoCamera)
		{
			Tracker.ST.cameraController.ResetCameraAfterWindowed();
			redoCamera = false;
		}

		Tracker.ST.toggleLight.tiredText.transform.parent.gameObject.SetActive( false );
		Tracker.ST.uiController.bookController.infoMode = false;
		Tracker.ST.uiController.bookController.subInfoMode = false;
		Tracker.ST.uiController.bookController.returnMode = false;

		Tracker.ST.gameVariables.autoTooltip = false;
		Tracker.ST.uiController.buyingTraits = false;
		Tracker.ST.uiController.lookingAtTraits = false;
		Tracker.ST.uiController.lookingAtNewAbilities = false;
		partyController.itemStartNum = 0;
		Tracker.ST.playerController.hiddenBeforeCombat = false;
		Tracker.ST.uiController.quickSlotLineUp[0].SetActive( false );
		Tracker.ST.uiController.scrollController.finished = true;
		Tracker.ST.cameraController.ResetCameraToOriginalSize();

		// Unity objects compare false once destroyed, so entries that are already gone are
		// skipped. The list itself is not cleared here.
		foreach (var eo in Tracker.ST.playerController.myEntityController.extraOutliners)
		{
			if (eo)
			{
				Destroy( eo.gameObject );
			}
		}

		Tracker.ST.abilityDetails.zoomLightRangeBonus = 2f;
		// This hides indicators 0 to 5, so ui_skillIndicators must hold at least six entries.
		for (int i = 0; i < 6; i++)
		{
			Tracker.ST.uiController.ui_skillIndicators[i].SetActive( false );
		}
		Tracker.ST.playerController.myEntityController.interruptFade = true;
		introLogo.gameObject.SetActive( false );
		// Each intro button is hidden and reparented under introImage, which puts them all back
		// under one parent.
		for (int i = 0; i < introButtons.Count; i++)
		{
			introButtons[i].SetActive( false );
			introButtons[i].transform.SetParent( introImage );
		}
		Tracker.ST.sellMenu.SetActive( false );
		if (SceneController.sceneController.tutorialContainer)
		{
			SceneController.sceneController.tutorialContainer.gameObject.SetActive( false );
		}
		// Both tutorial references are nulled before every UI tutorial is hidden, so no tutorial
		// resumes after the load.
		Tracker.ST.tutorialManager.onHoldTutorial = null;
		Tracker.ST.tutorialManager.activeTutorial = null;
		for (int i = 0; i < Tracker.ST.tutorialManager.uiTutorials.Count; i++)
		{
			Tracker.ST.tutorialManager.uiTutorials[i].gameObject.SetActive( false );
		}

		uiController.creditsToggle = false;
		initiatingNewGame = false;
		Tracker.ST.buffController.statList.Clear();
		Tracker.ST.uiController.currentStash = null;
		Tracker.ST.uiController.currentStashC = null;
		// This indexes buttonLineUp[7], so the lineup needs at least eight entries.
		uiController.buttonLineUp[3].transform.position = uiController.buttonLineUp[7].transform.position; //for some reason if you need to go back through a loaded save it break shit.
		// The loop walks backward so that RemoveAt never shifts an index that is still to be
		// visited. Only an entry whose first string equals that of the entry just before it is
		// removed, so only adjacent repeats collapse; first strings A,A,B,A become A,B,A. Each
		// InfoBase needs a non-empty strings list.
		for (int i = _myVariables.infoBases.Count - 1; i > -1; i--)
		{
			if (i != 0 && _myVariables.infoBases[i].strings[0] == _myVariables.infoBases[i-1].strings[0])
			{
				_myVariables.infoBases.RemoveAt( i );
			}
		}
		
		ClearSpellData();
		Tracker.ST.cameraController.cameraMoveSpeed = 10f;
		Tracker.ST.uiController.currentSkill = 0;
		// This needs at least five dropdown options; the image of option 4 and the cached spell
		// image are cleared together.
		uiController.actionDropdown.options[4].image = null;
		uiController.lastSpellImage = null;
		uiController.skillSelectionMenu.transform.GetChild( 0 ).transform.GetChild( 4 ).gameObject.transform.GetChild( 7 ).gameObject.SetActive( false );

		// X FLIPPED OR NOT FOR HEROES
		for (int i = 0; i < _lookupScene.Count; i++)
		{
			// Saves without per-hero flip data get one false per hero name. An existing list is
			// left as it is, even if it is shorter than _lookup_heroNames.
			if (_lookupScene[i]._lookup_entityFlipX == null)
			{
				_lookupScene[i]._lookup_entityFlipX = new List<bool>();
				for (int z = 0; z < _lookupScene[i]._lookup_heroNames.Count; z++)
				{
					_lookupScene[i]._lookup_entityFlipX.Add( false );
				}
			}
		}

		Tracker.ST.gameVariables.globalStatChangesList.Clear();
		uiController.shopTabActive = false;

		// CLEAR THE PARTY UI SLOTS AFTER LOADING A SAVE AND CLICKING NEW GAME FROM THE PAUSE MENU

		Sprite item = uiController.blankItem.GetComponent<SpriteRenderer>().sprite;
		// Only slots 1 to 5 are reset to the blank sprite and live tint; slot 0 is left as it is
		// here.
		for (int i = 1; i < 6; i++)
		{
			Image a = uiController.ui_playerSlots[i].GetComponent<Image>();
			a.sprite = item;
			a.color = partyController.liveTint;
			uiController.ui_playerSlots[i].GetComponent<RectTransform>().localScale = uiController.scaleFixer;
		}

		DenaturePartyCollection(); // CLEAR D.O.N.O.T AND NO-MORE-INFECT

		for (int i = 0; i < _heroBase.Count; i++)
		{
			// Any hero with no revised starting ability list gets an empty one, so later code can
			// add to it without a null check.
			Parser.GetHeroBase( _heroBaseCollection, _heroBase[i].originalName );
			if (_heroBase[i].myRevisedStartingAbilities == null)
			{
				_heroBase[i].myRevisedStartingAbilities = new List<string>();
			}
		}

		// If the game was camping, the camping state is undone: the player object, its renderers,
		// the light culling mask, the joystick setting and the torch animation are restored.
		if (toggleLight.camping)
		{
			toggleLight.camping = false;
			uiController.ToggleCampingUI();
			Tracker.ST.player.SetActive( true );
			Tracker.ST.shadowingLight.cullingMask = toggleLight.shadowingLightMask;
			Tracker.ST.playerController.mySpriteRenderer.enabled = true;
			Tracker.ST.playerController.myShadowSpriteRenderer.enabled = true;
			Tracker.ST.playerController.mySpriteMask.enabled = true;
			Tracker.ST.playerController.myFakeRimLighterRenedrer.enabled = true;
			uiController.ToggleButtonLineup();
			uiController.joyStick.SetActive( Tracker.ST.gameVariables.myVariables.joystickUse );
			uiController.joyStickButton.SetActive( Tracker.ST.gameVariables.myVariables.joystickUse );

			Tracker.ST.playerController.myCollider.size = new Vector2( 0.95f, 0.95f );
			Tracker.ST.playerController.combatSafety = 0f;
			uiController.aFloatingMenuIsOpen = false;
			uiController.ToggleButtonLineup();
			partyController.spreading = false;

			toggleLight.torchAnimation.gameObject.SetActive( true );
		}
		// combatSafety is set to 2 here, which replaces the 0 written inside the camping branch.
		Tracker.ST.playerController.spotTicker = 0f;
		Tracker.ST.playerController.rapidTicker = 0f;
		Tracker.ST.playerController.combatSafety = 2f;
		Tracker.ST.playerController.manualSearchTicker = 0f;
		uiController.musicParticles.gameObject.SetActive( false );

		// A play time under one second counts as a fresh game.
		if (_myVariables._playTime < 1f)
		{
			//incase we are starting a new game before any transfer data was loaded, we need to send the player back to their 
			// starting point
			_myVariables._playerLocationX = transferData.playerLocationX;
			_myVariables._playerLocationY = transferData.playerLocationY;
			_myVariables._playerLocationZ = transferData.playerLocationZ;
		}

		// Saved activation counts are matched to the children of universalInvoker by position. The
		// child order must match the saved list, and every saved index needs a child.
		Tracker.ST.playerController.abilityTicker = 9.5f;
		for (int i = 0; i < _myVariables.invokerActivationCounts.Count; i++)
		{
			Tracker.ST.universalInvoker.transform.GetChild( i ).GetComponent<Invoker>().activationCount = _myVariables.invokerActivationCounts[i];
		}

		// When there are no saved pointers, one "0-0-0" pointer is added for each tooltip alert,
		// so both lists keep the same length.
		if (_myVariables.tooltipPointers == null)
		{
			_myVariables.tooltipPointers = new List<string>();
			for (int i = 0; i < _myVariables.tooltipAlerts.Count; i++)
			{
				_myVariables.tooltipPointers.Add( "0-0-0" );
			}
		}

		// A count of zero is treated as unset and replaced by 240.
		if (_myVariables.inventoryItemCount == 0)
		{
			_myVariables.inventoryItemCount = 240;
		}
		if (_myVariables.formationNames == null)
		{
			_myVariables.formationNames = new List<string>();
		}
		// formationNames is padded with empty strings to at least 12 entries; longer lists are
		// kept whole.
		while (_myVariables.formationNames.Count < 12)
		{
			_myVariables.formationNames.Add( "" );
		}

		// These assign list references rather than copies, so the message queuer and _myVariables
		// share the same tooltip lists.
		Tracker.ST.messageQueuer.tooltipAlerts = _myVariables.tooltipAlerts;
		Tracker.ST.messageQueuer.tooltipPointers = _myVariables.tooltipPointers;
		uiController.tooltipNum = _myVariables.tooltipNum;
		uiController.infoTipNum = _myVariables.infoTipNum;
		uiController.detailedInfoTipNum = _myVariables.detailedInfoTipNum;

		//randomly decipherable secret combat words
		for (int i = Tracker.ST.gameVariables.myVariables.magicWords.Count-1; i < 99; i++)
		{
			Tracker.ST.gameVariables.myVariables.magicWords.Add( "unlearned" );
		}

		// Each statTracker list that is null gets an empty list, so later Add and Contains calls
		// don't throw.
		if (Tracker.ST.gameVariables.myVariables.statTracker == null)
		{ Tracker.ST.gameVariables.myVariables.statTracker = new StatTracker(); }
		if (Tracker.ST.gameVariables.myVariables.statTracker.oresGotten == null)
		{ Tracker.ST.gameVariables.myVariables.statTracker.oresGotten = new List<string>(); }
		if (Tracker.ST.gameVariables.myVariables.statTracker.moonsVisited == null)
		{ Tracker.ST.gameVariables.myVariables.statTracker.moonsVisited = new List<string>(); }
		if (Tracker.ST.gameVariables.myVariables.statTracker.potionsBrewed == null)
		{ Tracker.ST.gameVariables.myVariables.statTracker.potionsBrewed = new List<string>(); }
		if (Tracker.ST.gameVariables.myVariables.statTracker.obelisksFound == null)
		{ Tracker.ST.gameVariables.myVariables.statTracker.obelisksFound = new List<string>(); }
		if (Tracker.ST.gameVariables.myVariables.statTracker.guardsTalkedTo == null)
		{ Tracker.ST.gameVariables.myVariables.statTracker.guardsTalkedTo = new List<string>(); }
		if (Tracker.ST.gameVariables.myVariables.statTracker.emeriskTalkedTo == null)
		{ Tracker.ST.gameVariables.myVariables.statTracker.emeriskTalkedTo = new List<string>(); }
		if (Tracker.ST.gameVariables.myVariables.statTracker.kalindraurTalkedTo == null)
		{ Tracker.ST.gameVariables.myVariables.statTracker.kalindraurTalkedTo = new List<string>(); }

		if (Tracker.ST.gameVariables.myVariables.strippedEnchants == null)
		{ Tracker.ST.gameVariables.myVariables.strippedEnchants = new List<ItemAttributeModifier>(); }

		// When skillNames is missing, it gets the same fixed string once for each default skill,
		// so its length matches defaultSkillsHolder.mySkills.
		if (Tracker.ST.gameVariables.myVariables.skillNames == null)
		{ Tracker.ST.gameVariables.myVariables.skillNames = new List<string>();
			for (int i = 0; i < defaultSkillsHolder.mySkills.Count; i++)
			{
				Tracker.ST.gameVariables.myVariables.skillNames.Add( "Lannon" );
			}
		}
		thePlayer.GetComponent<SpriteRenderer>().flipX = _myVariables._flipX;

		// IMPORT ALL HERO STUFF //
		partyController.allCharacterStats.Clear();
		partyController.allCharacterControllers.Clear();
		partyController.allCharacterCC.Clear();

		if (_inventoryItemsSB == null)
		{
			_inventoryItemsSB = new List<StashBase>();
		}
		print ("SB COunt: " + _inventoryItemsSB.Count.ToString());

		partyController.GenerateParty();

		print ("About to distribute stuff to players");

		// For each hero, statChangeBase is cleared first so that the saved changes re-applied
		// below don't stack on old ones. After that, every saved field is copied into the live
		// EntityStats.
		for (int i = 0; i < _heroBase.Count; i++)
		{
			var cs = partyController.allCharacterStats[i];
			cs.statChangeBase.Clear();
			cs.LVL = _heroBase[i].LVL;
			cs.STR = _heroBase[i].STR;
			cs.AGI = _heroBase[i].AGI;
			cs.SPI = _heroBase[i].SPI;
			cs.MND = _heroBase[i].MND;
			cs.RES = _heroBase[i].RES;
			cs.SPD = _heroBase[i].SPD;
			cs.enhancedSTR = _heroBase[i].enhancedSTR;
			cs.enhancedAGI = _heroBase[i].enhancedAGI;
			cs.enhancedSPI = _heroBase[i].enhancedSPI;
			cs.enhancedMND = _heroBase[i].enhancedMND;
			cs.enhancedRES = _heroBase[i].enhancedRES;
			cs.enhancedSPD = _heroBase[i].enhancedSPD; 
			cs.maxHP = _heroBase[i].maxHP;
			cs.hitPoints = _heroBase[i].hitPoints;
			cs.entityController.entityState = _heroBase[i].entityState;
			// A hero with zero or less HP is marked dead and tinted. The slider loop further down
			// clears these marks again when HP is above zero.
			if (cs.hitPoints <= 0f)
			{
				partyController.allCharacterCC[i].isDead = true;
				partyController.allCharacterControllers[i].ClearDeadCampRoles();
				partyController.allCharacterControllers[i].entityState.dead = true;
				uiController.ui_playerSlots[i].GetComponent<Image>().color = partyController.deadTint;
			}
			cs.maxMP = _heroBase[i].maxMP;
			cs.manaPoints = _heroBase[i].manaPoints;
			
			cs.experiencePoints = _heroBase[i].experiencePoints;
			cs.skillPoints = _heroBase[i].skillPoints;
			cs.abilityPoints = _heroBase[i].abilityPoints;
			cs.traitPoints = _heroBase[i].traitPoints;
			cs.displayName = _heroBase[i].renamedName;
			cs.myQuickChoices = _heroBase[i].myQuickChoices;
			
			// The skill, ability, spell and trait lists are assigned, not copied, so the
			// skillsHolder, the featController's allTraits and the hero base all end up sharing
			// the hero base's lists.
			if (partyController.allCharacterStats[i].skillsHolder.myTraits == null) { partyController.allCharacterStats[i].skillsHolder.myTraits = new List<TraitBase>(); }
			if (_heroBase[i].myTraits == null) { _heroBase[i].myTraits = new List<TraitBase>(); }

			partyController.allCharacterStats[i].skillsHolder.mySkills = _heroBase[i].mySkills;
			partyController.allCharacterStats[i].skillsHolder.myAbilities = _heroBase[i].myAbilities;
			partyController.allCharacterStats[i].skillsHolder.mySpells = _heroBase[i].mySpells;
			partyController.allCharacterStats[i].skillsHolder.myTraits = _heroBase[i].myTraits;
			partyController.allCharacterStats[i].heroBase = _heroBase[i];
			partyController.allCharacterStats[i].entityController.entityState = _heroBase[i].entityState;
			partyController.allCharacterStats[i].skillsHolder.myTraits = partyController.allCharacterStats[i].heroBase.myTraits;
			partyController.allCharacterStats[i].entityController.combatController.featController.allTraits = partyController.allCharacterStats[i].heroBase.myTraits;
			
			//does this hero have their own traits?  Probably
			partyController.allCharacterStats[i].AssignTraits();
			partyController.allCharacterStats[i].entityController.combatController.featController.RunTraits( "oneTime", "SendMessage" );
			partyController.allCharacterStats[i].entityController.combatController.featController.RunTraits( "dayNightChange", "Invoke" );
			
			// Any starting trait the hero lacks is looked up by name in defaultSkillsHolder and
			// added. Traits already in the list are not added again.
			if (partyController.allCharacterStats[i].myStartingTraits == null) { partyController.allCharacterStats[i].myStartingTraits = new List<string>(); }
			for (int g = 0; g < partyController.allCharacterStats[i].myStartingTraits.Count; g++)
			{
				if (Parser.GetTraitBase( partyController.allCharacterStats[i].skillsHolder.myTraits,
										partyController.allCharacterStats[i].myStartingTraits[g] ) == null)
				{
					partyController.allCharacterStats[i].skillsHolder.myTraits.Add( Parser.GetTraitBase( defaultSkillsHolder.myTraits,
						partyController.allCharacterStats[i].myStartingTraits[g] ) );
				}
			}

			// Saved stat changes are rebuilt on the character itself, which is why the ItemHolder
			// argument is null here.
			for (int g = 0; g < _heroBase[i].statChangeBase.Count; g++)
			{
				partyController.RegenerateStatChanges( cs, null, _heroBase[i].statChangeBase[g] );
			}
			// Item index g is matched to worn equipment slot g. An ItemHolder is fetched only when
			// the item has stat changes, and changes on items named "blank_item_1-1" are skipped.
			for (int g = 0; g < _heroBase[i].myStandardItems.Count; g++)
			{
				ItemHolder ih = null;
				if (_heroBase[i].myStandardItems[g].statChangeBase == null)
				{ _heroBase[i].myStandardItems[g].statChangeBase = new List<StatChangeBase>(); }

				if (_heroBase[i].myStandardItems[g].statChangeBase.Count > 0)
				{
					ih = cs.myWornEquipment[g].GetComponent<ItemHolder>();
				}
				for (int v = 0; v < _heroBase[i].myStandardItems[g].statChangeBase.Count; v++)
				{
					if (_heroBase[i].myStandardItems[g].prefabName != "blank_item_1-1")
					{
						partyController.RegenerateStatChanges( null, ih, _heroBase[i].myStandardItems[g].statChangeBase[v] );
					}
				}
			}
			// This call sits inside the hero loop, so it runs once per hero.
			Tracker.ST.partyController.MatchOutlinersToPlayer();
			
			// Have to re-adjust the lists to make sure it matches how I build the quickslots 
			while (cs.myQuickChoices.Count < 8)
			{ cs.myQuickChoices.Add( "Blank" ); }
		}

		// Known monsters with no trait list get an empty one.
		for (int i = 0; i < _knownMonsters.Count; i++)
		{
			if (_knownMonsters[i].monsterTraits == null)
			{ _knownMonsters[i].monsterTraits = new List<TraitBase>(); }
		}

		//VERSION UPATE ATTEMPT
		if (!GF.ParseVersionNumber( _myVariables.versionNumber ))
		{
			// The compatibility pass runs only when GF.ParseVersionNumber returns false for the
			// saved version string.
			TestBackwardsCompatibility();
		}

		// TIME OF DAY
		dayNightController.currentTimeOfDay = _myVariables._currentTimeOfDay;
		dayNightController.globalTime = _myVariables._globalTime;
		dayNightController.playTime = _myVariables._playTime;
		dayNightController.daysPassed = _myVariables._daysPassed;
		dayNightController.dayTime = _myVariables._dayTime;
		dayNightController.nightTime = _myVariables._nightTime;
		dayNightController.SetSceneType( _myVariables.m_locationState.ToString() );
		dayNightController.dayNightLog = _myVariables._dayNightLog;
		// The tick counter is rebuilt from the saved fraction of the day; for example, 0.5 with
		// cyclerPerDay 24 gives 12. The previous tracker is set to the same value so that both
		// start equal.
		dayNightController.currentTimeTracker = Mathf.RoundToInt( dayNightController.currentTimeOfDay * dayNightController.cyclerPerDay );
		dayNightController.previousTimeTracker = dayNightController.currentTimeTracker;
		partyController.goldCoins = _myVariables.goldCoins;
		// The level loads only after the day and night values above are restored.
		SceneController.sceneController.loadNewArea.LoadSavedLevel();

		// we clear before starting, because the wake up thing adds listeners to your current quests
		for (int i = Tracker.ST.gameVariables.questListeners.Count; i > 0; i--)
		{
			// Counting down from Count and using i-1 destroys and removes from the end of the
			// list, so the removals never shift the entries still to visit.
			Destroy( Tracker.ST.gameVariables.questListeners[i-1] );
			Tracker.ST.gameVariables.questListeners.RemoveAt( i-1 );
		}

		// The quest and recipe lists are shared by reference with the Database fields, and a null
		// recipe list is replaced by an empty one.
		Tracker.ST.gameVariables.myQuests = _myQuests;
		Tracker.ST.gameVariables.myRecipes = _myRecipes;
		if (Tracker.ST.gameVariables.myRecipes == null) { Tracker.ST.gameVariables.myRecipes = new List<RecipeList>(); }

		// From here on, Tracker.ST.gameVariables.myVariables is the same object as _myVariables.
		// The torch status is then pushed into toggleLight before ToggleTorch reads it.
		Tracker.ST.gameVariables.myVariables = _myVariables;
		Tracker.ST.gameVariables.myVariables._torchStatus = _myVariables._torchStatus;
		Tracker.ST.toggleLight.torchStatus = _myVariables._torchStatus;
		ToggleTorch();

		// QUESTS

		bool duringCamp = Tracker.ST.gameVariables.myVariables.savedInCamp;

		// A QuestListener is added to gameManager only for a phase that needs one and is not yet
		// completed. Each listener records its quest name, quest index i, phase index j, the phase
		// object and the trigger count it still needs.
		for (int i = 0; i < _myQuests.Count; i++)
		{
			for (int j = 0; j < _myQuests[i].phases.Count; j++)
			{
				if (_myQuests[i].phases[j].needsListener)
				{
					if (!_myQuests[i].phases[j].completed)
					{
						QuestListener ql = Tracker.ST.gameManager.AddComponent<QuestListener>();
						ql.remainingNumTrigger = _myQuests[i].phases[j].numberNeeded;
						ql.questLink = _myQuests[i].questName;
						ql.questNum = i;
						ql.phaseNum = j;
						ql.thisPhase = _myQuests[i].phases[j];
						Tracker.ST.gameVariables.questListeners.Add( ql );
					}
				}
			}
			_myQuests[i].SetQuestType();
		}

		// HIDING THE MENU
		uiController.scrollController.allowSettings = false;
		uiController.dialogueScroll.SetActive( false );
		SceneController.sceneController.disableAllClicking = false;
		// ToggleSettings flips the panel, so it is called only while the panel is showing, to
		// close it.
		if (Tracker.ST.uiController.settingsUIElements[0].activeSelf)
			uiController.ToggleSettings();
		uiController.creditsUIElements[0].SetActive( false );
		uiController.creditsToggle = false;

		// STATS BARS
		uiController.statSliders.Clear();
		// The sliders are rebuilt here, before the loop below reads statSliders[i] for each party
		// member.
		uiController.CreateStatSliders();

		// CAST STATS
		for (int i = 0; i < partyController.partyMembers.Count; i++)
		{
			// Start is called directly before the totals are read. Each bar shows current over
			// total, so 30 HP of 120 gives 0.25.
			partyController.allCharacterStats[i].Start();
			uiController.statSliders[i].transform.GetChild( 0 ).GetComponent<Slider>().value = partyController.allCharacterStats[i].hitPoints / partyController.allCharacterStats[i].totalMaxHP;
			uiController.statSliders[i].transform.GetChild( 1 ).GetComponent<Slider>().value = partyController.allCharacterStats[i].manaPoints / partyController.allCharacterStats[i].totalMaxMP;
			
			// A member with HP above zero is cleared of the dead marks set earlier. A petrified
			// member's slot gets a fixed sprite from mySprites.
			if (partyController.allCharacterStats[i].hitPoints > 0)
			{
				partyController.allCharacterCC[i].isDead = false;
				partyController.allCharacterControllers[i].entityState.dead = false;
				uiController.ui_playerSlots[i].GetComponent<Image>().color = partyController.liveTint;
				if (partyController.allCharacterCC[i].entityController.entityState.petrified)
				{
					uiController.ui_playerSlots[i].GetComponent<Image>().sprite = partyController.allCharacterCC[i].entityController.mySprites[239];
				}
			}
		}

		for (int i = 0; i < dayNightController.rotationControllers.Count; i++)
		{
			dayNightController.rotationControllers[i].rotaterObject.SetActive( true );
		}

		//Wow, the Quest Number was set AFTER we find out which quests to activate
		// so we were stuck with a prerequisite, but we then undo it with the save file
		// fixed by moving
		uiController.questNum = _questNum;
		// This needs at least one party member, and the UI points at the first one.
		uiController.currentCharacter = partyController.partyMembers[0];
		uiController.characterStats = uiController.currentCharacter.GetComponent<EntityStats>();

		// Mask Spriter X-Scale fix :\
		if (Tracker.ST.playerController.mySpriteRenderer.flipX)
		{
			// Only the flipped case sets a negative x scale on the mask; an unflipped sprite
			// leaves the mask's scale unchanged.
			Tracker.ST.playerController.mySpriteMask.transform.localScale = 
				new Vector3( -1, 1, 1 );
		}
		uiController.CheckQuestAlerts();

		// Each saved quest is matched by name to the default quests, and any default phases beyond
		// the saved count are appended. A save with 3 phases and a default of 5 gains phases 3 and
		// 4. These appended phases come after the listener pass above, so no listener is made for
		// them in this call.
		for (int i = 0; i < _myQuests.Count; i++)
		{
			for (int j = 0; j < defaultQuestHolder.myQuests.Count; j++)
			{
				if (defaultQuestHolder.myQuests[j].questName == _myQuests[i].questName)
				{
					if (_myQuests[i].phases.Count != defaultQuestHolder.myQuests[j].phases.Count)
					{
						for (int x = _myQuests[i].phases.Count; x < defaultQuestHolder.myQuests[j].phases.Count; x++)
						{
							_myQuests[i].phases.Add( defaultQuestHolder.myQuests[j].phases[x] );
						}
					}
				}
			}
		}

		// Clicking is turned back on only when the save was not made in camp.
		if (!duringCamp)
		{
			SceneController.sceneController.clickingDeactivated = false;
		}

		// HIDDEN OR NOT
		if (_myVariables.hidden)
		{
			// Each branch sets the entity's hidden flag to the opposite of the saved flag before
			// ToggleStealth(false) runs. The shader alpha ends at 0.5 for a hidden save and 1
			// otherwise.
			Tracker.ST.playerController.myEntityController.entityState.hidden = false;
			Tracker.ST.playerController.ToggleStealth(false);
			Tracker.ST.playerController.mySpriteRenderer.material.SetFloat( Tracker.ST.gameVariables.fade_ShaderAlpha, 0.5f );
		}
		else
		{
			Tracker.ST.playerController.myEntityController.entityState.hidden = true;
			Tracker.ST.playerController.ToggleStealth(false);
			Tracker.ST.playerController.mySpriteRenderer.material.SetFloat( Tracker.ST.gameVariables.fade_ShaderAlpha, 1f );
		}
		// The first light position is taken from the torch image's local x.
		Tracker.ST.playerController.lightPos[0] = torchImage.transform.localPosition.x;

		ClearBlinkers();

		// Traits for three event keys are run for every party member, and then equipment bonuses
		// are recalculated with the restored items and traits in place.
		for (int i = 0; i < partyController.partyMembers.Count; i++)
		{
			partyController.allCharacterCC[i].featController.RunTraits( "oneTime", "SendMessage" );
			partyController.allCharacterCC[i].featController.RunTraits( "onItemChange", "SendMessage" );
			partyController.allCharacterCC[i].featController.RunTraits( "moonRiseFall", "SendMessage" );
			partyController.allCharacterStats[i].CalculateEquipmentBonuses();
		}

		Tracker.ST.cameraController.lightRenderMaterial.SetFloat( "_DarkenEntities", 1f );
		SceneController.sceneController.TriggerCurse( false, false );

		// UI TEXT
		if (Tracker.ST.gameVariables.myVariables.infoBases == null)
		{ Tracker.ST.gameVariables.myVariables.infoBases = new List<InfoBase>(); }
		// AddRange copies the saved entries into the controller's own list, so this list is
		// separate from the saved one, though it holds the same InfoBase objects.
		Tracker.ST.uiController.infoController.infoBase.Clear();
		Tracker.ST.uiController.infoController.infoBase.AddRange(Tracker.ST.gameVariables.myVariables.infoBases);

		// The time scale is set back to 1, so a load made while the game was paused resumes at
		// normal speed.
		Time.timeScale = 1f;

		// The save is stamped with the current version only after the compatibility check has run,
		// so a later save records it.
		_myVariables.versionNumber = currentVersion;
		Tracker.ST.toggleLight.SetCampValues();

		// In camp, combatSafety is raised to 99, and the first party member is shown only if that
		// member is alive.
		if (duringCamp)
		{
			print ("WAS IN CAMP");
			Tracker.ST.playerController.combatSafety = 99;
			if (!Tracker.ST.partyController.allCharacterCC[0].isDead)
			{
				Tracker.ST.partyController.partyMembers[0].SetActive( true );
				print ("Setting " + Tracker.ST.partyController.partyMembers[0].name + " to visible");
			}
		}

		Tracker.ST.uiController.alertController.transform.GetChild( 4 ).GetComponent<Button>().interactable = true;

		// When no rain time is left, any rain still emitting is stopped.
		if (Tracker.ST.gameVariables.myVariables.rainTime <= 0f)
		{
			if (Tracker.ST.cameraController.rainParticles.emissionRate > 0f)
			{
				Tracker.ST.cameraController.rainParticles.emissionRate = 0f;
			}
		}

		for (int i = 0; i < Tracker.ST.partyController.allCharacterStats.Count; i++)
		{
			partyController.SetEmptyWeapon( Tracker.ST.partyController.allCharacterStats[i] );
		}

		//reload inventory expansion
		if (Tracker.ST.gameVariables.myVariables._inventoryExpandSize == 0)
		{
			// A size of zero is treated as unset and replaced by 15.
			Tracker.ST.gameVariables.myVariables._inventoryExpandSize = 15;
		}
		Tracker.ST.uiController.inventorySlots = Tracker.ST.gameVariables.myVariables._inventoryExpandSize;

		if (Tracker.ST.gameVariables.myVariables.uniquesObtained == null)
		{
			Tracker.ST.gameVariables.myVariables.uniquesObtained = new List<string>();
		}

		print ("5555555555555555555555555555555 Tracker.ST.uiController.inventorySlots: " + Tracker.ST.uiController.inventorySlots.ToString () + "*********************************** ");
		print ("5555555555555555555555555555555 Tracker.ST.uiController.ItemInvSlot: " + Tracker.ST.uiController.ItemInvSlot?.ToString () + "*********************************** ");
		// When the saved slot count differs from the number of ItemInvSlot entries, the actual
		// count wins and ToggleSlotSizes is called to resize.
		if (Tracker.ST.uiController.inventorySlots != Tracker.ST.uiController.ItemInvSlot.Count)
		{
			Tracker.ST.uiController.inventorySlots = Tracker.ST.uiController.ItemInvSlot.Count;
			Tracker.ST.uiController.ToggleSlotSizes();
		}

		Tracker.ST.uiJoystickController.dragObjectCheck = false;

		// An item follower is created for every worn equipment object of every character.
		for (int i = 0; i < Tracker.ST.partyController.allCharacterStats.Count; i++)
		{
			for (int g = 0; g < Tracker.ST.partyController.allCharacterStats[i].myWornEquipment.Count; g++)
			{
				Tracker.ST.uiController.CreateItemFollower( Tracker.ST.partyController.allCharacterStats[i].entityController, Tracker.ST.partyController.allCharacterStats[i].myWornEquipment[g] );
			}
		}

		// SwappedTextures.Start is called directly so that each member's textures are applied
		// again after the load.
		for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
		{
			Tracker.ST.partyController.partyMembers[i].GetComponent<SwappedTextures>().Start();
		}

		// Each party slot icon uses the first sprite of the matching character controller;
		// SwapPlayerSprites runs after the icons are set.
		for (int i = 0; i < partyController.partyMembers.Count; i++)
		{
			Tracker.ST.uiController.ui_playerSlotsI[i].sprite = partyController.allCharacterControllers[i].mySprites[0];
		}
		partyController.SwapPlayerSprites();

		// FINISHED
		print("FINISHED LOAD");
		// These lines print fixed separator markers to the Unity console at the end of the load.
		print("|||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||");
		print("|||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||");
		print("|||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||");
		print("|||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||");

	}
}
