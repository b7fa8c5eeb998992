/*
 * Static helpers for the radio dial. Clamp keeps a frequency between 88 and 108 in steps of 0.1,
 * Band names the station window a frequency falls in, and Signal gives a strength that falls
 * linearly to 0 at 0.5 from the nearest of three stations.
 */
using UnityEngine;

namespace LighthouseGame
{
    public static class RadioTuning
    {
        public const float Minimum = 88, Maximum = 108;
        /// <summary>
        /// NaN or infinity returns 94.2; 107.96 is clamped and rounds to 108.0.
        /// </summary>
        public static float Clamp(float frequency)
            => float.IsNaN(frequency) || float.IsInfinity(frequency)
                ? 94.2f : Mathf.Round(Mathf.Clamp(frequency, Minimum, Maximum) * 10) / 10;

        public static RadioBand Band(float frequency)
        {
            if (Mathf.Abs(frequency - 94.2f) < 0.35f) return RadioBand.Coast;
            if (Mathf.Abs(frequency - 101.6f) < 0.35f) return RadioBand.Weather;
            if (Mathf.Abs(frequency - 88.6f) < 0.4f) return RadioBand.Distant;
            return RadioBand.Static;
        }

        public static float Signal(float frequency)
        {
            float distance = Mathf.Min(
                Mathf.Abs(frequency - 94.2f),
                Mathf.Abs(frequency - 101.6f),
                Mathf.Abs(frequency - 88.6f));
            // For example, 94.45 is 0.25 from 94.2, which gives a signal of 0.5.
            return Mathf.Clamp01(1 - distance / 0.5f);
        }
    }
}
