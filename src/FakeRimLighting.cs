/*
 * Draws a tinted copy of a parent sprite, clipped by a sprite mask and offset away from the player
 * light, to fake rim lighting on characters, weapons, shields and weapon extensions. It relies on
 * a fixed hierarchy: this object sits under a mover object, which sits under the entity whose
 * sprite it copies. Awake gives each instance its own material. Start works out whether it serves
 * a body, weapon or extension, sets sorting and pivot offsets, and registers its renderers with
 * the combat and shadow components. LateUpdate then copies the current sprite every frame, eases
 * the mover toward a clamped offset opposite the light, and sets a colour that derives from the
 * sun and is hidden in daytime above ground.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FakeRimLighting : MonoBehaviour
{
    public SpriteRenderer mySpriteRenderer;
    public SpriteRenderer myParentsSpriteRenderer;
    public SpriteMask rimMaskRenderer;
    public EntityController entityController;
    public WeaponController weaponController;
    public ShieldController shieldController;
    public GameObject myParentEntity;
    public GameObject myMoverEntity;
    public GameObject sceneManager;
    public SceneController sceneController;
    public ShadowController shadowController;
    public float rimLightTuner;
    private string strToCut;
    private string[] strCut;
    public int animationNumber;
    public GameObject playerLight;
    private Vector3 playerLightPos;
    public GameObject rimMask;

    public bool makeShadow;
    public bool weaponShadow;
    public bool extensionShadow;
    /// <summary>
    /// Pixel x-coordinate subtracted from the sprite pivot before dividing by 32; Start sets it to
    /// 16, or to 32 for 64-pixel bodies.
    /// </summary>
    public float bigFactor;
    public int userHandOffset;
    public Vector3 shadowPosition;
    public Color shadowAlpha;

    public bool noRimLight;
    public bool secondaryLighter;

    /// <summary>
    /// Raw light-relative offset before clamping into shadowPosition.
    /// </summary>
    public Vector2 angleDifference = new Vector2(0, 0);
    /// <summary>
    /// Pivot offset in world units, e.g. pivot x 20 with bigFactor 16 gives (20 - 16) / 32 = 0.125.
    /// </summary>
    public Vector3 pivotAdjustment = new Vector3(16, 16, 0);
    public bool initialized;
    /// <summary>
    /// Added to the mover's target position; Start sets y to -0.075 for 64-pixel entities.
    /// </summary>
    public Vector3 bigMod = Vector3.zero;
    public Vector3 manualOffset = Vector3.zero;
    /// <summary>
    /// Scales the light offset, so weapons and extensions (0.25) shift a quarter as far as bodies
    /// (1).
    /// </summary>
    public float weaponDistanceMult = 1;
    /// <summary>
    /// Snaps position and colour for one LateUpdate; it is cleared at the end of that call.
    /// </summary>
    public bool instant;
    public Vector3 adjusted;

    public void Awake()
    {
        // A new Material per instance lets the texture set below differ per renderer without
        // changing the shared asset.
        mySpriteRenderer.material = new Material(Tracker.ST.gameVariables.fakeRimLightingMaterial);

        sceneController = SceneController.sceneController;
        sceneManager = sceneController.sceneManager;
        shadowController = Tracker.ST.shadowController;
        mySpriteRenderer.material.SetTexture("_SecondaryLightsTex", Tracker.ST.cameraController.renderK);
        FindLights();
    }

    private void OnEnable()
    {
        sceneController = SceneController.sceneController;
        sceneManager = sceneController.sceneManager;
        shadowController = Tracker.ST.shadowController;

        FindLights();
        // OnEnable runs before Start and before any LateUpdate, so on the first enable
        // playerLightPos is still zero and the offset is measured from the origin.
        myMoverEntity = transform.parent.gameObject;
        transform.localPosition = Vector3.zero;
        myMoverEntity.transform.localPosition = Vector3.zero;

        // Example: a light 1 unit to the right gives 0.05 / (1 * -0.1) = -0.5, clamped below to
        // -0.125; within 0.25 units, 0.2 gives -0.02 directly.
        if (Mathf.Abs(playerLightPos[0] - myMoverEntity.transform.position.x) > 0.25f)
        {
            angleDifference[0] = 0.05f / ((playerLightPos[0] - myMoverEntity.transform.position.x) * -0.1f);
        }
        else
        {
            angleDifference[0] = ((playerLightPos[0] - myMoverEntity.transform.position.x) * -0.1f);
        }

        angleDifference[1] = 0.005f / ((playerLightPos[1] - myMoverEntity.transform.position.y) * -0.1f);

        shadowPosition = new Vector3(Mathf.Clamp(angleDifference[0], -0.125f, 0.125f), Mathf.Clamp(angleDifference[1], -0.1f, 0.1f), -1);

        // new Color with three arguments has alpha 1; a white sun gives RGB of about 0.667, and
        // the alpha is replaced just below.
        shadowAlpha = new Color(Tracker.ST.dayNightController.sun.color.r / 1.5f, Tracker.ST.dayNightController.sun.color.g / 1.5f, Tracker.ST.dayNightController.sun.color.b / 1.5f);

        if (playerLightPos[1] < myMoverEntity.transform.position.y)
        {
            // Alpha falls as the light drops below the mover: at mover y 0, light y -0.1 gives
            // 1.3, clamped to 0.75; -0.5 gives 0.5; -1 gives -0.5, clamped to 0.
            shadowAlpha.a = Mathf.Clamp(1 - (playerLightPos[1] - (myMoverEntity.transform.position.y - 0.25f)) * -2, 0, 0.75f);
        }
        else
        {
            shadowAlpha.a = 0.75f;
        }

        if (weaponShadow)
        {
            // Weapon shadows are placed in world space from the entity.
            transform.position = myParentEntity.transform.position + shadowPosition;
        }

        myMoverEntity.transform.localPosition = shadowPosition;
    }

    public void Start()
    {
        bigFactor = 16;
        transform.localPosition = new Vector3(0, 0, 0);
        transform.localScale = new Vector3(1, 1, 1);

        if (!extensionShadow)
        {
            // The grandparent must carry SwappedTextures; a weapon entity turns this into a weapon
            // shadow.
            if (!secondaryLighter && transform.parent.transform.parent.gameObject.GetComponent<SwappedTextures>().isWeapon)
            {

                weaponShadow = true;
                weaponDistanceMult = 0.25f;

                mySpriteRenderer.sortingLayerName = "Characters";

                rimMaskRenderer.frontSortingLayerID = SortingLayer.NameToID(mySpriteRenderer.sortingLayerName);
                // The mask only clips renderers on this layer whose sorting order falls between
                // the back value (60) and the front value (85).
                rimMaskRenderer.frontSortingOrder = 85;

                rimMaskRenderer.backSortingLayerID = SortingLayer.NameToID(mySpriteRenderer.sortingLayerName);
                rimMaskRenderer.backSortingOrder = 60;


            }
        }
        else
        {
            weaponDistanceMult = 0.25f;

            mySpriteRenderer.sortingLayerName = "Characters";

            rimMaskRenderer.frontSortingLayerID = SortingLayer.NameToID(mySpriteRenderer.sortingLayerName);
            rimMaskRenderer.frontSortingOrder = 85;

            rimMaskRenderer.backSortingLayerID = SortingLayer.NameToID(mySpriteRenderer.sortingLayerName);
            rimMaskRenderer.backSortingOrder = 60;
        }

        sceneController = SceneController.sceneController;
        shadowAlpha = new Color(Tracker.ST.dayNightController.sun.color.r / 1.5f, Tracker.ST.dayNightController.sun.color.g / 1.5f, Tracker.ST.dayNightController.sun.color.b / 1.5f);
        FindLights();

        myParentEntity = transform.parent.transform.parent.gameObject;
        myMoverEntity = transform.parent.gameObject;

        if (entityController != null && entityController.entityStats != null)
        {
            if (entityController.entityStats.pixel64)
            {
                bigMod[1] = -0.075f;
            }
            // Registers with the entity's shadow component so that component can reach this
            // renderer.
            entityController.entityShadows.fakeRimLighting = this;
            if (entityController.entityStats.pixel64)
            {
                mySpriteRenderer.sortingLayerName = "Characters";
                mySpriteRenderer.sortingOrder = 51;

                rimMaskRenderer.frontSortingLayerID = SortingLayer.NameToID(mySpriteRenderer.sortingLayerName);
                rimMaskRenderer.frontSortingOrder = 52;

                rimMaskRenderer.backSortingLayerID = SortingLayer.NameToID(mySpriteRenderer.sortingLayerName);
                rimMaskRenderer.backSortingOrder = 50;
            }


        }

        transform.localPosition = Vector3.zero;
        myMoverEntity.transform.localPosition = Vector3.zero;

        if (!weaponShadow && !extensionShadow)
        {
            // A body with no sprite frames has nothing to copy, so it deactivates.
            if (entityController.mySprites.Length == 0)
            {
                gameObject.SetActive(false);
            }
        }

        // A CombatController on the parent sprite's own object receives the body renderer and
        // mask; weapons and shields register with the CombatController one level above the entity.
        if (myParentsSpriteRenderer.GetComponent<CombatController>() != null)
        {
            CombatController myCombatController = myParentsSpriteRenderer.GetComponent<CombatController>();
            myCombatController.myFakeLightingRenderer = mySpriteRenderer;
            myCombatController.myRimMaskRenderer = rimMaskRenderer;
        }
        if (myParentsSpriteRenderer.gameObject.GetComponent<WeaponController>() != null)
        {
            weaponController = myParentsSpriteRenderer.gameObject.GetComponent<WeaponController>();
            CombatController myCombatController = myParentEntity.transform.parent.gameObject.GetComponent<CombatController>();
            myCombatController.myWeaponFakeLightingRenderer = mySpriteRenderer;
            myCombatController.myWeaponRimMaskRenderer = rimMaskRenderer;
        }
        else if (myParentsSpriteRenderer.gameObject.GetComponent<ShieldController>() != null)
        {
            shieldController = myParentsSpriteRenderer.gameObject.GetComponent<ShieldController>();
            CombatController myCombatController = myParentEntity.transform.parent.gameObject.GetComponent<CombatController>();
            myCombatController.myWeaponFakeLightingRenderer = mySpriteRenderer;
            myCombatController.myShieldRimMaskRenderer = rimMaskRenderer;
        }


        if (!weaponShadow && !extensionShadow && entityController.entityStats != null && entityController.entityStats.pixel64)
        {
            bigFactor = 32;
        }

        if (noRimLight)
        {
            shadowAlpha.a = 0;
            // Turning off the mover also hides this child.
            transform.parent.gameObject.SetActive(false);
        }

        mySpriteRenderer.flipX = myParentsSpriteRenderer.flipX;
        rimMaskRenderer.sprite = mySpriteRenderer.sprite;

        pivotAdjustment[0] = (mySpriteRenderer.sprite.pivot.x - bigFactor) / 32;
        pivotAdjustment[1] = (mySpriteRenderer.sprite.pivot.y - 16) / 32;

        // Flipping mirrors the mask and the x pivot offset, so a +0.125 offset becomes -0.125.
        if (mySpriteRenderer.flipX)
        {
            rimMaskRenderer.transform.localScale = new Vector3(-1, 1, 1);
            pivotAdjustment[0] *= -1;
        }
        else
        {
            rimMaskRenderer.transform.localScale = new Vector3(1, 1, 1);
        }

        if (!weaponShadow && !extensionShadow && !secondaryLighter)
        {
            transform.localPosition = pivotAdjustment;
        }
    }

    public void LateUpdate()
    {
        if (weaponShadow || extensionShadow)
        {
            // Weapon and extension copies draw one step above their source sprite; body copies
            // share its order.
            mySpriteRenderer.sortingOrder = myParentsSpriteRenderer.sortingOrder + 1;
        }
        else
        {
            mySpriteRenderer.sortingOrder = myParentsSpriteRenderer.sortingOrder;
        }

        // makeShadow follows visibility, so offscreen objects skip the work below outside combat,
        // although sorting is still updated above.
        if (!makeShadow && !SceneController.sceneController.inCombat)
        {
            return;
        }
        if (instant)
        {
            print("INSTANT RIM LIFGHT!!!!!!!!!!");
        }

        // If the controller has lost its player light, it is asked to search again before the
        // position is read.
        if (Tracker.ST.shadowController.playerLight == null)
        {
            Tracker.ST.shadowController.FindLights();
        }

        playerLightPos = Tracker.ST.shadowController.playerLight.transform.position;

        // Non-player copies show and hide with the sprite they mirror.
        if (myParentEntity.name != "Player")
        {
            mySpriteRenderer.enabled = myParentsSpriteRenderer.enabled;
        }

        if (!weaponShadow && !extensionShadow)
        {
            // The index is checked so a frame number beyond the sprite list leaves the last sprite
            // in place.
            if (entityController.currentAnimationNum < entityController.mySprites.Length)
            {
                mySpriteRenderer.sprite = entityController.mySprites[entityController.currentAnimationNum];
            }
        }
        else
        {
            // The shield check runs second, so a shield sprite wins over a weapon sprite, and an
            // extension piece overrides both.
            if (weaponController != null && weaponController.enabled && weaponController.weaponShadow != null && weaponController.weaponShadow.mySpriteRenderer != null)
            {
                mySpriteRenderer.sprite = weaponController.weaponShadow.mySpriteRenderer.sprite;
            }
            if (shieldController != null && shieldController.enabled && shieldController.weaponShadow != null && shieldController.weaponShadow.mySpriteRenderer != null)
            {
                mySpriteRenderer.sprite = shieldController.weaponShadow.mySpriteRenderer.sprite;
            }
            if (extensionShadow && weaponController.extensionPiece1Renderer != null)
            {
                mySpriteRenderer.sprite = weaponController.extensionPiece1Renderer.sprite;
            }
        }
        mySpriteRenderer.flipX = myParentsSpriteRenderer.flipX;
        rimMaskRenderer.sprite = mySpriteRenderer.sprite;

        if (entityController)
        {
            adjusted = entityController.entityShadows.GetMyAdjustedPivot(mySpriteRenderer.sprite);
        }
        // brute stays 1 without a combat controller; the adjusted pivot is multiplied by brute -
        // 1, so a scale of 1 adds no correction.
        float brute = 1;
        if (entityController)
        {
            if (entityController.combatController)
            {
                brute = entityController.combatController.brute;
            }
            if (entityController.entityStats.pixel64)
            {
                adjusted[1] += 0.5f;
            }
        }

        int sign = 1;

        if (!mySpriteRenderer.flipX)
        {
            sign = -1;
        }

        // Example: pivot x 20, bigFactor 16, adjusted x 0.1, brute 1.5, not flipped (sign -1)
        // gives 0.125 - 0.05 = 0.075.
        pivotAdjustment[0] = (mySpriteRenderer.sprite.pivot.x - bigFactor) / 32 + ((adjusted[0] * (brute - 1)) * sign);
        pivotAdjustment[1] = (mySpriteRenderer.sprite.pivot.y - 16) / 32 - (adjusted[1] * (brute - 1));

        if (mySpriteRenderer.flipX)
        {
            rimMaskRenderer.transform.localScale = new Vector3(-1, 1, 1);
            pivotAdjustment[0] *= -1;
        }
        else
        {
            rimMaskRenderer.transform.localScale = new Vector3(1, 1, 1);
        }

        if (!weaponShadow && !extensionShadow && !secondaryLighter)
        {
            transform.localPosition = pivotAdjustment;
        }

        // Example: a light 0.5 to the right gives -0.25, clamped to -0.125, then times 0.25 for a
        // weapon gives -0.03125; a negative parent x scale mirrors it.
        angleDifference[0] = ((playerLightPos[0] - myParentEntity.transform.position.x) * -1) / 2;
        angleDifference[1] = ((playerLightPos[1] + 0.15f - myParentEntity.transform.position.y) * -1) / 3;

        shadowPosition = new Vector3(Mathf.Clamp(angleDifference[0], -0.125f, 0.125f) * weaponDistanceMult * Mathf.Sign(myParentsSpriteRenderer.transform.localScale.x), Mathf.Clamp(angleDifference[1], -0.075f, 0.075f) * weaponDistanceMult, -1);

        shadowAlpha = new Color(Tracker.ST.dayNightController.sun.color.r / 1.5f, Tracker.ST.dayNightController.sun.color.g / 1.5f, Tracker.ST.dayNightController.sun.color.b / 1.5f);

        // The alpha threshold here is 0.25 below the mover, lower than the one OnEnable uses.
        if (playerLightPos[1] < myMoverEntity.transform.position.y - 0.25f)
        {
            shadowAlpha.a = Mathf.Clamp(1 - (playerLightPos[1] - (myMoverEntity.transform.position.y - 0.25f)) * -2, 0, 0.75f);
        }
        else
        {
            shadowAlpha.a = 0.75f;
        }


        if (!instant)
        {
            // Speed is weaponDistanceMult * 2 - 0.25 clamped to 0.75..5, so bodies move at 1.75
            // units per second and weapons at the 0.75 floor.
            myMoverEntity.transform.localPosition = Vector3.MoveTowards(myMoverEntity.transform.localPosition, shadowPosition + bigMod, Time.deltaTime * Mathf.Clamp(weaponDistanceMult * 2 - 0.25f, 0.75f, 5));
        }
        else
        {
            myMoverEntity.transform.localPosition = shadowPosition + bigMod;
        }
        // Daytime above ground, or noRimLight, zeroes alpha; at night alpha is scaled by 2.5 times
        // the shadow controller's night alpha.
        if ((Tracker.ST.dayNightController.dayTime && !Tracker.ST.dayNightController.underGround) || noRimLight)
        {
            shadowAlpha.a *= 0;
        }
        else
        {
            shadowAlpha.a *= shadowController.shadowNightAlpha * 2.5f;
        }


        if (!weaponShadow && !extensionShadow)
        {
            // Body copies also take the entity's stealth factor; every kind ends within 0 to 0.75.
            shadowAlpha.a = Mathf.Clamp(shadowAlpha.a * entityController.entityShadows.stealthMod, 0, 0.75f);
        }
        else
        {
            shadowAlpha.a = Mathf.Clamp(shadowAlpha.a, 0, 0.75f);
        }
        if (!instant)
        {
            // PingPong swings the lerp factor between 0 and 0.2 over time, so the colour eases
            // toward the target by at most 20% a frame.
            mySpriteRenderer.color = Color.Lerp(mySpriteRenderer.color, shadowAlpha, Mathf.PingPong(Time.time, 0.2f));
        }
        else
        {
            mySpriteRenderer.color = shadowAlpha;
        }

        if (entityController && entityController.entityStats.pixel64 && entityController.combatController && entityController.combatController.brute > 1)
        {
            // For a 64-pixel entity with brute above 1 the mask drops by (brute - 1) / 2, e.g.
            // brute 2 gives 0.5.
            manualOffset[1] = -((1 - entityController.combatController.brute) / 2);
        }

        if (!extensionShadow)
        {
            rimMask.transform.position = myParentEntity.transform.position + pivotAdjustment + new Vector3(manualOffset.x * sign, manualOffset.y, 0);
        }
        else
        {
            rimMask.transform.position = myParentEntity.transform.position - pivotAdjustment + new Vector3(manualOffset.x * sign, manualOffset.y, 0);
        }
        // Weapon and extension masks end up at the entity position plus the manual offset,
        // replacing the placement set just above.
        if (weaponShadow || extensionShadow)
        {
            rimMask.transform.position = myParentEntity.transform.position + new Vector3(manualOffset.x * sign, manualOffset.y, 0);
        }
        initialized = true;
        // Clearing instant here means a snap lasts exactly one full update.
        instant = false;
    }

    private void OnBecameVisible()
    {
        // Together with OnBecameInvisible, this gates LateUpdate's lighting work on whether the
        // renderer is seen by a camera.
        makeShadow = true;
    }

    private void OnBecameInvisible()
    {
        makeShadow = false;
    }

    /// <summary>
    /// Coroutine that moves alpha toward amountToFadeTo by speed times deltaTime per step;
    /// MoveTowards lands exactly on the target, which ends the loop, but with zero speed or paused
    /// time the loop never finishes.
    /// </summary>
    public IEnumerator FadeSprite(SpriteRenderer myRenderer, float speed, float startingFade, float amountToFadeTo)
    {
        Color myAlpha = myRenderer.color;
        while (startingFade != amountToFadeTo)
        {
            print("Fading: " + startingFade);
            startingFade = Mathf.MoveTowards(startingFade, amountToFadeTo, speed * Time.deltaTime);
            myAlpha.a = startingFade;
            myRenderer.color = myAlpha;
            yield return new WaitForSeconds(0.01f);
        }

       
    }

    /// <summary>
    /// Only copies the shadow controller's reference, which can be null until that controller finds
    /// a light.
    /// </summary>
    public void FindLights()
    {
        playerLight = Tracker.ST.shadowController.playerLight;
    }

}
