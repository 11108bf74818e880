/*
 * Each frame places this object at the camera position divided by parallaxDistance, plus offset.
 * With a distance of 4, a camera at x 8 puts it at x 2.
 */
using UnityEngine;

public class ParallaxController : MonoBehaviour
{
    public Transform playerPosition;
    public float parallaxDistance;
    public Transform myPosition;
    public Vector3 offset;

    public void Start()
    {
        playerPosition = Tracker.ST.camera.transform;
    }

    void Update()
    {
        myPosition.position = playerPosition.position / parallaxDistance + offset;

    }
}
