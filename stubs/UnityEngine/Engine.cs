// A plain stand-in for the Unity engine, not Unity itself: the loop that sends the scripts their messages, time, input and the log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // What the host calls: StartScene, then RunFrame once a frame.
    public static class Engine
    {
        public const float fixedDeltaTime = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static double gameTime, fixedTime;

        // Clears the last scene, lets build make the new one's objects, and awakes them; Start comes with the first frame.
        public static void StartScene(Action build)
        {
            objects.Clear();
            destroyQueue.Clear();
            gameTime = fixedTime = 0;
            Time.time = 0;
            Time.timeScale = 1;
            Input.EndFrame();
            Application.quitRequested = false;
            build();
            foreach (var b in Behaviours())
                Awake(b);
        }

        // A frame of 0.02 s times Time.timeScale: the fixed steps it holds, each with its physics, then Update.
        public static void RunFrame()
        {
            gameTime += fixedDeltaTime * Time.timeScale;
            while (fixedTime + fixedDeltaTime <= gameTime + 1e-6)
            {
                fixedTime += fixedDeltaTime;
                Time.time = (float)fixedTime;
                Broadcast("FixedUpdate");
                Physics2D.Step(fixedDeltaTime);
                Flush();
            }
            Time.time = (float)gameTime;
            Broadcast("Update");
            Flush();
            Input.EndFrame();
        }

        static List<MonoBehaviour> Behaviours() => objects.Where(o => o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        internal static void Awake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake", null);
            }
        }

        static void Broadcast(string message)
        {
            List<MonoBehaviour> all;
            while ((all = Behaviours()).Exists(b => !b.started))
                foreach (var b in all.FindAll(b => !b.started))
                {
                    b.started = true;
                    Call(b, "Start", null);
                }
            foreach (var b in all)
                if (b.enabled && b.gameObject.activeInHierarchy)
                    Call(b, message, null);
        }

        internal static void Send(GameObject target, string message, object argument)
        {
            if (target.activeInHierarchy)
                foreach (var b in target.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToList())
                    Call(b, message, argument);
        }

        // Unity finds a message by its name, private or public.
        static void Call(MonoBehaviour target, string message, object argument)
        {
            var key = (target.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(target, argument == null ? null : new[] { argument });
        }

        static void Flush()
        {
            foreach (var g in destroyQueue)
            {
                g.transform.parent?.children.Remove(g.transform);
                MarkDestroyed(g);
            }
            destroyQueue.Clear();
            objects.RemoveAll(o => o.destroyed);
        }

        static void MarkDestroyed(GameObject g)
        {
            g.destroyed = true;
            foreach (var c in g.components)
                c.destroyed = true;
            foreach (var child in g.transform.children)
                MarkDestroyed(child.gameObject);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float timeScale = 1;
    }

    // A key or button that the host presses is down for the next frame only; a release is up for the next frame.
    public static class Input
    {
        static readonly HashSet<string> keysDown = new HashSet<string>();
        static readonly HashSet<int> buttonsDown = new HashSet<int>();
        static readonly HashSet<int> buttonsUp = new HashSet<int>();

        public static Vector3 mousePosition;

        public static bool GetKeyDown(string name) => keysDown.Contains(name);
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);

        public static void PressKey(string name) => keysDown.Add(name);
        public static void PressMouseButton(int button) => buttonsDown.Add(button);
        public static void ReleaseMouseButton(int button) => buttonsUp.Add(button);

        internal static void EndFrame()
        {
            keysDown.Clear();
            buttonsDown.Clear();
            buttonsUp.Clear();
        }
    }

    public static class Application
    {
        public static bool quitRequested;    // the host stops when it is set

        public static void Quit() => quitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message, Object context) => Console.WriteLine(message);
    }
}
