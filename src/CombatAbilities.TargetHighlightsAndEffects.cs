/*
 * Highlights selectable combat targets and attaches status effects to defenders. The three Show
 * methods first clear existing outlines and the secondary highlighter holder, and can drop an
 * attack-options marker at the origin. They then take candidates from combatCycler's lists
 * according to the acting entity's side, drop hidden ones, and test the rest for range and line of
 * sight. Each target that passes gets a cyan outline through ActivateOutlineFlash and is added to
 * highlightedOpponents. ActivateOutlineFlash sets outline shader properties on a sprite renderer
 * and can hand off to FadeOutline, which eases the alpha in real time. AttachWeaponEffect and
 * AttachSpellEffect each add a StatChange to the defender, fill in its SB fields, attach an icon
 * from the null buff prefab, and call Initiate last.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/*
* Title: CombatAbilities.cs
* Description: Handles Combat Abilities - buffs, debuffs, and spells
*/


public partial class CombatAbilities : MonoBehaviour
{
    //Stolen from combatcontroller, fusing Move and Attack methods - draws outlines for all options
    public void ShowPetrifiedEntities(Vector2 fromThisPosition, CombatController cC, bool showHighlighters, bool ignoreLOS, bool highlightAllLiving)
    {
        print("SHOW ALLEID ENTITIES");
        // Clears outlines left by an earlier highlight pass before any new ones are drawn.
        DisableOutliners(true);

        // The origin is rounded to the nearest grid cell, so (3.6, -1.2) becomes (4, -1, 0) before
        // z is overwritten.
        Vector3 moveToLocation = Vector3Int.RoundToInt(fromThisPosition);
        //Allies are on top
        moveToLocation[2] = -1;

        // Runs before a new marker is parented to the secondary holder below, which is the same
        // holder it is given for clearing.
        EmptySecondaryHighlightHolder();

        //Instantiate highlighter options of all possible attacks that you can choose from

        if (showHighlighters)
        {
            // The marker sits at the unrounded fromThisPosition and is parented under
            // combatCycler.secondaryHighlighterHolder.
            GameObject o = Resources.Load("Prefabs/Highlighters/attack_options_highlighter") as GameObject;
            GameObject highlighter = Instantiate(o, fromThisPosition, Quaternion.identity);
            highlighter.transform.SetParent(combatCycler.secondaryHighlighterHolder.transform);
        }


        //Check to see all living opponents in a list.
        //If an opponent exists at the attackable location, give the outline cyan to signify that it is an option if selected
        List<GameObject> opponentsList = new List<GameObject>();


        // Picks whichever list contains the current entity, so candidates come from the acting
        // entity's own side. If the entity is in neither list, opponentsList stays empty and
        // nothing is highlighted.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity))
        {
            opponentsList = combatCycler.enemiesList;
        }
        else if (combatCycler.heroesList.Contains(combatCycler.currentEntity))
        {
            opponentsList = combatCycler.heroesList;
        }

        foreach (GameObject target in opponentsList)
        {
            // Only petrified entities pass. Each target must also be in allEntitiesList, because
            // its index there selects the matching entry in allCombatController.
            if (combatCycler.allCombatController[combatCycler.allEntitiesList.IndexOf(target)].entityController.entityState.petrified)
            {
                print("Checking each living entity for attack vulnerability");

                // Hidden entities are skipped even when highlightAllLiving is set.
                if (!combatCycler.allCombatController[combatCycler.allEntitiesList.IndexOf(target)].hidden)
                {

                    // A target qualifies when it is in range of the rounded origin and the sight
                    // check passes, with ignoreLOS forwarded to that check. When
                    // highlightAllLiving is true, it qualifies with no range or sight test.
                    if (/*Check for any living opponents in the way of your attack*/
                    (combatCycler.IsMyTargetInRange(moveToLocation, target) &&
                    /*Check white flag for line of sight*/
                    combatCycler.DoIHaveLineOfSight(combatCycler.currentEntity, moveToLocation, target, Vector3Int.RoundToInt(target.transform.position), ignoreLOS)) || highlightAllLiving
                    )
                    {
                        print("THIS DUDE IS VULNERABLE");
                        // The outline is driven by the target's own CombatController, fetched
                        // here.
                        cC = target.GetComponent<CombatController>();
                        // The call uses zero delay and a 0.01 s duration with fadeAway and
                        // turnOffAtEnd both false. The cyan outline therefore appears at size 1
                        // and alpha 1 and stays on after the coroutine ends.
                        StartCoroutine(ActivateOutlineFlash(0f,
                            cC,
                            cC.entityController.outlinerSpriteRenderer, new Color(0, 1, 1, 1), 1, 1, 0.01f, false, false, 0, 0, 0));
                        // Targets are appended to highlightedOpponents here; this method never
                        // clears that list.
                        combatCycler.highlightedOpponents.Add(target);
                    }
                }
            }
        }
    }



