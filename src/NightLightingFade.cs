/*
 * Sets an overlay sprite's alpha each frame from the day/night controller's time and sun values.
 * In some modes it also toggles child lights, a collider and other objects. precisionFadeRange
 * takes precedence and returns early. Otherwise nightLight either tracks sunRotation or switches
 * on after onTime and off between offTime and onTime, while dayLight fades against sunRotation and
 * can turn with the proxy sun. Awake hides the sprite and fetches shared controllers, and Start
 * may randomise the thresholds and brightness.
 */
using System.Collections.Generic;
using UnityEngine;

public class NightLightingFade : MonoBehaviour
{
    public float onTime = 0.6f, offTime = 0.25f, maxBrightness = 1, minBrightness = 0.75f;
    public bool rotateWithSun = true, randomTimes = true, randomMinMaxes = true, sceneStart = true;
    public List<GameObject> otherThingsToHide = new List<GameObject>();
    public PlayerController playerController;
    public DayNightController dnController;
    public SpriteRenderer mySpriteRenderer;
    public GameObject lightSub;
    public GameObject shadowingLight;
    private Color shadowAlpha;
    public GameObject childGameLight;
    public FadeLight childLight;

    public bool contantFade, nightLight, dayLight;
    bool imOff, imOn;
    public bool invertDirection;
    public float invertAmount;

    public Light enhanceLight;

    public bool precisionFadeRange;

    public BoxCollider2D boxCollider;
    public StashController stashLink;

    void Awake()
    {
        // The first child, if any, is the object switched on and off in nightLight mode.
        if (transform.childCount > 0) childGameLight = transform.GetChild(0).gameObject;
        playerController = Tracker.ST.playerController;
        dnController = Tracker.ST.dayNightController;
        shadowingLight = Tracker.ST.shadowingLightObj;
        Color noAlpha = mySpriteRenderer.color;
        noAlpha = new Color(1, 1, 1, 0);
        // The sprite starts as fully transparent white, whatever its tint was before.
        mySpriteRenderer.color = noAlpha;
        // In dayLight rotation with invertDirection, this 180 is added to the sun-derived angle
        // before it is negated.
        if (invertDirection) invertAmount = 180;
    }

