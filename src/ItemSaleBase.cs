/*
 * Holds serializable sale data for one item: a name, a made count, a recorded spawn time and
 * defaults for regeneration and maximum number.
 */
using UnityEngine;

[System.Serializable]
public class ItemSaleBase
{
    public string itemName;

    public int numberMade;

    public float lastRecordedSpawnTime;

    public float regenChance = 100;

    public float daysToAutoRegen = 5;

    public int maxNumber = 10;
}
