// Stand-in for the Unity engine: Rigidbody and the joints. A body integrates its forces, gravity and
// velocity each fixed step and stops at the colliders in its way (no solver, no rotation from
// contacts); a spring joint pulls its body towards the connected body's anchor.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    public class Rigidbody : Component
    {
        // Ledges up to this high (or half the body's height) do not stop it sideways; it lands on them.
        private const float StepHeight = 0.1f;

        private float m_Mass = 1f;
        private Vector3 m_VelocityChange, m_Acceleration;
        private Vector3? m_MoveTo;
        private readonly List<RaycastHit> m_Hits = new();
        private readonly List<Collider> m_Near = new();
        /// <summary>The velocity before this step's stop, which the collision messages report.</summary>
        internal Vector3 m_ImpactVelocity;

        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }

        internal override void Attach(GameObject owner)
        {
            base.Attach(owner);
            PhysicsWorld.Add(this);
        }

        internal bool Live => !m_Destroyed && gameObject.activeInHierarchy && PhysicsWorld.Loaded(gameObject);

        /// <summary>Forces wait for the next fixed step, as in Unity.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Acceleration += force / m_Mass; break;
                case ForceMode.Acceleration: m_Acceleration += force; break;
                case ForceMode.Impulse: m_VelocityChange += force / m_Mass; break;
                default: m_VelocityChange += force; break;
            }
        }

        /// <summary>Pushes away from the point, fading to nothing at the radius (a radius of 0 does not fade).</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 position = transform.position;
            float distance = Vector3.Distance(position, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius) return;
            Vector3 away = (position - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            if (away == Vector3.zero) away = Vector3.up;
            AddForce(away * (explosionForce * (explosionRadius > 0f ? 1f - distance / explosionRadius : 1f)), mode);
        }

        /// <summary>Moves the body there at the next fixed step.</summary>
        public void MovePosition(Vector3 position) => m_MoveTo = position;

        internal void ApplyMovePosition()
        {
            if (m_MoveTo is { } target) transform.position = target;
            m_MoveTo = null;
        }

        internal void Integrate(float dt)
        {
            if (isKinematic)
            {
                m_VelocityChange = m_Acceleration = Vector3.zero;
                return;
            }
            Vector3 velocity = linearVelocity + m_VelocityChange + (m_Acceleration + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            m_VelocityChange = m_Acceleration = Vector3.zero;
            velocity /= 1f + dt * linearDamping;
            m_ImpactVelocity = velocity;
            Vector3 move = velocity * dt;
            Block(ref move, ref velocity);
            transform.position += move;
            linearVelocity = velocity;
            Vector3 spin = angularVelocity / (1f + dt * angularDamping);
            angularVelocity = spin;
            if (spin.sqrMagnitude > 1e-12f) transform.rotation = Quaternion.AngleAxis(spin.magnitude * dt * Mathf.Rad2Deg, spin) * transform.rotation;
        }

        // Rays from the body's box (its solid colliders' bounds) along the move: sideways from its
        // middle, down from just above its bottom, up from its centre.
        private void Block(ref Vector3 move, ref Vector3 velocity)
        {
            Bounds? own = null;
            foreach (Collider collider in GetComponentsInChildren<Collider>())
                if (collider.Live && !collider.isTrigger && ReferenceEquals(collider.attachedRigidbody, this))
                    own = own is { } sum ? Geometry.Union(sum, collider.bounds) : collider.bounds;
            if (own is not { } box) return;
            Vector3 c = box.center, e = box.extents;
            float lift = Mathf.Min(StepHeight, e.y);
            // The rays only try the solid colliders near the move.
            Bounds reach = Geometry.Grow(box, move.magnitude + lift);
            m_Near.Clear();
            foreach (Collider collider in PhysicsWorld.Colliders())
                if (collider.Live && !collider.isTrigger && Geometry.Touch(reach, collider.bounds, 0f) && !ReferenceEquals(collider.attachedRigidbody, this))
                    m_Near.Add(collider);
            if (m_Near.Count == 0) return;
            Vector3 flat = new(move.x, 0f, move.z);
            float length = flat.magnitude;
            if (length > 1e-6f)
            {
                Vector3 dir = flat / length, side = new(-dir.z, 0f, dir.x);
                float front = Mathf.Abs(dir.x) * e.x + Mathf.Abs(dir.z) * e.z, across = (Mathf.Abs(side.x) * e.x + Mathf.Abs(side.z) * e.z) * 0.9f;
                float allowed = length;
                Vector3 wall = Vector3.zero;
                for (int i = -1; i <= 1; i++)
                for (int j = 0; j <= 2; j++)
                {
                    Vector3 origin = new Vector3(c.x, Mathf.Lerp(c.y - e.y + lift, c.y + e.y * 0.9f, j * 0.5f), c.z) + side * (across * i);
                    if (Solid(origin, dir, front + length, out RaycastHit hit) && hit.distance - front < allowed)
                    {
                        allowed = Mathf.Max(0f, hit.distance - front);
                        wall = new Vector3(hit.normal.x, 0f, hit.normal.z).normalized;
                    }
                }
                if (allowed < length)
                {
                    move = new Vector3(dir.x * allowed, move.y, dir.z * allowed);
                    float into = Vector3.Dot(velocity, wall);
                    if (into < 0f) velocity -= wall * into;
                }
            }
            if (move.y == 0f) return;
            bool down = move.y < 0f;
            float limit = down ? float.NegativeInfinity : float.PositiveInfinity;
            for (int i = -1; i <= 1; i++)
            for (int k = -1; k <= 1; k++)
            {
                var origin = new Vector3(c.x + move.x + e.x * 0.9f * i, down ? c.y - e.y + lift : c.y, c.z + move.z + e.z * 0.9f * k);
                if (down && Solid(origin, Vector3.down, lift - move.y, out RaycastHit floor)) limit = Mathf.Max(limit, origin.y - floor.distance);
                if (!down && Solid(origin, Vector3.up, e.y + move.y, out RaycastHit ceiling)) limit = Mathf.Min(limit, origin.y + ceiling.distance);
            }
            if (down && limit > c.y - e.y + move.y)
            {
                move.y = limit - (c.y - e.y);
                if (velocity.y < 0f) velocity.y = 0f;
            }
            else if (!down && limit < c.y + e.y + move.y)
            {
                move.y = Mathf.Max(0f, limit - (c.y + e.y));
                if (velocity.y > 0f) velocity.y = 0f;
            }
        }

        private bool Solid(Vector3 origin, Vector3 direction, float distance, out RaycastHit hit)
        {
            Physics.Cast(origin, direction, distance, 0f, Physics.AllLayers, QueryTriggerInteraction.Ignore, m_Hits, among: m_Near);
            hit = m_Hits.Count > 0 ? m_Hits[0] : default;
            return m_Hits.Count > 0;
        }
    }

    /// <summary>Holds its Rigidbody to the connected body (or to a point in the world when there is none).</summary>
    [RequireComponent(typeof(Rigidbody))]
    public abstract class Joint : Component
    {
        private Rigidbody m_ConnectedBody;
        private Vector3 m_Anchor, m_ConnectedAnchor;
        private bool m_AutoConfigure = true, m_Configure = true;
        private bool m_Broken;

        public Rigidbody connectedBody { get => m_ConnectedBody; set { m_ConnectedBody = value; m_Configure = true; } }
        public Vector3 anchor { get => m_Anchor; set { m_Anchor = value; m_Configure = true; } }
        /// <summary>While autoConfigureConnectedAnchor is on, the next step sets it to where the anchor is now, in the connected body's space.</summary>
        public Vector3 connectedAnchor { get => m_ConnectedAnchor; set { m_ConnectedAnchor = value; m_Configure = true; } }
        public bool autoConfigureConnectedAnchor { get => m_AutoConfigure; set { m_AutoConfigure = value; m_Configure = true; } }
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;

        internal override void Attach(GameObject owner)
        {
            base.Attach(owner);
            PhysicsWorld.Add(this);
        }

        internal bool Live => !m_Destroyed && !m_Broken && gameObject.activeInHierarchy && PhysicsWorld.Loaded(gameObject);

        /// <summary>Adds this step's force to the bodies, or breaks: OnJointBreak, then the joint is destroyed.</summary>
        internal void Pull()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (!body) return;
            Rigidbody other = m_ConnectedBody ? m_ConnectedBody : null;
            Vector3 from = transform.TransformPoint(m_Anchor);
            if (m_AutoConfigure && m_Configure) m_ConnectedAnchor = other ? other.transform.InverseTransformPoint(from) : from;
            m_Configure = false;
            Vector3 to = other ? other.transform.TransformPoint(m_ConnectedAnchor) : m_ConnectedAnchor;
            Vector3 force = Force(from, to, body, other);
            if (force.magnitude > breakForce)
            {
                m_Broken = true;
                PhysicsWorld.Deliver(gameObject, "OnJointBreak", force.magnitude);
                Destroy(this);
                return;
            }
            body.AddForce(force);
            if (other && !other.isKinematic) other.AddForce(-force);
        }

        internal abstract Vector3 Force(Vector3 from, Vector3 to, Rigidbody body, Rigidbody other);
    }

    /// <summary>A damped spring that acts once the anchors are farther apart than maxDistance.</summary>
    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
        public float maxDistance { get; set; }

        internal override Vector3 Force(Vector3 from, Vector3 to, Rigidbody body, Rigidbody other)
        {
            Vector3 delta = to - from;
            float distance = delta.magnitude;
            if (distance <= maxDistance || distance < 1e-6f) return Vector3.zero;
            Vector3 direction = delta / distance;
            Vector3 relative = (other ? other.linearVelocity : Vector3.zero) - body.linearVelocity;
            return direction * (spring * (distance - maxDistance) + damper * Vector3.Dot(relative, direction));
        }
    }
}
