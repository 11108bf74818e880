/*
 * Starts the sway animation on layer 0 at a random normalized time, desynchronizing instances.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimationOffseter : MonoBehaviour {
	public Animator anim;
	public float randomOffset;

	void Start () {
		randomOffset = Random.Range(0.0f, 1.0f);
		anim.Play("Miala_Tentacle_1_Sway", 0, randomOffset);	
	}
	

	void Update () {
		
	}
}
