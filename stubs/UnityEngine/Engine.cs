// Stand-in for Unity's player loop, the part of the engine that calls the scripts: Awake when a component is
// added, Start before its first Update, FixedUpdate and Update each frame, due Invokes and coroutines.
// Host-facing calls that Unity has no name for, all on Engine:
//   Engine.RunFrame() / Engine.RunFrames(n) / Engine.RunFor(seconds): advance the clock by Time.deltaTime a frame;
//   each frame is one fixed step (Time.fixedDeltaTime is Time.deltaTime).
//   Engine.PressKey(key): the key is down during the next frame (Input.GetKeyDown / GetKey).
//   Engine.AddResource(path, asset): what Resources.Load(path) finds, as an asset in a Resources folder
//   (a GameObject given leaves the scene: it is a prefab).
// SceneManager.LoadScene(name) empties the scene and resets the clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal static readonly Dictionary<string, Object> Resources = new Dictionary<string, Object>();
        static readonly List<(MonoBehaviour target, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static void AddResource(string path, Object asset)
        {
            Resources[path] = asset;
            if (asset is GameObject prefab)
                foreach (var go in prefab.Hierarchy()) Scene.Remove(go);
        }
        public static void PressKey(KeyCode key) => pressed.Add(key);

        internal static void Clear()
        {
            foreach (var go in Scene.ToArray())
                foreach (var o in go.components.Prepend<Object>(go)) o.destroyed = true;
            Scene.Clear(); invokes.Clear(); coroutines.Clear(); keysDown.Clear(); pressed.Clear();
            Time.time = 0;
        }

        public static void RunFor(float seconds)
        {
            for (var end = Time.time + seconds - 1e-4f; Time.time < end;) RunFrame();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        public static void RunFrame()
        {
            keysDown.Clear(); keysDown.UnionWith(pressed); pressed.Clear();
            Time.time += Time.deltaTime;
            foreach (var b in Behaviours().Where(b => !b.started).ToArray()) { b.started = true; b.OnEngineStart(); Call(b, "Start"); }
            foreach (var b in Behaviours()) Call(b, "FixedUpdate");
            foreach (var b in Behaviours()) Call(b, "Update");
            foreach (var i in invokes.Where(i => i.at <= Time.time + 1e-5f).ToArray())
            {
                invokes.Remove(i);
                if (i.target) Method(i.target.GetType(), i.method).Invoke(i.target, null);
            }
            foreach (var c in coroutines.ToArray())
                if (c.resumeAt <= Time.time + 1e-5f) Step(c);
        }

        static MonoBehaviour[] Behaviours() =>
            Scene.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToArray())
                 .OfType<MonoBehaviour>().Where(b => b.enabled && b).ToArray();

        internal static MethodInfo Method(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Call(Component c, string name)
        {
            if (!c) return;
            // A script exception is rethrown here and ends the frame, so the remaining scripts,
            // invokes and coroutines are skipped; Unity logs the exception and goes on with the
            // other scripts.
            try { Method(c.GetType(), name)?.Invoke(c, null); }
            catch (TargetInvocationException e) { throw new Exception($"{c.GetType().Name}.{name}: {e.InnerException.Message}", e.InnerException); }
        }

        internal static void Awake(Component c) => Call(c, "Awake");
        internal static void Invoke(MonoBehaviour target, string method, float delay) => invokes.Add((target, method, Time.time + delay));

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            if (!c.owner || !c.routine.MoveNext()) { coroutines.Remove(c); return; }
            // Any yield other than WaitForSeconds, including a nested Coroutine or IEnumerator,
            // resumes one frame later; Unity waits for a yielded coroutine to finish.
            c.resumeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : Time.time + Time.deltaTime;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; set; } = 0.02f;
        public static float fixedDeltaTime => deltaTime;
    }

    public enum KeyCode { A, B, M, P }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
        /// <summary>
        /// GetKey answers like GetKeyDown, true only in the frame after PressKey; Unity's GetKey
        /// stays true for every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static class Resources
    {
        public static Object Load(string path) => Engine.Resources.TryGetValue(path, out var o) ? o : null;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "" };
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName)
        {
            Engine.Clear();
            active = new Scene { name = sceneName };
        }
    }
}
