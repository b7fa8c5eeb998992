/*
 * Moves a held equipment hierarchy out of the camera's normal rendering and redraws it through
 * HDRP custom passes injected before post-processing. Initialize hides the equipment layer from
 * the camera and gives every renderer copies of its materials with screen-space reflections turned
 * off. It then builds a volume whose three passes run in order: equipment depth into a cleared
 * custom buffer, a full-screen material pass into the camera buffers, then equipment color with an
 * equal depth test. OnDestroy undoes the culling change and destroys the volume and materials
 * Initialize created.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    public sealed class KeeperCameraForeground : MonoBehaviour
    {
        /// <summary>
        /// Layer index 8 gives the mask 1 &lt;&lt; 8 = 256, used both to hide the equipment from
        /// the camera and to select it in the custom passes.
        /// </summary>
        public const int EquipmentLayer = 8;
        /// <summary>
        /// Material copies made in Initialize, kept so OnDestroy can destroy them.
        /// </summary>
        private readonly List<Material> _materials = new();
        private CustomPassVolume _volume;
        private Camera _camera;
        /// <summary>
        /// Whether the camera rendered layer 8 before Initialize; OnDestroy turns the layer back on
        /// only when this is true.
        /// </summary>
        private bool _layerWasVisible;
        private Material _depthCopy;

        public void Initialize(Camera camera, Transform equipment)
        {
            // A second call is ignored once the volume exists, so materials are not copied twice
            // and the saved culling state is not overwritten.
            if (_volume) return;
            _camera = camera;
            int equipmentMask = 1 << EquipmentLayer;
            _layerWasVisible = (camera.cullingMask & equipmentMask) != 0;
            // Clears bit 8 (a mask of ~0 becomes everything except 256), so the camera's regular
            // passes skip the equipment and only the custom passes draw it.
            camera.cullingMask &= ~equipmentMask;

            // Includes inactive children, so equipment enabled later is also moved to the layer
            // and given copied materials.
            foreach (Renderer renderer in equipment.GetComponentsInChildren<Renderer>(true))
            {
                renderer.gameObject.layer = EquipmentLayer;
                Material[] copies = renderer.sharedMaterials;
                for (var i = 0; i < copies.Length; i++)
                {
                    // Empty material slots stay null.
                    if (!copies[i]) continue;
                    // Copying instead of editing the shared asset keeps other renderers that use
                    // the same material unaffected by the SSR changes.
                    Material copy = new(copies[i]);
                    if (copy.HasProperty("_ReceivesSSR")) copy.SetFloat("_ReceivesSSR", 0);
                    copy.EnableKeyword("_DISABLE_SSR");
                    copies[i] = copy;
                    _materials.Add(copy);
                }
                // The edited array must be assigned back for the copies to take effect on the
                // renderer.
                renderer.sharedMaterials = copies;
            }

            _volume = gameObject.AddComponent<CustomPassVolume>();
            _volume.isGlobal = true;
            _volume.targetCamera = camera;
            _volume.injectionPoint = CustomPassInjectionPoint.BeforePostProcess;
            // Depth-only prepass of the equipment into the custom depth buffer, cleared first so
            // scene depth does not take part in this test.
            _volume.customPasses.Add(new DrawRenderersCustomPass
            {
                name = "Held equipment isolated depth", layerMask = equipmentMask,
                overrideMode = DrawRenderersCustomPass.OverrideMaterialMode.None,
                shaderPass = DrawRenderersCustomPass.ShaderPass.DepthPrepass,
                targetColorBuffer = CustomPass.TargetBuffer.None, targetDepthBuffer = CustomPass.TargetBuffer.Custom,
                clearFlags = ClearFlag.Depth, overrideDepthState = true, depthCompareFunction = CompareFunction.LessEqual, depthWrite = true,
            });
            _depthCopy = new Material(Resources.Load<Shader>("KeeperUI/EquipmentDepth"));
            // Runs after the prepass; its material writes to the camera's own color and depth
            // targets.
            _volume.customPasses.Add(new FullScreenCustomPass
            {
                name = "Equipment depth for lighting and postprocess", fullscreenPassMaterial = _depthCopy,
                materialPassName = "EquipmentDepth", targetColorBuffer = CustomPass.TargetBuffer.Camera,
                targetDepthBuffer = CustomPass.TargetBuffer.Camera,
            });
            // Equal depth compare with writes off shades only fragments whose depth matches what
            // the camera depth buffer already holds, so this pass depends on the one before it.
            _volume.customPasses.Add(new KeeperEquipmentColorPass
            {
                name = "Held equipment color", layerMask = equipmentMask,
                overrideMode = DrawRenderersCustomPass.OverrideMaterialMode.None,
                targetColorBuffer = CustomPass.TargetBuffer.Camera, targetDepthBuffer = CustomPass.TargetBuffer.Camera,
                overrideDepthState = true, depthCompareFunction = CompareFunction.Equal, depthWrite = false,
            });
        }

        private void OnDestroy()
        {
            // Restores only bit 8 and leaves the rest of the current culling mask as it is.
            if (_camera && _layerWasVisible) _camera.cullingMask |= 1 << EquipmentLayer;
            if (_volume) Destroy(_volume);
            if (_depthCopy) Destroy(_depthCopy);
            foreach (Material material in _materials)
                if (material) Destroy(material);
        }
    }

    public sealed class KeeperEquipmentColorPass : DrawRenderersCustomPass
    {
        /// <summary>
        /// Forward shader pass tags to draw; renderers whose shaders have none of them are skipped.
        /// </summary>
        private static readonly ShaderTagId[] Passes =
        {
            new("ForwardOnly"), new("Forward"), new("SRPDefaultUnlit"),
        };

        protected override void Execute(CustomPassContext ctx)
        {
            // Builds its own renderer list, filtered by the inherited layerMask to opaque queues,
            // and requests probe, lightmap and light data so forward lighting has its inputs.
            RendererList list = ctx.renderContext.CreateRendererList(new UnityEngine.Rendering.RendererUtils.RendererListDesc(
                Passes, ctx.cullingResults, ctx.hdCamera.camera)
            {
                layerMask = layerMask, renderQueueRange = UnityEngine.Rendering.RenderQueueRange.opaque,
                sortingCriteria = SortingCriteria.CommonOpaque,
                rendererConfiguration = PerObjectData.LightProbe | PerObjectData.ReflectionProbes
                    | PerObjectData.Lightmaps | PerObjectData.LightData | PerObjectData.OcclusionProbe,
                stateBlock = new RenderStateBlock(RenderStateMask.Depth)
                    { depthState = new DepthState(false, CompareFunction.Equal) },
            });
            // Forces the clustered light list for this draw, then sets the keyword pair from the
            // camera's FPTL forward-opaque frame setting so later passes see the usual state.
            CoreUtils.SetKeyword(ctx.cmd, "USE_FPTL_LIGHTLIST", false);
            CoreUtils.SetKeyword(ctx.cmd, "USE_CLUSTERED_LIGHTLIST", true);
            ctx.cmd.DrawRendererList(list);
            bool fptl = ctx.hdCamera.frameSettings.IsEnabled(FrameSettingsField.FPTLForForwardOpaque);
            CoreUtils.SetKeyword(ctx.cmd, "USE_FPTL_LIGHTLIST", fptl);
            CoreUtils.SetKeyword(ctx.cmd, "USE_CLUSTERED_LIGHTLIST", !fptl);
        }
    }
}
