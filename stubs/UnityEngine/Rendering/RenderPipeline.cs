// Stand-in for the Unity engine: the scriptable render pipeline's types (UnityEngine.Rendering).
// Nothing is drawn: the draw calls compile and do nothing; enum values are Unity's.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum LightUnit { Lumen, Candela, Lux, Nits, Ev100 }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }

    [Flags]
    public enum ClearFlag { None = 0, Color = 1, Depth = 2, Stencil = 4, DepthStencil = Depth | Stencil, ColorStencil = Color | Stencil, All = Color | Depth | Stencil }

    [Flags]
    public enum SortingCriteria { None = 0, SortingLayer = 1, RenderQueue = 2, BackToFront = 4, QuantizedFrontToBack = 8, OptimizeStateChanges = 16, CanvasOrder = 32, RendererPriority = 64, CommonOpaque = 59, CommonTransparent = 23 }

    [Flags]
    public enum PerObjectData { None = 0, LightProbe = 1, ReflectionProbes = 2, LightProbeProxyVolume = 4, Lightmaps = 8, LightData = 16, MotionVectors = 32, LightIndices = 64, ReflectionProbeData = 128, OcclusionProbe = 256, OcclusionProbeProxyVolume = 512, ShadowMask = 1024 }

    [Flags]
    public enum RenderStateMask { Nothing = 0, Blend = 1, Raster = 2, Depth = 4, Stencil = 8, Everything = 15 }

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

    public enum DynamicResScalePolicyType { ReturnsPercentage, ReturnsMinMaxLerpFactor }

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
