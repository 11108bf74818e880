/*
 * Fades a chat bubble's image and text in after delay seconds, holds it for four seconds, fades it
 * out, and then removes it from the UI controller's chatter list and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PopUpChatController : MonoBehaviour
{
    public RectTransform myRect;
    public Image myImage;
    public Text myText;
    public Color fadeColor;
    public Color textColor;

    public float delay;

    public void Start()
    {
        textColor = myText.color;
        StartCoroutine(BeginFade());
    }

 

    public IEnumerator BeginFade()
    {
        yield return new WaitForSecondsRealtime(delay);

        // The alpha steps by 0.01 every 0.01 seconds of real time, so each fade takes at least
        // about one second. The loop ends on the image's alpha, so the text follows the same
        // steps.
        while (myImage.color.a < 1.0f)
        {
            fadeColor.a += 0.01f;
            textColor.a += 0.01f;
            myImage.color = fadeColor;
            myText.color = textColor;
            yield return new WaitForSecondsRealtime(.01f);
        }

        yield return new WaitForSecondsRealtime(4.0f);

        while (myImage.color.a > 0.0f)
        {
            fadeColor.a -= 0.01f;
            textColor.a -= 0.01f;
            myImage.color = fadeColor;
            myText.color = textColor;
            yield return new WaitForSecondsRealtime(.01f);
        }
        Tracker.ST.uiController.chatterList.Remove(this);
        Destroy(gameObject);
        yield break;
    }

    public void StopCoroutines()
    {
        // Stopping the coroutine leaves the bubble in place, because only the end of BeginFade
        // removes and destroys it.
        StopAllCoroutines();
    }
}
