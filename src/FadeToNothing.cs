/*
 * Fades a sprite, UI image, text, line renderer or light by stepping one stored colour's alpha
 * each frame after an optional delay, then disables, deactivates or destroys the object. Start
 * seeds that colour from the attached SpriteRenderer or Image at full alpha, or at startingFade
 * for a reverse fade-in. Update counts the delay down in scaled or unscaled time, then moves alpha
 * by fadeSpeed per second toward minimumFade, or up toward maximumFade when reverseFade is set.
 * Every fading target receives the same colour, so the image's or sprite's RGB tints them all.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeToNothing : MonoBehaviour
{

    public float fadeSpeed;
    public float maximumFade = 1;
    public float startingFade = 1;

    public bool destroyOnTrue;
    public bool destroyOnFade;
    public bool turnOffOnFade;
    public bool destroyParent;
    public bool noFading;

    public float minimumFade;
    public Color objectAlpha;

    public SpriteRenderer thisSpriteR;
    public LineRenderer thisLR;
    public Light thisLight;
    public Image thisImageR;

    public Text thisText;

    public bool realTime;
    public bool reverseFade;

    public float delay;

   void Start()
    {
        if (!noFading)
        {
            // When both a SpriteRenderer and an Image exist, the Image is read second, so its RGB
            // is the colour that gets kept.
            thisSpriteR = GetComponent<SpriteRenderer>();
            if (thisSpriteR != null)
            {
                objectAlpha = thisSpriteR.color;
            }
            thisImageR = GetComponent<Image>();
            if (thisImageR != null)
            {
                objectAlpha = thisImageR.color;
            }
            // A forward fade always begins fully opaque, whatever alpha the renderer had;
            // startingFade only caps the scaled-time clamp below.
            objectAlpha.a = 1;
            if (thisSpriteR != null)
            {
                thisSpriteR.color = objectAlpha;
            }
            if (thisImageR != null)
            {
                thisImageR.color = objectAlpha;
            }
            if (thisText != null)
            {
                thisText.color = objectAlpha;
            }
        }
        if (reverseFade)
        {
            // A fade-in starts from startingFade instead of the opaque value set above.
            objectAlpha.a = startingFade;
            thisSpriteR.color = objectAlpha;
        }
    }

    private void Update()
    {
        if (delay > 0)
        {
            if (!realTime)
            {
                delay = delay - (1 * Time.deltaTime);
            }
            else
            {
                delay = delay - (1 * Time.unscaledDeltaTime);
            }
        }
        else
        {
            if (reverseFade)
            {
                if (thisLight != null)
                {
                    if (!realTime)
                    {
                        // The light path clamps to startingFade rather than maximumFade and never
                        // disables itself, so it keeps writing the colour every frame.
                        objectAlpha.a = Mathf.Clamp(objectAlpha.a + (Time.deltaTime * fadeSpeed), 0, startingFade);
                    }
                    else
                    {
                        objectAlpha.a += (Time.unscaledDeltaTime * fadeSpeed);
                    }
                    thisLight.color = objectAlpha;
                }
                else
                {
                    // Fade-in stops at maximumFade; in scaled time the clamp also caps alpha at
                    // maximumFade.
                    if (objectAlpha.a < maximumFade)
                    {
                        if (!realTime)
                        {
                            objectAlpha.a = Mathf.Clamp(objectAlpha.a + (Time.deltaTime * fadeSpeed), 0, maximumFade);
                        }
                        else
                        {
                            objectAlpha.a += (Time.unscaledDeltaTime * fadeSpeed);
                        }
                        // With a sprite present the component stays enabled once maximumFade is
                        // reached and just stops stepping; it only disables itself when there is
                        // no sprite renderer.
                        if (thisSpriteR != null)
                        {
                            thisSpriteR.color = objectAlpha;
                        }
                        else if (objectAlpha.a >= maximumFade)
                        {
                            enabled = false;
                        }
                    }
                }
            }
            else
            {
                // Example: fadeSpeed 2 at 60 fps lowers alpha by about 0.033 a frame, so 1 reaches
                // a minimumFade of 0 in roughly half a second.
                if (objectAlpha.a > minimumFade)
                {
                    if (!realTime)
                    {
                        objectAlpha.a = Mathf.Clamp(objectAlpha.a + (-Time.deltaTime * fadeSpeed), 0, startingFade);
                    }
                    else
                    {
                        objectAlpha.a += (-Time.unscaledDeltaTime * fadeSpeed);
                    }
                    // The renderers are looked up again each frame, so components added after
                    // Start are still faded.
                    thisSpriteR = GetComponent<SpriteRenderer>();
                    Image thisImageR = GetComponent<Image>();
                    if (thisSpriteR != null)
                    {
                        thisSpriteR.color = objectAlpha;
                    }
                    if (thisImageR != null)
                    {
                        thisImageR.color = objectAlpha;
                    }
                    if (thisLR != null)
                    {
                        thisLR.SetColors(objectAlpha, objectAlpha);
                    }
                    if (thisText)
                    {
                        thisText.color = objectAlpha;
                    }
                }
                else if (objectAlpha.a <= minimumFade && !destroyOnFade && !destroyOnTrue)
                {
                    enabled = false;
                }

                // Destroy is deferred to the end of the frame, so the parent call is still
                // reached; destroyParent needs the object to have a parent.
                if (objectAlpha.a <= minimumFade && destroyOnFade)
                {
                    Destroy(this.gameObject);
                    if (destroyParent)
                    {
                        Destroy(transform.parent.gameObject);
                    }
                }
                if (objectAlpha.a <= minimumFade && turnOffOnFade)
                {
                    this.gameObject.SetActive(false);
                    this.enabled = false;
                }
                // destroyOnTrue destroys after the first fade step once the delay ends, whatever
                // the alpha.
                if (destroyOnTrue)
                {
                    DestroyMe();
                }
            }
        }
    }

    void DestroyMe()
    {
        Destroy(this.gameObject);
        if (destroyParent)
        {
            Destroy(transform.parent.gameObject);
        }
    }

}
