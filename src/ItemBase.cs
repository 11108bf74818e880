/*
 * Holds the serializable data for one item: enums that classify its kind, material, damage and
 * body slot, plus inspector fields for generation, stats, stacking, sale and identification.
 * CalculateValue builds value and currentBarterPrice from the attribute modifiers, weapon range, a
 * per-material price table on Tracker.ST.gameVariables, the item tier and armor.
 * MakeMaterialAdjustments changes the strength requirement, damage bonus, armor boost and first
 * modifier according to the material, and the shared forge controller can limit it. CalculateValue
 * reads armorBoost, so running MakeMaterialAdjustments first lets a corundum armor bonus show in
 * the price.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemBase
{
    public enum ItemType
    {
        Blank,
        Weapon,
        Ingredient,
        Book,
        Note,
        Special,
        SpellBook,
        Shield,
        WeaponShield,
        Currency,
        Key,
        Armor,
        Necklace,
        Ring,
        Food,
        Potion,
        Clothing,
        LoreBook,
        Instrument,
        FollowIcon,
        Orb,
        Quiver,
        Charm,
        Chest,
        Gem,
        Recipe,
        Arrow
    }

    public enum MagicType
    {
        Mundane,
        Holy,
        Magic,
    }

    public enum BodyPlacement
    {
        None,
        Back,
        Head,
        Neck,
        Weapon,
        Chest,
        Shield,
        Book,
        Waist,
        Hands,
        Finger,
        Feet,
        Trinket,
        Any
    }

    public enum WeaponClass
    {
        None,
        Staff,
        Sword,
        Axe,
        Bow,
        Natural,
        Club,
        Hammer,
        Reach,
    }

    public enum WeaponType
    {
        None,
        HandToHand,
        OneHanded,
        TwoHanded,
        Ranged,
        Claws,
        Teeth,
        Slime,
        Suck,
    }

    public enum DamageType
    {
        None,
        Slashing,
        Piercing,
        Blunt,
        Acid
    }

    public enum OtherDamageType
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
    /// The explicit numbers matter: CalculateValue casts m_MaterialType to int and uses it as an
    /// index into gameVariables.materialValue. Renumbering or reordering members changes which
    /// price each material gets, and that table needs an entry for every value up to 21.
    /// </summary>
    public enum MaterialType
    {
        Cloth = 0,
        Paper = 1,
        Flesh = 2,
        Wood = 3,
        Iron = 4,
        Silver = 5,
        Coins = 6,
        Stone = 7,
        Bone = 8,
        Blank = 9,
        Book = 10,
        Leather = 11,
        Chitin = 12,
        Dirt = 13,
        Plant = 14,
        Mineral = 15,
        Gem = 16,
        Food = 17,
        Corundum = 18,
        Potion = 19,
        Gold = 20,
        Metal = 21
    }

    public string prefabName = "";
    public string namePrefix = "";
    public string unidentifiedName = "";
    public string identifiedName = "";
    public string modifiedName = "";
    public string engravedName = "";
    [Header("NOTIFICATIONS")]
    [TextArea(5, 20)]
    public string itemNotes;
    public bool hasBeenModified;
    public bool shopOnly;
    public bool randomlyGenerated;

    [Header("GENERATION")]
    public bool canBeGenerated = true;
    public bool canBeSpecial = true;
    public bool canBeSuperior = true;
    public bool canBeEnchanted = true;
    public bool materialUpgradable = true;
    public bool forcedEnchant;
    public int enchantDifficulty = 89;
    public bool canBeUsedTwoHanded = true;
    public int holdAmount = 1;
    public string onConsume;
    public int consumeSoundIndex;
    public string keyword;
    public bool allCharacters;
    public float gatherGlobalTime;
    public bool lastsForever;
    public bool randomRingImage;
    public int ringIndex1;

    [Header("ITEM VALUES")]
    public int armorRating;
    /// <summary>
    /// Raised by one for each corundum adjustment of armor or shields, and CalculateValue prices it
    /// together with armorRating.
    /// </summary>
    public int armorBoost;
    public float chanceToRoot;
    public float chanceToBurn;
    public float chanceToChill;
    public float chanceToJolt;
    public float chanceToPoison;
    public float chanceToBless;
    public float chanceToOngoingMagic;
    public bool canGiveOngoingMagicDmg;

    [Header("ITEM ATTRIBUTES")]
    public bool generateFromScratch;
    public bool usingTwoHanded;
    public float strReq;
    public float strReqTwoHanded;
    /// <summary>
    /// Raised by MakeMaterialAdjustments: by 1 for silver weapons, armor and shields, and by 2 for
    /// corundum weapons.
    /// </summary>
    public float strReqMod;
    public float weightGain;
    public float agiReq;
    public bool unableToUse;
    public bool consumable;
    public bool consumeStack;
    public bool needsPickAxe;
    public bool needsIdentification;
    public int identifyDifficulty;
    public bool identified;
    public bool seenInInv;
    public bool blinkUntilEquipped;
    public bool destroyOnTake;
    public bool overrideShieldUse;
    public float identifyCounter;
    public float identifyTimeLog;
    public bool used;
    public bool chest;
    public bool locked;

    [Header("SPECIAL ATTRIBUTES")]
    public string specialInfo = "";

    [Header("STACK ATTRIBUTES")]
    public int numberInStack = 1;
    public int stackMax = 99;
    public string questOnTake = "";
    public string invokeString = "";
    public string invokeOnGenerate = "";
    [Header("INVOKE ATTRIBUTES")]
    public List<string> activateTriggersOnEquip;
    public List<string> activateTriggersOnTake;
    public List<string> boolsOnTake;
    public bool activateTriggerOnRead;
    public bool hasBeenEquipped;
    public bool hasSecondaryImage;
    public int invokeChild;
    public string setName = "";

    public bool unique;
    public bool isOre;
    public bool isMoldyBook;
    public List<string> attributeList = new List<string>();
    public List<string> charactersWhoUsed = new List<string>();

    [Header("WEAPON ATTRIBUTES")]
    public float minRange;
    public float maxRange;

    [Header("EQUIPPING ATTRIBUTES")]
    public bool canBeEquipped;
    public bool usableOnlyByAnimals;
    public bool usableOnlyByFae;

    [Header("BOOK ATTRIBUTES")]
    public bool canBeNoteRead;
    public bool canBeBookRead;
    public bool bookOrNote;

    public bool markedForSale;
    public bool sellLock;
    [Header("SALE ATTRIBUTES")]
    public bool canBeSold = true;
    public bool canBeDiscarded = true;
    public int value;
    /// <summary>
    /// CalculateValue adds this after the tier multiplication, so tier does not scale it.
    /// </summary>
    public int uniqueValue;
    /// <summary>
    /// CalculateValue sets this to value clamped to 1..9999999, so it stays at least 1 even when
    /// value is zero or negative.
    /// </summary>
    public int currentBarterPrice;
    public int lastExchangedFor;

    [Header("EXTENSION ATTRIBUTES")]
    public bool torch;
    public bool hasCordedExtension;
    public bool tempWeapon;
    public bool charNaturalWeapon;

    [Header("CRITICAL ATTRIBUTES")]
    public float criticalChance = 0.01f;
    public float criticalMultiplier = 2f;
    public string itemToReplace = "";
    [Header("CRITICAL ATTRIBUTES")]
    public float growthTime;

    /// <summary>
    /// CalculateValue sums over every entry. MakeMaterialAdjustments writes to index 0, so it needs
    /// at least one entry or it throws.
    /// </summary>
    public List<ItemAttributeModifier> itemAttributeModifiers = new List<ItemAttributeModifier>();
    public List<StatChangeBase> statChangeBase = new List<StatChangeBase>();

    [Header("MATERIAL ATTRIBUTES")]
    public float materialDmgBonus;
    /// <summary>
    /// Set at the start of MakeMaterialAdjustments, even on its early-return paths; that method
    /// never reads it.
    /// </summary>
    public bool madeAdjustments;
    public ItemType m_ItemType;
    public WeaponType m_WeaponType;
    public WeaponClass m_WeaponClass;
    public MaterialType m_MaterialType;
    public MagicType m_MagicType;
    public DamageType m_DamageType;
    public OtherDamageType m_OtherDamageType;
    public SecondaryDamageType m_SecondaryDamageType;
    public BodyPlacement m_BodyPlacement;
    public bool useSTR = true;
    public bool usableOnlyByHumanoids = true;
    [Header("ITEM LEVELS")]
    public float imageScale = 1f;
    public int itemTier = 1;
    public int reassessedItemTier = 1;
    public float timeCreated = -1;
    public float daysUntilRemoval = -1;

    public int ringIndex2 = 9999;
    #region Runtime values
    public float totalMinDmg;
    public float totalMaxDmg;
    public float totalMinRange;
    public float totalMaxRange;
    public float totalCritChance;
    public float totalCritMult;
    public float totalArmorRating;
    public bool noDamage;
    #endregion

    /// <summary>
    /// Accepts only an exact, case-sensitive member name. Any other string leaves m_MaterialType
    /// unchanged instead of throwing.
    /// </summary>
    public void SetMaterialType(string materialName)
    {
        if (!System.Enum.IsDefined(typeof(MaterialType), materialName))
        {
            return;
        }

        if (materialName == "Default")
        {
            return;
        }
        m_MaterialType = (MaterialType)System.Enum.Parse(typeof(MaterialType), materialName);
    }

    /// <summary>
    /// Unlike SetMaterialType, no check is made first: Enum.Parse throws on a name that is not a
    /// BodyPlacement member.
    /// </summary>
    public void SetBodyType(string materialName)
    {
        m_BodyPlacement = (BodyPlacement)System.Enum.Parse(typeof(BodyPlacement), materialName);
    }

    /// <summary>
    /// Enum.Parse throws on a string that is not a DamageType member, so callers must pass a valid
    /// name.
    /// </summary>
    public void SetDamageType(string damageType)
    {
        m_DamageType = (DamageType)System.Enum.Parse(typeof(DamageType), damageType);
    }

    /// <summary>
    /// Rebuilds value from zero on each call, so repeated calls with unchanged inputs give the same
    /// result.
    /// </summary>
    public void CalculateValue()
    {
        value = 0;
        for (int i = 0; i < itemAttributeModifiers.Count; i++)
        {
            // Food adds the raw identification difficulty for each modifier, with no clamp and
            // none of the stat bonuses below.
            if (m_ItemType.ToString() == "Food")
            {
                value += (int)itemAttributeModifiers[i].GetIdentificationDifficulty();
            }
            else
            {
                float multipler = 5; // 5 gold coins per id difficulty for everything except food (food is +1 per difficulty)
                if (m_ItemType.ToString() == "Potion")
                    multipler += 1; // Potions add 1 power per difficulty
                if (m_ItemType.ToString() == "Ingredient")
                    multipler += 3; // Ingredients add 3 power per difficulty
                if (m_ItemType.ToString() == "SpellBook")
                    multipler += 95;
                if (m_ItemType.ToString() == "Orb")
                    multipler += 100;
                // Enchanted modifiers add 60 on top of the type bonus, so an enchanted Orb
                // modifier prices at 5 + 100 + 60 = 165 per difficulty.
                if (itemAttributeModifiers[i].enchantment)
                    multipler += 60;

                // Difficulty is clamped to at least 1, so every non-food modifier adds at least
                // its multiplier. Example: a potion modifier with difficulty 3 and no enchantment
                // gives 3 × 6 = 18.
                int difficulty = Mathf.Clamp((int)itemAttributeModifiers[i].GetIdentificationDifficulty(), 1, 9999);
                value += difficulty * (int)multipler;
                // Each stat is truncated to int before it is multiplied, so a fractional stat such
                // as modSpellRange 0.5 adds nothing.
                value += (int)itemAttributeModifiers[i].modHoned * 6;
                value += (int)itemAttributeModifiers[i].modFine * 7;
                value += (int)itemAttributeModifiers[i].modExquisite * 8;
                value += (int)itemAttributeModifiers[i].modSTR * 25;
                value += (int)itemAttributeModifiers[i].modAGI * 25;
                value += (int)itemAttributeModifiers[i].modRES * 25;
                value += (int)itemAttributeModifiers[i].modMND * 25;
                value += (int)itemAttributeModifiers[i].modSPI * 25;
                value += (int)itemAttributeModifiers[i].modSPD * 25;
                value += (int)itemAttributeModifiers[i].modSpellRange * 4000;
                value += (int)itemAttributeModifiers[i].modMaxAbilityLvl * 2500;
                value += (int)itemAttributeModifiers[i].modMaxSpellLvl * 2750;
                value += (int)itemAttributeModifiers[i].modStrReq * 500;
                value += (int)itemAttributeModifiers[i].modResistAllWeaponDamage * 100;
                value += (int)itemAttributeModifiers[i].manaCostReduction * 100;
            }
        }
        // Only weapons with a class add range value. minRange 0 adds 1, and maxRange 3 adds (3 −
        // 1) × 3 = 6; a minRange above 1 subtracts.
        if (m_WeaponClass.ToString() != "None")
        {
            value += (int)(1f - minRange);
            value += (int)(maxRange - 1f) * 3;
        }
        // Material worth is added before the tier scaling, so it is multiplied too.
        value += Tracker.ST.gameVariables.materialValue[(int)m_MaterialType];
        // Integer division makes the tier factor 1, 2, 4 and 8 for tiers 1 to 4; tier 1 gives 0,
        // which is clamped to 1.
        value *= Mathf.Clamp(itemTier * itemTier / 2, 1, 9999);
        value += uniqueValue;
        // Armor adds 100 for each point beyond the first. A rating of 3 with no boost adds 200,
        // and 0 or 1 adds nothing.
        value += Mathf.Clamp(((armorRating + armorBoost) * 100) - 100, 0, 999999);
        // The Charm check and the prefab-name check are separate, so an item matching both is
        // divided by 16, with integer truncation at each step.
        if (m_ItemType.ToString() == "Charm")
            value /= 4;
        if (prefabName.Contains("healing_1") || prefabName.Contains("mana_1") || prefabName.Contains("rejuvination_1"))
            value /= 4;
        currentBarterPrice = Mathf.Clamp(value, 1, 9999999);
    }
    /// <summary>
    /// Each call adds its changes again, so calling it twice on a silver weapon raises strReqMod by
    /// 2. While the forge controller is applying changes, only the material named in
    /// onlyApplyChangesTo is handled, and the others return untouched.
    /// </summary>
    public void MakeMaterialAdjustments()
    {
        madeAdjustments = true;
        string material = m_MaterialType.ToString();

        string itemType = m_ItemType.ToString();

        // Iron changes only pickaxe weapons, giving them modFindGems 1; other iron items are left
        // as they are.
        if (material == "Iron")
        {
            if(Tracker.ST.forgeController.applyingFromForge && Tracker.ST.forgeController.onlyApplyChangesTo != "Iron")
            {
                return;
            }
            if(itemType == "Weapon" && prefabName.Contains("pickaxe"))
            {
                itemAttributeModifiers[0].modFindGems = 1;
                return;
            }
        }
        if (material == "Silver")
        {
            // Items whose prefab name already contains "silver" are skipped, as corundum ones are
            // below, and the check is case-sensitive.
            if(!prefabName.Contains("silver"))
            {
                if (Tracker.ST.forgeController.applyingFromForge && Tracker.ST.forgeController.onlyApplyChangesTo != "Silver")
                {
                    return;
                }
                if (itemType == "Weapon")
                {
                    
                    strReqMod += 1f;
                    if (prefabName.Contains("pickaxe"))
                    {
                        itemAttributeModifiers[0].modFindGems = 3;
                        return;
                    }
                } else if(itemType == "Armor" || itemType == "Shield")
                {
                    strReqMod += 1f;
                    // Magic resistance rises by 5 only while it is below 10, so from 0 it reaches
                    // 5, then 10, and then stops, while strReqMod still rises on each call.
                    if (itemAttributeModifiers[0].modResistMagic < 10)
                    {
                        itemAttributeModifiers[0].modResistMagic += 5;
                        return;
                    }
                }
            }
        }
        if (material == "Corundum")
        {
            if (!prefabName.Contains("corundum"))
            {
                if (Tracker.ST.forgeController.applyingFromForge && Tracker.ST.forgeController.onlyApplyChangesTo != "Corundum")
                {
                    return;
                }
                // Corundum weapons gain 1 damage bonus and 2 strength requirement, and pickaxes
                // also get modFindGems 5.
                if (itemType == "Weapon")
                {
                    materialDmgBonus += 1f;
                    strReqMod += 2f;
                    if (prefabName.Contains("pickaxe"))
                    {
                        itemAttributeModifiers[0].modFindGems = 5;
                        return;
                    }
                }
                else if (itemType == "Armor" || itemType == "Shield")
                {
                    // Armor and shields gain one point of armorBoost, which CalculateValue prices
                    // at 100.
                    armorBoost += 1;
                }
            }
        }
    }
}