    /// <summary>
    /// Follows the same flow as ShowPetrifiedEntities, minus the petrified filter. Every non-hidden
    /// entity on the acting side that is in range and in sight gets the cyan outline, or every
    /// non-hidden one when highlightAllLiving is true.
    /// </summary>
    public void ShowAlliedEntities(Vector2 fromThisPosition, CombatController cC, bool showHighlighters, bool ignoreLOS, bool highlightAllLiving)
    {
        print("SHOW ALLEID ENTITIES");
        DisableOutliners(true);

        Vector3 moveToLocation = Vector3Int.RoundToInt(fromThisPosition);
        //Allies are on top
        moveToLocation[2] = -1;

        EmptySecondaryHighlightHolder();

        //Instantiate highlighter options of all possible attacks that you can choose from

        if (showHighlighters)
        {
            GameObject o = Resources.Load("Prefabs/Highlighters/attack_options_highlighter") as GameObject;
            GameObject highlighter = Instantiate(o, fromThisPosition, Quaternion.identity);
            highlighter.transform.SetParent(combatCycler.secondaryHighlighterHolder.transform);
        }


        //Check to see all living opponents in a list.
        //If an opponent exists at the attackable location, give the outline cyan to signify that it is an option if selected
        List<GameObject> opponentsList = new List<GameObject>();


        // As above, the list holding the current entity supplies the candidates, so the side is
        // chosen by membership, not by any flag.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity))
        {
            opponentsList = combatCycler.enemiesList;
        }
        else if (combatCycler.heroesList.Contains(combatCycler.currentEntity))
        {
            opponentsList = combatCycler.heroesList;
        }

        foreach (GameObject target in opponentsList)
        {
            print("Checking each living entity for attack vulnerability");

            // Looking up the controller by index depends on the target being in allEntitiesList.
            if (!combatCycler.allCombatController[combatCycler.allEntitiesList.IndexOf(target)].hidden)
            {

                if (/*Check for any living opponents in the way of your attack*/
                (combatCycler.IsMyTargetInRange(moveToLocation, target) &&
                /*Check white flag for line of sight*/
                combatCycler.DoIHaveLineOfSight(combatCycler.currentEntity, moveToLocation, target, Vector3Int.RoundToInt(target.transform.position), ignoreLOS)) || highlightAllLiving
                )
                {
                    print("THIS DUDE IS VULNERABLE");
                    cC = target.GetComponent<CombatController>();
                    StartCoroutine(ActivateOutlineFlash(0f,
                        cC,
                        cC.entityController.outlinerSpriteRenderer, new Color(0, 1, 1, 1), 1, 1, 0.01f, false, false, 0, 0, 0));
                    // Each qualifying target is added again on every call, since nothing here
                    // removes earlier entries.
                    combatCycler.highlightedOpponents.Add(target);
                }
            }
        }
    }


