/*
 * Keeps one persistent instance that, each frame, reads the day/night controller's flags and the
 * proxy sun's rotation to compute shadow alphas and tree and building skew and vertical scale. It
 * writes the resulting fade into the camera's light render material, sets the controller's
 * upDownAngle in daytime and toggles the shadow fader. sunRotation is refreshed only at the end of
 * Update, so the alpha math uses last frame's value. FindLights separately chooses which object
 * becomes playerLight.
 */
using UnityEngine;

public class ShadowController : MonoBehaviour
{
    float treeBeginningScaleY;

    public float treeMyHorizontalSkew;
    public float buildingMyHorizontalSkew;
    public float treeVerticalReScale;
    public float buildingVerticalReScale;

    public Vector3 treeReScale;
    public Vector3 buildingReScale;

    public DayNightController dnController;
    GameObject sunLight;
    public float sunRotation;
    public float shadowDayAlpha;
    public float shadowNightAlpha;

    void Start()
    {
        // The static flag is shared by all instances: the first survives scene loads and later
        // ones destroy their GameObject, though the rest of Start still runs for them this frame.
        if (!shadowControllerExists)
        {
            shadowControllerExists = true;
            DontDestroyOnLoad(transform.gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
        treeBeginningScaleY = 1f;
        treeVerticalReScale = 1f;
        buildingVerticalReScale = 1f;
        treeMyHorizontalSkew = 0.5f;
        treeVerticalReScale = 1f;
        dnController = Tracker.ST.dayNightController;
        sunLight = dnController.proxySun.gameObject;

        treeReScale = new Vector3(1f, 1f, 1f);
        buildingReScale = new Vector3(1f, 1f, 1f);
    }

    void Update()
    {
        if (dnController.nightTime == true)
        {
            // Example: |sunRotation| 0.9 gives (0.9 - 0.8) * 9 = 0.9; at 0.8 or below the alpha is
            // 0, and it never exceeds 1.25.
            shadowNightAlpha = Mathf.Clamp(((Mathf.Abs(sunRotation) - 0.8f)) * 9f, 0f, 1.25f);
            // rotation.x is a quaternion component, not degrees; scaled by -5 and held within ±6.
            treeVerticalReScale = Mathf.Clamp(sunLight.transform.rotation.x * -5f, -6f, 6f);
            shadowDayAlpha = 0f;
            if (!dnController.underGround)
            {
                // Scaled again, so the material value can reach 1.25 * 1.25 = 1.5625.
                Tracker.ST.cameraController.lightRenderMaterial.SetFloat(Tracker.ST.gameVariables.nightShadowFade, shadowNightAlpha * 1.25f);
            }
            else
            {
                shadowNightAlpha = 1.25f;
                Tracker.ST.cameraController.lightRenderMaterial.SetFloat(Tracker.ST.gameVariables.nightShadowFade, shadowNightAlpha);
            }
        }
        else if (dnController.dayTime == true)
        {
            shadowNightAlpha = 1.25f;
            if (!dnController.insideStructure)
            {
                // Example: currentTimeOfDay 0.5 gives -20 / (0.5001 * 2.5) ≈ -16; at 0 or 1 the
                // 0.0001 keeps the divisor nonzero, giving -80000.
                dnController.upDownAngle = -20f / ((0.5f - Mathf.Abs(0.5f - dnController.currentTimeOfDay) + .0001f) * 2.5f);
                // Unclamped here, unlike the inside-structure branch, which keeps the value within
                // 0 to 0.6.
                shadowDayAlpha = Mathf.Abs(1f - sunRotation) - 0.2f;
            }
            else
            {
                dnController.upDownAngle = 10;
                shadowDayAlpha = Mathf.Clamp(((Mathf.Abs(1 - sunRotation) - 0.4f)) * 2, 0f, 0.6f);
            }

            treeMyHorizontalSkew = Mathf.Clamp(sunLight.transform.rotation.y * 3f, -6f, 6f);
            buildingMyHorizontalSkew = treeMyHorizontalSkew;
            treeVerticalReScale = Mathf.Clamp(sunLight.transform.rotation.x * -5f, -6f, 6f);
            buildingVerticalReScale = treeVerticalReScale;

            // Index 1 is the y component, so only vertical scale follows the sun; x and z stay 1.
            treeReScale[1] = treeVerticalReScale;
            buildingReScale[1] = buildingVerticalReScale;

            if (!dnController.underGround)
            {
                Tracker.ST.cameraController.lightRenderMaterial.SetFloat(Tracker.ST.gameVariables.nightShadowFade, shadowDayAlpha * 1.5f);
            }
            else
            {
                Tracker.ST.cameraController.lightRenderMaterial.SetFloat(Tracker.ST.gameVariables.nightShadowFade, shadowNightAlpha);
            }
        }
        // Underground always forces the night alpha to its 1.25 maximum, whatever either branch
        // computed.
        if (dnController.underGround == true)
        {
            shadowNightAlpha = 1.25f;
        }
        // The fader is shown when neither outside nor inside a structure, or at any time at night.
        Tracker.ST.shadowFader.gameObject.SetActive((!dnController.outside && !dnController.insideStructure) || dnController.nightTime);

        sunRotation = Mathf.Abs(sunLight.transform.rotation.y);
    }

    /// <summary>
    /// The combat torch is used only in combat, with a combat torch image present and a non-null
    /// torch; every other case falls back to shadowingLightObj.
    /// </summary>
    public void FindLights()
    {
        if (SceneController.sceneController.inCombat == true)
        {
            if (SceneController.sceneController.combatCycler.combatTorchImage != null)
            {
                if (Tracker.ST.combatTorch != null)
                {
                    playerLight = Tracker.ST.combatTorch;
                }
                else
                {
                    playerLight = Tracker.ST.shadowingLightObj;
                }
            }
            else
            {
                playerLight = Tracker.ST.shadowingLightObj;
            }
        }
        else
        {
            playerLight = Tracker.ST.shadowingLightObj;
        }
    }

    public GameObject playerLight;
    static bool shadowControllerExists;
}
