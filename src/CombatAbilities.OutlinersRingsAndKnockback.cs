/*
 * Helpers used during combat: a flight to a target and back, lookups by grid position, distance to
 * lights, outline and trail sprites, range rings, splash healing or damage, and knockback. Most of
 * them read and write shared state through combatCycler and the Tracker.ST singleton, which holds
 * sound, settings and game variables. ExtremeKnockback throws a target away from the attacker. It
 * steps back from 17 tiles until it finds a clear tile, and uses GetEntityAtLocation to find an
 * entity to damage at a blocked tile. It then moves the target with MoveTargetToLocation and
 * clears combatCycler.waitingForResponse. GenericKnockback pushes an entity one more tile along
 * the step it has just taken.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Coroutine that holds the attacker still and waits delayTime. It then plays an optional
    /// sound, flies the attacker to target, pauses timeToHang seconds, flies it back to startPos
    /// and restores its move speed. Each resume moves it Time.deltaTime * 20 units, so at 60 frames
    /// a second a step is about 0.33 units. It must be started with StartCoroutine.
    /// </summary>
    public IEnumerator MoveToAndBack(CombatController attackerController, GameObject attacker, Vector3 startPos, Vector3 target, AudioClip playThis, float delayTime, float timeToHang)
    {
        // The old speed is kept here and written back only after both flights finish; until then
        // the entity's move speed reads zero.
        float oldMoveSpeed = attackerController.entityMoveSpeed;
        attackerController.entityMoveSpeed = 0;
        yield return new WaitForSeconds(delayTime);

        if(playThis != null)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(playThis, 1 * Tracker.ST.settingsController.masterSoundVolume);
        }
        
        float flySpeed = 20f;
      
        // Unity's Vector3 != is an approximate comparison, and MoveTowards lands exactly on the
        // target once it is within one step, so the loop ends after a finite number of steps.
        while(attacker.transform.position != target)
        { 
            attacker.transform.position = Vector3.MoveTowards(attacker.transform.position, target, Time.deltaTime * flySpeed);
            print("Current Position: " + attacker.transform.position);
            print("Target: " + target);
            yield return new WaitForSeconds(0.01f);
            
        }
        print("Finished First Phase of MoveTOAndBACK");
        yield return new WaitForSeconds(timeToHang);
        
        flySpeed = 20f;
        // The return flight uses the same speed and end test, aimed at startPos rather than at
        // wherever the flight began.
        while(attacker.transform.position != startPos)
        {
            attacker.transform.position = Vector3.MoveTowards(attacker.transform.position, startPos, Time.deltaTime * flySpeed);

            yield return new WaitForSeconds(0.01f);
            
        }

        attackerController.entityMoveSpeed = oldMoveSpeed;
        print("Finished MoveTOAndBACK");
    }

    /// <summary>
    /// Returns the first non-fled CombatController that is alive or still has its collider enabled,
    /// and whose x and y equal the position rounded to two decimals. Z is ignored, and null means
    /// no match. allEntitiesList and allCombatController are read with the same index, so they must
    /// stay parallel and the same length. When combatCycler.usingPortrait is set, the position is
    /// replaced by the UI button highlighter's position and the flag is cleared, so the override
    /// lasts one call.
    /// </summary>
    public CombatController GetEntityAtLocation(Vector3 getPosition)
    {
        print("Finding Entity");
        
        if(combatCycler.usingPortrait)
        {
           getPosition = Tracker.ST.uiJoystickController.buttonHighlighter.transform.position;
           combatCycler.usingPortrait = false;
           
        }
        print(getPosition);
        bool largeBrute = false;
        // In brute stage 2 the brutes are shrunk during the search and grown back before
        // returning, whether or not a match is found.
        if(combatCycler.bruteStage == 2)
        {
            largeBrute = true;
            combatCycler.MakeBrutesSmall();
        }
        // Rounds to hundredths, so 2.004 becomes Mathf.Round(200.4) / 100 = 2.0. Entity positions
        // are not rounded, so they must already sit on such values to match.
        getPosition[0] = Mathf.Round(getPosition[0] * 100) / 100;
        getPosition[1] = Mathf.Round(getPosition[1] * 100) / 100;
        for(int i = 0; i < combatCycler.allEntitiesList.Count; i++)
        {
            
            // An entity passes if it is alive, or if it is dead but its collider is still enabled.
            if(combatCycler.allCombatController[i].isDead == false || combatCycler.allCombatController[i].entityController.myCollider.enabled == true)
            {
                if(combatCycler.allCombatController[i].fled == false)
                {
                   
                   if(combatCycler.allEntitiesList[i].transform.position.x == getPosition[0] && combatCycler.allEntitiesList[i].transform.position.y == getPosition[1])
                   {
                       if(largeBrute){combatCycler.MakeBrutesBig();}
                       return combatCycler.allCombatController[i]; 
                   }
                }
            }
        }
        
        if(largeBrute){combatCycler.MakeBrutesBig();}
        return null;
        
    }

    /// <summary>
    /// Clones the weapon's outliner renderer as a sibling of the original under the same parent,
    /// centred at local zero. It then starts a flash on the clone with the caller's RGB at 0.3
    /// alpha. Returns null and creates nothing when the weapon has no outliner renderer.
    /// </summary>
    public GameObject CreateWeaponOutliner(CombatController cC, WeaponController wC, Color newColor)
    {
        if(wC.outlinerRenderer == null){return null;}
        GameObject weaponOutliner = Instantiate(wC.outlinerRenderer.gameObject, Vector3.zero, Quaternion.identity);
        weaponOutliner.transform.SetParent(wC.outlinerRenderer.gameObject.transform.parent.gameObject.transform);
        weaponOutliner.transform.localPosition = Vector3.zero;
        weaponOutliner.SetActive(true);
        Color newColor2 = new Color(newColor.r, newColor.g, newColor.b, 0.3f);
        StartCoroutine(ActivateOutlineFlash(0.0f, cC, weaponOutliner.GetComponent<SpriteRenderer>(), newColor2, 2, 0.75f, 0.0f, false));
        return weaponOutliner;
    }

    /// <summary>
    /// Clones the entity's outliner sprite as a child of the entity and starts an opaque flash in
    /// the given colour. It then attaches an ImageMatcher tied to the original outliner renderer
    /// and records the clone's renderer in extraOutliners.
    /// </summary>
    public GameObject CreateEntityOutliner(CombatController cC, Color newColor)
    {
        // Walks backwards so RemoveAt does not shift entries not yet visited. Destroyed Unity
        // objects compare equal to null, so outliners destroyed elsewhere are dropped before the
        // new one is added.
        for(int i = cC.entityController.extraOutliners.Count - 1; i > -1; i--)
        {
            if(cC.entityController.extraOutliners[i] == null)
            {
                cC.entityController.extraOutliners.RemoveAt(i);
            }
        }

        print("Adding outliner");
  
        GameObject entityOutliner = Instantiate(cC.entityController.outlinerSpriteRenderer.gameObject, Vector3.zero, Quaternion.identity);


        entityOutliner.transform.SetParent(cC.gameObject.transform);
        entityOutliner.transform.localPosition = Vector3.zero;
        entityOutliner.SetActive(true);

        SpriteRenderer sprRend = entityOutliner.GetComponent<SpriteRenderer>();
        Color newColor2 = new Color(newColor.r, newColor.g, newColor.b, 1.0f);
        StartCoroutine(ActivateOutlineFlash(0.0f, cC, sprRend, newColor2, 1, 0.75f, 0.0f, false));
        
        ImageMatcher myMatch = entityOutliner.AddComponent<ImageMatcher>();
        myMatch.mySpriteRenderer = entityOutliner.GetComponent<SpriteRenderer>();

        myMatch.copiedSpriteRenderer = cC.entityController.outlinerSpriteRenderer;
        myMatch.entityController = cC.entityController;
        cC.entityController.extraOutliners.Add(sprRend);
        return entityOutliner;
    }

    /// <summary>
    /// Builds a fresh sprite object rather than a clone. It copies the sprite currently on
    /// cC.mySpriteRenderer, tints it white at half alpha, and places it on the Fog layer and the
    /// Foreground sorting layer at order 0, parented to the entity. Unlike CreateEntityOutliner, it
    /// starts no flash and is not added to extraOutliners.
    /// </summary>
    public GameObject CreateHiddenOutliner(CombatController cC, Color newColor)
    {
        for (int i = cC.entityController.extraOutliners.Count - 1; i > -1; i--)
        {
            if (cC.entityController.extraOutliners[i] == null)
            {
                cC.entityController.extraOutliners.RemoveAt(i);
            }
        }

        print("Adding outliner");

        GameObject entityOutliner = new GameObject();
        SpriteRenderer sprRend = entityOutliner.AddComponent<SpriteRenderer>();
        sprRend.sprite = cC.mySpriteRenderer.sprite;
        sprRend.color = new Color(1f, 1f, 1f, 0.5f);
        entityOutliner.layer = LayerMask.NameToLayer("Fog");
        sprRend.sortingLayerID = SortingLayer.NameToID("Foreground");
        sprRend.sortingOrder = 0;
        entityOutliner.transform.SetParent(cC.gameObject.transform);
        entityOutliner.transform.localPosition = Vector3.zero;
        entityOutliner.SetActive(true);
      
        // The ImageMatcher is pointed at the entity's outliner renderer, not at
        // cC.mySpriteRenderer, whose sprite was copied above.
        ImageMatcher myMatch = entityOutliner.AddComponent<ImageMatcher>();
        myMatch.mySpriteRenderer = entityOutliner.GetComponent<SpriteRenderer>();

        myMatch.copiedSpriteRenderer = cC.entityController.outlinerSpriteRenderer;
        myMatch.entityController = cC.entityController;

        // Returned inactive, so the caller decides when it shows.
        entityOutliner.SetActive(false);
        return entityOutliner;
    }
    /// <summary>
    /// Builds a trail of fading copies of the entity's shadow sprite along directionToProject, and
    /// returns all of them so the caller can destroy them. The step count is distanceToProject /
    /// 0.05, rounded: a distance of 1 gives 20 copies. Each copy is a further direction / 20 from
    /// the entity, on top of the sprite offset from GF.CalculateSpritePosition.
    /// </summary>
    public List<GameObject> ProjectSprite(GameObject toProject, float distanceToProject, Vector3 directionToProject)
    {

        print("Direction: " + directionToProject);
        EntityController toProjectEC = toProject.GetComponent<EntityController>();
        Vector3 myOffsets = GF.CalculateSpritePosition(toProjectEC.entityStats, toProjectEC.mySpriteRenderer, toProjectEC.mySprites);
        List<GameObject> projectionsToDestroy = new List<GameObject>();

        // pushSprite carries only a Light of intensity 10; it is parented under the first
        // projection at the end, so it is destroyed with it.
        GameObject pushSprite = new GameObject();

        Light raiseLight = pushSprite.AddComponent<Light>();
        raiseLight.intensity = 10;
        GameObject raiseSpriteO = new GameObject();
        // raiseSpriteO is both the first list entry and the template cloned in the loop, so each
        // clone takes the template's alpha at the moment it is made.
        raiseSpriteO.transform.SetParent(toProject.transform);
        raiseSpriteO.transform.localScale = Vector3.one;
        raiseSpriteO.transform.localPosition = Vector3.zero + myOffsets;
        SpriteRenderer raiseSprite = raiseSpriteO.AddComponent<SpriteRenderer>();
        SpriteRenderer toProjectSR = toProject.GetComponent<SpriteRenderer>();

        CombatController raiseCC = toProject.GetComponent<CombatController>();
        raiseCC.entityShadows.GenerateAnimationNumber();
        raiseSprite.sprite = raiseCC.entityShadows.mySpriteRenderer.sprite;

        raiseSprite.flipX = toProjectSR.flipX;
        raiseSprite.sortingLayerName = "Characters";
        // One order below the entity, so the trail draws behind it on the Characters layer.
        raiseSprite.sortingOrder = toProjectSR.sortingOrder - 1;

        // Starts one step out, and the loop adds a step before each clone. With direction (1, 0),
        // the first clone sits at x 0.1 and the next at 0.15, before offsets.
        Vector3 pointToProject = new Vector3(directionToProject[0]/20, directionToProject[1]/20, 0);
        print(pointToProject);
        int iterationsToMake = Mathf.RoundToInt(distanceToProject / .05f);
        print("Iterations To Make: " + (iterationsToMake));
        float amountPerIteration = 1 / (float)iterationsToMake * 2f;
        print("Amount to Decrerase: " + (amountPerIteration));

        projectionsToDestroy.Add(raiseSpriteO);

        for(int i = 0; i < iterationsToMake; i++)
        {
            // Alpha falls by 1 / (iterationsToMake / 3) using integer division, clamped to at
            // least 0.05. With 20 steps that is 1 / 6, so clones run about 0.83, 0.67 and down to
            // 0.05 by the sixth, and the template itself ends at 0.05.
            raiseSprite.color = new Color(1, 1, 1, Mathf.Clamp(raiseSprite.color.a - (1f / (iterationsToMake / 3)), 0.05f, 1));
            print(raiseSprite.color.a);
            pointToProject += new Vector3(directionToProject[0] / 20, directionToProject[1] / 20, 0);
            print(pointToProject);
            GameObject newProjection = Instantiate(raiseSpriteO, Vector3.zero, Quaternion.identity);
            newProjection.transform.SetParent(toProject.transform);
            newProjection.transform.localPosition = pointToProject + myOffsets;
            projectionsToDestroy.Add(newProjection);
        }

    
        // Attached after the loop, so none of the clones carries a copy of the light.
        pushSprite.transform.SetParent(raiseSpriteO.transform);
        pushSprite.transform.localPosition = new Vector3(0, 0, -1f);

        return projectionsToDestroy;
    }

    /// <summary>
    /// Coroutine that waits delayTime, then resets the button, then the mods, then the after-turn
    /// continuation, in that order.
    /// </summary>
    public IEnumerator ResetButtonOnDelay(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        ResetButton(true);
        ResetMods();
        ResetAfterTurnContinuation();

    }

    /// <summary>
    /// Returns true when the chosen target is not valid: there are no defenders, or, with
    /// testHighlighted, the first defender is not among highlightedOpponents. Only defenders[0] is
    /// checked. On true, the defender list is cleared and activeAbilityName is set back to
    /// resetName; on false, nothing changes.
    /// </summary>
    public bool TestTargetValidity(string resetName, bool testHighlighted = true)
    {
        if (combatCalculator.defenders.Count == 0 || (testHighlighted && !combatCycler.highlightedOpponents.Contains(combatCalculator.defenders[0])))
        {
            
            print("No Target Validity");
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = resetName;
            print("Reset Ability name to: " + resetName);
            int layerFilter = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding");
            // Tests the straight line from the current entity to the released position against
            // obstruction, ceiling, gate and holding layers. For a non-summoned hero, a hit draws
            // angle lines and an X at the hit point.
            RaycastHit2D blockSupport = Physics2D.Linecast(combatCycler.currentEntity.transform.position, combatCycler.releasedPos, layerFilter);

            //drawTarget
            if (blockSupport.collider&& combatCycler.heroesList.Contains(combatCycler.currentEntity) && !combatCycler.currentEntityController.summoned)
            {
                GF.DrawAngleLines(combatCycler.currentEntity.transform.position, combatCycler.releasedPos);
                GF.XMarkTarget(blockSupport.point);
            }
            return true;
        }
        else
        {
            
            return false;
        }
    }

    /// <summary>
    /// Matches vent cracks on x and y only, skipping destroyed entries. The loop does not stop at a
    /// match, so if several cracks share the tile the last one in the list is returned; null means
    /// none.
    /// </summary>
    public GameObject CheckForCrevice(Vector3 targetLocation)
    {
        print("Checking for Crevices");
        print(targetLocation);
        GameObject foundCrevice = null;
        for (int ii = 0; ii < combatCycler.ventCracks.Count; ii++)
        {
            if (combatCycler.ventCracks[ii] != null && (Vector2)combatCycler.ventCracks[ii].transform.position == (Vector2)targetLocation)
            {
                foundCrevice = combatCycler.ventCracks[ii];
                print("Found a Crevice");
            }
        }

        return foundCrevice;

    }

    /// <summary>
    /// Returns the smallest 2D distance from the entity to any non-null light, capped at 15. With
    /// lights at 4 and 9 units it returns 4; with no lights, or all farther than 15, it returns 15.
    /// </summary>
    public float DistanceFromNearestLight(GameObject entity)
    {
        float distanceFromTorch = 15;
        float distanceFromAnyLight = 15;
        for (int iii = 0; iii < combatCycler.listOfLights.Count; iii++)
        {
            if (combatCycler.listOfLights[iii] == null)
            {

            }
            else
            {
                distanceFromAnyLight = Vector2.Distance(combatCycler.listOfLights[iii].transform.position, entity.transform.position);
                if (distanceFromAnyLight < distanceFromTorch)
                {
                    distanceFromTorch = distanceFromAnyLight;
                }
            }
        }

        

        return distanceFromTorch;
    }

    /// <summary>
    /// Measures to the campfire when one exists. Otherwise it measures to combatLight with its y
    /// rounded to a whole number, so a light at (3, 2.6) is measured as (3, 3).
    /// </summary>
    public float DistanceFromTorch(GameObject entity)
    {
        float distanceFromFire = 0;
        if(combatCycler.campFire != null)
        {
            distanceFromFire = Vector2.Distance(combatCycler.campFire.transform.position, entity.transform.position);
        }
        else
        {
            distanceFromFire = Vector2.Distance(new Vector3(combatCycler.combatLight.transform.position.x, (Mathf.RoundToInt(combatCycler.combatLight.transform.position.y)),0), entity.transform.position);
        }
        return distanceFromFire;
    }

    /// <summary>
    /// Shows the outer range ring only for a player-controlled current entity. Nothing happens if
    /// it fled, is an enemy, is hero-summoned or is on full auto, and any rings already shown stay
    /// as they are. While it is moving, both rings are hidden instead.
    /// </summary>
    public void PlaceRangeRing(Vector3 ringLoc, float range, Color newColor)
    {

        // The spell range bonus is added before any early return, and only to the local copy.
        if(combatCycler.castingSpell){range += combatCycler.currentEntityStats.modSpellRange;}
        print("Trying to Place Ring");
        if (combatCycler.currentEntityController.fled) { return; }
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned || combatCycler.currentEntityController.fullAuto) { return; }
        if (combatCycler.currentEntityController.isMoving) 
        {
            Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false); 
            Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false); 
            return; 
        }


        // Position, radius and colour are all assigned before DoRenderer is called.
        Tracker.ST.gameVariables.rangeRing.transform.position = ringLoc;
        Tracker.ST.gameVariables.rangeRing.radius = range;
        Tracker.ST.gameVariables.rangeRing.thisColor = newColor;
        Tracker.ST.gameVariables.rangeRing.DoRenderer();
        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(true);


        print("Placed Ring");
    }

    /// <summary>
    /// Same guards and hiding rule as PlaceRangeRing, but for the inner ring and with no spell
    /// range bonus.
    /// </summary>
    public void PlaceInnerRangeRing(Vector3 ringLoc, float range, Color newColor)
    {
 
        print("Trying to Place Ring");
        if (combatCycler.currentEntityController.fled) { return; }
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned || combatCycler.currentEntityController.fullAuto) { return; }
        if (combatCycler.currentEntityController.isMoving)
        {
            Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false); 
            Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false); 
            return; 
        }
        

        Tracker.ST.gameVariables.rangeRingInner.transform.position = ringLoc;

        Tracker.ST.gameVariables.rangeRingInner.radius = range;
        Tracker.ST.gameVariables.rangeRingInner.thisColor = newColor;
        Tracker.ST.gameVariables.rangeRingInner.DoRenderer();

        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(true);




        print("Placed Ring");
    }

    /// <summary>
    /// Uses Unity's SendMessage, which calls the named method on every MonoBehaviour of this
    /// GameObject; by default an error is logged when none has it.
    /// </summary>
    public void MessageSender(string messageToSend)
    {
        SendMessage(messageToSend);
    }

    /// <summary>
    /// Coroutine that moves localScale toward stretchGoal by speed * Time.timeScale each frame and
    /// optionally destroys the object at the end. The step is per frame rather than per second, and
    /// it stops advancing while timeScale is zero. With speed 0.1 and timeScale 1, scaling from
    /// (1,1,1) to (2,1,1) takes 10 frames. Only scale changes here.
    /// </summary>
    public IEnumerator StretchAndFade(GameObject toStretchAndFade, Vector3 stretchGoal, float speed, bool destroyAtEnd)
    {
        Vector3 currentScale = toStretchAndFade.transform.localScale;
        while(toStretchAndFade.transform.localScale != stretchGoal)
        {
            currentScale = Vector3.MoveTowards(currentScale, stretchGoal, speed * Time.timeScale);
            toStretchAndFade.transform.localScale = currentScale;
            yield return null;
        }
        if (destroyAtEnd) { Destroy(toStretchAndFade); }
    }

    /// <summary>
    /// Turns a pixel offset into units by dividing by 32, mirrors x when the caster's sprite is
    /// flipped, and sets z to -1. So (16, 32) gives (0.5, 1, -1), or (-0.5, 1, -1) when flipped.
    /// The result is also written to this component's own localPosition.
    /// </summary>
    public Vector3 CalcualteSpellEmissionPoint(Vector3 spellEmissionPoint, CombatController casterCC)
    {
        float xOffset = spellEmissionPoint[0] / 32;
        float yOffset = spellEmissionPoint[1] / 32;
        Vector3 newOffset = new Vector3(xOffset, yOffset, -1);
        if (casterCC.mySpriteRenderer.flipX)
        {
            newOffset = Vector3.Scale(newOffset, new Vector3(-1,1,1));
        }
        transform.localPosition = newOffset;
        print("Spell Origination Offset: " + newOffset);
        return newOffset;
    }

    /// <summary>
    /// Returns a shuffled list of tiles around the entity from GetFreeTiles, each with z set to -1.
    /// With freeSpacesOnly, it removes the current entity's tile (when the current entity is
    /// another object) and every copy of this entity's own pos. Otherwise, it adds its own pos when
    /// fewer than numberToGet - 1 tiles were found.
    /// </summary>
    public List<Vector3> GetRandomSurroundingTles(EntityController entityController, int numberToGet, bool freeSpacesOnly)
    {
        List<Vector3> freeLocations = combatCycler.combatCalculator.GetFreeTiles(entityController.gameObject.transform.position, entityController, entityController.moveMask, true);

        for(int i = freeLocations.Count - 1; i > -1; i--)
        {
            if(freeLocations[i] == combatCycler.currentEntity.transform.position && combatCycler.currentEntity != gameObject)
            {
                if(freeSpacesOnly == true)
                {
                    freeLocations.RemoveAt(i);
                }
            }
        }

        if(freeLocations.Count < numberToGet - 1 && freeSpacesOnly == false)
        {
            freeLocations.Add(entityController.combatController.pos);
        }

        if(freeSpacesOnly == true)
        {
            // Remove takes out one match per call, so it loops until no copy is left.
            while (freeLocations.Contains(entityController.combatController.pos))
            {
                freeLocations.Remove(entityController.combatController.pos);

            }
        }

        if(freeLocations.Count < numberToGet - 1)
        {
            numberToGet = freeLocations.Count;
        }
        for(int i = 0; i < freeLocations.Count; i++)
        {
            Vector3 normaled = freeLocations[i];
            normaled[2] = -1;
            freeLocations[i] = normaled;
        }
        freeLocations = GF.ShuffleVectorList(freeLocations);
        print("Free Locations: " + freeLocations.Count);
        return freeLocations;
    }

   

    /// <summary>
    /// Finds entities near the target via GetNearbyEntities with combatCycler.surroundingTiles,
    /// drops duplicates, and changes each one's life by amountToChange with no mana change. Each
    /// also gets a pop-up of the amount: teal-green when positive, red for zero or negative, so -5
    /// shows "-5" in red.
    /// </summary>
    public void ApplySplash(EntityStats thisTarget, float amountToChange, bool fillStatBoxes, bool flash)
    {
        CombatController cC = thisTarget.entityController.combatController;
        List<GameObject> surroundingEntities = GetNearbyEntities(cC, true, thisTarget.transform.position, 8, false, true, true, false, combatCycler.surroundingTiles);
        List<GameObject> surroundingEntities2 = new List<GameObject>();
        // Keeps first-seen order; without this, an entity listed twice would take the change
        // twice.
        for(int i = 0; i < surroundingEntities.Count; i++)
        {
            if (!surroundingEntities2.Contains(surroundingEntities[i]))
            {
                surroundingEntities2.Add(surroundingEntities[i]);
                print("added " + surroundingEntities[i].name);
            }
        }
        print("****************************************************************** HITTING MULTIPLE =========================");
        for(int i = 0; i < surroundingEntities2.Count; i++)
        {
            GF.GainLifeAndMana(surroundingEntities2[i].GetComponent<EntityStats>(),amountToChange,0,fillStatBoxes,flash);

            if(amountToChange > 0)
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(amountToChange.ToString(), surroundingEntities2[i].transform, Vector3.zero, 1, 1f, new Color(0f, 1f, 0.75f), Color.black, true, false, 0.0f, true, 1, true));
            }
            else
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(amountToChange.ToString(), surroundingEntities2[i].transform, Vector3.zero, 1, 1f, new Color(1f, 0f, 0), Color.black, true, false, 0.0f, true, 1, true));
            }
        }
    }
    /// <summary>
    /// Pushes an entity one tile further along the step it has just taken and returns whether the
    /// push started. Example: start (0, 0) and current (1.2, 0) round to (1, 0), the step is (1,
    /// 0), and the target tile is (2, 0, -1). Returns false when the line to that tile hits the
    /// entity's moveMask, and also when the entity is rooted or resists knockback.
    /// </summary>
    public bool GenericKnockback(GameObject affectedEntity, Vector3 startPosition, Vector3 currentPosition, bool changeBuffers)
    {
        Vector3 currentpos = Vector3Int.RoundToInt(currentPosition);
        print("Activating Generic Knockback for; " + affectedEntity.name);
        Vector3 distanceMoved = currentpos - startPosition;

        // Each axis is clamped to one tile, and a fractional part is doubled, so a half step of
        // 0.5 becomes a full 1 and -0.5 becomes -1.
        distanceMoved[0] = Mathf.Clamp(distanceMoved[0], -1, 1);
        if (distanceMoved[0] % 1 != 0)
        {
            distanceMoved[0] *= 2;
        }

        distanceMoved[1] = Mathf.Clamp(distanceMoved[1], -1, 1);

        if (distanceMoved[1] % 1 != 0)
        {
            distanceMoved[1] *= 2;
        }

            Vector3 desiredPos = currentpos + distanceMoved;
        desiredPos = new Vector3(Mathf.RoundToInt(desiredPos[0]), Mathf.RoundToInt(desiredPos[1]), -1);

        EntityStats affectedES = affectedEntity.GetComponent<EntityStats>();
        // When asked, the shared entity buffers are set and this entity's own buffer is turned off
        // before the linecast.
        if (changeBuffers)
        {
            EnableEntityBuffers(false, true, false);
            affectedES.myBuffer.SetActive(false);
        }
        
        RaycastHit2D rayToTarget = Physics2D.Linecast(affectedEntity.transform.position, desiredPos, affectedES.entityController.moveMask);
        print("New Pos: " + desiredPos);
        CombatController thisTarget = affectedEntity.GetComponent<CombatController>();
        if (rayToTarget.collider == null && affectedES.rooted == false && affectedES.resistKnockback == false)
        {

            MoveTargetToLocation(affectedEntity, desiredPos, distanceMoved, 7, 0.5f, true);
            return true;
        }
        else if (rayToTarget.collider != null)
        {
            print("Hit Collider: " + rayToTarget.collider.name);
            return false;
        }

        return false;
    }
    /// <summary>
    /// Throws the target up to 17 tiles straight away from the attacker, stopping short of
    /// obstacles and the board edge. It hurts an entity found where the path was blocked for half
    /// of lastDamageDealt. Both exits disable all entity buffers and clear
    /// combatCycler.waitingForResponse.
    /// </summary>
    public void ExtremeKnockback(CombatController myTarget, CombatController thisAttacker, float lastDamageDealt)
    {
        GameObject target = myTarget.gameObject;
        EntityStats entityStats = myTarget.entityStats;
        CombatController secondTargetCC = null;
        OrientToTarget();
        print("Target Pos: " + target.transform.position);
        print("My Pos: " + thisAttacker.transform.position);
        Vector3 knockDirection = target.transform.position - thisAttacker.gameObject.transform.position;
        print("Knock Direction: " + knockDirection);

        // Direction is reduced per axis as in GenericKnockback: an attacker at (0, 0) and a target
        // at (3, -2) give (1, -1), and a half-tile offset of 0.5 becomes 1.
        knockDirection[0] = Mathf.Clamp(knockDirection[0], -1, 1);
        if (knockDirection[0] % 1 != 0)
        {
            knockDirection[0] *= 2;
        }

        knockDirection[1] = Mathf.Clamp(knockDirection[1], -1, 1);

        if (knockDirection[1] % 1 != 0)
        {
            knockDirection[1] *= 2;
        }

        knockDirection[2] = 0;
        
        
        
        
        // The first candidate is 17 tiles out, rounded to whole tiles, with z -1.
        Vector3 desiredPos = target.transform.position + (knockDirection * 17);
        
        desiredPos = new Vector3(Mathf.RoundToInt(desiredPos[0]), Mathf.RoundToInt(desiredPos[1]), -1);

        print("Knock Direction After: " + knockDirection);
        GameObject targetBuffer = target.GetComponent<EntityStats>().myBuffer;


       Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[34], 1f * Tracker.ST.settingsController.masterSoundVolume);

      


        // The target's z is set to -1 so the casts start on the same plane as desiredPos.
        target.transform.position = new Vector3(target.transform.position.x, target.transform.position.y, -1);
        EnableEntityBuffers(true, true, false);

        
        target.GetComponent<EntityStats>().myBuffer.SetActive(false);

        int number = 1;
        int mask = LayerMask.GetMask("MinorObstructions", "Obstructions", "Ceiling", "Gates", "Holding", "TransparentFX");

        // ray tests the path from the target to the candidate tile, and ray2 tests the candidate
        // tile itself.
        RaycastHit2D ray = Physics2D.Linecast(target.transform.position, desiredPos, mask);

        Debug.DrawLine(target.transform.position, desiredPos, Color.red, 5, true);
        RaycastHit2D ray2 = Physics2D.Raycast(desiredPos, Vector3.forward, 5, mask);
        int spacesCheck = 17;

        // Steps back one tile at a time while either cast hits, for at most 17 passes. The first
        // pass recomputes the 17-tile candidate, then 16, 15 and so on, so the clear tile nearest
        // the far end wins. The entity lookup runs before each step back, so secondTargetCC ends
        // as the entity on the last blocked candidate, or null if that tile was empty.
        while ((ray.collider != null|| ray2.collider != null) && spacesCheck > 0)
        {
            if (GetEntityAtLocation(desiredPos) != null)
            {
                secondTargetCC = GetEntityAtLocation(desiredPos);
            }
            else { secondTargetCC = null; }
            desiredPos = target.transform.position + (knockDirection * spacesCheck);
            desiredPos = new Vector3(Mathf.RoundToInt(desiredPos[0]), Mathf.RoundToInt(desiredPos[1]), -1);
            ray2 = Physics2D.Raycast(desiredPos, Vector3.forward, 5, mask);
            // Inside the loop the path check uses blockMask, while ray2 keeps mask.
            ray = Physics2D.Linecast(target.transform.position, desiredPos, blockMask);
            Debug.DrawLine(target.transform.position, desiredPos, Color.green, 4, true);
            spacesCheck--; 
            print(desiredPos + " : " + spacesCheck);

            if (secondTargetCC)
            {
                print(secondTargetCC.gameObject.name);
            }

        }
        // If every one of the 17 tiles was blocked, no knockback happens; the buffers are
        // switched off and waitingForResponse is cleared.
        if(ray.collider != null || ray2.collider != null)
        {
            DisableAllEntityBuffers(false);
            combatCycler.waitingForResponse = false;
            return;
        }

        // The result is clamped to x in -7..7 and y in -3..3 after the obstacle checks, so a clear
        // tile at (19, 0) becomes (7, 0).
        desiredPos[0] = Mathf.Clamp(desiredPos[0], -7, 7);
        desiredPos[1] = Mathf.Clamp(desiredPos[1], -3, 3);
        desiredPos = new Vector3(Mathf.RoundToInt(desiredPos[0]), Mathf.RoundToInt(desiredPos[1]), -1);

        //decide what to do - destructive or regular knockback

        float spacesMoved = Vector2.Distance(target.transform.position, desiredPos);



        // Secondary damage needs a move of at least one unit, measured in 2D. It is half of
        // lastDamageDealt via Mathf.RoundToInt, so 7 gives 4, and its pop-up is delayed 0.1 second
        // per tile moved.
        if (spacesMoved >= 1 && secondTargetCC != null)
        {
            print("Damaging secondary entity");
            GF.CalcualteHPLoss(secondTargetCC.GetComponent<EntityStats>(),Mathf.RoundToInt(lastDamageDealt / 2));
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(Mathf.RoundToInt(lastDamageDealt / 2).ToString(), secondTargetCC.transform, Vector3.zero, 1, 1f, Color.red, Color.black, true, false, 0.1f*spacesMoved, true, 1, true));
        }


        print("Removing Range");
        number -= 1;
        print("Distance Moved: " + number);



        // A resisting target shows "Resisted" and spell casting ends after 1.1 seconds. Otherwise
        // the knock sounds and camera shake play even when the target is rooted and does not move.
        if(entityStats.resistKnockback == false)
        {
            print("Moving " + entityStats.name + " to: " + desiredPos);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[33], 1f * Tracker.ST.settingsController.masterSoundVolume);

            print("x");
            print("y");

            // pos is updated only for targets that are not rooted, so a rooted target keeps both
            // its sprite and its grid position.
            if (entityStats.rooted == false)
            {
                // pos is written before the visual move begins, so grid lookups see the new tile
                // at once.
                entityStats.entityController.combatController.pos = desiredPos;
                print("Moving Target Buffer");
                MoveTargetToLocation(target.gameObject, desiredPos, knockDirection, 20, 0.15f, false);
                print("Moved");
            }
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[4], 1f * Tracker.ST.settingsController.masterSoundVolume);

            CameraShake.Shake(0.15f, 0.25f);
        }
        else if (entityStats.resistKnockback == true)
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", entityStats.gameObject.transform, Vector3.zero, 1, 1f, Color.white, Color.black, true, false, 0.375f, false, 0, true));
            StartCoroutine(EndSpellCasting(1.1f, true));
        }

        // The target's buffer is put back under it before all buffers are disabled.
        targetBuffer.transform.localPosition = Vector3.zero;

        DisableAllEntityBuffers(false);

        print("Force direction: " + knockDirection);

        print("Forcing BACK!");

        combatCycler.waitingForResponse = false;
    }



}
