/*
 * Drives a shadow sprite parented to a unit by setting its alpha, skew and vertical scale for
 * daytime, night or underground each time it is about to render. Start fixes its draw order and
 * the alpha factors for water, night-effect layers and mirroring. OnBecameVisible and
 * OnBecameInvisible gate the per-render work through makeShadow. In dark modes, the shadow shows
 * only while the torch or alternate light is on. It is then skewed by its horizontal offset from
 * playerLight and stretched by its height relative to the player. Daytime uses fixed values from
 * shadowController. AddShadowFade eases shadowFadeMultiplier, which scales every alpha.
 */
using UnityEngine;

public class TreeShadow : MonoBehaviour
{
    public PlayerController playerController;
    public ShadowController shadowController;
    public SceneController sceneController;
    public ToggleLight toggleLight;
    public GameObject fakeRimLight;
    public GameObject unitGameObject;
    public GameObject playerLight;
    public SpriteRenderer mySpriteRenderer;
    public float myHorizontalSkew;
    public float verticalReScale;
    Vector3 pos;
    Vector3 reScale;
    Vector3 startPosition;
    Color shadowAlpha;
    bool makeShadow;
    public bool makeRimLightShadow = true;
    public float shadowFadeMultiplier = 1f;
    public float myLayerOrder;
    public CombatPropController cPController;
    public float inWater = 1f;
    public float shadowFadeAmount;
    public float xFlipper = 1f;
    public float intensityFader = 1f;
    public bool shadowFadingActive = false;
    public bool noShadow = false;

    void Start()
    {
        makeShadow = false;
        playerLight = Tracker.ST.shadowController.playerLight;
        playerController = Tracker.ST.playerController;
        sceneController = SceneController.sceneController;
        toggleLight = Tracker.ST.toggleLight;
        shadowController = Tracker.ST.shadowController;
        shadowAlpha = mySpriteRenderer.color;
        // Starts at a quarter opacity until the first render sets a mode-specific alpha.
        shadowAlpha.a = 0.25f;
        mySpriteRenderer.color = shadowAlpha;
        // The shadow must have a parent, which is treated as the unit casting it.
        unitGameObject = transform.parent.gameObject;
        startPosition = unitGameObject.transform.position;
        myHorizontalSkew = 0.5f;
        verticalReScale = 1f;
        // The order and layer set here are replaced a few lines below, so the lasting effect is
        // resetting sceneController.layerIterator to 10.
        mySpriteRenderer.sortingOrder = sceneController.layerIterator;
        mySpriteRenderer.sortingLayerName = "Tops";
        sceneController.layerIterator = 10;

        if (cPController == null)
        {
            // Lower objects draw in front. For example, y = 2.35 gives -235 and y = -1 gives 100.
            myLayerOrder = Mathf.RoundToInt(-transform.position.y * 100);
        }
        else
        {
            // Places the shadow one step above its prop's order.
            myLayerOrder = cPController.myLayerOrder + 1;
        }

        mySpriteRenderer.sortingOrder = (int)myLayerOrder;
        mySpriteRenderer.sortingLayerName = "Characters";
        if (cPController != null)
        {
            if (cPController.overlapTops)
            {
                mySpriteRenderer.sortingLayerName = "Tops";
            }
            cPController.SetLayerRanges();
            if (cPController.inWater)
            {
                // Water scales every alpha to a tenth.
                inWater = 0.1f;
            }
            // Needs at least one renderer on the prop. On night-effect layers, the alpha factor
            // becomes 0.5 cubed, which is 0.125.
            if (cPController.mySpriteRenderers[0].gameObject.layer == LayerMask.NameToLayer("NightEffect") || cPController.mySpriteRenderers[0].gameObject.layer == LayerMask.NameToLayer("TopNightEffect"))
            {
                intensityFader = 0.5f;
            }
        }
        if (transform.parent.transform.parent != null)
        {
            // The grandparent's x scale multiplies the skew, so a mirrored hierarchy skews the
            // other way.
            xFlipper = transform.parent.transform.parent.localScale.x;
        }

        Vector3 pos = transform.position;
        // A one-time upward nudge proportional to the camera aspect ratio.
        pos.y += 0.01f * Tracker.ST.cameraController.aspectRatio;
        transform.position = pos;
    }

