/*
 * Builds the party's characters and the shared inventory as scene objects from the data held in
 * the database. GenerateParty clears the old party. For each hero record, GeneratePlayer then
 * instantiates a character prefab, copies its values, grants skills, abilities, spells and traits,
 * and equips its standard items. After the heroes, GenerateSharedItems instantiates the inventory
 * and chest stashes. partyMembers and the stat, controller and combat lists share one index, which
 * also picks the hero's UI slot and its record in the database hero list. The later methods answer
 * skill and stat questions across those aligned lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
public partial class PartyController : MonoBehaviour
{
    public Database database;//GETTING FROM MASTER
    public UIController uiController;
    /// <summary>
    /// Index-aligned with allCharacterStats, allCharacterControllers and allCharacterCC; each
    /// position is one hero, in the order GeneratePlayer added it.
    /// </summary>
    public List<GameObject> partyMembers = new List<GameObject>();
    public List<UnityEngine.Object> partyCollection;
    public List<EntityStats> allCharacterStats = new List<EntityStats>();
    public List<EntityController> allCharacterControllers = new List<EntityController>();
    public List<CombatController> allCharacterCC = new List<CombatController>();
    /// <summary>
    /// Holds the hero most recently built by GeneratePlayer. GeneratePlayerItems and
    /// MakeSpellsAvailable read it, so they must run while it still points at that hero.
    /// </summary>
    public EntityStats characterStats;
    public GameObject currentCharacter;
    public string myVar;
    public float newVarFloat;
    public string newItemVar;
    public GameObject itemVar;
    /// <summary>
    /// Counts the standard items processed for the current hero; GeneratePlayerItems resets it to
    /// zero on each call.
    /// </summary>
    public int itemVarInterator;
    public float totalPartyMaxHealth;
    public float totalPartyHealth;
    public float totalPartyMaxMagic;
    public float totalPartyMagic;
    [Header("SPOT BONUSES")]
    public float spotItems = 1;
    public float spotOre = 0;
    public float spotIngredients = 0;
    public float spotMonsters = 0;
    public float spotSecrets = 0;
    public float spotTraps = 0;
    [Header("HEAL BONUSES")]
    public float firstAidBonus = 0;
    public float musicPlayerBonus = 0;
    public float sleepBonus = 0;
    public float survivalBonus = 0;
    public List<ItemBase> inventoryItems = new List<ItemBase>();
    public List<StashBase> inventoryItemsSB = new List<StashBase>();
    public Transform inventoryHolder;
    public List<int> inventoryRange = new List<int>();
    public int itemStartNum = 0;
    public int dupItemStartNum = 200;
    public int abilityStartNum = 600;
    public int spellStartNum = 1000;
    public int goldCoins;
    public float shared_Skill;
    /// <summary>
    /// Layer mask built in Awake from seven named layers.
    /// </summary>
    int ignoreMask;
    public Color liveTint;
    public Color deadTint;
    public Color poisonedTint;
    public Color frostTint;
    public Color illTint;
    /// <summary>
    /// Static, so it outlives this instance and any scene change. Only the first PartyController to
    /// run Awake in the process takes its database from Tracker; later instances keep whatever was
    /// assigned to the field.
    /// </summary>
    private static bool partyManagerExists;
    public bool partyFollow;
    public bool partySpread = false;
    public bool spreading;
    public bool instantSpread = false;
    public bool newMemberOffScreen = false;
    public bool inviteReplace = false;
    public GameObject tempInvited;
    public bool usingOptionOnCharacter;
    public KioskController currentKiosk;
    public bool conversationBool = false;
    public int summoningManaCost;
    public UnityEngine.UI.Text trainingTextTitle;
    public UnityEngine.UI.Text trainingText;
    void Awake()
    {
        // GetMask ignores names that match no layer, so a missing layer name drops out of the mask
        // without an error.
        ignoreMask = LayerMask.GetMask(new string[] { "MinorObstructions", "Obstructions", "Ceiling", "Gates", "Holding", "ExitLayers", "HeroBlocker" });
        if (!partyManagerExists)
        {
            partyManagerExists = true;
            database = Tracker.ST.database;
        }
    }
    /// <summary>
    /// Rebuilds the whole party from database._heroBase, in list order. Because the lists are
    /// cleared first, hero i of _heroBase becomes party index i. GeneratePlayerItems relies on that
    /// match when it reads _heroBase[heroIndex].
    /// </summary>
    public void GenerateParty()
    {
        // Unity's Destroy takes effect at the end of the frame, so the old members still exist
        // while the new ones are being created in this call.
        foreach (GameObject man in partyMembers)
        {
            Destroy(man);
        }
        foreach (Transform man in database.partyManager.transform)
        {
            Destroy(man.gameObject);
        }
        partyMembers.Clear();
        allCharacterStats.Clear();
        allCharacterControllers.Clear();
        allCharacterCC.Clear();
        inventoryItems.Clear();
        inventoryItemsSB.Clear();
        // Skill levels are set only after GeneratePlayer has created the hero and its skills
        // holder. UpdatePartySkills receives each skill's position j.
        foreach (HeroBase hero in database._heroBase) 
        {
            EntityStats newHero = GeneratePlayer(hero);
            for(int j = 0; j < newHero.skillsHolder.mySkills.Count; j++)
            {
                Tracker.ST.leveler.SetSkillLvl(newHero, newHero.gameObject, newHero.skillsHolder.mySkills[j]);
                Tracker.ST.leveler.UpdatePartySkills(newHero, newHero.skillsHolder.mySkills[j], j);
            }
            Tracker.ST.uiController.ResolveMissingOrExtra(newHero.GetComponent<EntityStats>());
        }
        // These run again once every hero exists. GeneratePlayer also calls them per hero, so the
        // last run sees the full party.
        AssignTrueNames();
        AssessMaxDrainStats();
        GenerateSharedItems();
        SetVisibleCharButtons();
        print("Generated one cycle of the Party");
    }
    public void SetVisibleCharButtons()
    {
        // Six player slots are assumed: slot i is shown only when a hero exists at index i. For
        // example, with four heroes, slots 4 and 5 are hidden. ui_playerSlots must hold at least
        // six entries.
        for (int i = 0; i < 6; i++)
        {
            Tracker.ST.uiController.ui_playerSlots[i].SetActive(i < Tracker.ST.partyController.partyMembers.Count);
        }
        for (int i = 0; i < Tracker.ST.uiController.statSliders.Count; i++)
        {
            // Null slider entries are skipped rather than toggled.
            if (Tracker.ST.uiController.statSliders[i])
            {
                Tracker.ST.uiController.statSliders[i].SetActive(i < Tracker.ST.partyController.partyMembers.Count);
            }
        }
    }
    /// <summary>
    /// Creates one hero from its prefab by originalName and applies saved values. The hero's
    /// partyIndex is its position in partyMembers, and the UI slot and all parallel lists
    /// (allCharacterStats, allCharacterControllers, allCharacterCC) share that index. They are
    /// cleared by GenerateParty, so a regeneration starts again from index 0.
    /// </summary>
    public EntityStats GeneratePlayer(HeroBase thisHero)
    {
        print("Generating Player");

        //--THIS PART GENERATES THE CHARACTER AND GIVES IT STATS
        GameObject characterToGenerateFor = Instantiate((Resources.Load("Prefabs/Characters/" + thisHero.originalName)) as GameObject, Vector3.zero, Quaternion.identity);
        characterToGenerateFor.name = thisHero.originalName;
        characterToGenerateFor.transform.parent = transform;
        partyMembers.Add(characterToGenerateFor);
        // The new hero's index is its position just after the Add. The UI slot image, partyIndex
        // and the parallel lists below all use it.
        int heroIndex = partyMembers.Count - 1;
        uiController.ui_SlotImages[heroIndex].sprite = characterToGenerateFor.GetComponent<SpriteRenderer>().sprite;
        characterStats = characterToGenerateFor.GetComponent<EntityStats>();

        characterStats.heroBase = thisHero;
        characterStats.commentController.ReconcileComments();
        characterStats.partyIndex = heroIndex;
        // A maxHP of zero marks a record with no stored values, so the hero keeps the values
        // authored on the prefab.
        if (thisHero.maxHP != 0)
        {
            database.CopyHeroValues(thisHero, characterStats);
        }
        // The character starts inactive; it is placed in formation at the end of this method.
        characterToGenerateFor.gameObject.SetActive(false);
        allCharacterStats.Add(characterStats);
        allCharacterControllers.Add(characterStats.entityController);
        allCharacterCC.Add(characterStats.entityController.combatController);
        uiController.ui_playerSlots[heroIndex].GetComponent<RectTransform>().localScale = uiController.scaleFixer * allCharacterStats[heroIndex].iconSize;
        // Skills are granted from the database's available list only when the record has none. A
        // record that already holds skills keeps them.
        if (thisHero.mySkills.Count == 0)
        {
            AddSkillsToHero(heroIndex, database.availableSkills);
        }
        for (int i = 0; i < thisHero.mySkills.Count; i++)
        {
            // A skill counts as owned unless its name is in the stats' lockedSkills list. This is
            // recomputed on every generation.
            thisHero.mySkills[i].doIHaveThisSkill = !characterStats.lockedSkills.Contains(thisHero.mySkills[i].skillName);
        }
        // Guarantees a list so the Count check below cannot fail on a null.
        if(characterStats.heroBase.myRevisedStartingAbilities == null) {
            characterStats.heroBase.myRevisedStartingAbilities = new List<string>();
        }
        if(characterStats.heroBase.myRevisedStartingAbilities.Count > 0)
        {
            characterStats.myStartingAbilities = characterStats.myRevisedStartingAbilities;
        }
        // Abilities, and spells just below, are seeded from the starting lists only when the
        // record holds none, so stored grants are not duplicated.
        if (thisHero.myAbilities.Count == 0)
        {
            AddAbilitiesToHero(heroIndex, characterStats.myStartingAbilities);
        }
        if (thisHero.mySpells.Count == 0 && characterStats.myStartingSpells != null && characterStats.myStartingSpells.Count > 0)
        {
            AddSpellsToHero(heroIndex, characterStats.myStartingSpells, true);
        }
            // Both point at the same List object afterwards, so traits added later to either side
            // appear in the other.
            thisHero.myTraits = characterStats.skillsHolder.myTraits;
        AddTraitsToHero(heroIndex, characterStats.myStartingTraits);
        // Equipment is created before the spellbook is read, because MakeSpellsAvailable looks at
        // the sixth equipment child.
        GeneratePlayerItems(partyMembers[heroIndex], heroIndex);
        MakeSpellsAvailable(partyMembers[heroIndex]);
        heroIndex++;
        AssignTrueNames();
        AssessMaxDrainStats();
        // Equipment bonuses are recalculated after the items and names are in place.
        characterStats.CalculateEquipmentBonuses();
        Tracker.ST.gameVariables.PlaceCharacterInFormation(characterStats.entityController);

        print("Generated a Player");
        return characterStats;
    }
    /// <summary>
    /// Instantiates each standard item of the hero and parents it to the hero's equipmentHolder, in
    /// list order. That order becomes the child order, which AssignWearableItems reads as fixed
    /// slots: 0 back, 3 weapon, 6 spellbook, 11 finger.
    /// </summary>
    public void GeneratePlayerItems(GameObject characterToGenerateFor, int heroIndex)
    {
        print("Generating PLayer ITEMS!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
        int moldyBookCount = 0;
        itemVarInterator = 0;
        currentCharacter = characterToGenerateFor;
        for (int i = 0; i < database._heroBase[heroIndex].myStandardItems.Count; i++)
        {
            
            // GenerateItem adds the "Prefabs/" prefix, so the path is Prefabs/Items/<item
            // type>/<prefabName>.
            itemVar = GenerateItem(database._heroBase[heroIndex].myStandardItems[i].prefabName, "Items/" + database._heroBase[heroIndex].myStandardItems[i].m_ItemType.ToString());
            // Keeps the prefab's own ItemBase before it is replaced, so the prefab-authored fields
            // can be restored afterwards.
            ItemBase originalItemBase = itemVar.GetComponent<ItemHolder>().itemBase;

            itemVar.transform.parent = characterStats.equipmentHolder.transform;
            ItemBase itemBase = null;
            // Blank slots keep the prefab's ItemBase and leave itemBase null, so the copy-back
            // below is skipped for them.
            if (itemVar.name != "blank_item")
            {
                itemBase = itemVar.GetComponent<ItemHolder>().itemBase = database._heroBase[heroIndex].myStandardItems[i];
            }

            if (itemVar.name.Contains("ring"))
            {
                GF.CheckForRingThings(itemVar, itemBase);
            }
            if (itemVar.name.Contains("necklace"))
            {
                GF.CheckForNecklaceThings(itemVar, itemBase);
            }
            itemVarInterator++;
            // The stored record replaces the prefab's ItemBase. These fields are then always taken
            // from the prefab, so changing them on the prefab reaches every existing hero's
            // equipment.
            if (itemBase != null)
            {
                itemBase.strReq = originalItemBase.strReq;
                itemBase.strReqTwoHanded = originalItemBase.strReqTwoHanded;
                itemBase.criticalChance = originalItemBase.criticalChance;
                itemBase.criticalMultiplier = originalItemBase.criticalMultiplier;
                itemBase.unique = originalItemBase.unique;
                itemBase.specialInfo = originalItemBase.specialInfo;
                itemBase.armorRating = originalItemBase.armorRating;
                itemBase.minRange = originalItemBase.minRange;
                itemBase.maxRange = originalItemBase.maxRange;
                itemBase.useSTR = originalItemBase.useSTR;
                itemBase.setName = originalItemBase.setName;
                itemBase.consumeStack = originalItemBase.consumeStack; 
                itemBase.consumable = originalItemBase.consumable;
                itemBase.imageScale = originalItemBase.imageScale;
            }
        }

        // Called after every child exists, because it reads children 0 to 11 by position.
        AssignWearableItems(characterStats);
        moldyBookCount++;
    }

    public void MakeSpellsAvailable(GameObject characterToGenerateFor)
    {
       // Child 6 is the spellbook slot. A blank spellbook grants nothing.
       if(characterStats.equipmentHolder.transform.GetChild(6).gameObject == null || characterStats.equipmentHolder.transform.GetChild(6).gameObject.name == "blank_item")
        {
            return;
        }
        ItemBase spellBase = characterToGenerateFor.GetComponent<EntityStats>().equipmentHolder.transform.GetChild(6).GetComponent<ItemHolder>().itemBase;
        print(partyMembers.IndexOf(characterToGenerateFor));
        // Adds the spells listed in the equipped book's attributeList to the hero at that party
        // index. GeneratePlayer passes true for starting spells; this call passes false.
        AddSpellsToHero(partyMembers.IndexOf(characterToGenerateFor), spellBase.attributeList, false);
    }
    /// <summary>
    /// Rebuilds the shared inventory from database._inventoryItems and database._inventoryItemsSB.
    /// Both local lists end index-aligned with the database list: one stash entry is added per
    /// item, and for non-chests it is an empty one.
    /// </summary>
    public void GenerateSharedItems()
    {
        foreach (Transform man in inventoryHolder)
        {
            Destroy(man.gameObject);
        }
        inventoryItems.Clear();
        inventoryItemsSB.Clear();
        // Pads the database lists up to inventoryItemCount with blank items and empty stashes. For
        // example, a count of 40 with 35 stored items adds 5 blanks. Longer lists are left as they
        // are.
        for (int j = 0; j < Tracker.ST.gameVariables.myVariables.inventoryItemCount; j++)
        {
            if (database._inventoryItems.Count - 1 < j)
            {
                database._inventoryItems.Add(new ItemBase());
                database._inventoryItems[j].prefabName = "blank_item";
                database._inventoryItems[j].SetMaterialType("Blank");
                // Each padded blank gets one modifier so later reads of modifier 0 succeed.
                database._inventoryItems[j].itemAttributeModifiers.Add(new ItemAttributeModifier());
            }
            if (database._inventoryItemsSB.Count - 1 < j)
            {
                database._inventoryItemsSB.Add(new StashBase());
            }
        }
        // Replaces null stash entries so the chest code below always receives an object.
        for (int y = 0; y < database._inventoryItemsSB.Count; y++)
        {
            if (database._inventoryItemsSB[y] == null)
            {
                database._inventoryItemsSB[y] = new StashBase();
            }
        }
        int moonstones = 0;
        string itemType = "";
        for (int i = 0; i < database._inventoryItems.Count; i++)
        {
            itemType = database._inventoryItems[i].m_ItemType.ToString();
            GameObject item = GenerateItem(database._inventoryItems[i].prefabName, "Items/" + itemType);
            ItemBase originalItemBase = item.GetComponent<ItemHolder>().itemBase;
            print(originalItemBase.prefabName + " " + originalItemBase.overrideShieldUse.ToString());
            //THIS IS OUR BASE VALUE - THESE ARE USED BY EVERY SINGULAR ITEM IN LIBRARY - WE PLUG WHATEVER NEW IN SCENE ITEM WITH THOSE VALUES
            database._inventoryItems[i].strReq = originalItemBase.strReq;
            database._inventoryItems[i].strReqTwoHanded = originalItemBase.strReqTwoHanded;
            database._inventoryItems[i].criticalChance = originalItemBase.criticalChance;
            database._inventoryItems[i].criticalMultiplier = originalItemBase.criticalMultiplier;
            database._inventoryItems[i].unique = originalItemBase.unique;
            database._inventoryItems[i].stackMax = originalItemBase.stackMax;
            database._inventoryItems[i].specialInfo = originalItemBase.specialInfo;
            database._inventoryItems[i].armorRating = originalItemBase.armorRating;
            database._inventoryItems[i].useSTR = originalItemBase.useSTR;
            database._inventoryItems[i].setName = originalItemBase.setName;
            database._inventoryItems[i].keyword = originalItemBase.keyword;
            database._inventoryItems[i].canBeEquipped = originalItemBase.canBeEquipped;
            database._inventoryItems[i].canBeEnchanted = originalItemBase.canBeEnchanted;
            database._inventoryItems[i].bookOrNote = originalItemBase.bookOrNote;
            database._inventoryItems[i].overrideShieldUse = originalItemBase.overrideShieldUse;
            if (database._inventoryItems[i].itemAttributeModifiers == null)
            {
                database._inventoryItems[i].itemAttributeModifiers = new List<ItemAttributeModifier>();
            }
            if (database._inventoryItems[i].itemAttributeModifiers.Count == 0)
            {
                database._inventoryItems[i].itemAttributeModifiers.Add(new ItemAttributeModifier());
            }
            
            // These corrections run only when neither onApple nor onOSX is set. They form an
            // else-if chain, so at most one applies per item.
            if (!Tracker.ST.database.onApple && !Tracker.ST.database.onOSX)
            {
                if (database._inventoryItems[i].unidentifiedName.Contains(" Ore") || database._inventoryItems[i].unidentifiedName == "Manatite")
                {
                    database._inventoryItems[i].isOre = true;
                }
                else if (database._inventoryItems[i].identifiedName == "Isobel's Inheretance")
                {
                    database._inventoryItems[i].identifiedName = "Isobel's Inheritance";
                }
                else if (database._inventoryItems[i].setName == "Ashkin")
                {
                    if (database._inventoryItems[i].prefabName == "ashkins_fangs_1-1")
                    {
                        database._inventoryItems[i].SetBodyType("Neck");
                    }
                }
                else if (database._inventoryItems[i].prefabName == "moldy_book_1")
                {
                    database._inventoryItems[i].isMoldyBook = true;
                }
                else if (database._inventoryItems[i].prefabName == "planar_slag_1-1")
                {
                    if (database._inventoryItems[i].itemAttributeModifiers[0].enchantment == false)
                    {
                        database._inventoryItems[i].itemAttributeModifiers[0].enchantment = true;
                        database._inventoryItems[i].itemAttributeModifiers[0].modExtraSpell = "Gravitanos";
                    }
                }
                else if (database._inventoryItems[i].prefabName == "bucket_1-1")
                {
                    database._inventoryItems[i].itemToReplace = "Blank/blank_item";
                }
                else if (database._inventoryItems[i].prefabName.Contains("_gel_1-1") || database._inventoryItems[i].prefabName.Contains("milk_bucket_1-1"))
                {
                    database._inventoryItems[i].itemToReplace = "Special/bucket_1-1";
                }
            }
            if (itemType == "SpellBook")
            {
                database._inventoryItems[i].canBeSold = false;
            }
            if (database._inventoryItems[i].unique)
            {
                database._inventoryItems[i].canBeEnchanted = true; 
            }
            if (itemType == "Key")
            {
                database._inventoryItems[i].identifiedName = originalItemBase.identifiedName;
            }
            // Moonstones are totalled across the inventory and, further down, across the contents
            // of chests. The total overwrites moonstoneCount at the end. Their stack cap is forced
            // to 99 both here and in chests.
            if (database._inventoryItems[i].prefabName == "moonstones_1-1")
            {
                database._inventoryItems[i].canBeSold = false;
                database._inventoryItems[i].itemNotes = originalItemBase.itemNotes;
                moonstones += database._inventoryItems[i].numberInStack;
                database._inventoryItems[i].stackMax = 99;
            }
            if (database._inventoryItems[i].unidentifiedName == "Elder Stone")
            {
                database._inventoryItems[i].isOre = true;
            }
            // Reads modifier 0; every item was given at least one modifier above.
            if (database._inventoryItems[i].itemAttributeModifiers[0].modMonsterType.Count > 0)
            {
                if(database._inventoryItems[i].prefabName == "abbermantus_1-1")
                {
                    database._inventoryItems[i].setName = "Aberrant";
                }
                for (int j = 0; j < database._inventoryItems[i].itemAttributeModifiers[0].modMonsterType.Count; j++)
                {
                    // Only modifier 0's monster-type list is checked; every matching entry in it
                    // is rewritten.
                    if (database._inventoryItems[i].itemAttributeModifiers[0].modMonsterType[j] == "Abberation")
                    {
                        database._inventoryItems[i].itemAttributeModifiers[0].modMonsterType[j] = "Aberration";
                    }
                }
            }
            item.transform.parent = inventoryHolder;
            item.SetActive(false);
            // The scene item's ItemBase becomes the same object as the database record, so later
            // edits through the item change the stored data.
            ItemBase itemBase = item.GetComponent<ItemHolder>().itemBase = database._inventoryItems[i];

            if (item.name.Contains("ring"))
            {
                GF.CheckForRingThings(item, itemBase);
            }
            if (item.name.Contains("necklace"))
            {
                GF.CheckForNecklaceThings(item, itemBase);
            }
            if (itemBase.m_ItemType.ToString() == "Chest")
            {
                GF.CheckForStashThings(item, itemBase);
            }
            // Forces the stack into 1..9999; for example, a stored 0 becomes 1 and 12000 becomes
            // 9999.
            itemBase.numberInStack = Mathf.Clamp(itemBase.numberInStack, 1, 9999);
            inventoryItems.Add(itemBase);
            if(inventoryItems[inventoryItems.Count - 1].itemAttributeModifiers == null)
            {
                inventoryItems[inventoryItems.Count - 1].itemAttributeModifiers = new List<ItemAttributeModifier>();
            }
            if (inventoryItems[inventoryItems.Count - 1].itemAttributeModifiers.Count == 0)
            {
                inventoryItems[inventoryItems.Count - 1].itemAttributeModifiers.Add(new ItemAttributeModifier());
            }
            if (itemBase.chest)
            {
                StashController sc = item.GetComponent<StashController>();
                StashBase stashBase = null;
                // Chest i takes its contents from database._inventoryItemsSB[i], so the database
                // item and stash lists must stay index-aligned.
                stashBase = sc.stashBase = database._inventoryItemsSB[i];
                sc = item.GetComponent<StashController>();
                inventoryItemsSB.Add(stashBase);
                // When the prefab is a drop stash but the stored stash is not,
                // CreateDropStash(true) is called and the rest is skipped. That includes the blank
                // padding and the moonstone count for this chest.
                if (sc.dropStash && !database._inventoryItemsSB[i].dropStash)
                {
                    sc.CreateDropStash(true);
                    continue;
                }
                // Pads the chest with blank entries up to holdAmount. For example, a holdAmount of
                // 8 with 5 stored entries adds 3 blanks. Extra entries are not removed.
                while (inventoryItemsSB[i].myItems.Count < inventoryItems[i].holdAmount)
                {
                    inventoryItemsSB[i].myItems.Add(new ItemBase());
                    inventoryItemsSB[i].myItems[inventoryItemsSB[i].myItems.Count - 1].prefabName = "blank_item";
                    inventoryItemsSB[i].myItems[inventoryItemsSB[i].myItems.Count - 1].SetMaterialType("Blank");
                }
                sc.stashBase = inventoryItemsSB[i];
                sc.ReawakenDropStash();
                for (int j = 0; j < sc.stashBase.myItems.Count; j++)
                {
                    if (sc.stashBase.myItems[j].prefabName == "moonstones_1-1")
                    {
                        moonstones += sc.stashBase.myItems[j].numberInStack;
                        sc.stashBase.myItems[j].stackMax = 99;
                    }
                }
            }
            else
            {
                inventoryItemsSB.Add(new StashBase());
            }
        }
        Tracker.ST.gameVariables.myVariables.moonstoneCount = moonstones;
    }
    /// <summary>
    /// Loads "Prefabs/&lt;itemType&gt;/&lt;itemName&gt;" from Resources and falls back to the blank
    /// item prefab when nothing is found.
    /// </summary>
    public GameObject GenerateItem(string itemName, string itemType)
    {
        GameObject itemToGenerate;
        GameObject itemInScene;
        itemToGenerate = Resources.Load("Prefabs/" + itemType + "/" + itemName) as GameObject;
        if (itemToGenerate == null)
        {
            itemToGenerate = Resources.Load("Prefabs/Items/Blank/blank_item") as GameObject;
        }
        itemInScene = Instantiate(itemToGenerate, Vector3.zero, Quaternion.identity);
        // The instance is named after the requested name, which avoids Unity's "(Clone)" suffix.
        // Even a fallback blank carries the requested name, and the name checks for blank, ring
        // and necklace read this value.
        itemInScene.name = itemName;

        return itemInScene;
    }
    public void AssignWearableItems(EntityStats entityStats)//LOCAL PLAYER EQUIPMENT
    {
        // During combat, slots are reassigned only while the combat cycler is handling inventory.
        if (SceneController.sceneController.inCombat && !SceneController.sceneController.combatCycler.handlingInventory)
        {
            return;
        }
        // Slots are read by child position, so equipmentHolder must have at least 12 children in
        // the order GeneratePlayerItems creates them.
        entityStats._ItemBack = entityStats.equipmentHolder.transform.GetChild(0).gameObject;
        entityStats._ItemHead = entityStats.equipmentHolder.transform.GetChild(1).gameObject;
        entityStats._ItemNeck = entityStats.equipmentHolder.transform.GetChild(2).gameObject;
        entityStats._ItemWeapon = entityStats.equipmentHolder.transform.GetChild(3).gameObject;
        // A blank weapon slot clears hasWeapon on the combat controller.
        if (entityStats._ItemWeapon.name == "blank_item")
        {
            entityStats.entityController.combatController.hasWeapon = false;
            entityStats._ItemWeapon.SetActive(false);
        }
        else
        {
            entityStats.entityController.combatController.hasWeapon = true;
        }
        entityStats._ItemChest = entityStats.equipmentHolder.transform.GetChild(4).gameObject;
        entityStats._ItemShield = entityStats.equipmentHolder.transform.GetChild(5).gameObject;
        entityStats._ItemSpellBook = entityStats.equipmentHolder.transform.GetChild(6).gameObject;
        entityStats._ItemWaist = entityStats.equipmentHolder.transform.GetChild(7).gameObject;
        print("Waist: " + entityStats._ItemWaist.name);
        entityStats._ItemHands = entityStats.equipmentHolder.transform.GetChild(8).gameObject;
        entityStats._ItemTrinket = entityStats.equipmentHolder.transform.GetChild(9).gameObject;
        entityStats._ItemFeet = entityStats.equipmentHolder.transform.GetChild(10).gameObject;
        entityStats._ItemFinger = entityStats.equipmentHolder.transform.GetChild(11).gameObject;
        

        // Every equipment child is deactivated, including any beyond the 12 named slots.
        for (int i = 0; i < entityStats.equipmentHolder.transform.childCount; i++)
        {
            entityStats.equipmentHolder.transform.GetChild(i).gameObject.SetActive(false);
            // For the hero named "Arbo", fangs worn in the head slot have their body type set to
            // Neck through myWornEquipmentIB[1].
            if (i == 1 && entityStats.gameObject.name == "Arbo" && entityStats.equipmentHolder.transform.GetChild(i).GetComponent<ItemHolder>().itemBase.prefabName == "ashkins_fangs_1-1")
            {
                entityStats.myWornEquipmentIB[1].SetBodyType("Neck");
            }
        }
    }
    /// <summary>
    /// Returns true when the hero ties for or holds the party's highest level in the skill. Level 1
    /// never counts, so it returns false when everyone is at 1. For example, with levels 3, 5 and
    /// 5, the first hero's entry is dropped once 5 is seen, and the method returns true for either
    /// hero at 5.
    /// </summary>
    public bool GetHighestSkill(GameObject hero, string skillToCheck)
    {
        float largestSkill = 1f;
        float largestSkillPartyHero = 1f;
        List<string> heroesToSort = new List<string>();
        List<string> heroesToRemove = new List<string>();
        for(int i = 0; i < partyMembers.Count; i++)
        {
            largestSkillPartyHero = Parser.GetSkillLvl(allCharacterStats[i], allCharacterStats[i].skillsHolder.mySkills, skillToCheck);
            // Entries are "name/level" strings. A level is only added when it is at least the best
            // so far, so the list holds levels that never decrease.
            if(largestSkillPartyHero>= largestSkill)
            {
                if (largestSkillPartyHero != 1)
                {
                    largestSkill = largestSkillPartyHero;
                    heroesToSort.Add(partyMembers[i].name + "/" + largestSkillPartyHero.ToString());
                }
            }
            for (int j = 0; j < heroesToSort.Count; j++)
            {
                string[] sortOut = heroesToSort[j].Split('/');
                // After each hero, entries of other heroes below the current best are marked for
                // removal. Ties are kept because they are not strictly lower.
                if (sortOut[0] != partyMembers[i].name && GF.FixParse(sortOut[1]) < largestSkill)
                {
                    heroesToRemove.Add(heroesToSort[j]);
                }
            }
        }
        for (int i = 0; i < heroesToRemove.Count; i++)
        {
            if (heroesToSort.Contains(heroesToRemove[i]))
            {
                heroesToSort.Remove(heroesToRemove[i]);
            }
        }
        for(int i = 0; i < heroesToSort.Count; i++)
        {
            if (heroesToSort[i].Split('/')[0] == hero.name)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Averages the hero's helper stats for the skill, each divided by 10. Two helper fields of 14
    /// and 12 give (1.4 + 1.2) / 2 = 1.3. A skill with no helper stats returns 0.
    /// </summary>
    public float GetSkillBonuses(EntityStats hero, string skillToCheck)
    {
        List<SkillBase> mySkills = hero.skillsHolder.mySkills;
        SkillBase mySkill = mySkills[Parser.GetSkillNum(mySkills, skillToCheck)];
        float skillReturn = 0;
        float helperStats = 0;
        if (mySkill.helperStats.Count != 0)
        {
            for (int i = 0; i < mySkill.helperStats.Count; i++)
            {
                helperStats++;
                // The helper names are looked up by reflection as public fields of the hero's
                // type. The unboxing cast to float throws unless the field holds a float, and a
                // missing field makes GetField return null.
                skillReturn += (float)hero.GetType().GetField(mySkill.helperStats[i]).GetValue(hero) / 10;
            }
            skillReturn /= helperStats;
        }
        return skillReturn;
    }
    /// <summary>
    /// Signed and not rounded: 16 gives 3, 11 gives 0.5 and 9 gives -0.5.
    /// </summary>
    public float GetStatBonus(float statNum)
    {
        return ((statNum - 10) / 2);
    }
    /// <summary>
    /// Adds the hero's own skill level to the average level of the other counted heroes. For
    /// example, own 4 with others at 2 and 6 gives 4 + 4 = 8. Dead heroes count only when
    /// includeDead is set.
    /// </summary>
    public float GetSharedSkill(GameObject hero, string skillToCheck, bool test, bool includeDead = false)
    {
        float skillNum = 0;
        int HeroesAlive = 0;
        float skillsOthers = 0;
        int HeroesAliveNum = 0;
        for(int i = 0; i < partyMembers.Count; i++)
        {
            if (!allCharacterCC[i].isDead)
            {
                HeroesAlive++;
            }
            // The hero's own level is added once and the loop continues, so it is never part of
            // the others' average. A dead hero, when includeDead is false, adds nothing at all.
            if (partyMembers[i] == hero)
            {
                if (includeDead || !allCharacterCC[i].isDead)
                {
                    skillNum += Parser.GetSkillLvl(allCharacterStats[i], allCharacterStats[i].skillsHolder.mySkills, skillToCheck);
                    continue;
                }
            }
            if (includeDead || !allCharacterCC[i].isDead)
            {
                skillsOthers += Parser.GetSkillLvl(allCharacterStats[i], allCharacterStats[i].skillsHolder.mySkills, skillToCheck);
                HeroesAliveNum++;
            }
        }
        // No division happens when nobody else counts, so a lone hero returns just its own level.
        if(partyMembers.Count > 1 && HeroesAliveNum > 0)
        {
            skillsOthers = skillsOthers / HeroesAliveNum;
        }
        skillNum += skillsOthers;
        // Mathf.RoundToInt sends halves to the even integer, so 8.5 becomes 8 and 9.5 becomes 10.
        return Mathf.RoundToInt(skillNum);
    }
}
