using System.Collections.Generic;
using System;

/// <summary>
/// Unity serializes these public fields by name, so renaming one drops the value already saved in
/// scenes and assets.
/// </summary>
[Serializable]
public class StatChangeBase
{
    //Variables related to effect and item attribute effects
    public string statChangeTitle;
    public string statModType;
    public float modSTR;
    public float modAGI;
    public float modMND;
    public float modSPI;
    public float modRES;
    public float modSPD;
    public float nullNum;
    public float modMaxHP;     //Max Hp (as a percentage of full)
    public float modHitPoints; //Amount to increase the targets Hp by
    public float modMaxMP;
    public float modManaPoints;
    public float modWillpower;
    public float modReflex;
    public float modResistSlashing;
    public float modResistPiercing;
    public float modResistBlunt;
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
    public float modResistAllElements;
    public float modResistStaff;
    public float modResistSword;
    public float modResistAxe;
    public float modResistBow;
    public float modResistClub;
    public float modResistHammer;
    public float modResistReach;
    public float modResistPhysicalDamage;
    public float modResistAllWeaponDamage;
    public float modDestructionMagic;
    public float modBindingMagic;
    public float modProtectionMagic;
    public float modSummoningMagic;
    public float modTravellingMagic;
    public float modTransmutationMagic;
    public float modTransferenceMagic;
    public float modManaShield;
    public float modParry;
    public float modInitiative;
    public float modMovementRate;
    public float modFlanking;
    public float modBackstab;
    public float modCriticalRate;
    public float modCriticalMultiplier;
    public float modToHit;
    public float modDodge;
    public float modDefense;
    public float modArmorRating;
    public float modRange;
    public float modSpellRange;
    public float modLifeSteal;
    public float modManaSteal;
    public float modFireDamage;
    public float modIceDamage;
    public float modShockDamage;
    public float modAcidDamage;
    public float modEarthDamage;
    public float modPoisonDamage;
    public float modHolyDamage;
    public float modMagicDamage;
    public float modManaRegen;
    public float modHealthRegen;
    public float modFindGold;
    public float modFindGems;
    public float modLearnChance;
    public float rooted;
    public float stunned;
    public float frozen;
    public float afraid;
    public float silenced;
    public float blind;
    public float modStealth;
    public float modDigChance;
    public float modItemMultiplier; //Boost the effectiveness or value of any items encountered by this amount

    //Variables related only to the damageType effects
    public string damageType; //Fire, Ice, Shock, Poison, Acid, Holy, Physical, etc. 
    public float minDamagePerTurn;
    public float maxDamagePerTurn;
    public float minManaDamagePerTurn;
    public float maxManaDamagePerTurn;
    public float vulnerabilityToDmg;
    public float difficultyToBreak;

    //Variables for given stuff that needs its own category
    public float torchLightRangeAdd;
    public float statTimer;
    public float extraDamage; //Used for things like Poison Claws on monsters, where on attack, this effect is created and applied to the target, and the attacker gets X extra damage added to the hit.
    public float dealExtraDamage;
    public float modMonsterTypeMult;
    
    public bool showHealthBar;
    public bool visibleEffect; //Set to true if we want the details to appear when hovering the mouse over it
    public bool ongoingEffect; //Same as ongoing damage, but not using the damage slots of StatChangeBase
    public bool ongoingDamage;
    public string ongoingEffectName;
    public bool cycleEveryTurn;
    public float accumulatedDamage; //Used to determine total damage of an ongoing effect or an attachment
    public float accumulatedManaDamage;
    public bool attachedToWeapon;
    public bool persistOutOfCombat;
    public bool hasOutliner;
    public float outlinerR;
    public float outlinerG;
    public float outlinerB;
    public float outlinerA;

    public bool permanent; //Used primarily for curses, but can be used for other things
    public bool clearAfterEachScene;
    public bool clearAtDayNightChange;
    public int unquenchable; //Every unit of this is 5% that the effect will linger to the next turn, if it is 1/20 chance it will linger, if it is 10/20 it is a 50% chance. This applies to ongoing effects
    public float lastDamageDealt;
    public float lastManaDamageDealt;
    public bool halveDamageEachRound; //Will decrease the minDamagePerTurn/manaDamage by 50% every turn in which the entity gets damaged

    public string effectName;
    /// <summary>
    /// Unity stores m_EffectType as its underlying number, so add new members only at the end;
    /// reordering changes what saved assets load as.
    /// </summary>
    public enum EffectType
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
        Acid,
        Piercing,
        Slashing,
        Blunt
    }
    public EffectType m_EffectType;
    /// <summary>
    /// Enum.Parse is case-sensitive here and throws on null, empty or unknown names, so effectName
    /// must match a member exactly, e.g. "Fire". A numeric string such as "3" also parses, giving
    /// Fire.
    /// </summary>
    public void SetEffectType(string effectName)
    {
        m_EffectType = (EffectType)Enum.Parse(typeof(EffectType), effectName);
    }

    /// <summary>
    /// Lists start non-null so a new instance can be added to without a null check.
    /// </summary>
    public List<string> buffIconName = new List<string>();
    /// <summary>
    /// Starts at 1 while every other float starts at 0, so a new instance does not zero out what it
    /// multiplies.
    /// </summary>
    public float damageMultiplier = 1f;
    /// <summary>
    /// Empty rather than null, so string comparisons on a new instance do not need a null check.
    /// </summary>
    public string modMonsterType = "";
    public List<ItemAttributeModifier> itemAttributeModifiers = new List<ItemAttributeModifier>();
}
