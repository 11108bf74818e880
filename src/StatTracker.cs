/*
 * Serializable store of play statistics; achievement checks read its counters and name lists, such
 * as uniqueConversations, the damage totals and the obelisk, Kalindraur and Emerisk lists.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StatTracker
{

    public int battlesFought;
    public int totalMonstersDefeated;
    public List<string> peopleTalkedTo = new List<string>();
    public float tilesTraversed;
    public int creaturesSummoned;

    public int damageTaken;
    public int damageDealt;

    public int resuscitations;
    public int deaths;
    public int timesFled;
    public int uniqueConversations;

    public int oreFound;
    public int oreMined;
    public int gemsMined;

    public int ingredientsPicked;
    public int secretsFound;

    /// <summary>
    /// Lists start empty rather than null, so the counts read by achievement checks are zero on a
    /// new tracker.
    /// </summary>
    public List<string> oresGotten = new List<string>();
    public List<string> moonsVisited = new List<string>();
    public List<string> potionsBrewed = new List<string>();
    public List<string> obelisksFound = new List<string>();

    public List<string> guardsTalkedTo = new List<string>();
    public List<string> kalindraurTalkedTo = new List<string>();
    public List<string> emeriskTalkedTo = new List<string>();
}
