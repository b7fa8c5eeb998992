namespace LighthouseGame
{
    /// <summary>Pure, frame-rate invariant exposure accumulator with look-away reset.</summary>
    public sealed class GazeExposure
    {
        public const float Limit = 3;
        public const float LookAwayReset = .15f;
        public float Seconds { get; private set; }
        public bool Triggered { get; private set; }
        float _away;

        /// <summary>Returns true exactly once when a sustained gaze becomes a threat.</summary>
        public bool Step(float deltaTime, bool looking, bool eligible)
        {
            // Once triggered, Step stays inert until Reset; zero or negative time steps are
            // ignored.
            if (Triggered || deltaTime <= 0) return false;
            if (!eligible)
            {
                Reset();
                return false;
            }
            if (!looking)
            {
                _away += deltaTime;
                // Brief glances away of under 0.15s keep the gathered exposure.
                if (_away >= LookAwayReset) Seconds = 0;
                return false;
            }
            _away = 0;
            Seconds += deltaTime;
            // The threat fires only when exposure passes strictly beyond 3 seconds, returning true
            // on that one call.
            if (Seconds <= Limit) return false;
            Triggered = true;
            return true;
        }

        /// <summary>Clears exposure without marking the threat as survived.</summary>
        public void Reset()
        {
            Seconds = 0;
            _away = 0;
            Triggered = false;
        }
    }
}
