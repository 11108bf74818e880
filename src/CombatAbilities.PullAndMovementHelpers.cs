/*
 * Implements a pull that drags a combat target toward its attacker, along with the grid and
 * movement helpers it relies on. ExtremePull picks a landing tile by sliding a candidate point
 * back from the attacker toward the target until neither the path nor the tile is blocked. It then
 * clamps that tile to the board, may damage a bystander it ran into, and hands the move to
 * MoveTargetToLocation. That method starts a coroutine that tweens the sprite and restores layers
 * and tile effects once it arrives. The remaining helpers count summons, flood-fill reachable
 * tiles, filter occupied positions and test for highlighted tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class CombatAbilities : MonoBehaviour
{
    public delegate void CombatAbility(float amount, int weakOrStrength);
    public string summonName = "";
    public List<CombatAbility> combatAbility = new();
    public List<float> combatAbilityParameters = new List<float>();
    public List<int> combatAbilityParameters2 = new List<int>();
    public float multDamageMod = 1f;
    public int numberOfProjectiles = 1;
    public List<IEnumerator> coroutineList = new();
    public List<float> distancesToTargets = new List<float>();
    public List<string> constrictTypes = new();
    public List<GameObject> protectedEntities = new List<GameObject>();

    /// <summary>
    /// Runs synchronously, and it clears combatCycler.waitingForResponse only at the end, so the
    /// cycler resumes before the tween coroutine has finished.
    /// </summary>
    public void ExtremePull(CombatController myTarget, CombatController thisAttacker, float lastDamageDealt) {
        var target = myTarget.gameObject;
        var targetES = myTarget.entityStats;
        var thisAttackerRef = thisAttacker;
        OrientToTarget();


        print(
            $"Target Pos: {target.transform.position}");
        print($"My Pos: {thisAttacker.transform.position}");
        // The vector points from the target to the attacker, so scaling it from the target's
        // position moves the target toward the attacker; z is then zeroed so scaling never changes
        // depth.
        var knockDirection =
            thisAttacker.gameObject.transform.position - target.transform.position;
        print("Knock Direction: " + knockDirection);
        knockDirection[2] = 0;
        var newPos = thisAttacker.transform.position;

        // The first candidate is the attacker's own tile, rounded to whole grid coordinates and
        // set to z -1.
        newPos = new Vector3(Mathf.RoundToInt(newPos[0]), Mathf.RoundToInt(newPos[1]), -1);
        print("NewPos After Rounding: " + newPos);
        print("Knock Direction After: " + knockDirection);

       var targetBuffer1 = target.GetComponent<EntityStats>().myBuffer;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(
            Tracker.ST.soundController.spellSounds[34],
            1f * Tracker.ST.settingsController.masterSoundVolume);

        // Forces the target to z -1 so the linecasts and distances below compare points at the
        // same depth as the candidates.
        target.transform.position =
            new Vector3(target.transform.position.x, target.transform.position.y, -1);

        EnableEntityBuffers(false, true, false);
        target.GetComponent<EntityStats>().myBuffer.SetActive(false);
        var knockedAmount = 1f;

        var mask = LayerMask.GetMask("MinorObstructions", "Obstructions", "Ceiling","Gates","Holding", "TransparentFX" );
        // The linecast checks that the path is clear, and the raycast from the candidate along +z
        // checks that the tile itself holds no obstruction; the loop runs while either one hits.
        var hitInfo = Physics2D.Linecast(target.transform.position , newPos,mask);
        Debug.DrawLine(target.transform.position, newPos, Color.red,5);

        var hitInfo2 = Physics2D.Raycast(newPos , Vector3.forward, 5,mask);
        float minusAmount = 1;
        CombatController hitEntity = null;
        var tileDist = Vector2.Distance(target.transform.position, newPos);
        // thisAttacker is reused inside the loop as the entity found on the candidate tile, while
        // thisAttackerRef keeps the real attacker for the check after the loop.
        thisAttacker = thisAttackerRef;


        // At most 20 tries are made. Each try shortens the pull by 5% of knockDirection. Example:
        // target at (0,0) and attacker at (4,0) give candidates of 4, 3.8, 3.6 and 3.4 times one
        // unit, which round to 4, 4, 4 and 3. The last try uses a factor of 0.05.
        for (var i = 20;
             (hitInfo.collider != null || hitInfo2.collider != null) &&
             i > 0;
             i--)
        {
            newPos = target.transform.position + knockDirection * minusAmount;

            newPos = new Vector3(Mathf.RoundToInt(newPos[0]), Mathf.RoundToInt(newPos[1]), -1);


            hitInfo2 = Physics2D.Raycast(newPos, Vector3.forward, 5,mask);
            hitInfo = Physics2D.Linecast(target.transform.position, newPos,blockMask);
            Debug.DrawLine(target.transform.position, newPos, Color.green,4);

            minusAmount -= .05f;
            print(newPos + " : " + minusAmount);
            if (thisAttacker)
            {
                print(thisAttacker.gameObject.name);
            }

            // An entity standing on the candidate tile becomes the one tested next and is
            // remembered as the struck entity; an empty tile clears thisAttacker.
            if (GetEntityAtLocation(newPos) != null)
            {
                thisAttacker = GetEntityAtLocation(newPos);
                hitEntity = thisAttacker;
            }
            else
            {
                thisAttacker = null;
            }

            tileDist = Vector2.Distance(target.transform.position, newPos);
            print("a: " + newPos);
        }

        // The result is clamped to the board, x in [-7,7] and y in [-3,3], and rounded again,
        // because the loop can end with a candidate still blocked or off the grid.
        newPos[0] = Mathf.Clamp(newPos[0], -7, 7);
        newPos[1] = Mathf.Clamp(newPos[1], -3, 3);

        newPos = new Vector3(Mathf.RoundToInt(newPos[0]), Mathf.RoundToInt(newPos[1]), -1);

        // A bystander met during the search takes half of lastDamageDealt, provided the pull
        // covers at least one unit. RoundToInt rounds halves to even, so 9 damage becomes 4.5 and
        // then 4. The popup's delay grows with the distance.
        if (tileDist >= 1 && hitEntity != null && hitEntity != thisAttackerRef) {
            print("Damaging secondary entity");
            GF.CalcualteHPLoss(hitEntity.GetComponent<EntityStats>(), Mathf.RoundToInt(lastDamageDealt / 2f));
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(Mathf.RoundToInt(lastDamageDealt / 2)
                    .ToString(), hitEntity.transform, Vector3.zero, 1, 1, Color.red, Color.black, true, false,
                .1f * tileDist,true));
        }

        print("Removing Range");
        knockedAmount -= 1;

        print("Distance Moved: " + knockedAmount);

        // Sounds and camera shake play for every non-resisting target, rooted or not; a resisting
        // target instead shows a "Resisted" popup and ends the spellcast.
        if (targetES.resistKnockback == false)
        {
            print("Moving " + targetES.name + " to: " + newPos);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(
                        Tracker.ST.soundController.spellSounds[33],
                        1f * Tracker.ST.settingsController.masterSoundVolume);

            print("x");
            print("y");


            // The logical grid position is set only when the target is not rooted, so a rooted
            // target keeps both its sprite and its combat position in place.
            if (targetES.rooted == false)
            {
                targetES.entityController.combatController.pos = newPos;
                print("Moving Target Buffer");

                MoveTargetToLocation(target.gameObject, newPos, knockDirection, 20f, .15f);
                print("Moved");
            }
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(
                            Tracker.ST.soundController.spellSounds[4],
                            1f * Tracker.ST.settingsController.masterSoundVolume);
            CameraShake.Shake(.15f, .25f);
        }
        else if (targetES.resistKnockback)
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted",
                targetES.gameObject.transform
                , Vector3.zero, 1, 1, Color.white, Color.black, true, false, .375f));
            StartCoroutine(EndSpellCasting(1.1f,true));
        }

        targetBuffer1.transform.localPosition = new Vector3(0, 0, 0);
        DisableAllEntityBuffers();
        print("Force direction: " + knockDirection);
        print("Forcing BACK!");
        combatCycler.waitingForResponse = false;
    }

    public void MoveTargetToLocation(GameObject entityToMove, Vector3 moveLoc, Vector2 knockDirection, float speed,
        float moveDelay, bool reduceSOT = false) {
        print("Moving: " + entityToMove.name);
        StartCoroutine(MoveTargetToLocationIE(entityToMove, moveLoc, knockDirection, speed, moveDelay, reduceSOT));
    }

    /// <summary>
    /// Coroutine that performs the actual slide; it sets isMoving for its whole span so
    /// DisableAfterMove can wait on it.
    /// </summary>
    public IEnumerator MoveTargetToLocationIE(GameObject entityToMove, Vector3 moveLoc, Vector2 knockDirection,
        float speed, float moveDelay, bool reduceSOT = false) {
        print("Attempting to Move " + entityToMove.name);

        var defenderStats = entityToMove.GetComponent<EntityStats>();
        float shieldVar = 0;
        // Only when brute exceeds 1 is the destination raised. Example: brute 3 gives shieldVar
        // -1, so 1 is added to y.
        if (defenderStats.entityController.combatController.brute > 1)
            shieldVar = (1 - defenderStats.entityController.combatController.brute) / 2;
        moveLoc[1] -= shieldVar;

        defenderStats.entityController.combatController.isMoving = true;

        var targetBuffer = entityToMove.GetComponent<EntityStats>().myBuffer;
        targetBuffer.SetActive(false);

        print("Nothing to block. Moving " + entityToMove.name + " to " + moveLoc);
        // The move is cancelled before any delay or position change when the cycler marks a
        // temporary knockback resistance on the entity whose turn it is.
        if (combatCycler.resistKnockbackTemp &&
            combatCycler.currentEntity == entityToMove) {
            defenderStats.entityController.combatController.isMoving = false;
            yield break;
        }
        yield return new WaitForSeconds(moveDelay);
        // The logical pos is set again here, after the delay, with the brute-adjusted location.
        defenderStats.entityController.combatController.pos = moveLoc;

        var flySpeed = speed;

        // Speed rises by 25% when the absolute components sum above 1. Example: (1,1) sums to 2,
        // so speed 20 becomes 25.
        if (Mathf.Abs(knockDirection[0]) + Mathf.Abs(knockDirection[1]) >
            1)
            flySpeed = speed + speed * .25f;
        // MoveTowards lands exactly on the target point, so exact equality ends the loop. The
        // buffer is pinned at the destination for the whole slide.
        while (entityToMove.transform.position != moveLoc)
        {
            targetBuffer.transform.position = moveLoc;
            entityToMove.transform.position = Vector3.MoveTowards(entityToMove.transform.position, moveLoc,
                Time.deltaTime * flySpeed);

            if (reduceSOT)
            {
                // With reduceSOT set, speed decays by 30 per second and is clamped to 1 through
                // 10, so a starting speed of 20 drops to at most 10 on the first frame.
                flySpeed = Mathf.Clamp(flySpeed - 30f * Time.deltaTime, 1f, 10f);
            }

            print(flySpeed);

            yield return new WaitForEndOfFrame();
        }

        // After arrival the buffer returns under the entity, and the weapon, outliners, render
        // layers and tile effects are refreshed for the new spot.
        targetBuffer.transform.localPosition = new Vector3(0, 0, 0);

        defenderStats.entityController.combatController.FlipWeapon();

        defenderStats.entityController.combatController.FlipOutliners();
        defenderStats.entityController.combatController.isMoving = false;

        print("Done moving from Knockback");
        defenderStats.entityController.combatController.SetMainLayers(9999);

        defenderStats.entityController.combatController.SetShieldLayers();
        defenderStats.entityController.CheckTileType(entityToMove.transform.position);
    }

    /// <summary>
    /// Restores a saved resistKnockback flag after one second, so it undoes a temporary change made
    /// by the caller.
    /// </summary>
    public IEnumerator RestoreKnockBack(bool originalKnockback, EntityStats thisES) {
        yield return new WaitForSeconds(1);
        thisES.resistKnockback = originalKnockback;
    }

    public void ToggleIconsAndOutliners(CombatController cC, bool toggleOn) {
        // Every child of buffHolder is expected to carry a SpriteRenderer.
        for (var i = 0; i < cC.buffHolder.childCount; i++)
            cC.buffHolder.GetChild(i).GetComponent<SpriteRenderer>().enabled = toggleOn;

        for (var i = 0; i < cC.entityStats.statChange.Count; i++)
            if (cC.entityStats.statChange[i].effect != null)
                cC.entityStats.statChange[i].effect.SetActive(toggleOn);
    }

    /// <summary>
    /// Scales the icon toward destinationSize in steps of about 0.01 seconds. The loop stops only
    /// when the x scale is exactly .25, so it ends once destinationSize.x is .25.
    /// </summary>
    public IEnumerator PopInIcon(SpriteRenderer iconToPop, float speed, Vector3 destinationSize) {
        while (iconToPop.transform.localScale.x != .25f)
        {
            iconToPop.transform.localScale =
                Vector3.MoveTowards(iconToPop.transform.localScale, destinationSize, speed * Time.deltaTime);
            yield return new WaitForSeconds(.01f);
        }
    }


    /// <summary>
    /// Polls every 0.01 seconds until the defender stops moving and then waits for the end of the
    /// frame. Only an entity whose turn it is not is reset to idle, with its buffer and stance
    /// shown, and then has its controller disabled.
    /// </summary>
    public IEnumerator DisableAfterMove(CombatController defenderController) {
        while (defenderController.isMoving)
        {
            yield return new WaitForSeconds(.01f);
        }

        yield return new WaitForEndOfFrame();
        if (defenderController != combatCycler.currentEntityController)
        {
            defenderController.anim.SetFloat("CombatMoveX", 0);
            defenderController.entityStats.myBuffer.SetActive(true);
            defenderController.ToggleStanceOn();

            defenderController.enabled = false;
        }
    }


    /// <summary>
    /// An entity counts as automated if it is in the enemy list or has either auto flag set.
    /// </summary>
    public bool IsAutomated(CombatController entityToTest) {
        if (combatCycler.enemiesList.Contains(entityToTest.gameObject) || entityToTest.onAuto ||
            entityToTest.fullAuto) {
            print("Entity is Automated");
            return true;
        }

        return false;
    }

    public void OrientToTarget() {
        // Faces the current entity toward the first defender only; with no first defender it does
        // nothing.
        if (combatCalculator.defenders[0] == null) return;
        combatCycler.currentEC.CheckFlip(combatCalculator.defenders[0].transform.position.x,
            combatCycler.currentEntityController.transform.position.x);
    }

    /// <summary>
    /// Returns true when the relevant summon cap is reached. Living hero summons that are slime
    /// drops or have Vermin as their primary or secondary type count toward a cap of 6; all others
    /// count toward a cap of 2.
    /// </summary>
    public bool CheckForSummonLimit(bool forRodents, bool forVermin = false, bool forNormal = false)
    {
        int heroSummonedNum = 0;
        int numHeroSummonLimit = 2;

        int heroSummonedRodentsNum = 0;
        int numHeroSummonRodentLimit = 6;

        for (int i = 0; i < combatCycler.allLivingEntitiesList.Count; i++) {
            CombatController iCC = combatCycler.allLivingEntitiesList[i].GetComponent<CombatController>();
            if (iCC.heroSummoned && iCC.isDead == false)
            {
                if (  iCC.name.Contains("slime_drop") || iCC.featController.m_CreatureType.ToString() == "Vermin" || iCC.featController.m_CreatureTypeSecondary.ToString() == "Vermin" )
                    heroSummonedRodentsNum++; 
                else
                    heroSummonedNum++;
            }


        }

        if (forRodents || forVermin)
            return heroSummonedRodentsNum >= numHeroSummonRodentLimit;
        else
            return heroSummonedNum >= numHeroSummonLimit;
    }

    /// <summary>
    /// Returns every tile reachable within maxDistance steps, including the start tile. The order
    /// comes from a HashSet and is not meaningful. maxDistance 0 returns an empty list.
    /// </summary>
    public List<Vector2> FindAccessable(EntityStats entityStats, int myMask, int maxDistance, Vector2 startingTile) {
        Vector2Int startingTileInt = Vector2Int.RoundToInt(startingTile);
        HashSet<Vector2Int> hit = new HashSet<Vector2Int>();
        _find_accessable(entityStats, myMask, maxDistance, hit, startingTileInt);
        var result = new List<Vector2>();
        foreach (var h in hit) result.Add(h);

        return result;
    }

    private void _find_accessable(EntityStats entityStats, int myMask, int maxDistance,
        HashSet<Vector2Int> hit, Vector2Int startingTile) {
        if (maxDistance == 0) return;
        var todo = new HashSet<Vector2Int>();
        todo.Add(startingTile);
        // Breadth-first by layers. Tiles in the current frontier are marked as reached, and their
        // free neighbours that have not been reached yet form the next frontier. The final
        // frontier is added after the loop, so with maxDistance 1 the result is the start tile
        // plus its free neighbours.
        for (var i = 0; i < maxDistance; i++)
        {
            var next = new HashSet<Vector2Int>();
            foreach (var t in todo)
            {
                hit.Add(t);
                foreach (var o in Tracker.ST.playerController.findPaths.GetFreeSurroundingTiles(t, entityStats, myMask)
                             .ToList())
                    if (!hit.Contains(o))
                        next.Add(o);
            }

            todo = next;
        }

        foreach (var t in todo) hit.Add(t);
    }

    public void RebootActions() {
        // Only enemies and hero summons get another automated attempt, and each retry increments
        // attemptNum.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) ||
            combatCycler.currentEntityController.heroSummoned) {
            combatCycler.attemptNum++;
            combatCycler.AutoTurnPhase1();
        }
    }


    public List<Vector3> StripListOfPLayerLocs(List<Vector3> toStrip) {
        // Walking backward keeps RemoveAt from skipping entries. The list passed in is modified in
        // place and returned. Matching uses exact x and y equality with entity positions, ignoring
        // z.
        for (var i = toStrip.Count - 1; i > -1; i--)
        for (var k = 0; k < combatCycler.allLivingEntitiesList.Count; k++)
            if (toStrip[i].x == combatCycler.allLivingEntitiesList[k].transform.position.x &&
                toStrip[i].y == combatCycler.allLivingEntitiesList[k].transform.position.y)
            {
                toStrip.RemoveAt(i);
                break;
            }

        return toStrip;
    }

    /// <summary>
    /// Compares positions by exact Vector2 equality against each highlighter child, so only
    /// highlighters placed on whole tile coordinates can match a rounded tile.
    /// </summary>
    public bool CheckIfHighlightedTile(Vector2 toCheck) {
        var valueToRet = false;
        for (var i = 0; i < combatCycler.highlighterHolder.transform.childCount; i++)
            if (combatCycler.highlighterHolder.transform.GetChild(i) &&
                (Vector2)combatCycler.highlighterHolder.transform.GetChild(i).transform.position == toCheck)
                return true;

        return valueToRet;
    }
}
