/*
 * Swaps a sprite between left- and right-facing images so it faces a target, which is the player
 * unless set, optionally waiting lookDelay after the target crosses sides. The same Update also
 * drives an attached ToggleController through code-issued clicks. A toggle is clicked in its off
 * state when the air is dry, when the player is close with the torch on or off, or when a weak
 * light spell is within range while the sprite faces the player. A toggle in its on state is
 * clicked once the player is outside mySpace. While following, the toggle is made unclickable
 * whenever the sprite faces the player. Paired controllers show one of two objects depending on
 * whether both toggles are on.
 */
using System;
using UnityEngine;

public class LookController : MonoBehaviour
{
    public bool onRight = true;
    public bool previousDirection;
    public bool followsEntity = true;
    public float lookDelay;
    public float delayTimer;
    public GameObject lookAtObject;
    public SpriteRenderer mySpriteRenderer;
    public Sprite rightLookImage;
    public Sprite leftLookImage;
    public ToggleController myToggle;
    public bool toggleOffWhenPlayerSpotted;
    public bool lookingAtPlayer;

    public bool affectedByLight;
    public bool affectedByTorchOn;
    public bool affectedByTorchOff;
    public bool affectedByMoisture;
    public float distanceToTorchAffect = 1.5f;
    public float effectRange = 2f;

    public BoxCollider2D mySpace;
    public bool moveMySpaceOutOfWay;
    public LookController myPartner;
    public GameObject onePartnerOn;
    public GameObject bothPartnersOff;
    public GameObject checkMyXScale;
    public bool checkMyParentsXScale;

