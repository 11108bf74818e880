using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class CombatCycler : MonoBehaviour
{
    #region Disable Player & Set Camera

    void DisablePlayer()
    {
        thePlayer = Tracker.ST.player;
        thePlayer.transform.position = new Vector3(0f, 0f, -1f);
        thePlayer.SetActive(false);
        
        theCamera = Tracker.ST.cameraController.thisCamera;
        theCamera.transform.position = new Vector3(0f, 0.125f, -25f);
        Tracker.ST.cameraController.inCombat = true;
        // The light is re-centred in x and y but keeps its own z depth.
        Tracker.ST.shadowingLightObj.transform.localPosition = new Vector3(0, 0, Tracker.ST.shadowingLightObj.transform.localPosition.z);
    }
    
    #endregion
    
    #region Hero & Monster Generation

    void GeneratePartyAssets()
    {
        print("Generating Party Assets");
        
        // The first character controller is taken to be the player, and its sprite is turned back
        // on after the explorer is hidden.
        Tracker.ST.partyController.allCharacterControllers[0].mySpriteRenderer.enabled = true; //activate player sprite!    
        
        for(int i = 0; i < partyController.partyMembers.Count; i++)
        {
            GameObject newPartyMember = partyController.partyMembers[i];
            CombatController nPMCC = newPartyMember.GetComponent<CombatController>();
            EntityStats nPM_ES = nPMCC.entityStats;
            
            if (nPM_ES.hitPoints <= 0 
                || nPM_ES.entityController.anim.GetBool(Tracker.ST.gameVariables.petrified) 
                || nPM_ES.entityController.entityState.petrified)
            {
                // Dead or petrified members skip every setup step and go into no combat list, so
                // they get no initiative and no turn.
                heoroesStartedDead.Add(newPartyMember);
                continue;
            }
            else
            {
                heroesAtStart += 1;
                
                // Activate & Enable Party Member
                newPartyMember.SetActive(true);
                nPMCC.enabled = true;
                
                nPMCC.fled = false;
                nPMCC.hasMoved = false;
                nPMCC.positionIteration = 0;
                
                EntityController nPM_EC = nPMCC.entityController;
                
                #region Get Entity Ready for Combat (Reindex Formatting etc.)

                nPM_EC.anim.SetBool(Tracker.ST.gameVariables.playingMusic, false);
                nPM_EC.anim.SetBool(Tracker.ST.gameVariables.sleeping, false);

                nPM_EC.entityState.sleeping = false;

                nPM_EC.entityShadows.fakeRimLighting.transform.parent.gameObject.SetActive(true);
                // Start is run again by hand before the controller is turned off just below.
                nPM_EC.Start(); //fix time gain
                
                nPM_EC.enabled = false;
                nPM_EC.inCombat = true;
                // Any action alert left from exploring is removed so it is not shown during
                // combat.
                if (nPM_EC.actionAlert) Destroy(nPM_EC.actionAlert);

                // Only activate weapon/shield if it ISN'T blank
                if (nPM_ES._ItemWeapon.name != "blank_item")
                {
                    nPM_ES._ItemWeapon.SetActive(true);
                }

                #endregion

                #region Position Party Member

                nPMCC.featController.combatCycler = this;

                //determine position based on individual hero traits
                if (!Tracker.ST.gameVariables.ambushed)
                {
                    entityStartPosition = GatherFormationInfo(nPMCC);
                }
                else
                {
                    //ambushed party formation
                    if(Tracker.ST.partyController.campPlacement.Count > i)
                        entityStartPosition = Tracker.ST.partyController.campPlacement[i];
                    else
                        entityStartPosition = surroundingTiles[i];
                    
                    // The z is forced to -1 no matter which source tile was used, so ambushed
                    // heroes share the depth the player was parked at.
                    entityStartPosition[2] = -1;
                    nPMCC.combatStartPosition = entityStartPosition;
                    nPMCC.movementList.Clear();
                    nPMCC.movementList.Add(entityStartPosition);
                    preservedTiles.Add(entityStartPosition);
                }
                newPartyMember.transform.position = entityStartPosition;
                newPartyMember.transform.parent = transform;
                // Parenting to this object and then straight back to null leaves the member
                // unparented at the position just set.
                newPartyMember.transform.parent = null;

                #endregion
                
                nPM_EC.entityShadows.playerLight = combatTorchImage; //did this so if they become lichs then its the right one

                float m_initiative = nPM_ES.initiative;
                // The hero roll spreads 5 either side of the stat, and the formation bonus below
                // then shifts it by -3 to +3.
                nPM_ES.rolledInitiative = Random.Range(m_initiative - 5f, m_initiative + 5f);

                #region Formation Traits

                //give bonus for characters in the front and back
                for (int index = 0; index < Tracker.ST.gameVariables.myVariables.formationNames.Count; index++)
                {
                    if (Tracker.ST.gameVariables.myVariables.formationNames[index] != newPartyMember.name)
                        continue;

                    // Slot indices repeat in groups of four, so index mod 4 picks the row: 3 gives
                    // +3, 2 gives +1, 1 gives -1 and 0 gives -3. A name matching several slots
                    // gets each bonus.
                    switch (index)
                    {
                        case 3: //StartPositions 4, 8, & 12 are Front Positions
                        case 7:
                        case 11:
                            nPM_ES.rolledInitiative += 3f;
                            break;
                        case 2:
                        case 6:
                        case 10:
                            nPM_ES.rolledInitiative += 1f;
                            break;
                        case 1:
                        case 5:
                        case 9:
                            nPM_ES.rolledInitiative -= 1f;
                            break;
                        case 0:
                        case 4:
                        case 8: //StartPositions 1, 5, & 9 are Back Positions
                            nPM_ES.rolledInitiative -= 3f;
                            break;
                    }
                }
                #endregion
                
                allEntitiesList.Add(newPartyMember);
                allLivingEntitiesList.Add(newPartyMember);
                heroesList.Add(newPartyMember);

                //reapply the fake rim lighting after its destroyed from setting the collider off. then reaplly the weapon behind something.
                if (nPMCC.iveBeenActivatedAlready)
                {
                    nPM_EC.entityShadows.Awake();
                    nPMCC.ReEnable();
                    
                    WeaponController nPM_WC = nPMCC.myWeapon.GetComponent<WeaponController>();
                    if (nPM_WC.iveBeenActivatedBefore)
                    {
                        nPM_WC.weaponShadow.Awake();
                    }
                }
                
                print("Running Traits from Hero Setup for: " + newPartyMember.name);
                // Traits run after initiative and formation bonuses are set, so a one-time trait
                // that changes initiative is applied on top of them.
                nPMCC.featController.RunTraits("oneTime", "SendMessage");
                
                nPM_ES.myBuffer.name = ("entityBuffer_" + nPMCC.name); //to make the names easier to track in the inspector
                
                //to set the last special used to "no value" so stuff doesnt go weird.
                nPMCC.lastSpecialUsed.Clear();
                // The list is reset to hold one empty string, so code that reads the last entry
                // always finds something to read.
                nPMCC.lastSpecialUsed.Add("");

                #region Ambush one-time entry triggers

                //if ambush move everyone to a place on the map
                if (noNewMonsters)
                {
                    newPartyMember.transform.position = nPMCC.combatStartPosition;
                    nPMCC.pos = nPMCC.combatStartPosition;
                    
                    StartCoroutine(combatAbilities.ActivateOutlineFlash(0f, nPMCC, nPMCC.entityController.outlinerSpriteRenderer, new Color(0, 1, 1, 0.3f), 1, 1, 3f, true, false, 0f, 0f, 0f));
                }

                #endregion

                #region Hidden Frame Outliner
                
                //activate the hidden frame object
                if (!nPMCC.behindSomethingSR)
                {
                    GameObject behindSomethingFrame = combatAbilities.CreateHiddenOutliner(nPMCC, new Color(1, 1, 0, 1));
                    behindSomethingFrame.name = "hiddenFrame";
                    behindSomethingFrame.SetActive(false);
                    nPMCC.behindSomethingSR = behindSomethingFrame.GetComponent<SpriteRenderer>();
                }
                // The outliner is added to the list on every setup, even when it was made in an
                // earlier combat.
                hiddenOutliners.Add(nPMCC.behindSomethingSR);
                nPMCC.behindSomethingSR.gameObject.SetActive(false);
                
                #endregion

                #region Follower Parent Moves

                for (int p = 0; p < nPM_ES.entityController.followers.Count; p++)
                {
                    // Followers are moved by their parent transform, so each follower must have a
                    // parent.
                    nPM_ES.entityController.followers[p].transform.parent.position = newPartyMember.transform.position;
                }

                #endregion
            }
        }
    }

    void GenerateAlliedAssets()
    {
        // Spacing them out by adding 60 layers each monster
        int cellOrder = 60;
        foreach (string ally in generateMonsterRoster.allyRoster)
        {
            print("{}{}{}{}{}{} Generating Ally: " + ally + " {}{}{}{}{}{}");
            
            // The roster entry is the prefab path under Prefabs/Monsters; a missing prefab is
            // logged and skipped.
            GameObject newAlly = Resources.Load("Prefabs/Monsters/" + ally) as GameObject; //enemy won't be changed because it is reliant on level for starting position            
            if(newAlly == null)
            {
                print("{}{}{}{}{}{} Could not find ally: " + ally + " {}{}{}{}{}{}");
                continue;
            }
            entityStartPosition = newAlly.GetComponent<CombatController>().combatStartPosition;

            // The prefab's combatStartPosition is only the spawn point; formation placement below
            // moves the ally.
            GameObject newAllyInstantiated = Instantiate(newAlly, entityStartPosition, Quaternion.identity);
            
            // Add to the list!
            heroesList.Add(newAllyInstantiated);
            alliesList.Add(newAllyInstantiated);
            
            // Set Combat Controller
            CombatController newAllyCC = newAllyInstantiated.GetComponent<CombatController>();
            if (newAllyCC.featController.myPrefabName == "")
                newAllyCC.featController.myPrefabName = newAlly.name;
            
            newAllyCC.featController.combatCycler = this;

            //new Ally starting position code.
            entityStartPosition = GatherFormationInfo(newAllyCC);
            newAllyInstantiated.transform.position = entityStartPosition;
            newAllyCC.pos = entityStartPosition;
            
            print("Entry Position for Ally: " + entityStartPosition);
            
            // Keep them off the field!
            newAllyCC.combatStartPosition = new Vector3(-1, 0, -1);
            takenSpaces.Add(newAllyCC.combatStartPosition);
            
            newAllyCC.entityStats.AssignTraits(); //run logic that gives experience for level completion
            newAllyCC.entityStats.LevelExtra(); // This will call follower logic
            print("Started: " + newAllyCC.name + " at: " + newAllyInstantiated.transform.position);
            
            //verify its starting position logic
            print("Sending to: " + newAllyCC.name + " at: " + newAllyCC.combatStartPosition);
            
            // Entity Controller
            EntityController newAllyEC = newAllyCC.entityController;

            // Sleeping Fix
            if (newAllyEC.entityState.sleeping)
            {
                // A sleeping ally is placed at that off-field start position in place of its
                // formation spot.
                newAllyInstantiated.transform.position = newAllyCC.combatStartPosition;
                newAllyCC.pos = newAllyCC.combatStartPosition;
            }

            // Enable Controllers
            newAllyEC.enabled = true;
            newAllyCC.enabled = true;
            
            // Set Booleans
            newAllyCC.fled = false;
            newAllyCC.hasMoved = false;
            newAllyCC.positionIteration = 0;
            
            newAllyCC.fullAuto = true; //allies do not control their moves (or at least for now they do not)
            
            // Entity Stats
            EntityStats newAllyStats = newAllyCC.entityStats;
            
            // Set Name to Prefab Name
            newAllyInstantiated.name = ally;
            
            // Enable
            newAllyCC.enabled = true;
            
            //enableEntityController at a later time.
            newAllyEC.myCollider.enabled = false;  //so each entity doesn't sense the others
            
            float nA_initiative = newAllyStats.initiative;
            newAllyStats.rolledInitiative = Random.Range(nA_initiative - 5f, nA_initiative + 5f);

            #region Add to Tracking Lists

            allEntitiesList.Add(newAllyInstantiated);
            allLivingEntitiesList.Add(newAllyInstantiated);

            #endregion
            
            #region Sprite Layering / Ordering in the Scene

            // Set Layer
            newAllyEC.mySpriteRenderer.sortingOrder = cellOrder;
            cellOrder += 1; //each iteration adds 1 so pg2 fits under the first one.
            // The ally was added to allEntitiesList just above, so this check always passes and
            // every ally name gets the shared counter appended.
            if (allEntitiesList.Contains(newAllyInstantiated))
            {
                // numberIterator is shared with enemies, so every spawned name gets a distinct
                // number.
                newAllyInstantiated.name += numberIterator.ToString();
                numberIterator++;
            }
            
            #endregion
            
            #region Run Traits

            newAllyCC.featController.RunTraits("oneTime", "SendMessage");
            //run this one-time trait again to change the stats based on the level designer
            if (newAllyCC.featController.baseStatChange)
                newAllyCC.featController.baseStatChange.Initiate();
            
            newAllyCC.lastSpecialUsed.Clear();
            newAllyCC.lastSpecialUsed.Add("");

            #endregion

            #region SumblimeExperience Set-Up and Notification

            // Lore data is stored once per prefab name, so repeats of one creature add no second
            // entry.
            if (!loreBoostName.Contains(newAlly.name))
            {
                loreBoostName.Add(newAlly.name);
                loreBoostValue.Add(generateMonsterRoster.GetLoreBonus(newAlly.name, newAllyCC.featController.m_CreatureType.ToString(),
                    newAllyCC.featController.m_CreatureTypeSecondary.ToString(), newAllyCC.featController.m_BodyType.ToString()));
            }

            #endregion

            newAllyStats.myBuffer.name = ("entityBuffer_" + newAllyInstantiated.name); //to make the names easier to track in the inspector
            
            newAllyEC.CheckFlip(0, newAllyInstantiated.transform.position.x);
            
            #region Hidden Frame Outliner
            
            //activate the hidden frame object
            if (!newAllyCC.behindSomethingSR)
            {
                GameObject behindSomethingFrame = combatAbilities.CreateHiddenOutliner(newAllyCC, new Color(1, 1, 0, 1));
                behindSomethingFrame.name = "hiddenFrame";
                behindSomethingFrame.SetActive(false);
                newAllyCC.behindSomethingSR = behindSomethingFrame.GetComponent<SpriteRenderer>();
            }
            hiddenOutliners.Add(newAllyCC.behindSomethingSR);
            newAllyCC.behindSomethingSR.gameObject.SetActive(false);
            
            #endregion
        }

        // Quick slots are hidden when ally setup ends; enemy setup hides them again.
        quickSlots.SetActive(false);
        uiController.quickSlotStatus = false;
    }
    
    void GenerateEnemiesAssets()
    {
        //to space out the monsters on the field when destruction happens, it decreases the sortorder of nearby characters
        int cellOrder = 60;
        
        foreach (string monster in generateMonsterRoster.monsterRoster)
        {
            // A roster entry is split on '/': part 0 is the prefab name and part 2, when present,
            // sets brute.
            string[] earlyDet = monster.Split('/');
            GameObject newEnemy = Resources.Load("Prefabs/Monsters/" + earlyDet[0]) as GameObject; //enemy won't be changed because it is reliant on level for starting position            
            if(newEnemy == null)
            {
                print("{}{}{}{}{}{} Could not find monster: " + earlyDet[0] + " {}{}{}{}{}{}");
                continue;
            }
            entityStartPosition = newEnemy.GetComponent<CombatController>().combatStartPosition;

            GameObject newEnemyInstantiated = Instantiate(newEnemy, entityStartPosition, Quaternion.identity);
            CombatController newEnemyCC = newEnemyInstantiated.GetComponent<CombatController>();

            if (earlyDet.Length > 2)
            {
                // brute is 1 plus the parsed third part, so "Goblin/x/2" gives a brute of 3.
                newEnemyCC.brute = 1 + GF.FixParse(earlyDet[2]);
            }

            newEnemyCC.featController.combatCycler = this;
                        
            //activates extra xp receives from monsters killed that have a level to them and not just an ExtraXP Method 
            newEnemyCC.entityStats.AssignTraits();
            newEnemyCC.entityStats.LevelExtra(); // This will call follower logic

            #region Set Name & Position

            // The number is added so that copies of one prefab get distinct names.
            newEnemyInstantiated.name = earlyDet[0] + numberIterator; //for copies
            numberIterator += 1;
            newEnemyInstantiated.transform.position = GatherFormationInfo(newEnemyCC);
            // GatherFormationInfo returns (9999, 9999, 9999) when there is no place; such an enemy
            // is destroyed before it joins any list.
            if (newEnemyInstantiated.transform.position == new Vector3(9999f, 9999f, 9999f))
            {
                print("DESTROYED: " + newEnemyInstantiated.name + " !!!!!!!!!!!!!!!!!!!!!!!");
                // Because of the continue, traits, initiative and lists are all skipped for it.
                Destroy(newEnemyInstantiated);
                continue;
            }
            
            print("Started: " + newEnemyCC.name + " at: " + newEnemyInstantiated.transform.position);
            
            //verify its starting position logic
            print("Sending to: " + newEnemyCC.name + " at: " + newEnemyCC.combatStartPosition);
            
            #endregion
            
            // Entity Controller
            EntityController newEnemyEC = newEnemyCC.entityController;

            // Sleeping Fix
            if (newEnemyEC.entityState.sleeping)
            {
                newEnemyInstantiated.transform.position = newEnemyCC.combatStartPosition;
                newEnemyCC.pos = newEnemyCC.combatStartPosition;
            }

            // Enable Controllers
            newEnemyEC.enabled = true;
            enemiesCControllers.Add(newEnemyCC);
            
            // Entity Stats
            EntityStats newEnemyStats = newEnemyCC.entityStats;
            
            newEnemyCC.enabled = true;
            
            newEnemyEC.myCollider.enabled = false;  //so each entity doesn't sense the others
            
            float nE_initiative = newEnemyStats.initiative;
            // Any enemy whose name starts with "weak" rolls between -105 and -95, which puts it
            // after every normally rolled entity in the turn order.
            if(newEnemyCC.name.StartsWith("weak"))
                nE_initiative = -100;
            // Random.Range with floats includes both ends, so an initiative of 10 gives a roll
            // anywhere from 5 to 15.
            newEnemyStats.rolledInitiative = Random.Range(nE_initiative - 5f, nE_initiative + 5f);
            
            #region Add to Tracking Lists

            allEntitiesList.Add(newEnemyInstantiated);
            
            allEnemiesList.Add(newEnemyInstantiated);
            allEnemiesCC.Add(newEnemyCC);
            
            allLivingEntitiesList.Add(newEnemyInstantiated);
            enemiesList.Add(newEnemyInstantiated);

            #endregion
            
            #region Sprite Layering / Ordering in the Scene

            // Each enemy is drawn one layer above the last, starting at 60; allies use their own
            // run starting at the same 60.
            newEnemyEC.mySpriteRenderer.sortingOrder = cellOrder;
            cellOrder += 1; //each iteration adds 1 so pg2 fits under the first one.

            #endregion

            if (newEnemyCC.featController.myPrefabName == "")
                newEnemyCC.featController.myPrefabName = newEnemy.name;
            
            #region Run Traits

            newEnemyCC.featController.RunTraits("oneTime", "SendMessage");
            //run this one-time trait again to change the stats based on the level designer
            if (newEnemyCC.featController.baseStatChange)
                newEnemyCC.featController.baseStatChange.Initiate();
            
            newEnemyCC.lastSpecialUsed.Clear();
            newEnemyCC.lastSpecialUsed.Add("");

            #endregion
            
            #region SumblimeExperience Set-Up and Notification

            if(!loreBoostName.Contains(newEnemy.name))
            {
                loreBoostName.Add(newEnemy.name);
                loreBoostValue.Add(generateMonsterRoster.GetLoreBonus(newEnemy.name, newEnemyCC.featController.m_CreatureType.ToString(),
                    newEnemyCC.featController.m_CreatureTypeSecondary.ToString(), newEnemyCC.featController.m_BodyType.ToString()));
            }

            #endregion

            newEnemyStats.myBuffer.name = ("entityBuffer_" + newEnemyInstantiated.name); //to make the names easier to track in the inspector
        
            #region Ambush one-time entry triggers

            //if ambush move everyone to a place on the map
            if (noNewMonsters)
            {
                newEnemyInstantiated.transform.position = newEnemyCC.combatStartPosition;
                newEnemyCC.pos = newEnemyCC.combatStartPosition;
                
                StartCoroutine(combatAbilities.ActivateOutlineFlash(0f, newEnemyCC, newEnemyCC.entityController.outlinerSpriteRenderer, new Color(1, 0, 0, 0.3f), 1, 1, 3f, true, false, 0f, 0f, 0f));
            }

            #endregion

            // Enemies face relative to this object's x, while allies face relative to their own x.
            newEnemyEC.CheckFlip(0, transform.position.x);
            
            #region Hidden Frame Outliner
            
            //activate the hidden frame object
            if (!newEnemyCC.behindSomethingSR)
            {
                GameObject behindSomethingFrame = combatAbilities.CreateHiddenOutliner(newEnemyCC, new Color(1, 1, 0, 1));
                behindSomethingFrame.name = "hiddenFrame";
                behindSomethingFrame.SetActive(false);
                newEnemyCC.behindSomethingSR = behindSomethingFrame.GetComponent<SpriteRenderer>();
            }
            hiddenOutliners.Add(newEnemyCC.behindSomethingSR);
            newEnemyCC.behindSomethingSR.gameObject.SetActive(false);
            #endregion
        }
        
        quickSlots.SetActive(false);
        uiController.quickSlotStatus = false;
    }
    
    #endregion

    void GetInfo() //for when enemies are destroyed.
    {
    }
    
    void DetermineInitiativeOrder()
    {
        //monster brute rule: +11 initiative to all monsters if the player was ambushed.
        List<EntityStats> allInitStatsList = new List<EntityStats>();
        for (int i = 0; i < allEntitiesList.Count; i++) //allEntitiesList is absolutely correct here
        {
            // Stats are read from the root object of each entity, so an entity whose EntityStats
            // sits on a child would add a null here and break the sort.
            allInitStatsList.Add(allEntitiesList[i].GetComponent<EntityStats>());
        }
        
        if (Tracker.ST.gameVariables.ambushed) //give monsters a boost.
        {
            for (int i = 0; i < allInitStatsList.Count; i++)
            {
                // The ambush bonus lands after every roll and formation adjustment, so a monster's
                // final value is its roll plus 11; a monster rolled at 12 becomes 23.
                if(allInitStatsList[i].isMonster) //only affect monsters!
                    allInitStatsList[i].rolledInitiative += 11;
            }
        }
        
        // Sort is ascending by rolledInitiative and Reverse then flips it, so the highest roll
        // acts first; ties keep no guaranteed order because List.Sort is not stable.
        allInitStatsList.Sort((p1,p2) => p1.rolledInitiative.CompareTo(p2.rolledInitiative));
        allInitStatsList.Reverse();

        allEntitiesList.Clear();
        for (int i = 0; i < allInitStatsList.Count; i++)
        {
            allEntitiesList.Add(allInitStatsList[i].gameObject);
        }

        // Convert The Sorted Info to an array List so each index can be run through by a FOR loop
        for (int i = 0; i < allEntitiesList.Count; ++i)
        {
            // This overwrites allLivingEntitiesList by index, so it assumes that list holds at
            // least as many entries as allEntitiesList; entries past that count are left as they
            // were.
            allLivingEntitiesList[i] = allEntitiesList[i];
            // allEntityStats and allCombatController are appended to, never cleared here, so
            // calling this twice would leave duplicate and stale entries ahead of the new order.
            allEntityStats.Add(allInitStatsList[i]);
            allCombatController.Add(allEntityStats[i].entityController.combatController);
        }
    }
}
