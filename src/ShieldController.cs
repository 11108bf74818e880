/*
 * Places a shield sprite beside its wielder each frame. It reads the frame number from the end of
 * the wielder's sprite name and takes the pivot of the mask sprite eight entries later as a pixel
 * offset, at 32 pixels per unit. Start loads the shield atlas by the name's prefix before the
 * first hyphen, copies the sprite to the shadow renderer and reparents to the wielder controller.
 * LateUpdate syncs flipX and calls CalculateWeaponPosition, which sets localPosition and then
 * myOffset through GetMyPivot. The temp and pivot fields are shared scratch space that each method
 * overwrites.
 */
using UnityEngine;

public class ShieldController : MonoBehaviour
{
    public DayNightController dayNightController;
    public GameVariables gameVariables;
    public FakeRimLighting shieldFakeRimLighting;
    public SpriteMask mySpriteMask;
    public Sprite myDefaultIcon;
    public string displayName;
    public SpriteRenderer mySpriteRenderer;
    public SpriteRenderer myShadowSpriteRenderer;
    public SpriteRenderer myWeilderSpriteRenderer;
    public GameObject myWeilder;
    public EntityController entityController;
    public WeaponShadow weaponShadow;
    public CombatController myWeilderController;

    public Sprite[] newMaskSprite;
    public Sprite[] thisWeaponSprite;
    public Vector2 weilderPivotPosition;
    public Vector2 maskPivotPosition;

    float tempWeilderPositionX;
    float tempWeilderPositionY;
    
    public int animationNumber;

    public bool iveBeenActivatedBefore;

    string strToCut;
    string strToCut2;
    string[] strCut;
    string[] strCut2;

    public Vector3 myOffset;
    public Vector3 weilderOffset;
    public int negativeScaler = 1;

    public void Start()
    {
        gameVariables = Tracker.ST.gameVariables;
        strToCut = this.gameObject.transform.name;
        strCut = strToCut.Split('-');

        dayNightController = Tracker.ST.dayNightController;

        strToCut2 = myWeilderSpriteRenderer.sprite.name;
        strCut2 = strToCut2.Split('_');
        // Wielder sprite names must end in an underscore and an integer, or int.Parse throws;
        // LateUpdate and CalculateWeaponPosition rely on the same rule.
        int result = int.Parse(strCut2[strCut2.Length-1]);

        SetSprites();

        myShadowSpriteRenderer.sprite = mySpriteRenderer.sprite;

        this.transform.parent = myWeilderController.transform;
    }

    public void LateUpdate()
    {
        mySpriteRenderer.flipX = myWeilderSpriteRenderer.flipX;
        CalculateWeaponPosition();
        strToCut = myWeilderSpriteRenderer.sprite.name;
        strCut = strToCut.Split('_');
        animationNumber = int.Parse(strCut[strCut.Length - 1]);
        // Frame n reads mask entry n + 8, so frame 3 uses index 11; the array must reach that
        // index.
        maskPivotPosition = newMaskSprite[animationNumber + 8].pivot;
        // Pivot is in pixels: a pivot of (16, 24) gives (0, 0.25). A pivot below half a pixel
        // flips the sign, so x 0 becomes -0.5 and then 0.5.
        tempWeilderPositionX = maskPivotPosition.x / 32 - 0.5f;
        if (maskPivotPosition.x < 0.5f)
        {
            tempWeilderPositionX *= -1;
        }
        tempWeilderPositionY = (maskPivotPosition.y) / 32 - 0.5f;
        if (maskPivotPosition.y < 0.5f)
        {
            tempWeilderPositionY *= -1;
        }
        // Set after CalculateWeaponPosition has already run, so it reflects the flip copied at the
        // start of this frame.
        if (mySpriteRenderer.flipX)
        {
            negativeScaler = -1;
        }
        else
        {
            negativeScaler = 1;
        }
    }

    public Vector3 CalculateWeaponPosition()
    {
        strToCut = myWeilderSpriteRenderer.sprite.name;
        strCut = strToCut.Split('_');
        animationNumber = int.Parse(strCut[strCut.Length - 1]);
        weilderPivotPosition = newMaskSprite[animationNumber + 8].pivot;
        tempWeilderPositionX = weilderPivotPosition.x / 32 - 0.5f;
        if (weilderPivotPosition.x < 0.5f)
        {
            tempWeilderPositionX *= -1;
        }
        tempWeilderPositionY = (weilderPivotPosition.y) / 32 - 0.5f;
        if (weilderPivotPosition.y < 0.5f)
        {
            tempWeilderPositionY *= -1;
        }

        // Unlike GetMyPivot, this offset is then mirrored and shifted; z is fixed at -1.
        Vector3 thisOffset = new Vector3(tempWeilderPositionX, tempWeilderPositionY, -1);
        weilderOffset = thisOffset;
        if (myWeilderSpriteRenderer.flipX){thisOffset = Vector3.Scale(thisOffset, new Vector3(-1, 1, 1));}

        // 64-pixel wielders move the shield half a unit: an x of 0.25 becomes -0.25 unflipped and
        // 0.75 flipped.
        if (myWeilderController.entityStats.pixel64)
        {
            if (myWeilderController.mySpriteRenderer.flipX)
            {
                thisOffset[0] += 0.5f;
            }
            else
            {
                thisOffset[0] -= 0.5f;
            }
        }

        this.transform.localPosition = thisOffset;
        // GetMyPivot overwrites weilderPivotPosition with the shield's own pivot, so after this
        // call that field no longer holds the wielder's value.
        myOffset = GetMyPivot();

        return thisOffset;
    }

    public Vector3 GetMyPivot()
    {
        weilderPivotPosition = mySpriteRenderer.sprite.pivot;
        tempWeilderPositionX = weilderPivotPosition.x / 32 - 0.5f;
        if (weilderPivotPosition.x < 0.5f)
        {
            tempWeilderPositionX *= -1;
        }
        tempWeilderPositionY = (weilderPivotPosition.y) / 32 - 0.5f;
        if (weilderPivotPosition.y < 0.5f)
        {
            tempWeilderPositionY *= -1;
        }

        return new Vector3(tempWeilderPositionX, tempWeilderPositionY, -1);

    }

    /// <summary>
    /// Loads only while the array is empty, falling back to a fixed atlas; a name such as
    /// "oak_shield-2" yields "Shields/oak_shield_atlas_1".
    /// </summary>
    public void SetSprites()
    {
        strToCut2 = this.name;
        strCut2 = strToCut2.Split('-');

        if (thisWeaponSprite.Length < 1)
        {
            thisWeaponSprite = Resources.LoadAll<Sprite>("Shields/" + strCut2[0] + "_atlas_1");
        }
        if (thisWeaponSprite.Length < 1)
        {
            thisWeaponSprite = Resources.LoadAll<Sprite>("Shields/wooden_buckler_1_atlas_1");
        }
    }
}
