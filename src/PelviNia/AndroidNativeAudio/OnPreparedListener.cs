/*
 * Java proxy that implements Android's MediaPlayer.OnPreparedListener. When the player is
 * prepared, onPrepared passes its audio session ID to Callback.
 */
using System;
using UnityEngine;

namespace PelviNia.AndroidNativeAudio
{
    public class OnPreparedListener : AndroidJavaProxy
    {
        public Action<int> Callback;

        public OnPreparedListener(Action<int> callback) : base("android.media.MediaPlayer$OnPreparedListener")
        {
            Callback = callback;
        }

        private void onPrepared(AndroidJavaObject mediaPlayer)
        {
            Callback(mediaPlayer.Call<int>("getAudioSessionId"));
        }
    }
}
