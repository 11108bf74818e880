/*
 * Moves objectToScale's scale toward endingScale at scaleSpeed units per second, in scaled or
 * unscaled time depending on realTime. It also eases thisSR's colour toward endColor and enables
 * fadeToNothing once timer reaches startFadeAt.
 */
using UnityEngine;
using UnityEngine.UI;

//This effect is used on Varin's ORB level up effect. It objects to effectively scale a seleced object size.
public class ScaleObject : MonoBehaviour {
    public Color endColor = Color.red;
    
    public float scaleSpeed = 1;
    public float startFadeAt = 10;
    public GameObject objectToScale;
    public SpriteRenderer thisSR;
    public Color startColor;
    public Vector3 startingScale;
    public Vector3 endingScale;
    public bool destroyOnEnd;
    /// <summary>
    /// Accumulates scaled Time.deltaTime even when realTime is set, so startFadeAt counts game
    /// time.
    /// </summary>
    public float timer;
    public FadeToNothing fadeToNothing;
    public bool realTime;

    //create starting values
	public void Start ()
    {
        if (thisSR != null)
            startColor = thisSR.color;
        objectToScale.transform.localScale = startingScale;
	}
	
    //apply effect
	void Update ()
	{
        //interpolate
        timer += Time.deltaTime;
		if (!realTime) {
			objectToScale.transform.localScale = Vector3.MoveTowards(objectToScale.transform.localScale, endingScale, Time.deltaTime * scaleSpeed);
        }else{
			objectToScale.transform.localScale = Vector3.MoveTowards(objectToScale.transform.localScale, endingScale, Time.unscaledDeltaTime * scaleSpeed);
        }

        //fade the object away
        if (timer >= startFadeAt) {
			if (fadeToNothing != null) {
				fadeToNothing.enabled = true;
			}
        }
        if (thisSR != null) {
			if (!realTime) {
				// Keeps the current alpha so only RGB changes; each frame closes a fixed fraction
				// of the gap, e.g. about 1.6% at deltaTime 0.016 and scaleSpeed 1.
				thisSR.color = Color.Lerp (thisSR.color, new Color (endColor.r, endColor.g, endColor.b, thisSR.color.a), Time.deltaTime * scaleSpeed);
            } else {
				thisSR.color = Color.Lerp (thisSR.color, new Color (endColor.r, endColor.g, endColor.b, thisSR.color.a), Time.unscaledDeltaTime * scaleSpeed);
            }
        }
	}
}
