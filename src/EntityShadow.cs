/*
 * Draws an entity's shadow by copying its current animation frame onto a second sprite, then
 * fading, skewing, stretching and placing that sprite according to the light around it. Awake and
 * Start set up the lights, colour, sorting and scale. LateUpdate reads the frame index from the
 * entity's sprite name. Just before each render, OnWillRenderObject takes that index and chooses
 * the light case: above ground at night with the torch, at night without it, by day, or
 * underground. The visibility callbacks switch the work on and off outside combat. The final check
 * hides the shadow for entities flagged `noShadow` and for sleeping entities that may not cast
 * one.
 */
using UnityEngine;

public class EntityShadow : MonoBehaviour
{
    public SceneController sceneController;

    public WeaponController weaponController;
    public EntityShadow weaponShadowController;
    public EntityController entityController;

    public GameObject shadowBender;
    public GameObject thisShadow;
    public GameObject rootGameObject;

    /// <summary>
    /// Filled in Start from the tracker; none of the shadow math reads it.
    /// </summary>
    GameObject playerGameObject;

    public GameObject playerLight;

    /// <summary>
    /// Static, so every shadow shares it; none of this code assigns or reads it.
    /// </summary>
    static bool playerExists;

    public Vector3 shadowPosition = new Vector3(0, 0, 0);
    public float moveSpeed = 5f;

    public SpriteRenderer mySpriteRenderer;
    public SpriteRenderer myParentsSpriteRenderer;

    public GameObject fakeRimLight;
    public FakeRimLighting fakeRimLighting;

    public Color shadowAlpha;

    public Material _material;
    public Vector3 centerPoint;
    public float myHorizontalSkew;
    public float verticalReScale;

    float sunRotation;

    public Vector3 pos;
    public Vector3 reScale;

    public Vector3 magicVector = Vector3.zero;
    public Vector3 magicVector2 = Vector3.zero;

    float myXPivotOffset;
    float myYPivotOffset;

    float myParentsX;
    float myParentsY;

    public int animationNumber;
    public bool makeShadow;

    /// <summary>
    /// Set to +1 when this renderer's flipX is true and -1 otherwise. It is read before flipX is
    /// copied from the parent, so it holds the flip from the previous render.
    /// </summary>
    int flipped;

    public string spriteNum = "0";
    public string spriteModNum;

    public bool isAttacking;

    public Vector3 weaponLocation;

    string strToCut;
    string[] strCut;

    public float testNum;

    private const string LAYER_NAME = "Fences";

    /// <summary>
    /// Reference X pivot for the offset math: 16, or 32 when the entity's stats are marked
    /// `pixel64`.
    /// </summary>
    public float bigFactor = 16;

    /// <summary>
    /// Only changed for `pixel64` entities whose brute is exactly 1.25 or 1.5; in every other case
    /// it keeps its inspector or earlier value and still shifts the Y pivot offset.
    /// </summary>
    public float magicValue;
    public float magicValue2 = 1;
    public float pivotValue;

    public float multiValue;
    public float multiValue2 = 1;

    /// <summary>
    /// This field, `waterMod` and `stealthMod` all multiply into the shadow alpha, so a zero in any
    /// of them makes the shadow invisible.
    /// </summary>
    public float shadowFadeMultiplier =1;

    public float shadowFadeAmount;
    public bool shadowFadingActive;

    public bool noShadow;

    public float stealthMod = 1;

    public float waterMod = 1;

    /// <summary>
    /// `entityController` must be assigned before this runs, because its stats pick `bigFactor`.
    /// Resetting the factor to 16 first means a non-`pixel64` entity never keeps 32.
    /// </summary>
    public void Awake()
    {
        bigFactor = 16;
        if (entityController.entityStats != null && entityController.entityStats.pixel64)
        {
            bigFactor = 32;
        }

        sceneController = SceneController.sceneController;
        FindLights();
    }

    /// <summary>
    /// Falls back to the torch image when no light was set, so the skew math always has a light
    /// transform to measure against.
    /// </summary>
    private void OnEnable()
    {
        if (playerLight == null)
        {
            playerLight = Tracker.ST.torchImage.gameObject;
        }
    }

