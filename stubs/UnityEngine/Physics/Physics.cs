// Stand-in for the Unity engine: the physics queries (ray, sphere and line casts, sphere overlaps),
// RaycastHit, LayerMask and the names of the layers.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>Whether queries hit triggers; UseGlobal follows Unity's default setting, which hits them.</summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        private Collider m_Collider;
        private Vector3 m_Point, m_Normal;
        private float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Collider collider => m_Collider;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public float distance => m_Distance;
        public Rigidbody rigidbody => m_Collider ? m_Collider.attachedRigidbody : null;

        /// <summary>The transform of the Rigidbody that was hit, else of the collider.</summary>
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                return body ? body.transform : m_Collider ? m_Collider.transform : null;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        internal static readonly Vector3 DefaultGravity = new(0f, -9.81f, 0f);
        private static readonly List<RaycastHit> s_Hits = new();

        static Physics() => PhysicsWorld.Hook();

        public static Vector3 gravity { get; set; } = DefaultGravity;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Nearest(origin, direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Fills results with the hits, nearest first, and returns how many it stored.</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Cast(origin, direction, maxDistance, 0f, layerMask, queryTriggerInteraction, s_Hits);
            // Unlike Unity, which gives no order for these hits, this stub sorts them nearest
            // first, so when results is too short it keeps the nearest hits and drops the farther
            // ones.
            int count = Math.Min(s_Hits.Count, results.Length);
            s_Hits.CopyTo(0, results, 0, count);
            return count;
        }

        /// <summary>Sweeps a sphere; colliders that the sphere overlaps at its start are not hit.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Nearest(origin, direction, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 delta = end - start;
            return Raycast(start, delta, out hitInfo, delta.magnitude, layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var probe = new Convex(radius, position);
            var region = new Bounds(position, Vector3.one * (2f * radius));
            var found = new List<Collider>();
            foreach (Collider collider in PhysicsWorld.Colliders())
                if (Wanted(collider, layerMask, queryTriggerInteraction) && PhysicsWorld.Overlap(probe, region, collider, collider.bounds))
                    found.Add(collider);
            return found.ToArray();
        }

        private static bool Wanted(Collider collider, int layerMask, QueryTriggerInteraction query) =>
            collider.Live && (layerMask & (1 << collider.gameObject.layer)) != 0 && !(collider.isTrigger && query == QueryTriggerInteraction.Ignore);

        private static bool Nearest(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            Cast(origin, direction, maxDistance, radius, layerMask, query, s_Hits);
            hitInfo = s_Hits.Count > 0 ? s_Hits[0] : default;
            return s_Hits.Count > 0;
        }

        /// <summary>Every collider hit by a ray (radius 0) or a swept sphere, one hit each, nearest first (among the given colliders, or all).</summary>
        internal static void Cast(Vector3 origin, Vector3 direction, float maxDistance, float radius, int layerMask, QueryTriggerInteraction query,
            List<RaycastHit> hits, Func<Collider, bool> skip = null, List<Collider> among = null)
        {
            hits.Clear();
            float length = direction.magnitude;
            if (length < 1e-6f || !(maxDistance >= 0f)) return;
            Vector3 d = direction / length;
            var ray = new Ray(origin, d);
            foreach (Collider collider in among ?? PhysicsWorld.Colliders())
            {
                if (!Wanted(collider, layerMask, query)) continue;
                if (!Geometry.Grow(collider.bounds, radius + 1e-4f).IntersectRay(ray, out float enter) || enter > maxDistance) continue;
                if (skip is not null && skip(collider)) continue;
                if (collider.Cast(origin, d, radius, maxDistance, out float t, out Vector3 normal))
                    hits.Add(new RaycastHit(collider, origin + d * t - normal * radius, normal, t));
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
        }

        /// <summary>Sweeps a row of spheres together (a capsule) against the solid colliders; the nearest hit wins.</summary>
        internal static bool SweepSpheres(Vector3[] centers, float radius, Vector3 direction, float distance, Func<Collider, bool> skip, out RaycastHit nearest)
        {
            nearest = default;
            bool found = false;
            var ends = new List<Vector3>(centers);
            foreach (Vector3 c in centers) ends.Add(c + direction * distance);
            Bounds swept = Geometry.Around(ends, radius);
            foreach (Collider collider in PhysicsWorld.Colliders())
            {
                if (!collider.Live || collider.isTrigger || !Geometry.Touch(swept, collider.bounds, 0f) || skip(collider)) continue;
                foreach (Vector3 center in centers)
                    if (collider.Cast(center, direction, radius, distance, out float t, out Vector3 normal) && t < distance)
                    {
                        distance = t;
                        nearest = new RaycastHit(collider, center + direction * t - normal * radius, normal, t);
                        found = true;
                    }
            }
            return found;
        }
    }

    public struct LayerMask
    {
        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new() { m_Mask = intVal };

        public static int NameToLayer(string layerName) => Layers.Find(layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The layer names: Unity's built-in ones, and those a scene set-up gives to the project's layers.</summary>
    public static class Layers
    {
        private static readonly string[] s_Names = new string[32];

        static Layers()
        {
            Runtime.Resetting += Clear;
            Clear();
        }

        /// <summary>Names a project layer (8..31 in Unity's tag manager), as the project's settings would.</summary>
        public static void Name(int layer, string name)
        {
            if (layer < 0 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer), "A layer is 0..31.");
            s_Names[layer] = name;
        }

        internal static int Find(string name) => string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(s_Names, name);

        private static void Clear()
        {
            Array.Clear(s_Names);
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }
    }
}
