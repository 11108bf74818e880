/*
 * Holds one entity's base attributes, equipment slots, loadout and drop lists, and the combat
 * figures derived from them, and rebuilds those figures whenever gear or status effects change.
 * CalculateEquipmentBonuses runs the rebuild in a fixed order. It zeroes every mod accumulator,
 * rebuilds the worn list from the slot fields, attaches temporary set modifiers, then sums each
 * usable item's modifiers and each active StatChange through TallyAttributeModifiers and
 * AddApplicableIcon. RecalculateStats then turns base, enhanced and mod values into totals, HP/MP,
 * resistances and level caps, and ends in CheckForSTRReqFailures, which can start the whole pass
 * again when an item's usability flips. Monsters also get level-based HP/MP and optional
 * difficulty scaling from LevelMonster during Awake.
 */
using System.Collections.Generic;

using UnityEngine;

public class EntityStats : MonoBehaviour
{
    /// <summary>
    /// Whatever is assigned to uiController in the inspector is replaced in Awake by the one held
    /// on Tracker.ST.
    /// </summary>
    public UIController uiController;
    public EntityController entityController;
    public CommentController commentController;
    /// <summary>
    /// RecalculateStats copies totalMND and the max ability and spell level mods into heroBase, and
    /// AssignTraits reads its trait list.
    /// </summary>
    public HeroBase heroBase;
    /// <summary>
    /// Rebuilt on each equipment pass from the weapon slot's type name plus "Weapons", for example
    /// "TwoHandedWeapons". Claws and Teeth weapons become "HandToHandWeapons".
    /// </summary>
    public string weaponType = "";
    /// <summary>
    /// Scratch list that FlushIcons fills with icon objects and then destroys. It is cleared at the
    /// start of each flush.
    /// </summary>
    public List<GameObject> destroyUs = new List<GameObject>();
    /// <summary>
    /// For non-monsters, LVL multiplies the per-level HP and MP. For monsters it sets how many
    /// leveler steps LevelMonster adds. It is also added straight into toHit and dodge.
    /// </summary>
    public float LVL;
    /// <summary>
    /// Number of extra levels LevelExtra adds on top of LVL. A fractional value still adds whole
    /// leveler steps, because the loop runs while the counter is below it.
    /// </summary>
    public float alternateLVLMod;
    public int startingLVL;
    /// <summary>
    /// Each attribute comes as a set of four. The plain value is the base. The enhanced value is
    /// kept as it is. The mod value is zeroed and re-summed on every equipment pass. The total is
    /// base + enhanced + mod, clamped to 1..10000.
    /// </summary>
    public float STR;
    public float enhancedSTR;
    public float totalSTR;
    public float modSTR;
    public float AGI;
    public float enhancedAGI;
    public float totalAGI;
    public float modAGI;
    public float SPI;
    public float enhancedSPI;
    public float totalSPI;
    public float modSPI;
    public float MND;
    public float enhancedMND;
    public float totalMND;
    public float modMND;
    public float RES;
    public float enhancedRES;
    public float totalRES;
    public float modRES;
    public float SPD;
    public float enhancedSPD;
    public float totalSPD;
    public float modSPD;
    public float outlineFillAmount = 20;

    public bool repeatSpells = true;
    public float maxBruteSize = 1;
    public int numberOfActions = 1;

    public enum NativeDamageType { Slashing = 1, Piercing = 2, Blunt = 3, Acid = 4 }
    public enum NativeSecondaryDamageType { None = 0, Earth = 1, Fire = 2, Ice = 3, Shock = 4, Poison = 5, Acid = 6 }
    public enum NativeWeaponType { HandToHand = 0, OneHanded = 2, TwoHanded = 3, Ranged = 4, Claws = 5, Teeth = 6, Slime = 7 }
    public enum NaturalFormationType { Random = 0, Front = 1, Rear = 2, Set = 3}
    public enum NaturalEntryType { Static = 0, Move = 1, Leap = 2}

    public NativeWeaponType m_WeaponType;
    public NativeDamageType m_DamageType;
    public NativeSecondaryDamageType m_SecondaryDamageType;
    public NaturalFormationType m_FormationType;
    public NaturalEntryType m_EntryType;
    public string naturalWeapon;
    public float minDamage;
    public float maxDamage;
    public float secondaryMinDamage;
    public float secondaryMaxDamage;
    public float naturalRange;
    public float iconSize = 1; // character height divider for monsters to make boss monsters larger than a normal size
    public float rimLightMoveSpeed = 1;
    /// <summary>
    /// LevelMonster multiplies maxHP by this only when LVL is not 1. LevelExtra multiplies only the
    /// added HP. MP is never scaled by it.
    /// </summary>
    public float hitPointModifier = 1;

    public string displayName;

    public int partyIndex;
    public List<string> myEquipment;
    public Transform myItemsForSaleHolder;
    public List<string> myStartingTraits = new List<string>();
    public List<string> myQuickChoices;
    public List<string> myStartingAbilities;
    public List<string> myRevisedStartingAbilities;
    public List<string> myStartingSpells;
    public List<string> myStartingSkillValues;
    public List<string> lockedSkills;
    public List<string> mySkillPriorities;

    public string specialAbilityName;

    [TextArea()]
    public string specialAbilityText;

    public GameObject equipmentHolder;
    public GameObject mySkillsHolder;
    /// <summary>
    /// Several methods address mySkills by position rather than by name: indices 0 to 2 always, and
    /// 3 to 14 only when the list is long enough. The order of this list therefore matters.
    /// </summary>
    public SkillsHolder skillsHolder;
    /// <summary>
    /// Active effects summed on every equipment pass. Null entries are skipped, and the stunned,
    /// frozen, rooted, silenced and blind flags are recomputed from these entries alone.
    /// </summary>
    public List<StatChange> statChange = new List<StatChange>();
    public List<StatChangeBase> statChangeBase = new List<StatChangeBase>();
    public float experienceValue = 1;
    public List<string> initialItems;
    public List<string> weaponSelection;
    public List<string> shieldSelection;
    public int shieldChance;
    public List<string> armorSelection;
    public int armorChance;
    public int extraGoldCarried;
    public List<string> alwaysItemDrops;
    public List<string> commonItemDrops;
    public List<string> uncommonItemDrops;
    public List<string> rareItemDrops;
    public List<string> uniqueItemDrops;
    public List<string> excludeFromDrops; // This is what we're removing from consideration

    /// <summary>
    /// Rebuilt by CalculateWornEquipment in a fixed slot order: back, head, neck, weapon, chest,
    /// shield, spellbook, waist, hands, trinket, feet, finger. Index 3 is therefore the weapon
    /// wherever the code reads myWornEquipmentIB[3].
    /// </summary>
    public List<GameObject> myWornEquipment = new List<GameObject>();
    /// <summary>
    /// Kept index-aligned with myWornEquipment and filled with blank ItemBase objects when empty. A
    /// slot that is empty in the current pass keeps whatever ItemBase that index held before.
    /// </summary>
    public List<ItemBase> myWornEquipmentIB = new List<ItemBase>();
    public List<GameObject> myCarriedItems = new List<GameObject>();
    /// <summary>
    /// Scratch reference overwritten by each TallyAttributeModifiers call to the modifier being
    /// tallied.
    /// </summary>
    public ItemAttributeModifier currentItemMods;
    public ItemHolder currentItemHolder;
    /// <summary>
    /// Set by CalculateCharms to the ItemBase of the charm being tallied.
    /// </summary>
    public ItemBase currentItemBase;

    [Header("BOOLS")]
    public bool otherObject = false;
    public bool isBoss;
    public bool tauntShake;
    public bool isHumanoid;
    public bool isAnimal;
    public bool isMonster;
    public bool alwaysIdling;
    public bool isFlying;
    public bool isBig;
    public bool pixel64;
    public bool useTwoHandedAsOne;
    public bool resistKnockback;
    public bool repeatAbilities;

    public WeaponController myWeaponController;
    //ALWAYS CHECK PIVOT FOR THESE!!!!!!!!
    [Header("BODY SLOTS")]
    public GameObject _ItemSwap1;
    public GameObject _ItemSwap2;
    public GameObject _ItemBack;
    public GameObject _ItemHead;
    public GameObject _ItemNeck;
    public GameObject _ItemWeapon;
    public GameObject _ItemChest;
    public GameObject _ItemShield;
    public GameObject _ItemSpellBook;
    public GameObject _ItemWaist;
    public GameObject _ItemHands;
    public GameObject _ItemTrinket;
    public GameObject _ItemFeet;
    public GameObject _ItemFinger;
    public Transform myCarriedHolder;

    [Header("STATS")]
    public float hitPointBase; //added at start and then based on leveling, LVL must be one
    /// <summary>
    /// Recomputed in RecalculateStats as hitPointBase plus the RES/STR term, clamped to 1..9999.
    /// LevelMonster adds it once per level above 1, and LevelExtra once per extra level.
    /// </summary>
    public float hitPointLeveler;
    /// <summary>
    /// maxHP is the level-based maximum. totalMaxHP adds modMaxHP to it, and totalHitPoints adds
    /// modHitPoints to hitPoints.
    /// </summary>
    public float maxHP;
    public float hitPoints;
    public float totalMaxHP;
    public float totalHitPoints;
    public float modHitPoints;
    /// <summary>
    /// Reset to zero in Awake for every object not named "Player".
    /// </summary>
    public float hitPointsRemainder;

    public bool freeMagic = false;
    public float magicPointBase; //added at start and then based on leveling, LVL must be one
    /// <summary>
    /// Works like hitPointLeveler, but uses MND and SPI in place of RES and STR.
    /// </summary>
    public float magicPointLeveler;
    public float maxMP;
    public float manaPoints;
    public float totalMaxMP;
    public float totalManaPoints;
    public float modManaPoints;
    public float manaPointsRemainder;

    public Color magicColor;
    public Color textColor;

    //ALWAYS CHECK PIVOT FOR THESE!!!!!!!!
    public float willpower;
    public float reflex;
    public float initiative;
    public float rolledInitiative;
    public float movementRate;
    public float flanking = 0;
    public float backstab = 0;
    public float experiencePoints = 0;
    /// <summary>
    /// LevelCharacter passes this count to GF.DistributeSkillPoints.
    /// </summary>
    public int skillPoints = 12;
    public int abilityPoints = 0;
    public int traitPoints = 0;
    public float resistPhysical;
    public float resistFear;
    public float resistMind;
    public float resistMagic;
    public float resistEarth;
    public float resistFire;
    public float resistIce;
    public float resistShock;
    public float resistAcid;
    public float resistPoison;
    public float resistHoly;
    public float resistEvil;
    public float resistAlteration;
    public float resistSlashing;
    public float resistPiercing;
    public float resistBlunt;
    public float resistStaff;
    public float resistSword;
    public float resistAxe;
    public float resistBow;
    public float resistClub;
    public float resistHammer;
    public float resistReach;
    public float resistPhysicalDamage;
    public float itemRarity = 0;
    //STATS that can be affected by items
    public float toHit; //hit calculations during battle, based on ToHit
    public float dodge; //dodge value to help against hit calculation for enemies
    public float defense; //dodge value to help against hit calculation for enemies
    /// <summary>
    /// Reset to zero each equipment pass, then increased by modDefense in RecalculateStats. Defense
    /// is round(totalRES / 10) plus this value.
    /// </summary>
    public float totalledDefense;
    public float modDefense;
    /// <summary>
    /// The sum over usable worn items of armorRating + armorBoost, plus modArmorRating from
    /// RecalculateStats.
    /// </summary>
    public float armorRating; //dodge value to help against hit calculation for enemies
    public float modCriticalRate = 0;
    public float modCriticalMultiplier = 0;
    public float modMinDmg;
    public float modMaxDmg;
    public float lifeSteal; //health recovered based on percent of damage done
    public float manaSteal; //mana recovered based on percent of damage done
    public float findGold;
    public float findGems;
    public float modDigChance;
    public float modLearnChance;
    /// <summary>
    /// Reset to 1 rather than 0, so additive item and effect values stack on a base of 1.
    /// </summary>
    public float modItemMultiplier;
    public float modMaxAbilityLvl;
    public float modMaxSpellLvl;
    public float modManaCostReduction;
    public float modManaShield;
    public float modParry;

