/*
 * Controls one combat ward. It holds the ward's type, strength, caster and linked spell or
 * ability, applies the effect to combatants through EnactEffect, and tears itself down through
 * CycleDown once timeLimit runs out. Awake picks up the combat cycler and calculator only when the
 * scene is in combat, and EnactEffect does nothing without the cycler. Damage wards queue caster
 * and skill pairs on the shared WardMasterController. Stat wards attach a StatChange to the
 * combatant, with values scaled by the ability's clamped level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class WardController : MonoBehaviour
{
    public enum WardType
    {
        None,
        Magic,
        Earth,
        Fire,
        Ice,
        Shock,
        Poison,
        Holy,
        Light,
        ArmorRating,
        ResistMagic,
        Slow
    }
    public WardType m_WardType;
    public int defenseAmount;
    public float wardSize = 1f;
    public bool affectsAllies = true;
    public bool affectsEnemies = true;
    public GameObject wardObject;
    /// <summary>
    /// Combatants hold this tilemap in their avoidanceTilemaps list, and CycleDown removes it from
    /// each of them before destroying it.
    /// </summary>
    public Tilemap wardTiles;
    public CombatCycler combatCycler;
    public CombatCalculator combatCalculator;
    public GameObject caster;
    public SpellBase spellLink;
    public AbilityBase abilityLink;
    public int timeLimit;
    public GameObject followsObject;
    public bool effectIsStatChange;
    public WardMasterController wardMasterController;

    void Awake()
    {
        if (SceneController.sceneController.inCombat)
        {
            combatCycler = SceneController.sceneController.combatCycler;
            combatCalculator = SceneController.sceneController.combatCalculator;
        }
    }

    public void SetWardType(string wardType)
    {
        print ("Setting Ward type to: " + wardType);
        // Enum.Parse is case-sensitive here and throws ArgumentException for any name that is not
        // a WardType member, so callers must pass an exact member name such as "Fire".
        m_WardType = (WardType)System.Enum.Parse(typeof(WardType), wardType);
    }

    public void CycleDown()
    {
        timeLimit -= 1;
        if (timeLimit <= 0)
        {
            // The loop bound comes from allEntitiesList but the loop indexes allCombatController,
            // so it relies on allCombatController having at least as many entries.
            for (int i = 0; i < combatCycler.allEntitiesList.Count; i++)
            {
                combatCycler.allCombatController[i].entityController.avoidanceTilemaps.Remove(wardTiles);
            }
            // The index is read before anything is removed, and that same index is removed from
            // all four WardMasterController lists, which keeps them aligned as parallel lists.
            int removeMe = wardMasterController.wardControllers.IndexOf(this);
            wardMasterController.allWards.RemoveAt(removeMe);
            wardMasterController.wardCarrier.RemoveAt(removeMe);
            wardMasterController.combatOnly.RemoveAt(removeMe);
            wardMasterController.wardControllers.RemoveAt(removeMe);
            Destroy(wardObject);
            Destroy(wardTiles.gameObject);
            Destroy(this);
        }
    }

    public void EnactEffect(CombatController cC)
    {
        print ("Enact EFfect");
        // A destroyed Unity object compares equal to null, so these checks also stop on combatants
        // or wards that were destroyed earlier.
        if (cC == null || cC.gameObject == null)
        {
            return;
        }
        print("1");
        if (this == null || this.gameObject == null)
        {
            return;
        }
        print("2");

        print("3");
        // Awake sets combatCycler only during combat, so no effect is applied outside combat.
        if (combatCycler)
        {
            // A combatant is affected only if it is in the enemies list with affectsEnemies set,
            // or in the heroes list with affectsAllies set.
            if((affectsEnemies && combatCycler.enemiesList.Contains(cC.gameObject)) || (affectsAllies && combatCycler.heroesList.Contains(cC.gameObject)))
            {
                print("Enacting " + m_WardType.ToString() + " Ward Effect");
                if(!effectIsStatChange)
                {
                    print("isNotStatChange");
                    if(spellLink != null && spellLink.skillName != "")
                    {
                        print("Spell: " + spellLink.skillName);
                        print("Caster: " + caster.name);
                        // Caster and spell are added together so that the attacker and skill lists
                        // on the shared WardMasterController stay index-aligned. The effect is
                        // queued there, not applied here.
                        Tracker.ST.wardMasterController.spellAttackers.Add(caster);
                        Tracker.ST.wardMasterController.stackedWardSpells.Add(spellLink);
                    }
                    if (abilityLink != null && abilityLink.skillName != "")
                    {
                        print("Ability: " + abilityLink.skillName);
                        print("Caster: " + caster.name);
                        Tracker.ST.wardMasterController.abilityAttackers.Add(caster);
                        Tracker.ST.wardMasterController.stackedWardAbilities.Add(abilityLink);
                    }
                }
                else
                {
                    print ("isStatChange");
                    if(abilityLink != null)
                    {
                        if (m_WardType.ToString() == "ArmorRating")
                        {
                            print("Armor");
                            StartCoroutine(combatCycler.combatAbilities.ActivateOutlineFlash(0f, cC.entityStats.entityController.combatController, cC.entityStats.entityController.outlinerSpriteRenderer, new Color(1, 1, 1, 1), 16, 1, 0.5f, true, true, 1f, 1f, 0f));
                            SpriteRenderer icon = GF.GenerateBuffDebuff("buff_armor", cC).GetComponent<SpriteRenderer>();
                            // The code takes the last entry of entityStats.statChange as the
                            // StatChange that was just added, so that list must already hold it at
                            // this point.
                            cC.gameObject.AddComponent<StatChange>();
                            StatChange sc = cC.entityStats.statChange[cC.entityStats.statChange.Count - 1];
                            sc.attachedTo = cC.gameObject;
                            sc.requiresWard = this.gameObject;
                            sc.caster = combatCycler.currentEntity;
                            sc.cycleOnCaster = true;
                            // Reflection writes to the public field named "mod" plus the type
                            // name, which is modArmorRating. The value is round(defenseAmount +
                            // dmgMult * (level - 1)), with level clamped to 1..cappedLevel. For
                            // example, defenseAmount 2, dmgMult 1.5 and level 3 give 5.
                            sc.SB.GetType().GetField("mod" + m_WardType.ToString()).SetValue(sc.SB, Mathf.RoundToInt(defenseAmount + abilityLink.dmgMult * (Mathf.Clamp(abilityLink.skill_Lvl, 1, abilityLink.cappedLevel) - 1)));
                            // The duration uses the unclamped skill_Lvl. Level 4 gives (4 - 1) /
                            // 2, floored to 1.
                            sc.SB.statTimer = Mathf.FloorToInt((1 * ((abilityLink.skill_Lvl - 1) / 2)));
                            sc.buffController = combatCycler.buffController;
                            sc.icons.Add(icon);
                            sc.SB.statChangeTitle = abilityLink.skillName;
                            sc.Initiate();
                        }
                        else if (m_WardType.ToString() == "ResistMagic")
                        {
                            print("ResistMagic");
                            SpriteRenderer icon = GF.GenerateBuffDebuff("", cC).GetComponent<SpriteRenderer>();
                            cC.gameObject.AddComponent<StatChange>();
                            StatChange sc = cC.entityStats.statChange[cC.entityStats.statChange.Count - 1];
                            sc.attachedTo = cC.gameObject;
                            sc.requiresWard = this.gameObject;
                            sc.caster = combatCycler.currentEntity;
                            sc.cycleOnCaster = true;

                            // Magic resistance scales much faster than the four elemental
                            // resistances. defenseAmount 1 at level 4 gives 1 * (20 + 12) = 32 for
                            // magic and 1 * (2 + 4) = 6 for each of fire, ice, earth and shock.
                            sc.SB.modResistMagic = defenseAmount * (20 + Mathf.Clamp(abilityLink.skill_Lvl, 1, abilityLink.cappedLevel) * 3);
                            sc.SB.modResistFire = defenseAmount * (2 + Mathf.Clamp(abilityLink.skill_Lvl, 1, abilityLink.cappedLevel));
                            sc.SB.modResistIce = defenseAmount * (2 + Mathf.Clamp(abilityLink.skill_Lvl, 1, abilityLink.cappedLevel));
                            sc.SB.modResistEarth = defenseAmount * (2 + Mathf.Clamp(abilityLink.skill_Lvl, 1, abilityLink.cappedLevel));
                            sc.SB.modResistShock = defenseAmount * (2 + Mathf.Clamp(abilityLink.skill_Lvl, 1, abilityLink.cappedLevel));

                            sc.SB.statTimer = Mathf.FloorToInt(2 + (Mathf.Clamp(abilityLink.skill_Lvl, 1, abilityLink.cappedLevel) - 1) / 2);
                            sc.buffController = combatCycler.buffController;
                            sc.icons.Add(icon);
                            sc.SB.statChangeTitle = abilityLink.skillName;
                            sc.Initiate();
                        }
                        else if (m_WardType.ToString() == "Slow")
                        {
                            print("Slow");
                            // This is the number of movement steps to remove. For example,
                            // defenseAmount 2 at level 4 gives 1 + 2 * (4 / 4) = 3.
                            int cutShortBy = Mathf.RoundToInt(1 + defenseAmount * (Mathf.Clamp(abilityLink.skill_Lvl, 1, abilityLink.cappedLevel) / 4));

                            for (int cL = 0; cL < cutShortBy; cL++)
                            {
                                if (cC.movementList.Count > 0)
                                    cC.movementList.RemoveAt(0);
                            }
                            cC.moveLimit -= cutShortBy;
                            // moveLimit is floored at 0 and walkCounter at -1, and the check below
                            // treats -1 as having no walking left.
                            cC.moveLimit = Mathf.Clamp(cC.moveLimit, 0, 9999);

                            cC.walkCounter -= cutShortBy;
                            cC.walkCounter = Mathf.Clamp(cC.walkCounter, -1, 9999);
                            if (cC.moveLimit == 0 || cC.walkCounter < 0)
                            {
                                if (cC.movementList.Count > 0)
                                {
                                    // With no movement left, every remaining queued step is set to
                                    // the current rounded position, so the combatant stays where
                                    // it is.
                                    for (int mL = 0; mL < cC.movementList.Count; mL++)
                                        cC.movementList[mL] = Vector2Int.RoundToInt(cC.transform.position);
                                }
                            }

                            // A speed debuff is added only when more than one step was cut. It
                            // lowers SPD by cutShortBy - 1, so cutting 3 steps gives -2, and it is
                            // cleared at the end of combat.
                            if(cutShortBy > 1)
                            {
                                SpriteRenderer icon = GF.GenerateBuffDebuff("debuff_speed", cC).GetComponent<SpriteRenderer>();
                                cC.gameObject.AddComponent<StatChange>();
                                StatChange sc = cC.entityStats.statChange[cC.entityStats.statChange.Count - 1];
                                sc.attachedTo = cC.gameObject;
                                sc.requiresWard = this.gameObject;
                                sc.caster = combatCycler.currentEntity;
                                sc.cycleOnCaster = true;
                                sc.clearAtEndOfCombat = true;
                                sc.SB.modSPD -= cutShortBy - 1;
                                sc.SB.statTimer = Mathf.FloorToInt(2 + (Mathf.Clamp(abilityLink.skill_Lvl, 1, abilityLink.cappedLevel) - 1) / 2);
                                sc.buffController = combatCycler.buffController;
                                sc.icons.Add(icon);
                                sc.SB.statChangeTitle = abilityLink.skillName;
                                sc.Initiate();
                            }
                        }
                    }
                }

            }
        }
    }
    public void EnactOnexit()
    {
    }
}
