/*
 * Runs a persistent follow camera and the twelve layer cameras whose render textures are bound to
 * a light material. Awake keeps the first instance across scene loads, works out an orthographic
 * size from the screen, scales the light floors and calls RepopulateCameraSizes.
 * RepopulateCameraSizes sizes every camera, sets the pixel-perfect reference resolution, and then
 * rebuilds the render textures through SetRenderTextures. UpdateCameraPos eases the camera toward
 * the follow target. The zoom methods scale the pixel-perfect cameras and light floors from
 * unalteredOrthoForZoom and originalFloorSize. ResetCameraAfterWindowed repeats the startup sizing
 * and refreshes UI scale values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

public class CameraController : MonoBehaviour
{
    public DayNightController dnController;
    public List<UnityEngine.U2D.PixelPerfectCamera> pixelCameras;
    public List<Camera> cameras;
    public GameObject lightFloor;
    public GameObject secondaryLightFloor;
    public GameObject followTarget;
    public Vector3 followTPos;
    public Vector3 previousCamPos;
    public float previousPlayerX;
    public float previousPlayerY;
    public float furthestPlayerX;
    public float furthestPlayerY;
    public float cameraMoveSpeed;
    public Camera thisCamera;
    /// <summary>
    /// Static, so every instance shares it. The first Awake sets it, and any later instance
    /// destroys itself.
    /// </summary>
    private static bool cameraExists;
    public float orthoScale = 1.7f;
    public Material material;
    private float orthoWidth;
    public float aspectRatio;
    public bool lerpMove = true;
    /// <summary>
    /// ResetCameraToOriginalSize stops the coroutine held here, so a zoom must be stored in this
    /// field for that method to cancel it.
    /// </summary>
    public IEnumerator zoomCoroutine;
    public float newOrthoSize;
    /// <summary>
    /// The size computed at startup or after a windowed reset. ResetCameraToOriginalSize copies it
    /// back into newOrthoSize.
    /// </summary>
    public float originalOrthoSize;
    public float shadowFadeMult;
    /// <summary>
    /// Light floor scale captured after floor sizing. The zoom methods scale it by the zoom
    /// multiplier, and ResetCameraToOriginalSize restores it.
    /// </summary>
    public Vector3 originalFloorSize;
    public bool rebootedZoom;
    public bool cameraIsZoomed;
    public bool frameCalled;
    public RenderTexture renderA;
    public RenderTexture renderB;
    public RenderTexture renderC;
    public RenderTexture renderD;
    public RenderTexture renderE;
    public RenderTexture renderF;
    public RenderTexture renderG;
    public RenderTexture renderH;
    public RenderTexture renderI;
    public RenderTexture renderJ;
    public RenderTexture renderK;
    public RenderTexture renderL;
    public Camera saveCamera;
    public CaptureScreenshot captureScreenshot;
    public Camera lightCam;
    public Camera secondaryLightCam;
    public Camera shadowCasterCam;
    public Camera subGlowCam;
    public Camera entityCam;
    public Camera glowCam;
    public Camera topGlowCam;
    public Camera fogCam;
    public Camera topsCam;
    public Camera shadowsCam;
    public Camera noShadowsCam;
    public Camera secondFloorShadowCam;
    public Material lightRenderMaterial;
    public bool inCombat;
    public float scaleheight;
    public float windowaspect;
    public float targetaspect;
    public ScreenFade screenFade;
    public ParticleSystem nightParticles;
    public ParticleSystem.EmissionModule nightEmission;
    public ParticleSystem allDayParticles;
    public ParticleSystem.EmissionModule allDayEmission;
    public ParticleSystem rainParticles;
    public ParticleSystem.EmissionModule rainEmission;
    public AudioSource rainSound;
    public List<AudioClip> rainSounds;
    /// <summary>
    /// Pixel-perfect reference resolution set by RepopulateCameraSizes. The zoom methods multiply
    /// it by their multiplier.
    /// </summary>
    public int cameraResX;
    public int cameraResY;
    /// <summary>
    /// Multiplies the render-texture height in RepopulateCameraSizes. It is set back to 1 when a
    /// small screen height is raised, and for narrow 16:10 screens.
    /// </summary>
    public float yMod = 1f;
    /// <summary>
    /// The ratio by which RepopulateCameraSizes shrank cameraResY. It scales the render-texture
    /// size and keeps its value between calls unless one of the shrinking branches assigns it
    /// again.
    /// </summary>
    public float yVariance = 1f;
    public int testNum1;
    public int testNum2;
    /// <summary>
    /// The offset the next lerp step would move the camera by, measured from its position after
    /// this frame's move.
    /// </summary>
    public Vector3 projectedFromPos;
    /// <summary>
    /// Orthographic size of the first camera after sizing. Zoom targets are this value times the
    /// multiplier.
    /// </summary>
    public float unalteredOrthoForZoom;
    /// <summary>
    /// Divides the resolution of the light texture only. On Android it is 2, which halves that
    /// texture.
    /// </summary>
    public float lightDivider = 1f;
    /// <summary>
    /// Fog mask scale captured on the first RepopulateCameraSizes call. Later calls multiply this
    /// base by 1.1 instead of multiplying the current scale again.
    /// </summary>
    private Vector3 fogMaskBaseScale;
    private bool fogMaskBaseScaleSet;

    void Awake()
    {
        // Set before anything else, so the divider is in place when SetRenderTextures sizes the
        // light texture later in this method.
        if(Tracker.ST.database.onAndroid)
        {
            lightDivider = 2f;
        }
        // An event mask of zero stops these render-only cameras from sending mouse events to the
        // objects they see.
        lightCam.eventMask = 0;
        secondaryLightCam.eventMask = 0;
        shadowCasterCam.eventMask = 0;
        subGlowCam.eventMask = 0;
        entityCam.eventMask = 0;
        glowCam.eventMask = 0;
        topGlowCam.eventMask = 0;
        fogCam.eventMask = 0;
        topsCam.eventMask = 0;
        shadowsCam.eventMask = 0;
        noShadowsCam.eventMask = 0;
        secondFloorShadowCam.eventMask = 0;
        // The first instance survives scene loads. Any later one destroys itself and returns,
        // although the event masks above are already set on it by then.
        if (!cameraExists)
        {

            cameraExists = true;
            DontDestroyOnLoad(transform.gameObject);
        }
        else
        {
            print("Had to destroy this camera!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            Destroy(gameObject);
            return;
        }
        // Cached here because RepopulateCameraSizes reads this field, not the camera, so it must
        // be set before that call.
        aspectRatio = thisCamera.aspect;

        if (aspectRatio > 2)
        {
            print("zoomFurther");
        }

        print(Screen.currentResolution);
        previousPlayerX = Tracker.ST.player.transform.position.x;
        previousPlayerY = Tracker.ST.player.transform.position.y;
        furthestPlayerX = previousPlayerX;
        furthestPlayerY = previousPlayerY;
        // scaleheight compares the window with 16:9. For example, 1280x1024 gives about 0.70 and
        // 2560x1080 gives about 1.33.
        targetaspect = 16.0f / 9.0f;
        print("Screen Width: " + Screen.width);
        print("Screen Height: " + Screen.height);
        windowaspect = (float)Screen.width / (float)Screen.height;
        scaleheight = windowaspect / targetaspect;
        // Worked case: 1280x1024 gives 7.55*1024/1280 = 6.04, with no widening. 2560x1080 gives
        // 3.1852, times 1.1 is 3.5037, which rounds to 3.5.
        newOrthoSize = 7.55f / Screen.width * Screen.height;


        if (scaleheight > 1)
        {
            newOrthoSize *= 1.1f;
        }
        // Rounds to two decimal places.
        newOrthoSize = Mathf.Round(newOrthoSize * 100.0f) / 100.0f;
        thisCamera.orthographicSize = newOrthoSize;
        originalOrthoSize = newOrthoSize;

        print("Window Aspect = " + windowaspect + " Target Aspect = " + targetaspect + " Scale Heigh = " + scaleheight);
        // The floor width is 2*tan(fov/2)*(near+10)*aspect/10, and the depth is that width times
        // height/width. Both are scaled by orthographicSize/4.5, by the testNum multipliers and by
        // a further 1.1.
        float vFOV = thisCamera.nearClipPlane + 10;
        float scaleHeight = Mathf.Tan(thisCamera.fieldOfView * Mathf.Deg2Rad * .5f) * vFOV * 2f * thisCamera.aspect / 10;
        float scaleWidth = scaleHeight * Screen.height / Screen.width;
        float scaleFix = thisCamera.orthographicSize / 4.5f;
        print("scaleFix: " + scaleFix);
        Tracker.ST.cameraController.lightFloor.transform.localScale = new Vector3(scaleHeight * Tracker.ST.cameraController.testNum1 * scaleFix, 1, scaleWidth * Tracker.ST.cameraController.testNum2 * scaleFix) * 1.1f;
        Tracker.ST.cameraController.secondaryLightFloor.transform.localScale = Tracker.ST.cameraController.lightFloor.transform.localScale;
        // The shadow fader and the fog mask's parent take the floor's x scale on both axes.
        Tracker.ST.shadowFader.transform.localScale = new Vector3(Tracker.ST.cameraController.lightFloor.transform.localScale.x, Tracker.ST.cameraController.lightFloor.transform.localScale.x, 1);
        Tracker.ST.uiController.fogMaskRenderer.transform.parent.localScale = new Vector3(Tracker.ST.cameraController.lightFloor.transform.localScale.x, Tracker.ST.cameraController.lightFloor.transform.localScale.x, 1);
        // Stored as the baseline the zoom methods scale.
        originalFloorSize = lightFloor.transform.localScale;

        // Passing zero makes RepopulateCameraSizes take the resolution from the screen. That call
        // also replaces the orthographic size set above.
        RepopulateCameraSizes(Vector2.zero);
        unalteredOrthoForZoom = cameras[0].orthographicSize;
        // The size is read again once the frame has rendered, in case the pixel-perfect components
        // changed it during that frame.
        StartCoroutine(GetCameraSize());
    }

    /// <summary>
    /// Refreshes unalteredOrthoForZoom after the current frame has finished. Awake and
    /// ResetCameraAfterWindowed start it right after taking a first reading.
    /// </summary>
    public IEnumerator GetCameraSize()
    {
        yield return new WaitForEndOfFrame();
        unalteredOrthoForZoom = cameras[0].orthographicSize;
        yield return null;
    }
 

    void Start()
    {
        // Index 9 starts disabled, and the zoom and reset paths re-enable every pixel camera
        // except index 9, so it stays off. The list needs at least ten entries.
        pixelCameras[9].enabled = false;
    }

    public void UpdateCameraPos()
    {
        // While inCombat is set, the camera does not follow and kiosks are not repositioned.
        if (inCombat == true)
        {
            return;
        }

        // The target is offset half a unit right and a quarter unit up, with z fixed at -25.
        followTPos = followTarget.transform.position;
        followTPos[0] = followTarget.transform.position.x + .5f;
        followTPos[1] = followTarget.transform.position.y + .25f;
        followTPos[2] = -25;
        if (!Tracker.ST.uiController.stashIsOpen && !Tracker.ST.uiController.disarmController.gameObject.activeSelf)
        {
            if (lerpMove)
            {
                // The lerp fraction is speed times the mean of smoothed and raw frame time. With
                // speed 5 and both times at 0.016, the camera covers 8% of the remaining gap each
                // frame, easing toward the target without reaching it exactly.
                transform.position = Vector3.Lerp(transform.position, followTPos, cameraMoveSpeed * ((Time.smoothDeltaTime + Time.deltaTime) / 2));
            }
            else
            {
                // MoveTowards covers at most speed times time per frame, so it arrives and stops
                // instead of easing.
                transform.position = Vector3.MoveTowards(transform.position, followTPos, cameraMoveSpeed * Time.smoothDeltaTime);
            }
        }
        else
        {
            // With the stash or the disarm panel open, unscaled time keeps the camera moving even
            // when the time scale is zero.
            transform.position = Vector3.Lerp(transform.position, followTPos, cameraMoveSpeed * Time.unscaledDeltaTime);
        }
        if (Tracker.ST.uiController.stashIsOpen)
        {
            if (Tracker.ST.uiController.currentStashC)
            {
                if (!Tracker.ST.uiController.currentStashC.dropStash)
                {
                    if (Tracker.ST.uiController.currentStashC.highlighter)
                    {
                        // The highlighter rectangle goes to the screen point of the stash's
                        // highlighter. It is computed after this frame's move, so it matches the
                        // new view. Drop stashes are skipped.
                        Tracker.ST.uiController.interactionJoystick.selectionHighlighterRect.position = thisCamera.WorldToScreenPoint(Tracker.ST.uiController.currentStashC.highlighter.transform.position);
                    }
                }
            }
        }
        // Uses the same fraction as the lerp branch, taken from the new position and turned into
        // an offset. It differs from the real step when MoveTowards or unscaled time moved the
        // camera.
        projectedFromPos = Vector3.Lerp(transform.position, followTPos, cameraMoveSpeed * ((Time.smoothDeltaTime + Time.deltaTime) / 2));
        projectedFromPos -= transform.position;
        // Kiosks update after the camera has moved, so they see this frame's position.
        for (int i = 0; i < SceneController.sceneController.allKiosks.Count; i++)
        {
            SceneController.sceneController.allKiosks[i].UpdatePos();
        }
    }

    /// <summary>
    /// Passes each rendered frame through material, using Unity's built-in pipeline image callback.
    /// </summary>
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, material);
    }

    /// <summary>
    /// Rebinds the existing textures without creating new ones. Unlike SetRenderTextures, it sets
    /// _Multiplier from the scene's lightMult and leaves _DarkenEntities untouched.
    /// </summary>
    public void ReApplyRenderTexture()
    {
       lightRenderMaterial.SetTexture("_LightsTex", renderA);
       lightRenderMaterial.SetTexture("_ShadowCasterTex", renderG);
       lightRenderMaterial.SetTexture("_SubGlowTex", renderB);
       lightRenderMaterial.SetTexture("_EntityTex", renderC);
       lightRenderMaterial.SetTexture("_GlowTex", renderD);
       lightRenderMaterial.SetTexture("_TopGlowTex", renderE);
       lightRenderMaterial.SetTexture("_FogTex", renderF);
       lightRenderMaterial.SetTexture("_TopsTex", renderH);
       lightRenderMaterial.SetTexture("_ShadowsTex", renderI);
       lightRenderMaterial.SetTexture("_NoShadowsTex", renderJ);
       lightRenderMaterial.SetTexture("_SecondaryLightsTex", renderK);
       lightRenderMaterial.SetTexture("_SecondFloorShadowsTex", renderL);
       lightRenderMaterial.SetFloat("_Multiplier", SceneController.sceneController.lightMult);
    }

    /// <summary>
    /// Coroutine zoom. sizeMultiplier scales both the orthographic size and the reference
    /// resolution, relative to unalteredOrthoForZoom and cameraResX/Y, so values above 1 widen the
    /// view. cameras and pixelCameras are paired by index, so cameras needs at least as many
    /// entries.
    /// </summary>
    public IEnumerator ZoomToNewPosition(float sizeMultiplier, float speed, bool instant)
    {
        print("ZOOOM");
        float scaleDifference = 1;
        // This equals 1/sizeMultiplier, so dividing the floor by it multiplies the floor by
        // sizeMultiplier. With 1.5, the floor becomes 1.5 times originalFloorSize.
        scaleDifference = cameraResX / ((cameraResX * sizeMultiplier));
        for (int i = 0; i < pixelCameras.Count; i++)
        {
            // The size is read before the pixel-perfect component is disabled and written back
            // afterwards. The camera therefore keeps the size it had under pixel-perfect control,
            // and the lerp starts from there.
            float keepCamSize = cameras[i].orthographicSize;

            pixelCameras[i].enabled = false;
            cameras[i].orthographicSize = keepCamSize;
        }

        float targetOrthoSize = unalteredOrthoForZoom * sizeMultiplier;
        // Zooming out grows the floor before the animation, and zooming in shrinks it afterwards.
        // Either way the floor is at the larger of its two sizes while the view changes.
        if (sizeMultiplier > 1)
        {
            lightFloor.transform.localScale = originalFloorSize / scaleDifference;
            secondaryLightFloor.transform.localScale = originalFloorSize / scaleDifference;
        }

        float curSize = 0;
        Vector2 screenSize;
        screenSize = new Vector2();
        // The resolution lerp starts from the first pixel camera's current reference values.
        screenSize[0] = pixelCameras[0].refResolutionX;
        screenSize[1] = pixelCameras[0].refResolutionY;
        

        int breakout = 0;
        if (!instant)
        {
            // A fractional lerp approaches the target without usually landing on it, so breakout
            // caps the loop at 100 steps. At speed 5 with 0.016 s frames, each step closes 8%, and
            // after 100 steps about 0.024% of the first gap is left where it is.
            while (cameras[0].orthographicSize != targetOrthoSize && breakout < 100)
            {
                print("targetOrthoSize: " + targetOrthoSize);
                curSize = Mathf.Lerp(cameras[0].orthographicSize, targetOrthoSize, speed * Time.deltaTime);
                screenSize[0] = Mathf.Lerp(screenSize[0], cameraResX * sizeMultiplier, speed * Time.deltaTime);
                screenSize[1] = Mathf.Lerp(screenSize[1], cameraResY * sizeMultiplier, speed * Time.deltaTime);

                for (int i = 0; i < pixelCameras.Count; i++)
                {
                    cameras[i].orthographicSize = curSize;
                    pixelCameras[i].refResolutionX = Mathf.RoundToInt(screenSize[0]);
                    pixelCameras[i].refResolutionY = Mathf.RoundToInt(screenSize[1]);
                }

                breakout++;
                // Each step waits at least 0.01 seconds, and at least one frame.
                yield return new WaitForSeconds(.01f);

            }

        }
        else
        {
            // The instant branch sets the final values in one pass without yielding.
            screenSize[0] = cameraResX * sizeMultiplier;
            screenSize[1] = cameraResY * sizeMultiplier;

            for (int i = 0; i < pixelCameras.Count; i++)
            {
                cameras[i].orthographicSize = unalteredOrthoForZoom * sizeMultiplier;
                pixelCameras[i].refResolutionX = Mathf.RoundToInt(screenSize[0]);
                pixelCameras[i].refResolutionY = Mathf.RoundToInt(screenSize[1]);
            }
        }

        // Pixel camera 1 ends disabled here. Only the sizeMultiplier == 1 branch below turns it
        // and the others back on.
        pixelCameras[1].enabled = false;

        if(sizeMultiplier <= 1)
        {

            lightFloor.transform.localScale = originalFloorSize / scaleDifference;
            secondaryLightFloor.transform.localScale = originalFloorSize / scaleDifference;
        }

        // An exact multiplier of 1 counts as the unzoomed view: fog mask children 0 to 3 are
        // hidden, and every pixel camera except index 9 is re-enabled. With any other multiplier,
        // all pixel cameras stay disabled. fogMaskRenderer needs at least four children.
        if(sizeMultiplier == 1)
        {
            Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(0).gameObject.SetActive(false);
            Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(1).gameObject.SetActive(false);
            Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(2).gameObject.SetActive(false);
            Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(3).gameObject.SetActive(false);
            for (int i = 0; i < pixelCameras.Count; i++)
            {
                if (i != 9)
                {
                    pixelCameras[i].enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Follows the same steps as the instant branch of ZoomToNewPosition, but runs synchronously,
    /// so callers see the new sizes as soon as it returns.
    /// </summary>
    public void ZoomToNewPositionInstant(float sizeMultiplier)
    {
        print("ZOOOM");
        float scaleDifference = 1;
        scaleDifference = cameraResX / ((cameraResX * sizeMultiplier));
        for (int i = 0; i < pixelCameras.Count; i++)
        {
            float keepCamSize = cameras[i].orthographicSize;

            pixelCameras[i].enabled = false;
            cameras[i].orthographicSize = keepCamSize;
        }

        float targetOrthoSize = unalteredOrthoForZoom * sizeMultiplier;
        if (sizeMultiplier > 1)
        {
            lightFloor.transform.localScale = originalFloorSize / scaleDifference;
            secondaryLightFloor.transform.localScale = originalFloorSize / scaleDifference;
        }

        float curSize = 0;
        Vector2 screenSize;
        screenSize = new Vector2();
        screenSize[0] = pixelCameras[0].refResolutionX;
        screenSize[1] = pixelCameras[0].refResolutionY;

        print("targetOrthoSize: " + targetOrthoSize);
        curSize = targetOrthoSize;
        screenSize[0] = cameraResX * sizeMultiplier;
        screenSize[1] = cameraResY * sizeMultiplier;

        for (int i = 0; i < pixelCameras.Count; i++)
        {
            cameras[i].orthographicSize = curSize;
            pixelCameras[i].refResolutionX = Mathf.RoundToInt(screenSize[0]);
            pixelCameras[i].refResolutionY = Mathf.RoundToInt(screenSize[1]);
        }



        pixelCameras[1].enabled = false;

        if (sizeMultiplier <= 1)
        {

            lightFloor.transform.localScale = originalFloorSize / scaleDifference;
            secondaryLightFloor.transform.localScale = originalFloorSize / scaleDifference;
        }

        if (sizeMultiplier == 1)
        {
            Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(0).gameObject.SetActive(false);
            Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(1).gameObject.SetActive(false);
            Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(2).gameObject.SetActive(false);
            Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(3).gameObject.SetActive(false);
            for (int i = 0; i < pixelCameras.Count; i++)
            {
                if (i != 9)
                {
                    pixelCameras[i].enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Cancels the stored zoom and returns the cameras, floors and pixel-perfect settings to the
    /// unzoomed state. The orthographic size comes from the settings' trueZoomValue;
    /// originalOrthoSize is only copied into newOrthoSize.
    /// </summary>
    public void ResetCameraToOriginalSize()
    {
        if(zoomCoroutine != null)
        {
            StopCoroutine(zoomCoroutine);
        }
        newOrthoSize = originalOrthoSize;
        cameraIsZoomed = false;
        lightFloor.transform.localScale = originalFloorSize;
        secondaryLightFloor.transform.localScale = originalFloorSize;
        for (int i = 0; i < pixelCameras.Count; i++)
        {
            // Screen.width / 19 is integer division. At 1920 wide it gives 101, which is odd and
            // drops to 100.
            pixelCameras[i].assetsPPU = Mathf.Clamp(Mathf.RoundToInt(Mathf.Floor(Screen.width / 19)), 0, 9999);
            if (pixelCameras[i].assetsPPU % 2 == 1)
            {
                pixelCameras[i].assetsPPU--;
            }
            // Restores the reference resolution left by the last RepopulateCameraSizes.
            pixelCameras[i].refResolutionX = cameraResX;
            pixelCameras[i].refResolutionY = cameraResY;
            cameras[i].orthographicSize = Tracker.ST.settingsController.trueZoomValue;
            if (i != 9)
            {
                pixelCameras[i].enabled = true;
            }
        }

        Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(0).gameObject.SetActive(false);
        Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(1).gameObject.SetActive(false);
        Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(2).gameObject.SetActive(false);
        Tracker.ST.uiController.fogMaskRenderer.transform.GetChild(3).gameObject.SetActive(false);
    }

    public void SetCombatCameraSettings(bool onOff)
    {
    }

    /// <summary>
    /// Reads the cached aspectRatio and scaleheight fields instead of measuring the screen, so
    /// Awake or ResetCameraAfterWindowed must refresh them first. A non-zero forceAspect is used
    /// directly as the reference resolution; zero means the screen size is used.
    /// </summary>
    public void RepopulateCameraSizes(Vector2 forceAspect)
    {
        Debug.Log("Aspect Ratio: " + aspectRatio + " !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
        Debug.Log("Aspect Ratio Rounded: " + (Mathf.Round(aspectRatio * 100.0f) / 100.0f) + " !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
        orthoWidth = thisCamera.orthographicSize / Screen.height * Screen.width;
        print("Othrowidth " + orthoWidth);
        // Same formula as in Awake, recomputed from the current screen.
        newOrthoSize = 7.55f / Screen.width * Screen.height;
        // On screens wider than 16:9, the fog mask is set to 1.1 times the scale it had on the
        // first call.
        if (!fogMaskBaseScaleSet)
        {
            fogMaskBaseScale = Tracker.ST.uiController.fogMaskRenderer.transform.localScale;
            fogMaskBaseScaleSet = true;
        }
        if (scaleheight > 1)
        {
            newOrthoSize *= 1.1f;
            Tracker.ST.uiController.fogMaskRenderer.transform.localScale = fogMaskBaseScale * 1.1f;
        }
        newOrthoSize = Mathf.Round(newOrthoSize * 100.0f) / 100.0f;
        print("New Ortho Size: " + newOrthoSize);
        float newRound = Mathf.Round(aspectRatio * 100.0f) / 100.0f;
        float newRound2 = Mathf.Round(aspectRatio * 10000.0f) / 10000.0f;
        print("aspect rounded: " + newRound);
        print("aspect rounded2: " + newRound2);
        // Both wide branches round to a whole number. For example, 2560x1080 has an aspect of
        // about 2.37, and its 3.5 rounds to 4.
        if (aspectRatio > 3.5f)
        {
            newOrthoSize = Mathf.RoundToInt(newOrthoSize);
            print("Screen too wide. Resizing Ortho to: " + newOrthoSize);
        }
        else if (aspectRatio > 2.1f)
        {
            newOrthoSize = Mathf.RoundToInt(newOrthoSize);
            print("Screen too wide. Resizing Ortho to: " + newOrthoSize);
        }
        else if (aspectRatio == 1.6f)
        {
            newOrthoSize = 5f;
        }
        // Checked after the branches above, so it overrides them. A 4:3 screen, with a rounded
        // aspect of 1.33, gets size 6.
        if (newRound < 1.35f)
        {
            newOrthoSize = 6f;
        }

        // Every layer camera shares the main camera's size, so all of them cover the same vertical
        // extent.
        thisCamera.orthographicSize = newOrthoSize;
        lightCam.orthographicSize = newOrthoSize;
        secondaryLightCam.orthographicSize = newOrthoSize;
        shadowCasterCam.orthographicSize = newOrthoSize;
        subGlowCam.orthographicSize = newOrthoSize;
        entityCam.orthographicSize = newOrthoSize;
        glowCam.orthographicSize = newOrthoSize;
        topGlowCam.orthographicSize = newOrthoSize;
        fogCam.orthographicSize = newOrthoSize;
        topsCam.orthographicSize = newOrthoSize;
        shadowsCam.orthographicSize = newOrthoSize;
        noShadowsCam.orthographicSize = newOrthoSize;
        secondFloorShadowCam.orthographicSize = newOrthoSize;

        //override with forced aspect!        
        cameraResX = (int)forceAspect[0];
        cameraResY = (int)forceAspect[1];

        // With no forced value, the screen size is used. Heights of 1080 or less are raised to
        // 1152, or to 1600 when the rounded aspect is under 1.35.
        if (cameraResX == 0)
        {
            cameraResX = Screen.width;
            cameraResY = Screen.height;

            if (cameraResY <= 1080)
            {
                print("A");
                cameraResY = 1152;
                if (newRound < 1.35f)
                {
                    cameraResY = 1600;
                }
                yMod = 1f;
            }

        }

        // Narrow 16:10 screens, with width at most 1280 and aspect exactly 1.6, get height 1280.
        if (cameraResX <= 1280 && aspectRatio == 1.6f)
        {
            print("A");
            cameraResY = 1280;
            yMod = 1f;
        }
        // Tall wide screens are brought down to height 1152, with the width scaled by the same
        // ratio. For example, 3040x1440 (aspect 2.11) gives a ratio of 0.8, width 2432 and
        // yVariance 0.8.
        if (cameraResY > 1152 && aspectRatio > 2f && newRound < 2.3f && (newRound2 < 2.16f || newRound2 < 2.166f))
        {
            int oldY = cameraResY;
            cameraResY = 1152;
            print("y variance: " + (float)cameraResY / (float)oldY);
            yVariance = (float)cameraResY / (float)oldY;
            cameraResX = Mathf.RoundToInt(cameraResX * ((float)cameraResY / (float)oldY));
        }
        else if (newRound == 2.16f)
        {
            int oldY = cameraResY;
            cameraResY = 1024;
            print("y variance: " + (float)cameraResY / (float)oldY);
            yVariance = (float)cameraResY / (float)oldY;
            cameraResX = Mathf.RoundToInt(cameraResX * ((float)cameraResY / (float)oldY));
        }

        Debug.Log("CameraResX: " + cameraResX);
        Debug.Log("CameraResY: " + cameraResY);

        // Odd widths drop by one, so 2333 would become 2332.
        if (cameraResX % 2 == 1)
        {
            cameraResX--;
        }
        Debug.Log("New CameraResY: " + cameraResY);
        int newCameraResX = cameraResX;
        int newCameraResY = cameraResY;

        bool iub = false;
        if (aspectRatio < 2.1f || newRound == 2.16f)
        {
            iub = true;
        }

        bool iew = true;
        // The render textures use the screen size scaled by yVariance, with the height also scaled
        // by yMod, instead of the reference resolution. For example, 3040x1440 with yVariance 0.8
        // gives 2432x1152.
        newCameraResX = Mathf.RoundToInt(Screen.width * yVariance);
        newCameraResY = Mathf.RoundToInt(Screen.height * yMod * yVariance);
        for (int i = 0; i < pixelCameras.Count; i++)
        {
            pixelCameras[i].refResolutionX = cameraResX;
            pixelCameras[i].cropFrameX = iub;
            pixelCameras[i].cropFrameY = iew;
            // When the height is 1152, it becomes 1151 at index 0, before that camera reads it.
            // Every camera, and cameraResY itself, therefore ends at 1151, the value the zoom
            // methods later multiply.
            if (cameraResY == 1152 && i == 0)
            {
                cameraResY = 1151;
            }
            pixelCameras[i].refResolutionY = cameraResY;
            // Flipping enabled twice runs the component's disable and enable callbacks on an
            // active object. This reinitialises it with the new settings while leaving it in its
            // original state.
            pixelCameras[i].enabled = !pixelCameras[i].enabled;
            pixelCameras[i].enabled = !pixelCameras[i].enabled;

        }

        for (int i = 0; i < pixelCameras.Count; i++)
        {
            pixelCameras[i].assetsPPU = Mathf.Clamp(Mathf.RoundToInt(Mathf.Floor(Screen.width / 19)), 0, 9999);
            if (pixelCameras[i].assetsPPU % 2 == 1)
            {
                pixelCameras[i].assetsPPU--;
            }
            pixelCameras[i].cropFrameX = false;
            pixelCameras[i].cropFrameY = false;
        }



        // The textures are rebuilt last, once every pixel-perfect setting has been applied.
        SetRenderTextures(newCameraResX, newCameraResY);

    }

    /// <summary>
    /// Release frees the texture's GPU data. The null check covers fields that do not hold a
    /// texture yet.
    /// </summary>
    private void ReleaseRenderTexture(RenderTexture texture)
    {
        if (texture != null)
        {
            texture.Release();
        }
    }

    /// <summary>
    /// This makes a fresh point-filtered texture for each layer camera and binds them to the light
    /// material. It runs again on every resize, and the old textures are released first.
    /// </summary>
    public void SetRenderTextures(int renderWidth, int renderHeight)
    {
        ReleaseRenderTexture(renderA);
        ReleaseRenderTexture(renderB);
        ReleaseRenderTexture(renderC);
        ReleaseRenderTexture(renderD);
        ReleaseRenderTexture(renderE);
        ReleaseRenderTexture(renderF);
        ReleaseRenderTexture(renderG);
        ReleaseRenderTexture(renderH);
        ReleaseRenderTexture(renderI);
        ReleaseRenderTexture(renderJ);
        ReleaseRenderTexture(renderK);
        ReleaseRenderTexture(renderL);

        // Only the light texture is divided by lightDivider. At 1920x1152 on Android it becomes
        // 960x576.
        renderA = new RenderTexture(Mathf.RoundToInt(((float)renderWidth / lightDivider)), Mathf.RoundToInt(((float)renderHeight / lightDivider)), 16, RenderTextureFormat.ARGB32);
        renderA.antiAliasing = 1;
        renderA.name = "LightRenderTexture";
        renderA.filterMode = FilterMode.Point;
        renderA.Create();
        lightCam.targetTexture = renderA;

        renderB = new RenderTexture(renderWidth, renderHeight, 16, RenderTextureFormat.ARGB32);
        renderB.antiAliasing = 1;
        renderB.name = "SubGlowTexture";
        renderB.filterMode = FilterMode.Point;
        renderB.Create();
        subGlowCam.targetTexture = renderB;

        renderC = new RenderTexture(renderWidth, renderHeight, 16, RenderTextureFormat.ARGB32);
        renderC.antiAliasing = 1;
        renderC.name = "EntityTexture";
        renderC.filterMode = FilterMode.Point;
        renderC.Create();
        entityCam.targetTexture = renderC;

        renderD = new RenderTexture(renderWidth, renderHeight, 16, RenderTextureFormat.ARGB32);
        renderD.antiAliasing = 1;
        renderD.name = "GlowTexture";
        renderD.filterMode = FilterMode.Point;
        renderD.Create();
        glowCam.targetTexture = renderD;

        renderE = new RenderTexture(renderWidth, renderHeight, 16, RenderTextureFormat.ARGB32);
        renderE.antiAliasing = 1;
        renderE.name = "TopGlowTexture";
        renderE.filterMode = FilterMode.Point;
        renderE.Create();
        topGlowCam.targetTexture = renderE;

        renderF = new RenderTexture(renderWidth, renderHeight, 16, RenderTextureFormat.ARGB32);
        renderF.antiAliasing = 1;
        renderF.name = "FogGlowTexture";
        renderF.filterMode = FilterMode.Point;
        renderF.Create();
        fogCam.targetTexture = renderF;

        renderG = new RenderTexture(renderWidth, renderHeight, 16, RenderTextureFormat.ARGB32);
        renderG.antiAliasing = 1;
        renderG.name = "ShadowCasterTexture";
        renderG.filterMode = FilterMode.Point;
        renderG.Create();
        shadowCasterCam.targetTexture = renderG;

        renderH = new RenderTexture(renderWidth, renderHeight, 16, RenderTextureFormat.ARGB32);
        renderH.antiAliasing = 1;
        renderH.name = "TopsTexture";
        renderH.filterMode = FilterMode.Point;
        renderH.Create();
        topsCam.targetTexture = renderH;

        // The shadows texture is one pixel taller and has a 32-bit depth buffer, where the others
        // use 16 bits.
        renderI = new RenderTexture(renderWidth, renderHeight + 1, 32, RenderTextureFormat.ARGB32);
        renderI.antiAliasing = 1;
        renderI.name = "ShadowsTexture";
        renderI.filterMode = FilterMode.Point;
        renderI.Create();
        shadowsCam.targetTexture = renderI;

        renderJ = new RenderTexture(renderWidth, renderHeight, 16, RenderTextureFormat.ARGB32);
        renderJ.antiAliasing = 1;
        renderJ.name = "NoShadowsTexture";
        renderJ.filterMode = FilterMode.Point;
        renderJ.Create();
        noShadowsCam.targetTexture = renderJ;

        // The secondary light and second-floor shadow textures are half size using integer
        // division, so a height of 1151 gives 575.
        renderK = new RenderTexture(renderWidth/2, renderHeight/2, 16, RenderTextureFormat.ARGB32);
        renderK.antiAliasing = 1;
        renderK.name = "SecondaryLightRenderTexture";
        renderK.filterMode = FilterMode.Point;
        renderK.Create();
        secondaryLightCam.targetTexture = renderK;

        renderL = new RenderTexture(renderWidth / 2, renderHeight / 2, 16, RenderTextureFormat.ARGB32);
        renderL.antiAliasing = 1;
        renderL.name = "SecondFloorShadowsTexture";
        renderL.filterMode = FilterMode.Point;
        renderL.Create();
        secondFloorShadowCam.targetTexture = renderL;

        // These bindings replace the material's references to the textures released at the top of
        // this method.
        lightRenderMaterial.SetTexture("_LightsTex", renderA);
        lightRenderMaterial.SetTexture("_ShadowCasterTex", renderG);
        lightRenderMaterial.SetTexture("_SubGlowTex", renderB);
        lightRenderMaterial.SetTexture("_EntityTex", renderC);
        lightRenderMaterial.SetTexture("_GlowTex", renderD);
        lightRenderMaterial.SetTexture("_TopGlowTex", renderE);
        lightRenderMaterial.SetTexture("_FogTex", renderF);
        lightRenderMaterial.SetTexture("_TopsTex", renderH);
        lightRenderMaterial.SetTexture("_ShadowsTex", renderI);
        lightRenderMaterial.SetTexture("_NoShadowsTex", renderJ);
        lightRenderMaterial.SetTexture("_SecondaryLightsTex", renderK);
        lightRenderMaterial.SetTexture("_SecondFloorShadowsTex", renderL);
        // _DarkenEntities is set back to 0 on every rebuild.
        lightRenderMaterial.SetFloat("_DarkenEntities", 0f);
    }

    /// <summary>
    /// Recomputes the floors from thisCamera's current size, so it belongs after
    /// RepopulateCameraSizes. Unlike Awake, it scales the fog mask parent by a further 1.05. It
    /// also replaces originalFloorSize, the base the zoom methods scale.
    /// </summary>
    public void SetCameraFloorSizes()
    {
        print("Window Aspect = " + windowaspect + " Target Aspect = " + targetaspect + " Scale Heigh = " + scaleheight);
        float vFOV = thisCamera.nearClipPlane + 10;
   
        // Example: with orthographic size 4.5, scaleFix is 1, so the floor width is the raw width
        // times testNum1 times 1.1.
        float scaleHeight = Mathf.Tan(thisCamera.fieldOfView * Mathf.Deg2Rad * .5f) * vFOV * 2f * thisCamera.aspect / 10;
        float scaleWidth = scaleHeight * Screen.height / Screen.width;
        float scaleFix = thisCamera.orthographicSize / 4.5f;
        print("scaleFix: " + scaleFix);
        Tracker.ST.cameraController.lightFloor.transform.localScale = new Vector3(scaleHeight * Tracker.ST.cameraController.testNum1 * scaleFix, 1, scaleWidth * Tracker.ST.cameraController.testNum2 * scaleFix) * 1.1f;
        Tracker.ST.cameraController.secondaryLightFloor.transform.localScale = Tracker.ST.cameraController.lightFloor.transform.localScale;
        Tracker.ST.shadowFader.transform.localScale = new Vector3(Tracker.ST.cameraController.lightFloor.transform.localScale.x, Tracker.ST.cameraController.lightFloor.transform.localScale.x, 1);
        Tracker.ST.uiController.fogMaskRenderer.transform.parent.localScale = new Vector3(Tracker.ST.cameraController.lightFloor.transform.localScale.x, Tracker.ST.cameraController.lightFloor.transform.localScale.x, 1)*1.05f;
        originalFloorSize = lightFloor.transform.localScale;
    }

    /// <summary>
    /// Repeats Awake's sizing without the singleton check or the event masks, then refreshes the UI
    /// scaling values.
    /// </summary>
    public void ResetCameraAfterWindowed()
    {
        //Resetting Windows
        aspectRatio = thisCamera.aspect;
        
        if (aspectRatio > 2)
        {
            print("zoomFurther");
        }
        
        print(Screen.currentResolution);
        // The tracked player positions restart from where the player stands now.
        previousPlayerX = Tracker.ST.player.transform.position.x;
        previousPlayerY = Tracker.ST.player.transform.position.y;
        furthestPlayerX = previousPlayerX;
        furthestPlayerY = previousPlayerY;
        targetaspect = 16.0f / 9.0f;
        print("Screen Width: " + Screen.width);
        print("Screen Height: " + Screen.height);
        windowaspect = (float)Screen.width / (float)Screen.height;
        scaleheight = windowaspect / targetaspect;
        newOrthoSize = 7.55f / Screen.width * Screen.height;

        
        if (scaleheight > 1)
        {
            newOrthoSize *= 1.1f;
        }
        newOrthoSize = Mathf.Round(newOrthoSize * 100.0f) / 100.0f;
        thisCamera.orthographicSize = newOrthoSize;
        originalOrthoSize = newOrthoSize;

        print("Window Aspect = " + windowaspect + " Target Aspect = " + targetaspect + " Scale Heigh = " + scaleheight);
        float vFOV = thisCamera.nearClipPlane + 10;
        float scaleHeight = Mathf.Tan(thisCamera.fieldOfView * Mathf.Deg2Rad * .5f) * vFOV * 2f * thisCamera.aspect / 10;
        float scaleWidth = scaleHeight * Screen.height / Screen.width;
        float scaleFix = thisCamera.orthographicSize / 4.5f;
        print("scaleFix: " + scaleFix);
        Tracker.ST.cameraController.lightFloor.transform.localScale = new Vector3(scaleHeight * Tracker.ST.cameraController.testNum1 * scaleFix, 1, scaleWidth * Tracker.ST.cameraController.testNum2 * scaleFix) * 1.1f;
        Tracker.ST.cameraController.secondaryLightFloor.transform.localScale = Tracker.ST.cameraController.lightFloor.transform.localScale;
        Tracker.ST.shadowFader.transform.localScale = new Vector3(Tracker.ST.cameraController.lightFloor.transform.localScale.x, Tracker.ST.cameraController.lightFloor.transform.localScale.x, 1);
        Tracker.ST.uiController.fogMaskRenderer.transform.parent.localScale = new Vector3(Tracker.ST.cameraController.lightFloor.transform.localScale.x, Tracker.ST.cameraController.lightFloor.transform.localScale.x, 1);
        originalFloorSize = lightFloor.transform.localScale;

        RepopulateCameraSizes(Vector2.zero);
        // Runs after RepopulateCameraSizes, so the floor scales set a few steps above are replaced
        // by ones based on the final orthographic size.
        Tracker.ST.cameraController.SetCameraFloorSizes();
        unalteredOrthoForZoom = cameras[0].orthographicSize;
        StartCoroutine(GetCameraSize());
        //Resetting UI
        Tracker.ST.uiController.scaleFix = Tracker.ST.uiController.canvasRect.rect.height / 450f;
        Tracker.ST.uiController.scaleFixer = new Vector3(-Tracker.ST.uiController.scaleFix, Tracker.ST.uiController.scaleFix, Tracker.ST.uiController.scaleFix);
        // scaleFix2 ends as the reciprocal of the x scale of the UI object's first grandchild.
        Tracker.ST.uiController.scaleFix2 = Tracker.ST.uiController.gameObject.transform.GetChild(0).transform.GetChild(0).transform.localScale.x;
        Tracker.ST.uiController.scaleFix2 = 1 / Tracker.ST.uiController.scaleFix2;
        Tracker.ST.uiController.canvasScale = Tracker.ST.uiController.canvasRect.localScale.x;
        Tracker.ST.uiController.widthFixer = (Tracker.ST.uiController.canvasRect.rect.height - 450) * .0725f;
        // The menu's current position becomes its start position.
        Tracker.ST.uiController.menuPosition = Tracker.ST.uiController.newSkillsTabHolder.transform.position;
        Tracker.ST.uiController.menuStartPosition = Tracker.ST.uiController.menuPosition;

    }

    /// <summary>
    /// Sizes the light floor from how far the screen's top-right corner, projected at the floor's
    /// depth, lies beyond the floor's unit extents.
    /// </summary>
    public void ResetLightFloor()
    {
        lightFloor.transform.localScale = Vector3.one;
        // The corner is projected by the main camera at a distance of the camera's z minus the
        // floor's z.
        Vector3 devicePositionFromCameraZ = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, Camera.main.transform.position.z - lightFloor.transform.position.z));
        Vector2 overBounds = new Vector2(lightFloor.transform.position.x + lightFloor.transform.localScale.x / 2 - devicePositionFromCameraZ.x, lightFloor.transform.position.y + lightFloor.transform.localScale.y / 2 - devicePositionFromCameraZ.y);
        // Example: with the floor at the origin and the corner at (8, 4.5), the offsets are
        // (0.5-8, 0.5-4.5) = (-7.5, -4). Negated, they become (7.5, 4), giving a scale of (1.125,
        // 1, 0.6), with the y extent placed on the z axis.
        overBounds[0] *= -1;
        overBounds[1] *= -1;
        lightFloor.transform.localScale = new Vector3(overBounds[0], 1f, overBounds[1]) * .15f;
    }

}
