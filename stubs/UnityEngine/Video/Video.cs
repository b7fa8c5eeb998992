// Stand-in for the Unity engine: VideoPlayer and VideoClip. Nothing is shown; the player runs through
// its clip's length in unscaled time. A clip loads from a placeholder `<path>.videoclip`, a text file
// holding the length in seconds.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        internal static readonly string[] ResourceExtensions = { ".videoclip" };

        private VideoClip(double length) { this.length = length; }

        public double length { get; }

        internal static VideoClip FromResourceFile(string file)
        {
            string text = File.ReadAllText(file).Trim();
            if (text.Length == 0) return new VideoClip(0);
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) && seconds >= 0)
                return new VideoClip(seconds);
            Debug.LogError($"'{file}' does not hold a video length in seconds.");
            return null;
        }
    }

    public class VideoPlayer : Behaviour
    {
        private static readonly HashSet<VideoPlayer> s_Playing = new(ReferenceEqualityComparer.Instance);

        static VideoPlayer()
        {
            Runtime.FrameStarted += AdvanceAll;
            Runtime.Resetting += s_Playing.Clear;
        }

        private VideoClip m_Clip;
        private double m_Time;

        public VideoClip clip
        {
            get => m_Clip;
            set
            {
                if (m_Clip == value) return;
                Stop();
                m_Clip = value;
            }
        }

        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPlaying => s_Playing.Contains(this);

        public void Play()
        {
            if (!m_Clip || !enabled || !gameObject.activeInHierarchy) return;
            s_Playing.Add(this);
        }

        public void Stop()
        {
            s_Playing.Remove(this);
            m_Time = 0;
        }

        private void OnEnable()
        {
            if (playOnAwake) Play();
        }

        private void OnDisable() => Stop();

        private static void AdvanceAll()
        {
            foreach (VideoPlayer player in s_Playing.ToArray())
            {
                if (!player || !player.m_Clip) { s_Playing.Remove(player); continue; }
                player.m_Time += Time.unscaledDeltaTime;
                double length = player.m_Clip.length;
                if (player.m_Time < length) continue;
                // Reaching the end raises no event here; Unity's VideoPlayer raises
                // loopPointReached at that point, whether looping or not.
                if (player.isLooping && length > 0) player.m_Time %= length;
                else player.Stop();
            }
        }
    }
}
