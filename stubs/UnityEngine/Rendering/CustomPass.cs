// Stand-in for Unity's High Definition Render Pipeline: custom pass volumes and their passes.
// They keep their settings; no pass is executed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.HighDefinition
{
    public enum CustomPassInjectionPoint { BeforeTransparent, BeforePostProcess, AfterPostProcess }

    public enum FrameSettingsField { FPTLForForwardOpaque }

    public struct FrameSettings
    {
        /// <summary>
        /// Every field reads as disabled in this stub, whereas HDRP reports what the camera's frame
        /// settings enable.
        /// </summary>
        public bool IsEnabled(FrameSettingsField field) => false;
    }

    public class HDCamera
    {
        public Camera camera;
        public FrameSettings frameSettings;
    }

    public struct CustomPassContext
    {
        public ScriptableRenderContext renderContext;
        public CommandBuffer cmd;
        public HDCamera hdCamera;
        public CullingResults cullingResults;
    }

    public class CustomPassVolume : MonoBehaviour
    {
        public bool isGlobal = true;
        public Camera targetCamera;
        public CustomPassInjectionPoint injectionPoint = CustomPassInjectionPoint.BeforeTransparent;
        public float priority;
        public List<CustomPass> customPasses = new();
    }

    [Serializable]
    public abstract class CustomPass
    {
        public enum TargetBuffer { Camera, Custom, None }

        public string name = "Custom Pass";
        public bool enabled = true;
        public TargetBuffer targetColorBuffer;
        public TargetBuffer targetDepthBuffer;
        public ClearFlag clearFlags;

        protected virtual void Execute(CustomPassContext ctx) { }
    }

    [Serializable]
    public class FullScreenCustomPass : CustomPass
    {
        public Material fullscreenPassMaterial;
        public string materialPassName = "Custom Pass 0";
        public bool fetchColorBuffer;
    }

    [Serializable]
    public class DrawRenderersCustomPass : CustomPass
    {
        public enum OverrideMaterialMode { None, Material }
        public enum ShaderPass { DepthPrepass, Forward }

        public int layerMask = 1;
        public OverrideMaterialMode overrideMode = OverrideMaterialMode.Material;
        public ShaderPass shaderPass = ShaderPass.Forward;
        public bool overrideDepthState;
        public CompareFunction depthCompareFunction = CompareFunction.LessEqual;
        public bool depthWrite = true;

        protected override void Execute(CustomPassContext ctx) { }
    }
}
