/*
 * Drives a light or sprite effect each frame in one of two modes. Unpulsed, it flickers the light
 * by averaging recent random intensities kept in a queue with a running sum. A light tagged
 * PlayerLight instead takes its intensity bounds from the day/night controller and torch state,
 * also smooths its range, and writes mainLightVariance back before calling SetLight. Pulsed, it
 * ping-pongs the alpha of the listed sprites and tilemaps. Separately, it can jitter the light's
 * local position around where it started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class LightFlicker : MonoBehaviour
{
    [Tooltip("External light to flicker; you can leave this null if you attach script to a light")]
    public Light light;
    [Tooltip("Minimum random light intensity")]
    public float minIntensity;
    [Tooltip("Maximum random light intensity")]
    public float maxIntensity = 1f;
    [Tooltip("How much to smooth out the randomness; lower values = sparks, higher = lantern")]
    [Range(1, 50)]
    public int smoothing = 5;
    public List<SpriteRenderer> mySpriteRenderer = new List<SpriteRenderer>();
    public List<Tilemap> myTilemap = new List<Tilemap>();
    public bool renderMe = true;


    public GameObject playerObject;
    public PlayerController playerController;
    public DayNightController dnController;
    public GameObject lightObj;
    public ToggleLight toggleLight;

    private float pixelCountMod;
    Queue<float> smoothQueue;
    Queue<float> rangeSmoothQueue;
    float lastSum = 0;
    float lastSum2 = 0;
    public float newVal, newVal2;

    public bool pulsing, lightToSprite;
    public Color pulseValue;
    public float pulseSpeed = 5f, pulseClamp, pulseAlpha, pulseMax = 1, pulseMin;
    public bool randomPulseMax, randomPulseMin;
    public bool positionJitter;
    public Vector3 positionJitterVec = new Vector3(0, 0, 0);
    public float jitterTimer, jitterSpeed = 1f, jitterMax = 0.1f;
    public Material myMaterial;
    public Color shaderColor = new Color(1, 1, 1);
    private Vector3 jitterOrigin;

    void Awake()
    {
        if (light == null)
        {
            light = GetComponent<Light>();
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        // The controllers are taken from Tracker.ST here, replacing any that were assigned in the
        // inspector.
        toggleLight = Tracker.ST.toggleLight;
        dnController = Tracker.ST.dayNightController;
        // The capacity is only an initial size. The trimming loops in Update cap the queue length
        // at smoothing, which the PlayerLight branch changes at run time.
        smoothQueue = new Queue<float>(smoothing);
        rangeSmoothQueue = new Queue<float>(30);
        if (mySpriteRenderer.Count > 0)
        {
            pulseValue = mySpriteRenderer[0].color;
        }
        if (pulsing)
        {
            if (myTilemap.Count > 0)
            {
                pulseValue = myTilemap[0].color;
            }
            // The random starting alpha is replaced every frame in Update by the ping-pong value.
            pulseValue.a = UnityEngine.Random.Range(0, 255);

            // With randomPulseMax, the peak is drawn above pulseMin. randomPulseMin then draws the
            // floor below half of that new peak and caps it at 0.25, so the order of these two
            // lines matters.
            if (randomPulseMax) pulseMax = UnityEngine.Random.Range(pulseMin + 0.1f, 1f);
            if (randomPulseMin) pulseMin = Mathf.Clamp(UnityEngine.Random.Range(pulseMin, (pulseMax/2)), 0, 0.25f);
        }
        if (positionJitter)
        {
            lightObj = light.gameObject;
            // Each offset is applied around this stored origin, so the offsets do not accumulate.
            jitterOrigin = lightObj.transform.localPosition;
        }
        if (mySpriteRenderer.Count > 0)
        {
            StartCoroutine(SetShaderColor());
        }
    }

    IEnumerator SetShaderColor()
    {
        // This waits until the end of the frame, then sets _ShaderColor on the first sprite's
        // material; reading .material gives that renderer its own material instance.
        yield return new WaitForEndOfFrame();
        myMaterial = mySpriteRenderer[0].material;
        myMaterial.SetColor("_ShaderColor", shaderColor);
    }


    // Update is called once per frame
    public void Update()
    {
        if (!pulsing)
        {
            if (!light.gameObject.CompareTag("PlayerLight"))
            {
                // A while loop trims several samples at once if smoothing was lowered, and lastSum
                // stays equal to the sum of the queue. For example, with smoothing 5 and samples 1
                // to 5 the sum is 15; a new draw of 0 drops the 1, giving 14/5 = 2.8.
                while (smoothQueue.Count >= smoothing)
                {
                    lastSum -= smoothQueue.Dequeue();
                }
                float newVal = UnityEngine.Random.Range(minIntensity, maxIntensity);
                smoothQueue.Enqueue(newVal);
                lastSum += newVal;
                light.intensity = lastSum / (float)smoothQueue.Count;
            }

            else if (light.gameObject.CompareTag("PlayerLight"))
            {
                // Underground the bounds are fixed at 2 to 6. Above ground they scale with
                // sunRotation and the torch's lightEnhancement, so 0.5 and 1 give 1.5 to 2.5.
                if (dnController.underGround)
                {
                    minIntensity = 2f;
                    maxIntensity = 6f;
                    smoothing = 10;
                }
                else
                {
                    minIntensity = dnController.sunRotation * 3f * toggleLight.lightEnhancement;
                    maxIntensity = dnController.sunRotation * 5f * toggleLight.lightEnhancement;
                    smoothing = 8;
                }
                // The bounds above are recomputed every frame, but only this torch branch draws
                // samples from them.
                if (toggleLight.torchStatus)
                {
                    while (smoothQueue.Count >= smoothing)
                    {
                        lastSum -= smoothQueue.Dequeue();
                    }
                    // Range is averaged over a fixed window of 30 draws between 8 and 15, so it
                    // shifts more slowly than intensity. The torch range bonus and the zoom range
                    // bonus are then added to it.
                    while (rangeSmoothQueue.Count >= 30)
                    {
                        lastSum2 -= rangeSmoothQueue.Dequeue();
                    }
                    newVal = UnityEngine.Random.Range(minIntensity, maxIntensity);
                    newVal2 = UnityEngine.Random.Range(8f, 15f);
                    smoothQueue.Enqueue(newVal);
                    lastSum += newVal;
                    rangeSmoothQueue.Enqueue(newVal2);
                    lastSum2 += newVal2;
                    light.range = (lastSum2 / (float)rangeSmoothQueue.Count) + toggleLight.torchLightRangeAdd + Tracker.ST.abilityDetails.zoomLightRangeBonus;
                    light.intensity = lastSum / (float)smoothQueue.Count;
                    dnController.mainLightVariance = (minIntensity + maxIntensity) * 2f - light.intensity;
                }
                else if (dnController.underGround)
                {
                    // With the torch off, the z of the player controller's lightPos and a fixed
                    // range depend on location: -0.5 and 13 plus the zoom bonus underground, -2.5
                    // and 20 on the surface.
                    Tracker.ST.playerController.lightPos[2] = -0.5f;
                    light.range = 13 + Tracker.ST.abilityDetails.zoomLightRangeBonus;
                }
                else
                {
                    Tracker.ST.playerController.lightPos[2] = -2.5f;
                    light.range = 20;
                }
                // Variance is 2 without the torch underground or inside a structure, and 6 with
                // the torch underground. Otherwise it is twice the bound sum minus a term that
                // grows with currentTimeOfDay's distance from 0.5. For example, bounds 1.5 and 2.5
                // at time 0.25 give 8 - 2.5 = 5.5 with the torch and 8 - 3 = 5 without.
                if (dnController.underGround && !toggleLight.torchStatus)
                {
                    dnController.mainLightVariance = 2f;
                }
                else if (dnController.underGround && toggleLight.torchStatus)
                {
                    dnController.mainLightVariance = 6f;
                }
                else if (dnController.insideStructure && !toggleLight.torchStatus)
                {
                    dnController.mainLightVariance = 2f;
                }
                else
                {
                    if (toggleLight.torchStatus)
                    {
                        dnController.mainLightVariance = (minIntensity + maxIntensity) * 2f - (Mathf.Abs(0.5f - dnController.currentTimeOfDay) * 10);
                    }
                    else
                    {
                        dnController.mainLightVariance = (minIntensity + maxIntensity) * 2f - (Mathf.Abs(0.5f - dnController.currentTimeOfDay) * 12);
                    }
                }

                // SetLight runs every frame for the player light, only after mainLightVariance is
                // settled.
                dnController.SetLight();
            }
            if (lightToSprite)
            {
                for (int i = 0; i < mySpriteRenderer.Count; i++)
                {
                    // Sprite alpha is intensity divided by 6, the underground upper bound, so an
                    // intensity of 3 gives alpha 0.5.
                    pulseValue.a = (light.intensity / 6f);
                    mySpriteRenderer[i].color = pulseValue;
                }
            }
        }
        else if (pulsing)
        {
            // PingPong rises from 0 to pulseMax and back, a full cycle taking 2 × pulseSpeed ×
            // pulseMax seconds, for example 10 seconds with 5 and 1. Clamping to pulseMin holds
            // the low part of each cycle flat at the floor.
            pulseAlpha = Mathf.PingPong(Time.time / pulseSpeed, pulseMax);

            pulseClamp = Mathf.Clamp(pulseAlpha, pulseMin, pulseMax);

            pulseValue.a = pulseClamp;
            for (int i = 0; i < mySpriteRenderer.Count; i++)
            {
                mySpriteRenderer[i].color = pulseValue;
            }
            for (int i = 0; i < myTilemap.Count; i++)
            {
                myTilemap[i].color = pulseValue;
            }
        }
        if (positionJitter)
        {
            // Every jitterMax seconds a new x and y offset within ±0.075 is drawn. Between draws
            // the light moves toward origin plus offset at jitterSpeed units per second.
            if (jitterTimer <= 0)
            {
                positionJitterVec[0] = UnityEngine.Random.Range(-0.075f, 0.075f);
                positionJitterVec[1] = UnityEngine.Random.Range(-0.075f, 0.075f);
                jitterTimer = jitterMax;
            }
            lightObj.transform.localPosition = Vector3.MoveTowards(lightObj.transform.localPosition, jitterOrigin + positionJitterVec, Time.deltaTime * jitterSpeed);
            jitterTimer -= 1f * Time.deltaTime;
        }
    }
}
