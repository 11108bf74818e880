/*
 * Spawns monsters into a scene over game time. Setup builds a weighted pool of inactive template
 * objects from the names allowed by the spawn rule areas. It then spawns the monsters that would
 * have appeared since the scene last recorded its time. Update advances spawnCounter with game
 * time and calls SpawnMonster once per dungeonSpawnInterval. Spawned monsters are parented to this
 * object, whose child count caps the total at maxMonsters. Update and SpawnMonster rely on the
 * references, pool and scene that Setup fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpawnController : MonoBehaviour
{
    public Database database;
    public SceneController sceneController;
    /// <summary>
    /// Monster names merged without duplicates from every spawn rule area in Setup; entries already
    /// present are kept.
    /// </summary>
    public List<string> availableToSpawn;
    public int maxMonsters;
    public int dungeonSpawnInterval = 0;
    public float spawnCounter = 0;
    /// <summary>
    /// Weighted pool: each template appears as many times as its spawnRate, so a spawnRate of 3
    /// against 1 gives a 3 in 4 chance per pick.
    /// </summary>
    public List<GameObject> spawnChooser;
    public GameObject spawnPrefab;
    public GameObject selectedToSpawn;
    public DayNightController dnController;
    public SceneBase thisScene;
    public List<SpawnRules> spawnRuleAreas;
    /// <summary>
    /// Game time elapsed since the scene last recorded its time, minus accelerated time; set in
    /// Setup.
    /// </summary>
    private float globalTimeDiff;


    public void Setup()
    {
        database = Tracker.ST.database;
        sceneController = SceneController.sceneController;
        dnController = Tracker.ST.dayNightController;
        for (int j = 0; j < spawnRuleAreas.Count; j++)
        {
            for (int i = 0; i < spawnRuleAreas[j].whoCanSpawnHere.Count; i++)
            {
                if (!availableToSpawn.Contains(spawnRuleAreas[j].whoCanSpawnHere[i]))
                {
                    availableToSpawn.Add(spawnRuleAreas[j].whoCanSpawnHere[i]);
                }
            }
        }
        if (availableToSpawn != null)
        {
            foreach (var monster in availableToSpawn)
            {
                bool isReserved = false;
                Vector3 spawnLocation = new Vector3(10000, 10000, -1);
                GameObject spawned = null;
                // A reserve object with the same name is used as the template directly, with no
                // copy; if several match, the last one wins.
                for (int j = 0; j < sceneController.spawnEntities.reserveMonsters.Count; j++)
                {
                    if (sceneController.spawnEntities.reserveMonsters[j].name == monster)
                    {
                        isReserved = true;
                        spawnPrefab = sceneController.spawnEntities.reserveMonsters[j];
                        spawned = spawnPrefab;
                    }
                }
                if (!isReserved)
                {
                    spawnPrefab = Resources.Load("Prefabs/Monsters/" + monster) as GameObject;
                    // The buffer is turned off on the loaded prefab before Instantiate, so the
                    // copy starts with it off. The copy is placed far from play, at 10000, 10000.
                    spawnPrefab.GetComponent<EntityStats>().myBuffer.SetActive(false);
                    spawned = Instantiate(spawnPrefab, spawnLocation, Quaternion.identity) as GameObject;
                }
                spawned.name = monster;
                FeatController fc = spawned.GetComponent<FeatController>();
                // Templates stay inactive; SpawnMonster clones them and activates each clone only
                // after it is configured.
                spawned.SetActive(false);
                for (int j = 0; j < fc.spawnRate; j++)
                {
                    spawnChooser.Add(spawned);
                }
            }
        }
        thisScene = sceneController.thisScene;
        globalTimeDiff = (float)dnController.globalTime - thisScene.oldSceneGlobalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
        int monsterCounter = 0;
        // Counts children whose names do not end in d. Names from AssignName end in /Spawned, so
        // this counts the monsters not made by this controller.
        for (int i = 0; i < transform.childCount; i++)
        {
            string stringToCheck = transform.GetChild(i).name;
            if (stringToCheck.Substring(stringToCheck.Length - 1) != "d")
            {
                monsterCounter++;
            }
        }
        bool PreTime = false;

        // RoundToInt receives an already truncated integer, so a maxMonsters of 5 gives 2.
        // Catch-up spawning needs at most that many counted monsters, room under maxMonsters and a
        // positive interval.
        if (monsterCounter <= Mathf.RoundToInt(maxMonsters/2) && transform.childCount < maxMonsters && dungeonSpawnInterval > 0)
        {
            PreTime = true;
        }
        if (PreTime)
        {
            // One spawn per full interval elapsed: an interval of 2 and a globalTimeDiff of 7.5
            // run at 2, 4 and 6, giving three spawns, each still capped by maxMonsters.
            for (int spawnTime = dungeonSpawnInterval; spawnTime <= globalTimeDiff; spawnTime += dungeonSpawnInterval)
            {
                SpawnMonster();
            }
        }

        // Records the current time, excluding accelerated time, so the next Setup for this scene
        // measures from here.
        thisScene.oldSceneGlobalTime = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
        if (PreTime)
        {
            // Carries the partial interval into the live counter: 7.5 % 2 leaves 1.5, so the next
            // spawn comes after 0.5 more. Without catch-up, the counter keeps its value.
            spawnCounter = globalTimeDiff % dungeonSpawnInterval;
        }
    }
    void Update()
    {
        // While camping, the counter only advances when the time controller is advancing time.
        if (Tracker.ST.toggleLight.camping)
        {
            if (!Tracker.ST.timeController.timeAdvancing)
            {
                return;
            }
        }
        // Each second adds timeMultiplier divided by secondsInDay, so with secondsInDay 600 and a
        // multiplier of 1, an interval of 1 takes 600 seconds. The counter grows even when the
        // interval is 0.
        spawnCounter += ((Time.deltaTime / dnController.secondsInDay) * dnController.timeMultiplier);


        if (dungeonSpawnInterval == 0)
        {
            return;
        }
        if (spawnCounter > dungeonSpawnInterval)
        {
            if (transform.childCount < maxMonsters)
            {
                SpawnMonster();
            }
            // Reset to 0 whether or not a monster spawned, so a full scene waits a whole interval
            // after a slot frees.
            spawnCounter = 0;
        }
    }
    public void SpawnMonster()
    {
        if (transform.childCount >= maxMonsters)
        {
            return;
        }
        int monsterIndex = Random.Range(0, spawnChooser.Count);
        int areaIndex = Random.Range(0, spawnRuleAreas.Count);
        int escapeReg = 0;
        // Random.Range returns 0 on empty ranges, so the draws above are harmless, and nothing is
        // indexed before this check.
        if (spawnRuleAreas.Count==0||spawnChooser.Count==0)
        {
            return;
        }
        // Redraws the area until it lists the chosen monster's name, giving up after 100 tries and
        // then using the last area drawn.
        while(!spawnRuleAreas[areaIndex].whoCanSpawnHere.Contains(spawnChooser[monsterIndex].name)&&escapeReg<100)
        {
            areaIndex = Random.Range(0, spawnRuleAreas.Count);
            escapeReg++;
        }
        List<Vector3Int> availableTiles = spawnRuleAreas[areaIndex].availableTiles;
        int spawnPosIndex = Random.Range(0, availableTiles.Count);
        selectedToSpawn = spawnChooser[monsterIndex];
        GameObject monster = null;

        // The clone of an inactive template starts inactive, so it is positioned at depth -1 and
        // configured before SetActive(true).
        monster = Instantiate(selectedToSpawn, availableTiles[spawnPosIndex], Quaternion.identity) as GameObject;
        monster.transform.position = new Vector3(availableTiles[spawnPosIndex].x, availableTiles[spawnPosIndex].y, -1);
        EntityController ec = monster.GetComponent<EntityController>();

        ec.GenerateSpawnables();
        Destroy(ec.combatController);
        ec.enabled = true;
        ec.entityStats.myBuffer.SetActive(false);
        monster.gameObject.transform.GetChild(0).gameObject.layer = 14;
        monster.name = AssignName(spawnChooser[monsterIndex].name);
        // Parenting makes the monster count toward childCount, and so toward maxMonsters.
        monster.transform.SetParent(transform);
        monster.SetActive(true);
        // The lookup lists are kept parallel: the entity state and its name are added at the same
        // index, and the state also records the name.
        thisScene._lookup_entities.Add(ec.entityState);
        thisScene._lookup_entityNames.Add(monster.name);
        thisScene._lookup_entities[thisScene._lookup_entities.Count-1]._lookup_entityName = monster.name;
        ec.entityStats.AddSpot();
    }
    string AssignName(string initialName)
    {
        // Example: Goblin with the iterator at 12 gives Goblin/12/Spawned and moves the shared
        // iterator to 13, so names stay distinct across spawns.
        string retName = initialName + "/" + database._numberIterator.ToString() + "/Spawned";
        database._numberIterator++;
        return retName;
    }
    /// <summary>
    /// Spawns a named prefab at spawnLoc outside the pool: the result is not parented, renamed or
    /// added to the scene lookups. The call also resets the player's combatSafety to 0.
    /// </summary>
    public EntityController SpawnNewMonster(string monsterName, Vector3 spawnLoc)
    {
        GameObject monster = null;
        monster = Instantiate(Resources.Load("Prefabs/Monsters/" + monsterName), spawnLoc, Quaternion.identity) as GameObject;
        EntityController ec = monster.GetComponent<EntityController>();
        ec.GenerateSpawnables();
        Tracker.ST.playerController.combatSafety = 0;
        return ec;
    }
}
