/*
 * Drives a black, semi-transparent, skewed shadow sprite for an item held by an entity, either a
 * weapon or a shield. Start walks fixed parent and child positions in the hierarchy to cache
 * renderers, the root object and a placeholder child. It also puts the sprite on the "Fences"
 * sorting layer. OnBecameVisible and OnBecameInvisible toggle makeShadow. While makeShadow is set,
 * OnWillRenderObject picks alpha, skew and scale for day, night or underground and the light
 * state. It then moves the parent "shadow bender" to the world point from GetModPosition, which
 * maps the entity's current sprite pivot onto a skewed quad.
 */
using UnityEngine;
using System;

public class WeaponShadow : MonoBehaviour
{
    /// <summary>
    /// placeholderSprite6 and placeholderSprite7 are taken from the entity's children 10 and 11 in
    /// Start. placeHolder is set to one of them, and GetModPosition moves it to turn a local quad
    /// point into a world position.
    /// </summary>
    public GameObject placeholderSprite1, placeholderSprite2, placeholderSprite3, placeholderSprite4, placeholderSprite5, placeholderSprite6, placeholderSprite7, placeHolder;
    public WeaponController weaponController;
    public ShieldController shieldController;
    public CombatController combatController;
    public EntityController entityController;
    public GameObject rootGameObject, rootGameObjectShadow, playerGameObject;
    public GameObject playerLight;
    public Animator entityAnim, anim;
    public SpriteRenderer mySpriteRenderer, myParentsSpriteRenderer, playerSpriteRenderer;
    public GameObject fakeRimLight;
    public GameObject bodyShadow; //fake body
    public SpriteRenderer bodyShadowSR;
    public Vector3 pivotOffset, weilderOffset, itemOffset;
    public float myHorizontalSkew, verticalReScale;
    private float sunRotation;
    private float myLocX, myLocY;
    private Vector3 pos;
    private Vector3 reScale;
    private float myParentsX, myParentsY;
    /// <summary>
    /// Only the alpha is ever written, so RGB stays at the default zero and the shadow renders
    /// black.
    /// </summary>
    private Color shadowAlpha;
    public float moveSpeed = 5.0f;
    public bool makeShadow;
    public bool extensionPiece;
    public bool extensionWeapon;
    public bool isShield;
    public string spriteNum = "0", spriteModNum;
    public bool isAttacking;
    public Vector3 weaponLocation;
    private string strToCut;
    private string[] strCut;
    /// <summary>
    /// Nudge in pixels added to the pivot in GetModPosition for weapons with a permanent pivot.
    /// Only x and y are read.
    /// </summary>
    public Vector3 arbitraryVec = new Vector3(1, 1, 1);
    /// <summary>
    /// shadowFadeMultiplier is overwritten from entityController.entityShadows on every render when
    /// an entity controller is set.
    /// </summary>
    public float testNum, shadowFadeMultiplier = 1f;
    private Material _material;

    public GameObject shadowBender, myShadowBender;
    private const string LAYER_NAME = "Fences";

    public void OnEnable()
    {
        // Repeats Awake's lookups every time the component is enabled, not only when it is
        // created.
        Awake();
    }

    public void Awake()
    {
        FindLights();
        // The immediate parent is the object whose position and scale the render step changes, so
        // this sprite follows it.
        myShadowBender = transform.parent.gameObject;
    }

