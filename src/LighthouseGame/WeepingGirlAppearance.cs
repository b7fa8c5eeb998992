using UnityEngine;
using UnityEngine.Rendering;

namespace LighthouseGame
{
    /// <summary>
    /// Decides once per day whether the weeping girl appears: from day 4 on, she appears when the
    /// day's roll falls below the daily chance.
    /// </summary>
    public sealed class WeepingGirlAppearance
    {
        public const int FirstDay = 4;
        public const float DailyChance = .5f;

        public int Day { get; private set; }
        public bool Appears { get; private set; }

        public void BeginDay(int day, float roll)
        {
            // A second call for the same day keeps the first roll, so the outcome is fixed for the
            // whole day.
            if (Day == day) return;
            Day = day;
            // Rolls below zero never appear.
            Appears = day >= FirstDay && roll >= 0 && roll < DailyChance;
        }

        public void Reset() { Day = 0; Appears = false; }
    }
}
