/*
 * Java proxy that implements Android's MediaPlayer.OnCompletionListener. When the player finishes,
 * onCompletion asks it for its audio session ID and passes that number to Callback.
 */
using System;
using UnityEngine;

namespace PelviNia.AndroidNativeAudio
{
    public class OnCompletionListener : AndroidJavaProxy
    {
        public Action<int> Callback;

        public OnCompletionListener(Action<int> callback) : base("android.media.MediaPlayer$OnCompletionListener")
        {
            Callback = callback;
        }

        private void onCompletion(AndroidJavaObject mediaPlayer)
        {
            Callback(mediaPlayer.Call<int>("getAudioSessionId"));
        }
    }
}
