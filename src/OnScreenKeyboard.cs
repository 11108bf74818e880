using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The on-screen keyboard shown with the input prompt when no physical keyboard is in use.
/// InputController picks layout 0 for character names and whispers, 1 for item names and
/// numbers.
/// </summary>
public class OnScreenKeyboard : MonoBehaviour
{
    public List<GameObject> keyboardLayouts = new List<GameObject>();
    public int keyboardType;

    /// <summary>
    /// Shows the layout at index type and hides the others.
    /// </summary>
    public void SetKeyboardType(int type)
    {
        keyboardType = type;
        for (int i = 0; i < keyboardLayouts.Count; i++)
        {
            keyboardLayouts[i].SetActive(i == type);
        }
    }

    /// <summary>
    /// Hands the gamepad the input prompt's buttons, the keyboard's keys among them.
    /// </summary>
    public void SetOSKHighlightButtons()
    {
        Tracker.ST.database.SetInputHighlightButtons();
    }
}