    /// <summary>
    /// Follows the same flow again, but the candidates are the dead members of the acting entity's
    /// side, and highlightAllDead bypasses the range and sight tests.
    /// </summary>
    public void ShowDeadEntities(Vector2 fromThisPosition, CombatController cC, bool showHighlighters, bool ignoreLOS, bool highlightAllDead)
    {
        print("SHOW ALLEID ENTITIES");
        DisableOutliners(true);

        Vector3 moveToLocation = Vector3Int.RoundToInt(fromThisPosition);
        //Allies are on top
        moveToLocation[2] = -1;

        EmptySecondaryHighlightHolder();

        //Instantiate highlighter options of all possible attacks that you can choose from

        if (showHighlighters)
        {
            GameObject o = Resources.Load("Prefabs/Highlighters/attack_options_highlighter") as GameObject;
            GameObject highlighter = Instantiate(o, fromThisPosition, Quaternion.identity);
            highlighter.transform.SetParent(combatCycler.secondaryHighlighterHolder.transform);
        }


        //Check to see all dead entities in a list.
        //If an entity exists at the attackable location, give the outline cyan to signify that it is an option if selected
        List<GameObject> opponentsList = new List<GameObject>();


        // Membership in enemiesList or heroesList decides the side. The matching deadEnemiesList
        // or deadHeroesList then supplies the candidates.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity))
        {
            opponentsList = combatCycler.deadEnemiesList;
        }
        else if (combatCycler.heroesList.Contains(combatCycler.currentEntity))
        {
            opponentsList = combatCycler.deadHeroesList;
        }

        foreach (GameObject target in opponentsList)
        {
            print("Checking each living entity for attack vulnerability");

            // Dead entities must still be in allEntitiesList for their controller to be found for
            // the hidden check.
            if (!combatCycler.allCombatController[combatCycler.allEntitiesList.IndexOf(target)].hidden)
            {

                // Range and line of sight are measured to the dead entity's current rounded
                // position, the same way as for living targets.
                if (/*Check for any living opponents in the way of your attack*/
                (combatCycler.IsMyTargetInRange(moveToLocation, target) &&
                /*Check white flag for line of sight*/
                combatCycler.DoIHaveLineOfSight(combatCycler.currentEntity, moveToLocation, target, Vector3Int.RoundToInt(target.transform.position), ignoreLOS)) || highlightAllDead
                )
                {
                    print("THIS DUDE IS VULNERABLE");
                    cC = target.GetComponent<CombatController>();
                    StartCoroutine(ActivateOutlineFlash(0f,
                        cC,
                        cC.entityController.outlinerSpriteRenderer, new Color(0, 1, 1, 1), 1, 1, 0.01f, false, false, 0, 0, 0));
                    combatCycler.highlightedOpponents.Add(target);
                }
            }
        }
    }

