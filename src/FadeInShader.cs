using UnityEngine;

//This Script is used on Enemies and Players to FadeIn objects. It makes brief use of a material that allows for transparent sections.
public class FadeInShader : MonoBehaviour {
    //variables for fading in
	public float startingFade;
	public float amountToFadeIn;
	public float fadeSpeed;

    //references
	public SpriteRenderer mySpriteRenderer;
	
	void Update ()
	{
		//fade in the shader
		if (startingFade != amountToFadeIn) {
			// MoveTowards never overshoots amountToFadeIn, so the values become exactly equal and
			// the shader stops being written; at fadeSpeed 2, going from 0 to 1 takes half a
			// second.
			startingFade = Mathf.MoveTowards (startingFade, amountToFadeIn, fadeSpeed * Time.deltaTime);
			// Reading .material gives this renderer its own material instance, so other sprites
			// sharing the material keep their alpha.
			mySpriteRenderer.material.SetFloat (Tracker.ST.gameVariables.fade_ShaderAlpha, startingFade);
		}
	}
}
