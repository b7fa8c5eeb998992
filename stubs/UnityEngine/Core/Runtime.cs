// Stand-in for the Unity engine: the player loop. It keeps the loaded scenes and their objects,
// sends the messages in Unity's order and runs frames for the host (the player and the tests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Runtime
    {
        private static readonly List<GameObject> s_Objects = new();
        private static readonly SortedSet<Behaviour> s_Live = new(Comparer<Behaviour>.Create(CompareOrder));
        private static readonly List<Behaviour> s_StartPending = new();
        private static readonly List<Object> s_DestroyQueue = new();
        private static readonly List<(Object target, float time)> s_DelayedDestroys = new();
        private static readonly Dictionary<string, Action> s_Scenes = new();        private static readonly List<AsyncOperation> s_Operations = new();
        private static readonly Dictionary<Type, int> s_Orders = new();
        private static string s_PendingScene;
        private static bool s_InitializersRan;

        internal static SceneData ActiveScene = new("Untitled");
        internal static SceneData DontDestroyScene = new("DontDestroyOnLoad");
        internal static SceneData AssetScene = new("Assets");

        /// <summary>Where Debug writes its lines; the player's standard output unless a host sets another.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        public static string ProductName { get; set; } = "Program";
        private static string s_PersistentDataPath, s_TemporaryCachePath;

        /// <summary>UNITY_PERSISTENT_DATA_PATH, else a folder per program under the user's home, unless a host sets another.</summary>
        public static string PersistentDataPath
        {
            get => s_PersistentDataPath ?? FromEnvironment("UNITY_PERSISTENT_DATA_PATH", ".local/share");
            set => s_PersistentDataPath = value;
        }

        public static string TemporaryCachePath
        {
            get => s_TemporaryCachePath ?? FromEnvironment("UNITY_TEMPORARY_CACHE_PATH", ".cache");
            set => s_TemporaryCachePath = value;
        }

        private static string FromEnvironment(string variable, string homeFolder) =>
            Environment.GetEnvironmentVariable(variable) is { Length: > 0 } configured ? configured
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), homeFolder, "Program", ProductName);
        public static bool QuitRequested { get; internal set; }

        /// <summary>Raised at the start of each frame, before any message: input devices read the player's commands here.</summary>
        internal static event Action FrameStarted;
        /// <summary>Raised after each fixed step's FixedUpdate: the physics stand-in moves bodies and sends contacts here.</summary>
        internal static event Action FixedStepped;
        /// <summary>Raised when Reset clears the world, so each part of the stand-in drops its state.</summary>
        internal static event Action Resetting;

        static Runtime() => Reset();

        /// <summary>Clears every object, scene and setting, for a new program run.</summary>
        public static void Reset()
        {
            s_Objects.Clear();
            s_Live.Clear();
            s_StartPending.Clear();
            s_DestroyQueue.Clear();
            s_DelayedDestroys.Clear();
            s_Scenes.Clear();
            s_PendingScene = null;
            s_InitializersRan = false;
            ActiveScene = new SceneData("Untitled");
            DontDestroyScene = new SceneData("DontDestroyOnLoad");
            AssetScene = new SceneData("Assets");
            s_Operations.Clear();
            QuitRequested = false;
            Time.Reset();
            Coroutines.Reset();
            Application.Reset();
            Screen.Reset();
            Cursor.Reset();
            QualitySettings.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            Resetting?.Invoke();
        }

        /// <summary>Registers the set-up that builds a scene, under its path (its name is the file name).</summary>
        public static void RegisterScene(string path, Action setup) => s_Scenes[path] = setup;

        internal static bool HasScene(string nameOrPath) => FindScene(nameOrPath) is not null;

        private static string FindScene(string nameOrPath) =>
            s_Scenes.Keys.FirstOrDefault(p => p == nameOrPath) ?? s_Scenes.Keys.FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == nameOrPath);

        /// <summary>Loads a registered scene at once, as the player does for its first scene.</summary>
        public static void LoadScene(string nameOrPath)
        {
            string path = FindScene(nameOrPath) ?? throw new ArgumentException($"No scene set-up is registered for '{nameOrPath}'.");
            Activate(path);
        }

        /// <summary>Creates an object that lives outside the scenes, as a prefab does: it gets no messages until it is instantiated.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.MoveToScene(AssetScene);
            return go;
        }

        internal static void RequestScene(string nameOrPath, AsyncOperation operation)
        {
            string path = FindScene(nameOrPath);
            if (path is null)
            {
                Debug.LogError($"Scene '{nameOrPath}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (operation is not null)
            {
                // Progress rises by a fixed 0.3 each frame (0.3, 0.6, 0.9), so activation comes on
                // the third frame at the earliest. In Unity the pace follows the real load.
                operation.Advance = op =>
                {
                    op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
                    if (op.progress >= 0.9f && op.allowSceneActivation)
                    {
                        op.Advance = null;
                        Activate(path);
                        op.Finish();
                    }
                };
                s_Operations.Add(operation);
            }
            else s_PendingScene = path;
        }

        private static void Activate(string path)
        {
            if (!s_InitializersRan) RunInitializers();
            foreach (GameObject root in ActiveScene.Roots.ToArray()) DestroyNow(root);
            var scene = new SceneData(path) { Loading = true };
            ActiveScene = scene;
            try { s_Scenes[path](); }
            finally { scene.Loading = false; }
            var components = new List<Component>();
            foreach (GameObject go in s_Objects.Where(o => o.m_Scene == scene && o.activeInHierarchy).ToArray())
                components.AddRange(go.ComponentList);
            foreach (Behaviour behaviour in components.OfType<Behaviour>().OrderBy(Order).ToArray())
                Wake(behaviour);
        }

        private static void RunInitializers()
        {
            // Every marked method runs before the first scene is built, whatever load time it
            // names. In Unity the default time is after the first scene loads.
            s_InitializersRan = true;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.GetReferencedAssemblies().Any(a => a.Name == "UnityEngine")) continue;
                foreach (Type type in assembly.GetTypes())
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) method.Invoke(null, null);
            }
        }

        // ---- objects and messages ----

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
            go.MoveToScene(ActiveScene);
        }

        internal static IEnumerable<GameObject> LoadedObjects() =>
            s_Objects.Where(go => !go.m_Destroyed && (go.m_Scene == ActiveScene || go.m_Scene == DontDestroyScene)).ToArray();

        internal static IEnumerable<GameObject> LoadedRoots() => ActiveScene.Roots.Concat(DontDestroyScene.Roots).ToArray();

        private static bool Dormant(GameObject go) => go.m_Scene is null || go.m_Scene.Loading || go.m_Scene == AssetScene;

        private static int Order(Behaviour b)
        {
            Type type = b.GetType();
            if (!s_Orders.TryGetValue(type, out int order))
                s_Orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        private static int CompareOrder(Behaviour a, Behaviour b)
        {
            int byOrder = Order(a).CompareTo(Order(b));
            return byOrder != 0 ? byOrder : a.GetInstanceID().CompareTo(b.GetInstanceID());
        }

        internal static void ComponentAdded(Component component)
        {
            if (component is Behaviour behaviour && !Dormant(component.gameObject) && component.gameObject.activeInHierarchy)
                Wake(behaviour);
        }

        private static void Wake(Behaviour behaviour)
        {
            if (!behaviour.m_Awoken)
            {
                behaviour.m_Awoken = true;
                Messages.Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.m_Live && !behaviour.m_Destroyed && behaviour.gameObject.activeInHierarchy) GoLive(behaviour);
        }

        private static void GoLive(Behaviour behaviour)
        {
            behaviour.m_Live = true;
            s_Live.Add(behaviour);
            Messages.Send(behaviour, "OnEnable");
            if (!behaviour.m_Started) s_StartPending.Add(behaviour);
        }

        private static void GoDormant(Behaviour behaviour)
        {
            behaviour.m_Live = false;
            s_Live.Remove(behaviour);
            Messages.Send(behaviour, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            GameObject go = behaviour.gameObject;
            if (go is null || Dormant(go) || !go.activeInHierarchy || !behaviour.m_Awoken) return;
            if (behaviour.enabled && !behaviour.m_Live) GoLive(behaviour);
            else if (!behaviour.enabled && behaviour.m_Live) GoDormant(behaviour);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (Dormant(go)) return;
            foreach (GameObject member in Subtree(go).ToArray())
            {
                if (active && !member.activeInHierarchy) continue;
                foreach (Component component in member.ComponentList.ToArray())
                {
                    if (component is not Behaviour behaviour || behaviour.m_Destroyed) continue;
                    if (active) Wake(behaviour);
                    else
                    {
                        if (behaviour.m_Live) GoDormant(behaviour);
                        if (behaviour is MonoBehaviour mono) Coroutines.StopAll(mono);
                    }
                }
            }
        }

        private static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.Children.ToArray())
            foreach (GameObject member in Subtree(child.gameObject))
                yield return member;
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object target)
        {
            if (target.m_DestroyQueued) return;
            target.m_DestroyQueued = true;
            s_DestroyQueue.Add(target);
        }

        internal static void DestroyLater(Object target, float seconds) => s_DelayedDestroys.Add((target, Time.time + seconds));

        internal static void DestroyNow(Object target)
        {
            if (target.m_Destroyed) return;
            switch (target)
            {
                case GameObject go:
                    GameObject[] members = Subtree(go).ToArray();
                    foreach (GameObject member in members)
                    foreach (Behaviour behaviour in member.ComponentList.OfType<Behaviour>().ToArray())
                        if (behaviour.m_Live) GoDormant(behaviour);
                    foreach (GameObject member in members)
                    foreach (Component component in member.ComponentList.ToArray())
                        DestroyComponent(component);
                    if (go.transform.parent is { } parent) parent.Children.Remove(go.transform);
                    go.m_Scene?.Roots.Remove(go);
                    foreach (GameObject member in members)
                    {
                        member.m_Destroyed = true;
                        s_Objects.Remove(member);
                    }
                    break;
                case Transform:
                    Debug.LogError("Can't destroy Transform component.");
                    break;
                case Component component:
                    if (component is Behaviour { m_Live: true } live) GoDormant(live);
                    DestroyComponent(component);
                    component.gameObject.ComponentList.Remove(component);
                    break;
                default:
                    target.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is Behaviour { m_Awoken: true } behaviour) Messages.Send(behaviour, "OnDestroy");
            if (component is MonoBehaviour mono) Coroutines.StopAll(mono);
            s_StartPending.Remove(component as Behaviour);
            component.m_Destroyed = true;
        }

        // ---- the frame ----

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Step(float seconds)
        {
            Time.BeginFrame(seconds);
            FrameStarted?.Invoke();
            foreach (AsyncOperation operation in s_Operations.ToArray())
            {
                operation.Advance?.Invoke(operation);
                if (operation.isDone) s_Operations.Remove(operation);
            }
            RunStarts();
            // Catches up every fixed step that the frame's scaled time allows, with no cap. Unity
            // stops catching up at Time.maximumDeltaTime.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.InFixedStep = true;
                try
                {
                    SendAll("FixedUpdate");
                    FixedStepped?.Invoke();
                }
                finally { Time.InFixedStep = false; }
            }
            SendAll("Update");
            Coroutines.Resume(CoroutinePhase.Update);
            SendAll("LateUpdate");
            Coroutines.Resume(CoroutinePhase.EndOfFrame);
            foreach (var delayed in s_DelayedDestroys.ToArray())
                if (Time.time >= delayed.time)
                {
                    s_DelayedDestroys.Remove(delayed);
                    if (delayed.target) QueueDestroy(delayed.target);
                }
            while (s_DestroyQueue.Count > 0)
            {
                Object target = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                DestroyNow(target);
            }
            if (s_PendingScene is { } pending)
            {
                s_PendingScene = null;
                Activate(pending);
            }
        }

        private static void RunStarts()
        {
            while (s_StartPending.Count > 0)
            {
                Behaviour[] batch = s_StartPending.OrderBy(Order).ToArray();
                s_StartPending.Clear();
                foreach (Behaviour behaviour in batch)
                {
                    if (behaviour.m_Started || !behaviour.m_Live) continue;
                    behaviour.m_Started = true;
                    if (Messages.Send(behaviour, "Start") is System.Collections.IEnumerator routine && behaviour is MonoBehaviour mono)
                        mono.StartCoroutine(routine);
                }
            }
        }

        private static void SendAll(string message)
        {
            foreach (Behaviour behaviour in s_Live.ToArray())
                if (behaviour.m_Live && behaviour.m_Started && Messages.Has(behaviour, message)) Messages.Send(behaviour, message);
        }
    }

    /// <summary>Finds and calls Unity's messages by name, logging an exception as Unity does and going on.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new();

        private static MethodInfo Find(Type type, string name, int arity)
        {
            if (s_Cache.TryGetValue((type, name, arity), out MethodInfo found)) return found;
            for (Type t = type; found is null && t is not null && t != typeof(Behaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == arity);
            return s_Cache[(type, name, arity)] = found;
        }

        internal static bool Has(Behaviour behaviour, string name, int arity = 0) => Find(behaviour.GetType(), name, arity) is not null;

        internal static object Send(Behaviour behaviour, string name, params object[] args) => Invoke(behaviour, name, args);

        /// <summary>Sends a message to a ScriptableObject, as Unity does for Awake and OnEnable when it is made.</summary>
        internal static object SendAsset(ScriptableObject asset, string name, params object[] args) => Invoke(asset, name, args);

        private static object Invoke(Object target, string name, object[] args)
        {
            MethodInfo method = Find(target.GetType(), name, args.Length);
            if (method is null) return null;
            try { return method.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception, target);
                return null;
            }
        }
    }
}