    public void Start()
    {
        // Stays false until OnBecameVisible fires, so nothing is adjusted before the sprite is
        // first seen.
        makeShadow = false;
        FindLights();

        playerGameObject = Tracker.ST.player;

        mySpriteRenderer = GetComponent<SpriteRenderer>();
        if (!extensionPiece)
        {
            myParentsSpriteRenderer = transform.parent.transform.parent.GetComponent<SpriteRenderer>();
        }
        else
        {
            myParentsSpriteRenderer = transform.parent.transform.parent.GetComponent<SpriteRenderer>();
        }

        // Starting alpha of 0.25. Once the shadow renders, OnWillRenderObject overwrites the whole
        // colour.
        Color newColor = GetComponent<SpriteRenderer>().color;
        newColor.a = .25f;
        mySpriteRenderer.color = newColor;

        // Defaults used only until OnWillRenderObject copies the environment's values.
        myHorizontalSkew = .5f;
        verticalReScale = 1.0f;

        mySpriteRenderer.sortingLayerName = LAYER_NAME;
        mySpriteRenderer.sortingOrder = 0;

        // Assumes the great-grandparent's first child has a child of its own. A different
        // hierarchy makes GetChild throw.
        bodyShadow = transform.parent.transform.parent.transform.parent.transform.GetChild(0).gameObject.transform.GetChild(0).gameObject;
        bodyShadowSR = bodyShadow.GetComponent<SpriteRenderer>();

        if (!extensionPiece)
        {
            // The root entity sits three levels up for a normal item and two levels up for an
            // extension piece.
            rootGameObject = transform.parent.transform.parent.transform.parent.gameObject;
        }
        else
        {
            rootGameObject = transform.parent.transform.parent.gameObject;
        }
        rootGameObjectShadow = rootGameObject.transform.GetChild(0).gameObject;
        combatController = rootGameObject.GetComponent<CombatController>();

        print(name);
        // entityController is dereferenced here, so it must be set before Start runs, and the
        // entity needs at least 12 children.
        placeholderSprite6 = entityController.gameObject.transform.GetChild(10).gameObject;
        placeholderSprite7 = entityController.gameObject.transform.GetChild(11).gameObject;

        _material = GetComponent<SpriteRenderer>().material;
        playerSpriteRenderer = rootGameObject.GetComponent<SpriteRenderer>();

        shadowBender = bodyShadow.transform.parent.gameObject;

        // A weapon takes priority over a shield. With neither controller set, placeHolder keeps
        // whatever was assigned in the inspector.
        if (weaponController != null)
        {
            placeHolder = placeholderSprite7;
        }
        else if (shieldController != null)
        {
            placeHolder = placeholderSprite6;
        }
    }

    private void OnWillRenderObject()
    {
        if (mySpriteRenderer == null || rootGameObject == null)
        {
            return;
        }

        if(entityController != null)
        {
            shadowFadeMultiplier = entityController.entityShadows.shadowFadeMultiplier;
        }

        // There are three lighting cases. Above ground at night and underground, the shadow needs
        // a torch or alternate light and uses the entity's skew. Daytime uses the fixed tree
        // values.
        if (makeShadow)
        {
            GetPivotOffset();
            if (!Tracker.ST.dayNightController.underGround)
            {
                if (Tracker.ST.dayNightController.nightTime)//You must have a light on
                {
                    if (Tracker.ST.toggleLight.torchStatus || Tracker.ST.toggleLight.alternateLightStatus)
                    {
                        fakeRimLight.SetActive(true);
                        // For example, a night alpha of 0.6 with fade 1, waterMod 0.5 and
                        // stealthMod 1 gives an alpha of 0.3.
                        shadowAlpha.a = Tracker.ST.shadowController.shadowNightAlpha * shadowFadeMultiplier * entityController.entityShadows.waterMod * entityController.entityShadows.stealthMod;
                        mySpriteRenderer.color = shadowAlpha;

                        myHorizontalSkew = entityController.entityShadows.myHorizontalSkew;
                        verticalReScale = entityController.entityShadows.verticalReScale;

                        mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.shadows_HorizontalSkew, myHorizontalSkew);
                        // Only the height is stretched. A root scale of (1,1,1) with
                        // verticalReScale 0.5 gives (1,0.5,1).
                        reScale = new Vector3(rootGameObject.transform.localScale.x, rootGameObject.transform.localScale.y * verticalReScale, rootGameObject.transform.localScale.z);
                        myShadowBender.transform.localScale = reScale;
                    }
                    else if (!Tracker.ST.toggleLight.torchStatus && !Tracker.ST.toggleLight.alternateLightStatus)
                    {
                        fakeRimLight.SetActive(false);
                        shadowAlpha.a = 0;
                        mySpriteRenderer.color = shadowAlpha;
                    }
                    // Mirrors the wielder's sprite so the shadow faces the same way.
                    mySpriteRenderer.flipX = playerSpriteRenderer.flipX;

                    // Extension pieces are not repositioned here.
                    if (!extensionPiece)
                    {
                        myShadowBender.transform.position = GetModPosition();
                    }

                }
                else if (Tracker.ST.dayNightController.dayTime)
                {
                    fakeRimLight.SetActive(false);
                    shadowAlpha.a = Tracker.ST.shadowController.shadowDayAlpha * shadowFadeMultiplier * entityController.entityShadows.waterMod * entityController.entityShadows.stealthMod;
                    mySpriteRenderer.color = shadowAlpha;

                    myHorizontalSkew = Tracker.ST.shadowController.treeMyHorizontalSkew;
                    verticalReScale = Tracker.ST.shadowController.treeVerticalReScale;

                    // Unlike the night and underground cases, the daytime skew is multiplied by
                    // the parent's x scale.
                    mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.shadows_HorizontalSkew, transform.parent.localScale.x * myHorizontalSkew);
                    // Uses the shared tree scale so held items match the other daytime shadows.
                    myShadowBender.transform.localScale = Tracker.ST.shadowController.treeReScale;
                    mySpriteRenderer.flipX = playerSpriteRenderer.flipX;
                    if (!extensionPiece)
                    {
                        myShadowBender.transform.position = GetModPosition();
                    }
                }
            }
            else if (Tracker.ST.dayNightController.underGround)//You must have a light on
            {
                if (Tracker.ST.toggleLight.torchStatus || Tracker.ST.toggleLight.alternateLightStatus)
                {
                    fakeRimLight.SetActive(true);
                    // Underground uses a fixed base alpha of 0.5 instead of a controller value.
                    shadowAlpha.a = 0.5f * shadowFadeMultiplier * entityController.entityShadows.waterMod * entityController.entityShadows.stealthMod;
                    mySpriteRenderer.color = shadowAlpha;
                    
                    myHorizontalSkew = entityController.entityShadows.myHorizontalSkew;
                    verticalReScale = entityController.entityShadows.verticalReScale;

                    mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.shadows_HorizontalSkew, myHorizontalSkew);
                    reScale = new Vector3(rootGameObject.transform.localScale.x, rootGameObject.transform.localScale.y * verticalReScale, rootGameObject.transform.localScale.z);
                    myShadowBender.transform.localScale = reScale;
                }
                else if (!Tracker.ST.toggleLight.torchStatus && !Tracker.ST.toggleLight.alternateLightStatus)
                {
                    fakeRimLight.SetActive(false);
                    shadowAlpha.a = 0;
                    mySpriteRenderer.color = shadowAlpha;
                }

