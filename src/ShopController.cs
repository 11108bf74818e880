/*
 * Keeps a shopkeeper's stock of items for sale in step with game time. On Awake it links its
 * ShopBase to the shopkeeper's stored HeroBase so the stock persists. A coroutine then rebuilds
 * saved items as inactive children of the sale holder, drops expired ones, adds the always-stocked
 * entries and finally generates the items owed for the time passed since the last spawn. Stock
 * entries are slash-separated strings whose parts give the folder, a prefab name or Random, a
 * material, then level, enchant or stack markers. Owed items are either made here, one per frame,
 * or queued into the SceneController's parallel lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopController : MonoBehaviour
{
    public EntityStats entityStats;

    public bool offersGoods;
    public bool offersServices;
    public int costToTrain = 20;
    public bool keepsUpWithPartyLevel;
    public List<bool> servicesBools;
    /// <summary>
    /// Percent thresholds read by GetRandomMetal; only the second and third entries are compared,
    /// so the list needs at least three.
    /// </summary>
    public List<float> metalChances = new List<float> {  70, 90, 98 };
    public ShopBase shopBase = new ShopBase();

    public List<string> itemsICanGenerate = new List<string>();
    /// <summary>
    /// Copied into each new item's daysUntilRemoval, and multiplied by generateInterval to cap how
    /// many items one catch-up can create.
    /// </summary>
    public float daysToKeepItems = 3;
    /// <summary>
    /// Scratch fields reused by the generation methods for the last loaded prefab and the last
    /// created object.
    /// </summary>
    public GameObject itemPrefab;
    public GameObject newItem;
    /// <summary>
    /// Upper bound on shopBase.myShopItems used when working out how many missing items to make.
    /// </summary>
    public int maxItemsToHold = 20;
    public List<string> trainSkills = new List<string>();
    public float timeMadeSpacer;
    /// <summary>
    /// Set while GenerateExistingIE is rebuilding saved items; GenerateStartingItemsIE checks it
    /// each frame to know when to continue.
    /// </summary>
    public bool isGenerating;

    public void Awake()
    {
        // Keeps the inspector-set always-stocked list before shopBase may be replaced by the saved
        // copy, so it can be restored below if the saved list is empty.
        List<string> keptBases = shopBase.alwaysMakeOne;

        // The stored HeroBase is looked up by this GameObject's name; if none exists, the
        // shopkeeper is first added to the database and then looked up again.
        HeroBase myHB = Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, this.name);
        if(myHB == null)
        {
            Tracker.ST.partyController.AddHeroToDatabase(this.gameObject);
            myHB = Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, this.name);
        }

        // Once a HeroBase has taken a ShopBase the flag is set, so later loads reuse the stored
        // stock instead of the inspector defaults; on the first load the inspector ShopBase is
        // handed to the HeroBase instead.
        if (myHB.shopBase.iHaveBeenUpdated)
        {
            shopBase = Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, this.name).shopBase;
        }
        else
        {
   
            myHB.shopBase = shopBase;
            shopBase.iHaveBeenUpdated = true;
        }

        // A saved ShopBase with a null or empty always-stocked list falls back to the list kept at
        // the start.
        if (shopBase.alwaysMakeOne == null || shopBase.alwaysMakeOne.Count == 0)
        {
            shopBase.alwaysMakeOne = new List<string>();
            shopBase.alwaysMakeOne = keptBases;

        }

        // Registers with the scene and points the shopkeeper's own stats at the same ShopBase, so
        // both work on one stock list.
        SceneController.sceneController.activeShops.Add(this);
        entityStats.heroBase.shopBase = shopBase;
        StartCoroutine(GenerateStartingItemsIE());
    }


    // Loads the existing items first, then removes old ones and generates new ones a frame apart
    public IEnumerator GenerateStartingItemsIE()
    {
        // Comparing this with null uses Unity's overloaded equality, which is true once the
        // component is destroyed, so each check ends the sequence if the shop disappears between
        // frames.
        if (this == null || gameObject == null)
            yield break;

        // GenerateExistingIE clears this flag when it finishes or when the shop is destroyed,
        // which releases the wait loop below.
        isGenerating = true;
        StartCoroutine(GenerateExistingIE());
        while (isGenerating)
        {
            yield return new WaitForEndOfFrame();
        }

        if (this == null || gameObject == null)
            yield break;

        // Removal runs only after saved items have objects, because it finds each expired item by
        // matching a child under the sale holder.
        CheckToRemoveOldItems();
        yield return new WaitForEndOfFrame();

        if (this == null || gameObject == null)
            yield break;

        GenerateAlwaysItems();
        yield return new WaitForEndOfFrame();

        if (this == null || gameObject == null)
            yield break;

        GenerateMissing(false);
    }

    public void Start()
    {
    }


    /// <summary>
    /// Does the same rebuild as GenerateExistingIE, but in one call with no frame waits.
    /// </summary>
    public void GenerateExisting()
    {
        for (int i = 0; i < shopBase.myShopItems.Count; i++)
        {
            // The prefab path is Prefabs/Items/<item type>/<prefab name>; an entry whose prefab
            // cannot be loaded is skipped but stays in myShopItems.
            itemPrefab = Resources.Load("Prefabs/Items/" + shopBase.myShopItems[i].m_ItemType.ToString() + "/" + shopBase.myShopItems[i].prefabName) as GameObject;
            if (itemPrefab != null)
            {
                newItem = Instantiate(itemPrefab, transform.position, Quaternion.identity);
                newItem.SetActive(false);
                newItem.transform.parent = entityStats.myItemsForSaleHolder;
                newItem.name = shopBase.myShopItems[i].prefabName;


                // The saved ItemBase replaces the prefab's own, so the object and the stock list
                // share one instance, which CheckToRemoveOldItems relies on when it matches by
                // reference.
                newItem.GetComponent<ItemHolder>().itemBase = shopBase.myShopItems[i];
                ItemBase myIB = newItem.GetComponent<ItemHolder>().itemBase;
                // These are case-sensitive substring checks on the prefab name.
                if (newItem.name.Contains("ring"))
                    GF.CheckForRingThings(newItem, myIB);
                if (newItem.name.Contains("necklace"))
                    GF.CheckForNecklaceThings(newItem, myIB);
                if (myIB.m_ItemType.ToString() == "Chest")
                    GF.CheckForStashThings(newItem, myIB);

                myIB.CalculateValue();
                myIB.needsIdentification = true;
                myIB.identified = true;
                // A timeCreated of -1 exempts an item from CheckToRemoveOldItems; setting it to 1
                // makes a reloaded item subject to expiry again.
                if (myIB.timeCreated == -1)
                    myIB.timeCreated = 1;
            }
        }
    }

    public IEnumerator GenerateExistingIE()
    {
        isGenerating = true;
        for (int i = 0; i < shopBase.myShopItems.Count; i++)
        {
            // Clears the flag on the way out, so an early exit never leaves isGenerating true.
            if (this == null || gameObject == null)
            {
                isGenerating = false;
                yield break;
            }


            itemPrefab = Resources.Load("Prefabs/Items/" + shopBase.myShopItems[i].m_ItemType.ToString() + "/" + shopBase.myShopItems[i].prefabName) as GameObject;
            if (itemPrefab != null)
            {
                newItem = Instantiate(itemPrefab, transform.position, Quaternion.identity);
                newItem.SetActive(false);
                newItem.transform.parent = entityStats.myItemsForSaleHolder;
                newItem.name = shopBase.myShopItems[i].prefabName;


                newItem.GetComponent<ItemHolder>().itemBase = shopBase.myShopItems[i];
                ItemBase myIB = newItem.GetComponent<ItemHolder>().itemBase;
                if (newItem.name.Contains("ring"))
                    GF.CheckForRingThings(newItem, myIB);
                if (newItem.name.Contains("necklace"))
                    GF.CheckForNecklaceThings(newItem, myIB);
                if (myIB.m_ItemType.ToString() == "Chest")
                    GF.CheckForStashThings(newItem, myIB);

                myIB.CalculateValue();
                myIB.needsIdentification = true;
                myIB.identified = true;
                if (myIB.timeCreated == -1)
                    myIB.timeCreated = 1;

                // Waits a frame only after an item was actually instantiated, so missing prefabs
                // cost no frame.
                yield return new WaitForEndOfFrame();
            }
        }

        isGenerating = false;
        yield return null;
    }


    public void GenerateMissing(bool useSceneBatch)
    {
        // Rewrites the level part of each generated entry from the party level before anything is
        // picked.
        if (keepsUpWithPartyLevel)
            SetItemLevelLimits();
        int itemsOwed = 0;
        // Time since the last spawn, minus the accelerated-time offset, times generateInterval
        // gives whole items owed; for example, global time 10, last spawn 7, offset 0 and interval
        // 2 give 6.
        float howMuchTimePassed = ((float)Tracker.ST.dayNightController.globalTime - shopBase.lastRecordedSpawnTime - Tracker.ST.gameVariables.myVariables._acceleratedTime) * shopBase.generateInterval;
        itemsOwed += (int)howMuchTimePassed;
        // The count is then capped by free slots: with maxItemsToHold 20 and 17 items held, 6 owed
        // becomes 3.
        itemsOwed = Mathf.Clamp(itemsOwed, 0, maxItemsToHold - shopBase.myShopItems.Count);
        // timeMadeSpacer starts at the number of items that will be chosen. GenerateStringItems
        // counts it down so each item gets a back-dated creation time.
        timeMadeSpacer = Mathf.Min(itemsOwed, shopBase.generateInterval * daysToKeepItems);
        GenerateItemList(itemsOwed, useSceneBatch);
    }

    public void GenerateItemList(int timesToExecute, bool useSceneBatch)
    {
        List<string> alwaysToGenerate = new List<string>();
        List<string> chosenToGenerate = new List<string>();
        // The pool is the inspector list plus the saved ShopBase's extra entries; picks are random
        // with replacement, so duplicates can occur.
        alwaysToGenerate.AddRange(itemsICanGenerate);
        if(shopBase.additionalItemsICanGenerate != null)
            alwaysToGenerate.AddRange(shopBase.additionalItemsICanGenerate);
        // Returning here leaves lastRecordedSpawnTime unchanged, so owed time keeps adding up
        // until there is something to make.
        if (alwaysToGenerate.Count == 0 || timesToExecute == 0)
            return;

        // Only the last generateInterval times daysToKeepItems iterations pick an item, which caps
        // picks at the number that would not yet have expired; for example, 10 owed with interval
        // 2 and 3 days picks 6.
        for (int i = timesToExecute - 1; i > -1; i--)
        {
            if (i < shopBase.generateInterval * daysToKeepItems)
            {
                int randNum = UnityEngine.Random.Range(0, alwaysToGenerate.Count);
                chosenToGenerate.Add(alwaysToGenerate[randNum]);
            }
        }

        if (!useSceneBatch)
        {
            StartCoroutine(GenerateStringItems(chosenToGenerate));
        }
        else
        {
            this.PrepareSceneToGenerate(chosenToGenerate);
        }
        // The spawn clock is reset whether items are made now or queued for the scene batch.
        shopBase.lastRecordedSpawnTime = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
        if(!useSceneBatch)
            timeMadeSpacer = 0;
    }

    public void PrepareSceneToGenerate(List<string> itemsToGenerate)
    {
        // Each item adds one entry to each of the four SceneController lists, keeping them the
        // same length so one index gives the shop, its stats, its ShopBase and the entry string
        // together.
        for (int i = 0; i < itemsToGenerate.Count; i++)
        {
            SceneController.sceneController.shopCToGenerateFrom.Add(this);
            SceneController.sceneController.statsToGenerateFrom.Add(entityStats);
            SceneController.sceneController.shopsToGenerateFrom.Add(this.shopBase);
            SceneController.sceneController.itemsToGenerate.Add(itemsToGenerate[i]);
        }
    }


    public IEnumerator GenerateStringItems(List<string> itemsToGenerate)
    {
        if (this == null || gameObject == null)
            yield break;

        // This scene-wide flag is raised while this coroutine creates items and lowered after the
        // last one.
        SceneController.sceneController.generatingItems = true;
        for (int k = 0; k < itemsToGenerate.Count; k++)
        {
            if (this == null || gameObject == null)
                yield break;

            // The parts are folder, prefab name or Random, material, then a level or '*', then a
            // '*' or, for always-stocked entries, a stack count; Random entries need a numeric
            // fourth part.
            string[] split = itemsToGenerate[k].Split('/');
            // The Resources path is built from the folder name before that part may be turned into
            // a number below.
            string resourcesPath = split[0] + "/" + split[1];


            GameObject alreadyMade = null;

            // A folder given as a name longer than two characters is converted to its directory
            // number, which GF.GenerateItem takes as an int.
            if (split[0].Length > 2)
                split[0] = GF.GetDirectoryNumFromName(split[0]).ToString();

            // For Random, the fourth part is parsed as an int and the shop's doNotGenerate list is
            // passed on; if GF.GenerateItem returns null, a prefab is loaded from the path
            // instead.
            if (split[1] == "Random")
                alreadyMade = GF.GenerateItem(int.Parse(split[3]), int.Parse(split[0]), "", shopBase.doNotGenerate, true);

            if (alreadyMade != null)
            {
                newItem = alreadyMade;
            }
            else
            {
                itemPrefab = Resources.Load("Prefabs/Items/" + resourcesPath) as GameObject;

                // A missing prefab skips only that entry, so the reset at the end is still reached.
                if (itemPrefab == null)
                    continue;
                newItem = Instantiate(itemPrefab, transform.position, Quaternion.identity);
                newItem.SetActive(false);
                newItem.name = split[1];
            }
            newItem.transform.parent = entityStats.myItemsForSaleHolder;

            ItemBase myIB = newItem.GetComponent<ItemHolder>().itemBase;

            int metalInt = 0;
            // A material is set only when the entry names one and the shop has metals. Random
            // changes only Iron items, using GetRandomMetal's index into availableMetals, while
            // Default keeps the prefab's material.
            if(split.Length > 2 && shopBase.availableMetals.Count > 0)
            {
                if (split[2] == "Random")
                {
                    if(myIB.m_MaterialType.ToString() == "Iron")
                    {
                        metalInt = GetRandomMetal();
                        split[2] = shopBase.availableMetals[metalInt];
                        myIB.SetMaterialType(split[2]);
                    }

                }
                else if (split[2] != "Default")
                {
                    myIB.SetMaterialType(split[2]);
                }
            }

            // Iron armor can still be upgraded after this, even when the entry said Default.
            ResetArmorMaterial(myIB);
            

            // && binds tighter than ||, so this is true if either the fourth or the fifth part is
            // '*'; such items get a forced enchant applied with the scene level.
            if (split.Length > 3 && split[3] == "*" || split.Length > 4 && split[4] == "*")
            {
                
                myIB.forcedEnchant = true;
                myIB.generateFromScratch = false;
                GF.FindEnchantedAttributeModifier(myIB).ApplyBonuses(myIB, Tracker.ST.gameVariables.itemAttributes, SceneController.sceneController.sceneLevel);
             
            }
            // The object's own ItemBase instance is stored, keeping the object and the stock list
            // linked for later removal.
            shopBase.myShopItems.Add(myIB);

            if (newItem.name.Contains("ring"))
                GF.CheckForRingThings(newItem, myIB);
            if (newItem.name.Contains("necklace"))
                GF.CheckForNecklaceThings(newItem, myIB);
            if (myIB.m_ItemType.ToString() == "Chest")
                GF.CheckForStashThings(newItem, myIB);

            myIB.needsIdentification = true;
            myIB.identified = true;
            // Back-dates creation by the whole spawn intervals left in timeMadeSpacer; with
            // interval 2 and a spacer counting 6,5,4,3,2,1, the items are 3,2,2,1,1,0 days old,
            // and the result never goes below 0.
            myIB.timeCreated = Mathf.Clamp((float)Tracker.ST.dayNightController.globalTime
                                        - Tracker.ST.gameVariables.myVariables._acceleratedTime
                                        - Mathf.Floor(timeMadeSpacer / shopBase.generateInterval), 0, 10000000000);

            timeMadeSpacer -= 1;

            myIB.daysUntilRemoval = daysToKeepItems;
            myIB.MakeMaterialAdjustments();
            myIB.CalculateValue();
            if (myIB.timeCreated == -1)
                myIB.timeCreated = 1;
            // Potions whose prefab name contains heal, mana or rejuv get a stack of 1 to 9, since
            // the int Random.Range excludes its upper bound.
            if(myIB.prefabName.Contains("heal") || myIB.prefabName.Contains("mana") || myIB.prefabName.Contains("rejuv"))
                myIB.numberInStack = UnityEngine.Random.Range(1, 10);

            yield return new WaitForEndOfFrame();
        }
        SceneController.sceneController.generatingItems = false;
    }

    public int GetRandomMetal()
    {
        // Rolls 0 to 100. With the default thresholds a roll up to 90 gives index 0, above 90
        // gives 1 and above 98 gives 2, so the first threshold is never read; a roll of 95 gives
        // 1.
        float randomFloat = UnityEngine.Random.value * 100;
        int myInt = 0;
        if (randomFloat > metalChances[1])
        {
            myInt = 1;
        }

        if (randomFloat > metalChances[2])
        {
            myInt = 2;
        }
        // The index is clamped to the metals the shop has, so with one metal every roll gives 0;
        // both callers check first that the list is not empty.
        return Mathf.Clamp(myInt, 0, shopBase.availableMetals.Count - 1);
    }

    public void CheckToRemoveOldItems()
    {
        // Expired items are gathered first so the stock list is not changed while it is being
        // walked.
        List<ItemBase> toRemove = new List<ItemBase>();
        for (int i = 0; i < shopBase.myShopItems.Count; i++)
        {

            // An item expires when its age (global time minus offset minus timeCreated) reaches
            // daysUntilRemoval; created at 6.5 with 3 days, it goes at 9.5. Items at -1 and
            // lastsForever items never expire, and uniques expire only when doNotGenerate contains
            // "unique".
            if (Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime  - shopBase.myShopItems[i].timeCreated >= shopBase.myShopItems[i].daysUntilRemoval && shopBase.myShopItems[i].timeCreated != -1 && !shopBase.myShopItems[i].lastsForever)
            {
                if (!shopBase.myShopItems[i].unique || shopBase.doNotGenerate.Contains("unique"))
                {
                    toRemove.Add(shopBase.myShopItems[i]);
                }
            }
        }


        for (int i = 0; i < toRemove.Count; i++)
        {
            for (int x = 0; x < entityStats.myItemsForSaleHolder.childCount; x++)
            {
                // A child must match both the name and the ItemBase reference; an expired item
                // with no matching object stays in the list.
                if (entityStats.myItemsForSaleHolder.GetChild(x).name == toRemove[i].prefabName &&
                    entityStats.myItemsForSaleHolder.GetChild(x).GetComponent<ItemHolder>().itemBase == toRemove[i])
                {
                    shopBase.myShopItems.Remove(toRemove[i]);
                    // Unity defers Destroy to the end of the frame, so childCount and child
                    // indices stay stable during this loop.
                    Destroy(entityStats.myItemsForSaleHolder.GetChild(x).gameObject);
                }

            }
        }
    }



    public void ChangeItemName()
    {
        // No rename happens when nothing is selected or the selected item sits under the SaleItems
        // parent.
        if (Tracker.ST.uiController.currentItem == null || Tracker.ST.uiController.currentItem.transform.parent.name == "SaleItems")
            return;
        Tracker.ST.uiController.inputScroll.GetComponent<InputController>().OpenInput("Rename your item:", true, Tracker.ST.uiController.currentItem, ("item"));
    }


    public void GenerateAlwaysItems()
    {
        for (int i = 0; i < shopBase.alwaysMakeOne.Count; i++)
        {
            GameObject shopItem;
            GameObject alreadyMade;
            string[] split = shopBase.alwaysMakeOne[i].Split('/');
            string resourcesPath = split[0] + "/" + split[1];
            bool alreadyOwned = false;
            // An entry is skipped when any stocked item already has its prefab name, so this
            // method only refills entries the shop has none of.
            for (int j = 0; j < shopBase.myShopItems.Count; j++)
            {
                if (shopBase.myShopItems[j].prefabName == split[1])
                    alreadyOwned = true;
            }
            if (!alreadyOwned)
            {
                alreadyMade = null;
                if (split[1] == "Random")
                    alreadyMade = GF.GenerateItem(int.Parse(split[3]), int.Parse(split[0]), "", new List<string>(), true);
                if (alreadyMade != null)
                {
                    shopItem = alreadyMade;
                }
                else
                {
                    itemPrefab = Resources.Load("Prefabs/Items/" + resourcesPath) as GameObject;
                    if (itemPrefab == null)
                        continue;
                    ItemBase checkIB = itemPrefab.GetComponent<ItemHolder>().itemBase;
                    // A unique prefab is skipped if it was already obtained or is found in the
                    // group inventory, the chests or any character's inventory.
                    if (checkIB.unique && (Tracker.ST.gameVariables.myVariables.uniquesObtained.Contains(checkIB.identifiedName) || Parser.FindItemInGroupInvAndChests(checkIB.identifiedName) != null || Parser.FindItemInAllCharInv(checkIB.identifiedName) != null))
                        continue;
                    shopItem = Instantiate(itemPrefab, transform.position, Quaternion.identity);
                    shopItem.SetActive(false);
                    shopItem.name = split[1];
                }
                shopItem.transform.parent = entityStats.myItemsForSaleHolder;

                ItemBase myIB = shopItem.GetComponent<ItemHolder>().itemBase;

                int metalInt = 0;
                // Unlike GenerateStringItems, a named material is applied even when the shop has
                // no metals; only Random needs them.
                if (split.Length > 2)
                {
                    if (split[2] == "Random")
                    {
                        if (myIB.m_MaterialType.ToString() == "Iron" && shopBase.availableMetals.Count > 0)
                        {
                            metalInt = GetRandomMetal();
                            split[2] = shopBase.availableMetals[metalInt];
                            myIB.SetMaterialType(split[2]);
                        }

                    }
                    else if (split[2] != "Default")
                    {
                        myIB.SetMaterialType(split[2]);
                    }
                }

                ResetArmorMaterial(myIB);


                if ((split.Length > 3 && split[3] == "*") || (split.Length > 4 && split[4] == "*"))
                {
                    myIB.forcedEnchant = true;
                    myIB.generateFromScratch = false;
                    GF.FindEnchantedAttributeModifier(myIB).ApplyBonuses(myIB, Tracker.ST.gameVariables.itemAttributes, SceneController.sceneController.sceneLevel);
                }
                shopBase.myShopItems.Add(myIB);
                myIB.MakeMaterialAdjustments();
                myIB.CalculateValue();
                myIB.needsIdentification = true;
                myIB.identified = true;
                // Always-stocked items are dated now, with no back-dating.
                myIB.timeCreated = (float)Tracker.ST.dayNightController.globalTime
                                                        - Tracker.ST.gameVariables.myVariables._acceleratedTime;
                myIB.daysUntilRemoval = daysToKeepItems;
                // A fifth part other than '*' is taken as the stack count and must parse as an
                // int.
                if (split.Length > 4 && split[4] != "*")
                    myIB.numberInStack = int.Parse(split[4]);
            }
            
        }
    }



    public void SetItemLevelLimits()
    {
        string[] split;
        string resourcesPath="";
        for (int i = 0; i < itemsICanGenerate.Count; i++)
        {
            split = itemsICanGenerate[i].Split('/');
            // Each entry becomes its first three parts plus a level of half the party level, at
            // least 2; party level 9 gives 4 and 3 gives 2. Entries need three parts, and anything
            // after them, including a '*', is replaced.
            resourcesPath = split[0] + "/" + split[1] + "/" + split[2] + "/" + Mathf.Clamp(Mathf.RoundToInt(Tracker.ST.partyController.AssessPartyLevel(true) / 2), 2, 9999).ToString();
            itemsICanGenerate[i] = resourcesPath;
        }

    }


    public void ResetArmorMaterial(ItemBase newItemBase)
    {
        if (newItemBase.m_ItemType.ToString() == "Armor" && newItemBase.m_MaterialType.ToString() == "Iron")
        {
            // Iron armor rolls 0 to 99. Above 94 (5%) it upgrades, and a second roll above 89
            // (10%) makes that Corundum, else Silver, which is about 0.5% Corundum and 4.5%
            // Silver.
            int metalRarity = UnityEngine.Random.Range(0, 100);
            if (metalRarity > 94)
            {
                if (UnityEngine.Random.Range(0, 100) > 89)
                    newItemBase.SetMaterialType("Corundum");
                else
                    newItemBase.SetMaterialType("Silver");
            }
        }
    }
}
