/*
 * Animates props procedurally each frame according to Type. Most modes offset the pose captured in
 * Awake, so they never drift. Spin instead accumulates rotation. Pulse sets a deadline, and until
 * Time.time passes it, Pump, Dial, Blanket and Telescope move faster or wider. Flag bends a
 * per-object copy of its mesh.
 */
using UnityEngine;

namespace LighthouseGame
{
    public class BlockoutMotion : MonoBehaviour
    {
        public enum MotionType { Spin, Flame, Pump, Dial, Blanket, Telescope, Flag }
        /// <summary>Angular velocity of Spin props, in degrees per second.</summary>
        public const float SpinDegreesPerSecond = 28f;
        public MotionType Type;
        public float Strength = 1, BaseLightIntensity = 2.3f;
        private Vector3 position, scale, worldPosition;
        private Quaternion rotation;
        private Mesh mesh;
        private Vector3[] vertices, animated;
        private float pulseUntil, phase;
        public void Pulse(float seconds = 1) => pulseUntil = Time.time + seconds;
        void Awake()
        {
            position = transform.localPosition;
            worldPosition = transform.position;
            rotation = transform.localRotation;
            scale = transform.localScale;
            // Abs of the hash mod 37 is 0–36, and multiplying by 0.17 gives a phase of 0–6.12
            // radians, so same-type props are out of step.
            phase = Mathf.Abs(name.GetHashCode() % 37) * .17f;
            if (Type == MotionType.Flag && TryGetComponent(out MeshFilter filter))
            {
                // MeshFilter.mesh gives this object its own mesh instance, which OnDestroy
                // releases.
                mesh = filter.mesh;
                vertices = mesh.vertices;
                animated = new Vector3[vertices.Length];
            }
        }
        void Update()
        {
            float time = Time.time;
            bool active = time < pulseUntil;
            switch (Type)
            {
                case MotionType.Spin: transform.Rotate(Vector3.up, SpinDegreesPerSecond * Strength * Time.deltaTime, Space.Self); break;
                // Three sine frequencies make the flicker irregular. Any Light on the object
                // varies by ±8% around BaseLightIntensity.
                case MotionType.Flame: transform.localScale = Vector3.Scale(scale, new Vector3(1 + .06f * Mathf.Sin(time * 7), 1 + .11f * Mathf.Sin(time * 9 + phase), 1 + .05f * Mathf.Sin(time * 11))); if (TryGetComponent(out Light flameLight)) flameLight.intensity = BaseLightIntensity * (1 + Mathf.Sin(time * 7) * .08f); break;
                // Example: idle, the pump rocks ±2° at 1.2 rad/s; while pulsed, it rocks ±36° at 8
                // rad/s.
                case MotionType.Pump: transform.localRotation = rotation * Quaternion.Euler(Mathf.Sin(time * (active ? 8 : 1.2f)) * (active ? 36 : 2), 0, 0); break;
                case MotionType.Dial: transform.localRotation = rotation * Quaternion.Euler(0, 0, Mathf.Sin(time * (active ? 12 : 2)) * (active ? 60 : 3)); break;
                // This writes world position, so the blanket stays pinned to where it was in
                // Awake.
                case MotionType.Blanket: transform.position = worldPosition + Vector3.up * (Mathf.Sin(time * 1.4f + phase) * .012f + (active ? Mathf.Sin(time * 5) * .07f : 0)); break;
                case MotionType.Telescope: transform.localRotation = rotation * Quaternion.Euler(0, Mathf.Sin(time * .5f) * (active ? 12f : 2.5f), 0); break;
                case MotionType.Flag:
                    if (!mesh) break;
                    // Displacement scales with vertex x, so vertices at x = 0 stay fixed as a
                    // hinge. At x = 0.5 with Strength 1, the amplitude is 0.08.
                    for (int i = 0; i < vertices.Length; i++) { animated[i] = vertices[i]; animated[i].z += Mathf.Sin(time * 4 + vertices[i].x * 5 + phase) * .16f * vertices[i].x * Strength; }
                    mesh.vertices = animated;
                    // Normals are recomputed so shading follows the wave.
                    mesh.RecalculateNormals();
                    break;
            }
        }
        private void OnDestroy() { if (mesh) Destroy(mesh); }
    }
}
