// Stand-in for the Unity engine: CharacterController, an upright capsule that Move sweeps against the
// solid colliders, stopping skinWidth short of them and sliding along what it hits.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ControllerColliderHit
    {
        internal ControllerColliderHit(CharacterController controller, RaycastHit hit, Vector3 motion)
        {
            this.controller = controller;
            collider = hit.collider;
            point = hit.point;
            normal = hit.normal;
            moveDirection = motion.normalized;
        }

        public CharacterController controller { get; }
        public Collider collider { get; }
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public Vector3 moveDirection { get; }
    }

    public class CharacterController : Collider
    {
        private bool m_Grounded;
        private float m_Radius = 0.5f, m_Height = 2f, m_WorldRadius, m_Half;
        private Vector3 m_Center, m_Offset;

        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }
        public float height { get => m_Height; set { m_Height = value; Changed(); } }
        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public float skinWidth { get; set; } = 0.08f;
        /// <summary>Whether the last Move touched something below the capsule.</summary>
        public bool isGrounded => m_Grounded;

        internal override void Build(Matrix4x4 matrix)
        {
            Vector3 origin = matrix.MultiplyPoint3x4(Vector3.zero);
            m_Offset = matrix.MultiplyPoint3x4(m_Center) - origin;
            m_WorldRadius = Math.Abs(m_Radius) * Math.Max(Column(matrix, 0).magnitude, Column(matrix, 2).magnitude);
            m_Half = Math.Max(0f, m_Height * Column(matrix, 1).magnitude * 0.5f - m_WorldRadius);
            Segment(origin, out Vector3 a, out Vector3 b);
            m_Bounds = Geometry.Around(new[] { a, b }, m_WorldRadius);
        }

        // The capsule stays upright whatever the rotation.
        private void Segment(Vector3 position, out Vector3 a, out Vector3 b)
        {
            a = position + m_Offset - Vector3.up * m_Half;
            b = position + m_Offset + Vector3.up * m_Half;
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            Segment(m_Bounds.center - m_Offset, out Vector3 a, out Vector3 b);
            return CastCapsule(a, b, m_WorldRadius, origin, direction, radius, maxDistance, out distance, out normal);
        }

        internal override void Pieces(Bounds region, List<Convex> into)
        {
            Segment(m_Bounds.center - m_Offset, out Vector3 a, out Vector3 b);
            into.Add(new Convex(m_WorldRadius, a, b));
        }

        /// <summary>Moves by motion, up to four slides along what it hits; sends OnControllerColliderHit for each hit.</summary>
        public void Move(Vector3 motion)
        {
            m_Grounded = false;
            if (!Live) return;
            _ = bounds; // brings the shape up to date
            float skin = Math.Max(skinWidth, 1e-4f);
            Vector3 position = transform.position, remaining = motion;
            var hits = new List<ControllerColliderHit>();
            for (int i = 0; i < 4 && remaining.sqrMagnitude > 1e-12f; i++)
            {
                float length = remaining.magnitude;
                Vector3 direction = remaining / length;
                // Stops where the gap along the surface's normal is skinWidth, so the sweep looks
                // farther than the move: an oblique approach reaches that gap sooner.
                bool hitSomething = Sweep(position, direction, length + skin * 10f, out RaycastHit hit);
                float travel = hitSomething ? hit.distance - skin / Math.Max(-Vector3.Dot(direction, hit.normal), 1e-3f) : length;
                if (travel >= length)
                {
                    position += remaining;
                    break;
                }
                travel = Math.Max(0f, travel);
                position += direction * travel;
                remaining = direction * (length - travel);
                float into = Vector3.Dot(remaining, hit.normal);
                if (into < 0f) remaining -= hit.normal * into;
                if (hit.normal.y > 0.05f) m_Grounded = true;
                hits.Add(new ControllerColliderHit(this, hit, motion));
            }
            transform.position = position;
            foreach (ControllerColliderHit hit in hits) PhysicsWorld.Deliver(gameObject, "OnControllerColliderHit", hit);
        }

        // The capsule as a row of spheres no farther apart than the radius.
        private bool Sweep(Vector3 position, Vector3 direction, float distance, out RaycastHit hit)
        {
            Segment(position, out Vector3 a, out Vector3 b);
            float r = Math.Max(m_WorldRadius, 1e-3f);
            int count = Math.Max(2, (int)Math.Ceiling((b - a).magnitude / r) + 1);
            var centers = new Vector3[count];
            for (int i = 0; i < count; i++) centers[i] = Vector3.Lerp(a, b, i / (count - 1f));
            return Physics.SweepSpheres(centers, r, direction, distance, c => c.transform.IsChildOf(transform), out hit);
        }
    }
}