                mySpriteRenderer.flipX = playerSpriteRenderer.flipX;
                if (!extensionPiece)
                {
                    myShadowBender.transform.position = GetModPosition();
                }
            }
        }
    }

    /// <summary>
    /// Adds the item offset to the wielder offset, taking a weapon before a shield, and flattens z.
    /// For example, item (0.2,0.1,0.3) plus wielder (0.5,0,0) gives (0.7,0.1,0).
    /// </summary>
    public void GetPivotOffset()
    {
        if (weaponController != null)
        {
            pivotOffset = weaponController.myOffset + weaponController.weilderOffset;
            weilderOffset = weaponController.weilderOffset;
            itemOffset = weaponController.myOffset;
        }
        else if (shieldController != null)
        {
            pivotOffset = shieldController.myOffset + shieldController.weilderOffset;
            weilderOffset = shieldController.weilderOffset;
            itemOffset = shieldController.myOffset;
        }
        else
        {
            pivotOffset = Vector3.zero;
            weilderOffset = Vector3.zero;
            itemOffset = Vector3.zero;
        }
        pivotOffset[2] = 0;
    }
    private void OnBecameVisible()
    {
        makeShadow = true;
    }
    private void OnBecameInvisible()
    {
        makeShadow = false;
    }

    /// <summary>
    /// Uses the torch image object when in combat or when one exists. An object named "Shadow"
    /// always switches to shadowingLightObj instead.
    /// </summary>
    public void FindLights()
    {
        if (SceneController.sceneController.inCombat)
        {
            playerLight = Tracker.ST.torchImage.gameObject;
        }
        else if (Tracker.ST.torchImage)
        {
            playerLight = Tracker.ST.torchImage.gameObject;
        }

        if (name == "Shadow")
        {
            playerLight = Tracker.ST.shadowingLightObj;
        }
    }

    /// <summary>
    /// Reads the frame number from the entity's current sprite name, looks up that frame's pivot,
    /// and maps it onto a quad skewed like the shadow. It places the placeholder at that point and
    /// returns the placeholder's world position.
    /// </summary>
    public Vector3 GetModPosition()
    {
        strToCut = entityController.mySpriteRenderer.sprite.name;
        strCut = strToCut.Split('_');
        // The last underscore-separated token is the frame index: "walk_3" gives "3". int.Parse
        // throws if that token is not numeric.
        spriteModNum = strCut[strCut.Length - 1];
        int myPivotNum = int.Parse(spriteModNum);
        float myHorizontalSkew = entityController.entityShadows.myHorizontalSkew;
        float myVerticalRescale = entityController.entityShadows.verticalReScale;

        float pivotPlaceX = 0, pivotPlaceY = 0;
        if (shieldController != null)
        {
            // Shield pivots are read from the entry 8 places after the weapon's entry for the same
            // frame.
            myPivotNum += 8;
        }

        // Pivots are treated as pixels within a 32-unit frame by the divisions by 32 below.
        pivotPlaceX = entityController.mySprites[myPivotNum].pivot.x;
        pivotPlaceY = entityController.mySprites[myPivotNum].pivot.y;

        if (weaponController != null)
        {
            if (weaponController.permanentPivot)
            {
                if (weaponController.mySpriteRenderer.flipX)
                {
                    // myOffset is in units, so multiplying by 32 turns it into pixels. It is
                    // negated when the weapon sprite is flipped.
                    pivotPlaceX += -weaponController.myOffset[0] * 32 + arbitraryVec[0];
                }
                else
                {
                    pivotPlaceX += weaponController.myOffset[0] * 32 + arbitraryVec[0];
                }
                pivotPlaceY += weaponController.myOffset[1] * 32 + arbitraryVec[1];
            }
        }

        // The bottom corners are fixed at y -0.5. The top edge is shifted by the skew and raised
        // to rescale minus 0.5. With skew 0.5 and rescale 1, TopLeft is (0,0.5) and TopRight is
        // (1,0.5).
        Vector2 TopLeft = new Vector2(myHorizontalSkew - .5f, myVerticalRescale - .5f);
        Vector2 TopRight = new Vector2(myHorizontalSkew + .5f, myVerticalRescale - .5f);
        Vector2 BottomLeft = new Vector2(-.5f, -.5f);
        Vector2 BottomRight = new Vector2(.5f, -.5f);

        // t is (32 - pivotY)/32, so pivotY 32 lands on the top edge and 0 on the bottom. With
        // pivotY 16 and the corners above, t is 0.5, Left is (-0.25,0) and Right is (0.75,0).
        Vector2 Left = Vector2.Lerp(TopLeft, BottomLeft, (32 - pivotPlaceY) / 32);
        Vector2 Right = Vector2.Lerp(TopRight, BottomRight, (32 - pivotPlaceY) / 32);

        if (mySpriteRenderer.flipX)
        {
            // Flipping swaps the lerp direction. With pivotX 8, t is 0.75: flipped gives (0.5,0)
            // and unflipped gives (0,0) from the Left and Right above.
            Vector2 Lerped = Vector2.Lerp(Left, Right, (((32 - pivotPlaceX) / 32)));
            placeHolder.transform.localPosition = Lerped;
            weaponLocation = new Vector3(Lerped.x, Lerped.y, 1);
        }
        else
        {
            Vector2 Lerped = Vector2.Lerp(Right, Left, (((32 - pivotPlaceX) / 32)));
            placeHolder.transform.localPosition = Lerped;
            weaponLocation = new Vector3(Lerped.x, Lerped.y, 1);
        }

        // Sets the same point again but with z 1, which is the value that stays.
        placeHolder.transform.localPosition = weaponLocation;

        TestBounds();

        // The caller puts the shadow bender at this world position.
        return placeHolder.transform.position;
    }

    /// <summary>
    /// When a weapon's first extension piece reaches below local y -0.5, its shadow shrinks in
    /// proportion. A y of -0.2 and a sprite minimum of -0.5 give a total of -0.7 and a scale of 1 -
    /// (0.7 - 0.5) * 1.5 = 0.7. Otherwise the scale is left untouched.
    /// </summary>
    public void TestBounds()
    {
        if (weaponController == null)
        {
            return;
        }
        if (weaponController.extensionPiece1 == null)
        {
            return;
        }

        float myYPos = weaponController.transform.localPosition.y;   
        float myMin = weaponController.extensionPiece1Renderer.sprite.bounds.min.y;
        float myTotalPos = myYPos + myMin;

        bool myFlipX = weaponController.extensionPiece1Renderer.flipX;

        float reScale = 1 - (Mathf.Abs(myTotalPos) - Mathf.Abs(-.5f)) * 1.5f;
        if (myTotalPos < -.5f)
        {
            weaponController.extensionShadow.transform.localScale = new Vector3(reScale, reScale, 1);
        }
    }
}
