/*
 * Handles the party's rest, reform and reward flow. SpreadParty toggles between a followed lineup
 * and a resting spread: it walks the player to a nearby rest spot, or it scatters members to open
 * tiles around the player through SpreadToRest, or it gathers them back through ReformGroup, with
 * the partySpread and spreading flags guarding each phase. Other methods heal and cleanse members,
 * tick status effects down, grant experience, skill points and items, swap the player's look to
 * the lead member, and start the inn sequence. Members are addressed by index across partyMembers,
 * allCharacterControllers, allCharacterStats, allCharacterCC and the hero database, so these lists
 * must stay aligned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PartyController : MonoBehaviour
{
    /// <summary>
    /// Toggles the party between resting and following. direction picks facing (0 toward the
    /// player, 1 flipped, 2 unflipped), stance names an animator bool set on each member ("Blank"
    /// sets none), and leavePlayerActive keeps the player sprite visible in place of member 0.
    /// </summary>
    public void SpreadParty(int direction, string stance, int xToFace, bool leavePlayerActive)
    {
        // The rest-spot search runs only when starting a spread; reforming always skips straight
        // to the gather code below.
        if (!partySpread)
        {
            // Sneaking is cancelled first so the player is not left in stealth while the party
            // sits.
            if (Tracker.ST.playerController.myEntityController.entityState.sneaking)
            {
                Tracker.ST.playerController.StealthBypass(false);
            }
            
            // Spread To RestSpots
            if (SceneController.sceneController.containerDataHandler.otherObjectsTransform != null)
            {
                for (int o = 0; o < SceneController.sceneController.containerDataHandler.otherObjectsTransform.childCount; o++)
                {
                    // Rest-spot children carry their capture radius after a slash in their name,
                    // so a name like "RestSpot/2.5" gives a radius of 2.5 world units.
                    if (SceneController.sceneController.containerDataHandler.otherObjectsTransform.GetChild(o).name.Contains("RestSpot"))
                    {
                        string[] foundSpot = SceneController.sceneController.containerDataHandler.otherObjectsTransform.GetChild(o).name.Split('/');
                        float   foundDist = Vector2.Distance(Tracker.ST.player.transform.position, SceneController.sceneController.containerDataHandler.otherObjectsTransform.GetChild(o).transform.position);

                        // A player 1.8 units from a spot with radius 2.5 is walked there. An exact
                        // distance of 0 is excluded, so once the player stands on the spot a later
                        // call falls through and spreads in place.
                        if (foundDist <= GF.FixParse(foundSpot[1]) && foundDist != 0)
                        {
                            Tracker.ST.playerController.clickPointFloat = SceneController.sceneController.containerDataHandler.otherObjectsTransform.GetChild(o).transform.position;
                            Tracker.ST.playerController.GoToLocation(true);
                            // RestOnceInPlace takes over after the walk, and the return skips the
                            // spread below for this call.
                            StartCoroutine(RestOnceInPlace(SceneController.sceneController.containerDataHandler.otherObjectsTransform.GetChild(o).transform.position, direction, stance, xToFace, leavePlayerActive));
                            return;
                        }
                    }
                }
            }
        }

        PlayerController thisPlayer = Tracker.ST.playerController;
        GameObject player = Tracker.ST.player;
        SceneController thisScene = SceneController.sceneController;

        if (partySpread)
        {
            partySpread = false;

            // Reform pass: each member is re-enabled and sent back toward the player's position,
            // turning to face the direction of travel before ReformGroup hides and disables them.
            for (int p = 0; p < partyMembers.Count; p++)
            {
                var thisEntity = allCharacterControllers[p];
                thisEntity.entityShadows.fakeRimLighting.Start();
                thisEntity.enabled = true;
                thisEntity.pos = player.transform.position;
                // A very large waitCounter keeps the entity from starting its own idle wandering
                // during the move.
                thisEntity.waitCounter = 500000;
                thisEntity.animDelay = 1;
                thisEntity.anim.SetFloat("MoveX", 1f);
                thisEntity.anim.SetBool("Sitting", false);
                thisEntity.anim.SetBool("Sleeping", false);
                thisEntity.CheckFlip(thisEntity.pos.x, partyMembers[p].transform.position.x);
                thisEntity.currentlyMoving = true;         
            }
            // The shadow is matched to the sprite's current flip so the two do not face different
            // ways after reforming.
            thisPlayer.myShadowSpriteRenderer.flipX = thisPlayer.mySpriteRenderer.flipX;
            StartCoroutine(ReformGroup());
        }
        else
        {
            // Spread pass: the lineup buttons are hidden, clicking is blocked and time runs at
            // normal speed so the walk animations play.
            uiController.ToggleButtonLineup();
            partySpread = true;
            thisScene.clickingDeactivated = true;
            Time.timeScale = 1;

            List<Vector3> possibleRots = new List<Vector3>();
            List<Vector3> definedRots = new List<Vector3>();

            // Candidate offsets form a 3x3 grid of one-unit steps around the player, with the
            // center first, then the row above, the sides, and the row below.
            possibleRots.Clear();
            possibleRots.Add(new Vector3(0, 0, 0));
            possibleRots.Add(new Vector3(-1f, 1f, 0));
            possibleRots.Add(new Vector3(0, 1f, 0));
            possibleRots.Add(new Vector3(1f, 1f, 0));
            possibleRots.Add(new Vector3(-1f, 0, 0));
            possibleRots.Add(new Vector3(1f, 0, 0));
            possibleRots.Add(new Vector3(-1f, -1f, 0));
            possibleRots.Add(new Vector3(0, -1f, 0));
            possibleRots.Add(new Vector3(1f, -1f, 0));

            definedRots.Clear();
            // For each member, the offsets are tried in order and the first open one is taken. It
            // is removed from the candidates so no two members get the same tile. A Linecast that
            // hits nothing counts as open, and so does a hit whose collider name contains "_OR".
            for (int i = 0; i < partyMembers.Count; i++)
            {
                for (int p = 0; p < possibleRots.Count; p++)
                {
                    // The break exits before p advances, so removing the claimed entry never skips
                    // a candidate within that member's search.
                    RaycastHit2D hit = Physics2D.Linecast(player.transform.position, player.transform.position + possibleRots[p], ignoreMask);
                    if (hit.collider == null || hit.collider.name.Contains("_OR"))
                    {
                        definedRots.Add(possibleRots[p]);
                        possibleRots.RemoveAt(p);
                        break;
                    }
                }
            }

            // If fewer than one open seat per member is found, nothing spreads and the button
            // lineup is toggled back. partySpread and clicking are restored, so the next call
            // tries the spread again.
            if (partyMembers.Count == definedRots.Count)
            {
                print("Found seats for the entire party");
                // SpreadToRest runs as a coroutine, so the setup loop below finishes in this frame
                // before its first wait ends.
                StartCoroutine(SpreadToRest(direction, stance, leavePlayerActive));  

                for (int p = 0; p < partyMembers.Count; p++)
                {
                    // Every member stops following, including member 0 when the player stays
                    // active.
                    allCharacterControllers[p].followingPlayer = false;

                    // With leavePlayerActive, member 0 is skipped because the player object stands
                    // in for it. Otherwise every member is configured.
                    if ((leavePlayerActive && p != 0) || !leavePlayerActive)
                    {
                        //PERSONAL PARTYMEMBER CONFIG
                        if (allCharacterStats[p]._ItemWeapon != null)
                        {
                            allCharacterStats[p]._ItemWeapon.SetActive(false);
                        }
                        // The combat component is disabled while resting and is not re-enabled
                        // anywhere in this file.
                        allCharacterCC[p].enabled = false;
                        partyMembers[p].SetActive(true);

                        EntityController thisEntity = allCharacterControllers[p];
                        thisEntity.enabled = true;
                        thisEntity.Start();
                        // definedRots is indexed by member, so member p walks to the p-th claimed
                        // tile. For example, with two members and an open center, member 0 gets
                        // (0,0,0) and member 1 gets (-1,1,0) when that tile is open.
                        thisEntity.pos = player.transform.position + definedRots[p];
                        thisEntity.waitCounter = 500000;
                        thisEntity.animDelay = 1;
                        thisEntity.anim.SetFloat("MoveX", 1f);
                        thisEntity.anim.SetFloat("AnimalWalkSpeed", thisEntity.walkAnimSpeed);
                        thisEntity.animalMoveSpeed = thisEntity.walkSpeed;
                        thisEntity.anim.SetBool("Constantly_Idling", false);
                        thisEntity.currentlyMoving = true;

                        EntityShadow thisShadows = thisEntity.entityShadows;
                        thisShadows.Start();
                        // Facing is chosen from the target x against the current x before the walk
                        // begins.
                        thisEntity.CheckFlip(thisEntity.pos.x, thisEntity.transform.position.x);
                        thisShadows.makeShadow = true;
                    }
                }
            }
            else
            {
                uiController.ToggleButtonLineup();
                partySpread = false;
                thisScene.clickingDeactivated = false;
            }

            // Clears the instant-spread request whether or not seats were found.
            Tracker.ST.partyController.instantSpread = false;
        }
    }
    
    /// <summary>
    /// Finishes a spread over about 0.76 seconds. It first hides the player and reveals members,
    /// then after the walk time applies facing, stance and hidden timers. spreading stays true for
    /// the whole run so other code can tell a spread is in progress.
    /// </summary>
    IEnumerator SpreadToRest(int direction, string stance, bool leavePlayerActive)
    {
        spreading = true;
        // Member 0 starts on the player's tile so its walk to its seat begins from where the
        // player stood.
        partyMembers[0].transform.position = Tracker.ST.player.transform.position;

        Tracker.ST.playerController.followList.Clear();
        // The short wait lets the members' walk setup from SpreadParty take effect before their
        // sprites are shown.
        yield return new WaitForSeconds(0.01f);

        for (int p = 0; p < partyMembers.Count; p++)
        {
            EntityController thisEntity = allCharacterControllers[p];
            thisEntity.mySpriteRenderer.enabled = true;
            thisEntity.CheckFlip(thisEntity.pos.x, thisEntity.transform.position.x);
        }
        
        PlayerController thisController = Tracker.ST.playerController;
        // The player's sprite, shadow, mask and the rim light's first child are hidden unless
        // leavePlayerActive, leaving the members to represent the party.
        thisController.mySpriteRenderer.enabled = leavePlayerActive;
        thisController.myShadowSpriteRenderer.enabled = leavePlayerActive;
        thisController.mySpriteMask.enabled = leavePlayerActive;
        thisController.myEntityController.entityShadows.fakeRimLight.transform.GetChild(0).gameObject.SetActive(leavePlayerActive);

        if (leavePlayerActive)
        {
            print("Leaving Player Active");
            // When the player stays visible, member 0's sprite is hidden so the same character is
            // not drawn twice.
            allCharacterControllers[0].mySpriteRenderer.enabled = false;
        }

        // Roughly the time the members need to reach their seats before they are turned and posed.
        yield return new WaitForSeconds(0.75f);

        // Any direction value other than 0, 1 or 2 leaves each member's flip as it was.
        for (int i = 0; i < partyMembers.Count; i++) // Number of party members
        {
            EntityController thisEntity = allCharacterControllers[i];
            SpriteRenderer thisSprite = allCharacterControllers[i].mySpriteRenderer;
            if (direction == 0) // Check Player
            {
                thisEntity.CheckFlip(Tracker.ST.player.transform.position.x, partyMembers[i].transform.position.x);
            }
            else if (direction == 1)
            {
                thisSprite.flipX = true;
            }
            else if (direction == 2)
            {
                thisSprite.flipX = false;
            }

            // The player's sprite and shadow are set from each member in turn, so after the loop
            // they match the last member's facing.
            thisController.myEntityController.mySpriteRenderer.flipX = thisSprite.flipX;
            thisController.myEntityController.myShadowSpriteRenderer.flipX = thisSprite.flipX;
            thisEntity.myShadowSpriteRenderer.flipX = thisSprite.flipX; 

            if (stance != "Blank")
            {
                thisEntity.anim.SetBool(stance, true);
            }

            allCharacterStats[i].myBuffer.SetActive(false); // Remove partymember's countdown timer
        }

        spreading = false;
        instantSpread = false;
        print("SPREADING!: " + spreading);
    }

    /// <summary>
    /// Ends a rest. It restores the player's visuals at once and hides member 0's object. After a
    /// one-second wait it restores the lineup buttons, disables every member controller, starts
    /// following again and re-enables clicking. combatSafety is raised to 10 during the wait and
    /// reset to 0 at the end.
    /// </summary>
    IEnumerator ReformGroup()
    {
        spreading = true;
        print("REFORMING!");

        PlayerController thisController = Tracker.ST.playerController;
        SceneController thisScene = SceneController.sceneController;

        thisController.myShadowSpriteRenderer.enabled = false;
        thisController.myEntityController.entityShadows.fakeRimLight.transform.GetChild(0).gameObject.SetActive(true);

        partyMembers[0].GetComponent<EntityController>().enabled = false;
        partyMembers[0].SetActive(false);
        thisController.myShadowSpriteRenderer.enabled = true;
        thisController.mySpriteMask.enabled = true;
        thisController.myFakeRimLighterRenedrer.enabled = true; 
        thisController.mySpriteRenderer.enabled = true;
        Tracker.ST.playerController.combatSafety = 10f;
        yield return new WaitForSeconds(1f);

        // This toggle re-shows the buttons that the spread toggled off.
        uiController.ToggleButtonLineup();

        for (int p = 0; p < partyMembers.Count; p++)
        {
            var thisEntity = allCharacterControllers[p];

            thisEntity.mySpriteRenderer.enabled = true;
            thisEntity.enabled = false;
        }

        // Hands the members back to normal following once their rest controllers are disabled.
        PartyFollow();
        thisScene.clickingDeactivated = false;
        spreading = false;
        Tracker.ST.playerController.combatSafety = 0f;
        print("SPREADING!: " + spreading);
    }
    /// <summary>
    /// Adds the attention icon for each member with unmet keywords. The hero database is indexed by
    /// party position, so entry j must belong to member j.
    /// </summary>
    public void GenerateInterest() // Generates the interest icon over the head of each party member with unmet keywords
    {
        for (int j = 0; j < partyMembers.Count; j++)
        {
            if (database._heroBase[j].unmetKeywords.Count > 0)
            {
                GameObject newAttention = Instantiate(Resources.Load("Prefabs/Highlighters/Attention1") as GameObject, partyMembers[j].transform.position, Quaternion.identity);
                // The icon is parented with its world position kept, then its local scale and
                // offset are overwritten: it sits 0.75 units above the member at 40 percent scale.
                newAttention.transform.SetParent(partyMembers[j].transform, true);
                newAttention.transform.localScale = new Vector3(.40f, .40f, .40f);
                newAttention.transform.localPosition = new Vector3(0, .75f, 0);
                // The icon is stored on the member so DeleteInterest can find and destroy it.
                partyMembers[j].GetComponent<EntityController>().actionAlert = newAttention;
            }
        }
    }
    /// <summary>
    /// Destroys each stored attention icon, iterating by the hero database count.
    /// </summary>
    public void DeleteInterest() // Destroys the attention icon over each party member
    {
        for (int j = 0; j < Tracker.ST.database._heroBase.Count; j++)
        {
            Destroy(partyMembers[j].GetComponent<EntityController>().actionAlert);
        }
    }
    /// <summary>
    /// Copies each hero's renamed name into the matching stats entry by index.
    /// </summary>
    public void AssignTrueNames() // Assigns the renamed names to the character stats
    {
        for (int a = 0; a < allCharacterStats.Count; a++)
        {
            allCharacterStats[a].displayName = database._heroBase[a].renamedName;
        }
    }
    /// <summary>
    /// Makes the player object look like party member 0. It replaces the light, sprite set,
    /// rim-light speed, equipment textures and 16- or 64-pixel size settings, then refreshes the
    /// level tabs.
    /// </summary>
    public void SwapPlayerSprites() // Swaps the player's sprites and light to those of the lead party member
    {
        // Destroy Previous light
        Destroy(Tracker.ST.playerController.tempLight);

        // Create New light
        if(allCharacterControllers[0].enhanceLight)
        {
            // The light is copied from the lead member and parented under the player, keeping only
            // the source light's local depth, so it sits centered on the player.
            Tracker.ST.playerController.tempLight = Instantiate(allCharacterControllers[0].enhanceLight.gameObject, Vector3.zero, Quaternion.identity);
            Tracker.ST.playerController.tempLight.transform.SetParent(Tracker.ST.player.transform);
            Tracker.ST.playerController.tempLight.transform.localPosition = new Vector3(0f, 0f, allCharacterControllers[0].enhanceLight.transform.localPosition.z);
        }

        // The player and its entity controller both take the lead member's sprite array, so later
        // sprite lookups on either draw the new lead.
        Tracker.ST.playerController.mySprites = allCharacterControllers[0].mySprites;
        Tracker.ST.playerController.myEntityController.mySprites = allCharacterControllers[0].mySprites;

        Tracker.ST.playerController.myEntityController.entityShadows.fakeRimLighting.weaponDistanceMult = allCharacterStats[0].rimLightMoveSpeed;

        Tracker.ST.player.GetComponent<SwappedTextures>().Start(); // Assigns items / equipment textures to the right location

        Tracker.ST.uiController.TriggerLvlTabs(); // This updates the new characters name/lvl/hp/mp/class to lvl up menu

        // 64-pixel characters double the shadow and rim-light size factors from 16 to 32 and shift
        // the rim light's second offset by -0.075. 16-pixel characters reset these values to 16
        // and 0.
        if (allCharacterStats[0].pixel64)
        {
            Tracker.ST.playerController.anim.SetBool("Player64", true);
            Tracker.ST.playerController.myEntityController.entityStats.pixel64 = true;
            Tracker.ST.playerController.myEntityController.entityShadows.bigFactor = 32f;
            Tracker.ST.playerController.myEntityController.entityShadows.fakeRimLighting.bigFactor = 32f;
            Tracker.ST.playerController.myEntityController.entityShadows.fakeRimLighting.bigMod[1] = -0.075f;
        }
        else
        {
            Tracker.ST.playerController.anim.SetBool("Player64", false);
            Tracker.ST.playerController.myEntityController.entityStats.pixel64 = false;
            Tracker.ST.playerController.myEntityController.entityShadows.bigFactor = 16f;
            Tracker.ST.playerController.myEntityController.entityShadows.fakeRimLighting.bigFactor = 16f;
            Tracker.ST.playerController.myEntityController.entityShadows.fakeRimLighting.bigMod[1] = 0.0f;
        }

        // This second refresh runs after the size flags above are set.
        Tracker.ST.uiController.TriggerLvlTabs();
    }
    /// <summary>
    /// Turns every member's collider on or off, looping by party count over the controller list.
    /// </summary>
    public void TogglePartyColliders(bool value)
    {
        for (int a = 0; a < partyMembers.Count; a++)
        {
            allCharacterControllers[a].myCollider.enabled = value;
        }
    }
    /// <summary>
    /// Sets an AudioSource's spatial blend. In Unity, 0 gives fully 2D sound and 1 gives fully 3D
    /// sound.
    /// </summary>
    public void SetSoundBlend(AudioSource mySource, int blendNum)
    {
        mySource.spatialBlend = blendNum;
    }
    /// <summary>
    /// Advances every status effect by one step. Effects that sit in the global list are skipped in
    /// the per-character pass, so each global effect is cycled only once, in the second loop. Null
    /// slots are skipped in both passes.
    /// </summary>
    public void CycleDownEffects()
    {
        for (int p = 0; p < allCharacterStats.Count; p++)
        {
            // The per-character list is walked from the end, so indices stay valid if entries are
            // removed during the pass.
            for (int s = allCharacterStats[p].statChange.Count; s > 0; s--)
            {
                if (!Tracker.ST.gameVariables.globalStatChangesList.Contains(allCharacterStats[p].statChange[s-1]) && allCharacterStats[p].statChange[s-1] != null)
                {
                    allCharacterStats[p].statChange[s-1].CycleDown();
                }
            }
        }

        for (int i = 0; i < Tracker.ST.gameVariables.globalStatChangesList.Count; i++)
        {
            if (Tracker.ST.gameVariables.globalStatChangesList[i] != null)
            {
                Tracker.ST.gameVariables.globalStatChangesList[i].CycleDown();
            }
        }
        
        // Null entries are pruned in reverse so RemoveAt never shifts an entry that has not been
        // checked yet.
        for (int i = Tracker.ST.gameVariables.globalStatChangesList.Count - 1; i > -1; i--)
        {
            if (Tracker.ST.gameVariables.globalStatChangesList[i] == null)
            {
                Tracker.ST.gameVariables.globalStatChangesList.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// Heals every character by a fraction of their maximum. With effectsToo it also clears
    /// petrification and the listed frozen, stunned, afraid, fire, poison and chill effects, and it
    /// clears the dead flags. Flashes and a sound play only for characters that were hurt or
    /// cleansed, and only when flash is true.
    /// </summary>
    public void SetPartyHealth(float healPercentage, bool magicToo, bool effectsToo = true, bool flash = true)
    {
        print("* Setting Party Health *");
        
        bool found = false;
        bool foundThis;

        for (int i = 0; i < allCharacterStats.Count; i++)
        {
            foundThis = false;
            
            // A character counts as needing healing if either HP or MP is below its maximum, which
            // decides whether its icon flashes.
            if (allCharacterStats[i].totalHitPoints < allCharacterStats[i].totalMaxHP || allCharacterStats[i].totalManaPoints < allCharacterStats[i].totalMaxMP)
            {
                foundThis = true;
                found = true;
            }

            // The amount is rounded, then clamped to 1..9999. For example, maximum HP 120 at 0.5
            // gives 60, and a fraction of 0 still gives 1.
            float hpAmount = Mathf.Clamp(Mathf.RoundToInt(allCharacterStats[i].totalMaxHP * healPercentage), 1, 9999);
            // MP stays 0 unless magicToo, so mana is untouched by default.
            float mpAmount = 0;
            
            if (magicToo)
            {
                mpAmount = Mathf.Clamp(Mathf.RoundToInt(allCharacterStats[i].totalMaxMP * healPercentage), 1, 9999);
            }

            if (effectsToo)
            {
                // CHECK PETRIFIED
                if (allCharacterStats[i].entityController.entityState.petrified)
                {
                    allCharacterStats[i].entityController.entityState.petrified = false;
                    found = true;
                    foundThis = true;
                    if (Tracker.ST.partyController.partyMembers.Contains(allCharacterStats[i].gameObject))
                    {
                        // A cured member's party slot image is reset to its first sprite, since
                        // the petrified look is no longer needed.
                        uiController.ui_SlotImages[Tracker.ST.partyController.partyMembers.IndexOf(allCharacterStats[i].gameObject)].sprite = allCharacterStats[i].entityController.mySprites[0];
                    }
                }
                
                for (int s = 0; s < allCharacterStats[i].statChange.Count; s++)
                {
                    if (allCharacterStats[i].statChange[s] != null && (allCharacterStats[i].statChange[s].SB.frozen > 0 || allCharacterStats[i].statChange[s].SB.stunned > 0 || allCharacterStats[i].statChange[s].SB.afraid > 0 || allCharacterStats[i].statChange[s].SB.statChangeTitle == "OnFire" || allCharacterStats[i].statChange[s].SB.statChangeTitle == "ManaFire" || allCharacterStats[i].statChange[s].SB.statChangeTitle=="Poisoned" || allCharacterStats[i].statChange[s].SB.effectName == "chilled_1-1"))
                    {
                        // Matching effects are reverted through their own ReturnStatsToNormal, not
                        // removed from the list here.
                        allCharacterStats[i].statChange[s].ReturnStatsToNormal();
                        found = true;
                        foundThis = true;
                    }
                }
            }

            GF.GainLifeAndMana(allCharacterStats[i], hpAmount, mpAmount, false, false);
            // Revival is unconditional: every character ends alive, and its sprite is reset to the
            // first frame in case it showed a dead pose.
            allCharacterCC[i].isDead = false;
            allCharacterCC[i].entityController.entityState.dead = false;
            allCharacterControllers[i].mySpriteRenderer.sprite = allCharacterControllers[i].mySprites[0]; // Refresh Sprite in case dead.
            
            if (foundThis && flash)
            {
               Tracker.ST.uiController.BeginFlashCharacterIcon(Tracker.ST.uiController.ui_playerSlots[Tracker.ST.partyController.allCharacterStats.IndexOf(allCharacterStats[i])], new Color(0.5f, 1f, 1f, 1f), 5f);
               Tracker.ST.gameVariables.StartOutlineFlash(0f, allCharacterStats[i].entityController.combatController, allCharacterStats[i].entityController.outlinerSpriteRenderer, new Color(0.5f, 1f, 1f, 0.5f), 15, 1, 1.75f, true, false, 0, 0, 0, false);
               // The lead member also flashes the outline on the player object, since that is what
               // is drawn for member 0.
               if (i == 0)
               {
                   Tracker.ST.gameVariables.StartOutlineFlash(0f, allCharacterStats[i].entityController.combatController, Tracker.ST.playerController.myEntityController.outlinerSpriteRenderer, new Color(0.5f, 1f, 1f, 0.5f), 15, 1, 1.75f, true, false, 0, 0, 0, true);
               }
            }
        }

        uiController.UpdateStatSlider();
        
        // A single heal sound plays only if at least one character was hurt or cleansed.
        if (found && flash)
        {
           Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[1], 1 * Tracker.ST.settingsController.masterSoundVolume);
        }
    }
    /// <summary>
    /// Creates a StatChange component from a base definition. It attaches to the entity if one is
    /// given, otherwise to the item holder, which also records it. The component is registered
    /// globally, initialized, and given an outline and a buff icon.
    /// </summary>
    public void RegenerateStatChanges(EntityStats entityStats, ItemHolder thisItemHolder, StatChangeBase SB) // Generates a statchange based on a statchange base (staticly designed base file)
    {
        StatChange newStat = null;
        if (entityStats != null)
        {
            newStat = entityStats.gameObject.AddComponent<StatChange>();
            newStat.attachedTo = entityStats.gameObject;
        }
        else if (thisItemHolder != null)
        {
            newStat = thisItemHolder.gameObject.AddComponent<StatChange>();
            newStat.attachedTo = thisItemHolder.gameObject;
            newStat.itemHolderStats = thisItemHolder;
            thisItemHolder.statChange.Add(newStat);
        }

        // The new component holds the given base itself, so edits made through newStat.SB below
        // change the shared base passed in.
        newStat.SB = SB;
        Tracker.ST.gameVariables.globalStatChangesList.Add(newStat);
        if (newStat.SB.statChangeTitle == "Acuity")
        {
            // An "Acuity" base always gets a critical rate bonus of 0.02 before initialization
            // reads it.
            newStat.SB.modCriticalRate = 0.02f;
        }

        // Awake and Initiate are called by hand so the effect is set up before the outline and
        // icons are added, and Start runs last.
        newStat.Awake();
        newStat.Initiate();
        
        if (newStat.SB.hasOutliner && entityStats != null)
        {
            newStat.outliner = Tracker.ST.gameVariables.CreateEntityOutliner(entityStats.entityController.combatController, new Color(newStat.SB.outlinerR, newStat.SB.outlinerG, newStat.SB.outlinerB, newStat.SB.outlinerA), true);
        }

        if (SB.buffIconName != null)
        {
            // Removes every entry after the first. Because it is the same list that SB holds, the
            // icon loop below then sees at most one name; for example, three names are cut to one.
            for (int r = newStat.SB.buffIconName.Count - 1; r > 0; r--)
            {
                newStat.SB.buffIconName.RemoveAt(r);
            }

            for (int i = 0; i < SB.buffIconName.Count; i++)
            {
                // The icon name has its last four characters dropped before lookup, and the icon
                // is placed on the entity's combat controller.
                SpriteRenderer newIcon = GF.GenerateBuffDebuff(SB.buffIconName[i].Substring(0, SB.buffIconName[i].Length - 4), entityStats.entityController.combatController).GetComponent<SpriteRenderer>();
                newStat.icons.Add(newIcon);
            }
        }

        newStat.Start();
    }
    /// <summary>
    /// Shows one "EXP" pop-up above the player after delay plus 0.375 seconds, passes the full
    /// amount to each party member's level update, and plays one treasure sound.
    /// </summary>
    public void EXPTrigger(int exp, float delay)
    {//This gives the whole party exp and displays the exp leveled.
        print("***** Giving EXP *****");

        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(exp + " EXP", Tracker.ST.player.transform, Vector3.zero, 2, 1f, Color.red, Color.black, true, false, delay + 0.375f, false, PopTextLocs.OABOVE, true));

        for (int i = 0; i < partyMembers.Count; i++)
        {
            Tracker.ST.leveler.UpdateLVL(partyMembers[i], exp, true);
        }
        
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[6], 1 * Tracker.ST.settingsController.masterSoundVolume);
    }
    /// <summary>
    /// Each member gains the same points. Each member's pop-up starts at its level-up tab,
    /// converted from screen to world space, and appears after delay plus 0.375 seconds.
    /// </summary>
    public void SkillPointTrigger(int skillPoints, float delay)//This gives the whole party skillpoints to use
    {
        print("***** Giving SkillPoints *****");

        for (int i = 0; i < partyMembers.Count; i++)
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(skillPoints.ToString(), Tracker.ST.player.transform, GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, Tracker.ST.uiController.levelUpTabs[i].transform.position), 2, 1f, Color.green, Color.black, true, false, delay + 0.375f, false, PopTextLocs.OABOVE, true));
            allCharacterStats[i].skillPoints += skillPoints;
        }
    }
    /// <summary>
    /// Each entry is split on '/'. "A/B" gives the prefab path "A/B" and the item name "B";
    /// "A/B/C/5" also sets material "C" and a stack of 5. An item the current talker carries under
    /// that name is handed over, and otherwise a new one is made from Resources.
    /// </summary>
    public void GiveRewards(List<string> itemsForReward)
    {
        // Folder/NameOfItem Declaration of Item
        // Folder/NameOfItem + "/" + material type + "/" + number in Stack Declaration of Item with material and intended number in stack

        print("***** Giving Rewards *****");

        EntityStats thisEntity = null;
        // The talker found here is used for every entry in the list.
        if (uiController.currentTalker != null)
        {
            thisEntity = uiController.currentTalker.GetComponent<EntityStats>();
            print("Current Talker: " + uiController.currentTalker.name);
        }

        ItemBase thisItem = null;
        bool itemLocated = false;
        GameObject gatheredObj = null;

        for (int a = 0; a < itemsForReward.Count; a++)
        {
            print(itemsForReward[a]);
        }

        if (itemsForReward.Count == 0)
        {
            print("There were no rewards to give");
        }
 
        for (int i = 0; i < itemsForReward.Count; i++)
        {
            itemLocated = false;
            print("Preparing to String Item " + itemsForReward[i]);
            string[] strToCut = itemsForReward[i].Split('/');
            string unstringedItem = strToCut[0] + "/" + strToCut[1];
            print("strToCut[1]: " + strToCut[1]);

            // With no talker but an open dialogue scroll, the speaker is derived from the portrait
            // sprite name: "_atlas_1" is removed, the last two characters are dropped and "-1" is
            // appended. So "Name01_atlas_1" becomes "Name01", then "Name", then "Name-1".
            if (thisEntity == null && Tracker.ST.uiController.scrollController.gameObject.activeSelf)
            {
                string thisSpeaker = Tracker.ST.uiController.scrollController.speakerImage.sprite.name.Replace("_atlas_1", "");
                thisSpeaker = thisSpeaker.Substring(0, thisSpeaker.Length - 2);
                thisSpeaker += "-1";
                uiController.currentTalker = GF.GetEntity(thisSpeaker);
                if(uiController.currentTalker)
                {
                    thisEntity = uiController.currentTalker.GetComponent<EntityStats>();
                }
            }
            
            if (thisEntity != null)
            {
                // Carried items are matched by position: child j of the carried holder must
                // correspond to entry j of myCarriedItems.
                for (int j = 0; j < thisEntity.heroBase.myCarriedItems.Count; j++)
                {
                    print(j + " " + thisEntity.myCarriedHolder.GetChild(j).gameObject.name);
                    
                    if (thisEntity.myCarriedHolder.GetChild(j).gameObject.name == strToCut[1])
                    {
                        print("Found a Match, giving item");
                        gatheredObj = thisEntity.myCarriedHolder.GetChild(j).gameObject;
                        // A matched item is moved under the combat items holder, sent to a free
                        // shared-inventory slot and dropped from the carrier's list. The first
                        // child of the combat items holder is then destroyed.
                        gatheredObj.transform.SetParent(Tracker.ST.uiController.combatItemsHolder.transform);
                        thisItem = thisEntity.heroBase.myCarriedItems[j];
                        imagesToDisplay.Add(gatheredObj.GetComponent<SpriteRenderer>().sprite);
                        Tracker.ST.uiController.SendItemToSharedInventory(Tracker.ST.uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform), gatheredObj, thisItem); // Send item to blank slot
                        thisEntity.heroBase.myCarriedItems.RemoveAt(j);
                        Destroy(Tracker.ST.uiController.combatItemsHolder.transform.GetChild(0).gameObject);

                        itemLocated = true;
                        // A recipe is learned at once and its inventory slot is replaced with a
                        // blank.
                        if (thisItem.m_ItemType.ToString() == "Recipe")
                        {
                            Tracker.ST.gameVariables.AddRecipe(thisItem);
                            Tracker.ST.uiController.ReplaceItemWithBlank(gatheredObj, inventoryHolder.transform, gatheredObj.transform.GetSiblingIndex(), true);
                        }
                        break;
                    }
                    else
                    {
                        print("Did not have item");
                    }
                }
            }

            // Else generate new Item
            if(!itemLocated)
            {
                print("Generating from scratch: " + unstringedItem);
                // Items without a carrier match are instantiated inactive from "Prefabs/Items/"
                // plus the first two path parts, and named by the second part so later name
                // matches work.
                GameObject newItem = Instantiate(Resources.Load("Prefabs/Items/" + unstringedItem) as GameObject, transform.position, Quaternion.identity);
                newItem.SetActive(false);
                newItem.name = strToCut[1];
                print("I made generic item " + itemsForReward[i]);
                thisItem = newItem.GetComponent<ItemHolder>().itemBase;

                if (strToCut.Length > 2)
                {
                    thisItem.SetMaterialType(strToCut[2]);
                }
                
                if (strToCut.Length >= 4)
                {
                    // A fourth part must parse as an integer, or int.Parse throws.
                    thisItem.numberInStack = int.Parse(strToCut[3]);
                }

                print("Adding a Sprite to Item Display List for alertController");
                // Each granted sprite is queued in imagesToDisplay for the reward display.
                imagesToDisplay.Add(newItem.GetComponent<SpriteRenderer>().sprite);
                uiController.SendItemToSharedInventory(uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform), newItem, thisItem); // Send item to blank slot
                
                if (thisItem.m_ItemType.ToString() == "Recipe")
                {
                    Tracker.ST.gameVariables.AddRecipe(thisItem);
                    Tracker.ST.uiController.ReplaceItemWithBlank(newItem, inventoryHolder.transform, newItem.transform.GetSiblingIndex(), true);//rem item
                }
            }
        }
    }
    public void IdentifyItem(ItemBase thisItem)
    {
        
    }
    /// <summary>
    /// Returns true when the price is at most the gold held, so a price equal to the gold passes:
    /// 40 against 40 returns true.
    /// </summary>
    public bool CheckGoldAmount(int itemPrice)
    {
        if (itemPrice> goldCoins)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Starts a stay at the inn. In the "town_Emerisk_indoors" scene, fewer than 40 gold blocks the
    /// stay with a pop-up and sound unless skipToCamped. Otherwise it hides controls, stops the
    /// player, fades the screen unless skipToCamped, clears title pop-ups, resets the camp-day
    /// counter, and starts the sitting and effect coroutines together.
    /// </summary>
    public void StayAtInn(bool skipToCamped)
    {
        if (!skipToCamped && SceneController.sceneController.sceneName == "town_Emerisk_indoors" && goldCoins < 40)
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Not Enough Gold!", Tracker.ST.player.transform, Vector3.zero, 2, 0.50f, Color.yellow, Color.black, true, false, 0f, true, PopTextLocs.OABOVE, true));
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[26], 1 * Tracker.ST.settingsController.masterSoundVolume);
        }
        else
        {
            Tracker.ST.uiController.ToggleJoystick(false);
            Tracker.ST.toggleLight.camping = true;
            uiController.ToggleButtonLineup();
            // Specific entries in the normal and camping button rows are hidden for the inn stay.
            uiController.buttonLineUp[2].SetActive(false);
            uiController.campingButtonLineUp[9].SetActive(false);
            Tracker.ST.playerController.StopPlayerMovement(true, true);

            if (!skipToCamped)
            {
                Tracker.ST.cameraController.screenFade.moveGoal = 1;
                Tracker.ST.cameraController.screenFade.gameObject.SetActive(true);
                Tracker.ST.cameraController.screenFade.fadeSpeed = .60f;
            }

            SceneController.sceneController.disableAllClicking = true;

            for (int c = 0; c < uiController.titlePopUpHolder.childCount; c++)
            {
                Destroy(uiController.titlePopUpHolder.GetChild(c).gameObject);
            }

            // The day counter and its display are zeroed so the camp menu opens showing 0.
            Tracker.ST.toggleLight.daysToCamp = 0;
            Tracker.ST.uiController.amountToImpliment = 0;
            Tracker.ST.uiController.campDaysNumberDisplay.text = Tracker.ST.uiController.amountToImpliment.ToString();
            Tracker.ST.toggleLight.campGroups[2].SetActive(true);

            StartCoroutine(SitAtInn(skipToCamped));
            StartCoroutine(GiveInnEffects(skipToCamped));
        }
    }
    /// <summary>
    /// After a two-second wait, which lines up with the fade started by StayAtInn, it hides the
    /// player overlay, destroys the player's extra outlines and hides the main one. It then moves
    /// buff icons and seats the characters.
    /// </summary>
    public IEnumerator SitAtInn(bool skipToCamped)
    {
        yield return new WaitForSeconds(2f);

        Tracker.ST.playerOverlay.gameObject.SetActive(false);
        for (int e = 0; e < Tracker.ST.playerController.myEntityController.extraOutliners.Count; e++)
        {
            if (Tracker.ST.playerController.myEntityController.extraOutliners[e] != null)
            {
                Destroy(Tracker.ST.playerController.myEntityController.extraOutliners[e].gameObject);
            }
        }
        // The list is cleared after destroying so no destroyed outlines remain in it.
        Tracker.ST.playerController.myEntityController.extraOutliners.Clear();
        Tracker.ST.playerController.myEntityController.outlinerSpriteRenderer.gameObject.SetActive(false);
        Tracker.ST.partyController.SetCharacterBuffPositions(false);

        Tracker.ST.timeController.SitCharacters();
    }
}
