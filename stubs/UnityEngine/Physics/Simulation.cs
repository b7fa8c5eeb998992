// Stand-in for the Unity engine: the physics step, plain and without a solver. After each
// FixedUpdate it pulls the joints, moves the bodies and sends the trigger and collision messages of
// the colliders that overlap.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>What OnCollisionEnter/Stay/Exit receive: the other collider and the velocities' difference.</summary>
    public class Collision
    {
        internal Collision(Collider other, Vector3 relativeVelocity)
        {
            collider = other;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        public GameObject gameObject => collider.gameObject;
    }
}

namespace UnityEngine.StandIn
{
    internal static class PhysicsWorld
    {
        /// <summary>How near two shapes count as touching, as Unity's default contact offset.</summary>
        public const float ContactOffset = 0.01f;

        private static readonly List<Collider> s_Colliders = new();
        private static readonly List<Rigidbody> s_Bodies = new();
        private static readonly List<Joint> s_Joints = new();
        internal static readonly List<Collider2D> Colliders2D = new();
        internal static readonly List<Rigidbody2D> Bodies2D = new();
        private static readonly List<Convex> s_Pieces = new(), s_OtherPieces = new();
        private static Dictionary<(int, int, bool), (Collider a, Collider b)> s_Contacts = new();
        private static bool s_Hooked;

        internal static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Runtime.FixedStepped += Step;
            Runtime.Resetting += Clear;
        }

        private static void Clear()
        {
            s_Colliders.Clear();
            s_Bodies.Clear();
            s_Joints.Clear();
            Colliders2D.Clear();
            Bodies2D.Clear();
            s_Contacts.Clear();
            Physics.gravity = Physics.DefaultGravity;
        }

        internal static void Add(Collider collider) { Hook(); s_Colliders.Add(collider); }
        internal static void Add(Rigidbody body) { Hook(); s_Bodies.Add(body); }
        internal static void Add(Joint joint) { Hook(); s_Joints.Add(joint); }

        internal static bool Loaded(GameObject go) => go.m_Scene == Runtime.ActiveScene || go.m_Scene == Runtime.DontDestroyScene;

        /// <summary>The registered colliders, live or not, without the destroyed ones.</summary>
        internal static List<Collider> Colliders()
        {
            s_Colliders.RemoveAll(c => c.m_Destroyed);
            return s_Colliders;
        }

