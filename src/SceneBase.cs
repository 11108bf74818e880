/*
 * Serializable per-scene record that groups everything kept for one scene: its name and timing
 * values, camp options, and lists of kiosks, toggles, doors, stashes, secrets, arcane marks,
 * tutorials and chatters. It also holds lookup lists for entities, townsfolk and heroes, trigger
 * names, and the coordinates of removed fog blockers. Every list field is created empty along with
 * the object, so a new instance holds no null list among them. The only logic is SetCampType; all
 * other fields are plain public data.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SceneBase
{
    //SCENE NAME
    public string sceneName;
    public bool firstTimeLoad;
    public float oldSceneGlobalTime;
    public float entryTime;
    public string dayClipName;
    public string nightClipName;
    public float fadeSecondFloor;
    
    //BOOL
    public bool canInnCamp;
    /// <summary>
    /// Tent camping starts allowed, while canInnCamp starts false.
    /// </summary>
    public bool canTentCamp = true;
    public enum CampStatus {Tent, Inn, None}
    public CampStatus m_CampStatus;
    /// <summary>
    /// Casts the int by the declaration order of CampStatus: 0 gives Tent, 1 gives Inn and 2 gives
    /// None.
    /// </summary>
    public void SetCampType (int campType) {m_CampStatus = (CampStatus)campType;}

    //TOGGLEBASE
    public List<KioskBase> kioskBases = new List<KioskBase>();
    public List<ToggleBase> toggleBases = new List<ToggleBase>();

    //GIVING ID STUFF
    public List<EntityState> _lookup_entities = new List<EntityState>();
    /// <summary>
    /// Entities and townsfolk each keep their own lists of states, names and flip flags, and this
    /// class does nothing to keep those lists the same length.
    /// </summary>
    public List<EntityState> _lookup_townsfolk = new List<EntityState>();
    public List<string> _lookup_entityNames = new List<string>();
    public List<string> _lookup_townsfolkNames = new List<string>();
    public List<bool> _lookup_entityFlipX = new List<bool>();
    public List<bool> _lookup_townsfolkFlipX = new List<bool>();

    //HEROELEMENTS STUFF
    public List<EntityState> _lookup_heroes = new List<EntityState>();
    public List<string> _lookup_heroNames = new List<string>();
    public List<float> _lookup_heroLocX = new List<float>();
    public List<float> _lookup_heroLocY = new List<float>();
    public List<bool> _lookup_heroFlipX = new List<bool>();
    
    //WANDERERS
    public List<WandererController> _wandererControllers = new List<WandererController>();
    
    /// <summary>
    /// On each new instance, humidityLevel and tempHumidity start at 999 and spwanCounter starts at
    /// 10.
    /// </summary>
    public float humidityLevel = 999;
    public float tempHumidity = 999;
    public float spwanCounter = 10;
           
    //STONES
    public List<StoneBase> summoningStones = new List<StoneBase>();
    
    //TRIGGERS
    public List<string> _lookup_triggerNames = new List<string>();
    public List<string> _lookup_existingTriggerNames = new List<string>();
    public List<string> _lookup_triggersToEnable = new List<string>();
    
    //EXITS
    public List<ExitBase> exitNames = new List<ExitBase>();
    
    //BLOCKERS
    public List<int> fogBlockerRemovedX = new List<int>();
    /// <summary>
    /// Removed fog blockers are stored as two separate integer lists, one for X and one for Y.
    /// </summary>
    public List<int> fogBlockerRemovedY = new List<int>();
    
    //DOORS
    public List<DoorBase> sceneDoors = new List<DoorBase>();
    
    //STASHES
    public List<StashBase> sceneStashes = new List<StashBase>();
    
    public List<StashBase> oreStashes = new List<StashBase>();
    public List<StashBase> plantStashes = new List<StashBase>();
    public List<StashBase> itemStashes = new List<StashBase>();
    
    //SECRETZONES
    public List<SecretBase> sceneSecrets = new List<SecretBase>();
    
    //ARCANE MARKS
    public List<ArcaneBase> sceneArcaneMarks = new List<ArcaneBase>(); 
    
    //TUTORIALS
    public List<TutorialBase> tutorialBases = new List<TutorialBase>();
    
    //CHATTERS
    public List<ChatterBase> chatterList = new List<ChatterBase>();
}
