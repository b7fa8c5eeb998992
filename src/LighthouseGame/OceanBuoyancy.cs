using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    /// <summary>
    /// Keeps scenery visually floating on the HDRP water surface: the height
    /// follows the sampled centre, pitch follows the bow/stern slope and roll
    /// follows the starboard/port slope.
    /// </summary>
    [DefaultExecutionOrder(120)]
    public class OceanBuoyancy : MonoBehaviour
    {
        public WaterSurface Ocean;
        /// <summary>
        /// Query length along the transform's local forward axis.
        /// </summary>
        public float Length = 6f;
        public float Width = 2.5f;
        [Range(0f, 1f)]
        public float Influence = 1f;

        WaterSearchParameters parameters;
        float smoothedHeight;
        Vector3 lastOutputPosition;
        // If nothing moved the transform since the last output, the previous base pose is
        // reused so the tilt does not accumulate frame by frame, nor over a disable/enable.
        Vector3 basePosition;
        Quaternion lastOutputRotation;
        Quaternion baseRotation;
        bool applied;
        public bool LastQuerySucceeded;
        public float LastWaterHeight;
        public float SampledPitch;
        public float SampledRoll;

        void LateUpdate()
        {
            if (!Ocean) return;
            Vector3 sourcePosition = transform.position;
            // An unchanged output pose means nothing else moved the object, so the stored base
            // pose is reused; without this the height and tilt would stack on every frame.
            if (applied && (sourcePosition - lastOutputPosition).sqrMagnitude < 0.000001f) sourcePosition = basePosition;
            Quaternion sourceRotation = transform.rotation;
            if (applied && Quaternion.Angle(sourceRotation, lastOutputRotation) < 0.001f) sourceRotation = baseRotation;
            basePosition = sourcePosition;
            baseRotation = sourceRotation;

            float Sample(Vector3 p)
            {
                parameters.targetPositionWS = p;
                parameters.startPositionWS = p;
                // Each query stops at 4cm error or 8 iterations, and five queries run per frame.
                parameters.error = 0.04f;
                parameters.maxIterations = 8;
                parameters.includeDeformation = true;
                WaterSearchResult result = default;
                LastQuerySucceeded = Ocean && Ocean.ProjectPointOnWaterSurface(parameters, out result);
                if (LastQuerySucceeded) return result.projectedPositionWS.y;
                // A missed query deliberately preserves the previous valid sample
                // instead of injecting a false zero-height surface into scenery.
                return LastWaterHeight;
            }

            Vector3 p0 = sourcePosition;
            float centre = Sample(p0);
            LastWaterHeight = centre;
            // Slopes come from points half a Length or Width from the centre, so the full Length
            // and Width are the baseline of the atan.
            float ahead = Sample(p0 + transform.forward * Length * 0.5f);
            float astern = Sample(p0 - transform.forward * Length * 0.5f);
            float starboard = Sample(p0 + transform.right * Width * 0.5f);
            float port = Sample(p0 - transform.right * Width * 0.5f);

            // Negated so a higher bow pitches the nose up under Unity's X rotation; a 2m rise over
            // a 14m hull gives about -8°.
            SampledPitch = -Mathf.Atan2(ahead - astern, Length) * Mathf.Rad2Deg;
            SampledRoll = Mathf.Atan2(starboard - port, Width) * Mathf.Rad2Deg;

            // Frame-rate independent smoothing: at 60 fps each frame moves about 5.7% of the way
            // to the sample.
            float blend = 1f - Mathf.Exp(-Time.deltaTime * 3.5f);
            smoothedHeight = Mathf.Lerp(smoothedHeight, centre, blend);
            tilt = Quaternion.Slerp(tilt, Quaternion.Euler(SampledPitch, 0f, SampledRoll), blend);
            // Influence scales both the height offset and the tilt, so 0 leaves the base pose
            // untouched.
            lastOutputPosition = p0 + Vector3.up * (smoothedHeight * Influence);
            lastOutputRotation = sourceRotation * Quaternion.Slerp(Quaternion.identity, tilt, Influence);
            transform.SetPositionAndRotation(lastOutputPosition, lastOutputRotation);
            applied = true;
        }

        Quaternion tilt = Quaternion.identity;
    }
}
