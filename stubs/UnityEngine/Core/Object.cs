// Stand-in for the Unity engine: the base of every engine object, with Unity's null for
// destroyed objects, Destroy at the end of the frame, Instantiate and the object searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Only HideAndDontSave is declared in this stub, while Unity's enum also has None,
    /// HideInHierarchy, DontSave and other flags.
    /// </summary>
    [Flags]
    public enum HideFlags { HideAndDontSave = 61 }

    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        private static int s_NextId;
        private int m_InstanceID = ++s_NextId;
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;

        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        private static bool IsAlive(Object o) => o is not null && !o.m_Destroyed;

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive || !yAlive) return !xAlive && !yAlive;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            if (t > 0f) Runtime.DestroyLater(obj, t);
            else Runtime.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj) Runtime.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.MoveToScene(Runtime.DontDestroyScene);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, position, rotation);

        private static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject is null)
            {
                Object copy = original.MemberwiseCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject clone = ObjectCloner.CloneHierarchy(sourceObject, parent, position, rotation);
            if (original is GameObject) return clone;
            int index = Array.IndexOf(sourceObject.GetComponents<Component>(), (Component)original);
            return clone.GetComponents<Component>()[index];
        }

        /// <summary>A shallow copy with a new instance id, for assets such as materials and meshes.</summary>
        internal virtual Object MemberwiseCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceID = ++s_NextId;
            copy.m_Destroyed = copy.m_DestroyQueued = false;
            return copy;
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => Search<T>(findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => Search<T>(false).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => Search<T>(false).FirstOrDefault();
        public static T[] FindObjectsByType<T>() where T : Object => Search<T>(false).ToArray();
        /// <summary>
        /// The sort mode is ignored, so results come in the order Runtime.LoadedObjects yields
        /// them, while Unity sorts by instance id when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Search<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => Search<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();

        private static IEnumerable<T> Search<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in Runtime.LoadedObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T found) yield return found;
                foreach (Component c in go.ComponentList)
                    if (c is T match && c) yield return match;
            }
        }
    }
}
