/*
 * Finds the current character's position in the party list and uses that one index to read the
 * matching stats record and the matching hero database entry. It then reassigns worn items,
 * recomputes equipment bonuses and writes each stat into two panels of text boxes. The six core
 * attributes get a colour tag when their total differs from base plus equipment bonus. The
 * secondary panel copies most of its values from the primary panel's finished text, so those
 * copies must come after the tinting. partyMembers, allCharacterStats and database._heroBase must
 * share one ordering for the index to line up.
 */
using UnityEngine;
using UnityEngine.UI;



// class UIController controls the UI during play.
public partial class UIController : MonoBehaviour {

    // method FillStatBoxes reads the game object that isthe current character and fills out the character UI stat boxes and amies the appropriate charecter entity stats.
    public void FillStatBoxes () {
        // IndexOf gives -1 when currentCharacter is not in partyMembers. For example, the third
        // member gives index 2, which then reads allCharacterStats[2] and _heroBase[2]. Adding or
        // reordering members in only one of those lists would show another character's data.
        int charIterator = partyController.partyMembers.IndexOf(currentCharacter);         // index for each character readable by heroBase and allCharacterStats. 

        // Indexing the lists with -1 would be out of range. Returning here leaves every box
        // showing whatever it held before.
        if(charIterator == -1){return;}           // return to prevent unecessary reads.
        print(currentCharacter.name);
        print(charIterator);

        EntityStats characterStatList = partyController.allCharacterStats[charIterator];           // Calls the character entity stats for the proper cahracter.
        print("Reassessing in FillStatBoxes");
        // Both calls run before any box is filled, so each total read below reflects the items
        // assigned here.
        partyController.AssignWearableItems(characterStatList);         // Check/Assigns the wearable items to their slot.
        characterStatList.CalculateEquipmentBonuses();                  // Carries out enhanced stat calculations
        UpdateStatSlider();

        // The displayed name comes from the hero database entry at the same index, not from the
        // stats record.
        characterNameBoxText.text = database._heroBase[charIterator].renamedName;      
        characterLVLBoxText.text = characterStatList.LVL.ToString();                    
        characterSTRBoxText.text = characterStatList.totalSTR.ToString();
        characterAGIBoxText.text = characterStatList.totalAGI.ToString();
        characterMNDBoxText.text = characterStatList.totalMND.ToString();
        characterSPIBoxText.text = characterStatList.totalSPI.ToString();
        characterRESBoxText.text = characterStatList.totalRES.ToString();
        characterSPDBoxText.text = characterStatList.totalSPD.ToString();
        characterArmorRatingBoxText.text = characterStatList.armorRating.ToString();
        // Mathf.RoundToInt rounds halves to the even integer, so a defense of 12.5 shows 12 and
        // 13.5 shows 14.
        characterTotalDefenseBoxText.text = Mathf.RoundToInt(characterStatList.defense).ToString();

        //Visual effect on stat text where the player's total stats differ from base stat + equip bonuses
        if (characterStatList.totalSTR < (characterStatList.STR + characterStatList.enhancedSTR)){
            // This overwrites the plain number written above with a rich-text colour tag. Example:
            // STR 10 and enhancedSTR 3 give an expected 13. A totalSTR of 11 takes this red
            // branch, 15 takes the next branch, and exactly 13 keeps the untagged text.
            characterSTRBoxText.text = "<color=#FF0000>" + characterStatList.totalSTR.ToString() + "</color>";
        }
        else if (characterStatList.totalSTR > (characterStatList.STR + characterStatList.enhancedSTR)){
            // A total above base plus bonus gets a different colour tag. The value inside the tags
            // is the same total shown in the plain case.
            characterSTRBoxText.text = "<color=#00ffffff>" + characterStatList.totalSTR.ToString() + "</color>";        
        }

        // AGI, MND, SPI, RES and SPD repeat the STR rule below. Each compares its total with its
        // own base plus enhanced value and leaves the plain text when they are equal.
        if (characterStatList.totalAGI < (characterStatList.AGI + characterStatList.enhancedAGI)){
            characterAGIBoxText.text = "<color=#FF0000>" + characterStatList.totalAGI.ToString() + "</color>";
        }
        else if (characterStatList.totalAGI > (characterStatList.AGI + characterStatList.enhancedAGI)){
            characterAGIBoxText.text = "<color=#00ffffff>" + characterStatList.totalAGI.ToString() + "</color>";        
        }

        if (characterStatList.totalMND < (characterStatList.MND + characterStatList.enhancedMND)){
            characterMNDBoxText.text = "<color=#FF0000>" + characterStatList.totalMND.ToString() + "</color>";
        }
        else if (characterStatList.totalMND > (characterStatList.MND + characterStatList.enhancedMND)){
            characterMNDBoxText.text = "<color=#00ffffff>" + characterStatList.totalMND.ToString() + "</color>";        
        }

        if (characterStatList.totalSPI < (characterStatList.SPI + characterStatList.enhancedSPI)){
            characterSPIBoxText.text = "<color=#FF0000>" + characterStatList.totalSPI.ToString() + "</color>";
        }
        else if (characterStatList.totalSPI > (characterStatList.SPI + characterStatList.enhancedSPI)){
            characterSPIBoxText.text = "<color=#00ffffff>" + characterStatList.totalSPI.ToString() + "</color>";        
        }

        if (characterStatList.totalRES < (characterStatList.RES + characterStatList.enhancedRES)){
            characterRESBoxText.text = "<color=#FF0000>" + characterStatList.totalRES.ToString() + "</color>";
        }
        else if (characterStatList.totalRES > (characterStatList.RES + characterStatList.enhancedRES)){
            characterRESBoxText.text = "<color=#00ffffff>" + characterStatList.totalRES.ToString() + "</color>";        
        }

        if (characterStatList.totalSPD < (characterStatList.SPD + characterStatList.enhancedSPD)){
            characterSPDBoxText.text = "<color=#FF0000>" + characterStatList.totalSPD.ToString() + "</color>";
        }
        else if (characterStatList.totalSPD > (characterStatList.SPD + characterStatList.enhancedSPD)){
            characterSPDBoxText.text = "<color=#00ffffff>" + characterStatList.totalSPD.ToString() + "</color>";        
        }

        // Displays in panel 1.
        print("********************************** " + characterStats.experiencePoints.ToString() + "**********************************************");
        // Current experience is read from characterStats and rounded to the nearest integer. The
        // amount needed for the next level is looked up through the game object of the stats
        // record chosen above.
        characterEXPBoxText.text = (Mathf.RoundToInt(characterStats.experiencePoints).ToString() + " / " + leveler.amountToNextLVL(characterStatList.gameObject).ToString());                         
        // The leveler supplies the slider fill directly, so the slider and the text above come
        // from separate calls.
        characterEXPSlider.value = leveler.PercentToNextLVL(characterStatList.gameObject);      
        characterHPBoxText.text = characterStatList.totalHitPoints.ToString() + " / " + characterStatList.totalMaxHP.ToString();    
        // The slider fill is current HP over maximum HP. For example, 45 of 60 is meant to fill
        // three quarters of the bar; the MP slider below follows the same ratio.
        characterHPSlider.value = (characterStatList.totalHitPoints / characterStatList.totalMaxHP);          
        characterMPBoxText.text = characterStatList.totalManaPoints.ToString() + " / " + characterStatList.totalMaxMP.ToString();   
        characterMPSlider.value = (characterStatList.totalManaPoints / characterStatList.totalMaxMP);
        characterToHitBoxText.text = characterStatList.toHit.ToString();
        characterDodgeBoxText.text = characterStatList.dodge.ToString();
        characterInitiativeBoxText.text = characterStatList.initiative.ToString();
        characterMovementRateBoxText.text = characterStatList.movementRate.ToString();

        // Resistances go into the primary panel as raw values with no colour tags.
        characterResistPhysicalBoxText.text = characterStatList.resistPhysical.ToString();
        characterResistFearBoxText.text = characterStatList.resistFear.ToString();
        characterResistMindBoxText.text = characterStatList.resistMind.ToString();
        characterResistMagicBoxText.text = characterStatList.resistMagic.ToString();

        characterResistEarthBoxText.text = characterStatList.resistEarth.ToString();
        characterResistFireBoxText.text = characterStatList.resistFire.ToString();
        characterResistIceBoxText.text = characterStatList.resistIce.ToString();
        characterResistShockBoxText.text = characterStatList.resistShock.ToString();
        characterResistPoisonBoxText.text = characterStatList.resistPoison.ToString();
        characterResistAcidBoxText.text = characterStatList.resistAcid.ToString();
        characterResistEvilBoxText.text = characterStatList.resistEvil.ToString();
        characterResistAlterationBoxText.text = characterStatList.resistAlteration.ToString();

        characterResistSlashingBoxText.text = characterStatList.resistSlashing.ToString();
        characterResistPiercingBoxText.text = characterStatList.resistPiercing.ToString();
        characterResistBluntBoxText.text = characterStatList.resistBlunt.ToString();

        // The secondary panel's resistances are read from the stats record again rather than
        // copied from the primary boxes, so the two panels match only because both read the same
        // fields.
        secondaryCharResistPhysicalBoxText.text = characterStatList.resistPhysical.ToString();
        secondaryCharResistFearBoxText.text = characterStatList.resistFear.ToString();
        secondaryCharResistMindBoxText.text = characterStatList.resistMind.ToString();
        secondaryCharResistMagicBoxText.text = characterStatList.resistMagic.ToString();

        secondaryCharResistEarthBoxText.text = characterStatList.resistEarth.ToString();
        secondaryCharResistFireBoxText.text = characterStatList.resistFire.ToString();
        secondaryCharResistIceBoxText.text = characterStatList.resistIce.ToString();
        secondaryCharResistShockBoxText.text = characterStatList.resistShock.ToString();
        secondaryCharResistPoisonBoxText.text = characterStatList.resistPoison.ToString();
        secondaryCharResistAcidBoxText.text = characterStatList.resistAcid.ToString();
        secondaryCharResistEvilBoxText.text = characterStatList.resistEvil.ToString();
        secondaryCharResistAlterationBoxText.text = characterStatList.resistAlteration.ToString();

        secondaryCharResistSlashingBoxText.text = characterStatList.resistSlashing.ToString();
        secondaryCharResistPiercingBoxText.text = characterStatList.resistPiercing.ToString();
        secondaryCharResistBluntBoxText.text = characterStatList.resistBlunt.ToString();

        // Displays in panel 2.
        characterWillpowerBoxText.text = characterStatList.willpower.ToString();
        // Willpower is copied from the box just filled, so both panels always show the same text.
        secondaryCharWillpowerBoxText.text = characterWillpowerBoxText.text;
        characterReflexBoxText.text = characterStatList.reflex.ToString();
        secondaryCharReflexBoxText.text = characterReflexBoxText.text;

        // copies text from panel 1 to panel 2.
        secondaryCharSTRBoxText.text = characterSTRBoxText.text;
        secondaryCharAGIBoxText.text = characterAGIBoxText.text;
        secondaryCharSPIBoxText.text = characterSPIBoxText.text;
        secondaryCharMNDBoxText.text = characterMNDBoxText.text;
        secondaryCharRESBoxText.text = characterRESBoxText.text;
        secondaryCharSPDBoxText.text = characterSPDBoxText.text;
        secondaryCharArmorRatingBoxText.text = characterArmorRatingBoxText.text;
        secondaryCharTotalDefenseBoxText.text = characterTotalDefenseBoxText.text;
        secondaryCharDodgeBoxText.text = characterDodgeBoxText.text;
        secondaryCharToHitBoxText.text = characterToHitBoxText.text;
        secondaryCharInitiativeBoxText.text = characterInitiativeBoxText.text;
        secondaryCharMovementRateBoxText.text = characterMovementRateBoxText.text;
    }
}
