// Stand-in for Unity's AudioClip and AudioSource (audio module): clips hold their samples (a file's
// clip its format and length: WAV read directly, MP3 through NLayer, OGG through NVorbis), sources
// keep play state and time; no sound is played.
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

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
            if (data == null || values == null || offsetSamples < 0 || offsetSamples * channels + values.Length > data.Length) return false;
            Array.Copy(values, 0, data, offsetSamples * channels, values.Length);
            return true;
        }

        /// <summary>The type a file's extension names (UNKNOWN for others).</summary>
        internal static AudioType TypeOf(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".wav": return AudioType.WAV;
                case ".mp3": return AudioType.MPEG;
                case ".ogg": return AudioType.OGGVORBIS;
                default: return AudioType.UNKNOWN;
            }
        }

        /// <summary>A clip of the audio in data (its samples, channels and rate; the samples are not
        /// decoded), null when data is not audio of that type.</summary>
        internal static AudioClip Read(byte[] data, AudioType type)
        {
            try
            {
                using var s = new MemoryStream(data);
                switch (type)
                {
                    case AudioType.WAV: return Wav(new BinaryReader(s));
                    case AudioType.MPEG:
                        var mp3 = new NLayer.MpegFile(s);
                        return Of((long)Math.Round(mp3.Duration.TotalSeconds * mp3.SampleRate), mp3.Channels, mp3.SampleRate);
                    case AudioType.OGGVORBIS:
                        using (var ogg = new NVorbis.VorbisReader(s, false)) return Of(ogg.TotalSamples, ogg.Channels, ogg.SampleRate);
                    default: return null;
                }
            }
            catch (Exception) { return null; }
        }

        static AudioClip Of(long samples, int channels, int frequency)
        {
            return samples > 0 && channels > 0 && frequency > 0 ? new AudioClip { samples = (int)samples, channels = channels, frequency = frequency } : null;
        }

        /// <summary>RIFF/WAVE: the fmt chunk's format, the data chunk's size in sample frames.</summary>
        static AudioClip Wav(BinaryReader r)
        {
            if (new string(r.ReadChars(4)) != "RIFF") return null;
            r.ReadInt32();
            if (new string(r.ReadChars(4)) != "WAVE") return null;
            int channels = 0, rate = 0, block = 0;
            while (true)
            {
                string id = new string(r.ReadChars(4));
                int size = r.ReadInt32();
                if (id == "data") return block > 0 ? Of(size / block, channels, rate) : null;
                long next = r.BaseStream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    r.ReadInt16();
                    channels = r.ReadInt16();
                    rate = r.ReadInt32();
                    r.ReadInt32();
                    block = r.ReadInt16();
                }
                r.BaseStream.Position = next;
            }
        }

        /// <summary>The clip of an audio file; null when it does not decode.</summary>
        internal static AudioClip FromFile(string file)
        {
            return Read(File.ReadAllBytes(file), TypeOf(file));
        }
    }

    /// <summary>Keeps play state; a playing source's time follows unscaled time from frame to frame.</summary>
    public sealed class AudioSource : Behaviour
    {
        float pos;             // time while not running
        float startedAt = -1f; // Time.unscaledTime at Play/UnPause, -1 while not running
        bool paused;
        AudioClip clipValue;
        float oneShotEnd = -1f;

        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;

        public AudioClip clip
        {
            get { return clipValue; }
            set { Stop(); clipValue = value; }
        }

        /// <summary>True while the clip plays or a one-shot clip would still be sounding.</summary>
        public bool isPlaying { get { Advance(); return startedAt >= 0f || Time.unscaledTime < oneShotEnd; } }

        public float time
        {
            get { Advance(); return startedAt < 0f ? pos : pos + Time.unscaledTime - startedAt; }
            set { pos = clipValue == null ? 0f : Mathf.Clamp(value, 0f, clipValue.length); if (startedAt >= 0f) startedAt = Time.unscaledTime; }
        }

        /// <summary>At the clip's end a looping clip wraps round; another stops with its time back at 0.</summary>
        void Advance()
        {
            if (startedAt < 0f || clipValue == null) return;
            float t = pos + Time.unscaledTime - startedAt;
            if (t < clipValue.length) return;
            pos = loop ? t % clipValue.length : 0f;
            startedAt = loop ? Time.unscaledTime : -1f;
        }

        /// <summary>Plays from the current time (a paused clip resumes; a playing one restarts).</summary>
        public void Play()
        {
            if (clipValue == null) return;
            Advance();
            if (startedAt >= 0f) pos = 0f;
            paused = false;
            startedAt = Time.unscaledTime;
        }

        public void Pause()
        {
            Advance();
            if (startedAt < 0f) return;
            pos = time;
            startedAt = -1f;
            paused = true;
        }

        public void UnPause()
        {
            if (paused) Play();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + clip.length);
        }

        public void Stop()
        {
            pos = 0f;
            startedAt = -1f;
            paused = false;
        }
    }
}
