/*
 * Moves an object in a straight line toward destPos at speed units per second and destroys it on
 * arrival. While it is on screen and interactable it is listed in the scene controller's
 * nearbyFleeController. Clicking a catchable one within reach gives its item to the party, either
 * by adding one to a matching inventory stack or by spawning the item prefab into the shared
 * inventory. It then tests the achievement, checks quests and destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class FleeController : MonoBehaviour
{
    public float touchRange = 1.65f;
    public Sprite useSprite;
    public float speed;
    public Vector3 destPos;
    public bool catchable;
    public string giveItemName;
    public bool usingProxy;
    public bool interactable; //If false, it doesn't interrupt the start of scenes just by being close

    // Update is called once per frame
    public void Update()
    {
        // MoveTowards never overshoots, so on the arriving frame the position equals destPos and
        // the check below succeeds.
        transform.position = Vector3.MoveTowards(this.transform.position, destPos, Time.deltaTime * speed);

        if (transform.position == destPos)
        {
            Destroy(gameObject);
        }
    }

    public void OnBecameVisible()
    {
        // Entry here and removal in OnBecameInvisible are both gated by interactable, so the list
        // holds only interactable instances while they are visible.
        if (interactable) {
            SceneController.sceneController.nearbyFleeController.Add(this);
        }
    }

    public void OnBecameInvisible()
    {
        if (interactable)
        {
            SceneController.sceneController.nearbyFleeController.Remove(this);
        }
    }

    public void OnMouseDown()
    {
        if (SceneController.sceneController.clickingDeactivated || SceneController.sceneController.disableAllClicking)
        {
            return;
        }

        // Reach is touchRange plus the telekinesis range; with a telekinesis range of 2, that is
        // 1.65 + 2 = 3.65 units.
        if (catchable && Vector2.Distance(Tracker.ST.player.transform.position, transform.position) <= touchRange + Tracker.ST.spellDetails.telekinesisRange)
        {
            if (giveItemName != null && giveItemName != "")
            {
                // The segment after the first '/' is compared with each item's prefabName, while
                // the full string is used as the resource path under Prefabs/Items.
                string[] giveItemNameSplit = giveItemName.Split('/');
                for (int inventoryCounter = 0; inventoryCounter < Tracker.ST.partyController.inventoryItems.Count; inventoryCounter++)
                {
                    if (Tracker.ST.partyController.inventoryItems[inventoryCounter].prefabName == giveItemNameSplit[1])
                    {
                        // A matching stack grows by one and the method returns before anything is
                        // spawned.
                        Tracker.ST.partyController.inventoryItems[inventoryCounter].numberInStack += 1;

                        Tracker.ST.achievementController.TestAchivement("ACH_COLLECT_50_BUTTERFLIES");
                        CheckQuests(Tracker.ST.partyController.inventoryItems[inventoryCounter]);
                        Destroy(gameObject);
                        return;
                    }
                }

                GameObject getItemPrefab = Resources.Load("Prefabs/Items/" + giveItemName) as GameObject;
                if (getItemPrefab != null)
                {
                    // The new item is kept inactive and renamed to its prefabName before it is
                    // handed to the shared inventory slot.
                    GameObject newItem = Instantiate(getItemPrefab, transform.position, Quaternion.identity);
                    newItem.SetActive(false);
                    newItem.transform.parent = this.transform;
                    ItemBase newItemBase = newItem.GetComponent<ItemHolder>().itemBase;
                    newItem.name = newItemBase.prefabName;

                    GameObject foundEmptySlot = Tracker.ST.uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform);
                    Tracker.ST.uiController.SendItemToSharedInventory(foundEmptySlot, newItem, newItemBase);

                    Tracker.ST.achievementController.TestAchivement("ACH_COLLECT_50_BUTTERFLIES");
                    CheckQuests(newItemBase);
                }


            }

            // The object is destroyed whenever it is catchable and within reach, even if no item
            // name was set.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// If the item names a quest, it looks up that quest's index by name and adds it with an alert.
    /// It then asks every quest listener to retest its goals.
    /// </summary>
    public void CheckQuests(ItemBase itemBase)
    {
        if (itemBase.questOnTake != null && itemBase.questOnTake != "")
        {
            int pickedQuestNum = Parser.GetQuestNum(Tracker.ST.database.defaultQuestHolder.myQuests, itemBase.questOnTake);
            Tracker.ST.uiController.AddQuest(Tracker.ST.database.defaultQuestHolder.myQuests[pickedQuestNum], true, displayAlert: true);
        }

        if (Tracker.ST.gameVariables.questListeners.Count > 0)
        {
            for (int questCounter = 0; questCounter < Tracker.ST.gameVariables.questListeners.Count; questCounter++)
            {
                Tracker.ST.gameVariables.questListeners[questCounter].TestGoals();
            }
        }
    }
}