    // Use this for initialization
    public void Start()
    {
        // The scale checked for mirroring defaults to this object and can be taken from the parent
        // instead.
        checkMyXScale = gameObject;
        if (checkMyParentsXScale)
        {
            checkMyXScale = transform.parent.gameObject;
        }

        if (lookAtObject == null)
        {
            lookAtObject = Tracker.ST.player;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Counts down every frame, also while following is off.
        delayTimer -= 1f * Time.deltaTime;
        if (onRight != previousDirection)
        {
            // onRight and previousDirection differ here when the side changed last frame, so the
            // delay restarts and the sprite keeps its old image until the timer runs out.
            delayTimer = lookDelay;
        }
        if (affectedByMoisture)
        {
            // Only an exact match with this humidity value counts.
            if (SceneController.sceneController.thisScene.tempHumidity == 0.001f)
            {
                ClickWithToggleState(false);
            }
            else
            {
                if (moveMySpaceOutOfWay)
                {
                    // mySpace is pushed 5 units back in z only around the bounds check and
                    // restored right after, so its position has no net change.
                    mySpace.transform.position -= new Vector3(0, 0, 5f);
                }
                // The player leaving the space is what sends the on-state click.
                if (!mySpace.bounds.Contains(Tracker.ST.player.transform.position))
                {
                    ClickWithToggleState(true);
                }
                if (moveMySpaceOutOfWay)
                {
                    mySpace.transform.position += new Vector3(0, 0, 5f);
                }
            }
        }

        if (followsEntity)
        {
            if (delayTimer <= 0)
            {
                if (onRight)

                {
                    // A scale of -1 means the sprite is mirrored, so the images swap. For example,
                    // with onRight true and x scale -1, leftLookImage is chosen.
                    if (checkMyXScale.transform.localScale.x == -1)
                    {
                        mySpriteRenderer.sprite = leftLookImage;
                    }
                    else
                    {
                        mySpriteRenderer.sprite = rightLookImage;
                    }
                }
                else
                {
                    if (checkMyXScale.transform.localScale.x == -1)
                    {
                        mySpriteRenderer.sprite = rightLookImage;

                    }
                    else
                    {
                        mySpriteRenderer.sprite = leftLookImage;
                    }
                }
            }

            // Stores the old side before recomputing, so the next frame's comparison detects a
            // crossing.
            previousDirection = onRight;
            // A target at exactly the same x counts as on the right.
            onRight = lookAtObject.transform.position.x >= gameObject.transform.position.x;
            //have a mode that says if crab is facing the player, the toggle cannot be clicked.
            if (myToggle)
            {
                // Refreshed every frame from the sprite actually shown, so during a look delay the
                // old facing still decides this.
                myToggle.cannotBeClicked = LookingAtPlayer();
            }
        }
        if (affectedByTorchOn)
        {
            // Plain 2D distance to the player, regardless of lookAtObject.
            float playerDist = Vector2.Distance(transform.position, Tracker.ST.player.transform.position);

            if (Tracker.ST.toggleLight.torchStatus && playerDist < distanceToTorchAffect)
            {
                ClickWithToggleState(false);
            }
            else
            {
                if (moveMySpaceOutOfWay)
                {
                    mySpace.transform.position -= new Vector3(0, 0, 5f);
                }

                if (!mySpace.bounds.Contains(Tracker.ST.player.transform.position))
                {
                    ClickWithToggleState(true);
                }

                if (moveMySpaceOutOfWay)
                {
                    mySpace.transform.position += new Vector3(0, 0, 5f);
                }
            }
        }
        else if (affectedByTorchOff)
        {
            float playerDist = Vector2.Distance(transform.position, Tracker.ST.player.transform.position);

            if (!Tracker.ST.toggleLight.torchStatus && playerDist < distanceToTorchAffect)
            {
                ClickWithToggleState(false);
            }
            else
            {
                if (moveMySpaceOutOfWay)
                {
                    mySpace.transform.position -= new Vector3(0, 0, 5f);
                }

                if (!mySpace.bounds.Contains(Tracker.ST.player.transform.position))
                {
                    ClickWithToggleState(true);
                }

                if (moveMySpaceOutOfWay)
                {
                    mySpace.transform.position += new Vector3(0, 0, 5f);
                }
            }
        }

        if (affectedByLight)
        {
            if (LookingAtPlayer())
            {
                // The close-range off-state click only applies while the light timer is below 1
                // and the sprite faces the player. Every other case falls back to the mySpace exit
                // check.
                if (Tracker.ST.spellDetails.lightTimer < 1)
                {
                    // Unlike the torch checks, this distance is measured to lookAtObject.
                    if (Vector2.Distance(lookAtObject.transform.position, gameObject.transform.position) < effectRange)
                    {
                        ClickWithToggleState(false);
                    }
                    else
                    {
                        if (moveMySpaceOutOfWay)
                        {
                            mySpace.transform.position -= new Vector3(0, 0, 5f);
                        }
                        if (!mySpace.bounds.Contains(Tracker.ST.player.transform.position))
                        {
                            ClickWithToggleState(true);
                        }
                        if (moveMySpaceOutOfWay)
                        {
                            mySpace.transform.position += new Vector3(0, 0, 5f);
                        }
                    }
                }
                else
                {
                    if (moveMySpaceOutOfWay)
                    {
                        mySpace.transform.position -= new Vector3(0, 0, 5f);
                    }
                    if (!mySpace.bounds.Contains(Tracker.ST.player.transform.position))
                    {
                        ClickWithToggleState(true);
                    }
                    if (moveMySpaceOutOfWay)
                    {
                        mySpace.transform.position += new Vector3(0, 0, 5f);
                    }
                }
            }
            else
            {
                if (moveMySpaceOutOfWay)
                {
                    mySpace.transform.position -= new Vector3(0, 0, 5f);
                }
                if (!mySpace.bounds.Contains(Tracker.ST.player.transform.position))
                {
                    ClickWithToggleState(true);
                }
                if (moveMySpaceOutOfWay)
                {
                    mySpace.transform.position += new Vector3(0, 0, 5f);
                }
            }
        }
        if (myPartner)
        {
            // Requires both toggles to be assigned. If either toggle is off, only bothPartnersOff
            // shows, and only both on shows onePartnerOn.
            if (!myToggle.toggleBase.toggleState || !myPartner.myToggle.toggleBase.toggleState)
            {
                onePartnerOn.SetActive(false);
                bothPartnersOff.SetActive(true);
            }
            else if (myToggle.toggleBase.toggleState && myPartner.myToggle.toggleBase.toggleState)
            {
                onePartnerOn.SetActive(true);
                bothPartnersOff.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Works from the current sprite and mirroring, not from onRight. For example, with the target
    /// to the right, x scale 1 and rightLookImage showing, the result is true. With scale -1,
    /// leftLookImage is needed instead.
    /// </summary>
    public bool LookingAtPlayer()
    {
        bool lookingAtPlayer = false;
        if (lookAtObject.transform.position.x >= gameObject.transform.position.x)
        {
            if (checkMyXScale.transform.localScale.x == -1)
            {
                if (mySpriteRenderer.sprite == leftLookImage)
                {
                    lookingAtPlayer = true;
                }
            }
            else
            {
                if (mySpriteRenderer.sprite == rightLookImage)
                {
                    lookingAtPlayer = true;
                }
            }
        }
        else if (lookAtObject.transform.position.x < gameObject.transform.position.x)
        {
            if (checkMyXScale.transform.localScale.x == -1)
            {
                if (mySpriteRenderer.sprite == rightLookImage)
                {
                    lookingAtPlayer = true;
                }
            }
            else
            {
                if (mySpriteRenderer.sprite == leftLookImage)
                {
                    lookingAtPlayer = true;
                }
            }
        }
        return lookingAtPlayer;
    }
    /// <summary>
    /// Issues a click only when the toggle's current state equals toggleCheck, and raises codeInput
    /// just for the duration of that call.
    /// </summary>
    public void ClickWithToggleState(bool toggleCheck)
    {
        if (myToggle.toggleBase.toggleState == toggleCheck)
        {
            myToggle.codeInput = true;
            myToggle.OnMouseDown();
            myToggle.codeInput = false;
        }
    }
}
