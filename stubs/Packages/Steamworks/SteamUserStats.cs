// Stand-in for the Steamworks.NET package: user stats and achievements. The Steam client is not
// running here, so every call fails (returns false) and nothing is granted or stored.
namespace Steamworks
{
    public static partial class SteamUserStats
    {
        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            return false;
        }
    }
}
