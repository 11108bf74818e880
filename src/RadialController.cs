using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The eight-wedge radial action wheel of the gamepad. UIJoystickController fills the icons,
/// turns the highlighter toward the held stick angle and reads the chosen wedge back from it.
/// </summary>
public class RadialController : MonoBehaviour
{
    public List<Image> icons = new List<Image>();
    public List<Sprite> iconSprites = new List<Sprite>();
    public Image highlighter;
    public Sprite radialWheel8Highlighter;
    public Sprite radialWheel8CenterHighlighter;

    //CAMP WEDGE
    public List<Sprite> campSprite = new List<Sprite>();
    public Image campIcon;
}
