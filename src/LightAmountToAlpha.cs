/*
 * Drives a sprite's alpha from the shared day/night state, once in Start and then every frame.
 * ProcessAlpha takes the distance of the day/night controller's sunRotation from 1, clamps it
 * between minAlpha and maxAlpha, and writes it into myColor before assigning that colour to the
 * renderer. For example, a sunRotation of 0.25 gives 0.75 in day mode and 0.25 in night mode.
 */
using UnityEngine;

public class LightAmountToAlpha : MonoBehaviour
{
    [Header("Set this for what is the lowest amounts of alpha")]
    public float minAlpha;
    [Header("Set this for what is the Highest amounts of alpha")]
    public float maxAlpha = 1;
    [Header("Strong in either DayTime or nightTime")]
    public bool strongerInDay = true;
    public bool strongerInNight;
    [Header("Scale Values multiplies the value passed into Begin alpha amount by the max alpha")]
    public bool scaleValues;
    [Header("Match the controller of the shadow systems Shadow")]
    public bool matchShadowController;
    public SpriteRenderer thisSpriteRenderer;
    public Color myColor;
    public float alphaAmount;

    void Start()
    {
        ProcessAlpha();
    }

    void Update()
    {
        ProcessAlpha();
    }
    public void ProcessAlpha()
    {
        // strongerInDay is checked first, so if both day and night flags are set the night branch
        // never runs. If neither is set, alphaAmount keeps its last value unless the shadow match
        // below replaces it.
        if(strongerInDay)
        {
            if (!scaleValues)
            {
                alphaAmount = Mathf.Clamp(Mathf.Abs(Tracker.ST.dayNightController.sunRotation - 1), minAlpha, maxAlpha);
            }
            else
            {
                // With scaleValues, the raw value is multiplied by maxAlpha before clamping. For
                // example, 0.75 with maxAlpha 0.5 gives 0.375.
                alphaAmount = Mathf.Clamp(Mathf.Abs(Tracker.ST.dayNightController.sunRotation - 1) * maxAlpha, minAlpha, maxAlpha);
            }
        }
        else if(strongerInNight)
        {
            if (!scaleValues)
            {
                alphaAmount = Mathf.Clamp(1 - Mathf.Abs(Tracker.ST.dayNightController.sunRotation - 1), minAlpha, maxAlpha);
            }
            else
            {
                alphaAmount = Mathf.Clamp((1 - Mathf.Abs(Tracker.ST.dayNightController.sunRotation - 1)) * maxAlpha, minAlpha, maxAlpha);
            }
        }
        // This runs after the day/night branches, so it overrides whatever they computed.
        if(matchShadowController)
        {
            alphaAmount = Mathf.Clamp(Tracker.ST.shadowController.shadowNightAlpha, minAlpha, maxAlpha);
        }
        // Only the alpha channel is replaced; the RGB of myColor is kept.
        myColor.a = alphaAmount;
        thisSpriteRenderer.color = myColor;
    }
}
