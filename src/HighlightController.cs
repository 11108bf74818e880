/*
 * Flashing highlight that is moved onto a button, sized to match it, and then blinks its image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HighlightController : MonoBehaviour {
    public float flashTimer = 0f;
    public Image myImage;

    /// <summary>
    /// Copies the button's scale and size, centres itself on its anchors, and enables the component
    /// so that Update starts the blinking.
    /// </summary>
    public void AttachToButton(GameObject attachTo) {
        gameObject.transform.SetParent(attachTo.transform);
        RectTransform myTransform = gameObject.GetComponent<RectTransform>();
        RectTransform buttonTransform = attachTo.gameObject.GetComponent<RectTransform>();
        myTransform.localScale = buttonTransform.localScale;
        myTransform.sizeDelta = buttonTransform.sizeDelta;
        myTransform.anchoredPosition = Vector2.zero;
        enabled = true;
    }
    private void Update() {
        // Uses scaled time, so the image flips every half second of game time and stops flipping
        // while Time.timeScale is zero.
        flashTimer += 1f * Time.deltaTime;
        if (flashTimer >= 0.5f) {
            myImage.enabled = !myImage.enabled;
            flashTimer = 0f;
        }
    }
}
