/*
 * Fills the personal inventory panel for the current character by copying sprites from the
 * children of the character's equipment holder into the UI slot images, wiring the weapon and
 * shield objects into the combat controller, and collecting spells granted by equipped items. Each
 * slot's meaning comes only from its child index (0 back, 1 head, 2 neck, 3 weapon, 4 chest, 5
 * shield, 6 book, 7 waist, 8 hands, 9 trinket, 10 feet, 11 finger), so the holder's child order
 * must stay fixed. After the sprites are set, it has the party controller and the character's
 * stats rebuild the worn-equipment lists. It then draws each worn slot's frame and overlay and
 * updates spell locks from the weapon, book, trinket and finger items. Along the way it writes
 * shared UIController state such as characterStats, currentTalker and skillBase.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Linq;


//this class is responsible for UI population and onclick logic
//should be able to determine panel based on id relayed by button pressed
public partial class UIController : MonoBehaviour
{
    //function to populate various fields for the currently selected character
    public void PopulatePersonalInventory() {

        // While a menu is open the panel is left untouched, and nothing below runs.
        if(SceneController.sceneController.inMenu) {
            return;
        }

        print("Populating Personal Inventory");
        characterStats = currentCharacter.GetComponent<EntityStats>();

        if(currentCharacter!=null) {
            print("Making current talker: " + (currentCharacter));
        }

        // The character whose inventory is shown also becomes the talker, which later decides
        // whether the dismiss buttons appear.
        currentTalker = currentCharacter;

        // Skill data is cached and the skill widgets refreshed before any equipment work, so they
        // reflect this character even if later steps change worn items.
        skillBase = characterStats.skillsHolder.mySkills;

        IncreaseSkillMenu();
        UpdateSelectedSkillDisplay();

        print("Equipment Children: " + characterStats.equipmentHolder.transform.childCount);

        // Every GetChild call below reaches up to index 11, so a holder with fewer than 12
        // children is rebuilt first.
        if(characterStats.equipmentHolder.transform.childCount < 12) {
            Tracker.ST.partyController.RegenerateEquipSetup(characterStats);
        }

        ItemBackSlot.sprite = characterStats.equipmentHolder.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
        ItemHeadSlot.sprite = characterStats.equipmentHolder.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite;
        ItemNeckSlot.sprite = characterStats.equipmentHolder.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite;

        GameObject itemWeaponSlot = characterStats.equipmentHolder.transform.GetChild(3).gameObject;
        GameObject itemShieldSlot = characterStats.equipmentHolder.transform.GetChild(5).gameObject;

        WeaponController weaponController = itemWeaponSlot.GetComponent<WeaponController>();

        print("ppi: a");
        // A weapon object without a WeaponController shows its own sprite. One with a controller
        // shows the controller's default icon instead.
        if(weaponController==null) {
            ItemWeaponSlot.sprite = itemWeaponSlot.GetComponent<SpriteRenderer>().sprite;
        } else {
            ItemWeaponSlot.sprite = weaponController.myDefaultIcon;//overwrites the above line, thus we use default;
            // The combat controller is pointed at child 3 and its WeaponController and ItemBase,
            // so combat uses whatever is currently in the weapon slot.
            characterStats.entityController.combatController.myWeapon = characterStats.equipmentHolder.transform.GetChild(3).gameObject;
            characterStats.entityController.combatController.weaponController = characterStats.entityController.combatController.myWeapon.GetComponent<WeaponController>();
            characterStats.entityController.combatController.weaponController.SetSprites();
            characterStats.entityController.combatController.weaponIB = characterStats.entityController.combatController.myWeapon.GetComponent<ItemHolder>().itemBase;
        }
        print("ppi: b");

        ItemChestSlot.sprite = characterStats.equipmentHolder.transform.GetChild(4).GetComponent<SpriteRenderer>().sprite;

        // The shield slot's ItemBase is read here and reused by the two-handed checks further
        // down.
        ShieldController shieldController = itemShieldSlot.GetComponent<ShieldController>();
        ItemBase itemShieldSlotIB = itemShieldSlot.GetComponent<ItemHolder>().itemBase;

        //just in case, check whether we're copying an arrow by name
        if(shieldController==null && itemShieldSlotIB.m_ItemType.ToString() != "Arrow" && itemShieldSlotIB.m_ItemType.ToString() != "Shield") {
            // Neither a ShieldController nor an Arrow or Shield item type means the slot holds
            // something else, so its sprite is shown and the combat shield references are cleared.
            ItemShieldSlot.sprite = itemShieldSlot.GetComponent<SpriteRenderer>().sprite;
            characterStats.entityController.combatController.myShield = null;
            characterStats.entityController.combatController.shieldController = null;
        } else if(itemShieldSlotIB.m_ItemType.ToString() == "Arrow") {
            // Arrows are shown with their own sprite, but they are not treated as a shield in
            // combat, so the shield references are cleared here too.
            ItemShieldSlot.sprite = characterStats.equipmentHolder.transform.GetChild(5).GetComponent<SpriteRenderer>().sprite;
            characterStats.entityController.combatController.myShield = null;
            characterStats.entityController.combatController.shieldController = null;
        } else {
            // Any remaining case, a ShieldController or a Shield item type, uses the default icon
            // and registers child 5 as the combat shield.
            ItemShieldSlot.sprite = shieldController.myDefaultIcon; //overwrites the above line, thus we use default;
            //make sure the controller holds the right stuff
            characterStats.entityController.combatController.myShield = characterStats.equipmentHolder.transform.GetChild(5).gameObject;
            characterStats.entityController.combatController.shieldController = characterStats.equipmentHolder.transform.GetChild(5).gameObject.GetComponent<ShieldController>();
            characterStats.entityController.combatController.shieldController.SetSprites();
        }
        
        print("ppi: e");

        // The tint and scales are reset so that a previous character's two-handed tint or weapon
        // scale does not carry over to this one.
        ItemShieldSlot.color = new Color32(255, 255, 255, 255);
        ItemShieldSlot.transform.localScale = Vector3.one;
        ItemWeaponSlot.transform.localScale = Vector3.one;

        if(weaponController!=null) {
            ItemBase itemWeaponSlotIB = itemWeaponSlot.GetComponent<ItemHolder>().itemBase;
            //check if in 2 hand mode
            if(((itemWeaponSlotIB.m_WeaponType.ToString() == "TwoHanded" && !characterStats.useTwoHandedAsOne) || itemWeaponSlotIB.usingTwoHanded) && itemShieldSlotIB.m_ItemType.ToString() != "Arrow" && itemShieldSlotIB.m_ItemType.ToString() != "Shield") {
                // A two-handed weapon (unless useTwoHandedAsOne is set), or one already flagged
                // usingTwoHanded, fills an off hand holding no arrow or shield with a copy of the
                // weapon sprite. The copy is tinted red at alpha 153 of 255.
                ItemShieldSlot.sprite = ItemWeaponSlot.sprite;
                ItemShieldSlot.color = new Color32(255, 120, 120, 153);
            } else if(itemWeaponSlotIB.m_WeaponType.ToString() == "Ranged" && itemShieldSlotIB.m_ItemType.ToString() != "Arrow" && itemShieldSlotIB.m_ItemType.ToString() != "Shield") {
                ItemShieldSlot.sprite = ItemWeaponSlot.sprite;
                ItemShieldSlot.color = new Color32(255, 120, 120, 153);
                // Ranged weapons get the same mirrored display. They are also flagged
                // usingTwoHanded on their ItemBase, so later checks in this method and elsewhere
                // treat them as two-handed.
                itemWeaponSlotIB.usingTwoHanded = true;
            }

            // The weapon image is scaled by the item's imageScale. For example, 1.5 gives (1.5,
            // 1.5, 1).
            ItemWeaponSlot.transform.localScale = new (itemWeaponSlotIB.imageScale, itemWeaponSlotIB.imageScale, 1);
        }

        ItemBookSlot.sprite = characterStats.equipmentHolder.transform.GetChild(6).GetComponent<SpriteRenderer>().sprite;

        List<string> tempSpellsList = new ();
        // The book, weapon, trinket, finger and neck items are read by child index and are the
        // only sources of granted spells.
        ItemBase tB = characterStats.equipmentHolder.transform.GetChild(6).GetComponent<ItemHolder>().itemBase;

        ItemBase tW = characterStats.equipmentHolder.transform.GetChild(3).GetComponent<ItemHolder>().itemBase;
        ItemBase tA = characterStats.equipmentHolder.transform.GetChild(9).GetComponent<ItemHolder>().itemBase;
        ItemBase tR = characterStats.equipmentHolder.transform.GetChild(11).GetComponent<ItemHolder>().itemBase;
        ItemBase tN = characterStats.equipmentHolder.transform.GetChild(2).GetComponent<ItemHolder>().itemBase;

        print("ppi: h");

        //Add all spells from the book slot first
        for(int i = 0; i < tB.attributeList.Count; i++) {
            // Every book attribute is taken as a spell name without filtering.
            tempSpellsList.Add(tB.attributeList[i]);
        }

        //Now add all extra spells from the book's modifiers
        for(int i = 0; i < tB.itemAttributeModifiers.Count; i++) {
            // Other sources contribute only modifiers whose modExtraSpell is neither empty nor
            // null.
            if(tB.itemAttributeModifiers[i].modExtraSpell!="" && tB.itemAttributeModifiers[i].modExtraSpell!=null) {
                tempSpellsList.Add(tB.itemAttributeModifiers[i].modExtraSpell);
            }
        }

        //Add modSpells from all other equips
        for(int i = 0; i < tW.itemAttributeModifiers.Count; i++) {
            if(tW.itemAttributeModifiers[i].modExtraSpell!="" && tW.itemAttributeModifiers[i].modExtraSpell!=null) {
                tempSpellsList.Add(tW.itemAttributeModifiers[i].modExtraSpell);
            }
        }

        for(int i = 0; i < tA.itemAttributeModifiers.Count; i++) {
            if(tA.itemAttributeModifiers[i].modExtraSpell!="" && tA.itemAttributeModifiers[i].modExtraSpell!=null) {
                tempSpellsList.Add(tA.itemAttributeModifiers[i].modExtraSpell);
            }
        }

        for(int i = 0; i < tR.itemAttributeModifiers.Count; i++) {
            if(tR.itemAttributeModifiers[i].modExtraSpell!="" && tR.itemAttributeModifiers[i].modExtraSpell!=null) {
                tempSpellsList.Add(tR.itemAttributeModifiers[i].modExtraSpell);
            }
        }

        for(int i = 0; i < tN.itemAttributeModifiers.Count; i++) {
            if(tN.itemAttributeModifiers[i].modExtraSpell!="" && tN.itemAttributeModifiers[i].modExtraSpell!=null) {
                tempSpellsList.Add(tN.itemAttributeModifiers[i].modExtraSpell);
            }
        }

        //clear to make sure all is unique
        tempSpellsList = tempSpellsList.Distinct().ToList();

        // Spells are not pushed to the hero while the database is loading. When AddSpellsToHero
        // reports true, a highlighter copy is parented to the spells button to draw attention to
        // it.
        if(!Tracker.ST.database.nowLoading) {
            if(partyController.AddSpellsToHero(partyController.partyMembers.IndexOf(currentCharacter), tempSpellsList, false)) {
                GameObject temp = Instantiate(abilityButtonHighlighter, Vector3.zero, Quaternion.identity);
                temp.transform.position = spellsButton.transform.position;
                temp.transform.SetParent(spellsButton.transform, true);
                // The scale is set after reparenting, so the highlighter ends up at unit local
                // scale under the button.
                temp.transform.localScale = new (1,1,1);
                temp.SetActive(true);
            }
        }

        displayedNoteInfo.text = "New Spells Have Become Available";

        ItemWaistSlot.sprite = characterStats.equipmentHolder.transform.GetChild(7).GetComponent<SpriteRenderer>().sprite;
        ItemHandsSlot.sprite = characterStats.equipmentHolder.transform.GetChild(8).GetComponent<SpriteRenderer>().sprite;
        ItemTrinketSlot.sprite = characterStats.equipmentHolder.transform.GetChild(9).GetComponent<SpriteRenderer>().sprite;
        ItemFeetSlot.sprite = characterStats.equipmentHolder.transform.GetChild(10).GetComponent<SpriteRenderer>().sprite;
        ItemFingerSlot.sprite = characterStats.equipmentHolder.transform.GetChild(11).GetComponent<SpriteRenderer>().sprite;

        //add character to the equipment inventory selection
        partyController.AssignWearableItems(characterStats);
        // These calls run before the frame loop, which reads myWornEquipment and
        // myWornEquipmentIB. bodySlots and bodySlotFrames must be at least as long as
        // myWornEquipment.
        characterStats.CalculateWornEquipment();

        ReassessBlankSlots();

        for(int i = 0; i < characterStats.myWornEquipment.Count; i++) {

            ItemBase tI = characterStats.myWornEquipmentIB[i];
            //this is attempting to rejoin the CheckItem logic to reinstate removed triggers
            tI.seenInInv = true;

            // Blank items, ingredients and food all get frame 9. Any other item gets a frame
            // indexed by its material enum value, using the enchanted set when FindEnchantment
            // finds an enchantment.
            if(tI.prefabName != "blank_item_1-1" && tI.m_ItemType.ToString() != "Ingredient" && tI.m_ItemType.ToString() != "Food") {
                if(FindEnchantment(tI)) {
                    bodySlotFrames[i].sprite = itemEnchantedMaterialFrames[(int)tI.m_MaterialType];
                } else {
                    bodySlotFrames[i].sprite = itemMaterialFrames[(int)tI.m_MaterialType];
                }

                // Unique items other than notes replace the material frame with uniqueFrames[0].
                if(tI.unique && tI.m_ItemType!=ItemBase.ItemType.Note) {
                    bodySlotFrames[i].sprite = uniqueFrames[0];
                }
            } else {
                bodySlotFrames[i].sprite = itemMaterialFrames[9];
            }

            //the enhancement overlay is hidden by default
            bodySlotFrames[i].transform.GetChild(0).gameObject.SetActive(false);

            //search for and apply any attribute that warrants enhancements
            for(int j = 0; j < tI.itemAttributeModifiers.Count; j++) {
                // Honed, fine and exquisite overlays apply only at index 3, the weapon's position
                // in the equipment holder. Within one modifier they are checked in that order, so
                // honed wins. Across modifiers, the last match sets the sprite.
                if(i == 3) {
                    if(tI.itemAttributeModifiers[j].modHoned > 0) {
                        bodySlotFrames[i].transform.GetChild(0).gameObject.SetActive(true);
                        bodySlotFrames[i].transform.GetChild(0).GetComponent<Image>().sprite = uniqueFrames[1];
                    } else if(tI.itemAttributeModifiers[j].modFine > 0) {
                        bodySlotFrames[i].transform.GetChild(0).gameObject.SetActive(true);
                        bodySlotFrames[i].transform.GetChild(0).GetComponent<Image>().sprite = uniqueFrames[2];
                    } else if(tI.itemAttributeModifiers[j].modExquisite > 0) {
                        bodySlotFrames[i].transform.GetChild(0).gameObject.SetActive(true);
                        bodySlotFrames[i].transform.GetChild(0).GetComponent<Image>().sprite = uniqueFrames[3];
                    }
                }

                // Superior applies to any slot and is checked after the others for the same
                // modifier. So a modifier that is both honed and superior ends with
                // uniqueFrames[4].
                if(tI.itemAttributeModifiers[j].superior) {
                    bodySlotFrames[i].transform.GetChild(0).gameObject.SetActive(true);
                    bodySlotFrames[i].transform.GetChild(0).GetComponent<Image>().sprite = uniqueFrames[4];
                }
            }

            // Unusable items tint both the slot and its frame red. Otherwise both are set back to
            // white, clearing any earlier tint.
            if(tI.unableToUse) {
                bodySlots[i].color = Color.red;
                bodySlotFrames[i].color = Color.red;
            } else {
                bodySlots[i].color = Color.white;
                bodySlotFrames[i].color = Color.white;
            }

            // Spell locks are reassessed once for every worn slot, always with the full spell
            // list.
            Tracker.ST.leveler.ReassessLocks(characterStats, characterStats.skillsHolder.mySpells);

        }

        List<ItemBase> tempItems = new ();
        // Indices 3, 6, 9 and 11 match the weapon, book, trinket and finger children read above.
        // Together they are the item set each spell's lock state is judged against.
        tempItems.Add(Tracker.ST.uiController.characterStats.myWornEquipmentIB[3]);//will return null if not slotted for some reason
        tempItems.Add(Tracker.ST.uiController.characterStats.myWornEquipmentIB[6]);//will return null if not slotted for some reason
        tempItems.Add(Tracker.ST.uiController.characterStats.myWornEquipmentIB[9]);//will return null if not slotted for some reason
        tempItems.Add(Tracker.ST.uiController.characterStats.myWornEquipmentIB[11]);//will return null if not slotted for some reason

        //set lock state of abilities based on what we have equipped
        for(int i = 0; i < characterStats.skillsHolder.mySpells.Count; i++) {
            Parser.ToggleBookSpell(characterStats.skillsHolder.mySpells[i], tempItems);
        }

        // currentTalker was set from currentCharacter above, so the dismiss buttons appear
        // whenever a character is selected.
        if(currentTalker != null) {
            partyController.ShowDismissButtons(true);
        }

        if(weaponController!=null) {
            ItemBase itemWeaponSlotIB = itemWeaponSlot.GetComponent<ItemHolder>().itemBase;
            // A weapon that is two-handed, by its flag or its type, scales the mirrored
            // shield-slot image to match, unless worn slot 5 holds a Shield. This check uses
            // myWornEquipmentIB[5] rather than the shield ItemBase read earlier and ignores
            // useTwoHandedAsOne.
            if(((itemWeaponSlotIB.usingTwoHanded && characterStats.myWornEquipmentIB[5].m_ItemType != ItemBase.ItemType.Shield) || (itemWeaponSlotIB.m_WeaponType.ToString() == "TwoHanded" && characterStats.myWornEquipmentIB[5].m_ItemType != ItemBase.ItemType.Shield))) {
                ItemShieldSlot.transform.localScale = new (itemWeaponSlotIB.imageScale, itemWeaponSlotIB.imageScale, 1);
            }
        }
    }
}
