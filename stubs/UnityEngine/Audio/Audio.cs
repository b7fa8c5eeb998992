// Stand-in for the Unity engine: audio. Nothing is heard; AudioSource keeps its settings and a play
// position that advances with the frame, and one-shots are counted for the host.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public enum AudioSourceCurveType { CustomRolloff }

    public sealed class AudioClip : Object
    {
        internal static readonly string[] ResourceExtensions = { ".wav" };

        private AudioClip(float length) { this.length = length; }

        public float length { get; }

        // The length comes from the RIFF/WAVE header: the data chunk's bytes over the fmt chunk's frame rate.
        internal static AudioClip FromResourceFile(string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            int channels = 0, rate = 0, bits = 0;
            long dataBytes = -1;
            if (bytes.Length >= 12 && Tag(bytes, 0) == "RIFF" && Tag(bytes, 8) == "WAVE")
            {
                for (long at = 12; at + 8 <= bytes.Length;)
                {
                    long size = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan((int)at + 4));
                    int body = (int)at + 8;
                    string id = Tag(bytes, (int)at);
                    if (id == "fmt " && size >= 16 && body + 16 <= bytes.Length)
                    {
                        channels = BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(body + 2));
                        rate = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(body + 4));
                        bits = BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(body + 14));
                    }
                    else if (id == "data") dataBytes = Math.Min(size, bytes.Length - body);
                    at = body + size + (size & 1);
                }
            }
            if (channels <= 0 || rate <= 0 || bits <= 0 || dataBytes < 0)
            {
                Debug.LogError($"Could not read '{file}' as a PCM WAVE file.");
                return null;
            }
            return new AudioClip((float)(dataBytes / ((double)channels * ((bits + 7) / 8) * rate)));
        }

        private static string Tag(byte[] bytes, int at) => Encoding.ASCII.GetString(bytes, at, 4);
    }

    public class AudioListener : Behaviour
    {
        static AudioListener() => Runtime.Resetting += () => { volume = 1f; pause = false; };

        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float lowpassResonanceQ { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        // The sources started and not yet stopped (paused ones too), advanced at the start of each frame.
        private static readonly HashSet<AudioSource> s_Playing = new(ReferenceEqualityComparer.Instance);

        static AudioSource()
        {
            Runtime.FrameStarted += AdvanceAll;
            Runtime.Resetting += s_Playing.Clear;
        }

        private AudioClip m_Clip;
        private float m_Volume = 1f, m_Pitch = 1f, m_Time;
        private bool m_Paused;
        private readonly List<(AudioSourceCurveType type, AnimationCurve curve)> m_Curves = new();
        internal int m_OneShots;

        public AudioClip clip
        {
            get => m_Clip;
            set
            {
                if (m_Clip == value) return;
                Stop();
                m_Clip = value;
            }
        }

        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public int priority { get; set; } = 128;
        public float reverbZoneMix { get; set; } = 1f;

        /// <summary>The play position in seconds; setting it seeks within the clip.</summary>
        public float time
        {
            get => m_Time;
            set => m_Time = m_Clip ? Mathf.Clamp(value, 0f, m_Clip.length) : 0f;
        }

        public bool isPlaying => !m_Paused && s_Playing.Contains(this);

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            m_Curves.RemoveAll(c => c.type == type);
            m_Curves.Add((type, curve));
        }

        private bool CanPlay()
        {
            if (enabled && gameObject.activeInHierarchy) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        // Plays from the set time; restarts a source that is playing; resumes a paused one.
        public void Play()
        {
            if (!CanPlay() || !m_Clip) return;
            if (isPlaying) m_Time = 0f;
            m_Paused = false;
            s_Playing.Add(this);
        }

        public void Stop()
        {
            s_Playing.Remove(this);
            m_Paused = false;
            m_Time = 0f;
        }

        public void Pause()
        {
            if (s_Playing.Contains(this)) m_Paused = true;
        }

        public void UnPause() => m_Paused = false;

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!clip)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!CanPlay()) return;
            m_OneShots++;
        }

        private void OnEnable()
        {
            if (playOnAwake && m_Clip && !isPlaying) Play();
        }

        private void OnDisable() => Stop();

        // Audio runs on unscaled time; a paused listener holds every source that does not ignore it.
        private static void AdvanceAll()
        {
            float seconds = Time.unscaledDeltaTime;
            foreach (AudioSource source in s_Playing.ToArray())
            {
                if (!source || !source.m_Clip) { s_Playing.Remove(source); continue; }
                if (source.m_Paused || (AudioListener.pause && !source.ignoreListenerPause)) continue;
                source.m_Time += seconds * source.m_Pitch;
                float length = source.m_Clip.length;
                if (source.m_Time < length && source.m_Time >= 0f) continue;
                if (source.loop && length > 0f) source.m_Time = Mathf.Repeat(source.m_Time, length);
                else source.Stop();
            }
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>What the host can read of the audio that Unity would have played.</summary>
    public static class AudioLog
    {
        public static int OneShots(AudioSource source) => source.m_OneShots;
    }
}
