/*
 * Configures the lantern's main and broad beam as HDRP spot lights at Awake, and each LateUpdate
 * drives them from the director's lamp light, the sun and the session's ending fade.
 * ConfigureOptics also sets the spin motor's strength so one turn takes the configured period,
 * then caches that strength and the lamp intensity as baselines for LateUpdate to scale by
 * EndingLight. DefaultExecutionOrder(220) runs its updates after scripts with lower order values.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    /// <summary>
    /// Drives the lantern's beam lights: sets up their optics, turns the lens
    /// with the configured period and scales beam intensity with daylight and
    /// the ending fade.
    /// </summary>
    [DefaultExecutionOrder(220)]
    public class LighthouseBeacon : MonoBehaviour
    {
        /// <summary>
        /// Seconds for one full turn of the lens; at least 1.
        /// </summary>
        [Min(1f)] [SerializeField] private float _rotationPeriodSeconds = 90f;

        public BlockoutDirector Director;
        public Renderer Shaft;
        public Light BroadBeam;

        private HDAdditionalLightData _beamData;
        private HDAdditionalLightData _spillData;
        private BlockoutMotion _rotation;
        private float _rotationStrength;
        private float _lampIntensity;

        public float RotationPeriodSeconds => _rotationPeriodSeconds;

        private void Awake()
        {
            ConfigureOptics();
        }

        /// <summary>
        /// Returns early without a director or beam light, leaving the baselines at zero.
        /// </summary>
        public void ConfigureOptics()
        {
            if (!Director || !Director.BeamLight) return;
            _beamData = ConfigureLight(Director.BeamLight, 1000f, 52f, 6f, 2048);
            if (BroadBeam)
                _spillData = ConfigureLight(BroadBeam, 750f, 88f, 14f, 1024);
            _lampIntensity = Director.LampLight ? Director.LampLight.intensity : 0f;
            var motor = Director.BeamLight.GetComponentInParent<BlockoutMotion>();
            if (motor && motor.Type == BlockoutMotion.MotionType.Spin)
                motor.Strength = 360f / (BlockoutMotion.SpinDegreesPerSecond * Mathf.Max(1f, _rotationPeriodSeconds));
            _rotation = motor;
            // Baseline kept so LateUpdate can scale it by the ending fade without compounding.
            _rotationStrength = motor ? motor.Strength : 0f;
            if (Shaft) Shaft.enabled = false;
        }

        /// <summary>
        /// Sets the shared spot optics in candela at 4300 K and returns the HD light data, adding
        /// it if absent; the range doubles as the shadow fade distance.
        /// </summary>
        private static HDAdditionalLightData ConfigureLight(Light light, float range,
            float outerAngle, float innerAngle, int shadowResolution)
        {
            light.type = LightType.Spot;
            light.range = range;
            light.spotAngle = outerAngle;
            light.innerSpotAngle = innerAngle;
            light.lightUnit = LightUnit.Candela;
            light.color = Color.white;
            light.useColorTemperature = true;
            light.colorTemperature = 4300f;
            light.shapeRadius = 0.35f;
            light.shadows = LightShadows.Soft;
            var data = light.GetComponent<HDAdditionalLightData>();
            if (!data) data = light.gameObject.AddComponent<HDAdditionalLightData>();
            data.shadowNearPlane = 7f;
            data.applyRangeAttenuation = true;
            data.affectDiffuse = true;
            data.affectSpecular = true;
            data.affectsVolumetric = true;
            data.fadeDistance = 1600f;
            data.volumetricFadeDistance = 1200f;
            data.shadowFadeDistance = range;
            data.volumetricShadowDimmer = 1f;
            data.softnessScale = 1.5f;
            data.SetShadowResolutionOverride(true);
            data.SetShadowResolution(shadowResolution);
            return data;
        }

        private void LateUpdate()
        {
            var weather = CinematicEnvironment.Active;
            if (!weather || !Director || !Director.BeamLight) return;
            float ending = Director.Session.EndingLight;
            // Scaling cached baselines each frame means an ending value of 0.5 halves rotation
            // speed and lamp intensity without accumulating.
            if (_rotation) _rotation.Strength = _rotationStrength * ending;
            if (Director.LampLight)
                Director.LampLight.intensity = _lampIntensity * ending;
            bool lit = Director.LampLight && Director.LampLight.enabled;
            // Sun intensity of 85000 or more counts as full daylight; 42500 gives 0.5.
            float daylight = Mathf.Clamp01(weather.Sun.intensity / 85000f);
            var beam = Director.BeamLight;
            beam.enabled = lit;
            // Brighter sun raises the beam so it stays visible: 650000 at night up to 12000000 at
            // full daylight; daylight 0.5 with ending 1 gives 6325000.
            beam.intensity = Mathf.Lerp(650000f, 12000000f, daylight) * ending;
            if (BroadBeam)
            {
                BroadBeam.enabled = lit;
                // The broad beam follows the main beam at 30 percent.
                BroadBeam.intensity = beam.intensity * 0.3f;
            }
            if (_beamData) _beamData.volumetricDimmer = 0.22f;
            if (_spillData) _spillData.volumetricDimmer = 0.12f;
            // The shaft renderer is forced off again every frame.
            if (Shaft) Shaft.enabled = false;
        }
    }
}
