// Stand-in for the Unity engine: AudioSettings and AudioConfiguration, holding the configuration.
namespace UnityEngine
{
    public partial struct AudioConfiguration
    {
        public int dspBufferSize;
    }

    public sealed partial class AudioSettings
    {
        static AudioConfiguration configuration = new AudioConfiguration { dspBufferSize = 1024 };

        public static AudioConfiguration GetConfiguration()
        {
            return configuration;
        }

        /// <summary>
        /// Always gives true here; Unity restarts audio output, which can fail.
        /// </summary>
        public static bool Reset(AudioConfiguration config)
        {
            configuration = config;
            return true;
        }
    }
}