    //ALWAYS CHECK PIVOT FOR THESE!!!!!
    [Header("MOD VALUES")]
    public float modMaxHP;
    public float modMaxMP;
    public float modWillpower;
    public float modReflex;
    public float modResistSlashing;
    public float modResistPiercing;
    public float modResistBlunt;
    public float modResistPhysical = 0;
    public float modResistFear = 0;
    public float modResistMind = 0;
    public float modResistMagic = 0;
    public float modResistEarth;
    public float modResistFire;
    public float modResistIce;
    public float modResistShock;
    public float modResistAcid;
    public float modResistPoison;
    public float modResistEvil;
    public float modResistAlteration;
    public float modResistStaff = 0;
    public float modResistSword = 0;
    public float modResistAxe = 0;
    public float modResistBow = 0;
    public float modResistClub = 0;
    public float modResistHammer = 0;
    public float modResistReach = 0;
    public float modResistPhysicalDamage = 0;
    //STATS that can be affected by items
    public float modInitiative = 0f;
    public float modMovementRate = 0f;
    public float modFlanking = 0f;
    public float modBackstab = 0f;
    public float modToHit; //hit calculations during battle, based on ToHit
    public float modDodge; //dodge value to help against hit calculation for enemies
    public float modArmorRating; //dodge value to help against hit calculation for enemies
    public float weaponSkill;
    public float modRange = 0;
    public float modSpellRange = 0;
    public float modHealthRegen = 0;
    public float modManaRegen = 0;

    [Header("WEAPON VULNERABILITIES")]
    public float vulnerabilityToWeaponAxe;
    public float vulnerabilityToWeaponSword;
    public float vulnerabilityToWeaponStaff;
    public float vulnerabilityToWeaponBow;

    [Header("SPELL TYPE MODIFIERS")]
    public float modDestructionMagic = 0;
    public float modBindingMagic = 0;
    public float modProtectionMagic = 0;
    public float modSummoningMagic = 0;
    public float modTravellingMagic = 0;
    public float modTransmutationMagic = 0;
    public float modTransferenceMagic = 0;

    [Header("SETS")]
    public List<string> setNames = new List<string>();

    [Header("ASSORTED")]
    public GameObject myBuffer;
    public GameObject secondaryBuffer;
    /// <summary>
    /// The starting value of 100 lasts only until the first equipment pass zeroes it.
    /// RecalculateStats adds 100 to holy resistance separately.
    /// </summary>
    public float modResistHoly = 100;
    public List<string> potentialActions;
    public List<string> patternActions = new List<string>();
    public int patternIndex;
    public int patternIndexBase;
    /// <summary>
    /// The five status flags below are overwritten on each equipment pass from the current
    /// StatChange list. A value written directly lasts only until the next pass.
    /// </summary>
    public bool rooted;
    public bool stunned;
    public bool frozen;
    public bool permanentFreeze;
    public bool silenced;
    public bool blind;
    public bool extremeKnockback;
    public bool extremePull;
    public bool cannotBeStunned;
    public bool cannotBeEngulfed;
    public bool cannotBeFrozen;
    public bool cannotBeChilled;
    public bool cannotBeRooted;
    public bool cannotBeSilenced;
    public bool cannotBeBlinded;
    /// <summary>
    /// Also read by RecalculateStats, which divides a monster's movement rate by the difficulty
    /// scale when this is set.
    /// </summary>
    public bool usedDifficulty;  // Save for later to not do it to the stats again
    public bool canBeBrute;
    public bool canJoinParty;


    /// <summary>
    /// Startup order matters. The equipment pass runs before LevelMonster because RecalculateStats
    /// is where hitPointLeveler and magicPointLeveler are computed, and LevelMonster reads them.
    /// </summary>
    public void Awake()
    {
        if (otherObject == true)
        { return; }

        // Adds one blank ItemBase per worn entry so the two lists can be indexed together. If
        // myWornEquipment is also empty here, nothing is added, and the same guard in
        // CalculateWornEquipment fills the list later.
        if (myWornEquipmentIB.Count == 0)
        {
            for (int i = 0; i < myWornEquipment.Count; ++i)
            { myWornEquipmentIB.Add(new ItemBase()); }
        }

        // Taken before the "Player" check, so that object still gets its UI reference.
        uiController = Tracker.ST.uiController;

        // An object named exactly "Player" stops here. It gets no equipment pass, no remainder
        // reset and no monster leveling in Awake, though Start still runs its pass.
        if (gameObject.name == "Player")
        { return; }

        CalculateEquipmentBonuses();

        hitPointsRemainder = 0;
        manaPointsRemainder = 0;

        // LevelMonster also recomputes maxHP and maxMP from scratch and fills hitPoints and
        // manaPoints.
        if (isMonster == true)
        { LevelMonster(); }
    }

    /// <summary>
    /// Runs a second equipment pass after every scene object's Awake has finished, so references
    /// set up by other objects are present.
    /// </summary>
    public void Start()
    {
        if (otherObject == true)
        { return; }

        // Monsters outside combat keep the pass from Awake and skip this one.
        if (isMonster == true && SceneController.sceneController.inCombat == false)
        { return; }

        CalculateEquipmentBonuses();
    }