    /// <summary>
    /// Repeats the Awake setup and then fixes the look: black at 0.25 alpha on the "Fences" sorting
    /// layer at order 0. It mirrors the shadow on both axes only when the parent sprite's X scale
    /// is exactly -1. In combat it turns shadow drawing on right away, and it reads the first frame
    /// index.
    /// </summary>
    public void Start()
    {
        if (entityController.entityStats != null && entityController.entityStats.pixel64)
        {
            bigFactor = 32;
        }

        sceneController = SceneController.sceneController;
        FindLights();
        playerGameObject = Tracker.ST.player;
        shadowAlpha = Color.black;
        shadowAlpha.a = 0.25f;
        mySpriteRenderer.color = shadowAlpha;
        myHorizontalSkew = 0.5f;
        verticalReScale = 1;
        mySpriteRenderer.sortingLayerName = LAYER_NAME;
        mySpriteRenderer.sortingOrder = 0;
        _material = mySpriteRenderer.material;
        thisShadow.transform.localPosition = new Vector3(0, 0, 0);
        if (myParentsSpriteRenderer.gameObject.transform.localScale.x == -1)
        {
            thisShadow.transform.localScale = new Vector3(-1, -1, 0);
        }
        if (SceneController.sceneController.inCombat)
        {
            makeShadow = true;
        }

        GenerateAnimationNumber();
    }

    public void LateUpdate()
    {
        // Outside combat, an off-screen entity skips the work; in combat it runs every frame.
        if (!mySpriteRenderer.isVisible && !SceneController.sceneController.inCombat)
        {
            return;
        }

        GenerateAnimationNumber();
        // In combat, for an entity in water whose fake lighting renderer is inactive, the rim mask
        // gets the current sprite so it matches the visible frame.
        if (SceneController.sceneController.inCombat && entityController.combatController != null && entityController.combatController.myFakeLightingRenderer != null && entityController.inWater && entityController.combatController.myFakeLightingRenderer.gameObject.activeSelf == false)
        {
            entityController.combatController.myRimMaskRenderer.sprite = entityController.combatController.mySpriteRenderer.sprite;
        }
    }

    /// <summary>
    /// Reads the frame index from the last four characters of the sprite name, so names must be at
    /// least that long. For example, "walk_12" gives "k_12", which splits into "k" and "12", so the
    /// index is 12. When parsing fails, TryParse writes 0. The outliner sprite is only swapped when
    /// the index fits `mySprites`.
    /// </summary>
    public void GenerateAnimationNumber()
    {
        strToCut = entityController.mySpriteRenderer.sprite.name.Substring(entityController.mySpriteRenderer.sprite.name.Length - 4);
        strCut = strToCut.Split('_');
        int.TryParse(strCut[strCut.Length - 1], out entityController.currentAnimationNum);

        if (entityController.outlinerSpriteRenderer != null && entityController.currentAnimationNum < entityController.mySprites.Length)
        {
            entityController.outlinerSpriteRenderer.sprite = entityController.mySprites[entityController.currentAnimationNum];
        }
    }

