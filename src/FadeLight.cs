/*
 * Fades a light down at fadeSpeed per second, tying the sprite's alpha to the remaining intensity.
 * When it drops to targetIntensity it disables itself, hides its GameObject and turns the flicker
 * back on. Call Setup before enabling it.
 */
using UnityEngine;

public class FadeLight : MonoBehaviour
{
    public Light thisLight;

    public SpriteRenderer lightImage;

    public LightFlicker thisFlicker;

    public float imageFader, startingIntensity, targetIntensity, startingImageAlpha;
    public float fadeSpeed = 1f;

    void Awake()
    {
        startingIntensity = thisLight.intensity;
    }

    // Update is called once per frame
    void Update()
    {
        if (thisLight.intensity > targetIntensity)
        {
            thisFlicker.enabled = false;
            // The alpha is the share of starting intensity left, capped at the alpha captured by
            // Setup. For example, intensity 3 of 4 with a starting alpha of 0.5 gives 0.5.
            lightImage.color = new Color(1, 1, 1, Mathf.Clamp(thisLight.intensity / startingIntensity, 0, startingImageAlpha));
            thisLight.intensity -= Time.deltaTime * fadeSpeed;
        }
        else
        {
            enabled = false;
            gameObject.SetActive(false);
            thisFlicker.enabled = true;
        }

    }

    public void Setup()
    {
        startingIntensity = thisLight.intensity;
        startingImageAlpha = lightImage.color.a;
    }
}
