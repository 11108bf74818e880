/*
 * Keeps a weapon sprite, its sprite mask and optional torch attached to a wielder's animation
 * frame by frame. The frame index comes from the number after the last underscore in the wielder's
 * current sprite name. That index picks mask sprites whose pixel pivots are turned into local
 * offsets. Start loads the weapon atlas and reparents the weapon and mask. After that, LateUpdate
 * places the weapon, then positions and mirrors the mask. When the weapon has a permanent pivot,
 * the torch flame and the player light follow it. TorchCheck sets up a combat torch, or a campfire
 * while camping, and CalculateWeaponDamage totals the item's damage modifiers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

public class WeaponController : MonoBehaviour
{
    public DayNightController dayNightController;
    public GameVariables gameVariables;
    public FakeRimLighting weaponFakeRimLighting;
    public FakeRimLighting extensionFakeRimLighting;

    public ParticleSystemRenderer particleRenderer;

    public ItemBase thisItem;
    public SpriteMask mySpriteMask;
    public Sprite myDefaultIcon;
    public float minDamage;
    public float modMinDamage;
    public float maxDamage;
    public float modMaxDamage;
    public float secondaryMinDamage;
    public float secondaryMaxDamage;
    public float weaponMinRange = 1f;
    public float weaponMaxRange;
    public string displayName;
    public SpriteRenderer mySpriteRenderer;
    public SpriteRenderer myShadowSpriteRenderer;
    public SpriteRenderer myWeilderSpriteRenderer;
    public GameObject myWeilder;
    /// <summary>
    /// This is -1 when the weapon sprite is flipped and 1 otherwise; LateUpdate sets it.
    /// </summary>
    public int negativeScaler = 1;

    public GameObject extensionPiece1;
    public SpriteRenderer extensionPiece1Renderer;

    public EntityController entityController;

    public WeaponShadow weaponShadow;
    public WeaponShadow extensionShadow;

    public CombatController myWeilderController;
    /// <summary>
    /// A frame index n reads newMaskSprite[n] for the weapon pivot and newMaskSprite[n + 8] for the
    /// mask, so the array must reach at least n + 9 entries.
    /// </summary>
    public Sprite[] newMaskSprite;
    public Sprite[] thisWeaponSprite;
    public Vector2 weilderPivotPosition;
    public Vector2 maskPivotPosition;
    public Vector2 weaponReposition;
    public Vector3 tempWeilderVector;
    public Vector3 tempWeilderVector2;
    /// <summary>
    /// These are scratch values that CalculateWeaponPosition, CalculatePermanentPivot and
    /// GetMyAdjustedPivot each overwrite.
    /// </summary>
    public float tempWeilderPositionX = 0;
    public float tempWeilderPositionY = 0;
    public int animationNumber;
    public bool iveBeenActivatedBefore;


    public List<AudioClip> mySwing;
    public List<AudioClip> myBigSwing;
    public List<AudioClip> myHit = new List<AudioClip>();
    string strToCut;
    string[] strCut;

    public bool permanentPivot;
    public Vector2 pPivot;

    public bool torchWeapon;
    public GameObject torchStack;
    public GameObject torchFlame;
    public SpriteRenderer torchSpriteRenderer;
    public Vector3 playerLightOffset = new Vector3(0, -1, 0);
    string strToCut2;
    string[] strCut2;
    public Vector3 myOffset;
    public Vector3 weilderOffset;
    public SpriteRenderer outlinerRenderer;

    /// <summary>
    /// Setup runs only for a torch weapon during combat while no flame is attached, and it returns
    /// true when it has done so. Because setup assigns torchFlame, later calls return false.
    /// </summary>
    public bool TorchCheck()
    {

        if (torchWeapon && SceneController.sceneController.inCombat && torchFlame == null)
        {
            torchStack = SceneController.sceneController.combatCycler.combatTorchImage;
            GameObject dupCampFire = null;
            if (Tracker.ST.toggleLight.camping)
            {

                // While camping, a duplicate of the campfire object is made, and a light ward is
                // created on the original and placed at its rounded position; for example, (3.6,
                // -1.2) becomes (4, -1).
                torchStack = SceneController.sceneController.combatCycler.combatTorchDup;
                dupCampFire = Instantiate(torchStack, torchStack.transform.position, Quaternion.identity);
                var campFireLight = Tracker.ST.wardMasterController.CreateWard(torchStack, "Light", 1, 3f, Vector3.zero, true).gameObject;

                campFireLight.transform.localPosition = new Vector3(Mathf.RoundToInt(torchStack.transform.position.x), Mathf.RoundToInt(torchStack.transform.position.y), 0);

                campFireLight.name = "CampFireLightWard_3x3";
                // SetParent keeps world position by default, so the ward keeps the place computed
                // before the reparent.
                campFireLight.transform.SetParent(Tracker.ST.wardMasterController.wardHolder.transform);
                SceneController.sceneController.combatCycler.mainLightWard = campFireLight;

                SceneController.sceneController.combatCycler.campFire = dupCampFire;
                // The light nested under the duplicate's first child is registered before the
                // duplicate's first two children are destroyed. Destroy is deferred, so child
                // indices do not shift between the two calls.
                SceneController.sceneController.combatCycler.listOfLights.Add(dupCampFire.transform.GetChild(0).transform.GetChild(0).gameObject.GetComponent<Light>());
                Destroy(dupCampFire.transform.GetChild(1).gameObject);
                Destroy(dupCampFire.transform.GetChild(0).gameObject);

            }


            // The stack is hidden and parented to the weapon at local zero, so it moves with the
            // weapon. Its first child's light gets range 20, which camping then reduces to 5.
            torchStack.SetActive(true);
            torchStack.GetComponent<SpriteRenderer>().enabled = false;
            torchStack.transform.SetParent(transform);
            torchStack.GetComponent<SpriteRenderer>().enabled = false;
            torchStack.transform.localPosition = new Vector3(0f, 0f, 0f);
            Light myLight;
            myLight = torchStack.transform.GetChild(0).GetComponent<Light>();
            myLight.range = 20;



            // The second child is the flame, and CalculatePermanentPivot moves and sorts it.
            torchFlame = torchStack.transform.GetChild(1).gameObject;
            torchSpriteRenderer = torchFlame.GetComponent<SpriteRenderer>();

            SceneController.sceneController.combatCycler.combatLight.color = SceneController.sceneController.torchColor;

            if (Tracker.ST.toggleLight.camping)
            {
                print(torchStack.transform.childCount);
                myLight.enabled = true;
                myLight.range = 5;
                myLight.intensity = 1;
                torchStack.transform.GetChild(0).transform.GetChild(0).GetComponent<Light>().enabled = false;
            }

            // Ward carriers are matched to allWards by index and ward name. The torch light ward
            // follows the wielder, while both campfire wards take dupCampFire, which is null when
            // not camping.
            for (int i = 0; i < Tracker.ST.wardMasterController.allWards.Count; i++)
            {
                if(Tracker.ST.wardMasterController.allWards[i].name == "TorchFireLightWard_3x3")
                {
                    Tracker.ST.wardMasterController.wardCarrier[i] = myWeilder;
                }
                if (Tracker.ST.wardMasterController.allWards[i].name == "CampFireLightWard_3x3")
                {
                    Tracker.ST.wardMasterController.wardCarrier[i] = dupCampFire;
                }
                if (Tracker.ST.wardMasterController.allWards[i].name == "CampFireWard_1x1")
                {
                    Tracker.ST.wardMasterController.wardCarrier[i] = dupCampFire;
                }
            }
            SceneController.sceneController.combatCycler.CreateDummyLight(myWeilder);
            return true;

        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Int32.Parse throws if a sprite name does not end in digits; for example, "hero_walk_12"
    /// gives frame 12.
    /// </summary>
    public void Start()
    {
        
        gameVariables = Tracker.ST.gameVariables;
        strToCut = transform.name;
        strCut = strToCut.Split('-');
        dayNightController = Tracker.ST.dayNightController;

        strToCut2 = myWeilderSpriteRenderer.sprite.name;
        strCut2 = strToCut2.Split('_');
        animationNumber = Int32.Parse(strCut2[strCut2.Length - 1]);


        // This must run before thisWeaponSprite is indexed below.
        SetSprites();

        // The part of the first weapon offset entry before its first underscore selects the
        // starting weapon sprite, so "3_x" gives sprite 3.
        myWeilderController.weaponCutter = myWeilderController.weaponOffsetHolder[0].ToString().Split('_');

        mySpriteRenderer.sprite = thisWeaponSprite[Int32.Parse(myWeilderController.weaponCutter[0])];
        myShadowSpriteRenderer.sprite = mySpriteRenderer.sprite;


        if(extensionPiece1 != null)
        {
            extensionShadow.mySpriteRenderer.sprite = mySpriteRenderer.sprite;
        }

        // The mask goes under the wielder rather than the weapon, so LateUpdate positions it
        // relative to the wielder.
        transform.parent = myWeilderController.transform;
        mySpriteMask.transform.SetParent(myWeilder.transform);
    }

    public void LateUpdate()
    {
        // The weapon and outline are placed before the mask, and the frame index is parsed again
        // here.
        CalculateWeaponPosition();
        strToCut = myWeilderSpriteRenderer.sprite.name;
        strCut = strToCut.Split('_');
        animationNumber = Int32.Parse(strCut[strCut.Length - 1]);
        mySpriteMask.sprite = newMaskSprite[animationNumber + 8];
        tempWeilderVector = new Vector3(tempWeilderPositionX, tempWeilderPositionY, 0);
        // The mask sits at the wielder's position minus the pivot offset from GetMyAdjustedPivot
        // for the mask frame.
        mySpriteMask.transform.position = myWeilder.transform.position - GetMyAdjustedPivot(newMaskSprite[animationNumber + 8]);
        if (extensionPiece1 != null)
        {
            extensionShadow.mySpriteRenderer.sprite = extensionPiece1Renderer.sprite;
        }
        // Flip follows the entity's combat sprite, and the mask is mirrored on x to match.
        mySpriteRenderer.flipX = entityController.combatController.mySpriteRenderer.flipX;
        if (mySpriteRenderer.flipX)
        {
            negativeScaler = -1;
            mySpriteMask.transform.localScale = new Vector3(-1f,1f,1f);
        }
        else
        {
            negativeScaler = 1;
            mySpriteMask.transform.localScale = new Vector3(1f,1f,1f);
        }
    }

    public void MoveWeaponPosition()
    {
        
    }

    /// <summary>
    /// A pivot in pixels becomes units as p / 32 - 0.5, which centres it on a 32-pixel cell. For
    /// example, pivot (24, 8) gives (0.25, -0.25). The sign is inverted only when the pivot is
    /// below half a pixel, so 0 gives 0.5 rather than -0.5.
    /// </summary>
    public Vector3 CalculateWeaponPosition()
    {
        strToCut = myWeilderSpriteRenderer.sprite.name;
        strCut = strToCut.Split('_');
        animationNumber = Int32.Parse(strCut[strCut.Length - 1]);

        weilderPivotPosition = newMaskSprite[animationNumber].pivot;

        tempWeilderPositionX = weilderPivotPosition.x / 32 - .5f;
        if (weilderPivotPosition.x < .5f)
        {
            tempWeilderPositionX = tempWeilderPositionX * -1;
        }
        tempWeilderPositionY = weilderPivotPosition.y / 32 - .5f;
        if (weilderPivotPosition.y < .5f)
        {
            tempWeilderPositionY = tempWeilderPositionY * -1;
        }

        // The z value of -1 places the weapon in front of the wielder in local space.
        tempWeilderVector = new Vector3(tempWeilderPositionX, tempWeilderPositionY, -1);
        if (myWeilderSpriteRenderer.flipX)
        {
            tempWeilderVector = Vector3.Scale(tempWeilderVector, new Vector3(-1,1,1));

        }

        // For 64-pixel entities, x shifts by half a unit toward the flipped side: +0.5 when the
        // combat sprite is flipped and -0.5 otherwise.
        if (myWeilderController.entityStats.pixel64)
        {
            if (myWeilderController.mySpriteRenderer.flipX)
            {
                tempWeilderVector[0] += .5f;
            }
            else
            {
                tempWeilderVector[0] -= .5f;
            }
        }

        // The weapon and the wielder's outline get the same offset. Setting localPosition here
        // first means the permanent pivot below adds to a fresh value instead of accumulating over
        // frames.
        transform.localPosition = tempWeilderVector;
        myWeilderController.entityController.outlinerSpriteRenderer.gameObject.transform.localPosition = tempWeilderVector;
        weilderOffset = tempWeilderVector;

        if (permanentPivot)
        {
            myOffset = CalculatePermanentPivot();
        }
        else
        {
            myOffset = Vector3.zero;
        }

        // The return value leaves out any permanent-pivot offset.
        return tempWeilderVector;
    }

    /// <summary>
    /// This adds the weapon sprite's own pivot offset plus pPivot onto the localPosition already
    /// set by CalculateWeaponPosition, mirroring pPivot's x when the wielder is flipped and that x
    /// is nonzero. For example, sprite pivot (16, 16) gives (0, 0, -1). With pPivot (0.5, 0.25)
    /// while flipped, the call adds (-0.5, 0.25, -1), so local z ends at -2.
    /// </summary>
    public Vector3 CalculatePermanentPivot()
    {
        weaponReposition = mySpriteRenderer.sprite.pivot;

        bool flip = false;

        if(myWeilderSpriteRenderer.flipX && pPivot[0] != 0)
        {
            flip = true;
        }
        if (!flip)
        {
            weilderPivotPosition = pPivot;
        }
        else
        {
            weilderPivotPosition = new Vector2(pPivot[0] * -1, pPivot[1]);
        }

        

        tempWeilderPositionX = weaponReposition.x / 32 - .5f;
        if (weaponReposition.x < .5f)
        {
            tempWeilderPositionX = tempWeilderPositionX * -1;
        }
        tempWeilderPositionY = weaponReposition.y / 32 - .5f;
        if (weaponReposition.y < .5f)
        {
            tempWeilderPositionY = tempWeilderPositionY * -1;
        }

        tempWeilderVector2 = new Vector3(tempWeilderPositionX, tempWeilderPositionY, -1);
        if (myWeilderSpriteRenderer.flipX)
        {
            tempWeilderVector2 = Vector3.Scale(tempWeilderVector2, new Vector3(-1, 1, 1));

        }

        if (!flip)
        {
            transform.localPosition += tempWeilderVector2 + (Vector3)pPivot;
        }
        else
        {
            transform.localPosition += tempWeilderVector2 + (Vector3)new Vector2(pPivot[0] * -1, pPivot[1]);
        }

        // The flame snaps to the weapon's world position. The player object is then moved to the
        // flame plus playerLightOffset, which is one unit below by default, and the flame and
        // particles take the mask's front sorting order.
        if (torchFlame != null)
        {
            torchFlame.transform.position = transform.position;
            Tracker.ST.player.transform.position = torchFlame.transform.position + playerLightOffset;
            torchSpriteRenderer.sortingOrder = mySpriteMask.frontSortingOrder;
            if(particleRenderer)
            {
                particleRenderer.sortingOrder = mySpriteMask.frontSortingOrder;
            }
        }

        // The return value excludes pPivot.
        return tempWeilderVector2;
    }

    /// <summary>
    /// Destroying the stack also removes its flame and light children, which are parented under it.
    /// Tracker's combat torch is pointed back at torchImage's object.
    /// </summary>
    public void DestroyTorch()
    {
        if (torchWeapon)
        {
            Tracker.ST.combatTorch = Tracker.ST.torchImage.gameObject;
            Destroy(torchStack);
        }
    }

    /// <summary>
    /// When no sprites are assigned, the atlas is loaded as "Weapons/&lt;name before the first
    /// '-'&gt;_atlas_1", so "axe-2" loads "Weapons/axe_atlas_1". An empty result falls back to the
    /// long sword atlas.
    /// </summary>
    public void SetSprites()
    {

        strToCut2 = this.name;
        strCut2 = strToCut2.Split('-');
        if(thisWeaponSprite.Length < 1)
        {
            thisWeaponSprite = Resources.LoadAll<Sprite>("Weapons/" + strCut2[0] + "_atlas_1");
        }

        if (thisWeaponSprite.Length < 1)
        {
            thisWeaponSprite = Resources.LoadAll<Sprite>("Weapons/long_sword_1_atlas_1");
        }


    }

    /// <summary>
    /// Only the modifier totals are rebuilt; minDamage and maxDamage stay untouched. Honed adds to
    /// min, fine adds to max, and exquisite adds to both. For example, modifiers {modMinDamage 1,
    /// modHoned 2} and {modExquisite 3} give min 6 and max 3.
    /// </summary>
    public void CalculateWeaponDamage(ItemBase thisItemBase)
    {
        modMinDamage = 0;
        modMaxDamage = 0;
        for (int i = 0; i < thisItemBase.itemAttributeModifiers.Count; i++)
        {
            modMinDamage = modMinDamage + (thisItemBase.itemAttributeModifiers[i].modMinDamage);
            modMaxDamage = modMaxDamage + (thisItemBase.itemAttributeModifiers[i].modMaxDamage);

            if (thisItemBase.itemAttributeModifiers[i].modHoned != 0)
            {
                modMinDamage += (thisItemBase.itemAttributeModifiers[i].modHoned);
            }

            if (thisItemBase.itemAttributeModifiers[i].modFine != 0)
            {
                modMaxDamage += (thisItemBase.itemAttributeModifiers[i].modFine);
            }

            if (thisItemBase.itemAttributeModifiers[i].modExquisite != 0)
            {
                modMinDamage += (thisItemBase.itemAttributeModifiers[i].modExquisite);
                modMaxDamage += (thisItemBase.itemAttributeModifiers[i].modExquisite);
            }
        }
    }
    /// <summary>
    /// Unlike CalculateWeaponPosition, x is negated whenever the wielder is not flipped, y ends up
    /// negated, z is 0, and the 64-pixel shift goes the opposite way. For example, pivot (24, 24)
    /// unflipped returns (-0.25, -0.25, 0), so the mask sits at the wielder plus (0.25, 0.25).
    /// </summary>
    public Vector3 GetMyAdjustedPivot(Sprite spriteToGetPivotOf)
    {


        weilderPivotPosition = spriteToGetPivotOf.pivot;

        tempWeilderPositionX = weilderPivotPosition.x / 32 - .5f;
        if (!myWeilderSpriteRenderer.flipX)
        {
            tempWeilderPositionX = tempWeilderPositionX * -1;
        }
        tempWeilderPositionY = weilderPivotPosition.y / 32 - .5f;
        if (weilderPivotPosition.y < .5f)
        {
            tempWeilderPositionY = tempWeilderPositionY * -1;
        }

        Vector3 returnVector = new Vector3(tempWeilderPositionX, tempWeilderPositionY * -1, -1);
        returnVector[2] = 0;

        if(myWeilderController.entityStats.pixel64)
        {
            if (!myWeilderController.mySpriteRenderer.flipX)
            {
                returnVector[0] += .5f;
            }
            else
            {
                returnVector[0] -= .5f;
            }
        }

        return returnVector;
    }
}
