/*
 * Builds the item detail panel for the selected item. It first hides or shows the action buttons
 * and sets the icon and name. It then appends damage, range, armor, requirement, critical, bonus,
 * price and enchantment information to unifiedInfoBox and copies that text to the shop panel. It
 * reads UIController state set elsewhere, such as currentItem, currentItemBase,
 * currentlySelectedItem, currentBodySlotInt, shopping, stashIsOpen and aMenuIsOpen, together with
 * the worn equipment on characterStats. It writes back into the item's ItemBase (prefixed names,
 * barter price) and into the worn item's comparison totals. unifiedInfoBox is only appended to,
 * except in the final codex case, so any text already in it stays in front of the new lines.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Runs top to bottom with several early returns. currentItemBase and currentlySelectedItem are
    /// read directly, so both need to be set whenever currentItem is a real item. The price flash
    /// coroutine is restarted on each call that gets past the item-base check.
    /// </summary>
    public void FillItemBoxes()
    {
        // A null item, or the placeholder named "blank_item", hides the stat panel, the sale
        // button, the shop info and the shop price box, then returns before any other state is
        // touched.
        if(currentItem == null || currentItem.name == "blank_item")
        {
            itemStatsDisplay.SetActive(false);
            markForSaleButton.SetActive(false);
            shopItemInfoHolder.gameObject.SetActive(false);
            stashInventoryElements[(int)StashInvElements.ShopPriceBox].SetActive(false);
            return;
        }
        // In shop mode the body slot index is the item's placement enum value minus one, so
        // placement 1 maps to slot 0. This index selects the worn item that the comparisons below
        // read from myWornEquipmentIB.
        if(shopping)
        {
            currentBodySlotInt = (int)currentItemBase.m_BodyPlacement - 1;
        }
        identifyButtonTimer.UpdateSlider();

        print("Item is not blank");

        // Every per-item panel and action button is hidden first, and later branches switch back
        // on only the ones that apply to this item.
        charStatsDisplay.SetActive(false);
        charResistDisplay.SetActive(false);
        spellSlotAddButton.SetActive(false);
        equipButton.gameObject.SetActive(false);
        unequipButton.gameObject.SetActive(false);
        consumeButton.SetActive(false);
        float magDmgMod = 0;
        float earthDmgMod = 0;
        float fireDmgMod = 0;
        float iceDmgMod = 0;
        float shockDmgMod = 0;
        float acidDmgMod = 0;
        float poisonDmgMod = 0;
        float holyDmgMod = 0;
        print(currentlySelectedItem.name);
        print("DISPLAYING ICON");
        print("x");
        // The item type enum is compared by its name. Weapons and shields take the default icon
        // stored on their controller, and every other item uses the sprite currently on its
        // SpriteRenderer.
        if(currentItemBase.m_ItemType.ToString() == "Weapon")
        {
            itemIcon.sprite = currentItem.GetComponent<WeaponController>().myDefaultIcon;
        }else if(currentItemBase.m_ItemType.ToString() == "Shield")
        {
            itemIcon.sprite = currentItem.GetComponent<ShieldController>().myDefaultIcon;
        }else
        {
            itemIcon.sprite = currentItem.GetComponent<SpriteRenderer>().sprite;
        }
        print("y");
        // The icon's second child is saved at its world position before the icon is rescaled and
        // is put back afterwards, so rescaling the parent does not move it.
        Vector3 savePos = itemIcon.transform.GetChild(1).transform.position;
        if(currentItem != null)
        {
            // Both the panel icon and the shop icon take the item's imageScale on X and Y and keep
            // Z at 1.
            itemIcon.transform.localScale = new Vector3(currentItemBase.imageScale, currentItemBase.imageScale, 1);
            shopItemIcon.transform.localScale = new Vector3(currentItemBase.imageScale, currentItemBase.imageScale, 1);
        }else
        {
            itemIcon.transform.localScale = Vector3.one;
        }
        
        print("z");
        itemIcon.transform.GetChild(1).transform.position = savePos;
        // Giving the child the inverse of imageScale cancels the parent's scale, so it keeps its
        // apparent size. For example, imageScale 2 gives the child a scale of 0.5.
        itemIcon.transform.GetChild(1).transform.localScale = new Vector3(1/currentItemBase.imageScale, 1/currentItemBase.imageScale, 1);
        
        // When the selected slot object carries a UI Image, that image's sprite also becomes the
        // shop icon.
        if(currentlySelectedItem.GetComponent<Image>())
        {
            shopItemIcon.sprite = currentlySelectedItem.GetComponent<Image>().sprite;
        }
        
        
        
        print("zx");
        // wc is null for items without a WeaponController, and that skips the whole damage and
        // range section further down. ItemHolder has to be present, because its itemBase is read
        // right away.
        WeaponController wc = currentItem.GetComponent<WeaponController>();
        ItemHolder ih = currentItem.GetComponent<ItemHolder>();

        ItemBase ib = ih.itemBase;

        
        print("y");

        // With no character chosen, the first party member is used. Requirement colours and barter
        // prices are then judged for that member.
        if(currentCharacter == null)
        {
            currentCharacter = Tracker.ST.partyController.partyMembers[0];
        }

        // es supplies the totals (STR, AGI, SPI) and the quick choices. The separate
        // characterStats field supplies worn equipment, traits, level and the character-wide
        // modifiers.
        EntityStats es = currentCharacter.GetComponent<EntityStats>();
        
        
        // The hiding here is the same as in the blank-item case. It is reached only after the
        // icon, the scale and currentCharacter have already been updated.
        if (ib == null)
        {
            itemStatsDisplay.SetActive(false);
            markForSaleButton.SetActive(false);
            shopItemInfoHolder.gameObject.SetActive(false);
            stashInventoryElements[(int)StashInvElements.ShopPriceBox].SetActive(false);
            return;
        }

        // An empty modifier list gets one default modifier, written into the item base itself. The
        // strength requirement below reads itemAttributeModifiers[0] directly, so it needs at
        // least one element.
        if (ib.itemAttributeModifiers.Count == 0)
        {
            ib.itemAttributeModifiers.Add(new ItemAttributeModifier());
        }
        // iMenuString holds the item type name and drives the SpellBook, Weapon, Food, Potion and
        // Special checks below.
        string iMenuString = ib.m_ItemType.ToString();

        // Compare starts off on every call. canCompare then gates each green/red comparison branch
        // in the damage, range, armor and critical sections.
        compareButton.SetActive(false);
        // The sale marker mirrors the item's markedForSale flag.
        markedForSaleButton.SetActive(ib.markedForSale);
        canCompare = false;
        print("zz");
        // Compare needs several things at once. The selection must not be a worn body slot (name
        // starting with "Body"), the slot index must be between 0 and 11, and the worn list must
        // have exactly 12 entries. The worn item in that slot must also be a real item. Inside
        // that, the item has to be equippable and not a spell book, with no stash open or only a
        // drop stash open. For example, a sword chosen from the inventory while slot 3 holds
        // another weapon turns compare on.
        if (!currentlySelectedItem.name.StartsWith("Body") && currentBodySlotInt > -1 && currentBodySlotInt < 12 && characterStats.myWornEquipmentIB.Count == 12 && characterStats.myWornEquipmentIB[currentBodySlotInt] != null && characterStats.myWornEquipmentIB[currentBodySlotInt].prefabName != "blank_item")
        {
            compareButton.SetActive(ib.canBeEquipped && iMenuString != "SpellBook" && (currentStashC == null || !stashIsOpen || currentStashC.dropStash));
            canCompare = compareButton.activeSelf;
        }
        print("za");
        // Only equippable items get Equip or Unequip, and only while a menu is open. Selections
        // whose name contains ItemInv get Equip. Other selections get Unequip unless the item is a
        // character's natural weapon.
        if(ib.canBeEquipped)
        {
            print("zab");
            if (currentlySelectedItem.name.Contains("ItemInv") && aMenuIsOpen)
            {

                equipButton.gameObject.SetActive(true);
                // Clearing interrupted on the JoystickKeyController of the button being shown lets
                // joystick input reach it again.
                equipButton.GetComponent<JoystickKeyController>().interrupted = false;
            }
            else if (!currentlySelectedItem.name.Contains("ItemInv") && aMenuIsOpen && currentItemBase != null && !currentItemBase.charNaturalWeapon)
            {
                unequipButton.gameObject.SetActive(true);
                unequipButton.GetComponent<JoystickKeyController>().interrupted = false;
            }

            // CombatInv names do not contain ItemInv, so they would have reached the Unequip
            // branch. This check hides both buttons for them afterwards.
            if (currentlySelectedItem.name.Contains("CombatInv") && aMenuIsOpen)
            {
                unequipButton.gameObject.SetActive(false);
                equipButton.gameObject.SetActive(false);
            }
            print("zb");
        }
        // Consume appears for consumable items only while no stash is open.
        if(ib.consumable && !stashIsOpen)
        {
            consumeButton.SetActive(true);
        }
        print("zc");
        if (iMenuString == "SpellBook")
        {
            int count = 0;
            for (int i = 0; i < es.myQuickChoices.Count; i++)
            {
                
                if(es.myQuickChoices[i] == "Blank")
                {
                    count++;
                }
            }

            foreach(string s in ib.attributeList)
            {
                
                if(!es.myQuickChoices.Contains(s))
                {
                    continue;
                }
            }
            // For spell books, each name in attributeList is looked up in
            // database.defaultSkillsHolder.mySpells. Every match adds its skill_Text line in its
            // own colour under a Spells heading, and names with no match add nothing.
            unifiedInfoBox.text += "\n";
            unifiedInfoBox.text += "<color=#FAC960>Spells:</color>";
            unifiedInfoBox.text += "\n";
            for (int i = 0; i < ib.attributeList.Count; i++)
            {
                for (int j = 0; j < database.defaultSkillsHolder.mySpells.Count; j++)
                {
                    if (database.defaultSkillsHolder.mySpells[j].skillName == ib.attributeList[i])
                    {
                        unifiedInfoBox.text += "\n";
                        unifiedInfoBox.text += "<color=#FFA6FF>" + database.defaultSkillsHolder.mySpells[j].skill_Text + "</color>";
                    }
                }
            }
        }
        print("zc");
        float modChanceToBurn = 0;
        float modChanceToChill = 0;
        float modChanceToPoison = 0;
        // Each non-null modifier adds its burn, chill and poison chances and its elemental damage
        // values to the running sums declared above.
        if (ib.itemAttributeModifiers != null)
        {
            
            if(ib.itemAttributeModifiers.Count > 0)
            {
                for (int i = 0; i < ib.itemAttributeModifiers.Count; i++)
                {
                    if(ib.itemAttributeModifiers[i] != null)
                    {
                        // For weapons, a positive modHoned, modFine or modExquisite prefixes that
                        // word to both names. These are checked in that order, so at most one word
                        // is added per modifier. A "Superior" prefix is then applied
                        // independently. The Contains check on unidentifiedName stops repeated
                        // calls from stacking the same word, since the new names are written back
                        // to the item base. Example: "Sword" with modFine 1 becomes "Fine Sword",
                        // and the next call sees "Fine" and leaves it as it is.
                        if(ib.m_ItemType.ToString() == "Weapon")
                        {
                            if(ib.itemAttributeModifiers[i].modHoned > 0 && !ib.unidentifiedName.Contains("Honed"))
                            {
                                ib.unidentifiedName = "Honed " + ib.unidentifiedName;
                                ib.identifiedName = "Honed " + ib.identifiedName;
                            }else if(ib.itemAttributeModifiers[i].modFine > 0 && !ib.unidentifiedName.Contains("Fine"))
                            {
                                ib.unidentifiedName = "Fine " + ib.unidentifiedName;
                                ib.identifiedName = "Fine " + ib.identifiedName;
                            }else if(ib.itemAttributeModifiers[i].modExquisite > 0 && !ib.unidentifiedName.Contains("Exquisite"))
                            {
                                ib.unidentifiedName = "Exquisite " + ib.unidentifiedName;
                                ib.identifiedName = "Exquisite " + ib.identifiedName;
                            }
                        }
                        if(ib.itemAttributeModifiers[i].superior && !ib.unidentifiedName.Contains("Superior"))
                        {
                            ib.unidentifiedName = "Superior " + ib.unidentifiedName;
                            ib.identifiedName = "Superior " + ib.identifiedName;
                        }
                        modChanceToBurn += ib.itemAttributeModifiers[i].modChanceToBurn;
                        modChanceToChill += ib.itemAttributeModifiers[i].modChanceToChill;
                        modChanceToPoison += ib.itemAttributeModifiers[i].modChanceToPoison;
                        magDmgMod += ib.itemAttributeModifiers[i].modMagicDamage;
                        earthDmgMod += ib.itemAttributeModifiers[i].modEarthDamage;
                        fireDmgMod += ib.itemAttributeModifiers[i].modFireDamage;
                        iceDmgMod += ib.itemAttributeModifiers[i].modIceDamage;
                        shockDmgMod += ib.itemAttributeModifiers[i].modShockDamage;
                        acidDmgMod += ib.itemAttributeModifiers[i].modAcidDamage;
                        poisonDmgMod += ib.itemAttributeModifiers[i].modPoisonDamage;
                        holyDmgMod += ib.itemAttributeModifiers[i].modHolyDamage;
                    }
                }
            }
        }

        float twoHandMod = 1;
        
        // twoHandMod becomes 1.33333 in two cases and is 1 otherwise. The first is a TwoHanded
        // weapon when the character does not use two-handers as one-handers. The second is a
        // non-ranged weapon flagged usingTwoHanded shown from BodyItemWeapon_Slot-4. The value
        // scales the strength factor in the damage bonus below.
        if((ib.m_WeaponType.ToString() == "TwoHanded" && !characterStats.useTwoHandedAsOne) || (ib.usingTwoHanded && currentlySelectedItem.name == "BodyItemWeapon_Slot-4" && ib.m_WeaponType.ToString() != "Ranged"))
        {
            twoHandMod = 1.33333f;
        }

        // Three naming cases apply. An unidentified item shows its unidentified name between
        // question marks and enables Identify. An identified item shows the prefix plus
        // identifiedName. An item that needs no identification shows the prefix plus modifiedName,
        // or unidentifiedName when modifiedName is empty. The shop name copies the result each
        // time, and an engraved name later overrides all three cases.
        if (ib.needsIdentification && !ib.identified)
        {
            identifyButton.SetActive(true);
            identifyButton.GetComponent<JoystickKeyController>().interrupted = false;
            weaponNameBoxText.text = "<color=#D76EFF>??? " + ib.unidentifiedName + " ???</color>";
            shopWeaponNameBoxText.text = weaponNameBoxText.text;
        }else if(ib.needsIdentification && ib.identified)
        {
            weaponNameBoxText.text = "";
            if(ib.namePrefix != "")
            {
                weaponNameBoxText.text += ib.namePrefix;
            }
            weaponNameBoxText.text += ib.identifiedName;
            shopWeaponNameBoxText.text = weaponNameBoxText.text;
        }else
        {
            weaponNameBoxText.text = "";
            if(ib.namePrefix != "")
            {
                weaponNameBoxText.text += ib.namePrefix;
            }
            if(ib.modifiedName != "")
            {
                weaponNameBoxText.text += ib.modifiedName;
            }else
            {
                weaponNameBoxText.text += ib.unidentifiedName;
            }
            
            shopWeaponNameBoxText.text = weaponNameBoxText.text;
        }
        materialBoxText.text = ib.m_MaterialType.ToString();
        int mType = 0;
        
        // The material enum's integer value indexes gameVariables.materialColor, so that array
        // needs an entry for every material value used by items.
        mType = (int)ib.m_MaterialType;
        print("mType: " + mType);
        materialBoxText.color = Tracker.ST.gameVariables.materialColor[mType];
        shopMaterialBoxText.text = ib.m_MaterialType.ToString();
        shopMaterialBoxText.color = Tracker.ST.gameVariables.materialColor[mType];
        
        if (wc != null)
        {
            int stBonus = 0;
            
            float rangeMod = 0;
            float skillMod = 0;
            float modMod = 0;
            // CalculateWeaponDamage runs first so that minDamage, maxDamage and the weapon ranges
            // on wc are current before this section reads them.
            wc.CalculateWeaponDamage(ib);
            // Ranged weapons add AGI minus 10 to the strength factor, so AGI 14 gives rangeMod 4.
            // Hand-to-hand, teeth and claws instead add SPI minus 10, plus the HandToHand trait
            // value and the weapon class trait value. Every other weapon adds trait values for its
            // weapon type and weapon class.
            if(ib.m_WeaponType.ToString() == "Ranged")
            {
                rangeMod = (int)(es.totalAGI - 10);
            }
            if(ib.m_WeaponType.ToString() == "HandToHand" ||
                ib.m_WeaponType.ToString() == "Teeth" ||
                ib.m_WeaponType.ToString() == "Claws")
            {
                print("1");
                skillMod = (int)(es.totalSPI - 10);
                modMod = GetTraitValues(characterStats, "HandToHand");
                print("2");
                modMod += GetTraitValues(characterStats, ib.m_WeaponClass.ToString());
            }else
            {
                print("3");
                modMod += GetTraitValues(characterStats, ib.m_WeaponType.ToString());
                print("4");
                modMod += GetTraitValues(characterStats, ib.m_WeaponClass.ToString());
            }
            // addMinDmg is the sum of modMinDamage over all of this item's modifiers plus the
            // controller's own modMinDamage.
            float addMinDmg = 0;
            for (int i = 0; i < ib.itemAttributeModifiers.Count; i++)
            {
                addMinDmg += ib.itemAttributeModifiers[i].modMinDamage;
            }
            print("5");
            addMinDmg += wc.modMinDamage;

            // An out-of-range slot index is forced to 3 before it is used below, so every
            // myWornEquipmentIB lookup in this section uses an index from 0 to 11.
            if(currentBodySlotInt < 0 || currentBodySlotInt > 11)
            {
                Debug.Log("potential error: had to set currentBodySlotInt to 3 from: " + currentBodySlotInt);
                currentBodySlotInt = 3;
            }

            print("CurrentBodySlot: " + currentBodySlotInt);

            int traitBonus = 0;

            // Natural weapons get a level bonus of (LVL - 1) * (totalSTR / 10), rounded.
            // Non-animals then halve the rounded value with integer division, so 5 becomes 2. For
            // example, LVL 3 and STR 20 give 4 for an animal and 2 otherwise.
            if(ib.m_WeaponClass.ToString() == "Natural" && characterStats.isAnimal)
            {
                traitBonus = Mathf.RoundToInt((characterStats.LVL - 1) * (characterStats.totalSTR/10));
            }

            if(ib.m_WeaponClass.ToString() == "Natural" && !characterStats.isAnimal)
            {
                traitBonus = Mathf.RoundToInt((characterStats.LVL - 1) * (characterStats.totalSTR/10))/2;
            }


            int weaponSkillBonus = 0;

            // Claws, Teeth and Suck map to HandToHand, and "Weapons" is appended to form the skill
            // name, for example "HandToHandWeapons". A third of that skill's level, rounded,
            // becomes weaponSkillBonus, so level 7 gives 2.
            if(ib.m_ItemType.ToString() == "Weapon")
            {
                string str = ib.m_WeaponType.ToString();
                if(str == "Claws" || str == "Teeth" || str == "Suck"){str = "HandToHand";}
                str += "Weapons";
                 weaponSkillBonus = Mathf.RoundToInt(Parser.GetSkillLvl(characterStats, skillBase, str)/3f);
            }
            


            // The useSTR flag comes from the worn item in currentBodySlotInt. When it is set, the
            // bonus is round(((STR + rangeMod + skillMod) / 10 * twoHandMod - 1) * (minDamage +
            // addMinDmg + materialDmgBonus)) + traits + skill bonus. Example: STR 15, no mods, one
            // hand, min 4 and no extras give (1.5 - 1) * 4 = 2. When the flag is not set, only the
            // added minimum damage, the material bonus, the traits and the skill bonus count.
            if (characterStats.myWornEquipmentIB[currentBodySlotInt] != null && characterStats.myWornEquipmentIB[currentBodySlotInt].useSTR)
            {
                stBonus += Mathf.RoundToInt((((es.totalSTR + rangeMod + skillMod)/10 * twoHandMod - 1)*(wc.minDamage + addMinDmg + ib.materialDmgBonus))) + (int)modMod + weaponSkillBonus;
            }else
            {
                stBonus += Mathf.RoundToInt(addMinDmg + ib.materialDmgBonus) + (int)modMod + weaponSkillBonus;
            }
            print("6");
            print("Handed: " + twoHandMod);
            print("Entity Strength Bonus: " + stBonus);
            unifiedInfoBox.text += "Damage:     ";
            // Without compare, the damage range is shown plainly, with the maximum clamped to lie
            // between the minimum and 9999.
            if (!canCompare)
            {
                unifiedInfoBox.text += "(" + (wc.minDamage + wc.modMinDamage + ib.materialDmgBonus).ToString() + " - " + Mathf.Clamp(wc.maxDamage + wc.modMaxDamage + ib.materialDmgBonus, wc.minDamage + wc.modMinDamage + ib.materialDmgBonus, 9999).ToString() + ") ";
            }else
            {
                print("currentBodySlotInt:" + currentBodySlotInt);
                // With compare, the worn item's totalMinDmg and totalMaxDmg are first rewritten
                // from characterStats.myWeaponController and the worn item's material bonus. Each
                // bound of the shown weapon is then green when it is higher than the worn total,
                // red when lower and plain when equal.
                characterStats.myWornEquipmentIB[currentBodySlotInt].totalMinDmg = (characterStats.myWeaponController.minDamage + characterStats.myWeaponController.modMinDamage + characterStats.myWornEquipmentIB[currentBodySlotInt].materialDmgBonus);
                characterStats.myWornEquipmentIB[currentBodySlotInt].totalMaxDmg = (characterStats.myWeaponController.maxDamage + characterStats.myWeaponController.modMaxDamage + characterStats.myWornEquipmentIB[currentBodySlotInt].materialDmgBonus);
                if(characterStats.myWornEquipmentIB[currentBodySlotInt].totalMinDmg < wc.minDamage + wc.modMinDamage + ib.materialDmgBonus)
                {
                    unifiedInfoBox.text += "(<color=#00FF00>" + (wc.minDamage + wc.modMinDamage + ib.materialDmgBonus).ToString() + "</color>";
                }else if(characterStats.myWornEquipmentIB[currentBodySlotInt].totalMinDmg > wc.minDamage + wc.modMinDamage + ib.materialDmgBonus)
                {
                    unifiedInfoBox.text += "(<color=#FF0000>" + (wc.minDamage + wc.modMinDamage + ib.materialDmgBonus).ToString() + "</color>";
                }else
                {
                    unifiedInfoBox.text += "(" + (wc.minDamage + wc.modMinDamage + ib.materialDmgBonus).ToString();
                }

                unifiedInfoBox.text += " - ";

                if(characterStats.myWornEquipmentIB[currentBodySlotInt].totalMaxDmg < wc.maxDamage + wc.modMaxDamage + ib.materialDmgBonus)
                {
                    unifiedInfoBox.text += "<color=#00FF00>" + Mathf.Clamp(wc.maxDamage + wc.modMaxDamage + ib.materialDmgBonus, wc.minDamage + wc.modMinDamage + ib.materialDmgBonus, 9999).ToString() + "</color>) ";
                }else if(characterStats.myWornEquipmentIB[currentBodySlotInt].totalMaxDmg > wc.maxDamage + wc.modMaxDamage + ib.materialDmgBonus)
                {
                    unifiedInfoBox.text += "<color=#FF0000>" + Mathf.Clamp(wc.maxDamage + wc.modMaxDamage + ib.materialDmgBonus, wc.minDamage + wc.modMinDamage + ib.materialDmgBonus, 9999).ToString() + "</color>) ";
                }else
                {
                    unifiedInfoBox.text += Mathf.Clamp(wc.maxDamage + wc.modMaxDamage + ib.materialDmgBonus, wc.minDamage + wc.modMinDamage + ib.materialDmgBonus, 9999).ToString() + ") ";
                }
            }
             
            // The bonus shows a plus sign when the sum is 0 or more, so 0 shows "+0" and -2 shows
            // "-2".
            if(stBonus + traitBonus > -1)
            {
                unifiedInfoBox.text += "<color=#00ffffff>+" + (stBonus + traitBonus).ToString() + "</color>";
            }
            else
            {
                unifiedInfoBox.text += "<color=#00ffffff>" + (stBonus + traitBonus).ToString() + "</color>";
            }
            
            unifiedInfoBox.text += "\n";
            // The second line shows weapon type / damage type, and adds the other damage type when
            // it is not None.
            if(ib.m_OtherDamageType.ToString() == "None")
            {
                unifiedInfoBox.text += "   <color=#FAC960>" + ib.m_WeaponType.ToString() + " / " + ib.m_DamageType.ToString() + "</color>";
            }else
            {
                unifiedInfoBox.text += "   <color=#FAC960>" + ib.m_WeaponType.ToString() + " / " + ib.m_DamageType.ToString() + " / " + ib.m_OtherDamageType.ToString() + "</color>";
            }
            
            unifiedInfoBox.text += "\n";
            unifiedInfoBox.text += "\n";
            unifiedInfoBox.text += "Range:     ";
            // modMod2 is the sum of this item's modRange values, and it is used only in the extra
            // range figure shown after the bracket.
            float modMod2 = 0;
            for (int i = 0; i < ib.itemAttributeModifiers.Count; i++)
            {
                modMod2 += ib.itemAttributeModifiers[i].modRange;
            }
            // With compare, the worn item's range totals are set from myWeaponController. The
            // shown maximum is this weapon's maximum minus the worn item's summed modRange, so a
            // maximum of 5 with a worn modRange of 1 shows 4. Both bounds are coloured green, red
            // or plain, the same way as the damage bounds.
            if (canCompare)
            {
                float addedMod = 0;
                for (int i = 0; i < characterStats.myWornEquipmentIB[currentBodySlotInt].itemAttributeModifiers.Count; i++)
                {
                    addedMod += characterStats.myWornEquipmentIB[currentBodySlotInt].itemAttributeModifiers[i].modRange;
                }

                characterStats.myWornEquipmentIB[currentBodySlotInt].totalMinRange = characterStats.myWeaponController.weaponMinRange;
                characterStats.myWornEquipmentIB[currentBodySlotInt].totalMaxRange = characterStats.myWeaponController.weaponMaxRange;
                if(characterStats.myWornEquipmentIB[currentBodySlotInt].totalMinRange < wc.weaponMinRange)
                {
                    unifiedInfoBox.text += "(<color=#00FF00>" + wc.weaponMinRange.ToString() + "</color>";
                }else if(characterStats.myWornEquipmentIB[currentBodySlotInt].totalMinRange > wc.weaponMinRange)
                {
                    unifiedInfoBox.text += "(<color=#FF0000>" + wc.weaponMinRange.ToString() + "</color>";
                }else
                {
                    unifiedInfoBox.text += "(" + wc.weaponMinRange.ToString();
                }

                unifiedInfoBox.text += " - ";
                
                if(characterStats.myWornEquipmentIB[currentBodySlotInt].totalMaxRange < wc.weaponMaxRange - addedMod)
                {
                    unifiedInfoBox.text += "<color=#00FF00>" + (wc.weaponMaxRange - addedMod).ToString() + "</color>)";
                }else if(characterStats.myWornEquipmentIB[currentBodySlotInt].totalMaxRange > wc.weaponMaxRange - addedMod)
                {
                    unifiedInfoBox.text += "<color=#FF0000>" + (wc.weaponMaxRange - addedMod).ToString() + "</color>)";
                }else
                {
                    unifiedInfoBox.text += (wc.weaponMaxRange - addedMod).ToString() + ")";
                }
                
                
            }
            else
            {
                // Without compare, the shown maximum includes the character-wide modRange.
                unifiedInfoBox.text += "(" + wc.weaponMinRange.ToString() + " - " + (wc.weaponMaxRange + characterStats.modRange).ToString() + ") ";
            }


            
            
            // A positive characterStats.modRange plus modMod2 is appended as an extra range figure
            // in its own colour.
            if(characterStats.modRange + modMod2 > 0)
            {
                unifiedInfoBox.text += "<color=#FF00FF> " + (characterStats.modRange + modMod2).ToString() + "</color>";
            }
            
            unifiedInfoBox.text += "\n";   
        }

        // The weapon section leaves the slot index in range, so this search runs only when that
        // section was skipped and the index is out of range. It takes the first body slot whose
        // object name contains the item's placement name. With no match, the index stays out of
        // range.
        if(currentBodySlotInt < 0 || currentBodySlotInt > 11)
        {
            for (int i = 0; i < bodySlots.Count; i++)
            {
                if(bodySlots[i].name.Contains(ib.m_BodyPlacement.ToString()))
                {
                    currentBodySlotInt = i;
                    break;
                }
            }
        }

        print("CurrentBodySlot: " + currentBodySlotInt);

        // The armor line appears only when rating plus boost is positive.
        if (ib.armorRating + ib.armorBoost > 0)
        {
            print("Armor");
            unifiedInfoBox.text += "Armor:     ";
            // With compare, the shown value is rating + boost - addedMod + addedMod2. It is green
            // when above the worn item's rating + boost, red when below and plain when equal.
            if (canCompare)
            {
                float addedMod = 0;
                for (int i = 0; i < characterStats.myWornEquipmentIB[currentBodySlotInt].itemAttributeModifiers.Count; i++)
                {
                    addedMod += characterStats.myWornEquipmentIB[currentBodySlotInt].itemAttributeModifiers[i].modRange;
                }

                float addedMod2 = 0;
                for (int i = 0; i < ib.itemAttributeModifiers.Count; i++)
                {
                    addedMod2 += ib.itemAttributeModifiers[i].modArmorRating;
                }

                if(characterStats.myWornEquipmentIB[currentBodySlotInt].armorRating + 
                    characterStats.myWornEquipmentIB[currentBodySlotInt].armorBoost < 
                        ib.armorRating + ib.armorBoost - addedMod + addedMod2)
                {
                    unifiedInfoBox.text += "<color=#00FF00>" + (ib.armorRating + ib.armorBoost - addedMod + addedMod2).ToString() + "</color>";
                }else if(characterStats.myWornEquipmentIB[currentBodySlotInt].armorRating + 
                    characterStats.myWornEquipmentIB[currentBodySlotInt].armorBoost >
                        ib.armorRating + ib.armorBoost - addedMod + addedMod2)
                {
                    unifiedInfoBox.text += "<color=#FF0000>" + (ib.armorRating + ib.armorBoost - addedMod + addedMod2).ToString() + "</color>";
                }else
                {
                    unifiedInfoBox.text += (ib.armorRating + ib.armorBoost - addedMod + addedMod2).ToString();
                }
                
            }else
            {
                unifiedInfoBox.text += (ib.armorRating + ib.armorBoost).ToString();
            }
            
            unifiedInfoBox.text += "\n";
        }

        // strAgiOffset drops by 19 on Y for each requirement line written.
        Vector3 strAgiOffset = new Vector3(0,0,0);
        if (ib.strReq > 0)
        {

            // Needed strength is strReq minus strReqMod minus the first modifier's modStrReq, and
            // the two-handed figure uses strReqTwoHanded the same way. Example: strReq 12,
            // strReqMod 2 and modStrReq 0 give 10.
            float strNeeded = ib.strReq - ib.strReqMod - ib.itemAttributeModifiers[0].modStrReq;
            float strNeededTwoHanded = ib.strReqTwoHanded - ib.strReqMod - ib.itemAttributeModifiers[0].modStrReq;
            // The one-handed figure, clamped to 0..9999, is white when es.totalSTR meets it and
            // red otherwise. TwoHanded weapon types show "--" in its place.
            if (es.totalSTR >= strNeeded)
            {
                unifiedInfoBox.text += "<color=#FFFFFF>STR REQ:     </color>";
                if (ib.m_WeaponType.ToString() != "TwoHanded")
                {
                    unifiedInfoBox.text += "<color=#FFFFFF>" + Mathf.Clamp(strNeeded, 0, 9999).ToString() + "</color>";
                }
                else
                {
                    unifiedInfoBox.text += "<color=#FFFFFF>--</color>";
                }
            }
            else if (es.totalSTR < strNeeded)
            {
                unifiedInfoBox.text += "<color=#FFFFFF>STR REQ:     </color>";
                if (ib.m_WeaponType.ToString() != "TwoHanded")
                {
                    unifiedInfoBox.text += "<color=#FF0000>" + Mathf.Clamp(strNeeded, 0, 9999).ToString() + "</color>";
                }
                else
                {
                    unifiedInfoBox.text += "<color=#FFFFFF>--</color>";
                }
            }

            // Weapons then append " / " and the clamped two-handed figure, red when it is not met.
            // Other items just end the line.
            if (iMenuString == "Weapon")
            {
                if (es.totalSTR >= strNeededTwoHanded)
                {
                    unifiedInfoBox.text += "<color=#FFFFFF> / " + Mathf.Clamp(strNeededTwoHanded, 0, 9999).ToString() + "</color>";
                    unifiedInfoBox.text += "\n";
                }
                else
                {
                    unifiedInfoBox.text += "<color=#FF0000> / " + Mathf.Clamp(strNeededTwoHanded, 0, 9999).ToString() + "</color>";
                    unifiedInfoBox.text += "\n";
                }

            }
            else
            {
                unifiedInfoBox.text += "\n";
            }

            strAgiOffset[1] -= 19;
        }
        // The AGI requirement line is white when totalAGI reaches agiReq and entirely red
        // otherwise.
        if (ib.agiReq > 0)
        {
            if (es.totalAGI >= ib.agiReq)
            {
                unifiedInfoBox.text += "<color=#FFFFFF>AGI REQ:</color>";
                unifiedInfoBox.text += "     <color=#FFFFFF>" + ib.agiReq.ToString() + "</color>";
                unifiedInfoBox.text += "\n";
            }
            else
            {
                unifiedInfoBox.text += "<color=#FF0000>AGI REQ:</color>";
                unifiedInfoBox.text += "     <color=#FF0000>" + ib.agiReq.ToString() + "</color>";
                unifiedInfoBox.text += "\n";
            }

            strAgiOffset[1] -= 19;
        }
        // The critical line appears only for weapon-type items with a nonzero critical chance.
        if(ib.criticalChance != 0 && iMenuString == "Weapon")
        {
            unifiedInfoBox.text += "Critical:     ";
            if (canCompare)
            {
                // With compare, addedMod and addedMultMod sum the worn item's critical rate and
                // multiplier modifiers, while modCritMod and addedMultModMod sum this item's own.
                float addedMod = 0;
                for (int i = 0; i < characterStats.myWornEquipmentIB[currentBodySlotInt].itemAttributeModifiers.Count; i++)
                {
                    addedMod += characterStats.myWornEquipmentIB[currentBodySlotInt].itemAttributeModifiers[i].modCriticalRate;
                }

                float addedMultMod = 0;
                for (int i = 0; i < characterStats.myWornEquipmentIB[currentBodySlotInt].itemAttributeModifiers.Count; i++)
                {
                    addedMultMod += characterStats.myWornEquipmentIB[currentBodySlotInt].itemAttributeModifiers[i].modCriticalMultiplier;
                }

                float modCritMod = 0;
                for (int i = 0; i < ib.itemAttributeModifiers.Count; i++)
                {
                    modCritMod += ib.itemAttributeModifiers[i].modCriticalRate;
                }

                float addedMultModMod = 0;
                for (int i = 0; i < ib.itemAttributeModifiers.Count; i++)
                {
                    addedMultModMod += ib.itemAttributeModifiers[i].modCriticalMultiplier;
                }


                // The worn item's totals are refreshed to its base values plus the character-wide
                // critical modifiers before they are compared.
                characterStats.myWornEquipmentIB[currentBodySlotInt].totalCritChance = characterStats.myWornEquipmentIB[currentBodySlotInt].criticalChance + characterStats.modCriticalRate;
                characterStats.myWornEquipmentIB[currentBodySlotInt].totalCritMult = characterStats.myWornEquipmentIB[currentBodySlotInt].criticalMultiplier + characterStats.modCriticalMultiplier;


                // Shown chance is the base chance plus the character rate, minus the worn
                // modifiers, plus this item's modifiers. Example: 0.05 + 0.02 - 0.01 + 0 = 0.06,
                // which is rounded to four decimals and shown as 6%. The multiplier total follows
                // the same pattern.
                float addedCritTotals = ib.criticalChance + characterStats.modCriticalRate - addedMod + modCritMod;
                float addedMultTotals = ib.criticalMultiplier + characterStats.modCriticalMultiplier - addedMultMod + addedMultModMod;

                print("addedCritTotals: " + addedCritTotals);
                print("addedMultTotals: " + addedMultTotals);

                string temp = "";

                addedCritTotals = Mathf.Round(addedCritTotals * 10000) * 0.0001f;
                if (characterStats.myWornEquipmentIB[currentBodySlotInt].totalCritChance < ib.criticalChance + characterStats.modCriticalRate - addedMod + modCritMod)
                {
                    temp += "<color=#00FF00>" + (addedCritTotals * 100).ToString() + "</color>";
                }else if(characterStats.myWornEquipmentIB[currentBodySlotInt].totalCritChance > ib.criticalChance + characterStats.modCriticalRate - addedMod + modCritMod)
                {
                    temp = "<color=#FF0000>" + (addedCritTotals * 100).ToString() + "</color>";
                }else
                {
                    temp = (addedCritTotals * 100).ToString();
                }
                // Commas are replaced with dots so the number shows a decimal point even when the
                // culture formats decimals with a comma.
                temp = temp.Replace(",", ".");
                unifiedInfoBox.text += temp;
                unifiedInfoBox.text += "% X";
                
                if (characterStats.myWornEquipmentIB[currentBodySlotInt].totalCritMult < ib.criticalMultiplier + characterStats.modCriticalMultiplier - addedMultMod + addedMultModMod)
                {
                    temp = "<color=#00FF00>" + addedMultTotals.ToString() + "</color>";
                }else if(characterStats.myWornEquipmentIB[currentBodySlotInt].totalCritMult > ib.criticalMultiplier + characterStats.modCriticalMultiplier - addedMultMod + addedMultModMod)
                {
                    temp = "<color=#FF0000>" + addedMultTotals.ToString() + "</color>";
                }else
                {
                    temp = addedMultTotals.ToString();
                }
                temp = temp.Replace(",", ".");
                unifiedInfoBox.text += temp;
                
            }else
            {
                // Without compare, the character's critical rate, rounded to four decimals, is
                // added to the base chance. Example: 0.1 + 0.05 shows 15%. Each part is coloured
                // when the character modifier raises or lowers it and plain when the modifier is
                // zero.
                float addedMod = characterStats.modCriticalRate;
                float addedMultMod = characterStats.modCriticalMultiplier;
                addedMod = Mathf.Round(addedMod * 10000) * 0.0001f;
                string tempMod = "";
                if(ib.criticalChance < ib.criticalChance + addedMod)
                {
                    tempMod = "<color=#00ffffff>" + ((ib.criticalChance + addedMod) * 100).ToString() + "%" + "</color>";
                }else if(ib.criticalChance > ib.criticalChance + addedMod)
                {
                    tempMod = "<color=#FF0000>" + ((ib.criticalChance + addedMod) * 100).ToString() + "%" + "</color>";
                }else
                {
                    tempMod = ((ib.criticalChance + addedMod) * 100).ToString() + "%";
                }

                tempMod = tempMod.Replace(",", ".");
                unifiedInfoBox.text += tempMod;

                if(ib.criticalMultiplier < ib.criticalMultiplier + addedMultMod)
                {
                    tempMod = "<color=#00ffffff>" + " X" + (ib.criticalMultiplier + addedMultMod).ToString() + "</color>";
                }else if(ib.criticalMultiplier > ib.criticalMultiplier + addedMultMod)
                {
                    tempMod = "<color=#FF0000>" + " X" + (ib.criticalMultiplier + addedMultMod).ToString() + "</color>";
                }else
                {
                    tempMod = " X" + (ib.criticalMultiplier + addedMultMod).ToString();
                }
                tempMod = tempMod.Replace(",", ".");
                unifiedInfoBox.text += tempMod;
            }
            
            unifiedInfoBox.text += "\n";
        }
        
        // specialInfo is appended on every call, followed by a newline even when it is empty.
        // Unique items then add a marker line.
        unifiedInfoBox.text += "<color=#FF954F>" + ib.specialInfo + "</color>";
        unifiedInfoBox.text += "\n";
        if (ib.unique)
        {
            unifiedInfoBox.text += "<color=#FFF4C2>----- Unique -----</color>";
            unifiedInfoBox.text += "\n";
            unifiedInfoBox.text += "\n";
        }

        // Any running price flash is stopped before a new one is assigned, so only one flash
        // coroutine is active at a time.
        if (priceFlash != null)
        {
            StopCoroutine(priceFlash);
        }

        int priceMod = ib.value;
        float divider = 1;
        // Selling applies when the sell button is active in shop mode. The divider is 1 when the
        // shop accepts the item's type, class, material or prefab and none of those four is on its
        // will-not-buy list. In every other case the divider is 0.5.
        if(shopSellButton.gameObject.activeSelf && shopping)
        {
            if(shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(currentItemBase.m_ItemType.ToString())
                ||
                shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(currentItemBase.m_WeaponClass.ToString())
                ||
                shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy.Contains(currentItemBase.prefabName)
                ||
                shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(currentItemBase.m_MaterialType.ToString())
            )
            {
                if(!shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(currentItemBase.m_ItemType.ToString()) && 
                    !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(currentItemBase.m_WeaponClass.ToString()) &&
                    !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(currentItemBase.m_MaterialType.ToString()) &&
                    !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(currentItemBase.prefabName)
                )
                {
                    divider = 1f;
                }else
                {
                    divider = 0.5f;
                }
            }else
            {
                divider = 0.5f;
            }
            
            // The sell price is (value / 2 + value * Barter / 100) * divider, where value / 2 is
            // integer division. The result is clamped to 1..9999990. With Barter 0 and a value of
            // 100, an accepted item sells for 50 and an unwanted one for 25.
            priceMod = Mathf.Clamp(Mathf.RoundToInt((ib.value/2 + ib.value * (partyController.GetSharedSkill(currentCharacter, "Barter", true)/100)) * divider),1, 9999990);
            print("BarterPrice Sell: " + priceMod);
        }else
        {
            // The buy price is value minus the barter fraction of value, clamped to 1..9999990,
            // and the divider stays 1.
            priceMod = Mathf.Clamp(Mathf.RoundToInt(ib.value - ib.value * (partyController.GetSharedSkill(currentCharacter, "Barter", true)/100)),1,9999990);
            print("BarterPrice Buy: " + priceMod);
        }
        ib.currentBarterPrice = priceMod;
        // A nonzero lastExchangedFor overrides the computed price on the item base.
        if(ib.lastExchangedFor != 0)
        {
            ib.currentBarterPrice = ib.lastExchangedFor;
        }
        // A halved sell offer flashes with the red tag and any other price with the white tag.
        // That tag is also stored in lastPriceColor.
        if(divider != 1)
        {
            priceFlash = PriceFlash(ib.currentBarterPrice, "<color=#FF0000>");
            lastPriceColor = "<color=#FF0000>";
        }else
        {
            priceFlash = PriceFlash(ib.currentBarterPrice, "<color=#FFFFFF>");
            lastPriceColor = "<color=#FFFFFF>";
        }
        StartCoroutine(priceFlash);
        
        // Bonus text comes from CheckForBonuses on each non-null modifier. Identified items, and
        // items that need no identification, show every modifier's text. A single "Bonus:" heading
        // appears before the first non-empty text from a modifier that is not flagged enchantment,
        // moon, temp or sharpened.
        if (ih.itemBase.itemAttributeModifiers != null)
        {
            
            if(ih.itemBase.itemAttributeModifiers.Count > 0)
            {
                bool hasBonus = false;
                for (int i = 0; i < ih.itemBase.itemAttributeModifiers.Count; i++)
                {
                    if(ih.itemBase.itemAttributeModifiers[i] != null)
                    {
                        if(!ib.needsIdentification || (ib.needsIdentification && ib.identified))
                        {
                            string bonusString = ih.itemBase.itemAttributeModifiers[i].CheckForBonuses(ih.itemBase);
                            if(bonusString.Length > 0 && !hasBonus && !ih.itemBase.itemAttributeModifiers[i].enchantment && !ih.itemBase.itemAttributeModifiers[i].miala && !ih.itemBase.itemAttributeModifiers[i].gammon && !ih.itemBase.itemAttributeModifiers[i].tethrys && !ih.itemBase.itemAttributeModifiers[i].temp && !ih.itemBase.itemAttributeModifiers[i].sharpened)
                            {
                                unifiedInfoBox.text += "<color=#FAC960>Bonus:</color>";
                                unifiedInfoBox.text += "\n";
                                hasBonus = true;
                            }
                            // Flagged modifiers get their own heading in place of the shared one.
                            // Temp ones get their set name with "Set Piece Bonus", each moon flag
                            // gets its named heading, and sharpened ones show their modMinDamage.
                            if (ih.itemBase.itemAttributeModifiers[i].temp)
                            {
                                unifiedInfoBox.text += "\n";
                                unifiedInfoBox.text += "<color=#FAC960>" + ih.itemBase.itemAttributeModifiers[i].setName + " Set Piece Bonus:</color>";
                            
                                unifiedInfoBox.text += "\n";
                                

                            }else if(ih.itemBase.itemAttributeModifiers[i].miala)
                            {
                                unifiedInfoBox.text += "\n";
                                unifiedInfoBox.text += "<color=#FAC960>Miala Moon Bonus:</color>";
                                unifiedInfoBox.text += "\n";

                            }else if(ih.itemBase.itemAttributeModifiers[i].gammon)
                            {
                                unifiedInfoBox.text += "\n";
                                unifiedInfoBox.text += "<color=#FAC960>Gammon Moon Bonus:</color>";
                                unifiedInfoBox.text += "\n";


                            }else if(ih.itemBase.itemAttributeModifiers[i].tethrys)
                            {
                                unifiedInfoBox.text += "\n";
                                unifiedInfoBox.text += "<color=#FAC960>Tethrys Moon Bonus:</color>";
                                unifiedInfoBox.text += "\n";
                            }else if(ih.itemBase.itemAttributeModifiers[i].sharpened)
                            {
                                unifiedInfoBox.text += "\n";
                                unifiedInfoBox.text += "<color=#FAC960>Sharpened: " + ih.itemBase.itemAttributeModifiers[i].modMinDamage.ToString() + "</color>";
                            
                                unifiedInfoBox.text += "\n";
                            }
                            unifiedInfoBox.text += bonusString;
                            // A newline follows the bonus text only when the modifier has recorded
                            // modified attributes.
                            if(ih.itemBase.itemAttributeModifiers[i].attributesModifiedSoFar.Count > 0)
                            {
                                unifiedInfoBox.text += "\n";
                            }
                        }else if(ih.itemBase.itemAttributeModifiers[i].enchantment)
                        {
                            unifiedInfoBox.text += "<color=#D76EFF>" + fakeLine + "??? ??? ???</color>";
                            unifiedInfoBox.text += "\n";
                        }else
                        {
                            string bonusString = ih.itemBase.itemAttributeModifiers[i].CheckForBonuses(ih.itemBase);
                            if (ih.itemBase.itemAttributeModifiers[i].temp)
                            {
                                unifiedInfoBox.text += "\n";
                                unifiedInfoBox.text += "<color=#FAC960>" + ih.itemBase.itemAttributeModifiers[i].setName + " Set Bonus:</color>";
                            
                                unifiedInfoBox.text += "\n";
                            }
                            unifiedInfoBox.text += bonusString;
                            unifiedInfoBox.text += "\n";
                        }
                    }
                }
            }
        }
        if(ib.consumable)
        {
            List<string> attributesModified = new List<string>();
            List<float> attributeValuesModified = new List<float>();
            for (int i = 0; i < ib.itemAttributeModifiers.Count; i++)
            {
                if(ib.itemAttributeModifiers[i] != null)
                {
                    if(ib.itemAttributeModifiers[i].attributesModifiedSoFar != null)
                    {
                        attributesModified.AddRange(ib.itemAttributeModifiers[i].attributesModifiedSoFar);
                        attributeValuesModified.AddRange(ib.itemAttributeModifiers[i].attributeValuesModifiedSoFar);
                    }
                    
                }
            }

            // Consumables show a regrowth time unless their material is Mineral or their type is
            // Food, Potion or Special.
            if(ib.m_MaterialType.ToString() != "Mineral" && iMenuString != "Food" && iMenuString != "Potion"  && iMenuString != "Special")
            {
                unifiedInfoBox.text += "\n<color=#FDFFB8>Regrowth Time:     </color>" + ib.growthTime + "\n";
            }
        }

        // A non-empty engraved name replaces both name boxes, whatever the identification state.
        if(ib.engravedName != "" && ib.engravedName != null)
        {
            weaponNameBoxText.text = ib.engravedName;
            shopWeaponNameBoxText.text = ib.engravedName;
        }

        // The shop info box copies the text at this point. The codex case below clears only
        // unifiedInfoBox, so the shop box keeps the full text.
        unifiedShopInfoBox.text = unifiedInfoBox.text;

        // Every child of enchantHolder except the first is destroyed, working from the last one
        // backwards.
        for (int i = enchantHolder.childCount - 1; i > 0; i--)
        {
            Destroy(enchantHolder.GetChild(i).gameObject);
        }
        Vector3 offset = new Vector3(0,0,0);
        GameObject skillParent = skillChoiceTemplate.gameObject;
        // dis2 is the vertical distance between children 3 and 4 of the skill choice template.
        // Each enchantment icon is placed 1.05 × dis2 below the previous one.
        float dis2 = Vector2.Distance(skillParent.transform.GetChild(3).transform.position, new Vector2(skillParent.transform.GetChild(3).transform.position.x, skillParent.transform.GetChild(4).transform.position.y));
        for (int i = 0; i < ib.statChangeBase.Count; i++)
        {
            
            if(ib.statChangeBase[i] != null)
            {
                // The template's own sprite is replaced by the icon loaded from Resources under
                // "Abilities/" plus the stat change title before it is cloned, so the template
                // keeps the last loaded icon.
                enchantTemplate.sprite = Resources.Load<Sprite>("Abilities/" + ib.statChangeBase[i].statChangeTitle);
                
                GameObject myAbility = Instantiate(enchantTemplate.gameObject, enchantTemplate.transform.position + offset, Quaternion.identity);
                // The tooltip reads the first modifier of the stat change, so each one needs at
                // least one modifier. The checks run in the order war song, fire, holy, poison and
                // shock, and each positive value overwrites the note, so the last positive one
                // wins.
                if(ib.statChangeBase[i].itemAttributeModifiers[0].modMinDamage > 0)
                {
                    myAbility.GetComponent<TooltipController>().tooltipNote = "War Song Damage: +" + ib.statChangeBase[i].itemAttributeModifiers[0].modMinDamage;
                }

                if(ib.statChangeBase[i].itemAttributeModifiers[0].modFireDamage > 0)
                {
                    myAbility.GetComponent<TooltipController>().tooltipNote = "Fire Damage: +" + ib.statChangeBase[i].itemAttributeModifiers[0].modFireDamage;
                }
                if(ib.statChangeBase[i].itemAttributeModifiers[0].modHolyDamage > 0)
                {
                    myAbility.GetComponent<TooltipController>().tooltipNote = "Holy Damage: +" + ib.statChangeBase[i].itemAttributeModifiers[0].modHolyDamage;
                }
                if(ib.statChangeBase[i].itemAttributeModifiers[0].modPoisonDamage > 0)
                {
                    myAbility.GetComponent<TooltipController>().tooltipNote = "Poison Damage: +" + ib.statChangeBase[i].itemAttributeModifiers[0].modPoisonDamage;
                }
                if(ib.statChangeBase[i].itemAttributeModifiers[0].modShockDamage > 0)
                {
                    myAbility.GetComponent<TooltipController>().tooltipNote = "Shock Damage: +" + ib.statChangeBase[i].itemAttributeModifiers[0].modShockDamage;
                }
                
                // Parenting to enchantHolder and resetting the scale to one makes the clone match
                // the holder's layout.
                myAbility.transform.SetParent(enchantHolder);
                myAbility.transform.localScale = Vector3.one;
                myAbility.SetActive(true);
                offset[1] -= dis2*1.05f;
            }
        }
        // Spell books without the codex replace the info text with a plain description, hide Read
        // and Equip, destroy availabilityHighlighter and return. The shop copy and the enchantment
        // icons made above remain.
        if(!Tracker.ST.gameVariables.myVariables.gotCodex && currentItemBase.m_ItemType.ToString() == "SpellBook")
        {
            unifiedInfoBox.text = "";
            unifiedInfoBox.text += "\n";
            unifiedInfoBox.text += "It appears to be a block of thinly sliced wood";
            readButton.SetActive(false);
            equipButton.gameObject.SetActive(false);

            Destroy(availabilityHighlighter);
            return;
            
        }
    }
}
