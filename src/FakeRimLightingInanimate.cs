/*
 * Draws a tinted copy of a parent sprite as a fake rim light or shadow that shifts and fades as
 * the player light moves around it. Awake gives the renderer its own material and fetches the
 * player light, OnEnable snaps offset and colour at once, and Start copies sprite, facing and
 * sorting from the parent and sets the mask's range. Update eases a mover object toward a target
 * offset and blends the colour, but only while the renderer is visible and the map camera is off.
 * Alpha combines sun colour, light distance, shadow night alpha and the tree shadow's intensity
 * fader.
 */
using UnityEngine;

public class FakeRimLightingInanimate : MonoBehaviour
{
    public SpriteRenderer mySpriteRenderer;
    public SpriteRenderer myParentsSpriteRenderer;
    public SpriteMask rimMaskRenderer;
    public Sprite masterSprite;
    public GameObject myParentEntity;
    public GameObject myParentEntityShadow;
    public GameObject myMoverEntity;
    public GameObject sceneManager;
    public SceneController sceneController;
    public ShadowController shadowController;
    string strToCut;
    string[] strCut;
    public GameObject playerLight;
    public bool makeShadow;
    public bool parentSpriteInsteadOfMask;
    public bool enabledOnceAlready = false;
    Vector3 shadowPosition;
    Color shadowAlpha;
    public TreeShadow treeShadow;

    void Awake()
    {
        // Copying the configured material gives each instance its own, so the texture set below
        // does not change the shared asset.
        mySpriteRenderer.material = new Material(Tracker.ST.gameVariables.fakeRimLightingMaterial);
        sceneController = SceneController.sceneController;
        sceneManager = sceneController.sceneManager;
        shadowController = Tracker.ST.shadowController;
        mySpriteRenderer.material.SetTexture("_SecondaryLightsTex", Tracker.ST.cameraController.renderK);
        FindLights();
    }
    void OnEnable()
    {
        // OnEnable follows Awake, so the player light is normally set by then; this places the
        // shadow at once rather than easing in.
        InitializeShadowColor();
    }

    // Start is called before the first frame update
    void Start()
    {
        amIFlipped = myParentEntity.transform.localScale.x;
        // With a cPController, facing is read from the parent's parent instead of the parent.
        if (treeShadow.cPController != null)
        {
            amIFlipped = myParentEntity.transform.parent.transform.localScale.x;
        }
        shadowAlpha = new Color(Tracker.ST.dayNightController.sun.color.r / 1.5f, Tracker.ST.dayNightController.sun.color.g / 1.5f, Tracker.ST.dayNightController.sun.color.b / 1.5f);
        transform.localPosition = new Vector3(0, 0, 0);
        if (myParentEntity.transform.localScale.x == -1) { transform.localScale = new Vector3(-1, 1, 1); }
        else { transform.localScale = new Vector3(1, 1, 1); }
        if (parentSpriteInsteadOfMask == false) { masterSprite = myParentsSpriteRenderer.sprite; }
        else { masterSprite = rimMaskRenderer.sprite; }
        mySpriteRenderer.sprite = masterSprite;
        FindLights();
        enabledOnceAlready = true;
        // SetActive does not leave this method, so the setup below still runs for an object that
        // starts hidden.
        if (treeShadow.makeRimLightShadow == false)
        {
            gameObject.SetActive(false);
        }
        if (treeShadow.cPController != null)
        {
            Vector3 cPControllerShadow = treeShadow.cPController.gameObject.transform.position;
            // The tile check samples a point 0.45 units below the cPController.
            cPControllerShadow[1] = cPControllerShadow[1] - .45f;
            treeShadow.cPController.CheckTileType(cPControllerShadow);
            treeShadow.cPController.SetLayerRanges();
        }
        mySpriteRenderer.sortingOrder = myParentsSpriteRenderer.sortingOrder;
        mySpriteRenderer.sortingLayerName = myParentsSpriteRenderer.sortingLayerName;
        rimMaskRenderer.isCustomRangeActive = true;
        rimMaskRenderer.frontSortingLayerID = mySpriteRenderer.sortingLayerID;
        // The mask's range spans sorting orders from one below to three above this renderer's.
        rimMaskRenderer.frontSortingOrder = mySpriteRenderer.sortingOrder + 3;
        rimMaskRenderer.backSortingLayerID = mySpriteRenderer.sortingLayerID;
        rimMaskRenderer.backSortingOrder = mySpriteRenderer.sortingOrder - 1;

    }

