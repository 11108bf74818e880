/*
 * Runs an entity's data-driven traits and holds its creature, secondary creature and body type.
 * RunTraits walks allTraits, and for each trait whose timing name matches the requested timing it
 * copies the trait's values into the shared scratch fields (activeTrait, amountX, effectStringX
 * and the other ...X strings). It then invokes the handler named by the trait through SendMessage.
 * Handlers read those fields and act on this entity, the current CombatCalculator or
 * CombatAbilities damage mods, or the entity's stat-change list, usually by creating, rewriting or
 * ending stat changes found by title. Awake caches combat references and copies a monster's
 * starting abilities and spells. UpdateKnownInfo records the traits in the database's bestiary
 * lists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Tilemaps;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FeatController : MonoBehaviour
{
    public CombatCycler combatCycler;
    public CombatController combatController;
    public CombatCalculator combatCalculator;
    public DayNightController dayNightController;
    public SceneController sceneController;
    public double globalTime;
    public double playTime;

    /// <summary>
    /// Single stat change shared by VulnerableToSomething, ResistSomething and LevelToAttribute. On
    /// a non-party entity, the first of them to run creates it, and later calls overwrite a field
    /// on it by reflection instead of creating another.
    /// </summary>
    public StatChange baseStatChange;
    public List<String> monsterCompanions;

    public EntityStats entityStats;
    public EntityController entityController;
    /// <summary>
    /// True while RunTraits is running a handler whose timing is not afterStatCalc. A nested
    /// RunTraits("afterStatCalc", ...) triggered from inside that handler returns at once.
    /// </summary>
    public Boolean runningNonCalcTrait;

    public float spawnRate;
    public int maxSpawnNumber;
    public int defaultSpawnNumber = 3;
    public int minSpawnNumber = 1;
    public int requireMinionsPerMain;
    public String myPrefabName;
    public GameObject myTarget;

    public CreatureType m_CreatureType;
    /// <summary>
    /// Primary creature category. Trait handlers compare it by name, for example PotencyVsAttribute
    /// against effectStringX and AdjacentToVermin against "Vermin".
    /// </summary>
    public enum CreatureType
    {
        Vermin,
        Undead,
        Goblinoid,
        Fae,
        Slime,
        Arthropod,
        Animal,
        Pet,
        Humanoid,
        Human,
        Bird,
        Livestock,
        Amphibian,
        Mollusk,
        Aberration,
        Construct,
        Wyrm,
        Elemental,
        Giant,
    }

    public CreatureTypeSecondary m_CreatureTypeSecondary;
    /// <summary>
    /// Because None is -1, each remaining member has the same numeric value as the same-named
    /// CreatureType member (Vermin is 0 in both). The code here compares them only by name.
    /// </summary>
    public enum CreatureTypeSecondary
    {
        None = -1,
        Vermin,
        Undead,
        Goblinoid,
        Fae,
        Slime,
        Arthropod,
        Animal,
        Pet,
        Humanoid,
        Human,
        Bird,
        Livestock,
        Amphibian,
        Mollusk,
        Aberration,
        Construct,
        Wyrm,
        Elemental,
        Giant,
    }

    public BodyType m_BodyType;
    /// <summary>
    /// Body category. ChillingTouch skips its slowing part for Fire and Lava bodies, and
    /// PotencyVsAttribute matches it by name against effectStringX.
    /// </summary>
    public enum BodyType
    {
        Basic,
        Incorporeal,

        Elemental,
        Amorphous,
        Earth,
        Stone,
        Fire,
        Lava,
        Water,
        Ice,
        Shock,
        Air,
        Acid,
        Wood,

        Void,
    }

    /// <summary>
    /// Cleared at the start of the adjacency handlers. It is only ever read in AdjacentToVermin.
    /// </summary>
    public Boolean doThisOnce;

    /// <summary>
    /// Scratch state that RunTraits fills before each SendMessage. Handlers read these fields
    /// instead of taking parameters, so they only hold meaningful values during a dispatch. Some
    /// handlers overwrite them, and the values stay until the next dispatch reassigns them.
    /// </summary>
    public TraitBase activeTrait;
    public float amountX;
    public int weakOrStrengthX;
    public String effectStringX;
    public String secondaryStringX;
    public String tertiaryStringX;
    public String alternateStringX;

    public DamageType m_DamageType;
    /// <summary>
    /// Besides naming damage, the numeric value indexes gameVariables.damageColor in PopUpDamage.
    /// None maps to 0 and Acid to 9, so that array needs an entry for every member.
    /// </summary>
    public enum DamageType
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
    }

    /// <summary>
    /// Copied from the dispatched trait and forwarded into the stat changes that several handlers
    /// create.
    /// </summary>
    public Boolean clearEachScene;
    public Boolean clearAtDayNightChange;

    /// <summary>
    /// Every trait this entity owns. RunTraits scans the whole list on each call, and a trait can
    /// fire once for each of its two timing slots.
    /// </summary>
    public List<TraitBase> allTraits = new List<TraitBase>();

    public void Awake()
    {
        sceneController = SceneController.sceneController;
        // Setup only happens in a scene whose name contains "combat" or while a UI menu is open.
        // Otherwise the combat and day-night references keep whatever values they already had.
        if (sceneController.sceneName.Contains("combat") || Tracker.ST.uiController.aMenuIsOpen)
        {
            // Combat references are only taken in a combat scene. When setup runs because a menu
            // is open, combatCycler and combatCalculator stay as they were.
            if (sceneController.sceneName.Contains("combat"))
            {
                combatCycler = SceneController.sceneController.combatCycler;
                combatCalculator = combatCycler.combatCalculator;
            }

            dayNightController = Tracker.ST.dayNightController;
            AssignAbilitiesSpells();
        }
    }

    private void AssignAbilitiesSpells()
    {
        // Only monsters get their skill lists built here, and only when they have at least one
        // starting ability or spell.
        if (!this.entityStats.isMonster) { return; }
        if (entityStats.myStartingAbilities.Count == 0 && entityStats.myStartingSpells.Count == 0) { return; }

        // A temporary clone of the database's default SkillsHolder supplies the entries added to
        // this entity's holder. The clone's GameObject is destroyed once both loops finish.
        SkillsHolder tempSkillHolder = Instantiate(Tracker.ST.database.defaultSkillsHolder, new Vector3(0, 0, 0), Quaternion.identity);

        //----------------------------------------------------------------ABILITIES
        for (int k = 0; k < entityStats.myStartingAbilities.Count; k++)
        {
            // Each entry has the form name or name/level. For example, "Bite/3" looks up "Bite"
            // and sets level 3, while a bare "Bite" gets the entity's own LVL.
            string[] tempString = entityStats.myStartingAbilities[k].Split('/');
            // The index is looked up in the database's default list but used on the clone, so both
            // lists have to be in the same order.
            entityStats.skillsHolder.myAbilities.Add(tempSkillHolder.myAbilities[Parser.GetAbilityNum(Tracker.ST.database.defaultSkillsHolder.myAbilities, tempString[0])]);

            // Indexing by k assumes myAbilities was empty before this loop, so that the k-th added
            // entry sits at index k.
            entityStats.skillsHolder.myAbilities[k].skill_Lvl = entityStats.LVL;
            if (tempString.Length > 1)
            {
                // Int32.Parse throws a FormatException if the text after the slash is not a whole
                // number.
                entityStats.skillsHolder.myAbilities[k].skill_Lvl = Int32.Parse(tempString[1]);
            }
        }

        //-----------------------------------------------------------------SPELLS
        for (int k = 0; k < entityStats.myStartingSpells.Count; k++)
        {
            string[] tempString = entityStats.myStartingSpells[k].Split('/');
            // Same lookup as for abilities, through Parser.GetSpellNum. mySpells also has to start
            // empty for index k to be the entry just added.
            entityStats.skillsHolder.mySpells.Add(tempSkillHolder.mySpells[Parser.GetSpellNum(Tracker.ST.database.defaultSkillsHolder.mySpells, tempString[0])]);

            entityStats.skillsHolder.mySpells[k].skill_Lvl = entityStats.LVL;
            if (tempString.Length > 1)
            {
                entityStats.skillsHolder.mySpells[k].skill_Lvl = Int32.Parse(tempString[1]);
            }
        }

        Destroy(tempSkillHolder.gameObject);
    }

    public void RunTraits(String timingCondition, String whatToDo)
    {
        // Skips afterStatCalc handlers while a handler of another timing is still running. This
        // stops stat recalculation that such a handler triggers from re-entering the trait list.
        if (runningNonCalcTrait && timingCondition == "afterStatCalc") { return; }
        // Keeps combatCalculator in step with the cycler's current calculator, since handlers use
        // both references.
        if (combatCycler != null) { combatCalculator = combatCycler.combatCalculator; }

        if (allTraits != null)
        {
            for (int k = 0; k < allTraits.Count; k++)
            {
                activeTrait = allTraits[k];
                // The enum member's name is compared with the timing string. For example, a trait
                // whose m_ImplimentTime is afterStatCalc fires only on RunTraits("afterStatCalc",
                // ...).
                if (timingCondition == allTraits[k].m_ImplimentTime.ToString())
                {
                    if (timingCondition != "afterStatCalc")
                    {
                        runningNonCalcTrait = true;
                    }

                    amountX = allTraits[k].traitValue;
                    weakOrStrengthX = allTraits[k].goodOrBad;
                    effectStringX = allTraits[k].invokeString;
                    secondaryStringX = allTraits[k].secondInvokeString;
                    tertiaryStringX = allTraits[k].tertiaryInvokeString;
                    String dummyString = allTraits[k].invokeFunction;
                    clearEachScene = allTraits[k].clearEachScene;
                    clearAtDayNightChange = allTraits[k].clearAtDayNightChange;

                    // Unity's SendMessage does not reach an inactive GameObject, so the object is
                    // switched on for the call and then put back to its previous state. The
                    // message goes to every MonoBehaviour on the object that has a method with
                    // that name, private ones included.
                    bool active = gameObject.activeSelf;
                    gameObject.SetActive(true);
                    gameObject.SendMessage(dummyString);
                    gameObject.SetActive(active);
                    runningNonCalcTrait = false;
                }
                // A trait whose second timing matches runs again here with its alternate value,
                // strings and function. If both timings equal the requested one, it fires twice in
                // the same pass.
                if (timingCondition == allTraits[k].m_ImplimentTime2.ToString())
                {
                    if (timingCondition != "afterStatCalc")
                    {
                        runningNonCalcTrait = true;
                    }

                    amountX = allTraits[k].altTraitValue;
                    weakOrStrengthX = allTraits[k].goodOrBad;
                    effectStringX = allTraits[k].altInvokeString;
                    secondaryStringX = allTraits[k].altSecondaryInvokeString;
                    // tertiaryStringX is not reassigned on this path, so it keeps whatever value
                    // was last stored.
                    String dummyString = allTraits[k].altInvokeFunction;
                    clearEachScene = allTraits[k].clearEachScene;
                    clearAtDayNightChange = allTraits[k].clearAtDayNightChange;

                    bool active = gameObject.activeSelf;
                    gameObject.SetActive(true);
                    gameObject.SendMessage(dummyString);
                    gameObject.SetActive(active);
                    runningNonCalcTrait = false;
                }
            }
        }
    }

    private void Terrify()
    {
        // Rounding a float roll in [0, 100] gives a whole number from 0 to 100. With resistFear
        // 30, rolls from 31 upward apply the fear.
        int chance = Mathf.RoundToInt(UnityEngine.Random.Range(0f, 100f));
        // Side is decided by membership in the party controller's allCharacterStats. The effect
        // only lands when attacker and defender are on opposite sides.
        bool attackerIsHero = SceneController.sceneController.combatCycler.partyController.allCharacterStats.Contains(entityStats);
        bool defenderIsHero = SceneController.sceneController.combatCycler.partyController.allCharacterStats.Contains(combatCalculator.defenderEntityStats);
        if (attackerIsHero != defenderIsHero)
        {
            if (chance > combatCalculator.defenderEntityStats.resistFear)
            {
                combatCycler.combatAbilities.CalculateStatChanges(1, "Terrify", "debuff_fear", "afraid", combatCalculator.currentDefender, 1, -1, 1, 1, "UI_attribute_1-1", true, true, false);
            }
        }
    }

    private void ChillingTouch()
    {
        int chance = Mathf.RoundToInt(UnityEngine.Random.Range(0f, 100f));
        bool attackerIsHero = SceneController.sceneController.combatCycler.partyController.allCharacterStats.Contains(entityStats);
        bool defenderIsHero = SceneController.sceneController.combatCycler.partyController.allCharacterStats.Contains(combatCalculator.defenderEntityStats);
        if (attackerIsHero != defenderIsHero)
        {
            if (chance > combatCalculator.defenderEntityStats.resistIce)
            {
                GameObject currentTarget = combatCalculator.currentDefender;
                // Works on the defender: combatCalculator.currentDefender and the defender's own
                // CombatController.
                CombatController tempCC = combatCalculator.defenderEntityStats.entityController.combatController;
                print("Attaching Ice Effect");

                // The new StatChange is read back as the last entry of the defender's statChange
                // list. This relies on adding the component putting it at the end of that list.
                currentTarget.AddComponent<StatChange>();
                StatChange statChange = tempCC.entityStats.statChange[tempCC.entityStats.statChange.Count - 1];

                statChange.attachedTo = currentTarget;
                statChange.SB.statTimer = 5;
                statChange.buffController = combatCycler.buffController;
                statChange.SB.visibleEffect = true;
                statChange.SB.effectName = "chilled_1-1";

                // Loads a buff prefab and parents its instance under the defender's buffHolder.
                // The instance's SpriteRenderer is also added to the controller's buffs and to the
                // stat change's icons.
                GameObject tempBuff = Resources.Load("Prefabs/Effects/Buffs/buff_null_1-1") as GameObject;
                SpriteRenderer tempSR = Instantiate(tempBuff, Vector3.zero, Quaternion.identity).GetComponent<SpriteRenderer>();
                tempSR.transform.SetParent(tempCC.buffHolder, true);
                tempCC.buffs.Add(tempSR);

                // Fire and Lava bodies still get the named, timed Chilled stat change below. They
                // only skip the dodge loss and the slowdown.
                if (!(tempCC.featController.m_BodyType.ToString() == "Fire" || tempCC.featController.m_BodyType.ToString() == "Lava"))
                {
                    print("DOING ICE");
                    statChange.clearAtEndOfCombat = true;
                    statChange.spellBase = null;
                    // Dodge drops by the attacker's level. For example, a level 4 attacker takes 4
                    // off the defender's modDodge. Movement speed modifier and animation speed are
                    // both halved.
                    statChange.SB.modDodge -= Mathf.RoundToInt(entityStats.LVL);
                    tempCC.speedModifier = 0.5f;
                    tempCC.anim.speed *= 0.5f;
                    tempCC.chilled = true;
                }
                // These settings apply whatever the body type, and Initiate is called last, after
                // every field is filled.
                statChange.SB.difficultyToBreak = entityStats.LVL;
                statChange.icons.Add(tempSR);
                statChange.SB.statChangeTitle = "Chilled";
                statChange.SB.damageType = "Ice";
                statChange.SB.statModType = "debuff_effect_1-1";
                statChange.Initiate();
            }
        }
    }

    private void ExtremeKnockback()
    {
        entityStats.extremeKnockback = true;
    }
    private void ExtremePull()
    {
        entityStats.extremePull = true;
    }

    private void EnhanceSpellType()
    {
        if (combatCalculator.currentSpell != null)
        {
            // Matches the current spell's magic type name against effectStringX and adds amountX
            // to the additive damage mod. Weapon attacks are left to EnhanceWeapon.
            if (combatCalculator.currentSpell.m_MagicType.ToString() == effectStringX)
            {
                combatCycler.combatCalculator.addDamageMod += amountX;
            }
        }
    }

    private void EnhanceWeapon()
    {
        // Only weapon attacks count here, meaning no current spell. Either the weapon class or the
        // weapon type may match effectStringX.
        if (combatCalculator.currentSpell == null)
        {
            string weaponClass = combatCalculator.attackerController.weaponIB.m_WeaponClass.ToString();
            string weaponType = combatCalculator.attackerController.weaponIB.m_WeaponType.ToString();
            // Teeth and Claws count as HandToHand, so a trait naming HandToHand also boosts
            // natural bite and claw attacks.
            if (weaponType == "Teeth" || weaponType == "Claws")
            {
                weaponType = "HandToHand";
            }
            if (weaponClass == effectStringX || weaponType == effectStringX)
            {
                combatCycler.combatCalculator.addDamageMod += amountX;
            }
        }
    }

    private void RemoveEffect()
    {
        // Ends every stat change whose title equals effectStringX. Callers such as the moon
        // handlers set effectStringX to the trait's name first, because that name is the title
        // they gave their change.
        for (int k = 0; k < entityStats.statChange.Count; k++)
        {
            if (entityStats.statChange[k].SB.statChangeTitle == effectStringX)
            {
                entityStats.statChange[k].ReturnStatsToNormal();
            }
        }
    }

    /// <summary>
    /// Ends every stat change on this entity except permanent ones, as
    /// CombatCalculator.RemoveAllStatChanges does. ReturnStatsToNormal removes the change from the
    /// list, so the list is walked from the end.
    /// </summary>
    public void RemoveAllBuffsAndDebuffs()
    {
        for (int i = entityStats.statChange.Count - 1; i > -1; i--)
        {
            if (entityStats.statChange[i] != null && !entityStats.statChange[i].SB.permanent)
            {
                entityStats.statChange[i].ReturnStatsToNormal();
            }
        }
    }

    private void CannotBeBackstabbed()
    {

    }

    private void CannotBeStunned()
    {
        entityStats.cannotBeStunned = true;
    }

    private void CannotBeFrozen()
    {
        entityStats.cannotBeFrozen = true;
    }

    private void CannotBeEngulfed()
    {
        entityStats.cannotBeEngulfed = true;
    }

    private void CannotBeSilenced()
    {
        entityStats.cannotBeSilenced = true;
    }

    private void CannotBeRooted()
    {
        entityStats.cannotBeRooted = true;
    }

    public void ImmuneToStatusEffects()
    {
        entityStats.cannotBeRooted = true;
        entityStats.cannotBeSilenced = true;
        entityStats.cannotBeEngulfed = true;
        entityStats.cannotBeFrozen = true;
        entityStats.cannotBeChilled = true;
        entityStats.cannotBeStunned = true;
    }

    private void IncreasedChanceToBackstab()
    {
        combatCycler.combatAbilities.backstabMod += activeTrait.traitValue;
    }

    private void CannotBeFlanked()
    {

    }

    private void PreyOnTheWeak()
    {

    }

    public void TethrysImmovable()
    {
        // Reads the second rotation controller. Each flag is set to its risen value, so the three
        // protections are switched on while it is risen and switched off again otherwise.
        entityStats.cannotBeRooted = Tracker.ST.dayNightController.rotationControllers[1].risen;
        entityStats.cannotBeStunned = Tracker.ST.dayNightController.rotationControllers[1].risen;
        entityStats.resistKnockback  = Tracker.ST.dayNightController.rotationControllers[1].risen;
    }

    public void StatFromItem()
    {
        bool foundIt = false;
        // Looks for an exact match of effectStringX among the attributes that Parser collects from
        // this character's items.
        List<String> allItemAttributes = Parser.FindItemAttributesForThisCharInv(entityStats);
        for (int k = 0; k < allItemAttributes.Count; k++)
        {
            if (allItemAttributes[k] == effectStringX)
            {
                foundIt = true;
            }
        }

        if (foundIt)
        {
            // When a match exists, a permanent change titled "StatFromItem" plus effectStringX is
            // applied to the stat named by secondaryStringX, using amountX. With no match, the
            // loop below ends any change with that same title.
            Tracker.ST.spellDetails.CalculateStatChanges(1, "StatFromItem" + effectStringX, "buff_null", secondaryStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene
            ).SB.permanent = true;
        }
        else
        {
            for (int k = 0; k < entityStats.statChange.Count; k++)
            {
                if (entityStats.statChange[k].SB.statChangeTitle == "StatFromItem" + effectStringX)
                {
                    entityStats.statChange[k].ReturnStatsToNormal();
                }
            }
        }
    }

    public void StatFromTile()
    {
        // CheckTileType is called before surfaceType is read, so that the value reflects the tile
        // at the current position.
        entityController.CheckTileType(entityController.transform.position);

        // A substring test: effectStringX may name several surfaces at once, and any of them found
        // in it applies the bonus.
        if (effectStringX.Contains(entityController.surfaceType))
        {
            print("Was found in Water");
            print("Applying Bonus");
            Tracker.ST.spellDetails.CalculateStatChanges(1, "StatFromTile" + effectStringX, "buff_null", secondaryStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene
            ).SB.permanent = true;
        }
        else
        {
            // Leaving the surface ends the change by its title, "StatFromTile" plus effectStringX.
            print("Cylcing down Bonus");
            for (int k = 0; k < entityStats.statChange.Count; k++)
            {
                if (entityStats.statChange[k].SB.statChangeTitle == "StatFromTile" + effectStringX)
                {
                    entityStats.statChange[k].ReturnStatsToNormal();
                }
            }
        }
    }

    public void StatFromFire()
    {
        bool hasBonus = false;
        for (int k = 0; k < entityStats.statChange.Count; k++)
        {
            // The boost applies while any stat change on the entity has the effect name
            // on_fire_1-1.
            if (entityStats.statChange[k].SB.effectName == "on_fire_1-1")
            {
                hasBonus = true;
            }
        }

        if (hasBonus)
        {
            print("Entity is on Fire. Gaining Stat boost");
            // tertiaryStringX holds the duration as text, and Int32.Parse throws if it is not a
            // whole number. The boost goes to "mod" plus effectStringX, so effectStringX Strength
            // targets modStrength. This handler never ends the change itself.
            int duration = Int32.Parse(tertiaryStringX);
            combatCycler.combatAbilities.CalculateStatChanges(duration, "StatFromFire" + effectStringX, "buff_null", "mod" + effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, true, true);
        }
    }

    private void DefenseFromItem()
    {
        bool foundIt = false;
        List<String> allItemAttributes = Parser.FindItemAttributesForThisCharInv(entityStats);
        for (int k = 0; k < allItemAttributes.Count; k++)
        {
            if (allItemAttributes[k] == effectStringX)
            {
                foundIt = true;
            }
        }

        if (foundIt)
        {
            // Applies a defense bonus under the title "DefendseFromItem" plus effectStringX. The
            // removal branch must use the same spelling to find it again.
            Tracker.ST.spellDetails.CalculateStatChanges(1, "DefendseFromItem" + effectStringX, "buff_null", "modDefense", gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene);
        }
        else
        {
            for (int k = 0; k < entityStats.statChange.Count; k++)
            {
                if (entityStats.statChange[k].SB.statChangeTitle == "DefendseFromItem" + effectStringX)
                {
                    entityStats.statChange[k].ReturnStatsToNormal();
                }
            }
        }
    }

    private void LowHealthStatChange()
    {
        // For example, with totalMaxHP 100 the change applies at 25 hit points or fewer and ends
        // by title once health rises above that.
        if (entityStats.totalHitPoints <= entityStats.totalMaxHP / 4)
        {
            Tracker.ST.spellDetails.CalculateStatChanges(1, "LowHealth" + effectStringX, "buff_null", "mod" + effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene);
        }
        else
        {
            for (int k = 0; k < entityStats.statChange.Count; k++)
            {
                if (entityStats.statChange[k].SB.statChangeTitle == "LowHealth" + effectStringX)
                {
                    entityStats.statChange[k].ReturnStatsToNormal();
                }
            }
        }
    }

    private void StatFromDamageType()
    {
        // Compares the newest entry of the combat controller's lastDamageType list, so that list
        // must hold at least one entry.
        if (entityStats.entityController.combatController.lastDamageType[entityStats.entityController.combatController.lastDamageType.Count - 1] == effectStringX)
        {
            print("Last Damage Type was: " + effectStringX + ". Gaining Stat Change: " + secondaryStringX);
            // Duration comes from tertiaryStringX as a whole number. The stat is "mod" plus
            // secondaryStringX, and the matched damage type only appears in the title.
            int duration = Int32.Parse(tertiaryStringX);
            StatChange tempSC = combatCycler.combatAbilities.CalculateStatChanges(duration, "StatFromDamageType" + effectStringX, "buff_null", "mod" + secondaryStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, true, true);

            // Outlines the entity in yellow and stores the outliner on the stat change.
            GameObject whatToOutline = combatCycler.combatAbilities.CreateEntityOutliner(entityStats.entityController.combatController, new Color(1, 1, 0, 1));
            tempSC.outliner = whatToOutline;
        }
    }

    private void FullHealthStatChange()
    {
        // Uses greater-or-equal, so health above the maximum also counts as full.
        if (entityStats.totalHitPoints >= entityStats.totalMaxHP)
        {
            Tracker.ST.spellDetails.CalculateStatChanges(1, "FullHealth" + effectStringX, "buff_null", "mod" + effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene);
        }
        else
        {
            for (int k = 0; k < entityStats.statChange.Count; k++)
            {
                if (entityStats.statChange[k].SB.statChangeTitle == "FullHealth" + effectStringX)
                {
                    entityStats.statChange[k].ReturnStatsToNormal();
                }
            }
        }
    }
    private void FlankedStatChange()
    {
        // While flanked the change is applied; once no longer flanked it is ended by its title,
        // "FlankedChange" plus effectStringX.
        if (combatController.isFlanked)
        {
            Tracker.ST.spellDetails.CalculateStatChanges(1, "FlankedChange" + effectStringX, "buff_null", "mod" + effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene);
        }
        else
        {
            for (int k = 0; k < entityStats.statChange.Count; k++)
            {
                if (entityStats.statChange[k].SB.statChangeTitle == "FlankedChange" + effectStringX)
                {
                    entityStats.statChange[k].ReturnStatsToNormal();
                }
            }
        }
    }

    private void LevelLesserMinions()
    {
        print("Leveling up Minions!*-********************************************************************************************************************************************************");
        // The outer loop repeats the same raise once per combat controller. After the first pass
        // every enemy already has at least amountX levels, so the later passes change nothing.
        for (int k = 0; k < combatCycler.allCombatController.Count; k++)
        {
            // Only acts when this entity is itself listed as an enemy.
            if (combatCycler.allEnemiesList.Contains(this.gameObject))
            {
                for (int i = 0; i < combatCycler.allCombatController.Count; i++)
                {
                    // Raises each enemy below amountX, this entity included, to exactly amountX.
                    // For example, with amountX 5, a level 3 enemy becomes 5 and is re-leveled
                    // with equipment bonuses recalculated, while a level 7 enemy is left alone.
                    if (combatCycler.allEnemiesList.Contains(combatCycler.allCombatController[i].gameObject) && combatCycler.allCombatController[i].entityStats.LVL < amountX)
                    {
                        combatCycler.allCombatController[i].entityStats.LVL = amountX;
                        combatCycler.allCombatController[i].entityStats.LevelMonster();
                        combatCycler.allCombatController[i].entityStats.CalculateEquipmentBonuses();
                    }
                }
            }
        }
    }

    public void TraitStatChange()
    {
        // A permanent change titled with the trait's name, applied to the stat named directly by
        // effectStringX with amountX.
        Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene).SB.permanent = true;
    }

    public void TraitStatChangePercent()
    {
        // Reads the field named effectStringX from EntityStats by reflection. Unboxing with a
        // float cast throws unless that field is exactly a float. For example, a value of 40 with
        // amountX 25 gives 40 × 0.25 = 10.
        int stat = Mathf.RoundToInt((float)entityStats.GetType().GetField(effectStringX).GetValue(entityStats) * (amountX/100));
        string upperLetter = GF.FirstLetterToUpperCaseOrConvertNullToEmptyString(effectStringX);
        // The computed value is applied to "mod" plus the result of
        // GF.FirstLetterToUpperCaseOrConvertNullToEmptyString on effectStringX.
        Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", "mod" + upperLetter, gameObject, stat, -99999, 99999, stat, "UI_attribute_1-1", false, false, true, clearEachScene).SB.permanent = true;
    }

    public void TwoTraitStatChange()
    {
        StatChange tempSC = Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene);
        // After the first stat change, the SB field named by secondaryStringX is set to
        // tertiaryStringX: as an int when it parses as one, otherwise as the raw string.
        // Reflection's SetValue throws if the field's type does not accept that value.
        if (Int32.TryParse(tertiaryStringX, out int intSStr))
        {
            tempSC.SB.GetType().GetField(secondaryStringX).SetValue(tempSC.SB, Int32.Parse(tertiaryStringX));
        }
        else
        {
            tempSC.SB.GetType().GetField(secondaryStringX).SetValue(tempSC.SB, tertiaryStringX);
        }
        tempSC.SB.permanent = true;
    }

    private void TethrysRiseStatChange()
    {
        for (int k = 0; k < Tracker.ST.dayNightController.rotationControllers.Count; k++)
        {
            // Acts on every rotation controller whose GameObject name contains Tethrys.
            if (Tracker.ST.dayNightController.rotationControllers[k].gameObject.name.Contains("Tethrys"))
            {
                if (Tracker.ST.dayNightController.rotationControllers[k].risen)
                {
                    Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene).SB.permanent = true;
                }
                else
                {
                    // While not risen, the change is ended by title (the trait's name).
                    // effectStringX is then restored from the trait's invoke string for the
                    // half-strength case.
                    effectStringX = activeTrait.actualName;
                    RemoveEffect();

                    effectStringX = activeTrait.invokeString;
                    if (activeTrait.hasHalfEffect)
                    {
                        // The last argument is halved and floored. For example, amountX 5 passes 2
                        // there, while the amount argument stays 5.
                        Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, Mathf.Floor(amountX / 2), "UI_attribute_1-1", false, false, true, clearEachScene).SB.permanent = true;
                    }
                }
            }
        }
    }

    private void TethrysFallStatChange()
    {
        for (int k = 0; k < Tracker.ST.dayNightController.rotationControllers.Count; k++)
        {
            if (Tracker.ST.dayNightController.rotationControllers[k].gameObject.name.Contains("Tethrys"))
            {
                if (!Tracker.ST.dayNightController.rotationControllers[k].risen)
                {
                    Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene).SB.permanent = true;
                }
                else
                {
                    // While Tethrys is risen, any change titled with the trait's name is ended.
                    // effectStringX keeps the trait's name until the next dispatch reassigns it.
                    effectStringX = activeTrait.actualName;
                    RemoveEffect();
                }
            }
        }
    }

    private void MialaRiseStatChange()
    {
        for (int k = 0; k < Tracker.ST.dayNightController.rotationControllers.Count; k++)
        {
            if (Tracker.ST.dayNightController.rotationControllers[k].gameObject.name.Contains("Miala"))
            {
                if (Tracker.ST.dayNightController.rotationControllers[k].risen)
                {
                    Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene).SB.permanent = true;
                }
                else
                {
                    // Same rise and remove pattern as TethrysRiseStatChange, keyed on controllers
                    // whose name contains Miala, but without a half-strength variant.
                    effectStringX = activeTrait.actualName;
                    RemoveEffect();
                }
            }
        }
    }

    private void MialaFallStatChange()
    {
        for (int k = 0; k < Tracker.ST.dayNightController.rotationControllers.Count; k++)
        {
            if (Tracker.ST.dayNightController.rotationControllers[k].gameObject.name.Contains("Miala"))
            {
                // Applies while Miala is not risen and ends the change while it is.
                if (!Tracker.ST.dayNightController.rotationControllers[k].risen)
                {
                    Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene).SB.permanent = true;
                }
                else
                {
                    effectStringX = activeTrait.actualName;
                    RemoveEffect();
                }
            }
        }
    }

    private void GammonRiseStatChange()
    {
        for (int k = 0; k < Tracker.ST.dayNightController.rotationControllers.Count; k++)
        {
            if (Tracker.ST.dayNightController.rotationControllers[k].gameObject.name.Contains("Gammon"))
            {
                // Same pattern keyed on controllers whose name contains Gammon: applied while
                // risen, ended by title otherwise.
                if (Tracker.ST.dayNightController.rotationControllers[k].risen)
                {
                    Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene).SB.permanent = true;
                }
                else
                {
                    effectStringX = activeTrait.actualName;
                    RemoveEffect();
                }
            }
        }
    }

    private void GammonFallStatChange()
    {
        for (int k = 0; k < Tracker.ST.dayNightController.rotationControllers.Count; k++)
        {
            if (Tracker.ST.dayNightController.rotationControllers[k].gameObject.name.Contains("Gammon"))
            {
                // Inverse of GammonRiseStatChange: applied while Gammon is down.
                if (!Tracker.ST.dayNightController.rotationControllers[k].risen)
                {
                    Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene).SB.permanent = true;
                }
                else
                {
                    effectStringX = activeTrait.actualName;
                    RemoveEffect();
                }
            }
        }
    }

    public void EnableWeaponKnockback()
    {
        // Writes the first ItemAttributeModifier on the worn weapon's item base, so the weapon
        // needs at least one modifier in that list.
        entityStats._ItemWeapon.GetComponent<ItemHolder>().itemBase.itemAttributeModifiers[0].modKnockback = 1;
    }

    public void ConditionalTraitStatChange()
    {
        Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene).SB.permanent = true;
    }

    private void UseTwoHandedAsOne()
    {
        // Rechecked on every dispatch, so the flag follows the entity's current total strength in
        // both directions.
        if (entityStats.totalSTR >= activeTrait.strReq)
        {
            entityStats.useTwoHandedAsOne = true;
        }
        else
        {
            entityStats.useTwoHandedAsOne = false;
        }
    }

    private void DefenselessInDaylight()
    {
        // Only outside Underground locations during the day. It assigns rather than adds, so any
        // earlier dynamicDefenseMod is replaced by amountX.
        if (Tracker.ST.dayNightController.m_locationState.ToString() != "Underground" && Tracker.ST.dayNightController.dayTime)
        {
            combatCalculator.dynamicDefenseMod = amountX;
        }
    }

    private void TimeOfDayDamage()
    {
        // Applies only when the day-night controller's log string equals secondaryStringX exactly.
        // The change's clearAtDayNightChange is taken from the trait.
        if (Tracker.ST.dayNightController.dayNightLog == secondaryStringX)
        {
            StatChange tempSC = Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene);
            tempSC.SB.permanent = true;
            tempSC.SB.permanent = true;
            tempSC.SB.clearAtDayNightChange = clearAtDayNightChange;
        }
    }

    private void StatChangeAtNight()
    {
        if (Tracker.ST.dayNightController.nightTime)
        {
            // Falls back to the trait's primary invoke string when effectStringX arrives empty.
            if (effectStringX == "")
            {
                effectStringX = activeTrait.invokeString;
            }
            StatChange tempSC = Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene);
            tempSC.SB.permanent = true;
            tempSC.SB.permanent = true;
            tempSC.SB.clearAtDayNightChange = clearAtDayNightChange;
        }
    }

    private void SlowerInDaytime()
    {
        // Unlike DefenselessInDaylight, this does not check for Underground. It replaces
        // dynamicDodgeMod with amountX during the day.
        if (Tracker.ST.dayNightController.dayTime)
        {
            combatCalculator.dynamicDodgeMod = amountX;
        }
    }

    private void TileReaction()
    {
        // Refreshes surfaceType for the current position and then does a substring match, as
        // StatFromTile does. It sets dynamicDodgeMod rather than adding a stat change.
        entityController.CheckTileType(entityController.transform.position);

        if (effectStringX.Contains(entityController.surfaceType))
        {
            print("Dodge is increased because of the strength tile");
            combatCalculator.dynamicDodgeMod = amountX;
            print(entityStats.dodge);
        }
    }

    private void IncreasedSurfaceDodge()
    {
        // Same behavior as TileReaction, kept under a second handler name so that traits can
        // dispatch to either one.
        entityController.CheckTileType(entityController.transform.position);

        if (effectStringX.Contains(entityController.surfaceType))
        {
            print("Dodge is increased because of the strength tile");
            combatCalculator.dynamicDodgeMod = amountX;
            print(entityStats.dodge);
        }
    }

    private void VulnerableToSomething()
    {
        print("Preparing to make Vulnerable to " + effectStringX + "///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////");
        // A new change is created the first time, or every time for a party member. Inside combat
        // it goes through CombatAbilities, and elsewhere through spellDetails with clearEachScene.
        if (baseStatChange == null || Tracker.ST.partyController.partyMembers.Contains(entityStats.gameObject))
        {
            if (combatCycler != null)
            {
                // A negative amountX on "modResist" plus effectStringX lowers that resistance. For
                // example, effectStringX Fire with amountX 25 sets modResistFire to -25.
                baseStatChange = combatCycler.combatAbilities.CalculateStatChanges(99999, "VulnerableTo" + effectStringX, "buff_null", "modResist" + effectStringX, gameObject, -amountX, -99999, 99999, -amountX, "UI_attribute_1-1", false, false, true);
            }
            else
            {
                baseStatChange = Tracker.ST.spellDetails.CalculateStatChanges(99999, "VulnerableTo" + effectStringX, "buff_null", "modResist" + effectStringX, gameObject, -amountX, -99999, 99999, -amountX, "UI_attribute_1-1", false, false, true, clearEachScene);
            }
        }
        else
        {
            // A later call only rewrites the same-named field on the stored change. Because the
            // field is shared, this may be a change that ResistSomething or LevelToAttribute
            // created.
            baseStatChange.SB.GetType().GetField("modResist" + effectStringX).SetValue(baseStatChange.SB, -amountX);
        }

        baseStatChange.SB.permanent = true;

        print("Made vulnerable to " + effectStringX);
    }

    private void ResistSomething()
    {
        print("Preparing to Resist " + effectStringX + "///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////");
        // Mirror of VulnerableToSomething with a positive amount and the title "Resist" plus
        // effectStringX.
        if (baseStatChange == null || Tracker.ST.partyController.partyMembers.Contains(entityStats.gameObject))
        {
            if (combatCycler != null)
            {
                baseStatChange = combatCycler.combatAbilities.CalculateStatChanges(99999, "Resist" + effectStringX, "buff_null", "modResist" + effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true);
            }
            else
            {
                baseStatChange = Tracker.ST.spellDetails.CalculateStatChanges(99999, "Resist" + effectStringX, "buff_null", "modResist" + effectStringX, gameObject, amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true, clearEachScene);
            }
        }
        else
        {
            baseStatChange.SB.GetType().GetField("modResist" + effectStringX).SetValue(baseStatChange.SB, amountX);
        }
        baseStatChange.SB.permanent = true;
        print("Made Resistant to " + effectStringX);
        print("Resist" + effectStringX + ": " + baseStatChange.SB.GetType().GetField("modResist" + effectStringX).GetValue(baseStatChange.SB));
    }

    private void HealedBySomething()
    {
        // Reads the bool field "hitBy" plus effectStringX from the calculator, so Fire reads
        // hitByFire. Reflection returns null and the call throws if no such field exists.
        if ((bool)combatCalculator.GetType().GetField("hitBy" + effectStringX).GetValue(combatCalculator))
        {
            // Enum.Parse throws unless effectStringX is a DamageType member name. The heal is
            // amountX rounded up.
            m_DamageType = (DamageType)System.Enum.Parse(typeof(DamageType), effectStringX);
            GF.GainLifeAndMana(entityStats, Mathf.Ceil(amountX), 0, true, true);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(amountX.ToString(), entityStats.transform, new Vector3(0, 0.15f, 0), 1, 1, Color.cyan, Color.black, true, false, 0.825f, true, 1, true));
        }
    }

    private void LevelInConditions()
    {
        print("Leveling in Condition");
        // Compares the location state's name with effectStringX. On a match the level modifier is
        // replaced, not added to.
        if (Tracker.ST.dayNightController.m_locationState.ToString() == effectStringX)
        {
            print("Leveling: " + amountX.ToString());
            entityStats.alternateLVLMod = amountX;
        }
    }
    public void LevelWithScene()
    {
        // For example, sceneLevel 3 with amountX 2 gives an alternateLVLMod of 6.
        entityStats.alternateLVLMod = SceneController.sceneController.sceneLevel * amountX;
    }

    private void SummonEntity()
    {
        // The coroutine clears turnInProgress when it finishes. Marking the turn in progress here
        // holds the turn until then, unless combat is under way and the round is being pre-empted.
        StartCoroutine(SummonEntityIE());

        if(SceneController.sceneController.inCombat && Tracker.ST.uiController.combatCycler.roundOverPreEmpt)
        {
            return;
        }

        Tracker.ST.uiController.combatCycler.turnInProgress = true;
    }

    private IEnumerator SummonEntityIE()
    {
        // The shared fields are copied before any waiting, because other dispatches during the
        // frames below can overwrite them. They are restored after the wait.
        TraitBase summonTrait = activeTrait;
        float summonAmount = amountX;
        string summonEffect = effectStringX;
        while(entityStats.entityController.combatController.isMoving)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // A slime_mother whose hit points are already below -10 summons nothing and releases the
        // turn.
        if (gameObject.name.Contains("slime_mother") && entityStats.totalHitPoints < -10)
        {
            Tracker.ST.uiController.combatCycler.turnInProgress = false;
            yield break;
        }

        activeTrait = summonTrait;
        amountX = summonAmount;
        effectStringX = summonEffect;

        string[] tempEffStr = effectStringX.Split('/');
        // effectStringX may list several prefabs separated by slashes. One is chosen at random,
        // and the integer Range upper bound is exclusive, so the index is always valid.
        effectStringX = tempEffStr[UnityEngine.Random.Range(0, tempEffStr.Length)];
        combatCycler.combatAbilities.EnableEntityBuffers(true, true, false);

        Vector3 pos = Vector3Int.RoundToInt(gameObject.transform.position);
        List<Vector3> freeTiles = combatCycler.combatCalculator.GetFreeTiles(pos, entityController, entityController.moveMask, true);

        for (int k = freeTiles.Count - 1; k > -1; k--)
        {
            // Drops the tile occupied by the current turn's entity when that entity is someone
            // other than the summoner.
            if (freeTiles[k] == Vector3Int.RoundToInt(combatCycler.currentEntity.transform.position) && combatCycler.currentEntity != gameObject)
            {
                freeTiles.RemoveAt(k);
            }
        }

        // A non-zero alternate trait value replaces amountX as the number to summon.
        if (activeTrait.altTraitValue != 0)
        {
            amountX = activeTrait.altTraitValue;
        }

        // For example, asking for 3 with 2 free tiles adds the summoner's own position to make 3.
        // With only 1 free tile the list grows to 2 and the count is cut to 2.
        if (freeTiles.Count < amountX)
        {
            freeTiles.Add(combatController.pos);
        }

        if (freeTiles.Count < amountX)
        {
            amountX = freeTiles.Count;
        }

        List<GameObject> tempBlockers = new List<GameObject>();
        GameObject tempBlocker = Resources.Load("Prefabs/Highlighters/movement_blocker2") as GameObject;
        for (int k = 0; k < freeTiles.Count; k++)
        {
            Vector3 tempVec = freeTiles[k];
            // Every target tile is moved to z -1 before shuffling, so the spawned blockers and the
            // new entities use that depth.
            tempVec.z = -1;
            freeTiles[k] = tempVec; 
        }
        freeTiles = GF.ShuffleVectorList(freeTiles);
        UnityEngine.Debug.Log("Free Locations: " + freeTiles.Count.ToString()); 

        // A voracious_cube always summons onto its own position alone.
        if (gameObject.name.Contains("voracious_cube"))
        {
            freeTiles.Clear();
            freeTiles.Add(transform.position);
        }

        for (int k = 0; k < Mathf.Clamp(amountX, 0, freeTiles.Count); k++)
        {
            // A movement blocker is placed on each chosen tile while the summons move in. All
            // blockers are destroyed after two frames and 0.1 seconds.
            tempBlockers.Add(Instantiate(tempBlocker, freeTiles[k], Quaternion.identity));

            // A chosen name without an underscore is replaced by the trait's alternate invoke
            // string. That replacement then stays for the remaining iterations.
            if (!effectStringX.Contains("_"))
            {
                effectStringX = activeTrait.altInvokeString;
            }

            print("Preparing to Summon Entity " + effectStringX);
            // New entities join as enemies drawn five sorting-order steps below the current
            // entity, using the current entity's modSummoningMagic.
            GameObject newEntity = combatCycler.AddEntity(effectStringX, pos, freeTiles[k], "enemy", combatCycler.currentEntityController.mySpriteRenderer.sortingOrder - 5, combatCycler.currentEntityStats.modSummoningMagic);
            CombatController newEntityCombatController = newEntity.GetComponent<CombatController>();
            newEntityCombatController.combatStartPosition = freeTiles[k];
            newEntityCombatController.dropItems = true;
            newEntityCombatController.dontMoveOnInit = true;
            // Summons arrive awake, with colliders on, dropping items, and with their combat
            // position already set to the target tile.
            newEntityCombatController.anim.SetBool("Sleeping", false);
            newEntityCombatController.entityController.entityState.sleeping = false;
            newEntityCombatController.pos = freeTiles[k];
            newEntityCombatController.entityController.myCollider.enabled = true;
            print("Summoned " + effectStringX);
            StartCoroutine(combatCycler.combatAbilities.MoveTargetToPosition(newEntity, freeTiles[k], 9));
            StartCoroutine(SetSpeedAndFlipDelay(newEntityCombatController, gameObject));
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.1f);

        for (int k = tempBlockers.Count - 1; k > -1; k--)
        {
            Destroy(tempBlockers[k].gameObject);
        }

        Tracker.ST.uiController.combatCycler.turnInProgress = false;
    }

    private IEnumerator SetSpeedAndFlipDelay(CombatController cC, GameObject target)
    {
        // Waits one frame before resetting the new entity's animation speed to 1 and turning it to
        // face the summoner.
        yield return new WaitForEndOfFrame();
        cC.anim.speed = 1;
        cC.CheckFlipWWeapon(cC, target);
    }

    private void PotencyVsAttribute()
    {
        // Takes the calculator from the scene controller rather than the cycler before reading the
        // defender.
        combatCalculator = SceneController.sceneController.combatCalculator;
        string creatureType = combatCalculator.defenderEntityStats.entityController.combatController.featController.m_CreatureType.ToString();
        string secondaryCreatureType = combatCalculator.defenderEntityStats.entityController.combatController.featController.m_CreatureTypeSecondary.ToString();
        string bodyType = combatCalculator.defenderEntityStats.entityController.combatController.featController.m_BodyType.ToString();

        // A match on any of the three type names adds amountX. Elemental exists in both
        // CreatureType and BodyType, so a defender can match it either way.
        if (creatureType == effectStringX || secondaryCreatureType == effectStringX || bodyType == effectStringX)
        {
            combatCalculator.addDamageMod += amountX;
        }
    }

    private void DamageFromAdjacency()
    {
        print("Check adjacenecy");
        doThisOnce = false;
        List<GameObject> checkAgainst = new List<GameObject>();

        // Only "Hero" or "Enemy" choose a list. Any other effectStringX leaves the list empty, and
        // nothing is added.
        if (effectStringX == "Hero")
        {
            checkAgainst = combatCycler.heroesList;
        }
        else if (effectStringX == "Enemy")
        {
            checkAgainst = combatCycler.enemiesList;
        }
        foreach (GameObject entity in checkAgainst)
        {
            // On a unit grid, an orthogonal neighbour at distance 1 and a diagonal one at about
            // 1.41 count, while a tile two away at 2 does not. Each adjacent entity adds amountX
            // again. Exclusion is by name, so any entity sharing this GameObject's name is skipped
            // too.
            if (Vector2.Distance(transform.position, entity.transform.position) < 1.89 && entity.name != this.gameObject.name)
            {
                print("Adding damage for adjacenecy: " + amountX.ToString());
                combatCycler.combatAbilities.multDamageMod += amountX;
            }
        }
    }

    public void DamageToSummons()
    {
        // Adds amountX to the multiplicative damage mod only when the defender was summoned.
        if (combatCalculator.defenderController.summoned)
        {
            combatCycler.combatAbilities.multDamageMod += amountX;
        }
    }

    private void HeroAdjacency()
    {
        print("Check adjacenecy");
        doThisOnce = false;
        int heroesAdjacent = 0;

        foreach (GameObject entity in combatCycler.heroesList)
        {
            // Positions are rounded to whole tiles before measuring, so small offsets from
            // movement do not change the count.
            if (Vector2.Distance(Vector2Int.RoundToInt(transform.position), Vector2Int.RoundToInt(entity.transform.position)) < 1.89f && entity.name != this.gameObject.name)
            {
                print("Found an adjacent hero");
                heroesAdjacent += 1;
            }
        }
        if (heroesAdjacent > 0)
        {
            // The amount scales with the count. For example, 2 adjacent heroes with amountX 3 give
            // 6. The change is removed at the end of combat.
            StatChange tempSC = Tracker.ST.spellDetails.CalculateStatChanges(1, activeTrait.actualName, "buff_null", effectStringX, gameObject, heroesAdjacent * amountX, -99999, 99999, 0, "UI_attribute_1-1", false, false, true, clearEachScene);
            tempSC.clearAtEndOfCombat = true;
            if (secondaryStringX != "")
            {
                if (Int32.TryParse(tertiaryStringX, out int intSStr))
                {
                    // A numeric tertiaryStringX is also scaled by amountX, so "2" with amountX 3
                    // writes 6 into the SB field named by secondaryStringX. Since amountX is a
                    // float, that field must accept a float.
                    tempSC.SB.GetType().GetField(secondaryStringX).SetValue(tempSC.SB, Int32.Parse(tertiaryStringX) * amountX);
                }
                else
                {
                    tempSC.SB.GetType().GetField(secondaryStringX).SetValue(tempSC.SB, tertiaryStringX);
                }

            }
            tempSC.SB.permanent = true;
        }
    }

    private void AdjacentToVermin()
    {
        print("Check adjacenecy");
        doThisOnce = false;

        foreach (GameObject entity in combatCycler.enemiesList)
        {
            FeatController tempFC = entity.GetComponent<FeatController>();

            // Reads FeatController from every enemy, so each one in enemiesList needs that
            // component.
            if (tempFC.m_CreatureType.ToString() == "Vermin" || tempFC.m_CreatureTypeSecondary.ToString() == "Vermin")
            {
                // doThisOnce was cleared above and is not set in the loop, so every adjacent
                // Vermin adds amountX.
                if (!doThisOnce && Vector2.Distance(transform.position, entity.transform.position) < 1.89 && entity.name != this.name)
                {
                    print("Adding damage for adjacenecy: " + amountX.ToString());
                    combatCycler.combatAbilities.multDamageMod += amountX;
                }
            }
        }
    }

    private void DamageTypeTaken()
    {
        // Builds a calculator field name from the lower-cased effectStringX plus "Dmg", so Fire
        // reads fireDmg, unboxed as a float. When it is positive, the handler named by
        // secondaryStringX runs with the current shared fields still set.
        if ((float) combatCalculator.GetType().GetField(effectStringX.ToLower() + "Dmg").GetValue(combatCalculator) > 0)
        {
            print(secondaryStringX);
            print("Am I Enabled?: " + gameObject.activeSelf.ToString());
            gameObject.SendMessage(secondaryStringX);
        }
    }

    private void KnockbackSurrounding()
    {
        for (int k = 0; k < combatCycler.surroundingTiles.Count; k++)
        {
            // Checks each offset in the cycler's surroundingTiles and acts only where an entity
            // stands.
            CombatController cC = combatCycler.combatAbilities.GetEntityAtLocation(gameObject.transform.position + combatCycler.surroundingTiles[k]);
            if (cC != null)
            {
                int mask = LayerMask.GetMask(new string[] { "MinorObstructions", "Obstructions", "Ceiling" });
                print("KNOCKING BACK: " + cC.name);
                print(cC.name);
                Vector3 pushTile = cC.transform.position - gameObject.transform.position;

                // The push is clamped to one tile on each axis, and a fractional remainder is
                // doubled. For example, a difference of (0.5, -1) becomes a push of (1, -1), and
                // (1.5, 0) clamps to (1, 0).
                pushTile.x = Mathf.Clamp(pushTile.x, -1, 1);
                if (pushTile.x % 1 != 0) { pushTile.x *= 2; }

                pushTile.y = Mathf.Clamp(pushTile.y, -1, 1);
                if (pushTile.y % 1 != 0) { pushTile.y *= 2; }

                Vector3 pushTileCoordinates = cC.transform.position + pushTile;
                print("New Pos: " + pushTileCoordinates);

                CombatController otherCC = cC;
                // Entity buffers and the target's own buffer are switched off before the linecast.
                combatCycler.combatAbilities.EnableEntityBuffers(false, true, false);
                cC.entityStats.myBuffer.SetActive(false);

                RaycastHit2D hit = Physics2D.Linecast(cC.transform.position, pushTileCoordinates, mask);

                // The target only moves if the path to the push tile crosses no MinorObstructions,
                // Obstructions or Ceiling collider and it is neither rooted nor resistant to
                // knockback.
                if (hit.collider == null && !otherCC.entityStats.rooted && !otherCC.entityStats.resistKnockback)
                {
                    print("Got Through");
                    combatCycler.combatAbilities.MoveTargetToLocation(cC.gameObject, pushTileCoordinates, pushTile, 10, 1, true);
                }
            }
        }
    }

    private void IncreasedMovement()
    {
        print("rock #2!");
    }

    private void SqueezeThroughBlockades()
    {
        foreach (GameObject gO in combatCycler.allEntitiesList)
        {
            // Sets a uniform scale of amountX on every entity's buffer, not only on this entity's.
            gO.GetComponent<EntityStats>().myBuffer.transform.localScale = new Vector3(amountX, amountX, amountX);
        }
    }

    private void ResistKnockback()
    {
        entityStats.resistKnockback = true;
    }

    private void FearOfLight()
    {

    }

    private void AvoidsFire()
    {
        List<string> tempTiles = new List<string>();
        tempTiles.Add("Fire");
    }

    private void AvoidsSomething()
    {
        // Registers the surface named by effectStringX with the cycler as a type this entity
        // avoids.
        combatCycler.AddAvoidTypeToMyAvoidanceTypes(entityController, effectStringX);
    }

    private void DrainsLife()
    {
        print(combatCalculator.damageDealt.ToString() + " I'm gaining this much!");
        // Mathf.RoundToInt rounds halves to the even number. For example, amountX 0.5 with 13
        // damage gives 6.5, which becomes 6. The heal call runs even when no damage was dealt.
        int amount = Mathf.RoundToInt(amountX * combatCalculator.damageDealt);
        GF.GainLifeAndMana(entityStats, amount, 0, false, true);

        if(combatCalculator.damageDealt > 0)
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(amount.ToString(), transform, Vector3.zero, 1, 1, Color.green, Color.black, true, false, 0.375f, false, 0));
        }

        print("Attempting to drain life");
    }

    private void BlindedByLight()
    {
        foreach (Light light in combatCycler.listOfLights)
        {
            // A null light ends the whole method, so lights after it in the list are not checked.
            if(light == null) { return; }
            if (light.gameObject.activeSelf)
            {
                if (Vector2.Distance(light.transform.position, transform.position) <= amountX)
                {
                    // amountX is both the range and the factor. For example, with amountX 4 each
                    // active light within 4 units multiplies the to-hit mod by 0.6, so two such
                    // lights give 0.36.
                    combatCalculator.dynamicToHitMod *= amountX * 0.15f;
                }
                print("Being blinded by light");
            }
        }
    }

    private void VulnerableInLight()
    {
        foreach (Light light in combatCycler.listOfLights)
        {
            if (light == null) { return; }
            if (light.gameObject.activeSelf)
            {
                if (Vector2.Distance(light.transform.position, transform.position) <= amountX)
                {
                    // Each active light within amountX adds the parsed tertiaryStringX to the
                    // multiplicative damage mod.
                    combatCalculator.multDamageMod += GF.FixParse(tertiaryStringX);
                }
                print("Being blinded by light");
            }
        }
    }

    private void IgnoresArmor()
    {
        // For example, damageReduction 5 with amountX 8 clamps to 0 instead of going negative.
        combatCalculator.damageReduction = Mathf.Clamp(combatCalculator.damageReduction - amountX, 0f, 9999f);
        print("Ignoring " + amountX.ToString() + " armor");
    }

    private void AttacksSameTarget()
    {

    }

    private void MovesAsAGroup()
    {

    }

    private void VulnerableToFlanking()
    { 
        if (combatController.isFlanked)
        {
            // Multiplies rather than adds, so amountX 1.5 raises the current multiplier by half
            // while this entity is flanked.
            combatCalculator.multDamageMod *= amountX;
        }
    }

    private void VulnerableToWeaponMaterial()
    {
        if (combatCalculator.notUsingWeapon)
        {
            return;
        }

        print("Checking if weapon is harmful matrial: " + effectStringX);
        string materialType = combatCalculator.attackerWeaponIB.m_MaterialType.ToString();

        // Wooden bows count as Iron here, unless an arrow below supplies the material.
        if (combatCalculator.attackerWeaponIB.m_WeaponClass.ToString() == "Bow" && materialType == "Wood") { materialType = "Iron"; }

        // When the attacker's sixth worn-equipment entry is an arrow, its material replaces the
        // weapon's.
        if (combatCalculator.attackerEntityStats.myWornEquipmentIB[5].m_ItemType.ToString() == "Arrow")
        {
            materialType = combatCalculator.attackerEntityStats.myWornEquipmentIB[5].m_MaterialType.ToString();
        }
        print(materialType);
        print(effectStringX);

        if (materialType == effectStringX)
        {
            // A matching material sets materialResist to 100 plus any positive physical
            // resistance. For example, resistPhysicalDamage 20 gives 120, and 0 or less gives 100.
            if (combatCalculator.defenderController.entityStats.resistPhysicalDamage > 0)
            {
                combatCalculator.materialResist = combatCalculator.defenderController.entityStats.resistPhysicalDamage + 100;
            }
            else
            {
                combatCalculator.materialResist = 100;
            }
        }
    }
    private void ResistWeaponMaterial()
    {
        if (combatCalculator.notUsingWeapon)
        {
            return;
        }

        print("Checking if weapon is resisted matrial: " + effectStringX);
        string materialType = combatCalculator.attackerWeaponIB.m_MaterialType.ToString();

        if (combatCalculator.attackerEntityStats.myWornEquipmentIB[5].m_ItemType.ToString() == "Arrow")
        {
            materialType = combatCalculator.attackerEntityStats.myWornEquipmentIB[5].m_MaterialType.ToString();
        }

        if (materialType == effectStringX)
        {
            // For example, 10 damage with amountX 0.5 adds 5 to damageReduction. There is no
            // bow-to-Iron substitution here, unlike VulnerableToWeaponMaterial.
            combatCalculator.damageReduction += Mathf.RoundToInt(combatCalculator.damageDealt * amountX);
            print("Weapon is resisted material: " + effectStringX);
        }
    }

    private void BonusForWeaponMaterial()
    {
        if (combatCalculator.notUsingWeapon)
        {
            return;
        }

        // Uses this entity's own weapon or arrow material, so it acts on the attacking side.
        string materialType = entityStats.entityController.combatController.weaponIB.m_MaterialType.ToString();
        if (entityStats.myWornEquipmentIB[5].m_ItemType.ToString() == "Arrow")
        {
            materialType = entityStats.myWornEquipmentIB[5].m_MaterialType.ToString();
        }

        if (materialType == effectStringX)
        {
            combatCalculator.addDamageMod += amountX;
        }
    }

    private void NaturalArmor()
    {
        List<SkillBase> allSkills = entityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySkills;

        // Replaces armorRating with level times amountX, clamped to 0–1000. For example, LVL 6
        // with amountX 1.5 gives 9. The stats are then recalculated with the entity's skills.
        entityStats.armorRating = Mathf.Clamp(Mathf.RoundToInt(entityStats.LVL * amountX), 0, 1000);
        print("Adding " + amountX.ToString() + " armor");
        entityStats.RecalculateStats(allSkills);
    }

    private void AvoidsGrit()
    {
        // Adds the scene's avoidance tilemaps and the game's grit tile names to this entity's
        // avoidance lists.
        entityController.avoidanceTilemaps.AddRange(sceneController.avoidanceTilemaps);
        entityController.avoidanceTiles.AddRange(Tracker.ST.gameVariables.gritTileNames);
    }

    private void Relentless()
    {
        print("Refusing to give up on target");
    }

    private void LevelToAttribute()
    {
        print("Turning Level into " + effectStringX);
        // Same create-or-rewrite pattern as VulnerableToSomething, using the shared
        // baseStatChange.
        if (baseStatChange == null || Tracker.ST.partyController.partyMembers.Contains(entityStats.gameObject))
        {
            if (combatCycler != null)
            {
                // Writes level times amountX into the stat named directly by effectStringX. For
                // example, LVL 7 with amountX 0.5 gives 3.5, which Mathf.RoundToInt rounds to the
                // even 4.
                baseStatChange = combatCycler.combatAbilities.CalculateStatChanges(99999, "LevelTo" + effectStringX, "buff_null", effectStringX, gameObject, Mathf.RoundToInt(amountX * entityStats.LVL), -99999, 99999, amountX * entityStats.LVL, "UI_attribute_1-1", false, false, true);
            }
            else
            {
                baseStatChange = Tracker.ST.spellDetails.CalculateStatChanges(99999, "LevelTo" + effectStringX, "buff_null", effectStringX, gameObject, Mathf.RoundToInt(amountX * entityStats.LVL), -99999, 99999, amountX * entityStats.LVL, "UI_attribute_1-1", false, false, true, clearEachScene);
            }
        }
        else
        {
            baseStatChange.SB.GetType().GetField(effectStringX).SetValue(baseStatChange.SB, Mathf.RoundToInt(amountX * entityStats.LVL));
        }
        baseStatChange.SB.permanent = true;

        print(effectStringX + " now equals Level");
    }

    private void MoonBound()
    {
        bool allRisen = true;
        // Starts at index 1, so the first rotation controller never affects the result. With one
        // controller or none, allRisen stays true.
        for (int k = 1; k < Tracker.ST.dayNightController.rotationControllers.Count; k++)
        {
            print("Pos Y: " + Tracker.ST.dayNightController.rotationControllers[k].rotaterImagePos.anchoredPosition.y.ToString());
            print("Axis Y: " + Tracker.ST.dayNightController.rotationControllers[k].rotaterRotationAxis[1].ToString());

            if (!Tracker.ST.dayNightController.rotationControllers[k].risen)
            {
                allRisen = false;
            }
        }

        if (allRisen)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.fireHitSound[0], 1 * Tracker.ST.settingsController.masterSoundVolume);

            // Bosses take a third of the fraction, and amountX is then replaced by the resulting
            // hit points. For example, totalMaxHP 90 with amountX 0.3 gives 27, or 9 for a boss.
            if (entityStats.isBoss) { amountX /= 3; }
            amountX = Mathf.RoundToInt(entityStats.totalMaxHP * amountX);
            // Holy resistance is lowered by 100 only around the DamageProcessor call and put back
            // right after the hit point loss.
            entityStats.resistHoly -= 100;
            amountX = Mathf.Clamp(Mathf.RoundToInt(GF.DamageProcessor(entityStats, amountX, "Holy", "None")), 0, 999999);
            GF.CalcualteHPLoss(entityStats, Mathf.RoundToInt(amountX));
            entityStats.resistHoly += 100;
            print("Dealing " + amountX.ToString() + " damage for MoonBound");
            PopUpDamage(entityStats, amountX);
            print("M_DAMAGE TYPE: " + m_DamageType.ToString());


            // A lethal hit starts the death coroutine and skips the current turn.
            if (entityStats.totalHitPoints <= 0)
            {
                StartCoroutine(combatCalculator.InitiateDeath(entityStats.gameObject));
                combatCycler.SkipTurn();
            }
        }
    }

    private void DeepRoots()
    {
        // Checks whether the current turn's entity is in water, not this entity's own controller.
        if (combatCycler.currentEntityController.entityController.inWater)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[27], 1 * Tracker.ST.settingsController.masterSoundVolume);
            GF.GainLifeAndMana(entityStats, Mathf.Ceil(amountX), 0, false, true);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(amountX.ToString(), transform, Vector3.zero, 1, 1f, new Color(1, 0.8f, 0f), Color.black, true, false, 0f, false, 0));
        }
    }

    private void MoonStruck()
    {
        bool allRisen = true;
        for (int k = 1; k < Tracker.ST.dayNightController.rotationControllers.Count; k++)
        {
            print("Pos Y: " + Tracker.ST.dayNightController.rotationControllers[k].rotaterImagePos.anchoredPosition.y.ToString());
            print("Axis Y: " + Tracker.ST.dayNightController.rotationControllers[k].rotaterRotationAxis[1].ToString());

            if (!Tracker.ST.dayNightController.rotationControllers[k].risen)
            {
                allRisen = false;
            }
        }

        if (allRisen)
        {
            // Same all-risen test as MoonBound, ignoring index 0, but this heals amountX, rounded
            // up, instead of dealing damage.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[27], 1 * Tracker.ST.settingsController.masterSoundVolume);
            GF.GainLifeAndMana(entityStats, Mathf.Ceil(amountX), 0, false, true);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(amountX.ToString(), transform, Vector3.zero, 1, 1f, new Color(1, 0.8f, 0f), Color.black, true, false, 0f, false, 0));
        }
    }

    private void GiveStatToAllies()
    {
        List<GameObject> checkList = new List<GameObject>();

        // The side is chosen by list membership. An entity in neither list gives nothing.
        if(combatCycler.enemiesList.Contains(entityStats.gameObject))
        {
            checkList.AddRange(combatCycler.enemiesList);
        }
        else if(combatCycler.heroesList.Contains(entityStats.gameObject))
        {
            checkList.AddRange(combatCycler.heroesList);
        }

        for (int k = 0; k < checkList.Count; k++)
        {
            if (checkList[k] != gameObject)
            {
                // The duration is the giver's level cast to int, so 4.7 becomes 4.
                // secondaryStringX is passed where other calls pass buff_null, and every ally
                // except the giver receives the change.
                combatCycler.combatAbilities.CalculateStatChanges((int)entityStats.LVL, activeTrait.actualName, secondaryStringX, effectStringX, checkList[k], amountX, -99999, 99999, amountX, "UI_attribute_1-1", false, false, true);
            }
        }
    }

    private void MoonCrave()
    {
        float amountOfDown = 0f;
        for (int k = 1; k < Tracker.ST.dayNightController.rotationControllers.Count; k++)
        {
            print("Pos Y: " + Tracker.ST.dayNightController.rotationControllers[k].rotaterImagePos.anchoredPosition.y.ToString());
            print("Axis Y: " + Tracker.ST.dayNightController.rotationControllers[k].rotaterRotationAxis[1].ToString());

            // A controller counts as down while its image's anchored y is below its rotation axis
            // y. Each down controller after index 0 adds amountX to the fraction.
            if (Tracker.ST.dayNightController.rotationControllers[k].rotaterImagePos.anchoredPosition.y < Tracker.ST.dayNightController.rotationControllers[k].rotaterRotationAxis[1])
            {
                amountOfDown += amountX;
            }
        }

        // For example, two down controllers with amountX 0.05 give 0.1, and with totalMaxHP 55
        // that makes 5.5, rounded up to 6. A zero result returns early.
        int amount = Mathf.CeilToInt(entityStats.totalMaxHP * amountOfDown);
        if(amount == 0)
        {
            return;
        }
        // Substring tests, so an effectStringX containing both Health and Mana restores both. The
        // mana amount is also based on totalMaxHP.
        if (effectStringX.Contains("Health"))
        {
            GF.GainLifeAndMana(entityStats, Mathf.Ceil(entityStats.totalMaxHP * amountOfDown), 0, false, true);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(amount.ToString(), transform, Vector3.zero, 1, 1f, new Color(1, 0.8f, 0f), Color.black, true, false, 0f, false, 0));
        }
        if (effectStringX.Contains("Mana"))
        {
            GF.GainLifeAndMana(entityStats, 0, Mathf.Ceil(entityStats.totalMaxHP * amountOfDown), false, true);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(amount.ToString(), transform, Vector3.zero, 1, 1f, new Color(0, 0.65f, 1, 1), Color.black, true, false, 0f, false, 0));
        }
    }

    private void PopUpDamage(EntityStats thisEntity, float damageToDeal)
    {
        // Enum.IsDefined with a string is case-sensitive. Any name that is not exactly a
        // DamageType member, such as a skill name from IgniteSkill, falls back to Generic.
        // m_DamageType keeps the chosen value afterwards.
        if(Enum.IsDefined(typeof(DamageType), effectStringX))
        {
            m_DamageType = (DamageType)System.Enum.Parse(typeof(DamageType), effectStringX);
        }
        else
        {
            m_DamageType = (DamageType)System.Enum.Parse(typeof(DamageType), "Generic");
        }

        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(damageToDeal.ToString(), thisEntity.transform, Vector3.zero, 1, 1, Tracker.ST.gameVariables.damageColor[(int)m_DamageType] , Color.black, true, false, 0f, false, 1));
        print("M_DAMAGE TYPE: " + m_DamageType.ToString());
    }

    public void IncreaseWeaponMinMax()
    {
        // Only Natural weapons of the current turn's entity get the bonus.
        if (combatCycler.currentEntityController.weaponIB.m_WeaponClass.ToString() != "Natural")
        {
            return;
        }
        GameObject tempWeapon = combatCycler.currentEntityController.myWeapon;
        // The change sits on the weapon object with a timer of 1. Index 0 is written below, so the
        // new modifier list must be empty before the Add.
        StatChange tempSc = combatCycler.combatAbilities.CalculateStatChanges(1, effectStringX, "buff_damage", "nullNum", tempWeapon, 1, -100, 100, 0, "buff_effect_1-1", false, true, true);
        tempSc.SB.statTimer = 1f;

        tempSc.SB.itemAttributeModifiers.Add(new ItemAttributeModifier());
        tempSc.SB.itemAttributeModifiers[0].modMinDamage = amountX;
        tempSc.SB.itemAttributeModifiers[0].modMaxDamage = amountX;
    }

    public void IgniteSkill()
    {
        // amountX is kept as the per-level factor and then replaced per hero. For example, skill
        // level 3 with a factor of 2 deals 6. amountX ends holding the last hero's value.
        float amount = amountX;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.acidHitSound[3], 1 * Tracker.ST.settingsController.masterSoundVolume);

        for (int p = 0; p < combatCycler.allLivingEntitiesList.Count; p++)
        {
            if (combatCycler.heroesList.Contains(combatCycler.allLivingEntitiesList[p]))
            {
                EntityStats heroStats = combatCycler.allLivingEntitiesList[p].GetComponent<EntityStats>();
                amountX = Mathf.RoundToInt(Parser.GetSkillLvl(heroStats, heroStats.skillsHolder.mySkills, effectStringX)) * amount;
                print("Dealing " + amountX.ToString() + " damage for IgniteSkill");
                if(amountX > 0)
                {
                    GF.CalcualteHPLoss(heroStats, (int)amountX);
                    PopUpDamage(heroStats, (int)amountX);
                }
            }
        }
    }

    public void SpreadDamageToAllies()
    {
        print("Spread Damage to Allies");

        string tempString = effectStringX.ToLower();
        // Reads the calculator's float field named by the lower-cased effectStringX plus "Dmg".
        // Nothing spreads unless that damage is positive.
        float damageToSpread =  (float)combatCalculator.GetType().GetField(tempString + "Dmg").GetValue(combatCalculator);

        if (damageToSpread <= 0)
        {
            return;
        }

        List<GameObject> nearbyEntities = combatCycler.combatAbilities.GetNearbyEntities(combatController, true, transform.position, 8, false, false, true, false, combatCycler.surroundingTiles);

        // For example, 12 fire damage with amountX 0.25 spreads 3 to each nearby entity. Each
        // target's DamageProcessor result is taken, but the popup shows the unprocessed 3.
        int amount = Mathf.RoundToInt(damageToSpread * amountX);
        
        for(int k = 0; k < nearbyEntities.Count; k++)
        {
            if(amount > 0)
            {
                EntityStats es = nearbyEntities[k].GetComponent<EntityStats>();
                // Enum.Parse needs the original capitalisation of a DamageType name here, while
                // the field lookup above uses the lower-cased form.
                m_DamageType = (DamageType)System.Enum.Parse(typeof(DamageType), effectStringX);
                GF.CalcualteHPLoss(es, Mathf.RoundToInt(GF.DamageProcessor(es, amount, m_DamageType.ToString(), "None")));
                PopUpDamage(es, amount);
            }
        }
    }

    private void IncreaseHPAtNight()
    {
        if (Tracker.ST.dayNightController.nightTime)
        {
            // Multiplies maxHP and fully heals. Repeated dispatches compound, so 100 with amountX
            // 1.5 becomes 150 and then 225.
            entityStats.maxHP = Mathf.RoundToInt(entityStats.maxHP * amountX);
            entityStats.totalHitPoints = entityStats.maxHP;
            entityStats.hitPoints = entityStats.maxHP;
        }
    }
    private void SunlightReduceHP()
    {
        if (Tracker.ST.dayNightController.dayTime && Tracker.ST.dayNightController.m_locationState.ToString() != "Underground")
        {
            // Same multiply-and-refill as IncreaseHPAtNight, only during the day and outside
            // Underground.
            entityStats.maxHP = Mathf.RoundToInt(entityStats.maxHP * amountX);
            entityStats.totalHitPoints = entityStats.maxHP;
            entityStats.hitPoints = entityStats.maxHP;
        }
    }

    private void IncreaseMaxHP()
    {
        // An empty effectStringX falls back to the trait's primary string and value.
        if (effectStringX == "")
        {
            effectStringX = activeTrait.invokeString;
            amountX = activeTrait.traitValue;
        }
        // For example, maxHP 80 with amountX 0.25 gives a permanent +20 on "mod" plus
        // effectStringX. clearAfterEachScene is taken from the trait.
        int HPBoost = Mathf.RoundToInt(entityStats.maxHP * amountX);
        StatChange tempSC = Tracker.ST.spellDetails.CalculateStatChanges(1, "Mod" + effectStringX, "buff_null", "mod" + effectStringX, gameObject, HPBoost, -99999, 99999, 0, "UI_attribute_1-1", false, false, true, clearEachScene);
        tempSC.SB.permanent = true;
        tempSC.SB.clearAfterEachScene = activeTrait.clearEachScene;

        print("Gave Bonus to mod" + effectStringX);
    }

    private void DamageSurrounding()
    {
        // Flags a turn-affecting action until the coroutine finishes, about half a second later.
        combatCycler.turnAffectingActionInProgress = true;
        StartCoroutine(DamageSurroundingIE());
    }

    private IEnumerator DamageSurroundingIE()
    {
        print("PREPARING TO DAMAGE ALL SURROUNDING!");
        // The shared fields are copied before the 0.25 second wait and restored afterwards, since
        // other dispatches may overwrite them meanwhile.
        float surroundAmount = amountX;
        string surroundEffect = effectStringX;
        yield return new WaitForSeconds(0.25f);
        amountX = surroundAmount;
        effectStringX = surroundEffect;

        List<SpellBase> allSpells = entityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        // Enum.Parse throws unless effectStringX is a DamageType member name.
        m_DamageType = (DamageType)System.Enum.Parse(typeof(DamageType), effectStringX);
        
        Vector3 tempPos = new Vector3(transform.position.x, transform.position.y, -1);
        List<GameObject> nearbyEntities = combatCycler.combatAbilities.GetNearbyEntities(combatController, true, tempPos, 8, false, true, true, false, combatCycler.surroundingTiles);
        // The summoner is removed so that it never damages itself.
        if (nearbyEntities.Contains(gameObject))
        {
            nearbyEntities.Remove(gameObject);
        }

        int amount = Mathf.RoundToInt(amountX);

        for (int k = 0; k < nearbyEntities.Count; k++)
        {
            if (amount > 0)
            {
                EntityStats es = nearbyEntities[k].GetComponent<EntityStats>();
                // Targets already at zero hit points or mid-morph are skipped. The popup only
                // appears when hit points actually fell.
                if (es.totalHitPoints > 0 && !es.entityController.combatController.morphing)
                {
                    float hitPointsBefore = es.totalHitPoints;
                    m_DamageType = (DamageType)System.Enum.Parse(typeof(DamageType), effectStringX);
                    GF.CalcualteHPLoss(es, Mathf.RoundToInt(GF.DamageProcessor(es, amount, m_DamageType.ToString(), "None")));
                    if (es.totalHitPoints < hitPointsBefore)
                    {
                        PopUpDamage(es, amount);
                    }
                    if (es.totalHitPoints <= 0)
                    { 
                        // A killed target first stops its attack animation and then starts dying.
                        if(es.entityController.combatController.isAttacking) { es.entityController.combatController.EndAttackAnimation(combatCycler.currentEntityController); }
                        StartCoroutine(combatCalculator.InitiateDeath(nearbyEntities[k]));

                        // If the killed target is the current turn's entity, mods are reset, the
                        // cycle number advances and a new CycleTurn coroutine is stored on the
                        // cycler and started.
                        if (es.gameObject == combatCycler.currentEntity)
                        {
                            combatCycler.combatAbilities.ResetMods();
                            combatCycler.IncreaseCycleNum();
                            combatCycler.turnInProgress = false;
                            print("cyclTurn at 12");
                            combatCycler.combatCycler = combatCycler.CycleTurn();
                            StartCoroutine(combatCycler.combatCycler);
                        }
                    }
                }
            }
        }
        yield return new WaitForSeconds(0.25f);
        combatCycler.turnAffectingActionInProgress = false;
    }
    public void NullEffect()
    {
        print("Effect takes palce elsewhere");
    }

    public List<String> CreateTypeList()
    {
        List<String> tempList = new List<String>();
        // BodyType names come first, then CreatureType names, 15 + 19 = 34 entries. Elemental
        // appears twice, and CreatureTypeSecondary is not included.
        String[] tempArray = Enum.GetNames(typeof(BodyType));
        for(int i = 0; i < tempArray.Length; i++)
        {
            tempList.Add(tempArray[i]);
        }
        String[] tempArray2 = Enum.GetNames(typeof(CreatureType));
        for (int i = 0; i < tempArray2.Length; i++)
        {
            tempList.Add(tempArray2[i]);
        }
        return tempList;
    }

    public void UpdateKnownInfo()
    {
        print("All Traits for " + myPrefabName + ": " + allTraits.Count.ToString());
        Database db = Tracker.ST.database;
        foreach (TraitBase th in allTraits)
        {
            print("Trait Name: " + th.actualName);
            print("Trait AssignName: " + th.assignmentIdentifier);
            // The flags are checked in order: type, then body, then species. A trait with several
            // flags is only recorded under the first one that is set.
            if (th.typeTrait)
            {
                print("Type Trait");
                bool contained = false;
                for (int i = 0; i < db._knownMonsterTypes.Count; i++)
                {
                    // Type and body traits count as known when both actualName and
                    // assignmentIdentifier match.
                    if (db._knownMonsterTypes[i].actualName == th.actualName && db._knownMonsterTypes[i].assignmentIdentifier == th.assignmentIdentifier)
                    {
                        contained = true;
                    }
                }
                if (!contained)
                {
                    db._knownMonsterTypes.Add(th);
                }
            }
            else if (th.bodyTrait)
            {
                print("Body Trait");
                Boolean contained = false;
                for (int i = 0; i < db._knownMonsterBodies.Count; i++)
                {
                    if (db._knownMonsterBodies[i].actualName == th.actualName && db._knownMonsterBodies[i].assignmentIdentifier == th.assignmentIdentifier)
                    {
                        contained = true;
                    }
                }
                if (!contained)
                {
                    db._knownMonsterBodies.Add(th);
                }
            }
            else if (th.speciesTrait)
            {
                print("Species Trait");
                bool contained = false;
                for (int i = 0; i < db._knownMonsters.Count; i++)
                {
                    // Species traits are grouped under the database entry whose monsterName equals
                    // myPrefabName and are deduplicated there by actualName alone.
                    if (db._knownMonsters[i].monsterName == myPrefabName)
                    {
                        contained = true;
                        Boolean tContained = false;
                        for (int j = 0; j < db._knownMonsters[i].monsterTraits.Count; j++)
                        {
                            if (db._knownMonsters[i].monsterTraits[j].actualName == th.actualName)
                            {
                                tContained = true;
                            }
                        }
                        if (!tContained)
                        {
                            db._knownMonsters[i].monsterTraits.Add(th);
                        }
                    }
                }
                if (!contained)
                {
                    // With no entry for this prefab yet, a new MonsterBase is added with the
                    // entity's icon size and this first trait.
                    db._knownMonsters.Add(new MonsterBase());
                    db._knownMonsters[db._knownMonsters.Count - 1].monsterName = myPrefabName;
                    db._knownMonsters[db._knownMonsters.Count - 1].iconSize = entityStats.iconSize;
                    db._knownMonsters[db._knownMonsters.Count - 1].monsterTraits.Add(th);
                }
            }
        }
    }
}
