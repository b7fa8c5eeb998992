/*
 * Builds and animates ribbon meshes for catalogued sea and sky phenomena, tests whether effects,
 * points, vessels and skinned characters are recognisably in a camera frame, and picks off-screen
 * spots for new sea events. An effect is set up once by Initialize, started by Show, advanced each
 * frame by Update through Evaluate until its lifetime ends, and stopped by Hide. Evaluate writes
 * the kernel's positions into the shared mesh and pushes phase, opacity and lighting into the
 * material instances. The photo tests sample geometry and check it against viewport margins, the
 * water surface and raycasts. Placement draws random bearings around an outward vector and rejects
 * candidates that are near traffic or inside a frustum widened to at least 72 degrees.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
    /// <summary>
    /// A designed phenomenon kernel rendered as one reusable deforming ribbon mesh. The kernel is a pure
    /// F(u,v,phase) function in ObservationKernels; this component only owns the mesh and material state.
    /// Surface phenomena may also drive an ocean water decal for foam and displacement.
    /// </summary>
    public class ObservationVfx : MonoBehaviour
    {
        /// <summary>
        /// Index into ObservationKernels.Catalog; Definition re-reads the catalog entry each time
        /// it is used.
        /// </summary>
        public int Kind { get; private set; }
        public ObservationDefinition Definition => ObservationKernels.Catalog[Kind];
        public bool Showing { get; private set; }
        public float Age { get; private set; }
        public float Lifetime;
        public float Opacity { get; private set; }
        /// <summary>
        /// While set, Update leaves the effect as it is and does not age or hide it; Show clears
        /// it.
        /// </summary>
        public bool Frozen;
        Mesh mesh;
        Material material;
        MeshRenderer view;
        Vector3[] positions, parameters;
        WaterDecal waterLayer;
        Material waterMaterial;
        /// <summary>
        /// Sea samples on a 21 by 21 grid with 6 unit spacing, covering local x and z from -60 to
        /// 60.
        /// </summary>
        float[] waterGrid = new float[21 * 21];
        /// <summary>
        /// Time.time at which the sea grid is next resampled; Show sets it to -1 so the first
        /// Evaluate samples at once.
        /// </summary>
        float nextWater;
        float started;
        /// <summary>
        /// Frame number on which Update must skip; -1 means no hold.
        /// </summary>
        int heldFrame = -1;
        public int VertexCount => positions == null ? 0 : positions.Length;

        public void Initialize(int kind, Material template, Material waterTemplate = null)
        {
            Kind = kind;
            // Layer 2 is outside Physics.DefaultRaycastLayers, so any collider on this object
            // stays out of the occlusion raycasts in VisibleIn and PhotoEvidence.
            gameObject.layer = 2; // Ignore Raycast.
            var definition = Definition;
            // Each part is a (U+1) by (V+1) vertex grid; for example Parts 2, U 10 and V 4 give 2
            // * 11 * 5 = 110 vertices and 2 * 10 * 4 * 6 = 480 triangle indices.
            int count = definition.Parts * (definition.U + 1) * (definition.V + 1);
            positions = new Vector3[count];
            parameters = new Vector3[count];
            var uv = new Vector2[count];
            var uv2 = new Vector2[count];
            var triangles = new List<int>(definition.Parts * definition.U * definition.V * 6);
            int vertex = 0;
            for (int part = 0; part < definition.Parts; part++)
            {
                int first = vertex;
                for (int i = 0; i <= definition.U; i++)
                    for (int j = 0; j <= definition.V; j++)
                    {
                        // Vertex parameters hold u and v in [0,1] plus the part index in z;
                        // Evaluate feeds them to the kernel and VisibleIn uses them to filter
                        // samples.
                        parameters[vertex] = new Vector3((float)i / definition.U, (float)j / definition.V, part);
                        uv[vertex] = new Vector2(parameters[vertex].x, parameters[vertex].y);
                        uv2[vertex] = new Vector2(part, 0f);
                        vertex++;
                    }
                for (int i = 0; i < definition.U; i++)
                    for (int j = 0; j < definition.V; j++)
                    {
                        // Vertices are stored column by column, so a is grid cell (i, j) and b is
                        // the same row in column i+1; with V 4, a = first and b = first + 5, and
                        // the two triangles split the quad a, b, a+1, b+1.
                        int a = first + i * (definition.V + 1) + j;
                        int b = a + definition.V + 1;
                        triangles.Add(a); triangles.Add(b); triangles.Add(a + 1);
                        triangles.Add(a + 1); triangles.Add(b); triangles.Add(b + 1);
                    }
            }
            mesh = new Mesh { name = definition.Key + " · animated ribbon mesh" };
            // MarkDynamic suits the full vertex rewrite that Evaluate performs every update.
            mesh.MarkDynamic();
            mesh.vertices = positions; mesh.uv = uv; mesh.uv2 = uv2;
            mesh.SetTriangles(triangles, 0);
            // Provisional bounds for the still-flat mesh; Evaluate replaces them with
            // RecalculateBounds.
            mesh.bounds = new Bounds(Vector3.up * 30f, Vector3.one * 240f);
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            view = gameObject.AddComponent<MeshRenderer>();
            material = new Material(template) { name = definition.Key + " · instance" };
            material.SetFloat("_Kind", kind);
            material.SetColor("_Color", definition.Color);
            material.SetColor("_Accent", definition.Accent);
            view.sharedMaterial = material;
            view.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            view.receiveShadows = false;
            // The renderer stays off until Show, so an initialized but unshown effect draws
            // nothing.
            view.enabled = false;
            // A decal is created only when a water template is supplied and the kind is
            // waterspout, whirlpool or glowing tide; the other kinds have waterLayer null, and
            // later code tests for that.
            if (waterTemplate != null && (kind == ObservationKernels.Waterspout || kind == ObservationKernels.Whirlpool || kind == ObservationKernels.GlowingTide))
            {
                waterMaterial = new Material(waterTemplate);
                waterMaterial.SetFloat("_Kind", kind);
                var layerObject = new GameObject(definition.Key + " · native ocean foam and displacement");
                layerObject.transform.SetParent(transform, false);
                waterLayer = layerObject.AddComponent<WaterDecal>();
                waterLayer.material = waterMaterial;
                waterLayer.regionSize = Vector2.one * (kind == ObservationKernels.GlowingTide ? 120f : 90f);
                waterLayer.resolution = new Vector2Int(256, 256);
                waterLayer.updateMode = CustomRenderTextureUpdateMode.Realtime;
                layerObject.SetActive(false);
            }
        }

        public void Show(Vector3 anchor, Quaternion rotation, float lifetime = -1f)
        {
            transform.SetPositionAndRotation(anchor, rotation);
            // A non-positive lifetime argument, including the default -1, falls back to the
            // catalog duration.
            Lifetime = lifetime > 0f ? lifetime : Definition.Duration;
            // Scale is reset first so a previous waterspout stretch does not carry over to a later
            // Show.
            transform.localScale = Vector3.one;
            // Scaling the evaluated layer onto the renderer's volumetric cloud base keeps the cloud kernel
            // and the rendered clouds in one space.
            if (Kind == ObservationKernels.Waterspout && CinematicEnvironment.Active.Atmosphere.profile.TryGet(out VolumetricClouds clouds))
                transform.localScale = new Vector3(1f, clouds.bottomAltitude.value / 545f, 1f);
            started = Time.time; Age = 0f; Frozen = false; Showing = true;
            view.enabled = true;
            nextWater = -1f;
            if (waterLayer) waterLayer.gameObject.SetActive(true);
            Evaluate(0f);
        }

        public void Hide()
        {
            Showing = false;
            if (view) view.enabled = false;
            if (waterLayer) waterLayer.gameObject.SetActive(false);
            heldFrame = -1;
        }

        /// <summary>
        /// Makes the Update in the current frame return early, leaving positions and Age as they
        /// are while a photo is taken that frame; Hide resets it.
        /// </summary>
        public void HoldForPhoto()
        {
            heldFrame = Time.frameCount;
        }

        void Update()
        {
            // Frozen stops every update until cleared, while a hold matches only the frame in
            // which HoldForPhoto was called.
            if (!Showing || Frozen || heldFrame == Time.frameCount) return;
            Age = Time.time - started;
            // Hides as soon as age reaches lifetime, so the final Evaluate happens on an earlier
            // frame.
            if (Age >= Lifetime) { Hide(); return; }
            Evaluate(Age);
        }

        public void Evaluate(float age)
        {
            Age = age;
            // Fades in over the first 1.5 s and out over the last 2 s; with Lifetime 10 and age
            // 0.75, the first factor is SmoothStep of 0.5 = 0.5 and the second is 1, so fade is
            // 0.5.
            float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / 1.5f)) * Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((Lifetime - age) / 2f));
            Opacity = fade;
            // The set of kinds that follow the sea surface here is not the same as the set that
            // get a decal: the waterspout has a decal but no surface following, and the convoy
            // lanterns follow the surface with no decal.
            bool onWater = Kind == ObservationKernels.Whirlpool || Kind == ObservationKernels.GlowingTide || Kind == ObservationKernels.ConvoyLanterns;
            // The grid is refreshed at most every 0.18 s; between refreshes, vertices reuse the
            // last samples while the kernel keeps moving.
            if (onWater && Time.time >= nextWater)
            {
                for (int row = 0; row <= 20; row++)
                    for (int column = 0; column <= 20; column++)
                        waterGrid[row * 21 + column] = ShipDestruction.Sample(transform.TransformPoint(new Vector3((column - 10) * 6, 0f, (row - 10) * 6)));
                nextWater = Time.time + 0.18f;
            }
            for (int i = 0; i < positions.Length; i++)
            {
                Vector3 p = parameters[i];
                positions[i] = ObservationKernels.Evaluate(Kind, p.x, p.y, p.z, age);
                if (onWater)
                {
                    // Maps local x and z from -60..60 onto grid cells 0..20; clamping to 19.99
                    // keeps u+1 and v+1 inside the grid, and vertices beyond the edge take edge
                    // values. For example, x 9 gives 11.5, so u is 11, blended halfway to column
                    // 12.
                    float fu = Mathf.Clamp(positions[i].x / 6f + 10f, 0f, 19.99f), fv = Mathf.Clamp(positions[i].z / 6f + 10f, 0f, 19.99f);
                    int u = (int)fu, v = (int)fv;
                    float low = Mathf.Lerp(waterGrid[v * 21 + u], waterGrid[v * 21 + u + 1], fu - u);
                    float high = Mathf.Lerp(waterGrid[(v + 1) * 21 + u], waterGrid[(v + 1) * 21 + u + 1], fu - u);
                    // The bilinear sample, raised by 0.35, is added to the kernel's own height.
                    positions[i].y += 0.35f + Mathf.Lerp(low, high, fv - v);
                }
            }
            mesh.vertices = positions;
            // Needed because vertices move every frame; otherwise the provisional bounds could
            // cull the effect wrongly.
            mesh.RecalculateBounds();
            material.SetFloat("_Phase", age);
            material.SetFloat("_Opacity", fade);
            CinematicEnvironment environment = CinematicEnvironment.Active;
            if (environment)
            {
                material.SetFloat("_Visibility", environment.Visibility);
                // Normalized daylight from the sun's intensity.
                material.SetFloat("_Daylight", Mathf.Clamp01(environment.Sun.intensity / 85000f));
            }
            if (waterLayer)
            {
                waterMaterial.SetFloat("_Phase", age);
                waterMaterial.SetFloat("_Opacity", fade);
                // Foam follows the fade, and glowing tide surface foam is dimmer than the other
                // kinds.
                waterLayer.surfaceFoamDimmer = fade * (Kind == ObservationKernels.GlowingTide ? 0.18f : 0.75f);
                waterLayer.deepFoamDimmer = fade * 0.25f;
                // Only the whirlpool decal displaces the surface; the others contribute foam only.
                waterLayer.amplitude = Kind == ObservationKernels.Whirlpool ? 1f : 0f;
            }
        }

        /// <summary>
        /// Offsets are local and pass through TransformPoint, so the waterspout's vertical scale
        /// from Show also moves its focus point.
        /// </summary>
        public Vector3 Focus => transform.TransformPoint(Kind == ObservationKernels.Aurora
            ? new Vector3(0, 110, 0) : Kind == ObservationKernels.Meteors ? new Vector3(0, 85, 0)
            : Kind == ObservationKernels.Waterspout ? new Vector3(0, 235, 0)
            : Kind == ObservationKernels.Whirlpool || Kind == ObservationKernels.ConvoyLanterns || Kind == ObservationKernels.GlowingTide ? Vector3.zero : new Vector3(0, 8, 0));

        /// <summary>Conservative sampled test at the actual mesh level: enough unoccluded mesh samples spread
        /// over the frame, rather than merely its anchor being on screen.</summary>
        public bool VisibleIn(Camera camera)
        {
            // Effects still fading in or out below 0.18 opacity never count as visible.
            if (!Showing || Opacity < .18f || !camera) return false;
            const int Samples = 160; int visible = 0;
            // Starting min at one and max at zero makes the first visible sample set both corners
            // of the viewport box.
            Vector2 min = Vector2.one, max = Vector2.zero;
            for (int sample = 0; sample < Samples; sample++)
            {
                // Stepping by 7919 modulo the vertex count spreads the 160 samples across the mesh
                // rather than taking the first 160 vertices; with fewer vertices, indices repeat.
                int i = sample * 7919 % positions.Length;
                // Skips meteor samples outside the 2.8 s window of each part's 22 s cycle, which is
                // offset by 6.7 s per part, and the upper 28% of u, so hidden parts of a meteor do
                // not count as evidence.
                if (Kind == ObservationKernels.Meteors && Mathf.Repeat(Age - parameters[i].z * 6.7f, 22f) > 2.8f) continue;
                if (Kind == ObservationKernels.Meteors && parameters[i].x > .72f) continue;
                // Aurora, whirlpool, glowing tide and waterspout samples within the listed v
                // ranges are skipped, so those rows never count as evidence.
                if (Kind == ObservationKernels.Aurora && (parameters[i].y < .08f || parameters[i].y > .85f)) continue;
                if ((Kind == ObservationKernels.Whirlpool || Kind == ObservationKernels.GlowingTide) && (parameters[i].y < .08f || parameters[i].y > .92f)) continue;
                if (Kind == ObservationKernels.Waterspout && parameters[i].y > .85f) continue;
                Vector3 point = transform.TransformPoint(positions[i]);
                Vector3 viewport = camera.WorldToViewportPoint(point);
                // The viewport z is distance along the view, compared with the clip planes, and x
                // and y must lie at least 2.5% inside each frame edge.
                if (viewport.z <= camera.nearClipPlane || viewport.z >= camera.farClipPlane || viewport.x < .025f || viewport.x > .975f || viewport.y < .025f || viewport.y > .975f) continue;
                Vector3 delta = point - camera.transform.position;
                if (!Physics.Raycast(camera.transform.position, delta.normalized, delta.magnitude, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)
                    && !MarinePhotoOcclusion.Blocked(camera.transform.position, point, null))
                {
                    min = Vector2.Min(min, viewport); max = Vector2.Max(max, viewport);
                    // Needs five clear samples whose viewport box exceeds 0.0006 in area: a 0.03
                    // by 0.03 spread gives 0.0009 and passes, while 0.02 by 0.02 gives 0.0004 and
                    // fails.
                    if (++visible >= 5 && (max.x - min.x) * (max.y - min.y) > .0006f) return true;
                }
            }
            return false;
        }

        void OnDestroy()
        {
            // Mesh and material instances were created in Initialize and are owned here, so they
            // are destroyed with the component.
            if (mesh) Destroy(mesh);
            if (material) Destroy(material);
            if (waterMaterial) Destroy(waterMaterial);
        }
    }

    /// <summary>Shared camera-agnostic proof that a requested subject is recognisably present in the frame.
    /// Point checks reject targets outside the frame, under the water surface or occluded.</summary>
    public static class PhotoEvidence
    {
        public static bool Point(Camera camera, Vector3 point, bool aboveWater = true, Transform subjectVessel = null)
        {
            if (!camera) return false;
            Vector3 viewport = camera.WorldToViewportPoint(point);
            // Same 2.5% frame margin as VisibleIn, but points exactly on a clip plane are still
            // accepted here.
            if (viewport.z < camera.nearClipPlane || viewport.z > camera.farClipPlane || viewport.x < .025f || viewport.x > .975f || viewport.y < .025f || viewport.y > .975f) return false;
            bool gerstnerCovered = false;
            // Only points below y 5 are checked against the deformed ocean, and only when an
            // environment with an ocean is active.
            if (aboveWater && point.y < 5f && CinematicEnvironment.Active && CinematicEnvironment.Active.Ocean)
            {
                WaterSearchParameters parameters = new WaterSearchParameters
                {
                    targetPositionWS = point, startPositionWS = point, error = .08f, maxIterations = 8, includeDeformation = true
                };
                gerstnerCovered = CinematicEnvironment.Active.Ocean.ProjectPointOnWaterSurface(parameters, out WaterSearchResult result);
                // A successful projection rejects any point less than 0.08 above the found
                // surface, so a point inside a wave crest counts as underwater.
                if (gerstnerCovered && point.y < result.projectedPositionWS.y + .08f) return false;
            }
            // If no projection was made or it failed, a flat sea is assumed and points below 0.15
            // are rejected; aboveWater false skips both water tests.
            if (aboveWater && !gerstnerCovered && point.y < .15f) return false;
            Vector3 delta = point - camera.transform.position;
            // The ray stops 0.15 short of the point, so a collider surface at the target itself
            // does not count as a blocker.
            return !Physics.Raycast(camera.transform.position, delta.normalized, delta.magnitude - .15f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)
                && !MarinePhotoOcclusion.Blocked(camera.transform.position, point, subjectVessel);
        }

        /// <summary>
        /// Scratch buffer shared by every Skinned call and overwritten by each one.
        /// </summary>
        static readonly Plane[] FrustumPlanes = new Plane[6];

        public static bool Vessel(Camera camera, Transform ship)
        {
            if (!ship || !ship.gameObject.activeInHierarchy) return false;
            int visible = 0;
            foreach (var renderer in ship.GetComponentsInChildren<MeshRenderer>())
            {
                // Disabled renderers and those whose bounds diagonal squared is under 0.5 are
                // skipped.
                if (!renderer.enabled || renderer.bounds.size.sqrMagnitude < .5f) continue;
                // Each renderer contributes up to three probes: its centre and 70% of its
                // half-height above and below.
                Bounds b = renderer.bounds; Vector3 lifted = Vector3.up * b.extents.y * .7f;
                // The count is shared across all renderers, so three passing probes from one tall
                // renderer or from three different ones are enough.
                if (Point(camera, b.center, subjectVessel: ship) && ++visible >= 3) return true;
                if (Point(camera, b.center + lifted, subjectVessel: ship) && ++visible >= 3) return true;
                if (Point(camera, b.center - lifted, subjectVessel: ship) && ++visible >= 3) return true;
            }
            return false;
        }

        /// <summary>Sampled pose proof for characters whose visible geometry lives in one skinned
        /// mesh: permits evidence only if the actual current baked body has enough vertices in frame.</summary>
        public static bool Skinned(Camera camera, SkinnedMeshRenderer body, ref Mesh snapshot, List<Vector3> vertices)
        {
            // The culling mask test rejects bodies on a layer this camera does not render, even
            // when they are in view.
            if (!camera || !body || !body.enabled || body.forceRenderingOff || !body.gameObject.activeInHierarchy || !body.sharedMesh || (camera.cullingMask & (1 << body.gameObject.layer)) == 0) return false;
            GeometryUtility.CalculateFrustumPlanes(camera, FrustumPlanes);
            // A frustum test on the renderer bounds runs before the more costly BakeMesh.
            if (!GeometryUtility.TestPlanesAABB(FrustumPlanes, body.bounds)) return false;
            // The snapshot mesh is created once and handed back through ref, so the caller keeps
            // and reuses it; it is hidden and never saved.
            if (!snapshot) snapshot = new Mesh { name = "Photo evidence pose", hideFlags = HideFlags.HideAndDontSave };
            body.BakeMesh(snapshot);
            snapshot.GetVertices(vertices);
            // Aims for about 48 samples: 1000 vertices give a stride of ceil(20.83) = 21.
            int stride = Mathf.Max(1, Mathf.CeilToInt(vertices.Count / 48f));
            int visible = 0; Vector2 min = Vector2.one, max = Vector2.zero;
            for (int i = 0; i < vertices.Count; i += stride)
            {
                Vector3 world = body.transform.TransformPoint(vertices[i]);
                if (Point(camera, world))
                {
                    Vector2 viewport = camera.WorldToViewportPoint(world);
                    min = Vector2.Min(min, viewport); max = Vector2.Max(max, viewport);
                    // Three visible samples are needed with a viewport box diagonal of at least
                    // 0.006, since 0.006 squared is 3.6e-5.
                    if (++visible >= 3 && (max - min).sqrMagnitude >= 3.6e-5f) return true;
                }
            }
            return false;
        }
    }

    /// <summary>Placement checks for events added to the sea: clear of existing traffic and outside the
    /// camera's widened view.</summary>
    public static class SeaPlacement
    {
        static readonly Plane[] planes = new Plane[6];
        public static bool ClearOfTraffic(Vector3 position, float radius)
        {
            CinematicEnvironment env = CinematicEnvironment.Active;
            // With no active environment, session or traffic there is nothing to avoid, so every
            // position counts as clear.
            if (!env || !env.Session || !env.Session.Director.Traffic) return true;
            foreach (CoastalFleet vessel in env.Session.Director.Traffic.Ships)
            {
                Vector3 d = vessel.transform.position - position; d.y = 0f;
                // Distance is measured in the horizontal plane only, because d.y is zeroed.
                if (d.magnitude < radius) return false;
            }
            return true;
        }

        public static bool OutsideView(Camera camera, Bounds bounds, float margin = 12f)
        {
            if (!camera) return false;
            // Rebuilds the frustum with a field of view of at least 72 degrees, using the camera's
            // aspect and clip distances, so spots just outside a narrow view are still rejected.
            GeometryUtility.CalculateFrustumPlanes(Matrix4x4.Perspective(Mathf.Max(72f, camera.fieldOfView), camera.aspect, camera.nearClipPlane, camera.farClipPlane) * camera.worldToCameraMatrix, planes);
            // Expand grows the total size, so doubling the margin adds margin on each side: 12
            // units by default.
            bounds.Expand(margin * 2f);
            return !GeometryUtility.TestPlanesAABB(planes, bounds);
        }

        /// <summary>Sphere test against the widened view frustum: the sphere is outside the view when it lies
        /// wholly behind any one of the frustum planes.</summary>
        public static bool OutsideViewSphere(Camera camera, Vector3 centre, float radius)
        {
            if (!camera) return false;
            GeometryUtility.CalculateFrustumPlanes(Matrix4x4.Perspective(Mathf.Max(72f, camera.fieldOfView), camera.aspect, camera.nearClipPlane, camera.farClipPlane) * camera.worldToCameraMatrix, planes);
            foreach (Plane plane in planes)
                if (plane.GetDistanceToPoint(centre) < -radius) return true;
            return false;
        }

        /// <summary>Finds a natural off-camera start position and the renderer bounds that may be visible
        /// from it.</summary>
        public static bool TryFindEncounter(Camera camera, Vector3 outward, bool colossal, out Vector3 position, out Bounds startBounds)
        {
            for (int attempt = 0; attempt < 64; attempt++)
            {
                // The bearing swings up to 148 degrees either way from outward, and the range is
                // 125 to 185 for colossal encounters and 72 to 115 otherwise, scaled by outward's
                // length.
                Vector3 candidate = Quaternion.Euler(0f, Random.Range(-148f, 148f), 0f) * outward * Random.Range(colossal ? 125 : 72, colossal ? 185 : 115);
                Vector3 side = Vector3.Cross(Vector3.up, candidate.normalized);
                // The bounds centre is moved 65 units sideways from the candidate and faces back
                // along side, so the tested volume covers the path from that offset point.
                Vector3 centre = candidate - side * 65f;
                Quaternion look = Quaternion.LookRotation(-side);
                Vector3 right = look * Vector3.right, forward = look * Vector3.forward;
                // Yaw-only axis components give an axis-aligned box around a footprint 10 by 24
                // units, or 28 by 76 when colossal.
                Vector3 extents = new Vector3(Mathf.Abs(right.x), 0f, Mathf.Abs(right.z)) * (colossal ? 14f : 5f)
                    + new Vector3(Mathf.Abs(forward.x), 0f, Mathf.Abs(forward.z)) * (colossal ? 38f : 12f);
                Bounds bounds = new Bounds(centre + Vector3.up * (colossal ? 18f : 7f), extents * 2f + Vector3.up * (colossal ? 48f : 22f));
                // Both the offset centre and the candidate must be clear of traffic, and the
                // lifted bounds must lie outside the widened view.
                if (ClearOfTraffic(centre, colossal ? 72f : 44f) && ClearOfTraffic(candidate, colossal ? 65f : 35f) && OutsideView(camera, bounds))
                {
                    position = candidate; startBounds = bounds; return true;
                }
            }
            // After 64 failed tries, both outputs are default and the caller gets false.
            position = default; startBounds = default; return false;
        }

        /// <summary>Ordinary-event placement uses the same widened frustum check; the caller supplies
        /// sea distance and the bounding size.</summary>
        public static bool TryFind(Camera camera, Vector3 outward, float near, float far, Vector3 size, float height, out Vector3 position)
        {
            for (int attempt = 0; attempt < 48; attempt++)
            {
                float bearing = Random.Range(-148f, 148f), range = Random.Range(near, far);
                Vector3 candidate = Quaternion.Euler(0f, bearing, 0f) * outward * range;
                // Placements at height 45 or more skip the traffic check; otherwise the radius is
                // min(60, 0.35 * size.x) + 24, so size.x 100 gives 35 + 24 = 59.
                if ((height >= 45f || ClearOfTraffic(candidate, Mathf.Min(60f, size.x * .35f) + 24f))
                    && OutsideView(camera, new Bounds(candidate + Vector3.up * height, size)))
                {
                    position = candidate; return true;
                }
            }
            position = default; return false;
        }
    }
}
