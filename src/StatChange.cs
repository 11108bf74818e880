/*
 * Applies one timed buff, debuff or damage-over-time effect, whose numbers live in SB, to an
 * entity or to an item holder. Awake registers the component and SB with the EntityStats on the
 * same object. Start spawns the visible effect prefab, tints outlines and plays a hit sound.
 * Initiate joins the buff controller's list, merges a stackable duplicate or settles same-title
 * rivals by strength, then pops in the icons. Each non-permanent CycleDown call ticks the timer,
 * may deal ongoing damage through DealDamage and rolls a chance to break the effect early. When
 * the timer reaches zero, ReturnStatsToNormal unregisters everything, recomputes bonuses and
 * status flags, and destroys the spawned objects and this component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class StatChange : MonoBehaviour
{
    /// <summary>
    /// Data for this effect: modifiers, timer, damage ranges and names. This same object is added
    /// to the owner's statChangeBase list and removed from it again by ReturnStatsToNormal.
    /// </summary>
    public StatChangeBase SB = new StatChangeBase();
    /// <summary>
    /// Host that the visual effect is created at and parented to; ReturnStatsToNormal also takes
    /// its CombatController to unregister icons, so an entity host must carry one.
    /// </summary>
    public GameObject attachedTo;
    /// <summary>
    /// Extra object destroyed during teardown, after the effect and outliner sprites are taken out
    /// of the player's extra outliner list.
    /// </summary>
    public GameObject playerSub;
    public GameObject caster;
    public GameObject requiresWard;
    public bool cycleOnCaster;
    public EntityStats entityStats;
    /// <summary>
    /// Item owner used when this object has no EntityStats; Initiate and ReturnStatsToNormal then
    /// keep the item's lists in step instead of the entity's.
    /// </summary>
    public ItemHolder itemHolderStats;
    public BuffController buffController;
    /// <summary>
    /// Read only by Start for chilled effects: when its freeze flag is set, the ice overlay child
    /// of the effect is shown.
    /// </summary>
    public SpellBase spellBase;
    /// <summary>
    /// Taken from the scene controller in Awake; when it is null, no lights are registered with it
    /// and no icon pop-in runs.
    /// </summary>
    public CombatCycler combatCycler;

    /// <summary>
    /// When true, Initiate merges this effect into an older one with the same title instead of
    /// making them compete; see CheckForStacking.
    /// </summary>
    public bool canStack;
    /// <summary>
    /// Icon sprites for this effect: Start copies their names into SB, Initiate pops them in, and
    /// ReturnStatsToNormal removes and destroys them.
    /// </summary>
    public List<SpriteRenderer> icons = new List<SpriteRenderer>();

    /// <summary>
    /// Instance of the effect prefab created in Start, or null when SB.visibleEffect is false;
    /// destroyed on teardown.
    /// </summary>
    public GameObject effect;
    /// <summary>
    /// Its presence marks SB.hasOutliner in Start; it is destroyed on teardown.
    /// </summary>
    public GameObject outliner;

    /// <summary>
    /// Effects that Initiate queues for teardown, either older rivals or this instance itself; each
    /// is passed to ReturnStatsToNormal.
    /// </summary>
    public List<StatChange> toRemove = new List<StatChange>();
    /// <summary>
    /// Optional buff whose damageMultiplier scales this effect's hit point damage in DealDamage
    /// when both share a damage type.
    /// </summary>
    public StatChange myEnhancer;

    /// <summary>
    /// Guards against repeat runs, so a second call does not register the same instance twice.
    /// </summary>
    public bool ranAwake;
    public bool ranStart;
    public bool clearAtEndOfCombat;

    public void Awake()
    {
        // The name strings are turned from null into empty before the guard, so they are set even
        // on a repeated call and later Contains and equality checks never meet null.
        if (SB.effectName == null)
            SB.effectName = "";
        if (SB.ongoingEffectName == null)
            SB.ongoingEffectName = "";

        if (ranAwake)
            return;
        // Only effects on an object that has EntityStats register here; the others stay owned by
        // itemHolderStats.
        entityStats = gameObject.GetComponent<EntityStats>();
        if (entityStats != null)
        {
            // Both lists are needed: stacking and rival checks walk statChange, and the status
            // flag recount in ReturnStatsToNormal walks statChangeBase. Teardown removes this
            // instance from both.
            entityStats.statChange.Add(this);
            entityStats.statChangeBase.Add(SB);
        }

        ranAwake = true;
        // Read from the scene controller singleton here, so every later null check on combatCycler
        // reflects the scene at the time Awake ran.
        combatCycler = SceneController.sceneController.combatCycler;
    }


    /// <summary>
    /// The ranStart guard makes any repeat call return without spawning a second effect.
    /// </summary>
    public void Start()
    {
        if (ranStart)
            return;

        if (outliner)
            SB.hasOutliner = true;

        //Add our buffs to the buffList of entityStats
        if (entityStats)
        {
            // Icon names are copied into SB.buffIconName only when that list exists, skipping null
            // sprites and the placeholder named buff_null_1-1.
            for (int i = 0; i < icons.Count; i++)
            {
                if (icons[i] != null && SB.buffIconName != null)
                {
                    if (icons[i].name != "buff_null_1-1")
                        SB.buffIconName.Add(icons[i].name);
                }

            }
        }

        //Create Visible Effect
        if (SB.visibleEffect)
        {
            // The prefab is created at the host's world position; its local position is
            // overwritten after parenting, so this value only counts at the moment of creation.
            Vector3 effectPosition = attachedTo.transform.position;
            // The prefab path is built from SB.effectName, which Awake guarantees is not null.
            effect = Instantiate((GameObject)Resources.Load("Prefabs/Effects/" + SB.effectName), effectPosition, Quaternion.identity);
            EffectController myEffectController = effect.GetComponent<EffectController>();

            // A dead host still gets the effect, but it starts hidden.
            if (entityStats != null && entityStats.entityController.combatController.isDead)
            {
                effect.SetActive(false);
            }


            // The texture swapper's Start is called by hand here, right after instantiation.
            if (myEffectController.swappedTextures != null)
            {
                myEffectController.swappedTextures.Start();
            }
            // Parenting makes the effect move with the host; the layer position matcher is then
            // handed the host and its sprite renderer.
            effect.transform.SetParent(attachedTo.transform);
            SpriteRenderer attachedToSR = attachedTo.GetComponent<SpriteRenderer>();

            // Gives the effect controller a link back to this component.
            myEffectController.statChange = this;

            myEffectController.layerPositionMatcher.myHost = attachedTo;
            myEffectController.layerPositionMatcher.myHostSpriteRenderer = attachedToSR;

            // From here on effectPosition is the local offset from the host; only the two fire
            // effects raise it, by 0.1 on y.
            effectPosition = Vector3.zero;

            // This whole branch, including setting the Fire type, runs only when a combat cycler
            // exists; the light on the effect's first child is then registered with the cycler.
            if (SB.effectName == "on_fire_1-1" && combatCycler)
            {
                effectPosition[1] += 0.1f;
                SB.SetEffectType("Fire");
                myEffectController.SetEffectType("Fire");
                combatCycler.listOfLights.Add(effect.transform.GetChild(0).gameObject.GetComponent<Light>());
            }

            // Unlike the fire case, the Magic type is set even outside combat; only the light
            // registration needs the cycler.
            if (SB.effectName == "mana_fire_1-1")
            {
                effectPosition[1] += 0.1f;
                SB.SetEffectType("Magic");
                myEffectController.SetEffectType("Magic");
                if (combatCycler)
                    combatCycler.listOfLights.Add(effect.transform.GetChild(0).gameObject.GetComponent<Light>());
            }

            // Chilled tints the host outline with the effect colour and the entity's outline fill
            // amount; both reads go through entityStats, so this branch expects an entity host.
            if (SB.effectName == "chilled_1-1")
            {
                SB.SetEffectType("Ice");
                myEffectController.SetEffectType("Ice");

                myEffectController.entityOutlineRenderer.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, myEffectController.effectColor);
                myEffectController.entityOutlineRenderer.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, entityStats.outlineFillAmount);

                if (spellBase != null)
                {
                    // The third child is the freeze overlay: it is shown, its collider is turned
                    // off, it draws five sorting orders above the host, and it is lowered by 0.5
                    // for pixel64 hosts. CycleDown uses the same child when the freeze breaks.
                    if (spellBase.freeze)
                    {
                        effect.transform.GetChild(2).gameObject.SetActive(true);
                        effect.transform.GetChild(2).gameObject.GetComponent<PolygonCollider2D>().enabled = false;
                        effect.transform.GetChild(2).gameObject.GetComponent<SpriteRenderer>().sortingOrder = attachedTo.transform.GetComponent<SpriteRenderer>().sortingOrder + 5;
                        if (entityStats.pixel64)
                        {
                            effect.transform.GetChild(2).gameObject.transform.position += new Vector3(0, -0.5f, 0);
                        }
                    }
                }
            }

            // Poison sets its type and tints the outline the same way chilled does, with no freeze
            // overlay.
            if (SB.effectName == "poisoned_1-1")
            {
                SB.SetEffectType("Poison");
                myEffectController.SetEffectType("Poison");
                myEffectController.entityOutlineRenderer.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, myEffectController.effectColor);
                myEffectController.entityOutlineRenderer.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, entityStats.outlineFillAmount);
            }

            // Applied after parenting, so the offset is relative to the host.
            effect.transform.localPosition = effectPosition;

            // Names containing fire keep the local scale that parenting produced; every other
            // effect is reset to unit local scale.
            if (!effect.name.Contains("fire"))
                effect.transform.localScale = Vector3.one;

            //Play sound effect
            if (SB.m_EffectType.ToString() != "None" && (int)SB.m_EffectType <= Tracker.ST.soundController.elementalHits1.Count - 1)
            {
                // The effect type's enum value indexes elementalHits1; the check above skips None
                // and any value past the end of the list. The volume is a quarter of the master
                // volume.
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.elementalHits1[(int)SB.m_EffectType], .25f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }
        // Marked done before the death check below, which can tear this component down.
        ranStart = true;

        //If we actually die from a stat, clear it all out!
        if (entityStats != null)
        {
            // A host already at zero hit points or fewer ends the effect at once: with the timer
            // at 0, CycleDown takes it below zero and calls ReturnStatsToNormal, unless
            // SB.permanent makes CycleDown return first.
            if (entityStats.totalHitPoints <= 0)
            {
                SB.statTimer = 0;
                CycleDown();
            }
        }
    }

    /// <summary>
    /// Reads entityStats and combatCycler, which Awake fills in, so it is meant to run after Awake.
    /// </summary>
    public void Initiate()
    {
        // Joins the global buff list first; stacking or rival resolution below can take it out
        // again.
        Tracker.ST.buffController.statList.Add(this);
        //This adds items to the list of things that will return to normal when the unit unequips something with a stat buff.
        if (itemHolderStats != null)
        {
            // The Contains check keeps a repeated Initiate from adding the same SB and component
            // to the item twice.
            if (!itemHolderStats.itemBase.statChangeBase.Contains(SB))
            {
                itemHolderStats.itemBase.statChangeBase.Add(SB);
                itemHolderStats.statChange.Add(this);
            }
        }

        bool stacking = false;

        if (entityStats != null)
        {
            // Stacking is checked only for effects owned by an entity; a merge queues this
            // instance for teardown.
            stacking = CheckForStacking();
        }

        if (stacking == false)
        {
            if (entityStats != null)
            {
                // Equipment bonuses are recalculated for every effect except the one titled
                // SetBonuses.
                if (SB.statChangeTitle != "SetBonuses")
                {
                    entityStats.CalculateEquipmentBonuses();
                }

                // Same-title rivals are settled one at a time. Awake appended this instance, so
                // when nothing was added since, it is the last entry, and the bound Count - 1
                // leaves it out.
                for (int i = 0; i < entityStats.statChange.Count - 1; i++)
                {
                    if (entityStats.statChange[i] == null)
                        continue;
                    if (entityStats.statChange[i].SB.statChangeTitle == SB.statChangeTitle)
                    {
                        //If we have a new buff, something set to NOT clear after
                        //Each scene will be replaced by one that does.
                        entityStats.statChange[i].SB.clearAfterEachScene = SB.clearAfterEachScene;

                        // True means the new effect scores at least as high (ongoing) or strictly
                        // higher (others), so the older one is queued; otherwise this one is
                        // queued and leaves the buff list. Example: an old sum of 10 over 3 turns
                        // scores 30, a new sum of 6 over 6 turns scores 36, so the old one goes.
                        if (CompareStatChange(entityStats.statChange[i], this))
                        {
                            toRemove.Add(entityStats.statChange[i]);
                        }
                        else
                        {
                            toRemove.Add(this);
                            Tracker.ST.buffController.statList.Remove(this);
                        }
                    }
                }
            }
            else
            {
                // Reached only when entityStats is null, and it reads itemHolderStats, so one of
                // the two owners has to be set before Initiate. The registration above appended
                // this instance last, which the bound leaves out.
                for (int i = 0; i < itemHolderStats.statChange.Count - 1; i++)
                {
                    if (itemHolderStats.statChange[i] == null)
                        continue;
                    if (itemHolderStats.statChange[i].SB.statChangeTitle == SB.statChangeTitle)
                    {
                        //If we have a new buff, something set to NOT clear after
                        //Each scene will be replaced by one that does.
                        itemHolderStats.statChange[i].SB.clearAfterEachScene = SB.clearAfterEachScene;
                        if (CompareStatChange(itemHolderStats.statChange[i], this))
                        {
                            toRemove.Add(itemHolderStats.statChange[i]);
                        }
                        else
                        {
                            // Unlike the entity branch, this one keeps the instance in the buff
                            // controller's list here; ReturnStatsToNormal takes it out of that
                            // list anyway.
                            toRemove.Add(this);
                        }
                    }
                }
            }
        }


        // Each queued effect is torn down. When this instance is in the queue, Unity defers
        // Destroy to the end of the frame, so the rest of this method still runs for it.
        foreach (StatChange statChange in toRemove)
        {
            statChange.ReturnStatsToNormal();
        }

        // A damage type overrides the effect type chosen in Start, so the sound below and the
        // popup colour in DealDamage follow it.
        if (SB.damageType != "" && SB.damageType != null)
        {
            SB.SetEffectType(SB.damageType);

        }

        // Same indexing as in Start, but at half the master volume, and Generic also plays
        // nothing.
        if (SB.m_EffectType.ToString() != "None" && SB.m_EffectType.ToString() != "Generic" && (int)SB.m_EffectType <= Tracker.ST.soundController.elementalHits1.Count - 1)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.elementalHits1[(int)SB.m_EffectType], .5f * Tracker.ST.settingsController.masterSoundVolume);
        }

        if (combatCycler != null)
        {
            // Each icon is reset to unit scale, and the pop-in coroutine is started with 5 and a
            // 0.25, 0.25, 1 scale vector, only for a host that is alive and active.
            for (int i = 0; i < icons.Count; i++)
            {
                if (icons[i] == null)
                    continue;

                icons[i].transform.localScale = Vector3.one;
                if (entityStats  && !entityStats.entityController.combatController.isDead && entityStats.gameObject.activeSelf)
                StartCoroutine(combatCycler.combatAbilities.PopInIcon(icons[i], 5f, new Vector3(0.25f, 0.25f, 1f)));
            }
        }
    }

    /// <summary>
    /// Advances the effect by one tick. It can deal damage, break the effect early, or end it once
    /// the timer runs out.
    /// </summary>
    public void CycleDown()
    {
        // Permanent effects never tick, never deal damage here, and never end through this method.
        if (SB.permanent)
            return;

        SB.statTimer -= 1;

        if (SB.ongoingEffect)
        {
            if (SB.ongoingDamage)
            {
                // Ongoing damage is dealt here unless the effect cycles every turn and the UI
                // controller has a combat cycler; in that case this call only ticks and rolls.
                if (!SB.cycleEveryTurn || Tracker.ST.uiController.combatCycler == null)
                {
                    DealDamage();
                }
            }
            // The int Random.Range gives -99 to 99, shifted by vulnerability minus difficulty and
            // unquenchable; rain adds 25 for OnFire. Any result above zero is a break. Example:
            // vulnerability 0, difficulty 20 and unquenchable 0 break on 21 to 99, 79 of 199
            // values; with rain on OnFire it is -4 to 99, 104 values.
            int roll = Mathf.RoundToInt(UnityEngine.Random.Range(-99, 100) + SB.vulnerabilityToDmg - SB.difficultyToBreak);
            roll -= SB.unquenchable;

            if (Tracker.ST.dayNightController.isRaining && SB.statChangeTitle == "OnFire")
            {
                roll += 25;
            }

            if (roll > 0)
            {
                // A successful roll first frees a root or a freeze and leaves the timer running;
                // only when neither applies does it end the effect.
                if ((SB.effectName.Contains("rooted") || SB.effectName.Contains("grasp")) && SB.rooted > 0)
                {
                    SB.rooted = 0;
                }
                else if(SB.effectName.Contains("chilled") && SB.frozen > 0)
                {
                    // Breaking the freeze turns off the overlay's collider, starts its fade, sets
                    // the animation speed back to 1 and plays the ice sound at index 2.
                    SB.frozen = 0;
                    effect.transform.GetChild(2).gameObject.GetComponent<PolygonCollider2D>().enabled = false;
                    effect.transform.GetChild(2).gameObject.GetComponent<FadeToNothing>().enabled = true;
                    entityStats.entityController.combatController.anim.speed = 1;
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.iceHitSound[2], 1f * Tracker.ST.settingsController.masterSoundVolume);
                }
                else
                {
                    SB.statTimer = 0;
                }
            }
        }

        // Checked after the roll, so a break that zeroes the timer ends the effect in this same
        // call.
        if (SB.statTimer <= 0)
        {
            ReturnStatsToNormal();
        }
    }

    /// <summary>
    /// Undoes every registration made by Awake, Initiate and Start, then destroys this component.
    /// </summary>
    public void ReturnStatsToNormal()
    {
        // Removing this from both global lists first means no later tick or lookup reaches it.
        Tracker.ST.gameVariables.globalStatChangesList.Remove(this);
        Tracker.ST.buffController.statList.Remove(this);
        if (entityStats != null)
        {
            entityStats.statChange.Remove(this);
            entityStats.statChangeBase.Remove(SB);

            // Taken from the host, so an entity host without a CombatController cannot finish the
            // icon cleanup below.
            CombatController combatController = attachedTo.GetComponent<CombatController>();

            // Run after this SB has left statChangeBase, so the recalculated totals no longer
            // include it.
            entityStats.CalculateEquipmentBonuses();

            //We subtract one from the count because the list is new - old, we remove from
            //top of list, so we are removing the old ones before the new ones or throwing
            //the index out of (outside) the bounds of the actual length / count.
            for (int i = icons.Count - 1; i > -1; i--)
            {
                if (icons[i] != null)
                {
                    // An icon is taken out of the combat controller's buff list before its object
                    // is destroyed.
                    if (combatController.buffs.Contains(icons[i]))
                    {
                        combatController.buffs.Remove(icons[i]);
                    }
                    Destroy(icons[i].gameObject);
                }
            }
            
        }
        else if(itemHolderStats != null)
        {
            // Item-owned effects only leave the item's two lists; there are no icons or status
            // flags to reset.
            itemHolderStats.statChange.Remove(this);
            itemHolderStats.itemBase.statChangeBase.Remove(SB);
        }

        // The torch light range addition is reset to 1 on every teardown.
        Tracker.ST.toggleLight.torchLightRangeAdd = 1f;

        if (playerSub)
        {
            if (effect)
                Tracker.ST.playerController.myEntityController.extraOutliners.Remove(effect.GetComponent<SpriteRenderer>());
            if (outliner)
                Tracker.ST.playerController.myEntityController.extraOutliners.Remove(outliner.GetComponent<SpriteRenderer>());
            Destroy(playerSub.gameObject);
        }


        Destroy(effect);
        if(entityStats)
        {
            // The flags are cleared, then set again from the effects still listed; this SB was
            // removed above, so only the others count. Example: ending one of two Poisoned effects
            // leaves poisoned true.
            entityStats.entityController.combatController.poisoned = false;
            entityStats.entityController.combatController.chilled = false;
        }

        if (entityStats)
        {
            for(int i = 0; i < entityStats.statChangeBase.Count; i++)
            {
                if (entityStats.statChangeBase[i].statChangeTitle == "Poisoned")
                {
                    entityStats.entityController.combatController.poisoned = true;
                }

                if (entityStats.statChangeBase[i].statChangeTitle == "Chilled")
                {
                    entityStats.entityController.combatController.chilled = true;
                }
            }
        }

        // Ending a chill restores speed modifier 1 and the stored animation speed, unless the
        // entity is frozen.
        if (SB.statChangeTitle == "Chilled" && !entityStats.frozen)
        {
            entityStats.entityController.combatController.speedModifier = 1f;
            entityStats.entityController.combatController.anim.speed = entityStats.entityController.combatController.animSpeed;
        }

        Tracker.ST.uiController.UpdateStatSlider();

        // An effect that showed a health bar hides it again unless the monster base data that
        // Parser returns for the prefab name has knowHP set.
        if (SB.showHealthBar)
        {
            if (!Parser.GetMonsterBase(entityStats.entityController.combatController.featController.myPrefabName).knowHP)
                entityStats.entityController.combatController.ToggleMyHealthBar(false);
        }

        if (outliner != null)
        {
            Destroy(outliner);
        }

        // Destroyed last, so the cleanup above can still use its fields; Unity removes it at the
        // end of the frame.
        Destroy(this);
    }

    /// <summary>
    /// Rolls and applies one tick of HP and mana damage, shows popups and records the amounts for
    /// halving.
    /// </summary>
    public void DealDamage()
    {
        // A fled entity, or one already at zero hit points, takes no damage.
        if (entityStats.entityController.combatController.fled)
            return;

        if (entityStats.totalHitPoints <= 0)
            return;



        // Damage for each tick is split by the divisor: 6 by default, or the number of living
        // entities when the effect cycles every turn and a combat cycler exists.
        float unitDivisor = 6f;
        if (SB.cycleEveryTurn && combatCycler != null)
        {
            unitDivisor = combatCycler.allLivingEntitiesList.Count;
        }

        // The int Random.Range excludes its upper bound, hence the +1. Example: min 2, max 4,
        // multiplier 1.5 and a roll of 3 give 4.5, which Mathf.RoundToInt takes to the even value
        // 4.
        float myDamage = Mathf.RoundToInt(UnityEngine.Random.Range((int)SB.minDamagePerTurn, (int)(SB.maxDamagePerTurn + 1)) * SB.damageMultiplier);
        float myManaDamage = Mathf.RoundToInt(UnityEngine.Random.Range((int)SB.minManaDamagePerTurn, (int)(SB.maxManaDamagePerTurn + 1)) * SB.damageMultiplier);

        // Whole points taken out of the fractional accumulators in the every-turn branch.
        int truncatedAccumulatedDamage = 0;
        int truncatedAccumulatedManaDamage = 0;

        // The amounts before splitting, kept for the zero-damage checks further down.
        float myDamageFullAmount = myDamage;
        float myManaDamageFullAmount = myManaDamage;

        if (SB.cycleEveryTurn)
        {
            // Each call adds a share to SB's accumulator and deals only its whole part, carrying
            // the fraction. Example: 10 damage, no vulnerability, divisor 4: 2.5 is added, 2 is
            // dealt and 0.5 is kept; the next call reaches 3.0 and deals 3.
            myDamage = (myDamage * (1 - SB.vulnerabilityToDmg / 100)) / unitDivisor;
            myManaDamage = (myManaDamage * (1 - SB.vulnerabilityToDmg / 100)) / unitDivisor;

            SB.accumulatedDamage += myDamage;
            SB.accumulatedManaDamage += myManaDamage;

            truncatedAccumulatedDamage = (int)Mathf.Floor(SB.accumulatedDamage);
            truncatedAccumulatedManaDamage = (int)Mathf.Floor(SB.accumulatedManaDamage);

            SB.accumulatedDamage -= truncatedAccumulatedDamage;
            SB.accumulatedManaDamage -= truncatedAccumulatedManaDamage;

            myDamage = truncatedAccumulatedDamage;
            myManaDamage = truncatedAccumulatedManaDamage;

            // When no whole point came out, the full amount is zeroed as well.
            if (truncatedAccumulatedDamage == 0)
                myDamageFullAmount = 0;
            if (truncatedAccumulatedManaDamage == 0)
                myManaDamageFullAmount = 0;
        }
        else
        {
            // Without every-turn cycling, vulnerability scales the roll and the result is rounded
            // at once, with no carry.
            myDamage = Mathf.RoundToInt(myDamage * (1 - SB.vulnerabilityToDmg / 100));
            myManaDamage = Mathf.RoundToInt(myManaDamage * (1 - SB.vulnerabilityToDmg / 100));

        }


        // Halving ignores the roll: both HP and mana damage become half of the last HP damage
        // dealt. Example: 8 last time gives 4, then 2, then 1, which ends the effect below.
        if (SB.halveDamageEachRound)
        {
            myDamage = Mathf.RoundToInt(SB.lastDamageDealt / 2);

            myManaDamage = Mathf.RoundToInt(SB.lastDamageDealt / 2);
        }


        //If we have an enhancement buff that plays with the debuffs we will multiply the damage.
        if (myEnhancer != null)
        {

            // Only hit point damage is multiplied; mana damage is left as it is.
            if (SB.damageType == myEnhancer.SB.damageType)
            {
                myDamage = Mathf.RoundToInt(myDamage * myEnhancer.SB.damageMultiplier);
            }
        }

        // The enhancer multiplies the number before loss is applied, so the points taken match the
        // shown and recorded value.
        GF.CalcualteHPLoss(entityStats, (int)myDamage);
        GF.CalcualteMPLoss(entityStats, (int)myManaDamage);

        // These flags are set here from effectName, while ReturnStatsToNormal recomputes them from
        // statChangeBase titles.
        if (SB.effectName == "Poisoned")
        {
            entityStats.entityController.combatController.poisoned = true;
        }

        if (SB.effectName == "Chilled" || SB.effectName == "Frozen")
        {
            entityStats.entityController.combatController.chilled = true;
        }


        // Outside combat the death is handled here: the entity is marked dead, a hero's death is
        // counted and its camp roles are cleared.
        if (Tracker.ST.uiController.combatCycler == null && entityStats.hitPoints <= 0)
        {
            entityStats.entityController.combatController.isDead = true;
            if (entityStats.entityController.isHero)
            {
                Tracker.ST.gameVariables.myVariables.statTracker.deaths += 1;
            }
            entityStats.entityController.ClearDeadCampRoles();
        }


        //If damage is greater than zero then do something.
        if (myDamage > 0)
        {
            if (combatCycler != null)
            {
                //Character was be downed with this damage, so we're gonna flash to gold and trigger after..the other way was funky and not good I think.
                if (entityStats.totalHitPoints > 0)
                {
                    // The popup colour is picked from damageColor by the effect type's enum value.
                    StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(myDamage.ToString(), attachedTo.transform, Vector3.zero, 1, 1f, Tracker.ST.gameVariables.damageColor[(int)SB.m_EffectType], Color.black, true, false, 0, true, 1, true));
                }
                else
                    Tracker.ST.gameVariables.TriggerPopUp(myDamage.ToString(), attachedTo.transform, Vector3.zero, 1, 1f, Tracker.ST.gameVariables.damageColor[(int)SB.m_EffectType], Color.black, true, false, 0, true, 1);

            }
            else
            {
                if (myDamage == 0 && myDamageFullAmount != 0)
                {
                    StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(myDamage.ToString(), attachedTo.transform, Vector3.zero, 1, 1f, Color.white, Color.black, true, false, .525f, true, 1, true));
                }
            }
        }

        // Mana popups follow the same pattern as the HP ones but test totalManaPoints.
        if (myManaDamage > 0)
        {
            if (combatCycler != null)
            {
                //Character could be downed with this damage, so we're gonna flash to gold and trigger after..the other way was funky and not good I think.
                if (entityStats.totalManaPoints > 0)
                {
                    StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(myManaDamage.ToString(), attachedTo.transform, Vector3.zero, 1, 1f, Tracker.ST.gameVariables.damageColor[(int)SB.m_EffectType], Color.black, true, false, 0, true, 1, true));
                }
                else
                    Tracker.ST.gameVariables.TriggerPopUp(myManaDamage.ToString(), attachedTo.transform, Vector3.zero, 1, 1f, Tracker.ST.gameVariables.damageColor[(int)SB.m_EffectType], Color.black, true, false, 0, true, 1);
            }
            else
            {
                if (myManaDamage == 0 && myManaDamageFullAmount != 0)
                {
                    StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(myManaDamage.ToString(), attachedTo.transform, Vector3.zero, 1, 1f, Color.white, Color.black, true, false, .525f, true, 1, true));
                }
            }
        }

        // Recorded after the enhancer and halving, so the next halving starts from the value
        // actually dealt.
        SB.lastDamageDealt = myDamage;
        SB.lastManaDamageDealt = myManaDamage;

        if (SB.halveDamageEachRound)
        {
            // A hit of exactly 1 sets the timer to 0; when DealDamage is called from CycleDown,
            // that method's timer check then ends the effect in the same call.
            if (SB.lastDamageDealt == 1 || SB.lastManaDamageDealt == 1)
            {
                SB.statTimer = 0;
            }
        }


        Tracker.ST.uiController.UpdateStatSlider();

        // In combat, a monster with a slider has it refreshed to show the new totals.
        if (SceneController.sceneController.inCombat && entityStats)
        {
            if (entityStats.isMonster)
                if (entityStats.entityController.combatController.mySlider)
                    Tracker.ST.uiController.combatCycler.UpdateMonsterSlider(entityStats);            
        }
    }

    /// <summary>
    /// Decides whether the new effect should replace the old one, by comparing a strength score
    /// weighted by remaining turns.
    /// </summary>
    bool CompareStatChange(StatChange statChangeOld, StatChange statChangeNew)
    {
        bool compare = false;

        // The branch depends on this instance's SB; Initiate always passes this instance as the
        // new effect, so it is the new effect's flag.
        if (SB.ongoingEffect)
        {
            // Ongoing effects score max damage times multiplier times remaining turns; ties go to
            // the new effect. Example: an old 4 x 1 x 3 = 12 and a new 3 x 1 x 4 = 12 give true.
            if (statChangeOld.SB.maxDamagePerTurn * statChangeOld.SB.damageMultiplier * statChangeOld.SB.statTimer <= statChangeNew.SB.maxDamagePerTurn * statChangeNew.SB.damageMultiplier * statChangeNew.SB.statTimer)
            {
                compare = true;
            }
        }
        else
        {
            // Other effects score the plain sum of every modifier, including damageMultiplier,
            // rooted and dealExtraDamage, with no per-stat weighting.
            float oldObjectBuffPoints = statChangeOld.SB.modSTR + statChangeOld.SB.modAGI + statChangeOld.SB.modMND + statChangeOld.SB.modSPI + statChangeOld.SB.modRES + statChangeOld.SB.modSPD + statChangeOld.SB.modMaxHP
                + statChangeOld.SB.modHitPoints + statChangeOld.SB.modMaxMP + statChangeOld.SB.modManaPoints + statChangeOld.SB.modWillpower + statChangeOld.SB.modReflex + statChangeOld.SB.modResistSlashing + statChangeOld.SB.modResistPiercing + statChangeOld.SB.modResistBlunt + statChangeOld.SB.modResistPhysical + statChangeOld.SB.modResistFear
                + statChangeOld.SB.modResistMind + statChangeOld.SB.modResistMagic + statChangeOld.SB.modResistEarth + statChangeOld.SB.modResistFire + statChangeOld.SB.modResistIce + statChangeOld.SB.modResistShock + statChangeOld.SB.modResistAcid + statChangeOld.SB.modResistPoison
                + statChangeOld.SB.modResistHoly + statChangeOld.SB.modResistEvil + statChangeOld.SB.modInitiative + statChangeOld.SB.modMovementRate + statChangeOld.SB.modFlanking + statChangeOld.SB.modBackstab + statChangeOld.SB.modCriticalRate + statChangeOld.SB.modCriticalMultiplier + statChangeOld.SB.modToHit
                + statChangeOld.SB.modDodge + statChangeOld.SB.modDefense + statChangeOld.SB.modArmorRating + statChangeOld.SB.modRange + statChangeOld.SB.modSpellRange + statChangeOld.SB.damageMultiplier + statChangeOld.SB.modLifeSteal + statChangeOld.SB.modManaSteal + statChangeOld.SB.modManaRegen
                + statChangeOld.SB.modHealthRegen + statChangeOld.SB.modFindGold + statChangeOld.SB.modFindGems + statChangeOld.SB.modResistStaff + statChangeOld.SB.modResistSword + statChangeOld.SB.modResistAxe + statChangeOld.SB.modResistBow + statChangeOld.SB.modResistClub + statChangeOld.SB.modResistHammer
                + statChangeOld.SB.modResistPhysicalDamage + statChangeOld.SB.modResistAlteration + statChangeOld.SB.rooted + statChangeOld.SB.modResistReach + statChangeOld.SB.modResistAllWeaponDamage + statChangeOld.SB.modStealth + statChangeOld.SB.modDigChance + statChangeOld.SB.dealExtraDamage
                + statChangeOld.SB.modDestructionMagic + statChangeOld.SB.modBindingMagic + statChangeOld.SB.modProtectionMagic + statChangeOld.SB.modSummoningMagic + statChangeOld.SB.modTravellingMagic + statChangeOld.SB.modTransmutationMagic + statChangeOld.SB.modTransferenceMagic + statChangeOld.SB.modManaShield + statChangeOld.SB.modParry + statChangeOld.SB.modLearnChance + statChangeOld.SB.modItemMultiplier
                + statChangeOld.SB.modResistAllElements + statChangeOld.SB.modFireDamage + statChangeOld.SB.modIceDamage + statChangeOld.SB.modShockDamage + statChangeOld.SB.modAcidDamage + statChangeOld.SB.modEarthDamage + statChangeOld.SB.modPoisonDamage + statChangeOld.SB.modHolyDamage + statChangeOld.SB.modMagicDamage;

            float newObjectBuffPoints = statChangeNew.SB.modSTR + statChangeNew.SB.modAGI + statChangeNew.SB.modMND + statChangeNew.SB.modSPI + statChangeNew.SB.modRES + statChangeNew.SB.modSPD + statChangeNew.SB.modMaxHP
                + statChangeNew.SB.modHitPoints + statChangeNew.SB.modMaxMP + statChangeNew.SB.modManaPoints + statChangeNew.SB.modWillpower + statChangeNew.SB.modReflex + statChangeNew.SB.modResistSlashing + statChangeNew.SB.modResistPiercing + statChangeNew.SB.modResistBlunt + statChangeNew.SB.modResistPhysical + statChangeNew.SB.modResistFear
                + statChangeNew.SB.modResistMind + statChangeNew.SB.modResistMagic + statChangeNew.SB.modResistEarth + statChangeNew.SB.modResistFire + statChangeNew.SB.modResistIce + statChangeNew.SB.modResistShock + statChangeNew.SB.modResistAcid + statChangeNew.SB.modResistPoison
                + statChangeNew.SB.modResistHoly + statChangeNew.SB.modResistEvil + statChangeNew.SB.modInitiative + statChangeNew.SB.modMovementRate + statChangeNew.SB.modFlanking + statChangeNew.SB.modBackstab + statChangeNew.SB.modCriticalRate + statChangeNew.SB.modCriticalMultiplier + statChangeNew.SB.modToHit
                + statChangeNew.SB.modDodge + statChangeNew.SB.modDefense + statChangeNew.SB.modArmorRating + statChangeNew.SB.modRange + statChangeNew.SB.modSpellRange + statChangeNew.SB.damageMultiplier + statChangeNew.SB.modLifeSteal + statChangeNew.SB.modManaSteal + statChangeNew.SB.modManaRegen
                + statChangeNew.SB.modHealthRegen + statChangeNew.SB.modFindGold + statChangeNew.SB.modFindGems + statChangeNew.SB.modResistStaff + statChangeNew.SB.modResistSword + statChangeNew.SB.modResistAxe + statChangeNew.SB.modResistBow + statChangeNew.SB.modResistClub + statChangeNew.SB.modResistHammer
                + statChangeNew.SB.modResistPhysicalDamage + statChangeNew.SB.modResistAlteration + statChangeNew.SB.rooted + statChangeNew.SB.modResistReach + statChangeNew.SB.modResistAllWeaponDamage + statChangeNew.SB.modStealth + statChangeNew.SB.modDigChance + statChangeNew.SB.dealExtraDamage
                + statChangeNew.SB.modDestructionMagic + statChangeNew.SB.modBindingMagic + statChangeNew.SB.modProtectionMagic + statChangeNew.SB.modSummoningMagic + statChangeNew.SB.modTravellingMagic + statChangeNew.SB.modTransmutationMagic + statChangeNew.SB.modTransferenceMagic + statChangeNew.SB.modManaShield + statChangeNew.SB.modParry + statChangeNew.SB.modLearnChance + statChangeNew.SB.modItemMultiplier
                + statChangeNew.SB.modResistAllElements + statChangeNew.SB.modFireDamage + statChangeNew.SB.modIceDamage + statChangeNew.SB.modShockDamage + statChangeNew.SB.modAcidDamage + statChangeNew.SB.modEarthDamage + statChangeNew.SB.modPoisonDamage + statChangeNew.SB.modHolyDamage + statChangeNew.SB.modMagicDamage;

            // Strictly less, so on a tie the old effect stays and the new one is queued instead.
            if (oldObjectBuffPoints * statChangeOld.SB.statTimer < newObjectBuffPoints * statChangeNew.SB.statTimer)
            {
                compare = true;
            }
        }


        return compare;
    }

    /// <summary>
    /// Adds every modifier of the new effect into the old one; timer handling is left to the
    /// caller.
    /// </summary>
    void AddStatChange(StatChange statChangeOld, StatChange statChangeNew)
    {
        statChangeOld.SB.modSTR += statChangeNew.SB.modSTR;
        statChangeOld.SB.modAGI += statChangeNew.SB.modAGI;
        statChangeOld.SB.modMND += statChangeNew.SB.modMND;
        statChangeOld.SB.modSPI += statChangeNew.SB.modSPI;
        statChangeOld.SB.modRES += statChangeNew.SB.modRES;
        statChangeOld.SB.modSPD += statChangeNew.SB.modSPD;
        statChangeOld.SB.modMaxHP += statChangeNew.SB.modMaxHP;
        statChangeOld.SB.modHitPoints += statChangeNew.SB.modHitPoints;
        statChangeOld.SB.modMaxMP += statChangeNew.SB.modMaxMP;
        statChangeOld.SB.modManaPoints += statChangeNew.SB.modManaPoints;
        statChangeOld.SB.modWillpower += statChangeNew.SB.modWillpower;
        statChangeOld.SB.modReflex += statChangeNew.SB.modReflex;
        statChangeOld.SB.modResistSlashing += statChangeNew.SB.modResistSlashing;
        statChangeOld.SB.modResistPiercing += statChangeNew.SB.modResistPiercing;
        statChangeOld.SB.modResistBlunt += statChangeNew.SB.modResistBlunt;
        statChangeOld.SB.modResistPhysical += statChangeNew.SB.modResistPhysical;
        statChangeOld.SB.modResistFear += statChangeNew.SB.modResistFear;
        statChangeOld.SB.modResistMind += statChangeNew.SB.modResistMind;
        statChangeOld.SB.modResistMagic += statChangeNew.SB.modResistMagic;
        statChangeOld.SB.modResistEarth += statChangeNew.SB.modResistEarth;
        statChangeOld.SB.modResistFire += statChangeNew.SB.modResistFire;
        statChangeOld.SB.modResistIce += statChangeNew.SB.modResistIce;
        statChangeOld.SB.modResistShock += statChangeNew.SB.modResistShock;
        statChangeOld.SB.modResistAcid += statChangeNew.SB.modResistAcid;
        statChangeOld.SB.modResistPoison += statChangeNew.SB.modResistPoison;
        statChangeOld.SB.modResistHoly += statChangeNew.SB.modResistHoly;
        statChangeOld.SB.modResistEvil += statChangeNew.SB.modResistEvil;
        statChangeOld.SB.modInitiative += statChangeNew.SB.modInitiative;
        statChangeOld.SB.modMovementRate += statChangeNew.SB.modMovementRate;
        statChangeOld.SB.modFlanking += statChangeNew.SB.modFlanking;
        statChangeOld.SB.modBackstab += statChangeNew.SB.modBackstab;
        statChangeOld.SB.modCriticalRate += statChangeNew.SB.modCriticalRate;
        statChangeOld.SB.modCriticalMultiplier += statChangeNew.SB.modCriticalMultiplier;
        statChangeOld.SB.modToHit += statChangeNew.SB.modToHit;
        statChangeOld.SB.modDodge += statChangeNew.SB.modDodge;
        statChangeOld.SB.modDefense += statChangeNew.SB.modDefense;
        statChangeOld.SB.modArmorRating += statChangeNew.SB.modArmorRating;
        statChangeOld.SB.modRange += statChangeNew.SB.modRange;
        statChangeOld.SB.modSpellRange += statChangeNew.SB.modSpellRange;
        // The multiplier is added only when the new one exceeds 1. Example: an old 1.5 plus a new
        // 1.2 gives 2.7; a new 1 leaves 1.5.
        if (statChangeNew.SB.damageMultiplier > 1)
        {
            statChangeOld.SB.damageMultiplier += statChangeNew.SB.damageMultiplier;
        }
        statChangeOld.SB.modLifeSteal += statChangeNew.SB.modLifeSteal;
        statChangeOld.SB.modManaSteal += statChangeNew.SB.modManaSteal;
        statChangeOld.SB.modManaRegen += statChangeNew.SB.modManaRegen;
        statChangeOld.SB.modHealthRegen += statChangeNew.SB.modHealthRegen;
        statChangeOld.SB.modFindGold += statChangeNew.SB.modFindGold;
        statChangeOld.SB.modFindGems += statChangeNew.SB.modFindGems;
        statChangeOld.SB.modResistStaff += statChangeNew.SB.modResistStaff;
        statChangeOld.SB.modResistSword += statChangeNew.SB.modResistSword;
        statChangeOld.SB.modResistAxe += statChangeNew.SB.modResistAxe;
        statChangeOld.SB.modResistBow += statChangeNew.SB.modResistBow;
        statChangeOld.SB.modResistClub += statChangeNew.SB.modResistClub;
        statChangeOld.SB.modResistHammer += statChangeNew.SB.modResistHammer;
        statChangeOld.SB.modResistPhysicalDamage += statChangeNew.SB.modResistPhysicalDamage;
        statChangeOld.SB.modResistAlteration += statChangeNew.SB.modResistAlteration;
        statChangeOld.SB.rooted += statChangeNew.SB.rooted;
        statChangeOld.SB.modResistReach += statChangeNew.SB.modResistReach;
        statChangeOld.SB.modResistAllWeaponDamage += statChangeNew.SB.modResistAllWeaponDamage;
        statChangeOld.SB.modStealth += statChangeNew.SB.modStealth;
        statChangeOld.SB.modDigChance += statChangeNew.SB.modDigChance;
        statChangeOld.SB.dealExtraDamage += statChangeNew.SB.dealExtraDamage;
        statChangeOld.SB.modDestructionMagic += statChangeNew.SB.modDestructionMagic;
        statChangeOld.SB.modBindingMagic += statChangeNew.SB.modBindingMagic;
        statChangeOld.SB.modProtectionMagic += statChangeNew.SB.modProtectionMagic;
        statChangeOld.SB.modSummoningMagic += statChangeNew.SB.modSummoningMagic;
        statChangeOld.SB.modTravellingMagic += statChangeNew.SB.modTravellingMagic;
        statChangeOld.SB.modTransmutationMagic += statChangeNew.SB.modTransmutationMagic;
        statChangeOld.SB.modTransferenceMagic += statChangeNew.SB.modTransferenceMagic;
        statChangeOld.SB.modManaShield += statChangeNew.SB.modManaShield;
        statChangeOld.SB.modParry += statChangeNew.SB.modParry;
        statChangeOld.SB.modLearnChance += statChangeNew.SB.modLearnChance;
        statChangeOld.SB.modItemMultiplier += statChangeNew.SB.modItemMultiplier;
        statChangeOld.SB.modResistAllElements += statChangeNew.SB.modResistAllElements;
        statChangeOld.SB.modFireDamage += statChangeNew.SB.modFireDamage;
        statChangeOld.SB.modIceDamage += statChangeNew.SB.modIceDamage;
        statChangeOld.SB.modShockDamage += statChangeNew.SB.modShockDamage;
        statChangeOld.SB.modAcidDamage += statChangeNew.SB.modAcidDamage;
        statChangeOld.SB.modEarthDamage += statChangeNew.SB.modEarthDamage;
        statChangeOld.SB.modPoisonDamage += statChangeNew.SB.modPoisonDamage;
        statChangeOld.SB.modHolyDamage += statChangeNew.SB.modHolyDamage;
        statChangeOld.SB.modMagicDamage += statChangeNew.SB.modMagicDamage;
    }

    /// <summary>
    /// Returns true after merging this effect into an older one, false when no merge happened.
    /// </summary>
    bool CheckForStacking()
    {
        // Without canStack no merge happens, and Initiate falls back to rival resolution.
        if (canStack == true)
        {
            for (int i = 0; i < entityStats.statChange.Count - 1; i++)
            {
                // The first older same-title effect that is not permanent absorbs this one;
                // permanent matches are skipped and the search continues.
                if (entityStats.statChange[i].SB.statChangeTitle == SB.statChangeTitle)
                {
                    if (entityStats.statChange[i].SB.permanent == false)
                    {
                        // The merged effect keeps the longer timer. Example: old 2 turns and new 5
                        // turns, so the old one now runs 5 turns.
                        if (SB.statTimer > entityStats.statChange[i].SB.statTimer)
                        {
                            entityStats.statChange[i].SB.statTimer = SB.statTimer;
                        }
                        AddStatChange(entityStats.statChange[i], this);
                        // This instance is queued for teardown and leaves the buff list, so only
                        // the merged older effect stays active.
                        toRemove.Add(this);
                        Tracker.ST.buffController.statList.Remove(this);
                        return true;
                    }
                }
            }
        }
        return false;
    }


}
