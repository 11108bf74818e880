using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Destroys a floating combat popup once either its text or its icon animation has played through.
/// </summary>
public class CombatTextRiser : MonoBehaviour
{
    public Animator combatTextAnimator;
    public Animator combatIconAnimator;

    public Text combatText;

    // Start is called before the first frame update
    void Start()
    {
        AnimatorClipInfo[] m_CurrentClipInfo = combatTextAnimator.GetCurrentAnimatorClipInfo(0);
    }

    // Update is called once per frame
    void Update()
    {
        // A normalizedTime of 1 or more means layer 0's current state has finished at least once.
        // A looping clip would still reach this point.
        if(combatTextAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f || combatIconAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
        {
            Destroy(gameObject);
        }
    }

    public void SetText(string popup_text)
    {
        combatText.text = popup_text;
    }
}
