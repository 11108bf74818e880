using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Serializable, so Unity can save these fields and show them in the inspector.
/// </summary>
[System.Serializable]
public class MonsterBase
{
    /// <summary>
    /// When we make monsters we need to have all the information about them stored here, this is a base class for all other monsters
    /// </summary>

    public string monsterName; //what is our monster name
    public int monsterLvl;

    //different unknows
    public bool knowHP = false;
    /// <summary>
    /// All knowledge flags start false, so every stat begins hidden.
    /// </summary>
    public bool knowMP = false;
    public bool knowInitiative = false;
    public bool knowWeaponInfo = false;
    public bool knowRange = false;
    public bool knowDefense = false;
    public bool knowCompanions = false;
    //creature stats
    public int kills;
    public bool isBoss;


    public bool needsWater;
    /// <summary>
    /// The traits of this monster
    /// </summary>
    public System.Collections.Generic.List<TraitBase> monsterTraits = new System.Collections.Generic.List<TraitBase>();

    //monster "type"
    public System.Collections.Generic.List<string> monsterType = new System.Collections.Generic.List<string>();
    
    /// <summary>
    /// A scale factor where 1.0 is the default size.
    /// </summary>
    public float iconSize = 1.0f;
}
