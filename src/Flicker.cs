using UnityEngine;
using UnityEngine.UI;

//used on Giant Tentacles in the Varin ORB
public class Flicker : MonoBehaviour {
    //related to flicker interval main interval controls how long the show and hide state endure for.
    //sub interval controls the gradient of the fade in.
    public float mainInterval = 5;
    public float mainIntervalMin = 1;
    public float mainIntervalMax = 5;
    public float subInterval = 0.1f;
    public float subIntervalMin = 0.01f;
    public float subIntervalMax = 0.1f;

    //upper bound of the random flicker alpha
    public float flickerMax = 1f;

    //references
    public SpriteRenderer mySpriteRenderer;
	public SpriteRenderer myShadowSpriteRenderer;

	//variables related to flicker interval
	public float currentMainInterval;
	public float currentSubInterval;
	public bool active;
	public float flickerMin;

	//some unique circumstances needed this fix to make a cleaner overall effect
    public bool isCharacter = true;

	//flip values to create initial interval
	void Start ()
	{
		// Both intervals are randomised at start so several flickering objects do not toggle in
		// sync.
		mainInterval = Random.Range (mainIntervalMin, mainIntervalMax);
		subInterval = Random.Range (subIntervalMin, subIntervalMax);
	
		currentMainInterval = mainInterval;
		currentSubInterval = subInterval;
	}

		void Update ()
		{
		//wait for the main interval to finish
		currentMainInterval -= 1 * Time.deltaTime;
		if (currentMainInterval <= 0) {
			// Each expiry of the main interval toggles between flickering and idle; when it turns
			// idle the last random alpha stays until ResetState is called.
			active = !active;

			//flip values
			mainInterval = Random.Range (mainIntervalMin, mainIntervalMax);
			subInterval = Random.Range (subIntervalMin, subIntervalMax);

			currentMainInterval = mainInterval;
			currentSubInterval = subInterval;
		}

		//activate modification
		if (active) {
			//activate modification over a random interval
			currentSubInterval -= 1 * Time.deltaTime;
			// While active, a new random alpha is picked every sub interval, e.g. between 0.01 and
			// 0.1 seconds.
			if (currentSubInterval <= 0) {
				//reset modification interval
				subInterval = Random.Range (subIntervalMin, subIntervalMax);
				currentSubInterval = subInterval;

				//toggle modification, and keep same colour except for alpha
				if (!isCharacter) {
					// This branch overwrites RGB with white, so any tint on the sprite is lost.
					mySpriteRenderer.color = new Color (1, 1, 1, Random.Range (flickerMin, flickerMax));
				} else {
                    //this must be used because a material must be used to make the Shader work
					mySpriteRenderer.material.SetFloat (Tracker.ST.gameVariables.fade_ShaderAlpha, Random.Range (flickerMin, flickerMax));
				}
			}
		}
	}

	public void ResetState ()
	{
		if (!isCharacter) {
			//assume object is overlay and sprite renderers
			mySpriteRenderer.color = new Color (1, 1, 1, 1);
		} else {
			mySpriteRenderer.material.SetFloat (Tracker.ST.gameVariables.fade_ShaderAlpha, 1);
		}
	}

	public void DestroyMe ()
	{
		// Only this component is removed; the sprite keeps whatever alpha it last had unless
		// ResetState ran first.
		Destroy (this);
    }
}
