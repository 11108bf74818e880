/*
 * Runs a trap: clicks on it either send the player walking toward it or, once the player is within
 * reach, pause the game and open the disarm panel, while ActivateTrap springs it on the party.
 * Activation picks targets, rolls a d20 save for each living target against difficulty, sets
 * damage from a range or from a share of max HP, applies stat-change and special effects, then
 * passes damage through GF's damage processing and marks deaths. The disabled flag and the linked
 * secret's flags are state shared by activation, DisableTrap and the trigger. RandomizeTrap
 * rewrites the target count, damage range and damage types from the scene level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class TrapController : MonoBehaviour
{

    public BoxCollider2D thisCollider;
    /// <summary>
    /// Upper bound on targets; ActivateTrap clamps it to the party size before choosing anyone.
    /// </summary>
    public  int numberToDamage;
    /// <summary>
    /// When true, targets are taken from the front of allCharacterStats instead of being picked at
    /// random.
    /// </summary>
    public bool damageInOrder;
    public bool damageCurrentInUI;
    /// <summary>
    /// Save difficulty: a target whose modified roll is below this fails the save.
    /// </summary>
    public int difficulty;
    public bool halfDamageOnSave;
    public int dmgMin;
    public int dmgMax;
    /// <summary>
    /// When above zero, damage becomes this fraction of the target's totalMaxHP instead of a roll
    /// between dmgMin and dmgMax.
    /// </summary>
    public float dmgPercent;
    /// <summary>
    /// Overwritten for each target during ActivateTrap, so it only holds the last target's value
    /// afterwards.
    /// </summary>
    public int dmgToDeal;
    public int secondaryDmgToDeal;

    public bool disabled;

    /// <summary>
    /// When true, OnMouseDown skips the pointer-over-UI check; both mouse handlers reset it to
    /// false.
    /// </summary>
    public bool usingProxy;

    public StashController stashLink;

    public SaveType m_SaveType;
    public DamageType m_DamageType;
    public SecondaryDamageType m_SecondaryDamageType;

    public TriggerController triggerController;
    public List<AudioClip> activateSounds;
    public List<AudioClip> disarmSounds;
    public List<TrapEffects> effectsToApply;
    public List<string> specialEffects;


    public bool trapSeen; // are we in direct line of sight of this object?

    [Tooltip("Whether or not to destory the trap after it has activated.")]
    public bool disableAfterUse = true;

    /// <summary>
    /// Reach in world units; telekinesisRange is added to it in both mouse handlers.
    /// </summary>
    public float clickDistance = 1.65f;


    // Collider on child objects won't trigger OnMouseDown, so we need to make use of proxies
    public void OnMouseDown()
    {
       
       // Only direct clicks are ignored when the pointer is over UI; proxy clicks get past this
       // check.
       if(!usingProxy && Tracker.ST.uiController.IsPointerOverUIObject())

        {
            return; 
        }

     
        // Both positions are compared as Vector2, so z is ignored.
        if (Vector2.Distance(Tracker.ST.player.transform.position, (Vector2)gameObject.transform.position) <= (clickDistance + Tracker.ST.spellDetails.telekinesisRange))
        {
            print("DISARMING");
            Tracker.ST.playerController.StopPlayerMovement(false, false);
            // Game time stops while the disarm panel is open.
            Time.timeScale = 0;
            
            Tracker.ST.uiController.disarmController.gameObject.SetActive(true);
            Tracker.ST.uiController.disarmController.ResetControllers();
            Tracker.ST.uiController.disarmController.trapController = this;
            Tracker.ST.uiController.disarmController.SetButtonStates("TRAP!", false, false, true, false, null, null);
            print("Set Disarm Buttons from Trap Controller");
            Tracker.ST.partyController.SetDisarmButtons();

        }

        // Cleared after every press so the next direct click is checked against the UI again.
        usingProxy = false;

    }

    public void OnMouseUp()
    {

        print("TRAP UP MOUSE");

        if (SceneController.sceneController.disableAllClicking == true || SceneController.sceneController.clickingDeactivated == true)
        {
            return; 
        }

        print("TX");



        // Out of reach: the player is sent toward the trap instead of opening the disarm panel.
        if (Vector2.Distance(Tracker.ST.player.transform.position, (Vector2)gameObject.transform.position) > (clickDistance + Tracker.ST.spellDetails.telekinesisRange))
        {
            print("ZOOM");
            Tracker.ST.playerController.StopPlayerMovement(false, false);
            Tracker.ST.playerController.clickDamper = 2;
            Tracker.ST.playerController.upClickDamper = 2;


            // The walk starts only if GF judges the area around the trap valid; otherwise the
            // player is merely stopped.
            if (GF.GetSurroundingValidity(transform.position))
            {
                    Tracker.ST.playerController.clickPointFloat = (Vector2)transform.position;
                    Tracker.ST.playerController.moveToTrap = true;
                    // Recorded on the player controller so the walk is tied to this trap.
                    Tracker.ST.playerController.moveToThisTrap = this;
                    Tracker.ST.playerController.movementList.Clear();

                    Tracker.ST.playerController.GoToLocation(true);


            }
        }
        else
        {
            // In reach: OnMouseDown runs while usingProxy is still true, so its UI check is
            // skipped.
            if (usingProxy)
            {
                OnMouseDown();
                usingProxy = false;
            }

        }

        usingProxy = false;


    }

        public void ActivateTrap(bool showTrapText)
        {


            print("Activating Trap: " + gameObject.name);
            print("Activating Trap: " + transform.parent.name); 
        // Read before the disabled check, so even a disabled trap updates trapSeen from its
        // secret's found flag.
        trapSeen = triggerController.secretLink.thisSecret.found;

        if (disabled == true)
        {
            return;
        }


        GF.PlayRandomSound(Tracker.ST.soundController.sfxPlayer, activateSounds, 1, 0);

        // Marked disabled before any damage is dealt, so any later call returns at the check
        // above.
        if (triggerController.neverDisable == false && disableAfterUse == true)
        {
            disabled = true;
            triggerController.secretLink.thisSecret.disabled = true;
        }


        // Example: numberToDamage 6 with four party members becomes 4; a negative value becomes 0.
        numberToDamage = Mathf.Clamp(numberToDamage, 0, Tracker.ST.partyController.partyMembers.Count);


        List<EntityStats> characterToDamage = new List<EntityStats>();

        if (damageCurrentInUI == true)
        {
            characterToDamage.Add(Tracker.ST.uiController.characterStats); // If we're damaging the current character (the one in the UI), add it to damage List
        }


        // Random picks repeat until enough distinct characters are listed; a character already
        // added from the UI counts toward the total.
        if (damageInOrder == false)
        {
            while (characterToDamage.Count < numberToDamage)
            {
                // select a random character from our party to damage
                int chosenCharacter = UnityEngine.Random.Range(0, Tracker.ST.partyController.partyMembers.Count);
                if (characterToDamage.Contains(Tracker.ST.partyController.allCharacterStats[chosenCharacter]) == false)
                {
                    characterToDamage.Add(Tracker.ST.partyController.allCharacterStats[chosenCharacter]);
                }


            }

        }
        else
        {
            // Takes the first numberToDamage entries of allCharacterStats, after any character
            // added from the UI.
            for (int i = 0; i < numberToDamage; i++)
            {

                characterToDamage.Add(Tracker.ST.partyController.allCharacterStats[i]);

            }
        }

        // Now that we have our characters in the list to damage, let's do so now

        for (int i = 0; i < characterToDamage.Count; i++)
        {

            // Dead characters stay in the list but take no damage, no effects and no icon flash.
            if (characterToDamage[i].entityController.combatController.isDead == false) // Check if character is dead or not.
            {

                print("Damaging " + characterToDamage[i].name);

                print(characterToDamage[i].name);

                /***************
               * Saving Throws 
               * ****************/

                float saveAttempt = 0;

                // Are we rolling a save? What kind?
                if (m_SaveType.ToString() == "Fear")
                {
                    saveAttempt = characterToDamage[i].resistFear;
                }
                else if (m_SaveType.ToString() == "Reflex")
                {
                    saveAttempt = characterToDamage[i].reflex;
                }
                else if (m_SaveType.ToString() == "Will")
                {
                    saveAttempt = characterToDamage[i].willpower;
                }

                // Roll a d20      

                saveAttempt += Mathf.RoundToInt(UnityEngine.Random.Range(1, 21));

                print("Save Attempt: " + saveAttempt);
                print("Difficulty: " + difficulty);

                // If we haven't seen the trap before, its effectively a 10 higher DC when saving against it
                if (trapSeen == false)
                {
                    // Example: reflex 4 plus a roll of 12 gives 16; if the trap is unseen that
                    // drops to 6, which fails against difficulty 12.
                    saveAttempt -= 10; 
                }

                // damage values
                dmgToDeal = UnityEngine.Random.Range(dmgMin, dmgMax + 1);

                // If we have any percentage damage, this overrides whatever we had
                if (dmgPercent > 0)
                {
                    // Example: totalMaxHP 40 with dmgPercent 0.25 gives 10, replacing the rolled
                    // value.
                    dmgToDeal = Mathf.RoundToInt(characterToDamage[i].totalMaxHP * dmgPercent);
                }




                // NO SUCCESS
                if (saveAttempt < difficulty)
                {

                    if (dmgPercent > 0)
                    {
                        dmgToDeal = Mathf.RoundToInt(characterToDamage[i].totalMaxHP * dmgPercent);
                    }


                    // Apply Effects
                    if (effectsToApply != null)
                    {
                        for (int v = 0; v < effectsToApply.Count; v++)
                        {
                            CalculateStatChanges(
       effectsToApply[v].abilityLvl,
       effectsToApply[v].debuffName,
       effectsToApply[v].debuff_name,
       effectsToApply[v].debuffType,
       characterToDamage[i].gameObject,
       effectsToApply[v].modAmount,
       effectsToApply[v].lowClamp,
       effectsToApply[v].highClamp,
       effectsToApply[v].overrideValue,
       effectsToApply[v].statModType,
       effectsToApply[v].ongoingEffect,
       effectsToApply[v].combatOnly,
       effectsToApply[v].cycleOnCaster);


                        }
                    }

                    if (specialEffects != null)
                    {
                        for (int v = 0; v < specialEffects.Count; v++)
                        {
                            GF.AttachEffectOutsideCombat(specialEffects[v], characterToDamage[i].gameObject, this); 
                        }
                    }


                }
                else // We succeeded with or save
                {

                    if (halfDamageOnSave == true)
                    {
                        // Integer division runs first, so 7 becomes 3.
                        dmgToDeal = Mathf.RoundToInt(dmgToDeal / 2);


                    
                                         // Apply Effects
                    if (effectsToApply != null)
                    {
                        for (int v = 0; v < effectsToApply.Count; v++)
                        {
                            CalculateStatChanges(
       effectsToApply[v].abilityLvl,
       effectsToApply[v].debuffName,
       effectsToApply[v].debuff_name,
       effectsToApply[v].debuffType,
       characterToDamage[i].gameObject,
       effectsToApply[v].modAmount,
       effectsToApply[v].lowClamp,
       effectsToApply[v].highClamp,
       effectsToApply[v].overrideValue,
       effectsToApply[v].statModType,
       effectsToApply[v].ongoingEffect,
       effectsToApply[v].combatOnly,
       effectsToApply[v].cycleOnCaster);


                        }
                    }

                    if (specialEffects != null)
                    {
                        for (int v = 0; v < specialEffects.Count; v++)
                        {
                            GF.AttachEffectOutsideCombat(specialEffects[v], characterToDamage[i].gameObject, this); 
                        }
                    }

                    }
                    else
                    {

                        // Without halfDamageOnSave, a successful save cancels damage and applies
                        // no effects.
                        dmgToDeal = 0;

                    }

                }






                if (dmgToDeal > 0)
                {

                    // The icon slot is found by the character's index in allCharacterStats, so
                    // that list and ui_playerSlots must line up.
                    Tracker.ST.uiController.BeginFlashCharacterIcon(Tracker.ST.uiController.ui_playerSlots[Tracker.ST.partyController.allCharacterStats.IndexOf(characterToDamage[i])], new Color(2f, 0f, 0f, 1f), 5f);
                    Tracker.ST.gameVariables.StartOutlineFlash(0, characterToDamage[i].entityController.combatController, characterToDamage[i].entityController.outlinerSpriteRenderer, new Color(1, 0f, 0f, 0.85f), 15, 1, 1.75f, true, false);


                    // For the first listed target, the player's own outline flashes as well.
                    if (i == 0)
                    {
                        Tracker.ST.gameVariables.StartOutlineFlash(0, characterToDamage[i].entityController.combatController, Tracker.ST.playerController.myEntityController.outlinerSpriteRenderer, new Color(1, 0f, 0f, 0.85f), 15, 1, 1.75f, true, false, 0f, 0f, 0f, true);
                    }
                }
                else 
                {

                    // A pale flash marks a target that took no damage before processing.
                    Tracker.ST.uiController.BeginFlashCharacterIcon(Tracker.ST.uiController.ui_playerSlots[Tracker.ST.partyController.allCharacterStats.IndexOf(characterToDamage[i])], new Color(0.8f, 0.8f, 1f, 0.5f), 5f);


                }




                // Final Damage Calculation //
                print("Preliminary Damage to deal: " + dmgToDeal);
                // Enum names are passed as strings, so renaming a DamageType or
                // SecondaryDamageType member changes what GF receives.
                dmgToDeal = (Mathf.RoundToInt(GF.DamageProcessor(characterToDamage[i], dmgToDeal, m_DamageType.ToString(), m_SecondaryDamageType.ToString())));



                print("Final DamageToDeal: " + dmgToDeal);
                GF.CalcualteHPLoss(characterToDamage[i], dmgToDeal);

                // CHeck for Deaths
                if (characterToDamage[i].hitPoints <= 0 && characterToDamage[i].totalHitPoints <= 0)
                {


                    characterToDamage[i].entityController.combatController.isDead = true;

                    // Tally Death
                    if (characterToDamage[i].entityController.isHero == true)
                    {
                        // Only heroes count toward the tracked death total.
                        Tracker.ST.gameVariables.myVariables.statTracker.deaths += 1;
                    }

                    characterToDamage[i].entityController.ClearDeadCampRoles();

                }

            } // END IF CHARACTER IS DAMAGED

        } // END FOR CHARACTER IN PARTY LOOP

        if (showTrapText == true) {
            Tracker.ST.gameVariables.TriggerPopUp("Trap", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1f, Color.red, Color.black, true);
        }

            Tracker.ST.uiController.UpdateStatSlider();
            Tracker.ST.uiController.UpdateStatSlider();


            // Same condition as at the start, so a trap marked disabled there is also hidden here.
            if (triggerController.neverDisable == false && disableAfterUse == true)
            {
                DisableTrap();
            }


            // Runs once, after every target has been processed.
            Tracker.ST.partyController.CheckForPartyDeath();

        }



    
    /// <summary>
    /// Marks the trap and its secret as disabled, destroyed and found, hides the highlighter and
    /// the trigger, plays a disarm sound, then deactivates the parent object, which also
    /// deactivates this trap's object.
    /// </summary>
    public void DisableTrap()
    {
        disabled = true;
        triggerController.secretLink.thisSecret.disabled = true;
        triggerController.secretLink.thisSecret.destroyed = true;
        triggerController.secretLink.thisSecret.found = true;
        triggerController.secretLink.highlighter.SetActive(false);

        triggerController.gameObject.SetActive(false);
        GF.PlayRandomSound(Tracker.ST.soundController.sfxPlayer, disarmSounds, 1, 0);
        transform.parent.gameObject.SetActive(false);
    }


    // Randomize the trap
    public void RandomizeTrap()
    {

        // Everything below scales with this level; at level 0, dmgMin and dmgMax are both 0 and
        // the target count is 1.
        int sceneLevel = SceneController.sceneController.sceneLevel; 

        // Example: level 3 gives Random.Range(1, 5), so 1 to 4 targets; the clamp keeps the count
        // between 1 and 6.
        numberToDamage = Mathf.Clamp(UnityEngine.Random.Range(1, 2 + sceneLevel), 1, 6);



        // Random.Range(0, 2) returns 0 or 1, so this is an even chance.
        bool halfOnSave = Convert.ToBoolean(UnityEngine.Random.Range(0, 2));
        halfDamageOnSave = halfOnSave;

        dmgMin = 1 * sceneLevel;
        dmgMax = 5 * sceneLevel;

        // choose my damage Type

        int combatDamageType = UnityEngine.Random.Range(0, 2);
        // Yields 0 to 9, so the override below has a one-in-ten chance.
        int mistOrAcid = UnityEngine.Random.Range(0, 10);


        if (combatDamageType == 0)
        {
            m_SaveType = SaveType.Reflex;
            // Values 1 to 4 cover Slashing through Acid and skip None at 0.
            m_DamageType = (DamageType)UnityEngine.Random.Range(1, 5); // so we don't get nothin
            m_SecondaryDamageType = SecondaryDamageType.None;
        }
        else if (combatDamageType == 1)
        {
            m_SaveType = SaveType.Reflex;
            m_DamageType = DamageType.None;
            // Values 1 to 9 cover Magic through Acid and skip None at 0.
            m_SecondaryDamageType = (SecondaryDamageType)UnityEngine.Random.Range(1, 10); // so we don't get none
        }

        // we have two different chance for acid and mist
        if (mistOrAcid == 9)
        {
            m_SaveType = SaveType.Reflex;
            m_DamageType = (DamageType)UnityEngine.Random.Range(1, 5); 
            m_SecondaryDamageType = (SecondaryDamageType)UnityEngine.Random.Range(1, 10);
        }

    }



    /// <summary>
    /// Adds a StatChange component to the receiver, fills its stat block from the given names and
    /// amounts, registers it globally, then starts it. modAmount needs at least as many entries as
    /// debuffType.
    /// </summary>
    public StatChange CalculateStatChanges(int abilityLvl, string debuffName, string debuff_name, List<string> debuffType, GameObject reciever, List<float> modAmount, float lowClamp, float highClamp, float overrideValue, string statModType, bool ongoingEffect, bool combatOnly, bool cycleOnCaster)
    {
        CombatController combatController = reciever.GetComponent<CombatController>();
        EntityStats recieverStats = reciever.GetComponent<EntityStats>();


        StatChange statChange = reciever.AddComponent<StatChange>();
        statChange.entityStats = recieverStats; 
        print(statChange.name);
        // The icon is built before the combat-controller check, so combatController may be null
        // here.
        SpriteRenderer iconPlayerSprite = GF.GenerateBuffDebuff(debuff_name, combatController).GetComponent<SpriteRenderer>();
      
        // Set the recievers stats
        if (combatController == null)
        {
            // For a receiver without a CombatController, item-holder stats are linked only when it
            // also carries a WeaponController.
            if (reciever.GetComponent<WeaponController>() != null)
            {
                statChange.itemHolderStats = reciever.GetComponent<ItemHolder>();
            }
        }



        statChange.attachedTo = reciever;




        // DEBUFF TYPES //
        for (int i = 0; i < debuffType.Count; i++)
        {

            // A zero overrideValue means "no override", so an override of exactly 0 cannot be set.
            if (overrideValue == 0)
            {

                // Reflection: each debuffType entry must name a public field on SB's type that
                // accepts a float, or GetField returns null and SetValue throws. Example: clamping
                // 15 to the range 0 to 10 stores 10.
                statChange.SB.GetType().GetField(debuffType[i]).SetValue(statChange.SB, Mathf.Clamp(modAmount[i], lowClamp, highClamp));

            }
            else // We're overriding the value
            {
                statChange.SB.GetType().GetField(debuffType[i]).SetValue(statChange.SB, overrideValue);



            }



        }




        if (ongoingEffect == true)
        {
            statChange.SB.ongoingEffect = true;
            // Uses the first debuffType entry, so an ongoing effect needs a non-empty list.
            statChange.SB.ongoingEffectName = debuffType[0];




        }


        // The receiver is recorded as its own caster.
        statChange.caster = reciever;
        statChange.cycleOnCaster = cycleOnCaster;

        statChange.SB.statTimer = GF.GetLevelingCurve(1.25f, abilityLvl, 1, 9999);

        statChange.buffController = Tracker.ST.buffController;

        statChange.icons.Add(iconPlayerSprite);
        statChange.SB.statChangeTitle = debuffName;
        statChange.SB.statModType = statModType;
        statChange.clearAtEndOfCombat = combatOnly; 

        // Registered in the global list before Awake and Initiate, which run only after every
        // field is set.
        Tracker.ST.gameVariables.globalStatChangesList.Add(statChange);

        statChange.Awake();
        statChange.Initiate(); 

        return statChange;
    }


    /// <summary>
    /// Member order matters: RandomizeTrap casts integers to these values and treats 0 as None.
    /// </summary>
    public enum DamageType
    {

        None,
        Slashing,
        Piercing,
        Blunt,
        Acid

    }

    public enum SecondaryDamageType
    {

        None,
        Magic,
        Earth,
        Fire,
        Ice,
        Shock,
        Poison,
        Holy,
        Generic,
        Acid

    }


    /// <summary>
    /// ActivateTrap matches these by name, so a renamed member would leave the save as a bare d20
    /// roll.
    /// </summary>
    public enum SaveType
    {
        Reflex,
        Will,
        Fear

    }


}
