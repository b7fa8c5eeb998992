// Stand-in for the Unity engine: GameObject, its components, activation, tags, layers and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new();
        internal SceneData m_Scene;
        private bool m_ActiveSelf = true;
        private Transform m_Transform;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            m_Transform.Attach(this);
            ComponentList.Add(m_Transform);
            Runtime.Register(this);
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.parent is null || m_Transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored here, while Unity rejects a tag that is not defined in its Tag
        /// Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene => new(transform.root.gameObject.m_Scene);

        /// <summary>
        /// A tag that is not defined just gives false here, while Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            if (wasActive != activeInHierarchy) Runtime.ActiveChanged(this, activeInHierarchy);
        }

        internal void ReplaceTransform(Transform replacement)
        {
            int index = ComponentList.IndexOf(m_Transform);
            replacement.Attach(this);
            replacement.TakeHierarchyFrom(m_Transform);
            ComponentList[index] = replacement;
            m_Transform = replacement;
        }

        internal void MoveToScene(SceneData scene)
        {
            if (m_Transform.parent is null && m_Scene != scene)
            {
                m_Scene?.Roots.Remove(this);
                scene.Roots.Add(this);
            }
            SetScene(scene);
        }

        internal void SetScene(SceneData scene)
        {
            m_Scene = scene;
            foreach (Transform child in m_Transform.Children) child.gameObject.SetScene(scene);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && m_Transform is not RectTransform) ReplaceTransform(new RectTransform());
                return m_Transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed is { IsAbstract: false } && GetComponent(needed) is null) AddComponent(needed);
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.Attach(this);
            ComponentList.Add(component);
            Runtime.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => ComponentList.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) is not null;
        public T[] GetComponents<T>() => ComponentList.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.Children.ToArray()) CollectInChildren(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t is not null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found is not null) return found;
            }
            return default;
        }

        /// <summary>Finds an active object by name, or by a path of names from a root ("Root/Child").</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject root in Runtime.LoadedRoots().Where(r => r.name == parts[0] && r.activeInHierarchy))
                {
                    Transform found = root.transform.Find(string.Join('/', parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (found && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return Runtime.LoadedObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject CreatePrimitive(PrimitiveType type) => Primitives.Create(type);
    }
}
