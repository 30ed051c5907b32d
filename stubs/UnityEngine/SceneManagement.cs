// Stand-in for UnityEngine.SceneManagement: a scene is built by the builder the host registered for
// its name (in place of a scene file), on a later frame than the request; then Awake, then
// sceneLoaded. Unloads destroy the scene's objects at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal readonly string name;
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal SceneData(string name) { this.name = name; }
    }

    public struct Scene
    {
        internal SceneData data;
        public string name => data?.name;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.ToArray();
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<(string name, LoadSceneMode mode)> loads = new List<(string, LoadSceneMode)>();
        static readonly List<string> unloads = new List<string>();
        static SceneData active, building;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static SceneData TargetScene => building ?? active;

        public static void LoadScene(string sceneName) => loads.Add((sceneName, LoadSceneMode.Single));
        /// <summary>
        /// Returns nothing in this stub; Unity's LoadSceneAsync and UnloadSceneAsync return an
        /// AsyncOperation that can be awaited or polled.
        /// </summary>
        public static void LoadSceneAsync(string sceneName, LoadSceneMode mode) => loads.Add((sceneName, mode));
        public static void UnloadSceneAsync(string sceneName) => unloads.Add(sceneName);
        public static Scene GetActiveScene() => new Scene { data = active };
        public static void SetActiveScene(Scene scene) => active = scene.data;

        internal static void Clear()
        {
            loads.Clear();
            unloads.Clear();
            sceneLoaded = null;
            active = null;
        }

        internal static void ProcessLoads()
        {
            var requests = loads.ToArray();
            loads.Clear();
            foreach (var (name, mode) in requests)
            {
                if (mode == LoadSceneMode.Single)
                {
                    foreach (SceneData old in loaded.ToArray()) Unload(old);
                }
                var scene = new SceneData(name);
                loaded.Add(scene);
                if (active == null || mode == LoadSceneMode.Single) active = scene;
                building = scene;
                Engine.building = true;
                try
                {
                    builders[name]();
                }
                finally
                {
                    Engine.building = false;
                    building = null;
                }
                foreach (GameObject root in scene.roots.ToArray()) Engine.Awaken(root);
                sceneLoaded?.Invoke(new Scene { data = scene }, mode);
            }
        }

        internal static void ProcessUnloads()
        {
            var requests = unloads.ToArray();
            unloads.Clear();
            foreach (string name in requests)
            {
                SceneData scene = loaded.Find(s => s.name == name);
                if (scene != null) Unload(scene);
            }
        }

        internal static void Unload(SceneData scene)
        {
            foreach (GameObject root in scene.roots.ToArray()) Engine.DestroyNow(root);
            loaded.Remove(scene);
            if (active == scene) active = loaded.Count > 0 ? loaded[0] : null;
        }
    }
}