        /// <summary>Sends a physics message to every behaviour of the object, the disabled ones too, as Unity does.</summary>
        internal static void Deliver(GameObject go, string message, object argument)
        {
            if (!go || !go.activeInHierarchy) return;
            foreach (Behaviour behaviour in go.ComponentList.OfType<Behaviour>().ToArray())
                if (behaviour.m_Awoken && !behaviour.m_Destroyed) Messages.Send(behaviour, message, argument);
        }

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            s_Bodies.RemoveAll(b => b.m_Destroyed);
            s_Joints.RemoveAll(j => j.m_Destroyed);
            Rigidbody[] bodies = s_Bodies.Where(b => b.Live).ToArray();
            foreach (Rigidbody body in bodies) body.ApplyMovePosition();
            foreach (Joint joint in s_Joints.ToArray())
                if (joint.Live) joint.Pull();
            foreach (Rigidbody body in bodies) body.Integrate(dt);
            Bodies2D.RemoveAll(b => b.m_Destroyed);
            foreach (Rigidbody2D body in Bodies2D.ToArray())
                if (body.gameObject.activeInHierarchy && Loaded(body.gameObject)) body.Integrate(dt);
            SendContacts();
        }

        // ---- overlaps ----

        /// <summary>Whether a convex probe (with its bounds) touches a collider's shape.</summary>
        internal static bool Overlap(Convex probe, Bounds probeBounds, Collider collider, Bounds colliderBounds)
        {
            if (!Geometry.Touch(probeBounds, colliderBounds, 0f)) return false;
            s_Pieces.Clear();
            collider.Pieces(probeBounds, s_Pieces);
            foreach (Convex piece in s_Pieces)
                if (Geometry.Overlap(probe, piece)) return true;
            return false;
        }

        private static bool Touching(Collider a, Bounds boundsA, Collider b, Bounds boundsB)
        {
            if (!Geometry.Touch(boundsA, boundsB, ContactOffset)) return false;
            s_OtherPieces.Clear();
            a.Pieces(Geometry.Grow(boundsB, ContactOffset), s_OtherPieces);
            foreach (Convex piece in s_OtherPieces)
                if (Overlap(new Convex(piece.Radius + ContactOffset, piece.Points), Geometry.Grow(boundsA, ContactOffset), b, boundsB)) return true;
            return false;
        }

        // A pair is reported when one of them moves (a Rigidbody or a CharacterController): as triggers
        // when either is one, as a collision when neither is and one has a non-kinematic Rigidbody.
        private static void SendContacts()
        {
            Collider[] live = Colliders().Where(c => c.Live).ToArray();
            Rigidbody[] bodyOf = live.Select(c => c.attachedRigidbody).ToArray();
            Bounds[] boundsOf = live.Select(c => c.bounds).ToArray();
            var current = new Dictionary<(int, int, bool), (Collider, Collider)>();
            for (int i = 0; i < live.Length; i++)
            {
                Collider a = live[i];
                if (bodyOf[i] is null && a is not CharacterController) continue;
                for (int j = 0; j < live.Length; j++)
                {
                    Collider b = live[j];
                    bool bMoves = bodyOf[j] is not null || b is CharacterController;
                    if (i == j || bMoves && j < i || ReferenceEquals(a.gameObject, b.gameObject)) continue;
                    if (bodyOf[i] is not null && ReferenceEquals(bodyOf[i], bodyOf[j])) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !(bodyOf[i] is { isKinematic: false } || bodyOf[j] is { isKinematic: false })) continue;
                    if (!Touching(a, boundsOf[i], b, boundsOf[j])) continue;
                    bool ordered = a.GetInstanceID() < b.GetInstanceID();
                    current[(ordered ? a.GetInstanceID() : b.GetInstanceID(), ordered ? b.GetInstanceID() : a.GetInstanceID(), trigger)] = ordered ? (a, b) : (b, a);
                }
            }
            Dictionary<(int, int, bool), (Collider a, Collider b)> previous = s_Contacts;
            s_Contacts = current;
            foreach (var (key, pair) in current) Send(pair.Item1, pair.Item2, key.Item3, previous.ContainsKey(key) ? "Stay" : "Enter");
            // As in Unity, a collider that is disabled, deactivated or destroyed ends its contacts without Exit.
            foreach (var (key, pair) in previous)
                if (!current.ContainsKey(key) && pair.a.Live && pair.b.Live) Send(pair.a, pair.b, key.Item3, "Exit");
        }

        private static void Send(Collider a, Collider b, bool trigger, string phase)
        {
            if (trigger)
            {
                Deliver(a, "OnTrigger" + phase, b);
                Deliver(b, "OnTrigger" + phase, a);
                return;
            }
            Vector3 va = Velocity(a), vb = Velocity(b);
            Deliver(a, "OnCollision" + phase, new Collision(b, va - vb));
            Deliver(b, "OnCollision" + phase, new Collision(a, vb - va));
        }

        private static Vector3 Velocity(Collider collider) => collider.attachedRigidbody is { isKinematic: false } body ? body.m_ImpactVelocity : Vector3.zero;

        // To the collider's object, and to its Rigidbody's object when that is a parent.
        private static void Deliver(Collider collider, string message, object argument)
        {
            if (!collider) return;
            Deliver(collider.gameObject, message, argument);
            Rigidbody body = collider.attachedRigidbody;
            if (body && !ReferenceEquals(body.gameObject, collider.gameObject)) Deliver(body.gameObject, message, argument);
        }
    }
}
