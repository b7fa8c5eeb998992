/*
 * Draws a brief lightning strike from a random point high above down to a ground point, using
 * twelve pooled LineRenderers. They form six pairs of a narrow core and a six-times-wider corona:
 * one pair for the main channel and one for each of five forks. StrikeAt builds the geometry and
 * lights it fully. Update then plays a fixed flicker and a fade until the end time. VisibleIn
 * tests the stored points against a camera. HoldForPhoto keeps the bolt at full strength through
 * the current frame.
 */
using UnityEngine;

namespace LighthouseGame
{
    /// <summary>
    /// A cheap, deliberately improper lightning bolt.  We do not simulate a
    /// dielectric breakdown tree: the channel is a LineRenderer with a hot core
    /// and a broad blue corona, and five forks branch off the main channel.
    /// </summary>
    public class LightningBolt : MonoBehaviour
    {
        /// <summary>
        /// 97 points make 96 segments. The i / 96 step in StrikeAt and the 96-segment loop in
        /// VisibleIn both rely on this count.
        /// </summary>
        const int Segments = 97;
        const int Branches = 5;
        public Material BoltMaterial;
        [Min(0)]
        public int PhotoBonus = 100;
        [Range(0.08f, 0.5f)]
        public float Duration = 0.18f;

        LineRenderer[] lines;
        Vector3[] channel = new Vector3[Segments];
        Vector3[][] forks = new Vector3[Branches][];
        float started;
        float ends;
        float strength;
        /// <summary>
        /// Last frame kept at full strength for a photo; -1 means no hold.
        /// </summary>
        int heldThroughFrame = -1;

        /// <summary>Current normalized channel/corona brightness.</summary>
        public float Brightness => IsActive ? strength : 0;
        public int StrikeId { get; private set; }
        public Vector3 GroundPoint { get; private set; }
        /// <summary>True while the bolt is visibly lit.</summary>
        public bool IsActive => Time.time < ends && strength > 0.06f;
        /// <summary>
        /// Stays true until the end time even after the flicker drops below the visible threshold,
        /// and also during a photo hold.
        /// </summary>
        public bool OccupiesEventSlot => Time.time < ends || Time.frameCount <= heldThroughFrame;
        void Awake()
        {
            EnsurePool();
        }

        // Ordinary Awake lifecycle is authoritative. The first strike still
        // calls this as a fallback, without guessing from creation order.

        void EnsurePool()
        {
            if (lines != null) return;
            // Even indices are cores and odd indices are coronas; pair k uses indices 2k and 2k+1.
            lines = new LineRenderer[(Branches + 1) * 2];
            for (int i = 0; i < lines.Length; i++)
            {
                var view = new GameObject(i % 2 == 0 ? "Lightning · hot channel" : "Lightning · blue corona");
                view.transform.SetParent(transform, false);
                // Ignore Raycast
                view.layer = 2;
                var line = view.AddComponent<LineRenderer>();
                lines[i] = line;
                line.sharedMaterial = BoltMaterial;
                line.useWorldSpace = true;
                line.alignment = LineAlignment.View;
                line.numCornerVertices = 2;
                line.numCapVertices = 2;
                line.textureMode = LineTextureMode.Stretch;
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;
                line.enabled = false;
            }
            // Each fork has 17 points, so its segments stay shorter than the main channel's.
            for (int b = 0; b < Branches; b++) forks[b] = new Vector3[17];
        }

        /// <summary>
        /// Strike from cloud base to the supplied ground point.  A nonzero seed
        /// makes the path reproducible.
        /// </summary>
        public void StrikeAt(Vector3 ground, float duration = -1, int seed = 0)
        {
            EnsurePool();
            StrikeId++;
            GroundPoint = ground;
            started = Time.time;
            ends = started + (duration > 0 ? duration : Duration);
            heldThroughFrame = -1;

            // A seed of 0 mixes the strike count with the frame number, so repeated strikes
            // differ. Any nonzero seed repeats the same path.
            var rng = new System.Random(seed == 0 ? StrikeId * 7919 + Time.frameCount : seed);
            float Rand(float a, float b) => Mathf.Lerp(a, b, (float)rng.NextDouble());
            // The top sits 380 to 530 units above the ground point, with a random horizontal
            // offset.
            Vector3 top = ground + new Vector3(Rand(-65, 65), Rand(380, 530), Rand(-40, 40));
            float phase = Rand(0, 6.28f);

            for (int i = 0; i < Segments; i++)
            {
                float p = i / 96f;
                // The sin(p * pi) envelope is zero at p = 0 and p = 1, so the wiggles vanish at
                // both ends and the channel starts exactly at top and ends exactly at ground.
                channel[i] = Vector3.Lerp(top, ground, p) + new Vector3(
                    Mathf.Sin(p * 14 + phase) * 22 + Mathf.Sin(p * 43 + phase) * 6 + Rand(-3.5f, 3.5f),
                    Rand(-1.5f, 1.5f),
                    Mathf.Sin(p * 17 + phase) * 15 + Rand(-3, 3)) * Mathf.Sin(p * Mathf.PI);
            }
            SetPair(0, channel, 1.15f);
            for (int b = 0; b < Branches; b++)
            {
                // Forks leave the channel at points 18, 31, 44, 57 and 70, all inside the 0..96
                // range.
                int at = 18 + b * 13;
                Vector3 begin = channel[at];
                // Each fork ends 60 to 130 units below where it starts.
                Vector3 end = begin + new Vector3(Rand(-115, 115), Rand(-130, -60), Rand(-65, 65));
                for (int i = 0; i < forks[b].Length; i++)
                {
                    float p = i / (float)(forks[b].Length - 1);
                    forks[b][i] = Vector3.Lerp(begin, end, p) +
                        new Vector3(Mathf.Sin(p * 12 + b) * 6 + Rand(-3, 3), Rand(-3, 3), Rand(-3, 3)) * Mathf.Sin(p * Mathf.PI);
                }
                SetPair(b + 1, forks[b], 0.48f);
            }
            SetStrength(1);
        }

