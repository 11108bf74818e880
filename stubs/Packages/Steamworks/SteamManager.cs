// Stand-in for the Steamworks.NET package's SteamManager script: the Steam client is not running,
// so it never initializes.
using UnityEngine;

public partial class SteamManager : MonoBehaviour
{
    public static bool Initialized
    {
        get { return false; }
    }
}
