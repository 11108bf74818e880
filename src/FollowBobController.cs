/*
 * Keeps a sprite bobbing around a parent sprite. Each frame it lerps toward the parent's position
 * plus upVec or downVec and switches direction near each end. While camping or in combat it also
 * pulls the parent toward its owner. All motion uses unscaled time, so it keeps moving when
 * Time.timeScale changes.
 */
using UnityEngine;

public class FollowBobController : MonoBehaviour
{
    public string myItemPrefabName = "";

    public SpriteRenderer mySpriteRenderer;
    public bool bobUp;
    public bool bobDown = true;
    public float bobUpSpeed = 0.65f;
    public float bobDownSpeed = 1f;

    public Vector3 upVec;
    public Vector3 downVec;
    public bool lerpTo;
    public float lerpSpeed = 1f;

    public EntityController myOwner;
    public SpriteRenderer myParent;
    public float accelerationReducer = 1f;

    public TrailRenderer myTR;

    // Update is called once per frame
    void Update()
    {
        if (bobUp)
        {
            // Lerp with a per-frame fraction covers most of the gap early and slows down as it
            // nears the target.
            gameObject.transform.position = Vector3.Lerp(transform.position, myParent.transform.position + upVec, Time.unscaledDeltaTime * bobUpSpeed * accelerationReducer);
        }
        else if (bobDown)
        {
            gameObject.transform.position = Vector3.Lerp(transform.position, myParent.transform.position + downVec, Time.unscaledDeltaTime * bobDownSpeed * accelerationReducer);
        }

        if (gameObject.transform.position.y >= myParent.transform.position[1] + upVec[1] - 0.02f)
        {
            bobDown = true;
            bobUp = false;
            // After a turnaround the step drops to 1 percent, then climbs back toward 1 at a rate
            // of 1 per real second, taking about 0.99 seconds to recover. If the sprite has
            // already passed the end, full speed is kept instead.
            accelerationReducer = 0.01f;
            if (gameObject.transform.position.y > myParent.transform.position[1] + upVec[1])
            {
                accelerationReducer = 1f;
            }
        }

        if (gameObject.transform.position.y <= myParent.transform.position[1] + downVec[1] + 0.02f)
        {
            bobUp = true;
            bobDown = false;
            accelerationReducer = 0.01f;
            if (gameObject.transform.position.y < myParent.transform.position[1] + downVec[1])
            {
                accelerationReducer = 1f;
            }
        }
        accelerationReducer = Mathf.MoveTowards(accelerationReducer, 1, Time.unscaledDeltaTime);

        if (myParent)
        {
            if (Tracker.ST.toggleLight.camping || SceneController.sceneController.inCombat)
            {
                int modFactor = 1;
                if (SceneController.sceneController.inCombat)
                {
                    modFactor = 3;
                }
                int compensatePos = 1;
                if (myOwner.mySpriteRenderer.flipX)
                {
                    compensatePos = -1;
                }
                // The parent is pulled to a point 0.25 units beside the owner, on the side set by
                // the owner's flipX. It moves at 1 unit per second, or 3 in combat.
                myParent.transform.position = Vector3.MoveTowards(myParent.transform.position, myOwner.transform.position - new Vector3(0.25f * compensatePos, 0f, 0f), Time.unscaledDeltaTime * modFactor);
            }
        }
        if (myTR)
        {
            // Matching the owner's sorting order keeps the trail drawn at the same layer depth as
            // the owner.
            myTR.sortingOrder = myOwner.mySpriteRenderer.sortingOrder;
        }
    }
}