    /// <summary>
    /// Runs just before each render, so the shadow always matches the frame index set in LateUpdate
    /// and the light as it is on this frame.
    /// </summary>
    void OnWillRenderObject()
    {
        if (entityController.currentAnimationNum < entityController.mySprites.Length)
        {
            mySpriteRenderer.sprite = entityController.mySprites[entityController.currentAnimationNum];
        }
        if (mySpriteRenderer.flipX)
        {
            flipped = 1;
        }
        else
        {
            flipped = -1;
        }
        if (makeShadow)
        {
            // From here on, the shadow follows the parent's flip. The value of `flipped` above was
            // taken before this copy.
            mySpriteRenderer.flipX = myParentsSpriteRenderer.flipX;
            if (Tracker.ST.dayNightController.underGround == false)
            {
                if (Tracker.ST.dayNightController.nightTime)
                {
                    if (Tracker.ST.toggleLight.torchStatus || Tracker.ST.toggleLight.alternateLightStatus)
                    {
                        if (!fakeRimLight.activeSelf)
                        {
                            fakeRimLight.SetActive(true);
                        }

                        // The night alpha is halved after the multipliers. For example, a night
                        // alpha of 0.6 with all multipliers at 1 gives 0.3.
                        shadowAlpha.a = Tracker.ST.shadowController.shadowNightAlpha * shadowFadeMultiplier * waterMod * stealthMod * 0.5f;
                        mySpriteRenderer.color = shadowAlpha;
                        // The skew and stretch are the shadow's offset from the light, each
                        // clamped to [-6, 6]. For example, a bender 3 units right of the torch
                        // gives a skew of 3, and one 10 units right gives 6.
                        myHorizontalSkew = Mathf.Clamp(shadowBender.transform.position.x - playerLight.transform.position.x, -6f, 6f);
                        verticalReScale = Mathf.Clamp(shadowBender.transform.position.y - playerLight.transform.position.y, -6f, 6f);
                        mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.shadows_HorizontalSkew, myHorizontalSkew);
                        reScale = new Vector3(rootGameObject.transform.localScale.x, rootGameObject.transform.localScale.y * verticalReScale, rootGameObject.transform.localScale.z);
                        // Dividing by the entity's own X scale cancels the scale the bender
                        // inherits from its parent.
                        shadowBender.transform.localScale = reScale / entityController.gameObject.transform.localScale.x;
                    }

                    else if (!Tracker.ST.toggleLight.torchStatus && !Tracker.ST.toggleLight.alternateLightStatus)
                    {
                        if (fakeRimLight.activeSelf)
                        {
                            // The rim light is only turned off after FakeRimLighting reports it is
                            // initialized.
                            if (fakeRimLighting.initialized)
                            {
                                fakeRimLight.SetActive(false);
                            }
                        }

                        shadowAlpha.a = 0;
                        mySpriteRenderer.color = shadowAlpha;
                    }
                }

                else if (Tracker.ST.dayNightController.dayTime)
                {
                    shadowAlpha.a = Tracker.ST.shadowController.shadowDayAlpha * shadowFadeMultiplier *  waterMod * stealthMod*0.5f;
                    mySpriteRenderer.color = shadowAlpha;
                    myHorizontalSkew = Tracker.ST.shadowController.treeMyHorizontalSkew;
                    verticalReScale = Tracker.ST.shadowController.treeVerticalReScale;
                    // By day the skew sent to the shader is multiplied by the parent's X scale, so
                    // the skew direction follows the entity's facing.
                    mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.shadows_HorizontalSkew, transform.parent.localScale.x * myHorizontalSkew);
                    shadowBender.transform.localScale = Tracker.ST.shadowController.treeReScale / entityController.gameObject.transform.localScale.x;
                }

                //----Doing X Calcs----//

                if (mySpriteRenderer.sprite != null)
                {
                    float brute = 1f;
                    if (entityController.combatController)
                    {
                        brute = entityController.combatController.brute;
                    }

                    adjusted = GetMyAdjustedPivot(mySpriteRenderer.sprite);
                    // With `bigFactor` 16 and a pivot X of 8, the base term is (16-8)/32 = 0.25,
                    // signed by `flipped`. The adjusted term only counts when brute is not 1.
                    myXPivotOffset = ((bigFactor - mySpriteRenderer.sprite.pivot.x) / 32) * flipped + adjusted[0] * (brute - 1) * flipped;

                    if (entityController && entityController.entityStats.pixel64)
                    {
                            if (entityController.combatController)
                            {
                                if (entityController.combatController.brute == 1.25f)
                                {
                                    // This gives 3.2; the branch below gives about 5.33.
                                    magicValue = 4f / 1.25f;
                                }

                                else if (entityController.combatController.brute == 1.5f)
                                {
                                    magicValue = 4f / 0.75f;
                                }
                            }
                    }

                    myYPivotOffset = ((16 + magicValue - mySpriteRenderer.sprite.pivot.y) / 32) * (rootGameObject.transform.localScale.x * -1) + adjusted[1] * (brute - 1);
                    // Adds a lift that grows with the root's absolute scale. A scale of 1 adds 0.
                    // A scale of 1.5 adds 0.5/(2+1), which is about 0.167.
                    myYPivotOffset += (Mathf.Abs(rootGameObject.transform.localScale.x) - 1) / (2 + (Mathf.Abs(rootGameObject.transform.localScale.x) - 1) / 0.25f * 0.5f);
                }

                // The bender sits half the skew to the side and is raised or lowered by half the
                // stretch. For example, a skew of 2 and a stretch of 1 put it 1 unit right at the
                // root's Y.
                pos = new Vector3(rootGameObject.transform.position.x + myHorizontalSkew / 2, rootGameObject.transform.position.y - 0.5f + verticalReScale / 2, 0);
                var magicOffset = myHorizontalSkew * (myXPivotOffset - myYPivotOffset);
                // Expanding `magicOffset`, the local X works out to the X offset plus the skew
                // times the Y offset.
                thisShadow.transform.localPosition = new Vector3(myXPivotOffset + (myXPivotOffset * myHorizontalSkew) - magicOffset, myYPivotOffset, 0);

                // Moves the bender down by half of the root's extra scale. For example, a scale of
                // 1.5 lowers it by 0.25.
                shadowBender.transform.position = pos + new Vector3(0, -((Mathf.Abs(rootGameObject.transform.localScale.x) - 1) / 2), 0);

                // A negatively scaled root always forces a flipped shadow, overriding the copy
                // from the parent.
                if (rootGameObject.transform.localScale.x < 0)
                {
                    mySpriteRenderer.flipX = true;
                }
            }
            else if (Tracker.ST.dayNightController.underGround == true)
            {
                if (Tracker.ST.toggleLight.torchStatus || Tracker.ST.toggleLight.alternateLightStatus)
                {
                    if (fakeRimLight.activeSelf == false)
                    {
                        fakeRimLight.SetActive(true);
                    }

                    // Underground the alpha ignores the day/night values and starts from a fixed
                    // 0.5.
                    shadowAlpha.a = 0.5f * shadowFadeMultiplier * waterMod * stealthMod;
                    mySpriteRenderer.color = shadowAlpha;
                    myHorizontalSkew = Mathf.Clamp(shadowBender.transform.position.x - playerLight.transform.position.x, -6f, 6f);
                    verticalReScale = Mathf.Clamp(shadowBender.transform.position.y - playerLight.transform.position.y, -6f, 6f);
                    mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.shadows_HorizontalSkew, myHorizontalSkew);
                    reScale = new Vector3(rootGameObject.transform.localScale.x, rootGameObject.transform.localScale.y * verticalReScale, rootGameObject.transform.localScale.z);

                    // Skips the rescale when the entity's X scale is 0, so there is no division by
                    // zero.
                    if (entityController.gameObject.transform.localScale.x != 0)
                    {
                        shadowBender.transform.localScale = reScale / entityController.gameObject.transform.localScale.x;
                    }
                }

