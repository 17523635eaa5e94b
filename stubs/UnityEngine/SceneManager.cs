// Stands in for Unity's UnityEngine.SceneManagement: scenes are built by the host's registered
// builders, since there are no scene files here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly SceneData data;

        internal Scene(SceneData data) => this.data = data;

        public string name => data?.Name;
        public bool isLoaded => data != null && data.Loaded;
        public int handle => data?.Handle ?? 0;

        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : World.Roots(data).ToArray();

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public bool Equals(Scene other) => this == other;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        private static string pending;
        private static bool firstLoaded;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(World.ActiveSceneData);

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void LoadScene(string sceneName)
        {
            // An unknown scene name throws here, unlike Unity, which logs an error and leaves the
            // current scene loaded.
            if (!Builders.ContainsKey(sceneName))
                throw new ArgumentException($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
            pending = sceneName;
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            Load(name);
        }

        internal static void Load(string name)
        {
            foreach (GameObject root in World.Roots(World.ActiveSceneData).ToArray()) Object.Destroy(root);
            World.EndOfFrame();
            World.ActiveSceneData.Loaded = false;
            World.ActiveSceneData = new SceneData { Name = name };
            World.BeginBuild();
            try
            {
                Builders[name]();
            }
            finally
            {
                World.EndBuild();
            }
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
            if (firstLoaded) return;
            firstLoaded = true;
            foreach (MethodInfo m in AfterSceneLoadMethods()) m.Invoke(null, null);
        }

        internal static void Reset()
        {
            pending = null;
            firstLoaded = false;
            Builders.Clear();
            sceneLoaded = null;
        }

        private static IEnumerable<MethodInfo> AfterSceneLoadMethods()
        {
            foreach (Assembly a in ScriptAssemblies())
                foreach (Type t in a.GetTypes())
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null && attr.loadType == RuntimeInitializeLoadType.AfterSceneLoad) yield return m;
                    }
        }

        // The assemblies that hold scripts: every one reachable from those loaded that refers to
        // this engine.
        private static IEnumerable<Assembly> ScriptAssemblies()
        {
            string engine = typeof(Object).Assembly.GetName().Name;
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                Assembly a = queue.Dequeue();
                if (a.IsDynamic || !seen.Add(a.GetName().Name)) continue;
                AssemblyName[] refs = a.GetReferencedAssemblies();
                if (!refs.Any(r => r.Name == engine)) continue;
                yield return a;
                foreach (AssemblyName r in refs)
                {
                    if (seen.Contains(r.Name)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); }
                    catch (System.IO.IOException) { }
                }
            }
        }
    }
}
