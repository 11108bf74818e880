/*
 * Spawns bursts of prefab objects around the player or an alternate transform on a countdown,
 * giving each a destination and speed through its FleeController and, for non-wanderers, a sprite
 * sort layer and order. Update counts the interval down, or for wanderers a scene-wide counter
 * shared by every wanderer spawner, and starts the SpawnObject coroutine when it reaches zero.
 * SpawnObject picks a prefab index, which also selects the audio clip, sort layer, sort order and
 * extra speed, then instantiates the burst over about a second, gated by day and night. In spell
 * mode it then waits for the last object to arrive, triggers the spell's magic attack and destroys
 * itself; wanderer spawns are registered with the scene and put on a path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DirectionalSpawner : MonoBehaviour
{
    /// <summary>
    /// Extra speed per prefab index, padded with zeros in Start so every objectsToSpawn index has
    /// an entry; zero adds nothing.
    /// </summary>
    public List<float> spawnSpeeds = new List<float>();

    public float maxSpeed = 100f;
    public float minSpeed = 1f;
    public float randomMin = 3f;
    public float randomMax = 10f;

    /// <summary>
    /// Starts at -1 so in-order spawning reaches index 0 on its first increment.
    /// </summary>
    public int spawnIndex = -1;
    /// <summary>
    /// Seconds until the next burst; Start replaces any value other than 0.75 with a random whole
    /// number from 0 to 4.
    /// </summary>
    public float spawnInterval = 1f;
    /// <summary>
    /// Centre for wanderer counter resets, which draw from spawnIntervalConst - 15 to
    /// spawnIntervalConst + 5 seconds.
    /// </summary>
    public float spawnIntervalConst = 1f;
    public bool spawnDuringDay = true;
    public bool spawnDuringNight = true;
    public List<Object> objectsToSpawn;
    public bool spawnInOrder;
    public bool intervalBasedOnTOD;
    public float intervalTOD;

    public float animationSpeed = 1f;

    /// <summary>
    /// Range of x offsets from playerPos for the non-spell destination; yDest does the same for y.
    /// </summary>
    public Vector2 xDest = new Vector2(-20f, 20f);
    public Vector2 yDest = new Vector2(-20f, 20f);

    public Vector3 playerPos;
    public bool useAlternatePos;
    public Transform alternateTransform;

    public Vector3 startPos;
    public Vector3 destPos;
    /// <summary>
    /// Per-object jitter added to destPos when setting each FleeController's destination.
    /// </summary>
    public Vector2 destVarPos;

    public GameObject player;
    public PlayerController playerController;
    public GameObject particleContianer;
    public CombatAbilities combatAbilities;

    public int timesToSpawn;
    public bool removeCloneName;
    public bool spawnOneAtATime;
    public bool areaSpawn;
    public bool asSpell;
    public bool startAtZero;
    public SpellBase thisSpell;

    /// <summary>
    /// Travel time of the last object in a burst, used by spell mode to delay the attack until it
    /// arrives.
    /// </summary>
    public float reachCount;

    public bool playAudio = true;
    public float distanceScale = 1f;

    public AudioSource myAudioSource;
    public List<AudioClip> spawnerClips;

    public string renderLayer = "Tops";
    /// <summary>
    /// When non-empty, indexed by spawnIndex and so needs an entry for every prefab; when empty,
    /// renderLayer applies to all. renderNums and renderNum work the same way.
    /// </summary>
    public List<string> renderLayers = new List<string>();
    public int renderNum = 100;
    public List<int> renderNums = new List<int>();

    public string effectName = "";
    public bool attemptEnd = true;
    public float endDelayTime = 0.75f;

    [Header("WANDERERS")]
    public bool isWanderer = false;
    public int wandererMax = 20;
    public bool spawnPositionsFromList;
    public bool spawnInEnvironment = true;
    public List<Transform> spawnPositions;

    /// <summary>
    /// Last spawn point picked from spawnPositions; wanderer setup reads its position and uses its
    /// siblings as the path.
    /// </summary>
    public GameObject chosenPosition;
    public bool applyEffect;
    public Collider2D myBounds;

    private void Start()
    {
        if (!asSpell)
        {
            // Spell spawners skip this lookup, so player must already be set if SpawnObject reads
            // its position.
            player = Tracker.ST.player;
            playerController = Tracker.ST.playerController;
        }

        if (spawnInterval != .75f)
        {
            // The int overload returns 0 to 4, so the first burst comes after a whole number of
            // seconds.
            spawnInterval = Random.Range(0, 5);
        }

        if (startAtZero)
        {
            // Overrides the randomised value so the first Update already fires a burst.
            spawnInterval = 0f;
        }

        particleContianer = SceneController.sceneController.particleContainer;

        //Partial Speeds Sanity Check
        int speedsNeededCount = (objectsToSpawn.Count - spawnSpeeds.Count);
        // If spawnSpeeds is already at least as long, the count is zero or negative and nothing is
        // added.
        for(int i = 0; i < speedsNeededCount; i++)
        {
            spawnSpeeds.Add(0f);
        }
    }

    private void Update()
    {
        // Without spawnInEnvironment the local countdown stands still, so such a spawner fires
        // only from a zero start or via the wanderer counter.
        if (spawnInEnvironment)
            spawnInterval -= Time.deltaTime;

        if (isWanderer)
        {
            // Every wanderer spawner decrements and copies the same counter, so with three active
            // ones it drains three times as fast as real time.
            SceneController.sceneController.thisScene.spwanCounter -= Time.deltaTime;
            spawnInterval = SceneController.sceneController.thisScene.spwanCounter;
        }

        if (spawnInterval <= 0)
        {
            // The coroutine runs across frames on its own, so a new burst can start while an
            // earlier one is still spawning.
            StartCoroutine(SpawnObject());
            if (!intervalBasedOnTOD)
                spawnInterval = Random.Range(20, 50);
            else
                spawnInterval = 1 / Mathf.Clamp((1 - Tracker.ST.dayNightController.sunRotation) * intervalTOD, 0, 100);

            if (isWanderer)
                SceneController.sceneController.thisScene.spwanCounter = Random.Range(spawnIntervalConst - 15f, spawnIntervalConst + 5f);
        }
        // Fades the spawn sound each frame; from the 0.4 set in SpawnObject at full master volume
        // it reaches silence in about 2.3 seconds.
        myAudioSource.volume -= 0.175f * Time.deltaTime;
    }

    IEnumerator SpawnObject()
    {
        // Only wanderer spawners count; others keep 0, so they pass the wandererMax check whenever
        // wandererMax is positive.
        int wandererCount = 0;
        if (isWanderer)
        {
            for(int i = 0; i < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.childCount; i++)
            {
                // Matches the lower-case substring exactly; RegisterWanderer renames each wanderer
                // to its prefab name, so only prefabs named with it are counted.
                if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(i).name.Contains("wanderer"))
                {
                    wandererCount++;
                }
            }
        }

        if (!spawnInOrder)
        {
            // Int overload, so the index runs from 0 to Count - 1.
            spawnIndex = Random.Range(0, objectsToSpawn.Count);
        }
        else
        {
            spawnIndex += 1;
            if (spawnIndex == objectsToSpawn.Count)
            {
                spawnIndex = 0;
            }
        }
        // The clip is chosen by spawnIndex, so a non-empty spawnerClips needs an entry for every
        // prefab.
        if (spawnerClips.Count > 0 && playAudio)
        {
            myAudioSource.clip = spawnerClips[spawnIndex];
            myAudioSource.Play();
            myAudioSource.volume = .4f * Tracker.ST.settingsController.masterSoundVolume;
        }

        if (useAlternatePos)
        {
            playerPos = alternateTransform.position;
        }
        else
        {
            playerPos = player.transform.position;
        }


        if (asSpell)
        {
            // Three objects per clamped skill level: level 4 with cappedLevel 10 gives 12. Spell
            // mode leaves destPos at its current value.
            timesToSpawn = (int)(Mathf.Clamp(thisSpell.skill_Lvl, 1, thisSpell.cappedLevel) * 3);
        }
        else
        {
            // 2 to 10 objects, with a destination offset from playerPos by the xDest and yDest
            // ranges.
            timesToSpawn = Random.Range(2, 11);
            destPos = new Vector3(playerPos[0] + Random.Range(xDest[0], xDest[1]), playerPos[1] + Random.Range(yDest[0], yDest[1]), 0f);
        }

        if (spawnOneAtATime)
        {
            timesToSpawn = 1;
        }

        // Counts down so i == 1 marks the last object, whose travel time sets reachCount.
        for (int i = timesToSpawn; i > 0; i--)
        {
            bool finalSpawn = false;
            // Allowed phases switch spawning on, then disallowed phases switch it off, so a
            // disallowed phase wins when both dayTime and nightTime are set; with neither set
            // nothing spawns.
            if (spawnDuringDay && Tracker.ST.dayNightController.dayTime)
            {
                finalSpawn = true;
            }
            if (spawnDuringNight && Tracker.ST.dayNightController.nightTime)
            {
                finalSpawn = true;
            }
            if (!spawnDuringDay && Tracker.ST.dayNightController.dayTime)
            {
                finalSpawn = false;
            }
            if (!spawnDuringNight && Tracker.ST.dayNightController.nightTime)
            {
                finalSpawn = false;
            }

            

            

            if (finalSpawn)
            {
                // Each wait is under 1/timesToSpawn seconds, so 10 objects spread over at most
                // about one second of scaled time.
                yield return new WaitForSeconds(Random.Range(0f, 1f/(timesToSpawn)));
                startPos = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f);

                // List positions are absolute and replace the small offset just drawn.
                if (spawnPositionsFromList)
                {
                    chosenPosition = spawnPositions[Random.Range(0, spawnPositions.Count)].transform.gameObject;
                    startPos = chosenPosition.transform.position;
                }

                if (asSpell)
                {
                    destVarPos[0] = Random.Range(-.5f, .5f);
                    destVarPos[1] = Random.Range(-.5f, .5f);
                }
                else
                {
                    // Int overload, so each offset is a whole number from -5 to 4.
                    destVarPos[0] = Random.Range(-5, 5);
                    destVarPos[1] = Random.Range(-5, 5);
                }

                // With spawnPositionsFromList this adds an absolute point to playerPos; the object
                // is moved to startPos right after it is created.
                Vector3 spawnPos = playerPos + startPos;

                if (areaSpawn)
                {
                    // Area spawns take a random point in myBounds instead of the player-relative
                    // position.
                    spawnPos = GF.RandomPointInBounds(myBounds.bounds);
                }

                // The count is taken once before the loop, so every object in the burst is
                // compared against the same starting count.
                if(wandererCount < wandererMax)
                {
                    // The as cast yields null unless the entry is a GameObject prefab.
                    GameObject newObject = Instantiate(objectsToSpawn[spawnIndex], spawnPos, Quaternion.identity) as GameObject;
                    if (removeCloneName)
                        newObject.name = objectsToSpawn[spawnIndex].name;

                    if (spawnPositionsFromList)
                    {
                        newObject.transform.position = startPos;
                    }
                    FleeController flee = newObject.GetComponent<FleeController>();
                    SpriteRenderer mySprite = newObject.GetComponent<SpriteRenderer>();

                    if (animationSpeed != 1f)
                    {
                        // Only set when changed, so prefabs without an Animator work at the
                        // default speed.
                        newObject.GetComponent<Animator>().speed = animationSpeed;
                    }

                    newObject.transform.localScale *= distanceScale;

                    // Wanderer sprites keep their prefab sorting.
                    if (!isWanderer)
                    {
                        if (renderLayers.Count == 0)
                        {
                            mySprite.sortingLayerName = renderLayer;
                        }
                        else
                        {
                            mySprite.sortingLayerName = renderLayers[spawnIndex];
                        }
                        if (renderNums.Count == 0)
                        {
                            mySprite.sortingOrder = renderNum;
                        }
                        else
                        {
                            mySprite.sortingOrder = renderNums[spawnIndex];
                        }
                    }

                    float addedSpeed = 0f;
                    // Start padded spawnSpeeds, so this index exists for every prefab.
                    if (spawnSpeeds[spawnIndex] != 0f)
                    {
                        addedSpeed = spawnSpeeds[spawnIndex];
                    }
                    if (flee != null)
                    {
                        flee.destPos = new Vector3(destPos[0] + destVarPos[0], destPos[1] + destVarPos[1], 0f);

                        if (asSpell)
                        {
                            // Spell objects draw 6 to 15 before the extra speed; the sum is
                            // clamped, so 14 + 90 with maxSpeed 100 becomes 100.
                            flee.speed = Mathf.Clamp(Random.Range(6f, 15f) + addedSpeed, minSpeed, maxSpeed);
                        }
                        else
                        {

                            flee.speed = Mathf.Clamp(Random.Range(randomMin, randomMax) + addedSpeed, minSpeed, maxSpeed);
                        }
                    }
                    

                // Non-list spawns go under the particle container; list-based wanderers go under
                // the townsfolk container that SpawnObject counts, and list-based non-wanderers
                // stay unparented.
                if (!spawnPositionsFromList)
                    {
                        newObject.transform.SetParent(particleContianer.transform);
                    }
                    else if (isWanderer)
                    {
                        newObject.transform.SetParent(SceneController.sceneController.containerDataHandler.townsfolkContainerTransform);
                    }


                    // Compares the computed spawnPos, not the possibly moved transform, against
                    // destPos.
                    if (spawnPos[0] > destPos.x)
                    {
                        mySprite.flipX = true;
                    }
                    else
                    {
                        mySprite.flipX = false;
                    }

                    if (i == 1 && flee != null)
                    {
                        // Seconds to reach destPos, ignoring z: 6 units at speed 12 gives 0.5. If
                        // the last iteration spawns nothing, the previous value stays.
                        reachCount = Vector2.Distance(newObject.transform.position, destPos) / flee.speed;
                    }

                    if (isWanderer)
                    {
                        // Set before SetWandererOnPath, which may replace it with the reversed
                        // path's first point.
                        newObject.GetComponent<EntityController>().pos = chosenPosition.transform.position;
                        RegisterWanderer(newObject);
                        SetWandererOnPath(newObject);
                    }
                }
                
            }
        }
        if (asSpell)
        {
            // Waits for the last object to arrive, shakes the camera and hands the spell to
            // CombatAbilities, then after 2 more seconds removes the spawner.
            yield return new WaitForSeconds(reachCount);
            CameraShake.Shake(0.3f, 0.04f);
            StartCoroutine(combatAbilities.DelayMagicAttack(thisSpell, 0f, effectName, applyEffect, attemptEnd, endDelayTime));
            yield return new WaitForSeconds(2f);
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Renames the instance to its prefab name, dropping the clone suffix, copies its start
    /// position into the wanderer record, resets path progress and adds it to the scene's wanderer
    /// list, creating the list on first use.
    /// </summary>
    private void RegisterWanderer(GameObject instance)
    {
        WandererController wanderer = instance.GetComponent<EntityController>().wandererController;
        instance.name = objectsToSpawn[spawnIndex].name;

        wanderer.locX = instance.transform.position.x;
        wanderer.locY = instance.transform.position.y;
        wanderer.amountAlongPath = 0;
        wanderer.wandererName = instance.name;

        if (SceneController.sceneController.thisScene._wandererControllers == null)
        {
            SceneController.sceneController.thisScene._wandererControllers = new List<WandererController>();
        }

        SceneController.sceneController.thisScene._wandererControllers.Add(wanderer);
    }

    /// <summary>
    /// Builds the path from every child of chosenPosition's parent in hierarchy order, filling
    /// pathX, pathY and myPath together, then on a coin flip reverses all three and moves the
    /// entity to the reversed start, the last child.
    /// </summary>
    private void SetWandererOnPath(GameObject instance)
    {
        // 0 or 1, since the int overload excludes 2.
        int whichWay = Random.Range(0, 2);
        EntityController entityController = instance.GetComponent<EntityController>();
        for(int i = 0; i < chosenPosition.transform.parent.transform.childCount; i++)
        {
            entityController.wandererController.pathX.Add(chosenPosition.transform.parent.transform.GetChild(i).transform.position.x);
            entityController.wandererController.pathY.Add(chosenPosition.transform.parent.transform.GetChild(i).transform.position.y);
            entityController.myPath.Add(chosenPosition.transform.parent.transform.GetChild(i).transform.position);

            entityController.wandererController.amountAlongPath = 0;
            entityController.wandererController.wanderer = true;
        }
        if (whichWay == 1)
        {
            entityController.wandererController.pathX.Reverse();
            entityController.wandererController.pathY.Reverse();
            entityController.myPath.Reverse();
            entityController.pos = entityController.myPath[0];
            entityController.transform.position = entityController.pos;
        }
    }
}
