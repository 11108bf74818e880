/*
 * Holds a Java media player object with its integer ID, a play-in-background flag and two
 * pause-state flags. The constructor stores the first three arguments and sets IsAllPaused and
 * WasPlaying to false.
 */
using UnityEngine;

namespace PelviNia.AndroidNativeAudio
{
    public class AndroidMediaPlayer
    {
        public AndroidJavaObject AndroidJavaObject;
        public int ID;
        public bool PlayInBackground;
        public bool IsAllPaused;
        public bool WasPlaying;

        public AndroidMediaPlayer(AndroidJavaObject androidJavaObject, int id, bool playInBackground)
        {
            AndroidJavaObject = androidJavaObject;
            ID = id;
            PlayInBackground = playInBackground;
            IsAllPaused = false;
            WasPlaying = false;
        }
    }
}
