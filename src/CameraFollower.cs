using UnityEngine;

public class CameraFollower : MonoBehaviour
{
    //This locks a vector of a single camera to it, for blurring backgrounds

    public Transform thisFollower;

    public float followOffset = 1f;
    public float backDistance;
   
   
    void Update()
    {
        // Dividing by followOffset gives parallax: 2 puts camera (10, 6) at (5, 3). Keep it
        // non-zero.
        thisFollower.position = new Vector3(Tracker.ST.camera.transform.position.x / followOffset,
            Tracker.ST.camera.transform.position.y / followOffset,
            backDistance) ;
    }
}