    // Start is called before the first frame update
    void Start()
    {
        // onTime is drawn from 0.6 to 0.8 and offTime from 0 to 0.25. maxBrightness is drawn no
        // lower than minBrightness, so the clamp range stays ordered.
        if (randomTimes)
        {
            onTime = UnityEngine.Random.Range(0.6f, 0.8f);
            offTime = UnityEngine.Random.Range(0.0f, 0.25f);
        }
        if (randomMinMaxes)
        {
            minBrightness = UnityEngine.Random.Range(0.25f, 0.5f);
            maxBrightness = UnityEngine.Random.Range(minBrightness, 1f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (precisionFadeRange)
        {
            float newAlpha = 0;
            // After onTime, alpha rises three times as fast as time passes: onTime 0.6 at time 0.7
            // gives 0.1 × 3 = 0.3.
            if (dnController.currentTimeOfDay > onTime)
            {
                newAlpha = Mathf.Lerp(0, 1, dnController.currentTimeOfDay - onTime) * 3;
                shadowAlpha = new Color(1, 1, 1, newAlpha);
            }
            else if (dnController.currentTimeOfDay < offTime)
            {
                // Before offTime the same scale runs downward. With offTime 0.2 at time 0.1, t is
                // 0.9, Lerp(1, 0, 0.9) is 0.1, and 0.1 × 3 = 0.3.
                newAlpha = Mathf.Lerp(1, 0, dnController.currentTimeOfDay + (1 - offTime)) * 3;
                shadowAlpha = new Color(1, 1, 1, newAlpha);
            }
            else
            {
                shadowAlpha = new Color(1, 1, 1, 0);
            }
            mySpriteRenderer.color = shadowAlpha;

            // The collider stays enabled only while the overlay is visible at all.
            if (boxCollider)
            {
                boxCollider.enabled = shadowAlpha.a > 0;
            }
            for (int i = 0; i < otherThingsToHide.Count; i++)
            {
                // Objects to hide follow the overlay's visibility, matching the collider when one is
                // assigned.
                otherThingsToHide[i].SetActive(shadowAlpha.a > 0);
                // A linked stash whose base is empty keeps these objects hidden even while the
                // overlay shows.
                if (stashLink && stashLink.stashBase.empty)
                {
                    otherThingsToHide[i].SetActive(false);
                }
            }
            // Returning here skips the night and day modes and the enhanceLight update as well.
            return;
        }
        if (nightLight)
        {
            if (contantFade)
            {
                shadowAlpha = new Color(1, 1, 1, dnController.sunRotation);
                mySpriteRenderer.color = shadowAlpha;
            }
            else if (!contantFade)
            {
                // imOn and imOff make each switch run only once. A time at or below offTime, or
                // exactly at onTime, matches neither branch, so the last state is kept.
                if (dnController.currentTimeOfDay > onTime)
                {
                    if (!imOn)
                    {
                        if (childGameLight != null)
                        {
                            childGameLight.SetActive(true);
                        }
                        if (lightSub)
                        {
                            lightSub.SetActive(true);
                        }
                        // Brightness is fixed at switch-on as the current time clamped into the
                        // min and max range. For example, time 0.65 with a range of 0.4 to 0.6
                        // gives 0.6.
                        shadowAlpha = new Color(1, 1, 1, Mathf.Clamp(dnController.currentTimeOfDay, minBrightness, maxBrightness));
                        mySpriteRenderer.color = shadowAlpha;
                        imOff = false;
                        imOn = true;
                    }
                }
                else if (dnController.currentTimeOfDay > offTime && dnController.currentTimeOfDay < onTime)
                {
                    if (!imOff)
                    {
                        if (lightSub)
                        {
                            lightSub.SetActive(false);
                        }
                        if (childGameLight != null)
                        {
                            // On the first switch-off since scene start, or with no FadeLight, the
                            // child is hidden at once. Later switch-offs hand over to childLight
                            // after Setup captures its current intensity and alpha.
                            if (childLight == null || sceneStart)
                            {
                                shadowAlpha = new Color(1, 1, 1, 0);
                                mySpriteRenderer.color = shadowAlpha;
                                childGameLight.SetActive(false);
                            }
                            else
                            {
                                childLight.Setup();
                                childLight.enabled = true;
                            }
                            sceneStart = false;
                        }
                        else
                        {
                            shadowAlpha = new Color(1, 1, 1, 0);
                            mySpriteRenderer.color = shadowAlpha;
                        }
                        imOn = false;
                        imOff = true;
                    }
                }
                // While the time is in the 0.49 to 0.5 window, new thresholds and brightness are
                // drawn, and this can happen on several frames. onTime here ranges from 0.5 to
                // 0.7, below Start's range.
                if (dnController.currentTimeOfDay > 0.49f && dnController.currentTimeOfDay < 0.5f && randomTimes)
                {
                    onTime = UnityEngine.Random.Range(0.5f, 0.7f);
                    offTime = UnityEngine.Random.Range(0.0f, 0.25f);
                    minBrightness = UnityEngine.Random.Range(0.25f, 0.5f);
                    maxBrightness = UnityEngine.Random.Range(minBrightness, 1f);
                }
            }
        }
        else if (dayLight)
        {
            // Alpha is |sunRotation - 1| less 0.35, so a sunRotation of 0.2 gives 0.45.
            shadowAlpha = new Color(1, 1, 1, Mathf.Abs(dnController.sunRotation - 1) - 0.35f);
            mySpriteRenderer.color = shadowAlpha;
            if (rotateWithSun)
            {
                if (!invertDirection)
                {
                    // The z angle is 100 times the y component of the proxy sun's rotation
                    // quaternion, not an angle in degrees.
                    this.transform.eulerAngles = new Vector3(0, 0, 100 * dnController.proxySun.transform.rotation.y);
                }
                else
                {
                    this.transform.eulerAngles = new Vector3(0, 0, -(100 * dnController.proxySun.transform.rotation.y + invertAmount));
                }
            }

        }

        if (enhanceLight != null)
        {
            // enhanceLight brightens as sunRotation falls; for example, 0.3 gives an intensity of
            // 0.7.
            enhanceLight.intensity = 1 - Tracker.ST.dayNightController.sunRotation;
        }
    }
}
