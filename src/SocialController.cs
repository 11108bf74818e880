using UnityEngine;
using UnityEngine.PlayerLoop;
using Steamworks;

public class SocialController : MonoBehaviour
{
    /// <summary>
    /// Entry point for achievement updates.
    /// </summary>
    public void UpdateAchievemenmt(string toUpdate)
    {
    }
}
