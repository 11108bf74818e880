/*
 * Serializable snapshot of a game session: save name, player position and facing, time of day and
 * location flags, inventory, known monsters, heroes, per-scene SceneBase records, quests, recipes,
 * variables and secrets. Every member is a plain public field, with no methods and no required
 * order of calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class TransferData
{
    public int numberIterator;
    public string savedGameName;
    public string character1Name;
    public string character2Name;
    public string sceneName;   
    public float playerLocationX;
    public float playerLocationY;
    public float playerLocationZ;
    public bool flipX;
    public bool torchStatus;
    public float secondFloorFade;
    public float currentTimeOfDay;
    public float globalTime;
    /// <summary>
    /// Six separate flags declared on one line; nothing here keeps dayTime and nightTime, or
    /// overWorld and underGround, mutually exclusive.
    /// </summary>
    public bool dayTime, nightTime, insideStructure, outside, overWorld, underGround;

    public List<ItemBase> inventoryItems = new List<ItemBase>();
    public List<StashBase> inventoryItemsSB = new List<StashBase>();
    public List<TraitBase> knownMonsterTypes = new List<TraitBase>();
    public List<TraitBase> knownMonsterBodies = new List<TraitBase>();

    public List<MonsterBase> knownMonsters = new List<MonsterBase>();
    
    public List<HeroBase> heroBase = new List<HeroBase>();
    public List<HeroBase> heroBaseCollection = new List<HeroBase>();
    public List<string> joinedHeroes = new List<string>();
    
    public List<StashBase> lookup_stashNames = new List<StashBase>();


    //SCENE STUFF
    public List<SceneBase> lookupScene = new List<SceneBase>();
    
    //QUEST STUFF
    public List<QuestBase> myQuests = new List<QuestBase>();
    public int questNum;
    
    //RECIPES STUFF
    public List<RecipeList> myRecipes = new List<RecipeList>();

    public VariableBase myVariables = new VariableBase();
    /// <summary>
    /// Unlike the lists above, these four lists have no initializer, so on an instance made with
    /// new they stay null until assigned.
    /// </summary>
    public List<string> lookup_secretNames;
    public List<string> lookup_secretValues;

    public string enemyToRemove;

    public List<string> knownCharacters;
    public List<string> knownTopicWords;
}
