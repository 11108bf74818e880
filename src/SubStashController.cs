using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class SubStashController : MonoBehaviour {

	public StashController myParentStashC;

	//so that we can get the Offscreen events working
	public void OnBecameVisible() {
		// Unity sends visibility callbacks only to objects with a renderer, so this child forwards
		// them; myParentStashC must be assigned or both calls throw.
		myParentStashC.OnBecameVisible();
	}

	public void OnBecameInvisible() {
		myParentStashC.OnBecameInvisible();
	}

}