        void SetPair(int pair, Vector3[] points, float width)
        {
            for (int i = 0; i < 2; i++)
            {
                var l = lines[pair * 2 + i];
                l.positionCount = points.Length;
                l.SetPositions(points);
                // Example: the main core starts 1.15 wide and tapers to about 0.75; its corona
                // starts 6.9 and tapers to about 4.49. Forks taper to a tenth of their start
                // width.
                l.startWidth = width * (i == 0 ? 1 : 6);
                l.endWidth = width * (pair == 0 ? 0.65f : 0.1f) * (i == 0 ? 1 : 6);
            }
        }

        void SetStrength(float value)
        {
            strength = value;
            for (int i = 0; i < lines.Length; i++)
            {
                // The corona keeps 24% of the core's alpha, so it reads as a faint blue halo.
                var color = i % 2 == 0
                    ? new Color(1f, 0.98f, 1f, value)
                    : new Color(0.38f, 0.56f, 1f, value * 0.24f);
                lines[i].startColor = color;
                lines[i].endColor = color;
                // Near-zero strength disables the renderer outright instead of drawing invisible
                // lines.
                lines[i].enabled = value > 0.01f;
            }
        }

        void Update()
        {
            if (lines == null) return;
            // A photo hold overrides both the flicker and the end time.
            if (Time.frameCount <= heldThroughFrame) { SetStrength(1); return; }
            if (Time.time >= ends)
            {
                if (strength > 0) SetStrength(0);
                return;
            }
            float t = Time.time - started;
            // Flicker: full for 35 ms, a dip to 0.08, 0.8 until 95 ms, then 0.35. The last 0.07 s
            // fades linearly; with the default 0.18 s duration, t = 0.15 gives 0.35 * (0.03 /
            // 0.07), about 0.15.
            float flicker = t < 0.035f ? 1 : t < 0.065f ? 0.08f : t < 0.095f ? 0.8f : 0.35f;
            SetStrength(flicker * Mathf.Clamp01((ends - Time.time) / 0.07f));
        }

        /// <summary>
        /// True while at least two sampled points are inside the lens and have a
        /// clear straight path to the camera.
        /// </summary>
        public bool VisibleIn(Camera view)
        {
            if (view == null || !IsActive) return false;
            // One counter spans both loops, so one channel sample and one fork point together are
            // enough.
            int frontSamples = 0;
            bool Check(Vector3 point)
            {
                Vector3 viewport = view.WorldToViewportPoint(point);
                // Viewport z is distance in world units, checked against the clip planes. A 2%
                // border excludes points at the frame edge.
                if (viewport.z <= view.nearClipPlane || viewport.z >= view.farClipPlane ||
                    viewport.x < 0.02f || viewport.x > 0.98f || viewport.y < 0.02f || viewport.y > 0.98f)
                    return false;
                Vector3 path = point - view.transform.position;
                // A point counts only if a ray from the camera to it hits nothing; triggers are
                // ignored.
                return !Physics.Raycast(view.transform.position, path.normalized, path.magnitude,
                    -5, QueryTriggerInteraction.Ignore);
            }
            // Each segment is tested at 0, 1/3 and 2/3 of its length.
            for (int i = 0; i < 96; i++)
                for (int s = 0; s < 3; s++)
                    if (Check(Vector3.Lerp(channel[i], channel[i + 1], s / 3f)) && ++frontSamples >= 2) return true;
            foreach (var branch in forks)
                foreach (var point in branch)
                    if (Check(point) && ++frontSamples >= 2) return true;
            return false;
        }

        public void HoldForPhoto()
        {
            // The hold lasts only through this frame; afterwards Update resumes the normal
            // flicker, or darkness once the end time has passed.
            heldThroughFrame = Time.frameCount;
            SetStrength(1);
        }

        public void Clear()
        {
            // Setting the end in the past makes IsActive false, and Update then leaves the
            // strength at zero.
            ends = -1;
            heldThroughFrame = -1;
            if (lines != null) SetStrength(0);
        }
    }
}
