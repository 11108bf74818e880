// Stand-in for the Unity engine: AudioSource. Nothing sounds; it holds its settings and plays by the
// clock: isPlaying stays true after Play until Stop, or until the clip's length has passed at its pitch
// (in unscaled time) unless it loops.
using System;

namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        public AudioClip clip;

        public float volume = 1f;

        public float pitch = 1f;

        public bool loop;

        public float spatialBlend;

        public float reverbZoneMix = 1f;

        bool playing;
        bool paused;
        // Position in the clip at the unscaled time `since`.
        float position;
        float since;

        public bool isPlaying
        {
            get
            {
                Advance();
                return playing && !paused && isActiveAndEnabled;
            }
        }

        public float time
        {
            get
            {
                Advance();
                return position;
            }
            set
            {
                Advance();
                position = Math.Max(value, 0f);
            }
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            Advance();
            if (playing)
            {
                position = 0f;
            }
            playing = true;
            paused = false;
            since = Time.unscaledTime;
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
        }

        public void Pause()
        {
            Advance();
            paused = playing;
        }

        public void UnPause()
        {
            Advance();
            paused = false;
        }

        void Advance()
        {
            float now = Time.unscaledTime;
            if (playing && !paused)
            {
                float length = clip != null ? clip.length : 0f;
                position += (now - since) * pitch;
                if (loop && length > 0f)
                {
                    position %= length;
                }
                else if (position >= length || position < 0f)
                {
                    playing = false;
                    position = 0f;
                }
            }
            since = now;
        }
    }
}
