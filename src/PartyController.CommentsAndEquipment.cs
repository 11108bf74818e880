/*
 * Handles party-wide chores for the party controller: chatter comments, buff and effect visuals,
 * equipment slots and gamepad button lists. ProduceComment gathers matching unused comments from
 * party members and starts chatter for one chosen at random. SetCharacterBuffPositions moves each
 * member's buff holders onto that member; with onPlayer it moves character 0's holders onto the
 * player and calls MatchOutlinersToPlayer to rebuild the effect visuals. RegenerateEquipSetup
 * rebuilds the twelve worn slots, putting blank items in empty ones, and SetEmptyWeapon swaps a
 * blank weapon for the character's natural weapon. The Set*Buttons methods fill
 * uiJoystickController.objectsList and point the button highlighter at its first entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.CodeDom.Compiler;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;



public partial class PartyController : MonoBehaviour
{
    public float healthMult = 1f;
    public float manaMult = 1f;
    public int lastDraggedIndex = -1;
    public List<Vector3> campPlacement = new List<Vector3>();
    public List<Sprite> imagesToDisplay = new List<Sprite>();

    /// <summary>
    /// Chooses one unused comment from any party member whose reason matches actionTaken and whose
    /// character choice matches inReferenceTo. It marks that comment used and starts chatter for
    /// its owner. Both arguments are compared with enum ToString output, so they must match the
    /// enum member names exactly. Nothing happens while the tutorial manager is active or when no
    /// comment matches.
    /// </summary>
    public void ProduceComment(string actionTaken, string inReferenceTo)
    {
        print("Commenting 1");

        if (Tracker.ST.tutorialManager.gameObject.activeSelf)
            return;

        print("Commenting 2");

        List<CommentBase> possibleComments = new List<CommentBase>();

        // The loop runs to partyMembers.Count but indexes allCharacterStats, so the two lists must
        // be index-aligned, and allCharacterStats must be at least as long as partyMembers.
        for (int i=0; i<Tracker.ST.partyController.partyMembers.Count; i++)
        {
            // A member whose comment list is null contributes no candidates.
            if (Tracker.ST.partyController.allCharacterStats[i].commentController.myComments != null)
                for (int j=0; j< Tracker.ST.partyController.allCharacterStats[i].commentController.myComments.Count; j++)
                {
                    if (!Tracker.ST.partyController.allCharacterStats[i].commentController.myComments[j].hasBeenUsed)
                        if (Tracker.ST.partyController.allCharacterStats[i].commentController.myComments[j].m_CharacterChoice.ToString() == inReferenceTo)
                            if (Tracker.ST.partyController.allCharacterStats[i].commentController.myComments[j].m_CharacterChoice.ToString() == inReferenceTo)
                                if (Tracker.ST.partyController.allCharacterStats[i].commentController.myComments[j].m_ReacReason.ToString() == actionTaken)
                        {
                            possibleComments.Add(Tracker.ST.partyController.allCharacterStats[i].commentController.myComments[j]);
                        }

                }
        }

        if (possibleComments.Count == 0)
            return;

        

        // The int overload of Random.Range excludes the upper bound, so with 3 candidates the
        // index is 0, 1 or 2.
        CommentBase chosenComment = possibleComments[Random.Range(0, possibleComments.Count)];

        // The comment is flagged before chatter starts, so later calls skip it when building
        // candidates.
        chosenComment.hasBeenUsed = true;

        // The hero index for chatter is looked up from the comment's owner name, not from the loop
        // position.
        Tracker.ST.gameVariables.StartChatter(Parser.GetHeroIndex(chosenComment.ownerName), chosenComment.reaction);
    }

    /// <summary>
    /// Reparents each member's buff holder and buff location holder under that member and resets
    /// them to unit scale and zero offset, so they sit exactly on the member. allCharacterCC must
    /// be index-aligned with partyMembers.
    /// </summary>
    public void SetCharacterBuffPositions(bool onPlayer = true)
    {
        for (int i=0; i< partyMembers.Count; i++)
        {
            allCharacterCC[i].buffHolder.transform.SetParent(partyMembers[i].transform);
            allCharacterCC[i].buffHolder.transform.localScale = Vector3.one;
            allCharacterCC[i].buffHolder.transform.localPosition = Vector3.zero;
            allCharacterCC[i].buffLocationHolder.SetParent(partyMembers[i].transform);
            allCharacterCC[i].buffLocationHolder.localScale = Vector3.one;
            allCharacterCC[i].buffLocationHolder.localPosition = Vector3.zero;
        }

        // Index 0 stands for the player-controlled character. Its holders are registered on
        // playerController and moved onto the player object, overriding the placement made in the
        // loop above.
        if (onPlayer)
        {
            Tracker.ST.playerController.buffHolder = allCharacterCC[0].buffHolder.gameObject;
            Tracker.ST.playerController.buffLocationHolder = allCharacterCC[0].buffLocationHolder.gameObject;
            allCharacterCC[0].buffHolder.transform.SetParent(Tracker.ST.player.transform);
            allCharacterCC[0].buffHolder.transform.localScale = Vector3.one;
            allCharacterCC[0].buffHolder.transform.localPosition = Vector3.zero;
            allCharacterCC[0].buffLocationHolder.SetParent(Tracker.ST.player.transform);
            allCharacterCC[0].buffLocationHolder.localScale = Vector3.one;
            allCharacterCC[0].buffLocationHolder.localPosition = Vector3.zero;
            MatchOutlinersToPlayer();
        }

        
    }

    /// <summary>
    /// Returns true when every character except currentChar has totalHitPoints of 0 or less. If
    /// currentChar is not in partyMembers, IndexOf returns -1 and nobody is excluded, so the result
    /// is true only if all are at 0 or below. With a single character the result is always true.
    /// </summary>
    public bool AllButOneDead(GameObject currentChar)
    {
        bool result = true;
        int meIndex = partyMembers.IndexOf(currentChar);

        for (int i=0; i< allCharacterStats.Count; i++)
        {
            if (i!= meIndex)
            {
                if (allCharacterStats[i].totalHitPoints > 0)
                    result = false;
            }
        }

        print("All But One Dead: " + result.ToString());

        return result;
    }

    /// <summary>
    /// Destroys the previously spawned extra outliners, then respawns outliner and effect copies on
    /// the player for character 0's stat changes that are hosted elsewhere. Each copy is recorded
    /// as the stat change's playerSub. Its renderer goes into extraOutliners so the next call can
    /// remove it. A stat change that has both an outliner and an effect ends with playerSub
    /// pointing at the effect copy, because the effect pass runs second.
    /// </summary>
    public void MatchOutlinersToPlayer()
    {
        foreach (SpriteRenderer sr in Tracker.ST.playerController.myEntityController.extraOutliners)
        {
            // The Unity null check skips renderers whose objects were already destroyed.
            if (sr)
                Destroy(sr.gameObject);
        }

        Tracker.ST.playerController.myEntityController.extraOutliners.Clear();

        // While camping, the old copies are cleared but none are respawned.
        if (Tracker.ST.toggleLight.camping)
            return;

        for (int i = 0; i < allCharacterStats[0].statChange.Count; i++)
        {
            if (allCharacterStats[0].statChange[i].outliner)
            {
                if (allCharacterStats[0].statChange[i].attachedTo != Tracker.ST.player)
                {
                    GameObject newEffect = Instantiate(allCharacterStats[0].statChange[i].outliner, Tracker.ST.player.transform.position, Quaternion.identity);
                    newEffect.transform.SetParent(Tracker.ST.player.transform);
                    newEffect.transform.localPosition = Vector3.zero;
                    allCharacterStats[0].statChange[i].playerSub = newEffect;

                    ImageMatcher im = newEffect.GetComponent<ImageMatcher>();

                    // The ImageMatcher copies the player's outliner sprite renderer. The outliner
                    // prefab must carry an ImageMatcher and a SpriteRenderer.
                    im.entityController = Tracker.ST.playerController.myEntityController;
                    im.mySpriteRenderer = im.GetComponent<SpriteRenderer>();
                    im.copiedSpriteRenderer = Tracker.ST.playerController.myEntityController.outlinerSpriteRenderer;
                    Tracker.ST.playerController.myEntityController.extraOutliners.Add(im.mySpriteRenderer);
                }
            }
        }

        for (int i = 0; i < allCharacterStats[0].statChange.Count; i++)
        {
            if (allCharacterStats[0].statChange[i].effect)
            {
                if (allCharacterStats[0].statChange[i].attachedTo != Tracker.ST.player)
                {
                    GameObject newEffect = Instantiate(allCharacterStats[0].statChange[i].effect, Tracker.ST.player.transform.position, Quaternion.identity);
                    newEffect.transform.SetParent(Tracker.ST.player.transform);
                    newEffect.transform.localPosition = Vector3.zero;
                    allCharacterStats[0].statChange[i].playerSub = newEffect;
                    EffectController eco = newEffect.GetComponent<EffectController>();

                    // Effect copies without an EffectController are parented and stored as
                    // playerSub, but they are not added to extraOutliners, so the cleanup at the
                    // top of this method does not reach them.
                    if (eco != null)
                    {
                        eco.onPlayer = true;
                        // When an EffectController is present, the prefab must also carry a
                        // LayerPositionMatcher, which is used without a null check.
                        LayerPositionMatcher lpm = newEffect.GetComponent<LayerPositionMatcher>();
                        eco.statChange = allCharacterStats[0].statChange[i];
                        lpm.onPlayer = true;
                        lpm.mySpriteRenderer = newEffect.GetComponent<SpriteRenderer>();
                        // The copy starts with the sprite of the player's shadow renderer and is
                        // hosted on the player, tracking that shadow renderer.
                        lpm.mySpriteRenderer.sprite = Tracker.ST.playerController.myEntityController.entityShadows.mySpriteRenderer.sprite;
                        lpm.myHost = Tracker.ST.player;
                        lpm.myHostSpriteRenderer = Tracker.ST.playerController.myEntityController.entityShadows.mySpriteRenderer;
                        Tracker.ST.playerController.myEntityController.extraOutliners.Add(lpm.mySpriteRenderer);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false when there is no weapon object or the weapon is a real item. When the weapon
    /// is the blank placeholder, it is replaced by the natural weapon prefab named in
    /// naturalWeapon, wired to the wielder as slot 3, and the method returns true.
    /// </summary>
    public bool SetEmptyWeapon(EntityStats thisES)
    {
        bool hadBlankWeapon = false;
        print("INventory Count: " + thisES.equipmentHolder.transform.childCount.ToString());

        if (!thisES._ItemWeapon)
            return false;

        // The placeholder is recognised by its exact object name, which RegenerateEquipSetup
        // assigns when it creates blanks.
        if (thisES._ItemWeapon.name == "blank_item")
        {
            hadBlankWeapon = true;
            Destroy(thisES._ItemWeapon);
            string toMake = thisES.naturalWeapon;

            GameObject weaponObject = Instantiate(Resources.Load("Prefabs/Items/Weapon/" + toMake) as GameObject, Vector3.zero, Quaternion.identity);
            weaponObject.SetActive(false);
            weaponObject.transform.SetParent(thisES.equipmentHolder.transform);
            // Child index 3 and slot 3 both hold the weapon, so the holder's child order stays
            // aligned with myWornEquipment.
            weaponObject.transform.SetSiblingIndex(3);
            thisES._ItemWeapon = weaponObject;
            thisES.myWornEquipment[3] = weaponObject;

            ItemBase newItemBase = weaponObject.GetComponent<ItemHolder>().itemBase;
            thisES.myWornEquipmentIB[3] = newItemBase;
            // Renaming to the prefab name means a later call no longer sees "blank_item" and
            // leaves the natural weapon in place.
            weaponObject.name = newItemBase.prefabName;
            thisES.myWeaponController = weaponObject.GetComponent<WeaponController>();
            thisES.myWornEquipmentIB[3].charNaturalWeapon = true;
            thisES.myWornEquipmentIB[3].tempWeapon = false;

            thisES.myWeaponController.myWeilderController = thisES.entityController.combatController;
            thisES.myWeaponController.myWeilder = thisES.gameObject;
            thisES.myWeaponController.myWeilderSpriteRenderer = thisES.entityController.mySpriteRenderer;
            thisES.myWeaponController.entityController = thisES.entityController;
            if (thisES.myWeaponController.extensionPiece1 != null)
            {
                thisES.myWeaponController.extensionShadow.entityController = thisES.entityController;
            }

            // Damage and range for a natural weapon come from the entity's stats, not from the
            // item prefab.
            thisES.myWeaponController.minDamage = thisES.minDamage;
            thisES.myWeaponController.maxDamage = thisES.maxDamage;
            thisES.myWeaponController.weaponMaxRange = thisES.naturalRange;
            thisES.entityController.combatController.myWeapon = weaponObject;
            thisES.entityController.combatController.weaponController = thisES.myWeaponController;
            // Any body type other than "Basic" changes the weapon item's material type, for
            // example so it matches a non-basic body.
            if (thisES.entityController.combatController.featController.m_BodyType.ToString() != "Basic")
            {
                thisES.myWornEquipmentIB[3].SetMaterialType(thisES.entityController.combatController.featController.m_BodyType.ToString());
            }
            thisES.entityController.combatController.weaponIB = newItemBase;
            print("Generating natural weapon");
        }

        return hadBlankWeapon;
    }

    /// <summary>
    /// Rebuilds the twelve worn slots from the per-slot fields. Empty slots get a blank_item
    /// instance, every slot object is parented under equipmentHolder in slot order, and
    /// myWornEquipmentIB is synced from each slot's ItemHolder. Holder children beyond the first
    /// twelve are then moved back to the inventory or destroyed.
    /// </summary>
    public void RegenerateEquipSetup(EntityStats childEntityStats)
    {

        print("Regenerating Equip Setup");
        print("Inventory gameobjects: " + Tracker.ST.partyController.inventoryHolder.childCount.ToString());

        // Slot order: 0 back, 1 head, 2 neck, 3 weapon, 4 chest, 5 shield, 6 spellbook, 7 waist, 8
        // hands, 9 trinket, 10 feet, 11 finger.
        childEntityStats.myWornEquipment[0] = childEntityStats._ItemBack;
        childEntityStats.myWornEquipment[1] = childEntityStats._ItemHead;
        childEntityStats.myWornEquipment[2] = childEntityStats._ItemNeck;
        childEntityStats.myWornEquipment[3] = childEntityStats._ItemWeapon;
        childEntityStats.myWornEquipment[4] = childEntityStats._ItemChest;
        childEntityStats.myWornEquipment[5] = childEntityStats._ItemShield;
        childEntityStats.myWornEquipment[6] = childEntityStats._ItemSpellBook;
        childEntityStats.myWornEquipment[7] = childEntityStats._ItemWaist;
        childEntityStats.myWornEquipment[8] = childEntityStats._ItemHands;
        childEntityStats.myWornEquipment[9] = childEntityStats._ItemTrinket;
        childEntityStats.myWornEquipment[10] = childEntityStats._ItemFeet;
        childEntityStats.myWornEquipment[11] = childEntityStats._ItemFinger;
        print("Set al 12 for: " + childEntityStats.name);
        // Walking from the last slot down to 0 and calling SetAsFirstSibling each time leaves
        // children 0 to 11 in slot order. Slot 11 goes first and is pushed down by each later
        // slot, and slot 0 ends at child 0.
        for (int j = childEntityStats.myWornEquipment.Count - 1; j > -1; j--)
        {
            if (childEntityStats.myWornEquipment[j] != null)
            {
                // 3 weapon, 5 left and 6 right

                if (j == 3)
                {
                    // The combat controller's current weapon takes precedence over _ItemWeapon for
                    // slot 3.
                    if (childEntityStats.entityController.combatController.myWeapon)
                    {
                        //remove any lingering weapons
                        childEntityStats.myWornEquipment[3] = childEntityStats.entityController.combatController.myWeapon;
                        childEntityStats.entityController.combatController.myWeapon.transform.SetParent(childEntityStats.equipmentHolder.transform);
                        childEntityStats.entityController.combatController.myWeapon.transform.SetAsFirstSibling();
                    }
                    else
                    {
                        childEntityStats.myWornEquipment[j].transform.SetParent(childEntityStats.equipmentHolder.transform);
                        childEntityStats.myWornEquipment[j].transform.SetAsFirstSibling();
                    }
                }
                else if (j == 5)
                {
                    // The combat controller's current shield likewise takes precedence for slot 5.
                    if (childEntityStats.entityController.combatController.myShield)
                    {
                        childEntityStats.entityController.combatController.entityStats.myWornEquipment[5] = childEntityStats.entityController.combatController.myShield;
                        childEntityStats.entityController.combatController.myShield.transform.SetParent(childEntityStats.equipmentHolder.transform);
                        childEntityStats.entityController.combatController.myShield.transform.SetAsFirstSibling();
                    }
                    else
                    {
                        childEntityStats.myWornEquipment[j].transform.SetParent(childEntityStats.equipmentHolder.transform);
                        childEntityStats.myWornEquipment[j].transform.SetAsFirstSibling();
                    }
                }
                else
                {
                    childEntityStats.myWornEquipment[j].transform.SetParent(childEntityStats.equipmentHolder.transform);
                    childEntityStats.myWornEquipment[j].transform.SetAsFirstSibling();
                }
            }
            else
            {
                GameObject blankGO = Instantiate(Resources.Load("Prefabs/Items/Blank/blank_item") as GameObject, Vector3.zero, Quaternion.identity);
                // Instantiate appends "(Clone)" to names, so the exact name is set here, which is
                // what SetEmptyWeapon checks for.
                blankGO.name = "blank_item";

                print("Made a blank item for Slot: " + j.ToString());
                childEntityStats.myWornEquipment[j] = blankGO;
                childEntityStats.myWornEquipment[j].transform.SetParent(childEntityStats.equipmentHolder.transform);
                childEntityStats.myWornEquipment[j].transform.SetAsFirstSibling();
            }
        }

        for (int j = childEntityStats.myWornEquipment.Count - 1; j > -1; j--)
        {
            // Every slot object, blanks included, must carry an ItemHolder; otherwise GetComponent
            // returns null and this line throws.
            childEntityStats.entityController.combatController.entityStats.myWornEquipmentIB[j] = childEntityStats.myWornEquipment[j].GetComponent<ItemHolder>().itemBase;
        }

        // Children past index 11 belong to no slot. Walking down from the end means reparenting
        // child j does not shift the indices still to be visited.
        for (int j = childEntityStats.equipmentHolder.transform.childCount - 1; j > 11; j--)
        {
            // 9999 marks "not found in inventoryItems". If the same ItemBase appears more than
            // once, the last match wins.
            int index = 9999;
            ItemBase ib = childEntityStats.equipmentHolder.transform.GetChild(j).GetComponent<ItemHolder>().itemBase;
            for (int k = 0; k < inventoryItems.Count; k++)
            {
                if (ib == inventoryItems[k])
                {

                    index = k;
                }
            }
            // A leftover goes back to inventoryHolder at its inventoryItems index only if it was
            // found there and the holder's child count differs from the item count. Example: found
            // at 4, with 9 children against 10 items, it moves to sibling 4. If it was not found,
            // or the counts are equal, it is destroyed.
            if (index != 9999 && inventoryHolder.childCount != inventoryItems.Count)
            {
                print("Was out of place under a heroes equipment: " + childEntityStats.equipmentHolder.transform.GetChild(j).gameObject.name);
                GameObject go = childEntityStats.equipmentHolder.transform.GetChild(j).gameObject;
                go.transform.SetParent(inventoryHolder);
                go.transform.SetSiblingIndex(index);
            }
            else
            {
                print("About to Destroy this item: " + childEntityStats.equipmentHolder.transform.GetChild(j).gameObject.name);
                Destroy(childEntityStats.equipmentHolder.transform.GetChild(j).gameObject);
            }
        }

        print("Finished Regenerating Equip Setup");
    }

    /// <summary>
    /// Calls GenerateSharedItems only when inventoryHolder's child count differs from
    /// inventoryItems.Count; otherwise it does nothing.
    /// </summary>
    public void RefillMIssingItems()
    {
        print("Checking Refill of Missing Items");

        if (inventoryItems.Count == inventoryHolder.childCount)
            return;

        print("Refilling of Missing Items");

        GenerateSharedItems();
    }

    /// <summary>
    /// Recomputes equipment bonuses for every entry in allCharacterStats.
    /// </summary>
    public void CalculateAllEquipmentBonuses() //For Key Scenes
    {
        for (int i=0; i< allCharacterStats.Count; ++i)
        {
            allCharacterStats[i].CalculateEquipmentBonuses();
        }
    }

    /// <summary>
    /// Sets the joystick window state to "Ignore" and fills the navigation list from the generated
    /// buttons under charSelectMenu. The highlighter targets the first button but is only shown for
    /// controller or WASD input, while AdaptToObjectSize runs in either case.
    /// </summary>
    public void SetMonsterHighlightButtons()
    {
        print("GETTING Monster BUTTONS");
        Tracker.ST.uiJoystickController.SetWindowState("Ignore");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetListFromGeneratedList(Tracker.ST.uiController.charSelectMenu.transform, false, 0, 3);
        print(Tracker.ST.uiJoystickController.objectsList.Count);
        if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                if (Tracker.ST.buttonHighlighter.myTarget)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }
            

            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// Follows the same steps as SetMonsterHighlightButtons, with the same menu and the same
    /// arguments.
    /// </summary>
    public void SetCharacterButtons()
    {
        Tracker.ST.uiJoystickController.SetWindowState("Ignore");

        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetListFromGeneratedList(Tracker.ST.uiController.charSelectMenu.transform, false, 0, 3);
        print(Tracker.ST.uiJoystickController.objectsList.Count);
        if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                if (Tracker.ST.buttonHighlighter.myTarget)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }

            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// Assigns the dismissButtons list itself rather than a copy, so later changes to objectsList
    /// also change buttonLists.dismissButtons. Unlike the character-menu setups, it leaves the
    /// window state unchanged.
    /// </summary>
    public void SetDismissButtons()
    {

        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.dismissButtons;
        print(Tracker.ST.uiJoystickController.objectsList.Count);
        if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                if (Tracker.ST.buttonHighlighter.myTarget)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// Builds a fresh list with the disarm buttons followed by the valid player buttons, so the
    /// highlighter starts on the first disarm button when one exists.
    /// </summary>
    public void SetDisarmButtons()
    {

        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.disarmButtons);

        Tracker.ST.uiJoystickController.objectsList.AddRange(GF.AddValidPlayerButtons());

        if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];

            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                if (Tracker.ST.buttonHighlighter.myTarget)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

}
