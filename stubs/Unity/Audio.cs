// Stand-in for UnityEngine (Unity engine): AudioClip and AudioSource, the speaker. Each sound played
// is written as a WAV file under played/ in the working folder.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum AudioRolloffMode { Linear }

    public sealed class AudioClip : Object
    {
        private float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip
        {
            name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels],
        };

        /// Interleaved samples written from sample frame `offsetSamples` on
        public bool SetData(float[] values, int offsetSamples)
        {
            int start = offsetSamples * channels, n = Math.Min(values.Length, data.Length - start);
            if (n < 0) return false;
            Array.Copy(values, 0, data, start, n);
            return true;
        }

        /// 16-bit PCM WAV of the frames from `fromFrame` on, scaled by `volume`
        internal void WriteWav(string path, int fromFrame, float volume)
        {
            var pcm = data.Skip(Math.Max(0, fromFrame) * channels).ToArray();
            using var w = new BinaryWriter(File.Create(path));
            int bytes = pcm.Length * 2;
            w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVE".ToCharArray());
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)channels);
            w.Write(frequency); w.Write(frequency * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(bytes);
            foreach (var s in pcm) w.Write((short)Math.Round(Mathf.Clamp(s * volume, -1f, 1f) * 32767f));
        }
    }

    public class AudioSource : Behaviour
    {
        private static int played;
        private float playhead, startedAt, endsAt = float.NegativeInfinity;

        /// <summary>
        /// playOnAwake is only stored: no code here starts the clip when the object awakes, unlike
        /// Unity, which plays the clip on awake when this is true.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        /// <summary>
        /// spatialBlend, rolloffMode, the distances, dopplerLevel and outputAudioMixerGroup are
        /// only stored: the WAV written is scaled by volume alone. Unity applies these settings
        /// when it mixes the sound.
        /// </summary>
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioClip clip { get; set; }
        /// A looping source plays its clip over and over until Stop
        public bool loop { get; set; }
        /// True for the rest of the clip's length in game time after Play, until Stop when looping
        public bool isPlaying => Time.time < endsAt;
        public float time
        {
            get => !isPlaying ? playhead : loop ? (playhead + Time.time - startedAt) % clip.length : playhead + (Time.time - startedAt);
            set { playhead = value; startedAt = Time.time; }
        }

        public void Play()
        {
            if (clip == null) return;
            startedAt = Time.time;
            endsAt = loop ? float.PositiveInfinity : startedAt + clip.length - playhead;
            Write(clip, (int)(playhead * clip.frequency), 1f);
        }

        public void Stop()
        {
            endsAt = float.NegativeInfinity;
            playhead = 0f;
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            if (oneShot != null) Write(oneShot, 0, volumeScale);
        }

        private static void Write(AudioClip c, int fromFrame, float volume)
        {
            Directory.CreateDirectory("played");
            var file = $"{++played:D3}_{string.Join("_", c.name.Split(Path.GetInvalidFileNameChars()))}.wav";
            c.WriteWav(Path.Combine("played", file), fromFrame, volume);
            Console.WriteLine($"[audio] {c.name} -> played/{file}");
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
