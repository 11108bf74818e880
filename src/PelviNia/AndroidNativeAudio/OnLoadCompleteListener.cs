/*
 * Java proxy that implements Android's SoundPool.OnLoadCompleteListener. Each onLoadComplete
 * passes only the sample ID to Callback and drops the pool object and the status code.
 */
using System;
using UnityEngine;

namespace PelviNia.AndroidNativeAudio
{
    public class OnLoadCompleteListener : AndroidJavaProxy
    {
        public Action<int> Callback;

        public OnLoadCompleteListener(Action<int> callback) : base("android.media.SoundPool$OnLoadCompleteListener")
        {
            Callback = callback;
        }

        private void onLoadComplete(AndroidJavaObject soundPool, int sampleId, int status)
        {
            Callback(sampleId);
        }
    }
}
