/*
 * Runs a two-pass full-screen effect on one camera after post-processing: the first pass copies
 * the frame into the custom color buffer, and the second draws the sea and interference.
 * LateUpdate pushes the brightness, page, clock and a timed glitch envelope into the shared
 * material each frame. It disables the volume when no page is shown and the brightness is 1.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    // Draws the menu sea and red interference over one copy of the framebuffer.
    public sealed class MenuBackdrop : MonoBehaviour
    {
        public float Brightness { get; set; } = 1;
        public int Page { get; set; } = -1;
        public bool Glitches { get => _glitches; set { _glitches = value; if (!value) _glitchStart = -10; } }
        public float CurrentGlitch { get; private set; }

        private Material _material; private CustomPassVolume _volume;
        private float _nextGlitch, _glitchStart = -10, _duration = 1;
        private bool _glitches = true;

        public void Initialize(Camera camera)
        {
            _material = new Material(Resources.Load<Shader>("KeeperMenu/MenuSea"));
            _volume = gameObject.AddComponent<CustomPassVolume>();
            _volume.isGlobal = true; _volume.targetCamera = camera;
            _volume.injectionPoint = CustomPassInjectionPoint.AfterPostProcess; _volume.priority = -100;
            _volume.customPasses.Add(new FullScreenCustomPass
            {
                name = "Menu sea copy", fullscreenPassMaterial = _material, materialPassName = "Copy",
                targetColorBuffer = CustomPass.TargetBuffer.Custom, targetDepthBuffer = CustomPass.TargetBuffer.None
            });
            _volume.customPasses.Add(new FullScreenCustomPass
            {
                name = "Menu sea and red interference", fullscreenPassMaterial = _material, materialPassName = "Sea",
                targetDepthBuffer = CustomPass.TargetBuffer.None
            });
            // The first automatic glitch comes 8 seconds after setup; unscaled time keeps the
            // timers running while the time scale is zero.
            _nextGlitch = Time.unscaledTime + 8;
        }

        private void OnDestroy()
        {
            if (_material) Destroy(_material);
            if (_volume) Destroy(_volume);
        }
        public void PreviewGlitch() { if (Glitches) { _glitchStart = Time.unscaledTime; _duration = 1.1f; } }

        private void LateUpdate()
        {
            if (!_material) return;
            float t = Time.unscaledTime;
            // Automatic glitches need a page and the Glitches flag. Each one lasts 0.85–1.25 s,
            // and the next is scheduled 13–25 s later.
            if (Page >= 0 && Glitches && t > _nextGlitch) { _glitchStart = t; _duration = Random.Range(.85f, 1.25f); _nextGlitch = t + Random.Range(13f, 25f); }
            // The envelope ramps up over the first tenth and down over the last quarter: age 0.05
            // gives 0.5, age 0.5 gives 1, and age 0.9 gives 0.4.
            float age = (t - _glitchStart) / _duration; CurrentGlitch = Page >= 0 && Glitches && age >= 0 && age < 1 ? Mathf.Min(1, Mathf.Min(age * 10, (1-age) * 4f)) : 0;
            _material.SetFloat("_Glitch", CurrentGlitch);
            _material.SetFloat("_Clock", t);
            _material.SetFloat("_Brightness", Brightness);
            _material.SetFloat("_Page", Page);
            _volume.enabled = Page >= 0 || !Mathf.Approximately(Brightness, 1);
        }
    }
}
