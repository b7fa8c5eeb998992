// Stand-in for Unity's High Definition Render Pipeline: the light data and the water system
// (UnityEngine.Rendering.HighDefinition). The sea is flat at its transform's height.
using Unity.Mathematics;

namespace UnityEngine.Rendering.HighDefinition
{
    [RequireComponent(typeof(Light))]
    public class HDAdditionalLightData : MonoBehaviour
    {
        private bool m_ShadowResolutionOverride;
        private int m_ShadowResolution = 512;

        public float shadowNearPlane { get; set; } = 0.1f;
        public bool applyRangeAttenuation { get; set; } = true;
        public bool affectDiffuse { get; set; } = true;
        public bool affectSpecular { get; set; } = true;
        public bool affectsVolumetric { get; set; } = true;
        public float fadeDistance { get; set; } = 10000f;
        public float volumetricFadeDistance { get; set; } = 10000f;
        public float shadowFadeDistance { get; set; } = 10000f;
        public float volumetricDimmer { get; set; } = 1f;
        public float volumetricShadowDimmer { get; set; } = 1f;
        public float softnessScale { get; set; } = 1f;

        public void SetShadowResolutionOverride(bool useOverride) => m_ShadowResolutionOverride = useOverride;
        public void SetShadowResolution(int resolution) => m_ShadowResolution = resolution;
    }

    public struct WaterSearchParameters
    {
        public float3 targetPositionWS;
        public float3 startPositionWS;
        public float error;
        public int maxIterations;
        public bool includeDeformation;
    }

    public struct WaterSearchResult
    {
        public float3 projectedPositionWS;
    }

    public class WaterSurface : MonoBehaviour
    {
        public float largeWindSpeed = 30f;
        public float ripplesWindSpeed = 8f;
        public float largeBand0Multiplier = 1f;
        public float largeBand1Multiplier = 1f;
        public float simulationFoamAmount = 0.3f;
        public float foamPersistenceMultiplier = 0.5f;

        /// <summary>Projects the target straight onto a flat sea at this transform's height; always succeeds.</summary>
        public bool ProjectPointOnWaterSurface(WaterSearchParameters wsp, out WaterSearchResult sr)
        {
            // Only the target's x and z are used and the search settings are ignored, whereas HDRP
            // searches against the simulated waves within error and maxIterations and can report
            // failure.
            sr = new WaterSearchResult { projectedPositionWS = new float3(wsp.targetPositionWS.x, transform.position.y, wsp.targetPositionWS.z) };
            return true;
        }
    }

    public class WaterDecal : MonoBehaviour
    {
        public Material material;
        public Vector2 regionSize = new(20f, 20f);
        public Vector2Int resolution = new(256, 256);
        public CustomRenderTextureUpdateMode updateMode = CustomRenderTextureUpdateMode.OnLoad;
        public float amplitude = 1f;
        public float surfaceFoamDimmer = 1f;
        public float deepFoamDimmer = 1f;
    }
}
