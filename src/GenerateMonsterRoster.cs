/*
 * Builds the list of monster names to spawn for an encounter and tallies how much monster lore is
 * known from the database collections. The database reference is filled in Start from Tracker.ST,
 * so every method that reads it needs Start to have run first. PreGenerateList sizes a group from
 * the party's level against the monster's level and splits it into main monsters and companions.
 * The lore methods count entries whose amountKnown is at least 1. GenerAllMonsters instantiates
 * one prefab per enemy sprite and sums their traits.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GenerateMonsterRoster : MonoBehaviour
{
    public Database database;
    public List<string> monsterRoster;
    public List<string> specialAttributes;
    public List<string> allyRoster;
    public bool cannotFlee;
    public bool allowUniques;

    int maximumEnemies = 20;
    int numberIterator;
    public string overrideLevel = "";

   

    void Start()
    {
        database = Tracker.ST.database;
    }  
   

    /// <summary>
    /// Returns names for spawning. Main entries are the GameObject name up to the first '(', and a
    /// brute entry has the form name/Brute/value. A nonzero overrrideNum skips all sizing and
    /// returns just that single name, whatever the number.
    /// </summary>
    public List<string> PreGenerateList(FeatController featController, int overrrideNum)
    {
        List<string> thisList = new List<string>();

        string[] monsterName = featController.gameObject.name.Split('(');
        float brutish = featController.entityController.entityState.forcedBrute; //check for a forced brutish form

        if (overrrideNum == 0)
        { 
            //--GENERATE NUMBER OF MONSTERS
            int spawnNumber = Mathf.RoundToInt(Mathf.Clamp(database.partyController.AssessPartyLevelTotal() / featController.entityStats.LVL, 0, 1000)) + Random.Range(-1, 2);
            int spawnNumberOriginal = spawnNumber;
            spawnNumber = Mathf.Clamp(spawnNumber, featController.minSpawnNumber, featController.maxSpawnNumber);

            int companionNumber = 0; //set up the companion number, it must at least be the default primary spawn number after upper/lower caps
            int companionNegation = 0;

            // Every spawn beyond defaultSpawnNumber becomes a companion. For example, a clamped
            // size of 5 with a default of 2 runs three times, giving 3 companions and leaving 2
            // main monsters.
            for (int i = 0; i < Mathf.Clamp(spawnNumber - featController.defaultSpawnNumber, 0, 9999); i++)
            {
                if(spawnNumber > 1)
                {
                    companionNegation++;
                    companionNumber++; //add another companion, since they can be anything, if the minimum required is lower than this number, generation will skip anyway
                }
            }

            spawnNumber = spawnNumber - companionNegation;

            // Continuing the example with requireMinionsPerMain of 1, 2 mains need 2 companions,
            // so 3 companions already satisfies the rule; with 0 companions the clamp would raise
            // the count to 2.
            int requiredCompanions = spawnNumber * featController.requireMinionsPerMain;
            companionNumber = Mathf.Clamp(companionNumber, requiredCompanions, 9999);   //ensures that generation cannot violate the required # of minions

            string monsterMain = ((featController.name).Split('('))[0];

            //--USES MONSTER COMPANIONS IF THERE ARE ANY
            if (featController.monsterCompanions.Count > 0)   //I.E. MAY ONLY VIOLATE DEFAULT SPAWN IF YOU SET COMPANIONS IN THE INSPECTOR
            {
                for (int i = companionNumber; i > 0; i--)   //for the minion number, put in super minons
                {
                    int randomComp = Random.Range(0, featController.monsterCompanions.Count);
                    thisList.Add(featController.monsterCompanions[randomComp]);
                }
            }

            //--ADDS IN DEFAULT ENEMIES
            bool broDetected = false;
            for (int i = spawnNumber; i > 0; i--) //create main monsters
            {
                // Only the first main monster takes the brute form, and only when forcedBrute is
                // greater than 0.
                if(brutish > 0 && !broDetected)
                {
                    thisList.Add(monsterMain + "/" + "Brute" + "/" + brutish);
                    broDetected = true;
                }
                else
                {
                    thisList.Add(monsterMain);
                }
            }
        }
        else
        {
            thisList.Add(monsterName[0]);
        }

        return thisList;
    }

    /// <summary>
    /// Stores the entity's own spawnables list by reference, so later changes to either side show
    /// in both.
    /// </summary>
    public void GenerateMonsterList(EntityController entityController)
    {
        monsterRoster = entityController.entityState.mySpawnables;
    }
    

    /// <summary>
    /// Adds 1 for each known trait of every database entry with this monster name, and 1 each for a
    /// known primary type, secondary type and body. For example, 2 of 3 traits known plus known
    /// type and body gives 4. Passing the same type twice counts it twice.
    /// </summary>
    public float GetLoreBonus(string monsterName, string monsterType, string monsterTypeSecondary, string monsterBody)
    {
        float loreBonus = 0;
        foreach(MonsterBase MB in database._knownMonsters)
        {
            if (MB.monsterName == monsterName)
            {
                for(int i =0; i < MB.monsterTraits.Count; i++)
                {
                    if(MB.monsterTraits[i].amountKnown >= 1)
                    {
                        loreBonus += 1;
                    }
                }
            }
        }
        foreach(TraitBase TB in database._knownMonsterTypes)
        {
            if(TB.assignmentIdentifier == monsterType)
            {
                if (TB.amountKnown >= 1)
                {
                    loreBonus += 1;
                }
            }
        }
        foreach (TraitBase TB in database._knownMonsterTypes)
        {
            if (TB.assignmentIdentifier == monsterTypeSecondary)
            {
                if (TB.amountKnown >= 1)
                {
                    loreBonus += 1;
                }
            }
        }
        foreach (TraitBase TB in database._knownMonsterBodies)
        {
            if (TB.assignmentIdentifier == monsterBody)
            {
                if (TB.amountKnown >= 1)
                {
                    loreBonus += 1;
                }
            }
        }
        return loreBonus;
    }

    /// <summary>
    /// Returns true when every species trait of the named monster is known. It is also true when
    /// the monster is absent or has no species traits, because both counts stay 0.
    /// </summary>
    public bool GetSpeciesKnown(string monsterName)
    {
        int totalSpeciesTraits = 0;
        int totalSpeciesKnown = 0;

        foreach (MonsterBase MB in database._knownMonsters)
        {
            if (MB.monsterName == monsterName)
            {
                for (int i = 0; i < MB.monsterTraits.Count; i++)
                {
                    if (MB.monsterTraits[i].speciesTrait)
                    {
                        totalSpeciesTraits += 1;
                        if (MB.monsterTraits[i].amountKnown >= 1)
                        {
                            totalSpeciesKnown += 1;
                        }
                    }
                }
            }
        }
        return totalSpeciesTraits == totalSpeciesKnown;
    }

    /// <summary>
    /// For each enemy sprite, uses the first known monster whose name before '-' starts the sprite
    /// name. The species is counted only when it has at least one species trait and all of them are
    /// known.
    /// </summary>
    public int GetAllSpeciesKnown()
    {
        int speciesKnown = 0;
        for (int i = 0; i < Tracker.ST.spriteCollections.allEnemySprites.Count; i++)
        {
            int totalSpeciesTraits = 0;
            int totalSpeciesKnown = 0;
            bool found = false;
            for (int j = 0; j < database._knownMonsters.Count; j++)
            {
                string[] splitName = database._knownMonsters[j].monsterName.Split('-');
                if (Tracker.ST.spriteCollections.allEnemySprites[i].name.StartsWith(splitName[0], System.StringComparison.Ordinal))
                {
                    found = true;
                    for (int k = 0; k < database._knownMonsters[j].monsterTraits.Count; k++)
                    {
                        if (database._knownMonsters[j].monsterTraits[k].speciesTrait)
                        {
                            totalSpeciesTraits += 1;
                            if (database._knownMonsters[j].monsterTraits[k].amountKnown >= 1)
                            {
                                totalSpeciesKnown += 1;
                            }
                        }
                    }
                    break;
                }
            }
            if (found && totalSpeciesKnown >= totalSpeciesTraits && totalSpeciesTraits != 0)
            {
                speciesKnown += 1;
            }
        }
        return speciesKnown;
    }

    /// <summary>
    /// Turns a sprite name into a prefab name. For example, "Goblin-3" becomes "Goblin|3" and then
    /// "Goblin-1", and "Goblin_atlas" also ends as "Goblin-1". It loads that prefab from
    /// Resources/Prefabs/Monsters and instantiates it at the origin.
    /// </summary>
    public int GenerAllMonsters()
    {
        int totalTraits = 0;
        for (int i = 0; i < Tracker.ST.spriteCollections.allEnemySprites.Count; i++)
        {
            string prefabName = Tracker.ST.spriteCollections.allEnemySprites[i].name;
            print(prefabName);
            if (prefabName.Contains("_atlas"))
            {
                prefabName = prefabName.Replace("_atlas", "|");
            }
            else
            {
                prefabName = prefabName.Replace("-", "|");
            }
            print(prefabName);
            prefabName = prefabName.Split('|')[0] + "-1";
            print("monster name: " + prefabName);
            GameObject m_Mon = Resources.Load("Prefabs/Monsters/" + prefabName) as GameObject;

            GameObject monster = Instantiate(m_Mon, Vector3.zero, Quaternion.identity);
            // The copy is kept in the combat cycler's dead enemies list and renamed to the prefab
            // name, which drops the "(Clone)" suffix.
            Tracker.ST.uiController.combatCycler.deadEnemiesList.Add(monster);
            monster.name = m_Mon.name;
            FeatController thisFeat = monster.GetComponent<FeatController>();
            thisFeat.myPrefabName = prefabName;
            thisFeat.entityStats.AssignTraits();
            thisFeat.UpdateKnownInfo();
            EntityStats thisStats = monster.GetComponent<EntityStats>();
            thisStats.CalculateEquipmentBonuses();
            // The sum covers every trait of every instantiated monster and is what the method
            // returns.
            totalTraits += thisStats.entityController.combatController.featController.allTraits.Count;
        }
        return totalTraits;
    }

    /// <summary>
    /// Counts body entries, type entries and all monster traits, but returns only the number known;
    /// the total is only printed.
    /// </summary>
    public int GetAllKnownCharacteristics()
    {
        int charsKnown = 0;
        int totalChars = 0;
        for (int i = 0; i < database._knownMonsterBodies.Count; i++)
        {
            totalChars += 1;
            if (database._knownMonsterBodies[i].amountKnown >= 1)
            {
                charsKnown += 1;
            }
        }

        for (int i = 0; i < database._knownMonsterTypes.Count; i++)
        {
            totalChars += 1;
            if (database._knownMonsterTypes[i].amountKnown >= 1)
            {
                charsKnown += 1;
            }
        }

        for (int i = 0; i < database._knownMonsters.Count; i++)
        {
            for (int j = 0; j < database._knownMonsters[i].monsterTraits.Count; j++)
            {
                totalChars += 1;
                if (database._knownMonsters[i].monsterTraits[j].amountKnown >= 1)
                {
                    charsKnown += 1;
                }
            }
        }
        print("Total Traits Found: " + totalChars);
        print("Total Known Traits: " + charsKnown);
        return charsKnown;
    }
}
