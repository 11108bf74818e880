/*
 * Moves and turns a 2D object each frame from joystick input, keeping it upright and pointing
 * along the stick direction on the XY plane.
 */
using UnityEngine;

public class Player2DExample : MonoBehaviour
{
	public Joystick joystick;
	public float moveSpeed = 8f;

	// Update is called once per frame
	void Update ()
	{
		Vector3 dir = Vector3.right * joystick.Horizontal + Vector3.up * joystick.Vertical;
		// A centred stick gives a zero vector, and skipping it keeps the last facing.
		if (dir != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(Vector3.forward, dir);
			transform.Translate(dir * moveSpeed * Time.deltaTime, Space.World);
		}
	}
}
