using UnityEngine;

//small script used on Loot popups to make them spin slightly
public class RotateObject : MonoBehaviour {

    public float rotationRate = 0.1f;
    
	void Start () {
		
	}
    
	void Update () {
        // The rate is per frame, not per second, so spin speed follows frame rate.
        transform.Rotate(0, 0, rotationRate, Space.World);
    }
}
