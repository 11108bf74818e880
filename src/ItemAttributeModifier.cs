/*
 * Holds one item's modifiers: stats, resistances, elemental and weapon damage, skills, spell
 * schools, pairs of creature type and multiplier, and an optional granted spell. ApplyBonuses
 * rolls one attribute from a list the caller supplies and adds a random value to the field of that
 * name through reflection, so every name in that list must match a float field here or be
 * "modMonsterType". MakeSuperior and AmplifyEnchantment raise fields that are already nonzero.
 * CheckForBonuses turns the values into tooltip text and refills the two parallel "SoFar" lists as
 * a side effect. GetIdentificationDifficulty sums the values into one score, and CompareToThis
 * tests exact equality field by field.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemAttributeModifier
{
    /// <summary>
    /// CheckForBonuses reads this flag in two ways. It looks for the first flagged modifier in the
    /// owning item's list, and it decides whether to print the "Enchantments:" header.
    /// </summary>
    public bool enchantment;
    /// <summary>
    /// Set to true by MakeSuperior. No other method in this class reads it.
    /// </summary>
    public bool superior;
    public bool temp;
    /// <summary>
    /// ApplyBonuses sets exactly one of these three flags on its 1-in-100 roll. When any of them is
    /// true, CheckForBonuses leaves out the enchantment header for this modifier.
    /// </summary>
    public bool miala = false;
    public bool tethrys = false;
    public bool gammon = false;
    public bool sharpened = false;

    public string setName = "";

    /// <summary>
    /// Flat stat bonuses. When ApplyBonuses picks one of these six names, it halves enchantLevel
    /// and clamps it to 1..3 first, so stat rolls stay small.
    /// </summary>
    [Header("STAT MODIFIERS")]
    public float modSTR;
    public float modAGI;
    public float modMND;
    public float modSPI;
    public float modRES;
    public float modSPD;

    [Header("HEALTH AND MANA MODIFIERS")]
    public float modHealthRegen;
    public float modManaRegen;
    public float modMaxHP;
    /// <summary>
    /// ApplyBonuses never picks the name "modHitPoints" from its attribute list. The field can
    /// still hold a value set in the Inspector, and the tooltip, amplify methods and difficulty sum
    /// all handle it.
    /// </summary>
    public float modHitPoints;
    public float modMaxMP;
    public float modManaPoints;

    /// <summary>
    /// ApplyBonuses multiplies the roll by 5 for any name that contains "Resist", so these fields
    /// grow in steps of 5. The tooltip shows them with a "%" sign, and GetIdentificationDifficulty
    /// divides most of them by 10 before summing.
    /// </summary>
    [Header("RESIST MODIFIERS")]
    public float modWillpower;
    public float modReflex;
    public float modResistPhysical;
    public float modResistFear;
    public float modResistMind;
    public float modResistMagic;
    public float modResistEarth;
    public float modResistFire;
    public float modResistIce;
    public float modResistShock;
    public float modResistAcid;
    public float modResistPoison;
    public float modResistHoly;
    public float modResistEvil;
    public float modResistAlteration;

    /// <summary>
    /// These fields have no Header, so the Inspector lists them under the resist group above.
    /// modResistAllElements also contains "Resist", so its ApplyBonuses rolls are multiplied by 5
    /// too.
    /// </summary>
    public float modInitiative;
    public float modMovementRate;
    public float modFlanking;
    public float modBackstab;
    /// <summary>
    /// GetIdentificationDifficulty divides this value by 3, not 10. AmplifyEnchantment and
    /// MakeSuperior add a flat amplifier to it, without the ×5 they use on other resists.
    /// </summary>
    public float modResistAllElements;

    /// <summary>
    /// The tooltip shows modCriticalRate as a fraction times 100, so 0.05 prints as "5%".
    /// modIgnoreArmor prints as "Ignore All Armor" only when it equals exactly 9999.
    /// </summary>
    [Header("DAMAGE DEALING MODIFIERS")]
    public float modToHit;
    public float modDodge;
    public float modDefense;
    public float modArmorRating;
    public float modIgnoreArmor;
    public float modCriticalRate;
    public float modCriticalMultiplier;
    public float modMinDamage;
    public float modMaxDamage;
    public float modRange;
    

    [Header("DAMAGE TYPE MODIFIERS")]
    public float modResistSlashing;
    public float modResistPiercing;
    public float modResistBlunt;
    public float modResistAllWeaponDamage;

    /// <summary>
    /// ApplyBonuses raises the first three fields when it picks fire, ice or poison damage on a
    /// Trinket or Weapon placement. The tooltip never prints them. CompareToThis and both amplify
    /// methods do include them.
    /// </summary>
    [Header("ELEMENTAL TOHIT MODS")]
    public float modChanceToBurn;
    public float modChanceToChill;
    public float modChanceToPoison;
    public float chanceToOngoingMagic;

    /// <summary>
    /// The tooltip labels modStrReq "Reduced Weight". ApplyBonuses adds to it through a nested call
    /// when a Shield or Armor rolls a refined modifier.
    /// </summary>
    [Header("WEIGHT MODIFIERS")]
    public float modStrReq;
    public float modAgiReq;


    /// <summary>
    /// In the tooltip, elemental damage lines read "Spell" for Orb, Wand and Staff item types and
    /// "Weapon" for every other type. These values are shown but never recorded in the SoFar lists.
    /// </summary>
    [Header("ELEMENTAL MODIFIERS")]
    public float modFireDamage;
    public float modIceDamage;
    public float modShockDamage;
    public float modAcidDamage; 
    public float modEarthDamage; 
    public float modPoisonDamage;
    public float modHolyDamage;
    public float modMagicDamage;

    [Header("DAMAGE TYPE MODIFIERS")]
    public float modSlashingDamage;
    public float modPiercingDamage;
    public float modBluntDamage;

    /// <summary>
    /// The tooltip prints each school with a fixed effect label, such as "Damage", "Memorize" or
    /// "Monster Health Bonus". Transmutation prints its one value twice, once as Memorize and once
    /// as Spell Duration.
    /// </summary>
    [Header("SPELL TYPE MODIFIERS")]
    public float modDestructionMagic;
    public float modBindingMagic;
    public float modProtectionMagic;
    public float modSummoningMagic;
    public float modTravellingMagic;
    public float modTransmutationMagic;
    public float modTransferenceMagic;

    /// <summary>
    /// CheckForBonuses prints all of these skills, but it records only modStealth in the SoFar
    /// lists. If ApplyBonuses picks a name ending in "Weapons" for a Weapon item, it may switch
    /// that choice to the item's own weapon type.
    /// </summary>
    [Header("SKILL MODIFIERS")]
    public float modHandToHandWeapons;
    public float modAwareness;
    public float modEvasion;
    public float modOneHandedWeapons;
    public float modTwoHandedWeapons;
    public float modRangedWeapons;
    public float modMonsterLore;
    public float modSurvival;
    public float modFirstAid;
    public float modMusic;
    public float modDisarm;
    public float modStealth;
    public float modIdentify;
    public float modBarter;
    public float modBrew;

    /// <summary>
    /// The tooltip adds "%" to gold, gems and learn chance but not to modDigChance.
    /// modItemMultiplier is a fraction shown times 100.
    /// </summary>
    [Header("TYPE MODIFIERS")]
    public float modFindGold;
    public float modFindGems;
    public float modDigChance;
    public float modLearnChance;
    public float modItemMultiplier;

    /// <summary>
    /// Refined bonuses appear in the tooltip only when the item type is "Weapon". ApplyBonuses lets
    /// them change a value without flagging the item for identification or renaming it.
    /// </summary>
    [Header("REFINED MODIFIERS")]
    public float modHoned;
    public float modFine;
    public float modExquisite;

    /// <summary>
    /// Shown as flat numbers and recorded in the SoFar lists. Both amplify methods raise them.
    /// </summary>
    [Header("STEALING")]
    public float modLifeSteal;
    public float modManaSteal;

    /// <summary>
    /// CheckForBonuses prints these with a fixed "+". No amplify method changes them, and
    /// GetIdentificationDifficulty leaves them out.
    /// </summary>
    [Header("LEVEL MODIFIERS")]
    public float modMaxAbilityLvl;
    public float modMaxSpellLvl;

    public float modSpellRange;
    public float manaCostReduction;

    /// <summary>
    /// These two lists run in parallel: entry i of the type list pairs with entry i of the
    /// multiplier list. A multiplier is a fraction, so a roll of 3 stores 0.3, which the tooltip
    /// shows as "+30% damage VS" that type.
    /// </summary>
    [Header("TYPE MODIFIERS")]
    public List<string> modMonsterType = new();
    public List<float> modMonsterTypeMult = new();

    [Header("LORE MODIFIERS")]
    public string monsterType = "";

    /// <summary>
    /// When this is not empty, the tooltip looks the spell up by this name in the global spell
    /// list. ApplyBonuses fills it for Ring, Orb and Staff items.
    /// </summary>
    [Header("SPELL ADDED")]
    public string modExtraSpell = "";

    /// <summary>
    /// The tooltip prints "Knockback" only when this value is above zero. The size of the value is
    /// never shown.
    /// </summary>
    [Header("KNOCKBACK")]
    public float modKnockback;

    /// <summary>
    /// Parallel lists of field names and their values. CheckForBonuses rebuilds them on every call.
    /// They cover only some attributes: stats, resists, combat values, stealth, find, learn and
    /// regen. Elemental damage, most skills and the spell schools are left out.
    /// </summary>
    public List<string> attributesModifiedSoFar = new List<string>();
    public List<float> attributeValuesModifiedSoFar = new List<float>();

    /// <summary>
    /// Builds the rich-text tooltip for this modifier. Each non-zero field adds one line that
    /// starts with "\n", and the lines come out in a fixed order. itemBase may be null, in which
    /// case the enchantment header is still printed, the Weapon-only refined lines are skipped, and
    /// elemental damage is labelled "Weapon".
    /// </summary>
    public string CheckForBonuses(ItemBase itemBase = null)
    {
        //for printing this item's modifiers, we go in order, so only the first enchantment should be printed
        bool printBonuses = true;
        // Finds the first modifier on the item that is flagged as an enchantment. Only that one
        // prints the "Enchantments:" header, so an item with several enchantments shows the header
        // once.
        ItemAttributeModifier firstEnchantment = null;

        if (itemBase != null)
        {
            for (int i = 0; i < itemBase.itemAttributeModifiers.Count; i++)
            {
                if (itemBase.itemAttributeModifiers[i].enchantment)
                {
                    firstEnchantment = itemBase.itemAttributeModifiers[i];
                    break;
                }
            }
        }

        // This comparison uses reference identity. If this instance is not the item's first
        // enchantment, and that includes when it is not in the item's list at all, the header is
        // suppressed.
        if (firstEnchantment != null && firstEnchantment != this)
        {
            printBonuses = false;
        }

        // Stays empty when no item is given, so the Weapon-only refined lines below are skipped.
        string isWeaponOrSpell = "";
        if (itemBase != null)
        {
            isWeaponOrSpell = itemBase.m_ItemType.ToString();
        }

        // The lists are rebuilt here when they are null, so the Clear and Add calls below cannot
        // throw.
        if (attributesModifiedSoFar == null)
        {
            attributesModifiedSoFar = new List<string>();
        }

        if (attributeValuesModifiedSoFar == null)
        {
            attributeValuesModifiedSoFar = new List<float>();
        }

        // Cleared first so the lists reflect only this call. If CheckForBonuses is called twice,
        // the same attribute is not recorded twice.
        attributesModifiedSoFar.Clear();
        attributeValuesModifiedSoFar.Clear();

        string returnString = "";

        // The header needs three things: this is an enchantment, it is the first enchantment on
        // the item, and none of the three special flags is set.
        if (enchantment == true)
        {
            if (printBonuses == true)
            {
                if((miala == false) && (tethrys == false) && (gammon == false))
                returnString += "\n<color=#D76EFF>Enchantments:</color>\n";
            }
        }

        // The refined bonuses below print only for Weapon items. On any other item type they stay
        // silent even when they are nonzero.
        if (modHoned != 0)
        {
            if (isWeaponOrSpell == "Weapon")
            {
                // Mathf.Sign(x) * x gives the absolute value, so -3 prints as 3 and 3 prints as 3.
                // The same pattern throughout means every displayed number is a magnitude.
                returnString += "\nMIN Dmg Bonus: " + (Mathf.Sign(modHoned) * modHoned);
            }
        }

        if (modFine != 0)
        {
            if (isWeaponOrSpell == "Weapon")
            {
                returnString += "\nMAX Dmg Bonus: " + (Mathf.Sign(modFine) * modFine);
            }
        }

        if (modExquisite != 0)
        {
            if (isWeaponOrSpell == "Weapon")
            {
                returnString += "\nMIN/MAX Dmg Bonus: " + (Mathf.Sign(modExquisite) * modExquisite);
            }
        }

        if (modStrReq != 0)
        {
            // The value is shown as a magnitude under the label "Reduced Weight", and it is not
            // recorded in the SoFar lists.
            returnString += "\nReduced Weight:    " + (Mathf.Sign(modStrReq) * modStrReq);
        }

        // This loop reads modMonsterTypeMult with the same index, so the multiplier list must be
        // at least as long as the type list. Entries with an empty type name are skipped.
        if (modMonsterType != null)
        {
        
            for (int i = 0; i < modMonsterType.Count; i++)
            {
                if (modMonsterType[i] != "")
                {
                    // A non-negative multiplier gets a leading "+". A negative one already prints
                    // its own minus sign, so -0.2 shows as "-20% damage".
                    if (modMonsterTypeMult[i] >= 0)
                    {
                        returnString += "\n+" + (modMonsterTypeMult[i] * 100f) + "% damage <color=#86C0FF>VS </color>" + modMonsterType[i];
                    }
                    else
                    {
                        returnString += "\n" + (modMonsterTypeMult[i] * 100f) + "% damage <color=#86C0FF>VS </color>" + modMonsterType[i];
                    }
                }
            }
        }
       

        // From here on, most recorded attributes add both their field name and their raw signed
        // value to the parallel lists.
        if (modResistAllElements != 0)
        {
            returnString += "\nResist All Elements: " + (Mathf.Sign(modResistAllElements) * modResistAllElements) + "%";
            attributesModifiedSoFar.Add("modResistAllElements");
            attributeValuesModifiedSoFar.Add(modResistAllElements);
        }

        if (modResistAllWeaponDamage != 0)
        {
            returnString += "\nResist All Weapon Damage: " + (Mathf.Sign(modResistAllWeaponDamage) * modResistAllWeaponDamage) + "%";
            attributesModifiedSoFar.Add("modResistAllWeaponDamage");
            attributeValuesModifiedSoFar.Add(modResistAllWeaponDamage);
        }

        if (modSTR != 0)
        {
            returnString += "\nSTR:    " + (Mathf.Sign(modSTR) * modSTR);
            attributesModifiedSoFar.Add("modSTR");
            attributeValuesModifiedSoFar.Add(modSTR);
        }

        if (modAGI != 0)
        {
            returnString += "\nAGI:    " + (Mathf.Sign(modAGI) * modAGI);
            attributesModifiedSoFar.Add("modAGI");
            attributeValuesModifiedSoFar.Add(modAGI);
        }

        if (modMND != 0)
        {
            returnString += "\nMND:    " + (Mathf.Sign(modMND) * modMND);
            attributesModifiedSoFar.Add("modMND");
            attributeValuesModifiedSoFar.Add(modMND);
        }

        if (modSPI != 0)
        {
            returnString += "\nSPI:    " + (Mathf.Sign(modSPI) * modSPI);
            attributesModifiedSoFar.Add("modSPI");
            attributeValuesModifiedSoFar.Add(modSPI);
        }

        if (modRES != 0)
        {
            returnString += "\nRES:    " + (Mathf.Sign(modRES) * modRES);
            attributesModifiedSoFar.Add("modRES");
            attributeValuesModifiedSoFar.Add(modRES);
        }

        if (modSPD != 0)
        {
            returnString += "\nSPD:    " + (Mathf.Sign(modSPD) * modSPD);
            attributesModifiedSoFar.Add("modSPD");
            attributeValuesModifiedSoFar.Add(modSPD);
        }

        if (modHitPoints != 0)
        {
            returnString += "\nHP:    " + (Mathf.Sign(modHitPoints) * modHitPoints);
            attributesModifiedSoFar.Add("modHitPoints");
            attributeValuesModifiedSoFar.Add(modHitPoints);
        }

        if (modManaPoints != 0)
        {
            returnString += "\nMP:    " + (Mathf.Sign(modManaPoints) * modManaPoints);
            attributesModifiedSoFar.Add("modManaPoints");
            attributeValuesModifiedSoFar.Add(modManaPoints);
        }

        if (modDefense != 0)
        {
            returnString += "\nDefense:    " + (Mathf.Sign(modDefense) * modDefense);
            attributesModifiedSoFar.Add("modDefense");
            attributeValuesModifiedSoFar.Add(modDefense);
        }

        if (modMaxHP != 0)
        {
            returnString += "\nMaxHP:    " + (Mathf.Sign(modMaxHP) * modMaxHP);
            attributesModifiedSoFar.Add("modMaxHP");
            attributeValuesModifiedSoFar.Add(modMaxHP);
        }

        if (modMaxMP != 0)
        {
            returnString += "\nMaxMP:    " + (Mathf.Sign(modMaxMP) * modMaxMP);
            attributesModifiedSoFar.Add("modMaxMP");
            attributeValuesModifiedSoFar.Add(modMaxMP);
        }

        if (modWillpower != 0)
        {
            returnString += "\nWillpower:    " + (Mathf.Sign(modWillpower) * modWillpower);
            attributesModifiedSoFar.Add("modWillpower");
            attributeValuesModifiedSoFar.Add(modWillpower);
        }

        if (modReflex != 0)
        {
            returnString += "\nReflex:    " + (Mathf.Sign(modReflex) * modReflex);
            attributesModifiedSoFar.Add("modReflex");
            attributeValuesModifiedSoFar.Add(modReflex);
        }


        // Weapon-type resists print as percentages. They follow the core stats and defensive
        // values, whose order matches the SoFar lists.
        if (modResistSlashing != 0)
        {
            returnString += "\nResist Slashing:    " + (Mathf.Sign(modResistSlashing) * modResistSlashing) + "%";
            attributesModifiedSoFar.Add("modResistSlashing");
            attributeValuesModifiedSoFar.Add(modResistSlashing);
        }

        if (modResistPiercing != 0)
        {
            returnString += "\nResist Piercing:    " + (Mathf.Sign(modResistPiercing) * modResistPiercing) + "%";
            attributesModifiedSoFar.Add("modResistPiercing");
            attributeValuesModifiedSoFar.Add(modResistPiercing);
        }

        if (modResistBlunt != 0)
        {
            returnString += "\nResist Blunt:    " + (Mathf.Sign(modResistBlunt) * modResistBlunt) + "%";
            attributesModifiedSoFar.Add("modResistBlunt");
            attributeValuesModifiedSoFar.Add(modResistBlunt);
        }

        if (modResistPhysical != 0)
        {
            returnString += "\nResist Physical:    " + (Mathf.Sign(modResistPhysical) * modResistPhysical) + "%";
            attributesModifiedSoFar.Add("modResistPhysical");
            attributeValuesModifiedSoFar.Add(modResistPhysical);
        }

        if (modResistFear != 0)
        {
            returnString += "\nResist Fear:    " + (Mathf.Sign(modResistFear) * modResistFear) + "%";
            attributesModifiedSoFar.Add("modResistFear");
            attributeValuesModifiedSoFar.Add(modResistFear);
        }

        if (modResistMind != 0)
        {
            returnString += "\nResist Mind:    " + (Mathf.Sign(modResistMind) * modResistMind) + "%";
            attributesModifiedSoFar.Add("modResistMind");
            attributeValuesModifiedSoFar.Add(modResistMind);
        }

        if (modResistMagic != 0)
        {
            returnString += "\nResist Magic:    " + (Mathf.Sign(modResistMagic) * modResistMagic) + "%";
            attributesModifiedSoFar.Add("modResistMagic");
            attributeValuesModifiedSoFar.Add(modResistMagic);
        }

        if (modResistEarth != 0)
        {
            returnString += "\nResist Earth:    " + (Mathf.Sign(modResistEarth) * modResistEarth) + "%";
            attributesModifiedSoFar.Add("modResistEarth");
            attributeValuesModifiedSoFar.Add(modResistEarth);
        }

        if (modResistFire != 0)
        {
            returnString += "\nResist Fire:    " + (Mathf.Sign(modResistFire) * modResistFire) + "%";
            attributesModifiedSoFar.Add("modResistFire");
            attributeValuesModifiedSoFar.Add(modResistFire);
        }

        if (modResistIce != 0)
        {
            returnString += "\nResist Ice:    " + (Mathf.Sign(modResistIce) * modResistIce) + "%";
            attributesModifiedSoFar.Add("modResistIce");
            attributeValuesModifiedSoFar.Add(modResistIce);
        }

        if (modResistShock != 0)
        {
            returnString += "\nResist Shock:    " + (Mathf.Sign(modResistShock) * modResistShock) + "%";
            attributesModifiedSoFar.Add("modResistShock");
            attributeValuesModifiedSoFar.Add(modResistShock);
        }

        if (modResistAcid != 0)
        {
            returnString += "\nResist Acid:    " + (Mathf.Sign(modResistAcid) * modResistAcid) + "%";
            attributesModifiedSoFar.Add("modResistAcid");
            attributeValuesModifiedSoFar.Add(modResistAcid);
        }

        if (modResistPoison != 0)
        {
            returnString += "\nResist Poison:    " + (Mathf.Sign(modResistPoison) * modResistPoison) + "%";
            attributesModifiedSoFar.Add("modResistPoison");
            attributeValuesModifiedSoFar.Add(modResistPoison);
        }

        if (modResistHoly != 0)
        {
            returnString += "\nResist Holy:    " + (Mathf.Sign(modResistHoly) * modResistHoly) + "%";
            attributesModifiedSoFar.Add("modResistHoly");
            attributeValuesModifiedSoFar.Add(modResistHoly);
        }

        if (modResistEvil != 0)
        {
            returnString += "\nResist Evil:    " + (Mathf.Sign(modResistEvil) * modResistEvil) + "%";
            attributesModifiedSoFar.Add("modResistEvil");
            attributeValuesModifiedSoFar.Add(modResistEvil);
        }

        if (modResistAlteration != 0)
        {
            returnString += "\nResist Alteration:    " + (Mathf.Sign(modResistAlteration) * modResistAlteration) + "%";
            attributesModifiedSoFar.Add("modResistAlteration");
            attributeValuesModifiedSoFar.Add(modResistAlteration);
        }

        if (modInitiative != 0)
        {
            returnString += "\nInitiative:    " + (Mathf.Sign(modInitiative) * modInitiative);
            attributesModifiedSoFar.Add("modInitiative");
            attributeValuesModifiedSoFar.Add(modInitiative);
        }

        if (modMovementRate != 0)
        {
            returnString += "\nMovement Rate:    " + (Mathf.Sign(modMovementRate) * modMovementRate);
            attributesModifiedSoFar.Add("modMovementRate");
            attributeValuesModifiedSoFar.Add(modMovementRate);
        }

        if (modFlanking != 0)
        {
            returnString += "\nFlanking:    " + (Mathf.Sign(modFlanking) * modFlanking);
            attributesModifiedSoFar.Add("modFlanking");
            attributeValuesModifiedSoFar.Add(modFlanking);
        }

        if (modBackstab != 0)
        {
            returnString += "\nBackstab:    " + (Mathf.Sign(modBackstab) * modBackstab);
            attributesModifiedSoFar.Add("modBackstab");
            attributeValuesModifiedSoFar.Add(modBackstab);
        }

        // Chooses the word used in the elemental damage labels. Orb, Wand and Staff item types
        // read as spells.
        string attackSpell = " Weapon";
        if (itemBase != null)
        {
            if (itemBase.m_ItemType.ToString() == "Orb" || itemBase.m_ItemType.ToString() == "Wand" || itemBase.m_ItemType.ToString() == "Staff")
            {
                attackSpell = " Spell";
            }
        }

        // Elemental and physical damage lines use fixed color tags and are not added to the SoFar
        // lists.
        if (modMagicDamage != 0)
        {
            returnString += "\n<color=#CA00C7>Magic" + attackSpell + " Damage:          " + (Mathf.Sign(modMagicDamage) * modMagicDamage) + "</color>";
        }

        if (modFireDamage != 0)
        {
            returnString += "\n<color=#FF5800>Fire" + attackSpell + " Damage:          " + (Mathf.Sign(modFireDamage) * modFireDamage) + "</color>";
        }

        if (modIceDamage != 0)
        {
            returnString += "\n<color=#00D3EE>Ice" + attackSpell + " Damage:          " + (Mathf.Sign(modIceDamage) * modIceDamage) + "</color>";
        }

        if (modShockDamage != 0)
        {
            returnString += "\n<color=#FFF828>Shock" + attackSpell + " Damage:          " + (Mathf.Sign(modShockDamage) * modShockDamage) + "</color>";
        }

        if (modEarthDamage != 0)
        {
            returnString += "\n<color=#C56400>Earth" + attackSpell + " Damage:          " + (Mathf.Sign(modEarthDamage) * modEarthDamage) + "</color>";
        }

        if (modPoisonDamage != 0)
        {
            returnString += "\n<color=#00FF01>Poison" + attackSpell + " Damage:          " + (Mathf.Sign(modPoisonDamage) * modPoisonDamage) + "</color>";
        }

        if (modAcidDamage != 0)
        {
            returnString += "\n<color=#D6FF00>Acid" + attackSpell + " Damage:          " + (Mathf.Sign(modAcidDamage) * modAcidDamage) + "</color>";
        }

        if (modHolyDamage != 0)
        {
            returnString += "\n<color=#FDFFB8>Holy" + attackSpell + " Damage:          " + (Mathf.Sign(modHolyDamage) * modHolyDamage) + "</color>";
        }

        if (modSlashingDamage != 0)
        {
            returnString += "\n<color=#D1D1D1>Slashing Damage:          " + (Mathf.Sign(modSlashingDamage) * modSlashingDamage) + "</color>";
        }

        if (modPiercingDamage != 0)
        {
            returnString += "\n<color=#D1D1D1>Piercing Damage:          " + (Mathf.Sign(modPiercingDamage) * modPiercingDamage) + "</color>";
        }

        if (modBluntDamage != 0)
        {
            returnString += "\n<color=#D1D1D1>Blunt Damage:          " + (Mathf.Sign(modBluntDamage) * modBluntDamage) + "</color>";
        }

        //combat

        if (modToHit != 0)
        {

            // Combat values are recorded in the SoFar lists, except for modIgnoreArmor.
            returnString += "\nTo Hit:    " + (Mathf.Sign(modToHit) * modToHit);
            attributesModifiedSoFar.Add("modToHit");
            attributeValuesModifiedSoFar.Add(modToHit);

        }

        if (modDodge != 0)
        {

            returnString += "\nDodge:    " + (Mathf.Sign(modDodge) * modDodge);
            attributesModifiedSoFar.Add("modDodge");
            attributeValuesModifiedSoFar.Add(modDodge);

        }

        if (modArmorRating != 0)
        {

            returnString += "\nArmor Rating:    " + (Mathf.Sign(modArmorRating) * modArmorRating);
            attributesModifiedSoFar.Add("modArmorRating");
            attributeValuesModifiedSoFar.Add(modArmorRating);

        }

        if (modIgnoreArmor != 0)
        {
            // An exact value of 9999 switches the line to a fixed text with no number.
            if (modIgnoreArmor == 9999)
            {
                returnString += "\nIgnore All Armor";
            }
            else
            {
                returnString += "\nIgnore Armor:    " + (Mathf.Sign(modIgnoreArmor) * modIgnoreArmor);
            }

        }

        if (modRange != 0)
        {

            returnString += "\nRange Bonus:    " + (Mathf.Sign(modRange) * modRange);
            attributesModifiedSoFar.Add("modRange");
            attributeValuesModifiedSoFar.Add(modRange);

        }

        if (modCriticalRate != 0)
        {

            // The value is stored as a fraction and shown as a percentage: 0.1 becomes "10%".
            returnString += "\nCritical Rate:    " + ((Mathf.Sign(modCriticalRate) * modCriticalRate)*100f) + "%";
            attributesModifiedSoFar.Add("modCriticalRate");
            attributeValuesModifiedSoFar.Add(modCriticalRate);

        }

        if (modCriticalMultiplier != 0)
        {

            returnString += "\nCritical X:    " + (Mathf.Sign(modCriticalMultiplier) * modCriticalMultiplier);
            attributesModifiedSoFar.Add("modCriticalMultiplier");
            attributeValuesModifiedSoFar.Add(modCriticalMultiplier);
        }

        if (modLifeSteal != 0)
        {

            returnString += "\nLife Steal:    " + (Mathf.Sign(modLifeSteal) * modLifeSteal);
            attributesModifiedSoFar.Add("modLifeSteal");
            attributeValuesModifiedSoFar.Add(modLifeSteal);

        }

        if (modManaSteal != 0)
        {

            returnString += "\nMana Steal:    " + (Mathf.Sign(modManaSteal) * modManaSteal);
            attributesModifiedSoFar.Add("modManaSteal");
            attributeValuesModifiedSoFar.Add(modManaSteal);

        }

        //Skills
        if (modHandToHandWeapons != 0)
        {

            // Skill lines are only printed, except modStealth, which is also recorded.
            returnString += "\nHand-To-Hand Weapons:    " + (Mathf.Sign(modHandToHandWeapons) * modHandToHandWeapons);

        }

        if (modAwareness != 0)
        {

            returnString += "\nAwareness:    " + (Mathf.Sign(modAwareness) * modAwareness);

        }

        if (modEvasion != 0)
        {

            returnString += "\nEvasion:    " + (Mathf.Sign(modEvasion) * modEvasion);

        }

        if (modOneHandedWeapons != 0)
        {

            returnString += "\nOne-Handed Weapons:    " + (Mathf.Sign(modOneHandedWeapons) * modOneHandedWeapons);

        }

        if (modTwoHandedWeapons != 0)
        {

            returnString += "\nTwo-Handed Weapons:    " + (Mathf.Sign(modTwoHandedWeapons) * modTwoHandedWeapons);

        }

        if (modRangedWeapons != 0)
        {

            returnString += "\nRanged Weapons:    " + (Mathf.Sign(modRangedWeapons) * modRangedWeapons);

        }

        if (modMonsterLore != 0)
        {

            returnString += "\nMonster Lore:    " + (Mathf.Sign(modMonsterLore) * modMonsterLore);

        }

        if (modSurvival != 0)
        {

            returnString += "\nSurvival:    " + (Mathf.Sign(modSurvival) * modSurvival);

        }

        if (modFirstAid != 0)
        {

            returnString += "\nFirst Aid:    " + (Mathf.Sign(modFirstAid) * modFirstAid);

        }

        if (modMusic != 0)
        {

            returnString += "\nMusic:    " + (Mathf.Sign(modMusic) * modMusic);

        }

        if (modDisarm != 0)
        {

            returnString += "\nDisarm:    " + (Mathf.Sign(modDisarm) * modDisarm);

        }

        if (modStealth != 0)
        {

            returnString += "\nStealth:    " + (Mathf.Sign(modStealth) * modStealth);
            attributesModifiedSoFar.Add("modStealth");
            attributeValuesModifiedSoFar.Add(modStealth);

        }

        if (modIdentify != 0)
        {

            returnString += "\nIdentify:    " + (Mathf.Sign(modIdentify) * modIdentify);

        }

        if (modBarter != 0)
        {

            returnString += "\nBarter:    " + (Mathf.Sign(modBarter) * modBarter);

        }

        if (modBrew != 0)
        {

            returnString += "\nBrew:    " + (Mathf.Sign(modBrew) * modBrew);

        }

        //Type Modifiers
        if (modFindGold != 0)
        {

            returnString += "\nFind Extra Gold:    " + (Mathf.Sign(modFindGold) * modFindGold) + "%";
            attributesModifiedSoFar.Add("modFindGold");
            attributeValuesModifiedSoFar.Add(modFindGold);

        }

        if (modFindGems != 0)
        {

            returnString += "\nFind Extra Gems:    " + (Mathf.Sign(modFindGems) * modFindGems) + "%";
            attributesModifiedSoFar.Add("modFindGems");
            attributeValuesModifiedSoFar.Add(modFindGems);
        }

        if (modDigChance != 0)
        {

            // Unlike the find-gold and find-gems lines, this one has no "%" suffix.
            returnString += "\nFind Buried Items:    " + (Mathf.Sign(modDigChance) * modDigChance);
            attributesModifiedSoFar.Add("modDigChance");
            attributeValuesModifiedSoFar.Add(modDigChance);

        }

        if (modLearnChance != 0)
        {

            returnString += "\nLearn Faster:    " + (Mathf.Sign(modLearnChance) * modLearnChance) + "%";
            attributesModifiedSoFar.Add("modLearnChance");
            attributeValuesModifiedSoFar.Add(modLearnChance);
        }
       

        //Recuperation
        if (modHealthRegen != 0)
        {

            returnString += "\nHealth Regen:    " + (Mathf.Sign(modHealthRegen) * modHealthRegen);
            attributesModifiedSoFar.Add("modHealthRegen");
            attributeValuesModifiedSoFar.Add(modHealthRegen);

        }

        if (modManaRegen != 0)
        {

            returnString += "\nMana Regen:    " + (Mathf.Sign(modManaRegen) * modManaRegen);
            attributesModifiedSoFar.Add("modManaRegen");
            attributeValuesModifiedSoFar.Add(modManaRegen);

        }

        if (modDestructionMagic != 0)
        {

            // The "+" is fixed text, and the value after it is a magnitude, so a negative school
            // value still reads as "+".
            returnString += "\nDestruction Magic:    \n   +" + (Mathf.Sign(modDestructionMagic) * modDestructionMagic) + " Damage";
        }

        if (modBindingMagic != 0)
        {

            returnString += "\nBinding Magic:    \n   +" + (Mathf.Sign(modBindingMagic) * modBindingMagic) + " Memorize";

        }

        if (modProtectionMagic != 0)
        {

            returnString += "\nProtection Magic:    \n   +" + (Mathf.Sign(modProtectionMagic) * modProtectionMagic);
        }

        if (modSummoningMagic != 0)
        {

            returnString += "\nSummoning Magic:    \n   +" + (Mathf.Sign(modSummoningMagic) * modSummoningMagic) + "\n   Monster Health Bonus";
        }

        if (modTravellingMagic != 0)
        {

            returnString += "\nTravelling Magic:    \n   +" + (Mathf.Sign(modTravellingMagic) * modTravellingMagic) + " Memorize";

        }

        if (modTransmutationMagic != 0)
        {

            // The same magnitude is printed under both Memorize and Spell Duration.
            returnString += "\nTransmutation Magic:    \n   +" + (Mathf.Sign(modTransmutationMagic) * modTransmutationMagic) + " Memorize" + "\n   +" + (Mathf.Sign(modTransmutationMagic) * modTransmutationMagic) + " Spell Duration";

        }

        if (modTransferenceMagic != 0)
        {

            returnString += "\nTransference Magic:    \n   +" + (Mathf.Sign(modTransferenceMagic) * modTransferenceMagic) + " Memorize";

        }

        //Max Levels
        if (modMaxAbilityLvl != 0)
        {

            // Level and range bonuses print with a fixed "+" and are not recorded.
            returnString += "\nMax Ability Lvl:    +" + (Mathf.Sign(modMaxAbilityLvl) * modMaxAbilityLvl);

        }

        if (modMaxSpellLvl != 0)
        {

            returnString += "\nMax Spell Lvl:    +" + (Mathf.Sign(modMaxSpellLvl) * modMaxSpellLvl);

        }

        if (modSpellRange != 0)
        {

            returnString += "\nSpell Range:    +" + (Mathf.Sign(modSpellRange) * modSpellRange);

        }

        if (manaCostReduction != 0)
        {

            returnString += "\nMana Cost Reduction: +" + (Mathf.Sign(manaCostReduction) * manaCostReduction);

        }

        // A fraction times 100: 0.25 shows as "+25%".
        if (modItemMultiplier != 0)
        {
            returnString += "\nItem Benefit Increase: +" + ((Mathf.Sign(modItemMultiplier) * modItemMultiplier)*100f) + "%";
        }

        //Extra Ability
        if (modExtraSpell != "")
        {
            // Reads the global database through Tracker.ST. A non-empty modExtraSpell needs a
            // matching spell there, because .skill_Text is read on whatever the lookup returns.
            returnString += "\nSpell:    + 1 " + Parser.GetSpellBase(Tracker.ST.database.defaultSkillsHolder.mySpells, modExtraSpell).skill_Text;
        }

        // Only a positive knockback produces a line. Zero and negative values print nothing.
        if (modKnockback > 0)
        {
            returnString += "\nKnockback";
        }

        // Returns an empty string when every checked field is zero, the lists are empty and this
        // is not the printing enchantment.
        return returnString;
    }

    /// <summary>
    /// Sums most modifiers into one difficulty score, which the caller uses for identification.
    /// Flat fields are added as they are, scaled fields are divided and rounded up, and negative
    /// values lower the score.
    /// </summary>
    public float GetIdentificationDifficulty()
    {
        float diff = 0f;

        // The "all" resists count one point per 3, rounded up: 10 gives Ceil(3.33) = 4.
        diff += Mathf.Ceil(modResistAllElements/3f);
        diff += Mathf.Ceil(modResistAllWeaponDamage/3f);
        diff += modSTR;
        diff += modAGI;
        diff += modMND;
        diff += modSPI;
        diff += modRES;
        diff += modSPD;
        diff += modHitPoints;
        diff += modManaPoints;
        diff += modDefense;

        diff += modMaxHP;
        diff += modMaxMP;

        diff += modWillpower;
        diff += modReflex;
        // Single resists count one point per 10, rounded up, so 15 adds Ceil(1.5) = 2. Ceil rounds
        // negative values toward zero, so -15 adds -1. Magic resistance uses 5 as its divisor
        // instead.
        diff += Mathf.Ceil(modResistSlashing/10f);
        diff += Mathf.Ceil(modResistPiercing/10f);
        diff += Mathf.Ceil(modResistBlunt/10f);
        diff += Mathf.Ceil(modResistPhysical/10f);
        diff += Mathf.Ceil(modResistFear/10f);
        diff += Mathf.Ceil(modResistMind/10f);
        diff += Mathf.Ceil(modResistMagic/5f);
        diff += Mathf.Ceil(modResistEarth/10f);
        diff += Mathf.Ceil(modResistFire/10f);
        diff += Mathf.Ceil(modResistIce/10f);
        diff += Mathf.Ceil(modResistShock/10f);
        diff += Mathf.Ceil(modResistAcid/10f);
        diff += Mathf.Ceil(modResistPoison/10f);
        diff += Mathf.Ceil(modResistHoly/10f);
        diff += Mathf.Ceil(modResistAlteration/10f);
        diff += modInitiative;
        diff += modMovementRate;
        diff += modFlanking;
        diff += modBackstab;

        //combat
        diff += modToHit;
        diff += modDodge;
        diff += modArmorRating;
        diff += modIgnoreArmor;

        //Skills
        diff += modEvasion;
        diff += modHandToHandWeapons;
        diff += modAwareness;
        diff += modOneHandedWeapons;
        diff += modTwoHandedWeapons;
        diff += modRangedWeapons;
        diff += modMonsterLore;
        diff += modSurvival;
        diff += modFirstAid;
        diff += modMusic;
        diff += modDisarm;
        diff += modStealth;
        diff += modIdentify;
        diff += modBarter;
        diff += modBrew;

        //Elements
        diff += modFireDamage;
        diff += modIceDamage;
        diff += modShockDamage;
        diff += modAcidDamage;
        diff += modEarthDamage;
        diff += modPoisonDamage;
        diff += modHolyDamage;
        diff += modMagicDamage;

        //Type Modifiers
        diff += modFindGold;
        diff += modFindGems;
        diff += modDigChance;
        diff += modLearnChance;

        diff += modDestructionMagic;
        diff += modBindingMagic;
        diff += modProtectionMagic;
        diff += modSummoningMagic;
        diff += modTravellingMagic;
        diff += modTransmutationMagic;
        diff += modTransferenceMagic;
        diff += modSlashingDamage;
        diff += modPiercingDamage;
        diff += modBluntDamage;

        diff += modRange;
        diff += modLifeSteal;
        diff += modManaSteal;
        diff += modHealthRegen;
        diff += modManaRegen;

        // Each creature multiplier counts three points per 1.0, rounded up. A multiplier of 0.3
        // adds Ceil(0.9) = 1.
        for (int i = 0; i < modMonsterTypeMult.Count; i++)
        {
            diff += Mathf.Ceil(modMonsterTypeMult[i] * 3f);
        }

        return diff;
    }

    /// <summary>
    /// Adds one random bonus to this modifier. attributesToUse lists candidate field names, and
    /// enchantLevel sets the top of the roll. The method may also set a special flag, the burn,
    /// chill or poison chance, a granted spell, creature entries, the item's name and its
    /// identification flag. An empty attributesToUse makes the first index lookup throw.
    /// </summary>
    public void ApplyBonuses(ItemBase thisItem, List<string> attributesToUse, int enchantLevel)
    {
        // The int overload excludes the upper bound, so this gives 0..99, and the special branch
        // below runs on a 1-in-100 roll.
        int superChance = Random.Range(0, 100);

        // Only replaced inside the special branch. Its starting value is never compared against 1,
        // 2 or 3.
        int sharpSuperForChoice = 9999;

        if(superChance == 0) 
        {
            // Gives 1..3, so exactly one of the three flags is set. 1 sets tethrys, 2 sets gammon
            // and 3 sets miala.
            sharpSuperForChoice = Random.Range(1, 4);

            if(sharpSuperForChoice == 1)
            {
                tethrys = true;
            }else if (sharpSuperForChoice == 2){
                gammon = true;
            }else{
                miala = true;
            }

            // A special roll raises the roll ceiling by 2. The ceiling is later halved for stat
            // picks, so a stat pick gains at most 1 from this.
            enchantLevel += 2;
        }

        int nextId = Random.Range(0, attributesToUse.Count);

        // Fire, ice and poison damage also raise the matching chance field, but only when the item
        // is worn as a Trinket or Weapon.
        if (attributesToUse[nextId] == "modFireDamage" || attributesToUse[nextId] == "modIceDamage" || attributesToUse[nextId] == "modPoisonDamage")
        {
            if (thisItem.m_BodyPlacement.ToString() == "Trinket" || thisItem.m_BodyPlacement.ToString() == "Weapon")
            {
                if (attributesToUse[nextId] == "modFireDamage")
                {
                    // The float range includes both ends and stops where the item's own chance
                    // would reach 101. Example: chanceToBurn 30 allows 0..71, and a draw of 40.6
                    // adds 41.
                    modChanceToBurn += Mathf.RoundToInt(Random.Range(0f, 101f - thisItem.chanceToBurn));
                }
                else if (attributesToUse[nextId] == "modIceDamage")
                {
                    modChanceToChill += Mathf.RoundToInt(Random.Range(0f, 101f - thisItem.chanceToChill));
                }
                else if (attributesToUse[nextId] == "modPoisonDamage")
                {
                    modChanceToPoison += Mathf.RoundToInt(Random.Range(0f, 101f - thisItem.chanceToPoison));
                }
            }
            else
            {
                // Any other placement draws again until the pick is not one of the three elemental
                // damages.
                do
                {
                    nextId = Random.Range(0, attributesToUse.Count);
                } while (attributesToUse[nextId] == "modFireDamage" || attributesToUse[nextId] == "modIceDamage" || attributesToUse[nextId] == "modPoisonDamage");
            }
        }

        // Entries named "modHitPoints" or "modMagicPoints", and any entry containing "null", are
        // always redrawn. The list must contain at least one other name for this loop to end.
        while (attributesToUse[nextId] == "modHitPoints" || attributesToUse[nextId] == "modMagicPoints" || attributesToUse[nextId].Contains("null"))
        {
            nextId = Random.Range(0, attributesToUse.Count);
        }

        // A weapon-skill pick on a Weapon item moves to the entry for the item's own weapon type.
        // For example, m_WeaponType OneHanded picks "modOneHandedWeapons". If the list has no such
        // entry, the first pick stays.
        if (thisItem.m_ItemType.ToString() == "Weapon" && attributesToUse[nextId].EndsWith("Weapons"))
        {
            for(int i = 0; i < attributesToUse.Count; i++)
            {
                if(attributesToUse[i] == ("mod" + thisItem.m_WeaponType.ToString() + "Weapons"))
                {
                    nextId = i;
                    break;
                }
            }
        }

        // Stat picks use a smaller ceiling. Integer halving is clamped to 1..3, so 7 becomes 3, 2
        // becomes 1 and 9 becomes 3.
        if (attributesToUse[nextId] == "modSTR" || attributesToUse[nextId] == "modAGI" || attributesToUse[nextId] == "modSPI" || attributesToUse[nextId] == "modMND" || attributesToUse[nextId] == "modRES" || attributesToUse[nextId] == "modSPD")
        {
            enchantLevel = Mathf.Clamp(Mathf.RoundToInt(enchantLevel / 2), 1, 3);
        }

       
            // The int overload excludes the upper bound, so this gives 1..enchantLevel. When
            // enchantLevel is 1 or less, the result is always 1.
            int rollValue = Mathf.RoundToInt(Random.Range(1, enchantLevel + 1));

            // Resist picks step by 5: a roll of 3 becomes 15.
            if (attributesToUse[nextId].Contains("Resist"))
            {
                rollValue *= 5;
            }

            // Ring items, Staff weapons and Orbs get a granted spell whatever attribute was
            // picked. The spell tier is the roll minus 2, with a minimum of 1, so a roll of 5 asks
            // for tier 3.
            if (thisItem.m_ItemType.ToString() == "Ring" || thisItem.m_WeaponClass.ToString() == "Staff" || thisItem.m_ItemType.ToString() == "Orb")
            {
                List<string> otherSpellAttributeNames = new List<string>();

                // Collects the spells granted by every modifier on the item, so the loops below
                // can redraw until this modifier's spell differs from them.
                for (int i = 0; i < thisItem.itemAttributeModifiers.Count; i++)
                {
                    if (thisItem.itemAttributeModifiers[i].modExtraSpell != null && thisItem.itemAttributeModifiers[i].modExtraSpell != "")
                    {
                        otherSpellAttributeNames.Add(thisItem.itemAttributeModifiers[i].modExtraSpell);
                    }
                }

                // A modifier with no spell draws one. A modifier that already has a spell keeps it
                // unless another entry on the item already uses that name.
                if (modExtraSpell == null || modExtraSpell == "")
                {
                    modExtraSpell = GF.GetSpellWithinRange(Mathf.Clamp(rollValue - 2, 1, 9999));

                    while (otherSpellAttributeNames.Contains(modExtraSpell))
                    {
                        modExtraSpell = GF.GetSpellWithinRange(Mathf.Clamp(rollValue - 2, 1, 9999));
                    }
                }
                else
                {
                    while (otherSpellAttributeNames.Contains(modExtraSpell))
                    {
                        modExtraSpell = GF.GetSpellWithinRange(Mathf.Clamp(rollValue - 2, 1, 9999));
                    }
                }
            }

            string attributeChosen = "";
            attributeChosen = attributesToUse[nextId];

            // Creature picks add a new type and multiplier pair instead of adding to a field,
            // because the reflection step below works only on float fields.
            if (attributesToUse[nextId] == "modMonsterType")
            {

                // The pool combines the global type attributes with the type list from the first
                // party member's feats, so that party must hold at least one character.
                List<string> finalTypeList = new List<string>();
                finalTypeList.AddRange(Tracker.ST.gameVariables.typeAttributes);
                finalTypeList.AddRange(Tracker.ST.partyController.allCharacterCC[0].featController.CreateTypeList());

                // List.Remove removes only the first match of each name. A name that appears in
                // both sources remains once in the pool.
                finalTypeList.Remove("Bird");
                finalTypeList.Remove("Livestock");
                finalTypeList.Remove("Pet");
                finalTypeList.Remove("Human");
                finalTypeList.Remove("Acid");
                finalTypeList.Remove("Shock");

                modMonsterType.Add(finalTypeList[Random.Range(0, finalTypeList.Count)]);
                // The multiplier is the roll divided by 10, so a roll of 4 stores 0.4, shown as
                // "+40% damage".
                modMonsterTypeMult.Add((float)rollValue / 10f);

                AssignExtraNames(thisItem, attributeChosen);
            }
            else
            {
                // Reflection looks up a public instance field by the picked name and unboxes it as
                // a float. A name with no matching field, or a field of another type, throws.
                float oldAttribute = (float)this.GetType().GetField(attributeChosen).GetValue(this);
                this.GetType().GetField(attributeChosen).SetValue(this, oldAttribute + (float)rollValue);

                // Refined bonuses and weight reduction keep the item identified. Every other pick
                // flags it for identification.
                if (attributeChosen != "modHoned" && attributeChosen != "modFine" && attributeChosen != "modExquisite" && attributeChosen != "modStrReq")
                {
                    thisItem.needsIdentification = true;
                }

                // Called before the Shield and Armor step below, but AssignExtraNames ignores
                // refined names anyway.
                AssignExtraNames(thisItem, attributeChosen);

                // A refined pick on a Shield or Armor also reduces weight. It does this by calling
                // this method again with only "modStrReq" and the current, possibly raised,
                // enchantLevel. The nested call rolls its own 1-in-100 special chance, and the
                // recursion stops there because "modStrReq" is not refined.
                if (attributeChosen == "modHoned" || attributeChosen == "modFine" || attributeChosen == "modExquisite")
                {
                    if (thisItem.m_ItemType.ToString() == "Shield" || thisItem.m_ItemType.ToString() == "Armor")
                    {
                        List<string> attributeStrReq = new List<string>();
                        attributeStrReq.Add("modStrReq");
                        ApplyBonuses(thisItem, attributeStrReq, enchantLevel);
                    }
                }
            }
    }

    /// <summary>
    /// Raises most nonzero modifiers by one random amount and marks the modifier superior. Fields
    /// that are zero stay zero, except creature multipliers. Resists get the same flat amount as
    /// other fields, with no ×5.
    /// </summary>
    public void MakeSuperior(float amplifier)
    {
        // The float overload includes both ends, and the result is rounded. The lower bound is
        // (int)amplifier - 2 with a minimum of 1. Example: amplifier 4 draws from 2..5, and
        // amplifier 2 draws from 1..3.
        amplifier = Mathf.RoundToInt(Random.Range(Mathf.Clamp((int)amplifier - 2, 1, 9999), amplifier + 1f));

        superior = true;

        // The value is added to the field as it stands, so a negative value moves toward zero or
        // crosses it.
        if (modResistAllElements != 0)
        {
            modResistAllElements += amplifier;
        }

        if (modResistAllWeaponDamage != 0)
        {
            modResistAllWeaponDamage += amplifier;
        }

        if (modSTR != 0)
        {
            modSTR += amplifier;
        }

        if (modAGI != 0)
        {
            modAGI += amplifier;
        }

        if (modMND != 0)
        {
            modMND += amplifier;
        }

        if (modSPI != 0)
        {
            modSPI += amplifier;
        }

        if (modRES != 0)
        {
            modRES += amplifier;
        }

        if (modSPD != 0)
        {
            modSPD += amplifier;
        }

        if (modHitPoints != 0)
        {
            modHitPoints += amplifier;
        }

        if (modManaPoints != 0)
        {
            modManaPoints += amplifier;
        }

        if (modDefense != 0)
        {
            modDefense += amplifier;
        }

        //Recuperation
        if (modLifeSteal != 0)
        {
            modLifeSteal += amplifier;
        }

        if (modManaSteal != 0)
        {
            modManaSteal += amplifier;
        }

        if (modHealthRegen != 0)
        {
            modHealthRegen += amplifier;
        }

        if (modManaRegen != 0)
        {
            modManaRegen += amplifier;
        }

        if (modMaxHP != 0)
        {
            modMaxHP += amplifier;
        }

        if (modMaxMP != 0)
        {
            modMaxMP += amplifier;
        }

        if (modWillpower != 0)
        {
            modWillpower += amplifier;
        }

        if (modReflex != 0)
        {
            modReflex += amplifier;
        }

        if (modResistSlashing != 0)
        {
            modResistSlashing += amplifier;
        }

        if (modResistPiercing != 0)
        {
            modResistPiercing += amplifier;
        }

        if (modResistBlunt != 0)
        {
            modResistBlunt += amplifier;
        }

        if (modResistPhysical != 0)
        {
            modResistPhysical += amplifier;
        }

        if (modResistFear != 0)
        {
            modResistFear += amplifier;
        }

        if (modResistMind != 0)
        {
            modResistMind += amplifier;
        }

        if (modResistMagic != 0)
        {
            modResistMagic += amplifier;
        }

        if (modResistEarth != 0)
        {
            modResistEarth += amplifier;
        }

        if (modResistFire != 0)
        {
            modResistFire += amplifier;
        }

        if (modResistIce != 0)
        {
            modResistIce += amplifier;
        }

        if (modResistShock != 0)
        {
            modResistShock += amplifier;
        }

        if (modResistAcid != 0)
        {
            modResistAcid += amplifier;
        }

        if (modResistPoison != 0)
        {
            modResistPoison += amplifier;
        }

        if (modResistHoly != 0)
        {
            modResistHoly += amplifier;
        }

        if (modResistEvil != 0)
        {
            modResistEvil += amplifier;
        }

        if (modResistAlteration != 0)
        {
            modResistAlteration += amplifier;
        }

        if (modInitiative != 0)
        {
            modInitiative += amplifier;
        }

        if (modMovementRate != 0)
        {
            modMovementRate += amplifier;
        }

        if (modFlanking != 0)
        {
            modFlanking += amplifier;
        }

        if (modBackstab != 0)
        {
            modBackstab += amplifier;
        }

        //Elemental Types
        if (modChanceToBurn != 0)
        {
            modChanceToBurn += amplifier;
        }

        if (modChanceToChill != 0)
        {
            modChanceToChill += amplifier;
        }

        if (modChanceToPoison != 0)
        {
            modChanceToPoison += amplifier;
        }

        //Elements
        if (modFireDamage != 0)
        {
            modFireDamage += amplifier;
        }

        if (modIceDamage != 0)
        {
            modIceDamage += amplifier;
        }

        if (modShockDamage != 0)
        {
            modShockDamage += amplifier;
        }

        if (modAcidDamage != 0)
        {
            modAcidDamage += amplifier;
        }

        if (modEarthDamage != 0)
        {
            modEarthDamage += amplifier;
        }

        if (modPoisonDamage != 0)
        {
            modPoisonDamage += amplifier;
        }

        if (modHolyDamage != 0)
        {
            modHolyDamage += amplifier;
        }

        if (modMagicDamage != 0)
        {
            modMagicDamage += amplifier;
        }

        //combat
        if (modToHit != 0)
        {
            modToHit += amplifier;
        }

        if (modDodge != 0)
        {
            modDodge += amplifier;
        }

        if (modArmorRating != 0)
        {
            modArmorRating += amplifier;
        }

        if (modIgnoreArmor != 0)
        {
            modIgnoreArmor += amplifier;
        }

        //Skills
        if (modHandToHandWeapons != 0)
        {
            modHandToHandWeapons += amplifier;
        }

        if (modAwareness != 0)
        {
            modAwareness += amplifier;
        }

        if (modEvasion != 0)
        {
            modEvasion += amplifier;
        }

        if (modOneHandedWeapons != 0)
        {
            modOneHandedWeapons += amplifier;
        }

        if (modTwoHandedWeapons != 0)
        {
            modTwoHandedWeapons += amplifier;
        }

        if (modRangedWeapons != 0)
        {
            modRangedWeapons += amplifier;
        }

        if (modMonsterLore != 0)
        {
            modMonsterLore += amplifier;
        }

        if (modSurvival != 0)
        {
            modSurvival += amplifier;
        }

        if (modFirstAid != 0)
        {
            modFirstAid += amplifier;
        }

        if (modMusic != 0)
        {
            modMusic += amplifier;
        }

        if (modDisarm != 0)
        {
            modDisarm += amplifier;
        }

        if (modStealth != 0)
        {
            modStealth += amplifier;
        }

        if (modIdentify != 0)
        {
            modIdentify += amplifier;
        }

        if (modBarter != 0)
        {
            modBarter += amplifier;
        }

        if (modBrew != 0)
        {
            modBrew += amplifier;
        }

        //Type Modifiers
        if (modFindGold != 0)
        {
            modFindGold += amplifier;
        }

        if (modFindGems != 0)
        {
            modFindGems += amplifier;
        }

        if (modDigChance != 0)
        {
            modDigChance += amplifier;
        }

        if (modLearnChance != 0)
        {
            modLearnChance += amplifier;
        }

        //spell types
        if (modDestructionMagic != 0)
        {
            modDestructionMagic += amplifier;
        }

        if (modBindingMagic != 0)
        {
            modBindingMagic += amplifier;
        }

        if (modProtectionMagic != 0)
        {
            modProtectionMagic += amplifier;
        }

        if (modSummoningMagic != 0)
        {
            modSummoningMagic += amplifier;
        }

        if (modTravellingMagic != 0)
        {
            modTravellingMagic += amplifier;
        }

        if (modTransmutationMagic != 0)
        {
            modTransmutationMagic += amplifier;
        }

        if (modTransferenceMagic != 0)
        {
            modTransferenceMagic += amplifier;
        }


        // Every creature multiplier changes, zero ones included. A zero entry is set to amplifier
        // / 10, so amplifier 3 sets it to 0.3.
        for (int i = 0; i < modMonsterType.Count; i++)
        {
            if(modMonsterTypeMult[i] != 0)
            {
                modMonsterTypeMult[i] += amplifier/10f;
            }
            else
            {
                modMonsterTypeMult[i] = amplifier/10f;
            }
        }
    }

    /// <summary>
    /// Adds a fixed amount to every modifier this method covers that is nonzero, with no random
    /// roll. Single resists get five times the amount, so the default 2 adds 10.
    /// </summary>
    public void AmplifyEnchantment(float amplifier = 2)
    {
        // The two "all" resists get the flat amount. Only the single resists further down use the
        // ×5 step.
        if (modResistAllElements != 0f)
        {
            modResistAllElements += amplifier;
        }

        if (modResistAllWeaponDamage != 0f)
        {
            modResistAllWeaponDamage += amplifier;
        }

        if (modSTR != 0f)
        {
            modSTR += amplifier;
        }

        if (modAGI != 0f)
        {
            modAGI += amplifier;
        }

        if (modMND != 0f)
        {
            modMND += amplifier;
        }

        if (modSPI != 0f)
        {
            modSPI += amplifier;
        }

        if (modRES != 0f)
        {
            modRES += amplifier;
        }

        if (modSPD != 0f)
        {
            modSPD += amplifier;
        }

        if (modHitPoints != 0f)
        {
            modHitPoints += amplifier;
        }

        if (modManaPoints != 0f)
        {
            modManaPoints += amplifier;
        }

        if (modDefense != 0f)
        {
            modDefense += amplifier;
        }

        //Recuperation
        if (modLifeSteal != 0f)
        {
            modLifeSteal += amplifier;
        }

        if (modManaSteal != 0f)
        {
            modManaSteal += amplifier;
        }

        if (modHealthRegen != 0f)
        {
            modHealthRegen += amplifier;
        }

        if (modManaRegen != 0f)
        {
            modManaRegen += amplifier;
        }

        if (modMaxHP != 0f)
        {
            modMaxHP += amplifier;
        }

        if (modMaxMP != 0f)
        {
            modMaxMP += amplifier;
        }

        if (modWillpower != 0f)
        {
            modWillpower += amplifier;
        }

        if (modReflex != 0f)
        {
            modReflex += amplifier;
        }

        // The ×5 matches the step ApplyBonuses uses for resist rolls.
        if (modResistSlashing != 0f)
        {
            modResistSlashing += amplifier*5f;
        }

        if (modResistPiercing != 0f)
        {
            modResistPiercing += amplifier*5f;
        }

        if (modResistBlunt != 0f)
        {
            modResistBlunt += amplifier*5f;
        }

        if (modResistPhysical != 0f)
        {
            modResistPhysical += amplifier*5f;
        }

        if (modResistFear != 0f)
        {
            modResistFear += amplifier*5f;
        }

        if (modResistMind != 0f)
        {
            modResistMind += amplifier * 5f;
        }
        
        if (modResistMagic != 0f)
        {
            modResistMagic += amplifier * 5f;
        }
        
        if (modResistEarth != 0f)
        {
            modResistEarth += amplifier * 5f;
        }
        
        if (modResistFire != 0f)
        {
            modResistFire += amplifier * 5f;
        }
        
        if (modResistIce != 0f)
        {
            modResistIce += amplifier * 5f;
        }
        
        if (modResistShock != 0f)
        {
            modResistShock += amplifier * 5f;
        }
        
        if (modResistAcid != 0f)
        {
            modResistAcid += amplifier * 5f;
        }
        
        if (modResistPoison != 0f)
        {
            modResistPoison += amplifier * 5f;
        }
        
        if (modResistHoly != 0f)
        {
            modResistHoly += amplifier * 5f;
        }
        
        if (modResistEvil != 0f)
        {
            modResistEvil += amplifier * 5f;
        }
        
        if (modResistAlteration != 0f)
        {
            modResistAlteration += amplifier * 5f;
        }
        
        if (modInitiative != 0f)
        {
            modInitiative += amplifier;
        }
        
        if (modMovementRate != 0f)
        {
            modMovementRate += amplifier;
        }
        
        if (modFlanking != 0f)
        {
            modFlanking += amplifier;
        }
        
        if (modBackstab != 0f)
        {
            modBackstab += amplifier;
        }

        //Elemental Types
        if (modChanceToBurn != 0f)
        {
            modChanceToBurn += amplifier;
        }
        
        if (modChanceToChill != 0f)
        {
            modChanceToChill += amplifier;
        }
        
        if (modChanceToPoison != 0f)
        {
            modChanceToPoison += amplifier;
        }

        //Elements
        if (modFireDamage != 0f)
        {
            modFireDamage += amplifier;
        }
        
        if (modIceDamage != 0f)
        {
            modIceDamage += amplifier;
        }
        
        if (modShockDamage != 0f)
        {
            modShockDamage += amplifier;
        }
        
        if (modAcidDamage != 0f)
        {
            modAcidDamage += amplifier;
        }
        
        if (modEarthDamage != 0f)
        {
            modEarthDamage += amplifier;
        }
        
        if (modPoisonDamage != 0f)
        {
            modPoisonDamage += amplifier;
        }
        
        if (modHolyDamage != 0f)
        {
            modHolyDamage += amplifier;
        }
        
        if (modMagicDamage != 0f)
        {
            modMagicDamage += amplifier;
        }

        //combat
        if (modToHit != 0f)
        {
            modToHit += amplifier;
        }
        
        if (modDodge != 0f)
        {
            modDodge += amplifier;
        }
        
        if (modArmorRating != 0f)
        {
            modArmorRating += amplifier;
        }
        
        if (modIgnoreArmor != 0f)
        {
            modIgnoreArmor += amplifier;
        }

        //Skills
        if (modHandToHandWeapons != 0f)
        {
            modHandToHandWeapons += amplifier;
        }
        
        if (modAwareness != 0f)
        {
            modAwareness += amplifier;
        }
        
        if (modEvasion != 0f)
        {
            modEvasion += amplifier;
        }
        
        if (modOneHandedWeapons != 0f)
        {
            modOneHandedWeapons += amplifier;
        }
        
        if (modTwoHandedWeapons != 0f)
        {
            modTwoHandedWeapons += amplifier;
        }
        
        if (modRangedWeapons != 0f)
        {
            modRangedWeapons += amplifier;
        }
        
        if (modMonsterLore != 0f)
        {
            modMonsterLore += amplifier;
        }
        
        if (modSurvival != 0f)
        {
            modSurvival += amplifier;
        }
        
        if (modFirstAid != 0f)
        {
            modFirstAid += amplifier;
        }
        
        if (modMusic != 0f)
        {
            modMusic += amplifier;
        }
        
        if (modDisarm != 0f)
        {
            modDisarm += amplifier;
        }
        
        if (modStealth != 0f)
        {
            modStealth += amplifier;
        }
        
        if (modIdentify != 0f)
        {
            modIdentify += amplifier;
        }
        
        if (modBarter != 0f)
        {
            modBarter += amplifier;
        }
        
        if (modBrew != 0f)
        {
            modBrew += amplifier;
        }
        
        //Type Modifiers
        if (modFindGold != 0f)
        {
            modFindGold += amplifier;
        }
        
        if (modFindGems != 0f)
        {
            modFindGems += amplifier;
        }
        
        if (modDigChance != 0f)
        {
            modDigChance += amplifier;
        }
        
        if (modLearnChance != 0f)
        {
            modLearnChance += amplifier;
        }

        //spell types
        if (modDestructionMagic != 0f)
        {
            modDestructionMagic += amplifier;
        }
        
        if (modBindingMagic != 0f)
        {
            modBindingMagic += amplifier;
        }
        
        if (modProtectionMagic != 0f)
        {
            modProtectionMagic += amplifier;
        }
        
        if (modSummoningMagic != 0f)
        {
            modSummoningMagic += amplifier;
        }
        
        if (modTravellingMagic != 0f)
        {
            modTravellingMagic += amplifier;
        }
        
        if (modTransmutationMagic != 0f)
        {
            modTransmutationMagic += amplifier;
        }
        
        if (modTransferenceMagic != 0f)
        {
            modTransferenceMagic += amplifier;
        }

        for (int i = 0; i < modMonsterType.Count; i++)
        {
            if (modMonsterTypeMult[i] != 0)
            {
                // Creature multipliers are fractions, so the amplifier is divided by 10: an
                // amplifier of 2 adds 0.2.
                modMonsterTypeMult[i] += amplifier / 10f;
            }
        }
    }

    /// <summary>
    /// Appends " of " plus a name picked by tier to the item's identified name. This happens only
    /// while that name still equals the unidentified name, so only the first qualifying modifier
    /// renames the item.
    /// </summary>
    public void AssignExtraNames(ItemBase thisItem, string modName)
    {
        // Refined bonuses never rename the item.
        if (modName == "modFine" || modName == "modHoned" || modName == "modExquisite")
        {
            return;
        }

        // A null result means the attribute has no name list, and the item keeps its name.
        List<string> assignedModifiedNames = Parser.GetAttributeModifiedName(modName);

        if (assignedModifiedNames != null)
        {
                if (thisItem.unidentifiedName == thisItem.identifiedName)
                {
                    // The index is the item tier divided by 5, rounded and clamped to 0..2. Tier 2
                    // uses entry 0, tier 5 uses entry 1 and tier 15 uses entry 2. The returned
                    // list needs at least as many entries as the index reached.
                    thisItem.identifiedName = thisItem.identifiedName + " of " + assignedModifiedNames[Mathf.Clamp(Mathf.RoundToInt((thisItem.itemTier) / 5), 0, 2)];
                }
        
        }

    }

    /// <summary>
    /// Returns a creature type trait whose identifier matches the item's setName, marks it fully
    /// known, and adds it to the known list when needed. Returns null when neither the known list
    /// nor the global trait list has a match.
    /// </summary>
    public TraitBase SelectLowestLoreType(ItemBase thisItem)
    {
        // This threshold is never lowered inside the loop. Any known entry under 1.1 qualifies,
        // and a later match replaces an earlier one, so the last match in the list wins.
        float currentLowestLore = 1.1f;
        TraitBase returnTrait = null;

        for (int i = 0; i < Tracker.ST.database._knownMonsterTypes.Count; i++)
        {
            if (Tracker.ST.database._knownMonsterTypes[i].amountKnown < currentLowestLore)
            {
                if (Tracker.ST.database._knownMonsterTypes[i].assignmentIdentifier == thisItem.setName)
                {
                    returnTrait = Tracker.ST.database._knownMonsterTypes[i];
                }
            }
        }

        //if none are in the logbook, go onto other possibilities
        if (returnTrait != null)
        {
            // A known match is set to 1 and returned. This changes the shared database entry, not
            // a copy of it.
            returnTrait.amountKnown = 1f;
            return returnTrait;
        }
        else
        {

            // When no known type matches, the first matching entry in the global trait list is
            // appended to the known list, set to 1 and returned.
            for (int i = 0; i < Tracker.ST.database.traitHolder.typeTraits.Count; i++)
            {
                if (Tracker.ST.database.traitHolder.typeTraits[i].assignmentIdentifier == thisItem.setName)
                {
                    Tracker.ST.database._knownMonsterTypes.Add(Tracker.ST.database.traitHolder.typeTraits[i]);
                    Tracker.ST.database._knownMonsterTypes[Tracker.ST.database._knownMonsterTypes.Count - 1].amountKnown = 1f;
                    return Tracker.ST.database._knownMonsterTypes[Tracker.ST.database._knownMonsterTypes.Count - 1];
                }
            }
        }

        return returnTrait;
    }

    /// <summary>
    /// Returns true only when every compared field is exactly equal, using float ==, and it stops
    /// at the first difference. The flags, setName, critical fields, refined values' neighbors such
    /// as modStrReq, and the burn, chill and poison chances are compared; the flags, setName, the
    /// critical fields, modStrReq and the SoFar lists are not. A null argument throws at the first
    /// comparison.
    /// </summary>
    public bool CompareToThis(ItemAttributeModifier compareToThis)
    {
        if (modHoned != compareToThis.modHoned)
        {
            return false;
        }
        
        if (modFine != compareToThis.modFine)
        {
            return false;
        }
        
        if (modExquisite != compareToThis.modExquisite)
        {
            return false;
        }
        
        if (modResistAllElements != compareToThis.modResistAllElements)
        {
            return false;
        }
        
        if (modResistAllWeaponDamage != compareToThis.modResistAllWeaponDamage)
        {
            return false;
        }
        
        if (modSTR != compareToThis.modSTR)
        {
            return false;
        }
        
        if (modAGI != compareToThis.modAGI)
        {
            return false;
        }
        
        if (modMND != compareToThis.modMND)
        {
            return false;
        }
        
        if (modSPI != compareToThis.modSPI)
        {
            return false;
        }
        
        if (modRES != compareToThis.modRES)
        {
            return false;
        }
        
        if (modSPD != compareToThis.modSPD)
        {
            return false;
        }
        
        if (modHitPoints != compareToThis.modHitPoints)
        {
            return false;
        }
        
        if (modManaPoints != compareToThis.modManaPoints)
        {
            return false;
        }
        
        if (modDefense != compareToThis.modDefense)
        {
            return false;
        }

        //Recuperation
        if (modLifeSteal != compareToThis.modLifeSteal)
        {
            return false;
        }
        
        if (modManaSteal != compareToThis.modManaSteal)
        {
            return false;
        }
        
        if (modHealthRegen != compareToThis.modHealthRegen)
        {
            return false;
        }
        
        if (modManaRegen != compareToThis.modManaRegen)
        {
            return false;
        }

        if (modMaxHP != compareToThis.modMaxHP)
        {
            return false;
        }
        
        if (modMaxMP != compareToThis.modMaxMP)
        {
            return false;
        }

        if (modWillpower != compareToThis.modWillpower)
        {
            return false;
        }
        
        if (modReflex != compareToThis.modReflex)
        {
            return false;
        }
        
        if (modResistSlashing != compareToThis.modResistSlashing)
        {
            return false;
        }
        
        if (modResistPiercing != compareToThis.modResistPiercing)
        {
            return false;
        }
        
        if (modResistBlunt != compareToThis.modResistBlunt)
        {
            return false;
        }
        
        if (modResistPhysical != compareToThis.modResistPhysical)
        {
            return false;
        }
        
        if (modResistFear != compareToThis.modResistFear)
        {
            return false;
        }
        
        if (modResistMind != compareToThis.modResistMind)
        {
            return false;
        }
        
        if (modResistMagic != compareToThis.modResistMagic)
        {
            return false;
        }
        
        if (modResistEarth != compareToThis.modResistEarth)
        {
            return false;
        }
        
        if (modResistFire != compareToThis.modResistFire)
        {
            return false;
        }
        
        if (modResistIce != compareToThis.modResistIce)
        {
            return false;
        }
        
        if (modResistShock != compareToThis.modResistShock)
        {
            return false;
        }
        
        if (modResistAcid != compareToThis.modResistAcid)
        {
            return false;
        }
        
        if (modResistPoison != compareToThis.modResistPoison)
        {
            return false;
        }
        
        if (modResistHoly != compareToThis.modResistHoly)
        {
            return false;
        }
        
        if (modResistEvil != compareToThis.modResistEvil)
        {
            return false;
        }
        
        if (modResistAlteration != compareToThis.modResistAlteration)
        {
            return false;
        }
        
        if (modInitiative != compareToThis.modInitiative)
        {
            return false;
        }
        
        if (modMovementRate != compareToThis.modMovementRate)
        {
            return false;
        }
        
        if (modFlanking != compareToThis.modFlanking)
        {
            return false;
        }
        
        if (modBackstab != compareToThis.modBackstab)
        {
            return false;
        }

        //Elemental Types
        if (modChanceToBurn != compareToThis.modChanceToBurn)
        {
            return false;
        }
        
        if (modChanceToChill != compareToThis.modChanceToChill)
        {
            return false;
        }
        
        if (modChanceToPoison != compareToThis.modChanceToPoison)
        {
            return false;
        }

        //Elements
        if (modFireDamage != compareToThis.modFireDamage)
        {
            return false;
        }
        
        if (modIceDamage != compareToThis.modIceDamage)
        {
            return false;
        }
        
        if (modShockDamage != compareToThis.modShockDamage)
        {
            return false;
        }
        
        if (modAcidDamage != compareToThis.modAcidDamage)
        {
            return false;
        }
        
        if (modEarthDamage != compareToThis.modEarthDamage)
        {
            return false;
        }
        
        if (modPoisonDamage != compareToThis.modPoisonDamage)
        {
            return false;
        }
        
        if (modHolyDamage != compareToThis.modHolyDamage)
        {
            return false;
        }
        
        if (modMagicDamage != compareToThis.modMagicDamage)
        {
            return false;
        }

        //combat
        if (modToHit != compareToThis.modToHit)
        {
            return false;
        }
        
        if (modDodge != compareToThis.modDodge)
        {
            return false;
        }
        
        if (modArmorRating != compareToThis.modArmorRating)
        {
            return false;
        }
        
        if (modIgnoreArmor != compareToThis.modIgnoreArmor)
        {
            return false;
        }

        //Skills
        if (modHandToHandWeapons != compareToThis.modHandToHandWeapons)
        {
            return false;
        }
        
        if (modAwareness != compareToThis.modAwareness)
        {
            return false;
        }
        
        if (modEvasion != compareToThis.modEvasion)
        {
            return false;
        }
        
        if (modOneHandedWeapons != compareToThis.modOneHandedWeapons)
        {
            return false;
        }
        
        if (modTwoHandedWeapons != compareToThis.modTwoHandedWeapons)
        {
            return false;
        }
        
        if (modRangedWeapons != compareToThis.modRangedWeapons)
        {
            return false;
        }
        
        if (modMonsterLore != compareToThis.modMonsterLore)
        {
            return false;
        }
        
        if (modSurvival != compareToThis.modSurvival)
        {
            return false;
        }
        
        if (modFirstAid != compareToThis.modFirstAid)
        {
            return false;
        }
        
        if (modMusic != compareToThis.modMusic)
        {
            return false;
        }
        
        if (modDisarm != compareToThis.modDisarm)
        {
            return false;
        }
        
        if (modStealth != compareToThis.modStealth)
        {
            return false;
        }
        
        if (modIdentify != compareToThis.modIdentify)
        {
            return false;
        }
        
        if (modBarter != compareToThis.modBarter)
        {
            return false;
        }
        
        if (modBrew != compareToThis.modBrew)
        {
            return false;
        }

        //Recuperation
        if (modHealthRegen != compareToThis.modHealthRegen)
        {
            return false;
        }
        
        if (modManaRegen != compareToThis.modManaRegen)
        {
            return false;
        }

        //Type Modifiers
        if (modFindGold != compareToThis.modFindGold)
        {
            return false;
        }
        
        if (modFindGems != compareToThis.modFindGems)
        {
            return false;
        }
        
        if (modDigChance != compareToThis.modDigChance)
        {
            return false;
        }
        
        if (modLearnChance != compareToThis.modLearnChance)
        {
            return false;
        }

        //spell types
        if (modDestructionMagic != compareToThis.modDestructionMagic)
        {
            return false;
        }
        
        if (modBindingMagic != compareToThis.modBindingMagic)
        {
            return false;
        }
        
        if (modProtectionMagic != compareToThis.modProtectionMagic)
        {
            return false;
        }
        
        if (modSummoningMagic != compareToThis.modSummoningMagic)
        {
            return false;
        }
        
        if (modTravellingMagic != compareToThis.modTravellingMagic)
        {
            return false;
        }
        
        if (modTransmutationMagic != compareToThis.modTransmutationMagic)
        {
            return false;
        }
        
        if (modTransferenceMagic != compareToThis.modTransferenceMagic)
        {
            return false;
        }

        // Creature lists are compared entry by entry when their lengths are equal; lists of
        // different lengths make the result false.
        if (modMonsterType.Count == compareToThis.modMonsterType.Count)
        {
            for (int i = 0; i < modMonsterType.Count; i++)
            {
                if (modMonsterType[i] != compareToThis.modMonsterType[i])
                {
                    return false;
                }
            }
        }
        else
        {
            return false;
        }

        // Multipliers are compared by index with exact equality, so 0.3 and 0.30000001 count as
        // different.
        if (modMonsterTypeMult.Count == compareToThis.modMonsterTypeMult.Count)
        {
            for (int i = 0; i < modMonsterTypeMult.Count; i++)
            {
                if (modMonsterTypeMult[i] != compareToThis.modMonsterTypeMult[i])
                {
                    return false;
                }
            }
        }
        else
        {
            return false;
        }
        // The lore type string must match exactly. An empty string and null count as different.
        if (monsterType != compareToThis.monsterType)
        {
            return false;
        }

        //Spell Levels and Range
        if (modSpellRange != compareToThis.modSpellRange)
        {
            return false;
        }
        
        if (modMaxAbilityLvl != compareToThis.modMaxAbilityLvl)
        {
            return false;
        }
        
        if (modMaxSpellLvl != compareToThis.modMaxSpellLvl)
        {
            return false;
        }

        if (modExtraSpell != compareToThis.modExtraSpell)
        {
            return false;
        }

        if (modKnockback != compareToThis.modKnockback)
        {
            return false;
        }

        // Reaching this line means every compared field and list entry matched.
        return true;
    }
}
