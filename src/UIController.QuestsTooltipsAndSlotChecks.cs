/*
 * Handles what happens when an item is read, registers quests and their listeners, pages through
 * tooltip alerts, checks equip and stacking rules, and moves items between shared inventory slots.
 * ReadNote opens a book or scroll, or turns a "LearnSkill" string into skill progress, then queues
 * the item's take-triggers. AddQuest stores the quest, attaches a QuestListener for each pending
 * phase that needs one, and runs every listener's TestGoals, which CheckForQuestCompletion also
 * does. ShowNextTooltip and NextToolTip share the tooltipNum field with the message queuer's
 * lists. TestSwapStatRequirements and CheckForStacking read the firstItemWasInInv,
 * secondItemWasInInv, item1Base and item2Base fields, so callers must set them first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public partial class UIController : MonoBehaviour
{
	/// <summary>
	/// Works on currentItem's ItemBase through three exclusive branches: book-readable items,
	/// note-readable items, and unused LearnSkill items. invokeOnGenerate is split on '_', so
	/// "LearnSkill_X_5" gives skill name "X" at index 1 and 5 progress points at index 2. int.Parse
	/// throws if that third part is not a number.
	/// </summary>
	public void ReadNote ()
	{
		ItemBase iBase = currentItem.GetComponent<ItemHolder>().itemBase;

		string thisType = iBase.m_ItemType.ToString();
		
		if (iBase.canBeBookRead)
		{
			dialogueBook.GetComponent<BookController>().OpenBook(currentItem, currentItem.GetComponent<ItemHolder>().thisBook, currentItem.GetComponent<SpriteRenderer>().sprite, true);
			if (iBase.invokeOnGenerate.StartsWith("LearnSkill"))
			{
				print("Learning Skill: " + iBase.invokeOnGenerate);

				// The list is created on first use so that the per-name check below can run. It
				// stops the same character from learning twice from one book.
				if (iBase.charactersWhoUsed == null)
				{
					iBase.charactersWhoUsed = new List<string>();
				}

				bool somebodyLearned = false;
				// Index x is used in both partyMembers and allCharacterStats, so the two lists
				// must line up entry for entry.
				for (int x = 0; x < Tracker.ST.partyController.partyMembers.Count; x++)
				{
					if (!iBase.charactersWhoUsed.Contains(Tracker.ST.partyController.partyMembers[x].name) && !Tracker.ST.partyController.allCharacterStats[x].isAnimal)
					{
						// This flag is set only when a member has the skill and learns from it.
						string[] skillNames = iBase.invokeOnGenerate.Split('_');

						SkillBase sBase = Parser.GetSkillBase(Tracker.ST.partyController.allCharacterStats[x].skillsHolder.mySkills, skillNames[1]);

						// Only characters who already have the skill gain progress. Others are not
						// recorded, so they can still learn from the book later.
						if (sBase.doIHaveThisSkill)
						{
							somebodyLearned = true;
							sBase.skill_Progress += int.Parse(skillNames[2]);

							leveler.SetSkillLvl(Tracker.ST.partyController.allCharacterStats[x], Tracker.ST.partyController.allCharacterStats[x].gameObject, sBase);
							iBase.charactersWhoUsed.Add(Tracker.ST.partyController.partyMembers[x].name);

							// Flashes the member's party slot cyan for 3 seconds.
							BeginFlashCharacterIcon(Tracker.ST.uiController.ui_playerSlots[x], new Color(0f, 1f, 1f, 1f), 3f);
						}

					}
				}

				// The banner, log message and used flag happen only if at least one member gained
				// progress. The book branch never checks used, so repeat reads are limited only by
				// charactersWhoUsed.
				if (somebodyLearned)
				{
					Tracker.ST.gameVariables.ShowOverTopText("Learned " + iBase.setName + " Lore!", new Color(0f, 0.45f, 1f, 1f), 1f);
					string dispText = characterStats.displayName + "<color=#D742FF> has increased in </color><color=#AFFBFF>" + iBase.setName + " Lore</color>";
					if (SceneController.sceneController.inCombat)
					{
						// In combat the line also goes to the combat log. The message queue
						// receives it in either case.
						GF.AddMessage(dispText);
					}
					Tracker.ST.messageQueuer.messageQueue.Add(dispText);
					iBase.used = true;
				}
				
			}
		}
		else if (iBase.canBeNoteRead)
		{
			noteController.OpenScroll();
			noteScroll.SetActive(true);
			
		}
		else if (iBase.invokeOnGenerate.StartsWith("LearnSkill") && !iBase.used)
		{
			print("Learning Skill: " + iBase.invokeOnGenerate);

			string[] skillNames = iBase.invokeOnGenerate.Split('_');

			SkillBase sBase = Parser.GetSkillBase(characterStats.skillsHolder.mySkills, skillNames[1]);

			sBase.skill_Progress += int.Parse(skillNames[2]);

			leveler.SetSkillLvl(characterStats, characterStats.gameObject, sBase);
			StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Learned " + iBase.setName + " Lore!", Tracker.ST.player.transform, Vector3.zero, 2, 0.75f, Color.green, Color.black, true, false, 0.375f, true, 0, true));
			string dispText = characterStats.displayName + "<color=#D742FF> has increased in </color><color=#AFFBFF>" + iBase.setName + " Lore</color>";
			if (SceneController.sceneController.inCombat)
			{
				GF.AddMessage(dispText);
			}
			Tracker.ST.messageQueuer.messageQueue.Add(dispText);
			iBase.used = true;
		}

		// Runs after whichever branch was taken. Each non-empty trigger name is resolved and
		// queued, then blanked, so reading the item again queues nothing. Entries that are already
		// empty are skipped.
		if (iBase.activateTriggersOnTake != null)
		{
			for (int i = 0; i < iBase.activateTriggersOnTake.Count; i++)
			{
				if (iBase.activateTriggersOnTake[i] != "")
				{
					SceneController.sceneController.builtUpTriggers.Add(GF.GetTriggerByName(iBase.activateTriggersOnTake[i]));
				}
				iBase.activateTriggersOnTake[i] = "";
			}
		}

	}
	
	/// <summary>
	/// In combat this kills every combatant through combatCycler. Out of combat it flips camera
	/// lerping and steps Time.timeScale up by one. A scale of 8 is first set to 0, so 7 becomes 8
	/// and 8 wraps to 1.
	/// </summary>
	public void TestToggle ()
	{
		Tracker.ST.cameraController.ReApplyRenderTexture();
		if (sceneController.inCombat)
		{
			combatCycler.KillAll();
		}
		else
		{
			Tracker.ST.cameraController.lerpMove = !Tracker.ST.cameraController.lerpMove;
			if (Time.timeScale == 8)
			{
				Time.timeScale = 0;
			}
			print("Restarting Time 14");
			Time.timeScale++;
		}
	}

	/// <summary>
	/// Keeps at most one highlighter under questAlertHolder. It is added only while Parser reports
	/// alerts and lore is enabled, and the childCount check prevents duplicates.
	/// </summary>
	public void CheckQuestAlerts ()
	{
		if (Parser.CheckQuestAlerts(Tracker.ST.gameVariables.myQuests) && Tracker.ST.gameVariables.myVariables.loreEnabled)
		{
			if (questAlertHolder.childCount == 0)
			{
				print("NOT SEEN YET");
				GameObject alertObj = Instantiate(alertHighlighter, loreDropdown.gameObject.transform.position, Quaternion.identity);
				alertObj.transform.SetParent(questAlertHolder, true);
				alertObj.transform.localScale = loreDropdown.gameObject.transform.localScale;
				alertObj.SetActive(true);
			}
		}
		else
		{
			// Destroy is deferred to the end of the frame, so removing children while enumerating
			// the transform does not disturb the loop.
			foreach (Transform child in questAlertHolder)
			{
				Destroy(child.gameObject);
			}
		}
	}

	/// <summary>
	/// Returns null and changes nothing when Parser finds the quest already in database._myQuests.
	/// Otherwise it returns the instance that was actually stored.
	/// </summary>
	public QuestBase AddQuest (QuestBase quest, bool addAlerts, bool displayAlert)
	{
		print("Adding Quest: " + quest.questName);
		if (Parser.DoesQuestExist(database._myQuests, quest))
		{
			return null;
		}
		else
		{
			// The quest is set on the sacrificial prefab and the prefab is instantiated. The
			// questBase read back from the clone is what gets stored and returned, not the
			// argument itself. The clone is then destroyed, and the prefab keeps the assignment.
			database.sacrificalObject.GetComponent<SacrificialScript>().questBase = quest;
			
			GameObject holdyThingy = Instantiate(database.sacrificalObject, Vector3.zero, Quaternion.identity);
			
			QuestBase tempQuestBase = holdyThingy.GetComponent<SacrificialScript>().questBase;
			Destroy(holdyThingy);

			database._myQuests.Add(tempQuestBase);

			// Clears questsChecked on each nearby entity so they evaluate quests again with the
			// new one present.
			for (int i = 0; i < SceneController.sceneController.nearbyEntityController.Count; i++)
			{
				SceneController.sceneController.nearbyEntityController[i].questsChecked = false;
			}

			for (int i = 0; i < tempQuestBase.phases.Count; i++)
			{
				// Only phases that need a listener and are not completed get one. Each listener is
				// added as a component on gameManager and also recorded in questListeners.
				if (tempQuestBase.phases[i].needsListener && !tempQuestBase.phases[i].completed)
				{
					QuestListener listener = Tracker.ST.gameManager.AddComponent<QuestListener>();
					listener.remainingNumTrigger = tempQuestBase.phases[i].numberNeeded;
					listener.questLink = tempQuestBase.questName;
					// The quest index is looked up after the Add above, so the new quest can be
					// found.
					listener.questNum = Parser.GetQuestNum(database._myQuests, tempQuestBase.questName);
					listener.phaseNum = i;
					listener.thisPhase = tempQuestBase.phases[i];
					Tracker.ST.gameVariables.questListeners.Add(listener);
				}
			}
			if (addAlerts)
			{
				CheckQuestAlerts();
			}

			if (displayAlert)
			{
				print("Opening Alert from UIController Quest Add");
				alertController.OpenAlert("A new quest has been added!", 0f, false, tempQuestBase.questName, true, true, false, null, true);
				Tracker.ST.uiJoystickController.ShakeGamePad(0.1f, 0.5f, 0.5f);
			}

			// Every listener, new ones included, tests its goals at once, so goals that are
			// already met register right away.
			for (int i = 0; i < Tracker.ST.gameVariables.questListeners.Count; i++)
			{
				Tracker.ST.gameVariables.questListeners[i].TestGoals();
			}

			// Plays menu sound 3 at 0.45 times the master volume.
			Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[3], 0.45f * Tracker.ST.settingsController.masterSoundVolume);

			return tempQuestBase;
		}
	}

	public void ActivateTooltipButton ()
	{
	}
	/// <summary>
	/// ShowNextTooltip calls this once the last tooltip is reached.
	/// </summary>
	public void DeactivateTooltipButton ()
	{
		toolTipActive = false;
	}

	/// <summary>
	/// Does nothing while any click-blocking flag is set. Out of combat it shows the tooltip at
	/// tooltipNum and records it as the furthest seen. In combat it may instead offer a
	/// binary-choice prompt.
	/// </summary>
	public void ShowNextTooltip (GameObject thisTooltip)
	{
		if (SceneController.sceneController.disableUIClicking || SceneController.sceneController.disableAllClicking || SceneController.sceneController.clickingDeactivated)
		{
			return;
		}
		showingInfo = true;
		if (Tracker.ST.messageQueuer.tooltipAlerts.Count == 0)
		{
			// Child 3 of the alert is hidden when there are no tooltips at all.
			alertController.transform.GetChild(3).gameObject.SetActive(false);
		}
		detailedUIInfoUIElements[0].SetActive(false);
		if (!SceneController.sceneController.inCombat)
		{
			// With an empty list, Mathf.Clamp(0, 0, -1) gives -1. The counter then reads "0 / 0",
			// and the else branch below opens the alert with null text.
			tooltipNum = Mathf.Clamp(tooltipNum, 0, Tracker.ST.messageQueuer.tooltipAlerts.Count - 1);
			print("Opening Alert from UIController Tooltip");
			if (Tracker.ST.messageQueuer.tooltipAlerts.Count > 0)
			{
				// Text of 250 characters or more is opened with true as the fifth OpenAlert
				// argument instead of false. The other arguments are the same.
				if (Tracker.ST.messageQueuer.tooltipAlerts[tooltipNum].Length < 250)
				{
					alertController.OpenAlert(Tracker.ST.messageQueuer.tooltipAlerts[tooltipNum], 0f, true, "", false, false, false, null, true);
				}
				else
				{
					alertController.OpenAlert(Tracker.ST.messageQueuer.tooltipAlerts[tooltipNum], 0f, true, "", true, false, false, null, true);
				}
			}
			else
			{
				alertController.OpenAlert(null, 0f, false, "", false, false, false, null, false);
			}
			// Together the two tests mean tooltipNum is exactly the last index.
			if (Tracker.ST.messageQueuer.tooltipAlerts.Count - 1 >= tooltipNum && Tracker.ST.messageQueuer.tooltipAlerts.Count - 1 == tooltipNum)
			{
				DeactivateTooltipButton();
			}

			alertController.tooltipNumbers.text = (tooltipNum + 1).ToString() + " / " + Tracker.ST.messageQueuer.tooltipAlerts.Count.ToString();
			alertController.transform.GetChild(0).gameObject.SetActive(true);
			alertController.transform.GetChild(1).gameObject.SetActive(true);
			alertController.transform.GetChild(2).gameObject.SetActive(true);
			alertController.transform.GetChild(4).gameObject.SetActive(Tracker.ST.gameVariables.myVariables.secondaryTutorialsEnabled);
		}
		else
		{
			// Opens the prompt only when clicking is allowed, no action is running and the current
			// combatant is a hero. It then points gamepad navigation and the highlighter at the
			// binary-choice buttons, starting on No.
			if (!SceneController.sceneController.disableAllClicking && !combatCycler.actionInProgress && combatCycler.heroesList.Contains(combatCycler.currentEntity))
			{
				Tracker.ST.floatingTrigger.inputInt = 2;
				Tracker.ST.floatingTrigger.inputName = "OpenATutorialTutorial";
				Tracker.ST.floatingTrigger.ActivateBinaryChoice();
				// inputName is cleared right after ActivateBinaryChoice has read it.
				Tracker.ST.floatingTrigger.inputName = "";
				Tracker.ST.uiJoystickController.dragObjectCheck = false;

				Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.binaryChoiceButtons;
				Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.binaryChoiceController.noButton.gameObject;

				Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.binaryChoiceController.noButton.gameObject, true);
				Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
			}

			// This return skips the furthestSeenTooltipNum update, so only out-of-combat viewing
			// is recorded.
			return;
		}

		Tracker.ST.gameVariables.myVariables.furthestSeenTooltipNum = tooltipNum;
	}

	public void NextToolTip (bool forward)
	{
		// Combat uses the separate combat tooltip list for the bounds. With an empty list, nothing
		// is shown.
		int final = Tracker.ST.messageQueuer.tooltipAlerts.Count;

		if (sceneController.inCombat)
		{
			final = Tracker.ST.messageQueuer.combatTooltipAlerts.Count;
		}

		if (final == 0)
		{
			return;
		}

		// Moves one step and clamps to the range 0 to final - 1. For example, with 3 items and
		// tooltipNum 2, a forward step stays at 2.
		if (forward)
		{
			tooltipNum++;
		}
		else
		{
			tooltipNum--;
		}
		if (tooltipNum > final - 1)
		{
			tooltipNum = final - 1;
		}
		else if (tooltipNum < 0)
		{
			tooltipNum = 0;
		}
		
		print("Opening Alert from UIController NextToolTip");
		if (!sceneController.inCombat)
		{
			// Uses the same 250-character split for the fifth argument as ShowNextTooltip.
			if (Tracker.ST.messageQueuer.tooltipAlerts[tooltipNum].Length < 250)
			{
				alertController.OpenAlert(Tracker.ST.messageQueuer.tooltipAlerts[tooltipNum], 0f, true, "", false, false, false, null, true);
			}
			else
			{
				alertController.OpenAlert(Tracker.ST.messageQueuer.tooltipAlerts[tooltipNum], 0f, true, "", true, false, false, null, true);
			}
			alertController.tooltipNumbers.text = (tooltipNum + 1).ToString() + " / " + Tracker.ST.messageQueuer.tooltipAlerts.Count.ToString();
		}
		else
		{
			// Combat tooltips are always opened in the short form, whatever their length.
			alertController.OpenAlert(Tracker.ST.messageQueuer.combatTooltipAlerts[tooltipNum], 0f, true, "", false, false, false, null, true);
			alertController.tooltipNumbers.text = (tooltipNum + 1).ToString() + " / " + Tracker.ST.messageQueuer.combatTooltipAlerts.Count.ToString();
		}

		// Out of combat, children 0 to 3 are shown. Child 4 follows the secondaryTutorialsEnabled
		// setting.
		if (!SceneController.sceneController.inCombat)
		{
			alertController.transform.GetChild(0).gameObject.SetActive(true);
			alertController.transform.GetChild(1).gameObject.SetActive(true);
			alertController.transform.GetChild(2).gameObject.SetActive(true);
			alertController.transform.GetChild(3).gameObject.SetActive(true);
			alertController.transform.GetChild(4).gameObject.SetActive(Tracker.ST.gameVariables.myVariables.secondaryTutorialsEnabled);
		}
	}

	/// <summary>
	/// Measures distance with Vector2, so z is ignored. The element turns white only when strictly
	/// nearer than acceptDistance, and grey otherwise. uiElement must have an Image.
	/// </summary>
	public void CheckDistanceDisable (GameObject uiElement, GameObject player, GameObject target, float acceptDistance)
	{
		if (Vector2.Distance(player.transform.position, target.transform.position) < acceptDistance)
		{
			uiElement.GetComponent<Image>().color = Color.white;
		}
		else
		{
			uiElement.GetComponent<Image>().color = Color.grey;
		}
	}

	/// <summary>
	/// Matches enum names against the slot's name with case-sensitive substrings. An "Any"
	/// placement fits every slot whose name lacks "Weapon" and "Shield". Otherwise the slot name
	/// must contain the placement name, or the item type must be Blank.
	/// </summary>
	public bool CheckSlotRequirement(ItemBase itemBase, string invSlotName)
	{
		print("Checking Slot Requirement");
		if (itemBase.m_BodyPlacement.ToString().Contains("Any") && !invSlotName.Contains("Weapon") && !invSlotName.Contains("Shield"))
		{
			return true;
		}
		else if (invSlotName.Contains(itemBase.m_BodyPlacement.ToString()) || itemBase.m_ItemType.ToString() == "Blank")
		{
			print(invSlotName.Contains(itemBase.m_ItemType.ToString()));
			print(itemBase.m_ItemType.ToString() == "Blank");
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Returns true without checking anything when both items came from the personal inventory
	/// flags' false case, because neither per-item block then runs. An item is checked against
	/// characterStats only when its WasInInv flag is false.
	/// </summary>
	public bool TestSwapStatRequirements ()
	{	
		print("Testing Swap Requirements");
		bool itemsEquippable = true;

		bool firstItemEquippable = true;
		bool secondItemEquippable = true;

		if (firstItemWasInInv || secondItemWasInInv)
		{

			print("At least one item was in Personal Inv");
			print("firstItemWasInInv: " + firstItemWasInInv);
			print("secondItemWasInInv: " + secondItemWasInInv);
			if (!firstItemWasInInv && !secondItemWasInInv)
			{
				print("Neither item was in Personal Inv");
				return true;
			}

			print(item1Base.prefabName);
			print(item2Base.prefabName);

			print(item1Base.itemAttributeModifiers.Count);
			print(item2Base.itemAttributeModifiers.Count);

			// An empty modifier list gets one default modifier so that index 0 can be read below.
			// This changes the item itself.
			if (item1Base.itemAttributeModifiers.Count == 0)
			{
				item1Base.itemAttributeModifiers.Add(new ItemAttributeModifier());
			}

			if (item2Base.itemAttributeModifiers.Count == 0)
			{
				item2Base.itemAttributeModifiers.Add(new ItemAttributeModifier());
			}

			// The effective requirement is the base minus strReqMod minus the first modifier's
			// modStrReq. For example, 12 - 2 - 1 gives 9.
			float one1 = item1Base.strReq - item1Base.strReqMod - item1Base.itemAttributeModifiers[0].modStrReq;
			float two1 = item1Base.strReqTwoHanded - item1Base.strReqMod - item1Base.itemAttributeModifiers[0].modStrReq;

			if (!firstItemWasInInv)
			{
				string type = characterStats.entityController.combatController.featController.m_CreatureType.ToString();
				bool isChar = new bool();
				// && binds tighter than ||, so this is true when any one restriction (animal,
				// humanoid or Fae) does not match the character.
				isChar = item1Base.usableOnlyByAnimals && !characterStats.isAnimal || item1Base.usableOnlyByHumanoids && !characterStats.isHumanoid || item1Base.usableOnlyByFae && type != "Fae";

				print("Char tpye1?: " + isChar);

				if (characterStats.totalSTR < one1 || (item1Base.m_WeaponClass.ToString() == "TowHanded" && characterStats.totalSTR < two1) || characterStats.totalAGI < item1Base.agiReq || isChar)
				{
					firstItemEquippable = false;

					print("firstItemEquippable: " + firstItemEquippable);
					// A character who misses the one-handed strength requirement but meets the
					// two-handed one is allowed, and the item is switched to two-handed use. For
					// example, STR 8 with one1 = 9 and two1 = 7.
					if (characterStats.totalSTR < one1 && characterStats.totalSTR >= two1 && !isChar)
					{
						item1Base.usingTwoHanded = true;
						firstItemEquippable = true;
						print("firstItemEquippable: " + firstItemEquippable);
						print(characterStats.name);
					}
				}
			}
			

			print(characterStats);
			print(item2Base.strReq);

			if (!secondItemWasInInv)
			{
				string type = characterStats.entityController.combatController.featController.m_CreatureType.ToString();
				bool isChar = new bool();
				isChar = item2Base.usableOnlyByAnimals && !characterStats.isAnimal || item2Base.usableOnlyByHumanoids && !characterStats.isHumanoid || item2Base.usableOnlyByFae && type != "Fae";

				print("Char tpye2?: " + isChar);

				float one2 = item2Base.strReq - item2Base.strReqMod - item2Base.itemAttributeModifiers[0].modStrReq;
				float two2 = item2Base.strReqTwoHanded - item2Base.strReqMod - item2Base.itemAttributeModifiers[0].modStrReq;

				print("strReqOne2: " + one2);
				print("strReqTwoHanded2: " + two2);

				// For a second item named blank_item the stat comparisons are skipped, but isChar
				// still applies because it sits outside the parentheses.
				if (item2Base.prefabName != "blank_item" && (characterStats.totalSTR < one2 || (item2Base.m_WeaponClass.ToString() == "TowHanded" && characterStats.totalSTR < two2) || characterStats.totalAGI < item2Base.agiReq) || isChar)
				{
					secondItemEquippable = false;

					print("secondItemEquippable: " + secondItemEquippable);
					if (characterStats.totalSTR < one2 && characterStats.totalSTR >= two2 && !isChar)
					{
						item2Base.usingTwoHanded = true;
						secondItemEquippable = true;
						print("secondItemEquippable: " + secondItemEquippable);
					}
				}
			}
			
		}

		// The swap passes only if both sides pass.
		itemsEquippable = firstItemEquippable && secondItemEquippable;

		print("Is this equippable?: " + itemsEquippable);
		return itemsEquippable;
	}

	

	/// <summary>
	/// Returns false without raycasting when the left mouse button is up and any of the tracked
	/// south or west gamepad flags (indices 1 or 2) is set, or when combatCycler exists and was
	/// released with a controller. Otherwise it reports whether any UI raycast hit lies under the
	/// mouse.
	/// </summary>
	public bool IsPointerOverUIObject()
	{
		if (!Input.GetMouseButton(0) && (Tracker.ST.keyMapperController.gpadSouth[1] || Tracker.ST.keyMapperController.gpadSouth[2] || Tracker.ST.keyMapperController.gpadWest[1] || Tracker.ST.keyMapperController.gpadWest[2]) || combatCycler && combatCycler.releasedWithController)
		{
			return false;
		}
    	PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
    	eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
    	List<RaycastResult> results = new List<RaycastResult>();
    	EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
    	return results.Count > 0;
    }

	/// <summary>
	/// Same test, except that any hit whose name contains "Joystick" makes the result false, so the
	/// on-screen stick does not count as UI.
	/// </summary>
	public bool IsPointerOverUIObjectSansThumbstick()
	{
		if (!Input.GetMouseButton(0) && (Tracker.ST.keyMapperController.gpadSouth[1] || Tracker.ST.keyMapperController.gpadSouth[2] || Tracker.ST.keyMapperController.gpadWest[1] || Tracker.ST.keyMapperController.gpadWest[2]) || combatCycler && combatCycler.releasedWithController)
		{
			return false;
		}
    	PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
    	eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
    	List<RaycastResult> results = new List<RaycastResult>();
    	EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

		for (int i = 0; i < results.Count; i++)
		{
			print(results[i].gameObject.name);
			if (results[i].gameObject.name.Contains("Joystick"))
			{
				return false;
			}
			
		}
    	return results.Count > 0;
    }

	public void CheckForQuestCompletion ()
	{
		print("Checking Quest Completion");
		if (Tracker.ST.gameVariables.questListeners.Count > 0)
		{
			for (int i = 0; i < Tracker.ST.gameVariables.questListeners.Count; i++)
			{
				Tracker.ST.gameVariables.questListeners[i].TestGoals();
			}
		}
	}

	

	/// <summary>
	/// Uses realtimeSinceStartup, so the wait keeps counting when Time.timeScale is 0. It yields
	/// one frame at a time until the elapsed time reaches secondsToWait.
	/// </summary>
	public IEnumerator WaitForRealSeconds(float secondsToWait)
    {
        float startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < secondsToWait)
        {
            yield return null;
        }
    }

	/// <summary>
	/// Sorts the item-type enum name into a category by substring. Order matters: Weapon is tested
	/// before Shield. A type containing both "Weapon" and "Shield" with weapon type X yields
	/// "WeaponShieldX". Unmatched types yield "Blank".
	/// </summary>
	public string CheckItemType (ItemBase itemToCheck)
	{

		string str = "";

		if (itemToCheck.m_ItemType.ToString() == "Blank")
		{
			return "Blank";
		}

		if (itemToCheck.m_ItemType.ToString().Contains("Weapon"))
		{
			str += "Weapon";

			if (itemToCheck.m_ItemType.ToString().Contains("Shield"))
			{
				str += "Shield";
			}

			return str += itemToCheck.m_WeaponType.ToString();
		}
		else if (itemToCheck.m_ItemType.ToString().Contains("Shield"))
		{
			return "Shield";
		}
		else if (itemToCheck.m_ItemType.ToString().Contains("Arrow"))
		{
			return "Arrow";
		}
		else if (itemToCheck.m_ItemType.ToString().Contains("Armor"))
		{
			return "Armor";
		}
		else if (itemToCheck.m_ItemType.ToString().Contains("Clothing"))
		{
			return "Clothing";
		}
		else 
		{
			return "Blank";
		}
	}

	/// <summary>
	/// Keeps the text before the first underscore and removes "Body" and "Item". For example,
	/// "BodyHead_3" becomes "Head".
	/// </summary>
	public string CheckSlotType(GameObject slotToCheck)
	{
		return slotToCheck.name.Split('_')[0].Replace("Body","").Replace("Item","");
	}

	

	/// <summary>
	/// A full stack returns false at once. Otherwise the item merges into the first inventory entry
	/// that CheckForStacking accepts: that entry gains the count, and this item's count drops to 0.
	/// The caller must deal with the emptied item.
	/// </summary>
	public bool CheckForFreeStackMatch (ItemBase thisItem, GameObject thisItemObj)
	{
		if (thisItem.numberInStack >= thisItem.stackMax)
		{
			return false;
		}
		else 
		{
			for (int i = 0; i < partyController.inventoryItems.Count; i++)
			{
				if (CheckForStacking(thisItem, partyController.inventoryItems[i]))
				{
					print("Stacking " + thisItem.prefabName + " with another item");
					partyController.inventoryItems[i].numberInStack += thisItem.numberInStack;
					thisItem.numberInStack = 0;
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Items stack only if both allow more than one, share prefab and material, are unmodified,
	/// have pairwise equal modifiers, and their combined count fits both maximums. For example, 3 +
	/// 4 = 7 fits stackMax 10 and 8, but 6 + 4 = 10 does not fit 8.
	/// </summary>
	public bool CheckForStacking (ItemBase thisItem1, ItemBase thisItem2)
	{

		//Max Stack check
		if (thisItem1.stackMax <= 1 || thisItem2.stackMax <= 1)
		{
			return false;
		}

		if (firstItemWasInInv || secondItemWasInInv)
		{
			if (thisItem1.prefabName != thisItem2.prefabName || thisItem1.m_MaterialType.ToString() != thisItem2.m_MaterialType.ToString())
			{
				return false;
			}
		}

		if (thisItem1.prefabName != thisItem2.prefabName)
		{
			return false;
		}

		//Material Check
		if (thisItem1.m_MaterialType.ToString() != thisItem2.m_MaterialType.ToString())
		{
			return false;
		}

		if (thisItem1.itemAttributeModifiers.Count != thisItem2.itemAttributeModifiers.Count)
		{
			return false;
		}

		if (thisItem1.hasBeenModified || thisItem2.hasBeenModified)
		{
			return false;
		}

		// The loop does not stop early. Any mismatch clears the flag.
		bool attrModsTheSame = true;
		for (int i = 0; i < thisItem1.itemAttributeModifiers.Count; i++)
		{
			if (!thisItem1.itemAttributeModifiers[i].CompareToThis(thisItem2.itemAttributeModifiers[i]))
			{
				attrModsTheSame = false;
			}
		}
		if (thisItem1.itemAttributeModifiers.Count > 0 && !attrModsTheSame)
		{
			return false;
		}

		print("Items have the same name");

		//Stacking Max check for first
		if (thisItem1.m_MaterialType.ToString() == thisItem2.m_MaterialType.ToString() && thisItem1.numberInStack + thisItem2.numberInStack <= thisItem1.stackMax && thisItem1.numberInStack + thisItem2.numberInStack <= thisItem2.stackMax)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	/// <summary>
	/// Swaps two slot objects. replacedObject moves to replacingItem's parent (or to
	/// combatItemsHolder if it has none) at replacingItem's old index, and replacingItem takes
	/// replacedObject's place. Returns replacedObject's new sibling index.
	/// </summary>
	public int SendItemToSharedInventory(GameObject replacedObject, GameObject replacingItem, ItemBase thisItem)
	{
		print("Sending " + thisItem.prefabName + " to Shared Inventory");
		Transform endSlot = replacedObject.transform.parent.transform;
		Transform startSlot = combatItemsHolder.transform;

		if (replacingItem.transform.parent != null)
		{
			startSlot = replacingItem.transform.parent.transform;
		}
		print("REPLACING SOURCE: " + startSlot.name);

		// Both indices are read before reparenting because SetParent changes sibling order.
		int index = replacedObject.transform.GetSiblingIndex();
		int index2 = replacingItem.transform.GetSiblingIndex();

		replacedObject.transform.SetParent(startSlot);
		replacedObject.transform.SetSiblingIndex(index2);

		replacingItem.transform.SetParent(endSlot);
		replacingItem.transform.SetSiblingIndex(index);


		// The party's item lists are indexed by sibling position in inventoryHolder, so the data
		// must follow the visual slot.
		if (thisItem.chest && endSlot == Tracker.ST.partyController.inventoryHolder)
		{
			partyController.inventoryItemsSB[index] = replacingItem.GetComponent<StashController>().stashBase;
		}

		if (endSlot == partyController.inventoryHolder)
		{
			partyController.inventoryItems[index] = thisItem;
		}
		// A drop stash's entry is refreshed at the stash's own sibling index.
		if (currentStashC != null && currentStashC.dropStash)
		{
			partyController.inventoryItemsSB[currentStashC.transform.GetSiblingIndex()] = currentStashC.stashBase;
		}
		Tracker.ST.gameVariables.CheckInventoryMax();

		// The gather time is stamped only once, while it is still 0, as global time minus
		// accelerated time.
		if (thisItem.gatherGlobalTime == 0)
		{
			thisItem.gatherGlobalTime = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
		}
		
		return index2;
	}

	/// <summary>
	/// Returns the first child named "blank_item" that is not emptySlot, or null if there is none.
	/// </summary>
	public GameObject FindBlankSlotInSharedInv(Transform whereToLook)
	{
		int blankIndex = 0;
		for (int i = 0; i < whereToLook.childCount; i++)
		{
			if (whereToLook.GetChild(i).name == "blank_item" && emptySlot != whereToLook.GetChild(i).gameObject)
			{
				blankIndex = i;
				print("Blank Slot found at Slot: " + blankIndex);
				return whereToLook.GetChild(i).gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the index of the first usable blank child of inventoryHolder.
	/// </summary>
	public int FindBlankSlotInSharedInvNum()
	{
		print("Finding Blank Slot, Num");
		int blankIndex = 0;
		for (int i = 0; i < partyController.inventoryHolder.transform.childCount; i++)
		{
			if (partyController.inventoryHolder.transform.GetChild(i).name == "blank_item" && emptySlot != partyController.inventoryHolder.transform.GetChild(i).gameObject)
			{
				blankIndex = i;
				print(blankIndex + "Index Num");
				return blankIndex;
			}
		}
		// This is reached only when no usable blank child exists. blankIndex is still 0 here, so the
		// result is -itemStartNum, which is zero or negative.
		return blankIndex - partyController.itemStartNum;
	}

	/// <summary>
	/// Pages by changeBy * advanceBy, clamped to the range 0 to Count - advanceBy. For example,
	/// with 40 items, advanceBy 10, start 30 and changeBy 1, the start of 40 clamps back to 30. The
	/// start must be set before PopulateSharedInventory runs.
	/// </summary>
	public void ChangeInventoryRange(int changeBy)
	{
		partyController.itemStartNum = Mathf.Clamp(partyController.itemStartNum + (changeBy * advanceBy), 0, partyController.inventoryItems.Count - advanceBy);
		Destroy(itemHighlighter);
		PopulateSharedInventory();
		Tracker.ST.uiJoystickController.CheckDragPrep();
	}

	/// <summary>
	/// Any nonzero changeBy, negative included, is replaced with Count - advanceBy. A positive
	/// result jumps to the page holding the last non-blank item. A zero or negative value is stored
	/// directly as the start.
	/// </summary>
	public void ChangeInventoryRangeMax(int changeBy)
	{
		if (changeBy != 0)
		{
			changeBy = partyController.inventoryItems.Count - advanceBy;
		}

		if (changeBy > 0)
		{
			int finalIndex = partyController.inventoryItems.Count - 1;
			int pageStart = (int)inventorySlots;
			for (int i = partyController.inventoryItems.Count - 1; i > -1; i--)
			{
				if (!partyController.inventoryItems[i].prefabName.StartsWith("blank_"))
				{
					finalIndex = i;
					break;
				}
			}

			// Integer division happens before Floor. With 12 slots and the last item at index 29,
			// 29 / 12 = 2, so the start becomes 24.
			pageStart = (int)(Mathf.Floor((finalIndex / (int)inventorySlots)) * (int)inventorySlots);
			partyController.itemStartNum = pageStart;
		}
		else
		{
			partyController.itemStartNum = changeBy;
		}
		
		Destroy(itemHighlighter);
		PopulateSharedInventory();
		Tracker.ST.uiJoystickController.CheckDragPrep();
	}

	/// <summary>
	/// Pages dupItemStartNum in the same way as ChangeInventoryRange, still bounded by the
	/// inventoryItems count.
	/// </summary>
	public void ChangeDupInventoryRange(int changeBy)
	{
		partyController.dupItemStartNum = Mathf.Clamp(partyController.dupItemStartNum + (changeBy * advanceBy), 0, partyController.inventoryItems.Count - advanceBy);
		Destroy(itemHighlighter);
		PopulateSharedInventory();
		Tracker.ST.uiJoystickController.CheckDragPrep();
	}
}
