/*
 * Serializable snapshot of one entity: lookup data for its name, position and flip, its behaviour
 * flags and timers, and the names of what it can spawn. The fields that have starting values let
 * it wake and cast shadows by default.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class EntityState
{
    public string _lookup_entityName;
    public float _lookup_entityLocX;
    public float _lookup_entityLocY;
    public bool _lookup_entityFlipX;

    public float globalTimeRecorded;
    public bool removedAfterCombat;
    public float forcedBrute;

    public bool dead;
    public bool sleeping;
    public bool sleepingAtCombat;
    public bool watching;
    public bool tending;
    public bool alerted;
    public bool pursuing;
    public bool spottedPlayer;
    public bool fleeing;
    public bool sneaking;
    public bool hidden;
    public bool unnoticed;
    public bool petrified;
    public bool playingMusic;
    public bool cannotFleeFrom;

    public float spotAttempted;
    public bool proximityWake;
    public bool sleepAfterIdle;
    public float lightDelay;
    public int dayNightSleepWake;
    public int playerLevelTotal;
    public float combatSafety;

    public bool canBeForcedAwake = true;
    public float wakeProximity = 1f;
    /// <summary>
    /// When false, EntityShadow hides the shadow while `sleeping` is set.
    /// </summary>
    public bool shadowWhileSleeping = true;

    public List<string> mySpawnables = new List<string>();
    public string overrideLevel = "";
}
