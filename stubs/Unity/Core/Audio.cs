// Stand-in for Unity's AudioClip and AudioSource (audio module): clips hold their samples, sources keep play state; no sound is played.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        /// <summary>Copies interleaved samples in at a sample offset; false when they do not fit.</summary>
        public bool SetData(float[] values, int offsetSamples)
        {
            if (values == null || offsetSamples < 0 || offsetSamples * channels + values.Length > data.Length) return false;
            System.Array.Copy(values, 0, data, offsetSamples * channels, values.Length);
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float oneShotEnd = -1f;

        public float volume { get; set; } = 1f;

        /// <summary>True while a one-shot clip would still be sounding.</summary>
        public bool isPlaying { get { return Time.unscaledTime < oneShotEnd; } }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + clip.length);
        }
    }
}
