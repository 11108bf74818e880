/*
 * Brings loaded save data in line with current game content. It renames quests, topic words and
 * item names, patches the shop settings of specific townsfolk, and replaces null lists with empty
 * ones. It pads flag lists to fixed lengths and copies values from prefabs loaded through
 * Resources. TestBackwardsCompatibility runs these steps in a fixed order and merges achievements
 * before and after them. A large block of migrations runs only when GF.ParseVersionNumber returns
 * false for the saved version number, and several inner blocks are further gated by
 * GF.CheckVersionMatch against a version string. ReorderSpells rebuilds each hero's spell list so
 * that a locked spell is placed only after the spell named by its lockedBy is already placed.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Database : MonoBehaviour
{
    /// <summary>
    /// Changes the Database fields and the data reached through Tracker.ST in place and returns
    /// nothing. Many steps check the current value before adding or replacing, so running them on
    /// data that is already migrated leaves it as it is.
    /// </summary>
    public void TestBackwardsCompatibility()
    {
        print("RUNNING THROUGH COMPATABILITTY TEST");
        // This is one of two calls to the achievement merge, the other being the last line of the
        // method. Both calls add missing achievements to the saved list and refresh the existing
        // ones.
        UpdateAchievementList();
        // After a quest is renamed, each of its phases has parentQuestName copied from the new
        // name, so the phases keep pointing at their quest by name.
        for (int i = 0; i < _myQuests.Count; i++)
        {
            if (_myQuests[i].questName == "Delicate Palette")
            {
                _myQuests[i].questName = "Delicate Palate";
                for (int j = 0; j < _myQuests[i].phases.Count; j++)
                {
                    _myQuests[i].phases[j].parentQuestName = _myQuests[i].questName;
                }
            }
        }
        // List.Remove takes out only the first entry equal to this exact string.
        _knownTopicWords.Remove("Delicate Palatte");
        // The loop runs backward so that RemoveAt(i) shifts only entries that have already been
        // visited. Empty strings are skipped because Substring(0, Length - 1) would be given a
        // length of -1 and throw.
        for (int i = _knownTopicWords.Count - 1; i > -1; i--)
        {
            if(_knownTopicWords[i] != "")
            {
                // An entry is dropped when the list also holds it without its last character, or
                // when it holds it with "s" appended. With "Rune" and "Runes", the backward pass
                // reaches "Runes" first and removes it because "Rune" is present. Whether "Rune"
                // then stays depends on the list read through Tracker.ST.database no longer
                // holding "Runes".
                if (_knownTopicWords.Contains(_knownTopicWords[i].Substring(0, _knownTopicWords[i].Length - 1)) || Tracker.ST.database._knownTopicWords.Contains(_knownTopicWords[i] + "s"))
                {
                    _knownTopicWords.RemoveAt(i);
                }
            }
        }

        // A null flag list becomes a fixed-length all-false list: eight entries for markKnowledge
        // and seven for runeKnowledge. A list that already exists keeps whatever length it has.
        if (Tracker.ST.gameVariables.myVariables.markKnowledge == null)
        {
            Tracker.ST.gameVariables.myVariables.markKnowledge = new List<bool> { false, false, false, false, false, false, false, false };
        }
        if (Tracker.ST.gameVariables.myVariables.runeKnowledge == null)
        {
            Tracker.ST.gameVariables.myVariables.runeKnowledge = new List<bool> { false, false, false, false, false, false, false };
        }
        // Null entries in _heroBaseCollection are skipped by this loop.
        for (int i = 0; i < _heroBaseCollection.Count; i++)
        {
            if (_heroBaseCollection[i] != null)
            {
                if (_heroBaseCollection[i].additionalQuestWords != null)
                {
                    // The loop walks backward so that RemoveAt keeps the indices still to be
                    // visited valid. Every copy of the old quest word is removed, not only the
                    // first.
                    for (int j = _heroBaseCollection[i].additionalQuestWords.Count - 1; j > -1; j--)
                    {
                        if (_heroBaseCollection[i].additionalQuestWords[j] == "Delicate Palette")
                        {
                            _heroBaseCollection[i].additionalQuestWords.RemoveAt(j);
                        }
                    }
                }

                // The Contains test stops "unique" from being added a second time when this method
                // runs again on the same data.
                if (_heroBaseCollection[i].originalName == "Irikag_1-1" && _heroBaseCollection[i].shopBase != null && !_heroBaseCollection[i].shopBase.doNotGenerate.Contains("unique"))
                {
                    _heroBaseCollection[i].shopBase.doNotGenerate.Add("unique");
                }

                if(_heroBaseCollection[i].originalName == "woodcutter_1-1" && _heroBaseCollection[i].shopBase != null)
                {
                    // Each of the three additions checks Contains first, so a repeated run adds
                    // nothing.
                    if(!_heroBaseCollection[i].shopBase.typeLimitationAcception.Contains("Arrow")) _heroBaseCollection[i].shopBase.typeLimitationAcception.Add("Arrow");
                    if (!_heroBaseCollection[i].shopBase.doNotGenerate.Contains("Staff")) _heroBaseCollection[i].shopBase.doNotGenerate.Add("Staff");
                    if (!_heroBaseCollection[i].shopBase.doNotGenerate.Contains("HandToHand")) _heroBaseCollection[i].shopBase.doNotGenerate.Add("HandToHand");
                }

                if(_heroBaseCollection[i].originalName == "farm_girl_1-1")
                {
                    if(_heroBaseCollection[i].additionalQuestWords != null && _heroBaseCollection[i].additionalQuestWords.Contains("Garden Pests"))
                    {
                        // Remove takes out only the first "Garden Pests" entry. The surrounding
                        // test has already checked that the list is not null.
                        _heroBaseCollection[i].additionalQuestWords.Remove("Garden Pests");
                    }
                }
            }
        }

        // For each party item, the modifiers are walked from the end. The first one met with a
        // non-empty setName is kept, and every earlier one with a non-empty setName is removed.
        // For [A set "x", B "", C set "y"], C is kept and sets removeMe, B is skipped, and A is
        // removed, giving [B, C].
        for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
        {
            bool removeMe = false;
            for (int j = Tracker.ST.partyController.inventoryItems[i].itemAttributeModifiers.Count - 1; j > -1; j--)
            {
                // The non-short-circuit & evaluates both sides, which here gives the same result
                // as && because neither side has side effects.
                if (Tracker.ST.partyController.inventoryItems[i].itemAttributeModifiers[j].setName != "" & removeMe)
                {
                    Tracker.ST.partyController.inventoryItems[i].itemAttributeModifiers.RemoveAt(j);
                }
                else if (Tracker.ST.partyController.inventoryItems[i].itemAttributeModifiers[j].setName != "")
                {
                    removeMe = true;
                }
                // This test sits inside the modifier loop, so it runs once per modifier and not at
                // all for a potion with no modifiers. Repeating the replacements gives the same
                // text, since neither new phrase contains the phrase it replaces. The item type is
                // compared by its string form.
                if (!GF.CheckVersionMatch(_myVariables.versionNumber, "1.0.2.9") && Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString() == "Potion")
                {
                    print("POTIONS!");
                    print(Tracker.ST.partyController.inventoryItems[i].unidentifiedName);
                    Tracker.ST.partyController.inventoryItems[i].unidentifiedName = Tracker.ST.partyController.inventoryItems[i].unidentifiedName.Replace("Rejuvination", "Rejuvenation");
                    Tracker.ST.partyController.inventoryItems[i].identifiedName = Tracker.ST.partyController.inventoryItems[i].identifiedName.Replace("Rejuvination", "Rejuvenation");
                    Tracker.ST.partyController.inventoryItems[i].unidentifiedName = Tracker.ST.partyController.inventoryItems[i].unidentifiedName.Replace("of Regeneration", "of Health Regeneration");
                    Tracker.ST.partyController.inventoryItems[i].identifiedName = Tracker.ST.partyController.inventoryItems[i].identifiedName.Replace("of Regeneration", "of Health Regeneration");
                    print(Tracker.ST.partyController.inventoryItems[i].unidentifiedName);
                    // Index 0 exists here because the modifier found first from the end is never
                    // removed, so the list still holds at least one entry.
                    if(Tracker.ST.partyController.inventoryItems[i].prefabName == "mana_1-1")
                    {
                        Tracker.ST.partyController.inventoryItems[i].itemAttributeModifiers[0].modManaPoints = 100;
                    }
                    if (Tracker.ST.partyController.inventoryItems[i].prefabName == "healing_1-1")
                    {
                        Tracker.ST.partyController.inventoryItems[i].itemAttributeModifiers[0].modHitPoints = 100;
                    }
                }
            }
        }

        // When this result is false, the large migration block further down runs.
        bool foundOne = GF.ParseVersionNumber(_myVariables.versionNumber);

        // The count check keeps an empty _heroBase from throwing when the first hero is made able
        // to join the party.
        if (_heroBase.Count > 0)
        {
            _heroBase[0].canJoinParty = true;
        }

        partyController.AddAllHeroesToDatabase();

        // A null list is created, and any list is then padded with false up to nine entries. A
        // longer list is left untouched.
        if(Tracker.ST.gameVariables.myVariables.keyStones == null)
        {
            Tracker.ST.gameVariables.myVariables.keyStones = new List<bool>();
        }
        while(Tracker.ST.gameVariables.myVariables.keyStones.Count < 9)
        {
            Tracker.ST.gameVariables.myVariables.keyStones.Add(false);
        }

        // Searches Tracker.ST.gameVariables.myQuests, not _myQuests, for "The Book". When no such
        // quest is found, the step sends quest messages for each visited scene whose name matches.
        bool foundBook = false;
        for (int i = 0; i < Tracker.ST.gameVariables.myQuests.Count; i++)
        {
            if (Tracker.ST.gameVariables.myQuests[i].questName == "The Book")
            {
                foundBook = true;
            }
        }
        if (!foundBook)
        {
            for (int i = 0; i < _lookupScene.Count; i++)
            {
                if (_lookupScene[i].sceneName == "underground_RenaultsShelter")
                {
                    // The list is cleared and then filled before each send. Between the two sends
                    // it is only appended to, so as far as this code goes CompleteQuestPhase sees
                    // "The Book" followed by "Find the Book".
                    Tracker.ST.floatingTrigger.listOfStrings.Clear();
                    Tracker.ST.floatingTrigger.listOfStrings.Add("The Book");
                    Tracker.ST.floatingTrigger.SendAMessage("AddQuest");
                    Tracker.ST.floatingTrigger.listOfStrings.Add("Find the Book");
                    Tracker.ST.floatingTrigger.SendAMessage("CompleteQuestPhase");
                }
                // The two scene tests are independent. A save that has both scenes in _lookupScene
                // gets both message sequences, in the order the scenes appear in the list.
                if (_lookupScene[i].sceneName == "town_Emerisk_indoors")
                {
                    Tracker.ST.floatingTrigger.listOfStrings.Clear();
                    Tracker.ST.floatingTrigger.listOfStrings.Add("The Book");
                    Tracker.ST.floatingTrigger.listOfStrings.Add("Find the Book");
                    Tracker.ST.floatingTrigger.SendAMessage("CompleteQuestPhaseAndUnlockNext");
                }
            }
        }

        if (!foundOne)
        {
            // Everything from here to the end of this block runs only on the false result from
            // GF.ParseVersionNumber above.
            print("Not up to date yet");
            #region Stuff For 0.8.1.3
            if(!GF.CheckVersionMatch(_myVariables.versionNumber, "0.8.1.3"))
            {
                Tracker.ST.gameVariables.myVariables.secondaryTutorialsEnabled = true;
            }
            #endregion

            // Each pass adds at most one StashBase while the stash list is shorter than the item
            // list, so after n passes it holds at least n entries. Starting from null with three
            // items, it ends with three.
            for (int i = 0; i < _inventoryItems.Count; i++)
            {
                if(_inventoryItemsSB == null)
                {
                    _inventoryItemsSB = new List<StashBase>();
                }
                if(_inventoryItemsSB.Count < _inventoryItems.Count)
                {
                    _inventoryItemsSB.Add(new StashBase());
                }
                if (_inventoryItems[i].prefabName == "blank_item")
                {
                    _inventoryItems[i].SetMaterialType("Blank");
                    _inventoryItems[i].usableOnlyByHumanoids = false;
                }
                // Guarantees at least one modifier per item, so code that reads index 0 finds an
                // entry.
                if(_inventoryItems[i].itemAttributeModifiers.Count == 0)
                {
                    _inventoryItems[i].itemAttributeModifiers.Add(new ItemAttributeModifier());
                }
                // Attributes are reloaded from the spellbook prefab of the same name. The step is
                // skipped when Resources.Load finds nothing or the asset is not a GameObject,
                // because the as-cast then gives null.
                if (_inventoryItems[i].prefabName.Contains("spellbook"))
                {
                    GameObject gO = Resources.Load("Prefabs/Items/SpellBook/" + _inventoryItems[i].prefabName) as GameObject;

                    if (gO != null)
                    {
                        _inventoryItems[i].attributeList = gO.GetComponent<ItemHolder>().itemBase.attributeList;
                    }
                }
                // A scale of 0 is treated as unset and becomes 1. Any other value is kept.
                if (_inventoryItems[i].imageScale == 0)
                {
                    _inventoryItems[i].imageScale = 1;
                }
                if(_inventoryItems[i].activateTriggersOnEquip == null)
                {
                    _inventoryItems[i].activateTriggersOnEquip = new List<string>();
                }
                // The ore tests use Contains rather than equality, so any prefab name that holds
                // the ore name matches.
                if (_inventoryItems[i].prefabName.Contains("iron_ore_1-1"))
                {
                    _inventoryItems[i].SetMaterialType("Iron");
                }
                if (_inventoryItems[i].prefabName.Contains("silver_ore_1-1"))
                {
                    _inventoryItems[i].SetMaterialType("Silver");
                }
                if (_inventoryItems[i].prefabName.Contains("corundum_ore_1-1"))
                {
                    _inventoryItems[i].SetMaterialType("Corundum");
                }
            }
            // Standard items carried by heroes get the same blank-item, spellbook, scale and
            // trigger-list fixes as stored items. They do not get the ore or modifier steps.
            for (int i = 0; i < _heroBase.Count; i++)
            {
                if (_heroBase[i].statChangeBase == null)
                {
                    _heroBase[i].statChangeBase = new List<StatChangeBase>();
                }

                for (int j = 0; j < _heroBase[i].myStandardItems.Count; j++)
                {
                    if (_heroBase[i].myStandardItems[j].prefabName == "blank_item")
                    {
                        _heroBase[i].myStandardItems[j].SetMaterialType("Blank");
                        _heroBase[i].myStandardItems[j].usableOnlyByHumanoids = false;
                    }
                    if (_heroBase[i].myStandardItems[j].prefabName.Contains("spellbook"))
                    {
                        GameObject gO = Resources.Load("Prefabs/Items/SpellBook/" + _heroBase[i].myStandardItems[j].prefabName) as GameObject;

                        if (gO != null)
                        {
                            _heroBase[i].myStandardItems[j].attributeList = gO.GetComponent<ItemHolder>().itemBase.attributeList;
                        }
                    }
                    if (_heroBase[i].myStandardItems[j].imageScale == 0)
                    {
                        _heroBase[i].myStandardItems[j].imageScale = 1;
                    }
                    if (_heroBase[i].myStandardItems[j].activateTriggersOnEquip == null)
                    {
                        _heroBase[i].myStandardItems[j].activateTriggersOnEquip = new List<string>();
                    }
                }

                for (int j = 0; j < _heroBase[i].mySpells.Count; j++)
                {
                    // A cappedLevel of 0 is taken as unset and filled from skill_Lvl through an
                    // (int) cast. If skill_Lvl has a fraction, the cast drops it, so 3.7 gives 3.
                    if (_heroBase[i].mySpells[j].cappedLevel == 0)
                    {
                        _heroBase[i].mySpells[j].cappedLevel = (int)_heroBase[i].mySpells[j].skill_Lvl;
                    }
                }
                for (int j = 0; j < _heroBase[i].myAbilities.Count; j++)
                {
                    if (_heroBase[i].myAbilities[j].cappedLevel == 0)
                    {
                        _heroBase[i].myAbilities[j].cappedLevel = (int)_heroBase[i].myAbilities[j].skill_Lvl;
                    }
                }
            }
            // Applies the same cappedLevel fill to every hero in the collection, for both spells
            // and abilities.
            for (int i = 0; i < _heroBaseCollection.Count; i++)
            {
                for (int j = 0; j < _heroBaseCollection[i].mySpells.Count; j++)
                {
                    if (_heroBaseCollection[i].mySpells[j].cappedLevel == 0)
                    {
                        _heroBaseCollection[i].mySpells[j].cappedLevel = (int)_heroBaseCollection[i].mySpells[j].skill_Lvl;
                    }
                }
                for (int j = 0; j < _heroBaseCollection[i].myAbilities.Count; j++)
                {
                    if (_heroBaseCollection[i].myAbilities[j].cappedLevel == 0)
                    {
                        _heroBaseCollection[i].myAbilities[j].cappedLevel = (int)_heroBaseCollection[i].myAbilities[j].skill_Lvl;
                    }
                }
            }
            for (int i = 0; i < _heroBase.Count; i++)
            {
                if(_heroBase[i].arcaneLeaksFound == null)
                {
                    _heroBase[i].arcaneLeaksFound = new List<string>();
                }
            }
            // Null scene lists are replaced first, because the next loop reads
            // summoningStones.Count on every scene.
            for (int i = 0; i < _lookupScene.Count; i++)
            {
                if(_lookupScene[i].summoningStones == null)
                {
                    _lookupScene[i].summoningStones = new List<StoneBase>();
                }
                if(_lookupScene[i].exitNames == null)
                {
                    _lookupScene[i].exitNames = new List<ExitBase>();
                }
            }

            for (int i = 0; i < _lookupScene.Count; i++)
            {
                // Stones with a null or empty sceneName are removed, walking back to front so that
                // RemoveAt leaves the unvisited indices unchanged.
                for (int j = _lookupScene[i].summoningStones.Count - 1; j > -1; j--)
                {
                    if (_lookupScene[i].summoningStones[j].sceneName == "" || _lookupScene[i].summoningStones[j].sceneName == null)
                    {
                        _lookupScene[i].summoningStones.RemoveAt(j);
                    }
                }
            }

            for (int i = 0; i < _myQuests.Count; i++)
            {
                // Every default quest with the same name as the saved quest is passed to
                // MatchQuests, in the order of the default list.
                for (int j = 0; j < defaultQuestHolder.myQuests.Count; j++)
                {
                    if (_myQuests[i].questName == defaultQuestHolder.myQuests[j].questName)
                    {
                        MatchQuests(_myQuests[i], defaultQuestHolder.myQuests[j]);
                    }
                }
            }
            print("SB COUNT:                      : + " + _inventoryItemsSB.Count);
            if (!GF.CheckVersionMatch(_myVariables.versionNumber, "1.2.2.5"))
            {
                for (int i = 0; i < _heroBaseCollection.Count; i++)
                {
                    // The Townsfolk prefab is loaded and its EntityController read without a null
                    // check. This requires that prefab and component to exist for this entry.
                    if (_heroBaseCollection[i].originalName == "Irikag_1-1" && (Resources.Load("Prefabs/Townsfolk/" + _heroBaseCollection[i].originalName) as GameObject).GetComponent<EntityController>().shopController != null)
                    {
                        _heroBaseCollection[i].shopBase.doNotGenerate.Add("SpellBook");
                    }
                }
            }

            // Null entries are skipped. The townsfolk prefab gO is loaded once per entry and
            // reused by every version block below.
            for (int i = 0; i < _heroBaseCollection.Count; i++)
            {
                if (_heroBaseCollection[i] == null)
                {
                    continue;
                }
                if (_heroBaseCollection[i].whoHasBeenGreeted == null)
                {
                    _heroBaseCollection[i].whoHasBeenGreeted = new List<string>();
                }
                print(_heroBaseCollection[i].originalName);
                GameObject gO = Resources.Load("Prefabs/Townsfolk/" + _heroBaseCollection[i].originalName) as GameObject;
                // Unity's bool conversion of gO tests whether the prefab loaded. specialItemsIBuy
                // is filled from the prefab only while it is null. itemsThatWillNotBeBought is
                // replaced whenever it is not null, so a null one stays null.
                if (gO && _heroBaseCollection[i].shopBase != null)
                {
                    if (_heroBaseCollection[i].shopBase.specialItemsIBuy == null)
                    {
                        ShopController SC = gO.GetComponent<EntityController>().shopController;
                        if (SC && _heroBaseCollection[i].shopBase.specialItemsIBuy == null)
                        {
                            _heroBaseCollection[i].shopBase.specialItemsIBuy = SC.shopBase.specialItemsIBuy;
                        }
                    }
                    if (_heroBaseCollection[i].shopBase.itemsThatWillNotBeBought != null)
                    {
                        ShopController SC = gO.GetComponent<EntityController>().shopController;
                        if (SC)
                        {
                            _heroBaseCollection[i].shopBase.itemsThatWillNotBeBought = SC.shopBase.itemsThatWillNotBeBought;
                        }
                    }
                }

                #region Stuff For 0.7.9.1
                // These fixes need the prefab, hence the gO test. Inside them the shopController
                // is read directly in some places, so each named prefab must carry one.
                if (!GF.CheckVersionMatch(_myVariables.versionNumber, "0.7.9.1"))
                {
                    if (gO != null)
                    {
                        if(_heroBaseCollection[i].originalName == "scaphin_villager_3-1")
                        {
                            EntityController eC = gO.GetComponent<EntityController>();
                            if(eC.shopController != null)
                            {
                                // The saved doNotGenerate is set to the prefab's list object
                                // rather than to a merged list.
                                _heroBaseCollection[i].shopBase.doNotGenerate = eC.shopController.shopBase.doNotGenerate;
                            }
                        }
                        if(_heroBaseCollection[i].originalName == "smith_1-1")
                        {
                            EntityController eC = gO.GetComponent<EntityController>();
                            // "Chitin" is added once. The prefab's accepted types are then merged
                            // in with no duplicates, "bucket_1-1" is added once, and the first
                            // "Weapon" entry is removed.
                            if (eC.shopController != null && !_heroBaseCollection[i].shopBase.doNotGenerate.Contains("Chitin"))
                            {
                                _heroBaseCollection[i].shopBase.doNotGenerate.Add("Chitin");
                            }
                            for (int j = 0; j < eC.shopController.shopBase.typeLimitationAcception.Count; j++)
                            {
                                if (!_heroBaseCollection[i].shopBase.typeLimitationAcception.Contains(eC.shopController.shopBase.typeLimitationAcception[j]))
                                {
                                    _heroBaseCollection[i].shopBase.typeLimitationAcception.Add(eC.shopController.shopBase.typeLimitationAcception[j]);
                                }
                            }
                            if (eC.shopController != null)
                            {
                                if (!_heroBaseCollection[i].shopBase.alwaysMakeOne.Contains("Special/bucket_1-1/Default"))
                                {
                                    _heroBaseCollection[i].shopBase.alwaysMakeOne.Add("Special/bucket_1-1/Default");
                                }
                                if(_heroBaseCollection[i].shopBase.typeLimitationAcception.Contains("Weapon"))
                                {
                                    _heroBaseCollection[i].shopBase.typeLimitationAcception.Remove("Weapon");
                                }
                            }
                        }
                        if(_heroBaseCollection[i].originalName == "woodcutter_1-1")
                        {
                            EntityController eC = gO.GetComponent<EntityController>();
                            // The merge loop reads the prefab's shopController without a null
                            // test, so the woodcutter prefab must have one.
                            for (int j = 0; j < eC.shopController.shopBase.typeLimitationAcception.Count; j++)
                            {
                                if (!_heroBaseCollection[i].shopBase.typeLimitationAcception.Contains(eC.shopController.shopBase.typeLimitationAcception[j]))
                                {
                                    _heroBaseCollection[i].shopBase.typeLimitationAcception.Add(eC.shopController.shopBase.typeLimitationAcception[j]);
                                }
                            }
                            // The removal runs after the merge, so a "Weapon" entry brought in
                            // from the prefab is taken out again.
                            if (_heroBaseCollection[i].shopBase.typeLimitationAcception.Contains("Weapon"))
                            {
                                _heroBaseCollection[i].shopBase.typeLimitationAcception.Remove("Weapon");
                            }
                        }
                        if (_heroBaseCollection[i].originalName == "butcher_1-1")
                        {
                            EntityController eC = gO.GetComponent<EntityController>();
                            if (eC.shopController != null && !_heroBaseCollection[i].shopBase.doNotGenerate.Contains("moldy_bread_1-1"))
                            {
                                _heroBaseCollection[i].shopBase.doNotGenerate.Add("moldy_bread_1-1");
                            }
                        }
                    }
                }
                #endregion

                #region Stuff For 0.7.7.2
                if (!GF.CheckVersionMatch(_myVariables.versionNumber, "0.7.7.2"))
                {
                    if (_heroBaseCollection[i].originalName == "farm_boy_1-1")
                    {
                        // "Charm" is added only if it is not already present.
                        if (!_heroBaseCollection[i].shopBase.typeLimitationAcception.Contains("Charm"))
                        {
                            _heroBaseCollection[i].shopBase.typeLimitationAcception.Add("Charm");
                        }
                    }
                }
                #endregion

                #region Stuff For 1.2.2.2
                if (!GF.CheckVersionMatch(_myVariables.versionNumber, "1.2.2.2"))
                {
                    if (_heroBaseCollection[i].originalName == "farm_girl_1-1")
                    {
                        // This block reads gO without a null test, so the farm_girl, butcher and
                        // smith prefabs must exist when the version check is false.
                        EntityController eC = gO.GetComponent<EntityController>();
                        if (eC.shopController != null)
                        {
                            if (!_heroBaseCollection[i].shopBase.doNotGenerate.Contains("moldy_bread_1-1"))
                            {
                                _heroBaseCollection[i].shopBase.doNotGenerate.Add("moldy_bread_1-1");
                            }
                            // Merges the prefab's doNotGenerate into the saved list, skipping
                            // entries it already has.
                            for (int j = 0; j < eC.shopController.shopBase.doNotGenerate.Count; j++)
                            {
                                if (!_heroBaseCollection[i].shopBase.doNotGenerate.Contains(eC.shopController.shopBase.doNotGenerate[j]))
                                {
                                    _heroBaseCollection[i].shopBase.doNotGenerate.Add(eC.shopController.shopBase.doNotGenerate[j]);
                                }
                            }
                        }
                    }
                    if (_heroBaseCollection[i].originalName == "butcher_1-1")
                    {
                        EntityController eC = gO.GetComponent<EntityController>();
                        if (eC.shopController != null)
                        {
                            for (int j = 0; j < eC.shopController.shopBase.doNotGenerate.Count; j++)
                            {
                                if(!_heroBaseCollection[i].shopBase.doNotGenerate.Contains(eC.shopController.shopBase.doNotGenerate[j]))
                                {
                                    _heroBaseCollection[i].shopBase.doNotGenerate.Add(eC.shopController.shopBase.doNotGenerate[j]);
                                }
                            }
                        }
                    }
                    if (_heroBaseCollection[i].originalName == "smith_1-1")
                    {
                        EntityController eC = gO.GetComponent<EntityController>();
                        if (eC.shopController != null)
                        {
                            // Every matching entry in alwaysMakeOne is renamed in place, so the
                            // list keeps its length and order.
                            for(int j = 0; j < _heroBaseCollection[i].shopBase.alwaysMakeOne.Count; j++)
                            {
                                if(_heroBaseCollection[i].shopBase.alwaysMakeOne[j] == "Weapon/pick_axe_1-1/Default")
                                {
                                    _heroBaseCollection[i].shopBase.alwaysMakeOne[j] = "Weapon/pickaxe_1-1/Default";
                                }
                            }
                        }
                    }
                }
                #endregion
            }

            #region Stuff For 0.7.8.8
            if (!GF.CheckVersionMatch(_myVariables.versionNumber, "0.7.8.8"))
            {
                // Fills nine false entries only when keyStones is null at this point.
                if (Tracker.ST.gameVariables.myVariables.keyStones == null)
                {
                    Tracker.ST.gameVariables.myVariables.keyStones = new List<bool>();
                    for (int j = 0; j < 9; j++)
                    {
                        Tracker.ST.gameVariables.myVariables.keyStones.Add(false);
                    }
                }
            }
            #endregion

            for (int i = 0; i < _heroBaseCollection.Count; i++)
            {
                // Names that contain "wanderer" or "(" are skipped. The Characters path is tried
                // first, with Townsfolk as the fallback, and the prefab's iconSize is copied into
                // the saved entry.
                GameObject gOHero = Resources.Load("Prefabs/Characters/" + _heroBaseCollection[i].originalName) as GameObject;
                if (!_heroBaseCollection[i].originalName.Contains("wanderer") && !_heroBaseCollection[i].originalName.Contains("("))
                {
                    if (gOHero == null)
                    {
                        gOHero = Resources.Load("Prefabs/Townsfolk/" + _heroBaseCollection[i].originalName) as GameObject;
                    }
                    if (gOHero != null)
                    {
                        EntityStats gOEStat = gOHero.GetComponent<EntityStats>();
                        _heroBaseCollection[i].iconSize = gOEStat.iconSize;
                    }
                }
            }
            for (int i = 0; i < _knownMonsters.Count; i++)
            {
                print(_knownMonsters[i].monsterName);
                // A monster with no prefab of the same name under Prefabs/Monsters keeps its
                // current iconSize.
                GameObject gO = Resources.Load("Prefabs/Monsters/" + _knownMonsters[i].monsterName) as GameObject;

                if (gO != null)
                {
                    EntityStats gOEStat = gO.GetComponent<EntityStats>();
                    _knownMonsters[i].iconSize = gOEStat.iconSize;
                }
            }
            // Compares every pair and marks entry j as "RemoveMe" when it has the same actualName
            // and assignmentIdentifier as entry i. With [X, X, X], pass i=0 marks the last two,
            // and later passes only re-mark entries that are already marked, so only the earliest
            // copy survives.
            for (int i = 0; i < _knownMonsterTypes.Count; i++)
            {
                for (int j = 0; j < _knownMonsterTypes.Count; j++)
                {
                    if (j != i)
                    {
                        if (_knownMonsterTypes[j].actualName == _knownMonsterTypes[i].actualName)
                        {
                            if(_knownMonsterTypes[j].assignmentIdentifier == _knownMonsterTypes[i].assignmentIdentifier)
                            {
                                _knownMonsterTypes[j].actualName = "RemoveMe";
                            }
                        }
                    }
                }
            }
            // The walk runs backward so that RemoveAt is safe. Survivors are passed to MatchTrait
            // with every typeTrait whose identifier and name both equal theirs.
            for (int i = _knownMonsterTypes.Count - 1; i > -1; i--)
            {
                if(_knownMonsterTypes[i].actualName == "RemoveMe")
                {
                    _knownMonsterTypes.RemoveAt(i);
                    continue;
                }
                for (int j = 0; j < traitHolder.typeTraits.Count; j++)
                {
                    if (_knownMonsterTypes[i].assignmentIdentifier == traitHolder.typeTraits[j].assignmentIdentifier)
                    {
                        if (_knownMonsterTypes[i].actualName == traitHolder.typeTraits[j].actualName)
                        {
                            MatchTrait(_knownMonsterTypes[i], traitHolder.typeTraits[j]);
                        }
                    }
                }
            }
            for (int i = _knownMonsterBodies.Count - 1; i > -1; i--)
            {
                // Entries named "RemoveMe" are removed. The others are matched against bodyTraits
                // by both identifier and name.
                if (_knownMonsterBodies[i].actualName == "RemoveMe")
                {
                    _knownMonsterBodies.RemoveAt(i);
                    continue;
                }
                for (int j = 0; j < traitHolder.bodyTraits.Count; j++)
                {
                    if (_knownMonsterBodies[i].assignmentIdentifier == traitHolder.bodyTraits[j].assignmentIdentifier)
                    {
                        if (_knownMonsterBodies[i].actualName == traitHolder.bodyTraits[j].actualName)
                        {
                            MatchTrait(_knownMonsterBodies[i], traitHolder.bodyTraits[j]);
                        }
                    }
                }
            }
            for (int i = _knownMonsters.Count - 1; i > -1; i--)
            {
                for (int j = 0; j < traitHolder.speciesTraits.Count; j++)
                {
                    // The species match is a substring test on monsterName, so a name
                    // "giant_rat_2" matches an identifier "rat". Traits are then paired by
                    // actualName.
                    if (_knownMonsters[i].monsterName.Contains(traitHolder.speciesTraits[j].assignmentIdentifier))
                    {
                        for (int k = 0; k < _knownMonsters[i].monsterTraits.Count; k++)
                        {
                            if (_knownMonsters[i].monsterTraits[k].actualName == traitHolder.speciesTraits[j].actualName)
                            {
                                MatchTrait(_knownMonsters[i].monsterTraits[k], traitHolder.speciesTraits[j]);
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < _heroBaseCollection.Count; i++)
            {
                for (int j = 0; j < _heroBaseCollection[i].myAbilities.Count; j++)
                {
                    // A mastery of 1 or more sets isMastered. A lower mastery never clears a flag
                    // that is already set.
                    if (_heroBaseCollection[i].myAbilities[j].mastery >= 1)
                    {
                        _heroBaseCollection[i].myAbilities[j].isMastered = true;
                    }
                }
            }

            if(_myRecipes == null)
            {
                _myRecipes = new List<RecipeList>();
            }
            // The name is replaced before the comparison, so the corrected name is what gets
            // matched against defaultRecipeHolder.potionRecipes.
            for (int j = 0; j < _myRecipes.Count; j++)
            {
                _myRecipes[j].recipeName = _myRecipes[j].recipeName.Replace("Rejuvination", "Rejuvenation");
                for (int i = 0; i < defaultRecipeHolder.potionRecipes.Count; i++)
                {
                    if (_myRecipes[j].recipeName == defaultRecipeHolder.potionRecipes[i].recipeName)
                    {
                        MatchRecipes(_myRecipes[j], defaultRecipeHolder.potionRecipes[i]);
                    }
                }
            }
        }
        // Runs whatever the version result. Each pass tests index 0, not i, for "menu_start" and
        // drops it unless the current scene is "combat_intro" or "menu_start". The loop stops
        // after the first removal of either kind, so at most one entry goes per call; with
        // ["menu_start", "combat_intro"] while in a town scene, only "menu_start" is removed.
        for (int i = 0; i < _lookupScene.Count; i++)
        {
            if(_lookupScene[0].sceneName == "menu_start")
            {
                if (SceneController.sceneController.sceneName != "combat_intro" && SceneController.sceneController.sceneName != "menu_start")
                {
                    _lookupScene.RemoveAt(0);
                    break;
                }
            }
            if (_lookupScene[i].sceneName == "combat_intro")
            {
                _lookupScene.RemoveAt(i);
                break;
            }
        }
        // The second achievement merge. It uses the same method as the first call at the top.
        UpdateAchievementList();
    }
    /// <summary>
    /// For each achievement in the controller, the saved entry with the same name is passed to
    /// MatchAchievement, and the search stops at the first match. When no saved entry matches, the
    /// controller's entry is added. A null saved list is created first, so the merge always has a
    /// list to write to.
    /// </summary>
    public void UpdateAchievementList()
    {
        if (Tracker.ST.gameVariables.myVariables.allAchievements == null)
        {
            Tracker.ST.gameVariables.myVariables.allAchievements = new List<AchievementBase>();
        }
        for (int i = 0; i < Tracker.ST.achievementController.allAchievements.Count; i++)
        {
            bool foundAchievement = false;
            for (int j = 0; j < Tracker.ST.gameVariables.myVariables.allAchievements.Count; j++)
            {
                if(Tracker.ST.gameVariables.myVariables.allAchievements[j].achievementName == Tracker.ST.achievementController.allAchievements[i].achievementName)
                {
                    MatchAchievement(Tracker.ST.gameVariables.myVariables.allAchievements[j], Tracker.ST.achievementController.allAchievements[i]);
                    foundAchievement = true;
                    break;
                }
            }
            if(foundAchievement == false)
            {
                Tracker.ST.gameVariables.myVariables.allAchievements.Add(Tracker.ST.achievementController.allAchievements[i]);
            }
        }
    }
    /// <summary>
    /// Starts each hero's new list with every spell whose lockedBy is null or empty. It then
    /// repeatedly inserts locked spells whose locker is already in the list, at index Mathf.Min(j,
    /// Count). For [A, B lockedBy A, C lockedBy B], this gives [A], then [A, B], then [A, B, C].
    /// </summary>
    void ReorderSpells()
    {
        for (int i = 0; i < _heroBase.Count; i++)
        {
            List<SpellBase> lockedMadeUnlocked = new List<SpellBase>();
            for (int j = 0; j < _heroBase[i].mySpells.Count; j++)
            {
                if(_heroBase[i].mySpells[j].lockedBy == null || _heroBase[i].mySpells[j].lockedBy == "")
                {
                    lockedMadeUnlocked.Add(_heroBase[i].mySpells[j]);
                }
            }
            // The loop always ends, because each pass either inserts at least one spell or, when
            // none can be placed, appends every remaining spell in its original order. That
            // fallback happens, for example, when a lockedBy names a spell the hero does not have.
            while(lockedMadeUnlocked.Count < _heroBase[i].mySpells.Count)
            {
                int countBefore = lockedMadeUnlocked.Count;
                for (int j = 0; j < _heroBase[i].mySpells.Count; j++)
                {
                    if(_heroBase[i].mySpells[j].lockedBy != null && _heroBase[i].mySpells[j].lockedBy != "" && !lockedMadeUnlocked.Contains(_heroBase[i].mySpells[j]))
                    {
                        for (int k = 0; k < lockedMadeUnlocked.Count; k++)
                        {
                            if(lockedMadeUnlocked[k].skillName == _heroBase[i].mySpells[j].lockedBy)
                            {
                                lockedMadeUnlocked.Insert(Mathf.Min(j, lockedMadeUnlocked.Count), _heroBase[i].mySpells[j]);
                                break;
                            }
                        }
                    }
                }
                if (lockedMadeUnlocked.Count == countBefore)
                {
                    for (int j = 0; j < _heroBase[i].mySpells.Count; j++)
                    {
                        if (!lockedMadeUnlocked.Contains(_heroBase[i].mySpells[j]))
                        {
                            lockedMadeUnlocked.Add(_heroBase[i].mySpells[j]);
                        }
                    }
                }
            }
            // The hero's spell list is replaced by the new list object, not reordered in place.
            _heroBase[i].mySpells = lockedMadeUnlocked;
        }
    }
    /// <summary>
    /// Has an empty body, so calling it changes nothing.
    /// </summary>
    public void DenaturePartyCollection()
    {
    }
}