    /// <summary>
    /// Sprite Renderer, Outline Color, Outline Size, Alpha, Duration
    /// </summary>
    public IEnumerator ActivateOutlineFlash(float delay, CombatController cC,
        SpriteRenderer sR, Color outlineColor, float outlineSize, float alphaValue, float duration,
        bool turnOffAtEnd = false, bool fadeAway = true, float fadeSpeed = 3, float fadeStart = 1, float fadeEnd = 0.35f)
    {
        // A hidden entity gets no outline. This is checked once, before the delay, and not again
        // after it.
        if (cC != null && cC.hidden)
            yield break;

        // Real-time waits keep the flash running even when Time.timeScale is zero or reduced.
        yield return new WaitForSecondsRealtime(delay);

        // Checked after the wait because the renderer may have been destroyed in the meantime;
        // Unity's overloaded null test is true for destroyed objects.
        if (sR == null)
            yield break;

        // The outline object is switched on whether or not a controller was given.
        if (cC != null)
        {
            sR.gameObject.SetActive(true);
        }
        else
        {
            sR.gameObject.SetActive(true);
        }


        // The outline copies the current sprite so its shape matches. Without a controller, the
        // renderer's parent must carry a ProjectileController to supply that sprite.
        if (cC != null)
        {
            sR.sprite = cC.mySpriteRenderer.sprite;
        }
        else
        {
            sR.sprite = sR.transform.parent.GetComponent<ProjectileController>().mySpriteRenderer.sprite;
        }

        // The shader property names come from Tracker.ST.gameVariables, so the material must
        // expose properties under those names for color, size and alpha.
        sR.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, outlineColor);
        sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, outlineSize);
        sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, alphaValue);
        if (cC != null)
        {
            // Mirrors the entity's facing so the outline lines up with a flipped sprite.
            // Projectiles keep whatever flipX the renderer already had.
            sR.flipX = cC.entityController.mySpriteRenderer.flipX;
        }
        // The outline holds at alphaValue for duration seconds of real time before any hiding or
        // fading.
        yield return new WaitForSecondsRealtime(duration);

        if (sR == null)
            yield break;

        // turnOffAtEnd deactivates the object, but a fade can still be started on it afterwards,
        // because the coroutine runs on this component, not on the renderer.
        if (turnOffAtEnd)
        {
            sR.gameObject.SetActive(false);
        }
        if (fadeAway)
        {
            // Argument order matters here: fadeEnd goes to amountToFadeIn and fadeStart to
            // startingFade. With the defaults, the alpha eases from 1 down to 0.35 at 3 units per
            // second, which takes about 0.22 s.
            StartCoroutine(FadeOutline(sR, fadeSpeed, fadeEnd, fadeStart, outlineColor));
        }
    }



    /// <summary>
    /// Sprite renderer, FadeSpeed (1x - 10x), Amount To Fade In, Starting Point For Fade In, The Outline Color
    /// </summary>
    public IEnumerator FadeOutline(SpriteRenderer sR, float speed, float amountToFadeIn, float startingFade, Color inputColor)
    {
        // MoveTowards never overshoots, so startingFade lands exactly on amountToFadeIn and the
        // exact != test ends the loop. If the two values are already equal, nothing runs. Speed
        // must be positive, or the target is never reached.
        while (startingFade != amountToFadeIn)
        {
            // Each step moves by speed times the unscaled frame time. For example, speed 3 at 0.02
            // s per frame moves the alpha by 0.06 per step.
            startingFade = Mathf.MoveTowards(startingFade, amountToFadeIn, speed * Time.unscaledDeltaTime);
            sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, startingFade);
            // Waits at least 0.01 s of real time between steps, unaffected by timeScale.
            yield return new WaitForSecondsRealtime(0.01f);
        }

        print("Finished Outline Fade");
    }




    //Applies the weapon effect
    public void AttachWeaponEffect(WeaponController weaponController, GameObject defender, CombatController defenderController, float vulnerability, float timerStart, string effectName, bool onGoingEffect, string statChangeTitle, string damageType, float minDmg, float maxDmg, string statModType)
    {
        // The new StatChange is not taken from AddComponent's return value. Instead, the next line
        // reads the last entry of the defender's entityStats.statChange list, so that list must
        // already end with the new component.
        defender.AddComponent<StatChange>();
        StatChange sC = defenderController.entityStats.statChange[defenderController.entityStats.statChange.Count - 1];
        // The weapon's ItemHolder supplies the item whose attribute modifiers decide which ongoing
        // effects are switched on.
        ItemBase i = weaponController.gameObject.GetComponent<ItemHolder>().itemBase;
        sC.attachedTo = defender;
        sC.SB.statTimer = timerStart;
        sC.buffController = combatCycler.buffController;
        sC.SB.visibleEffect = true;
        sC.SB.effectName = effectName;
        // Each effect gets its own icon object from the null buff prefab. It is parented to the
        // defender's buffHolder and tracked both in defenderController.buffs and, further down, in
        // sC.icons.
        GameObject g = Resources.Load("Prefabs/Effects/Buffs/buff_null_1-1") as GameObject;
        SpriteRenderer sR = Instantiate(g, Vector3.zero, Quaternion.identity).GetComponent<SpriteRenderer>();
        // Passing true for worldPositionStays keeps the icon at the world origin where Instantiate
        // placed it, rather than moving it to the holder's position.
        sR.transform.SetParent(defenderController.buffHolder, true);
        defenderController.buffs.Add(sR);
        print("Ongoing Damage: "+onGoingEffect);
        // Everything in this block, including vulnerabilityToDmg, is set only for ongoing effects.
        // A one-off effect leaves those SB fields untouched.
        if (onGoingEffect)
        {
            print("f222gdfgrgg");
            sC.SB.ongoingEffect = true;
            sC.SB.minDamagePerTurn = minDmg;
            sC.SB.maxDamagePerTurn = maxDmg;
            // effectName selects which damage type counts. Every modifier on the item with a
            // positive value of that type applies the effect, so several matching modifiers stack.
            for (int j = 0; j < i.itemAttributeModifiers.Count; j++)
            {
                if (effectName == "on_fire_1-1")
                {
                    if (i.itemAttributeModifiers[j].modFireDamage > 0)
                    {
                        print("DOING FIRE");
                        sC.SB.ongoingDamage = true;
                    }
                }
                else if (effectName == "chilled_1-1")
                {
                    if (i.itemAttributeModifiers[j].modIceDamage > 0)
                    {
                        print("DOING ICE");
                        // Each matching modifier subtracts its ice damage divided by 3 from
                        // movement and its full ice damage from dodge. For example, 9 ice gives -3
                        // movement and -9 dodge. anim.speed is halved on every match, so two
                        // matches leave it at 0.25 of its starting value.
                        sC.SB.modMovementRate -= (i.itemAttributeModifiers[j].modIceDamage / 3);
                        sC.SB.modDodge -= i.itemAttributeModifiers[j].modIceDamage;
                        defenderController.speedModifier = 0.5f;
                        defenderController.anim.speed *= 0.5f;

                        defenderController.chilled = true;
                    }
                }
                else if (effectName == "poisoned_1-1")
                {
                    if (i.itemAttributeModifiers[j].modPoisonDamage > 0)
                    {
                        print("DOING POSION");
                        sC.SB.ongoingDamage = true;
                        sC.SB.cycleEveryTurn = true;
                        // Poison also sets cycleEveryTurn and adds sC to the global stat change
                        // list, once for each matching modifier.
                        Tracker.ST.gameVariables.globalStatChangesList.Add(sC);
                        if (combatCycler.heroesList.Contains(defender))
                        {
                            if (!defenderController.summoned && !combatCycler.alliesList.Contains(defender))
                            {
                                // Only non-summoned heroes outside alliesList have their UI slot
                                // tinted. The slot index comes from matching defender.name against
                                // the hero database, so the object name must match a hero entry.
                                Tracker.ST.uiController.ui_playerSlots[Parser.GetHeroNum(Tracker.ST.database._heroBase, defender.name)].GetComponent<UnityEngine.UI.Image>().color = Tracker.ST.partyController.poisonedTint;

                            }
                        }
                        defenderController.poisoned = true;

                    }
                }
            }
            //Check if the weapon has had anything attack modifications applied due to passive perks, apply those
            if (weaponController != null)
            {
                if (weaponController.entityController != null)
                {
                    if (weaponController.entityController.entityStats != null)
                    {
                        ItemHolder holder = weaponController.GetComponent<ItemHolder>();
                        if (weaponController != null)
                        {
                            if (weaponController.entityController != null)
                            {
                                if (holder != null)
                                {
                                    // The weapon item's secondary damage type also switches
                                    // effects on, regardless of effectName. Fire enables ongoing
                                    // damage; Poison enables ongoing damage and per-turn cycling.
                                    if (holder.itemBase.m_SecondaryDamageType.ToString() == "Fire")
                                    {
                                        sC.SB.ongoingDamage = true;
                                    }
                                    else if (holder.itemBase.m_SecondaryDamageType.ToString() == "Poison")
                                    {
                                        sC.SB.ongoingDamage = true;
                                        sC.SB.cycleEveryTurn = true;
                                    }
                                }
                            }
                        }

                        // Stat changes held on the weapon's ItemHolder are scanned with the same
                        // per-effect rules as the item's own modifiers, so their modifiers can
                        // enable or stack the same effects.
                        for (int j = 0; j < holder.statChange.Count; j++)
                        {
                            if (holder.statChange[j] != null) // If there is a stat change, which was applied in the perkAbilities script, apply its item attribute modifiers
                            {
                                for (int jj = 0; jj < holder.statChange[j].SB.itemAttributeModifiers.Count; jj++)
                                {
                                    if (holder.statChange[j].SB.itemAttributeModifiers[jj] != null)
                                    {
                                        if (effectName == "on_fire_1-1")
                                        {
                                            if (holder.statChange[j].SB.itemAttributeModifiers[jj].modFireDamage > 0)
                                            {
                                                print("DOING FIRE");
                                                sC.SB.ongoingDamage = true;
                                            }
                                        }
                                        else if (effectName == "chilled_1-1")
                                        {
                                            if (holder.statChange[j].SB.itemAttributeModifiers[jj].modIceDamage > 0)
                                            {
                                                print("DOING ICE");
                                                sC.SB.modMovementRate -= holder.statChange[j].SB.itemAttributeModifiers[jj].modIceDamage / 3;
                                                sC.SB.modDodge -= holder.statChange[j].SB.itemAttributeModifiers[jj].modIceDamage;
                                                defenderController.speedModifier = 0.5f;
                                                defenderController.anim.speed *= 0.5f;

                                                defenderController.chilled = true;
                                            }
                                        }
                                        else if (effectName == "poisoned_1-1")
                                        {
                                            if (holder.statChange[j].SB.itemAttributeModifiers[jj].modPoisonDamage > 0)
                                            {
                                                print("DOING POSION");
                                                sC.SB.ongoingDamage = true;
                                                sC.SB.cycleEveryTurn = true;
                                                Tracker.ST.gameVariables.globalStatChangesList.Add(sC);
                                                if (combatCycler.heroesList.Contains(defender))
                                                {
                                                    if (!defenderController.summoned && !combatCycler.alliesList.Contains(defender))
                                                    {
                                                        Tracker.ST.uiController.ui_playerSlots[Parser.GetHeroNum(Tracker.ST.database._heroBase, defender.name)].GetComponent<UnityEngine.UI.Image>().color = Tracker.ST.partyController.poisonedTint;
                                                    }
                                                }
                                                // As with the item's own modifiers, both the chill
                                                // and the poison branches here change the defender
                                                // directly, not just the stat change.
                                                defenderController.poisoned = true;
                                            }
                                        }


                                    }
                                }
                            }
                        }
                    }
                }
            }


            sC.SB.vulnerabilityToDmg = vulnerability;
        }

        sC.icons.Add(sR);
        sC.SB.statChangeTitle = statChangeTitle;
        sC.SB.damageType = damageType;
        sC.SB.statModType = statModType;

        // The enhancer comes from combatCalculator.attackerWeapon, not from the weaponController
        // argument. If a StatChange is found there, it is linked to the new effect.
        StatChange weaponSC = combatCalculator.attackerWeapon.GetComponent<StatChange>();
        if (weaponSC != null)
        {
            sC.myEnhancer = weaponSC;
        }

        // Initiate runs last, after every SB field and the icon have been set.
        sC.Initiate();
    }


    //Attaches a status effect to a target defender
    public StatChange AttachSpellEffect(SpellBase spellBase, GameObject defender, CombatController defenderController, float vulnerability, float breakDiff, float timerStart, string effectName, bool onGoingEffect, bool onGoingDamage, string statChangeTitle, string damageType, string statModType, int minDamage, int maxDamage)
    {
        print("Attaching spell effect");


        //Add a stat change component to the defender
        defender.AddComponent<StatChange>();
        // As in AttachWeaponEffect, the newest entry in the list is taken to be the component just
        // added.
        StatChange sC = defenderController.entityStats.statChange[defenderController.entityStats.statChange.Count - 1];
        sC.attachedTo = defender;
        // The duration is extended by the acting entity's transmutation bonus from
        // combatCycler.currentEntityStats. For example, timerStart 3 with modTransmutationMagic 2
        // gives 5.
        sC.SB.statTimer = timerStart + combatCycler.currentEntityStats.modTransmutationMagic;
        sC.buffController = combatCycler.buffController;
        // Constricted, silenced and rooted effects are marked not visible, and every other name is
        // visible. An icon object is still created below for all of them.
        sC.SB.visibleEffect = ((effectName != "constricted_1-1") && (effectName != "silenced_1-1") && (effectName != "rooted_1-1"));
        sC.SB.effectName = effectName;

        //Setup the visual aspects of the spell effect
        //Attach the prefab to the defender
        GameObject g = Resources.Load("Prefabs/Effects/Buffs/buff_null_1-1") as GameObject;
        SpriteRenderer sR = Instantiate(g, Vector3.zero, Quaternion.identity).GetComponent<SpriteRenderer>();
        sR.transform.SetParent(defenderController.buffHolder, true);
        defenderController.buffs.Add(sR);

        //If it is a persistent spell
        if (onGoingEffect)
        {
            sC.SB.ongoingEffect = true;
            sC.SB.ongoingDamage = onGoingDamage;
            // For mana_fire, the damage range goes to the mana fields instead of the regular
            // per-turn damage fields.
            if (effectName != "mana_fire_1-1")
            {
                sC.SB.minDamagePerTurn = minDamage; //Apply the min damage - this will be divided when it is applied
                sC.SB.maxDamagePerTurn = maxDamage; //Apply the max damage
            }
            else
            {
                sC.SB.minManaDamagePerTurn = minDamage;
                sC.SB.maxManaDamagePerTurn = maxDamage;
            }
            sC.SB.vulnerabilityToDmg = vulnerability;
        }

        //Check for effect specific modifications
        if (effectName == "chilled_1-1")
        {
            // Defenders with cannotBeChilled, or a Fire or Lava body type, skip every chill
            // change. The icon and the ongoing settings above are already applied by then.
            if(!defenderController.entityStats.cannotBeChilled && defenderController.featController.m_BodyType.ToString() != "Fire" && defenderController.featController.m_BodyType.ToString() != "Lava")
            {
            print("DOING ICE");
            sC.clearAtEndOfCombat = true;
            sC.spellBase = spellBase;
            // Chill strength is iceDmg plus iceMult times the spell level, clamped to
            // 1..cappedLevel. For example, iceDmg 6, iceMult 2, level 4, bonus 1 and cap 3 give 6
            // + 2*3 = 12, so movement drops by 4 and dodge by 12.
            sC.SB.modMovementRate -= Mathf.RoundToInt((spellBase.iceDmg + (spellBase.iceMult * Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel)) ) / 3);
            sC.SB.modDodge -= Mathf.RoundToInt(spellBase.iceDmg + (spellBase.iceMult * Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel)));
            defenderController.speedModifier = 0.5f;
            defenderController.anim.speed *= 0.5f;

            defenderController.chilled = true;

            // Freezing needs the spell's freeze flag and a defender that can be frozen. It adds
            // the same chill strength to frozen.
            if(spellBase.freeze && !defenderController.entityStats.cannotBeFrozen)
            {
                print("Freezing");
                sC.SB.frozen += Mathf.RoundToInt(spellBase.iceDmg + (spellBase.iceMult * Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel)));
                // Animation is stopped only while the defender still has hit points.
                if (defenderController.entityStats.totalHitPoints > 0)
                    defenderController.anim.speed = 0;

                // Freezing reverts every stat change on the defender whose damageType is Fire.
                for(int i = 0; i < defenderController.entityStats.statChange.Count; i++)
                {
                    if(defenderController.entityStats.statChange[i].SB.damageType == "Fire")
                    {
                        defenderController.entityStats.statChange[i].ReturnStatsToNormal();
                    }
                }
            }

            sC.clearAtEndOfCombat = true;
            }
        }
        else if (effectName == "poisoned_1-1")
        {
            // Spell poison sets per-turn cycling, but unlike the weapon path it does not add sC to
            // the global stat change list.
            sC.SB.cycleEveryTurn = true;
            defenderController.poisoned = true;
            if (combatCycler.heroesList.Contains(defender))
            {
                // This check uses heroSummoned, where the weapon path uses summoned, before
                // tinting the hero's UI slot.
                if (!defenderController.heroSummoned && !combatCycler.alliesList.Contains(defender))
                {
                    Tracker.ST.uiController.ui_playerSlots[Parser.GetHeroNum(Tracker.ST.database._heroBase, defender.name)].GetComponent<UnityEngine.UI.Image>().color = Tracker.ST.partyController.poisonedTint;
                }
            }
        }
        else if (effectName == "on_fire_1-1")
        {
            sC.clearAtEndOfCombat = true;
        }
        else if (effectName == "mana_fire_1-1")
        {
            sC.clearAtEndOfCombat = true;
        }
        else if (effectName == "constricted_1-1")
        {
            // Constriction stores lastEffect on sC, adds one rooted stack and is cleared at the
            // end of combat.
            sC.effect = lastEffect;
            sC.SB.rooted++;
            sC.clearAtEndOfCombat = true;

            // Defenders immune to rooting keep the component and its icon, but both the timer and
            // the rooted count are set to zero.
            if (defenderController.entityStats.cannotBeRooted)
            {
                sC.SB.statTimer = 0;
                sC.SB.rooted = 0;
            }

            // A crevice at the defender's position adds 5 to both ends of the damage range, so
            // 3..6 becomes 8..11. This happens even when onGoingEffect is false.
            if (CheckForCrevice(defender.transform.position) != null)
            {
                sC.SB.minDamagePerTurn += 5;
                sC.SB.maxDamagePerTurn += 5;
            }
            sC.clearAtEndOfCombat = true;
        }
        else if (effectName == "silenced_1-1")
        {
            // Silence stores lastEffect on sC and adds one silenced stack.
            sC.effect = lastEffect;
            sC.SB.silenced++;
            sC.clearAtEndOfCombat = true;
            sC.clearAtEndOfCombat = true;
        }



        // Break difficulty is the clamped spell level times breakEffectMod. For example, level 2
        // with breakEffectMod 1.5 gives 3.
        sC.SB.difficultyToBreak = Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) * spellBase.breakEffectMod;
        sC.icons.Add(sR);
        sC.SB.statChangeTitle = statChangeTitle;
        sC.SB.damageType = damageType;
        sC.SB.statModType = statModType;
        // Initiate runs after every field is set, and the component is then returned to the
        // caller.
        sC.Initiate();
        return sC;
    }
}
