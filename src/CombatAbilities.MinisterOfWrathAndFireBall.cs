/*
 * Implements three targeted spells on CombatAbilities as phased sequences. A setup method reads
 * the spell's range from the caster's SkillsHolder, shows targeting options and sets combatCycler
 * to wait for input. A Phase2 method reads combatCycler.releasedPos (or the current target's
 * position for automated casters), checks range and starts a Phase3 coroutine, which pays MP,
 * spawns a projectile prefab from Resources and resolves damage through
 * combatCalculator.AttemptMagic. State is shared through combatCycler flags (castingSpell,
 * waitingForResponse, selectTilePosition), combatCalculator's attackers and defenders lists,
 * addDamageMod, prefab and lastProjectile. FireBall resolves its damage in a separate Phase4 that
 * reads the lastProjectile stored by FireBall_Phase3, so Phase3 must run before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Setup step for MinisterOfWrath: clears both highlight holders, copies the spell's min and
    /// max range into combatCycler's temp range fields before ShowAttackOptions runs, then raises
    /// castingSpell and waitingForResponse so the next input is taken as this spell's target.
    /// </summary>
    private void MinisterOfWrath()
    {
        print("PREPARING TO Messenger!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        // The spell is found by name in the caster's SkillsHolder list, and the returned index is
        // used without a check, so the caster must own a spell named "MinisterOfWrath".
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "MinisterOfWrath");
        combatCycler.tempMinRange = mySpells[spellNum].minRange;
        combatCycler.tempMaxRange = mySpells[spellNum].maxRange;
        combatCycler.castingSpell = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false);
        combatCycler.waitingForResponse = true;
        // For enemy casters and hero-summoned entities, SubForMouseButtonDown is called on the
        // current target's CombatController instead of waiting for a player click, so
        // currentTarget must be non-null on that path.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    private void MinisterOfWrath_Phase2()
    {
        // The position where input was released is handed to the Phase3 coroutine, which runs the
        // whole cast and animation over several frames.
        Vector3 mouseWorldPosition = combatCycler.releasedPos;

        StartCoroutine(MinisterOfWrath_Phase3(mouseWorldPosition));
    }

    private IEnumerator MinisterOfWrath_Phase3(Vector3 mousePosXY)
    {
        // Once the cast is committed, the cancel button is hidden and waitingForResponse is
        // cleared, so no further target input is accepted.
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;

        //One Attacker
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "MinisterOfWrath");
        // Reflection builds the field name from the spell's magic type: a type whose ToString is
        // "Fire" reads the field "modFireMagic" on the caster's EntityStats. The field must exist
        // as a public float, or GetField returns null and the call throws. The value is added to
        // addDamageMod, which this method never resets.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[44], 1 * Tracker.ST.settingsController.masterSoundVolume);
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "MinisterOfWrath");

        // Each count of "SentinelWingsOpen" adds 3 to the damage modifier; a count of 2 adds 6.
        addDamageMod += GF.GetNumberCounter("SentinelWingsOpen") * 3;

        //Cast Things
        combatCycler.currentEntityController.InitiateMagicAnimation();
        combatCycler.castingSpell = true;

        //Calculate Things
        GameObject opponent = combatCalculator.defenders[0];
        EntityStats opponentStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        OrientToTarget();

        print("Target Pos: " + opponent.transform.position.ToString());
        print("My Pos: " + combatCycler.currentEntityStats.transform.position.ToString());

        leveler.AbilityCheck(combatCycler.currentEntity, opponentStats.resistPhysical, "MinisterOfWrath", 0, 1, false);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[34], 1 * Tracker.ST.settingsController.masterSoundVolume);

        // The exit point scales the offset from the fixed point (-10, 6) to the mouse by 15, then
        // clamps the result to length 15 measured from the world origin. A mouse at (-9, 6) gives
        // (5, 6), length about 7.8, so it is kept. A mouse at (0, 6) gives (140, 6), which clamps
        // to about (14.98, 0.64). Its z is 0 because it is built from Vector2 values.
        Vector3 spellDestination = Vector3.ClampMagnitude((new Vector2(-10, 6) + (new Vector2(mousePosXY.x, mousePosXY.y) - new Vector2(-10, 6)) * 15), 15);
        Vector3 destinatioOffset = new Vector3(-1, 0.5f);

        prefab = Resources.Load("Prefabs/Spells/minister_of_wrath_1-1") as GameObject;
        // The prefab spawns at the origin, and speed is set to 0 because this coroutine moves the
        // transform itself in the loops below.
        GameObject spawnedPrefab = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        ProjectileController projectileController = spawnedPrefab.GetComponent<ProjectileController>();
        projectileController.startPosition = new Vector3(-10, 6, -1);
        projectileController.destination = combatCalculator.defenders[0].transform.position + destinatioOffset;
        // Sorting the projectile 20 above the caster's sprite keeps it drawn in front of the
        // caster.
        projectileController.myRenderer.sortingOrder = combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 20;
        projectileController.combatAbilities = this;
        projectileController.speed = 0;
        projectileController.thisSpell = mySpells[spellNum];
        projectileController.transform.localScale = new Vector3(3, 3, 3);
        spawnedPrefab.name = prefab.gameObject.name;

        EntityStats entityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();

        // journeyLength is measured from the spawn point (the origin) to the target plus
        // destinatioOffset and is the divisor in the approach loop below.
        float journeyLength = Vector3.Distance(projectileController.gameObject.transform.position, combatCalculator.defenders[0].transform.position + destinatioOffset);
        float startTime = Time.time;

        CameraShake.Shake(0.15f, 0.25f);

        List<SpellBase> spellList = new List<SpellBase>();
        spellList.Add(mySpells[spellNum]);

        // The flight waits, one frame at a time, for as long as the projectile's releaseTimer
        // stays above zero.
        while (projectileController.releaseTimer > 0)
        {
             yield return new WaitForEndOfFrame();
        }

        // The approach ends when the projectile reaches the target plus offset (Unity's Vector3 ==
        // allows a tiny tolerance) or when the projectile reports impacted. Each frame it lerps
        // from its current position by a fraction that grows with elapsed time. After 0.5 s at
        // 0.016 s frames, distCovered is 0.5 × 10 × 0.016 = 0.08, so a journey of 8 moves it 1% of
        // the remaining gap. Once the fraction reaches 1, Lerp places it on the target.
        while (projectileController.gameObject.transform.position != combatCalculator.defenders[0].transform.position + destinatioOffset && !projectileController.impacted)
        {
            float distCovered = ((Time.time - startTime) * 10) * ((Time.smoothDeltaTime + Time.deltaTime) / 2);

            float fracJourney = distCovered / journeyLength;
            projectileController.gameObject.transform.position = Vector3.Lerp(projectileController.gameObject.transform.position, combatCalculator.defenders[0].transform.position + destinatioOffset, fracJourney);

            yield return new WaitForEndOfFrame();
        }

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[43], 1 * Tracker.ST.settingsController.masterSoundVolume);

        // Two quarter-second waits give a half-second pause at the target before the projectile
        // flies on.
        yield return new WaitForSeconds(0.25f);

        yield return new WaitForSeconds(0.25f);

        // On the second leg, MoveTowards steps by speedUp, which starts at 1 and grows by 0.1 per
        // second of frame time. About 0.01 s passes between steps, so a 15-unit leg takes roughly
        // 15 steps.
        float speedUp = 1;

        while (projectileController.gameObject.transform.position != spellDestination)
        {
            print(projectileController.gameObject.transform.position);
            print(spellDestination);

            speedUp += 0.1f * Time.deltaTime;

            projectileController.gameObject.transform.position = Vector3.MoveTowards(projectileController.gameObject.transform.position, spellDestination, speedUp);

            // When the x distance falls under 0.1, the position snaps to the destination so the
            // equality test in the loop condition can succeed.
            if (Mathf.Abs(projectileController.gameObject.transform.position.x - spellDestination.x) < 0.1f)
            {
                projectileController.gameObject.transform.position = spellDestination;
            }

            yield return new WaitForSeconds(0.01f);
        }

        // Defenders whose feat body type is "Void" take the Holy attempt with a calculation factor
        // of 2 instead of 1.
        float newCalcFactor = 1f;

        if (combatCalculator.defenders[0].GetComponent<EntityStats>().entityController.combatController.featController.m_BodyType.ToString() == "Void")
        {
            newCalcFactor = 2;
        }

        combatCalculator.AttemptMagic(spellList, false, "Holy", true, newCalcFactor, false, false, 0, 1, true);

        // EndSpellCasting is started with a 1 s argument while this coroutine waits 2 s. After
        // that it destroys the projectile, disables all entity buffers and clears
        // waitingForResponse.
        StartCoroutine(EndSpellCasting(1f));

        yield return new WaitForSeconds(2f);

        Destroy(projectileController.gameObject);

        DisableAllEntityBuffers();

        combatCycler.waitingForResponse = false;
    }

    /// <summary>
    /// Setup step for FireBall: like MinisterOfWrath, but it passes different ShowAttackOptions
    /// flags and raises selectTilePosition, so a map location rather than only an entity is picked.
    /// It also sets the on-screen action prompt.
    /// </summary>
    private void FireBall()
    {
        print("PREPARING TO MISSILE!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "FireBall");
        combatCycler.tempMinRange = mySpells[spellNum].minRange;
        combatCycler.tempMaxRange = mySpells[spellNum].maxRange;
        combatCycler.castingSpell = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true);
        combatCycler.waitingForResponse = true;

        combatCycler.selectTilePosition = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        combatCycler.abilityActionText = "Select a Location";

    }

    /// <summary>
    /// executingAbilityOrSpell is raised before validation and lowered again on the rejection path
    /// below.
    /// </summary>
    private void FireBall_Phase2()
    {
        executingAbilityOrSpell = true;

        Vector3 mouseWorldPosition = combatCycler.releasedPos;

        bool hideAnim = false;

        // Automated casters with a current target aim at that target's position instead of the
        // released mouse position.
        if (IsAutomated(combatCycler.currentEntityController) && combatCycler.currentTarget != null)
        {
            if (combatCycler.currentTarget != null)
            {
                mouseWorldPosition = combatCycler.currentTarget.transform.position;
            }
            else
            {
                hideAnim = true;
            }
     
        }

        print(mouseWorldPosition);

        // The range test uses 2D distance against maxRange plus the caster's modSpellRange. With
        // maxRange 4 and modSpellRange 1, a point 5 units away passes and one 5.1 away is
        // rejected. On rejection, defenders are cleared, activeAbilityName is restored to
        // "FireBall", the targeting options are shown again and RebootActions runs, without
        // starting Phase3.
        if (Vector2.Distance(combatCycler.currentEntity.transform.position, mouseWorldPosition) > combatCycler.maxRange + combatCycler.currentEntityStats.modSpellRange || hideAnim)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "FireBall";
            ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true);
            executingAbilityOrSpell = false;
            RebootActions();
            return;

        }

        StartCoroutine(FireBall_Phase3(mouseWorldPosition));
    }

    private IEnumerator FireBall_Phase3(Vector3 mousePosXY)
    {
        // Setting z to -1 places the spawned fireball at depth -1. The 2D linecast ignores z.
        mousePosXY[2] = -1;
        // Line of sight is tested from the caster to the chosen point against minorBlockMask; any
        // collider hit aborts the cast.
        RaycastHit2D hitItem = Physics2D.Linecast(combatCycler.currentEntity.transform.position, mousePosXY, minorBlockMask);

        if (hitItem.collider != null)
        {
            print("Hit: " + hitItem.collider.name);

            // Only non-summoned heroes get the visual feedback of angle lines and an X at the
            // blocking point. Every caster gets the reset that follows.
            if (combatCycler.heroesList.Contains(combatCycler.currentEntity) && !combatCycler.currentEntityController.summoned)
            {
                GF.DrawAngleLines(combatCycler.currentEntity.transform.position, mousePosXY);
                GF.XMarkTarget(hitItem.point);
            }
         
            // On a blocked line, the same reset as an out-of-range pick is applied, and the
            // coroutine ends before MP is spent.
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "FireBall";
            ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true);
            executingAbilityOrSpell = false;
            RebootActions();
            yield break;
        }
        else
        {
            Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
            executingAbilityOrSpell = true;
            combatCycler.waitingForResponse = false;
            combatCalculator.attackers.Clear();
            combatCalculator.attackers.Add(combatCycler.currentEntity);

            CheckFlip(combatCycler.currentEntity.transform.position.x, mousePosXY[0]);
            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();

            List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
            int spellNum = Parser.GetSpellNum(mySpells, "FireBall");

            //Cast Things
            combatCycler.currentEntityController.InitiateMagicAnimation();
            combatCycler.castingSpell = true;
            prefab = Resources.Load("Prefabs/Spells/fire_ball_1-1") as GameObject;

            CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "FireBall");

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.fireHitSound[1], 1 * Tracker.ST.settingsController.masterSoundVolume);

            // The fireball spawns at the target point itself, with startPosition recorded as the
            // caster's position.
            GameObject spawnedPrefab = Instantiate(prefab, mousePosXY, Quaternion.identity);
            ProjectileController projectileController = spawnedPrefab.GetComponent<ProjectileController>();
            projectileController.startPosition = combatCycler.currentEntity.transform.position;
            // Scale is spellSpriteSize over 32, so a spellSpriteSize of 64 doubles the sprite in x
            // and y.
            projectileController.transform.localScale = new Vector3(projectileController.spellSpriteSize / 32, projectileController.spellSpriteSize / 32, 1);

            // If an entity stands at the point, it becomes the projectile's target and destination
            // is left as the prefab set it. Otherwise destination is the chosen point.
            CombatController myTarget = GetEntityAtLocation(mousePosXY);

            if (myTarget)
            {
                projectileController.myTarget = myTarget.gameObject;
            }

            if (projectileController.myTarget == null)
            {
                projectileController.destination = mousePosXY;
            }

            projectileController.combatAbilities = this;
            projectileController.thisSpell = mySpells[spellNum];
            // lastProjectile is stored here because FireBall_Phase4 reads its destination and
            // explosionOffset to find the blast centre.
            lastProjectile = projectileController;

            // Atan2 gives the direction from caster to point in degrees, and the prefab is rotated
            // about z to face it. A point straight above the caster gives 90°.
            float angle = Mathf.Atan2(mousePosXY[1] - combatCycler.currentEntity.transform.position.y, mousePosXY[0] - combatCycler.currentEntity.transform.position.x) * Mathf.Rad2Deg;
            spawnedPrefab.transform.Rotate(0, 0, angle);
        }
    }

    /// <summary>
    /// Damage step for FireBall: it adds the caster's magic-type modifier to addDamageMod as
    /// MinisterOfWrath does, then resolves a direct hit and a splash around the explosion point.
    /// Both come from lastProjectile, so FireBall_Phase3 must have run first.
    /// </summary>
    private void FireBall_Phase4()
    {
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "FireBall");
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        print("FIREBALLIN!!!");

        List<SpellBase> spellList = new List<SpellBase>();
        spellList.Add(mySpells[spellNum]);

        // The blast centre is lastProjectile.destination minus explosionOffset, and any entity
        // found there is the direct target.
        CombatController myCombatController = GetEntityAtLocation(lastProjectile.destination - lastProjectile.explosionOffset);

        bool lastHit = true;

        // The centre entity is added to whatever defenders already holds. lastHit becomes false,
        // so the closing flag goes only to the direct call when one happens.
        if (myCombatController != null)
        {
            print("Hit a center monster");
            combatCalculator.defenders.Add(myCombatController.gameObject);
            lastHit = false;
        }

        CameraShake.Shake(0.25f, 0.45f);

        if (myCombatController != null)
        {
            // The direct hit uses a calculation factor of 1, twice the 0.5 used for the splash
            // below.
            combatCalculator.AttemptMagic(spellList, false, "Fire", true, 1, false, false, 0, 0, true);
        }
        
        Vector3 explosionPoint = lastProjectile.destination - lastProjectile.explosionOffset;

        // Defenders are emptied before the splash so the centre entity is not carried into the
        // next call. ignoreFXLayer is true only while GetNearbyEntities runs around
        // explosionPoint.
        combatCalculator.defenders.Clear();

        ignoreFXLayer = true;

        GetNearbyEntities(combatCycler.currentEntityController, true, explosionPoint, 8, false, true, true, true, combatCycler.surroundingTiles);

        ignoreFXLayer = false;

        print(explosionPoint);

        // The splash attempt always runs, with factor 0.5. Its last argument is true only when no
        // centre entity was hit.
        combatCalculator.AttemptMagic(spellList, false, "Fire", true, 0.5f, false, false, 0, 1, lastHit);

        StartCoroutine(EndSpellCasting(1.5f));

        print("I've been Fireballed!");
    }

    /// <summary>
    /// Setup step for WaveOfFire: the same steps as the FireBall setup, without the action prompt.
    /// </summary>
    private void WaveOfFire()
    {
        print("PREPARING TO MISSILE!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "WaveOfFire");
        combatCycler.tempMinRange = mySpells[spellNum].minRange;
        combatCycler.tempMaxRange = mySpells[spellNum].maxRange;
        combatCycler.castingSpell = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true);
        combatCycler.waitingForResponse = true;

        combatCycler.selectTilePosition = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    private void WaveOfFire_Phase2()
    {
        // Automated casters always aim at currentTarget here, with no null check, so that target
        // must be set.
        Vector3 mouseWorldPosition = combatCycler.releasedPos;

        if (IsAutomated(combatCycler.currentEntityController))
        {
            mouseWorldPosition = combatCycler.currentTarget.transform.position;
        }

        print(mouseWorldPosition);

        // An out-of-range pick clears defenders and shows the targeting options again. Unlike
        // FireBall, it does not lower executingAbilityOrSpell or call RebootActions.
        if (Vector2.Distance(combatCycler.currentEntity.transform.position, mouseWorldPosition) > combatCycler.maxRange + combatCycler.currentEntityStats.modSpellRange)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "WaveOfFire";
            ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true);
            return;
        }

        StartCoroutine(WaveOfFire_Phase3(mouseWorldPosition));
    }

    private IEnumerator WaveOfFire_Phase3(Vector3 mousePosXY)
    {
        mousePosXY[2] = -1;
        RaycastHit2D hitItem = Physics2D.Linecast(combatCycler.currentEntity.transform.position, mousePosXY, minorBlockMask); 

        // A blocked line only clears defenders and restores activeAbilityName before stopping. No
        // options are redrawn here.
        if (hitItem.collider != null)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "WaveOfFire";
            yield break;
        }
        else
        {
            Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
            executingAbilityOrSpell = true;
            combatCycler.waitingForResponse = false;
            combatCalculator.attackers.Clear();
            combatCalculator.attackers.Add(combatCycler.currentEntity);

            CheckFlip(combatCycler.currentEntity.transform.position.x, mousePosXY[0]);
            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();

            // All five sweep lines below cast against the "Obstructions" layer, and a hit counts
            // only when its collider's parent is in allEntitiesList.
            int layerMask = LayerMask.GetMask("Obstructions");
            // Entity buffers are reset, then enabled with the (true, true, false) flags before the
            // sweep, so the linecasts see them in that state.
            DisableAllEntityBuffers();
            EnableEntityBuffers(true, true, false);

            float angle = Mathf.Atan2(mousePosXY.y - combatCycler.currentEntity.transform.position.y, mousePosXY.x - combatCycler.currentEntity.transform.position.x) * Mathf.Rad2Deg;
            float mousePosDist = Vector2.Distance(combatCycler.currentEntity.transform.position, mousePosXY);

            //Middle two
            RaycastHit2D[] leftHit1 = Physics2D.LinecastAll(combatCycler.currentEntity.transform.position, (Vector2)combatCycler.currentEntity.transform.position + (new Vector2(mousePosXY.x, mousePosXY.y) - new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y)) * 10, layerMask);
            // The wave's end point is the caster plus 15 times the caster-to-mouse vector, clamped
            // to length 15 from the world origin. A caster at (0, 0) and a mouse at (2, 0) give
            // (30, 0), clamped to (15, 0).
            Vector3 spellDestination = Vector3.ClampMagnitude((new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y) + (new Vector2(mousePosXY.x, mousePosXY.y) - new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y)) * 15), 15);
            Debug.DrawLine(new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y), new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y) + (new Vector2(mousePosXY.x, mousePosXY.y) - new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y)) * 10, Color.red, 10, true);

            //Center Left
            GameObject objGo1 = new GameObject();
            GameObject objGo2 = new GameObject();
            objGo1.transform.position = combatCycler.currentEntity.transform.position;
            objGo2.transform.position = mousePosXY;
            objGo1.transform.Rotate(0, 0, angle);
            objGo2.transform.Rotate(0, 0, angle);
            objGo1.transform.Translate(Vector3.up, Space.World);
            objGo2.transform.Translate(Vector3.up, Space.World);
            Instantiate(objGo1, objGo1.transform.position, Quaternion.identity);
            RaycastHit2D[] leftHit2 = Physics2D.LinecastAll(objGo1.transform.position, (Vector2)objGo1.transform.position + (new Vector2(objGo2.transform.position.x, objGo2.transform.position.y) - new Vector2(objGo1.transform.position.x, objGo1.transform.position.y)) * 10, layerMask);
            Debug.DrawLine(new Vector2(objGo1.transform.position.x, objGo1.transform.position.y), new Vector2(objGo1.transform.position.x, objGo1.transform.position.y) + (new Vector2(objGo2.transform.position.x, objGo2.transform.position.y) - new Vector2(objGo1.transform.position.x, objGo1.transform.position.y)) * 10, Color.red, 10, true);

            //Bottom Left
            objGo1.transform.Translate(Vector3.down * 2, Space.World);
            objGo2.transform.Translate(Vector3.down * 2, Space.World);
            Instantiate(objGo1, objGo1.transform.position, Quaternion.identity);
            RaycastHit2D[] leftHit3 = Physics2D.LinecastAll(objGo1.transform.position, (Vector2)objGo1.transform.position + (new Vector2(objGo2.transform.position.x, objGo2.transform.position.y) - new Vector2(objGo1.transform.position.x, objGo1.transform.position.y)) * 10, layerMask);
            Debug.DrawLine(new Vector2(objGo1.transform.position.x, objGo1.transform.position.y), new Vector2(objGo1.transform.position.x, objGo1.transform.position.y) + (new Vector2(objGo2.transform.position.x, objGo2.transform.position.y) - new Vector2(objGo1.transform.position.x, objGo1.transform.position.y)) * 10, Color.red, 10, true);

            //Center Right
            objGo1.transform.Translate(Vector3.up * 1.5f, Space.World);
            objGo2.transform.Translate(Vector3.up * 1.5f, Space.World);
            Instantiate(objGo1, objGo1.transform.position, Quaternion.identity);
            RaycastHit2D[] rightHit1 = Physics2D.LinecastAll(objGo1.transform.position, (Vector2)objGo1.transform.position + (new Vector2(objGo2.transform.position.x, objGo2.transform.position.y) - new Vector2(objGo1.transform.position.x, objGo1.transform.position.y)) * 10, layerMask);
            Debug.DrawLine(new Vector2(objGo1.transform.position.x, objGo1.transform.position.y), new Vector2(objGo1.transform.position.x, objGo1.transform.position.y) + (new Vector2(objGo2.transform.position.x, objGo2.transform.position.y) - new Vector2(objGo1.transform.position.x, objGo1.transform.position.y)) * 10, Color.red, 10, true);

            //Bottom Right
            objGo1.transform.Translate(Vector3.down, Space.World);
            objGo2.transform.Translate(Vector3.down, Space.World);
            Instantiate(objGo1, objGo1.transform.position, Quaternion.identity);
            RaycastHit2D[] rightHit2 = Physics2D.LinecastAll(objGo1.transform.position, (Vector2)objGo1.transform.position + (new Vector2(objGo2.transform.position.x, objGo2.transform.position.y) - new Vector2(objGo1.transform.position.x, objGo1.transform.position.y)) * 10, layerMask);
            Debug.DrawLine(new Vector2(objGo1.transform.position.x, objGo1.transform.position.y), new Vector2(objGo1.transform.position.x, objGo1.transform.position.y) + (new Vector2(objGo2.transform.position.x, objGo2.transform.position.y) - new Vector2(objGo1.transform.position.x, objGo1.transform.position.y)) * 10, Color.red, 10, true);

            // The entities hit by the five lines are merged. The four offset lines skip entities
            // already gathered, while the centre line adds each qualifying hit without that check.
            List<GameObject> uncalculatedDefenders = new List<GameObject>();
            distancesToTargets.Clear();
            combatCalculator.defenders.Clear();

            if (leftHit1.Length != 0)
            {
                for (int i = 0; i < leftHit1.Length; i++)
                {
                    if (leftHit1[i].collider.gameObject.transform.parent != null && combatCycler.allEntitiesList.Contains(leftHit1[i].collider.gameObject.transform.parent.gameObject))
                    {
                        uncalculatedDefenders.Add(leftHit1[i].collider.gameObject.transform.parent.gameObject);
                    }
                }
            }

            if (leftHit2.Length != 0)
            {
                for (int i = 0; i < leftHit2.Length; i++)
                {
                    if (leftHit2[i].collider.gameObject.transform.parent != null && combatCycler.allEntitiesList.Contains(leftHit2[i].collider.gameObject.transform.parent.gameObject))
                    {
                        if (!uncalculatedDefenders.Contains(leftHit2[i].collider.gameObject.transform.parent.gameObject))
                        {
                            uncalculatedDefenders.Add(leftHit2[i].collider.gameObject.transform.parent.gameObject);
                        }
                    }
                }
            }

            if (leftHit3.Length != 0)
            {
                for (int i = 0; i < leftHit3.Length; i++)
                {
                    if (leftHit3[i].collider.gameObject.transform.parent != null && combatCycler.allEntitiesList.Contains(leftHit3[i].collider.gameObject.transform.parent.gameObject))
                    {
                        if (!uncalculatedDefenders.Contains(leftHit3[i].collider.gameObject.transform.parent.gameObject))
                        {
                            uncalculatedDefenders.Add(leftHit3[i].collider.gameObject.transform.parent.gameObject);
                        }
                    }
                }
            }

            if (rightHit1.Length != 0)
            {
                for (int i = 0; i < rightHit1.Length; i++)
                {
                    if (rightHit1[i].collider.gameObject.transform.parent != null && combatCycler.allEntitiesList.Contains(rightHit1[i].collider.gameObject.transform.parent.gameObject))
                    {
                        if (!uncalculatedDefenders.Contains(rightHit1[i].collider.gameObject.transform.parent.gameObject))
                        {
                            uncalculatedDefenders.Add(rightHit1[i].collider.gameObject.transform.parent.gameObject);
                        }
                    }
                }
            }

            if (rightHit2.Length != 0)
            {
                for (int i = 0; i < rightHit2.Length; i++)
                {
                    if (rightHit2[i].collider.gameObject.transform.parent != null && combatCycler.allEntitiesList.Contains(rightHit2[i].collider.gameObject.transform.parent.gameObject))
                    {
                        if (!uncalculatedDefenders.Contains(rightHit2[i].collider.gameObject.transform.parent.gameObject))
                        {
                            uncalculatedDefenders.Add(rightHit2[i].collider.gameObject.transform.parent.gameObject);
                        }
                    }
                }
            }

            // The gathered entities are ordered by distance from the caster. The damage loop hits
            // them in that order.
            List<GameObject> sortedList = GF.SortObjectsByDistance(uncalculatedDefenders, combatCycler.currentEntity.transform.position);

            for (int i = 0; i < sortedList.Count; i++)
            {
                print(sortedList[i].name);
            }

            List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
            int spellNum = Parser.GetSpellNum(mySpells, "WaveOfFire");
            List<SpellBase> spellList = new List<SpellBase>();
            spellList.Add(mySpells[spellNum]);

            //Cast Things
            combatCycler.currentEntityController.InitiateMagicAnimation();
            combatCycler.castingSpell = true;
            prefab = Resources.Load("Prefabs/Spells/wave_of_fire_1-1") as GameObject;

            CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "WaveOfFire");

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[41], 1 * Tracker.ST.settingsController.masterSoundVolume);

            // A 0.25 s pause after the sound and MP cost comes before the wave prefab spawns at
            // the caster.
            yield return new WaitForSeconds(0.25f);

            GameObject spawnedPrefab = Instantiate(prefab, combatCycler.currentEntity.transform.position, Quaternion.identity);
            ProjectileController projectileController = spawnedPrefab.GetComponent<ProjectileController>();
            projectileController.startPosition = combatCycler.currentEntity.transform.position;
            projectileController.transform.localScale = new Vector3(projectileController.spellSpriteSize / 32, projectileController.spellSpriteSize / 32, 1);
            // The wave has no target object and travels toward spellDestination, facing along the
            // cast angle.
            projectileController.myTarget = null;
            projectileController.destination = spellDestination;
            projectileController.combatAbilities = this;
            projectileController.thisSpell = mySpells[spellNum];
            lastProjectile = projectileController;
            spawnedPrefab.transform.Rotate(0, 0, angle);

            // When distancesToTargets is empty, casting ends after 1 s and no damage is attempted.
            if (distancesToTargets.Count == 0)
            {
                StartCoroutine(EndSpellCasting(1));
            }
            else
            {
                // Timing assumes the wave covers 7 units per second. Casting ends after the last
                // distance / 7 + 1 seconds, so a last distance of 14 gives 3 s. The first wait is
                // the distance to the nearest sorted entity divided by 7.
                StartCoroutine(EndSpellCasting(distancesToTargets[distancesToTargets.Count - 1] / 7 + 1));
                yield return new WaitForSeconds(Vector2.Distance(combatCycler.currentEC.transform.position, sortedList[0].transform.position) / 7);

                // sortedList is indexed by the same i as distancesToTargets, so it must hold at
                // least as many entries.
                for (int i = 0; i < distancesToTargets.Count; i++)
                {
                    combatCalculator.defenders.Clear();
                    combatCalculator.defenders.Add(sortedList[i]);

                    bool lastHit = false;
                    if (i == distancesToTargets.Count - 1)
                    {
                        lastHit = true;
                    }

                    // Before each hit, the loop waits for the gap to the next distance divided by
                    // 7. The clamp makes the last gap zero. With distances [3.5, 7], the first
                    // entity is hit after 0.5 s and the second right after it, flagged as the last
                    // hit.
                    yield return new WaitForSeconds((distancesToTargets[Mathf.Clamp(i + 1, 0, distancesToTargets.Count - 1)] - distancesToTargets[i]) / 7);
                    if (!combatCycler.enemiesList.Contains(combatCycler.currentEntity)) //Check if an enemy isn't doing the calculation to save calculating distances over and over
                    {
                        // For casters not in the enemies list, addDamageMod is replaced rather
                        // than added to, with twice the rounded distance. A distance of 3.6 rounds
                        // to 4 and gives 8.
                        addDamageMod = Mathf.RoundToInt(Mathf.RoundToInt(distancesToTargets[i]) * 2); //Add damage mod w/distances(double)
                    }
                    print("*** Add Damage Mod: " + combatCalculator.addDamageMod);
                    combatCalculator.AttemptMagic(spellList, false, "Fire", true, 1, false, false, 0, 0, lastHit);
                }
            }
        }
    }
}
