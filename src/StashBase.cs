/*
 * Saved state of one stash. It holds its found, hidden, open, lock and trap flags, its contents as
 * an item list and several item name lists, regrowth timing, and its map position.
 * SecretController sets found and clears hidden when a linked secret is discovered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StashBase
{
    public string stashName;
    public bool found;
    public bool oreRegistered;
    public bool empty;
    public bool open;
    public bool locked;
    public int lockDifficulty;
    public int trapDifficulty;
    public bool trapSeen;
    public bool trapped;
    public bool hasBeenOpened;
    public bool hidden;
    public bool buried;
    /// <summary>
    /// New records default to not temporary, showOnMap on, regenIfVisible on and timeMultiplier 1;
    /// the other flags start false.
    /// </summary>
    public bool temporary = false;
    public bool dropStash;
    public bool stayOpen;

    public bool regenerate;
    public bool regenIfVisible = true;
    public bool animated;
    /// <summary>
    /// Growth timers start at 1 and daysToRegrow at 14; the real-time regrow hours and all recorded
    /// times start at 0.
    /// </summary>
    public float growthTimer = 1;
    public float growthTimerRealtime = 1;
    public float daysToRegrow = 14f;
    public float hoursToRegrowRealtime = 0;
    public float lastRecordedGlobalTime;
    public float lastRecordedPlayTime;
    public float timeMultiplier = 1f;
    public float multiplyDecreaser = 0;
    public int goldCoins;
    public List<ItemBase> myItems = new List<ItemBase>();
    public List<string> randomItems = new List<string>();
    public List<string> recordedItems = new List<string>();
    public List<string> itemsTaken = new List<string>();
    public List<string> originalItemNames = new List<string>();
    public List<string> dropChestGenericItems = new List<string>();

    public bool isPlant;
    public bool isMineral;
    public float myXLoc;
    public float myYLoc;

    public bool showOnMap = true;
    public float unlockCounter;
    public float unlockTimeLog;

    public float countdownTimer;
    public bool noAwakeUntilReady;

}
