/*
 * Carries out a drag-and-drop exchange between two inventory or equipment slots for the current
 * character, working through fields of the partial UIController such as itemToSwap1, itemToSwap2
 * and the tempItem and WasInInv values. PerformSwap first blocks out-of-turn combat moves and
 * spellbooks read without the codex, and sends brew and drop-chest moves to SendItemToDropChest.
 * Otherwise it parses slot indices from object names and calls TestLocationAttributes, whose
 * output it reads back from fields it has just cleared. It then applies slot, strength, shield,
 * arrow and two-handed rules, moving conflicting gear to the shared inventory, and either stacks
 * the two items or reparents them into each other's slots. Finally it mirrors the result into
 * partyController's lists and refreshes highlighters, inventories, traits, stats and on-equip
 * triggers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Collections.Generic;

public partial class UIController : MonoBehaviour {
	
	public void PerformSwap() {
		// During combat only the entity whose turn it is may rearrange currentCharacter's gear.
		// Every early exit that abandons the drag clears draggingFromDup first, so the next drag
		// does not inherit it.
		if(SceneController.sceneController.inCombat == true && SceneController.sceneController.combatCycler.currentEntity != currentCharacter) {
			draggingFromDup = false;
			return;
		}
		// Until the codex is obtained, a SpellBook item only shows a flavour line in the info box
		// and cannot be moved.
		if(Tracker.ST.gameVariables.myVariables.gotCodex == false && currentItemBase.m_ItemType.ToString() == "SpellBook") {
			unifiedInfoBox.text = "";
			unifiedInfoBox.text += "\n";
			unifiedInfoBox.text += "It appears to be a block of thinly sliced wood";
			draggingFromDup = false;
			return;
		}
		print("Preparing to swap items");
		
		// Override mode routes the move to SendItemToDropChest. Each side maps to a stash by the
		// name prefix of its slot: ItemBrew maps to firstStashC when it is the first item and
		// secondStashC when it is the second, ItemDrop maps to currentStashC, and ItemInv maps to
		// null. If no pair matches, nothing is sent, but both flags are still cleared.
		if(swapOverride == true) {
			if(itemToSwap2 == null) {
				print("Option 9");
				print("Item 2 is null");
			} else if(itemToSwap1.name.Contains("ItemBrew") == true && itemToSwap2.name.Contains("ItemDrop") == true) {
				print("Option 1");
				SendItemToDropChest(firstStashC, currentStashC);
			} else if(itemToSwap1.name.Contains("ItemDrop") == true && itemToSwap2.name.Contains("ItemBrew") == true) {
				print("Option 2");
				SendItemToDropChest(currentStashC, secondStashC);
			} else if(itemToSwap1.name.Contains("ItemBrew") == true && itemToSwap2.name.Contains("ItemBrew") == true) {
				print("Option 3");
				SendItemToDropChest(firstStashC, secondStashC);
			} else if(itemToSwap1.name.Contains("ItemBrew") == true && itemToSwap2.name.Contains("ItemInv") == true) {
				print("Option 4");
				SendItemToDropChest(firstStashC, null);
			} else if(itemToSwap1.name.Contains("ItemInv") == true && itemToSwap2.name.Contains("ItemBrew") == true) {
				print("Option 5");
				SendItemToDropChest(null, secondStashC);
			} else if(itemToSwap1.name.Contains("ItemInv") == true && itemToSwap2.name.Contains("ItemDrop") == true) {
				print("Option 6");
				SendItemToDropChest(null, currentStashC);
			} else if(itemToSwap1.name.Contains("ItemDrop") == true && itemToSwap2.name.Contains("ItemInv") == true) {
				print("Option 7");
				SendItemToDropChest(currentStashC, null);
			} else if(itemToSwap1.name.Contains("ItemDrop") == true && itemToSwap2.name.Contains("ItemDrop") == true) {
				print("Option 3");
				SendItemToDropChest(currentStashC, currentStashC);
			}
			swapOverride = false;
			draggingFromDup = false;
			return;
		}
		// Set only by the stacking branch; it later decides which slot keeps the selection.
		bool actuallySwapping = false;
		readButton.SetActive(false);

		noteController.CloseScroll();


		// These fields carry state from the previous swap, so they are reset before
		// TestLocationAttributes fills them again.
		emptySlot = null;
		Destroy(itemHighlighter);
		Destroy(availabilityHighlighter);
		tempItem1 = null;
		tempItem2 = null;
		firstItemWasInInv = false;
		secondItemWasInInv = false;
		item1Base = null;
		item2Base = null;
		StashController firstStash = null;
		StashController secondStash = null;

		// The placeholder takes the dragged item's sprite even when there is no drop target and
		// the method returns just below.
		placeHolder_Slot.GetComponent<Image>().sprite = itemToSwap1.GetComponent<Image>().sprite;
		if(itemToSwap2 == null) {
			draggingFromDup = false;
			return;
		}
		readyToSwap = false;
		
		// Slot objects are named prefix-number with a one-based number. For example, "ItemInv-3"
		// splits into ["ItemInv","3"], which gives invItemNum1 = 2, the child index inside the
		// slot's container.
		string[] strCut1 = itemToSwap1.name.Split ("-" [0]);
		int slotNumber;
		// A second token that is not an integer ends the swap here, without touching any other
		// state.
		if(!int.TryParse (strCut1[1], out slotNumber)) {
			print("Tried to parse shop item but failed");
			print("strCut[1]: " + strCut1[1]);
			return;
		}
		if(strCut1[1] == "") {
			strCut1[1] = "-" + strCut1[2];
		}
		invItemNum1 = int.Parse(strCut1[1]) - 1;
		
		string[] strCut2 = itemToSwap2.name.Split ("-" [0]);
		if(!int.TryParse (strCut2[1], out slotNumber)) {
			print("Tried to parse shop item but failed");
			print("strCut[1]: " + strCut2[1]);
			return;
		}
		if(strCut2[1] == "") {
			strCut2[1] = "-" + strCut2[2];
		}
		invItemNum2 = int.Parse(strCut2[1]) - 1;
		
		
		
		
		// Everything from here on dereferences tempItem1, tempItem2, item1Loc and item2Loc and
		// reads the WasInInv flags, so it depends on TestLocationAttributes having set them.
		item1Loc = null;
		item2Loc = null;
		TestLocationAttributes();
		
		if(tempItem2 == null) {
			print("There is not second item selected");
			draggingFromDup = false;
			return;
		}
		
		print(tempItem1.name);
		print(tempItem2.name);
		
		// Swapping two empty slots changes nothing, so the method exits.
		if(tempItem1.name == "blank_item" && tempItem2.name == "blank_item") {
			draggingFromDup = false;
			return;
		}

		item1Base = tempItem1.GetComponent<ItemHolder>().itemBase;
		item2Base = tempItem2.GetComponent<ItemHolder>().itemBase;

		firstStash = tempItem1.GetComponent<StashController>();
		secondStash = tempItem2.GetComponent<StashController>();

		// Splitting is considered only when the two items differ in both prefab and material. In
		// that case a stack dropped onto a slot named "Body" is split with amountToImpliment set
		// to the stack size minus one; a stack of 5 gives 4. currentItem and currentItemBase are
		// then switched to splitItem.
		if(item1Base.prefabName != item2Base.prefabName && item1Base.m_MaterialType.ToString() != item2Base.m_MaterialType.ToString()) {
			print("Item not the same as it's swap item");
			
			if(item1Base.numberInStack > 1 && itemToSwap2.name.Contains("Body")) {
				print("SPLITTING THEN RE-RUNNNING SWAP");
				// When dragging from the duplicate window, currentItem may not be the dragged
				// object, so it is pointed at tempItem1 before splitting.
				if(draggingFromDup) {
					print("Dragging from Duplicate Window. Ensuring proper item is split");
					currentItem = tempItem1;
				}
				print("Attempting to put item1 stack onto Personal Inventory: " + currentItem.name);
				currentItemBase = item1Base;
				currentlySelectedItem = itemToSwap1;
				
				amountToImpliment = currentItemBase.numberInStack - 1;
				
				SplitItems();
	
				currentItem = splitItem;
				
				currentItemBase = currentItem.GetComponent<ItemHolder>().itemBase;
			} else if(item2Base.numberInStack > 1 && itemToSwap1.name.Contains("Body")) {
				print("SPLITTING THEN RE-RUNNNING SWAP");
				
				print("Attempting to put item2 stack onto Personal Inventory: " + currentItem.name);
				currentItemBase = item2Base;
				currentlySelectedItem = itemToSwap2;
				
				amountToImpliment = currentItemBase.numberInStack - 1;
				
				// The second item is the stack here, so currentItem is pointed at it before
				// SplitItems runs.
				currentItem = tempItem2;
				SplitItems();

				currentItem = splitItem;
				
				currentItemBase = currentItem.GetComponent<ItemHolder>().itemBase;
			}
		}
		
		draggingFromDup = false;
		
		
		//Protection against moving empty slots
		if(firstItemWasInInv == true && item2Base.prefabName == "blank_item") {
			emptySlot = tempItem2;
		}
		
		if(secondItemWasInInv == true && item1Base.prefabName == "blank_item") {
			emptySlot = tempItem1;
		}
		
		if(emptySlot != null) {
			print("Empty Slot: " + emptySlot.name);
			print("Empty Slot Loc: " + emptySlot.transform.parent.gameObject.name);
		}
		
		
		
		print(CheckSlotRequirement(item2Base, itemToSwap1.name));
		print(CheckSlotRequirement(item1Base, itemToSwap2.name));
		// An item must satisfy the requirement of the slot it lands in: item2 goes to
		// itemToSwap1's slot and item1 to itemToSwap2's. Only sides flagged as Inv are checked,
		// and both are checked when both are Inv. A failed check aborts the swap before anything
		// has moved.
		if(firstItemWasInInv == true && secondItemWasInInv == false) {
			if(CheckSlotRequirement(item2Base, itemToSwap1.name) == false) {
				return;
			}
		}
		
		
		
		if(secondItemWasInInv == true && firstItemWasInInv == false) {
			if(CheckSlotRequirement(item1Base, itemToSwap2.name) == false) {
				return;
			}
		}
		
		if(firstItemWasInInv == true && secondItemWasInInv == true) {
			if(CheckSlotRequirement(item2Base, itemToSwap1.name) == false || CheckSlotRequirement(item1Base, itemToSwap2.name) == false) {
				return;
			}
		}
		
		
		string swapItem1Type = CheckItemType(item1Base);
		string swapItem2Type = CheckItemType(item2Base);
		
		print("Testing Swap Requirements from SWAP");
		//PURGATORY FOR SHIELDS
		if(TestSwapStatRequirements() == false) {
			return;
		}
			print(swapItem1Type);
			print(secondItemWasInInv);
			print(swapItem2Type);
			print(firstItemWasInInv);
		// This block applies when a shield lands in the Inv-side slot. Child 3 of equipmentHolder
		// is read as the weapon slot, the same child that _ItemWeapon is reset to after the swap.
		if((swapItem1Type.Contains("Shield") == true && secondItemWasInInv == true && item1Base.overrideShieldUse == false)
		                         || (swapItem2Type.Contains("Shield") == true && firstItemWasInInv == true && item2Base.overrideShieldUse == false)) {
		                         	print("A shield is being moved");
			//Am I holding a two-handed weapon? if so, remove it
			ItemBase weaponToTest = characterStats.equipmentHolder.transform.GetChild(3).gameObject.GetComponent<ItemHolder>().itemBase;
			// A ranged weapon blocks the shield outright, and the swap stops with the unequip
			// button hidden. A two-handed weapon not wielded as one-handed is instead sent to a
			// blank shared-inventory slot after its set bonuses are removed, and the item types
			// are reread because the equipment has changed.
			if((CheckItemType(weaponToTest).Contains("TwoHanded") == true && characterStats.useTwoHandedAsOne == false) || CheckItemType(weaponToTest).Contains("Ranged") == true) {
				if(CheckItemType(weaponToTest).Contains("Ranged") == true) {
					print("A shield cannot go onto a ranged weapon");
					unequipButton.gameObject.SetActive(false);
					return;
				}
				// When the item being moved belongs to a set, every set-named modifier on worn
				// slot 5 is removed. The loop runs backwards so that RemoveAt does not shift
				// entries that have not been checked yet.
				if(currentItemBase.setName != "") {
					for(int i = characterStats.myWornEquipmentIB[5].itemAttributeModifiers.Count - 1; i > -1; i--) {
						if(characterStats.myWornEquipmentIB[5].itemAttributeModifiers[i].setName != "") {
							characterStats.myWornEquipmentIB[5].itemAttributeModifiers.RemoveAt(i);
						}
					}
				}
				RemoveSetBonuses(characterStats._ItemWeapon.GetComponent<ItemHolder>().itemBase);
				SendItemToSharedInventory(FindBlankSlotInSharedInv(partyController.inventoryHolder.transform), characterStats._ItemWeapon , characterStats._ItemWeapon.GetComponent<ItemHolder>().itemBase);
				swapItem1Type = CheckItemType(item1Base);
				swapItem2Type = CheckItemType(item2Base);
			}
			
			if(CheckItemType(weaponToTest).Contains("OneHanded") == true || (CheckItemType(weaponToTest).Contains("TwoHanded") == true && characterStats.useTwoHandedAsOne == true)) {
				// The effective one-handed strength need is strReq minus strReqMod minus the first
				// modifier's modStrReq. For example, 14 - 2 - 1 = 11. With totalSTR 12, a weapon
				// held two-handed is switched to one-handed so the shield fits. If the strength is
				// too low, the weapon is ejected instead.
				float strOnLookAtEquip = weaponToTest.strReq - weaponToTest.strReqMod - weaponToTest.itemAttributeModifiers[0].modStrReq;				print("One handed test");
				//this is here to check if the STREQ is for one or two handed
				if(weaponToTest.usingTwoHanded == true && strOnLookAtEquip <= characterStats.totalSTR) {
					weaponToTest.usingTwoHanded = false;
				} else if(weaponToTest.usingTwoHanded == false) {
					print("Do Nothing");
				} else {
					RemoveSetBonuses(characterStats._ItemWeapon.GetComponent<ItemHolder>().itemBase);
					SendItemToSharedInventory(FindBlankSlotInSharedInv(partyController.inventoryHolder.transform), characterStats._ItemWeapon , characterStats._ItemWeapon.GetComponent<ItemHolder>().itemBase);
					swapItem1Type = CheckItemType(item1Base);
					swapItem2Type = CheckItemType(item2Base);
				}
			}
		}
		//Im trying to hold a ranged weapon and I already have a shield on
		if((swapItem1Type.Contains("Ranged") == true && secondItemWasInInv == true && item2Base.overrideShieldUse == false) || (swapItem2Type.Contains("Ranged") == true && firstItemWasInInv == true && item1Base.overrideShieldUse == false)) {
			if(swapItem1Type.Contains("Arrow") == false && swapItem2Type.Contains("Arrow") == false) {
				
				if(swapItem1Type.Contains("Ranged") && swapItem2Type.Contains("Ranged") == true) {
					print("Not ejecting arrows since both moved items are ranged");
				} else {
					print("A ranged weapon is being moved. Ejecting Shield 1");
					RemoveSetBonuses(characterStats._ItemShield.GetComponent<ItemHolder>().itemBase);
					SendItemToSharedInventory(FindBlankSlotInSharedInv(partyController.inventoryHolder.transform), characterStats._ItemShield , characterStats._ItemShield.GetComponent<ItemHolder>().itemBase);
					swapItem1Type = CheckItemType(item1Base);
					swapItem2Type = CheckItemType(item2Base);
				}
			}
		} else if((swapItem1Type.Contains("Ranged") == true && secondItemWasInInv == false) || (swapItem2Type.Contains("Ranged") == true && firstItemWasInInv == false)) {
			if(swapItem1Type.Contains("Arrow") == true || swapItem2Type.Contains("Arrow") == false) {
				print("A ranged weapon is being moved. Ejecting Arrows 2");
				if(characterStats._ItemShield.GetComponent<ItemHolder>().itemBase.m_ItemType.ToString() == "Arrow") {
					RemoveSetBonuses(characterStats._ItemShield.GetComponent<ItemHolder>().itemBase);
					SendItemToSharedInventory(FindBlankSlotInSharedInv(partyController.inventoryHolder.transform), characterStats._ItemShield , characterStats._ItemShield.GetComponent<ItemHolder>().itemBase);
				}
				swapItem1Type = CheckItemType(item1Base);
				swapItem2Type = CheckItemType(item2Base);
			}
		}
		
		// The && binds tighter than ||, so any Arrow as item2 triggers this test, while item1
		// triggers it only when moving into the Inv side. The swap is refused unless the weapon
		// slot holds a Ranged weapon.
		if(swapItem1Type.Contains("Arrow") == true && secondItemWasInInv == true || swapItem2Type.Contains("Arrow") == true) {
			print("Testing ARROWS");
			ItemBase weaponToTest = characterStats.equipmentHolder.transform.GetChild(3).gameObject.GetComponent<ItemHolder>().itemBase;
			if(weaponToTest.m_WeaponType.ToString() != "Ranged") {
				print("Cannot use arrows with this item");
				return;
			}
		}
		
		// oneOfEm is the item landing in the Inv-side slot; this is item1 whenever the second slot
		// was Inv. Both items are reset to one-handed first, and the strength checks below may
		// switch it back.
		if((swapItem1Type.Contains("OneHanded") == true && secondItemWasInInv == true) || (swapItem2Type.Contains("OneHanded") == true && firstItemWasInInv == true)) {
			print("A One-Handed weapon is being moved. Making use one-handed");
			//Which slot does this belong in?
			item1Base.usingTwoHanded = false;
			item2Base.usingTwoHanded = false;
			
			ItemBase oneOfEm = null;
			if(secondItemWasInInv == true) {
				oneOfEm = item1Base;
			} else {
				oneOfEm = item2Base;
			}
			
			bool oneReqMet = false;
			bool twoReqMet = false;
			
			// Both requirements take the first modifier's modStrReq only when the list has an
			// entry; the Count > 0 checks below then decide whether they count.
			float strOnLookAtEquip = oneOfEm.strReq - oneOfEm.strReqMod - (oneOfEm.itemAttributeModifiers.Count > 0 ? oneOfEm.itemAttributeModifiers[0].modStrReq : 0);
			float strTwoOnLookAtEquip = oneOfEm.strReqTwoHanded - oneOfEm.strReqMod - (oneOfEm.itemAttributeModifiers.Count > 0 ? oneOfEm.itemAttributeModifiers[0].modStrReq : 0);
			if(oneOfEm.itemAttributeModifiers.Count > 0 && strOnLookAtEquip <= characterStats.totalSTR) {
				oneReqMet = true;
			}
			if(oneOfEm.itemAttributeModifiers.Count > 0) {
				if(strTwoOnLookAtEquip <= characterStats.totalSTR || strOnLookAtEquip <= characterStats.totalSTR) {
					twoReqMet = true;
				}
			}
			print("Str Req Met: " + oneReqMet);
			print("StrTwo Req Met: " + twoReqMet);
			// A worked case, ignoring modifiers: strReq 16, strReqTwoHanded 12 and totalSTR 13
			// mean only the two-handed requirement is met. The shield is then ejected and the
			// weapon is wielded two-handed. If neither requirement is met, the swap is refused.
			if(oneReqMet == false && twoReqMet == true) {
				print("Could not use one-hadned, but could use two-handed");
				//***Remove shield***
				RemoveSetBonuses(characterStats._ItemShield.GetComponent<ItemHolder>().itemBase);
				SendItemToSharedInventory(FindBlankSlotInSharedInv(partyController.inventoryHolder.transform), characterStats._ItemShield , characterStats._ItemShield.GetComponent<ItemHolder>().itemBase);
				swapItem1Type = CheckItemType(item1Base);
				swapItem2Type = CheckItemType(item2Base);
				oneOfEm.usingTwoHanded = true;
			}
			if(oneReqMet == false && twoReqMet == false) {
				print("Could not use one-hadned or two-handed");
				return;
				
			}
		}
		
		print("Check here 1");
		//Checks if we are holding a two-handed weapon and we're trying to wield a shield along with it
		if((swapItem1Type.Contains("TwoHanded") == true && secondItemWasInInv == true && item2Base.overrideShieldUse == false)
		                         || (swapItem2Type.Contains("TwoHanded") == true && firstItemWasInInv == true && item1Base.overrideShieldUse == false)) {
		                         	print("A Two weapon is being moved. Ejecting Shield");
			if(characterStats.useTwoHandedAsOne == true) {
				item1Base.usingTwoHanded = false;
				item2Base.usingTwoHanded = false;
			} else {
				print(characterStats._ItemShield.name);
				if(characterStats._ItemShield.name != "blank_item") {
					RemoveSetBonuses(characterStats._ItemShield.GetComponent<ItemHolder>().itemBase);
					SendItemToSharedInventory(FindBlankSlotInSharedInv(partyController.inventoryHolder.transform), characterStats._ItemShield , characterStats._ItemShield.GetComponent<ItemHolder>().itemBase);
					characterStats.entityController.combatController.shieldController = null;
					characterStats.entityController.combatController.myShield = null;
					swapItem1Type = CheckItemType(item1Base);
					swapItem2Type = CheckItemType(item2Base);
				}
			}
		}
		
		//Don't do anything if we're putting the same sprite into a one slot
		if(item1Loc.GetChild (invItemNum1).gameObject == item2Loc.GetChild (invItemNum2).gameObject) {
			return;
		}
		
		
		//Check if we're trying to stack two items, otherwise swap
		if(CheckForStacking(item1Base, item2Base) == true && secondItemWasInInv == false) {
			print("Checking tempting to stack items together");
			item2Base.numberInStack += item1Base.numberInStack;
			item1Base.numberInStack = 0;

			actuallySwapping = true;
			
			print("Attempting to stack " + item1Base.prefabName + " with " + item2Base.prefabName);
			if(item1Base.numberInStack <= 0) {
				print("Item 1 has been stacked with item 2");
				tempItem1 = ReplaceItemWithBlank(tempItem1, item1Loc, invItemNum1, true);
			} else if(item2Base.numberInStack <= 0) {
				print("Item 2 has been moved stacked with item 1");
				tempItem2 = ReplaceItemWithBlank(tempItem2, item1Loc, invItemNum1, true);
			}	
			
		} else {
			print("Items were not of the same type, or second was in INV. Did not split or stack");
		
		// A stack cannot go whole into the Inv side. Stacked item1 is handed to EquipItem with
		// equipping set, and the method returns.
		if(item1Base.numberInStack > 1 && secondItemWasInInv == true) {
			equipping = true;
			print("The item was in a stack and needed to be split before going into personal inventory");
			EquipItem();
			return;
		} else if(item2Base.numberInStack > 1 && firstItemWasInInv == true) {
			equipping = true;
			print("However, the item was in a stack and could not be swapped into personal inventory");
			print("Current Item: " + currentItem.name);
			currentItem = tempItem2;
			currentItemBase = item2Base;
			amountToImpliment = currentItemBase.numberInStack - 1;
			SplitItems();
			print("Current Item: " + currentItem.name);
			GameObject swapHolder = itemToSwap2;
			itemToSwap2 = itemToSwap1;
			itemToSwap1 = swapHolder;
			currentlySelectedItem = itemToSwap1;
			print("ItemToSwap1: " + itemToSwap1.name);
			print("ItemToSwap2: " + itemToSwap2.name);
			EquipItem();
			return;
		}
		
		
		// Both objects are detached to the placeholder before each is parented into the other's
		// container. SetParent appends each child at the end of its container, so sibling indices
		// must be set afterwards. Inside one container each SetSiblingIndex shifts its neighbours,
		// which is why an extra reversed pair runs first when invItemNum1 is larger.
		tempItem1.transform.SetParent(placeHolder_Slot.transform);
		tempItem2.transform.SetParent(placeHolder_Slot.transform);
		tempItem2.transform.SetParent(item1Loc);
		tempItem1.transform.SetParent(item2Loc);
		if(item1Loc == item2Loc && invItemNum1 > invItemNum2) {
			print(" THESE ARE THE SAME ");
			tempItem1.transform.SetSiblingIndex(invItemNum2);
			tempItem2.transform.SetSiblingIndex(invItemNum1);
		}
		print("Swapping two items");
		tempItem2.transform.SetSiblingIndex(invItemNum1);
		tempItem1.transform.SetSiblingIndex(invItemNum2);
		
		// Only the non-Inv side is written into partyController.inventoryItems and
		// inventoryItemsSB, at the moved object's new sibling index. An item without a
		// StashController gets a new empty StashBase. When both sides are Inv, neither list
		// changes.
		if(secondItemWasInInv == true && firstItemWasInInv == false) {
			print("Second Item Was Inv");
			partyController.inventoryItems[tempItem2.transform.GetSiblingIndex()] = item2Base;
			if(secondStash != null) {
				partyController.inventoryItemsSB[tempItem2.transform.GetSiblingIndex()] = secondStash.stashBase;
			} else {
				partyController.inventoryItemsSB[tempItem2.transform.GetSiblingIndex()] = new StashBase();
			}
		} else if(firstItemWasInInv == true && secondItemWasInInv == false) {
			print("First Item Was Inv");
			partyController.inventoryItems[tempItem1.transform.GetSiblingIndex()] = item1Base;
			if(firstStash != null) {
				partyController.inventoryItemsSB[tempItem1.transform.GetSiblingIndex()] = firstStash.stashBase;
			} else {
				partyController.inventoryItemsSB[tempItem1.transform.GetSiblingIndex()] = new StashBase();
			}
		} else if(firstItemWasInInv == false && secondItemWasInInv == false) {
			print("Neither Items Were Inv");
			partyController.inventoryItems[tempItem2.transform.GetSiblingIndex()] = item2Base;
			if(secondStash != null) {
				partyController.inventoryItemsSB[tempItem2.transform.GetSiblingIndex()] = secondStash.stashBase;
			} else {
				partyController.inventoryItemsSB[tempItem2.transform.GetSiblingIndex()] = new StashBase();
			}
			partyController.inventoryItems[tempItem1.transform.GetSiblingIndex()] = item1Base;
			if(firstStash != null) {
				partyController.inventoryItemsSB[tempItem1.transform.GetSiblingIndex()] = firstStash.stashBase;
			} else {
				partyController.inventoryItemsSB[tempItem1.transform.GetSiblingIndex()] = new StashBase();
			}
		} else if(firstItemWasInInv == true && secondItemWasInInv == true) {
			print("Both Items Were Inv");
		}
		}
		
		// The weapon reference is reread from equipment child 3 because the swap may have replaced
		// that child.
		characterStats._ItemWeapon = characterStats.equipmentHolder.transform.GetChild(3).gameObject;
		
		// If the selected item took part in the swap, its stat panel and sale button are hidden.
		// Character stats are shown instead, unless the duplicate window is open.
		if(itemToSwap1 == currentlySelectedItem || itemToSwap2 == currentlySelectedItem) {
			itemStatsDisplay.SetActive(false);
			markForSaleButton.SetActive(false);
			if(charStatsDisplay.activeSelf == false || charResistDisplay.activeSelf == false) {
				if(duplicateOpen == false) {
					charStatsDisplay.SetActive(true);
					charResistDisplay.SetActive(false);
				}
			}
		}
		wieldTwoHandedButton.SetActive(false);
		print(tempItem1.name + "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
		print(tempItem2.name + "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
		// The selection follows the side that received a real item. For example, moving an item
		// onto a blank leaves tempItem2 as the real item at itemToSwap1's position. A blank
		// currentItem is redirected to that item.
		if((tempItem1.name == "blank_item" || equipping == true) && actuallySwapping == false) {
				
				currentlySelectedItem = itemToSwap1;
				if(currentItem.name == "blank_item") {
					currentItem = tempItem2;
					print("Changed currentItem to " + currentItem.name);
				}
				
		} else if(tempItem2.name == "blank_item") {
			currentlySelectedItem = itemToSwap2;
			if(currentItem.name == "blank_item") {
				currentItem = tempItem1;
				print("Changed currentItem to " + currentItem.name);
			}
		} else {
			currentlySelectedItem = itemToSwap2;
		}
		
		
		
		// Items that land in equipmentHolder fire each nearby trigger whose name appears in
		// activateTriggersOnEquip, but only on their first equip. nearbyTriggers and
		// nearbyTriggerController are matched by the same index j, and a name listed twice fires
		// twice.
		if(tempItem1.transform.parent == characterStats.equipmentHolder.transform) {
			
			//Activate Triggers upon equipping something
			if(item1Base.activateTriggersOnEquip.Count > 0 && item1Base.hasBeenEquipped == false) {
				for(int i = 0; i < item1Base.activateTriggersOnEquip.Count; i++) {
					for(int j = 0; j < SceneController.sceneController.nearbyTriggers.Count; j++) {
						if(SceneController.sceneController.nearbyTriggers[j].name == item1Base.activateTriggersOnEquip[i]) {
							//scene controller component
							SceneController.sceneController.nearbyTriggerController[j].TriggerInitiate();
						}
					}
				}
			}
			item1Base.hasBeenEquipped = true;
			item1Base.blinkUntilEquipped = false;
		}
		if(tempItem2.transform.parent == characterStats.equipmentHolder.transform) {
			if(item2Base.activateTriggersOnEquip == null) {
				item2Base.activateTriggersOnEquip = new List<string>();
			}
			if(item2Base.activateTriggersOnEquip.Count > 0 && item2Base.hasBeenEquipped == false) {
				for(int i = 0; i < item2Base.activateTriggersOnEquip.Count; i++) {
					for(int j = 0; j < SceneController.sceneController.nearbyTriggers.Count; j++) {
						if(SceneController.sceneController.nearbyTriggers[j].name == item2Base.activateTriggersOnEquip[i]) {
							//scene controller component
							SceneController.sceneController.nearbyTriggerController[j].TriggerInitiate();
						}
					}
				}
			}
			item2Base.hasBeenEquipped = true;
			item2Base.blinkUntilEquipped = false;
		}
		
		
		// Every child of the spells button is destroyed on each swap.
		foreach(Transform child in spellsButton.transform) {
			Destroy(child.gameObject);
		}
		
		// Set bonuses of both items are removed before the inventories and stat boxes are
		// refreshed below.
		RemoveSetBonuses(item1Base);
		RemoveSetBonuses(item2Base);

		//If it doesn't have an item attribute they should have one. If the itemData didn't specify it, make it.
		if(item1Base.itemAttributeModifiers == null) {
			item1Base.itemAttributeModifiers = new List<ItemAttributeModifier>();
		}
		if(item1Base.itemAttributeModifiers.Count == 0) {
			item1Base.itemAttributeModifiers.Add(new ItemAttributeModifier());
		}
		
		if(item2Base.itemAttributeModifiers == null) {
			item2Base.itemAttributeModifiers = new List<ItemAttributeModifier>();
		}
		if(item2Base.itemAttributeModifiers.Count == 0) {
			item2Base.itemAttributeModifiers.Add(new ItemAttributeModifier());
		}
		
	
		// Highlighters are placed, the personal inventory is rebuilt, and the highlighters are
		// placed again on the rebuilt slots. When the first item was Inv, itemToSwap2 is taken
		// from the value that PlaceItemHighlighter returns.
		PlaceItemHighlighter(currentlySelectedItem);
		PlaceAvailabilityHighlighter();
		PopulatePersonalInventory();
		if(firstItemWasInInv == true) {
			itemToSwap2 = PlaceItemHighlighter(currentlySelectedItem);
		} else {
			PlaceItemHighlighter(currentlySelectedItem);
		}
		PlaceAvailabilityHighlighter();
		// Traits hooked to item changes run through SendMessage, and day/night traits are
		// re-invoked so their effects are reapplied to the new gear.
		characterStats.entityController.combatController.featController.RunTraits("onItemChange", "SendMessage");
		characterStats.entityController.combatController.featController.RunTraits("dayNightChange", "Invoke");
		PopulateSharedInventory();
		if(duplicateOpen == false) {
			FillStatBoxes();
		}
		// Clearing these flags keeps the next call from reading this swap's slot sides.
		actuallySwapping = false;
		firstItemWasInInv = false;
		secondItemWasInInv = false;
		PlayItemSound(item1Base);
		PlayItemSound(item2Base);
		
		//check for natural weapon protection
		bool naturalWeaponChange = false;
		print("************************************: " + tempItem1.transform.parent.transform.name);
		if(item1Base.charNaturalWeapon == true && tempItem1.transform.parent.transform == partyController.inventoryHolder) {
			ReplaceItemWithBlank(tempItem1, tempItem1.transform.parent.transform, tempItem1.transform.GetSiblingIndex(), true);
			PopulateSharedInventory();
			naturalWeaponChange = true;
		}
		if(item2Base.charNaturalWeapon == true && tempItem2.transform.parent.transform == partyController.inventoryHolder) {
			ReplaceItemWithBlank(tempItem2, tempItem2.transform.parent.transform, tempItem2.transform.GetSiblingIndex(), true);
			PopulateSharedInventory();
			naturalWeaponChange = true;
		}
		
		partyController.SetEmptyWeapon(characterStats);
		// Worn slot index 3 matches the weapon-slot child index used above. A natural weapon
		// there, or a natural weapon just removed, resets the weapon icon to the default.
		if(naturalWeaponChange == true || characterStats.myWornEquipmentIB[3].charNaturalWeapon == true) {
			ItemWeaponSlot.sprite = characterStats.myWeaponController.myDefaultIcon;
		}
		
		Tracker.ST.gameVariables.tutorialObject = itemToSwap2;
		
		// A follower is created for each worn equipment entry before DestroyItemFollowers runs.
		for(int i = 0; i < characterStats.myWornEquipment.Count; i++) {
			CreateItemFollower(characterStats.entityController, characterStats.myWornEquipment[i]);
		}
		DestroyItemFollowers();
	}
}
