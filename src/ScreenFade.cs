/*
 * Fades a sprite or UI image in fadeColor toward the alpha moveGoal after an optional delay, and
 * deactivates its object once alpha reaches 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFade : MonoBehaviour {

    public float moveGoal;
    public float currentAlpha;
    public float fadeSpeed = 1.0f;
    public Color fadeColor = Color.black;
    public SpriteRenderer mySpriteRenderer;
    public Image myImageRenderer;

    public float waitCountdown = 0.0f;

    // Update is called once per frame
    void Update () {

        // The countdown keeps falling below zero; setting it positive delays the fade by that many
        // seconds.
        waitCountdown -= Time.deltaTime;
        if(waitCountdown > 0.0f)
        {
            return;
        }

        // MoveTowards never passes the goal; with fadeSpeed 1 a fade from 1 to 0 takes one second.
        currentAlpha = Mathf.MoveTowards(currentAlpha, moveGoal, fadeSpeed * Time.deltaTime);
		if(mySpriteRenderer)
        {
            mySpriteRenderer.color = new Color(fadeColor.r, fadeColor.g, fadeColor.b, currentAlpha);
            if (mySpriteRenderer.color.a <= 0)
            {
                gameObject.SetActive(false);
            }
        }

        if (myImageRenderer)
        {
            myImageRenderer.color = new Color(fadeColor.r, fadeColor.g, fadeColor.b, currentAlpha);
            if (myImageRenderer.color.a <= 0)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
