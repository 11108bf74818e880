/*
 * Builds a scene's heroes, monsters and triggers from marker objects placed as children of this
 * object and from the saved per-scene lookups in the database. On a scene's first load, Start
 * spawns straight from each marker and records the trigger names. On later loads it first records
 * markers that the saved lookups lack, then respawns monsters from the parallel _lookup_entities
 * and _lookup_entityNames lists and heroes from the parallel _lookup_heroes, _lookup_heroNames and
 * hero location lists, and shows or hides triggers by name. Monsters on a first load and recorded
 * entities on later loads are cloned from hidden reserve instances kept per type name, and each
 * kept entity takes the next sorting order. SpawnCharacter reuses the same scratch fields to place
 * one hero on demand and bind it to its hero base and saved state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SpawnEntites : MonoBehaviour
{
    public Database database;
    /// <summary>
    /// Parent for spawned monsters; in Awake, when not in combat and a container data handler
    /// exists, it is replaced by that handler's entity container.
    /// </summary>
    public GameObject entityContainer;
    public GameObject heroContainer;
    public GameObject triggerContainer;

    public SceneController sceneController;

    /// <summary>
    /// Scratch fields overwritten by every spawn in Start and SpawnCharacter: the prefab last
    /// loaded, the instance last created and that instance's first child, which is treated as its
    /// shadow.
    /// </summary>
    public GameObject spawnPrefab;
    public GameObject entityToSpawn;
    public GameObject entityShadow;

    public SpawnController spawnController;
    public SpriteRenderer renderSet;
    /// <summary>
    /// Position for the current spawn; z is set to -1 before each use, whichever source gives x and
    /// y.
    /// </summary>
    private Vector3 spawnLoc;

    /// <summary>
    /// Hidden template instances, one per type name with the "(Clone)" suffix cut off, and their
    /// EntityControllers at the same indexes; later spawns of that type clone the template rather
    /// than the prefab.
    /// </summary>
    public List<GameObject> reserveMonsters;
    public List<EntityController> reserveMonstersEC;

    /// <summary>
    /// Sorting order handed to the next spawned entity and then incremented, so the first spawn
    /// draws at 2, the second at 3, and so on across Start and SpawnCharacter.
    /// </summary>
    private int sortIncrementer = 2;

    /// <summary>
    /// Outside combat, binds to the scene controller singleton and the tracker's database. In
    /// combat nothing is assigned here, so Start and SpawnCharacter use whatever these fields
    /// already hold.
    /// </summary>
    private void Awake()
    {
        if (SceneController.sceneController.inCombat == false)
        {
            if (SceneController.sceneController.containerDataHandler != null)
            {
                // This is where we get the entities
                entityContainer = SceneController.sceneController.containerDataHandler.entityContainerTransform.gameObject;
            }
            database = Tracker.ST.database;
            sceneController = SceneController.sceneController;
        }
    }

    private void Start()
    {
        // Deactivating this object hides the child markers; Start keeps running to its end and
        // still reads the markers' names and positions through transform.
        gameObject.SetActive(false);
        // The branch depends on the scene record already held by the scene controller: false means
        // the saved lookups drive the spawns, true means the markers themselves do.
        if (sceneController.thisScene.firstTimeLoad == false)
        {
            // Fetches the database's scene record for this scene name; every lookup read and
            // extended below belongs to that record.
            sceneController.thisScene = Parser.GetScene(database._lookupScene, sceneController.sceneName);
            for (int e = 0; e < transform.childCount; e++)
            {
                // An uppercase first letter marks a monster marker. For these, a "/Petrified"
                // suffix is dropped from the name before the hero lookup check.
                bool monster = char.IsUpper(transform.GetChild(e).name[0]);
                string checkName = transform.GetChild(e).name;

                if (monster)
                {
                    // For an uppercase marker named "A-1/Petrified", checkName becomes "A-1"; any
                    // other second segment leaves the full name.
                    string[] splitString = transform.GetChild(e).name.Split('/');
                    if (splitString.Length > 1)
                    {
                        if (splitString[1] == "Petrified")
                        {
                            checkName = splitString[0];
                        }
                    }
                }

                // Records only monster markers whose names contain '-' and are not yet in the
                // saved lookups, which hold the full marker names. This lets markers added after
                // the first visit still be saved.
                if (sceneController.thisScene._lookup_entityNames.Contains(transform.GetChild(e).name) == false && checkName.Contains("-"))
                {
                    bool petrified = false;
                    Transform monsterTransform = transform.GetChild(e);
                    string[] monsterInformation = monsterTransform.gameObject.name.Split('/'); // 1) name 2) Petrified 3) Brute 4) bruteforce
                    // Index 2 of the split name is checked for "Petrified" or "Brute". With
                    // "Brute", index 3 is parsed by GF.FixParse into forcedBrute and the combat
                    // brute factor becomes 1 plus that value, so a parsed 0.5 gives 1.5.
                    if (monsterInformation.Length > 2)
                    {
                        if (monsterInformation[2] == "Petrified")
                        {
                            petrified = true;
                        }
                    }


                    // A temporary instance of the monster prefab supplies a fresh EntityState. The
                    // state is kept in the scene lookups and the instance is destroyed at the end
                    // of this block. The first name segment must match a prefab under
                    // Prefabs/Monsters.
                    GameObject tempSpawn = Instantiate(Resources.Load("Prefabs/Monsters/" + monsterInformation[0]) as GameObject, Vector3.zero, Quaternion.identity);
                    EntityController tempEC = tempSpawn.gameObject.GetComponent<EntityController>();
                    tempEC.entityState.petrified = petrified;
                    if (monsterInformation.Length > 2)
                    {
                        if (monsterInformation[2] == "Brute")
                        {
                            tempEC.entityState.forcedBrute = GF.FixParse(monsterInformation[3]);
                            tempEC.combatController.brute = 1f + tempEC.entityState.forcedBrute;
                        }
                    }

                    // Monster facing comes from the marker's scale: a negative local x scale means
                    // flipped.
                    tempEC.mySpriteRenderer.flipX = transform.GetChild(e).transform.localScale.x < 0;
                    tempEC.entityState._lookup_entityFlipX = tempEC.mySpriteRenderer.flipX;


                    // Removed from sceneController.allEntities, if present there, since this
                    // instance is destroyed below.
                    sceneController.allEntities.Remove(tempEC);

                    // _lookup_entities and _lookup_entityNames are parallel: the state is appended
                    // here and its name next, and the name, x and y are then written to the last
                    // element, which is that state.
                    sceneController.thisScene._lookup_entities.Add(tempEC.entityState);

                    string monsterName = monsterTransform.name;
                    sceneController.thisScene._lookup_entities[sceneController.thisScene._lookup_entities.Count - 1]._lookup_entityName = monsterName;
                    sceneController.thisScene._lookup_entityNames.Add(monsterName);
                    sceneController.thisScene._lookup_entities[sceneController.thisScene._lookup_entities.Count - 1]._lookup_entityLocX = monsterTransform.transform.position.x;
                    sceneController.thisScene._lookup_entities[sceneController.thisScene._lookup_entities.Count - 1]._lookup_entityLocY = monsterTransform.transform.position.y;

                    Destroy(tempSpawn);
                }

                // Heroes are markers whose checkName has no '-' and is not yet listed in the
                // scene's hero names, checked against the freshly fetched record's firstTimeLoad
                // flag.
                if (sceneController.thisScene._lookup_heroNames.Contains(checkName) == false && checkName.Contains("-") == false && sceneController.thisScene.firstTimeLoad == false)
                {
                    bool petrified = false;
                    string[] heroInfo = transform.GetChild(e).name.Split('/'); // 1) name 2) Petrified

                    if (heroInfo.Length > 1)
                    {
                        if (heroInfo[1] == "Petrified")
                        {
                            petrified = true;
                        }
                    }

                    // Hero Check
                    HeroBase hero = Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, heroInfo[0]);
                    // Heroes marked waiting or at the kiosk are not recorded, and neither is a
                    // hero whose party member name equals the full marker name.
                    if (hero.waiting == false && hero.atKiosk == false)
                    {
                        bool active = false;
                        for (int a = 0; a < Tracker.ST.partyController.partyMembers.Count; a++)
                        {
                            if (Tracker.ST.partyController.partyMembers[a].name == transform.GetChild(e).name)
                            {
                                active = true;
                            }
                        }
                        if (active == false)
                        {
                            // A hero base without a state gets a new one; that same object is then
                            // held by both the hero base and the scene's _lookup_heroes list, so
                            // changes through either are seen by both.
                            if (hero.entityState == null)
                            {
                                hero.entityState = new EntityState();
                            }
                            hero.entityState.petrified = petrified;
                            // The four hero lists are appended together and stay index-aligned;
                            // the name stored is the hero base's originalName, not the marker
                            // name.
                            SceneController.sceneController.thisScene._lookup_heroes.Add(hero.entityState);
                            SceneController.sceneController.thisScene._lookup_heroLocX.Add(transform.GetChild(e).transform.position.x);
                            SceneController.sceneController.thisScene._lookup_heroLocY.Add(transform.GetChild(e).transform.position.y);
                            hero.entityState._lookup_entityLocX = transform.GetChild(e).transform.position.x;
                            hero.entityState._lookup_entityLocY = transform.GetChild(e).transform.position.y;
                            SceneController.sceneController.thisScene._lookup_heroNames.Add(hero.originalName);
                            // Hero facing is read from the marker's SpriteRenderer flipX, unlike
                            // monsters, whose facing comes from scale.
                            hero.entityState._lookup_entityFlipX = transform.GetChild(e).GetComponent<SpriteRenderer>().flipX;
                        }
                    }
                }
            }

            // Respawns each recorded entity not flagged removedAfterCombat. Only names holding a
            // '/' are spawned; the part before the first '/' picks the prefab, and a '_' in that
            // part sends the load to Prefabs/Monsters instead of Prefabs/Characters.
            for (int a = 0; a < sceneController.thisScene._lookup_entityNames.Count; a++)
            {
                if (sceneController.thisScene._lookup_entities[a].removedAfterCombat == false)
                {
                    var entName = sceneController.thisScene._lookup_entityNames[a];
                    var splitString = entName.Split('/'); // 1) name 2) Petrified
                    if (splitString.Length > 1)
                    {
                        // IndexOf returns the first entry with this name, which is a itself unless
                        // an earlier entry has the same name; position, facing and state are all
                        // read from that entry.
                        var entityIndex = sceneController.thisScene._lookup_entityNames.IndexOf(entName);
                        spawnLoc = new Vector3(sceneController.thisScene._lookup_entities[entityIndex]._lookup_entityLocX, sceneController.thisScene._lookup_entities[entityIndex]._lookup_entityLocY, -1);

                        var rawName = splitString[0];

                        //
                        // What is this hero or monster?
                        //
                        var heroOrMonster = rawName.Split('_');
                        string folderType = "Characters";
                        if (heroOrMonster.Length > 1)
                        { folderType = "Monsters"; }

                        var allGood = false;
                        int sID = 0;
                        // Looks for a hidden reserve of this type by name; if several match, the
                        // last index wins.
                        for (int s = 0; s < reserveMonsters.Count; s++)
                        {
                            if (reserveMonsters[s].name == splitString[0])
                            {
                                allGood = true;
                                sID = s;
                            }
                        }

                        EntityController entityController = null;
                        if (allGood == false)
                        {
                            // we have to spawn it for the first time
                            if (Resources.Load("Prefabs/" + folderType + "/" + splitString[0]) != null)
                            {
                                spawnPrefab = Resources.Load("Prefabs/" + folderType + "/" + splitString[0]) as GameObject;

                                // do custom name stuff
                                EntityStats tempESA0 = spawnPrefab.GetComponent<EntityStats>();
                                // Resources.Load returns the prefab asset, so these calls act on
                                // the asset rather than an instance, and instances made from it
                                // afterwards start with myBuffer inactive.
                                tempESA0.myBuffer.SetActive(false);
                                tempESA0.AddSpot();
                            }
                            entityToSpawn = Instantiate(spawnPrefab, spawnLoc, spawnPrefab.transform.rotation);
                            CombatController tempCC = entityToSpawn.GetComponent<CombatController>();
                            tempCC.entityStats.AssignTraits();
                            // Unity names a clone after its source with "(Clone)" appended;
                            // cutting at the first '(' leaves the bare prefab name that the
                            // reserve search compares against.
                            splitString = entityToSpawn.name.Split('(');
                            entityToSpawn.name = splitString[0];

                            // Create the original
                            entityToSpawn.SetActive(false);
                            // The first instance becomes the inactive reserve template, stored
                            // with its EntityController at matching indexes and taken out of
                            // allEntities; the visible entity is a clone of it.
                            reserveMonsters.Add(entityToSpawn);
                            reserveMonstersEC.Add(tempCC.entityController);
                            sceneController.allEntities.Remove(tempCC.entityController);

                            // after adding the reserve character to the monster, spawn yet another one
                            entityToSpawn = Instantiate(entityToSpawn, spawnLoc, spawnPrefab.transform.rotation);
                            entityToSpawn.SetActive(true);

                            entityController = entityToSpawn.GetComponent<EntityController>();
                            entityController.mySpriteRenderer.flipX = sceneController.thisScene._lookup_entities[entityIndex]._lookup_entityFlipX;
                            // The controller receives the scene's saved EntityState object itself,
                            // so runtime changes to it land in the scene lookup.
                            entityController.entityState = sceneController.thisScene._lookup_entities[entityIndex];
                            entityController.GenerateSpawnables();
                            if (entityController.entityStats.isMonster)
                            {
                                entityController.entityStats.AddSpot();
                            }

                            // The reserve's facing is matched to the saved state's facing.
                            tempCC.entityController.mySpriteRenderer.flipX = entityController.entityState._lookup_entityFlipX;
                        }
                        else
                        {
                            // The reserve is inactive, so this clone starts inactive; it is only
                            // activated after its facing, saved state and spawnables are set.
                            entityToSpawn = Instantiate(reserveMonsters[sID], spawnLoc, spawnPrefab.transform.rotation);
                            entityController = entityToSpawn.GetComponent<EntityController>();
                            entityController.mySpriteRenderer.flipX = sceneController.thisScene._lookup_entities[entityIndex]._lookup_entityFlipX;
                            entityController.entityState = sceneController.thisScene._lookup_entities[entityIndex];
                            entityController.GenerateSpawnables();
                            entityToSpawn.SetActive(true);
                        }

                        // The first child of each spawned entity is taken as its shadow and put on
                        // layer 14; the entity gets the full recorded name, '/' segments included,
                        // and the shadow that name plus "Shadow".
                        entityShadow = entityToSpawn.gameObject.transform.GetChild(0).gameObject;
                        entityToSpawn.name = sceneController.thisScene._lookup_entityNames[a];
                        entityShadow.name = sceneController.thisScene._lookup_entityNames[a] + "Shadow";
                        entityShadow.layer = 14;
                        entityToSpawn.transform.parent = entityContainer.transform;


                        // The sorting counter advances for every entity spawned in this loop, even
                        // when no controller was found to receive the order.
                        if (entityController)
                        {
                            entityController.mySpriteRenderer.sortingOrder = sortIncrementer;
                        }

                        sortIncrementer++;
                    }
                     // ----- END OF COMBAT ENEMY SPAWN
                }
            }

            // Spawns each recorded hero that has no object of that name under heroContainer and no
            // party member of that name.
            for (int a = 0; a < sceneController.thisScene._lookup_heroNames.Count; a++)
            {
                if (sceneController.thisScene._lookup_heroNames.Contains(sceneController.thisScene._lookup_heroNames[a]))
                {
                    // Check to see if the Transforms contain this already.
                    bool yesEntityInControllerContainer = false;
                    bool yesEntityInParty = false;
                    for (int i = 0; i < heroContainer.transform.childCount; ++i)
                    {
                        if (heroContainer.transform.GetChild(i).name == sceneController.thisScene._lookup_heroNames[a])
                        {
                            yesEntityInControllerContainer = true;
                            break;
                        }
                    }
                    for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
                    {
                        if (Tracker.ST.partyController.partyMembers[i].name == sceneController.thisScene._lookup_heroNames[a])
                        {
                            yesEntityInParty = true;
                            break;
                        }
                    }
                    if (yesEntityInControllerContainer == false && yesEntityInParty == false)
                    {
                        // finderIndex is the first entry with this name; the position is read at
                        // finderIndex while the state is read at a, which are the same unless
                        // names repeat.
                        var finderIndex = sceneController.thisScene._lookup_heroNames.IndexOf(sceneController.thisScene._lookup_heroNames[a]);

                        // A joined hero that is waiting or at the kiosk is skipped unless a marker
                        // under this object has exactly the hero's name.
                        if (Parser.GetHeroBase(database._heroBaseCollection, sceneController.thisScene._lookup_heroNames[a]).hasJoined)
                        {
                            bool inWaypoints = false;
                            for (int w = 0; w < transform.childCount; w++)
                            {
                                if (transform.GetChild(w).name == sceneController.thisScene._lookup_heroNames[a])
                                {
                                    inWaypoints = true;
                                }
                            }
                            if (inWaypoints == false && (Parser.GetHeroBase(database._heroBaseCollection, sceneController.thisScene._lookup_heroNames[a]).waiting || Parser.GetHeroBase(database._heroBaseCollection, sceneController.thisScene._lookup_heroNames[a]).atKiosk))
                            {
                                continue;
                            }
                        }



                        spawnLoc = new Vector3(sceneController.thisScene._lookup_heroLocX[finderIndex], sceneController.thisScene._lookup_heroLocY[finderIndex], -1);
                        // As above, the changes go to the loaded prefab asset, so the new instance
                        // copies a disabled CombatController and an inactive myBuffer; the
                        // instance's CombatController is disabled again and its EntityController
                        // enabled.
                        spawnPrefab = Resources.Load("Prefabs/Characters/" + sceneController.thisScene._lookup_heroNames[a]) as GameObject;
                        spawnPrefab.GetComponent<EntityStats>().myBuffer.SetActive(false);
                        spawnPrefab.GetComponent<CombatController>().enabled = false;
                        entityToSpawn = Instantiate(spawnPrefab, spawnLoc, spawnPrefab.transform.rotation);

                        var cor = entityToSpawn.GetComponent<CombatController>();

                        // The hero's controller takes the saved state object from _lookup_heroes,
                        // and its facing is restored from that state.
                        cor.entityController.entityState = sceneController.thisScene._lookup_heroes[a];

                        cor.mySpriteRenderer.flipX = cor.entityController.entityState._lookup_entityFlipX;
                        cor.enabled = false;
                        cor.entityController.enabled = true;

                        entityShadow = entityToSpawn.gameObject.transform.GetChild(0).gameObject;

                        entityToSpawn.name = sceneController.thisScene._lookup_heroNames[a];
                        entityShadow.name = sceneController.thisScene._lookup_heroNames[a] + "Shadow";
                        entityShadow.layer = 14;
                        entityToSpawn.transform.parent = heroContainer.transform;

                        cor.mySpriteRenderer.sortingOrder = sortIncrementer;

                        sortIncrementer++;
                    }
                }
            }

            // Each trigger child is hidden when its name is missing from _lookup_triggerNames and
            // shown when listed in _lookup_triggersToEnable; the second check runs last, so a
            // trigger in both cases ends up active. The enable list is created empty when null so
            // Contains can run.
            foreach (Transform tt in triggerContainer.transform)
            {
                if (!sceneController.thisScene._lookup_triggerNames.Contains(tt.gameObject.name))
                {
                    tt.gameObject.SetActive(false);
                }

                if (sceneController.thisScene._lookup_triggersToEnable == null)
                {
                    sceneController.thisScene._lookup_triggersToEnable = new List<string>();
                }

                if (sceneController.thisScene._lookup_triggersToEnable.Contains(tt.gameObject.name))
                {
                    tt.gameObject.SetActive(true);
                }
            }
        }
        else if (sceneController.thisScene.firstTimeLoad == true)
        {
            // Clears the flag on the current scene record and records every trigger name present
            // now; the later-visit branch hides triggers whose names are missing from this list.
            sceneController.thisScene.firstTimeLoad = false;

            foreach (Transform tt in triggerContainer.transform)
            {
                sceneController.thisScene._lookup_triggerNames.Add(tt.gameObject.name);
            }


            // Spawns straight from each marker at its position with z forced to -1. A '_' anywhere
            // in the marker name selects a monster, otherwise a hero; monsters read "Petrified" at
            // split index 2, heroes at index 1.
            for (int i = 0; i < transform.childCount; i++)
            {
                spawnLoc = transform.GetChild(i).gameObject.transform.position;
                spawnLoc[2] = -1;

                bool petrified = false;
                string monsterName = transform.GetChild(i).gameObject.name;
                var gameSplit = monsterName.Split('/'); // 1) name 2) Petrified

                if (gameSplit.Length > 2)
                {
                    if (gameSplit[2] == "Petrified")
                    {
                        petrified = true;
                    }
                }

                string folderType = "Characters";
                if (monsterName.Contains("_"))
                {
                    folderType = "Monsters";
                }

                if (folderType == "Monsters")
                {
                    var allGood = false;
                    int sID = 0;

                    gameSplit = monsterName.Split('/');
                    // Same reserve search as the later-visit branch: match on the first name
                    // segment, last match wins.
                    for (int s = 0; s < reserveMonsters.Count; s++)
                    {
                        if (reserveMonsters[s].name == gameSplit[0])
                        {
                            allGood = true;
                            sID = s;
                        }
                    }

                    if (allGood == false)
                    {
                        if (Resources.Load("Prefabs/" + folderType + "/" + gameSplit[0]) != null)
                        {
                            spawnPrefab = Resources.Load("Prefabs/" + folderType + "/" + gameSplit[0]) as GameObject;

                            // do custom name stuff
                            EntityStats tempESA0 = spawnPrefab.GetComponent<EntityStats>();
                            tempESA0.myBuffer.SetActive(false);
                            tempESA0.AddSpot();
                        }
                        entityToSpawn = Instantiate(spawnPrefab, spawnLoc, spawnPrefab.transform.rotation);
                        CombatController tempCC = entityToSpawn.GetComponent<CombatController>();
                        tempCC.entityStats.AssignTraits();
                        EntityController tempEC = tempCC.entityController;
                        tempEC.enabled = true;
                        tempCC.entityController.entityState.petrified = petrified;



                        // With "Brute" at index 2, index 3 is parsed into forcedBrute and brute
                        // becomes 1 plus it; these values are set on the instance that becomes the
                        // reserve template.
                        if (gameSplit.Length > 2)
                        {
                            if (gameSplit[2] == "Brute")
                            {
                                tempCC.entityController.entityState.forcedBrute = GF.FixParse(gameSplit[3]);
                                tempCC.brute = 1f + tempCC.entityController.entityState.forcedBrute;
                            }
                        }

                        // Strips '/' segments and the "(Clone)" suffix from the instance name so
                        // the reserve's name matches the first marker segment used in the search.
                        monsterName = entityToSpawn.name;
                        gameSplit = monsterName.Split('/'); // 1) name 2) Petrified
                        monsterName = gameSplit[0];
                        gameSplit = monsterName.Split('(');
                        entityToSpawn.name = gameSplit[0];

                        // Create the original
                        entityToSpawn.SetActive(false);
                        reserveMonsters.Add(entityToSpawn);
                        reserveMonstersEC.Add(tempEC);
                        sceneController.allEntities.Remove(tempEC);

                        // after adding the reserve character to the monster, spawn yet another one
                        entityToSpawn = Instantiate(entityToSpawn, spawnLoc, spawnPrefab.transform.rotation);
                        entityToSpawn.SetActive(true);
                        EntityStats tempES = entityToSpawn.GetComponent<EntityStats>();
                        tempES.entityController.GenerateSpawnables();
                        if (tempES.isMonster)
                        {
                            tempES.AddSpot();
                        }

                        // Facing comes from the sign of the marker's local x scale and is also
                        // stored in the clone's state.
                        tempES.entityController.mySpriteRenderer.flipX = transform.GetChild(i).transform.localScale.x < 0;
                        tempES.entityController.entityState._lookup_entityFlipX = tempES.entityController.mySpriteRenderer.flipX;
                    }
                    else
                    {
                        // We already have a original reserve.
                        // set it's flip value
                        reserveMonstersEC[sID].mySpriteRenderer.flipX = transform.GetChild(i).transform.localScale.x < 0;
                        reserveMonstersEC[sID].entityState._lookup_entityFlipX = reserveMonstersEC[sID].mySpriteRenderer.flipX;
                        // The clone is made after the template's facing is set, then gets its own
                        // name, spawnables, petrified flag and any forced brute value from the
                        // marker.
                        entityToSpawn = Instantiate(reserveMonsters[sID], spawnLoc, spawnPrefab.transform.rotation);
                        entityToSpawn.SetActive(true);
                        gameSplit = monsterName.Split('/'); // 1) name 2) Petrified
                        entityToSpawn.name = gameSplit[0];
                        EntityController tempEC = entityToSpawn.GetComponent<EntityController>();
                        tempEC.GenerateSpawnables();
                        tempEC.entityState.petrified = petrified;
                        if (gameSplit.Length > 2)
                        {
                            if (gameSplit[2] == "Brute")
                            {
                                tempEC.entityState.forcedBrute = GF.FixParse(gameSplit[3]);
                                tempEC.combatController.brute = 1f + tempEC.entityState.forcedBrute;
                            }
                        }
                    }
                }
                // We are checking to see if we need to spawn a hero
                else if (folderType == "Characters")
                {
                    petrified = false;
                    var petCheck = transform.GetChild(i).gameObject.name.Split('/'); // 1) name 2) Petrified
                    if (petCheck.Length > 1)
                    {
                        if (petCheck[1] == "Petrified")
                        {
                            petrified = true;
                        }
                    }
                    // myBuffer is set inactive on the prefab asset before instantiating, while
                    // CombatController is disabled only on the new instance.
                    spawnPrefab = Resources.Load("Prefabs/" + folderType + "/" + petCheck[0]) as GameObject;
                    spawnPrefab.GetComponent<EntityStats>().myBuffer.SetActive(false);
                    entityToSpawn = Instantiate(spawnPrefab, spawnLoc, spawnPrefab.transform.rotation);
                    CombatController tempCC = entityToSpawn.GetComponent<CombatController>();
                    tempCC.enabled = false;
                    tempCC.entityController.entityState.petrified = petrified;
                }

                // From here both kinds share the finishing steps: enable the EntityController,
                // take the first child as the shadow, parent and name by kind, then set layer 14
                // and the next sorting order.
                EntityController ec = entityToSpawn.GetComponent<EntityController>();
                ec.enabled = true;
                entityShadow = entityToSpawn.gameObject.transform.GetChild(0).gameObject;

                #region Monsters
                if (folderType == "Monsters")
                {
                    // Monsters keep the full marker name, '/' segments included, which replaces
                    // the name set in the reserve branch; heroes get only the part before the
                    // first '/'.
                    entityToSpawn.name = transform.GetChild(i).gameObject.name;
                    entityToSpawn.transform.parent = entityContainer.transform;
                }
                #endregion

                #region Characters
                else if (folderType == "Characters")
                {
                    var petSplit = transform.GetChild(i).gameObject.name.Split('/'); // 1) name 2) Petrified

                    entityToSpawn.name = petSplit[0];
                    entityToSpawn.transform.parent = heroContainer.transform;

                    // Hero facing is copied from the marker's SpriteRenderer and stored in the
                    // state.
                    ec.mySpriteRenderer.flipX = transform.GetChild(i).gameObject.GetComponent<SpriteRenderer>().flipX;
                    ec.entityState._lookup_entityFlipX = ec.mySpriteRenderer.flipX;
                }
                #endregion

                // The shadow name uses the full marker name for both kinds, even where the
                // entity's own name is shortened.
                entityShadow.name = transform.GetChild(i).gameObject.name + "Shadow";
                entityShadow.layer = 14;


                ec.mySpriteRenderer.sortingOrder = sortIncrementer;
                sortIncrementer++;
            }

            // Create a new scene if the current scene doesn't exist.
            if (Parser.SceneExist(database._lookupScene, sceneController.sceneName) == true)
            {
                sceneController.thisScene = Parser.GetScene(database._lookupScene, sceneController.sceneName);
            }
            else
            {
                sceneController.thisScene = new SceneBase();
                database._lookupScene.Add(sceneController.thisScene);
                sceneController.thisScene.sceneName = sceneController.sceneName;
                // A new record starts with firstTimeLoad set and an oldSceneGlobalTime equal to
                // the day-night global time minus the accelerated time from the game variables.
                sceneController.thisScene.oldSceneGlobalTime = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
                sceneController.thisScene.firstTimeLoad = true;
            }
            // Re-fetches the record by name so thisScene is the database's entry in both cases.
            sceneController.thisScene = Parser.GetScene(database._lookupScene, sceneController.sceneName);
        }

        // These run after either branch, once this visit's entities and scene record are in place.
        triggerContainer.SetActive(true);
        sceneController.containerDataHandler.GetEntityInfo(sceneController.thisScene);
        sceneController.SpawnWanderers();

        if (entityContainer != null)
        {
            spawnController = entityContainer.GetComponent<SpawnController>();
            spawnController.Setup();
        }

        // Autosave stuff
        
        sceneController.FinishedLoading();

        // Autosave needs both the database's autoSave flag and an AutoSave player preference of
        // exactly 1; PlayerPrefs.GetFloat returns 0 for a missing key, so no autosave happens
        // until that preference is stored.
        if (Tracker.ST.database.autoSave == true && PlayerPrefs.GetFloat("AutoSave") == 1)
        {
            print("AUTOAVING!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            Tracker.ST.uiController.loadingScreen.SetActive(false);
            Tracker.ST.database.autoSaving = true;
            Tracker.ST.database._savingOrLoading = "Save";
            Tracker.ST.database.SetSaveIndex(11);
        }
    }

    /// <summary>
    /// Spawns one hero from Prefabs/Characters by name at the given position with z set to -1,
    /// combat disabled and EntityController enabled, and returns the instance. Outside combat it
    /// goes under heroContainer; in combat it stays at the scene root. It overwrites the shared
    /// scratch fields and advances the sorting counter.
    /// </summary>
    public GameObject SpawnCharacter(string thisHero, Vector3 myPosition)
    {
        spawnLoc = myPosition;
        spawnLoc[2] = -1;
        spawnPrefab = Resources.Load("Prefabs/Characters/" + thisHero) as GameObject;
        // As in Start, myBuffer and CombatController are changed on the prefab asset, so the
        // instance starts with both off; the instance's CombatController is disabled again below.
        spawnPrefab.GetComponent<EntityStats>().myBuffer.SetActive(false);
        spawnPrefab.GetComponent<CombatController>().enabled = false;
        entityToSpawn = Instantiate(spawnPrefab, spawnLoc, spawnPrefab.transform.rotation);
        CombatController tempCC = entityToSpawn.GetComponent<CombatController>();
        tempCC.enabled = false;
        tempCC.entityController.enabled = true;
        entityShadow = entityToSpawn.gameObject.transform.GetChild(0).gameObject;
        entityToSpawn.name = thisHero;
        entityShadow.name = thisHero + "Shadow";
        entityShadow.layer = 14;
        if (SceneController.sceneController.inCombat == false)
        {
            entityToSpawn.transform.SetParent(heroContainer.transform);
        }

        tempCC.mySpriteRenderer.sortingOrder = sortIncrementer;
        sortIncrementer++;

        // Get the hero base and assign it
        int heroNum = Parser.GetHeroNum(Tracker.ST.database._heroBaseCollection, thisHero);

        print("********* SPAWN ENTITIES FOR HERO BASE *************: " + thisHero);
        // If the scene lookups hold this hero's name, the matching saved state replaces the hero
        // base's entityState; with several matches the last wins, and with none the hero base
        // keeps its current state.
        for (int a = 0; a < SceneController.sceneController.thisScene._lookup_heroNames.Count; a++)
        {
            if (SceneController.sceneController.thisScene._lookup_heroNames[a] == thisHero)
            {
                Tracker.ST.database._heroBaseCollection[heroNum].entityState = SceneController.sceneController.thisScene._lookup_heroes[a];
            }
        }

        // The instance is linked to the hero base, copies its six enhanced stats and takes its
        // entityState, so the controller and hero base refer to the same state object.
        tempCC.entityStats.heroBase = Tracker.ST.database._heroBaseCollection[heroNum];

        // Assign some temp pStats
        tempCC.entityStats.enhancedSTR = tempCC.entityStats.heroBase.enhancedSTR;
        tempCC.entityStats.enhancedAGI = tempCC.entityStats.heroBase.enhancedAGI;
        tempCC.entityStats.enhancedSPI = tempCC.entityStats.heroBase.enhancedSPI;
        tempCC.entityStats.enhancedMND = tempCC.entityStats.heroBase.enhancedMND;
        tempCC.entityStats.enhancedRES = tempCC.entityStats.heroBase.enhancedRES;
        tempCC.entityStats.enhancedSPD = tempCC.entityStats.heroBase.enhancedSPD;
        tempCC.entityController.entityState = Tracker.ST.database._heroBaseCollection[heroNum].entityState;

        return entityToSpawn;
    }
}
