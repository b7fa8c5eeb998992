/*
 * Counts pump strokes for lamp repair. The handle position moves between -1 and 1 at a capped
 * speed. A stroke counts when the handle reaches the far stop at 1 and then comes back to -1.
 */
using UnityEngine;

namespace LighthouseGame
{
    public sealed class BeaconPumpStroke
    {
        public const int RequiredStrokes = 5;
        const float MaximumTravelPerSecond = 3.6f;

        public int CompletedStrokes { get; private set; }
        public bool Complete => CompletedStrokes >= RequiredStrokes;
        public float Position { get; private set; } = -1f;
        public float Progress => CompletedStrokes / (float)RequiredStrokes;

        bool _reachedFarStop;

        public void Reset()
        {
            Position = -1f;
            CompletedStrokes = 0;
            _reachedFarStop = false;
        }

        public bool Move(float displacement, float seconds)
        {
            if (Complete || seconds <= 0f || float.IsNaN(displacement) || float.IsInfinity(displacement))
            {
                return false;
            }

            // Travel per call is capped at 3.6 per second, so with 0.5 seconds a displacement of 5
            // moves Position by at most 1.8.
            var maximumTravel = MaximumTravelPerSecond * seconds;
            Position = Mathf.Clamp(
                Position + Mathf.Clamp(displacement, -maximumTravel, maximumTravel),
                -1f,
                1f);

            if (Position >= 1f)
            {
                _reachedFarStop = true;
            }

            // A stroke needs both stops in order, so coming back to -1 without first touching 1
            // counts nothing.
            if (!_reachedFarStop || Position > -1f)
            {
                return false;
            }

            CompletedStrokes++;
            _reachedFarStop = false;
            return true;
        }
    }
}
