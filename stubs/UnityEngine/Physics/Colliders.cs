// Stand-in for the Unity engine: Collider and the box, sphere, capsule and mesh colliders, tested
// against in world space with the transform's position, rotation and lossy scale.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        // The shape in world space is made again when the transform, a parent (or a setting) changes.
        // The queries read bounds first, which brings it up to date for Cast and Pieces.
        private readonly List<(Transform transform, Vector3 position, Quaternion rotation, Vector3 scale)> m_Seen = new();
        private bool m_Fresh;
        internal Bounds m_Bounds;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal override void Attach(GameObject owner)
        {
            base.Attach(owner);
            PhysicsWorld.Add(this);
        }

        /// <summary>The Rigidbody on this object or the nearest parent.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t is not null; t = t.parent)
                    foreach (Component component in t.gameObject.ComponentList)
                        if (component is Rigidbody body && !body.m_Destroyed) return body;
                return null;
            }
        }

        /// <summary>The world-space box around the shape.</summary>
        public Bounds bounds
        {
            // The box is built even when the collider is disabled or its object is inactive,
            // whereas Unity then returns an empty box.
            get
            {
                if (!m_Fresh || !Unmoved() || !Current())
                {
                    m_Seen.Clear();
                    for (Transform t = transform; t is not null; t = t.parent) m_Seen.Add((t, t.localPosition, t.localRotation, t.localScale));
                    m_Fresh = true;
                    Build(transform.localToWorldMatrix);
                }
                return m_Bounds;
            }
        }

        internal bool Live => !m_Destroyed && enabled && gameObject.activeInHierarchy && PhysicsWorld.Loaded(gameObject);

        internal void Changed() => m_Fresh = false;

        internal virtual bool Current() => true;

        /// <summary>Makes the world-space shape and m_Bounds from the local-to-world matrix.</summary>
        internal abstract void Build(Matrix4x4 matrix);

        /// <summary>The nearest hit of a ray (radius 0) or a sphere within maxDistance; none when it starts inside.</summary>
        internal abstract bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance, out Vector3 normal);

        /// <summary>Adds the shape's convex pieces in world space (for a mesh, only those near the region).</summary>
        internal abstract void Pieces(Bounds region, List<Convex> into);

        // Whether this transform and its parents keep the local values seen when the shape was made.
        private bool Unmoved()
        {
            int level = 0;
            for (Transform t = transform; t is not null; t = t.parent, level++)
            {
                if (level >= m_Seen.Count) return false;
                var seen = m_Seen[level];
                if (!ReferenceEquals(seen.transform, t) || !seen.position.Equals(t.localPosition) || !seen.rotation.Equals(t.localRotation) || !seen.scale.Equals(t.localScale))
                    return false;
            }
            return level == m_Seen.Count;
        }

        internal static Vector3 Abs(Vector3 v) => new(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        internal static Vector3 Column(Matrix4x4 m, int axis) =>
            axis == 0 ? new Vector3(m.m00, m.m10, m.m20) : axis == 1 ? new Vector3(m.m01, m.m11, m.m21) : new Vector3(m.m02, m.m12, m.m22);

        internal static bool Take(int result, float t, Vector3 n, out float distance, out Vector3 normal)
        {
            distance = t;
            normal = n;
            return result == Geometry.Hit;
        }

        internal static bool CastCapsule(Vector3 a, Vector3 b, float r, Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            float t = maxDistance;
            Vector3 n = default;
            return Take(Geometry.Capsule(origin, direction, a, b, r + radius, ref t, ref n), t, n, out distance, out normal);
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_Center, m_Size = Vector3.one;
        private Vector3 m_WorldCenter, m_Half, m_X, m_Y, m_Z;

        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public Vector3 size { get => m_Size; set { m_Size = value; Changed(); } }

        internal override void Build(Matrix4x4 matrix)
        {
            Vector3 x = Column(matrix, 0), y = Column(matrix, 1), z = Column(matrix, 2);
            m_WorldCenter = matrix.MultiplyPoint3x4(m_Center);
            m_Half = Abs(new Vector3(m_Size.x * x.magnitude, m_Size.y * y.magnitude, m_Size.z * z.magnitude)) * 0.5f;
            m_X = x.normalized;
            m_Y = y.normalized;
            m_Z = z.normalized;
            m_Bounds = new Bounds(m_WorldCenter, (Abs(m_X) * m_Half.x + Abs(m_Y) * m_Half.y + Abs(m_Z) * m_Half.z) * 2f);
        }

        private Vector3 ToBox(Vector3 v) => new(Vector3.Dot(v, m_X), Vector3.Dot(v, m_Y), Vector3.Dot(v, m_Z));

        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            float t = maxDistance;
            Vector3 n = default;
            int result = Geometry.RoundedBox(ToBox(origin - m_WorldCenter), ToBox(direction), m_Half, radius, ref t, ref n);
            return Take(result, t, m_X * n.x + m_Y * n.y + m_Z * n.z, out distance, out normal);
        }

        internal override void Pieces(Bounds region, List<Convex> into)
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = m_WorldCenter + m_X * ((i & 1) == 0 ? -m_Half.x : m_Half.x) + m_Y * ((i & 2) == 0 ? -m_Half.y : m_Half.y) + m_Z * ((i & 4) == 0 ? -m_Half.z : m_Half.z);
            into.Add(new Convex(0f, corners));
        }
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// The sphere's center stays at zero here, because no setter for it is declared, while
        /// Unity's SphereCollider has a settable center.
        /// </summary>
        private Vector3 m_Center, m_WorldCenter;
        private float m_Radius = 0.5f, m_WorldRadius;

        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }

        internal override void Build(Matrix4x4 matrix)
        {
            m_WorldCenter = matrix.MultiplyPoint3x4(m_Center);
            m_WorldRadius = Math.Abs(m_Radius) * Math.Max(Column(matrix, 0).magnitude, Math.Max(Column(matrix, 1).magnitude, Column(matrix, 2).magnitude));
            m_Bounds = new Bounds(m_WorldCenter, Vector3.one * (2f * m_WorldRadius));
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            float t = maxDistance;
            Vector3 n = default;
            return Take(Geometry.Sphere(origin, direction, m_WorldCenter, m_WorldRadius + radius, ref t, ref n), t, n, out distance, out normal);
        }

        internal override void Pieces(Bounds region, List<Convex> into) => into.Add(new Convex(m_WorldRadius, m_WorldCenter));
    }

    public class CapsuleCollider : Collider
    {
        /// <summary>
        /// The capsule's center stays at zero and its direction stays the Y axis here, while
        /// Unity's CapsuleCollider lets both be set.
        /// </summary>
        private Vector3 m_Center, m_A, m_B;
        private float m_Radius = 0.5f, m_Height = 2f, m_WorldRadius;
        private int m_Direction = 1;

        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }
        public float height { get => m_Height; set { m_Height = value; Changed(); } }

        internal override void Build(Matrix4x4 matrix)
        {
            int along = m_Direction is 0 or 2 ? m_Direction : 1;
            Vector3 axis = Column(matrix, along);
            float across = Math.Max(Column(matrix, (along + 1) % 3).magnitude, Column(matrix, (along + 2) % 3).magnitude);
            m_WorldRadius = Math.Abs(m_Radius) * across;
            float half = Math.Max(0f, m_Height * axis.magnitude * 0.5f - m_WorldRadius);
            Vector3 c = matrix.MultiplyPoint3x4(m_Center);
            m_A = c - axis.normalized * half;
            m_B = c + axis.normalized * half;
            m_Bounds = Geometry.Around(new[] { m_A, m_B }, m_WorldRadius);
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance, out Vector3 normal) =>
            CastCapsule(m_A, m_B, m_WorldRadius, origin, direction, radius, maxDistance, out distance, out normal);

        internal override void Pieces(Bounds region, List<Convex> into) => into.Add(new Convex(m_WorldRadius, m_A, m_B));
    }

    /// <summary>Tests the triangles of its mesh (rays hit only front faces, as Unity's default).</summary>
    public class MeshCollider : Collider
    {
        private Mesh m_Mesh, m_MeshUsed;
        private Bounds m_MeshBounds;
        private Vector3[] m_World = Array.Empty<Vector3>();
        private int[] m_Triangles = Array.Empty<int>();

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; Changed(); } }

        // The mesh is read again when it is another one or its bounds changed (RecalculateBounds).
        internal override bool Current() => m_Mesh ? ReferenceEquals(m_Mesh, m_MeshUsed) && m_Mesh.bounds.Equals(m_MeshBounds) : m_MeshUsed is null;

        internal override void Build(Matrix4x4 matrix)
        {
            Mesh mesh = m_Mesh ? m_Mesh : null;
            Vector3[] vertices = mesh?.vertices ?? Array.Empty<Vector3>();
            m_World = new Vector3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++) m_World[i] = matrix.MultiplyPoint3x4(vertices[i]);
            m_Triangles = (vertices.Length > 0 ? mesh.triangles : null) ?? Array.Empty<int>();
            m_MeshUsed = mesh;
            m_MeshBounds = mesh?.bounds ?? default;
            m_Bounds = m_World.Length > 0 ? Geometry.Around(m_World, 0f) : new Bounds(matrix.MultiplyPoint3x4(Vector3.zero), Vector3.zero);
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            float t = maxDistance;
            Vector3 n = default;
            bool hit = false;
            if (m_Triangles.Length >= 3)
            {
                // Only triangles near the swept segment are tried.
                float reach = Math.Min(maxDistance, (m_Bounds.center - origin).magnitude + m_Bounds.extents.magnitude + radius);
                Bounds region = Geometry.Around(new[] { origin, origin + direction * reach }, radius + 1e-4f);
                for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
                {
                    Vector3 v0 = m_World[m_Triangles[i]], v1 = m_World[m_Triangles[i + 1]], v2 = m_World[m_Triangles[i + 2]];
                    if (!Near(region, v0, v1, v2)) continue;
                    int result = radius > 0f ? Geometry.RoundedTriangle(origin, direction, v0, v1, v2, radius, ref t, ref n)
                        : Geometry.Triangle(origin, direction, v0, v1, v2, false, ref t, ref n);
                    if (result == Geometry.Hit) hit = true;
                }
            }
            distance = t;
            normal = n;
            return hit;
        }

        internal override void Pieces(Bounds region, List<Convex> into)
        {
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                Vector3 v0 = m_World[m_Triangles[i]], v1 = m_World[m_Triangles[i + 1]], v2 = m_World[m_Triangles[i + 2]];
                if (Near(region, v0, v1, v2)) into.Add(new Convex(0f, v0, v1, v2));
            }
        }

        private static bool Near(Bounds region, Vector3 v0, Vector3 v1, Vector3 v2)
        {
            Vector3 min = region.min, max = region.max;
            return Math.Max(v0.x, Math.Max(v1.x, v2.x)) >= min.x && Math.Min(v0.x, Math.Min(v1.x, v2.x)) <= max.x
                && Math.Max(v0.y, Math.Max(v1.y, v2.y)) >= min.y && Math.Min(v0.y, Math.Min(v1.y, v2.y)) <= max.y
                && Math.Max(v0.z, Math.Max(v1.z, v2.z)) >= min.z && Math.Min(v0.z, Math.Min(v1.z, v2.z)) <= max.z;
        }
    }
}
