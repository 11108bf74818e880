using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hold-to-confirm ring shown beside a held gamepad button; JoystickKeyController places it
/// and sets how full it is.
/// </summary>
public class RadialLoadController : MonoBehaviour
{
    public Image myImage;
}
