// Plain stand-in for the Unity engine's scripts and its player loop: the messages, coroutines, time and input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();

        private bool _enabled = true;
        [NonSerialized] private bool _awoken;
        [NonSerialized] private bool _on;
        [NonSerialized] internal bool Started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                Sync(this);
            }
        }

        public bool isActiveAndEnabled => _on;

        // Awake once the object is first active; OnEnable and OnDisable as the component goes on and off.
        internal static void Sync(Behaviour b)
        {
            if (!b) return;
            if (b.gameObject.activeInHierarchy && !b._awoken)
            {
                b._awoken = true;
                Send(b, "Awake");
            }
            // Read again, since Awake may have switched the object or the component off.
            bool on = b && b._enabled && b.gameObject.activeInHierarchy;
            if (on == b._on) return;
            b._on = on;
            Send(b, on ? "OnEnable" : "OnDisable");
        }

        internal static void Sync(GameObject go)
        {
            foreach (var b in go.Components.OfType<Behaviour>().ToList()) Sync(b);
            foreach (var child in go.transform.Children.ToList()) Sync(child.gameObject);
        }

        internal void Kill()
        {
            if (_on)
            {
                _on = false;
                Send(this, "OnDisable");
            }
            if (_awoken) Send(this, "OnDestroy");
            EngineLoop.StopCoroutines(this);
        }

        // Messages may be private and declared on a base class.
        internal static void Send(Behaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var t = b.GetType(); method == null && t != typeof(Behaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                Messages[key] = method;
            }
            try
            {
                method?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                // The engine logs a script's exception and goes on with the next script.
                Debug.LogError($"{b.GetType().Name}.{message}: {e.InnerException}");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.Start(this, routine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal float ResumeAt;
    }

    public class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    // The host's side of the engine: it runs frames and clears the world between tests.
    public static class EngineLoop
    {
        private static readonly List<Coroutine> Coroutines = new();

        public static void RunFrame()
        {
            Time.frameCount++;
            Time.unscaledTime += Time.unscaledDeltaTime;
            foreach (var b in Running())
            {
                if (b.Started || !b.isActiveAndEnabled) continue;
                b.Started = true;
                Behaviour.Send(b, "Start");
            }
            Each("Update");
            foreach (var c in Coroutines.ToList()) Step(c);
            Each("LateUpdate");
            GUI.Drawn.Clear();
            // OnGUI runs once per frame here, while Unity calls it once for each GUI event, which
            // means at least a layout pass and a repaint pass each frame.
            Each("OnGUI");
            Object.FlushDestroyed();
        }

        public static void Reset()
        {
            Object.FlushDestroyed();
            foreach (var go in Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null).ToList()) Object.DestroyImmediate(go);
            Coroutines.Clear();
            GUI.Drawn.Clear();
            GUI.skin = new GUISkin { name = "GameSkin" };
        }

        private static List<Behaviour> Running() => Object.Live.OfType<Behaviour>().Where(b => b.isActiveAndEnabled).ToList();

        private static void Each(string message)
        {
            foreach (var b in Running())
            {
                if (b.isActiveAndEnabled) Behaviour.Send(b, message);
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { Owner = owner, Routine = routine };
            Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(Behaviour owner) => Coroutines.RemoveAll(c => c.Owner == (object)owner);

        private static void Step(Coroutine c)
        {
            if (!c.Owner || !c.Owner.gameObject.activeInHierarchy)
            {
                Coroutines.Remove(c);
            }
            else if (Time.unscaledTime >= c.ResumeAt)
            {
                Advance(c);
            }
        }

        private static void Advance(Coroutine c)
        {
            if (!c.Routine.MoveNext())
            {
                Coroutines.Remove(c);
                return;
            }
            // Only WaitForSecondsRealtime delays a routine here, and any other yielded value, a
            // nested Coroutine or WaitForSeconds among them, resumes it next frame, while Unity
            // waits on those.
            c.ResumeAt = c.Routine.Current is WaitForSecondsRealtime wait ? Time.unscaledTime + wait.waitTime : 0f;
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Here the host sets a fixed step, while in Unity unscaledDeltaTime is read-only and
        /// measured from real time.
        /// </summary>
        public static float unscaledDeltaTime { get; set; } = 1f / 60f;
    }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> Pressed = new();

        // The host's key press, seen by the next frame.
        public static void Press(KeyCode key) => Pressed[key] = Time.frameCount + 1;

        public static bool GetKeyDown(KeyCode key) => Pressed.TryGetValue(key, out var frame) && frame == Time.frameCount;
        /// <summary>
        /// GetKey is true only on the frame of the press here, while Unity keeps it true for every
        /// frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => GetKeyDown(key);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("[Warning:Unity] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error  :Unity] " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int Handle;

        public string name { get; internal set; }
        public bool IsValid() => Handle == 0 || Handle == SceneManager.GetActiveScene().Handle;
    }

    public static class SceneManager
    {
        internal static readonly Scene DontDestroyOnLoadScene = new Scene { Handle = 0, name = "DontDestroyOnLoad" };
        private static Scene _active = new Scene { Handle = 1, name = "Start" };

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Builds a scene's objects, as the scene file would; set by the host.
        public static Action<string> Content;

        public static Scene GetActiveScene() => _active;

        // The old scene's objects are destroyed, the new one's built, then sceneLoaded is raised.
        public static void LoadScene(string sceneName)
        {
            // The load happens at once here, while Unity's LoadScene finishes the load during the
            // next frame.
            foreach (var go in Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null && g.Scene.Handle == _active.Handle).ToList())
            {
                Object.DestroyImmediate(go);
            }
            _active = new Scene { Handle = _active.Handle + 1, name = sceneName };
            Content?.Invoke(sceneName);
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }
    }
}
