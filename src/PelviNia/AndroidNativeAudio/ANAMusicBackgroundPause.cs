/*
 * Passes Unity's OnApplicationPause message, with its paused flag, to the static
 * ANAMusic.OnApplicationPause.
 */
using UnityEngine;

namespace PelviNia.AndroidNativeAudio
{
    public class ANAMusicBackgroundPause : MonoBehaviour
    {
        private void OnApplicationPause(bool isPaused)
        {
            ANAMusic.OnApplicationPause(isPaused);
        }
    }
}
