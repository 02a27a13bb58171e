// Stand-in for Unity's SceneManager, plain: scenes are builders that the start registers by name ("*" serves
// any other name); a load runs the builder (async: during the next frame), deferring Awake/OnEnable until
// it returns. Nothing is unloaded; MergeScenes does nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<KeyValuePair<string, AsyncOperation>> pending = new List<KeyValuePair<string, AsyncOperation>>();

        public static void RegisterScene(string name, Action build) { builders[name] = build; }

        public static void LoadScene(string name)
        {
            Action build;
            if (builders.TryGetValue(name, out build) || builders.TryGetValue("*", out build)) PlayerLoop.BuildScene(build);
            else Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder registered.");
        }

        /// <summary>The scene is built during the next frame; then isDone is true and progress 1.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        public static Scene GetSceneByName(string name) { return new Scene { name = name }; }
        public static void MergeScenes(Scene sourceScene, Scene destinationScene) { }

        internal static void LoadPending()
        {
            var list = pending.ToArray();
            pending.Clear();
            foreach (var p in list)
            {
                LoadScene(p.Key);
                p.Value.progress = 1;
                p.Value.isDone = true;
            }
        }

        internal static void Clear() { pending.Clear(); }
    }
}
