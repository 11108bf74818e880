/*
 * Implements summoning abilities (Hatch Young, Release, Remnant, Mitosis) and the Holy Ward spell
 * for the combat ability handler. The entry methods set flags on the shared combatCycler and start
 * a Phase2 coroutine. Each Phase2 coroutine asks combatCalculator for free tiles around the
 * caster. If there are none, it clears the targeting state and hands the turn back through
 * AutoTurnPhase1. Otherwise it plays a sound, spawns units beside the caster with AddEntity, walks
 * them frame by frame onto chosen tiles, charges mana and starts EndSpellCasting. Holy Ward runs
 * in two steps: HolyWard waits for the player to pick a tile, and HolyWard_Phase2 then reads
 * combatCycler.releasedPos to place the ward.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Spawns up to three spiders beside the caster and walks each one to its own random free tile.
    /// It runs over many frames and reads the caster from combatCycler's current-entity fields, so
    /// those must already point at the caster when the coroutine starts.
    /// </summary>
    public IEnumerator HatchYoung_Phase2()
    {
        combatCycler.potentialTiles.Clear();
        // The free-tile list replaces combatCycler.potentialTiles outright. Later steps pick from
        // and remove from this new list.
        combatCycler.potentialTiles = combatCalculator.GetFreeTiles(combatCycler.currentEntity.transform.position, combatCycler.currentEC, combatCycler.currentEntityController.entityController.moveMask, true);
        // With no free tile, targeting is undone, the failed attempt is counted and control passes
        // back to AutoTurnPhase1. No mana is charged and no unit is spawned.
        if (combatCycler.potentialTiles.Count == 0)
        {
            combatCalculator.defenders.Clear();
            combatCycler.currentTarget = null;
            combatCycler.activeAbilityName = "";
            combatCycler.attemptNum += 1;
            print("There was nowhere to Hatch Young!!");
            DisableOutliners(true);
            ResetButton(false);
            executingAbilityOrSpell = false;
            combatCycler.AutoTurnPhase1();
            yield break;
        }

        // Find the custom attacks
        List<AbilityBase> currentAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        // The returned index is not used in this method.
        Parser.GetAbilityNum(currentAbilities, "HatchYoung");

        // Play Sound
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[13], 1.0f * Tracker.ST.settingsController.masterSoundVolume);

        // Change the animation
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        //  Targeting info setup
        combatCycler.currentEntityController.InitiateMagicAnimation();

        // Determine which tiles are chosen
        List<Vector3> chosenTiles =new List<Vector3>();
        // Caps the summon count at the number of free tiles. For example, 5 free tiles give 3, and
        // 2 free tiles give 2. The empty case never reaches this line because of the early exit
        // above.
        int tilesToChoose = Mathf.Clamp(3, 0, combatCycler.potentialTiles.Count);
        for (int i = 0; i < tilesToChoose; i++)
        {
            // Each pick is random over the tiles still left.
            chosenTiles.Add(combatCycler.potentialTiles[UnityEngine.Random.Range(0, combatCycler.potentialTiles.Count)]);
            // Removing the picked tile means no two spiders share a destination.
            combatCycler.potentialTiles.Remove(chosenTiles[chosenTiles.Count - 1]);
            print("Chosen Tile: " + chosenTiles[chosenTiles.Count - 1]);
        }
        // One spider is spawned per chosen tile, so spawn i later walks to chosenTiles[i].
        int numOfDistractions = chosenTiles.Count;
        // Go through the number of summons that will spawn, select a monster, and spawn it beside the caster
        print("Preparing to Summon Entity");
        // The random pick below draws uniformly from these two prefab names.
        List <string> animalChoices = new List<string>() { "crypt_spider_1-1", "tunnel_spider_1-1"};
        //  Quick Wait Time for the spawn noise
        yield return new WaitForSeconds(0.15f);
        //  From here, setup all the monsters
        List<CombatController> monsterCCs = new List<CombatController>();
        // Each pass yields once, so spawns happen on successive frames.
        for (int i = 0; i < numOfDistractions; i++)
        {
            int randomMonster = UnityEngine.Random.Range(0, animalChoices.Count);
            print("Summoning: " + animalChoices[randomMonster]);
            // direction becomes +1 when the caster's sprite is flipped and -1 otherwise.
            int direction = -1;
            if (combatCycler.currentEC.mySpriteRenderer.flipX == true)
            {
                direction = 1;
            }
            // A flipped caster gives a spawn point offset by (0.25, 0.55); an unflipped one gives
            // (-0.25, -0.55). Every spider in this loop starts from that same point.
            Vector3 goToHere = combatCycler.currentEntity.transform.position + new Vector3(0.25f*direction, 0.55f*direction, 0);

            // The sorting order is the caster's order plus 5, so the new unit draws in front of
            // the caster while it emerges. The caster's summoning-magic modifier is passed on to
            // the spawn.
            GameObject summonedUnit = combatCycler.AddEntity(animalChoices[randomMonster], goToHere, goToHere, "enemy", combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 5, combatCycler.currentEntityStats.modSummoningMagic);
            CombatController monsterCc = summonedUnit.GetComponent<CombatController>();
            monsterCCs.Add(monsterCc);
            monsterCc.summoner = combatCycler.currentEntityController;
            monsterCc.entityController.myCollider.enabled = true;
            monsterCc.fullAuto = true;
            combatCycler.tempHeroesList.Add(summonedUnit);          // Add it to the list of Defenders.

            // The animator flags below are set only after yielding to the end of the frame in
            // which the unit was created.
            yield return new WaitForEndOfFrame();
            monsterCc.anim.SetBool("Sleeping", false);

            monsterCc.pos = goToHere;
            monsterCc.combatStartPosition = goToHere;

            // Clearing the stance and idle flags and setting CombatMoveX to 1 puts the unit in its
            // walking pose. CombatMoveX goes back to 0 on arrival.
            monsterCc.anim.SetBool("CombatStance_OneHanded", false);
            monsterCc.anim.SetBool("CombatStance_TwoHanded", false);
            monsterCc.anim.SetBool("Constantly_Idling", false);
            monsterCc.anim.SetFloat("CombatMoveX", 1);
        }

        for (int i = 0; i < monsterCCs.Count; i++)
        {
            // Layering and facing are set for all spiders only after every one has spawned. Each
            // spider faces the x of its own target tile.
            monsterCCs[i].SetMainLayers(combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 5);
            monsterCCs[i].entityController.CheckFlip(chosenTiles[i].x, monsterCCs[i].transform.position.x);
        }

        // Counts down during the walk loop. After 0.25 s the units switch to sorting order 9999
        // and spell casting is ended.
        float useRealLayersTimer = 0.25f;
        List<bool> allCheckin = new List<bool>();
        for (int i = 0; i < monsterCCs.Count; i++)
        {
            // pos becomes the destination tile, and movementList slot 0 is overwritten or created
            // so it holds that tile too.
            monsterCCs[i].combatStartPosition = monsterCCs[i].transform.position;
            monsterCCs[i].pos = chosenTiles[i];
            if (monsterCCs[i].movementList.Count > 0)
            {
                monsterCCs[i].movementList[0] = monsterCCs[i].pos;
            }
            else
            {
                monsterCCs[i].movementList.Add(monsterCCs[i].pos);
            }
            
        }
        // One arrival flag per spider, matched by index to monsterCCs and chosenTiles.
        for (int i = 0; i < monsterCCs.Count; i++)
        {
            allCheckin.Add(false);
        }


        // Loops until every spider has reached its tile.
        while (allCheckin.Contains(false) == true)
        {
            useRealLayersTimer -= 1f * Time.deltaTime;
            if (useRealLayersTimer <= 0)
            {
                for (int i = 0; i < monsterCCs.Count; i++)
                {
                    monsterCCs[i].SetMainLayers(9999);
                    // castingSpell is set to false inside this block, so EndSpellCasting and the
                    // weapon-shadow switch run only once, for the first unit that reaches it.
                    if (combatCycler.castingSpell)
                    {
                        StartCoroutine(EndSpellCasting(0.45f, false));
                        combatCycler.castingSpell = false;
                        monsterCCs[i].weaponController.weaponShadow.makeShadow = true;
                    }
                }
                
            }

            for (int i = 0; i < monsterCCs.Count; i++)
            {
                // MoveTowards steps by at most deltaTime * entityMoveSpeed and never overshoots,
                // so the equality test below eventually holds. Unity's Vector3 == treats vectors
                // within about 1e-5 as equal.
                monsterCCs[i].transform.position = Vector3.MoveTowards(monsterCCs[i].transform.position, chosenTiles[i], Time.deltaTime * monsterCCs[i].entityMoveSpeed);
                // combatStartPosition follows the unit's current position throughout the walk.
                monsterCCs[i].combatStartPosition = monsterCCs[i].transform.position;
                // An arrived unit keeps matching on later passes, so its reset to the standing
                // pose repeats until the slowest spider arrives.
                if (monsterCCs[i].transform.position == chosenTiles[i] )
                {
                    allCheckin[i] = true;
                    monsterCCs[i].anim.speed = 1;
                    monsterCCs[i].anim.SetFloat(Tracker.ST.gameVariables.combatMoveX, 0);
                    monsterCCs[i].ToggleStanceOn();
                }

            }
            // Each step uses the deltaTime of the frame in which the coroutine resumes.
            yield return new WaitForSeconds(0.01f);
        }
        // Waits until each spider's waking animation flag has cleared, checking them in order.
        for (int i = 0; i < monsterCCs.Count; i++)
        {
            monsterCCs[i].pos = chosenTiles[i];
            while (monsterCCs[i].anim.GetBool(Tracker.ST.gameVariables.waking))
            {
                yield return new WaitForSeconds(0.01f);
            }
        }

        // Once settled, each spider's CombatController component is disabled.
        for (int i = 0; i < monsterCCs.Count; i++)
        {
            monsterCCs[i].isMoving = false;
            monsterCCs[i].enabled = false;
        }

        // Make sure to calculate the mana cost!
        CalculateMPLoss(combatCycler.currentEntityStats, currentAbilities, null, "HatchYoung");

        // The earlier EndSpellCasting call passes false; this final one passes true.
        StartCoroutine(EndSpellCasting(0.65f, true));
        print("Hatch Young!");
    }

    /// <summary>
    /// Entry point for Release. A summoned caster does not cast it: the button and mods are reset
    /// and, in some cases, the turn moves on. Any other caster marks a spell as in progress and
    /// starts Release_Phase2.
    /// </summary>
    private void Release()
    {
        // Do this if summoned
        if (combatCycler.currentEntityController.summoned == true)
        {
            ResetButton(true);
            ResetMods();

            // Only an enemy or a hero-summoned caster counts the attempt and re-enters the auto
            // turn. Other summoned casters simply return.
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
            {
                combatCycler.attemptNum += 1;
                combatCycler.AutoTurnPhase1();
            }            
            return;
        }

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        // Release_Phase2's walk loop reads castingSpell to end the casting once.
        combatCycler.castingSpell = true;
        combatCycler.selectTilePosition = true;

        // Find the custom attacks
        Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "Release");

        // The failure path in Release_Phase2 clears this flag again.
        executingAbilityOrSpell = true;
        StartCoroutine(Release_Phase2());

        print("PREPARING TO Release an Undead!");
    }

    /// <summary>
    /// Spawns one undead, a ghast or a banshee, beside the caster and walks it onto one random free
    /// tile.
    /// </summary>
    public IEnumerator Release_Phase2()
    {
        combatCycler.potentialTiles.Clear();
        combatCycler.potentialTiles = combatCalculator.GetFreeTiles(combatCycler.currentEntity.transform.position, combatCycler.currentEC, combatCycler.currentEntityController.entityController.moveMask, true);
        if (combatCycler.potentialTiles.Count == 0)
        {
            combatCalculator.defenders.Clear();
            combatCycler.currentTarget = null;
            combatCycler.activeAbilityName = "";
            combatCycler.attemptNum += 1;
            print("There was nowhere to release!!");
            DisableOutliners(true);
            ResetButton(false);
            combatCycler.AutoTurnPhase1();
            executingAbilityOrSpell = false;
            yield break;
        }

        // Find the custom attacks
        List<AbilityBase> currentAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        Parser.GetAbilityNum(currentAbilities, "Release");


        // Play Sound
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[12], 1.0f * Tracker.ST.settingsController.masterSoundVolume);

        // Change the animation
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        //  Targeting info setup
        combatCycler.currentEntityController.InitiateMagicAnimation();

        // Determine which tiles are chosen
        Vector3 chosenTile = combatCycler.potentialTiles[UnityEngine.Random.Range(0, combatCycler.potentialTiles.Count)];
        combatCycler.potentialTiles.Remove(combatCycler.currentEntity.transform.position);
        // Fixed at one, so the loop below runs once and monsterCc ends up holding the only spawn.
        int numOfDistractions = 1;
        // Go through the number of summons that will spawn, select a monster, and spawn it beside the caster
        print("Preparing to Summon Entity");
        List<string> animalChoices = new List<string>() { "ghast_1-1", "banshee_1-1" };
        //  Quick Wait Time for the spawn noise
        CombatController monsterCc = null;
        yield return new WaitForSeconds(0.15f);
        //  From here, setup all the monsters
        for (int i = 0; i < numOfDistractions; i++)
        {
            int randomMonster = UnityEngine.Random.Range(0, animalChoices.Count);
            print("Summoning: " + animalChoices[randomMonster]);
            int direction = -1;
            if (combatCycler.currentEC.mySpriteRenderer.flipX == true)
            {
                direction = 1;
            }
            // Uses the same flip-dependent offset as Hatch Young: (0.25, 0.55) when flipped,
            // (-0.25, -0.55) otherwise.
            Vector3 goToHere = combatCycler.currentEntity.transform.position + new Vector3(0.25f * direction, 0.55f * direction, 0);

            GameObject summonedUnit = combatCycler.AddEntity(animalChoices[randomMonster], goToHere, goToHere, "enemy", combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 5, combatCycler.currentEntityStats.modSummoningMagic);
            monsterCc = summonedUnit.GetComponent<CombatController>();
            monsterCc.summoner = combatCycler.currentEntityController;
            monsterCc.entityController.myCollider.enabled = true;
            monsterCc.fullAuto = true;
            combatCycler.tempHeroesList.Add(summonedUnit);          // Add it to the list of Defenders.

            // As in Hatch Young, the animator flag is set only after the end-of-frame yield.
            yield return new WaitForEndOfFrame();
            monsterCc.anim.SetBool("Sleeping", false);

            monsterCc.pos = goToHere;
            monsterCc.combatStartPosition = goToHere;
            
        }

        // The unit draws 5 above the caster and is turned by CheckFlipWWeapon relative to the
        // caster before it starts to move.
        monsterCc.SetMainLayers(combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 5);
        monsterCc.CheckFlipWWeapon(monsterCc, combatCycler.currentEntity);

        float useRealLayersTimer = 0.25f;
        // Each pass re-sets combatStartPosition to the current position and pos to the
        // destination, then steps toward it.
        while (monsterCc.transform.position != chosenTile)
        {
            monsterCc.combatStartPosition = monsterCc.transform.position;
            monsterCc.pos = chosenTile;
            useRealLayersTimer -= 1f * Time.deltaTime;
            // Same timer as Hatch Young: after 0.25 s the unit switches to order 9999, and the
            // first pass with castingSpell still set ends the casting and enables the weapon
            // shadow.
            if (useRealLayersTimer <= 0)
            {
                monsterCc.SetMainLayers(9999);
                if (combatCycler.castingSpell)
                {
                    StartCoroutine(EndSpellCasting(0.45f, false));
                    combatCycler.castingSpell = false;
                    monsterCc.weaponController.weaponShadow.makeShadow = true;
                }
            }

            monsterCc.transform.position = Vector3.MoveTowards(monsterCc.transform.position, chosenTile, Time.deltaTime * monsterCc.entityMoveSpeed);

            yield return new WaitForSeconds(0.01f);
        }
        //  Come out of Holding State
        monsterCc.anim.speed = 1;
        monsterCc.anim.SetFloat("CombatMoveX", 0);
        monsterCc.ToggleStanceOn();
        // Make sure to calculate the mana cost!
        CalculateMPLoss(combatCycler.currentEntityStats, currentAbilities, null, "Release");

        // Holds the coroutine until the unit's "Waking" animator flag clears.
        while (monsterCc.anim.GetBool("Waking"))
        {
            yield return new WaitForSeconds(0.01f);
        }
        monsterCc.isMoving = false;
        StartCoroutine(EndSpellCasting(0.65f, true));

        print("SUMMONED Undead!");
    }

    /// <summary>
    /// Entry point for Remnant. Unlike Release and Mitosis, it has no early exit for summoned
    /// casters.
    /// </summary>
    private void Remnant()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.castingSpell = true;
        combatCycler.selectTilePosition = true;

        // Find the custom attacks
        Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "Remnant");

        executingAbilityOrSpell = true;

        StartCoroutine(Remnant_Phase2());

        print("PREPARING TO Remnant an Undead!");
    }

    /// <summary>
    /// Spawns one skeleton or crypt knight beside the caster and walks it onto a random free tile.
    /// It follows Release_Phase2, except that layering and facing are not set before the walk, the
    /// unit faces the first party member afterward, and there is no wait for the waking animation.
    /// </summary>
    public IEnumerator Remnant_Phase2()
    {
        combatCycler.potentialTiles.Clear();
        combatCycler.potentialTiles = combatCalculator.GetFreeTiles(combatCycler.currentEntity.transform.position, combatCycler.currentEC, combatCycler.currentEntityController.entityController.moveMask, true);
        if (combatCycler.potentialTiles.Count == 0)
        {
            combatCalculator.defenders.Clear();
            combatCycler.currentTarget = null;
            combatCycler.activeAbilityName = "";
            combatCycler.attemptNum += 1;
            print("There was nowhere to Remnant!!");
            DisableOutliners(true);
            ResetButton(false);
            executingAbilityOrSpell = false;
            combatCycler.AutoTurnPhase1();
            yield break;
        }

        // Find the custom attacks
        List<AbilityBase> currentAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        Parser.GetAbilityNum(currentAbilities, "Remnant");


        // Play Sound
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[12], 1.0f * Tracker.ST.settingsController.masterSoundVolume);

        // Change the animation
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        //  Targeting info setup
        combatCycler.currentEntityController.InitiateMagicAnimation();

        // Determine which tiles are chosen
        Vector3 chosenTile = combatCycler.potentialTiles[UnityEngine.Random.Range(0, combatCycler.potentialTiles.Count)];
        combatCycler.potentialTiles.Remove(combatCycler.currentEntity.transform.position);

        int numOfDistractions = 1;
        // Go through the number of summons that will spawn, select a monster, and spawn it beside the caster
        print("Preparing to Summon Entity");
        List<string> animalChoices = new List<string>() { "skeleton_1-1", "crypt_knight_1-1" };
        //  Quick Wait Time for the spawn noise
        CombatController monsterCc = null;
        yield return new WaitForSeconds(0.15f);
        //  From here, setup all the monsters
        for (int i = 0; i < numOfDistractions; i++)
        {
            int randomMonster = UnityEngine.Random.Range(0, animalChoices.Count);
            print("Summoning: " + animalChoices[randomMonster]);
            int direction = -1;
            if (combatCycler.currentEC.mySpriteRenderer.flipX == true)
            {
                direction = 1;
            }
            Vector3 goToHere = combatCycler.currentEntity.transform.position + new Vector3(0.25f * direction, 0.55f * direction, 0);

            GameObject summonedUnit = combatCycler.AddEntity(animalChoices[randomMonster], goToHere, goToHere, "enemy", combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 5, combatCycler.currentEntityStats.modSummoningMagic);
            monsterCc = summonedUnit.GetComponent<CombatController>();
            monsterCc.summoner = combatCycler.currentEntityController;
            monsterCc.entityController.myCollider.enabled = true;
            monsterCc.fullAuto = true;
            combatCycler.tempHeroesList.Add(summonedUnit);          // Add it to the list of Defenders.

            yield return new WaitForEndOfFrame();
            monsterCc.anim.SetBool("Sleeping", false);

            monsterCc.pos = goToHere;
            monsterCc.combatStartPosition = goToHere;

        }

        float useRealLayersTimer = 0.25f;
        // The unit starts at the spawn offset and moves until it equals the chosen tile.
        while (monsterCc.transform.position != chosenTile)
        {
            monsterCc.combatStartPosition = monsterCc.transform.position;
            monsterCc.pos = chosenTile;
            useRealLayersTimer -= 1f * Time.deltaTime;
            // After 0.25 s of walking, the layer switches to 9999 and casting ends once.
            if (useRealLayersTimer <= 0)
            {
                monsterCc.SetMainLayers(9999);
                if (combatCycler.castingSpell)
                {
                    StartCoroutine(EndSpellCasting(0.45f, false));
                    combatCycler.castingSpell = false;
                    monsterCc.weaponController.weaponShadow.makeShadow = true;
                }
            }

            monsterCc.transform.position = Vector3.MoveTowards(monsterCc.transform.position, chosenTile, Time.deltaTime * monsterCc.entityMoveSpeed);

            yield return new WaitForSeconds(0.01f);
        }
        //  Come out of Holding State
        monsterCc.anim.speed = 1;
        monsterCc.anim.SetFloat("CombatMoveX", 0);
        monsterCc.ToggleStanceOn();
        monsterCc.isMoving = false;
        // Faces the unit relative to the first party member. This assumes partyMembers holds at
        // least one entry.
        monsterCc.CheckFlipWWeapon(monsterCc, Tracker.ST.partyController.partyMembers[0]);
        // Make sure to calculate the mana cost!
        CalculateMPLoss(combatCycler.currentEntityStats, currentAbilities, null, "Remnant");

        StartCoroutine(EndSpellCasting(0.65f, true));
        print("SUMMONED Undead!");
    }

    /// <summary>
    /// Entry point for Mitosis. It uses the same summoned-caster early exit as Release; otherwise
    /// it sets the casting flags and starts Mitosis_Phase2.
    /// </summary>
    private void Mitosis()
    {
        // Do this if summoned
        if (combatCycler.currentEntityController.summoned == true)
        {
            ResetButton(true);
            ResetMods();

            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
            {
                combatCycler.attemptNum += 1;
                combatCycler.AutoTurnPhase1();
            }
            return;
        }

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.castingSpell = true;
        combatCycler.selectTilePosition = true;

        // Find the custom attacks
        Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "Mitosis");

        executingAbilityOrSpell = true;
        StartCoroutine(Mitosis_Phase2());

        print("PREPARING TO Mitosis!");
    }

    /// <summary>
    /// Spawns a copy of the caster from its own prefab name, gives it the caster's current and
    /// maximum HP and MP, and walks it to a random free tile. The ability is limited by
    /// timesPerCombat.
    /// </summary>
    public IEnumerator Mitosis_Phase2()
    {
        // Find the custom attacks
        List<AbilityBase> currentAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        // The index is used directly below, so the caster's abilities must include Mitosis.
        int abilityNum = Parser.GetAbilityNum(currentAbilities, "Mitosis");

        combatCycler.potentialTiles.Clear();
        combatCycler.potentialTiles = combatCalculator.GetFreeTiles(combatCycler.currentEntity.transform.position, combatCycler.currentEC, combatCycler.currentEntityController.entityController.moveMask, true);
        // Fails if there are no free tiles, all per-combat uses are spent, turnsTaken is negative,
        // or the caster is rooted. A copy made below starts at turnsTaken -1, so it fails here
        // while that value stays negative.
        if (combatCycler.potentialTiles.Count == 0 || currentAbilities[abilityNum].usedThisCombat >= currentAbilities[abilityNum].timesPerCombat || combatCycler.currentEntityController.turnsTaken < 0 || combatCycler.currentEntityStats.rooted == true)
        {
            // Only the no-tile and no-uses causes print a reason. Every cause takes the same
            // cleanup path.
            if ( combatCycler.potentialTiles.Count == 0)
            {
                print("NO FREE TILES");
            }
            if (currentAbilities[abilityNum].usedThisCombat >= currentAbilities[abilityNum].timesPerCombat)
            {
                print("No More Uses For: " +  combatCycler.currentEntityStats.name);
            }

            combatCalculator.defenders.Clear();
            combatCycler.currentTarget = null;
            combatCycler.activeAbilityName = "";
            combatCycler.attemptNum += 1;
            print("There was nowhere to Mitosis!!");
            DisableOutliners(true);
            ResetButton(false);
            executingAbilityOrSpell = false;
            combatCycler.AutoTurnPhase1();
            yield break;
        }

        for (int i = 0; i < combatCycler.potentialTiles.Count; i++)
        {
            print("Potential Tile: " + combatCycler.potentialTiles[i]);
        }

        // The use is counted only after every check has passed.
        currentAbilities[abilityNum].usedThisCombat += 1;

        // Play Sound
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[14], 1.0f * Tracker.ST.settingsController.masterSoundVolume);

        // Change the animation
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        //  Targeting info setup
        combatCycler.currentEntityController.InitiateMagicAnimation();

        // Determine which tiles are chosen
        Vector3 chosenTile = combatCycler.potentialTiles[UnityEngine.Random.Range(0, combatCycler.potentialTiles.Count)];
        combatCycler.potentialTiles.Remove(combatCycler.currentEntity.transform.position);

        int numOfDistractions = 1;
        // Go through the number of copies that will spawn and spawn each one on the caster
        print("Preparing to Summon Entity");
        List<string> animalChoices = new List<string>();
        // The only choice is the caster's own prefab name, so Random.Range(0, 1) below always
        // returns 0.
        animalChoices.Add(combatCycler.currentEntityController.featController.myPrefabName);
        //  Quick Wait Time for the spawn noise
        CombatController monsterCc = null;
        yield return new WaitForSeconds(0.15f);
        //  From here, setup all the monsters
        Vector3 goToHere = combatCycler.currentEntity.transform.position;
        // Unlike the other summons, mana is charged before anything is spawned.
        CalculateMPLoss(combatCycler.currentEntityStats, currentAbilities, null, "Mitosis");

        for (int i = 0; i < numOfDistractions; i++)
        {
            int randomMonster = UnityEngine.Random.Range(0, animalChoices.Count);
            print("Summoning: " + animalChoices[randomMonster]);

            GameObject summonedUnit = combatCycler.AddEntity(animalChoices[randomMonster], goToHere, goToHere, "enemy", combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 5, combatCycler.currentEntityStats.modSummoningMagic);

            // Here the frame yield comes before the component lookup and setup.
            yield return new WaitForEndOfFrame();
            monsterCc = summonedUnit.GetComponent<CombatController>();
            monsterCc.summoner = combatCycler.currentEntityController;
            monsterCc.entityController.myCollider.enabled = true;
            monsterCc.fullAuto = true;
            combatCycler.tempHeroesList.Add(summonedUnit);          // Add it to the list of Defenders.

            monsterCc.anim.SetBool("Sleeping", false);

            // pos is set to the destination straight away, while combatStartPosition starts at the
            // caster's position.
            monsterCc.pos = chosenTile;
            monsterCc.combatStartPosition = goToHere;
            // Don't give stat boosts for these --> They're the same unit

            monsterCc.entityStats.hitPoints = combatCycler.currentEntityStats.hitPoints;
            monsterCc.entityStats.totalHitPoints = combatCycler.currentEntityStats.totalHitPoints;
            monsterCc.entityStats.manaPoints = combatCycler.currentEntityStats.manaPoints;
            monsterCc.entityStats.totalManaPoints = combatCycler.currentEntityStats.totalManaPoints;
            // A negative turnsTaken makes the copy fail the Mitosis check above.
            monsterCc.turnsTaken = -1;
            // Refreshes the copy's health display after its stats are overwritten.
            combatCycler.UpdateMonsterSlider(monsterCc.entityStats);
        }
        // A further frame passes before the walking pose is set.
        yield return new WaitForEndOfFrame();
        monsterCc.anim.SetBool("CombatStance_OneHanded", false);
        monsterCc.anim.SetBool("CombatStance_TwoHanded", false);
        monsterCc.anim.SetBool("Constantly_Idling", false);
        monsterCc.anim.SetFloat("CombatMoveX", 1);

        // This walk loop has no timer; the layer is set to 9999 only after arrival.
        while (monsterCc.transform.position != chosenTile)
        {
            monsterCc.combatStartPosition = monsterCc.transform.position;
            monsterCc.pos = chosenTile;
            monsterCc.transform.position = Vector3.MoveTowards(monsterCc.transform.position, chosenTile, Time.deltaTime * monsterCc.entityMoveSpeed);

            yield return new WaitForSeconds(0.01f);
        }
        //  Come out of Holding State
        monsterCc.anim.speed = 1;
        monsterCc.anim.SetFloat("CombatMoveX", 0);
        monsterCc.ToggleStanceOn();
        monsterCc.isMoving = false;
        monsterCc.CheckFlipWWeapon(monsterCc, Tracker.ST.partyController.partyMembers[0]);
        monsterCc.SetMainLayers(9999);

        StartCoroutine(EndSpellCasting(0.65f, true));

        print("Mitosised!");
    }
    #region Spells
    /// <summary>
    /// First step of Holy Ward. It shows enemy positions and waits for the player to choose a
    /// location. HolyWard_Phase2 must run after that choice, because it reads
    /// combatCycler.releasedPos.
    /// </summary>
    private void HolyWard()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.castingSpell = true;
        ShowEnemyPositions(true, false, false);
        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;
        print("PREPARING TO DROP A HOLY WARD!");
        combatCycler.abilityActionText = "Select a Location";
    }

    /// <summary>
    /// Places the ward at the chosen position, charges mana and starts the floating visual. It
    /// hides the cancel button and clears waitingForResponse, closing the selection step.
    /// </summary>
    private void HolyWard_Phase2()
    {
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        List<SpellBase> combatSpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int tempSpellNumber = Parser.GetSpellNum(combatSpells, "HolyWard");
        // Builds a field name from the spell's magic type and reads it from the stats object by
        // reflection; magic type X reads the field modXMagic. If that field is absent, GetField
        // returns null and GetValue throws. The value must be a float for the unboxing cast to
        // succeed.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + combatSpells[tempSpellNumber].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        //  Targeting info setup
        combatCycler.currentEntityController.InitiateMagicAnimation();
        Vector3 spellInstantiate = combatCycler.releasedPos;
        // Both instances come from the same prefab at the chosen point. The first becomes the
        // ward's object, and the second fades and floats away.
        prefab = Resources.Load("Prefabs/Spells/ward_holy_1-1") as GameObject;
        GameObject spellInstance = Instantiate(prefab, spellInstantiate, Quaternion.identity);
        GameObject spellInstance2 = Instantiate(prefab, spellInstantiate, Quaternion.identity);
        // Play Sound
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[43], 1.0f * Tracker.ST.settingsController.masterSoundVolume);


        // Registers the ward under the ward holder, passing the chosen position and the spell
        // entry.
        WardController wc = Tracker.ST.wardMasterController.CreateWard(Tracker.ST.wardMasterController.wardHolder.gameObject, "Holy", 1, 3, spellInstantiate, true, combatSpells[tempSpellNumber], null);
        wc.affectsAllies = false;
        wc.wardObject = spellInstance;
        wc.caster = combatCycler.currentEntity;
        // The spell level is skill_Lvl plus bonusLevels, clamped to between 1 and cappedLevel. For
        // example, 2 + 1 with a cap of 5 gives 3. One is then added to the curve value for that
        // level.
        wc.timeLimit = 1 + GF.GetLevelingCurve(1.25f, (int) Mathf.Clamp(combatSpells[tempSpellNumber].skill_Lvl + combatSpells[tempSpellNumber].bonusLevels, 1, combatSpells[tempSpellNumber].cappedLevel), 1, 9999);
        // Expects the prefab to have at least three children.
        for (int i = 0; i < 3; i++)
        {
            FadeToNothing fade = spellInstance2.transform.GetChild(i).GetComponent<FadeToNothing>();
            SpriteRenderer sprite = spellInstance2.transform.GetChild(i).GetComponent<SpriteRenderer>();
            // Sorting order falls as y rises. A child at y = 1.0 gets (-1 + 5) * 100 + 75 = 475,
            // so lower sprites draw in front.
            sprite.sortingOrder = Mathf.RoundToInt((-spellInstance2.transform.GetChild(i).transform.position.y + 5)*100 + 75);
            sprite.sortingLayerName = "Characters";
            fade.fadeSpeed = 1.0f;
            fade.minimumFade = 0.0f;
            // Each child destroys itself once it has faded. HolyWard_Phase3 watches child 0 for
            // that.
            fade.destroyOnFade = true;
        }
        // Child 0 serves as the signal that the fade has finished.
        StartCoroutine(HolyWard_Phase3(spellInstance2.transform, spellInstance2.transform.GetChild(0).gameObject));
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        // Make sure to calculate the mana cost!
        CalculateMPLoss(combatCycler.currentEntityStats, null, combatSpells, "HolyWard");
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "HolyWard", 0, 1,true);
        print("Tried phase 2");
    }

    /// <summary>
    /// Moves the floating visual up by 0.01 units per step until the watched child is destroyed. It
    /// then destroys the whole visual and ends spell casting with no delay.
    /// </summary>
    private IEnumerator HolyWard_Phase3(Transform spellInstance2T , GameObject fadeTester)
    {
        Vector3 offsetAmount = new Vector3(0, 0.01f, 0);
        // The parent is captured before the loop, because the child's transform cannot be read
        // after it is destroyed.
        GameObject floatingSpellParentObj = fadeTester.transform.parent.gameObject;
        // Unity's overloaded null check makes a destroyed object compare equal to null, which ends
        // the loop.
        while (fadeTester != null)
        {
            spellInstance2T.position += offsetAmount;
            yield return new WaitForSeconds(0.01f);
        }
        Destroy(floatingSpellParentObj);
        StartCoroutine(EndSpellCasting(0.0f, true));
    }
    #endregion
}
