/*
 * Holds serializable data for one shop: its stock, the metals it offers, name lists that filter
 * what it generates and buys, values and flags for timed item generation, and the Services enum
 * used to index its service switches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lets Unity save these fields, lists included, as part of whatever serialized object holds a
/// shop.
/// </summary>
[System.Serializable]
public class ShopBase
{
    public bool iHaveBeenUpdated = false;
    public bool offersGoodsNow = false;
    public List<string> availableMetals = new List<string>{ "Iron", "Silver" };
    public List<ItemBase> myShopItems = new List<ItemBase>();
    public List<string> alwaysMakeOne = new List<string>();
    public float lastRecordedSpawnTime;
    public List<string> itemsThatWillNotBeBought = new List<string>();
    public List<string> typeLimitationAcception = new List<string>();
    public List<string> doNotGenerate = new List<string>();
    public List<string> additionalItemsICanGenerate = new List<string>();
    public List<string> specialItemsIBuy = new List<string>();
    public bool timePastGenerate = false;
    public float generateInterval = 1;
    public float generateTimer = 1;
    public bool generatedStartingItems = false;

    /// <summary>
    /// Indexes of ShopController.servicesBools, in the order of the service buttons.
    /// </summary>
    public enum Services {Identify, Rename, Forge, Enchant, Sharpen}
}
