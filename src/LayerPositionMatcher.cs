/*
 * Keeps a layered sprite drawn layerOffset sorting orders above a host renderer, optionally
 * copying its sprite and flip. It also places the layer at the pivot of the host's current frame.
 * Start copies the host's sorting layer and caches the host's CombatController. LateUpdate then
 * recomputes the offset every frame from one of three pivot sources, using the same
 * pixel-to-offset arithmetic and 64-pixel half-unit shift as ImageMatcher.
 */
using UnityEngine;

public class LayerPositionMatcher : MonoBehaviour
{
    public GameObject myHost;
    public Transform subObject;
    public SpriteRenderer myHostSpriteRenderer;
    public SpriteRenderer mySpriteRenderer;
    public int layerOffset = 3;
    public Vector3 pivotOffset;
    private string strToCut;
    private string[] strCut;
    public Sprite[] pivotSprite;
    public Vector2 weilderPivotPosition;
    private CombatController myWeilderCContoller;
    public bool matchSprite;
    public bool matchHost = true;
    public bool onPlayer;

    private void Start()
    {
        if(myHostSpriteRenderer)
        mySpriteRenderer.sortingLayerName = myHostSpriteRenderer.sortingLayerName;
        if (myHost)
        {
            myWeilderCContoller = myHost.GetComponent<CombatController>();
        }
    }

    public void LateUpdate()
    {
        if (!myHostSpriteRenderer)
        {
            return;
        }
        // For example, a host at order 10 with the default offset of 3 draws this sprite at 13.
        mySpriteRenderer.sortingOrder = myHostSpriteRenderer.sortingOrder + layerOffset;

        if (matchSprite)
        {
            mySpriteRenderer.sprite = myHostSpriteRenderer.sprite;
            mySpriteRenderer.flipX = myHostSpriteRenderer.flipX;
        }       
        if(matchHost)
        transform.localPosition=(CalculatePivotPosition());

        // CalculatePivotPosition also sets this transform's localPosition itself, so this call
        // moves the object even when matchHost is false; the sub-object receives the negated
        // offset.
        if(subObject != null)
        {
            subObject.transform.localPosition = -CalculatePivotPosition();
        }
    }
    /// <summary>
    /// The pivot source depends on the setup. With a cached CombatController, it is the wielder's
    /// frame, indexed by the number after the last underscore in the host sprite's name. Otherwise
    /// it is this sprite's own pivot, and onPlayer overrides both with the player's shadow sprite.
    /// </summary>
    public Vector3 CalculatePivotPosition()
    {
        if (myWeilderCContoller != null)
        {
            strToCut = myHostSpriteRenderer.sprite.name.Substring(myHostSpriteRenderer.sprite.name.Length - 4);
            strCut = strToCut.Split('_');
            weilderPivotPosition = myWeilderCContoller.entityController.mySprites[int.Parse(strCut[strCut.Length - 1])].pivot;
        }
        else
        {
            weilderPivotPosition = mySpriteRenderer.sprite.pivot;
        }

        if (onPlayer)
        {
            weilderPivotPosition = Tracker.ST.playerController.myEntityController.entityShadows.mySpriteRenderer.sprite.pivot;
        }

        // A pivot of 16 gives 16/32 - 0.5 = 0, and a pivot below 0.5 has its sign flipped.
        float x = (weilderPivotPosition.x / 32) - 0.5f;
        if (weilderPivotPosition.x < 0.5f)
        {
            x *= -1;
        }
        float y = (weilderPivotPosition.y / 32) - 0.5f;
        if (weilderPivotPosition.y < 0.5f)
        {
            y *= -1;
        }
        Vector3 pivotOffset = new Vector3(x, y, -1);

        if (myHostSpriteRenderer.flipX)
        {
            pivotOffset = Vector3.Scale(pivotOffset, new Vector3(-1, 1, 1));
        }
        transform.localPosition = pivotOffset;

        // The half-unit shift applies to a wielder marked pixel64 or, for the player, to a shadow
        // sprite 64 pixels wide, and its direction follows the wielder's or player's flip.
        if (myWeilderCContoller != null || (onPlayer && Tracker.ST.playerController.myEntityController.entityShadows.mySpriteRenderer.sprite.rect.width == 64))
        {
            if (((onPlayer && Tracker.ST.playerController.myEntityController.entityShadows.mySpriteRenderer.sprite.rect.width == 64) || (myWeilderCContoller && myWeilderCContoller.entityStats.pixel64)))
            {
                if (myWeilderCContoller && myWeilderCContoller.mySpriteRenderer.flipX || (onPlayer && Tracker.ST.playerController.myEntityController.mySpriteRenderer.flipX))
                {
                    pivotOffset[0] += 0.5f;
                }
                else if (myWeilderCContoller && !myWeilderCContoller.mySpriteRenderer.flipX || (onPlayer && !Tracker.ST.playerController.myEntityController.mySpriteRenderer.flipX))
                {
                    pivotOffset[0] -= 0.5f;
                }
            }
        }
        gameObject.transform.localPosition = pivotOffset;
        return pivotOffset;
    }
}
