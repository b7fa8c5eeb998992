/*
 * Each late frame maps the sun's intensity to a 0–1 daylight factor, reached in full at 85000, and
 * lerps three optional interior lights and the lamp flame's emissive color between night and day
 * values. The flame uses its own material instance, made in Start and destroyed with this
 * component.
 */
using UnityEngine;

namespace LighthouseGame
{
    /// <summary>Scales the interior lights and the lamp flame with daylight. Runs
    /// late so that it reads the sun after the world update.</summary>
    [DefaultExecutionOrder(100)]
    public class KeeperLighting : MonoBehaviour
    {
        public CinematicEnvironment Environment;
        public Light RoomFill, DeskLight, DoorLight;
        Material flame;

        void Start()
        {
            if (!Environment) return;
            Renderer mesh = Environment.Session.Director.FlameMesh;
            // Renderer.material gives this renderer its own material copy, which OnDestroy
            // destroys.
            if (mesh) { flame = mesh.material; mesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; }
        }

        void LateUpdate()
        {
            if (!Environment) return;
            // At a sun intensity of 42500 the factor is 0.5, giving RoomFill about 30090,
            // DeskLight about 4033 and a flame emission multiplier of 1111.
            float dayness = Mathf.Clamp01(Environment.Sun.intensity / 85000);
            if (RoomFill) RoomFill.intensity = Mathf.Lerp(180, 60000, dayness);
            if (DeskLight) DeskLight.intensity = Mathf.Lerp(65, 8000, dayness);
            if (DoorLight) DoorLight.intensity = Mathf.Lerp(30, 4800, dayness);
            if (flame) flame.SetColor("_EmissiveColor", new Color(1f, 0.62f, 0.22f) * Mathf.Lerp(22, 2200, dayness));
        }

        void OnDestroy() { if (flame) Destroy(flame); }
    }
}