    /// <summary>
    /// Must rebuild every accumulated value from zero each time, because the sums use +=. The order
    /// is: reset, worn list, sets, item modifiers, weapon skill, status effects, two-handed
    /// penalty, then RecalculateStats.
    /// </summary>
    public void CalculateEquipmentBonuses()
    {
        // Only a party member clears the shared stat icons. A monster running this pass leaves the
        // party's icons in place.
        if (Tracker.ST.partyController.partyMembers.Contains(gameObject))
        {
            FlushIcons();
        }

        // Extra spell levels are re-added by TallyAttributeModifiers for each item with a matching
        // modExtraSpell, so they start from zero here.
        for (int l = 0; l < skillsHolder.mySpells.Count; ++l)
        { skillsHolder.mySpells[l].bonusLevels = 0; }

        // An alias of skillsHolder.mySkills, not a copy. It is used for weapon-skill lookup and
        // passed on to RecalculateStats.
        List<SkillBase> mySkillBase = skillsHolder.mySkills;
        armorRating = 0;

        //HardStats
        modSTR = 0;
        modAGI = 0;
        modMND = 0;
        modSPI = 0;
        modRES = 0;
        modSPD = 0;
        modMaxHP = 0;
        modHitPoints = 0;
        modMaxMP = 0;
        modManaPoints = 0;
        modWillpower = 0;
        modReflex = 0;
        modResistSlashing = 0;
        modResistPiercing = 0;
        modResistBlunt = 0;
        modResistPhysical = 0;
        modResistMind = 0;
        modResistFear = 0;
        modResistMagic = 0;
        modResistEarth = 0;
        modResistFire = 0;
        modResistIce = 0;
        modResistShock = 0;
        modResistAcid = 0;
        modResistPoison = 0;
        modResistHoly = 0;
        modResistEvil = 0;
        modResistAlteration = 0;
        modResistStaff = 0;
        modResistSword = 0;
        modResistAxe = 0;
        modResistBow = 0;
        modResistClub = 0;
        modResistHammer = 0;
        modResistReach = 0;
        modResistPhysicalDamage = 0;
        modInitiative = 0;
        modMovementRate = 0;
        modFlanking = 0;
        modBackstab = 0;
        modToHit = 0;
        modDodge = 0;
        modDefense = 0;
        totalledDefense = 0;
        modArmorRating = 0;
        modRange = 0;
        modSpellRange = 0;
        modCriticalRate = 0;
        modCriticalMultiplier = 0;
        modMinDmg = 0;
        modMaxDmg = 0;
        lifeSteal = 0;
        manaSteal = 0;
        findGold = 0;
        findGems = 0;
        modDigChance = 0;
        modLearnChance = 0;
        // Kept at 1 so an entity with no modifiers has a multiplier of 1.
        modItemMultiplier = 1;
        modMaxAbilityLvl = 0;
        modMaxSpellLvl = 0;
        modManaCostReduction = 0;
        modManaShield = 0;
        modParry = 0;
        modHealthRegen = 0;
        modManaRegen = 0;
        modDestructionMagic = 0;
        modBindingMagic = 0;
        modProtectionMagic = 0;
        modSummoningMagic = 0;
        modTravellingMagic = 0;
        modTransmutationMagic = 0;
        modTransferenceMagic = 0;

        // Skill bonuses from items and effects build up in outsideEnhancement during this pass, so
        // they start from zero.
        for (int j = 0; j < skillsHolder.mySkills.Count; ++j)
        { skillsHolder.mySkills[j].outsideEnhancement = 0; }

        // Locals let a flag end up true only when some current StatChange sets it. Otherwise a
        // flag from an expired effect would stay set.
        bool stunnedChecker = false;
        bool frozenChecker = false;
        bool rootedChecker = false;
        bool silencedChecker = false;
        bool blindChecker = false;

        // CalculateSets reads the setNames and ItemBase entries that CalculateWornEquipment just
        // filled, so these two calls must stay in this order.
        CalculateWornEquipment(); // Get all items worn
        CalculateSets(); // See if any of them belong to sets.

        if (myWornEquipmentIB.Count == 0)
        {
            for (int i = 0; i < myWornEquipment.Count; ++i)
            { myWornEquipmentIB.Add(new ItemBase()); }
        }


        // Empty slots are skipped. So are items flagged unableToUse by CheckForSTRReqFailures,
        // which then add neither modifiers nor armor.
        for (int i = 0; i < myWornEquipment.Count; ++i)
        {// Get the attribute effects of all the worn items

            if (myWornEquipment[i] != null)
            {
                // A null modifier list is replaced by an empty one so the tally loop and later
                // passes can read Count.
                if (myWornEquipmentIB[i].itemAttributeModifiers == null)
                { myWornEquipmentIB[i].itemAttributeModifiers = new List<ItemAttributeModifier>(); }

                if (myWornEquipmentIB[i].unableToUse == false)
                {
                    for (int j = 0; j < myWornEquipmentIB[i].itemAttributeModifiers.Count; ++j)
                    {
                        TallyAttributeModifiers(myWornEquipmentIB[i].itemAttributeModifiers[j], myWornEquipment[i],
                            myWornEquipmentIB[i]); //AttributeModifiers through base
                    }

                    // Tally base armor
                    armorRating += myWornEquipmentIB[i].armorRating + myWornEquipmentIB[i].armorBoost;
                }
            }
        }

        // The weapon skill is looked up by name. A OneHanded weapon reads the "OneHandedWeapons"
        // skill, and Claws or Teeth read "HandToHandWeapons". A slot holding "blank_item" gives
        // weapon skill 0.
        if (_ItemWeapon != null)
        {
            if (_ItemWeapon.name != "blank_item")
            {
                weaponType = myWornEquipmentIB[3].m_WeaponType.ToString();

                if (weaponType == "Claws" || weaponType == "Teeth" || weaponType == "Suck")
                { weaponType = "HandToHand"; }

                weaponType += "Weapons";

                weaponSkill = Mathf.RoundToInt(Parser.GetSkillLvl(this, mySkillBase, weaponType));
            }
            else
            { weaponSkill = 0; }

            // myWeaponController here is the reference left from the previous pass or the
            // inspector. It is refreshed from _ItemWeapon further down.
            if (myWornEquipmentIB[3] != null)
            {
                if (myWeaponController != null)
                { myWeaponController.CalculateWeaponDamage(myWornEquipmentIB[3]); }
            }
        }

        // Each effect adds its value to the matching accumulator. A nonzero value also puts an
        // icon on that stat's box. For example, an effect with modSTR 2 adds 2 to modSTR and one
        // icon under the STR box.
        foreach (StatChange thisStat in statChange)
        {
            if (thisStat == null)
            { continue; }

            modSTR += thisStat.SB.modSTR;
            if (thisStat.SB.modSTR != 0)
            { AddApplicableIcon(uiController.characterSTRBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modSTR); }

            modAGI += thisStat.SB.modAGI;
            if (thisStat.SB.modAGI != 0)
            { AddApplicableIcon(uiController.characterAGIBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modAGI); }

            modMND += thisStat.SB.modMND;
            if (thisStat.SB.modMND != 0)
            { AddApplicableIcon(uiController.characterMNDBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modMND); }

            modSPI += thisStat.SB.modSPI;
            if (thisStat.SB.modSPI != 0)
            { AddApplicableIcon(uiController.characterSPIBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modSPI); }

            modRES += thisStat.SB.modRES;
            if (thisStat.SB.modRES != 0)
            { AddApplicableIcon(uiController.characterRESBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modRES); }

            modSPD += thisStat.SB.modSPD;
            if (thisStat.SB.modSPD != 0)
            { AddApplicableIcon(uiController.characterSPDBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modSPD); }

            modHitPoints += thisStat.SB.modHitPoints;
            if (thisStat.SB.modHitPoints != 0)
            { AddApplicableIcon(uiController.characterHPBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modHitPoints); }

            modManaPoints += thisStat.SB.modManaPoints;
            if (thisStat.SB.modManaPoints != 0)
            { AddApplicableIcon(uiController.characterMPBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modManaPoints); }

            modMaxHP += thisStat.SB.modMaxHP;
            if (thisStat.SB.modMaxHP != 0)
            { AddApplicableIcon(uiController.characterHPBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modMaxHP); }

            modMaxMP += thisStat.SB.modMaxMP;
            if (thisStat.SB.modMaxMP != 0)
            { AddApplicableIcon(uiController.characterMPBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modMaxMP); }

            modDefense += thisStat.SB.modDefense;
            if (thisStat.SB.modDefense != 0)
            { AddApplicableIcon(uiController.characterTotalDefenseBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modDefense); }

            modArmorRating += thisStat.SB.modArmorRating;
            if (thisStat.SB.modArmorRating != 0)
            { AddApplicableIcon(uiController.characterArmorRatingBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modArmorRating); }

            modWillpower += thisStat.SB.modWillpower;
            if (thisStat.SB.modWillpower != 0)
            { AddApplicableIcon(uiController.characterWillpowerBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modWillpower); }

            modReflex += thisStat.SB.modReflex;
            if (thisStat.SB.modReflex != 0)
            { AddApplicableIcon(uiController.characterReflexBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modReflex); }

            modResistSlashing += thisStat.SB.modResistSlashing;
            if (thisStat.SB.modResistSlashing != 0)
            { AddApplicableIcon(uiController.characterResistSlashingBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modResistSlashing); }

            modResistPiercing += thisStat.SB.modResistPiercing;
            if (thisStat.SB.modResistPiercing != 0)
            { AddApplicableIcon(uiController.characterResistPiercingBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modResistPiercing); }

            modResistBlunt += thisStat.SB.modResistBlunt;
            if (thisStat.SB.modResistBlunt != 0)
            { AddApplicableIcon(uiController.characterResistBluntBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modResistBlunt); }

            modResistPhysical += thisStat.SB.modResistPhysical;
            if (thisStat.SB.modResistPhysical != 0)
            { AddApplicableIcon(uiController.characterResistPhysicalBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modResistPhysical); }

            modResistFear += thisStat.SB.modResistFear;
            if (thisStat.SB.modResistFear != 0)
            { AddApplicableIcon(uiController.characterResistFearBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modResistFear); }

            modResistMagic += thisStat.SB.modResistMagic;
            if (thisStat.SB.modResistMagic != 0)
            { AddApplicableIcon(uiController.characterResistMagicBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modResistMagic); }

            // An all-elements value is added to each of the six elemental resistances. The icon
            // check for each one looks only at the element's own field.
            modResistEarth += thisStat.SB.modResistEarth + thisStat.SB.modResistAllElements;
            if (thisStat.SB.modResistEarth != 0)
            {
                AddApplicableIcon(uiController.characterResistEarthBoxText.gameObject.transform.GetChild(0), thisStat, 
                    null, null, thisStat.SB.modResistEarth + thisStat.SB.modResistAllElements);
            }

            modResistFire += thisStat.SB.modResistFire + thisStat.SB.modResistAllElements;
            if (thisStat.SB.modResistFire != 0)
            {
                AddApplicableIcon(uiController.characterResistFireBoxText.gameObject.transform.GetChild(0), thisStat,
                    null, null, thisStat.SB.modResistFire + thisStat.SB.modResistAllElements);
            }

            modResistIce += thisStat.SB.modResistIce + thisStat.SB.modResistAllElements;
            if (thisStat.SB.modResistIce != 0)
            {
                AddApplicableIcon(uiController.characterResistIceBoxText.gameObject.transform.GetChild(0), thisStat,
                    null, null, thisStat.SB.modResistIce + thisStat.SB.modResistAllElements);
            }

            modResistShock += thisStat.SB.modResistShock + thisStat.SB.modResistAllElements;
            if (thisStat.SB.modResistShock != 0)
            {
                AddApplicableIcon(uiController.characterResistShockBoxText.gameObject.transform.GetChild(0), thisStat,
                    null, null, thisStat.SB.modResistShock + thisStat.SB.modResistAllElements);
            }

            modResistAcid += thisStat.SB.modResistAcid + thisStat.SB.modResistAllElements;
            if (thisStat.SB.modResistAcid != 0)
            {
                AddApplicableIcon(uiController.characterResistAcidBoxText.gameObject.transform.GetChild(0), thisStat,
                    null, null, thisStat.SB.modResistAcid + thisStat.SB.modResistAllElements);
            }

            modResistPoison += thisStat.SB.modResistPoison + thisStat.SB.modResistAllElements;
            if (thisStat.SB.modResistPoison != 0)
            {
                AddApplicableIcon(uiController.characterResistPoisonBoxText.gameObject.transform.GetChild(0), thisStat,
                    null, null, thisStat.SB.modResistPoison + thisStat.SB.modResistAllElements);
            }

            // These values are summed without any icon.
            modResistHoly += thisStat.SB.modResistHoly;
            modResistEvil += thisStat.SB.modResistEvil;
            modResistAlteration += thisStat.SB.modResistAlteration;
            modResistStaff += thisStat.SB.modResistStaff;
            modResistSword += thisStat.SB.modResistSword;
            modResistAxe += thisStat.SB.modResistAxe;
            modResistBow += thisStat.SB.modResistBow;
            modResistClub += thisStat.SB.modResistClub;
            modResistHammer += thisStat.SB.modResistHammer;
            modResistReach += thisStat.SB.modResistReach;
            modResistPhysicalDamage += thisStat.SB.modResistPhysicalDamage;
            modRange += thisStat.SB.modRange;
            modSpellRange += thisStat.SB.modSpellRange;

            // An effect's stealth bonus goes to skill index 11 only when the skill list has more
            // than 11 entries.
            if (skillsHolder.mySkills.Count > 11)
            { skillsHolder.mySkills[11].outsideEnhancement += thisStat.SB.modStealth; }

            modToHit += thisStat.SB.modToHit;
            if (thisStat.SB.modToHit != 0)
            { AddApplicableIcon(uiController.characterToHitBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modToHit); }

            modDodge += thisStat.SB.modDodge;
            if (thisStat.SB.modDodge != 0)
            { AddApplicableIcon(uiController.characterDodgeBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modDodge); }

            modInitiative += thisStat.SB.modInitiative;
            if (thisStat.SB.modInitiative != 0)
            { AddApplicableIcon(uiController.characterInitiativeBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modInitiative); }

            modMovementRate += thisStat.SB.modMovementRate;
            if (thisStat.SB.modMovementRate != 0)
            { AddApplicableIcon(uiController.characterMovementRateBoxText.gameObject.transform.GetChild(0), thisStat, null, null, thisStat.SB.modMovementRate); }

            modFlanking += thisStat.SB.modFlanking;
            modBackstab += thisStat.SB.modBackstab;

            modCriticalRate += thisStat.SB.modCriticalRate;
            modCriticalMultiplier += thisStat.SB.modCriticalMultiplier;
            lifeSteal += thisStat.SB.modLifeSteal;
            manaSteal += thisStat.SB.modManaSteal;
            modHealthRegen += thisStat.SB.modHealthRegen;
            modManaRegen += thisStat.SB.modManaRegen;
            findGold += thisStat.SB.modFindGold;
            findGems += thisStat.SB.modFindGems;
            modDigChance += thisStat.SB.modDigChance;
            modLearnChance += thisStat.SB.modLearnChance;
            modItemMultiplier += thisStat.SB.modItemMultiplier;
            modDestructionMagic += thisStat.SB.modDestructionMagic;
            modBindingMagic += thisStat.SB.modBindingMagic;
            modProtectionMagic += thisStat.SB.modProtectionMagic;
            modSummoningMagic += thisStat.SB.modSummoningMagic;
            modTravellingMagic += thisStat.SB.modTravellingMagic;
            modTransmutationMagic += thisStat.SB.modTransmutationMagic;
            modTransferenceMagic += thisStat.SB.modTransferenceMagic;
            modManaShield += thisStat.SB.modManaShield;
            modParry += thisStat.SB.modParry;

            // Any positive timer or count on the effect turns the status on for this pass.
            if (thisStat.SB.stunned > 0)
            { stunnedChecker = true; }

            if (thisStat.SB.frozen > 0)
            { frozenChecker = true; }

            if (thisStat.SB.rooted > 0)
            { rootedChecker = true; }

            if (thisStat.SB.silenced > 0)
            { silencedChecker = true; }

            if (thisStat.SB.blind > 0)
            { blindChecker = true; }

            // Item modifiers carried by an effect are tallied with no ItemBase. The identification
            // gate is then skipped, and their icon name gets no weapon, armor or item part.
            for (int a = 0; a < thisStat.SB.itemAttributeModifiers.Count; ++a)
            { TallyAttributeModifiers(thisStat.SB.itemAttributeModifiers[a], thisStat.attachedTo, null); }
        }

        // Written only after every effect has been checked, so the flags reflect the whole list.
        stunned = stunnedChecker;
        frozen = frozenChecker;
        rooted = rootedChecker;
        silenced = silencedChecker;
        blind = blindChecker;



        // Gest the weapon controller of the weapon
        if (_ItemWeapon != null)
        { myWeaponController = _ItemWeapon.GetComponent<WeaponController>(); }

        if (_ItemWeapon != null && myWeaponController != null)
        {
            ItemBase weaponItemBase = _ItemWeapon.GetComponent<ItemHolder>().itemBase; // Get teh weapon base

            // A one-handed weapon used two-handed costs 1 AGI, 1 SPD and 1 defense. It is applied
            // after all tallies so RecalculateStats includes it.
            if (weaponItemBase.m_WeaponType.ToString() == "OneHanded" && weaponItemBase.usingTwoHanded)
            {
                modAGI -= 1;
                modSPD -= 1;
                modDefense -= 1;
            }
        }

        RecalculateStats(mySkillBase);
    }

