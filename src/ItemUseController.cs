/*
 * Applies a consumed item's effect. InvokeItemUse stores the item and picks the targets: the
 * party's whole stats list or the current UI character. It runs the method named by the item's
 * onConsume string, either at once through SendMessage or later through Invoke, and destroys this
 * object 0.1 s afterwards. The effect methods read itemToUse and entitiesToEffect to heal, to
 * revert named stat changes or to add timed stat changes. Each one finishes by placing the item's
 * named replacement, if there is one, in the shared inventory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemUseController : MonoBehaviour
{
    /// <summary>
    /// Targets for the effect methods, filled by InvokeItemUse.
    /// </summary>
    public List<EntityStats> entitiesToEffect = new List<EntityStats>();
    /// <summary>
    /// Zero, with the object active, runs the effect immediately; any other value schedules it
    /// after this many seconds.
    /// </summary>
    public float invokeDelay;
    public ItemBase itemToUse;
    public bool allheroes;

    
    
    public void InvokeItemUse(ItemBase itemBase)
    {
        itemToUse = itemBase;

        if (itemToUse.allCharacters)
        {
            // The field now refers to the party's own list object rather than a copy.
            entitiesToEffect = Tracker.ST.partyController.allCharacterStats;
        }

        else
        {
            // Appends to the existing list, so a fresh controller ends up with exactly one target.
            entitiesToEffect.Add(Tracker.ST.uiController.characterStats);
        }

        if (invokeDelay == 0 && gameObject.activeSelf == true)
        {
            // onConsume must name a method on a component of this GameObject, such as
            // HealCharacters. SendMessage runs it synchronously.
            SendMessage(itemToUse.onConsume);
        }
        else
        {
            // Invoke runs the method after invokeDelay seconds. This path is also taken when the
            // object is inactive.
            Invoke(itemToUse.onConsume, invokeDelay);
        }
        // Destruction is scheduled 0.1 s later in scaled time, whichever path ran.
        StartCoroutine(DestroyInvoker(0.1f));

        Tracker.ST.uiController.loreDropdown.interactable = true;
    }

    public void HealCharacters()
    {
        print("Entities to Effect: " + entitiesToEffect.Count.ToString());
        // The multiplier and the flash come from the character shown in the UI, not from each
        // target.
        EntityStats tempEntityStats = Tracker.ST.uiController.characterStats;
        int amountToHealHitPoints = 0;
        int amountToHealManaPoints = 0;

        for (int i = 0; i < entitiesToEffect.Count; i++)
        {
            amountToHealHitPoints = 0;
            amountToHealManaPoints = 0;

            // Each modifier is rounded before summing, so 2.6 and 2.6 give 3 + 3 = 6, not 5.
            for (int j = 0; j < itemToUse.itemAttributeModifiers.Count; j++)
            {
                amountToHealHitPoints = amountToHealHitPoints + Mathf.RoundToInt(itemToUse.itemAttributeModifiers[j].modHitPoints);
                amountToHealManaPoints = amountToHealManaPoints + Mathf.RoundToInt(itemToUse.itemAttributeModifiers[j].modManaPoints);
            }

            print("amountToHeal: " + amountToHealHitPoints.ToString());
            // The summed modifiers are scaled by the multiplier and granted once, so two
            // modifiers of 10 with multiplier 1.5 heal 30.
            amountToHealHitPoints = (int)(amountToHealHitPoints * Tracker.ST.uiController.characterStats.modItemMultiplier);
            // The int cast truncates toward zero, so 12.5 becomes 12.
            amountToHealManaPoints = (int)(amountToHealManaPoints * Tracker.ST.uiController.characterStats.modItemMultiplier);
            print("amountToHeal: " + amountToHealHitPoints.ToString());

            GF.GainLifeAndMana(entitiesToEffect[i], amountToHealHitPoints, amountToHealManaPoints, true, true);

            // The flash is cyan when more life than mana is restored and blue otherwise, ties
            // included.
            if (amountToHealHitPoints > amountToHealManaPoints)
            {
                Tracker.ST.gameVariables.StartOutlineFlash(0, tempEntityStats.entityController.combatController, tempEntityStats.entityController.outlinerSpriteRenderer, new Color(0 / 255f, 255f / 255f, 255f / 255f, 0.85f), 15, 1f, 1.75f, true, false, 0, 0,0,false);
            }

            else
            {
                Tracker.ST.gameVariables.StartOutlineFlash(0, tempEntityStats.entityController.combatController, tempEntityStats.entityController.outlinerSpriteRenderer, new Color(0 / 255f, 0 / 255f, 255f / 255f, 0.85f), 15, 1f, 1.75f, true, false, 0, 0, 0, false);
            }

            // The consume sound plays once per target.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.foodSounds[itemToUse.consumeSoundIndex], 1f * Tracker.ST.settingsController.masterSoundVolume);
        }

        // The replacement is created once, after all targets, not once per target.
        if (itemToUse.itemToReplace != null && itemToUse.itemToReplace != "")
        {
            GenerateReplacement(itemToUse.itemToReplace);
        }
    }

    /// <summary>
    /// Heals the same way as HealCharacters, then reverts every stat change on each target whose
    /// title is exactly Poisoned.
    /// </summary>
    public void HealAndCureCharacters()
    {
        print("Entities to Effect: " + entitiesToEffect.Count.ToString());
        EntityStats tempEntityStats = Tracker.ST.uiController.characterStats;
        int amountToHealHitPoints = 0;
        int amountToHealManaPoints = 0;

        for (int i = 0; i < entitiesToEffect.Count; i++)
        {
            amountToHealHitPoints = 0;
            amountToHealManaPoints = 0;

            for (int j = 0; j < itemToUse.itemAttributeModifiers.Count; j++)
            {
                amountToHealHitPoints = amountToHealHitPoints + Mathf.RoundToInt(itemToUse.itemAttributeModifiers[j].modHitPoints);
                amountToHealManaPoints = amountToHealManaPoints + Mathf.RoundToInt(itemToUse.itemAttributeModifiers[j].modManaPoints);
            }

            amountToHealHitPoints = (int)(amountToHealHitPoints * Tracker.ST.uiController.characterStats.modItemMultiplier);
            amountToHealManaPoints = (int)(amountToHealManaPoints * Tracker.ST.uiController.characterStats.modItemMultiplier);

            GF.GainLifeAndMana(entitiesToEffect[i], amountToHealHitPoints, amountToHealManaPoints, true, true);

            if (amountToHealHitPoints > amountToHealManaPoints)
            {
                Tracker.ST.gameVariables.StartOutlineFlash(0, tempEntityStats.entityController.combatController, tempEntityStats.entityController.outlinerSpriteRenderer, new Color(0 / 255f, 255f / 255f, 255f / 255f, 0.85f), 15, 1f, 1.75f, true, false, 0, 0, 0, false);
            }

            else
            {
                Tracker.ST.gameVariables.StartOutlineFlash(0, tempEntityStats.entityController.combatController, tempEntityStats.entityController.outlinerSpriteRenderer, new Color(0 / 255f, 0 / 255f, 255f / 255f, 0.85f), 15, 1f, 1.75f, true, false, 0, 0, 0, false);
            }

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.foodSounds[itemToUse.consumeSoundIndex], 1f * Tracker.ST.settingsController.masterSoundVolume);

            for (int j = 0; j < entitiesToEffect[i].statChange.Count; j++)
            {
                // The title comparison is exact and case-sensitive.
                if (entitiesToEffect[i].statChange[j].SB.statChangeTitle == "Poisoned")
                {
                    entitiesToEffect[i].statChange[j].ReturnStatsToNormal();
                }
            }
        }

        if (itemToUse.itemToReplace != null && itemToUse.itemToReplace != "")
        {
            GenerateReplacement(itemToUse.itemToReplace);
        }
    }


    public void UnrootAndUnsilence()
    {
        print("Entities to Effect: " + entitiesToEffect.Count.ToString());
        EntityStats tempEntityStats = Tracker.ST.uiController.characterStats;

        for (int i = 0; i < entitiesToEffect.Count; i++)
        {
            // The sound plays once per target here and once more after the loop.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.foodSounds[itemToUse.consumeSoundIndex], 1f * Tracker.ST.settingsController.masterSoundVolume);

            for (int j = 0; j < entitiesToEffect[i].statChange.Count; j++)
            {
                // Reverts effects titled Silence, Constricted or Chilled, and any effect with a
                // positive rooted value.
                if (entitiesToEffect[i].statChange[j].SB.statChangeTitle == "Silence" || entitiesToEffect[i].statChange[j].SB.statChangeTitle == "Constricted" || entitiesToEffect[i].statChange[j].SB.rooted > 0 || entitiesToEffect[i].statChange[j].SB.statChangeTitle == "Chilled")
                {
                    entitiesToEffect[i].statChange[j].ReturnStatsToNormal();
                }
            }

            // The hero slot is found from the target's name, then used for the party icon flash
            // and the outline flash.
            int heroIndex = Parser.GetHeroNum(Tracker.ST.database._heroBase, entitiesToEffect[i].name);
            Tracker.ST.uiController.BeginFlashCharacterIcon(Tracker.ST.uiController.ui_playerSlots[heroIndex], new Color(255f / 255f, 153f / 255f, 0f / 255f, 255f / 255f), 10);
            Tracker.ST.gameVariables.StartOutlineFlash(0, Tracker.ST.partyController.allCharacterCC[heroIndex], Tracker.ST.partyController.allCharacterControllers[heroIndex].outlinerSpriteRenderer, new Color(255f / 255f, 153f / 255f, 255f / 255f, 255f / 255f), 15, 1f, 1.75f, true, false, 0, 0, 0, false);

            // During combat only: moveLimit is restored from movementRate (truncated), the shown
            // moves are cleared, and positions are reassessed for the UI character's combat
            // controller so the freed movement appears.
            if(Tracker.ST.uiController.combatCycler)
            {
                entitiesToEffect[i].entityController.combatController.moveLimit = (int)entitiesToEffect[i].movementRate;
                Tracker.ST.uiController.combatCycler.showAvailableMovesNum = 0;
                Tracker.ST.uiController.combatCycler.availableMoves.Clear();
                Tracker.ST.uiController.combatCycler.combatAbilities.EmptyHighlightHolder();
                Tracker.ST.uiController.combatCycler.AssessAvailablePositions(tempEntityStats.entityController.combatController, 0);
                Tracker.ST.uiController.combatCycler.showAvailableMoves = false;
            }
        }

        Tracker.ST.uiController.UpdateStatSlider();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.foodSounds[itemToUse.consumeSoundIndex], 1f * Tracker.ST.settingsController.masterSoundVolume);

        if (itemToUse.itemToReplace != null && itemToUse.itemToReplace != "")
        {
            GenerateReplacement(itemToUse.itemToReplace);
        }
    }


    public void ApplyStatChangeToCurrentCharacter()
    {
        string tempString;

        print("Applying Stat Effect");

        List<string> allAtts = new List<string>();
        List<float> allVals = new List<float>();

        // Names and values go into parallel lists, so entry i of allVals belongs to entry i of
        // allAtts.
        for (int i = 0; i < itemToUse.itemAttributeModifiers.Count; i++)
        {
            allAtts.AddRange(itemToUse.itemAttributeModifiers[i].attributesModifiedSoFar);
            allVals.AddRange(itemToUse.itemAttributeModifiers[i].attributeValuesModifiedSoFar);
        }


        // The target is the current UI character. Its index in partyMembers picks its stats, icon
        // slot and outline.
        int heroIndex = Tracker.ST.partyController.partyMembers.IndexOf(Tracker.ST.uiController.currentCharacter);
        EntityStats tempEntStats = Tracker.ST.partyController.allCharacterStats[heroIndex];
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.foodSounds[itemToUse.consumeSoundIndex], 1f * Tracker.ST.settingsController.masterSoundVolume);

        Tracker.ST.uiController.BeginFlashCharacterIcon(Tracker.ST.uiController.ui_playerSlots[heroIndex], new Color(255f / 255f, 0f / 255f, 255f / 255f), 5);
        Tracker.ST.gameVariables.StartOutlineFlash(0, Tracker.ST.partyController.allCharacterCC[heroIndex], Tracker.ST.partyController.allCharacterControllers[heroIndex].outlinerSpriteRenderer, new Color(255f / 255f, 0f / 255f, 255f / 255f, 0.85f), 15, 1f, 1.75f, true, false, 0, 0, 0, false);

        for (int i = 0; i < allAtts.Count; i++)
        {
            print("LIST OF ATTRIBUTES: " + allAtts[i]);
            print("LIST OF ATTRIBUTES: " + allVals[i].ToString());

            float modVal = allVals[i];
            // Zero or positive values are marked buff_effect_1-1 and negative ones
            // debuff_effect_1-1.
            tempString = "buff_effect_1-1";

            if (modVal < 0)
            {
                tempString = "de" + tempString;
            }

            GameObject thisTargetCer = Tracker.ST.uiController.currentCharacter;
            CombatController thisCombatController = Tracker.ST.uiController.characterStats.entityController.combatController;

            // Each attribute gets its own StatChange component, so each one times out and is
            // reverted separately.
            StatChange tempSC = thisTargetCer.AddComponent<StatChange>();

            tempSC.Awake();
            SpriteRenderer myEffectSR = GF.GenerateBuffDebuff(allAtts[i], thisCombatController).GetComponent<SpriteRenderer>();

            tempSC.attachedTo = thisTargetCer;
            // Reflection writes the rounded value into the SB field named exactly like the
            // attribute. For example, -4 with a multiplier of 1.5 gives -6.
            tempSC.SB.GetType().GetField(allAtts[i]).SetValue(tempSC.SB, Mathf.RoundToInt(modVal * Tracker.ST.uiController.characterStats.modItemMultiplier));
            // The duration is 5 × Brew skill level, floored and clamped to 10–9999. Level 3 gives
            // 15; level 1 gives 5, which is raised to 10.
            tempSC.SB.statTimer = Mathf.Clamp(Mathf.Floor(5 * Parser.GetSkillLvl(Tracker.ST.uiController.characterStats, Tracker.ST.uiController.characterStats.skillsHolder.mySkills, "Brew")), 10, 9999);
            tempSC.buffController = Tracker.ST.buffController;
            tempSC.icons.Add(myEffectSR);
            // The first three characters of the attribute name are dropped and the next is
            // capitalised, so modStrength becomes Strength.
            tempSC.SB.statChangeTitle = GF.FirstCharToUpper(allAtts[i].Substring(3, allAtts[i].Length - 3));
            tempSC.SB.statModType = tempString;
            tempSC.clearAtEndOfCombat = false;
            tempSC.canStack = itemToUse.consumeStack;

            // Initiate runs after every field is set. The change is then registered in the global
            // list and the stat boxes refresh.
            tempSC.Initiate();
            Tracker.ST.gameVariables.globalStatChangesList.Add(tempSC);

            Tracker.ST.uiController.FillStatBoxes();
        }

        if (itemToUse.itemToReplace != null && itemToUse.itemToReplace != "")
        {
            GenerateReplacement(itemToUse.itemToReplace);
        }
        Tracker.ST.uiController.UpdateStatSlider();
    }


    IEnumerator DestroyInvoker(float waitTime)
    {
        // This uses scaled time, so a time scale of zero holds off destruction.
        yield return new WaitForSeconds(waitTime);
        Destroy(gameObject);
    }


    public void GenerateReplacement(string itemName)
    {
        print("GENERATING: " + itemName);

        // Loads Prefabs/Items/<itemName> from Resources and keeps the copy inactive under this
        // object. It is then named after its prefabName and handed to the first blank slot in the
        // shared inventory.
        GameObject wouldBeItem = Instantiate(Resources.Load("Prefabs/Items/" + itemName) as GameObject, transform.position, Quaternion.identity);
        wouldBeItem.SetActive(false);
        wouldBeItem.transform.parent = transform;

        ItemBase tempItemBase = wouldBeItem.GetComponent<ItemHolder>().itemBase;
        wouldBeItem.name = tempItemBase.prefabName;

        GameObject emptySlot = Tracker.ST.uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform);
        Tracker.ST.uiController.SendItemToSharedInventory(emptySlot, wouldBeItem, tempItemBase);
    }


}
