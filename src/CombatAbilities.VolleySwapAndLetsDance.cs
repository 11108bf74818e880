/*
 * Runs several combat abilities as staged routines on a shared combat state: a triple shot that
 * adds up to two nearby enemies to its target list, an arrow volley aimed at a chosen point, a
 * position swap with a defense change, a jump to the far side of a target, and the setup and
 * rooting checks for a press. Setup methods clear highlights, set waiting flags on combatCycler
 * and show targeting options. Phase2 methods run once a target or point is picked. Phase3
 * coroutines animate, resolve hits, charge MP and restore turn state. The phases communicate
 * through combatCycler and through combatCalculator's attackers and defenders lists, so each phase
 * relies on the list contents the previous one left. Movement is done by coroutines that step
 * transforms until they equal an exact destination.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Expects defenders[0] to hold the chosen primary target and returns at once if
    /// TestTargetValidity reports true. It then appends up to two more living enemies close to that
    /// target, resolves one hit for the whole defender list and draws a shot effect from the caster
    /// to each defender.
    /// </summary>
    IEnumerator TripleShot_Phase3()
    {
        if (TestTargetValidity("TripleShot")) { yield break; }
        executingAbilityOrSpell = true;
        List<AbilityBase> standardAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(standardAbilities, "TripleShot");
        GameObject targetB = combatCalculator.defenders[0];

        //VARIABLE
        multDamageMod += DmgModCalc(standardAbilities, abilityNum);
        // distance1 is set again to 99 before each search below, so 99 is the real starting
        // "nearest so far" bound.
        float distance1 = 9999f;
        // 99 marks "no extra target found" and is tested before either index is used.
        int cTarget = 99;
        int dTarget = 99;
        List<float> distances = new List<float>();
        List<float> distances2 = new List<float>();


        // Builds two lists that line up with allEnemiesList by index: the distance from the caster
        // and the distance from the primary target. Dead enemies and the primary target are
        // measured too, so the indexes stay aligned; they are filtered out in the selection loops.
        for (int i = 0; i < combatCycler.allEnemiesList.Count; i++)
        {

            print("checking: " + combatCycler.allEnemiesList[i].name);
            float distanceBC = Vector2.Distance(combatCycler.currentEntity.transform.position, combatCycler.allEnemiesList[i].transform.position);
            float distanceTargetB = Vector2.Distance(combatCalculator.defenders[0].transform.position, combatCycler.allEnemiesList[i].transform.position);
            distances.Add(distanceBC);
            distances2.Add(distanceTargetB);
        }
        distance1 = 99f;
        for (int i = 0; i < distances.Count; i++)
        {
            if (combatCycler.allEnemiesList[i].GetComponent<CombatController>().isDead) { continue; }
            if (combatCycler.allEnemiesList[i] == combatCalculator.defenders[0]) { continue; }
            // A candidate must lie between the caster's minRange and maxRange and no more than
            // 2.89 units from the primary target. Because the test is <=, a later enemy at an
            // equal distance replaces an earlier one.
            if (distances[i] <= distance1 && distances[i] <= combatCycler.maxRange && distances[i] >= combatCycler.minRange && distances2[i] <= 2.89f)
            {
                distance1 = distances[i];
                cTarget = i;
            }
        }
        distance1 = 99f;
        // The second pass uses the same rules but skips cTarget, so it finds the next nearest
        // enemy. For example, if eligible enemies are 2, 4 and 5 units from the caster, cTarget
        // gets the one at 2 and dTarget the one at 4.
        for (int i = 0; i < distances.Count; i++)
        {
            if (i == cTarget) { continue; }
            if (combatCycler.allEnemiesList[i].GetComponent<CombatController>().isDead) { continue; }
            if (combatCycler.allEnemiesList[i] == combatCalculator.defenders[0]) { continue; }
            if (distances[i] <= distance1 && distances[i] <= combatCycler.maxRange && distances[i] >= combatCycler.minRange && distances2[i] <= 2.89f)
            {
                distance1 = distances[i];
                dTarget = i;
            }
        }
        // Extra targets are appended after the primary, which stays at index 0 for the facing
        // check and the list order below.
        if (cTarget != 99)
        {
            combatCalculator.defenders.Add(combatCycler.allEnemiesList[cTarget]);
        }
        if (dTarget != 99)
        {
            combatCalculator.defenders.Add(combatCycler.allEnemiesList[dTarget]);
        }
        CalculateMPLoss(combatCycler.currentEntityStats, standardAbilities, null, "TripleShot");
        EntityStats newEntityStats = targetB.GetComponent<EntityStats>();
        ItemBase weapon = combatCycler.currentEntityController.weaponIB;



        // The attacker list is reduced to the caster alone, and AttemptToHit runs once after the
        // defenders list holds every target.
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        combatCalculator.AttemptToHit(standardAbilities[abilityNum], true, true, 0f);

        combatCycler.currentEntityController.CheckFlipWWeapon(combatCycler.currentEntityController, combatCalculator.defenders[0]);
        combatCycler.currentEntityController.InitiateAttackAnimation();
        prefab = Resources.Load("Prefabs/Spells/puncture_effect_1-1") as GameObject;
        // The 0.85 second pause lets the attack animation play before the effects appear.
        yield return new WaitForSeconds(0.85f);








        // Each defender gets its own effect, placed at the caster and rotated toward the defender
        // with atan2. Its x scale is set to the caster-to-defender distance. Example: a defender 3
        // units right and 4 up gives a rotation of about 53.13 degrees and an x scale of 5.
        for (int i = 0; i < combatCalculator.defenders.Count; i++)
        {
            GameObject clone = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            clone.transform.position = combatCycler.currentEntity.transform.position;
            // Draws the effect 20 sorting layers above the caster's sprite so it shows in front of
            // the caster.
            clone.GetComponent<SpriteRenderer>().sortingOrder = combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 20;


            clone.name = prefab.gameObject.name;
            float distance = Vector2.Distance(new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y), new Vector2(combatCalculator.defenders[i].transform.position.x, combatCalculator.defenders[i].transform.position.y));
            float rotation = Mathf.Atan2(
                (combatCalculator.defenders[i].transform.position.y - clone.transform.position.y),
                (combatCalculator.defenders[i].transform.position.x - clone.transform.position.x)) * Mathf.Rad2Deg;
            clone.transform.Rotate(0f, 0f, rotation);
            clone.transform.localScale = new Vector3(distance, 0.5f, 1f);


            clone.SetActive(true);

            // A random arrow sound plays for each defender at 0.75 of the master volume, so three
            // targets give three overlapping sounds.
            int newSound = Random.Range(0, Tracker.ST.soundController.arrowSounds.Count);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.arrowSounds[newSound], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
        }




        print("TripleShot!");

    }
    /// <summary>
    /// Prepares Volley for picking a location. It sets castingSpell, shows the attack options in
    /// tile-selection mode and hides both range rings. When the caster is an enemy or was summoned
    /// by a hero, it calls SubForMouseButtonDown on the current target's controller.
    /// </summary>
    void Volley()
    {
        print("PREPARING TO Volley!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        int abilityNum = Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "Volley");

        combatCycler.castingSpell = true;

        ShowAttackOptions(new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y), combatCycler.currentEntityController, false, false, true);
        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;
        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity)|| combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
        combatCycler.abilityActionText = "Select a Location";
    }


    /// <summary>
    /// Uses combatCycler.releasedPos as the aim point. Automated controllers aim at the position of
    /// their current target instead. It then starts the arrow coroutine and hides the cancel
    /// button.
    /// </summary>
    void Volley_Phase2()
    {
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        Vector3 mousePosXY = combatCycler.releasedPos;
        //autoAI time.
        if (IsAutomated(combatCycler.currentEntityController))
        {
            mousePosXY = combatCycler.currentTarget.transform.position;

        }
        print(mousePosXY);
        StartCoroutine(Volley_Phase3(mousePosXY));
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears the defenders list and fills it with the entities around the aim point. It then fires
    /// the arrows over about one second, resolves a single hit, waits until every arrow object is
    /// gone, and ends the cast.
    /// </summary>
    IEnumerator Volley_Phase3(Vector3 mousePosXY)
    {
        combatCalculator.defenders.Clear();
        combatCycler.turnInProgress = true;
        // Collects the entities around the point using surroundingTilesTwoLayers. The entity found
        // exactly at the point, if any, is added after them.
        List<GameObject> myTargets = GetNearbyEntities(combatCycler.currentEntityController, true, mousePosXY, 32, true, true, true, false, combatCycler.surroundingTilesTwoLayers);
        CombatController possibleTarget = GetEntityAtLocation(mousePosXY);
        if (possibleTarget != null)
        {
            myTargets.Add(possibleTarget.gameObject);
        }
        // Every collected entity becomes a defender, in the order gathered. The list was cleared
        // above, so no earlier targets remain.
        for (int i = 0; i < myTargets.Count; i++)
        {
            print("Target " + i + ": " + myTargets[i].name);
            EntityStats targetStats = myTargets[i].GetComponent<EntityStats>();
            combatCalculator.defenders.Add(myTargets[i]);
        }

        //CONSTANTS
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Volley");

     

        //VARIABLE
        multDamageMod += DmgModCalc(abilityBase, abilityNum);
        print("Volley Mult Damage Mod: " + multDamageMod.ToString());


        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        CheckFlip(combatCycler.currentEntity.transform.position.x, mousePosXY.x);

        // doNotEndFromAttack stays true for the whole volley and is cleared only at the end of
        // this coroutine.
        doNotEndFromAttack = true;
        combatCycler.currentEntityController.InitiateAttackAnimation();
        yield return new WaitForSeconds(0.35f);

        combatCycler.castingSpell = true;

        // The arrow count is 5 plus a level-scaled bonus. The skill level is clamped to the range
        // 1 to cappedLevel, and the bonus uses 20 and nine tenths of totalSPI. The loop below runs
        // while i < count + 1. A count of 5 fires 6 arrows, each 0.2 seconds apart. A count of 7.3
        // fires 9 arrows (i = 0 to 8).
        float numberOfArrows = 5f + GF.LevelScaleMultiplier(Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1f, abilityBase[abilityNum].cappedLevel), 20f, 9f * (combatCycler.currentEntityStats.totalSPI / 10f));
        print("Generating " + (numberOfArrows + 1f).ToString() + " Arrows");
        prefab = Resources.Load("Prefabs/Spells/volley_1-1") as GameObject;
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Volley");

        // One cast sound plays before the loop, and each arrow then adds a quiet random arrow
        // sound at 0.1 of the master volume.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[38], 1f * Tracker.ST.settingsController.masterSoundVolume);

        ProjectileController tempPC = null;
        List<ProjectileController> allArrows = new List<ProjectileController>();
        for (int i = 0; i < numberOfArrows + 1f; i++)
        {
            int newSound = Random.Range(0, Tracker.ST.soundController.arrowSounds.Count);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.arrowSounds[newSound], 0.1f * Tracker.ST.settingsController.masterSoundVolume);

            // Each arrow lands at a random point up to 2 units from the aim point on each axis,
            // with z fixed at -1. It is spawned 7 units up and to the left of that point, while
            // its startPosition is set 10 units up and to the left.
            Vector3 myOffset = new Vector3(mousePosXY[0] + Random.Range(-2f, 2f), mousePosXY[1] + Random.Range(-2f, 2f), -1f);
            GameObject clone2 = Instantiate(prefab, myOffset + new Vector3(-7f, 7f, 0f), Quaternion.identity);
            float rotationZ = Random.Range(0.5f, 1.5f);
            print("Made Arrow at: " + (myOffset + new Vector3(-10f, 10f, 0f)).ToString());
            ProjectileController pc2 = clone2.GetComponent<ProjectileController>();
            pc2.startPosition = myOffset + new Vector3(-10f, 10f, 0f);
            pc2.speed = 40f;
            pc2.destination = myOffset;
            pc2.combatAbilities = this;
            // Sorting order follows the landing height: a landing y of 1.5 gives 1.5*100+60 = 210.
            pc2.myRenderer.sortingOrder = Mathf.RoundToInt(myOffset[1] * 100f) + 60;
            tempPC = pc2;
            allArrows.Add(pc2);
            yield return new WaitForSeconds(1f / numberOfArrows);
        }


        // Only the last arrow gets invokeAbility. Damage is resolved once here through
        // AttemptToHit, not once per arrow.
        tempPC.invokeAbility = true;
        combatCalculator.AttemptToHit(abilityBase[abilityNum], false, false, 0f);

        yield return new WaitForSeconds(0.75f);


        // Refreshes the health slider of each target whose object still exists, because a
        // destroyed Unity object tests false.
        for (int i = 0; i < myTargets.Count; i++)
        {
            if (myTargets[i])
            {
                EntityStats stats = myTargets[i].GetComponent<EntityStats>();
                combatCycler.UpdateMonsterSlider(stats);
            }
        }

        // The coroutine moves on only after every arrow object has been destroyed. A destroyed
        // object compares equal to null, and removal runs from the back so RemoveAt does not skip
        // entries.
        while(allArrows.Count > 0)
        {
            print("ARROW COUNT: " + allArrows.Count);
            for(int i = allArrows.Count - 1; i > -1; i--)
            {
                if(allArrows[i] == null)
                {
                    allArrows.RemoveAt(i);
                }
            }
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(0.4625f);

        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Volley", 0f, 1f, true);

        StartCoroutine(EndSpellCasting(0f,true));


        combatCycler.turnInProgress = false;
        print("Volleying!!!");

        combatCycler.abilityActionText = "Select a Location";
        doNotEndFromAttack = false;
        yield return null;
    }



    /// <summary>
    /// Moves an object from startPos to endPos along a sine arc. moveToOne grows by
    /// speed*deltaTime, Lerp clamps the horizontal progress at the end point, and the added height
    /// peaks at the midpoint. For example, with trajectoryHeight 2 at moveToOne 0.5, y is raised by
    /// 2. The wait is a tiny fraction of a frame, so the loop steps about once per frame.
    /// </summary>
    IEnumerator MoveObjectInArc(GameObject objectToMove, Vector3 startPos, Vector3 endPos, float trajectoryHeight, float speed)
    {
        float moveToOne = 0;
        while (objectToMove.transform.position != endPos)
        {

            moveToOne += speed * Time.deltaTime;
            Vector3 currentPos = Vector3.Lerp(startPos, endPos, moveToOne);
            currentPos.y += trajectoryHeight * Mathf.Sin(Mathf.Clamp01(moveToOne) * Mathf.PI);
            objectToMove.transform.position = currentPos;
            yield return new WaitForSeconds(0.01f * Time.deltaTime);
        }
    }


    /// <summary>
    /// Moves an entity to newPos with z forced to -1. With doJump it follows a cubic Bezier curve
    /// whose control points sit 1 unit above the start and the end. Without doJump it slides in a
    /// straight line at a speed that falls over time. It keeps the entity's controller pointed at
    /// newPos throughout and snaps the entity there after three seconds.
    /// </summary>
    IEnumerator Independant_Mover(GameObject entity, string abilityName, float waitTime, float flySpeed, bool doJump, bool initiateAttack, Vector3 newPos, bool playSoundOnLand = false, AudioClip soundToPlay = null, bool endTaunt = false)
    {

        // After three seconds of movement the entity is placed exactly at newPos, so the loop
        // always ends.
        float endTimer = 3f;
        newPos[2] = -1f;
        CombatController entityCC = entity.GetComponent<CombatController>();
        if (entityCC != null)
        {
            entityCC.trailRenderer.enabled = true;
        }
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<AbilityBase> abilityBase = new List<AbilityBase>();

        GameObject mover = entity;
        // moveProxy stays at the mover's starting position and serves as the fixed first point of
        // the Bezier curve while the mover itself moves.
        GameObject moveProxy = new GameObject();
        Vector3 curveBend1 = mover.transform.position;
        Vector3 curveBend2 = newPos;
        curveBend1[1] += 1f;
        curveBend2[1] += 1f;


        moveProxy.transform.position = mover.transform.position;





        yield return new WaitForSeconds(waitTime);
        if (entityCC != null)
        {
            entityCC.isMoving = true;
       

            // Iterates over a ToList copy of the defenders. For each defender it sets
            // attackPosition to that defender's position and generates an attack effect.
            foreach (var target in combatCalculator.defenders.ToList())
            {
                entityCC.attackPosition = target.transform.position;
                entityCC.GenerateAttackEffect();
            }
            entityCC.pos = newPos;
            entityCC.entityController.pos = newPos;
        }



        float tVar = 0;
        // The curve rate is 2 divided by the travel distance, clamped to the range 2 to 4, so a
        // jump takes about 0.25 to 0.5 seconds. Distances of 1 or more give 2, a distance of 0.5
        // gives 4, and a zero distance gives infinity, which is clamped to 4.
        float tRate = Mathf.Clamp(2f / Vector2.Distance(new Vector2(moveProxy.transform.position.x, moveProxy.transform.position.y), new Vector2(newPos.x, newPos.y)), 2f, 4f);



        print("following curve to " + newPos.ToString());
        print("curveBend1 " + curveBend1.ToString());
        print("curveBend2 " + curveBend2.ToString());
        while (mover.transform.position != newPos)
        {

            //if the thing has a combat controller, its ai will keep changing its position under it. 
            //the indexes that govern animations will become wildly turbulent, as the entity will constantly try to move towards its assigned gotopos. 
            //as soon as we tell it to explode, we need to force this game so that it will get one final shot to do its thing without trying to follow its ai positioning. 
            if (entityCC)
            {
                // Setting pos on every frame keeps the controller's own positioning from pulling
                // the entity away from its destination during the move.
                entityCC.pos = newPos;
                entityCC.entityController.pos = newPos;
            }
            endTimer -= Time.deltaTime;


            if (doJump == true)
            {


                tVar = Mathf.Min(tVar + 1f * tRate * Time.deltaTime, 1f);
                // tVar stops at 1, so CubeBezier3 ends on the end point. The endTimer snap
                // makes sure the loop still ends.
                mover.transform.position = GF.CubeBezier3(moveProxy.transform.position, curveBend1, curveBend2, newPos, tVar);
                print("current LOC:" + moveProxy.transform.position.ToString());


                // An object without a CombatController is also nudged toward newPos at 3 units per
                // second, on top of its curve position.
                if (entityCC == null)
                {
                    mover.transform.position = Vector3.MoveTowards(mover.transform.position, newPos, Time.deltaTime * 3f);
                }
            }
            else
            {
                mover.transform.position = Vector3.MoveTowards(mover.transform.position, newPos, Time.deltaTime * flySpeed);
                // In straight flight the speed drops by 20 units per second each second, staying
                // between 1 and 200. Starting at 30, it reaches 10 after one second.
                flySpeed = Mathf.Clamp(flySpeed - 20f * Time.deltaTime, 1f, 200f);



            }

            // The snap also rewrites the controller's pos, so the entity and its controller agree
            // at the end.
            if (endTimer <= 0f)
            {
                mover.transform.position = newPos;

                if (entityCC)
                {
                    entityCC.pos = newPos;
                    entityCC.entityController.pos = newPos;
                }
            }
            yield return null;
        }



        if (entityCC)
        {
            entityCC.isMoving = false;
        }







        if (playSoundOnLand && soundToPlay)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(soundToPlay, 1f * Tracker.ST.settingsController.masterSoundVolume);
        }


        // endTaunt reads entityCC without a null check, so it needs an entity that has a
        // CombatController.
        if (endTaunt)
        {
            entityCC.anim.SetBool("Taunt", false);
        }

        combatCycler.waitingForResponse = false;

    }







    /// <summary>
    /// Prepares Swap for a target click. It marks an action as in progress, enables the
    /// entity-click bypass and sets a temporary range of 0 to 1 before showing the attack options.
    /// </summary>
    void Swap()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.actionInProgress = true;
        combatCycler.waitingForResponse = true;
        combatCycler.bypassForEntityClick = true;
        combatCycler.tempMinRange = 0f;
        combatCycler.tempMaxRange = 1;

        ShowAttackOptions(new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y), combatCycler.currentEntityController, true, false, true);
        print("PREPARING TO Swap!");

    }


    /// <summary>
    /// If the picked target is rooted, the target is dropped and activeAbilityName is left as
    /// "Swap" without starting the swap.
    /// </summary>
    void Swap_Phase2()
    {
        if (combatCalculator.defenders[0].GetComponent<EntityStats>().rooted)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "Swap";
            return;
        }
        else
        {
            StartCoroutine(Swap_Phase3());
        }
    }
    /// <summary>
    /// Exchanges the caster's position with defenders[0] and then changes the target's defense. It
    /// stops if TestTargetValidity reports true or if the caster is rooted.
    /// </summary>
    IEnumerator Swap_Phase3()
    {
        if (TestTargetValidity("Swap")) { yield break; }

        if (combatCycler.currentEntityStats.rooted)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "Swap";
            yield break;
        }

        combatCycler.turnCycleHighlighter.SetActive(false);

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        combatCycler.waitingForResponse = false;


        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Swap", 0f, 1f, true);
        executingAbilityOrSpell = true;



        GameObject targetState = combatCalculator.defenders[0];
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);


        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Swap");
        abilityBase[abilityNum].usedThisTurn = true;
        // Both destinations are taken with z = -1 before anything moves. Each object moves until
        // it reaches the other's starting point exactly: the caster at 3 units per second and the
        // target at 5. Over 1 unit, the target arrives in about 0.2 seconds and the caster in
        // about 0.33.
        Vector3 targetsPosition = new Vector3(combatCalculator.defenders[0].transform.position.x, combatCalculator.defenders[0].transform.position.y, -1);
        Vector3 casterPosition = new Vector3(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y, -1);
        // The caster's controller pos is set to its destination before the movement starts.
        combatCycler.currentEntityController.pos = targetsPosition;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[3], 1f * Tracker.ST.settingsController.masterSoundVolume);
        while (combatCalculator.defenders[0].transform.position != casterPosition || combatCycler.currentEntity.transform.position != targetsPosition)
        {
            combatCycler.currentEntity.transform.position = Vector3.MoveTowards(combatCycler.currentEntity.transform.position, targetsPosition, Time.deltaTime * 3f);
            combatCalculator.defenders[0].transform.position = Vector3.MoveTowards(combatCalculator.defenders[0].transform.position, casterPosition, Time.deltaTime * 5f);
            yield return new WaitForSeconds(0.01f);
        }



        // The clamped level, from 1 to cappedLevel, is the size of the defense change applied
        // below.
        float lvl = Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1f, abilityBase[abilityNum].cappedLevel);


        // A hero target gets +lvl defense. Any other target gets -lvl, so at level 3 an ally gains
        // 3 and an enemy loses 3. Both calls pass the same -100 and 100 arguments.
        if (combatCycler.heroesList.Contains(combatCalculator.defenders[0]))
        {
            CalculateStatChanges(1,"SwapDefense", "buff_defense", "modDefense", combatCalculator.defenders[0], lvl, -100f, 100f, 0f, "buff_defense_1-1",false, true, true);
        }
        else
        {
            CalculateStatChanges(1, "SwapDefense", "debuff_defense", "modDefense", combatCalculator.defenders[0], -lvl, -100f, 100f, 0f, "debuff_defense_1-1", false, true, true);
        }
        combatCycler.moved = true;
         CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Swap");
        print("SWAPPING!");
        combatCycler.waitingForResponse = false;

        StartCoroutine(ResetButtonOnDelay(0.8f));
            // The quick slots are shown again only when the caster is not a summon.
            if (!combatCycler.currentEntityController.summoned)
            {
                combatCycler.quickSlots.SetActive(true);
            }
        combatCycler.CheckFleePosition();
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        combatCycler.turnCycleHighlighter.SetActive(true);
    }

    /// <summary>
    /// Prepares LetsDance with the same click setup as Swap: a temporary range of 0 to 1 and the
    /// entity-click bypass.
    /// </summary>
    void LetsDance()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.actionInProgress = true;
        combatCycler.waitingForResponse = true;
        combatCycler.bypassForEntityClick = true;
        combatCycler.tempMinRange = 0f;
        combatCycler.tempMaxRange = 1;

        ShowAttackOptions(new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y), combatCycler.currentEntityController, true, false, true);
        print("PREPARING TO LetsDance!");

    }
    /// <summary>
    /// If the picked target is rooted, the target is dropped and activeAbilityName is left as
    /// "LetsDance".
    /// </summary>
    void LetsDance_Phase2()
    {

        if (combatCalculator.defenders[0].GetComponent<EntityStats>().rooted)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "LetsDance";
            return;
        }
        else
        {
            StartCoroutine(LetsDance_Phase3());
        }
    }
    /// <summary>
    /// Jumps the caster to a free tile on the far side of defenders[0] and then restores the turn
    /// UI. It stops early if the target is invalid, if the caster is rooted, or if no tile is
    /// found.
    /// </summary>
    IEnumerator LetsDance_Phase3()
    {
        if (TestTargetValidity("LetsDance")) { yield break; }

        if (combatCycler.currentEntityStats.rooted)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "LetsDance";
            yield break;
        }


        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        combatCycler.waitingForResponse = false;


        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "LetsDance", 0f, 1f, true);

        executingAbilityOrSpell = true;

        GameObject targetState = combatCalculator.defenders[0];
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);


        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "LetsDance");
        abilityBase[abilityNum].usedThisTurn = true;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[3], 1f*Tracker.ST.settingsController.masterSoundVolume);
        EnableEntityBuffers(false, true, false);

        // Candidate tiles are the target's position plus each offset in surroundingTiles.
        List<Vector3> possibleSpace = new List<Vector3>();
        for (int i = 0; i < combatCycler.surroundingTiles.Count; i++)
        {
            possibleSpace.Add(combatCalculator.defenders[0].transform.position + combatCycler.surroundingTiles[i]);
        }
        int layerMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding", "TransparentFX");

        // An empty offset list shows a "No Room!" popup and resets the button, the mods and the
        // defenders before stopping.
        if (possibleSpace.Count == 0)
        {
            ResetButton();
            ResetMods();
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "LetsDance";
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("No Room!", combatCycler.currentEntity.transform, Vector3.zero, 1,1f, new Color(1f, 0f, 0.9f, 1f), Color.black, true));
            yield break;
        }

        // GetOppositeTile is given the obstruction, ceiling, gate, holding and TransparentFX
        // layers. An x value of -100 means no usable tile and leads to the same "No Room!" stop.
        combatCycler.chosenTile = combatCalculator.GetOppositeTile(combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position, possibleSpace, layerMask);
        if(combatCycler.chosenTile[0] == -100f)
        {
            ResetButton();
            ResetMods();
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "LetsDance";
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("No Room!", combatCycler.currentEntity.transform, Vector3.zero, 1, 1f, new Color(1f, 0f, 0.9f, 1f), Color.black, true));
            yield break;
        }
        combatCycler.currentEntityController.pos = combatCycler.chosenTile;
        bool flipped = false;
        // Independant_Mover carries the caster along its jump curve. This coroutine polls every
        // 0.01 seconds until the caster's position equals chosenTile exactly.
        StartCoroutine(Independant_Mover(combatCycler.currentEntity, "LetsDance", 0f, 3f, true, false, combatCycler.chosenTile, false, null, false));
        while (combatCycler.currentEntity.transform.position != combatCycler.chosenTile)
        {
            // When the caster is within 0.5 units of the tile, it is turned to face the target
            // once, so it lands facing the target.
            if(flipped == false && Vector2.Distance(combatCycler.currentEntity.transform.position, combatCycler.chosenTile) <= 0.5f)
            {
                flipped = true;
                combatCycler.currentEntityController.CheckFlipWWeapon(combatCycler.currentEntityController, combatCalculator.defenders[0]);
            }
            yield return new WaitForSeconds(0.01f);
        }
        combatCycler.moved = true;
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "LetsDance");
        print("LetsDance!");
        StartCoroutine(EndSpellCasting(0f,false));
        combatCycler.waitingForResponse = false;
        combatCycler.actionInProgress = false;
        DisableAllEntityBuffers(false);
        quickSlotButton.buttonIsPressed = false;
        combatCycler.CheckButtonAvailability();
        combatCycler.currentEntityController.positionIteration = 0;
        combatCycler.abilityInProgress = false;

        // The stat slider, button and turn highlighter are updated one frame later, after the
        // flags above have been cleared.
        yield return new WaitForEndOfFrame();
        Tracker.ST.uiController.UpdateStatSlider();
        ResetButton();
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        combatCycler.moved = true;
        abilityBase[abilityNum].usedThisTurn = true;
        if (!combatCycler.currentEntityController.summoned)
        {
            combatCycler.quickSlots.SetActive(true);
        }
        combatCycler.CheckFleePosition();
    }

    /// <summary>
    /// A rooted caster cannot use Press. It gets a "Rooted" popup and a button and mods reset.
    /// Otherwise it gets the same 0 to 1 click setup as Swap.
    /// </summary>
    void Press()
    {
        if (combatCycler.currentEntityStats.rooted)
        {
            ResetButton();
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Rooted", combatCycler.currentEntity.transform, Vector3.zero, 1, 1f, new Color(1f, 0f, 0.9f, 1f), Color.black, true));
            return;
        }
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.actionInProgress = true;
        combatCycler.waitingForResponse = true;
        combatCycler.bypassForEntityClick = true;
        combatCycler.tempMinRange = 0f;
        combatCycler.tempMaxRange = 1;

        ShowAttackOptions(new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y), combatCycler.currentEntityController, true, false, true);
        print("PREPARING TO Press!");

    }

    /// <summary>
    /// If the picked target is rooted, the target is dropped and activeAbilityName is left as
    /// "Press". Otherwise Press_Phase3 is called directly, not started with StartCoroutine.
    /// </summary>
    void Press_Phase2()
    {
        if (combatCalculator.defenders[0].GetComponent<EntityStats>().rooted)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "Press";
            return;
        }
        else
        {
            Press_Phase3();
        }
    }
}
