using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    /// <summary>
    /// Full-screen rain droplets and sliding trails on the camera lens, drawn by
    /// a global custom pass and faded out while the eye is sheltered.
    /// </summary>
    [DefaultExecutionOrder(210)]
    public class RainLens : MonoBehaviour
    {
        public Material Template;
        public CinematicEnvironment Environment;
        /// <summary>0..1 visible droplet activity, zero indoors and between storms.</summary>
        public float Wetness { get; private set; }
        /// <summary>True while the current eye position is beneath shelter.</summary>
        public bool Sheltered { get; private set; }

        Material material;
        CustomPassVolume volume;
        FullScreenCustomPass pass;

        void Awake()
        {
            material = new Material(Template) { name = "Rain on keeper lens · runtime" };
            volume = gameObject.AddComponent<CustomPassVolume>();
            volume.isGlobal = true;
            volume.injectionPoint = CustomPassInjectionPoint.BeforePostProcess;
            pass = new FullScreenCustomPass
            {
                name = "Rain lenses and sliding trails",
                fullscreenPassMaterial = material,
                fetchColorBuffer = true,
                materialPassName = "RainLens"
            };
            volume.customPasses.Add(pass);
        }

        void LateUpdate()
        {
            // Runs at order 210, after buoyancy and the fill lights; a null Environment, Session
            // or Player throws here.
            var camera = Environment.Session.Player.View;
            // One conservative raycast; no per-droplet casting and no GC.
            Sheltered = Physics.Raycast(camera.transform.position, Vector3.up, 65f, -5, QueryTriggerInteraction.Ignore);
            float target = Sheltered ? 0 : Environment.RainAmount;
            Wetness = Environment.Session.IsTutorialDay
                ? 0
                : Mathf.MoveTowards(Wetness, target, Time.deltaTime * (Sheltered ? 0.55f : 0.30f));
            material.SetFloat("_Wetness", Wetness);
            material.SetFloat("_RainTime", Time.time);
            // The full-screen pass is switched off once the lens is essentially dry.
            pass.enabled = Wetness > 0.001f;
        }

        void OnDestroy()
        {
            if (material) Destroy(material);
            if (volume) Destroy(volume);
        }
    }
}