    /// <summary>
    /// Applies charms worn by any party member to this entity. Each worn item whose object name
    /// contains "charm_" has its modifiers tallied here, whoever wears it.
    /// CalculateEquipmentBonuses does not call this, so the next reset there wipes these additions.
    /// </summary>
    public void CalculateCharms()
    {
        // Only entities listed in allCharacterStats take charm bonuses.
        if (Tracker.ST.partyController.allCharacterStats.Contains(this))
        {
            // Look through all the party members
            for (int i = 0; i < Tracker.ST.partyController.allCharacterStats.Count; ++i)
            {
                // Look at their worn equipmetn
                for (int j = 0; j < Tracker.ST.partyController.allCharacterStats[i].myWornEquipment.Count; ++j)
                {
                    if (Tracker.ST.partyController.allCharacterStats[i].myWornEquipment[j].name.Contains("charm_"))
                    {
                        print("CHARM!: " + Tracker.ST.partyController.allCharacterStats[i].myWornEquipment[j].name);
                        // Relies on each member's myWornEquipment and myWornEquipmentIB sharing
                        // indices, as CalculateWornEquipment keeps them.
                        currentItemBase = Tracker.ST.partyController.allCharacterStats[i].myWornEquipmentIB[j];

                        for (int l = 0; l < currentItemBase.itemAttributeModifiers.Count; ++l)
                        {
                            TallyAttributeModifiers(currentItemBase.itemAttributeModifiers[l], Tracker.ST.partyController.allCharacterStats[i].myWornEquipment[j], currentItemBase);
                            print("Did Attribute Modifier for: " + currentItemBase.prefabName + " " + l.ToString());
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns base, enhanced and mod values into every derived figure, then updates ability and
    /// spell level caps. It ends by checking strength requirements, which can start a new equipment
    /// pass.
    /// </summary>
    public void RecalculateStats(List<SkillBase> skillBase)
    {
        // Clamping keeps every total at least 1. For example, STR 12 + enhanced 2 + mod -20 gives
        // -6, which becomes 1.
        totalSTR = Mathf.Clamp(STR + enhancedSTR + modSTR, 1, 10000);
        totalAGI = Mathf.Clamp(AGI + enhancedAGI + modAGI, 1, 10000);
        totalMND = Mathf.Clamp(MND + enhancedMND + modMND, 1, 10000);

        if (heroBase != null)
        { heroBase.totalMND = totalMND; }

        totalSPI = Mathf.Clamp(SPI + enhancedSPI + modSPI, 1, 10000);
        totalRES = Mathf.Clamp(RES + enhancedRES + modRES, 1, 10000);
        totalSPD = Mathf.Clamp(SPD + enhancedSPD + modSPD, 1, 10000);

        // Non-monsters get maxHP from the formula below. Monsters keep the maxHP that LevelMonster
        // set. Per-level HP is hitPointBase + round((totalRES - 10) + (totalSTR - 10) / 2),
        // clamped to 3..9999. For example, base 8, RES 12 and STR 14 give 8 + round(2 + 2) = 12,
        // so maxHP is 36 at LVL 3.
        if (isMonster == false)
        {
            float hpBaseTemp = Mathf.Clamp(hitPointBase + Mathf.RoundToInt(totalRES - 10 + ((totalSTR - 10) * 0.5f)), 3, 9999);
            float mpBaseTemp = Mathf.Clamp(magicPointBase + Mathf.RoundToInt(totalMND - 10 + ((totalSPI - 10) * 0.5f)), 3, 9999);

            maxHP = hpBaseTemp * LVL;
            maxMP = mpBaseTemp * LVL;
        }

        // These add onto values that CalculateEquipmentBonuses zeroes. They hold the right sums
        // only when this method runs once after that reset.
        totalledDefense += modDefense;
        armorRating += modArmorRating;

        // Same formula as above with a lower bound of 1. LevelMonster and LevelExtra use it as the
        // per-level growth.
        hitPointLeveler = Mathf.Clamp(hitPointBase + Mathf.RoundToInt(totalRES - 10 + ((totalSTR - 10) * 0.5f)), 1, 9999);
        magicPointLeveler = Mathf.Clamp(magicPointBase + Mathf.RoundToInt(totalMND - 10 + ((totalSPI - 10) * 0.5f)), 1, 9999);
        totalMaxHP = maxHP + modMaxHP;
        // Current HP is clamped to 0..9999 rather than to the maximum. Current MP is clamped to
        // 0..totalMaxMP.
        hitPoints = Mathf.Clamp(hitPoints, 0, 9999);
        totalHitPoints = hitPoints + modHitPoints;
        totalMaxMP = maxMP + modMaxMP;
        manaPoints = Mathf.Clamp(manaPoints, 0, totalMaxMP);
        totalManaPoints = manaPoints + modManaPoints;

        float evasionMod = 0;

        // The Evasion level is added in full to dodge and at one quarter to reflex. Entities
        // without the skill get 0.
        if (Parser.HasSkill(skillsHolder.mySkills, "Evasion"))
        { evasionMod = Parser.GetSkillLvl(this, skillBase, "Evasion"); }

        // Willpower uses base MND and reflex uses base SPD, each scaled by a total divided by 10.
        // For example, MND 10 with totalRES 15 gives willpower 15 plus modWillpower.
        willpower = Mathf.RoundToInt((MND * (totalRES / 10)) + modWillpower);
        reflex = Mathf.RoundToInt((SPD * (totalAGI / 10)) + modReflex + (evasionMod / 4));
        resistPhysical = Mathf.RoundToInt(totalRES + (totalSTR / 10) + modResistPhysical);
        resistFear = Mathf.RoundToInt(totalSTR + (totalMND / 10) + modResistFear);
        resistMagic = Mathf.RoundToInt(totalSPI + (totalRES / 10) + modResistMagic);
        resistMind = Mathf.RoundToInt(totalAGI + (totalMND / 10) + modResistMind);
        resistAlteration = Mathf.RoundToInt(totalRES + (totalMND / 10) + modResistAlteration);  //THIS ONE MISSING WILL AFFECT SORCERY SPELLS ONLY
        initiative = Mathf.RoundToInt((totalSPD + modInitiative)); // Used to be totalSPD / 10 * totalAGI / 10

        // Difficulty-scaled monsters have their movement divided by the same scale that raised
        // their SPD. For example, SPD 10 scaled by 1.5 gives totalSPD 15, and 15 / 3 / 1.5 rounds
        // to 3, the same as an unscaled round(10 / 3).
        if (isMonster == true && usedDifficulty == true)
        { movementRate = Mathf.RoundToInt(((totalSPD / 3) + modMovementRate) / Tracker.ST.settingsController.directDifficultyScale); }
        else
        { movementRate = Mathf.RoundToInt((totalSPD / 3) + modMovementRate); }

        flanking = modFlanking;
        backstab = modBackstab;

        // For example, totalAGI 12, totalSPD 10, modToHit 1, weaponSkill 3 and LVL 2 give 11 + 6 =
        // 17.
        toHit = Mathf.RoundToInt(((totalAGI + totalSPD) / 2) + (modToHit + weaponSkill + LVL));
        dodge = Mathf.RoundToInt(modDodge + evasionMod + LVL);

        defense = Mathf.RoundToInt(totalRES / 10) + totalledDefense;

        // Each of these resistances starts from totalRES - 10. RES 14 gives +4 and RES 7 gives -3
        // before the mod is added. Holy resistance also gets a flat +100.
        resistSlashing = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistSlashing);
        resistPiercing = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistPiercing);
        resistBlunt = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistBlunt);
        resistEarth = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistEarth);
        resistFire = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistFire);
        resistIce = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistIce);
        resistShock = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistShock);
        resistAcid = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistAcid);
        resistPoison = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistPoison);
        resistHoly = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistHoly + 100);
        resistEvil = ((10 - totalRES) * -1) + Mathf.RoundToInt(modResistEvil);
        // Weapon-class resistances come only from item and effect values, with no attribute part.
        resistStaff = Mathf.RoundToInt(modResistStaff); //Tally from armor and items
        resistSword = Mathf.RoundToInt(modResistSword); //Tally from armor and items
        resistAxe = Mathf.RoundToInt(modResistAxe); //Tally from armor and items
        resistBow = Mathf.RoundToInt(modResistBow); //Tally from armor and items
        resistClub = Mathf.RoundToInt(modResistClub); //Tally from armor and items
        resistHammer = Mathf.RoundToInt(modResistHammer); //Tally from armor and items
        resistReach = Mathf.RoundToInt(modResistReach); //Tally from armor and items
        // Scaled by totalRES / 10. For example, a mod of 10 with totalRES 15 gives 15.
        resistPhysicalDamage = Mathf.RoundToInt(modResistPhysicalDamage * (totalRES / 10));

        // The previous caps are kept so each ability's cappedLevel can be shifted by how much the
        // cap changed.
        int prevHeroAbMax = (int)heroBase.modMaxAbilityLvl;
        int prevHeroSpMax = (int)heroBase.modMaxSpellLvl;

        heroBase.modMaxAbilityLvl = modMaxAbilityLvl;
        heroBase.modMaxSpellLvl = modMaxSpellLvl;

        // Traits hooked on "afterStatCalc" run after the new cap mods are on heroBase and before
        // the capped levels are adjusted.
        entityController.combatController.featController.RunTraits("afterStatCalc", "SendMessage");

        // For example, if the previous ability cap mod was 2 and is now 0, each cappedLevel drops
        // by 2. It is then clamped to 1..max_Level + modMaxAbilityLvl.
        for (int i = 0; i < skillsHolder.myAbilities.Count; ++i)
        {
            skillsHolder.myAbilities[i].cappedLevel -= (int)(prevHeroAbMax - modMaxAbilityLvl);
            skillsHolder.myAbilities[i].cappedLevel = Mathf.Clamp(skillsHolder.myAbilities[i].cappedLevel, 1,
                (int)(skillsHolder.myAbilities[i].max_Level + modMaxAbilityLvl));
        }

        // Spells work the same way, except their upper bound also includes the bonusLevels granted
        // by items.
        for (int i = 0; i < skillsHolder.mySpells.Count; ++i)
        {
            skillsHolder.mySpells[i].cappedLevel -= (int)(prevHeroSpMax - modMaxSpellLvl);
            skillsHolder.mySpells[i].cappedLevel = Mathf.Clamp(skillsHolder.mySpells[i].cappedLevel, 1,
                (int)(skillsHolder.mySpells[i].max_Level + skillsHolder.mySpells[i].bonusLevels + modMaxSpellLvl));
        }

        // This call can flip item usability and re-enter CalculateEquipmentBonuses. The recursion
        // stops once a pass changes no item's state.
        CheckForSTRReqFailures();
    }

    /// <summary>
    /// Sets a monster's level-based HP/MP, growth bonuses and optional difficulty scaling, then
    /// fills current HP/MP. It overwrites maxHP and maxMP from scratch but raises STR and AGI in
    /// place.
    /// </summary>
    public void LevelMonster()
    {
        // Nothing happens while a summon is being cast in combat.
        if (SceneController.sceneController.inCombat == true && Tracker.ST.uiController.combatCycler != null &&
            Tracker.ST.uiController.combatCycler.combatAbilities != null &&
            Tracker.ST.uiController.combatCycler.combatAbilities.activelySummoning == true)
        { return; }

        // In combat, a non-summoned monster below the scene's minimum level is raised to it. A
        // minimum of 0 disables this, and objects whose names contain "slime_drop" or "vascatar"
        // are exempt.
        if (SceneController.sceneController.inCombat == true && 
            entityController.combatController.heroSummoned == false && 
            SceneController.sceneController.minimumMonsterLVL != 0 && 
            LVL < SceneController.sceneController.minimumMonsterLVL && 
            gameObject.name.Contains("slime_drop") == false &&
            gameObject.name.Contains("vascatar") == false)
        { LVL = SceneController.sceneController.minimumMonsterLVL; }

        // For example, hitPointBase 20, hitPointLeveler 6 and LVL 4 run the loop three times,
        // giving maxHP 38.
        maxHP = hitPointBase;
        maxMP = magicPointBase;

        for (int i = 0; i < LVL - 1; ++i)
        {
            maxHP += hitPointLeveler;
            maxMP += magicPointLeveler;
        }

        // Continuing that example, a hitPointModifier of 1.5 gives round(57) = 57.
        if (LVL != 1)
        { maxHP = Mathf.RoundToInt(maxHP * hitPointModifier); }


        // This fixes the problem of everything getting harder every level
        // and now we're going to make all stats increase as level rises
        if (gameObject.name.Contains("vascatar") == false)
        {
            // Adds floor(LVL² / 8) HP and floor(LVL / 8) STR and AGI. At LVL 10 that is +12 HP, +1
            // STR and +1 AGI.
            maxHP += Mathf.Floor((LVL * LVL) / 8);
            STR += Mathf.Floor(LVL / 8);
            AGI += Mathf.Floor(LVL / 8);
        }

        // FOR DIFFICULTY LEVEL USUALLY 
        if (entityController != false && entityController.combatController != null && entityController.combatController.summoned == false)
        {
            if ((Tracker.ST.uiController.combatCycler != null && 
                ((Tracker.ST.uiController.combatCycler.currentEntity != null && 
                Tracker.ST.partyController.partyMembers.Contains(Tracker.ST.uiController.combatCycler.currentEntity) == false) || 
                Tracker.ST.uiController.combatCycler.currentEntity == null)) || 
                (Tracker.ST.uiController.monsterStatisticsToggle == true && isMonster == true))
            {
                // Marks the stats as scaled so RecalculateStats can offset movement rate.
                usedDifficulty = true;

                maxHP = Mathf.RoundToInt(maxHP * Tracker.ST.settingsController.directDifficultyScale);
                maxMP = Mathf.RoundToInt(maxMP * Tracker.ST.settingsController.directDifficultyScale);
                STR = Mathf.RoundToInt(STR * Tracker.ST.settingsController.directDifficultyScale);
                AGI = Mathf.RoundToInt(AGI * Tracker.ST.settingsController.directDifficultyScale);
                SPI = Mathf.RoundToInt(SPI * Tracker.ST.settingsController.directDifficultyScale);
                MND = Mathf.RoundToInt(MND * Tracker.ST.settingsController.directDifficultyScale);
                RES = Mathf.RoundToInt(RES * Tracker.ST.settingsController.directDifficultyScale);
                SPD = Mathf.RoundToInt(SPD * Tracker.ST.settingsController.directDifficultyScale);
            }
        }

        // Current values are set to the new maximums, so leveling also fully restores HP and MP.
        hitPoints = maxHP;
        manaPoints = maxMP;

        // In combat the monster also gets its Awareness, Stealth and Evasion skills levelled to
        // match.
        if (SceneController.sceneController.inCombat == true)
        { AddSpot(); }
    }

    /// <summary>
    /// Adds alternateLVLMod levels on top of the current ones. "preLevel" traits run first. HP and
    /// MP grow by one leveler step per extra level, HP is multiplied by hitPointModifier, and both
    /// are then refilled. For example, 2 extra levels with leveler 6 and modifier 1.5 add 18 HP.
    /// </summary>
    public void LevelExtra()
    {
        entityController.combatController.featController.RunTraits("preLevel", "SendMessage");

        float hpHolder = 0;
        float mpHolder = 0;
        LVL = LVL + alternateLVLMod;
        for (int i = 0; i < alternateLVLMod; ++i)
        {
            hpHolder = hpHolder + hitPointLeveler;
            mpHolder = mpHolder + magicPointLeveler;
        }

        hpHolder = Mathf.RoundToInt(hpHolder * hitPointModifier);
        maxHP = maxHP + hpHolder;
        maxMP = maxMP + mpHolder;
        hitPoints = maxHP;
        manaPoints = maxMP;
    }

    /// <summary>
    /// The second SetCharacterLvl call comes after the skill points are handed out. It only happens
    /// when startingLVL is above levelToStopSkillsAt.
    /// </summary>
    public void LevelCharacter(int levelToStopSkillsAt)
    {
        Tracker.ST.leveler.SetCharacterLvl(this, gameObject, levelToStopSkillsAt); // Levels teh character to its normal cap
        GF.DistributeSkillPoints(this, skillPoints); // Distribute the skill points

        // Non-gated characters must stop when they reach their max level, or levelToStopAt
        if (startingLVL > levelToStopSkillsAt)
        { Tracker.ST.leveler.SetCharacterLvl(this, gameObject, startingLVL); }
    }

    /// <summary>
    /// A default SkillsHolder is instantiated as a template so any missing Awareness, Stealth or
    /// Evasion entry can be taken from its copy. The template object is destroyed at the end.
    /// </summary>
    public void AddSpot()
    {
        SkillsHolder onlySpot = Instantiate(Tracker.ST.database.defaultSkillsHolder, Vector3.zero, Quaternion.identity);

        if (Parser.HasSkill(skillsHolder.mySkills, "Awareness") == false)
        { skillsHolder.mySkills.Add(onlySpot.mySkills[Parser.GetSkillNum(Tracker.ST.database.defaultSkillsHolder.mySkills, "Awareness")]); }

        if (Parser.HasSkill(skillsHolder.mySkills, "Stealth") == false)
        { skillsHolder.mySkills.Add(onlySpot.mySkills[Parser.GetSkillNum(Tracker.ST.database.defaultSkillsHolder.mySkills, "Stealth")]); }

        if (Parser.HasSkill(skillsHolder.mySkills, "Evasion") == false)
        { skillsHolder.mySkills.Add(onlySpot.mySkills[Parser.GetSkillNum(Tracker.ST.database.defaultSkillsHolder.mySkills, "Evasion")]); }

        // Levels are set by position, not by name, so indices 0, 1 and 2 are taken to be those
        // three skills. At LVL 10, index 1 gets 10 + floor(100 / 20) = 15.
        skillsHolder.mySkills[0].skill_Lvl = LVL;
        skillsHolder.mySkills[1].skill_Lvl = LVL + Mathf.Floor((LVL * LVL) / 20);
        skillsHolder.mySkills[2].skill_Lvl = LVL;

        Destroy(onlySpot.gameObject);
    }

    /// <summary>
    /// Null slots are still added so every item keeps its fixed index, and setNames is rebuilt from
    /// the occupied slots alone.
    /// </summary>
    public void CalculateWornEquipment()
    {
        setNames.Clear();

        myWornEquipment.Clear();

        myWornEquipment.Add(_ItemBack);
        myWornEquipment.Add(_ItemHead);
        myWornEquipment.Add(_ItemNeck);
        myWornEquipment.Add(_ItemWeapon);
        myWornEquipment.Add(_ItemChest);
        myWornEquipment.Add(_ItemShield);
        myWornEquipment.Add(_ItemSpellBook);
        myWornEquipment.Add(_ItemWaist);
        myWornEquipment.Add(_ItemHands);
        myWornEquipment.Add(_ItemTrinket);
        myWornEquipment.Add(_ItemFeet);
        myWornEquipment.Add(_ItemFinger);

        if (myWornEquipmentIB.Count == 0)
        {
            for (int i = 0; i < myWornEquipment.Count; ++i)
            { myWornEquipmentIB.Add(new ItemBase()); }
        }

        for (int i = 0; i < myWornEquipment.Count; ++i)
        {
            if (myWornEquipment[i] != null)
            {
                // Each occupied slot's object must carry an ItemHolder. Its set name is recorded
                // even when empty, and empty names are skipped in CalculateSets.
                myWornEquipmentIB[i] = myWornEquipment[i].GetComponent<ItemHolder>().itemBase;
                setNames.Add(myWornEquipmentIB[i].setName);
            }
        }
    }

    /// <summary>
    /// Grants set bonuses. Temporary modifiers from the previous pass are removed first. Then each
    /// set that appears at least three times among worn items gets the matching shared set modifier
    /// added to every usable item of that set, marked temp so the next pass strips it.
    /// </summary>
    public void CalculateSets()
    {
        // Bring the ow the sets cleared as a default. They will be reassigned as we go in with the proper ones.
        for (int i = 0; i < myWornEquipmentIB.Count; ++i)
        {
            // Walks backward so RemoveAt does not skip the entry that moves into the freed index.
            for (int j = myWornEquipmentIB[i].itemAttributeModifiers.Count - 1; j > -1; --j)
            {
                // If it's a temporary one, then remove it from the list
                if (myWornEquipmentIB[i].itemAttributeModifiers[j].temp == true)
                { myWornEquipmentIB[i].itemAttributeModifiers.RemoveAt(j); }
            }
        }




        // This is for the parser to then tally up how many of each the setnames has
        List<string> uniqueSets = new List<string>(); // "Lots of" "EsperSet"
        // Counts are kept as "name/count" strings, so set names must not contain '/'. For example,
        // three items of "EsperSet" end as "EsperSet/3".
        List<string> parserSets = new List<string>(); // "Lots of/3" "EsperSet/5"

        // Run through the list of set names
        for (int i = 0; i < setNames.Count; ++i)
        {
            // If it doesn't have the set name, but it's not blank
            if (setNames[i] == "")
            { continue; }

            // If there isnt a set of these of if there are not one
            if (uniqueSets.Contains(setNames[i]) == false) // If this hasn't been logged yet
            {
                uniqueSets.Add(setNames[i]);
                parserSets.Add(setNames[i] + "/1");
            }
            else // If it has been logged for a set, then add that set to the list
            {
                for (int j = 0; j < parserSets.Count; ++j)
                {
                    string[] split = parserSets[j].Split('/');

                    // For set number j of the unique sets, is this teh unique set we're trying to cycle
                    if (split[0] == setNames[i])
                    {
                        parserSets[j] = setNames[i] + "/" + (int.Parse(split[1]) + 1);
                    }
                }
            }
        }

        // Determine if there are any sets with than 3
        for (int i = 0; i < parserSets.Count; ++i)
        {
            string[] split = parserSets[i].Split('/');

            // Three worn pieces of a set trigger its bonus. With three or more, each of those
            // usable pieces gets the modifier, so it is tallied once per piece.
            if (int.Parse(split[1]) >= 3) // SEt bonus only goes to three, so three + is applicable
            {
                // Find out which set of SetAttributes we're looking at
                for (int j = 0; j < Tracker.ST.gameVariables.setAttributes.Count; ++j)
                {
                    if (split[0] == Tracker.ST.gameVariables.setAttributes[j].setName)
                    {
                        for (int u = 0; u < myWornEquipmentIB.Count; ++u)
                        {
                            if (myWornEquipmentIB[u].unableToUse == false && myWornEquipmentIB[u].setName == split[0])
                            {
                                // Skips items that already carry a modifier with this set name, so
                                // one pass does not add it twice.
                                bool alreadyOnIt = false;

                                for (int k = 0; k < myWornEquipmentIB[u].itemAttributeModifiers.Count; ++k)
                                {
                                    if (myWornEquipmentIB[u].itemAttributeModifiers[k].setName == Tracker.ST.gameVariables.setAttributes[j].setName)
                                    { alreadyOnIt = true; }
                                }

                                // If the item doesn't already have the attribue modifier for the set, add it and set it
                                // to temporary so that it gets cleared when the times comes.
                                if (alreadyOnIt == false)
                                {
                                    // The shared setAttributes object itself is added and then
                                    // flagged temp, so the flag is set on that shared entry too.
                                    myWornEquipmentIB[u].itemAttributeModifiers.Add(Tracker.ST.gameVariables.setAttributes[j]);
                                    myWornEquipmentIB[u].itemAttributeModifiers[myWornEquipmentIB[u].itemAttributeModifiers.Count - 1].temp = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds or updates one buff icon under a stat box on the character screen. Nothing happens
    /// unless the inventory is shown, the entity is a party member and stats are showing. Effect
    /// icons appear once per effect type. Item modifier icons of the same category (weapon, armor
    /// or item) share one icon, whose tooltip gains another line.
    /// </summary>
    public void AddApplicableIcon(Transform whereToPutIcon, StatChange thisStat, ItemAttributeModifier thisModifier,
        ItemBase thisItemBase, float statValue)
    {
        if (Tracker.ST.uiController.displayInventory == false)
        { return; }

        if (Tracker.ST.partyController.partyMembers.Contains(gameObject) == false)
        { return; }

        // Rounded once here, so the tooltip shows a whole number.
        statValue = Mathf.RoundToInt(statValue);

        // if we're not even showing the stats or have no icon positions, get out of here
        if (uiController.showingStats == false)
        { return; }

        // Counts the children walked before the loop ends. The x offset later reads
        // allIconPositions at this index.
        int iconPosNum = 0; // Used to be iconPos, but ended up not being used with the new new system

        // Figure out the key name of the icon it is
        string iconName = "UI_buff_";

        // For example, an enchanted armor modifier gives the icon name
        // "UI_buff_armor_enchanted_1-1". A modifier with no ItemBase keeps "UI_buff_".
        if (thisModifier != null && thisItemBase != null)
        {
            if (thisItemBase.m_ItemType.ToString() == "Weapon")
            { iconName += "weapon_"; }
            else if (thisItemBase.m_ItemType.ToString() == "Armor")
            { iconName += "armor_"; }
            else
            { iconName += "item_"; }

            if (thisModifier.enchantment == true)
            { iconName += "enchanted_"; }

            iconName += "1-1";
        }

        print("************** icon name ************** " + iconName);

        bool quickSetChange = false;
        // Changed this from checking in the allIconPositions, but instead in the whereToPitIcon it seems to be faster
        int currentIconNum = 0;

        // An effect whose icon name is already present returns at once. A modifier finds the first
        // child of its category and reuses it rather than creating a new icon.
        for (int i = 0; i < whereToPutIcon.childCount; ++i)
        {
            if (thisStat != null)
            {
                // Trying to see if this buff is currently or has been added to the list
                if (whereToPutIcon.GetChild(i).gameObject.name == "UI_" + thisStat.SB.statModType)
                { return; } // Get teh hell out of here, it's already there

                currentIconNum += 1;
            }
            else if (thisModifier != null)
            {
                if ((iconName.Contains("weapon") && whereToPutIcon.GetChild(i).gameObject.name.Contains("weapon")) ||
                    (iconName.Contains("item") && whereToPutIcon.GetChild(i).gameObject.name.Contains("item")) ||
                    (iconName.Contains("armor") && whereToPutIcon.GetChild(i).gameObject.name.Contains("armor")))
                {
                    quickSetChange = true;
                    currentIconNum = iconPosNum;
                    break;
                }
                currentIconNum += 1;
            }

            iconPosNum += 1;
        }

        print("Past Breaking");

        // Get the sprite prefab ready for translation into game
        GameObject newBuffIcon = null;

        // Effect icons load a prefab named after the effect's statModType. Modifier icons load the
        // prefab named iconName.
        if (thisStat != null)
        { newBuffIcon = Resources.Load("Prefabs/Effects/Buffs/UI_" + thisStat.SB.statModType, typeof(GameObject)) as GameObject; }
        if (thisModifier != null)
        { newBuffIcon = Resources.Load("Prefabs/Effects/Buffs/" + iconName, typeof(GameObject)) as GameObject; }
        Vector3 subbedV3 = whereToPutIcon.transform.position;


        // The offset moves left by 30 units per child of that icon position, scaled by canvas
        // scale and dpi.
        subbedV3[0] += uiController.allIconPositions[iconPosNum].childCount * -30 * uiController.canvasScale * Tracker.ST.settingsController.dpiValue;

        // A missing prefab means no icon and no tooltip text.
        if (newBuffIcon == null)
        { return; }

        // Instantiate the icon!
        GameObject newIcon = null;

        if (quickSetChange == false)
        { newIcon = Instantiate(newBuffIcon, subbedV3, Quaternion.identity); }
        else
        { newIcon = whereToPutIcon.GetChild(currentIconNum).gameObject; } // Use to be quickChangeChild

        TooltipController newIconTooltip = newIcon.GetComponent<TooltipController>();
        newIconTooltip.alwaysOnBot = true;

        // A reused icon starts a new tooltip line before this modifier's entry.
        if (quickSetChange == true)
        { newIconTooltip.tooltipNote += "\n"; }

        // Set the name of the buff to give it a clue as to what it does just in case the tooltip is disabled
        string nameColoration = "<color=#FFE017>";
        {
            // Non-enchanted item entries switch to a different color tag from the default.
            if (thisItemBase != null)
            {
                if (iconName.Contains("enchanted") == false)
                { nameColoration = "<color=#FFFFFF>"; }

                // Have a reference to the equipment so that we can highlight if needed
                if (myWornEquipmentIB.Contains(thisItemBase))
                { newIconTooltip.highlighterReference.Add(uiController.bodySlots[myWornEquipmentIB.IndexOf(thisItemBase)].gameObject); }

                // The tooltip shows the unidentified name while identification is pending, then
                // the engraved name if set, otherwise the identified name. Sign(v) * v is the
                // magnitude, so a value of -3 appears as "+3".
                if (thisItemBase.needsIdentification == true && thisItemBase.identified == false)
                { newIconTooltip.tooltipNote += nameColoration + thisItemBase.unidentifiedName + "</color>: +" + 
                        (Mathf.Sign(statValue) * statValue); }
                else if (thisItemBase.engravedName != null && thisItemBase.engravedName != "")
                { newIconTooltip.tooltipNote += nameColoration + thisItemBase.engravedName + "</color>: +" + 
                        (Mathf.Sign(statValue) * statValue); }
                else
                { newIconTooltip.tooltipNote += nameColoration + thisItemBase.identifiedName + "</color>: +" + 
                        (Mathf.Sign(statValue) * statValue); }
            }
            else if (thisStat)
            {
                newIconTooltip.tooltipNote += nameColoration + thisStat.SB.statChangeTitle + "</color>: +" +
                    (Mathf.Sign(statValue) * statValue);

                // Assumes partyMembers and allCharacterStats share indices, since the name match
                // in one list picks the hero name from the other.
                if (thisStat.caster && thisStat.caster.name != "")
                {
                    for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; ++i)
                    {
                        if (thisStat.caster.name == Tracker.ST.partyController.partyMembers[i].name)
                        {
                            newIconTooltip.tooltipNote += "\n" + "Cast by: " +
                                Tracker.ST.partyController.allCharacterStats[i].heroBase.renamedName;
                        }
                    }
                }

                newIconTooltip.tooltipNote += "\nRounds Left: " + thisStat.SB.statTimer.ToString();
            }

            // Keeps its world position when parented, then gets a fixed scale of 15 × 1.1.
            newIcon.transform.SetParent(whereToPutIcon, true);
            newIcon.transform.localScale = new Vector3(1, 1, 1) * 15 * 1.1f;

            // Set the name for easier identification in the future
            if (thisModifier != null)
            { newIcon.name = iconName; }
        }
    }

    /// <summary>
    /// Every child is collected first and destroyed afterwards. Destroying inside the child loop
    /// would shift the indices being walked.
    /// </summary>
    public void FlushIcons()
    {
        destroyUs.Clear();

        for (int i = 0; i < Tracker.ST.uiController.allIconPositions.Count; ++i)
        {
            for (int j = 0; j < Tracker.ST.uiController.allIconPositions[i].childCount; ++j)
            {
                Tracker.ST.uiController.allIconPositions[i].GetChild(j).gameObject.SetActive(false);
                Tracker.ST.uiController.allIconPositions[i].GetChild(j).gameObject.name = "destroy_me";
                destroyUs.Add(Tracker.ST.uiController.allIconPositions[i].GetChild(j).gameObject);
            }
        }

        for (int i = destroyUs.Count - 1; i > -1; --i)
        {
            destroyUs[i].transform.SetParent(null);
            DestroyImmediate(destroyUs[i]);
        }
    }

    /// <summary>
    /// Adds one modifier's values to the accumulators and shows icons for the nonzero ones that
    /// have a stat box. Some values bypass the checks, and skill bonuses are applied by list
    /// position. Callers must have zeroed the accumulators first.
    /// </summary>
    public void TallyAttributeModifiers(ItemAttributeModifier newItemAttributeModifier, GameObject item, ItemBase thisItem)
    {
        currentItemMods = newItemAttributeModifier;

        // Modifiers flagged miala, gammon or tethrys apply only while rotationControllers[3], [2]
        // or [1] respectively report risen.
        if (currentItemMods.miala == true && Tracker.ST.dayNightController.rotationControllers[3].risen == false)
        { return; }

        if (currentItemMods.gammon == true && Tracker.ST.dayNightController.rotationControllers[2].risen == false)
        { return; }

        if (currentItemMods.tethrys == true && Tracker.ST.dayNightController.rotationControllers[1].risen == false)
        { return; }

        // An item that needs identification gives nothing until it is identified. Modifiers passed
        // with no ItemBase skip this check.
        if (thisItem != null && thisItem.needsIdentification == true && thisItem.identified == false)
        { return; }

        if (currentItemMods.modSTR != 0)
        {
            modSTR += currentItemMods.modSTR;
            AddApplicableIcon(uiController.characterSTRBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modSTR);
        }
        if (currentItemMods.modAGI != 0)
        {
            modAGI += currentItemMods.modAGI;
            AddApplicableIcon(uiController.characterAGIBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modAGI);
        }
        if (currentItemMods.modMND != 0)
        {
            modMND += currentItemMods.modMND;
            AddApplicableIcon(uiController.characterMNDBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modMND);
        }
        if (currentItemMods.modSPI != 0)
        {
            modSPI += currentItemMods.modSPI;
            AddApplicableIcon(uiController.characterSPIBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modSPI);
        }
        if (currentItemMods.modRES != 0)
        {
            modRES += currentItemMods.modRES;
            AddApplicableIcon(uiController.characterRESBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modRES);
        }
        if (currentItemMods.modSPD != 0)
        {
            modSPD += currentItemMods.modSPD;
            AddApplicableIcon(uiController.characterSPDBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modSPD);
        }
        if (currentItemMods.modHitPoints != 0)
        {
            modHitPoints += currentItemMods.modHitPoints;
            AddApplicableIcon(uiController.characterHPBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modHitPoints);
        }
        if (currentItemMods.modManaPoints != 0)
        {
            modManaPoints += currentItemMods.modManaPoints;
            AddApplicableIcon(uiController.characterMPBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modManaPoints);
        }
        if (currentItemMods.modDefense != 0)
        {
            modDefense += currentItemMods.modDefense;
            AddApplicableIcon(uiController.characterTotalDefenseBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modDefense);
        }
        if (currentItemMods.modMaxHP != 0)
        {
            modMaxHP += currentItemMods.modMaxHP;
            AddApplicableIcon(uiController.characterHPBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modMaxHP);
        }
        if (currentItemMods.modMaxMP != 0)
        {
            modMaxMP += currentItemMods.modMaxMP;
            AddApplicableIcon(uiController.characterMPBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modMaxMP);
        }
        if (currentItemMods.modWillpower != 0)
        {
            modWillpower += currentItemMods.modWillpower;
            AddApplicableIcon(uiController.characterWillpowerBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modWillpower);
        }
        if (currentItemMods.modReflex != 0)
        {
            modReflex += currentItemMods.modReflex;
            AddApplicableIcon(uiController.characterReflexBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modReflex);
        }
        // An all-weapon-damage value is added to slashing, piercing and blunt alike. The icon
        // value shows only the type's own part.
        if (currentItemMods.modResistSlashing != 0 || currentItemMods.modResistAllWeaponDamage != 0)
        {
            modResistSlashing += currentItemMods.modResistSlashing + currentItemMods.modResistAllWeaponDamage;
            AddApplicableIcon(uiController.characterResistSlashingBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modResistSlashing);
        }
        if (currentItemMods.modResistPiercing != 0 || currentItemMods.modResistAllWeaponDamage != 0)
        {
            modResistPiercing += currentItemMods.modResistPiercing + currentItemMods.modResistAllWeaponDamage;
            AddApplicableIcon(uiController.characterResistPiercingBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modResistPiercing);
        }
        if (currentItemMods.modResistBlunt != 0 || currentItemMods.modResistAllWeaponDamage != 0)
        {
            modResistBlunt += currentItemMods.modResistBlunt + currentItemMods.modResistAllWeaponDamage;
            AddApplicableIcon(uiController.characterResistBluntBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modResistBlunt);
        }
        if (currentItemMods.modResistPhysical != 0)
        {
            modResistPhysical += currentItemMods.modResistPhysical;
            AddApplicableIcon(uiController.characterResistPhysicalBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modResistPhysical);
        }
        if (currentItemMods.modResistFear != 0)
        {
            modResistFear += currentItemMods.modResistFear;
            AddApplicableIcon(uiController.characterResistFearBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modResistFear);
        }
        if (currentItemMods.modResistMagic != 0)
        {
            modResistMagic += currentItemMods.modResistMagic;
            AddApplicableIcon(uiController.characterResistMagicBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modResistMagic);
        }
        if (currentItemMods.modResistEarth != 0 || currentItemMods.modResistAllElements != 0)
        {
            modResistEarth += currentItemMods.modResistEarth + currentItemMods.modResistAllElements;
            AddApplicableIcon(uiController.characterResistEarthBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modResistEarth + currentItemMods.modResistAllElements);
        }
        if (currentItemMods.modResistFire != 0 || currentItemMods.modResistAllElements != 0)
        {
            modResistFire += currentItemMods.modResistFire + currentItemMods.modResistAllElements;
            AddApplicableIcon(uiController.characterResistFireBoxText.gameObject.transform.GetChild(0), null,
                currentItemMods, thisItem, currentItemMods.modResistFire + currentItemMods.modResistAllElements);
        }
        if (currentItemMods.modResistIce != 0 || currentItemMods.modResistAllElements != 0)
        {
            modResistIce += currentItemMods.modResistIce + currentItemMods.modResistAllElements;
            AddApplicableIcon(uiController.characterResistIceBoxText.gameObject.transform.GetChild(0), null,
                currentItemMods, thisItem, currentItemMods.modResistIce + currentItemMods.modResistAllElements);
        }
        if (currentItemMods.modResistShock != 0 || currentItemMods.modResistAllElements != 0)
        {
            modResistShock += currentItemMods.modResistShock + currentItemMods.modResistAllElements;
            AddApplicableIcon(uiController.characterResistShockBoxText.gameObject.transform.GetChild(0), null,
                currentItemMods, thisItem, currentItemMods.modResistShock + currentItemMods.modResistAllElements);
        }
        if (currentItemMods.modResistAcid != 0 || currentItemMods.modResistAllElements != 0)
        {
            modResistAcid += currentItemMods.modResistAcid + currentItemMods.modResistAllElements;
            AddApplicableIcon(uiController.characterResistAcidBoxText.gameObject.transform.GetChild(0), null,
                currentItemMods, thisItem, currentItemMods.modResistAcid + currentItemMods.modResistAllElements);
        }
        if (currentItemMods.modResistPoison != 0 || currentItemMods.modResistAllElements != 0)
        {
            modResistPoison += currentItemMods.modResistPoison + currentItemMods.modResistAllElements;
            AddApplicableIcon(uiController.characterResistPoisonBoxText.gameObject.transform.GetChild(0), null,
                currentItemMods, thisItem, currentItemMods.modResistPoison + currentItemMods.modResistAllElements);
        }
        // These values are summed without any icon.
        modResistHoly += currentItemMods.modResistHoly;
        modResistEvil += currentItemMods.modResistEvil;
        modResistAlteration += currentItemMods.modResistAlteration;
        if (currentItemMods.modInitiative != 0)
        {
            modInitiative += currentItemMods.modInitiative;
            AddApplicableIcon(uiController.characterInitiativeBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modInitiative);
        }
        if (currentItemMods.modMovementRate != 0)
        {
            modMovementRate += currentItemMods.modMovementRate;
            AddApplicableIcon(uiController.characterMovementRateBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modMovementRate);
        }
        if (currentItemMods.modFlanking != 0)
        {
            modFlanking += currentItemMods.modFlanking;
        }
        if (currentItemMods.modBackstab != 0)
        {
            modBackstab += currentItemMods.modBackstab;
        }
        if (currentItemMods.modToHit != 0)
        {
            modToHit += currentItemMods.modToHit;
            AddApplicableIcon(uiController.characterToHitBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modToHit);
        }
        if (currentItemMods.modDodge != 0)
        {
            modDodge += currentItemMods.modDodge;

            AddApplicableIcon(uiController.characterDodgeBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modDodge);
        }
        if (currentItemMods.modArmorRating != 0)
        {
            modArmorRating += currentItemMods.modArmorRating;
            AddApplicableIcon(uiController.characterArmorRatingBoxText.gameObject.transform.GetChild(0), null, 
                currentItemMods, thisItem, currentItemMods.modArmorRating);
        }
        if (currentItemMods.modHealthRegen != 0)
        { modHealthRegen += currentItemMods.modHealthRegen; }
        if (currentItemMods.modManaRegen != 0)
        { modManaRegen += currentItemMods.modManaRegen; }
        if (currentItemMods.modDestructionMagic != 0)
        { modDestructionMagic += currentItemMods.modDestructionMagic; }
        if (currentItemMods.modBindingMagic != 0)
        { modBindingMagic += currentItemMods.modBindingMagic; }
        if (currentItemMods.modProtectionMagic != 0)
        { modProtectionMagic += currentItemMods.modProtectionMagic; }
        if (currentItemMods.modSummoningMagic != 0)
        { modSummoningMagic += currentItemMods.modSummoningMagic; }
        if (currentItemMods.modTravellingMagic != 0)
        { modTravellingMagic += currentItemMods.modTravellingMagic; }
        if (currentItemMods.modTransmutationMagic != 0)
        { modTransmutationMagic += currentItemMods.modTransmutationMagic; }
        if (currentItemMods.modTransferenceMagic != 0)
        { modTransferenceMagic += currentItemMods.modTransferenceMagic; }
        // Each matching spell gets one bonus level. If the spell's capped level equals its skill
        // level, the cap also rises by one. For example, skill_Lvl 4 with cappedLevel 4 becomes
        // cappedLevel 5.
        if (currentItemMods.modExtraSpell != null && currentItemMods.modExtraSpell != "")
        {
            for (int i = 0; i < skillsHolder.mySpells.Count; ++i)
            {
                if (currentItemMods.modExtraSpell == skillsHolder.mySpells[i].skillName)
                {
                    skillsHolder.mySpells[i].bonusLevels += 1;

                    if (skillsHolder.mySpells[i].cappedLevel == skillsHolder.mySpells[i].skill_Lvl)
                    { skillsHolder.mySpells[i].cappedLevel += 1; }
                }
            }
        }

        modCriticalRate += currentItemMods.modCriticalRate;
        modCriticalMultiplier += currentItemMods.modCriticalMultiplier;

        // Range from a quiver is ignored while the weapon slot holds a bow. Every other modifier's
        // range is added.
        if (thisItem != null && thisItem.m_ItemType.ToString() == "Quiver" && myWornEquipmentIB[3] != null
            && myWornEquipmentIB[3].m_WeaponClass.ToString() == "Bow")
        { }
        else
        { modRange += currentItemMods.modRange; }

        lifeSteal += currentItemMods.modLifeSteal;
        manaSteal += currentItemMods.modManaSteal;
        findGold += currentItemMods.modFindGold;
        findGems += currentItemMods.modFindGems;
        modDigChance += currentItemMods.modDigChance;
        modLearnChance += currentItemMods.modLearnChance;
        modItemMultiplier += currentItemMods.modItemMultiplier;
        modMaxAbilityLvl += currentItemMods.modMaxAbilityLvl;
        modMaxSpellLvl += currentItemMods.modMaxSpellLvl;
        modManaCostReduction += currentItemMods.manaCostReduction;
        modSpellRange += currentItemMods.modSpellRange;

        // Skill bonuses go to fixed positions in mySkills. Indices 0 to 2 are always written, so a
        // non-monster needs at least three skills. Later indices are written only when the list is
        // long enough.
        if (isMonster == false)
        {
            skillsHolder.mySkills[0].outsideEnhancement += currentItemMods.modHandToHandWeapons;
            skillsHolder.mySkills[1].outsideEnhancement += currentItemMods.modAwareness;

            if (currentItemMods.modEvasion != 0)
            {
                skillsHolder.mySkills[2].outsideEnhancement += currentItemMods.modEvasion;
                // Evasion bonuses show their icon under the dodge box.
                AddApplicableIcon(uiController.characterDodgeBoxText.gameObject.transform.GetChild(0), null, 
                    currentItemMods, thisItem, currentItemMods.modEvasion);
            }

            if (skillsHolder.mySkills.Count > 3)
            { skillsHolder.mySkills[3].outsideEnhancement += currentItemMods.modOneHandedWeapons; }

            if (skillsHolder.mySkills.Count > 4)
            { skillsHolder.mySkills[4].outsideEnhancement += currentItemMods.modTwoHandedWeapons; }

            if (skillsHolder.mySkills.Count > 5)
            { skillsHolder.mySkills[5].outsideEnhancement += currentItemMods.modRangedWeapons; }

            if (skillsHolder.mySkills.Count > 6)
            { skillsHolder.mySkills[6].outsideEnhancement += currentItemMods.modMonsterLore; }

            if (skillsHolder.mySkills.Count > 7)
            { skillsHolder.mySkills[7].outsideEnhancement += currentItemMods.modSurvival; }

            if (skillsHolder.mySkills.Count > 8)
            { skillsHolder.mySkills[8].outsideEnhancement += currentItemMods.modFirstAid; }

            if (skillsHolder.mySkills.Count > 9)
            { skillsHolder.mySkills[9].outsideEnhancement += currentItemMods.modMusic; }

            if (skillsHolder.mySkills.Count > 10)
            { skillsHolder.mySkills[10].outsideEnhancement += currentItemMods.modDisarm; }

            if (skillsHolder.mySkills.Count > 11)
            { skillsHolder.mySkills[11].outsideEnhancement += currentItemMods.modStealth; }

            if (skillsHolder.mySkills.Count > 12)
            { skillsHolder.mySkills[12].outsideEnhancement += currentItemMods.modIdentify; }

            if (skillsHolder.mySkills.Count > 13)
            { skillsHolder.mySkills[13].outsideEnhancement += currentItemMods.modBarter; }

            if (skillsHolder.mySkills.Count > 14)
            { skillsHolder.mySkills[14].outsideEnhancement += currentItemMods.modBrew; }
        }
    }

    /// <summary>
    /// Gives the entity the type, body and species traits that match its feat controller, and
    /// copies heroBase traits into allTraits. A trait is skipped when one with the same name is
    /// already there. Monsters receive traits in allTraits, and others in skillsHolder.myTraits.
    /// </summary>
    public void AssignTraits()
    {
        // TYPE additions
        for (int i = 0; i < Tracker.ST.database.traitHolder.typeTraits.Count; ++i)
        {
            // Type traits match either the primary or the secondary creature type name.
            if (Tracker.ST.database.traitHolder.typeTraits[i].assignmentIdentifier == entityController.combatController.featController.m_CreatureType.ToString() ||
                Tracker.ST.database.traitHolder.typeTraits[i].assignmentIdentifier == entityController.combatController.featController.m_CreatureTypeSecondary.ToString())
            {
                if (Parser.GetTraitBase(entityController.combatController.featController.allTraits,
                    Tracker.ST.database.traitHolder.typeTraits[i].actualName) == null)
                {
                    if (isMonster == true)
                    {
                        entityController.combatController.featController.allTraits.Add(new TraitBase());
                        Tracker.ST.database.MatchTrait(entityController.combatController.featController.allTraits[entityController.combatController.featController.allTraits.Count - 1],
                            Tracker.ST.database.traitHolder.typeTraits[i]);
                    }
                    else
                    {
                        if (Parser.GetTraitBase(skillsHolder.myTraits, Tracker.ST.database.traitHolder.typeTraits[i].actualName) == null)
                        {
                            skillsHolder.myTraits.Add(new TraitBase());
                            Tracker.ST.database.MatchTrait(skillsHolder.myTraits[skillsHolder.myTraits.Count - 1],
                                Tracker.ST.database.traitHolder.typeTraits[i]);
                        }
                    }
                }
            }
        }

        // BODY additions
        for (int i = 0; i < Tracker.ST.database.traitHolder.bodyTraits.Count; ++i)
        {
            if (Tracker.ST.database.traitHolder.bodyTraits[i].assignmentIdentifier == entityController.combatController.featController.m_BodyType.ToString())
            {
                if (Parser.GetTraitBase(entityController.combatController.featController.allTraits,
                    Tracker.ST.database.traitHolder.bodyTraits[i].actualName) == null)
                {
                    if (isMonster == true)
                    {
                        entityController.combatController.featController.allTraits.Add(new TraitBase());
                        Tracker.ST.database.MatchTrait(entityController.combatController.featController.allTraits[entityController.combatController.featController.allTraits.Count - 1],
                            Tracker.ST.database.traitHolder.bodyTraits[i]);
                    }
                    else
                    {
                        if (Parser.GetTraitBase(skillsHolder.myTraits, Tracker.ST.database.traitHolder.bodyTraits[i].actualName) == null)
                        {
                            skillsHolder.myTraits.Add(new TraitBase());
                            Tracker.ST.database.MatchTrait(skillsHolder.myTraits[skillsHolder.myTraits.Count - 1],
                                Tracker.ST.database.traitHolder.bodyTraits[i]);
                        }
                    }
                }
            }
        }

        // SPECIES additions
        for (int i = 0; i < Tracker.ST.database.traitHolder.speciesTraits.Count; ++i)
        {
            // Species traits match when the combat controller's object name contains the
            // identifier followed by "_1".
            if (entityController.combatController.name.Contains(Tracker.ST.database.traitHolder.speciesTraits[i].assignmentIdentifier + "_1"))
            {
                if (Parser.GetTraitBase(entityController.combatController.featController.allTraits,
                    Tracker.ST.database.traitHolder.speciesTraits[i].actualName) == null)
                {
                    if (isMonster == true)
                    {
                        entityController.combatController.featController.allTraits.Add(new TraitBase());
                        Tracker.ST.database.MatchTrait(entityController.combatController.featController.allTraits[entityController.combatController.featController.allTraits.Count - 1],
                            Tracker.ST.database.traitHolder.speciesTraits[i]);
                    }
                    else
                    {
                        if (Parser.GetTraitBase(skillsHolder.myTraits, Tracker.ST.database.traitHolder.speciesTraits[i].actualName) == null)
                        {
                            skillsHolder.myTraits.Add(new TraitBase());
                            Tracker.ST.database.MatchTrait(skillsHolder.myTraits[skillsHolder.myTraits.Count - 1],
                                Tracker.ST.database.traitHolder.speciesTraits[i]);
                        }
                    }
                }
            }
        }

        // Each heroBase trait not yet in allTraits is added as a new TraitBase filled by
        // MatchTrait.
        for (int i = 0; i < heroBase.myTraits.Count; ++i)
        {
            if (Parser.GetTraitBase(entityController.combatController.featController.allTraits,
                heroBase.myTraits[i].actualName) == null)
            {
                entityController.combatController.featController.allTraits.Add(new TraitBase());
                Tracker.ST.database.MatchTrait(entityController.combatController.featController.allTraits[entityController.combatController.featController.allTraits.Count - 1],
                    heroBase.myTraits[i]);
            }
        }

        if (entityController.isHero == true)
        {
            // Heroes refresh each of their traits from the master trait looked up by name.
            for (int i = 0; i < skillsHolder.myTraits.Count; ++i)
            {
                Tracker.ST.database.MatchTrait(skillsHolder.myTraits[i],
                    Parser.GetAllTraits(skillsHolder.myTraits[i].actualName));
            }
        }
    }

    /// <summary>
    /// Reads slots from the first twelve children of equipmentHolder, in the same order
    /// CalculateWornEquipment uses. The holder must have at least twelve children.
    /// </summary>
    public void AssignWearableItems()
    {
        _ItemBack = equipmentHolder.transform.GetChild(0).gameObject;
        _ItemHead = equipmentHolder.transform.GetChild(1).gameObject;
        _ItemNeck = equipmentHolder.transform.GetChild(2).gameObject;
        _ItemWeapon = equipmentHolder.transform.GetChild(3).gameObject;
        _ItemChest = equipmentHolder.transform.GetChild(4).gameObject;
        _ItemShield = equipmentHolder.transform.GetChild(5).gameObject;
        _ItemSpellBook = equipmentHolder.transform.GetChild(6).gameObject;
        _ItemWaist = equipmentHolder.transform.GetChild(7).gameObject;
        _ItemHands = equipmentHolder.transform.GetChild(8).gameObject;
        _ItemTrinket = equipmentHolder.transform.GetChild(9).gameObject;
        _ItemFeet = equipmentHolder.transform.GetChild(10).gameObject;
        _ItemFinger = equipmentHolder.transform.GetChild(11).gameObject;
    }

    public void AddSetsToStats()
    {

    }

    /// <summary>
    /// True when any non-null effect name contains "chilled". Bosses always get false.
    /// </summary>
    public bool AssessChilled()
    {
        for (int i = statChange.Count - 1; i > -1; --i)
        {
            if (statChange[i] != null)
            {
                if (statChange[i].SB.effectName.Contains("chilled") && !isBoss)
                { return true; }
            }
        }

        return false;
    }

    /// <summary>
    /// Disables worn items whose strength requirement exceeds totalSTR and re-enables them once it
    /// is met. The whole check is skipped while in a menu.
    /// </summary>
    public void CheckForSTRReqFailures()
    {
        if (SceneController.sceneController.inMenu == true)
        { return; }

        bool stateSwitch = false;

        for (int i = 0; i < myWornEquipmentIB.Count; ++i)
        {
            // Items with no modifiers are not checked, because the requirement reads the first
            // modifier's modStrReq.
            if (myWornEquipmentIB[i].itemAttributeModifiers != null && myWornEquipmentIB[i].itemAttributeModifiers.Count != 0)
            {
                // For example, strReq 14, strReqMod 1 and modStrReq 2 give a requirement of 11, so
                // totalSTR 10 disables the item. When usingTwoHanded is set, strReqTwoHanded
                // replaces strReq.
                float myRequest = myWornEquipmentIB[i].strReq - myWornEquipmentIB[i].strReqMod 
                    - myWornEquipmentIB[i].itemAttributeModifiers[0].modStrReq;

                if (myWornEquipmentIB[i].usingTwoHanded == true)
                {
                    myRequest = myWornEquipmentIB[i].strReqTwoHanded - myWornEquipmentIB[i].strReqMod 
                        - myWornEquipmentIB[i].itemAttributeModifiers[0].modStrReq;
                }

                bool oldState = myWornEquipmentIB[i].unableToUse;

                // Only a change of state sets stateSwitch, so items already in the right state do
                // not start a new pass.
                if (myRequest > totalSTR && myWornEquipmentIB[i].unableToUse == false)
                {
                    print("Disabling: " + myWornEquipmentIB[i].prefabName);

                    myWornEquipmentIB[i].unableToUse = true;
                    stateSwitch = true;
                }
                else if (myRequest <= totalSTR && myWornEquipmentIB[i].unableToUse == true)
                {
                    myWornEquipmentIB[i].unableToUse = false;
                    stateSwitch = true;
                }
            }
        }

        // Recalculating if we switched the stats
        if (stateSwitch == true && Tracker.ST.database.nowLoading == false)
        {
            // The new pass drops or restores the changed items' bonuses, and can change totalSTR
            // again. It is skipped while the database is loading.
            CalculateEquipmentBonuses();

            if (Tracker.ST.uiController.displayInventory == true)
            {
                // Repopulate the UI if we found we needed too
                Tracker.ST.uiController.PopulateSharedInventory();
                // Both inventory panels are refilled only when the inventory is on screen.
                Tracker.ST.uiController.PopulatePersonalInventory();
            }
        }
    }
}
