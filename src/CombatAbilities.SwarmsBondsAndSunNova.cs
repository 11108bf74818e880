/*
 * Runs a set of spell handlers for the combat system: Analyze, two swarm spells, a multi-phase
 * binding spell, Tide of Shadow, Heavenly Rain and the start of Sun Nova. Each handler finds the
 * caster's SpellBase by name with Parser.GetSpellNum. It reads a magic modifier by reflection,
 * fills combatCalculator.defenders and attackers, and spawns a prefab from Resources. It charges
 * mana through CalculateMPLoss. All of them share combatCycler's turn state, the shared
 * addDamageMod and prefab fields, and lastProjectile. BondsOfZakerunda must run in order: it picks
 * a target, BondsOfZakerunda_Phase2 validates the target and launches the chains,
 * BondsOfZakerunda_Phase3 rolls and attaches the effects, and BondsOfZakerunda_Phase4 corrects the
 * effect's timer after a short delay.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Marks the first defender with a "debuff_mark" stat change that carries extra damage, shows
    /// its health bar, finishes the caster's turn bookkeeping and records the monster as analyzed.
    /// </summary>
    private void Analyze_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);
        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        // The controller is taken from defenders[0] here and used at the end only to read the
        // prefab name for the analyzed list.
        CombatController cc = combatCalculator.defenders[0].GetComponent<CombatController>();

        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume); //play spell sound
        StartCoroutine(EndSpellCasting(1,false));
        print("Perparing to Analyze!");

        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "Analyze");

        // Builds a field name from the spell's magic type, such as "modFireMagic" for a Fire type,
        // and reads it off the caster's stats. The cast unboxes the value, so the field must exist
        // and be declared float, or this line throws.
        float fromModifier = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        // The modifier is counted twice, so a modifier of 3 gives myMod 6.
        float myMod = fromModifier;
        myMod += fromModifier;

        // The level is skill_Lvl plus bonusLevels, held between 1 and cappedLevel. Example:
        // magicDmg 5, level 2, magicMult 3 and totalSPI 20 give 5 + 2 * 3 / 3 * 2 = 9, and Floor
        // keeps 9.
        float myDmg = Mathf.Floor(mySpells[spellNum].magicDmg + Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel) * mySpells[spellNum].magicMult / 3f * (combatCycler.currentEntityStats.totalSPI / 10f)); //unaffected by status effects!

        // The mark's value is the rounded sum of damage and doubled modifier. With the numbers
        // above that is 9 + 6 = 15.
        StatChange CMsub = CalculateStatChanges((int)Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel), "Analyze", "debuff_mark", "extraDamage", combatCalculator.defenders[0], Mathf.RoundToInt(myDmg + myMod), 1, 9999, 0, "buff_effect_1-1", false, true, true);
        CMsub.SB.statTimer = (Mathf.Clamp(CMsub.SB.statTimer, 0, 6)) + combatCycler.currentEntityStats.modTransmutationMagic;
        CMsub.icons[CMsub.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;//This is just to keep this icon on the creature when it dies
        // This assignment fixes the mark's final duration. Example: magicMult 3 and totalSPI 20
        // give 1 + Floor(3 / 3 * 2) = 3 turns, plus the caster's modTransmutationMagic.
        CMsub.SB.statTimer = 1 + Mathf.Floor(mySpells[spellNum].magicMult / 3f * (combatCycler.currentEntityStats.totalSPI / 10f)) + combatCycler.currentEntityStats.modTransmutationMagic;
        CMsub.cycleOnCaster = true;
        CMsub.SB.showHealthBar = true;
        combatCalculator.defenders[0].GetComponent<CombatController>().ToggleMyHealthBar(true);
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Analyze", combatCycler.currentEntityStats.toHit,1,true);
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "Analyze");
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        combatCycler.moved = true;
        StartCoroutine(ResetButtonOnDelay(1));
        mySpells[spellNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        //Record the analyzed monster and its level.
        // Contains does a substring match on "name/level" entries. A prefab name that is part of
        // another name counts as already recorded.
        if (!combatCycler.analyzedMonsters.Exists(m => m.Contains(cc.featController.myPrefabName)))
        {
            // Each entry is stored as "prefabName/level" with the clamped spell level, for example
            // "Name/3". Only the first cast against a given prefab name is recorded, so a later
            // cast at a higher level does not update the stored level.
            combatCycler.analyzedMonsters.Add(cc.featController.myPrefabName + "/" + Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel).ToString());
        }
        print("CASTING Analyze!");
    }

    /// <summary>
    /// Sends a bat swarm at one randomly chosen target. The target comes from potentialTargets if
    /// any exist, otherwise from targetList.
    /// </summary>
    private void BatSwarm()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        executingAbilityOrSpell = true;
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "BatSwarm");
        // Adds to the shared addDamageMod rather than replacing it, so the result also depends on
        // any value already held there.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        combatCycler.currentEntityController.InitiateMagicAnimation();
        if (combatCycler.potentialTargets.Count > 0)
        {
            // The integer overload of Random.Range excludes its upper bound. With three targets
            // the index is 0, 1 or 2.
            combatCalculator.defenders.Add(combatCycler.potentialTargets[UnityEngine.Random.Range(0, combatCycler.potentialTargets.Count)]);
        }
        else if (combatCycler.targetList.Count > 0)
        {            
            combatCalculator.defenders.Add(combatCycler.targetList[UnityEngine.Random.Range(0, combatCycler.targetList.Count)]);            
        }
        else
        {
            // With no target anywhere, the handler shows a popup, resets the button and returns
            // before castingSpell is set or any mana is charged.
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("No Targets", Tracker.ST.camera.transform, Vector3.zero, 1, 1f, Color.yellow, Color.black, true, false, 0.375f, false, 0, true));
            ResetButton(true);
            return;
        }

        combatCycler.castingSpell = true;

        prefab = Resources.Load("Prefabs/Effects/BatSpawner") as GameObject;
        GameObject spawnerInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        DirectionalSpawner DS = spawnerInstance.GetComponent<DirectionalSpawner>();

        DS.spawnInterval = 0.75f;
        DS.asSpell = true;
        DS.thisSpell = mySpells[spellNum];
        DS.player = combatCycler.currentEntity;

        // The spawner flies toward defenders[0], which is the first entry in the defenders list.
        DS.destPos = combatCalculator.defenders[0].transform.position;
        DS.combatAbilities = this;
        // No effect name is set and applyEffect is false, so the bats carry no status effect; only
        // attemptEnd asks the spawner to finish the cast.
        DS.effectName = "";
        DS.applyEffect = false;
        DS.attemptEnd = true;
        
               
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "BatSwarm");
        print("SUMMONING BAT SWARM!");
    }

    /// <summary>
    /// Sends a rat swarm across the field against every entry in potentialTargets, with a poison
    /// effect attached.
    /// </summary>
    private void RatSwarm()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        executingAbilityOrSpell = true;
        combatCycler.SetUpFillingTargets();
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "RatSwarm");
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        combatCycler.currentEntityController.InitiateMagicAnimation();

        // Every potential target becomes a defender. If the list is empty, no defenders are added,
        // but the spawner is still created and mana is still charged.
        for (int i = 0; i < combatCycler.potentialTargets.Count; i++)
        {
            combatCalculator.defenders.Add(combatCycler.potentialTargets[i]);
        }

        combatCycler.castingSpell = true;

        prefab = Resources.Load("Prefabs/Effects/RatSpawner") as GameObject;
        GameObject spawnerInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        DirectionalSpawner DS = spawnerInstance.GetComponent<DirectionalSpawner>();

        DS.spawnInterval = 0.75f;
        DS.asSpell = true;
        DS.thisSpell = mySpells[spellNum];
        DS.player = combatCycler.currentEntity;
        // A caster from enemiesList, or a hero-summoned one, sends the rats to x = -7; any other
        // caster sends them to x = 7.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            DS.destPos = new Vector3(-7, 0, -1);
        }
        else
        {
            DS.destPos = new Vector3(7, 0, -1);
        }

        DS.combatAbilities = this;
        // Unlike the bat swarm, this spawner applies the "Poison" effect and waits 0.75 seconds
        // before ending.
        DS.effectName = "Poison";
        DS.applyEffect = true;
        DS.attemptEnd = true;
        DS.endDelayTime = 0.75f;
        
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "RatSwarm");
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        print("SUMMONING RAT SWARM!");
    }

    /// <summary>
    /// Begins the binding spell: it stores the spell's range on the cycler, marks a spell as being
    /// cast and sets waitingForResponse so a target choice is expected.
    /// </summary>
    private void BondsOfZakerunda()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "BondsOfZakerunda");
        combatCycler.tempMinRange = mySpells[spellNum].minRange;
        combatCycler.tempMaxRange = mySpells[spellNum].maxRange;
        combatCycler.castingSpell = true;

        combatCycler.waitingForResponse = true;

        // This path runs only for casters in enemiesList or hero-summoned ones. Their target is
        // already in currentTarget, so that field must be set here.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            EntityStats es = combatCycler.currentTarget.GetComponent<EntityStats>();

            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                for(int i = 0; i < es.statChange.Count; i++)
                {
                    // A target that already has a stat change titled exactly "Rooted" is rejected
                    // for this attempt.
                    if (es.statChange[i].SB.statChangeTitle == "Rooted")
                    {
                        // On rejection the target is added to failedTargets, the defenders and
                        // current target are cleared, attemptNum is increased, and the action name
                        // is put back on actionList. AutoTurnPhase1 then runs again before
                        // returning.
                        combatCycler.failedTargets.Add(combatCycler.currentTarget);
                        combatCalculator.defenders.Clear();
                        combatCycler.currentTarget = null;
                        combatCycler.activeAbilityName = "";
                        combatCycler.attemptNum += 1;
                        print("Already rooted!!");
                        DisableOutliners(true);
                        ResetButton(false);
                        combatCycler.actionList.Add(combatCycler.currentActionName);
                        combatCycler.AutoTurnPhase1();
                        return;
                    }
                }
            }
        }


        // Shows the targeting options around the caster for every kind of caster.
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            // For enemy or hero-summoned casters, the target's SubForMouseButtonDown is called
            // directly, so selection continues without player input.
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
        print("PREPARING TO BondsOfZakerunda AN ENTITY!");
    }

    
    /// <summary>
    /// Checks the chosen defender and either rejects it or launches the chains projectile onto it.
    /// </summary>
    private void BondsOfZakerunda_Phase2()
    {
        CombatController CC = combatCalculator.defenders[0].GetComponent<CombatController>();
        // A true result from TestTargetValidity rejects the target. A target that cannot be rooted
        // is also rejected unless its body type is "Incorporeal", so an incorporeal target with
        // cannotBeRooted still passes this check.
        if (TestTargetValidity("BondsOfZakerunda", true) == true || (CC.featController.m_BodyType.ToString() != "Incorporeal" && CC.entityStats.cannotBeRooted == true))
        {
            // On rejection an AI-driven caster restarts its actions, while a player sees the
            // options again. waitingForResponse stays true, so another choice is expected.
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }
            else
            {
                ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
            }

            return;
        }
        // From here the target is accepted: the cancel button is hidden and the cycler stops
        // waiting for a response.
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "BondsOfZakerunda");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        print("BondsOfZakerundaing!");
        combatCalculator.attackers.Clear(); //Just in case there's left over nonsense
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.currentEntityController.InitiateMagicAnimation();
        combatCycler.castingSpell = true;
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "BondsOfZakerunda");
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "BondsOfZakerunda", 0, 1, true);

        prefab = Resources.Load("Prefabs/Spells/chains_1-1") as GameObject;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[42], 1f * Tracker.ST.settingsController.masterSoundVolume); //play spell sound

        // The chains appear one unit in front of the target on z and travel only that unit back to
        // the target's own position.
        GameObject chainsInstance = Instantiate(prefab, combatCalculator.defenders[0].transform.position + new Vector3(0,0,-1), Quaternion.identity);
        ProjectileController PC = chainsInstance.GetComponent<ProjectileController>();
        PC.startPosition = combatCalculator.defenders[0].transform.position + new Vector3(0,0,-1);
        PC.transform.localScale = Vector3.one;
        PC.destination = combatCalculator.defenders[0].transform.position;
        PC.combatAbilities = this;
        PC.thisSpell = mySpells[spellNum];
        // lastProjectile is read in BondsOfZakerunda_Phase3, which either ties it to the constrict
        // effect or destroys it when the spell is resisted.
        lastProjectile = PC;
        LayerPositionMatcher LPM = PC.GetComponent<LayerPositionMatcher>();
        // The chains' LayerPositionMatcher is given the defender and its SpriteRenderer as its
        // host.
        LPM.myHost = combatCalculator.defenders[0];
        LPM.myHostSpriteRenderer = combatCalculator.defenders[0].GetComponent<SpriteRenderer>();
        
    }

    /// <summary>
    /// Resolves the binding. The hit roll uses the target's reflex minus the caster's magic
    /// modifier. On success the target receives a silence stat change that also roots it, plus one
    /// "Constricted" effect per constrict type. On failure it shows "Resisted" and removes the
    /// chains.
    /// </summary>
    public void BondsOfZakerunda_Phase3()
    {
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "BondsOfZakerunda");
        List<SpellBase> spellList = new List<SpellBase>();
        spellList.Add(mySpells[spellNum]);
        print("AFTER ATTACHMENT");

        EntityStats targetedEntityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        string targetedBodyType = targetedEntityStats.entityController.combatController.featController.m_BodyType.ToString();
        // Same reflection lookup as the other spells, so the same float field "mod<type>Magic" is
        // required.
        float FlightFromModifier = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        float myDuration = 0;
        GameObject tempDefender = combatCalculator.defenders[0];
        bool successfulHit = false;
        // The modifier lowers the difficulty passed in: reflex 12 and a modifier of 4 give 8.
        if (leveler.AbilityCheck(combatCycler.currentEntity, (targetedEntityStats.reflex - FlightFromModifier), "BondsOfZakerunda", combatCycler.currentEntityStats.toHit, 1, false) == true)
        {
            // The binding lands only if the target can be silenced. It must also be rootable, or
            // have an "Incorporeal" body type, which skips the root check.
            if (targetedEntityStats.cannotBeSilenced == false)
            {
                if (targetedEntityStats.cannotBeRooted == false || targetedBodyType == "Incorporeal")
                {
                    // constrictTypes is a shared list that is reset to the single entry "Blunt",
                    // so the attach loop below runs once per cast.
                    constrictTypes.Clear();
                    constrictTypes.Add("Blunt");
                    successfulHit = true;
                    combatCalculator.AttemptMagic(spellList, false, "", false, 1, false, false, 0f, combatCalculator.defenders.Count,true);
                    // The silence value and the level argument are both the clamped spell level,
                    // skill_Lvl plus bonusLevels between 1 and cappedLevel.
                    StatChange CMnew = CalculateStatChanges((int)Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel), "BondsOfZakerunda", "debuff_silenced", "silenced", combatCalculator.defenders[0], (int)Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel), 1, 9999, 0, "buff_effect_1-1", false, false, true);
                    // The duration is held between 0 and 6 and then extended: a timer of 8 becomes
                    // 6, and a transmutation modifier of 1 gives 7. BondsOfZakerunda_Phase4 later
                    // copies this value onto the Constricted effect.
                    CMnew.SB.statTimer = (Mathf.Clamp(CMnew.SB.statTimer, 0, 6)) + combatCycler.currentEntityStats.modTransmutationMagic;
                    myDuration = CMnew.SB.statTimer;
                    // Rooting is not a separate roll; the root flag takes the silence flag's
                    // value.
                    CMnew.SB.rooted = CMnew.SB.silenced;

                    if (targetedEntityStats.entityController.combatController.featController.m_BodyType.ToString() == "Incorporeal")
                    {
                        // An incorporeal target gets -90 to its physical damage resistance for the
                        // duration.
                        CMnew.SB.modResistPhysicalDamage = -90f;
                    }
                    CMnew.icons[CMnew.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;//This is just to keep this icon on the creature when it dies
                    GameObject outLiner = CreateEntityOutliner(targetedEntityStats.entityController.combatController, new Color(0.55f, 0.45f, 0.85f, 1));
                    CMnew.outliner = outLiner;
                    // Example: level 3 and totalSPI 20 lower vulnerabilityToDmg by (1 + 2 * 3) * 2
                    // = 14. A reflex of 5 on the next line adds back 5, for a net change of -9.
                    CMnew.SB.vulnerabilityToDmg -= (1 + (Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel) - 1) * 3) * (combatCycler.currentEntityStats.totalSPI / 10f);
                    CMnew.SB.vulnerabilityToDmg += targetedEntityStats.reflex;
                    CMnew.SB.difficultyToBreak = Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel) * mySpells[spellNum].breakEffectMod;

                    //Add bonus
                    float dmgBonus = (1 + (Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel) - 1) * 4) * (combatCycler.currentEntityStats.totalSPI / 10f) + addDamageMod;

                    print("Attaching Constricting Effect");
                    // dmgBonus is (1 + (level - 1) * 4) * totalSPI / 10 plus addDamageMod, and it
                    // is added to each constrict effect's difficultyToBreak. Example: level 3 and
                    // totalSPI 20 give 18 before addDamageMod.
                    for (int i = 0; i < constrictTypes.Count; i++)
                    {
                        string lowerCaseType = constrictTypes[i].ToLower();
                        // The damage and multiplier fields are found by name from the lower-cased
                        // type, so "Blunt" reads the spell's bluntDmg and bluntMult, and both must
                        // be float fields.
                        float typeDmg = (float)mySpells[spellNum].GetType().GetField(lowerCaseType + "Dmg").GetValue(mySpells[spellNum]);
                        // This multiplier clamps skill_Lvl alone, without bonusLevels. Example:
                        // skill_Lvl 3, bluntMult 0.5 and totalSPI 20 give 1 + 2 * 0.5 * 2 = 3.
                        float typeMult = 1 + (Mathf.Clamp(mySpells[spellNum].skill_Lvl, 1, mySpells[spellNum].cappedLevel) - 1) * (float)mySpells[spellNum].GetType().GetField(lowerCaseType + "Mult").GetValue(mySpells[spellNum]) * (combatCycler.currentEntityStats.totalSPI / 10f);
                        print("Crushing Spell Multiplier: " + typeDmg.ToString() + " : " + typeMult.ToString());
                        // The last two arguments are a third of the scaled damage and the full
                        // scaled damage. With bluntDmg 6 and a multiplier of 3 they are
                        // RoundToInt(6) = 6 and RoundToInt(18) = 18.
                        StatChange CMsplay = AttachSpellEffect(mySpells[spellNum], targetedEntityStats.gameObject,
                                             targetedEntityStats.entityController.combatController,
                                             targetedEntityStats.resistPhysical,
                                             2 * Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel),
                                             Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel) * mySpells[spellNum].breakEffectMod,
                                             "constricted_1-1", mySpells[spellNum].onGoingEffect, mySpells[spellNum].onGoingDamage, "Constricted", constrictTypes[i], "debuff_spell_1-1",Mathf.RoundToInt(typeDmg * typeMult / 3),Mathf.RoundToInt(typeDmg * typeMult));
                        CMsplay.SB.difficultyToBreak += dmgBonus;
                        // The chains projectile becomes the visual of the constrict effect, so it
                        // stays with that effect rather than being destroyed here.
                        CMsplay.effect = lastProjectile.gameObject;
                    }
                }
            }
        }

        // A failed roll, or a target that cannot be silenced or rooted, ends up here: the popup
        // reads "Resisted" and the chains object is destroyed.
        if (!successfulHit)
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", targetedEntityStats.gameObject.transform, Vector3.zero, 1, 1f, Color.white, Color.black, true, false, 0.375f, false, 0, true));
            Destroy(lastProjectile.gameObject);
        }

        // The cast is ended on both the success and the failure path.
        StartCoroutine(EndSpellCasting(1, true));
        if (successfulHit)
        {
            // The target and duration are passed in, captured before the delay, instead of being
            // read again from defenders afterwards.
            StartCoroutine(BondsOfZakerunda_Phase4(tempDefender, myDuration));            
        }        
    }

   

    /// <summary>
    /// After a quarter-second delay, gives the target's most recent "Constricted" effect the
    /// binding's duration, unless the target has died in the meantime.
    /// </summary>
    IEnumerator BondsOfZakerunda_Phase4(GameObject thisTarget, float thisTimer)
    {
        yield return new WaitForSeconds(0.25f);

        EntityStats targetedEntityStats = thisTarget.GetComponent<EntityStats>();
        if (targetedEntityStats.entityController.combatController.isDead == true) { yield break; }
        // The scan runs from the end of the list, skips null entries and stops at the first match.
        // Only the highest-indexed Constricted effect is changed.
        for (int i = targetedEntityStats.statChange.Count - 1; i > -1; i--)
        {
            if (targetedEntityStats.statChange[i] != null && targetedEntityStats.statChange[i].SB.statChangeTitle == "Constricted")
            {
                // The cast to int truncates: a duration of 7.6 becomes 7.
                targetedEntityStats.statChange[i].SB.statTimer = (int)thisTimer;
                break;
            }
        }

    }



         

        /// <summary>
        /// Starts the coroutine version so the cast can wait on timers.
        /// </summary>
        private void TideOfShadow()
        {
            StartCoroutine(TideOfShadow_Phase2());
        }

        /// <summary>
        /// Sweeps a shadow wave from x = -14 to x = 8 and hits every living entity in turn. Each
        /// hit's damage comes from the entity's distance to a torch and the spell level, doubled
        /// for entities already affected by UmbralEmbrace.
        /// </summary>
        private IEnumerator TideOfShadow_Phase2()
        {
            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();
            executingAbilityOrSpell = true;
            List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
            int spellNum = Parser.GetSpellNum(mySpells, "TideOfShadow");
            addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

            combatCycler.currentEntityController.InitiateMagicAnimation();
            // This randomly chosen enemy is cleared again at the start of the first pass of the
            // loop below, where each entity becomes the sole defender.
            combatCalculator.defenders.Add(combatCycler.enemiesList[UnityEngine.Random.Range(0, combatCycler.enemiesList.Count)]);

        combatCycler.castingSpell = true;
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[14], 1.5f * Tracker.ST.settingsController.masterSoundVolume); //play spell sound
            prefab = Resources.Load("Prefabs/Spells/tide_of_shadow_1-1") as GameObject;
            GameObject spellInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            ProjectileController projectileController = spellInstance.GetComponent<ProjectileController>();
            projectileController.startPosition = new Vector3(-14, 0, -1);
            projectileController.transform.position = projectileController.startPosition;
            projectileController.releaseTimer = 0;
            projectileController.destination = new Vector3(8, 0, -1);
            projectileController.combatAbilities = this;
            projectileController.thisSpell = mySpells[spellNum];
            projectileController.thisSpell = mySpells[spellNum];
        spellInstance.name = prefab.gameObject.name;
            combatCalculator.attackers.Clear(); //Just in case there's left over nonsense
            combatCalculator.attackers.Add(combatCycler.currentEntity);
            List<SpellBase> spellList = new List<SpellBase>();
            spellList.Add(mySpells[spellNum]);
            StartCoroutine(EndSpellCasting(1.45f, true));
            // The spell's magicDmg is overwritten for each target inside the loop, so its value is
            // saved here and restored after the loop.
            float myDmg = mySpells[spellNum].magicDmg;
            for (int i = 0; i < combatCycler.allLivingEntitiesList.Count; i++)
            {
                combatCalculator.defenders.Clear();
                // Example: a torch distance of 2 and level 5 give 2 * 3 + Floor(5 / 2) = 8, so
                // magicDmg becomes 9. With UmbralEmbrace the 8 doubles to 16 and magicDmg becomes
                // 17.
                float addLight = ((DistanceFromTorch(combatCycler.allLivingEntitiesList[i]) * 3) + Mathf.Floor(Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel) / 2));
                // The value grows with the entity's x relative to the wave's start. An entity at x
                // = 6 with the wave at x = -14 gets (14 + 6) / 25 = 0.8, which is passed as the
                // first argument of ActivateOutlineFlash.
                float shadowFind = (-projectileController.transform.position.x + combatCycler.allLivingEntitiesList[i].transform.position.x) / 25;
                CombatController cc = combatCycler.allLivingEntitiesList[i].GetComponent<CombatController>();
                if (cc.usedAgainstMe.Contains("UmbralEmbrace"))
                {
                    addLight *= 2;
                }
                mySpells[spellNum].magicDmg = 1 + addLight;
                StartCoroutine(ActivateOutlineFlash(shadowFind, cc, cc.entityController.outlinerSpriteRenderer, new Color(1, 1, 1, 1), 10, 1, 0.05f, false, true, 3, 1, 0.35f));
                combatCalculator.defenders.Add(combatCycler.allLivingEntitiesList[i]);
                // Each AttemptMagic call sees a one-element defenders list and the per-entity
                // magicDmg set just above.
                combatCalculator.AttemptMagic(spellList, false, "", false, 1, false, false, 0f, combatCalculator.defenders.Count,false);
            }

            // Restores the saved base damage so the spell's stored value is unchanged by the cast.
            mySpells[spellNum].magicDmg = myDmg;

            leveler.AbilityCheck(combatCycler.currentEntity, 0, "TideOfShadow", 0, 1, true);
            yield return new WaitForSeconds(1.25f);
        // After the 1.25-second wait the wave's fading parts get a fadeSpeed of 1. Mana is charged
        // only after this wait.
        for (int i = 0; i < projectileController.fadeList.Count; i++)
        {
            projectileController.fadeList[i].fadeSpeed = 1;
        }
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "TideOfShadow");
            print("SUMMONING SHADOW TIDE!");
        }
        
                    
        /// <summary>
        /// Starts the coroutine version, because the rain waits between entities and until the
        /// projectile has crossed the field.
        /// </summary>
        private void HeavenlyRain()
        {
        StartCoroutine(HeavenlyRain_Phase2());
        }

        /// <summary>
        /// Splits every living combatant into a group that takes holy damage and a group that is
        /// healed. It then sweeps a rain effect from x = -15 to x = 25, heals the healed group one
        /// by one and resolves damage against the rest in a single AttemptMagic call.
        /// </summary>
        private IEnumerator HeavenlyRain_Phase2()
        {
            // turnInProgress stays true until the rain has crossed the field and the cast has
            // ended.
            combatCycler.turnInProgress = true;
            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();
            executingAbilityOrSpell = true;
            List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
            int spellNum = Parser.GetSpellNum(mySpells, "HeavenlyRain");
            addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

            List<CombatController> healCCs = new List<CombatController>();

            combatCycler.currentEntityController.InitiateMagicAnimation();
            for (int i = 0; i < combatCycler.allCombatController.Count; i++)
            {
                if (combatCycler.allCombatController[i].isDead == false)
                {
                    // Undead entities, Fire or Lava bodies, and any entity with resistHoly below
                    // 100 are damage candidates. An entity with resistHoly of 100 or more and none
                    // of those traits is always healed.
                    if (combatCycler.allCombatController[i].featController.m_CreatureType.ToString() == "Undead"
                    || combatCycler.allCombatController[i].featController.m_CreatureTypeSecondary.ToString() == "Undead"
                    || combatCycler.allCombatController[i].featController.m_BodyType.ToString() == "Fire"
                    || combatCycler.allCombatController[i].featController.m_BodyType.ToString() == "Lava"
                    || combatCycler.allCombatController[i].entityStats.resistHoly < 100
                    )
                    {
                        // Heroes are never damaged: a hero that qualifies for damage is moved to
                        // the healing list instead.
                        if (combatCycler.allCombatController[i].entityController.isHero == false)
                        {
                            combatCalculator.defenders.Add(combatCycler.allCombatController[i].gameObject);
                        }
                        else
                        {
                            healCCs.Add(combatCycler.allCombatController[i]);
                        }
                    }
                    else
                    {
                        healCCs.Add(combatCycler.allCombatController[i]);
                    }
                }

            }

        combatCycler.castingSpell = true;
            CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "HeavenlyRain");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[39], 1 * Tracker.ST.settingsController.masterSoundVolume); //play spell sound
            prefab = Resources.Load("Prefabs/Spells/heavenly_rain_1-1") as GameObject;
            GameObject spellInstance = Instantiate(prefab, new Vector3(-15, 5f, 0), Quaternion.identity);
            ProjectileController projectileController = spellInstance.GetComponent<ProjectileController>();
            projectileController.speed = 10;
            projectileController.startPosition = new Vector3(-15, 5f, 0);
            projectileController.transform.position = projectileController.startPosition;
            projectileController.releaseTimer = 0;
            projectileController.destination = new Vector3(25, 5f, 0);
            projectileController.combatAbilities = this;
            projectileController.thisSpell = mySpells[spellNum];
            projectileController.thisSpell = mySpells[spellNum];

            combatCalculator.attackers.Clear(); //Just in case there's left over nonsense
            combatCalculator.attackers.Add(combatCycler.currentEntity);
            List<SpellBase> spellList = new List<SpellBase>();
            spellList.Add(mySpells[spellNum]);
            // Example: holyDmg 4 and level 3 give RoundToInt(4 + 4 * 0.5 * 2) = 8. totalSPI 20
            // then doubles that to 16.
            float healToGain = Mathf.RoundToInt(mySpells[spellNum].holyDmg + (mySpells[spellNum].holyDmg * (0.5f * (Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel) - 1)))) * (combatCycler.currentEntityStats.totalSPI / 10f);
            print("healtogain: " + healToGain.ToString());
            // When rain is active in a scene that allows rain and is not set to rain sound only,
            // addDamageMod rises by 10. That bonus is added to every heal below.
            if (Tracker.ST.dayNightController.isRaining && SceneController.sceneController.canRain && !SceneController.sceneController.rainSoundOnly)
            {
                addDamageMod += 10;
            }


            for (int i = 0; i < combatCycler.allCombatController.Count; i++)
            {
                // The cast to int truncates: a healToGain of 16.8 gives 16.
                int myHealToGain = (int)healToGain;
                // Each combatant takes 0.1 seconds, so with ten combatants the loop lasts about
                // one second.
                yield return new WaitForSeconds(0.1f);
                if (healCCs.Contains(combatCycler.allCombatController[i]))
                {
                    // The death check is repeated because an entity can die during the waits
                    // between iterations.
                    if (combatCycler.allCombatController[i].isDead == false)
                    {
                        StartCoroutine(ActivateOutlineFlash(0.25f, combatCycler.allCombatController[i], combatCycler.allCombatController[i].entityController.outlinerSpriteRenderer, new Color(0, 1, 1, 1), 10, 1, 0.05f, false, true, 3, 1, 0.35f));
                        if (combatCycler.allCombatController[i].entityStats.isMonster)
                        {
                            print(combatCycler.allCombatController[i].name + " was monster");
                            // Monsters always heal a base of 2, whatever the spell level or caster
                            // SPI.
                            myHealToGain = 2;
                        }
                        // The heal applied is the base plus addDamageMod, but the popup below
                        // shows only the base. With a base of 16 and a rain bonus of 10, the
                        // entity gains 26 while the popup reads 16.
                        GF.GainLifeAndMana(combatCycler.allCombatController[i].GetComponent<EntityStats>(), Mathf.RoundToInt(myHealToGain + addDamageMod), 0, true, true);
                        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(myHealToGain.ToString(), combatCycler.allCombatController[i].transform, Vector3.zero, 1, 1f, new Color(0, 1, 0.75f), Color.black, true, false, 0, true, 1, true));
                    }
                }
                else if (combatCalculator.defenders.Contains(combatCycler.allCombatController[i].gameObject))
                {
                    // Damage targets only flash white here; their damage is resolved after the
                    // loop.
                    StartCoroutine(ActivateOutlineFlash(0.25f, combatCycler.allCombatController[i], combatCycler.allCombatController[i].entityController.outlinerSpriteRenderer, new Color(1, 1, 1, 1), 10, 1, 0.05f, false, true, 3, 1, 0.35f));
                }
            }

            // One AttemptMagic call handles every damaged defender at once, after all the heals.
            combatCalculator.AttemptMagic(spellList, false, "", false, 1, false, false, 0f, combatCalculator.defenders.Count,true);
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "HeavenlyRain", 0, 1, true);

            yield return new WaitForEndOfFrame();

            // Waits frame by frame while the rain object's x is below 11, so the cast ends only
            // once the rain has nearly crossed the field.
            while (spellInstance.gameObject && spellInstance.transform.position.x < 11)
            {
                yield return new WaitForEndOfFrame();
            }
            StartCoroutine(EndSpellCasting(0.25f, true));
        combatCycler.turnInProgress = false;
            print("SUMMONING HeavenlyRain!");
        }

        private void SunNova()
        {
            // Starting the coroutine by its string name means Unity finds SunNova_Phase2 on this
            // MonoBehaviour at run time. A misspelled or renamed method is not caught when the
            // code compiles.
            StartCoroutine("SunNova_Phase2");
        }
    }
