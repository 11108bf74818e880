/*
 * Serializable spell data that extends AbilityBase with damage, range, learning, spellbook and
 * tier settings plus a magic school.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SpellBase : AbilityBase
{
    /// <summary>
    /// Members start at 1, so a MagicType left at the default value 0 matches none of them.
    /// </summary>
    public enum MagicType
    {
        Destruction = 1,
        Binding = 2,
        Protection = 3,
        Summoning = 4,
        Travelling = 5,
        Transmutation = 6,
        Transference = 7
    }

    public bool damageSpell;

    public int minRange;
    public int maxRange;

    public bool onGoingEffect;
    public bool onGoingDamage;
    public float percentLearned;
    public bool inSpellBook;
    public bool isLearned;
    public bool isLocked;
    public bool iAmSpell;
    public bool notInSpellbook;
    public int spellTier;
    public int bonusLevels;

    public MagicType m_MagicType;
    public bool initialDamage = true;
    public float learnMultiplier = 1;
    public bool canBeRandom = true;
    public List<ExtraDetails> extraDetails;
}
