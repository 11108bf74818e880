using UnityEngine;

/// <summary>
/// The chat bubble over an NPC. PlayerController sets alphaTarget to 1 while the NPC is near the
/// player and to 0 otherwise; the bubble's alpha follows it here.
/// </summary>
public class NearFadeController : MonoBehaviour
{
    public SpriteRenderer mySR;
    public float alphaTarget;
    public float fadeSpeed = 2f;

    void Update()
    {
        // MoveTowards never overshoots, so at fadeSpeed 2 a full fade takes half a second.
        if (mySR && mySR.color.a != alphaTarget)
        {
            mySR.color = new Color(mySR.color.r, mySR.color.g, mySR.color.b, Mathf.MoveTowards(mySR.color.a, alphaTarget, fadeSpeed * Time.deltaTime));
        }
    }
}
