// Stand-in for UnityEngine.SceneManagement: scenes are registered by name by the host, each a method that
// builds its objects; LoadScene / LoadSceneAsync run it, UnloadSceneAsync destroys its objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly int Handle;

        internal Scene(int handle)
        {
            Handle = handle;
        }
    }

    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;

        private static readonly Dictionary<string, Action> Registered = new Dictionary<string, Action>();
        private static readonly Dictionary<int, string> Loaded = new Dictionary<int, string>();
        private static int _nextHandle;

        /// <summary>Host side: a scene is a method that builds its objects.</summary>
        public static void RegisterScene(string sceneName, Action build) => Registered[sceneName] = build;

        internal static bool IsLoaded(int handle) => handle == DontDestroyOnLoadHandle || Loaded.ContainsKey(handle);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // This stub throws ArgumentException for an unregistered name. Unity only logs an
            // error and loads nothing.
            if (!Registered.TryGetValue(sceneName, out var build))
                throw new ArgumentException($"Scene '{sceneName}' is not registered");
            if (mode == LoadSceneMode.Single)
            {
                foreach (var loaded in Loaded.Keys.ToList())
                    Unload(loaded);
            }
            var handle = ++_nextHandle;
            Loaded[handle] = sceneName;
            if (mode == LoadSceneMode.Single || Engine.ActiveSceneHandle == 0)
                Engine.ActiveSceneHandle = handle;
            // This stub builds the scene's objects at once, inside this call. Unity's LoadScene
            // finishes the load in the next frame, so right after it returns, objects of the new
            // scene cannot yet be found.
            Engine.BuildScene(handle, build);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Engine.NextFrame(() =>
            {
                LoadScene(sceneName, mode);
                op.Complete();
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadAsync(Loaded.Where(p => p.Value == sceneName).Select(p => p.Key).ToList());
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadAsync(new List<int> { scene.Handle });

        private static AsyncOperation UnloadAsync(List<int> handles)
        {
            var op = new AsyncOperation();
            Engine.NextFrame(() =>
            {
                handles.ForEach(Unload);
                op.Complete();
            });
            return op;
        }

        private static void Unload(int handle)
        {
            foreach (var root in Engine.Roots(handle).ToList())
                Engine.DestroyNow(root);
            Loaded.Remove(handle);
            if (Engine.ActiveSceneHandle == handle)
                Engine.ActiveSceneHandle = Loaded.Keys.FirstOrDefault();
        }
    }
}
