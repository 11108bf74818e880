/*
 * Shakes the object this script sits on for a given time and starts a gamepad rumble. The static
 * Shake entry point stops any running shake on the first registered instance and starts a fresh
 * cShake coroutine. Each frame, that coroutine moves the object to a random offset around a base
 * point in the x-y plane. In combat, the object then returns to its pre-shake position.
 */
using System.Collections;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
	Vector3 originalPosition;
	Vector3 newPosition;
	bool shaking;
	public Vector3 shakeVector;

	public static CameraShake shakeInstance;
	public int skipFrames;

	public CameraShake thisShake;

	void Awake()
	{
		// Only the first instance to wake becomes the shared target, so Shake needs that instance
		// to have run Awake.
		if (shakeInstance == null)
		{
			shakeInstance = this;
			thisShake = shakeInstance;
		}

	}

	public static void Shake(float duration, float amount)
	{
		shakeInstance.StopAllCoroutines();
		shakeInstance.StartCoroutine(shakeInstance.cShake(duration, amount));
		if (Tracker.ST.uiJoystickController.thisGamePad != null)
		{
			Tracker.ST.uiJoystickController.thisGamePad.SetMotorSpeeds(0.123f, 0.234f);
		}
	}

	public IEnumerator cShake(float duration, float amount)
	{

		// Lower frame rates give a larger amplitude: at 60 fps this gives 2, then 1, and a
		// multiplier of 1; at 30 fps it gives 1, then 2, and a multiplier of 1.2; below about 20
		// fps it gives 0, then 3, and a multiplier of 1.8.
		skipFrames = Mathf.Clamp(Mathf.RoundToInt(1 / Time.deltaTime / 30), 0, 2);
		skipFrames = Mathf.Abs(skipFrames - 3);

		float endTime = Time.time + duration;
		// A shake cut short by StopAllCoroutines leaves shaking set, so the base captured by the
		// first shake is kept.
		if (!shaking)
		{
			originalPosition = transform.localPosition;
		}
		shaking = true;
		while (Time.time < endTime)
		{
			if(SceneController.sceneController.inCombat)
			{
				newPosition = originalPosition + Random.insideUnitSphere * (amount * Mathf.Clamp(skipFrames * 0.6f, 1f, 3f));

				// Keeping z fixed confines the jitter to the screen plane.
				newPosition[2] = originalPosition[2];

				transform.localPosition = newPosition;
			}
			else
			{
				newPosition = Tracker.ST.camera.transform.position + Random.insideUnitSphere * (amount * Mathf.Clamp(skipFrames * 0.6f, 1f, 3f));

				newPosition[2] = Tracker.ST.camera.transform.position[2];

				transform.localPosition = newPosition;
			}
			duration -= Time.deltaTime;

			yield return null;
		}

		if (Tracker.ST.uiJoystickController.thisGamePad != null)
		{
			Tracker.ST.uiJoystickController.thisGamePad.ResetHaptics();
		}
		shaking = false;


		// Outside combat the object is left at its last jittered position.
		if(SceneController.sceneController.inCombat)
		{
			transform.localPosition = originalPosition;
		}
	}

}
