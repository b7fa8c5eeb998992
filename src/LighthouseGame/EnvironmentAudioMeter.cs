using UnityEngine;

namespace LighthouseGame
{
    /// <summary>Measures RMS and peak of the mixed audio output. The callback runs on
    /// the audio thread, so the values are volatile and may lag by one buffer.</summary>
    public class EnvironmentAudioMeter : MonoBehaviour
    {
        public volatile float Rms, Peak;
        /// <summary>
        /// Runs on the audio thread for each buffer; data holds interleaved channels, so the RMS
        /// spans all channels together.
        /// </summary>
        void OnAudioFilterRead(float[] data, int channels)
        {
            // Summing in double keeps precision over large buffers.
            double sum = 0;
            float peak = 0;
            for (int i = 0; i < data.Length; i++)
            {
                float v = data[i];
                sum += v * v;
                peak = Mathf.Max(peak, Mathf.Abs(v));
            }
            Rms = (float)System.Math.Sqrt(sum / data.Length);
            Peak = peak;
        }
    }
}
