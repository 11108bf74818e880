/*
 * Moves an object each frame across the XZ ground plane from joystick input and turns it to face
 * the stick direction.
 */
using UnityEngine;

public class Player3DExample : MonoBehaviour
{
	public Joystick joystick;
	public float moveSpeed = 8f;

	// Update is called once per frame
	void Update ()
	{
		Vector3 dir = Vector3.right * joystick.Horizontal + Vector3.forward * joystick.Vertical;
		// Skipping a centred stick keeps the last facing.
		if (dir != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(dir);
			transform.Translate(dir * moveSpeed * Time.deltaTime, Space.World);
		}
	}
}
