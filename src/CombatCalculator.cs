/*
 * Resolves combat actions in a turn-based battle. For each attacker and each defender it rolls
 * to-hit and damage, applies resistances, armour, shields and creature-type bonuses, removes hit
 * points, shows pop-up numbers and writes log lines, then checks for deaths. AttemptToHit,
 * AttemptAbility and AttemptMagic are the entry points. Each one resets per-hit state with
 * InitiateAttempt and loads the attacker and weapon with SetUpAttacker. Weapon and ability hits go
 * through DealDamage, while spells compute their damage inline. Almost every intermediate number
 * lives in public fields shared by these methods, so helpers must run in the order the entry
 * points call them. The DetectDeath and InitiateDeath coroutines play hit feedback and kill
 * defenders after the fact, and tile-search helpers cast rays around a target position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static ItemBase;

/// <summary>
/// Nearly every field below is shared working state for the attempt methods and their helpers.
/// InitiateAttempt, SubResetValues and ResetValues return it to neutral values between hits.
/// combatCycler and combatAbilities are never assigned in this class, so they must be set before
/// any attempt method runs.
/// </summary>
public class CombatCalculator : MonoBehaviour
{
    //My Components
    public UIController uiController;
    /// <summary>
    /// Filled in Start from Tracker.ST. It supplies pop-up text, damage colours, and the
    /// achievement and statistics data that are updated after hits.
    /// </summary>
    public GameVariables gameVariables;
    public GameObject combatManager;
    public CombatCycler combatCycler;
    public MessageQueuer messageQueuer;
    /// <summary>
    /// Log line built up during each attack (who attacked whom, then the outcome). It is pushed to
    /// messageQueuer.logBook once per defender, and InitiateDeath reuses it for the death line.
    /// </summary>
    public string messageString;
    public Leveler leveler;
    public CombatAbilities combatAbilities;
    public PartyController partyController;

    //My Items
    public GameObject attacker;
    /// <summary>
    /// Attackers are handled in list order. AttemptMagic pairs attackers[a] with currentSpells[a],
    /// so that list needs at least as many entries. AttemptAbility pairs each attacker with
    /// abilityUsed through a clamped index.
    /// </summary>
    public List<GameObject> attackers;
    public GameObject currentDefender;
    /// <summary>
    /// Targets of the current action. AttemptMagic may append splash victims and remove duplicate
    /// entries while looping over it, and CheckForEnemiesInPath rebuilds it. DetectDeath calls
    /// GetComponent on every entry, so the list must not hold null when DetectDeath runs.
    /// </summary>
    public List<GameObject> defenders;
    public AbilityBase currentAbility;
    public SpellBase currentSpell;
    public GameObject attackerWeapon;
    public WeaponController attackerWeaponController;
    /// <summary>
    /// Item data of the weapon in use, filled by GetWeapon or replaced by alternateItemBase.
    /// DealDamage, GetMinMaxDamage and DetectDeath read it without a null check, so SetUpAttacker
    /// must have run first.
    /// </summary>
    public ItemBase attackerWeaponIB;
    public CombatController attackerController;
    public CombatController defenderController;
    public Animator defenderAnimator;
    public EntityStats attackerEntityStats;
    public EntityStats defenderEntityStats;

    //My Variables
    public float damageDealt;
    public float secondaryDamageDealt;
    /// <summary>
    /// Copy of the final damage that survives the reset of damageDealt. DetectDeath reads it later
    /// to size ExtremeKnockback.
    /// </summary>
    public float lastDamageDealt;
    private float hitAttempt;
    private float dodgeAttempt;
    private float resistDamageAttempt;
    public float damageReduction;
    /// <summary>
    /// The minimum weapon roll scaled by the strength modifier and by physical resist in
    /// DealDamage. CalculateArmorResistance subtracts it from the armour cap, so armour cannot
    /// absorb this share.
    /// </summary>
    public float minStrMod;
    /// <summary>
    /// Level-based bonus for monsters and Natural-class weapons. DealDamage rebuilds it from 0 on
    /// every call.
    /// </summary>
    public float naturalMod;
    public int minDamage;
    public int maxDamage;
    private int secondaryMinDamage;
    private int secondaryMaxDamage;
    private float spellDamage;
    private float abilityDamage;
    /// <summary>
    /// Creature type the attacker counts as strong against. CalculateTypeMult adds
    /// attackerTypeAdvantageDmgMult when an enemy defender's primary or secondary type equals it.
    /// ResetValues clears both fields after each attacker.
    /// </summary>
    public string attackerTypeAdvantage= "";
    public float attackerTypeAdvantageDmgMult = 1;
    /// <summary>
    /// addDamageMod is added after the physical sum has been multiplied by multDamageMod.
    /// preDamageMod is scaled by each element's resist factor in AssessSpellTypes. SetUpAttacker
    /// copies addDamageMod and multDamageMod from combatAbilities.
    /// </summary>
    public float addDamageMod;
    public float preDamageMod;
    public float multDamageMod;
    /// <summary>
    /// Final multiplier on the whole damage. It starts at 1, and AttemptMagic adds spellBonusMult
    /// to it for each spell target. SubResetValues sets it back to 1 after each defender, so the
    /// bonus does not build up across targets.
    /// </summary>
    public float bonusDamageMult = 1;
    public float backstabMod;
    public float damageTypeResist;
    /// <summary>
    /// Percentage subtracted from the defender's physical damage resistance before the resist
    /// factor is taken. For example, materialResist 10 against resist 30 leaves a factor of 1 −
    /// 20/100 = 0.8.
    /// </summary>
    public float materialResist;
    /// <summary>
    /// Multipliers that InitiateAttempt sets to 1. dynamicDefenseMod scales damageReduction,
    /// dynamicDodgeMod scales the dodge value, and dynamicToHitMod scales the to-hit value in
    /// AttemptToHit.
    /// </summary>
    public float dynamicDefenseMod;
    public float dynamicDodgeMod;
    /// <summary>
    /// Flat bonus added to the attack roll after it is drawn. SetUpAttacker copies it from
    /// combatAbilities.
    /// </summary>
    public float addToHitMod;
    public float dynamicToHitMod;
    /// <summary>
    /// Added to bonusDamageMult for every spell target. Awake and ResetValues set it to 0.
    /// </summary>
    public float spellBonusMult;
    /// <summary>
    /// Index into gameVariables.damageColor for the damage pop-up. The element with the largest
    /// damage sets it: 1 magic, 2 earth, 3 fire, 4 ice, 5 shock, 6 poison, 7 holy, 9 acid.
    /// AssessItemElementalTypes starts it at 8 before checking elements.
    /// </summary>
    public int predominateDamageType;
    public bool missed;
    /// <summary>
    /// Set once any defender has been processed. DetectDeath plays hit sounds, knockback, flashes
    /// and camera shake only when it is true.
    /// </summary>
    public bool didAnythingGetHit = false;
    /// <summary>
    /// Record whether the last spell target passed its check (full damage) or failed it (half
    /// damage).
    /// </summary>
    public bool hitFull;
    public bool hitHalf;
    /// <summary>
    /// When set, the pop-up outline time becomes 0, and hit sounds, camera shake and hero
    /// last-attacked tracking are skipped. It also makes InitiateDeath skip the turn of a killed
    /// current entity. InitiateDeath clears it at the end.
    /// </summary>
    public bool wardDamage;
    /// <summary>
    /// Copied from combatAbilities. When true, the spell check uses the defender's physical damage
    /// resistance in place of magic resistance.
    /// </summary>
    public bool nonMagicalDamage;
    /// <summary>
    /// Entities whose InitiateDeath coroutine has started but not yet reached its end.
    /// </summary>
    public List<GameObject> entitiesToDie;
    public GameObject lastHitEntity;
    /// <summary>
    /// Set to endAfterAttacks on the last line of DetectDeath, after all its waits. A caller
    /// polling it therefore resumes only once the hit feedback has played.
    /// </summary>
    public bool finished = false;
    /// <summary>
    /// Set by CheckForBackstabbing. It is cleared by a failed backstab roll in DealDamage and by
    /// InitiateAttempt. DetectDeath reads it to choose a screen flash colour.
    /// </summary>
    public bool canBackstab;
    /// <summary>
    /// Limits PerformAbilitySkillCheck to one call per action. Every attempt method clears it at
    /// its start.
    /// </summary>
    public bool madeSkillCheck;
    public List<string> effectsToGive;
    /// <summary>
    /// Ability of the current attempt, or null for a plain weapon hit. It is cleared in
    /// InitiateAttempt and set again per defender.
    /// </summary>
    public AbilityBase thisAbility;
    /// <summary>
    /// Defender resist fractions for the weapon's first and second damage type.
    /// GatherWeaponVulnerabilities rebuilds them before each weapon hit.
    /// </summary>
    public float weaponVulnerability;
    public float weaponVulnerability2;
    public float elementalVulnerability;
    public float physicalVulnerabilityMult;
    public float elementalVulnerabilityMult = 1;
    public float loreBoost;
    /// <summary>
    /// Pop-up scale. A critical hit in DealDamage raises it to 2, and DetectDeath uses that value
    /// to trigger a screen flash.
    /// </summary>
    public float popUpSize = 1;
    private static CombatTextRiser popupText;
    /// <summary>
    /// Offset for pop-up text. AttemptMagic spreads spell pop-ups sideways per attacker, and the
    /// other attempt methods use zero.
    /// </summary>
    public Vector3 popUpModifier;
    /// <summary>
    /// Static, so it is shared by every instance and overwritten by each Awake.
    /// </summary>
    private static GameObject uiCanvas;
    public float shakeTime = 0.15f;
    public float shakeAmount = 0.04f;
    public int attackMask;
    public int attackMaskMinor;
    public int attackMaskMajor;
    public Dictionary<string, float> entitySkills;
    /// <summary>
    /// Slash-separated sound keys such as slash/blunt, built by GatherWeaponVulnerabilities.
    /// DetectDeath plays at most its first two parts.
    /// </summary>
    public string hitType;
    /// <summary>
    /// Result of the most recent 2D cast. Several helpers overwrite it, so it is only meaningful
    /// straight after the cast that filled it.
    /// </summary>
    public RaycastHit2D hit;
    /// <summary>
    /// Per-type damage accumulators for one attempt. They are filled by the Assess methods, trinket
    /// and item bonuses and the weapon roll, then resisted in place. InitiateAttempt zeroes all
    /// twelve.
    /// </summary>
    public float magicDmg;
    public float earthDmg;
    public float fireDmg;
    public float iceDmg;
    public float shockDmg;
    public float acidDmg;
    public float poisonDmg;
    public float holyDmg;
    public float genericDmg;
    public float slashingDmg;
    public float piercingDmg;
    public float bluntDmg;
    /// <summary>
    /// Set whenever spell or item assessment finds poison damage. Cleared at every attempt.
    /// </summary>
    public bool hitByPoison;
    public bool canUseKnockback = true;
    /// <summary>
    /// When this object is set, GetWeapon takes alternateItemBase as the weapon's item data in
    /// place of the data held by the weapon itself.
    /// </summary>
    public GameObject alternateItemBaseObj;
    public ItemBase alternateItemBase;
    /// <summary>
    /// Value copied into finished when DetectDeath completes. AttemptToHit sets it from its
    /// endAfter argument.
    /// </summary>
    public bool endAfterAttacks = true;
    /// <summary>
    /// Lets only the first successful spell check of an action request a spell level update.
    /// </summary>
    public bool alreadyCheckForSpellIncrease;
    public int delayIterator;
    /// <summary>
    /// True only while AttemptMagic is running.
    /// </summary>
    public bool notUsingWeapon = false;
    /// <summary>
    /// When true, AttemptMagic folds repeated entries of the same defender into one hit, multiplied
    /// by the number of entries.
    /// </summary>
    public bool multipleCheck = false;
    /// <summary>
    /// When true, single-target spells also hit entities near the first defender, and those extra
    /// targets take flat splash damage.
    /// </summary>
    public bool splashDamage = false;
    public bool preventAlliedDamage = false;

    /// <summary>
    /// Fetches the UI controller, the canvas and the message queue from the Tracker.ST singleton.
    /// Awake runs before any Start, so these are ready early.
    /// </summary>
    private void Awake()
    {
        uiController = Tracker.ST.uiController;
        uiCanvas = Tracker.ST.uiController.mainCanvas;
        messageQueuer = Tracker.ST.messageQueuer;
        spellBonusMult = 0;
    }
    // Start is called before the first frame update
    void Start()
    {
        // attackMask and attackMaskMinor hold the same two layers, and attackMaskMajor also
        // includes MinorObstructions.
        attackMask = LayerMask.GetMask("Obstructions", "Ceiling");
        attackMaskMinor = LayerMask.GetMask("Obstructions", "Ceiling");
        attackMaskMajor = LayerMask.GetMask("Obstructions", "Ceiling", "MinorObstructions");

        gameVariables = Tracker.ST.gameVariables;
        leveler = Tracker.ST.leveler;
        partyController = Tracker.ST.partyController;
    }

    /// <summary>
    /// Returns all per-hit state to neutral. Additive modifiers go to 0, and multiplicative ones
    /// (multDamageMod, the dynamic defence, dodge and to-hit modifiers, and damageTypeResist) go to
    /// 1. It also hides the skip, delay and auto turn buttons and counts the attempt in
    /// combatCycler.attemptNum. bonusDamageMult and spellBonusMult are left alone; SubResetValues
    /// and ResetValues handle those.
    /// </summary>
    private void InitiateAttempt()
    {
        combatCycler.attemptNum += 1;
        uiController.skipTurnButton.SetActive(false);
        uiController.delayTurnButton.SetActive(false);
        uiController.autoTurnButton.SetActive(false);
        finished = false;
        didAnythingGetHit = false;
        hitFull = false;
        hitHalf = false;
        canBackstab = false;
        predominateDamageType = 0;
        damageDealt = 0;
        addDamageMod = 0;
        preDamageMod = 0;
        multDamageMod = 1;
        backstabMod = 0;
        dynamicDefenseMod = 1;
        dynamicDodgeMod = 1;
        addToHitMod = 0;
        dynamicToHitMod = 1;
        loreBoost = 0;
        spellDamage = 0;
        abilityDamage = 0;
        damageReduction = 0;
        damageTypeResist = 1;
        materialResist = 0;
        popUpSize = 1;
        nonMagicalDamage = false;
        // Clearing attackerWeaponIB means SetUpAttacker must follow before anything reads the
        // weapon.
        thisAbility = null;
        attackerWeaponIB = null;

        magicDmg = 0;
        earthDmg = 0;
        fireDmg = 0;
        iceDmg = 0;
        shockDmg = 0;
        acidDmg = 0;
        poisonDmg = 0;
        holyDmg = 0;
        genericDmg = 0;
        slashingDmg = 0;
        piercingDmg = 0;
        bluntDmg = 0;

        hitByPoison = false;
    }

    /// <summary>
    /// Resolves the attacker's components, runs its preAttack traits, then copies the action
    /// modifiers from combatAbilities over the values InitiateAttempt just reset, and finally loads
    /// the weapon. The copy comes after the traits, so any change those traits make to
    /// combatAbilities is picked up for this hit.
    /// </summary>
    public void SetUpAttacker()
    {
        attackerController = attacker.GetComponent<CombatController>();
        attackerEntityStats = attacker.GetComponent<EntityStats>();
        attackerController.featController.RunTraits("preAttack", "SendMessage");
        multDamageMod = combatAbilities.multDamageMod;
        print("Damage mult MOD: " + multDamageMod);
        backstabMod = combatAbilities.backstabMod;
        print("Backstab MOD: " + backstabMod);
        addDamageMod = combatAbilities.addDamageMod;
        print("Damage MOD: " + addDamageMod);
        addToHitMod = combatAbilities.addToHitMod;
        print("To Hit MOD: " + addToHitMod);
        nonMagicalDamage = combatAbilities.nonMagicalDamage;

        // Runs last because both DealDamage and the spell path read attackerWeaponIB.
        GetWeapon();
    }

    /// <summary>
    /// Clears the spell-level flag and the current spell at the start of each attacker's action.
    /// </summary>
    public void OncePerActionSetup()
    {
        alreadyCheckForSpellIncrease = false;
        currentSpell = null;
    }

    #region Attempt To Damage
    /// <summary>
    /// Resolves spells: attackers[a] casts currentSpells[a] at every defender. Each target gets a
    /// spell check; a pass deals full rolled damage and a failure deals half. overrideDmg,
    /// thisDmgMod and the duplicate count then scale the result before the type multiplier and
    /// armour reduction. deathBlow forces heavy damage, zeroDamage suppresses the Resisted pop-up,
    /// and attemptEnd schedules EndSpellCasting after endDelay. DetectDeath runs once, after all
    /// attackers.
    /// </summary>
    public void AttemptMagic(List<SpellBase> currentSpells, bool attemptEnd, string attachEffect, bool applyEffect, float thisDmgMod, bool zeroDamage, bool deathBlow, float overrideDmg, float endDelay, bool updateSpellLvl = true)
    {
        print("Attackers Count: " + attackers.Count);
        print("Defenders Count: " + defenders.Count);
        print("Spell Count: " + currentSpells.Count);
        notUsingWeapon = true;

        madeSkillCheck = false;
        var attachEffects = attachEffect.Split('/');
        for (int a = 0; a < attackers.Count; a++)
        {
            
            // Spreads the casters' pop-ups around the target. With 3 attackers, a = 0, 1, 2 gives
            // offsets −1, 0 and 1; with 2 attackers, the offsets are −0.5 and 0.5.
            popUpModifier = new Vector3(a, 0, 0);
            if (attackers.Count > 1)
            {
                popUpModifier[0] -= attackers.Count / 2.0f;
                popUpModifier[0] += 0.5f;
            }
            // OncePerActionSetup clears currentSpell, so the spell is assigned after it and before
            // SetUpAttacker runs.
            OncePerActionSetup();
            currentSpell = currentSpells[a];
            attacker = attackers[a];
            InitiateAttempt();
            SetUpAttacker();

            // For a single-target spell with splashDamage, entities near the first defender are
            // appended to defenders, skipping those already present. The additions stay in the
            // list for the rest of this call. Because they sit at index 1 or later, they take flat
            // splash damage.
            if (currentSpell != null && defenders.Count >= 1 && defenders[0] && currentSpell.singleTarget && splashDamage)
            {
                print("Splash Mod: " + combatAbilities.splashMod);
                var thisDControl = defenders[0].GetComponent<CombatController>();
                var listOfPeeps = combatAbilities.GetNearbyEntities(thisDControl, true, defenders[0].transform.position, 8, false, true, true, false, combatCycler.surroundingTiles);
                for (int j = 0; j < listOfPeeps.Count; j++)
                {
                    if (!defenders.Contains(listOfPeeps[j]))
                    {
                        defenders.Add(listOfPeeps[j]);
                        print("added " + listOfPeeps[j].name);
                    }
                }
                print("****************************************************************** HITTING MULTIPLE =========================");
            }
            // How many times the current defender appears in the list; the damage is multiplied by
            // it.
            int m = 1;

            // The newest spell goes to the front of lastSpecialUsed. currentSpell is dereferenced
            // here, so currentSpells must not hold null.
            attackerController.lastSpecialUsed.Insert(0, currentSpell.skillName);
            // preDefenderCycle traits run once per attacker, before the defender loop starts.
            attackerController.featController.RunTraits("preDefenderCycle", "SendMessage");
            for (int j = 0; j < defenders.Count; j++)
            {
                if (defenders[j])
                {
                    print(defenders[j].name);
                }
                m = 1;
                if (multipleCheck)
                {
                    // Walks from the end toward j, so RemoveAt never shifts entries that are still
                    // to be checked. With defenders [A, B, A, A] and j = 0, both later A entries
                    // are removed, m becomes 3 and the list becomes [A, B].
                    for (int k = defenders.Count - 1; k > j; k--)
                    {
                        if (defenders[k] != null && defenders[j] != null && defenders[k] == defenders[j])
                        {
                            print(defenders[k] + " was already a target");
                            m += 1;
                            defenders.RemoveAt(k);
                        }
                    }
                }

                // Defenders listed in combatAbilities.protectedEntities are skipped entirely: no
                // damage, no log line and no reset.
                if (!combatAbilities.protectedEntities.Contains(defenders[j]))
                {
                    missed = false;
                    // Spell level adds dmgMod per level above 1, scaled by dmgMult, to each defender's
                    // mods. For example, dmgMod 4, dmgMult 0.5 and level 3 give 4 + 2 × 0.5 × 4 = 8.
                    addDamageMod += currentSpell.dmgMod + (Mathf.Clamp(currentSpell.skill_Lvl + currentSpell.bonusLevels, 1, currentSpell.cappedLevel)-1) * currentSpell.dmgMult * currentSpell.dmgMod;
                    print("Add Spell Damage Mod: " + addDamageMod);
                    currentDefender = defenders[j];
                    // The controller is reached through the entity stats rather than GetComponent.
                    // The attacker's name is then pushed to the front of the defender's
                    // lastAttackedMe.
                    defenderEntityStats = currentDefender.GetComponent<EntityStats>();
                    defenderController = defenderEntityStats.entityController.combatController;
                    defenderController.lastAttackedMe.Insert(0, attackers[a].name);
                    // Trait hooks run in a fixed order for each target: preDamageCalc on the
                    // attacker and preDefense on the defender here, then postDamage, postAttack
                    // and postDefense later.
                    attackerController.featController.RunTraits("preDamageCalc", "SendMessage");
                    defenderEntityStats.entityController.combatController.featController.RunTraits("preDefense", "SendMessage");
                    messageString = attackerEntityStats.displayName + " cast " + currentSpell.skill_Text + " on " + defenderEntityStats.displayName;
                    // The physical assessment runs first, while spellDamage is still 0 from
                    // InitiateAttempt, so its physical-resist scaling touches only the physical
                    // part. The elemental assessment then adds to spellDamage. Both return 1 plus
                    // the sum of the defender's resist fractions for the types present.
                    float physicalSpellMod = AssessPhysicalSpellTypes(currentSpell, defenderEntityStats);
                    float magicalSpellMod = AssessSpellTypes(currentSpell, defenderEntityStats);
                    // The lower bound of the roll is half the assessed spell damage; for example,
                    // spellDamage 20 gives rolls from 10 to 20.
                    minDamage = Mathf.Clamp(Mathf.RoundToInt(spellDamage / 2), 0, 10000);
                    
                    print("Min Spell Damage: " + minDamage);
                    print("Spell Damage: " + spellDamage);
                    print("Spell Spirit Mod: " + attackerEntityStats.totalSPI/10);
                    print(currentSpell.skillName);

                    
                    // Spells that ignore armour skip CalculateArmorResistance, leaving
                    // damageReduction at 0.
                    if (!currentSpell.ignoresArmor)
                    {
                        CalculateArmorResistance();
                    }
                    print("Elemental Resistances: " + magicalSpellMod);
                    print("Damage Reduction: " + damageReduction);
                    print("Add Damage Mod: " + addDamageMod);
                    print("Mult Damage Mod: " + multDamageMod);
                    // Difficulty of the spell check: magic resistance, or physical damage
                    // resistance for nonMagicalDamage, multiplied by both resist factors. With
                    // resistMagic 20, one element at 30 percent resist (factor 1.3) and no
                    // physical part, the check is against 26.
                    float holdMagicStrength = defenderEntityStats.resistMagic;

                    if (nonMagicalDamage)
                    {
                        holdMagicStrength = defenderEntityStats.resistPhysicalDamage;
                    }

                    bool thisHitOnce = false;
                    // Day-night multiplier on the rolled spell. For heroes, when it is above 1,
                    // each unit Parser reports for Moonstones adds 0.01; for example, 1.2 with 5
                    // becomes 1.25.
                    float thisMialaMult = Tracker.ST.dayNightController.mialaMagicMult;
                    if (thisMialaMult > 1 && combatCycler.heroesList.Contains(attacker))
                    {
                        thisMialaMult += Parser.GetItemNumberInGroupInvAndChests("Moonstones") * 0.01f;
                    }
                    // Flat bonus from statuses: the extraDamage of the defender's statuses plus
                    // the dealExtraDamage of the attacker's, floored after summing.
                    float dealExtraDamage = 0;

                    for (int i = 0; i < defenderEntityStats.statChange.Count; i++)
                    {
                        if (defenderEntityStats.statChange[i] != null)
                        {
                            dealExtraDamage += defenderEntityStats.statChange[i].SB.extraDamage;
                        }
                    }
                    for (int i = 0; i < attackerEntityStats.statChange.Count; i++)
                    {
                        if (attackerEntityStats.statChange[i] != null)
                        {
                            dealExtraDamage += attackerEntityStats.statChange[i].SB.dealExtraDamage;
                        }
                    }
                    dealExtraDamage = Mathf.Floor(dealExtraDamage);

                    // The last argument lets the check raise the spell level only when
                    // updateSpellLvl is true and no earlier target has passed. After a pass the
                    // flag is set, so later targets never request the update.
                    if (leveler.AbilityCheck(attacker, holdMagicStrength * magicalSpellMod * physicalSpellMod, currentSpell.skillName, 0, 1, (!alreadyCheckForSpellIncrease && updateSpellLvl)))
                    {
                        print((!alreadyCheckForSpellIncrease && updateSpellLvl));
                        print(!alreadyCheckForSpellIncrease);
                        print(updateSpellLvl);;
                        print("Succeeded magic check");
                        alreadyCheckForSpellIncrease = true;
                        print("spell damage: " + spellDamage);
                        print("spirit mult: " + attackerEntityStats.totalSPI / 10);
                        print("miala bonus: " + thisMialaMult);
                        print("add dmg mod: " + addDamageMod);
                        print("mult dmg mod: " + multDamageMod);
                        // The spell bonus is added once per target, and SubResetValues at the end
                        // of the target undoes it.
                        bonusDamageMult += spellBonusMult;
                        print("bonus dmg mult: " + bonusDamageMult);
                        // Secondary splash targets (j above 0) take a flat amount: (splashMod ×
                        // Miala multiplier + addDamageMod) × multDamageMod × bonusDamageMult.
                        // There is no roll and no spirit scaling.
                        if (splashDamage && j > 0)
                        {
                            damageDealt = Mathf.RoundToInt(((combatAbilities.splashMod * thisMialaMult) + addDamageMod) * multDamageMod * bonusDamageMult);
                        }
                        else
                        {
                            // Main roll: an integer from minDamage to spellDamage inclusive, times
                            // totalSPI/10 and the Miala multiplier, plus addDamageMod and the
                            // status bonus, times both multipliers. Roll 10, totalSPI 20,
                            // multiplier 1, addDamageMod 4, no bonus and multipliers of 1 give 24.
                            damageDealt = Mathf.RoundToInt((((UnityEngine.Random.Range(minDamage, (int)spellDamage + 1) * (attackerEntityStats.totalSPI / 10) * thisMialaMult) + addDamageMod + dealExtraDamage)) * multDamageMod * bonusDamageMult);
                        }
                        print("Spell Damage Dealt Full: " + damageDealt);
                        damageDealt += loreBoost;
                        print("Spell Damage Dealt after Lore: " + damageDealt);
                        // A passed death blow sets damage to the defender's maxHP. An override of
                        // 999999 is cleared to 0 so the override step below does not replace that
                        // value.
                        if (deathBlow)
                        {
                            damageDealt = defenderEntityStats.maxHP;
                        }
                        if (deathBlow && overrideDmg == 999999)
                        {
                            overrideDmg = 0;
                        }
                        hitFull = true;
                    }
                    else
                    {
                        print((!alreadyCheckForSpellIncrease && updateSpellLvl));
                        print(!alreadyCheckForSpellIncrease);
                        print(updateSpellLvl); ;
                        print("Failed magic check");
                        // On failure the check runs again with the same difficulty before half
                        // damage is computed. The flag stays unset, so a later target may still
                        // request the level update.
                        leveler.AbilityCheck(attacker, holdMagicStrength * magicalSpellMod * physicalSpellMod, currentSpell.skillName, 0, 1, !alreadyCheckForSpellIncrease & updateSpellLvl);
                        print("spell damage: " + spellDamage);
                        print("spirit mult: " + attackerEntityStats.totalSPI / 10);
                        print("miala bonus: " + thisMialaMult);
                        print("add dmg mod: " + addDamageMod);
                        print("mult dmg mod: " + multDamageMod);
                        bonusDamageMult += spellBonusMult;
                        print("bonus dmg mult: " + bonusDamageMult);
                        if (splashDamage && j > 0)
                        {
                            damageDealt = Mathf.RoundToInt((((combatAbilities.splashMod * thisMialaMult) + addDamageMod) * multDamageMod * bonusDamageMult));
                        }
                        else
                        {
                            damageDealt = Mathf.RoundToInt((((UnityEngine.Random.Range(minDamage, (int)spellDamage + 1) * (attackerEntityStats.totalSPI / 10) * thisMialaMult) + addDamageMod + dealExtraDamage)) * multDamageMod * bonusDamageMult);
                        }
                        
                        print("Spell Damage Dealt Half: " + damageDealt);
                        damageDealt += loreBoost;
                        print("Spell Damage Dealt after Lore: " + damageDealt);
                        // Halving comes after the lore boost; 24 damage with no lore boost becomes
                        // 12.
                        damageDealt /= 2;
                        // A failed death blow deals a quarter of totalMaxHP. With the 999999
                        // override it deals maxHP instead, and the override is cleared.
                        if (deathBlow && overrideDmg != 999999)
                        {
                            damageDealt = Mathf.RoundToInt(defenderEntityStats.totalMaxHP / 4);
                        }else if(deathBlow && overrideDmg == 999999)
                        {
                            damageDealt = defenderEntityStats.maxHP;
                            overrideDmg = 0;
                        }
                        hitHalf = true;
                    }

                    // A positive overrideDmg replaces the computed damage. thisDmgMod and the
                    // duplicate count then scale it, for example 12 × 1.5 × 2 = 36.
                    if(overrideDmg > 0)
                    {
                        damageDealt = overrideDmg;
                    }
                    damageDealt *= thisDmgMod;
                    damageDealt *= m;
                    if(m > 1)
                    {
                        print("Multiple Hits: " + m);
                    }
                    print("Damage Dealt: " + damageDealt);

                    // Pads lastDamageType with Generic until it is at least as long as
                    // lastAttackedMe.
                    while (defenderController.lastAttackedMe.Count > defenderController.lastDamageType.Count)
                    {
                        defenderController.lastDamageType.Add("Generic");
                    }

                    float typeMult = 1;
                    List<ItemBase> itemsToCheck = new List<ItemBase>();
                    for (int i = 0; i < attackerEntityStats.myWornEquipment.Count; i++)
                    {
                        if (attackerEntityStats.myWornEquipment[i] != null && attackerEntityStats.myWornEquipment[i].name != "blank_item")
                        {
                            ItemBase itemBase = attackerEntityStats.myWornEquipmentIB[i];
                            if (attackerEntityStats.myWornEquipment[i] != null && itemBase.m_ItemType.ToString() == "Orb" && attackerWeaponIB.m_WeaponClass.ToString() == "Staff")
                            {
                                itemsToCheck.Add(attackerEntityStats.myWornEquipmentIB[i]);

                            }

                        }
                    }
                    // CalculateTypeMult rebuilds the item list itself from every worn item and
                    // returns 1 plus all matching creature-type bonuses.
                    typeMult = CalculateTypeMult(itemsToCheck);
                    while (defenderController.lastAttackedMe.Count > defenderController.lastDamageType.Count)
                    {
                        defenderController.lastDamageType.Add("Generic");
                    }
                    // postDamage traits run while damageDealt still holds the value before the
                    // type multiplier and armour reduction.
                    defenderController.featController.RunTraits("postDamage", "SendMessage");

                    print("Type Mult: " + typeMult);
                    // Final spell damage is damage × typeMult − damageReduction, rounded and kept
                    // between 0 and 10000; 36 with typeMult 1.5 and reduction 6 gives 48.
                    damageDealt = Mathf.RoundToInt(Mathf.Clamp((damageDealt * typeMult) - damageReduction, 0, 10000));
                    if (damageDealt >= 500)
                    {
                        Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_DEAL_500_DAMAGE_SINGLE").CompleteAchievement();
                    }
                    lastDamageDealt = damageDealt;

                    print("Resist Magic: " + defenderEntityStats.resistMagic);
                    print("Elemental Resistances: " + magicalSpellMod);
                    if (deathBlow && overrideDmg == 999999)
                    {
                        damageDealt = (defenderController.entityStats.totalHitPoints);
                    }
                    // Applies the hit-point loss; the returned figure is only printed.
                    float damageFinalized = GF.CalcualteHPLoss(defenderEntityStats, (int)damageDealt);
                    print("Finalized Damage: " + damageFinalized);
                    float outlineDuration = 0.375f;
                    if (wardDamage)
                    {
                        outlineDuration = 0;
                    }
                    // A damage pop-up and a damage log line appear when the damage is positive or
                    // when the spell is not an initial-damage spell. Otherwise the target counts
                    // as having resisted.
                    if (damageDealt > 0 || !currentSpell.initialDamage)
                    {
                        StartCoroutine(gameVariables.CreatePopUpText(damageDealt.ToString(), currentDefender.transform, popUpModifier, 1, 1f, gameVariables.damageColor[predominateDamageType], Color.black, true, false, outlineDuration, true, 1, true));
                        messageString += "and dealt " + damageDealt + " damage.";

                        // The spell's effect is attached only when attachEffect is not empty and
                        // applyEffect is set. With splash damage, only the first target receives
                        // it.
                        if (attachEffect != "" && !thisHitOnce)
                        {
                            if (applyEffect)
                            {
                                if ((splashDamage && j < 1)|| !splashDamage)
                                {
                                    StartCoroutine(combatAbilities.AttachSpellEffectIE(currentSpell, attackerEntityStats, currentDefender, attachEffect, 1));
                                }

                            }

                        }
                        // Copies the running damage total from statTracker into the achievement,
                        // then checks it once the total reaches 200000.
                        AchievementBase damageDealtAch = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_DEAL_200000_DAMAGE");
                        damageDealtAch.tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.damageDealt;
                        if (Tracker.ST.gameVariables.myVariables.statTracker.damageDealt >= 200000)
                        {
                            damageDealtAch.CheckTally();
                        }
                    }
                    else if (!zeroDamage)
                    {
                        // Unless zeroDamage is set, a zero-damage hit shows Resisted in yellow, or
                        // a white 0 when splashing.
                        if (!splashDamage)
                        {
                            StartCoroutine(gameVariables.CreatePopUpText("Resisted", currentDefender.transform, popUpModifier, 1, 1f, Color.yellow, Color.black, true, false, outlineDuration, true, 0, true));
                        }
                        else
                        {
                            StartCoroutine(gameVariables.CreatePopUpText("0", currentDefender.transform, popUpModifier, 1, 1f, Color.white, Color.black, true, false, outlineDuration, true, 0, true));
                        }
                        messageString += " but " + defenderEntityStats.displayName + " resisted.";
                    }
                    // Set for every processed defender, hit or resisted, so DetectDeath runs its
                    // feedback.
                    didAnythingGetHit = true;
                    attackerController.featController.RunTraits("postAttack", "SendMessage");
                    defenderEntityStats.entityController.combatController.featController.RunTraits("postDefense", "SendMessage");
                    messageQueuer.logBook.Add(messageString);

                    if (didAnythingGetHit && currentSpell != null)
                    {
                        // The spell name is added to the defender's usedAgainstMe list.
                        defenderEntityStats.entityController.combatController.usedAgainstMe.Add(currentSpell.skillName);
                    }

                    // Resets the bonus multiplier and reruns the per-attempt reset and attacker
                    // setup, so the next defender starts from fresh modifiers. As a result,
                    // preAttack traits run again for every target.
                    SubResetValues();
                    InitiateAttempt();
                    SetUpAttacker();
                }
            }
            // For attackers not in enemiesList, the ability-in-progress flags and the
            // combatAbilities modifiers are cleared after their action.
            if (!combatCycler.enemiesList.Contains(attacker))
            {
                combatCycler.abilityInProgress = false;
                combatCycler.attackAbility = false;
                combatAbilities.ResetMods();
            }

            // Clears the type advantage and both bonus multipliers before the next attacker.
            ResetValues();
        }
        print("Run Detect Death from: Attempt Magic");
        // Runs once after every attacker, using the last attacker and defender left in the shared
        // fields, with no camera shake.
        StartCoroutine(DetectDeath(false));
        
        if (attemptEnd)
        {
            // Waits endDelay seconds, then ends the spell casting.
            StartCoroutine(AddDelay(endDelay));
        }
        notUsingWeapon = false;
    }

    /// <summary>
    /// Resolves abilities with no hit roll: each attacker's ability deals damage through DealDamage
    /// without a weapon roll. The ability is abilityUsed[i], or the last entry when the list is
    /// shorter. Flanking, backstab, lore boost, weapon effects and an optional ability skill check
    /// follow AttemptToHit, and DetectDeath runs after each attacker. abilityUsed must hold at
    /// least one entry.
    /// </summary>
    public void AttemptAbility(List<AbilityBase> abilityUsed, bool shakeCamera, bool useStr = false, float damageOverride = 0)
    {
        print("Initiating Hit Attempt");
        popUpModifier = Vector3.zero;
        madeSkillCheck = false;
        
        for (int i = 0; i < attackers.Count; i++)
        {
            attacker = attackers[i];
            print("Attacker: " + i + " " + attacker.name);
            messageString = "";
            OncePerActionSetup();
            attackerController = attacker.GetComponent<CombatController>();
            attackerController.featController.RunTraits("preDefenderCycle", "SendMessage");
            // Null defenders and protected ones are skipped.
            foreach (GameObject defender in defenders)
            {

                if (defender != null && !combatAbilities.protectedEntities.Contains(defender))
                {

                    InitiateAttempt();
                    // The index is clamped, so three attackers with one ability all use
                    // abilityUsed[0].
                    thisAbility = abilityUsed[Mathf.Clamp(i, 0, abilityUsed.Count - 1)];
                    if (thisAbility != null)
                    {
                        print("Using Ability: " + thisAbility.skillName);
                    }
                    currentDefender = defender;
                    defenderController = currentDefender.GetComponent<CombatController>();
                    print("attacker name: " + i);
                    print(attackers[i].name);
                    defenderController.lastAttackedMe.Insert(0, attackers[i].name);
                    defenderEntityStats = defenderController.entityStats;
                    SetUpAttacker();

                    // lastSpecialUsed records the ability name only when the attacker's own index
                    // holds a non-null entry; otherwise an empty string is pushed.
                    if (i < abilityUsed.Count && abilityUsed[i] != null)
                    {
                        attackerController.lastSpecialUsed.Insert(0, thisAbility.skillName);
                    }
                    else
                    {
                        attackerController.lastSpecialUsed.Insert(0, "");
                    }

                    print("The attacker is: " + attacker.name);
                    missed = false;
                    // Clears the cycler's waiting flag before the traits and damage run.
                    combatCycler.waitingForResponse = false;
                    attackerController.featController.RunTraits("preDamageCalc", "SendMessage");
                    messageString = attackerEntityStats.displayName + " attacked " + defenderEntityStats.displayName;
                    // Flanking is recomputed from scratch for every defender.
                    defenderController.isFlanked = false;
                    print("Current Defender name: " + currentDefender.name);
                    CheckForFlanking();
                    CheckForBackstabbing(currentDefender, defenderController, attacker, attackerController, attackerWeaponIB);

                    // For enemy defenders only, the attacker's postPositioning traits and the
                    // defender's preDefense traits run. A hero attacker also gets the lore boost
                    // stored for the defender's prefab name in the parallel loreBoostName and
                    // loreBoostValue lists.
                    if (combatCycler.enemiesList.Contains(currentDefender))
                    {
                        attackerController.featController.RunTraits("postPositioning", "SendMessage");

                        defenderController.featController.RunTraits("preDefense", "SendMessage");

                        var prefabN = defenderController.featController.myPrefabName;


                        if (combatCycler.loreBoostName.Contains(prefabN) && combatCycler.heroesList.Contains(attacker))
                        {
                            loreBoost = combatCycler.loreBoostValue[combatCycler.loreBoostName.IndexOf(prefabN)];
                        }
                    }

                    defenderAnimator = defenderController.anim;
                    // includeWeapon is false, so no weapon roll is made; damage comes from the
                    // ability's types, the modifiers and item bonuses. useStr and damageOverride
                    // are passed through.
                    DealDamage(false, useStr, damageOverride);
                    print(combatCycler.activeAbilityName);
                    didAnythingGetHit = true;
                    print("I dealt Damage");
                    messageString += " and hit for " + damageDealt + ".";
                    // Secondary weapon effects are attempted only if the defender survived.
                    if (defenderController.entityStats.totalHitPoints > 0)
                    {
                        StartCoroutine(AttemptToAtttachWeaponEffect());
                        
                    }
                    attackerController.featController.RunTraits("postAttack", "SendMessage");
                    defenderController.featController.RunTraits("postDefense", "SendMessage");
                    // Deducts the mana cost deferred in combatCycler, once per defender.
                    GF.CalcualteMPLoss(attackerEntityStats, (int)combatCycler.deferredMagicLossAttack);
                    // Clears the roll values after the log line has used damageDealt.
                    damageDealt = 0;
                    hitAttempt = 0;
                    dodgeAttempt = 0;
                    resistDamageAttempt = 0;
                    damageReduction = 0;
                    messageQueuer.logBook.Add(messageString);
                    SubResetValues();
                }

            }
            if (!combatCycler.enemiesList.Contains(attacker))
            {
                combatCycler.abilityInProgress = false;
                combatCycler.attackAbility = false;
                combatAbilities.ResetMods();
            }

            // The ability skill check runs at most once per action, because
            // PerformAbilitySkillCheck sets madeSkillCheck.
            if (combatCycler.performAbCheckInCalc)
            {
                PerformAbilitySkillCheck(abilityUsed[Mathf.Clamp(i, 0, abilityUsed.Count - 1)].skillName);
            }
            print("Run Detect Death from: Attempt Ability");
            // Here DetectDeath runs after each attacker, whereas AttemptMagic runs it once at the
            // end.
            StartCoroutine(DetectDeath(shakeCamera));            
            ResetValues();
        }
    }

    /// <summary>
    /// Resolves weapon attacks. For each attacker and defender, a to-hit roll is compared with a
    /// dodge roll. On a hit, the method gathers the weapon's damage types, deals weapon damage and
    /// makes a weapon skill check. endAfter is stored for DetectDeath to copy into finished.
    /// abilityUsed may be null for a plain attack, but not when combatCycler.performAbCheckInCalc
    /// is set.
    /// </summary>
    public void AttemptToHit(AbilityBase abilityUsed, bool shakeCamera, bool endAfter, float damageOverride = 0)
    {
        // Hides the button highlighter for the duration of the attack.
        Tracker.ST.buttonHighlighter.gameObject.SetActive(false);
        endAfterAttacks = endAfter;
        print("Initiating Hit Attempt");
        popUpModifier = Vector3.zero;
        madeSkillCheck = false;
        for (int i = 0; i < attackers.Count; i++)
        {
            attacker = attackers[i];
            messageString = "";
            OncePerActionSetup();
            attackerController = attacker.GetComponent<CombatController>();
            attackerController.featController.RunTraits("preDefenderCycle", "SendMessage");
            foreach (GameObject defender in defenders)
            {
                // Only protection is checked here, so defenders must not contain null.
                if (!combatAbilities.protectedEntities.Contains(defender))
                {

                    InitiateAttempt();
                    thisAbility = abilityUsed;
                    if (thisAbility != null)
                    {
                        print("Using Ability: " + thisAbility.skillName);
                    }
                    currentDefender = defender;
                    defenderController = currentDefender.GetComponent<CombatController>();
                    defenderController.lastAttackedMe.Insert(0, attackers[i].name);
                    defenderEntityStats = defenderController.entityStats;
                    SetUpAttacker();

                    print("Attacker Entity Stats: " + attackerEntityStats.name);
                    print("Attacker To Hit: " + attackerEntityStats.toHit);

                    if (abilityUsed != null)
                    {
                        attackerController.lastSpecialUsed.Insert(0, abilityUsed.skillName);
                    }
                    else
                    {
                        attackerController.lastSpecialUsed.Insert(0, "");
                    }
                    
                    missed = false;
                    combatCycler.waitingForResponse = false;
                    attackerController.featController.RunTraits("preDamageCalc", "SendMessage");
                    messageString = attackerEntityStats.displayName + " attacked " + defenderEntityStats.displayName;
                    defenderController.isFlanked = false;
                    print("Current Defender name: " + currentDefender.name);
                    CheckForFlanking();
                    CheckForBackstabbing(currentDefender, defenderController, attacker, attackerController, attackerWeaponIB);

                    if (combatCycler.enemiesList.Contains(currentDefender))
                    {
                        attackerController.featController.RunTraits("postPositioning", "SendMessage");

                        defenderController.featController.RunTraits("preDefense", "SendMessage");

                        var prefabN = defenderController.featController.myPrefabName;


                        if (combatCycler.loreBoostName.Contains(prefabN) && combatCycler.heroesList.Contains(attacker))
                        {
                            loreBoost = combatCycler.loreBoostValue[combatCycler.loreBoostName.IndexOf(prefabN)];
                        }
                    }
                    
                    defenderAnimator = defenderController.anim;
                        // Attackers that have not moved this turn get a 10 percent to-hit bonus.
                        float moveBonus = 1f;
                        if (!attackerController.hasMoved)
                        {
                            moveBonus = 1.1f;
                        }
                        // Attackers outside the party add their own level to the hit value.
                        int partySizeConstant = 0;
                        if (!Tracker.ST.partyController.partyMembers.Contains(attacker))
                        {
                            partySizeConstant = (int)attackerEntityStats.LVL;
                        }
                        // Hit value = round(round(toHit) × dynamicToHitMod × moveBonus) +
                        // loreBoost + the level bonus. toHit 20, no modifier and an unmoved party
                        // member give 22.
                        hitAttempt = Mathf.RoundToInt(Mathf.RoundToInt(attackerEntityStats.toHit) * dynamicToHitMod * moveBonus) + loreBoost + partySizeConstant;
                        // The dodge value is the defender's dodge scaled by dynamicDodgeMod and
                        // rounded.
                        dodgeAttempt = Mathf.RoundToInt((defenderEntityStats.dodge * dynamicDodgeMod));
                    if (attackerEntityStats.isBoss)
                    {
                        // Boss attackers add 20 to the hit value.
                        hitAttempt += 20;
                    }
                    if (defenderController.isFlanked)
                    {
                        // Flanking adds the attacker's flanking stat plus half its agility; for
                        // example, flanking 3 and agility 10 add 8.
                        hitAttempt += attackerEntityStats.flanking + Mathf.RoundToInt(attackerEntityStats.totalAGI/2);
                    }
                    print("TOOO GHIT: " + attackerEntityStats.toHit);
                    // The attack roll is drawn from half the base toHit up to, but not including,
                    // the hit value: toHit 20 and hit value 22 give 10 to 21.
                    int hitRoll = UnityEngine.Random.Range((int)(attackerEntityStats.toHit / 2), (int)hitAttempt);
                        // The dodge roll runs from 0 up to, but not including, the dodge value.
                        int dodgeRoll = UnityEngine.Random.Range(0, (int)dodgeAttempt);
                        hitRoll += (int)addToHitMod;
                    // Party members facing a higher-level defender add the level gap to their
                    // roll; level 3 against level 5 adds 2.
                    if(Tracker.ST.partyController.partyMembers.Contains(attacker) && attackerEntityStats.LVL < defenderEntityStats.LVL)
                    {
                        hitRoll += (int)(defenderEntityStats.LVL - attackerEntityStats.LVL);
                    }
                        // A blind attacker's roll becomes 0 and every blinding status on it is
                        // ended, so blindness lasts for one attack. Walking from the end keeps the
                        // loop valid if ending a status removes it from the list.
                        if (attackerEntityStats.blind)
                        {
                            print("Blind Attack");
                            hitRoll = 0;
                            for (int j = attackerEntityStats.statChange.Count - 1; j > -1; j--)
                            {
                                if (attackerEntityStats.statChange[j].SB.blind > 0)
                                {
                                    attackerEntityStats.statChange[j].ReturnStatsToNormal();
                                }
                            }
                        }
                        // A blind defender's dodge roll becomes 0, and its blinding statuses are
                        // ended the same way.
                        if (defenderEntityStats.blind)
                        {
                            print("Blind Dodge");
                            dodgeRoll = 0;
                            for (int j = defenderEntityStats.statChange.Count - 1; j > -1; j--)
                            {
                                if (defenderEntityStats.statChange[j].SB.blind > 0)
                                {
                                    defenderEntityStats.statChange[j].ReturnStatsToNormal();
                                }
                            }
                        }

                        // A draw of 20 out of 0 to 20 (a 1 in 21 chance) hits whatever the rolls
                        // were.
                        int instahit = UnityEngine.Random.Range(0, 21);
                        int instafail = UnityEngine.Random.Range(0, 21);
                        print("New Hit Attempt = " + hitAttempt);
                        print("New Dodge Attempt = " + dodgeAttempt);
                        print("Attack Roll = " + hitRoll);
                        print("Dodge Roll = " + dodgeRoll);
                        print("InstaHit = " + instahit);
                        print("InstaFail (not using) = " + instafail);
                        // Ties go to the attacker: hitRoll 12 against dodgeRoll 12 is a hit.
                        if (hitRoll >= dodgeRoll || instahit == 20)
                        {
                            // Vulnerabilities and hitType must be set before DealDamage;
                            // DetectDeath later plays sounds from hitType.
                            GatherWeaponVulnerabilities();
                            // Includes the weapon roll and asks for strength scaling; DealDamage
                            // turns strength off again for weapons whose item data has useSTR
                            // unset.
                            DealDamage(true, true, damageOverride);
                            PerformWeaponSkillCheck();
                            print(combatCycler.activeAbilityName);
                            didAnythingGetHit = true;
                            print("I dealt Damage");
                            messageString += " and hit for " + damageDealt + ".";
                            if (defenderController.entityStats.totalHitPoints > 0)
                            {
                                StartCoroutine(AttemptToAtttachWeaponEffect());
                                
                            }
                        }
                        else
                        {
                            print("I Missed");
                            
                            messageString += " and missed.";
                            missed = true;
                            StartCoroutine(gameVariables.CreatePopUpText("miss", currentDefender.transform, popUpModifier, 1, 1f, Color.white, Color.black, true, false, 0.825f, true, 0, true));
                        }

                        // When the active ability expects a response, its Phase2 handler is called
                        // by name after every defender, whether the attack hit or missed.
                        if (combatCycler.attackAbilityResponse)
                        {                            
                            combatAbilities.callAbilityFunction(combatCycler.activeAbilityName + "_Phase2",attackerEntityStats);
                        }
                        attackerController.featController.RunTraits("postAttack", "SendMessage");
                        defenderController.featController.RunTraits("postDefense", "SendMessage");
                        GF.CalcualteMPLoss(attackerEntityStats, (int)combatCycler.deferredMagicLossAttack);
                        damageDealt = 0;
                        hitAttempt = 0;
                        dodgeAttempt = 0;
                        resistDamageAttempt = 0;
                        damageReduction = 0;
                        messageQueuer.logBook.Add(messageString);
                        SubResetValues();
                }

            }
            if (!combatCycler.enemiesList.Contains(attacker))
            {
                combatCycler.abilityInProgress = false;
                combatCycler.attackAbility = false;
                combatAbilities.ResetMods();
            }
            

            
            if (combatCycler.performAbCheckInCalc)
            {
                // Uses abilityUsed.skillName, so abilityUsed must be non-null whenever
                // performAbCheckInCalc is set.
                PerformAbilitySkillCheck(abilityUsed.skillName);
            }
            print("Run Detect Death from: Attempt To Hit");
            StartCoroutine(DetectDeath(shakeCamera));
            ResetValues();
        }
    }

    /// <summary>
    /// Only resets the per-attempt state; no damage is dealt here.
    /// </summary>
    public void EnvironmentAttemptToHit()
    {
        InitiateAttempt();
    }

    #endregion Attempt To Damage

    #region Attempt Sub-Functions

    /// <summary>
    /// Adds the physical damage modifiers of the entity's trinket to the slashing, piercing and
    /// blunt accumulators. No trinket, or the blank_item placeholder, leaves them unchanged.
    /// </summary>
    public void CalculateDamageTypes(EntityStats entityStats)
    {
        if ((entityStats._ItemTrinket == null || entityStats._ItemTrinket.name == "blank_item"))
        {
            return;
        }

        ItemBase attackerTrinketIB = entityStats._ItemTrinket.GetComponent<ItemHolder>().itemBase;

        for (int i = 0; i < attackerTrinketIB.itemAttributeModifiers.Count; i++)
        {
            slashingDmg += attackerTrinketIB.itemAttributeModifiers[i].modSlashingDamage;
           piercingDmg += attackerTrinketIB.itemAttributeModifiers[i].modPiercingDamage;
            bluntDmg += attackerTrinketIB.itemAttributeModifiers[i].modBluntDamage;
        }

    }

    /// <summary>
    /// Splits a weapon roll over the weapon's damage types and adds a skill bonus of
    /// floor(weaponSkill / 3) to each. With a second damage type, the roll and the bonus are both
    /// halved: roll 10 and skill 9 with Slashing plus Piercing add 6.5 to each. A Blunt-only weapon
    /// with the same numbers adds 13 to blunt. An Arrow in equipment slot 5 supplies the types
    /// instead, and types other than Slashing, Piercing, Blunt and Acid receive nothing.
    /// </summary>
    public void ConvertMinMaxToDamageType(ItemBase weaponItemBase, float initialDamage)
    {
        int divisor = 1;
        if (weaponItemBase.m_OtherDamageType.ToString() != "None")
        {
            divisor = 2;
        }

        float divisorStr = (int)Mathf.Floor(attackerEntityStats.weaponSkill / 3);

        string thisDmgType = attackerWeaponIB.m_DamageType.ToString();
        string thisDmgType2 = attackerWeaponIB.m_OtherDamageType.ToString();
        if (attackerEntityStats.myWornEquipmentIB[5].m_ItemType.ToString() == "Arrow")
        {
            thisDmgType = attackerEntityStats.myWornEquipmentIB[5].m_DamageType.ToString();
            thisDmgType2 = attackerEntityStats.myWornEquipmentIB[5].m_OtherDamageType.ToString();
            
        }

        if (weaponItemBase.m_OtherDamageType.ToString() != "None")
        {
            divisorStr /= 2;
        }

        if (thisDmgType == "Slashing" || thisDmgType2 == "Slashing")
        {
            slashingDmg += (initialDamage / divisor) + divisorStr;
        }
        if (thisDmgType == "Piercing" || thisDmgType2 == "Piercing")
        {
            piercingDmg += (initialDamage / divisor) + divisorStr;
        }
        if (thisDmgType == "Blunt" || thisDmgType2 == "Blunt")
        {
            bluntDmg += (initialDamage / divisor) + divisorStr;
        }
        if (thisDmgType == "Acid" || thisDmgType2 == "Acid")
        {
            acidDmg += (initialDamage / divisor) + divisorStr;
        }
        
    }

    /// <summary>
    /// Computes and applies one physical hit against currentDefender. It sums typed damage from the
    /// ability, the trinket, the weapon roll and items, then applies resistances. It adds strength,
    /// level, backstab, flanking and status bonuses. Next come the strength penalty, the critical
    /// roll, the type multiplier, armour, mana shield and parry, before hit points are removed and
    /// pop-ups are shown. The per-type fields must have been zeroed by InitiateAttempt beforehand.
    /// </summary>
    public void DealDamage(bool includeWeapon, bool useStr, float damageOverride)
    {
        // Weapons whose item data has useSTR unset never get strength scaling, whatever the caller
        // asked.
        if (!attackerWeaponIB.useSTR)
        {
            useStr = false;
        }
        if (thisAbility != null)
        {
            // Adds the ability's typed damage to the accumulators before any resist is applied.
            AssessAbilityTypes(thisAbility, defenderEntityStats);
        }
        CalculateDamageTypes(attackerEntityStats);

        // preDamage traits run before any roll is made.
        defenderController.featController.RunTraits("preDamage", "SendMessage");

        float initialRoll = 0;
        if (includeWeapon)
        {
           // GetMinMaxDamage guarantees maxDamage is at least minDamage + 1, and the +1 here makes
           // the integer roll include maxDamage.
           GetMinMaxDamage();
           initialRoll = UnityEngine.Random.Range(minDamage, maxDamage + 1);
            ConvertMinMaxToDamageType(attackerWeaponIB, initialRoll);
        }


        // Base strength modifier: Ranged uses (STR + AGI − 10) / 10, HandToHand uses (STR + SPI −
        // 10) / 10, and other types use STR / 10. STR 14 with AGI 16 on a ranged weapon gives 2.
        float strMod = 0f;

        if (attackerWeaponIB.m_WeaponType.ToString() == "Ranged")
        {
            strMod = ((attackerEntityStats.totalSTR) + (attackerEntityStats.totalAGI - 10)) / 10;
        }
        else if (attackerWeaponIB.m_WeaponType.ToString() == "HandToHand")
        {
            strMod = ((attackerEntityStats.totalSTR) + (attackerEntityStats.totalSPI - 10)) / 10;
        }
        else
        {
            strMod = attackerEntityStats.totalSTR / 10;
        }

        naturalMod = 0;

        if (includeWeapon)
        {
            // Monsters get (LVL − 1) × max(STR/10, 1) + (LVL − 1) × 0.75; level 5 with STR 20
            // gives 4 × 2 + 3 = 11.
            if (attackerController.isMonster)
            {
                naturalMod += ((float)(attackerEntityStats.LVL - 1) * (Mathf.Clamp(attackerEntityStats.totalSTR / 10, 1, 9999))) + ((float)(attackerEntityStats.LVL - 1) * 0.75f);
            }
            else
            {
                // Non-monsters gain this only with Natural-class weapons: the full (LVL − 1) ×
                // STR/10 for animals and half of it for others.
                if (attackerWeaponIB.m_WeaponClass.ToString() == "Natural" && attackerEntityStats.isAnimal)
                {
                    naturalMod += ((float)(attackerEntityStats.LVL - 1) * (attackerEntityStats.totalSTR / 10));
                }
                if (attackerWeaponIB.m_WeaponClass.ToString() == "Natural" && !attackerEntityStats.isAnimal)
                {
                    naturalMod += ((float)(attackerEntityStats.LVL - 1) * (attackerEntityStats.totalSTR / 10)) / 2;
                }
            }


            // With a weapon roll, strMod is replaced: two-handed use gives STR/10 × 1.33333 − 1,
            // and one-handed, ranged or Teeth weapons give STR/10 − 1. STR 30 therefore gives
            // about 3 and 2 respectively. Other weapon types keep the earlier value.
            if (attackerWeaponIB.m_WeaponType.ToString() == "TwoHanded" || (attackerWeaponIB.usingTwoHanded && attackerWeaponIB.m_WeaponType.ToString() != "Ranged"))
            {
                strMod = (((attackerEntityStats.totalSTR / 10) * 1.33333f) - 1f);
            }
            else if (attackerWeaponIB.m_WeaponType.ToString() == "OneHanded" && !attackerWeaponIB.usingTwoHanded)
            {
                strMod = (((attackerEntityStats.totalSTR / 10)) - 1f);
            }
            else if (attackerWeaponIB.m_WeaponType.ToString() == "Ranged")
            {
                strMod = (((attackerEntityStats.totalSTR / 10)) - 1f);
            }
            else if (attackerWeaponIB.m_WeaponType.ToString() == "Teeth")
            {
                strMod = (((attackerEntityStats.totalSTR / 10)) - 1f);
            }
        }

        // Collects the worn items whose bonuses count for this hit. Armour, charms, rings,
        // necklaces, weapons and arrows always count; quivers count only with a ranged weapon, and
        // orbs only with a staff.
        List<ItemBase> itemsToCheck = new List<ItemBase>();
        for (int i = 0; i < attackerEntityStats.myWornEquipment.Count; i++)
        {
            if (attackerEntityStats.myWornEquipment[i] != null && attackerEntityStats.myWornEquipment[i].name != "blank_item")
            {
                ItemBase itemBase = attackerEntityStats.myWornEquipmentIB[i];
                if (attackerEntityStats.myWornEquipment[i] != null)
                {

                    if ((itemBase.m_ItemType.ToString() == "Quiver" && attackerWeaponIB.m_WeaponType.ToString() == "Ranged") 
                        || itemBase.m_ItemType.ToString() == "Armor" || itemBase.m_ItemType.ToString() == "Charm" || itemBase.m_ItemType.ToString() == "Ring" || itemBase.m_ItemType.ToString() == "Necklace"
                         || itemBase.m_ItemType.ToString() == "Weapon" || itemBase.m_ItemType.ToString() == "Arrow" || itemBase.m_ItemType.ToString() == "Arrow" || (itemBase.m_ItemType.ToString() == "Orb" && attackerWeaponIB.m_WeaponClass.ToString() == "Staff"))
                    {
                        itemsToCheck.Add(attackerEntityStats.myWornEquipmentIB[i]);

                    }
                    
                }

            }
        }
        // Item and status elemental damage is rolled and resisted into one total here. This step
        // also adds item physical bonuses to the physical accumulators, so it must run before
        // GetWeaponDamageResistances resists them.
        float additionalElementalDamage = AssessItemElementalTypes(itemsToCheck, defenderEntityStats);


        // Applies per-type and overall physical resistances to the accumulators in place. The
        // returned factor comes from the last type processed (acid, else blunt, piercing or
        // slashing, else 1) and scales naturalMod below.
        float damageResistanceModifier = GetWeaponDamageResistances(attackerWeaponIB, defenderEntityStats);
        print("Amount Reduced by Resistances: " + damageResistanceModifier);
        // Applies the defender's resistance to the weapon class on top of the per-type resists.
        CheckForWeaponClass();
        // 0 when the incorporeal rule applies, which removes the defender's physical damage
        // resistance from the factors below; otherwise 1.
        float nullifier = CheckForIncorporealNullification(itemsToCheck);
        // minStrMod = round(minDamage × strMod), then scaled by 1 − (resistPhysicalDamage ×
        // nullifier − materialResist) / 100. minDamage 4, strMod 2, resist 25 and materialResist 5
        // give 8 × 0.8 = 6.4.
        minStrMod = Mathf.RoundToInt(minDamage * strMod);
        minStrMod *= (1f - Mathf.Clamp(((defenderEntityStats.resistPhysicalDamage * (nullifier)) - materialResist) / 100, -10000f, 10000f));
        naturalMod *= (1f - Mathf.Clamp(((defenderEntityStats.resistPhysicalDamage * (nullifier)) - materialResist) / 100, -10000f, 10000f));
        naturalMod *= damageResistanceModifier;
        // Without strength scaling, neither the strength share nor the level bonus is added.
        if (!useStr)
        {
            minStrMod = 0;
            naturalMod = 0;
        }
        float backstabDamage = 0;
        float flankingDamage = 0;

        if (canBackstab)
        {
            // The backstab check needs d20 plus the backstab stat and the rounded backstabMod to
            // beat the defender's resistPhysical; 12 + 5 + 0 = 17 beats 15. On success, the stat
            // and the mod become damage. On failure, canBackstab is cleared so DetectDeath shows
            // no backstab flash.
            if (UnityEngine.Random.Range(1, 21) + ((int)attackerEntityStats.backstab + Mathf.RoundToInt(backstabMod)) > defenderEntityStats.resistPhysical)
            {
                backstabDamage += attackerEntityStats.backstab;
                backstabDamage += backstabMod;
            }
            else
            {
                canBackstab = false;
            }
        }
        if (defenderController.isFlanked)
        {
            // A flanked defender takes the attacker's flanking stat as extra damage.
            flankingDamage = attackerEntityStats.flanking;

        }

        float dealExtraDamage = 0;

        for (int i = 0; i < defenderEntityStats.statChange.Count; i++)
        {
            if (defenderEntityStats.statChange[i] != null)
            {
                dealExtraDamage += defenderEntityStats.statChange[i].SB.extraDamage;
            }
        }
        for (int i = 0; i < attackerEntityStats.statChange.Count; i++)
        {
            if (attackerEntityStats.statChange[i] != null)
            {
                dealExtraDamage += attackerEntityStats.statChange[i].SB.dealExtraDamage;
            }
        }
        dealExtraDamage = Mathf.Floor(dealExtraDamage);

        // Reach-class weapons with maxRange above 1 in non-monster hands halve the physical part
        // when the target is within 1.89 units.
        float longReach = 1;
        if (attackerWeaponIB.m_WeaponClass.ToString() == "Reach" && !attackerEntityStats.isMonster)
        {
            if (attackerWeaponIB.maxRange > 1 && (Vector2.Distance(attacker.transform.position, currentDefender.transform.position) <= 1.89f))
            {
                longReach = 0.5f;
            }
        }

        // Refreshes weaponSkill from the skill named after the weapon type plus Weapons, with
        // Claws, Teeth and Suck counted as HandToHand. ConvertMinMaxToDamageType already used the
        // previous value above, so the refresh shows from the next weapon hit. Slot 3 is filled
        // from the equipped weapon when it is empty.
        if (!attackerEntityStats.isMonster)
        {
            print("Checking Weapon");
            if (attackerEntityStats._ItemWeapon.name != "blank_item")
            {
                if (attackerEntityStats.myWornEquipmentIB[3] == null)
                {
                    attackerEntityStats.myWornEquipmentIB[3] = attackerEntityStats._ItemWeapon.GetComponent<ItemHolder>().itemBase;
                }
                string thisWeaponType = attackerEntityStats.myWornEquipmentIB[3].m_WeaponType.ToString();
                if (thisWeaponType == "Claws" || thisWeaponType == "Teeth" || thisWeaponType == "Suck")
                {
                    thisWeaponType = "HandToHand";
                }
                thisWeaponType += "Weapons";
                attackerEntityStats.weaponSkill = Mathf.RoundToInt(Parser.GetSkillLvl(attackerEntityStats, attackerEntityStats.skillsHolder.mySkills, thisWeaponType));
                
            }
            print("Checked Weapon");
        }

        // When the physical resist factor rounds below 1, the lore boost is multiplied by that
        // rounded factor. Resist 30 gives 0.7, which rounds to 1 and keeps the boost; resist 60
        // gives 0.4, which rounds to 0 and removes it.
        if (Mathf.RoundToInt(1 - Mathf.Clamp(((defenderEntityStats.resistPhysicalDamage * (nullifier)) - materialResist) / 100, -10000f, 10000f)) < 1)
        {
            loreBoost *= Mathf.RoundToInt(1 - Mathf.Clamp(((defenderEntityStats.resistPhysicalDamage * (nullifier)) - materialResist) / 100, -10000f, 10000f));
        }

        // Flanking and backstab damage that actually landed each gain half the attacker's level.
        if (flankingDamage > 0)
        {
            flankingDamage += (attackerEntityStats.LVL / 2);
        }
        if (backstabDamage > 0)
        {
            backstabDamage += (attackerEntityStats.LVL / 2);
        }
        // The physical parts (typed damage, natural bonus, backstab, flanking and minStrMod) are
        // scaled by reach and multDamageMod. Flat bonuses and the elemental total are then added,
        // bonusDamageMult is applied, and the lore boost comes last. Slashing 13 and minStrMod 6,
        // with everything else neutral, addDamageMod 2 and elemental 3, give 19 + 2 + 3 = 24.
        damageDealt = Mathf.RoundToInt(((slashingDmg + piercingDmg + bluntDmg + naturalMod + backstabDamage + flankingDamage + minStrMod) * longReach * multDamageMod + addDamageMod+ dealExtraDamage + abilityDamage + additionalElementalDamage) * bonusDamageMult) + loreBoost;
        if (useStr)
        {
            // A strength penalty below 1 scales the damage; 0.7 turns 24 into 17. At 1 or above
            // nothing changes.
            float penaltyAmounts = GetWeaponSTRPenalty(attackerEntityStats);
            if (penaltyAmounts < 1)
            {
                print("Reduction Amount: " + penaltyAmounts);
                damageDealt = Mathf.RoundToInt(damageDealt * Mathf.Clamp(penaltyAmounts, 0, 1));
                print("Reduction Damage: " + damageDealt);
            }
        }
        //Critial count
        if (UnityEngine.Random.Range(1, 101) <= (attackerWeaponIB.criticalChance + attackerEntityStats.modCriticalRate) * 100)
        {
            // Critical chance is a fraction: weapon and attacker chances summing to 0.05 crit on
            // rolls 1 to 5 out of 1 to 100. The summed multipliers scale the damage, and popUpSize
            // becomes 2.
            damageDealt *= (attackerWeaponIB.criticalMultiplier + attackerEntityStats.modCriticalMultiplier);
            popUpSize = 2;
        }

        // An override replaces the damage here; it is applied again after armour below.
        if(damageOverride != 0)
        {
            damageDealt = damageOverride;
        }
        // The stun coroutine starts now but reads currentDefender and defenderEntityStats only
        // after its wait.
        StartCoroutine(CheckForStun(thisAbility));

        print("Initial Roll: " + initialRoll);
        print("Slashing Dmg: " + slashingDmg);
        print("Piercing Dmg: " + piercingDmg);
        print("Blunt Dmg: " + bluntDmg);
        print("Magic Dmg: " + magicDmg);
        print("Acid Dmg: " + acidDmg);
        print("Natural Mod: " + naturalMod);
        print("Ability Damage: " + abilityDamage);
        print("Roll STR Mod: " + minStrMod);
        print("Lore Boost: " + loreBoost);
        print("Damage Multiplier: " + multDamageMod);
        print("Damage Modifier: " + addDamageMod);
        print("Extra Damage: " + dealExtraDamage);
        print("Backstab Value: " + backstabDamage);
        print("Material Type Resist: " + materialResist);
        print("DAMAGE DEALT: " + damageDealt);


        // Adds armour and random defence blocks to damageReduction. It returns the armour-ignoring
        // amount minus those blocks, which is used below as a floor.
        int armorResistance = CalculateArmorResistance();

        float typeMult = 1;        

        typeMult = CalculateTypeMult(itemsToCheck);

        while(defenderController.lastAttackedMe.Count > defenderController.lastDamageType.Count)
        {
            defenderController.lastDamageType.Add("Generic");
        }
        defenderController.featController.RunTraits("postDamage", "SendMessage");

        print("Type Mult: " + typeMult);

        // Damage becomes round(damage × typeMult − damageReduction), kept between 0 and 10000. It
        // is then raised to at least the armour-ignore floor (itself capped at the current damage)
        // and capped at 9999. With 24 damage, typeMult 1 and reduction 10, the first step gives
        // 14; a floor of 16 raises it to 16.
        damageDealt = Mathf.Clamp((float)Mathf.RoundToInt(Mathf.Clamp((damageDealt * typeMult) - damageReduction, 0, 10000)), Mathf.Clamp((float)armorResistance, 0, damageDealt), 9999f);

        // The override is applied again so that armour and type multipliers cannot change it.
        if (damageOverride != 0)
        {
            damageDealt = damageOverride;
        }
        lastDamageDealt = damageDealt;
        // lastDamageDealt keeps the computed value even when the weapon is flagged to deal no
        // damage.
        if (attackerWeaponIB.noDamage)
        {
            damageDealt = 0;
        }
        print("Defender Hit Points: " + defenderEntityStats.hitPoints);
        // Mana shields absorb first and parries second; only what remains is removed from hit
        // points.
        damageDealt = DeductManaShield(defenderEntityStats, damageDealt);
        damageDealt = DeductParry(defenderEntityStats, damageDealt);
        print("Damage after Mana Shield: " + damageDealt);
        GF.CalcualteHPLoss(defenderEntityStats, (int)damageDealt);
        print("New DAMAGE DEALT: " + damageDealt);

        // Pop-up delay. Ranged attacks wait 0.75 s longer, and ward damage later sets it to 0.
        float hpLossTimer = 0.825f;
        if (attackerWeaponIB.m_WeaponType.ToString() == "Ranged")
        {
            hpLossTimer += 0.75f;
        }
        // Life steal is capped by the damage dealt: lifeSteal 5 against 3 damage heals 3.
        var lifeStolen = Mathf.Clamp(attackerEntityStats.lifeSteal, 0, damageDealt);
        if (lifeStolen > 0)
        {
            GF.GainLifeAndMana(attackerEntityStats, lifeStolen, 0, false, true);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(lifeStolen.ToString(), attacker.transform, popUpModifier, 1, 1f, Color.cyan, Color.black, true, false, (hpLossTimer / 2) + 0.825f, true, 1, true));
        }

        // Mana steal, capped the same way, moves mana from the defender to the attacker.
        var manaStolen = Mathf.Clamp(attackerEntityStats.manaSteal, 0, damageDealt);
        if (manaStolen > 0)
        {
            GF.GainLifeAndMana(attackerEntityStats, 0, manaStolen, false, true);
            GF.GainLifeAndMana(defenderEntityStats, 0, -manaStolen, false, true);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(manaStolen.ToString(), attacker.transform, popUpModifier, 1, 1f, new Color(1, 0, 1, 1), Color.black, true, false, (hpLossTimer / 2) + 0.825f, true, 1, true));
        }
        foreach (string effect in effectsToGive)
        {
        }
        print(currentDefender.name + " hit points: " + defenderEntityStats.hitPoints);

        if (wardDamage)
        {
            hpLossTimer = 0;
        }
        
        // Positive damage is shown in the colour of the predominant damage type, at popUpSize.
        if (damageDealt > 0)
        {
            StartCoroutine(gameVariables.CreatePopUpText(damageDealt.ToString(), currentDefender.transform, popUpModifier, (int)popUpSize, 1f, gameVariables.damageColor[predominateDamageType], Color.black, true, false, hpLossTimer, true, 1, true));
            if (damageDealt >= 500)
            {
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_DEAL_500_DAMAGE_SINGLE").CompleteAchievement();
            }
            AchievementBase damageDealtAch = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_DEAL_200000_DAMAGE");
            damageDealtAch.tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.damageDealt;
            if (Tracker.ST.gameVariables.myVariables.statTracker.damageDealt >= 200000)
            {
                damageDealtAch.CheckTally();
            }
        }
        else
        {
            // Zero damage is still shown, in white at normal size.
            StartCoroutine(gameVariables.CreatePopUpText(damageDealt.ToString(), currentDefender.transform, popUpModifier, 1, 1f, Color.white, Color.black, true, false, hpLossTimer, true, 1, true));
        }


    }

    /// <summary>
    /// Lets mana-shield statuses on the defender absorb damage point by point, newest status first.
    /// Each absorbed point lowers the damage and the status's modManaShield by 1 and costs the
    /// caster 2 mana, or 1 when the defender cast the shield itself. Mana is charged once per
    /// status after its loop, and an emptied shield ends its status. Self-cast shield 4, mana 20
    /// and damage 10 give 4 absorbed, 6 left and 4 mana spent.
    /// </summary>
    public float DeductManaShield(EntityStats thisES, float thisDmg)
    {
        print("Testing Mana Shield");
        float origDmgAmount = thisDmg;

        for (int i = thisES.statChange.Count - 1; i > -1; i--)
        {
            if ((bool)thisES.statChange[i] && thisES.statChange[i].SB != null && (bool)thisES.statChange[i].caster && thisES.statChange[i].SB.modManaShield > 0)
            {
                int amountLost = 0;
                EntityStats tempEntSt = thisES.statChange[i].caster.GetComponent<EntityStats>();
                if ((bool)tempEntSt)
                {
                    int manaPerDamage = 2;
                    bool wasActive = thisES.statChange[i].SB.modManaShield > 0;
                    if(thisES == tempEntSt)
                    {
                        manaPerDamage = 1;
                    }
                    // The loop stops when damage or shield reaches 0, or when the caster's current
                    // mana falls to 0 or below the cost accumulated so far, since nothing is
                    // deducted until after the loop.
                    while(thisDmg > 0 && thisES.statChange[i].SB.modManaShield > 0 && tempEntSt.totalManaPoints > 0 && tempEntSt.totalManaPoints >= amountLost)
                    {                        
                        thisDmg -= 1;
                        thisES.statChange[i].SB.modManaShield -= 1;
                        amountLost += manaPerDamage;
                        
                    }
                    if(wasActive && thisES.statChange[i].SB.modManaShield <= 0)
                    {
                        thisES.statChange[i].ReturnStatsToNormal();
                    }
                    
                    GF.CalcualteMPLoss(tempEntSt, amountLost);
                }
            }

        }
        // A shield sound plays if anything was absorbed, later for ranged hits to match their
        // pop-up delay.
        if (origDmgAmount != thisDmg)
        {
            if (attackerWeaponIB != null && attackerWeaponIB.m_WeaponType.ToString() == "Ranged")
            {
                StartCoroutine(Tracker.ST.soundController.PlayDelayedOneShot(Tracker.ST.soundController.spellSounds[48], 0.75f * Tracker.ST.settingsController.masterSoundVolume, 0.75f));
            }
            else
            {
                StartCoroutine(Tracker.ST.soundController.PlayDelayedOneShot(Tracker.ST.soundController.spellSounds[48], 0.75f * Tracker.ST.settingsController.masterSoundVolume, 0.2625f));
            }
        }
        return thisDmg;
    }

    /// <summary>
    /// Parry statuses on the defender spend one modParry point per step, and each step removes 0 or
    /// 1 damage at random, so a parry of 4 removes between 0 and 4. The loop stops when damage or
    /// parry reaches 0, or when the caster's mana condition fails. An emptied parry ends its
    /// status, and a sound plays if any damage was removed.
    /// </summary>
    public float DeductParry(EntityStats thisES, float thisDmg)
    {
        print("Testing Parry");
        float origDmgAmount = thisDmg;

        for (int i = thisES.statChange.Count - 1; i > -1; i--)
        {
            if ((bool)thisES.statChange[i] && thisES.statChange[i].SB != null && (bool)thisES.statChange[i].caster && thisES.statChange[i].SB.modParry > 0)
            {
                int amountLost = 0;
                EntityStats tempEntSt = thisES.statChange[i].caster.GetComponent<EntityStats>();
                if ((bool)tempEntSt)
                {
                    bool wasActive = thisES.statChange[i].SB.modParry > 0;
                    while (thisDmg > 0 && thisES.statChange[i].SB.modParry > 0 && tempEntSt.totalManaPoints > 0 && tempEntSt.totalManaPoints >= amountLost)
                    {
                        int extraDeduction = UnityEngine.Random.Range(0, 2);
                        thisDmg -= extraDeduction;
                        thisES.statChange[i].SB.modParry -= 1;
                        amountLost += 1;
                    }
                    if (wasActive && thisES.statChange[i].SB.modParry <= 0)
                    {
                        thisES.statChange[i].ReturnStatsToNormal();
                    }
                }
            }

        }
        if (origDmgAmount != thisDmg)
        {
            if (attackerWeaponIB != null && attackerWeaponIB.m_WeaponType.ToString() == "Ranged")
            {
                StartCoroutine(Tracker.ST.soundController.PlayDelayedOneShot(Tracker.ST.soundController.abilitySounds[15], 1 * Tracker.ST.settingsController.masterSoundVolume, 0.75f));
            }
            else
            {
                StartCoroutine(Tracker.ST.soundController.PlayDelayedOneShot(Tracker.ST.soundController.abilitySounds[15], 1 * Tracker.ST.settingsController.masterSoundVolume, 0.75f/2.5f));
            }
        }
        return thisDmg;
    }

    public void PopMissText()
    {

    }

    /// <summary>
    /// The weapon object comes from combatCycler.currentEntityController, the entity whose turn it
    /// is, so every attacker in one call reads that same weapon object. alternateItemBase replaces
    /// its item data when alternateItemBaseObj is set.
    /// </summary>
    public void GetWeapon()
    {
        print("Getting Weapons");
        attackerWeapon = attackerController.combatCycler.currentEntityController.myWeapon;
        
        print("Got weapon: " + attackerWeapon.name);
        
        attackerWeaponController = attackerWeapon.GetComponent<WeaponController>();
        
        if (alternateItemBaseObj != null)
        {
            attackerWeaponIB = alternateItemBase;
        }
        else
        {
            attackerWeaponIB = attackerWeapon.GetComponent<ItemHolder>().itemBase;
        }
    }

    /// <summary>
    /// For Destruction or Protection spells, reads by reflection the attacker's float field named
    /// mod plus the magic type plus Magic, and adds it, rounded, to minDamage and spellDamage.
    /// Other magic types change nothing. A missing field or a non-float value would throw.
    /// </summary>
    public void AssessMagicType(SpellBase thisSpell)
    {
        if (thisSpell.m_MagicType.ToString() == "Destruction" || thisSpell.m_MagicType.ToString() == "Protection")
        {
            float thisMod = (float)attackerEntityStats.GetType().GetField("mod" + thisSpell.m_MagicType.ToString() + "Magic").GetValue(attackerEntityStats);
            minDamage += Mathf.RoundToInt(thisMod);
            spellDamage += Mathf.RoundToInt(thisMod);
        }
    }

    /// <summary>
    /// Adds the elemental damage modifiers of worn Orbs, Staffs and Wands, including those on their
    /// stat-change bases, to the per-element accumulators. It does the same for every active status
    /// on the attacker.
    /// </summary>
    private void GetAdditionalItemDamage()
    {
        List<ItemBase> weaponItems = new List<ItemBase>();
        for (int i = 0; i < attackerEntityStats.myWornEquipment.Count; i++)
        {
            if (attackerEntityStats.myWornEquipment[i] != null && attackerEntityStats.myWornEquipment[i].name != "blank_item")
            {
                var gottenItem = attackerEntityStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase;
                string gottenItemType = gottenItem.m_ItemType.ToString();
                if (gottenItemType == "Orb" || gottenItemType == "Staff" || gottenItemType == "Wand")
                {
                    weaponItems.Add(attackerEntityStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase);
                }
            }
        }
        for (int i = 0; i < weaponItems.Count; i++)
        {
            for (int j = 0; j < weaponItems[i].itemAttributeModifiers.Count; j++)
            {
                earthDmg += weaponItems[i].itemAttributeModifiers[j].modEarthDamage;
                print("Earth Damage:" + earthDmg);
                fireDmg += weaponItems[i].itemAttributeModifiers[j].modFireDamage;
                print("Fire Damage:" + fireDmg);
                iceDmg += weaponItems[i].itemAttributeModifiers[j].modIceDamage;
                print("Ice Damage:" + iceDmg);
                shockDmg += weaponItems[i].itemAttributeModifiers[j].modShockDamage;
                print("Shock Damage:" + shockDmg);
                acidDmg += weaponItems[i].itemAttributeModifiers[j].modAcidDamage;
                print("Acid Damage:" + acidDmg);
                poisonDmg += weaponItems[i].itemAttributeModifiers[j].modPoisonDamage;
                print("Poison Damage:" + poisonDmg);
                holyDmg += weaponItems[i].itemAttributeModifiers[j].modHolyDamage;
                print("Holy Damage:" + holyDmg);
            }
            for (int j = 0; j < weaponItems[i].statChangeBase.Count; j++)
            {
                for (int k = 0; k < weaponItems[i].statChangeBase[j].itemAttributeModifiers.Count; k++)
                {
                    earthDmg += weaponItems[i].statChangeBase[j].itemAttributeModifiers[k].modEarthDamage;
                    print("Earth Damage:" + earthDmg);
                    fireDmg += weaponItems[i].statChangeBase[j].itemAttributeModifiers[k].modFireDamage;
                    print("Fire Damage:" + fireDmg);
                    iceDmg += weaponItems[i].statChangeBase[j].itemAttributeModifiers[k].modIceDamage;
                    print("Ice Damage:" + iceDmg);
                    shockDmg += weaponItems[i].statChangeBase[j].itemAttributeModifiers[k].modShockDamage;
                    print("Shock Damage:" + shockDmg);
                    acidDmg += weaponItems[i].statChangeBase[j].itemAttributeModifiers[k].modAcidDamage;
                    print("Acid Damage:" + acidDmg);
                    poisonDmg += weaponItems[i].statChangeBase[j].itemAttributeModifiers[k].modPoisonDamage;
                    print("Poison Damage:" + poisonDmg);
                    holyDmg += weaponItems[i].statChangeBase[j].itemAttributeModifiers[k].modHolyDamage;
                    print("Holy Damage:" + holyDmg);
                }
            }
        }
        // This loop reads SB from every status without a null check, so statChange must hold no
        // null entries here.
        for (int j = 0; j < attackerEntityStats.statChange.Count; j++)
        {
            earthDmg += attackerEntityStats.statChange[j].SB.modEarthDamage;
            print("Earth Damage:" + earthDmg);
            fireDmg += attackerEntityStats.statChange[j].SB.modFireDamage;
            print("Fire Damage:" + fireDmg);
            iceDmg += attackerEntityStats.statChange[j].SB.modIceDamage;
            print("Ice Damage:" + iceDmg);
            shockDmg += attackerEntityStats.statChange[j].SB.modShockDamage;
            print("Shock Damage:" + shockDmg);
            acidDmg += attackerEntityStats.statChange[j].SB.modAcidDamage;
            print("Acid Damage:" + acidDmg);
            poisonDmg += attackerEntityStats.statChange[j].SB.modPoisonDamage;
            print("Poison Damage:" + poisonDmg);
            holyDmg += attackerEntityStats.statChange[j].SB.modHolyDamage;
            print("Holy Damage:" + holyDmg);
        }

    }

    /// <summary>
    /// Adds the spell's elemental damage against the current defender to the per-element fields and
    /// to spellDamage. It returns 1 plus the defender's resist fractions for each element present,
    /// magic excluded. Worn magic items and statuses are added first through
    /// GetAdditionalItemDamage. Each element also appends its name to the defender's
    /// lastDamageType.
    /// </summary>
    private float AssessSpellTypes(SpellBase spellBase, EntityStats entityStats)
    {
        print("Assessing Spell Types");
        GetAdditionalItemDamage();
        float totalResist = 1;
        float damageMod = 0;
        float predominateDmg = 0;        
        // Earth and shock both use the horizon multiplier, while fire and ice use their own. For
        // heroes, each multiplier above 1 gains 0.01 per counted moonstone.
        float totalGammon = Tracker.ST.dayNightController.gammonHorizonMult;
        float totalGammonFire = Tracker.ST.dayNightController.gammonFireMult;
        float totalGammonIce = Tracker.ST.dayNightController.gammonIceMult;
        float totalGammonStorm = Tracker.ST.dayNightController.gammonHorizonMult;
        float thisMoonstoneCount = Tracker.ST.gameVariables.myVariables.moonstoneCount * 0.01f;
        if (combatCycler.heroesList.Contains(attacker))
        {
            if (Tracker.ST.dayNightController.gammonHorizonMult > 1)
            {
                totalGammon += thisMoonstoneCount;
                totalGammonStorm += thisMoonstoneCount;
            }
            if (Tracker.ST.dayNightController.gammonFireMult > 1)
            {
                totalGammonFire += thisMoonstoneCount;

            }
            if (Tracker.ST.dayNightController.gammonIceMult > 1)
            {
                totalGammonIce += thisMoonstoneCount;
            }
        }
        // Spells without initial damage return a factor of 1 here, but the item and status damage
        // added above stays in the fields.
        if (!spellBase.initialDamage)
        {
            return 1;
        }
        //This block is for Magic Damage
        if (spellBase.magicDmg > 0)
        {
            // Magic is scaled by level but not by a resist here. damageMod is still 0 at this
            // point, so preDamageMod adds nothing to magic.
            magicDmg += spellBase.magicDmg + (spellBase.magicDmg * Mathf.Clamp(spellBase.magicMult * ((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1), 0, 9999));


            if (magicDmg > 0)
            {
                magicDmg += (preDamageMod * damageMod);
            }

            spellDamage += magicDmg;
            if (magicDmg > predominateDmg)
            {
                predominateDmg = magicDmg;
                predominateDamageType = 1;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Magic");
        }

        //This block is for Earth Damage
        if (spellBase.earthDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistEarth / 100, -10000f, 10000f));
            // Element damage = base + base × clamp(mult × (level − 1), 0, 9999), times 1 −
            // resist/100, with level = skill_Lvl + bonusLevels clamped between 1 and cappedLevel.
            // Fire base 10 with mult 0.2 at level 3 gives 14, and 25 percent resist turns that
            // into 10.5 before the day-night multiplier.
            earthDmg += (spellBase.earthDmg + (spellBase.earthDmg * Mathf.Clamp(spellBase.earthMult * ((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1), 0, 9999))) * damageMod;
            earthDmg *= totalGammon;
            // preDamageMod is added only to an element that ended up positive, scaled by that
            // element's resist factor.
            if (earthDmg > 0)
            {
                earthDmg += (preDamageMod * damageMod);
            }

            spellDamage += earthDmg;
            // The element's raw resist fraction adds to the factor returned for the spell check.
            totalResist += Mathf.Clamp(entityStats.resistEarth / 100, -10000f, 10000f);
            if (earthDmg > predominateDmg)
            {
                predominateDmg = earthDmg;
                predominateDamageType = 2;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Earth");
        }

        //This block is for Fire Damage
        if (spellBase.fireDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistFire / 100, -10000f, 10000f));
            fireDmg += (spellBase.fireDmg + (spellBase.fireDmg * Mathf.Clamp(spellBase.fireMult * ((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1), 0, 9999))) * damageMod;
            fireDmg *= totalGammonFire;

            if (fireDmg > 0)
            {
                fireDmg += (preDamageMod * damageMod);
            }

            spellDamage += fireDmg;
            totalResist += Mathf.Clamp(entityStats.resistFire / 100, -10000f, 10000f);
            if (fireDmg > predominateDmg)
            {
                predominateDmg = fireDmg;
                predominateDamageType = 3;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Fire");
        }

        //This block is for Ice Damage
        if (spellBase.iceDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistIce / 100, -10000f, 10000f));
            iceDmg += (spellBase.iceDmg + (spellBase.iceDmg * Mathf.Clamp(spellBase.iceMult * ((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1), 0, 9999))) * damageMod;
            iceDmg *= totalGammonIce;
            if (iceDmg > 0)
            {
                iceDmg += (preDamageMod * damageMod);
            }

            spellDamage += iceDmg;
            totalResist += Mathf.Clamp(entityStats.resistIce / 100, -10000f, 10000f);
            if (iceDmg > predominateDmg)
            {
                predominateDmg = iceDmg;
                predominateDamageType = 4;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Ice");
        }

        //This block is for Shock Damage
        if (spellBase.shockDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistShock / 100, -10000f, 10000f));
            shockDmg += (spellBase.shockDmg + (spellBase.shockDmg * Mathf.Clamp(spellBase.shockMult * ((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1), 0, 9999))) * damageMod;
            shockDmg *= totalGammonStorm;

            if (shockDmg > 0)
            {
                shockDmg += (preDamageMod * damageMod);
            }

            spellDamage += shockDmg;
            totalResist += Mathf.Clamp(entityStats.resistShock / 100, -10000f, 10000f);
            if (shockDmg > predominateDmg)
            {
                predominateDmg = shockDmg;
                predominateDamageType = 5;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Shock");
        }

        //This block is for Acid Damage
        if (spellBase.acidDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistAcid / 100, -10000f, 10000f));
            // Acid has no day-night multiplier.
            acidDmg += (spellBase.acidDmg + (spellBase.acidDmg * Mathf.Clamp(spellBase.acidMult * ((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1), 0, 9999))) * damageMod;
            if (acidDmg > 0)
            {
                acidDmg += (preDamageMod * damageMod);
            }

            spellDamage += acidDmg;
            totalResist += Mathf.Clamp(entityStats.resistAcid / 100, -10000f, 10000f);
            if (acidDmg > predominateDmg)
            {
                predominateDmg = acidDmg;
                predominateDamageType = 9;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Acid");
        }

        //This block is for Poison Damage
        if (spellBase.poisonDmg > 0)
        {
            hitByPoison = true;
            // Poison and holy clamp the resist at 0 from below when scaling damage, so a negative
            // resist does not raise that damage, while totalResist still adds the raw fraction.
            damageMod = (1f - Mathf.Clamp(entityStats.resistPoison / 100, 0f, 10000f));
            poisonDmg += (spellBase.poisonDmg + (spellBase.poisonDmg * Mathf.Clamp(spellBase.poisonMult * Mathf.Clamp((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1, 0, 9999), 0, 9999))) * damageMod;
            if (poisonDmg > 0)
            {
                poisonDmg += (preDamageMod * damageMod);
            }

            spellDamage += poisonDmg;
            totalResist += Mathf.Clamp(entityStats.resistPoison / 100, -10000f, 10000f);
            if (poisonDmg > predominateDmg)
            {
                predominateDmg = poisonDmg;
                predominateDamageType = 6;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Poison");
        }

        //This block is for Holy Damage
        if (spellBase.holyDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistHoly / 100, 0f, 10000f));
            holyDmg += (spellBase.holyDmg + (spellBase.holyDmg * Mathf.Clamp(spellBase.holyMult * Mathf.Clamp((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1, 0, 9999), 0, 9999))) * damageMod;
            if (holyDmg > 0)
            {
                holyDmg += (preDamageMod * damageMod);
            }

            spellDamage += holyDmg;
            totalResist += Mathf.Clamp(entityStats.resistHoly / 100, -10000f, 10000f);
            if (holyDmg > predominateDmg)
            {
                predominateDmg = holyDmg;
                predominateDamageType = 7;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Holy");
        }

        spellDamage = Mathf.RoundToInt(spellDamage);

        print("Elemental Spell Damage before calculations: " + spellDamage);
        return totalResist;
    }

    /// <summary>
    /// Adds the spell's slashing, piercing and blunt damage, each scaled by its own resist, to
    /// spellDamage. It then scales all of spellDamage by 1 − resistPhysicalDamage/100 and rounds.
    /// It returns 1 plus the three resist fractions for the types present.
    /// </summary>
    private float AssessPhysicalSpellTypes(SpellBase spellBase, EntityStats entityStats)
    {
        
        float physicalResist = 1;
        float damageMod = 0;

        //This block is for Slashing Damage
        if (spellBase.slashingDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistSlashing / 100, -10000f, 10000f));
            spellDamage += (spellBase.slashingDmg + (spellBase.slashingDmg * Mathf.Clamp(spellBase.slashingMult * ((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1), 0, 9999))) * damageMod;
            physicalResist += Mathf.Clamp(entityStats.resistSlashing / 100, -10000f, 10000f);

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Slashing");
        }//This block is for Piercing Damage
        if (spellBase.piercingDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistPiercing / 100, -10000f, 10000f));
            spellDamage += (spellBase.piercingDmg + (spellBase.piercingDmg * Mathf.Clamp(spellBase.piercingMult * ((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1), 0, 9999))) * damageMod;
            physicalResist += Mathf.Clamp(entityStats.resistPiercing / 100, -10000f, 10000f);

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Piercing");
        }

        //This block is for Blunt Damage
        if (spellBase.bluntDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistBlunt / 100, -10000f, 10000f));
            spellDamage += (spellBase.bluntDmg + (spellBase.bluntDmg * Mathf.Clamp(spellBase.bluntMult * ((Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel))-1), 0, 9999))) * damageMod;
            physicalResist += Mathf.Clamp(entityStats.resistBlunt / 100, -10000f, 10000f);

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Blunt");
        }

        // Everything in spellDamage so far is scaled, which is why AttemptMagic calls this method
        // before the elemental assessment.
        spellDamage *= Mathf.Clamp(1f - (entityStats.resistPhysicalDamage / 100), -10000f, 10000f);
        spellDamage = Mathf.RoundToInt(spellDamage);
        print("Physical Spell Damage before calculations: " + spellDamage);
        return physicalResist;
    }

    /// <summary>
    /// Adds the ability's typed damage into the per-type accumulators. It uses the same rule, base
    /// + base × mult × (level − 1), with skill_Lvl clamped between 1 and cappedLevel, but with no
    /// bonus levels and no resist. Resists are applied later in DealDamage. Base 6 with mult 0.5 at
    /// level 3 adds 12. Each type present is also appended to the defender's lastDamageType.
    /// </summary>
    private void AssessAbilityTypes(AbilityBase abilityBase, EntityStats entityStats)
    {
        //This block is for Slashing Damage
        if (abilityBase.slashingDmg > 0)
        {
            slashingDmg += (abilityBase.slashingDmg + (abilityBase.slashingDmg * Mathf.Clamp(abilityBase.slashingMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Slashing");
        }

        //This block is for Piercing Damage
        if (abilityBase.piercingDmg > 0)
        {
            piercingDmg += (abilityBase.piercingDmg + (abilityBase.piercingDmg * Mathf.Clamp(abilityBase.piercingMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Piercing");
        }

        //This block is for Blunt Damage
        if (abilityBase.bluntDmg > 0)
        {
            bluntDmg += (abilityBase.bluntDmg + (abilityBase.bluntDmg * Mathf.Clamp(abilityBase.bluntMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Blunt");
        }

        //This block is for Acid Damage
        if (abilityBase.acidDmg > 0)
        {
            acidDmg += (abilityBase.acidDmg + (abilityBase.acidDmg * Mathf.Clamp(abilityBase.acidMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Acid");
        }

        //This block is for Magic Damage
        if (abilityBase.magicDmg > 0)
        {
            magicDmg += (abilityBase.magicDmg + (abilityBase.magicDmg * Mathf.Clamp(abilityBase.magicMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Magic");
        }

        //This block is for Fire Damage
        if (abilityBase.fireDmg > 0)
        {
            fireDmg += (abilityBase.fireDmg + (abilityBase.fireDmg * Mathf.Clamp(abilityBase.fireMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Fire");
           
        }

        //This block is for Ice Damage
        if (abilityBase.iceDmg > 0)
        {
            iceDmg += (abilityBase.iceDmg + (abilityBase.iceDmg * Mathf.Clamp(abilityBase.iceMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Ice");
        }

        //This block is for Earth Damage
        if (abilityBase.earthDmg > 0)
        {
            earthDmg += (abilityBase.earthDmg + (abilityBase.earthDmg * Mathf.Clamp(abilityBase.earthMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Earth");
        }

        //This block is for Shock Damage
        if (abilityBase.shockDmg > 0)
        {
            shockDmg += (abilityBase.shockDmg + (abilityBase.shockDmg * Mathf.Clamp(abilityBase.shockMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Shock");
        }

        //This block is for Poison Damage
        if (abilityBase.poisonDmg > 0)
        {
            poisonDmg += (abilityBase.poisonDmg + (abilityBase.poisonDmg * Mathf.Clamp(abilityBase.poisonMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Poison");
        }

        //This block is for Holy Damage
        if (abilityBase.holyDmg > 0)
        {
            holyDmg += (abilityBase.holyDmg + (abilityBase.holyDmg * Mathf.Clamp(abilityBase.holyMult * ((Mathf.Clamp(abilityBase.skill_Lvl, 1f, abilityBase.cappedLevel))-1), 0, 9999)));
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Holy");
        }

    }

    private void GetWeaponMaterialVulnerabilities()
    {

    }

    /// <summary>
    /// Applies each physical type's own resist and rounds. It then applies the shared physical
    /// resist, reduced by materialResist, to slashing, blunt and piercing, clamps them at 0, and
    /// finally resists acid. Slashing 13 with 20 percent slashing resist becomes 10, and 10 percent
    /// physical resist then leaves 9.
    /// </summary>
    private float GetWeaponDamageResistances(ItemBase weaponItemBase, EntityStats entityStats)
    {
        
        //This setup is meant to account for bluntResistances, slashingResistances, pierceResistances and Acid Resist
        //When there is Damage from those sources

        //This block is for Slashing Damage
        float damageMod = 1;
        if (slashingDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistSlashing / 100, -10000f, 10000f));
            slashingDmg *= (damageMod);
            slashingDmg = Mathf.RoundToInt(slashingDmg);

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Slashing");
        }//This block is for Piercing Damage
        if (piercingDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistPiercing / 100, -10000f, 10000f));
            piercingDmg *= (damageMod);
            piercingDmg = Mathf.RoundToInt(piercingDmg);

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Piercing");
        }

        //This block is for Blunt Damage
        if (bluntDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistBlunt / 100, -10000f, 10000f));
            print("Blunt Resist: " + damageMod);
            print("Blunt Dmg: " + bluntDmg);
            bluntDmg *= (damageMod);
            bluntDmg = Mathf.RoundToInt(bluntDmg);
            print("Blunt Dmg After Resist: " + bluntDmg);
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Blunt");
        }
        print("Material Resist: " + materialResist);
        // The shared physical resist factor is applied even to types that are 0, which leaves them
        // at 0.
        slashingDmg *= (1f - Mathf.Clamp((entityStats.resistPhysicalDamage - materialResist) / 100, -10000f, 10000f));
        bluntDmg *= (1f - Mathf.Clamp((entityStats.resistPhysicalDamage - materialResist) / 100, -10000f, 10000f));
        piercingDmg *= (1f - Mathf.Clamp((entityStats.resistPhysicalDamage - materialResist) / 100, -10000f, 10000f));
        piercingDmg = Mathf.Clamp(piercingDmg, 0, 999999);
        slashingDmg = Mathf.Clamp(slashingDmg, 0, 999999);
        bluntDmg = Mathf.Clamp(bluntDmg, 0, 999999);
        print("New Slashing Dmg: " + slashingDmg);
        print("New Blunt Dmg: " + bluntDmg);
        print("New Piercing Dmg: " + piercingDmg);

        if (acidDmg > 0)
        {
            damageMod = (1f - Mathf.Clamp(entityStats.resistAcid / 100, -10000f, 10000f));
            print("Acid Resist: " + damageMod);
            print("Acid Dmg: " + acidDmg);
            acidDmg *= (damageMod);
            acidDmg = Mathf.RoundToInt(acidDmg);
            acidDmg = Mathf.Clamp(acidDmg, 0, 999999);
            print("Acid Dmg After Resist: " + acidDmg);
            defenderEntityStats.entityController.combatController.lastDamageType.Add("Acid");
        }

        // Returns the factor from the last branch that ran, or 1 if none did.
        return damageMod;



    }

    /// <summary>
    /// Looks up by reflection the defender's float field named resist plus the weapon class, and
    /// scales all three physical accumulators by 1 − that/100. Natural and None classes skip this.
    /// A class resist of 50 halves them.
    /// </summary>
    public void CheckForWeaponClass()
    {
        string weaponclass = attackerWeaponIB.m_WeaponClass.ToString();
        if (weaponclass == "Natural")
        {
            return;
        }
        if (weaponclass == "None")
        {
            return;
        }

        float weapClassResist = (float)defenderEntityStats.GetType().GetField("resist" + weaponclass).GetValue(defenderEntityStats);
        float totalResist = 1f - Mathf.Clamp(weapClassResist / 100, -10000f, 10000f);
        piercingDmg *= totalResist;
        slashingDmg *= totalResist;
        bluntDmg *= totalResist;
    }

    /// <summary>
    /// Starts from the element fields already filled, adds the elemental and physical modifiers of
    /// the given items and the attacker's statuses, rolls each element, resists it and returns the
    /// rounded total. The physical modifiers go straight into the accumulators. Each resisted
    /// element is also added back to its field, which is then multiplied by the day-night
    /// multiplier for that element. The returned total does not include those multipliers.
    /// </summary>
    private float AssessItemElementalTypes(List<ItemBase> itemBases, EntityStats entityStats)
    {
        print("Assessing Weapon Elemental Types");
        float earthDm = earthDmg;
        float fireDm = fireDmg;
        float iceDm = iceDmg;
        float shockDm = shockDmg;
        float acidDm = acidDmg;
        float poisonDm = poisonDmg;
        float holyDm = holyDmg;
        float magicDm = magicDmg;
        float totalGammon = Tracker.ST.dayNightController.gammonHorizonMult;
        float totalGammonFire = Tracker.ST.dayNightController.gammonFireMult;
        float totalGammonIce = Tracker.ST.dayNightController.gammonIceMult;
        float totalGammonStorm = Tracker.ST.dayNightController.gammonHorizonMult;
        float thisMoonstoneCount = Tracker.ST.gameVariables.myVariables.moonstoneCount * 0.01f;
        if (combatCycler.heroesList.Contains(attacker))
        {
            if(Tracker.ST.dayNightController.gammonHorizonMult > 1)
            {
                totalGammon += thisMoonstoneCount;
                totalGammonStorm += thisMoonstoneCount;
            }
            if(Tracker.ST.dayNightController.gammonFireMult > 1)
            {
                totalGammonFire += thisMoonstoneCount;

            }
            if(Tracker.ST.dayNightController.gammonIceMult > 1)
            {
                totalGammonIce += thisMoonstoneCount;
            }
        }

        // Starts the pop-up colour index at 8; any element with positive damage below overwrites
        // it.
        predominateDamageType = 8;
        for (int j = 0; j < itemBases.Count; j++)
        {
            if (itemBases[j] != null)
            {
                for (int i = 0; i < itemBases[j].itemAttributeModifiers.Count; i++)
                {

                    if (itemBases[j].itemAttributeModifiers[i] != null)
                    {
                        magicDm += itemBases[j].itemAttributeModifiers[i].modMagicDamage;
                        earthDm += itemBases[j].itemAttributeModifiers[i].modEarthDamage;
                        fireDm += itemBases[j].itemAttributeModifiers[i].modFireDamage;
                        iceDm += itemBases[j].itemAttributeModifiers[i].modIceDamage;
                        shockDm += itemBases[j].itemAttributeModifiers[i].modShockDamage;
                        acidDm += itemBases[j].itemAttributeModifiers[i].modAcidDamage;
                        poisonDm += itemBases[j].itemAttributeModifiers[i].modPoisonDamage;
                        holyDm += itemBases[j].itemAttributeModifiers[i].modHolyDamage;

                        piercingDmg += itemBases[j].itemAttributeModifiers[i].modPiercingDamage;
                        slashingDmg += itemBases[j].itemAttributeModifiers[i].modSlashingDamage;
                        bluntDmg += itemBases[j].itemAttributeModifiers[i].modBluntDamage;

                    }
                }
                for (int i = 0; i < itemBases[j].statChangeBase.Count; i++)
                {
                    if (itemBases[j].statChangeBase[i] != null)
                    {
                        for (int k = 0; k < itemBases[j].statChangeBase[i].itemAttributeModifiers.Count; k++)
                        {
                            if (itemBases[j].statChangeBase[i].itemAttributeModifiers[k] != null)
                            {
                                magicDm += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modMagicDamage;
                                earthDm += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modEarthDamage;
                                fireDm += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modFireDamage;
                                iceDm += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modIceDamage;
                                shockDm += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modShockDamage;
                                acidDm += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modAcidDamage;
                                poisonDm += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modPoisonDamage;
                                holyDm += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modHolyDamage;
                                piercingDmg += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modPiercingDamage;
                                slashingDmg += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modSlashingDamage;
                                bluntDmg += itemBases[j].statChangeBase[i].itemAttributeModifiers[k].modBluntDamage;

                            }

                        }
                    }
                }
            }

        }
        // The attacker's statuses add their elemental damage once, whatever items are worn.
        for (int i = 0; i < attackerEntityStats.statChange.Count; i++)
        {
            if (attackerEntityStats.statChange[i] != null)
            {
                magicDm += attackerEntityStats.statChange[i].SB.modMagicDamage;
                earthDm += attackerEntityStats.statChange[i].SB.modEarthDamage;
                fireDm += attackerEntityStats.statChange[i].SB.modFireDamage;
                iceDm += attackerEntityStats.statChange[i].SB.modIceDamage;
                shockDm += attackerEntityStats.statChange[i].SB.modShockDamage;
                acidDm += attackerEntityStats.statChange[i].SB.modAcidDamage;
                poisonDm += attackerEntityStats.statChange[i].SB.modPoisonDamage;
                holyDm += attackerEntityStats.statChange[i].SB.modHolyDamage;

            }

        }
        if (earthDm > 0)
        {
            // Each element is replaced by a random float from a floor up to its total plus one.
            // The floor is a quarter for earth, a third for fire, half for ice, shock, acid and
            // holy (at least 1 for all of these), and 1 for poison. Fire 9 rolls between 3 and 10.
            // Magic is not rolled.
            earthDm = UnityEngine.Random.Range(Mathf.Clamp(Mathf.RoundToInt(earthDm/4), 1, 9999), earthDm + 1);
        }
        if (fireDm > 0)
        {
            fireDm = UnityEngine.Random.Range(Mathf.Clamp(Mathf.RoundToInt(fireDm / 3), 1, 9999), fireDm + 1);
        }
        if (iceDm > 0)
        {
            iceDm = UnityEngine.Random.Range(Mathf.Clamp(Mathf.RoundToInt(iceDm / 2), 1, 9999), iceDm + 1);
        }
        if (shockDm > 0)
        {
            shockDm = UnityEngine.Random.Range(Mathf.Clamp(Mathf.RoundToInt(shockDm / 2), 1, 9999), shockDm + 1);
        }
        if (acidDm > 0)
        {
            acidDm = UnityEngine.Random.Range(Mathf.Clamp(Mathf.RoundToInt(acidDm / 2), 1, 9999), acidDm + 1);
        }
        if (poisonDm > 0)
        {
            poisonDm = UnityEngine.Random.Range(1, poisonDm + 1);
        }
        if (holyDm > 0)
        {
            holyDm = UnityEngine.Random.Range(Mathf.Clamp(Mathf.RoundToInt(holyDm / 2), 1, 9999), holyDm + 1);
        }

        float totalItemDmg = 0;
        float totalResist = 1;
        float predominateDmg = 0;

        

        if (magicDm > 0)
        {
            // Every element follows the same pattern: damage × (1 − resist/100) joins the total
            // and the element's field, and the largest one sets predominateDamageType.
            totalResist = 1f - Mathf.Clamp(entityStats.resistMagic / 100, -10000f, 10000f);
            float damage = (magicDm * totalResist);
            totalItemDmg += damage;


            magicDmg += damage;
            // The magic field is then scaled by the Miala multiplier; the returned total is not.
            magicDmg *= Tracker.ST.dayNightController.mialaMagicMult;

            if (damage > predominateDmg)
            {
                predominateDmg = damage;
                predominateDamageType = 1;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Magic");
        }

        //This block is for Earth Damage
        if (earthDm > 0)
        {
            totalResist = 1f - Mathf.Clamp(entityStats.resistEarth / 100, -10000f, 10000f);
            float damage = (earthDm * totalResist);
            totalItemDmg += damage;

            earthDmg += damage;
            earthDmg *= totalGammon;
            if (damage > predominateDmg)
            {
                predominateDmg = damage;
                predominateDamageType = 2;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Earth");
        }

        //This block is for Fire Damage
        if (fireDm > 0)
        {
            totalResist = 1f - Mathf.Clamp(entityStats.resistFire / 100, -10000f, 10000f);
            float damage = (fireDm * totalResist);
            totalItemDmg += damage;

            fireDmg += damage;
            fireDmg *= totalGammonFire;
            if (damage > predominateDmg)
            {
                predominateDmg = damage;
                predominateDamageType = 3;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Fire");
        }

        //This block is for Ice Damage
        if (iceDm > 0)
        {
            totalResist = 1f - Mathf.Clamp(entityStats.resistIce / 100, -10000f, 10000f);
            float damage = (iceDm * totalResist);
            totalItemDmg += damage;


            iceDmg += damage;
            iceDmg *= totalGammonIce;
            if (damage > predominateDmg)
            {
                predominateDmg = damage;
                predominateDamageType = 4;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Ice");
        }

        //This block is for Shock Damage
        if (shockDm > 0)
        {
            totalResist = 1f - Mathf.Clamp(entityStats.resistShock / 100, -10000f, 10000f);
            float damage = (shockDm * totalResist);
            totalItemDmg += damage;

            shockDmg += damage;
            shockDmg *= totalGammonStorm;
            if (damage > predominateDmg)
            {
                predominateDmg = damage;
                predominateDamageType = 5;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Shock");
        }

        //This block is for Acid Damage
        if (acidDm > 0)
        {
            totalResist = 1f - Mathf.Clamp(entityStats.resistAcid / 100, -10000f, 10000f);
            float damage = (acidDm * totalResist);
            totalItemDmg += damage;

            acidDmg += damage;
            if (damage > predominateDmg)
            {
                predominateDmg = damage;
                predominateDamageType = 9;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Acid");
        }

        //This block is for Poison Damage
        if (poisonDm > 0)
        {
            hitByPoison = true;
            totalResist = 1f - Mathf.Clamp(entityStats.resistPoison / 100, -10000f, 10000f);
            float damage = (poisonDm * totalResist);
            totalItemDmg += damage;

            poisonDmg += damage;
            if (damage > predominateDmg)
            {
                predominateDmg = damage;
                predominateDamageType = 6;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Poison");
        }

        //This block is for Holy Damage
        if (holyDm > 0)
        {
            totalResist = 1f - Mathf.Clamp(entityStats.resistHoly / 100, -10000f, 10000f);
            float damage = (holyDm * totalResist);
            totalItemDmg += damage;


            holyDmg += damage;
            if (damage > predominateDmg)
            {
                predominateDmg = damage;
                predominateDamageType = 7;
            }

            defenderEntityStats.entityController.combatController.lastDamageType.Add("Holy");
        }

        print("Holy Damage: " + holyDmg);
        print("Total Weapon Damage from Elemental: " + totalItemDmg);
        totalItemDmg = Mathf.RoundToInt(totalItemDmg);
        return totalItemDmg;

    }

    /// <summary>
    /// Returns true when the defender's reflex roll matches or beats the caster's roll. The caster
    /// rolls 0 to 20 plus round(clamped level × totalSPI/10); the defender rolls 0 to 20 plus
    /// reflex × reflexModifier. Level 3 with totalSPI 20 adds 6 to the caster, and ties favour the
    /// defender.
    /// </summary>
    public bool TestReflex(SpellBase spellBase, EntityStats attackerStats, EntityStats defenderStats, float reflexModifier)
    {
        int attemptingToCast = Mathf.RoundToInt(UnityEngine.Random.Range(0f, 20f) + Mathf.RoundToInt(Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1f, spellBase.cappedLevel) * (attackerStats.totalSPI / 10)));
        int reflexAttempt = Mathf.RoundToInt(UnityEngine.Random.Range(0f, 20f) + defenderStats.reflex * reflexModifier);
        print("Spell Attempt: " + attemptingToCast + "     Reflex Attempt: " + reflexAttempt);
        if (attemptingToCast > reflexAttempt)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Computes the armour part of damage reduction. ignoreArmor sums the weapon's modIgnoreArmor,
    /// or becomes 9999 for an ability that ignores armour. Armour counts only up to damage minus
    /// minStrMod minus a quarter of naturalMod, less ignoreArmor. Damage 24, minStrMod 6, armour
    /// 10, ignore 2 and 3 blocks add (3 + 8) × dynamicDefenseMod to damageReduction and return 2 −
    /// 3 = −1, which DealDamage floors at 0.
    /// </summary>
    private int CalculateArmorResistance()
    {
        float ignoreArmor = 0;
        if (attackerWeaponIB != null)
        {
            for (int i = 0; i < attackerWeaponIB.itemAttributeModifiers.Count; i++)
            {
                ignoreArmor += attackerWeaponIB.itemAttributeModifiers[i].modIgnoreArmor;
            }
        }
        if (thisAbility != null)
        {
            if (thisAbility.ignoresArmor)
            {
                ignoreArmor = 9999;
            }
        }

        // The armour-ignore amount can never exceed the current damage.
        float totalReduction = Mathf.Clamp(ignoreArmor, 0, damageDealt);

        float currentArmor = defenderEntityStats.armorRating;
        print("Current Armor: " + currentArmor);
        print("Armor after ignore armor: " + Mathf.Clamp(currentArmor - ignoreArmor, 0, 9999));
        float defenseReduction = 0;

        // One coin flip per whole point of defence: defence 6 blocks anywhere from 0 to 6, 3 on
        // average.
        for (int i = 0; i < Mathf.RoundToInt(defenderEntityStats.defense); i++)
        {
            defenseReduction += UnityEngine.Random.Range(0, 2);
        }
        print("Random Defense Reduction from " + Mathf.RoundToInt(defenderEntityStats.defense) + " to " + defenseReduction);
        float resistToBlock = defenseReduction;
        if (attackerWeaponIB != null)
        {
            // Adds to the existing damageReduction rather than replacing it. Nothing is added when
            // there is no weapon item data.
            damageReduction = ((damageReduction + resistToBlock + Mathf.Clamp(Mathf.Clamp(currentArmor, 0, (damageDealt - minStrMod - Mathf.RoundToInt(naturalMod / 4))) - ignoreArmor, 0, 9999)) * dynamicDefenseMod);
        }

        print("I resisted " + damageReduction + " damage");
        print("Min Damage cap: " + (minStrMod + Mathf.RoundToInt(naturalMod / 2)));
        print("Amount that ignored Armor: " + totalReduction + " - " + resistToBlock);

        return (int)(totalReduction - resistToBlock);
    }

    /// <summary>
    /// Resets and fills the vulnerability fields with the defender's resist fraction for the
    /// weapon's first and second damage types. It also builds hitType, for example slash/blunt for
    /// Slashing plus Blunt. An Arrow in slot 5 supplies the types instead.
    /// </summary>
    private void GatherWeaponVulnerabilities()
    {
        weaponVulnerability = 0;
        weaponVulnerability2 = 0;

        var thisDamageType = attackerWeaponIB.m_DamageType.ToString();
        var thisDamageType2 = attackerWeaponIB.m_OtherDamageType.ToString();
        if(attackerEntityStats.myWornEquipmentIB[5].m_ItemType.ToString() == "Arrow")
        {
            thisDamageType = attackerEntityStats.myWornEquipmentIB[5].m_DamageType.ToString();
            thisDamageType2 = attackerEntityStats.myWornEquipmentIB[5].m_OtherDamageType.ToString();
        }

        if (thisDamageType == "Slashing")
        {
            weaponVulnerability += (defenderEntityStats.resistSlashing / 100);
            hitType = "slash";
        }
        if (thisDamageType == "Piercing")
        {
            weaponVulnerability += (defenderEntityStats.resistPiercing / 100);
            hitType = "pierce";
        }
        if (thisDamageType == "Blunt")
        {
            weaponVulnerability += (defenderEntityStats.resistBlunt / 100);
            hitType = "blunt";
        }
        if (thisDamageType == "Acid")
        {
            hitType = "acid";
        }

        if (thisDamageType2 == "Slashing")
        {
            weaponVulnerability2 += (defenderEntityStats.resistSlashing / 100);
            hitType += "/slash";
        }
        if (thisDamageType2 == "Piercing")
        {
            weaponVulnerability2 += (defenderEntityStats.resistPiercing / 100);
            hitType += "/pierce";
        }
        if (thisDamageType2 == "Blunt")
        {
            weaponVulnerability2 += (defenderEntityStats.resistBlunt / 100);
            hitType += "/blunt";
        }
        if (thisDamageType2 == "Acid")
        {
            hitType += "/acid";
        }

        var weapType = attackerWeaponIB.m_WeaponType.ToString();
        // Teeth, Claws and Suck weapons always sound generic, or generic_big for big attackers,
        // whatever their damage types.
        if(weapType == "Teeth" || weapType == "Claws" || weapType =="Suck")
        {
            hitType = "generic";
            if (attackerEntityStats.isBig)
            {
                hitType = "generic_big";
            }
        }
    }

    /// <summary>
    /// Coroutine that, after the hit pop-up, tries to inflict burning, chilling and poison on
    /// currentDefender. It reads the shared damage fields and defender references after its waits,
    /// so it sees whatever they hold at that moment. Each effect is tried when the weapon's
    /// secondary damage type names it, or when that damage is present in the fields or on worn
    /// Orbs, Wands and Staffs.
    /// </summary>
    private IEnumerator AttemptToAtttachWeaponEffect()
    {
        print("Attempting to attach Secondary Effect");
        yield return new WaitForSeconds(0.525f);
        // Two independent rolls from 0 to 99, shared by all three effects: the first is set
        // against resistance, the second against the success chance.
        int d100Roll = UnityEngine.Random.Range(0, 100);
        int d100Roll2 = UnityEngine.Random.Range(0, 100);
        bool fire = earthDmg > 0;
        bool fireDamage = fireDmg > 0;
        bool iceDamage = iceDmg > 0;
        bool ice = shockDmg > 0;
        bool acid = acidDmg > 0;
        bool poisonDamage = poisonDmg > 0;
        bool poison = holyDmg > 0;
        bool holy = magicDmg > 0;

        float chanceToBurn = 0;
        float chanceToChill = 0;
        float chanceToPoison = 0;

        List<ItemBase> itemsToCheck = new List<ItemBase>();
        for (int i = 0; i < attackerEntityStats.myWornEquipment.Count; i++)
        {
            if (attackerEntityStats.myWornEquipment[i] != null && attackerEntityStats.myWornEquipment[i].name != "blank_item")
            {
                ItemBase gerItemBase = attackerEntityStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase;
                var locationOnBody = gerItemBase.m_BodyPlacement.ToString();
                if (attackerEntityStats.myWornEquipment[i] != null)
                {

                    if (gerItemBase.m_ItemType.ToString() == "Orb" || gerItemBase.m_ItemType.ToString() == "Wand" || gerItemBase.m_ItemType.ToString() == "Staff")
                    {
                        itemsToCheck.Add(attackerEntityStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase);

                    }

                }

            }
        }
        for (int i = 0; i < itemsToCheck.Count; i++)
        {
            for (int j = 0; j < itemsToCheck[i].itemAttributeModifiers.Count; j++)
            {
                if (!fireDamage)
                {
                    fireDamage = itemsToCheck[i].itemAttributeModifiers[j].modFireDamage > 0;
                }
                if (!iceDamage)
                {
                    iceDamage = itemsToCheck[i].itemAttributeModifiers[j].modIceDamage > 0;
                }
                if (!ice)
                {
                    ice = itemsToCheck[i].itemAttributeModifiers[j].modShockDamage > 0;
                }
                if (!acid)
                {
                    acid = itemsToCheck[i].itemAttributeModifiers[j].modAcidDamage > 0;
                }
                if (!fire)
                {
                    fire = itemsToCheck[i].itemAttributeModifiers[j].modEarthDamage > 0;
                }
                if (!poisonDamage)
                {
                    poisonDamage = itemsToCheck[i].itemAttributeModifiers[j].modPoisonDamage > 0;
                }
                if (!poison)
                {
                    poison = itemsToCheck[i].itemAttributeModifiers[j].modHolyDamage > 0;
                }
                if (!holy)
                {
                    holy = itemsToCheck[i].itemAttributeModifiers[j].modMagicDamage > 0;
                }
            }
            for (int j = 0; j < itemsToCheck[i].statChangeBase.Count; j++)
            {
                for (int k = 0; k < itemsToCheck[i].statChangeBase[j].itemAttributeModifiers.Count; k++)
                {

                    if (!fireDamage)
                    {
                        fireDamage = itemsToCheck[i].statChangeBase[j].itemAttributeModifiers[k].modFireDamage > 0;
                    }
                    if (!iceDamage)
                    {
                        iceDamage = itemsToCheck[i].statChangeBase[j].itemAttributeModifiers[k].modIceDamage > 0;
                    }
                    if (!ice)
                    {
                        ice = itemsToCheck[i].statChangeBase[j].itemAttributeModifiers[k].modShockDamage > 0;
                    }
                    if (!acid)
                    {
                        acid = itemsToCheck[i].statChangeBase[j].itemAttributeModifiers[k].modAcidDamage > 0;
                    }
                    if (!fire)
                    {
                        fire = itemsToCheck[i].statChangeBase[j].itemAttributeModifiers[k].modEarthDamage > 0;
                    }
                    if (!poisonDamage)
                    {
                        poisonDamage = itemsToCheck[i].statChangeBase[j].itemAttributeModifiers[k].modPoisonDamage > 0;
                    }
                    if (!poison)
                    {
                        poison = itemsToCheck[i].statChangeBase[j].itemAttributeModifiers[k].modHolyDamage > 0;
                    }
                    if (!holy)
                    {
                        holy = itemsToCheck[i].statChangeBase[j].itemAttributeModifiers[k].modMagicDamage > 0;
                    }

                }
            }
            for (int j = 0; j < attackerEntityStats.statChange.Count; j++)
            {
                if (!fireDamage)
                {
                    fireDamage = attackerEntityStats.statChange[j].SB.modFireDamage > 0;
                }
                if (!iceDamage)
                {
                    iceDamage = attackerEntityStats.statChange[j].SB.modIceDamage > 0;
                }
                if (!ice)
                {
                    ice = attackerEntityStats.statChange[j].SB.modShockDamage > 0;
                }
                if (!acid)
                {
                    acid = attackerEntityStats.statChange[j].SB.modAcidDamage > 0;
                }
                if (!fire)
                {
                    fire = attackerEntityStats.statChange[j].SB.modEarthDamage > 0;
                }
                if (!poisonDamage)
                {
                    poisonDamage = attackerEntityStats.statChange[j].SB.modPoisonDamage > 0;
                }
                if (!poison)
                {
                    poison = attackerEntityStats.statChange[j].SB.modHolyDamage > 0;
                }
                if (!holy)
                {
                    holy = attackerEntityStats.statChange[j].SB.modMagicDamage > 0;
                }

            }
        }
        if (attackerWeaponIB.m_WeaponType.ToString() == "Ranged")
        {
            // Ranged attacks wait longer, matching their later pop-up.
            yield return new WaitForSeconds(0.65f);
        }

        if (attackerWeaponIB.m_SecondaryDamageType.ToString() == "Fire" || fireDamage)
        {
            print("Attempting to Attach Fire Effect");
            
            // Burn damage runs from a third of the fire field up to the fire field plus the
            // weapon's secondary maximum. When the weapon's secondary type is Fire, its secondary
            // minimum is added to the lower bound.
            int secondaryMinDamage = Mathf.RoundToInt(fireDmg / 3);
            int secondaryMaxDamage = 0;
            if (attackerWeaponIB.m_SecondaryDamageType.ToString() == "Fire")
            {
                secondaryMinDamage += (int)attackerWeaponController.secondaryMinDamage;
                secondaryMaxDamage += (int)attackerWeaponController.secondaryMaxDamage;
            }

            // Burning lands when the first roll plus fire resist is below the second roll plus the
            // burn chance: 40 + 20 = 60 against 30 + 35 = 65 succeeds. A resist of 100 or more
            // adds 1000, so the attempt always fails.
            float chanceToFail = d100Roll + defenderEntityStats.resistFire;
            float chanceToSucceed = d100Roll2 + (attackerWeaponIB.chanceToBurn + chanceToBurn);

            if(defenderEntityStats.resistFire >= 100)
            {
                chanceToFail += 1000;
            }
            print("Total Resistance: " + chanceToFail);
            if (chanceToFail < chanceToSucceed)
            {
                combatAbilities.AttachWeaponEffect(attackerWeaponController, currentDefender, defenderController, (defenderEntityStats.resistFire), 3, "on_fire_1-1", true, "OnFire", "Fire", secondaryMinDamage, fireDmg + secondaryMaxDamage, "debuff_effect_1-1");
            }
        }

        if (attackerWeaponIB.m_SecondaryDamageType.ToString() == "Ice" || iceDamage)
        {
            print("Attempting to Attach Ice Effect");
            // Chill uses the same rules as burning, with ice damage, ice resist and the chill
            // chance.
            int secondaryMinDamage = Mathf.RoundToInt(iceDmg / 3);
            int secondaryMaxDamage = 0;
            if (attackerWeaponIB.m_SecondaryDamageType.ToString() == "Ice")
            {
                secondaryMinDamage += (int)attackerWeaponController.secondaryMinDamage;
                secondaryMaxDamage += (int)attackerWeaponController.secondaryMaxDamage;
            }
            float chanceToFail = d100Roll + defenderEntityStats.resistIce;
            float chanceToSucceed = d100Roll2 + (attackerWeaponIB.chanceToChill + chanceToChill);

            if (defenderEntityStats.resistIce >= 100)
            {
                chanceToFail += 1000;
            }
            print("Total Resistance: " + chanceToFail);

            if (chanceToFail < chanceToSucceed)
            {
                combatAbilities.AttachWeaponEffect(attackerWeaponController, currentDefender, defenderController, defenderEntityStats.resistIce, 3, "chilled_1-1", true, "Chilled", "Ice", secondaryMinDamage, iceDmg + secondaryMaxDamage, "debuff_effect_1-1");
            }
        }

        if (attackerWeaponIB.m_SecondaryDamageType.ToString() == "Poison" || poisonDamage)
        {
            print("Attempting to Attach Poison Effect");
            // Poison's minimum is the whole poison field rather than a third of it.
            int secondaryMinDamage = Mathf.RoundToInt(poisonDmg);
            int secondaryMaxDamage = 0;
            if (attackerWeaponIB.m_SecondaryDamageType.ToString() == "Poison")
            {
                secondaryMinDamage += (int)attackerWeaponController.secondaryMinDamage;
                secondaryMaxDamage += (int)attackerWeaponController.secondaryMaxDamage;
            }
            float chanceToFail = d100Roll + defenderEntityStats.resistPoison;
            float chanceToSucceed = d100Roll2 + (attackerWeaponIB.chanceToPoison + chanceToPoison);

            if (defenderEntityStats.resistPoison >= 100)
            {
                chanceToFail += 1000;
            }
            print("Total Resistance: " + chanceToFail);

            if (chanceToFail < chanceToSucceed)
            {
                combatAbilities.AttachWeaponEffect(attackerWeaponController, currentDefender, defenderController, defenderEntityStats.resistPoison, 3, "poisoned_1-1", true, "Poisoned", "Poison", secondaryMinDamage, poisonDmg + secondaryMaxDamage, "debuff_effect_1-1");
            }
        }


    }

    /// <summary>
    /// Sets the weapon roll range. Not having moved grants +1 to the minimum. The weapon's item
    /// modifiers, including those on its stat-change bases, add to min and max, while the weapon
    /// controller, or the entity's own stats when there is no weapon object, gives the base. Base 3
    /// to 6 with modifiers +1/+2 for an unmoved attacker gives 5 to 8.
    /// </summary>
    private void GetMinMaxDamage()
    {
        int minBonus = 0;
        if (!attackerController.hasMoved)
        {
            minBonus += 1;
            print("Min Damage Bonus for not moving: " + minBonus);
        }

        float totalModMin = 0;
        float totalModMax = 0;

        for (int i = 0; i < attackerWeaponIB.itemAttributeModifiers.Count; i++)
        {
            totalModMin += attackerWeaponIB.itemAttributeModifiers[i].modMinDamage;
            totalModMax += attackerWeaponIB.itemAttributeModifiers[i].modMaxDamage;
        }
        for (int i = 0; i < attackerWeaponIB.statChangeBase.Count; i++)
        {
            for (int k = 0; k < attackerWeaponIB.statChangeBase[i].itemAttributeModifiers.Count; k++)
            {
                totalModMin += attackerWeaponIB.statChangeBase[i].itemAttributeModifiers[k].modMinDamage;
                totalModMax += attackerWeaponIB.statChangeBase[i].itemAttributeModifiers[k].modMaxDamage;
            }
        }

        if (attackerWeapon != null)
        {
            minDamage = (int)attackerWeaponController.minDamage + (int)attackerWeaponController.modMinDamage + (int)totalModMin + minBonus;
            maxDamage = (int)attackerWeaponController.maxDamage + (int)attackerWeaponController.modMaxDamage + (int)totalModMax;
            // An inverted range is collapsed so that maxDamage equals minDamage.
            if(minDamage > maxDamage)
            {
                maxDamage = minDamage;
            }
            secondaryMinDamage = (int)attackerWeaponController.secondaryMinDamage;
            secondaryMaxDamage = (int)attackerWeaponController.secondaryMaxDamage;
            print("Min:" + minDamage);
            print("Max:" + maxDamage);
        }
        else
        {
            minDamage = (int)attackerEntityStats.minDamage + minBonus;
            maxDamage = (int)attackerEntityStats.maxDamage;
            if (minDamage > maxDamage)
            {
                maxDamage = minDamage;
            }
            secondaryMinDamage = (int)attackerEntityStats.secondaryMinDamage;
            secondaryMaxDamage = (int)attackerEntityStats.secondaryMaxDamage;
        }
        // The material bonus adds to both ends, so 5 to 8 with material 1 becomes 6 to 9. The
        // minimum is then kept at 0 or more and the maximum at least one above it.
        maxDamage += (int)attackerWeaponIB.materialDmgBonus;
        minDamage += (int)attackerWeaponIB.materialDmgBonus;
        minDamage = Mathf.Clamp(minDamage, 0, 999999);
        maxDamage = Mathf.Clamp(maxDamage, minDamage + 1, 9999999);


    }

    /// <summary>
    /// Coroutine that plays hit feedback and resolves deaths after an attack. When something was
    /// hit, it waits unless a ward is in use, applies knockback, plays hit sounds, flashes the
    /// screen for crits or backstabs and shakes the camera. It then updates sliders, thaws frozen
    /// defenders and starts InitiateDeath for every defender at 0 hit points not already dead or
    /// dying. It reads the shared defender and weapon fields after its waits.
    /// </summary>
    public IEnumerator DetectDeath(bool shakeCamera)
    {
        print("** Detect Death **");
        canUseKnockback = true;
        if (didAnythingGetHit)
        {

            if (thisAbility != null)
            {
                defenderController.usedAgainstMe.Add(thisAbility.skillName);
            }

            if (!Tracker.ST.wardMasterController.usingWard)
            {
                yield return new WaitForSeconds(0.2625f);
            }
            if (attackerWeaponIB.m_WeaponType.ToString() == "Ranged" && !Tracker.ST.wardMasterController.usingWard)
            {
                yield return new WaitForSeconds(0.75f);
            }
            if (canUseKnockback)
            {
                // Only the first knockback modifier on the weapon counts; the defender is pushed
                // away from the position of the entity whose turn it is.
                for (int i = 0; i < attackerWeaponIB.itemAttributeModifiers.Count; i++)
                {
                    if (attackerWeaponIB.itemAttributeModifiers[i].modKnockback > 0)
                    {
                        combatAbilities.GenericKnockback(currentDefender, combatCycler.currentEntity.transform.position, currentDefender.transform.position, true);
                        break;
                    }
                }
            }
            if (attackerEntityStats)
            {
                if (attackerEntityStats.extremeKnockback)
                {
                    combatAbilities.ExtremeKnockback(defenderController, attackerController, lastDamageDealt);
                }
            }
            // Up to two sound keys come from hitType.
            var tempSplit = hitType.Split('/');
            // Weapons with no hit clips play the defender's damage sounds; otherwise the weapon's
            // first hit clip plays.
            if (attackerWeaponController.myHit.Count == 0)
            {
                if (!wardDamage)
                {
                    defenderController.PlayDamageSound(tempSplit[0]);
                    if (tempSplit.Length > 1)
                    {
                        defenderController.PlayDamageSound(tempSplit[1]);
                    }
                }
            }
            else
            {
                if (!wardDamage)
                {
                    attackerController.entityController.myAudioSource.PlayOneShot(attackerWeaponController.myHit[0], 1 * Tracker.ST.settingsController.masterSoundVolume);
                }
            }
            // A crit (popUpSize above 1) flashes light red after a backstab and white otherwise; a
            // backstab without a crit flashes red.
            if (popUpSize > 1)
            {
                if (canBackstab)
                {
                    StartCoroutine(GF.ScreenFlash(new Color(1, 0.5f, 0.5f, 1)));
                }
                else
                {
                    StartCoroutine(GF.ScreenFlash(new Color(1f, 1f, 1f, 1)));
                }
            }
            else
            {
                if (canBackstab)
                {
                    StartCoroutine(GF.ScreenFlash(new Color(1f, 0f, 0f, 1)));
                }
            }
            if (!Tracker.ST.wardMasterController.usingWard)
            {
                yield return new WaitForSeconds(0.2625f);
            }
            if (!wardDamage)
            {
                if (shakeCamera)
                {
                    CameraShake.Shake(shakeTime, shakeAmount);
                }
            }
            
        }
        
        uiController.UpdateStatSlider();
        if (attackerEntityStats != null)
        {
            combatCycler.UpdateMonsterSlider(attackerEntityStats);
        }
        if (defenders.Count == 0)
        {
            print("There we no defenders");
            Tracker.ST.wardMasterController.usingWard = false;
        }
        foreach (GameObject defender in defenders)
        {
            EntityStats entityStats = defender.GetComponent<EntityStats>();
            for (int i = 0; i < entityStats.statChange.Count; i++)
            {
                // Any freezing status on a defender is ended after the hit, with an ice sound.
                if (entityStats.statChange[i] && entityStats.statChange[i].SB.frozen > 0)
                {
                    entityStats.statChange[i].ReturnStatsToNormal();
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.iceHitSound[2], 1 * Tracker.ST.settingsController.masterSoundVolume);
                }
            }

            print(defender + " I am detecting death");
            combatCycler.UpdateMonsterSlider(entityStats);
            // In the tutorial, hit points are held at 1 or more, so no one dies.
            if (SceneController.sceneController.inTutorial)
            {
                entityStats.totalHitPoints = Mathf.Clamp(entityStats.totalHitPoints, 1, 9999);
                entityStats.hitPoints = Mathf.Clamp(entityStats.totalHitPoints, 1, 9999);
            }
            // Death starts only for defenders at 0 or below that are in neither dead list and are
            // not already being killed.
            if (entityStats.totalHitPoints <= 0 && !combatCycler.deadHeroesList.Contains(defender) && !combatCycler.deadEnemiesList.Contains(defender))
            {
                if (entityStats.entityController.combatController.inKillProcess)
                {
                    print("****** Tried to KILL " + entityStats.name + " but it was already in kill process ******");
                }
                else
                {
                    StartCoroutine(InitiateDeath(defender));
                }
            }
            else
            {
                Tracker.ST.wardMasterController.usingWard = false;
                if (!wardDamage)
                {
                    // Hero attacks on survivors are remembered newest first, capped at 5 entries.
                    if (attacker && defenderController && defenderController.gameObject && Tracker.ST.partyController.partyMembers.Contains(attacker))
                    {
                        combatCycler.lastAttackedByHero.Insert(0, defenderController);
                        attackerController.lastAttacked = defenderController;
                        while (combatCycler.lastAttackedByHero.Count > 5)
                        {
                            combatCycler.lastAttackedByHero.RemoveAt(combatCycler.lastAttackedByHero.Count - 1);
                        }
                    }
                }
            }
        }
        // Set last, after every wait above, so a caller polling finished resumes only after the
        // feedback has played.
        finished = endAfterAttacks;

        print("Finished: " + finished);
    }
    /// <summary>
    /// Coroutine that kills entityToKill. Its summons die first, its statuses are cleared, it is
    /// marked dead and removed from the living lists, and its sprite sinks behind the others.
    /// Enemies and hero summons award experience, while heroes are tinted in the party UI.
    /// inKillProcess stays true while the coroutine runs, so DetectDeath will not start it twice.
    /// In the tutorial it only keeps hit points at 1.
    /// </summary>
    public IEnumerator InitiateDeath(GameObject entityToKill)
    {
        print(entityToKill + " Am I dead?");
        CombatController thisDefenderController = entityToKill.GetComponent<CombatController>();
        if (SceneController.sceneController.inTutorial)
        {
            thisDefenderController.entityStats.totalHitPoints = Mathf.Clamp(thisDefenderController.entityStats.totalHitPoints, 1, 9999);
            thisDefenderController.entityStats.hitPoints = Mathf.Clamp(thisDefenderController.entityStats.totalHitPoints, 1, 9999);
            yield break;
        }
        // Every living combatant summoned by this entity is killed through a separate call of this
        // coroutine.
        for (int i = 0; i < combatCycler.allCombatController.Count; i++)
        {
            if (combatCycler.allCombatController[i].summoner == thisDefenderController && !combatCycler.allCombatController[i].isDead)
            {
                StartCoroutine(InitiateDeath(combatCycler.allCombatController[i].gameObject));
            }
        }
        
        thisDefenderController.inKillProcess = true;
        thisDefenderController.featController.RunTraits("onDeath", "SendMessage");
        var thisDefenderEC = thisDefenderController.entityController;
        var thisDefenderEntityStats = thisDefenderController.entityStats;
        var thisDefenderAnimator = thisDefenderEC.anim;
        entitiesToDie.Add(entityToKill);
        // Hides the entity's combat stat slider when its index in statSliderCC is among
        // uiController.allEntitiesID.
        if (combatCycler.statSliderCC.Contains(thisDefenderController) && uiController.allEntitiesID.Contains(combatCycler.statSliderCC.IndexOf(thisDefenderController)) && uiController.allEntitiesID.Contains(combatCycler.statSliderCC.IndexOf(thisDefenderController)))
        {
            uiController.combatStatSliders[combatCycler.statSliderCC.IndexOf(thisDefenderController)].gameObject.SetActive(false);
        }
        bool isFrozen = false;
        // A frozen death needs the current spell to freeze and the defender's newest
        // lastDamageType entry to be Ice.
        if (thisDefenderController.lastDamageType.Count > 0 && currentSpell != null && currentSpell.freeze && thisDefenderController.lastDamageType[thisDefenderController.lastDamageType.Count - 1] == "Ice")
        {
            isFrozen = true;
        }
        if (isFrozen)
        {
            print("*** Frozen! ***");
        }
        RemoveAllStatChanges(thisDefenderEntityStats, isFrozen);
        
        messageString = thisDefenderEntityStats.displayName + "<color=#FF0000> fell in battle.</color>";
        // The death message goes to the on-screen queue only for party members matched by name,
        // but always goes to the log.
        for (int i = 0; i < partyController.partyCollection.Count; i++)
        {
            if (partyController.partyCollection[i].name == thisDefenderEntityStats.gameObject.name)
            {
                GF.AddMessage(messageString);
                messageQueuer.messageQueue.Add(messageString);
            }
        }
        messageQueuer.logBook.Add(messageString);
        thisDefenderEntityStats.hitPoints = 0;
        thisDefenderEntityStats.totalHitPoints = 0;
        print(entityToKill + " I am DEAD");
        
        // Any status cast by this entity stops cycling on its caster. Both loops count down and
        // index with i − 1 and j − 1.
        for (int i = combatCycler.allCombatController.Count; i > 0; i--)
        {
            for (int j = combatCycler.allCombatController[i - 1].entityStats.statChange.Count; j > 0; j--)
            {
                if (combatCycler.allCombatController[i - 1].entityStats.statChange[j - 1] != null && combatCycler.allCombatController[i - 1].entityStats.statChange[j - 1].cycleOnCaster && thisDefenderEntityStats.gameObject == combatCycler.allCombatController[i - 1].entityStats.statChange[j - 1].caster)
                {
                    combatCycler.allCombatController[i - 1].entityStats.statChange[j - 1].cycleOnCaster = false;
                }
            }
        }
        thisDefenderEC.anim.speed = 1f;
        thisDefenderAnimator.SetBool(Tracker.ST.gameVariables.combatStance_OneHanded, false);
        thisDefenderAnimator.SetBool(Tracker.ST.gameVariables.combatStance_TwoHanded, false);
        thisDefenderAnimator.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
        thisDefenderAnimator.SetFloat(Tracker.ST.gameVariables.moveX, 0f);
        thisDefenderAnimator.SetFloat(Tracker.ST.gameVariables.combatMoveX, 0f);
        
        StartCoroutine(thisDefenderEC.ToggleEnhanceLight(false, 0.5f));
        thisDefenderController.hidden = false;
        combatAbilities.ToggleEntityVisibility(thisDefenderController, true);
        thisDefenderController.isDead = true;
        thisDefenderEC.entityState.dead = true;
        if (thisDefenderEC.isHero)
        {
            Tracker.ST.gameVariables.myVariables.statTracker.deaths += 1;
        }
        // With its collider off and youCanMoveOnMe set, the body no longer blocks movement.
        thisDefenderEC.myCollider.enabled = false;
        thisDefenderController.youCanMoveOnMe = true;
        thisDefenderEntityStats.hitPointsRemainder = 0f;
        thisDefenderEC.ClearDeadCampRoles();
        combatCycler.allLivingEntitiesList.Remove(entityToKill);
        for (int i = 0; i < thisDefenderEntityStats.statChange.Count; i++)
        {
            if (Tracker.ST.gameVariables.globalStatChangesList.Contains(thisDefenderEntityStats.statChange[i]))
            {
                Tracker.ST.gameVariables.globalStatChangesList.Remove(thisDefenderEntityStats.statChange[i]);
            }
        }
        thisDefenderController.weaponOffsetHolder = thisDefenderController.weaponOffsetDeath;
        thisDefenderController.shieldOffsetHolder = thisDefenderController.shieldOffsetDeath;
        thisDefenderController.positionIteration = 1;
        if (combatCycler.allEnemiesList.Contains(thisDefenderController.gameObject) || thisDefenderController.heroSummoned)
        {
            FeatController thisDefenderFC = thisDefenderController.featController;
            if (!thisDefenderController.summoned)
            {
                // Experience = experienceValue × LVL, so 10 at level 4 adds 40; summoned entities
                // give none.
                combatCycler.experienceAccumulation += (thisDefenderEntityStats.experienceValue) * thisDefenderEntityStats.LVL;
            }
            print(combatCycler.allEntitiesList.IndexOf(combatCycler.currentEntity) + " is the number of the current entity");
            if (!combatCycler.deadEnemiesList.Contains(entityToKill))
            {
                combatCycler.deadEnemiesList.Add(entityToKill);
            }
            combatCycler.enemiesList.Remove(entityToKill);
            combatCycler.enemiesCControllers.Remove(thisDefenderController);
            if (thisDefenderController.summoned)
            {
                combatCycler.heroesList.Remove(entityToKill);
            }
            if (!thisDefenderController.heroSummoned)
            {
                Tracker.ST.gameVariables.myVariables.statTracker.totalMonstersDefeated += 1;
            }
            yield return new WaitForSeconds(0.05f);
            // A freezing kill on an enemy whose body type is not Fire leaves it frozen and
            // petrified under a chilled effect, instead of playing the death animation.
            if (isFrozen && thisDefenderController.featController.m_BodyType.ToString() != "Fire")
            {
                print("Attempting to keep frozen");
                thisDefenderEntityStats.frozen = true;
                thisDefenderEntityStats.permanentFreeze = true;
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.elementalHits1[4], 1 * Tracker.ST.settingsController.masterSoundVolume);
                EffectController newController = UnityEngine.Object.Instantiate((GameObject)Resources.Load("Prefabs/Effects/chilled_1-1"), entityToKill.transform.position, Quaternion.identity).GetComponent<EffectController>();
                newController.transform.SetParent(entityToKill.transform);
                newController.transform.localPosition = Vector3.zero;
                newController.layerPositionMatcher.myHost = entityToKill;
                newController.layerPositionMatcher.myHostSpriteRenderer = thisDefenderController.mySpriteRenderer;
                newController.entityOutlineRenderer.sprite = thisDefenderController.entityController.mySprites[239];
                newController.entityOutlineRenderer.flipX = thisDefenderController.entityStats.entityController.mySpriteRenderer.flipX;
                newController.SetEffectType("Ice");
                newController.entityOutlineRenderer.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, newController.effectColor);
                newController.entityOutlineRenderer.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, thisDefenderEntityStats.outlineFillAmount);
                thisDefenderAnimator.SetBool(Tracker.ST.gameVariables.inCombatStance, false);
                thisDefenderAnimator.SetBool(Tracker.ST.gameVariables.petrified, true);
                thisDefenderController.entityStats.frozen = true;
            }
            else
            {
                thisDefenderAnimator.SetBool(Tracker.ST.gameVariables.isDead, true);
            }

            thisDefenderController.entityController.waterOverlay.enabled = true;
        }
        else
        {
            combatCycler.deadHeroesList.Add(entityToKill);
            combatCycler.heroesList.Remove(entityToKill);
            uiController.ui_playerSlots[thisDefenderEntityStats.partyIndex].GetComponent<Image>().color = partyController.deadTint;
            if (thisDefenderController.weaponController != null && thisDefenderController.weaponController.torchWeapon)
            {
                combatCycler.DropTorch();
            }
            yield return new WaitForSeconds(0.05f);
            // A hero plays the death animation only if its hit points are still 0 after the short
            // wait.
            if (thisDefenderEntityStats.totalHitPoints <= 0)
            {
                thisDefenderAnimator.SetBool(Tracker.ST.gameVariables.isDead, true);
            }
        }
        print(entityToKill + " is about to have it's z moved back!!!!");
        // Pushes the body 0.1 back on z and lowers its sorting order by its turn-list index minus
        // 1, so index 4 lowers it by 3.
        entityToKill.transform.position = new Vector3(entityToKill.transform.position.x, entityToKill.transform.position.y, entityToKill.transform.position.z + 0.1f);
        if (combatCycler.allEntitiesList.Contains(entityToKill))
        {
            thisDefenderController.mySpriteRenderer.sortingOrder -= combatCycler.allEntitiesList.IndexOf(entityToKill) - 1;
        }
        entityToKill.GetComponent<CombatController>().pos = entityToKill.transform.position;
        entitiesToDie.RemoveAt(entitiesToDie.IndexOf(entityToKill));
        combatCycler.PopulateTurnOrderIcons();
        print("Ward Damage: " + wardDamage.ToString());
        // When ward damage killed the entity whose turn it is, that turn is skipped after one
        // second.
        if (wardDamage)
        {
            if (entityToKill == combatCycler.currentEntity)
            {
                if (combatCycler.heroesList.Contains(entityToKill) || combatCycler.deadHeroesList.Contains(entityToKill))
                {
                    print("WHAT THE QWHAT");
                    yield return new WaitForSeconds(1);
                    combatCycler.SkipTurn();
                    combatCycler.currentEntityController.isMoving = false;
                }else if (combatCycler.deadEnemiesList.Contains(entityToKill))
                {
                    yield return new WaitForSeconds(1);
                    combatCycler.SkipTurn();
                    combatCycler.currentEntityController.isMoving = false;
                }
            }
        }
        // Clears the ward flags and the kill flag once the death is complete.
        wardDamage = false;
        Tracker.ST.wardMasterController.usingWard = false;
        thisDefenderController.inKillProcess = false;
    }

    /// <summary>
    /// Marks the defender as flanked when an ally of the attacker stands within 2.9 units and a
    /// linecast on attackMask from the attacker to that ally first hits the defender's buffer
    /// collider, placing the defender between them. A CannotBeFlanked trait ends the check at once.
    /// Heroes look for other living heroes, and enemies for other enemies.
    /// </summary>
    private void CheckForFlanking()
    {
        print("Checking Flanking");

        // The defender's buffer is enabled at quarter scale only for these casts and is restored
        // on every exit path.
        defenderEntityStats.myBuffer.SetActive(true);
        defenderEntityStats.myBuffer.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
        for (int i = 0; i < defenderController.featController.allTraits.Count; i++)
        {
            if (defenderController.featController.allTraits[i].actualName == "CannotBeFlanked")
            {
                defenderController.isFlanked = false;
                defenderEntityStats.myBuffer.SetActive(false);
                defenderEntityStats.myBuffer.transform.localScale = new Vector3(1, 1, 1);
                return;

            }
        }
        if (!combatCycler.enemiesList.Contains(attacker))
        {
            foreach (GameObject entity in combatCycler.heroesList)
            {
                if (entity.name != attacker.name && !combatCycler.deadHeroesList.Contains(entity) && !combatCycler.deadHeroesList.Contains(entity) && Vector2.Distance(attacker.transform.position, entity.transform.position) < 2.9f)
                {

                    // The buffer is matched by its name, entityBuffer_ followed by the defender's
                    // name.
                    hit = Physics2D.Linecast(attacker.transform.position, entity.transform.position, attackMask);
                    print("entityBuffer_" + currentDefender.name);
                    if (hit.collider != null && (hit.collider).name == "entityBuffer_" + currentDefender.name)
                    {
                        print("I am flanked!!!!!");
                        defenderController.isFlanked = true;
                    }
                }
            }
        }
        else
        {
            foreach (GameObject enemy in combatCycler.enemiesList)
            {
                if (enemy.name != attacker.name && Vector2.Distance(attacker.transform.position, enemy.transform.position) < 2.9f)
                {


                    hit = Physics2D.Linecast(attacker.transform.position, enemy.transform.position, attackMask);
                    if (hit.collider != null && (hit.collider).name == "entityBuffer_" + currentDefender.name)
                    {
                        defenderController.isFlanked = true;
                    }
                }
            }
        }
        defenderEntityStats.myBuffer.SetActive(false);
        defenderEntityStats.myBuffer.transform.localScale = new Vector3(1, 1, 1);
        print("Defender flanked is: " + defenderController.isFlanked);

    }

    /// <summary>
    /// Sets canBackstab when the angle from defender to attacker lies between 45 and 135 or between
    /// 225 and 315 degrees, both sprites face the same way, and the weapon deals slashing or
    /// piercing damage. The CannotBeBackstabbed trait is read from the defenderController field,
    /// not the parameter, and returns false. Otherwise the method never clears canBackstab; that is
    /// left to InitiateAttempt.
    /// </summary>
    public bool CheckForBackstabbing(GameObject thisDefender, CombatController defController, GameObject thisAttacker, CombatController attController, ItemBase weaponIB)
    {

        for (int i = 0; i < defenderController.featController.allTraits.Count; i++)
        {
            if (defenderController.featController.allTraits[i].actualName == "CannotBeBackstabbed")
            {
                canBackstab = false;
                return false;
            }
        }

        float angle = GF.GetAngleBetweenPoints(thisDefender.transform.position, thisAttacker.transform.position);

        if ((angle >= 45 && angle <= 135) || (angle >= 225 && angle <= 315))
        {
            if (attController.mySpriteRenderer.flipX == defController.mySpriteRenderer.flipX)
            {
                if (weaponIB.m_DamageType.ToString() == "Slashing" || weaponIB.m_DamageType.ToString() == "Piercing" ||
                    weaponIB.m_OtherDamageType.ToString() == "Slashing" || weaponIB.m_OtherDamageType.ToString() == "Piercing")
                {
                    canBackstab = true;
                }
            }
            // A Blunt arrow in slot 5 cancels the backstab within that angle, whatever the
            // weapon's types.
            if (attackerEntityStats.myWornEquipmentIB[5].m_ItemType.ToString() == "Arrow")
            {
                if (attackerEntityStats.myWornEquipmentIB[5].m_DamageType.ToString() == "Blunt")
                {
                    canBackstab = false;
                }
            }
        }

        return canBackstab;
    }

    /// <summary>
    /// Derives the weapon skill name: HandToHandWeapons for natural types, TwoHandedWeapons for a
    /// one-handed weapon held in two hands, otherwise the weapon type plus Weapons.
    /// </summary>
    public void PerformWeaponSkillCheck()
    {
        if (attackerEntityStats._ItemWeapon != null)
        {
            string skillToCheck = "";
            WeaponType thisWeaponType = attackerWeaponIB.m_WeaponType;
            if(thisWeaponType.ToString() == "Teeth" || thisWeaponType.ToString() == "Claws" || thisWeaponType.ToString() == "Slime" || thisWeaponType.ToString() == "Suck")
            {
                skillToCheck = "HandToHandWeapons";
            }else if(thisWeaponType.ToString() == "OneHanded" && attackerWeaponIB.usingTwoHanded)
            {
                skillToCheck = "TwoHandedWeapons";
            }else
            {
                skillToCheck = thisWeaponType.ToString() + "Weapons";
            }
            print("WEAPON SKILL!!!!!!!!: " + skillToCheck);
            // Only attackers outside enemiesList make the skill check, which is scaled by the
            // defender's level.
            if (!combatCycler.enemiesList.Contains(attacker))
            {
                leveler.SkillCheck(attacker, 0, skillToCheck, defenderEntityStats.LVL, false, true);
            }
        }
        else
        {
            EntityStats.NativeWeaponType thisWeaponType = attacker.GetComponent<EntityStats>().m_WeaponType;
        }
    }
    /// <summary>
    /// Runs one ability skill check per action. Names containing Phase are cut at the first
    /// underscore, so a name like Strike_Phase2 checks Strike.
    /// </summary>
    public void PerformAbilitySkillCheck(string abilityName)
    {
        if (madeSkillCheck)
        {
            return;
        }
        if (abilityName.Contains("Phase"))
        {
            abilityName = abilityName.Split('_')[0];
        }
        string skillToCheck = "";
        skillToCheck = abilityName;
        print("ABILITY SKILL!!!!!!!!: " + skillToCheck);
        leveler.AbilityCheck(attacker, 0, skillToCheck, 0, 1, true);
        madeSkillCheck = true;

    }
    /// <summary>
    /// True when a linecast on useMask between the points hits nothing. The result stays in the hit
    /// field, so the caller can read the blocker.
    /// </summary>
    public bool CheckForClearPath(Vector3 startPos, Vector3 endPos, EntityController entityEC, int useMask)
    {
        hit = Physics2D.Linecast(startPos, endPos, useMask);
        if (hit.collider == null)
        {
            print("The path is clear");
            return true;
        }
        else
        {
            print("Blocked by " + hit.collider.name);
            return false;
        }
    }
    /// <summary>
    /// Replaces defenders with every enemy not marked hidden whose collider lies on the segment.
    /// The red line is a debug drawing only.
    /// </summary>
    public void CheckForEnemiesInPath(Vector3 startPos, Vector3 endPos)
    {
        RaycastHit2D[] allHits = Physics2D.LinecastAll(startPos, endPos);
        Debug.DrawLine(startPos, endPos, Color.red);
        defenders.Clear();

        for (int i = 0; i < allHits.Length; i++)
        {
            if (combatCycler.enemiesList.Contains(allHits[i].collider.gameObject) && !allHits[i].collider.gameObject.GetComponent<CombatController>().hidden)
            {
                defenders.Add(allHits[i].collider.gameObject);
            }

        }
    }

    /// <summary>
    /// Resets only the bonus multiplier, between defenders.
    /// </summary>
    public void SubResetValues()
    {
        bonusDamageMult = 1;
    }

    /// <summary>
    /// Resets the per-attacker values at the end of each attacker's action.
    /// </summary>
    public void ResetValues()
    {
        missed = false;
        attackerTypeAdvantage = "";
        attackerTypeAdvantageDmgMult = 1;     
        bonusDamageMult = 1;
        spellBonusMult = 0;
    }
    /// <summary>
    /// Coroutine that waits amountToDelay seconds, then starts EndSpellCasting.
    /// </summary>
    private IEnumerator AddDelay(float amountToDelay)
    {
        yield return new WaitForSeconds(amountToDelay);
        StartCoroutine(combatAbilities.EndSpellCasting(0, true));
    }
    /// <summary>
    /// Returns the positions around targetPos, one per offset in combatCycler.surroundingTiles,
    /// that are usable. A tile counts when the raycast at the tile on checkMask finds nothing or
    /// the current entity, and a linecast from the target to the tile is also clear. A tile
    /// occupied by a dead combatant also counts.
    /// </summary>
    public List<Vector3> GetFreeTiles(Vector3 targetPos, EntityController checkerEC, int checkMask, bool toggleBuffers = true)
    {
        List<Vector3> returnList = new List<Vector3>();
        Vector3 up = Vector3.zero;
        List<Vector3> usePositions = combatCycler.surroundingTiles;
        for (int i = 0; i < usePositions.Count; i++)
        {
            
            if (toggleBuffers)
            {
                EnableEntityBuffers(true, true);
            }
            // With toggleBuffers, living buffers are enabled for this occupancy cast and disabled
            // for the line cast below, so they are re-enabled for each tile.
            hit = Physics2D.Raycast(targetPos + usePositions[i], Vector3.forward, 5, checkMask);
            if ((hit.collider == null || hit.collider.name == combatCycler.currentEntity.name))
            {
                if (toggleBuffers)
                {
                    DisableAllEntityBuffers();
                }
                
               hit = Physics2D.Linecast(targetPos, targetPos + usePositions[i], checkMask);

                if (hit.collider == null && !returnList.Contains(targetPos + usePositions[i]))
                {
                    returnList.Add(targetPos + usePositions[i] + up);
                }
            }
            else
            {
                // An occupied tile is still usable when the collider belongs to a dead combatant.
                CombatController tempCombatCont = hit.collider.gameObject.GetComponent<CombatController>();
                if (tempCombatCont != null && tempCombatCont.isDead && !returnList.Contains(targetPos + usePositions[i]))
                {
                    returnList.Add(targetPos + usePositions[i] + up);
                }
            }


        }
        return returnList;
    }
    /// <summary>
    /// Runs the same tile search as GetFreeTiles, with the same rules for occupancy, line of sight
    /// and dead bodies.
    /// </summary>
    public List<Vector3> GetFreeTilesLimitedScope(Vector3 targetPos, EntityController checkerEC, int checkMask, bool toggleBuffers, float minX, float maxX, float minY, float maxY)
    {
        List<Vector3> returnList = new List<Vector3>();
        Vector3 up = Vector3.zero;
        List<Vector3> usePositions = combatCycler.surroundingTiles;
        for (int i = 0; i < usePositions.Count; i++)
        {
            if (toggleBuffers)
            {
                EnableEntityBuffers(true, true);
            }
            hit = Physics2D.Raycast(targetPos + usePositions[i], Vector3.forward, 5, checkMask);
            if ((hit.collider == null || hit.collider.name == combatCycler.currentEntity.name))
            {
                if (toggleBuffers)
                {
                    DisableAllEntityBuffers();
                }
                
                hit = Physics2D.Linecast(targetPos, targetPos + usePositions[i], checkMask);

                if (hit.collider == null && !returnList.Contains(targetPos + usePositions[i]))
                {
                    returnList.Add(targetPos + usePositions[i] + up);
                }
            }
            else
            {
                CombatController tempCombatCont = hit.collider.gameObject.GetComponent<CombatController>();
                if (tempCombatCont != null && tempCombatCont.isDead && !returnList.Contains(targetPos + usePositions[i]))
                {
                    returnList.Add(targetPos + usePositions[i] + up);
                }
            }


        }
        return returnList;
    }
    /// <summary>
    /// Returns the tile nearest to the rounded start position; on a tie the earlier tile is kept.
    /// It returns (−100, −100, −100) when the list is empty or every tile is 100 or more away.
    /// </summary>
    public Vector3 GetClosestTile(Vector3 startPos, List<Vector3> availableTiles)
    {
        float tileDistance = 100;
        float nearestFloat = 100;
        startPos = Vector3Int.RoundToInt(startPos);
        Vector3 nearestTile = new Vector3(-100, -100, -100);
        for (int i = 0; i < availableTiles.Count; i++)
        {
            tileDistance = Vector2.Distance(availableTiles[i], startPos);
            if (tileDistance < nearestFloat)
            {
                nearestFloat = tileDistance;
                nearestTile = availableTiles[i];
            }
        }
        return nearestTile;
    }
    /// <summary>
    /// Returns the free tile farthest from awayFrom among tiles with x between −8 and 7 and y
    /// between −4 and 4, both bounds exclusive. Occupancy is tested with a raycast at the tile. It
    /// returns (−100, −100, −100) when no tile qualifies.
    /// </summary>
    public Vector3 GetFurthestTile(Vector3 awayFrom, Vector3 startPos, List<Vector3> availableTiles, int checkMask)
    {
        float tileDistance = 100;
        float nearestFloat = 0;
        startPos = Vector3Int.RoundToInt(startPos);
        Vector3 nearestTile = new Vector3(-100, -100, -100);
        for (int i = 0; i < availableTiles.Count; i++)
        {
            if(availableTiles[i].x > -8 && availableTiles[i].x < 7 && availableTiles[i].y > -4 && availableTiles[i].y < 4)
            {
                tileDistance = Vector2.Distance(availableTiles[i], awayFrom);
                if (tileDistance > nearestFloat)
                {
                    hit = Physics2D.Raycast(availableTiles[i], Vector3.forward, 5, checkMask);
                    if(hit.collider == null)
                    {
                        nearestFloat = tileDistance;
                        nearestTile = availableTiles[i];
                    }
                    
                }
            }
        }
        return nearestTile;
    }
    /// <summary>
    /// Picks the free, in-bounds tile farthest from the rounded start. When start and middlePoint
    /// share x, tiles in the start's column are preferred; when they share y, tiles in its row;
    /// otherwise any tile. With start (2, 0) and middle (2, 1), tiles with x = 2 win.
    /// </summary>
    public Vector3 GetOppositeTile(Vector3 startPos, Vector3 middlePoint, List<Vector3> availableTiles, int checkMask)
    {
        float tileDistance = 100;
        float nearestFloat = 0;
        Vector3 nearestTile = new Vector3(-100, -100, -100);
        startPos = Vector3Int.RoundToInt(startPos);
        bool horizontalOpposites = startPos[0] == middlePoint[0];
        bool verticalOpposites = startPos[1] == middlePoint[1];
        List<Vector3> soFarAwayTiles = new List<Vector3>();
        for (int i = 0; i < availableTiles.Count; i++)
        {
            if (availableTiles[i].x > -8 && availableTiles[i].x < 7 && availableTiles[i].y > -4 && availableTiles[i].y < 4)
            {
                tileDistance = Vector2.Distance(availableTiles[i], startPos);
                if (tileDistance > nearestFloat)
                {
                    hit = Physics2D.Raycast(availableTiles[i], Vector3.forward, 5, checkMask);
                    if (hit.collider == null)
                    {
                        if (horizontalOpposites)
                        {
                            if(startPos[0] == availableTiles[i].x)
                            {
                                nearestFloat = tileDistance;
                                nearestTile = availableTiles[i];
                            }
                            else
                            {
                                soFarAwayTiles.Add(availableTiles[i]);
                            }
                        }
                        else if (verticalOpposites)
                        {
                            if (startPos[1] == availableTiles[i].y)
                            {
                                nearestFloat = tileDistance;
                                nearestTile = availableTiles[i];
                            }
                            else
                            {
                                soFarAwayTiles.Add(availableTiles[i]);
                            }
                        }
                        else
                        {
                            nearestFloat = tileDistance;
                            nearestTile = availableTiles[i];
                        }

                    }

                }
            }
        }

        // If no preferred tile was found, the farthest of the set-aside tiles is used instead.
        if(nearestTile[0] == -100)
        {
            for(int i = 0; i < soFarAwayTiles.Count; i++)
            {

                tileDistance = Vector2.Distance(soFarAwayTiles[i], startPos);
                if (tileDistance > nearestFloat)
                {
                    hit = Physics2D.Raycast(soFarAwayTiles[i], Vector3.forward, 5, checkMask);
                    if (hit.collider == null)
                    {
                        nearestFloat = tileDistance;
                        nearestTile = soFarAwayTiles[i];
                    }

                }
            }
        }
        
        return nearestTile;
    }
    /// <summary>
    /// Enables the buffer collider of every living entity, but only when skipDead is true, then
    /// hides the current entity's buffer when skipMine is set. allEntitiesList, allCombatController
    /// and allEntityStats are read by the same index.
    /// </summary>
    public void EnableEntityBuffers(bool skipMine, bool skipDead)
    {
        for (int i = 0; i < combatCycler.allEntitiesList.Count; i++)
        {
            if (!combatCycler.allCombatController[i].isDead)
            {
                if (skipDead)
                {
                    combatCycler.allEntityStats[i].myBuffer.SetActive(true);
                }
            }
        }
        if (skipMine)
        {
            combatCycler.currentEntity.GetComponent<EntityStats>().myBuffer.SetActive(false);
        }
        
    }
    /// <summary>
    /// Disables every buffer. With skipMine, the current entity's buffer is turned back on.
    /// </summary>
    public void DisableAllEntityBuffers(bool skipMine = false)
    {
        for (int i = 0; i < combatCycler.allEntitiesList.Count; i++)
        {
            combatCycler.allEntityStats[i].myBuffer.SetActive(false);
        }
        if (skipMine)
        {
            combatCycler.currentEntity.GetComponent<EntityStats>().myBuffer.SetActive(true);
        }
    }

    

    /// <summary>
    /// Ends every non-permanent status, newest first. For non-heroes it then sets frozen from
    /// isFrozen and restores petrified to its value before the clear, so a freezing kill can keep
    /// the body frozen.
    /// </summary>
    public void RemoveAllStatChanges(EntityStats target, bool isFrozen)
    {
        bool wasFrozen = isFrozen;
        bool wasPetrified = target.entityController.entityState.petrified;
        if (target.statChange.Count > 0)
        {
            CombatController thisDefenderCombatController = target.gameObject.GetComponent<CombatController>();
            for (int i = target.statChange.Count - 1; i > -1; i--)
            {
                if (target.statChange[i] != null)
                {
                    if (!target.statChange[i].SB.permanent)
                    {
                        target.statChange[i].ReturnStatsToNormal();
                    }
                }
            }
        }
        if (!combatCycler.heroesList.Contains(target.gameObject))
        {
            target.frozen = wasFrozen;
            target.entityController.entityState.petrified = wasPetrified;
        }
    }

    /// <summary>
    /// Same search as GetFreeTiles for the target's position, with buffers always toggled and each
    /// free tile logged.
    /// </summary>
    public List<Vector3> GetFreeTilesMaxRange(GameObject target, EntityController checkerEC, int checkMask)
    {
        Vector3 thisTarget = target.transform.position;
        List<Vector3> returnList = new List<Vector3>();
        Vector3 up = Vector3.zero;
        List<Vector3> usePositions = combatCycler.surroundingTiles;
        for (int i = 0; i < usePositions.Count; i++)
        {
                EnableEntityBuffers(true, true);

            hit = Physics2D.Raycast(thisTarget + usePositions[i], Vector3.forward, 5, checkMask);
            if ((hit.collider == null || hit.collider.name == combatCycler.currentEntity.name))
            {
                DisableAllEntityBuffers();
                hit = Physics2D.Linecast(thisTarget, thisTarget + usePositions[i], checkMask);
                if (hit.collider == null)
                {
                    if (!returnList.Contains(thisTarget + usePositions[i]))
                    {
                        returnList.Add(thisTarget + usePositions[i] + up);
                    }
                    print("GetFreeTiles: " + (thisTarget + usePositions[i]).ToString() + up.ToString() + " is FREE");
                }
            }
            else
            {
                CombatController tempCombatCont = hit.collider.gameObject.GetComponent<CombatController>();
                if (tempCombatCont != null && tempCombatCont.isDead)
                {
                    if (!returnList.Contains(thisTarget + usePositions[i]))
                    {
                        returnList.Add(thisTarget + usePositions[i] + up);
                    }
                    print("GetFreeTiles: " + thisTarget + usePositions[i] + up + " is FREE");
                }
            }


        }
        return returnList;
    }

    /// <summary>
    /// After 0.35 s, a stun ability against a living defender makes an ability check against
    /// resistPhysical. On success, a StatChange component is added and configured as the stun. It
    /// reads currentDefender and defenderEntityStats after the wait.
    /// </summary>
    public IEnumerator CheckForStun(AbilityBase thisAbility)
    {
        if(thisAbility == null)
        {
            yield break;
        }
        yield return new WaitForSeconds(0.35f);
        if (thisAbility.stun)
        {
            if (defenderEntityStats.totalHitPoints > 0)
            {
                print("Attempting Stun");
                if (leveler.AbilityCheck(combatCycler.currentEntity, defenderEntityStats.resistPhysical, thisAbility.skillName, 0, 1, false))
                {
                    print("Stunned");
                    SpriteRenderer newImage = GF.GenerateBuffDebuff("debuff_stun", defenderEntityStats.entityController.combatController);
                    currentDefender.AddComponent<StatChange>();
                    // Expects the component added just above to appear as the last entry of
                    // statChange.
                    StatChange stunChange = defenderEntityStats.statChange[defenderEntityStats.statChange.Count - 1];
                    stunChange.attachedTo = currentDefender;
                    stunChange.SB.stunned = 1 * Mathf.Clamp(thisAbility.skill_Lvl, 1, thisAbility.cappedLevel);
                    // Stun strength is the level clamped between 1 and cappedLevel; the duration
                    // is 1 plus a leveling curve of that level.
                    stunChange.SB.statTimer = 1 + GF.GetLevelingCurve(1.25f, (int)(1 * Mathf.Clamp(thisAbility.skill_Lvl, 1, thisAbility.cappedLevel)), 1, 9999);
                    stunChange.buffController = combatCycler.buffController;
                    stunChange.icons.Add(newImage);
                    stunChange.SB.statChangeTitle = "Stunned";
                    stunChange.Initiate();
                }
            }
        }
    }

    /// <summary>
    /// Returns 1 when the attacker meets the weapon's strength and agility requirements, or falls
    /// short of the one-handed strength need but meets the two-handed one. Otherwise the result
    /// drops by 0.1 per missing strength point, and by another 0.1 with a shield. A requirement of
    /// 16 with modStrReq 0 against STR 13 gives 0.7, or 0.6 with a shield.
    /// </summary>
    public float GetWeaponSTRPenalty(EntityStats attackerStats)
    {
        float penaltyMode = 1;
        float totalSTR = attackerStats.totalSTR;
        // Adds an empty modifier when the weapon has none, so index 0 can be read; this changes
        // the item's modifier list.
        if(attackerWeaponIB.itemAttributeModifiers.Count == 0)
        {
            print("Added attribute modifier");
            attackerWeaponIB.itemAttributeModifiers.Add(new ItemAttributeModifier());
        }
        if (totalSTR < attackerWeaponIB.strReq - attackerWeaponIB.itemAttributeModifiers[0].modStrReq || attackerStats.totalAGI < attackerWeaponIB.agiReq)
        {
            print("Cannot use this weapon one-handed");
            if (attackerStats.totalSTR < attackerWeaponIB.strReq - attackerWeaponIB.itemAttributeModifiers[0].modStrReq && totalSTR >= attackerWeaponIB.strReqTwoHanded - attackerWeaponIB.itemAttributeModifiers[0].modStrReq)
            {
                print("Can using this weapon two-handed");
                print(attackerStats.name);
                return penaltyMode;
            }
            else
            {
                print("Cannot use this weapon two-handed either");
                // When only agility falls short, the strength gap is zero or negative, so the
                // result stays at 1 or above and DealDamage applies no reduction.
                penaltyMode -= ((attackerWeaponIB.strReq - attackerWeaponIB.itemAttributeModifiers[0].modStrReq - totalSTR) ) * 0.1f;
                if(attackerStats._ItemShield != null && attackerStats._ItemShield.name != "blank_item")
                {
                    penaltyMode -= 0.1f;
                    print("Using a shield as well");
                }
            }
        }

        return penaltyMode;
        
    }

    /// <summary>
    /// Returns 1 plus every bonus that matches the defender: the attacker's type advantage for an
    /// enemy defender, then each worn item's modMonsterType entries, then each status's
    /// modMonsterType. A match is the defender's primary or secondary type, display name, body
    /// type, Big or Normal, Flying or Walking, or Summoned for a summoned defender. An advantage of
    /// 0.5 plus a ring bonus of 0.25 gives 1.75.
    /// </summary>
    public float CalculateTypeMult(List<ItemBase> itemsToCheck)
    {
        float typeMult = 1;
        string defenderType = defenderController.featController.m_CreatureType.ToString();
        print("Defender Type: " + defenderType);
        string defenderSecondaryType = defenderController.featController.m_CreatureTypeSecondary.ToString();
        print("Secondary Defender Type: " + defenderSecondaryType);
        bool isSummoned = defenderController.summoned;
        print("Secondary Defender Type: " + defenderSecondaryType);
        string defenderName = defenderController.entityStats.displayName;
        print("Defender Name: " + defenderName);
        string defenderBody = defenderController.featController.m_BodyType.ToString();
        print("Defender Body: " + defenderBody);
        string defenderSize = "Normal";
        string flyingOrWalking = "Walking";
        if (defenderController.entityStats.isBig)
        {
            defenderSize = "Big";
        }
        if (defenderController.entityStats.isFlying)
        {
            flyingOrWalking = "Flying";
        }
        print("Defender Size: " + defenderSize);
        print("Defender Flying: " + flyingOrWalking);
        if (combatCycler.enemiesList.Contains(currentDefender))
        {

            // The type advantage counts only against defenders in enemiesList.
            if (attackerTypeAdvantage == defenderType || attackerTypeAdvantage == defenderSecondaryType)
            {
                typeMult += attackerTypeAdvantageDmgMult;
            }
        }

        // The passed list is cleared and refilled with every worn item, so its contents on entry
        // are discarded and the caller's list is changed.
        itemsToCheck.Clear();
        for (int i = 0; i < attackerEntityStats.myWornEquipment.Count; i++)
        {
            if (attackerEntityStats.myWornEquipment[i] != null && attackerEntityStats.myWornEquipment[i].name != "blank_item")
            {
                ItemBase itemBase = attackerEntityStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase;
                itemsToCheck.Add(attackerEntityStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase);

            }
        }

        for (int j = 0; j < itemsToCheck.Count; j++)
        {
            for (int i = 0; i < itemsToCheck[j].itemAttributeModifiers.Count; i++)
            {
                if (itemsToCheck[j].itemAttributeModifiers[i].modMonsterType != null)
                {
                    for (int z = 0; z < itemsToCheck[j].itemAttributeModifiers[i].modMonsterType.Count; z++)
                    {
                        string thisMonsterType = itemsToCheck[j].itemAttributeModifiers[i].modMonsterType[z];
                        if (thisMonsterType == defenderType || thisMonsterType == defenderSecondaryType || thisMonsterType == defenderName
                            || thisMonsterType == defenderBody || thisMonsterType == defenderSize || thisMonsterType == flyingOrWalking || (thisMonsterType == "Summoned" && isSummoned))
                        {
                            typeMult += itemsToCheck[j].itemAttributeModifiers[i].modMonsterTypeMult[z];
                        }
                        print(itemsToCheck[j].itemAttributeModifiers[i].modMonsterTypeMult[z]);
                        print(typeMult);
                        print("Monster Mod Type: " + thisMonsterType);
                    }

                }
            }
        }
        for (int j = 0; j < attackerEntityStats.statChange.Count; j++)
        {
            if (attackerEntityStats.statChange[j] != null)
            {
                if (attackerEntityStats.statChange[j].SB.modMonsterType != null)
                {
                    {
                        string thisMonsterType = attackerEntityStats.statChange[j].SB.modMonsterType;
                        if (thisMonsterType == defenderType || thisMonsterType == defenderSecondaryType || thisMonsterType == defenderName
                            || thisMonsterType == defenderBody || thisMonsterType == defenderSize || thisMonsterType == flyingOrWalking || (thisMonsterType == "Summoned" && isSummoned))
                        {
                            typeMult += attackerEntityStats.statChange[j].SB.modMonsterTypeMult;
                        }
                    }

                }
            }
        }
        return typeMult;
    }

    /// <summary>
    /// Returns 0 in either of two cases: the defender is an enemy whose primary type is Incorporeal
    /// and matches the attacker's type advantage, or a worn item or attacker status lists
    /// Incorporeal and the defender's primary type, name, body, size or movement label is
    /// Incorporeal. Otherwise it returns 1. DealDamage multiplies the defender's physical damage
    /// resistance by this value. Like CalculateTypeMult, it clears and refills the passed list.
    /// </summary>
    public float CheckForIncorporealNullification(List<ItemBase> itemsToCheck)
    {
        string defenderType = defenderController.featController.m_CreatureType.ToString();
        string defenderSecondaryType = defenderController.featController.m_CreatureTypeSecondary.ToString();
        bool isSummoned = defenderController.summoned;
        string defenderName = defenderController.entityStats.displayName;
        string defenderBody = defenderController.featController.m_BodyType.ToString();
        string defenderSize = "Normal";
        string flyingOrWalking = "Walking";
        if (defenderController.entityStats.isBig)
        {
            defenderSize = "Big";
        }
        if (defenderController.entityStats.isFlying)
        {
            flyingOrWalking = "Flying";
        }
        if (combatCycler.enemiesList.Contains(currentDefender))
        {

            // The advantage case requires the defender's primary type, not the secondary one, to
            // be Incorporeal.
            if (attackerTypeAdvantage == defenderType || attackerTypeAdvantage == defenderSecondaryType)
            {
                if(defenderType == "Incorporeal")
                {
                    return 0;
                }             
            }
        }

        itemsToCheck.Clear();
        for (int i = 0; i < attackerEntityStats.myWornEquipment.Count; i++)
        {
            if (attackerEntityStats.myWornEquipment[i] != null && attackerEntityStats.myWornEquipment[i].name != "blank_item")
            {
                ItemBase itemBase = attackerEntityStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase;
                itemsToCheck.Add(attackerEntityStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase);

            }
        }

        for (int j = 0; j < itemsToCheck.Count; j++)
        {
            for (int i = 0; i < itemsToCheck[j].itemAttributeModifiers.Count; i++)
            {
                if (itemsToCheck[j].itemAttributeModifiers[i].modMonsterType != null)
                {
                    for (int z = 0; z < itemsToCheck[j].itemAttributeModifiers[i].modMonsterType.Count; z++)
                    {
                        string thisMonsterType = itemsToCheck[j].itemAttributeModifiers[i].modMonsterType[z];
                        if (thisMonsterType == defenderType || thisMonsterType == defenderName
                            || thisMonsterType == defenderBody || thisMonsterType == defenderSize || thisMonsterType == flyingOrWalking || thisMonsterType == "Summoned")
                        {
                            if(thisMonsterType == "Incorporeal")
                            {
                                return 0;
                            }
                        }
                    }

                }
            }
        }
        for (int j = 0; j < attackerEntityStats.statChange.Count; j++)
        {
            if (attackerEntityStats.statChange[j] != null)
            {
                if (attackerEntityStats.statChange[j].SB.modMonsterType != null)
                {
                    {
                        string thisMonsterType = attackerEntityStats.statChange[j].SB.modMonsterType;
                        if (thisMonsterType == defenderType || thisMonsterType == defenderName
                            || thisMonsterType == defenderBody || thisMonsterType == defenderSize || thisMonsterType == flyingOrWalking || thisMonsterType == "Summoned")
                        {
                            if (thisMonsterType == "Incorporeal")
                            {
                                return 0;
                            }
                        }
                    }

                }
            }
        }
        return 1;
    }
    #endregion Attempt Sub-Functions
}
