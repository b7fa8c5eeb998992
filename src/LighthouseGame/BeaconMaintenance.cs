/*
 * Runs lamp fuel down over a time step. Seconds left after the fuel runs out add to darkness,
 * capped at WarningSeconds, and repairing pauses both.
 */
namespace LighthouseGame
{
    public static class BeaconMaintenance
    {
        public const float WarningSeconds = 20f;

        static public void Tick(ref float lamp, ref float darkness, float seconds, bool repairing)
        {
            if (repairing || seconds <= 0f)
            {
                return;
            }

            // Example: lamp 3 and seconds 5 burn 3, leave lamp at 0 and add 2 to darkness.
            var burned = UnityEngine.Mathf.Min(UnityEngine.Mathf.Max(0f, lamp), seconds);
            lamp = UnityEngine.Mathf.Max(0f, lamp - burned);
            darkness = UnityEngine.Mathf.Min(WarningSeconds, darkness + seconds - burned);
        }
    }
}