                else if (!Tracker.ST.toggleLight.torchStatus && !Tracker.ST.toggleLight.alternateLightStatus)
                {
                    if (fakeRimLight.activeSelf)
                    {
                        fakeRimLight.SetActive(false);
                    }

                    shadowAlpha.a = 0;
                    mySpriteRenderer.color = shadowAlpha;
                }

                float brute = 1f;
                if (entityController.combatController)
                {
                    brute = entityController.combatController.brute;
                }

                adjusted = GetMyAdjustedPivot(mySpriteRenderer.sprite);
                myXPivotOffset = ((bigFactor - mySpriteRenderer.sprite.pivot.x) / 32) * flipped + adjusted[0] * (brute - 1) * flipped;
                // Subtracts the adjusted term added on the line above, so underground the X offset
                // depends only on the sprite pivot and `bigFactor`.
                myXPivotOffset = myXPivotOffset - adjusted[0] * (brute - 1) * flipped;

                if (entityController && entityController.entityStats.pixel64)
                {
                    if (entityController.combatController)
                    {
                        if (entityController.combatController.brute == 1.25f)
                        {
                            magicValue = 4f / 1.25f;
                        }

                        else if (entityController.combatController.brute == 1.5f)
                        {
                            magicValue = 4f / 0.75f;
                        }
                    }
                }

