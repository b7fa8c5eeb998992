// Stand-in for the Unity engine: the scriptable render pipeline's types (UnityEngine.Rendering).
// Nothing is drawn: the draw calls compile and do nothing; enum values are Unity's.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum IndexFormat { UInt16, UInt32 }
    public enum LightUnit { Lumen, Candela }
    public enum CompareFunction { Less = 2, Equal = 3, LessEqual = 4 }

    [Flags]
    public enum ClearFlag { Depth = 2 }

    [Flags]
    public enum SortingCriteria { None = 0, CommonOpaque = 59 }

    [Flags]
    public enum PerObjectData { None = 0, LightProbe = 1, ReflectionProbes = 2, Lightmaps = 8, LightData = 16, OcclusionProbe = 256 }

    [Flags]
    public enum RenderStateMask { Depth = 4 }

    public struct ShaderTagId
    {
        public ShaderTagId(string name) { }
    }

    public struct RenderQueueRange
    {
        public static RenderQueueRange opaque => default;
    }

    public struct DepthState
    {
        /// <summary>
        /// Both arguments are dropped and the struct holds neither, whereas Unity's DepthState
        /// keeps the write flag and the compare function.
        /// </summary>
        public DepthState(bool writeEnabled = true, CompareFunction compareFunction = CompareFunction.Less) { }
    }

    public struct RenderStateBlock
    {
        public RenderStateBlock(RenderStateMask mask) { depthState = default; }
        public DepthState depthState { get; set; }
    }

    public struct CullingResults { }
    public struct RendererList { }

    public struct ScriptableRenderContext
    {
        public RendererList CreateRendererList(RendererUtils.RendererListDesc desc) => default;
    }

    public class CommandBuffer
    {
        public void DrawRendererList(RendererList rendererList) { }
    }

    public static class CoreUtils
    {
        public static void SetKeyword(CommandBuffer cmd, string keyword, bool state) { }
    }

    public enum DynamicResScalePolicyType { ReturnsMinMaxLerpFactor = 1 }

    public delegate float PerformDynamicRes();

    /// <summary>Keeps the scaler the game sets; there is no resolution to scale.</summary>
    public class DynamicResolutionHandler
    {
        private static PerformDynamicRes s_Scaler;
        private static DynamicResScalePolicyType s_PolicyType;

        static DynamicResolutionHandler() => Runtime.Resetting += () => s_Scaler = null;

        public static void SetDynamicResScaler(PerformDynamicRes scaler, DynamicResScalePolicyType scalerType = DynamicResScalePolicyType.ReturnsMinMaxLerpFactor)
        {
            s_Scaler = scaler;
            s_PolicyType = scalerType;
        }
    }
}

namespace UnityEngine.Rendering.RendererUtils
{
    public struct RendererListDesc
    {
        /// <summary>
        /// The pass names, culling results and camera are not kept, unlike Unity's
        /// RendererListDesc, which stores them to build the list.
        /// </summary>
        public RendererListDesc(ShaderTagId[] passNames, CullingResults cullingResult, Camera camera)
        {
            layerMask = -1; renderQueueRange = RenderQueueRange.opaque; sortingCriteria = SortingCriteria.None;
            rendererConfiguration = PerObjectData.None; stateBlock = null;
        }

        public int layerMask;
        public RenderQueueRange renderQueueRange;
        public SortingCriteria sortingCriteria;
        public PerObjectData rendererConfiguration;
        public RenderStateBlock? stateBlock;
    }
}
