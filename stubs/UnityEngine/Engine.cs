// Stand-in for the Unity player loop, Time, Debug, Resources and the attributes the scripts use.
// Engine itself is not a Unity API: it is the host's handle on this stand-in (one frame at a time,
// the build settings' scenes, the Resources folder and the keys held on the keyboard).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();
        internal static readonly Dictionary<string, List<Object>> resources = new Dictionary<string, List<Object>>();
        private static double _time, _fixedTime;

        /// <summary>The build settings: scene names by build index.</summary>
        public static string[] scenes = new string[0];

        /// <summary>The keys held down on the keyboard now.</summary>
        public static readonly HashSet<Key> keysHeld = new HashSet<Key>();

        /// <summary>Puts an asset under a Resources path; a game object put there leaves the scene, as a prefab.</summary>
        public static void AddResource(string path, Object asset)
        {
            if (!resources.ContainsKey(path)) resources[path] = new List<Object>();
            resources[path].Add(asset);
            foreach (var g in (asset as GameObject)?.Hierarchy() ?? Enumerable.Empty<GameObject>())
            {
                g.inScene = false;
                objects.Remove(g);
            }
        }

        internal static GameObject[] Live() => objects.Where(g => g.Alive).ToArray();

        private static MonoBehaviour[] Behaviours() =>
            Live().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b && b.enabled).ToArray();

        /// <summary>
        /// Advances the engine by one frame: Start, the fixed steps with physics, Update, coroutines,
        /// tweens, LateUpdate, then the destroys and the scene load asked for.
        /// </summary>
        public static void Frame(float seconds)
        {
            Time.frameCount++;
            var delta = seconds * Time.timeScale;
            foreach (var behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            var end = _time + delta;
            // Unity caps the fixed steps of one frame through Time.maximumDeltaTime. This loop has
            // no cap: one long frame runs every fixed step that fits, for example 50 steps for 1
            // s.
            while (_fixedTime + Time.fixedDeltaTime <= end + 1e-6)
            {
                _fixedTime += Time.fixedDeltaTime;
                Time.time = (float)_fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Send(Behaviours(), "FixedUpdate");
                Physics.Simulate();
            }
            _time = end;
            Time.time = (float)end;
            Time.deltaTime = delta;
            Send(Behaviours(), "Update");
            foreach (var behaviour in Live().SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray())
            {
                foreach (var coroutine in behaviour.coroutines.ToArray())
                {
                    if (behaviour && behaviour.gameObject.Alive) coroutine.Step();
                }
                behaviour.coroutines.RemoveAll(c => c.done);
            }
            DG.Tweening.DOTween.Step(delta);
            Send(Behaviours(), "LateUpdate");
            foreach (var entry in doomed.Where(d => d.time <= Time.time + 1e-4f).ToArray())
            {
                doomed.Remove(entry);
                DestroyNow(entry.obj);
            }
            if (SceneManager.pending is int index)
            {
                SceneManager.pending = null;
                foreach (var root in objects.Where(g => g.transform.parent is null && !g.kept).ToArray())
                {
                    DestroyNow(root);
                }
                SceneManager.Activate(index);
            }
        }

        private static void Send(IEnumerable<MonoBehaviour> behaviours, string message)
        {
            foreach (var behaviour in behaviours)
            {
                if (behaviour && behaviour.enabled && behaviour.gameObject.Alive) behaviour.Send(message);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                foreach (var g in gameObject.Hierarchy().ToArray())
                {
                    g.destroyed = true;
                    objects.Remove(g);
                    g.components.ForEach(c => c.destroyed = true);
                }
                gameObject.transform.SetParent(null, false);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Unity sends this to its console and log. Here it goes to standard output, between the
        /// lines the example program prints.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Resources
    {
        /// <summary>
        /// Unity loads from the project's Resources folders. Here only assets given to AddResource
        /// under this exact path string are returned, in the order added.
        /// </summary>
        public static Object[] LoadAll(string path) =>
            Engine.resources.TryGetValue(path, out var assets) ? assets.ToArray() : new Object[0];
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }
}
