/*
 * Pauses the game and trims menu options when a dropdown list appears, then decides on its removal
 * whether play may resume. Start runs on creation and OnDestroy on removal, and both return at
 * once while the stash is open. State is shared through the Tracker.ST singleton, Time.timeScale
 * and the isOpen flags on each dropdown's first-child detector. Time is set back to normal speed
 * only when no lore, action or search detector reports itself open and no settings, inventory,
 * recipe, quest or monster panel is showing.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public class DropDownDetector : MonoBehaviour
{
	/// <summary>
	/// Its name, "LoreOption" or "ActionOption", selects which dropdown's option toggles Start
	/// adjusts.
	/// </summary>
	public GameObject self;

	/// <summary>
	/// Cleared by OnDestroy on this detector and on the parent's first child; OnDestroy reads it on
	/// all three dropdowns before restoring time.
	/// </summary>
	public bool isOpen;

	private void Start()
	{
		if (Tracker.ST.uiController.stashIsOpen)
		{
			return;
		}
		MonoBehaviour.print("Closing char select");
		Tracker.ST.partyController.CloseCharacterSelect();
		Tracker.ST.uiController.sortingMenu.SetActive(false);
		// The teleport toggle sits at child path 1, 0, 0, 3 under the lore dropdown; during combat
		// it is made non-interactable and its first child image is dimmed to 25% alpha.
		if (SceneController.sceneController.inCombat && Tracker.ST.uiController.loreDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(3).gameObject != null)
		{
			MonoBehaviour.print("FOUND");
			Toggle teleportToggle = Tracker.ST.uiController.loreDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(3).GetComponent<Toggle>();
			teleportToggle.interactable = false;
			teleportToggle.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.25f);
		}
		MonoBehaviour.print("Start Dropdown Detection");
		if (this.self.name == "LoreOption")
		{
			// OnDestroy later uses a lore value of 4 as the condition that lets the lore dropdown
			// restore time.
			Tracker.ST.uiController.loreDropdown.value = 4;
			Tracker.ST.gameVariables.CheckForBookTeleport();
		}
		// Freezes gameplay for as long as the dropdown is shown.
		Time.timeScale = 0f;
		Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);
		// Enumerating a Transform visits its children, so every pending skill, ability or spell
		// button is destroyed.
		foreach (object obj in Tracker.ST.uiController.skillAbilitySpellButtonHolder)
		{
			UnityEngine.Object.Destroy(((Transform)obj).gameObject);
		}
		if (Tracker.ST.uiController.alertController.gameObject.activeSelf)
		{
			Tracker.ST.uiController.alertController.ClickCycle();
		}
		Tracker.ST.uiController.consuming = false;
		if (this.self.name == "LoreOption")
		{
			if (Tracker.ST.gameVariables.myRecipes.Count == 0)
			{
				// Option 4 of the lore list is hidden when no recipes are known, and option 3 when
				// book teleport is off or the party is camping.
				Tracker.ST.uiController.loreDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(4).GetComponent<Toggle>().gameObject.SetActive(false);
			}
			if (!Tracker.ST.gameVariables.myVariables.bookTeleportOption || Tracker.ST.toggleLight.camping)
			{
				Tracker.ST.uiController.loreDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(3).GetComponent<Toggle>().gameObject.SetActive(false);
			}
		}
		if (this.self.name == "ActionOption")
		{
			Tracker.ST.gameVariables.tutorialObject = Tracker.ST.uiController.actionDropdown.gameObject;
			Toggle digToggle = Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(3).GetComponent<Toggle>();
			// The dig option stays only if a shovel is found in the group inventory or any
			// character's inventory, and the party is not camping.
			if ((Parser.FindItemInGroupInv("Shovel", 0) == null && Parser.FindItemInAllCharInv("Shovel") == null) || Tracker.ST.toggleLight.camping)
			{
				digToggle.gameObject.SetActive(false);
			}
			// Option 4 of the action list is shown only when whisper is enabled and the party is
			// not camping.
			Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(4).gameObject.SetActive(Tracker.ST.gameVariables.myVariables.whisperEnabled && !Tracker.ST.toggleLight.camping);
		}
	}

	private void OnDestroy()
	{
		if (Tracker.ST.uiController.stashIsOpen)
		{
			return;
		}
		this.isOpen = false;
		// With no spell buttons, fewer than 4 children in the location menu and no spell being
		// cast, the first open panel of monster statistics, recipes or quests is closed by
		// clearing its flag and calling its toggle; if none is open, button highlights are reset.
		if (Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0 && Tracker.ST.uiController.locationSelectMenu.transform.childCount < 4 && !Tracker.ST.spellDetails.castingSpell)
		{
			if (Tracker.ST.uiController.monsterStatisticsToggle)
			{
				Tracker.ST.uiController.monsterStatisticsToggle = false;
				Tracker.ST.uiController.ToggleMonsterStatistics();
			}
			else if (Tracker.ST.uiController.recipesToggle)
			{
				Tracker.ST.uiController.recipesToggle = false;
				Tracker.ST.uiController.ToggleRecipes();
			}
			else if (Tracker.ST.uiController.questsToggle)
			{
				Tracker.ST.uiController.questsToggle = false;
				Tracker.ST.uiController.ToggleQuests();
			}
			else
			{
				MonoBehaviour.print("Resetting Buttons From DropDown Removal");
				Tracker.ST.database.ResetHighlightButtons();
			}
			// While camping with a controller or WASD, the highlighter is moved back onto the last
			// target it used.
			if (Tracker.ST.toggleLight.camping && (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) && Tracker.ST.buttonHighlighter.lastUsedTarget && !Tracker.ST.uiController.questsToggle && !Tracker.ST.uiController.monsterStatisticsToggle && !Tracker.ST.uiController.recipesToggle)
			{
				MonoBehaviour.print("Resetting from dropdown");
				Tracker.ST.toggleLight.SetCampingHighlightButtons();
				Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonHighlighter.lastUsedTarget;
				Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.lastUsedTarget, true);
				Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
			}
		}
		// The parent's first child holds the detector the other methods check, so its flag is
		// cleared as well.
		base.transform.parent.GetChild(0).GetComponent<DropDownDetector>().isOpen = false;
		MonoBehaviour.print("Destroy Dropdown Detection");
		if (Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0 && !Tracker.ST.uiController.inputScroll.activeSelf)
		{
			MonoBehaviour.print("ZZZZ " + Tracker.ST.uiController.loreDropdown.value.ToString());
			bool speedRestored = false;
			// Any dropdown other than lore passes; the lore dropdown passes only if its value is
			// still 4.
			if (this.self.name != "LoreOption" || (this.self.name == "LoreOption" && Tracker.ST.uiController.loreDropdown.value == 4))
			{
				if (!Tracker.ST.uiController.settingsUIElements[0].activeSelf && !Tracker.ST.uiController.inventoryUIElements[0].activeSelf && !Tracker.ST.spellDetails.castingSpell && !Tracker.ST.uiController.recipeUIElements[0].activeSelf && Tracker.ST.uiController.locationSelectMenu.transform.childCount <= 3 && !Tracker.ST.uiController.questUIElements[0].activeSelf && !Tracker.ST.uiController.monsterStatisticsUIElements[0].activeSelf)
				{
					MonoBehaviour.print("Timescale to 1 after dropdown dissapears");
					// All three dropdowns must report closed, so removing one list while another
					// is open keeps the game paused.
					if (!Tracker.ST.uiController.loreDropdown.transform.GetChild(0).GetComponent<DropDownDetector>().isOpen && !Tracker.ST.uiController.actionDropdown.transform.GetChild(0).GetComponent<DropDownDetector>().isOpen && !Tracker.ST.uiController.searchDropdown.transform.GetChild(0).GetComponent<DropDownDetector>().isOpen)
					{
						Tracker.ST.playerController.RemoveExtraBlockers();
						Time.timeScale = 1f;
						speedRestored = true;
						if (!Tracker.ST.toggleLight.camping)
						{
							Tracker.ST.uiController.ToggleJoystick(true);
							Tracker.ST.uiController.joyStick.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
							Tracker.ST.uiController.iaJoyStick.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
							Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
						}
					}
				}
			}
			// In combat or camping the resumed speed follows the combat slider; a slider value of
			// 2 gives a timeScale of 2.
			if (speedRestored && (SceneController.sceneController.inCombat || Tracker.ST.toggleLight.camping))
			{
				if (!Tracker.ST.uiController.settingsUIElements[0].activeSelf && !Tracker.ST.uiController.questUIElements[0].activeSelf && !Tracker.ST.uiController.recipeUIElements[0].activeSelf && !Tracker.ST.uiController.monsterStatisticsUIElements[0].activeSelf)
				{
					MonoBehaviour.print("Timescale to 1 after dropdown dissapears 2");
					Time.timeScale = 1f * Tracker.ST.settingsController.combatSpeedSlider.value;
				}
			}
		}
		// The first child of the camping UI is shown again once no menu is open and no spell
		// buttons remain.
		if (!Tracker.ST.uiController.aMenuIsOpen && Tracker.ST.uiController.skillAbilitySpellButtonHolder.transform.childCount == 0)
		{
			Tracker.ST.uiController.campingUIElements[0].transform.GetChild(0).gameObject.SetActive(true);
		}
		Tracker.ST.uiController.dropdownIsOpen = false;
	}
}
