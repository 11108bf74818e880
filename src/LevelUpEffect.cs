using UnityEngine;
using UnityEngine.UI;

//controls the visuals on the attack toast indicators in the upper right corner
public class LevelUpEffect : MonoBehaviour {
    //hide object on complete for later usage
    public bool destroyOnEnd = true;

    //interpolate between starting and ending scale sizes
    public float startScale;
	public float endScale;

    //speed values for transitions
	public float rotateSpeed = 2;
	public float scaleSpeed = 5;
	public float rotateNum;

    //controls object scaling and toggles external transition
    public bool increase = true;

    void Start () 
    {
        //log inital scale
        startScale = transform.localScale.x;
    }

    void Update () 
    {
        if (increase == true) {
            //resize until end value
            if (startScale < endScale) {
                transform.localScale = new Vector3 (startScale, startScale, 1);
                // The lerp factor uses timeScale, not deltaTime, so the approach to 1 degree per
                // frame does not depend on frame rate and stops when the game is paused.
                rotateNum = Mathf.Lerp (rotateNum, 1.0f, Time.timeScale * rotateSpeed);
                // Growth is proportional to the square of the scale, so it accelerates: at scale 1
                // with scaleSpeed 5 it grows about 5 per second, at scale 2 about 20. A start
                // scale of 0 never grows.
                startScale += startScale * startScale * (scaleSpeed * Time.deltaTime);
                transform.Rotate (new Vector3 (0, 0, rotateNum));
            }
            //destruciton routine 
            else if (destroyOnEnd == true) {
                Destroy (gameObject);
            }
        }
        //same as previous but in reverse
        else {
            if (startScale > endScale) {
                transform.localScale = new Vector3 (startScale, startScale, 1);
                rotateNum = Mathf.Lerp (rotateNum, 1.0f, Time.timeScale * rotateSpeed);
                // Shrinking is linear, unlike the squared growth above.
                startScale -= scaleSpeed * Time.deltaTime;
                print (startScale);
                transform.Rotate (new Vector3 (0, 0, rotateNum));
            } else if (destroyOnEnd == true) {
                Destroy (gameObject);
            }
        }
    }
}
