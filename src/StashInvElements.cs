/// <summary>
/// Indexes into UIController.stashInventoryElements (0 to 5 for a chest, 6 more for a drop
/// stash). ShopPriceBox is element 2, the one FetchStashItemStats shows only for a real item,
/// which FillItemBoxes hides again for a blank or missing one.
/// </summary>
public enum StashInvElements
{
    ShopPriceBox = 2
}
