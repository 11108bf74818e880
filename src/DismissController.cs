/*
 * Holds only a reference to a title text element, with no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class DismissController : MonoBehaviour
{
    public Text titleText;
}
