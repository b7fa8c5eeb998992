// Stand-in for the Unity engine: scenes and SceneManager. A scene is built by the set-up that the
// player registers for its name or path (see UnityEngine.StandIn.Runtime.RegisterScene).
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists here. Unity also has Additive, so here every load replaces the active
    /// scene.
    /// </summary>
    public enum LoadSceneMode { Single }

    public readonly struct Scene
    {
        private readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        public string name => m_Data?.Name;
        public GameObject[] GetRootGameObjects() => m_Data?.Roots.ToArray() ?? new GameObject[0];
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new(Runtime.ActiveScene);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Runtime.RequestScene(sceneName, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            Runtime.RequestScene(sceneName, operation);
            return operation;
        }
    }
}

namespace UnityEngine.StandIn
{
    internal sealed class SceneData
    {
        public readonly string Name;
        public readonly List<GameObject> Roots = new();
        public bool Loading;

        public SceneData(string path)
        {
            Name = System.IO.Path.GetFileNameWithoutExtension(path);
        }
    }
}
