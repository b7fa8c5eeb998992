// Stand-in for the Unity engine: 2D physics as far as the scripts use it. Ray casts in the XY plane
// against box colliders, and forces that move a 2D body (no gravity or contacts).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public abstract class Collider2D : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal override void Attach(GameObject owner)
        {
            base.Attach(owner);
            PhysicsWorld.Hook();
            PhysicsWorld.Colliders2D.Add(this);
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);

        internal bool Live => !m_Destroyed && enabled && gameObject.activeInHierarchy && PhysicsWorld.Loaded(gameObject);

        /// <summary>A ray in the XY plane; one that starts inside hits at distance 0.</summary>
        internal abstract int Cast(Vector3 origin, Vector3 direction, ref float distance, ref Vector3 normal);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override int Cast(Vector3 origin, Vector3 direction, ref float distance, ref Vector3 normal)
        {
            Quaternion q = transform.rotation, inverse = Quaternion.Inverse(q);
            Vector3 c = transform.position, s = transform.lossyScale;
            var half = new Vector3(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f, 1f);
            Vector3 local = inverse * new Vector3(origin.x - c.x, origin.y - c.y, 0f), n = normal;
            int result = Geometry.Box(local, inverse * direction, half, ref distance, ref n);
            if (result == Geometry.Hit) normal = q * n;
            return result;
        }
    }

    public class Rigidbody2D : Component
    {
        private Vector2 m_Velocity, m_Force;

        internal override void Attach(GameObject owner)
        {
            base.Attach(owner);
            PhysicsWorld.Hook();
            PhysicsWorld.Bodies2D.Add(this);
        }

        /// <summary>A force for the next fixed step, of a body of mass 1 (it does not turn the body).</summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position) => m_Force += force;

        internal void Integrate(float dt)
        {
            m_Velocity += m_Force * dt;
            m_Force = Vector2.zero;
            transform.position += (Vector3)(m_Velocity * dt);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody => collider ? collider.attachedRigidbody : null;
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>The distance as a fraction of the ray's length.</summary>
        public float fraction { get; internal set; }
    }

    public static class Physics2D
    {
        /// <summary>The nearest collider on the ray (triggers too, and those it starts inside, as Unity's defaults).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            var hit = new RaycastHit2D();
            Vector3 d = ((Vector3)direction).normalized, o = origin;
            if (d == Vector3.zero) return hit;
            float best = distance;
            PhysicsWorld.Colliders2D.RemoveAll(c => c.m_Destroyed);
            foreach (Collider2D collider in PhysicsWorld.Colliders2D)
            {
                if (!collider.Live || (Physics.DefaultRaycastLayers & (1 << collider.gameObject.layer)) == 0) continue;
                float t = best;
                Vector3 n = default;
                int result = collider.Cast(o, d, ref t, ref n);
                if (result == Geometry.Inside) { t = 0f; n = -d; }
                else if (result != Geometry.Hit) continue;
                if (t > best || hit.collider && t == best) continue;
                best = t;
                hit = new RaycastHit2D { collider = collider, point = o + d * t, normal = n, distance = t, fraction = distance > 0f ? t / distance : 0f };
            }
            return hit;
        }
    }
}
