/*
 * Places a droplet at a random point within the camera view and moves it four units straight down
 * at dropSpeed, destroying it on arrival.
 */
using UnityEngine;

public class CaveDroplet : MonoBehaviour {

	public Vector3 pos;
	public int dropSpeed;
	
	// Use this for initialization
	void Start () {
	    // Storing this as a Vector2 drops z, so the droplet starts at z 0.
	    Vector2 pos = Tracker.ST.cameraController.thisCamera.ViewportToWorldPoint(new Vector2(Random.value, Random.value));
		transform.position = pos;
		this.pos = new Vector3(transform.position.x, transform.position.y - 4, 0);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// This check stops the droplet while time scale is zero.
		if (Time.timeScale == 0)
		{
			return;
		}
		
		transform.position = Vector3.MoveTowards(transform.position, pos, Time.deltaTime * dropSpeed);
		// MoveTowards lands exactly on the target, so an exact comparison works.
		if(transform.position.y == pos.y)
		{
			Destroy(gameObject);
		}

	}
}
