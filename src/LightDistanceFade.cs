/*
 * Dims a light by the player's distance from the light's position at Start, taking the larger of
 * the x and y gaps. The light is at full intensity within distanceToBeginFade and at zero at
 * distanceToEndFade, changing linearly between them.
 */
using UnityEngine;

public class LightDistanceFade : MonoBehaviour
{
    public Light lightToFade;
    public float distanceToBeginFade, distanceToEndFade;
    public Vector3 lightPosition;
    public float fadeLength;
    public float xDiff, yDiff, higherDiff;
    public float startingIntensity;

    // Start is called before the first frame update
    public void Start()
    {
        startingIntensity = lightToFade.intensity;
        lightPosition = lightToFade.gameObject.transform.position;
        fadeLength = distanceToEndFade - distanceToBeginFade;
    }

    // Update is called once per frame
    void Update()
    {
        xDiff = Mathf.Abs(lightPosition[0] - Tracker.ST.player.transform.position.x);
        yDiff = Mathf.Abs(lightPosition[1] - Tracker.ST.player.transform.position.y);

        higherDiff = 0;

        if (xDiff > distanceToBeginFade)
        {
            higherDiff = xDiff - distanceToBeginFade;
        }
        // The y gap replaces the x gap only when it is larger. For example, begin 2, end 6 and an
        // x gap of 5 give higherDiff 3 of a fadeLength of 4, so intensity drops to a quarter.
        if (yDiff > xDiff && yDiff > distanceToBeginFade)
        {
            higherDiff = yDiff - distanceToBeginFade;
        }

        higherDiff = Mathf.Clamp(higherDiff, 0, fadeLength);

        lightToFade.intensity = Mathf.Clamp(startingIntensity * ((fadeLength - higherDiff) / fadeLength), 0.0f, startingIntensity);
    }
}
