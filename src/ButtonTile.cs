/*
 * Holds navigation data for one selectable tile: links to neighbouring tiles in eight directions
 * plus alternates, flags to ignore all or single directions, a blockedByActive object list and two
 * bounding RectTransforms. It has no behaviour, so other components read these fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class ButtonTile : MonoBehaviour {
    public List<GameObject> blockedByActive;
    public DPadController dPadController;
    public bool ignoreAllDPad;
    public bool ignoreDPadLeft;
    public bool ignoreDPadRight;
    public bool ignoreDPadUp;
    public bool ignoreDPadDown;
    public bool ignoreHorz;

    public ButtonTile upButton;
    public ButtonTile rightButton;
    public ButtonTile downButton;
    public ButtonTile leftButton;
    public ButtonTile upLeftButton;
    public ButtonTile upRightButton;
    public ButtonTile downRightButton;
    public ButtonTile downLeftButton;
    public ButtonTile upAlternate;
    public ButtonTile downAlternate;
    public ButtonTile rightAlternate;
    public ButtonTile leftAlternate;

    public RectTransform heighMax;
    public RectTransform heightMin;
}
