/*
 * Each frame, copies imageToMatch's sprite onto an optional renderer, mask and UI image. It can
 * also copy the flip and enabled state, and reposition this object from the sprite's pivot. The
 * lateUpdate flag picks whether Update or LateUpdate does the copying, never both.
 */
using UnityEngine;
using UnityEngine.UI;

//Used on Tentacles to enact a Cyclic movement between two makeups of the Tentacle sprite
public class MatchSprites : MonoBehaviour {
    //references
    public SpriteRenderer mainSpriteRenderer;
	public SpriteMask mainSpriteMask;

	public SpriteRenderer imageToMatch;
	public Image canvasImageToMatch;

    //make tentacles overlay seemlessly
    public bool overridePivot = false;

    //enable/disable matching options
	public bool macthFlip;
	public bool matchEnabled;

    //control update interval, makes certain matching look cleaner
    public bool lateUpdate = false;
	
	void Start ()
	{
	}
	
    void Update ()
    {
        if (!lateUpdate)
        {
            MatchLayers();
        }
        else
        {
            return;
        }
    }

    void LateUpdate ()
    {
        if (lateUpdate)
        {
            MatchLayers();
        }
        else
        {
            return;
        }
    }

    //match planes
	public void MatchLayers () {
		// While imageToMatch is unset, nothing is copied, including flip and enabled state.
		if (!imageToMatch)
			return;

		if (mainSpriteRenderer != null) {
			mainSpriteRenderer.sprite = imageToMatch.sprite;
		}
		if (mainSpriteMask != null) {
			mainSpriteMask.sprite = imageToMatch.sprite;
		}

		if (canvasImageToMatch != null) {
			canvasImageToMatch.sprite = imageToMatch.sprite;
		}

		if (overridePivot == true) {
			float adjustedAdjustment = 0;

			if (imageToMatch.sprite.bounds.size.x > 1) {
				adjustedAdjustment = 0.5f;
			}

			int flip = 1;
			// Divides the pixel pivot by 32 and subtracts 0.5, e.g. pivot (48,16) gives (1.0, 0.0)
			// on a sprite at most 1 unit wide, or (0.5, 0.0) on a wider one.
			Vector3 v3 = new Vector3 ((imageToMatch.sprite.pivot.x / 32 - 0.5f - adjustedAdjustment) * flip, imageToMatch.sprite.pivot.y / 32 - 0.5f, 0);
			// Only the x offset is mirrored when the source sprite is flipped.
			if (imageToMatch.flipX) {
				v3 [0] *= -1;
			}
			transform.localPosition = v3;
		}

		if (macthFlip == true) {
			mainSpriteRenderer.flipX = imageToMatch.flipX;
		}

		if (matchEnabled == true) {
			mainSpriteRenderer.enabled = imageToMatch.enabled;
		}	
	}
}
