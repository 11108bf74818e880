/*
 * Runs the party's regeneration step, totals the party's health, mana and levels, and brings
 * heroes into the party and the hero database. HealStats keeps fractional HP and MP in remainder
 * fields and applies only whole points. It then refreshes the stat sliders and calls
 * CycleDownEffects. allCharacterStats, allCharacterControllers, allCharacterCC, partyMembers and
 * uiController.ui_SlotImages are all read with one shared slot index. AddNewMemberToParty builds a
 * recruit with GeneratePlayer, registers it, levels it and makes it follow the player.
 * AddHeroToDatabase and CheckForNewItems turn "type/prefab/material/list[/count]" item strings
 * into ItemBase records, and a rename opened through the input scroll is finished by
 * ApplyInputName.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;
using System.Linq;

public partial class PartyController : MonoBehaviour
{
    /// <summary>
    /// Runs one regeneration step for every slot in allCharacterStats. Each member's HP and MP gain
    /// is added to its remainder field, and only whole points move into hitPoints and manaPoints.
    /// Afterwards tiredness drops once if anyone really gained, and the UI and effect timers are
    /// updated.
    /// </summary>
    public void HealStats()
    {
        // Can change these based on conditions
        float tiredCampMult = 1.0f;
        float foodNeededMult = 1.0f;

        // The tiredness rules apply only when the tiredValue setting is positive and the scene's
        // camp status is not "Inn". In every other case both multipliers stay 1.
        if (Tracker.ST.settingsController.tiredValue > 0 && SceneController.sceneController.thisScene.m_CampStatus.ToString() != "Inn")
        {

            if (Tracker.ST.toggleLight.camping == true)
            {
                // With a tiredValue of 2, tiredCampMult is 0.5, so every HP and MP gain below is
                // halved while camping.
                tiredCampMult = 1.0f / Tracker.ST.settingsController.tiredValue;
            }

            if (Tracker.ST.gameVariables.myVariables.tiredness <= 0)
            {
                // A zero multiplier turns the HP and MP caps below into 0. The amounts to add then
                // clamp to 0, so no whole points come from the remainders. Only modHealthRegen
                // still reaches hitPoints.
                foodNeededMult = 0.0f;
            }
        }

        bool addedRest = false;

        // Both bonuses are reset on every call, so they apply only while a first aider or music
        // player is set and the party is camping.
        firstAidBonus = 0;
        musicPlayerBonus = 0;

        if (uiController.firstAider != null && Tracker.ST.toggleLight.camping == true)
        {
            EntityStats firstAiderStats = uiController.firstAider.GetComponent<EntityStats>();
            List<SkillBase> firstAidList = firstAiderStats.skillsHolder.mySkills;
            // Each FirstAid level adds 0.1 HP and 0.05 MP to every member's gain per call.
            firstAidBonus = Parser.GetSkillLvl(firstAiderStats, firstAidList, "FirstAid");
        }

        if (uiController.musicPlayer != null && Tracker.ST.toggleLight.camping == true)
        {
            EntityStats musicPlayerStats = uiController.musicPlayer.GetComponent<EntityStats>();
            List<SkillBase> musicList = musicPlayerStats.skillsHolder.mySkills;
            // Each Music level adds 0.01 MP per member per call; it does not affect HP.
            musicPlayerBonus = Parser.GetSkillLvl(musicPlayerStats, musicList, "Music");
        }

        //party healing + resting

        for (int c = 0; c < allCharacterStats.Count; c++)
        {

            // The counter goes up for every member on every call, sleeping or not.
            allCharacterControllers[c].consecutiveTimeSlept++;

            if (allCharacterControllers[c].entityState.sleeping == true)
            {
                // sleepBonus is a class field that is overwritten for each member. A value of 1
                // doubles the level-scaled HP rate and raises the MP rate from 0.005 to 0.0125 of
                // max MP.
                sleepBonus = 1;
            }
            else
            {
                sleepBonus = 0;
            }

            // Living members are always processed. Members at 0 total HP are processed only while
            // the party camps, which is when they can regenerate and be resuscitated.
            if (allCharacterStats[c].totalHitPoints != 0 || Tracker.ST.toggleLight.camping == true)
            {

                if (allCharacterStats[c].totalHitPoints != 0)
                {
                    uiController.ui_SlotImages[c].color = liveTint;
                    allCharacterStats[c].entityController.entityState.dead = false;
                }

                if (allCharacterStats[c].totalHitPoints < allCharacterStats[c].totalMaxHP)
                {

                    if (allCharacterStats[c].totalHitPoints != 0)
                    {
                        // Example: totalMaxHP 80, LVL 2, awake, healthMult 1 and no bonuses gives
                        // 80 * 0.0625 = 5. With a hitPointBase of 48 the floor of 48 / 8 = 6 wins,
                        // so 6 * tiredCampMult is added. Asleep, the rate gives 10.
                        allCharacterStats[c].hitPointsRemainder += Mathf.Clamp(allCharacterStats[c].totalMaxHP * ((0.125f / allCharacterStats[c].LVL + 0.125f / allCharacterStats[c].LVL * sleepBonus) * healthMult) + firstAidBonus * 0.1f + survivalBonus * 0.01f, (allCharacterStats[c].hitPointBase / 8), 999999f) * tiredCampMult;

                        //party following
                        if (SceneController.sceneController.inCombat == false)
                        {
                            // Slot 0 is never reactivated here; PartyFollow also hides slot 0
                            // outside camp.
                            if (c != 0)
                            {
                                partyMembers[c].SetActive(true);
                            }

                            if (Tracker.ST.toggleLight.camping == false)
                            {
                                allCharacterControllers[c].followingPlayer = true;
                            }
                        }

                    }
                    else if (allCharacterStats[c].hitPoints <= 0)
                    {
                        // Downed members get a slower rate with no sleep bonus and no floor.
                        // Example: totalMaxHP 80 at LVL 2 gives 80 * 0.0125 = 1 point per call,
                        // plus any bonuses.
                        allCharacterStats[c].hitPointsRemainder += (allCharacterStats[c].totalMaxHP * (0.025f / allCharacterStats[c].LVL * healthMult) + firstAidBonus * 0.1f + survivalBonus * 0.01f) * tiredCampMult;


                        if (SceneController.sceneController.inCombat == false && Tracker.ST.toggleLight.camping == false)
                        {
                            // Downed members are hidden while the party is exploring outside
                            // combat.
                            partyMembers[c].SetActive(false);
                        }
                    }


                    // Only whole points are applied; a remainder below 1 waits for later calls.
                    if (allCharacterStats[c].hitPointsRemainder >= 1)
                    {

                        // A downed member gets one resuscitation attempt each time its remainder
                        // reaches a whole point and a first aider is set. The attempt is a
                        // FirstAid check against the member's level.
                        if (allCharacterStats[c].totalHitPoints == 0 && uiController.firstAider)
                        {
                            if (Tracker.ST.leveler.SkillCheck(uiController.firstAider, allCharacterStats[c].LVL, "FirstAid", allCharacterStats[c].LVL, false, true) == true)
                            {

                                print(uiController.firstAider.name + " resuscitated " + allCharacterControllers[c].name);
                                Tracker.ST.gameVariables.myVariables.statTracker.resuscitations++;

                                allCharacterCC[c].isDead = false;
                                allCharacterControllers[c].entityState.dead = false;
                                allCharacterControllers[c].mySpriteRenderer.sprite = allCharacterControllers[c].mySprites[0];
                                // The member comes back at exactly 1 HP and its remainder is
                                // cleared, so the steps below add at most modHealthRegen on this
                                // call.
                                allCharacterStats[c].hitPoints = 1;
                                allCharacterStats[c].totalHitPoints = 1;
                                allCharacterStats[c].hitPointsRemainder = 0;
                                uiController.ui_SlotImages[c].color = liveTint;
                            }
                        }

                        //Store as int
                        int healthPointsToAdd = Mathf.FloorToInt(allCharacterStats[c].hitPointsRemainder);

                        //Clamp between 0 and maxHP
                        healthPointsToAdd = Mathf.Clamp((int)allCharacterStats[c].hitPoints + healthPointsToAdd, 0, Mathf.RoundToInt(allCharacterStats[c].totalMaxHP * foodNeededMult));


                        // Subtract current hit points to get actual amount to add
                        healthPointsToAdd = healthPointsToAdd - (int)allCharacterStats[c].hitPoints;

                        // When current HP is already above the cap, for example with
                        // foodNeededMult 0, the difference would be negative; this keeps it at 0.
                        healthPointsToAdd = Mathf.Clamp(healthPointsToAdd, 0, 9999999);

                        // hpBefore holds the total HP, modifiers included, before this step.
                        float hpBefore = allCharacterStats[c].totalHitPoints;
                        // modHealthRegen is added on top of the whole points but is never
                        // subtracted from the remainder.
                        allCharacterStats[c].hitPoints = Mathf.Clamp(allCharacterStats[c].hitPoints + healthPointsToAdd + allCharacterStats[c].modHealthRegen, 0, allCharacterStats[c].totalMaxHP);
                        allCharacterStats[c].totalHitPoints = allCharacterStats[c].hitPoints + allCharacterStats[c].modHitPoints;
                        allCharacterStats[c].hitPointsRemainder -= healthPointsToAdd;

                        // Rest counts only if the total rose by more than the flat regen modifier.
                        // Otherwise the remainder is discarded so it cannot build up while HP is
                        // capped.
                        if (hpBefore < allCharacterStats[c].totalHitPoints - allCharacterStats[c].modHealthRegen)
                        {
                            addedRest = true;
                        }
                        else
                        {
                            allCharacterStats[c].hitPointsRemainder = 0;
                        }
                    }
                }


                if (allCharacterStats[c].manaPoints < allCharacterStats[c].totalMaxMP)
                {
                    // MP gains at least 1 plus the rate on every call. Example: totalMaxMP 40,
                    // awake, manaMult 1 gives 0.2; a magicPointBase of 24 sets a floor of 3, so
                    // with tiredCampMult 1 the remainder grows by 4 plus modManaRegen. Unlike HP,
                    // the mana regen modifier goes into the remainder.
                    allCharacterStats[c].manaPointsRemainder += 1 + Mathf.Clamp(allCharacterStats[c].totalMaxMP * ((0.005f + 0.0075f * sleepBonus) * manaMult) + firstAidBonus * 0.05f + (musicPlayerBonus + survivalBonus) * 0.01f, (allCharacterStats[c].magicPointBase / 8), 999999f) * tiredCampMult + allCharacterStats[c].modManaRegen;

                    if (allCharacterStats[c].manaPointsRemainder >= 1)
                    {
                        //Store as int
                        int manaPointsToAdd = Mathf.FloorToInt(allCharacterStats[c].manaPointsRemainder);
                        //Clamp between 0 and maxMP
                        manaPointsToAdd = Mathf.Clamp((int)allCharacterStats[c].manaPoints + manaPointsToAdd, 0, Mathf.RoundToInt(allCharacterStats[c].totalMaxMP * foodNeededMult));
                        // Subtract current mana points to get actual amount to add
                        manaPointsToAdd = manaPointsToAdd - (int)allCharacterStats[c].manaPoints;
                        manaPointsToAdd = Mathf.Clamp(manaPointsToAdd, 0, 9999999);

                        // Despite its name, this hpBefore holds totalManaPoints before the step.
                        float hpBefore = allCharacterStats[c].totalManaPoints;
                        allCharacterStats[c].manaPoints = Mathf.Clamp(allCharacterStats[c].manaPoints + manaPointsToAdd, 0, allCharacterStats[c].totalMaxMP);
                        allCharacterStats[c].totalManaPoints = allCharacterStats[c].manaPoints + allCharacterStats[c].modManaPoints;
                        allCharacterStats[c].manaPointsRemainder -= manaPointsToAdd;

                        // Same rule as for HP: no real gain beyond modManaRegen means the
                        // remainder is dropped.
                        if (hpBefore < allCharacterStats[c].totalManaPoints - allCharacterStats[c].modManaRegen)
                        {
                            addedRest = true;
                        }
                        else
                        {
                            allCharacterStats[c].manaPointsRemainder = 0;
                        }
                    }
                }
            }
        }

        if (addedRest == true)
        {
            // Tiredness drops by 0.01 once per call, however many members gained.
            Tracker.ST.gameVariables.myVariables.tiredness -= 0.01f;
        }

        uiController.UpdateStatSlider();

        // Effect durations are cycled once per regeneration step, after all members are updated.
        CycleDownEffects();
    }

    /// <summary>
    /// Rebuilds all four party totals. Each member's current HP and MP is clamped to 0 and its
    /// maximum, so overheal counts as full and negative values count as 0.
    /// </summary>
    public void AssessMaxDrainStats()
    {

        //calculating total health + magic
        totalPartyMaxHealth = 0.0f;
        totalPartyHealth = 0.0f;
        totalPartyMaxMagic = 0.0f;
        totalPartyMagic = 0.0f;
        for (int i = 0; i < allCharacterStats.Count; i++)
        {
            totalPartyMaxHealth += allCharacterStats[i].totalMaxHP;
            totalPartyHealth += Mathf.Clamp(allCharacterStats[i].totalHitPoints, 0, allCharacterStats[i].totalMaxHP);
            totalPartyMaxMagic += allCharacterStats[i].totalMaxMP;
            totalPartyMagic += Mathf.Clamp(allCharacterStats[i].totalManaPoints, 0, allCharacterStats[i].totalMaxMP);
        }
    }

    /// <summary>
    /// Refreshes only the current totals, from base hitPoints and manaPoints with no clamping. The
    /// max totals keep whatever AssessMaxDrainStats last set.
    /// </summary>
    public void AssessDrainStats()
    {
        //calculating total health + magic
        totalPartyMagic = 0.0f;
        totalPartyHealth = 0.0f;
        for (int i = 0; i < allCharacterStats.Count; i++)
        {
            totalPartyHealth += allCharacterStats[i].hitPoints;
            totalPartyMagic += allCharacterStats[i].manaPoints;
        }
    }

    /// <summary>
    /// Returns the sum of member levels, not an average. With includeDead false, members whose
    /// allCharacterCC entry is dead are left out. The loop runs over partyMembers.Count and indexes
    /// the parallel stat lists with the same index.
    /// </summary>
    public int AssessPartyCombatLevel(bool includeDead)
    {
        List<EntityStats> partyList = new List<EntityStats>();

        for (int i = 0; i < partyMembers.Count; i++)
        {
            if (!includeDead)
            {
                if (allCharacterCC[i].isDead == false)
                {
                    partyList.Add(allCharacterStats[i]);
                }
            }
            else
            {
                partyList.Add(allCharacterStats[i]);
            }
        }

        float levelHolder = 0;

        for (int i = 0; i < partyList.Count; i++)
        {
            levelHolder += partyList[i].LVL;
        }

        // The cast truncates any fractional LVL in the sum.
        return (int)levelHolder;
    }

    /// <summary>
    /// Returns the rounded mean level of the chosen members. Example: levels 3, 4 and 4 give 11 / 3
    /// = 3.67, which rounds to 4.
    /// </summary>
    public int AssessPartyLevel(bool includeDead)
    {

        List<EntityStats> partyList = new List<EntityStats>();

        for (int i = 0; i < partyMembers.Count; i++)
        {
            if (!includeDead)
            {
                if (allCharacterCC[i].isDead == false)
                {
                    partyList.Add(allCharacterStats[i]);
                }
            }
            else
            {
                partyList.Add(allCharacterStats[i]);
            }
        }

        float levelHolder = 0;

        for (int i = 0; i < partyList.Count; i++)
        {
            levelHolder += partyList[i].LVL;
        }

        levelHolder = Mathf.RoundToInt(levelHolder / partyList.Count);

        return (int)levelHolder;
    }

    /// <summary>
    /// Sums LVL over every slot in allCharacterStats, downed members included, truncated to an int.
    /// </summary>
    public int AssessPartyLevelTotal()
    {
        float levelHolder = 0;

        for (int i = 0; i < allCharacterStats.Count; i++)
        {
            levelHolder += allCharacterStats[i].LVL;
        }

        return (int)levelHolder;
    }

    /// <summary>
    /// Recruits the hero named memberToAdd from _heroBaseCollection. popUp shows a joined alert,
    /// subName replaces the logged name, and renameOnJoin opens the name input instead of the
    /// alert.
    /// </summary>
    public void AddNewMemberToParty(string memberToAdd, bool popUp = false, string subName = "", bool renameOnJoin = false)
    {
        print("Adding new member to party");

        HeroBase thisBase = database._heroBaseCollection[Parser.GetHeroNum(database._heroBaseCollection, memberToAdd)];

        // The enhanced stats are read before GeneratePlayer and written back after it, so the new
        // EntityStats keeps the base's values whatever GeneratePlayer sets.
        float stMod = thisBase.enhancedSTR;
        float aMod = thisBase.enhancedAGI;
        float spMod = thisBase.enhancedSPI;
        float mnMod = thisBase.enhancedMND;
        float rsMod = thisBase.enhancedRES;
        float sdMod = thisBase.enhancedSPD;
        // The party's average level before the recruit joins (GeneratePlayer adds it at level 1).
        int partyLevel = AssessPartyLevel(true);

        // The base goes into _heroBase before GeneratePlayer runs, so lookups by name in
        // _heroBase, as in SetHeroName, can find it.
        database._heroBase.Add(thisBase);

        EntityStats thisEntityStats = GeneratePlayer(thisBase);

        thisEntityStats.enhancedSTR = stMod;
        thisEntityStats.enhancedAGI = aMod;
        thisEntityStats.enhancedSPI = spMod;
        thisEntityStats.enhancedMND = mnMod;
        thisEntityStats.enhancedRES = rsMod;
        thisEntityStats.enhancedSPD = sdMod;

        // preLevel keeps the starting level from before any raise; LevelCharacter receives it
        // below.
        int preLevel = thisEntityStats.startingLVL;

        // Only a first-time joiner is raised to the party average. Example: an average of 6 and a
        // starting level of 2 makes the starting level 6.
        if (thisBase.hasJoined == false && partyLevel > thisEntityStats.startingLVL)
        {
            thisEntityStats.startingLVL = partyLevel;
        }

        // The sliders are rebuilt so the new member gets its own.
        uiController.statSliders.Clear();
        uiController.CreateStatSliders();

        if (popUp == true)
        {

            // subName changes only the name logged below; the alert uses thisBase.renamedName.
            if (subName != "") //for merchants
            {
                memberToAdd = subName;
            }
            else
            {
                subName = database._heroBaseCollection[Parser.GetHeroNum(database._heroBaseCollection, memberToAdd)].renamedName;
            }

            // With renameOnJoin, no joined alert is opened here; the name input is opened instead.
            if (renameOnJoin == false)
            {
                // Open recruitment Popup
                print("Opening Alert from PartyController");
                uiController.alertScroll.GetComponent<AlertController>().OpenAlert(thisBase.renamedName + " has joined the party!", 0.0f, false, thisBase.renamedName, true, true, false, null, true);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[6], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }

        print("Successfully added " + memberToAdd);
        if (renameOnJoin == true)
        {
            // The recruit is taken to be the last entry in partyMembers.
            SetHeroName(partyMembers.Count - 1);
        }

        thisBase.canJoinParty = true;
        thisBase.waiting = false;
        thisBase.atKiosk = false;
        thisBase.hasJoined = true;

        database.RegisterHero(thisBase, thisEntityStats);

        // isKnown is read before the name is recorded, so it still means "first meeting" at the
        // skill-point grant below.
        bool isKnown = database._knownCharacters.Contains(thisBase.originalName);

        if (isKnown == false)
        {
            database._knownCharacters.Add(thisBase.originalName);
        }

        // If the starting level was raised above the current level, the character is levelled up
        // from preLevel.
        if (thisEntityStats.LVL < thisEntityStats.startingLVL)
        {
            thisEntityStats.LevelCharacter(preLevel);
        }

        if (isKnown == false)
        {
            // On a first meeting the recruit gets 10 * lvl skill points for each lvl from 0 to LVL
            // - 1. Example: LVL 4 gives 0 + 10 + 20 + 30 = 60.
            for (int lvl = 0; lvl < thisEntityStats.LVL; lvl++)
            {
                thisEntityStats.skillPoints += (lvl * 10);
            }
        }

        thisEntityStats.entityController.combatController.featController.RunTraits("oneTime", "SendMessage");
        thisEntityStats.entityController.combatController.featController.RunTraits("onItemChange", "SendMessage");
        thisEntityStats.entityController.combatController.featController.RunTraits("moonRiseFall", "SendMessage");

        thisEntityStats.entityController.entityShadows.fakeRimLighting.instant = true;

        // Each skill's level is set, and then the party skill entry at the same index is updated.
        for (int i = 0; i < thisEntityStats.skillsHolder.mySkills.Count; i++)
        {
            Tracker.ST.leveler.SetSkillLvl(thisEntityStats, thisEntityStats.gameObject, thisEntityStats.skillsHolder.mySkills[i]);
            Tracker.ST.leveler.UpdatePartySkills(thisEntityStats, thisEntityStats.skillsHolder.mySkills[i], i);
        }

        // Experience starts at 1 instead of 0, and the EntityStats copy is given the same value.
        if (thisBase.experiencePoints == 0)
        {
            thisBase.experiencePoints = 1;
            thisEntityStats.experiencePoints = thisBase.experiencePoints;
        }

        SetEmptyWeapon(thisEntityStats);

        Tracker.ST.uiController.TriggerLvlTabs();

        SingleFollow(thisEntityStats.gameObject);

        Tracker.ST.uiController.ResolveMissingOrExtra(thisEntityStats);

        // The flag is cleared so that the afterStatCalc traits run next.
        thisEntityStats.entityController.combatController.featController.runningNonCalcTrait = false;
        thisEntityStats.entityController.combatController.featController.RunTraits("afterStatCalc", "SendMessage");

        SetVisibleCharButtons();

        // One follower object is created for each worn item.
        for (int i = 0; i < thisEntityStats.myWornEquipment.Count; i++)
        {
            Tracker.ST.uiController.CreateItemFollower(thisEntityStats.entityController, thisEntityStats.myWornEquipment[i]);
        }

        // Start is called directly so the swapped textures apply to the new member at once.
        thisEntityStats.GetComponent<SwappedTextures>().Start();
    }

    /// <summary>
    /// Looks up the object's name among the originalName values in _heroBaseCollection. If it is
    /// there, the hero's EntityStats is pointed at that base and any new initial items are added.
    /// If not, a new HeroBase is filled from the object's stats and initial items.
    /// </summary>
    public void AddHeroToDatabase(GameObject characterToAdd)
    {

        for (int i = 0; i < database._heroBaseCollection.Count; i++)
        {
            if (database._heroBaseCollection[i].originalName == characterToAdd.name)
            {
                EntityStats thisCharStats = characterToAdd.GetComponent<EntityStats>(); //needed to add this because heroBase was pointing at old heroBase that needed to be restored
                thisCharStats.heroBase = database._heroBaseCollection[i];
                CheckForNewItems(thisCharStats);
                return;
            }
        }

        GameObject charToSet = characterToAdd;

        HeroBase thisBase = new HeroBase();

        database._heroBaseCollection.Add(thisBase);

        // thisNum is the index of the base just appended; every write below goes to that base.
        int thisNum = database._heroBaseCollection.Count - 1;

        EntityStats entityStats = charToSet.GetComponent<EntityStats>();
        entityStats.heroBase = thisBase;

        database._heroBaseCollection[thisNum].originalName = charToSet.name;
        database._heroBaseCollection[thisNum].renamedName = database._heroBaseCollection[thisNum].originalName;
        // The stat casts truncate fractional values.
        database._heroBaseCollection[thisNum].LVL = (int)entityStats.LVL;
        database._heroBaseCollection[thisNum].STR = (int)entityStats.STR;
        database._heroBaseCollection[thisNum].AGI = (int)entityStats.AGI;
        database._heroBaseCollection[thisNum].SPI = (int)entityStats.SPI;
        database._heroBaseCollection[thisNum].MND = (int)entityStats.MND;
        database._heroBaseCollection[thisNum].RES = (int)entityStats.RES;
        database._heroBaseCollection[thisNum].SPD = (int)entityStats.SPD;
        database._heroBaseCollection[thisNum].iconSize = (int)entityStats.iconSize;

        SetInitialHealthAndMana(entityStats);

        database._heroBaseCollection[thisNum].unmetKeywords = entityStats.entityController.unmetKeywords;

        for (int i = 0; i < entityStats.initialItems.Count; i++)
        {
            // Each entry reads "type/prefab/material/list" with an optional fifth stack count. The
            // first four parts must be present.
            string[] splitItem = entityStats.initialItems[i].Split('/');
            // A copy of the prefab gives the hero an item of its own; the prefab's item is shared.
            GameObject itemCopy = Instantiate(Resources.Load("Prefabs/Items/" + splitItem[0] + "/" + splitItem[1]) as GameObject);
            itemCopy.SetActive(false);
            ItemBase newItemBase = itemCopy.GetComponent<ItemHolder>().itemBase;
            // The copy is destroyed, but its ItemBase reference is kept and stored below.
            Destroy(itemCopy);

            // "Default" keeps the prefab's own material.
            if (splitItem[2] != "Default")
            {
                newItemBase.SetMaterialType(splitItem[2]);
            }

            if (splitItem.Length > 4)
            {
                // The count must be a whole number, or int.Parse throws.
                newItemBase.numberInStack = int.Parse(splitItem[4]);
            }

            // "Standard" and "Carried" choose the list. Any other value adds the item to neither
            // list, but it is still recorded in itemsMadeSoFar.
            if (splitItem[3] == "Standard")
            {
                database._heroBaseCollection[thisNum].myStandardItems.Add(newItemBase);
                newItemBase.prefabName = splitItem[1];
            }
            else if (splitItem[3] == "Carried")
            {
                database._heroBaseCollection[thisNum].myCarriedItems.Add(newItemBase);
                newItemBase.prefabName = splitItem[1];
            }

            // itemsMadeSoFar is what CheckForNewItems uses to avoid making an item twice.
            database._heroBaseCollection[thisNum].itemsMadeSoFar.Add(newItemBase.prefabName);

        }

        // A renamed name that contains "-1" is replaced by the object's display name.
        if (database._heroBaseCollection[thisNum].renamedName.Contains("-1"))
        {
            database._heroBaseCollection[thisNum].renamedName = entityStats.displayName;
        }
    }

    /// <summary>
    /// Adds to the hero's carried items every initial item whose prefab name is not yet in
    /// itemsMadeSoFar, and then records that name. The list part of the entry string is ignored
    /// here, so every new item is carried.
    /// </summary>
    public void CheckForNewItems(EntityStats entityStats)
    {
        List<ItemBase> itemsToGenerate = new List<ItemBase>();

        for (int j = 0; j < entityStats.initialItems.Count; j++)
        {
            print(entityStats.initialItems[j]);
        }

        for (int i = 0; i < entityStats.initialItems.Count; i++)
        {

            string[] splitItem = entityStats.initialItems[i].Split('/');
            // A copy of the prefab gives the hero an item of its own; the prefab's item is shared.
            GameObject itemCopy = Instantiate(Resources.Load("Prefabs/Items/" + splitItem[0] + "/" + splitItem[1]) as GameObject);
            itemCopy.SetActive(false);
            ItemBase newItemBase = itemCopy.GetComponent<ItemHolder>().itemBase;
            Destroy(itemCopy);

            // The check uses the prefabName stored on the prefab's ItemBase.
            if (!entityStats.heroBase.itemsMadeSoFar.Contains(newItemBase.prefabName))
            {
                if (splitItem[2] != "Default")
                {
                    newItemBase.SetMaterialType(splitItem[2]);
                }

                if (splitItem.Length > 4)
                {
                    newItemBase.numberInStack = int.Parse(splitItem[4]);
                }

                itemsToGenerate.Add(newItemBase);

                entityStats.heroBase.myCarriedItems.Add(newItemBase);
                entityStats.heroBase.itemsMadeSoFar.Add(newItemBase.prefabName);
            }
        }
    }

    /// <summary>
    /// Creates the collection if it is null, then adds every partyCollection object whose name
    /// Parser.IsHeroInParty does not find in it.
    /// </summary>
    public void AddAllHeroesToDatabase()
    {

        if (database._heroBaseCollection == null)
        {
            database._heroBaseCollection = new List<HeroBase>();
        }

        for (int i = 0; i < partyCollection.Count; i++)
        {
            if (Parser.IsHeroInParty(database._heroBaseCollection, partyCollection[i].name) == false)
            {
                AddHeroToDatabase((partyCollection[i]) as GameObject);
            }
        }
    }
    /// <summary>
    /// Creates a disabled item object under the carried holder for each ItemBase. It is loaded from
    /// Prefabs/Items/type/prefabName and named after the prefab, and each prefab name is recorded
    /// once in itemsMadeSoFar.
    /// </summary>
    public void GenerateTownsfolkItems(EntityStats entityStats, List<ItemBase> itemsToGenerate)
    {

        for (int i = 0; i < itemsToGenerate.Count; i++)
        {

            GameObject inst = Instantiate(Resources.Load("Prefabs/Items/" + itemsToGenerate[i].m_ItemType.ToString() + "/" + itemsToGenerate[i].prefabName) as GameObject);
            inst.name = itemsToGenerate[i].prefabName;

            // The passed ItemBase replaces the prefab's own, so the new object shares that
            // instance.
            ItemBase thisItemBase = inst.GetComponent<ItemHolder>().itemBase = itemsToGenerate[i];
            inst.transform.SetParent(entityStats.myCarriedHolder);
            inst.SetActive(false);

            if (!entityStats.heroBase.itemsMadeSoFar.Contains(thisItemBase.prefabName))
            {
                entityStats.heroBase.itemsMadeSoFar.Add(itemsToGenerate[i].prefabName);
            }
        }
    }

    /// <summary>
    /// Opens the name input for the party member in slot heroNum and passes that hero's index in
    /// _heroBase.
    /// </summary>
    public void SetHeroName(int heroNum)
    {
        int thisHeroInt = Parser.GetHeroNum(database._heroBase, partyMembers[heroNum].name);

        Tracker.ST.uiController.inputScroll.GetComponent<InputController>().OpenInput("Please enter a name:", true, partyMembers[heroNum], "character", thisHeroInt, true);
    }

    /// <summary>
    /// Looks for heroName in partyMembers first, then among the hero container's children. The
    /// index passed on is the party slot in the first case and the child index in the second. Only
    /// the first match is used.
    /// </summary>
    public void SetGlobalHeroName(string heroName)
    {
        print("Trying to rename: " + heroName);
        for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
        {
            if (Tracker.ST.partyController.partyMembers[i].name == heroName)
            {
                print("Found Match");
                Tracker.ST.uiController.bookController.CloseBook();
                Tracker.ST.uiController.inputScroll.GetComponent<InputController>().SpecialRenameInput("Please enter a name:", true, Tracker.ST.partyController.partyMembers[i], "character", i, false);

                return;
            }
        }

        for (int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; i++)
        {
            if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).name == heroName)
            {
                print("Found Match in larger database");
                Tracker.ST.uiController.bookController.CloseBook();
                Tracker.ST.uiController.inputScroll.GetComponent<InputController>().SpecialRenameInput("Please enter a name:", true, SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).gameObject, "character", i, false);

                return;
            }
        }
    }

    public void ApplyInputName()
    {

        // The entered text is uppercased in its first character only.
        char[] charInputEntry = Tracker.ST.uiController.inputController.inputEntry.ToCharArray();

        charInputEntry[0] = char.ToUpper(charInputEntry[0]); //when renaming an npc (for the first time), makes it so you can use a lowercase letter to start a name and have it become uppercase


        if (Tracker.ST.uiController.inputController.nameCharacter == true)
        {

            // characterInt is read as an index into _heroBase when the original name is in the
            // party, and into _heroBaseCollection otherwise.
            if (Parser.IsHeroInParty(Tracker.ST.database._heroBase, Tracker.ST.uiController.inputController.originalName))
            {
                Tracker.ST.database._heroBase[Tracker.ST.uiController.inputController.characterInt].renamedName = new string(charInputEntry);
            }
            else
            {
                Tracker.ST.database._heroBaseCollection[Tracker.ST.uiController.inputController.characterInt].renamedName = new string(charInputEntry);
            }
        }

        Tracker.ST.uiController.inputController.inputOpen = false;
        Tracker.ST.uiController.inputController.nameCharacter = false;
        print("Timescale to 1 after apply input");
        // Time is set back to normal speed once the input is done.
        Time.timeScale = 1;

        // This is the joined alert skipped by AddNewMemberToParty when the hero is renamed on
        // joining; it shows the new name.
        if (Tracker.ST.uiController.inputController.displayAlertMessage == true)
        {
            print("SAYING SOMEONE JOINED");
            Tracker.ST.uiController.alertController.clickWaitTime = 1; //prevents buggy alert boxes from popping up
            print("Opening Alert from InputController");
            Tracker.ST.uiController.alertController.OpenAlert(new string(charInputEntry) + " has joined the party!", 0.0f, false, new string(charInputEntry), true, true, false, null, true);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[6], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        }

        // AssignTrueNames runs after the rename so that the new name is used.
        Tracker.ST.partyController.AssignTrueNames();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[7], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Adds each named skill from a fresh copy of the default skills holder to the member's holder.
    /// Humanoid-only skills get level 0 on animals, and skills in lockedSkills are marked as not
    /// owned.
    /// </summary>
    public void AddSkillsToHero(int characterIndex, List<string> listOfSkillsToAdd)
    {
        print("Adding Skills to hero:" + Tracker.ST.partyController.partyMembers[characterIndex].name);
        int skillsAdded = 0;
        SkillsHolder realCharStatsSkills = allCharacterStats[characterIndex].mySkillsHolder.GetComponent<SkillsHolder>();
        SkillsHolder defaultSkillsHolder = Instantiate(database.defaultSkillsHolder, Vector3.zero, Quaternion.identity);

        foreach (string thisskill in listOfSkillsToAdd)
        {
            realCharStatsSkills.mySkills.Add(defaultSkillsHolder.mySkills[Parser.GetSkillNum(database.defaultSkillsHolder.mySkills, thisskill)]);
            realCharStatsSkills.mySkills[skillsAdded].doIHaveThisSkill = true;
            skillsAdded++;

            Destroy(defaultSkillsHolder.gameObject);

            if (allCharacterStats[characterIndex].isAnimal && realCharStatsSkills.mySkills[skillsAdded - 1].usableOnlyByHumanoids)
            {
                realCharStatsSkills.mySkills[skillsAdded - 1].skill_Lvl = 0;
            }

            if (allCharacterStats[characterIndex].lockedSkills.Contains(thisskill))
            {
                realCharStatsSkills.mySkills[skillsAdded - 1].doIHaveThisSkill = false;
            }
        }
    }

    /// <summary>
    /// Entries read "name" or "name/level". Each ability is taken from the instantiated default
    /// holder and marked as owned, and a level, when given, must be a whole number.
    /// </summary>
    public void AddAbilitiesToHero(int characterIndex, List<string> listOfAbilitiesToAdd)
    {
        int skillsAdded = 0;
        SkillsHolder realCharStatsSkills = allCharacterStats[characterIndex].mySkillsHolder.GetComponent<SkillsHolder>();
        SkillsHolder defaultSkillsHolder = Instantiate(database.defaultSkillsHolder, Vector3.zero, Quaternion.identity);

        foreach (string thisAbility in listOfAbilitiesToAdd)
        {
            string[] thisSplitString = thisAbility.Split('/');

            realCharStatsSkills.myAbilities.Add(defaultSkillsHolder.myAbilities[Parser.GetAbilityNum(database.defaultSkillsHolder.myAbilities, thisSplitString[0])]);
            realCharStatsSkills.myAbilities[realCharStatsSkills.myAbilities.Count - 1].doIHaveThisSkill = true;
            if (thisSplitString.Length > 1)
            {
                realCharStatsSkills.myAbilities[realCharStatsSkills.myAbilities.Count - 1].skill_Lvl = int.Parse(thisSplitString[1]);
            }

            skillsAdded++;

            Destroy(defaultSkillsHolder.gameObject);
        }
    }

    /// <summary>
    /// Traits come from the database's default holder itself and are added only if no trait with
    /// the same actualName is present. AssignTraits runs once, after the whole list.
    /// </summary>
    public void AddTraitsToHero(int characterIndex, List<string> listOfTraitsToAdd)
    {
        int skillsAdded = 0;
        SkillsHolder realCharStatsSkills = allCharacterStats[characterIndex].mySkillsHolder.GetComponent<SkillsHolder>();
        SkillsHolder defaultSkillsHolder = Instantiate(database.defaultSkillsHolder, Vector3.zero, Quaternion.identity);

        foreach (string thisTrait in listOfTraitsToAdd)
        {
            TraitBase thisSplitString = Parser.GetTraitBase(database.defaultSkillsHolder.myTraits, thisTrait);
            bool alreadyHas = false;
            for (int a = 0; a < realCharStatsSkills.myTraits.Count; a++)
            {
                if (realCharStatsSkills.myTraits[a].actualName == thisSplitString.actualName)
                {
                    alreadyHas = true;
                }
            }
            if (alreadyHas == false)
            {
                realCharStatsSkills.myTraits.Add(thisSplitString);
            }

            skillsAdded++;
            Destroy(defaultSkillsHolder.gameObject);
        }

        allCharacterStats[characterIndex].AssignTraits();
    }
    /// <summary>
    /// Entries read "name" or "name/level", and spells the hero already has are skipped.
    /// fullKnowledge marks a spell as learned at 100 percent. Returns true if at least one spell
    /// was added.
    /// </summary>
    public bool AddSpellsToHero(int characterIndex, List<string> listOfSpellsToAdd, bool fullKnowledge)
    {
        bool spellsAdded = false;
        int skillsAdded = 0;
        SkillsHolder realCharStatsSkills = allCharacterStats[characterIndex].skillsHolder;
        SkillsHolder defaultSkillsHolder = Instantiate(database.defaultSkillsHolder, Vector3.zero, Quaternion.identity);

        foreach (string thisSpell in listOfSpellsToAdd)
        {
            string[] splitSpell = thisSpell.Split('/');

            if (Parser.FindSpell(realCharStatsSkills.mySpells, splitSpell[0]) == false)
            {
                realCharStatsSkills.mySpells.Add(defaultSkillsHolder.mySpells[Parser.GetSpellNum(database.defaultSkillsHolder.mySpells, splitSpell[0])]);
                realCharStatsSkills.mySpells[realCharStatsSkills.mySpells.Count - 1].doIHaveThisSkill = true;

                if (fullKnowledge == true)
                {
                    realCharStatsSkills.mySpells[realCharStatsSkills.mySpells.Count - 1].isLearned = true;
                    realCharStatsSkills.mySpells[realCharStatsSkills.mySpells.Count - 1].percentLearned = 1f;
                }

                if (splitSpell.Length > 1)
                {
                    realCharStatsSkills.mySpells[realCharStatsSkills.mySpells.Count - 1].skill_Lvl = int.Parse(splitSpell[1]);
                }

                skillsAdded++;
                spellsAdded = true;
            }
        }

        // The temporary copy of the default holder is destroyed once, after the loop.
        Destroy(defaultSkillsHolder.gameObject);

        return spellsAdded;
    }

    /// <summary>
    /// Reads myStartingSkillValues alongside mySkills by index; each entry's part after "_" is
    /// progress to add. The level is floor(0.5 * sqrt(progress)) plus 1. Example: progress 36 gives
    /// 3 + 1 = 4, or 3 for a humanoid-only skill on an animal.
    /// </summary>
    public void AddStartingSkills(string newPartyMember)
    {
        print("Ading Starting Skills");
        EntityStats thisStats = Parser.GetHeroGameObject(partyMembers, newPartyMember).GetComponent<EntityStats>();

        for (int i = 0; i < thisStats.skillsHolder.mySkills.Count; i++)
        {
            string[] splitProgress = thisStats.myStartingSkillValues[i].Split('_');

            thisStats.skillsHolder.mySkills[i].skill_Progress += int.Parse(splitProgress[1]);

            int preLvl = 1;

            if (thisStats.isAnimal)
            {
                if (thisStats.skillsHolder.mySkills[i].usableOnlyByHumanoids == true)
                {
                    preLvl = 0;
                }
            }

            thisStats.skillsHolder.mySkills[i].skill_Lvl = (int)(Mathf.Floor(0.5f * Mathf.Sqrt(thisStats.skillsHolder.mySkills[i].skill_Progress)) + preLvl);
        }
    }

    /// <summary>
    /// Makes party members follow the player. Slot 0 is hidden outside camp unless the game was
    /// saved in camp. Others are shown, moved onto the player when more than 1.89 units away, and
    /// reset to standing still.
    /// </summary>
    public void PartyFollow()
    {

        if (partyMembers.Count == 0)
        {
            return;
        }
        int partyInt = 0;


        if (Tracker.ST.toggleLight.camping == false && Tracker.ST.gameVariables.myVariables.savedInCamp == false)
        {
            partyMembers[0].SetActive(false);
            partyInt = 1;
        }
        for (int i = partyInt; i < partyMembers.Count; i++)
        {
            // The follow list is cleared on every pass, so it ends holding only the player's
            // position.
            Tracker.ST.playerController.followList.Clear();

            Tracker.ST.playerController.followList.Add(Tracker.ST.player.transform.position);

            partyMembers[i].SetActive(true);

            if (Vector2.Distance(partyMembers[i].transform.position, Tracker.ST.player.transform.position) > 1.89f)
            {
                partyMembers[i].transform.position = Tracker.ST.player.transform.position;
            }

            allCharacterControllers[i].movementList.Clear();
            allCharacterControllers[i].anim.SetFloat(Tracker.ST.gameVariables.moveX, 0);
            allCharacterControllers[i].currentlyMoving = false;
            allCharacterControllers[i].pos = partyMembers[i].transform.position;
            allCharacterControllers[i].enabled = true;
            allCharacterControllers[i].followingPlayer = true;

            // Dead members are hidden again when not camping, after their state has been reset.
            if (Tracker.ST.toggleLight.camping == false && allCharacterCC[i].isDead == true)
            {
                partyMembers[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clears following for every slot and leaves objects and positions as they are.
    /// </summary>
    public void PartyStop()
    {

        for (int i = 0; i < partyMembers.Count; i++)
        {
            allCharacterControllers[i].followingPlayer = false;
        }

    }

    /// <summary>
    /// Activates the given member and places it on the player, or on the hero container child with
    /// the same name if one exists. Its movement target is set to the player's position and
    /// following is turned on.
    /// </summary>
    public void SingleFollow(GameObject thisChar)
    {
        int thisNum = partyMembers.IndexOf(thisChar);

        partyMembers[thisNum].SetActive(true);

        partyMembers[thisNum].transform.position = Tracker.ST.player.transform.position;

        for (int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; i++)
        {
            if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).name == thisChar.name)
            {
                partyMembers[thisNum].transform.position = SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).transform.position;
            }
        }

        allCharacterControllers[thisNum].movementList.Clear();
        allCharacterControllers[thisNum].pos = Tracker.ST.player.transform.position;
        allCharacterControllers[thisNum].enabled = true;
        allCharacterControllers[thisNum].followingPlayer = true;
    }
}