    void OnWillRenderObject()
    {
        if (makeShadow == true)
        {
            if (Tracker.ST.dayNightController.underGround == false)
            {
                if (Tracker.ST.dayNightController.nightTime)
                {
                    if (toggleLight.torchStatus || toggleLight.alternateLightStatus)
                    {
                        if (makeRimLightShadow && fakeRimLight.activeSelf == false)
                        {
                            fakeRimLight.SetActive(true);
                        }
                        if (unitGameObject.transform.localScale.x == -1)
                        {
                            // flipX is only set back to false by the daytime branch.
                            mySpriteRenderer.flipX = true;
                        }
                        // For example, a night alpha of 0.6, fade 1, in water 0.1 and fader 0.5
                        // gives 0.6 × 0.1 × 0.125 = 0.0075.
                        shadowAlpha.a = shadowController.shadowNightAlpha * shadowFadeMultiplier * inWater * (intensityFader * intensityFader * intensityFader);
                        mySpriteRenderer.color = shadowAlpha;
                        // For example, with the shadow at x 3 and the light at x 0, the skew is 3.
                        // At x 10 it clamps to 6.
                        myHorizontalSkew = Mathf.Clamp(transform.position.x - playerLight.transform.position.x, -6, 6) * xFlipper;
                        // Measured from 0.5 below the player. A shadow at y 1 with the player at y
                        // 0 gives 1.5. Below that point the value turns negative and flips the
                        // scale vertically.
                        verticalReScale = Mathf.Clamp(transform.position.y - (playerController.transform.position.y - 0.5f), -6, 6);
                        mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.shadows_HorizontalSkew, myHorizontalSkew);
                        reScale = new Vector3(unitGameObject.transform.localScale.x,
                                              unitGameObject.transform.localScale.y * verticalReScale,
                                              unitGameObject.transform.localScale.z);
                        transform.localScale = reScale;
                    }
                    else if (!toggleLight.torchStatus && !toggleLight.alternateLightStatus)
                    {
                        if (fakeRimLight.activeSelf)
                        {
                            fakeRimLight.SetActive(false);
                        }
                        shadowAlpha.a = 0;
                        mySpriteRenderer.color = shadowAlpha;
                    }
                }
                // Checked independently of nightTime, so if both flags were set, these daytime
                // values would be applied last and win.
                if (Tracker.ST.dayNightController.dayTime)
                {
                    fakeRimLight.SetActive(false);
                    mySpriteRenderer.flipX = false;
                    shadowAlpha.a = shadowController.shadowDayAlpha * shadowFadeMultiplier * inWater * (intensityFader * intensityFader * intensityFader);
                    mySpriteRenderer.color = shadowAlpha;
                    myHorizontalSkew = shadowController.treeMyHorizontalSkew * xFlipper;
                    verticalReScale = shadowController.treeVerticalReScale;
                    // The daytime skew is also multiplied by the parent's x scale, which the dark
                    // branches do not do.
                    mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.shadows_HorizontalSkew, transform.parent.localScale.x * myHorizontalSkew);
                    transform.localScale = shadowController.treeReScale;
                }
            }

            else if (Tracker.ST.dayNightController.underGround == true)
            {
                if (toggleLight.torchStatus || toggleLight.alternateLightStatus)
                {
                    if (makeRimLightShadow && fakeRimLight.activeSelf == false)
                    {
                        fakeRimLight.SetActive(true);
                    }
                    if (unitGameObject.transform.localScale.x == -1)
                    {
                        mySpriteRenderer.flipX = true;
                    }
                    // Underground ignores day and night and uses a fixed 0.5 base alpha.
                    shadowAlpha.a = 0.5f * shadowFadeMultiplier * inWater * (intensityFader * intensityFader * intensityFader);
                    mySpriteRenderer.color = shadowAlpha;
                    myHorizontalSkew = Mathf.Clamp(transform.position.x - playerLight.transform.position.x, -6, 6) * xFlipper;
                    verticalReScale = Mathf.Clamp(transform.position.y - (playerController.transform.position.y - 0.5f), -6, 6);
                    mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.shadows_HorizontalSkew, myHorizontalSkew);
                    reScale = new Vector3(unitGameObject.transform.localScale.x,
                                          unitGameObject.transform.localScale.y * verticalReScale,
                                          unitGameObject.transform.localScale.z);
                    transform.localScale = reScale;
                }
                else if (!toggleLight.torchStatus && !toggleLight.alternateLightStatus)
                {
                    if (fakeRimLight.activeSelf)
                    {
                        fakeRimLight.SetActive(false);
                    }
                    shadowAlpha.a = 0;
                    mySpriteRenderer.color = shadowAlpha;
                }
            }
        }
        // Applied after every mode, so it always wins, even when the shadow is not visible.
        if (noShadow == true)
        {
            shadowAlpha.a = 0f;
            mySpriteRenderer.color = shadowAlpha;
        }
    }
    void OnBecameVisible()
    {
        // Set while any camera sees the renderer, which limits the per-render work to visible
        // shadows.
        makeShadow = true;
    }
    void OnBecameInvisible()
    {
        makeShadow = false;
    }
    public System.Collections.IEnumerator AddShadowFade()
    {
        shadowFadingActive = true;
        // Ends only on exact equality. MoveTowards lands exactly on the target, so the loop
        // finishes.
        while (shadowFadeMultiplier != shadowFadeAmount)
        {
            // At 2 per second, a change of 1 takes about half a second.
            shadowFadeMultiplier = Mathf.MoveTowards(shadowFadeMultiplier, shadowFadeAmount, 2 * Time.deltaTime);
            yield return new WaitForSeconds(0.01f * Time.deltaTime);
        }
        shadowFadingActive = false;
        // Needs a grandparent on the parent, or this line fails after the fade finishes.
        print((gameObject.transform.parent.transform.parent.gameObject.name + "HAS WATER ADDED"));
    }

}
