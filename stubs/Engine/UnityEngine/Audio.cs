// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener, AudioType): nothing is heard, but clips hold samples and sources keep play state and time with the frame loop.
using System;
using System.Text;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public class AudioClip : Object
    {
        float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        // A clip of a WAV file's samples (PCM of 8, 16, 24 or 32 bits, or float); no samples when the bytes hold no WAV.
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            var clip = new AudioClip { name = name };
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE") return clip;
            int format = 0, bits = 0;
            for (int at = 12; at + 8 <= bytes.Length;)
            {
                string id = Encoding.ASCII.GetString(bytes, at, 4);
                int size = BitConverter.ToInt32(bytes, at + 4), body = at + 8;
                if (id == "fmt " && size >= 16 && body + size <= bytes.Length)
                {
                    format = BitConverter.ToUInt16(bytes, body);
                    if (format == 0xFFFE && size >= 26) format = BitConverter.ToUInt16(bytes, body + 24); // extensible: the sub-format's tag
                    clip.channels = Math.Max(1, (int)BitConverter.ToUInt16(bytes, body + 2));
                    clip.frequency = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToUInt16(bytes, body + 14);
                }
                else if (id == "data" && bits % 8 == 0 && bits > 0)
                {
                    int width = bits / 8, count = Math.Max(0, Math.Min(size, bytes.Length - body)) / width;
                    clip.data = new float[count - count % clip.channels];
                    for (int i = 0; i < clip.data.Length; i++) clip.data[i] = Sample(bytes, body + i * width, bits, format == 3);
                    clip.samples = clip.data.Length / clip.channels;
                    return clip;
                }
                at = body + size + (size & 1);
            }
            return clip;
        }

        static float Sample(byte[] b, int at, int bits, bool isFloat)
        {
            if (isFloat) return bits == 64 ? (float)BitConverter.ToDouble(b, at) : BitConverter.ToSingle(b, at);
            switch (bits)
            {
                case 8: return (b[at] - 128) / 128f;
                case 16: return BitConverter.ToInt16(b, at) / 32768f;
                case 24: return (b[at] | b[at + 1] << 8 | (sbyte)b[at + 2] << 16) / 8388608f;
                default: return BitConverter.ToInt32(b, at) / 2147483648f;
            }
        }

        // data holds interleaved samples; offsetSamples counts sample frames.
        public bool GetData(float[] buffer, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (start < 0 || start > data.Length) return false;
            // Copies only up to the clip's end and leaves the rest of buffer as it was, while
            // Unity wraps around and fills the rest from the clip's start.
            Array.Copy(data, start, buffer, 0, Math.Min(buffer.Length, data.Length - start));
            return true;
        }
        public bool SetData(float[] buffer, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (start < 0 || start > data.Length) return false;
            Array.Copy(buffer, 0, data, start, Math.Min(buffer.Length, data.Length - start));
            return true;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        bool playing, paused;
        float position, oneShotLeft;
        System.Func<bool> tick;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }

        public bool isPlaying => playing || oneShotLeft > 0f;
        public float time
        {
            get => position;
            set => position = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f;
        }

        // Play restarts a playing clip, resumes a paused one, and otherwise starts from time (0 after Stop or the end).
        public void Play()
        {
            if (playing) position = 0f;
            playing = clip != null;
            paused = false;
            Hook();
        }
        public void Pause() { if (playing) { playing = false; paused = true; } oneShotLeft = 0f; }
        public void UnPause() { if (paused) { paused = false; playing = true; Hook(); } }
        public void Stop() { playing = paused = false; position = 0f; oneShotLeft = 0f; }

        public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }
        /// <summary>
        /// volumeScale is ignored, where Unity scales the one-shot's loudness by it; here a
        /// one-shot only keeps isPlaying true for the clip's length, counted in unscaled time.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot == null) return;
            oneShotLeft = Math.Max(oneShotLeft, oneShot.length);
            Hook();
        }

        void Hook() { FrameClock.Add(tick ??= Tick); }

        bool Tick()
        {
            if (this == null) return false;
            if (AudioListener.pause && !ignoreListenerPause) return isPlaying;
            float dt = Time.unscaledDeltaTime * pitch;
            if (oneShotLeft > 0f) oneShotLeft = Math.Max(0f, oneShotLeft - Time.unscaledDeltaTime);
            if (playing)
            {
                float len = clip != null ? clip.length : 0f;
                position += dt;
                if (position >= len)
                {
                    if (loop && len > 0f) position %= len;
                    else { playing = false; position = 0f; }
                }
            }
            return isPlaying;
        }
    }
}
