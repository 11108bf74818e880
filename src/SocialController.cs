/*
 * Offers UpdateAchievemenmt, which takes a string and has an empty body.
 */
using UnityEngine;

public class SocialController : MonoBehaviour
{
    public void UpdateAchievemenmt(string toUpdate)
    {
    }
}