    // Update is called once per frame
    void Update()
    {
        // The sprite is hidden while the map camera's object is active.
        mySpriteRenderer.enabled = !Tracker.ST.uiController.mapCamera.gameObject.activeSelf;
        if (makeShadow == true)
        {
            // Far away the x offset falls off as -0.5/dx, near it grows as -0.1*dx: dx = 5 gives
            // -0.1, dx = 2 gives -0.2, and both are clamped to ±0.25 below.
            if (Mathf.Abs(playerLight.transform.position.x - myMoverEntity.transform.position.x) > 2.25f)
            {
                angleDifference[0] = .05f / ((playerLight.transform.position.x - myMoverEntity.transform.position.x) * -.1f);
            }
            else
            {
                angleDifference[0] = (playerLight.transform.position.x - myMoverEntity.transform.position.x) * -.1f;
            }


            // The y offset is -0.25/dy; a light 5 below gives 0.05, which this clamp to [-0.1, 0]
            // cuts to 0.
            angleDifference[1] = .025f / ((playerLight.transform.position.y - myMoverEntity.transform.position.y) * -.1f);
            shadowPosition = new Vector3(Mathf.Clamp(angleDifference[0], -.25f, .25f), Mathf.Clamp(angleDifference[1], -.1f, 0f), -1);
            shadowAlpha = new Color(Tracker.ST.dayNightController.sun.color.r / 1.5f, Tracker.ST.dayNightController.sun.color.g / 1.5f, Tracker.ST.dayNightController.sun.color.b / 1.5f);
            if (playerLight.transform.position.y < myMoverEntity.transform.position.y + 1)
            {
                if (Mathf.Abs(playerLight.transform.position.x - myMoverEntity.transform.position.x) < 2)
                {
                    // Equals 1 + 2*(lightY - moverY - 5); a light 0.5 above the mover gives -8,
                    // clamped to 0.
                    shadowAlpha.a = Mathf.Clamp(1 - ((playerLight.transform.position.y - (myMoverEntity.transform.position.y + 5)) * -2), 0, .75f);
                }
                else
                {

                    // Alpha grows 0.165 per unit of horizontal distance: 3 units gives 0.495, and
                    // 0.75 is reached near 4.55.
                    shadowAlpha.a = Mathf.Clamp(Mathf.Abs(playerLight.transform.position.x - myMoverEntity.transform.position.x) * .165f, 0, .75f);
                }
            }
            else
            {

                shadowAlpha.a = .75f;
            }
            if (myParentEntity.transform.localScale.x == -1)
            {
                shadowPosition[0] = shadowPosition[0] * -1;

            }
            // amIFlipped from Start also sets the sign of the x offset.
            shadowPosition[0] = shadowPosition[0] * amIFlipped;
            // The mover slides at 0.75 units per second rather than jumping.
            myMoverEntity.transform.localPosition = Vector3.MoveTowards(myMoverEntity.transform.localPosition, shadowPosition, Time.deltaTime * .75f);
            shadowAlpha.a = shadowAlpha.a * shadowController.shadowNightAlpha * 2.5f;
            shadowAlpha.a = Mathf.Clamp(shadowAlpha.a, 0, .75f) * treeShadow.intensityFader;
            // PingPong keeps t between 0 and 0.05, so each frame moves the colour up to 5% toward
            // its target.
            mySpriteRenderer.color = Color.Lerp(mySpriteRenderer.color, shadowAlpha, Mathf.PingPong(Time.time, .05f));
        }
    }

    /// <summary>
    /// Unity calls these as the renderer enters or leaves any camera's view, which gates the work
    /// in Update.
    /// </summary>
    void OnBecameVisible()
    {
        makeShadow = true;
    }
    void OnBecameInvisible()
    {
        makeShadow = false;
    }
    void InitializeShadowColor()
    {
        if(playerLight == null) { return; }
        if (Mathf.Abs(playerLight.transform.position.x - myMoverEntity.transform.position.x) > 2.25f)
        {
            angleDifference[0] = .05f / ((playerLight.transform.position.x - myMoverEntity.transform.position.x) * -.1f);
        }
        else
        {
            angleDifference[0] = (playerLight.transform.position.x - myMoverEntity.transform.position.x) * -.1f;
        }


        angleDifference[1] = .025f / ((playerLight.transform.position.y - myMoverEntity.transform.position.y) * -.1f);
        // Unlike Update, y is clamped to [-0.1, 0.1] here and amIFlipped is not applied.
        shadowPosition = new Vector3(Mathf.Clamp(angleDifference[0], -.25f, .25f), Mathf.Clamp(angleDifference[1], -.1f, .1f), -1);
        shadowAlpha = new Color(Tracker.ST.dayNightController.sun.color.r / 1.5f, Tracker.ST.dayNightController.sun.color.g / 1.5f, Tracker.ST.dayNightController.sun.color.b / 1.5f);
        if (playerLight.transform.position.y < myMoverEntity.transform.position.y + 1)
        {
            if (Mathf.Abs(playerLight.transform.position.x - myMoverEntity.transform.position.x) < 2)
            {
                shadowAlpha.a = Mathf.Clamp(1 - ((playerLight.transform.position.y - (myMoverEntity.transform.position.y + 5)) * -2), 0, .75f);
            }
            else
            {

                shadowAlpha.a = Mathf.Clamp(Mathf.Abs(playerLight.transform.position.x - myMoverEntity.transform.position.x) * .165f, 0, .75f);
            }
        }
        else
        {

            shadowAlpha.a = .75f;
        }
        if (myParentEntity.transform.localScale.x == -1)
        {
            shadowPosition[0] = shadowPosition[0] * -1;

        }
        myMoverEntity.transform.localPosition = shadowPosition;
        shadowAlpha.a = shadowAlpha.a * shadowController.shadowNightAlpha * 2.5f;
        // The alpha is not clamped to 0.75 here before the fader.
        shadowAlpha.a = shadowAlpha.a * treeShadow.intensityFader;
        mySpriteRenderer.color = shadowAlpha;
    }

    public void FindLights()
    {
        playerLight = Tracker.ST.shadowController.playerLight;
    }
    public float intensityFader = 1;
    /// <summary>
    /// Holds the unclamped x and y offsets the shadow position is built from.
    /// </summary>
    Vector2 angleDifference = new Vector2(0, 0);
    /// <summary>
    /// Set in Start to the x scale of the parent, or of the parent's parent when a cPController
    /// exists.
    /// </summary>
    public float amIFlipped = 1;
}