                myYPivotOffset = ((16 + magicValue - mySpriteRenderer.sprite.pivot.y) / 32) * (rootGameObject.transform.localScale.x * -1);


                if (entityController.entityStats.pixel64)
                {
                    // Changing `adjusted` does not build up across frames, because
                    // GetMyAdjustedPivot rebuilds it every render.
                    adjusted[1] += 0.5f;
                }
                myYPivotOffset += (Mathf.Abs(rootGameObject.transform.localScale.x) - 1) / (2 + (Mathf.Abs(rootGameObject.transform.localScale.x) - 1) / 0.25f * 0.5f) + adjusted[1] * (brute - 1);

                pos = new Vector3(rootGameObject.transform.position.x + myHorizontalSkew / 2, rootGameObject.transform.position.y - 0.5f + verticalReScale / 2, 0);
                var magicOffset = myHorizontalSkew * (myXPivotOffset - myYPivotOffset);
                thisShadow.transform.localPosition = new Vector3(myXPivotOffset + (myXPivotOffset * myHorizontalSkew) - magicOffset, myYPivotOffset, 0);

                shadowBender.transform.position = pos + new Vector3(0, -((Mathf.Abs(rootGameObject.transform.localScale.x) - 1) / 2), 0);

                if (rootGameObject.transform.localScale.x < 0)
                {
                    mySpriteRenderer.flipX = true;
                }
            }
        }

        // This runs after every branch, even when `makeShadow` is off, so `noShadow` and sleeping
        // always end with a transparent shadow. `shadowWhileSleeping` lets a sleeper keep its
        // shadow.
        if (noShadow || (!entityController.entityState.shadowWhileSleeping && entityController.entityState.sleeping))
        {
            shadowAlpha.a = 0;
            mySpriteRenderer.color = shadowAlpha;
        }
    }

    void OnBecameVisible()
    {
        makeShadow = true;
        enabled = true;
    }

    /// <summary>
    /// In combat, shadows stay active off-screen. Otherwise the component disables itself until
    /// OnBecameVisible turns it back on.
    /// </summary>
    void OnBecameInvisible()
    {
        if (SceneController.sceneController.inCombat)
        {
            return;
        }
        makeShadow = false;
        enabled = false;
    }

    public void FindLights()
    {
        if (sceneController.inCombat)
        {
            playerLight = Tracker.ST.torchImage.gameObject;
        }
        else
        {
            playerLight = Tracker.ST.torchImage.gameObject;
        }

        // An object named exactly "Shadow" uses the tracker's shadowing light instead of the
        // torch.
        if (name == "Shadow")
        {
            playerLight = Tracker.ST.shadowingLightObj;
        }
    }

    /// <summary>
    /// Scratch result of GetMyAdjustedPivot, refilled before each offset calculation.
    /// </summary>
    public Vector3 adjusted;

    /// <summary>
    /// Turns the sprite pivot into an offset from the sprite's centre. For example, a pivot of (8,
    /// 16) gives X = 8/32 - 0.5 = -0.25, which becomes +0.25 when the parent is not flipped, and Y
    /// = 0. Z is always returned as 0. `pixel64` entities shift X a further half unit in the
    /// direction set by the entity renderer's flip.
    /// </summary>
    public Vector3 GetMyAdjustedPivot(Sprite spriteToGetPivotOf)
    {
        Vector2 pivotTest = spriteToGetPivotOf.pivot;
        float xOffsetAdjust = (pivotTest.x / 32) - 0.5f;
        if (myParentsSpriteRenderer.flipX == false)
        {
            xOffsetAdjust *= -1;
        }

        float yOffsetAdjust = (pivotTest.y / 32) - 0.5f;
        if (pivotTest.y < 0.5f)
        {
            yOffsetAdjust *= -1;
        }

        Vector3 adjust = new Vector3(xOffsetAdjust, yOffsetAdjust * -1, -1);
        adjust[2] = 0;

        if (entityController.entityStats.pixel64)
        {
            if (entityController.mySpriteRenderer.flipX == false)
            {
                adjust[0] += 0.5f;
            }

            else
            {
                adjust[0] -= 0.5f;
            }


        }

        return adjust;
    }
}
