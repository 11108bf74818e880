/*
 * Sizes and places the HUD against a reference canvas height of 450, keeps a single set modifier
 * on worn equipment, drives the quest phase detail panel, and shows, hides and lays out the action
 * button row. It also rebuilds the joystick navigation list for several windows. scaleFix,
 * scaleFixer and ui_playerSlotsLocs are set in InitializeUI and reused across its placement steps,
 * and ResetButtonPlacement reads canvasScale, which InitializeUI also sets. Each Set…Buttons
 * method replaces uiJoystickController.objectsList and makes its first entry the highlighter
 * target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour
{
	public void InitializeUI()
	{
		print("Canvas height " + canvasRect.rect.height.ToString());
		// Ratio of the real canvas height to 450, e.g. a 900-high canvas gives scaleFix 2 and
		// scaleFixer (-2, 2, 2); the negative x mirrors every element that takes scaleFixer.
		scaleFix = canvasRect.rect.height / 450f;
		scaleFixer = new Vector3(-scaleFix, scaleFix, scaleFix);
		// Reciprocal of the x scale of the first child's first child, e.g. a scale of 0.5 gives
		// scaleFix2 = 2.
		scaleFix2 = base.gameObject.transform.GetChild(0).transform.GetChild(0).transform.localScale.x;
		scaleFix2 = 1f / scaleFix2;
		canvasScale = canvasRect.transform.localScale.x;
		// Extra leftward shift that grows with canvas height: 450 gives 0, 900 gives 32.625, and a
		// canvas shorter than 450 gives a negative value that moves the slots right.
		widthFixer = (canvasRect.rect.height - 450f) * 0.0725f;
		print("WidthFixer: " + widthFixer.ToString());
		print("Canvas rect height: " + canvasRect.rect.height.ToString());
		print("Canvas rect width: " + canvasRect.rect.width.ToString());
		// Every slot sits at 46% of the half-width right of centre, less widthFixer; the y factors
		// step down by about 0.28 of the half-height, e.g. slot 1 on a 900-high canvas is at y =
		// 450 × 0.46 = 207.
		ui_playerSlot_1.transform.localPosition = new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * 0.46f);
		ui_playerSlot_2.transform.localPosition = new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * 0.176f);
		ui_playerSlot_3.transform.localPosition = new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * -0.105f);
		ui_playerSlot_4.transform.localPosition = new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * -0.387f);
		ui_playerSlot_5.transform.localPosition = new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * -0.668f);
		ui_playerSlot_6.transform.localPosition = new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * -0.95f);
		// Each stored location sits about 0.118 of the half-height above the matching slot. The
		// list is appended to without clearing, so a second call adds six more entries while
		// indices 0–5 keep the first values.
		ui_playerSlotsLocs.Add(new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * 0.5778f));
		ui_playerSlotsLocs.Add(new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * 0.2978f));
		ui_playerSlotsLocs.Add(new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * 0.0178f));
		ui_playerSlotsLocs.Add(new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * -0.2667f));
		ui_playerSlotsLocs.Add(new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * -0.5467f));
		ui_playerSlotsLocs.Add(new Vector2(canvasRect.rect.width / 2f * 0.92f - widthFixer, canvasRect.rect.height / 2f * -0.8267f));
		// Every slot takes the mirrored scaleFixer.
		ui_playerSlot_1.transform.localScale = this.scaleFixer;
		ui_playerSlot_2.transform.localScale = this.scaleFixer;
		ui_playerSlot_3.transform.localScale = this.scaleFixer;
		ui_playerSlot_4.transform.localScale = this.scaleFixer;
		ui_playerSlot_5.transform.localScale = this.scaleFixer;
		ui_playerSlot_6.transform.localScale = this.scaleFixer;
		// The slot place markers take the stored locations, not the slot positions, so they sit
		// above the slots.
		ui_SlotPlace_1.GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[0];
		ui_SlotPlace_2.GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[1];
		ui_SlotPlace_3.GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[2];
		ui_SlotPlace_4.GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[3];
		ui_SlotPlace_5.GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[4];
		ui_SlotPlace_6.GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[5];
		// The blocker copies slot 3's world position and its mirrored scale.
		rightClickBlocker.transform.position = ui_playerSlot_3.transform.position;
		rightClickBlocker.transform.localScale = ui_playerSlot_3.transform.localScale;
		// The tabs copy the slots' mirrored scales and the stored locations; levelUpTabs needs at
		// least six entries.
		levelUpTabs[0].localScale = ui_playerSlot_1.transform.localScale;
		levelUpTabs[0].GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[0];
		levelUpTabs[1].localScale = ui_playerSlot_2.transform.localScale;
		levelUpTabs[1].GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[1];
		levelUpTabs[2].localScale = ui_playerSlot_3.transform.localScale;
		levelUpTabs[2].GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[2];
		levelUpTabs[3].localScale = ui_playerSlot_4.transform.localScale;
		levelUpTabs[3].GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[3];
		levelUpTabs[4].localScale = ui_playerSlot_5.transform.localScale;
		levelUpTabs[4].GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[4];
		levelUpTabs[5].localScale = ui_playerSlot_6.transform.localScale;
		levelUpTabs[5].GetComponent<RectTransform>().anchoredPosition = this.ui_playerSlotsLocs[5];
		// Flips x again, so the first six tabs end with a positive x scale; any tab past index 5
		// is flipped from whatever scale it had.
		for (int i = 0; i < levelUpTabs.Count; i++)
		{
			levelUpTabs[i].localScale = new Vector3(levelUpTabs[i].localScale.x * -1f, levelUpTabs[i].localScale.y, levelUpTabs[i].localScale.z);
		}
		for (int i = 0; i < ui_playerSlots.Count; i++)
		{
			// Bottom-centre pivot; the Vector3 is narrowed to the Vector2 pivot, dropping z.
			ui_playerSlots[i].GetComponent<RectTransform>().pivot = new Vector3(0.5f, 0f);
		}
		print("Setting up Sun and Moon sizes");
		// Each sun/moon rotator is mirrored like the slots and anchored 32 × scaleFix in from the
		// canvas top-right, e.g. a 1600×900 canvas with scaleFix 2 gives (1536, 836). That point
		// is also stored as its rotation axis.
		for (int i = 0; i < Tracker.ST.dayNightController.rotationControllers.Count; i++)
		{
			Tracker.ST.dayNightController.rotationControllers[i].rotaterObject.transform.localScale = this.scaleFixer;
			Tracker.ST.dayNightController.rotationControllers[i].rotaterImagePos.anchoredPosition = new Vector2(canvasRect.rect.width - 32f * scaleFix, canvasRect.rect.height - 32f * scaleFix);
			Tracker.ST.dayNightController.rotationControllers[i].rotaterRotationAxis = Tracker.ST.dayNightController.rotationControllers[i].rotaterImagePos.anchoredPosition;
			// When the canvas is taller than 450 (|scaleFixer.y| > 1), the controller's own
			// transform is reset to unit scale, apart from the rotater object scaled above.
			if (Mathf.Abs(this.scaleFixer[1]) > 1f)
			{
				Tracker.ST.dayNightController.rotationControllers[i].transform.localScale = Vector3.one;
			}
		}
		// The dial is centred on the first controller's axis, so at least one rotation controller
		// must exist.
		Tracker.ST.dayNightController.sunDialImage.GetComponent<RectTransform>().anchoredPosition = Tracker.ST.dayNightController.rotationControllers[0].rotaterRotationAxis;
		// Equals 1 at an aspect ratio of 1.78; at 1.6 it is about 1.11.
		float scaleMod = 1.78f / Tracker.ST.cameraController.aspectRatio;
		print("Scale Mod: " + scaleMod.ToString());
		for (int i = 0; i < Tracker.ST.dayNightController.moonGems.Count; i++)
		{
			// Moon gems get 55% of the mirrored scale on x and y, with z fixed at 1.
			Tracker.ST.dayNightController.moonGems[i].transform.localScale = new Vector3(0.55f * this.scaleFixer[0], 0.55f * this.scaleFixer[1], 1f);
		}
		// The first three gems are placed down from the canvas top near the left edge, e.g. with
		// scaleFix 2 gem 0 is at (14.15, height − 225). moonGems needs at least three entries.
		Tracker.ST.dayNightController.moonGems[0].anchoredPosition = new Vector2(7.075f * scaleFix, canvasRect.rect.height - 112.5f * scaleFix);
		Tracker.ST.dayNightController.moonGems[1].anchoredPosition = new Vector2(12.3f * scaleFix, canvasRect.rect.height - 128.5f * scaleFix);
		Tracker.ST.dayNightController.moonGems[2].anchoredPosition = new Vector2(13.85f * scaleFix, canvasRect.rect.height - 147.65f * scaleFix);
		// Moves the parent of stats entry 7 onto gem 0's world position, so statsLineUp needs at
		// least eight entries.
		Tracker.ST.uiController.statsLineUp[7].transform.parent.transform.position = Tracker.ST.dayNightController.moonGems[0].transform.position;
		// Scaled without the mirror, then anchored at (-128, 42) × scaleFix.
		inspectButton.transform.localScale = new Vector3(scaleFix, scaleFix, scaleFix);
		print("Inspect positoon x: " + inspectButton.transform.position.x.ToString());
		inspectButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-128f * scaleFix, 42f * scaleFix);
		// Snapshots the current world positions of the shop tab and the skills menu; menuPosition
		// and menuStartPosition start out equal.
		shopTabStart = shopTabMover.position;
		menuPosition = newSkillsTabHolder.transform.position;
		menuStartPosition = menuPosition;
	}

	/// <summary>
	/// Leaves at most one modifier with a set name across all worn equipment. Items and their
	/// modifiers are scanned from last to first, and the first set modifier met is kept, e.g. if
	/// the last item has set "Y" and an earlier one has set "X", the "X" modifier is removed. A
	/// null setName also compares unequal to "" and so counts as a set.
	/// </summary>
	public void ResolveMissingOrExtra(EntityStats thisES)
	{
		if (thisES == null)
		{
			return;
		}
		bool setFound = false;
		// Reverse loops keep RemoveAt from shifting entries not yet visited.
		for (int i = thisES.myWornEquipmentIB.Count - 1; i > -1; i--)
		{
			if (thisES.myWornEquipmentIB[i] != null)
			{
				// An item with no modifiers gets one default ItemAttributeModifier, so the list is
				// never left empty.
				if (thisES.myWornEquipmentIB[i].itemAttributeModifiers.Count == 0)
				{
					thisES.myWornEquipmentIB[i].itemAttributeModifiers.Add(new ItemAttributeModifier());
				}
				for (int j = thisES.myWornEquipmentIB[i].itemAttributeModifiers.Count - 1; j > -1; j--)
				{
					if (thisES.myWornEquipmentIB[i].itemAttributeModifiers[j] != null)
					{
						// setFound carries across items, so this removes every set modifier after
						// the first one found on any item.
						if (thisES.myWornEquipmentIB[i].itemAttributeModifiers[j].setName != "" & setFound)
						{
							thisES.myWornEquipmentIB[i].itemAttributeModifiers.RemoveAt(j);
						}
						else if (thisES.myWornEquipmentIB[i].itemAttributeModifiers[j].setName != "")
						{
							setFound = true;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the quest questNum's phase detail page: child 2 of the quest giver image's parent is
	/// the panel, its children 0 and 1 hold the current and next phase text, and children 2 and 3
	/// are the back and forward arrows.
	/// </summary>
	public void OpenQuestText()
	{
		QuestBase questBase = Tracker.ST.gameVariables.myQuests[questNum];
		// With no quest, the panel is hidden and the page resets to phase 0.
		if (questBase == null)
		{
			questGiverImage.transform.parent.transform.GetChild(2).gameObject.SetActive(false);
			phaseDetailNum = 0;
			return;
		}
		print(questBase.questName);
		// Toggles the panel, so calling this on an open panel closes it.
		questGiverImage.transform.parent.transform.GetChild(2).gameObject.SetActive(!questGiverImage.transform.parent.transform.GetChild(2).gameObject.activeSelf);
		questGiverImage.transform.parent.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>().text = "";
		questGiverImage.transform.parent.transform.GetChild(2).transform.GetChild(1).GetComponent<Text>().text = "";
		// phaseDetailNum must be below phases.Count. Text is shown only for a known phase with
		// non-empty details.
		if (questBase.phases[phaseDetailNum].known && questBase.phases[phaseDetailNum].phaseDetails != "")
		{
			Text currentPhaseText = questGiverImage.transform.parent.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>();
			currentPhaseText.text = currentPhaseText.text + questBase.phases[phaseDetailNum].phaseDetails + "\n";
		}
		// The next phase's text appears only when that phase exists and is known; otherwise its
		// field stays empty.
		if (questBase.phases.Count > phaseDetailNum + 1 && questBase.phases[phaseDetailNum + 1].known)
		{
			if (questBase.phases[phaseDetailNum + 1].phaseDetails != "")
			{
				Text nextPhaseText = questGiverImage.transform.parent.transform.GetChild(2).transform.GetChild(1).GetComponent<Text>();
				nextPhaseText.text = nextPhaseText.text + questBase.phases[phaseDetailNum + 1].phaseDetails + "\n";
			}
		}
		else
		{
			questGiverImage.transform.parent.transform.GetChild(2).transform.GetChild(1).GetComponent<Text>().text = "";
		}
		// Back shows when past phase 0, and forward shows when at least two phases remain after
		// this one, e.g. with 5 phases, page 2 shows both arrows and page 3 hides forward.
		questGiverImage.transform.parent.transform.GetChild(2).transform.GetChild(2).gameObject.SetActive(phaseDetailNum > 0);
		questGiverImage.transform.parent.transform.GetChild(2).transform.GetChild(3).gameObject.SetActive(phaseDetailNum < questBase.phases.Count - 2);
	}

	public void ChangePhaseInfoNumber(int toChangeBy)
	{
		// Each page shows two phases, so one step moves two phases.
		toChangeBy *= 2;
		QuestBase questBase = Tracker.ST.gameVariables.myQuests[questNum];
		// Clamped to the last phase, e.g. with 5 phases a step forward from 4 gives 6, which
		// clamps to 4.
		this.phaseDetailNum = Mathf.Clamp(this.phaseDetailNum + toChangeBy, 0, questBase.phases.Count - 1);
		OpenQuestText();
		// OpenQuestText toggles the panel, so it is forced open again and its arrows reset.
		questGiverImage.transform.parent.transform.GetChild(2).gameObject.SetActive(true);
		questGiverImage.transform.parent.transform.GetChild(2).transform.GetChild(2).gameObject.SetActive(phaseDetailNum > 0);
		questGiverImage.transform.parent.transform.GetChild(2).transform.GetChild(3).gameObject.SetActive(phaseDetailNum < questBase.phases.Count - 2);
	}

	/// <summary>
	/// With toSet true, index 0 always shows and 1–6 show only when their feature flag is on;
	/// search, talent and stealth also need the player not to be camping. Entries past 6 are left
	/// alone.
	/// </summary>
	public void SetButtonLineup(bool toSet)
	{
		for (int i = 0; i < buttonLineUp.Count; i++)
		{
			if (i == 0)
			{
				buttonLineUp[i].SetActive(toSet);
			}
			else if (i == 1 && Tracker.ST.gameVariables.myVariables.searchEnabled && !Tracker.ST.toggleLight.camping || !toSet)
			{
				buttonLineUp[i].SetActive(toSet);
			}
			else if (i == 2 && Tracker.ST.gameVariables.myVariables.campEnabled || !toSet)
			{
				buttonLineUp[i].SetActive(toSet);
			}
			else if (i == 3 && Tracker.ST.gameVariables.myVariables.handEnabled || !toSet)
			{
				buttonLineUp[i].SetActive(toSet);
			}
			else if (i == 4 && Tracker.ST.gameVariables.myVariables.talentEnabled && !Tracker.ST.toggleLight.camping || !toSet)
			{
				buttonLineUp[i].SetActive(toSet);
			}
			else if (i == 5 && Tracker.ST.gameVariables.myVariables.mapEnabled || !toSet)
			{
				buttonLineUp[i].SetActive(toSet);
			}
			else if (i == 6 && Tracker.ST.gameVariables.myVariables.stealthEnabled && !Tracker.ST.toggleLight.camping || !toSet)
			{
				buttonLineUp[i].SetActive(toSet);
			}
		}
	}

	public void ResetButtonPlacement()
	{
		_ = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0f));
		// All positions are spaced from the middle icon's world x in steps of hundred.
		float x = Tracker.ST.uiController.middleIcon.transform.position.x;
		print("CenterX: " + x.ToString());
		Tracker.ST.uiController.borderUIElements[0].transform.localScale = new Vector3(1f, 0.5f, 1f);
		print(canvasScale);
		print(backgroundsToScale[0].transform.localScale.x);
		print(windowAdjustment);
		// One hundred units converted to world width, e.g. a multiplier of 0.5 gives hundred = 50.
		float multiplier = canvasScale * backgroundsToScale[0].transform.localScale.x * windowAdjustment;
		float hundred = 100f * multiplier;
		print("mult: " + multiplier.ToString());
		print("Hundred: " + hundred.ToString());
		Tracker.ST.uiController.tooltipButton.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		// The tooltip button goes 7 × hundred left of centre, past the upper-left buttons, which
		// sit at 3, 4, 5… × hundred left.
		Tracker.ST.uiController.tooltipButton.transform.position = new Vector3(x - hundred * 2f - hundred * 5f, Tracker.ST.uiController.upperLeftButtons[0].transform.position.y, 0f);
		for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
		{
			Tracker.ST.uiController.upperLeftButtons[i].transform.localScale = new Vector3(0.5f, 0.5f, 1f);
			Tracker.ST.uiController.upperLeftButtons[i].transform.position = new Vector3(x - hundred * 2f - hundred * (float)(i + 1), Tracker.ST.uiController.upperLeftButtons[i].transform.position.y, 0f);
		}
		// The action buttons run right from 2 × hundred in the order 6, 5, 4, 3, 1, 0, 2, up to 8
		// × hundred. buttonLineUp needs at least eight entries, and entry 7 gets the same x as
		// entry 3.
		Tracker.ST.uiController.buttonLineUp[6].transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		Tracker.ST.uiController.buttonLineUp[6].transform.position = new Vector3(x + hundred + hundred * 1f, Tracker.ST.uiController.buttonLineUp[6].transform.position.y, 0f);
		Tracker.ST.uiController.buttonLineUp[5].transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		Tracker.ST.uiController.buttonLineUp[5].transform.position = new Vector3(x + hundred + hundred * 2f, Tracker.ST.uiController.buttonLineUp[5].transform.position.y, 0f);
		Tracker.ST.uiController.buttonLineUp[4].transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		Tracker.ST.uiController.buttonLineUp[4].transform.position = new Vector3(x + hundred + hundred * 3f, Tracker.ST.uiController.buttonLineUp[4].transform.position.y, 0f);
		Tracker.ST.uiController.buttonLineUp[3].transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		Tracker.ST.uiController.buttonLineUp[3].transform.position = new Vector3(x + hundred + hundred * 4f, Tracker.ST.uiController.buttonLineUp[3].transform.position.y, 0f);
		Tracker.ST.uiController.buttonLineUp[1].transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		Tracker.ST.uiController.buttonLineUp[1].transform.position = new Vector3(x + hundred + hundred * 5f, Tracker.ST.uiController.buttonLineUp[1].transform.position.y, 0f);
		Tracker.ST.uiController.buttonLineUp[0].transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		Tracker.ST.uiController.buttonLineUp[0].transform.position = new Vector3(x + hundred + hundred * 6f, Tracker.ST.uiController.buttonLineUp[0].transform.position.y, 0f);
		Tracker.ST.uiController.buttonLineUp[2].transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		Tracker.ST.uiController.buttonLineUp[2].transform.position = new Vector3(x + hundred + hundred * 7f, Tracker.ST.uiController.buttonLineUp[2].transform.position.y, 0f);
		Tracker.ST.uiController.buttonLineUp[7].transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		Tracker.ST.uiController.buttonLineUp[7].transform.position = new Vector3(x + hundred + hundred * 4f, Tracker.ST.uiController.buttonLineUp[7].transform.position.y, 0f);
		// Stat i sits at (2i + 4) × hundred right of centre, e.g. stat 0 at 4 × hundred and stat 1
		// at 6 × hundred. y is kept throughout.
		for (int i = 0; i < Tracker.ST.uiController.statsLineUp.Count; i++)
		{
			Tracker.ST.uiController.statsLineUp[i].transform.localScale = new Vector3(0.5f, 0.5f, 1f);
			Tracker.ST.uiController.statsLineUp[i].transform.position = new Vector3(x + hundred * 2f + hundred * (float)(i + 1) * 2f, Tracker.ST.uiController.statsLineUp[i].transform.position.y, 0f);
		}
	}

	public void SetUpInventoryButtons()
	{
		print("GETTING Inventory BUTTONS");
		// Only runs while the inventory, shop or brewing window is open.
		if (!inventoryToggle && !shopping && !brewing)
		{
			return;
		}
		Tracker.ST.uiJoystickController.SetWindowState("Inventory");
		Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
		// Navigation order: inventory slots, then duplicate slots, shop buttons, chest or plain
		// inventory buttons, then player buttons.
		Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetListFromGeneratedList(allInventorySlots.transform, true, 0, 0);
		if (duplicateOpen)
		{
			Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.GetListFromGeneratedList(dupInventorySlots.transform, true, 0, 0));
		}
		// Shop buttons are left out while the sell menu is open.
		if (shopping && !Tracker.ST.sellMenu.activeSelf)
		{
			Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.shopInventoryButtons);
		}
		// The Unity object-to-bool check skips the chest branch when currentStashC is missing or
		// destroyed.
		if (stashIsOpen && currentStashC && currentStashC.dropStash)
		{
			Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.inventoryWChestButtons);
			Tracker.ST.uiJoystickController.objectsList.AddRange(GF.AddValidPlayerButtons());
		}
		else
		{
			Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.inventoryButtons);
			Tracker.ST.uiJoystickController.objectsList.AddRange(GF.AddValidPlayerButtons());
		}
		// An open sell menu replaces everything gathered above with only the sell buttons.
		if (Tracker.ST.sellMenu.activeSelf)
		{
			Tracker.ST.uiJoystickController.objectsList.Clear();
			Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.shopSellButtons);
		}
		print(Tracker.ST.uiJoystickController.objectsList.Count);
		if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
		{
			Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
			// The highlighter is shown only in controller or WASD mode and only when the target
			// exists, but it is fitted to the target either way.
			if ((Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) && (bool)Tracker.ST.buttonHighlighter.myTarget)
			{
				Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
			}
			Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
		}
		// Clears any item the player had clicked.
		currentlyClickedItem = null;
	}

	public void SetUpCombatEndButtons()
	{
		print("GETTING Combat End BUTTONS");
		Tracker.ST.uiJoystickController.SetWindowState("None");
		Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
		Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.combatEndButtons);
		print(Tracker.ST.uiJoystickController.objectsList.Count);
		if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
		{
			Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
			if ((Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) && (bool)Tracker.ST.buttonHighlighter.myTarget)
			{
				Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
			}
			// Unlike the inventory setup, this also resets the highlighter to its first sprite.
			Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
			Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
		}
		currentlyClickedItem = null;
	}

	public void SetStashButtons()
	{
		print("GETTING Stash BUTTONS");
		// Only runs while the inventory is closed.
		if (!inventoryToggle)
		{
			Tracker.ST.uiJoystickController.SetWindowState("None");
			Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
			// objectsList becomes the stashButtons list itself, not a copy, so changes to one show
			// in the other.
			Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.stashButtons;
			if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
			{
				Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.stashButtons[0];
				if ((Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) && (bool)Tracker.ST.buttonHighlighter.myTarget)
				{
					Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
				}
				Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
			}
			currentlyClickedItem = null;
		}
	}

	public void SetServicesButtons()
	{
		print("GETTING Services BUTTONS");
		if (!servicing)
		{
			return;
		}
		Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
		// The service tiles are chained vertically, with clamped ends, so the last tile's down
		// points to itself. The first tile's up is then pointed at shop button 21, which points
		// back down to it, e.g. with three tiles, tile 0 goes up to shop button 21 and down to
		// tile 1, and tile 2 goes down to itself. shopInventoryButtons needs at least 22 entries
		// when any tile exists.
		List<GameObject> listFromGeneratedList = Tracker.ST.buttonLists.GetListFromGeneratedList(serviceButtonHolder.transform, false, 0, 2);
		for (int i = 0; i < listFromGeneratedList.Count; i++)
		{
			listFromGeneratedList[i].GetComponent<ButtonTile>().downButton = listFromGeneratedList[Mathf.Clamp(i + 1, 0, listFromGeneratedList.Count - 1)].GetComponent<ButtonTile>();
			listFromGeneratedList[i].GetComponent<ButtonTile>().upButton = listFromGeneratedList[Mathf.Clamp(i - 1, 0, listFromGeneratedList.Count - 1)].GetComponent<ButtonTile>();
			if (i == 0)
			{
				listFromGeneratedList[i].GetComponent<ButtonTile>().upButton = Tracker.ST.buttonLists.shopInventoryButtons[21].GetComponent<ButtonTile>();
				Tracker.ST.buttonLists.shopInventoryButtons[21].GetComponent<ButtonTile>().downButton = listFromGeneratedList[i].GetComponent<ButtonTile>();
			}
		}
		// Service tiles are added first, so the first one receives the initial highlight.
		Tracker.ST.uiJoystickController.objectsList.AddRange(listFromGeneratedList);
		Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.GetListFromGeneratedList(allInventorySlots.transform, true, 0, 0));
		Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.shopInventoryButtons);
		Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.inventoryButtons);
		Tracker.ST.uiJoystickController.objectsList.AddRange(GF.AddValidPlayerButtons());
		print(Tracker.ST.uiJoystickController.objectsList.Count);
		if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
		{
			Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
			if ((Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) && (bool)Tracker.ST.buttonHighlighter.myTarget)
			{
				Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
			}
			Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
		}
		currentlyClickedItem = null;
	}
}
