using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A gamepad key-hint badge on a UI element. UIJoystickController.ShowKeys shows referenceImage
/// when the context flags below match the game state and CheckBlock finds nothing in the way.
/// </summary>
public class ShowKeyController : MonoBehaviour
{
    public Image referenceImage;

    //CONTEXT FLAGS
    public bool inInventory;
    public bool outInventory;
    public bool inCombat;
    public bool notInCombat;
    public bool notWhileCamping;
    public bool onlyCamping;
    public bool notWhileBrewing;
    public bool onlyBrewing;
    public bool notInStash;
    public bool notWhenShopHanging;
    public bool onlyWhenShopHanging;

    //FIRST CHILD IMAGE
    public bool enableFirstImageInInv;
    public bool alwaysEnableFirst;

    public List<GameObject> blockedByActive = new List<GameObject>();

    /// <summary>
    /// Returns true if any listed object is active in the hierarchy, as JoystickKeyController
    /// does for its button. Null entries are skipped, and an empty list never blocks.
    /// </summary>
    public bool CheckBlock()
    {
        for (int i = 0; i < blockedByActive.Count; i++)
        {
            if (blockedByActive[i] && blockedByActive[i].activeInHierarchy)
            {
                return true;
            }
        }
        return false;
    }
}
