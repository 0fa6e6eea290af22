// Stand-in for the Unity engine: Unity can't run here. This is the engine's loop: the life cycle
// (Awake, Start, FixedUpdate, Update, OnDestroy), coroutines, invokes, destruction at the end of
// the frame and scene loading, with a small host API for the example and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;
        private const float FixedStep = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly List<(Object target, double due)> doomed = new List<(Object, double)>();
        private static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();
        private static HashSet<KeyCode> pressedSinceFrame = new HashSet<KeyCode>();

        internal static int deferAwake;
        internal static double time, realtime, levelLoadTime;
        internal static float deltaTime, timeScale = 1f;
        private static double fixedTime;
        private static int frameCount;
        private static int sceneToLoad = -1;

        /// <summary>The name of the loaded scene.</summary>
        public static string SceneName { get; private set; } = "";

        /// <summary>Raised with a scene's name as it starts to load.</summary>
        public static event Action<string> SceneLoading;

        /// <summary>Registers a scene under the next build index; build creates its objects.</summary>
        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>Loads a registered scene now, as the first scene of a run.</summary>
        public static void LoadScene(string name) => Load(IndexOf(name));

        /// <summary>A root object outside every scene, as a prefab asset is.</summary>
        public static GameObject Prefab(string name) => new GameObject(name) { isAsset = true };

        public static void Press(KeyCode key)
        {
            held.Add(key);
            pressedSinceFrame.Add(key);
        }

        public static void Release(KeyCode key) => held.Remove(key);

        /// <summary>Runs frames at 60 a second for that many seconds.</summary>
        public static void Run(float seconds)
        {
            for (int i = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i > 0; i--) Frame();
        }

        /// <summary>Destroys every object and sets time, input, scenes and Random back to their start.</summary>
        public static void Reset()
        {
            DestroyNow(objects.Where(o => o.transform.parent == null).ToList());
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invocations.Clear();
            doomed.Clear();
            scenes.Clear();
            held.Clear();
            pressedThisFrame.Clear();
            pressedSinceFrame.Clear();
            time = realtime = levelLoadTime = fixedTime = 0;
            deltaTime = 0;
            timeScale = 1f;
            frameCount = 0;
            sceneToLoad = -1;
            SceneName = "";
            Random.InitState(Random.DefaultSeed);
        }

        public static void Frame()
        {
            frameCount++;
            realtime += FrameTime;
            deltaTime = FrameTime * timeScale;
            time += deltaTime;
            pressedThisFrame = pressedSinceFrame;
            pressedSinceFrame = new HashSet<KeyCode>();

            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.gameObject.IsAsset)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }

            float frameDelta = deltaTime;
            deltaTime = FixedStep;
            while (fixedTime + FixedStep <= time + 1e-6)
            {
                fixedTime += FixedStep;
                EachStarted("FixedUpdate");
            }
            deltaTime = frameDelta;

            EachStarted("Update");

            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.owner.StopCoroutine(c);
                else if (c.Ready(frameCount)) Step(c);
            }

            foreach (Invocation i in invocations.ToArray())
            {
                while (invocations.Contains(i) && !i.owner.destroyed && i.owner.gameObject.activeInHierarchy && time >= i.next)
                {
                    i.next += i.rate > 0 ? i.rate : double.PositiveInfinity;
                    Call(i.owner, i.method);
                }
            }

            EndOfFrame();
        }

        private static void EndOfFrame()
        {
            DestroyDue();
            if (sceneToLoad >= 0)
            {
                int index = sceneToLoad;
                sceneToLoad = -1;
                Load(index);
            }
            pressedThisFrame.Clear();
        }

        private static void Load(int index)
        {
            DestroyNow(objects.Where(o => o.transform.parent == null && !o.keptOnLoad).ToList());
            levelLoadTime = time;
            SceneName = scenes[index].name;
            SceneLoading?.Invoke(SceneName);
            deferAwake++;
            try
            {
                scenes[index].build();
            }
            finally
            {
                deferAwake--;
            }
            foreach (MonoBehaviour b in behaviours.ToArray()) Awake(b);
            DestroyDue();
        }

        // What Destroy asked for by now goes, a copy that destroyed itself in Awake among it.
        private static void DestroyDue()
        {
            var due = doomed.Where(d => d.due <= time).ToList();
            doomed.RemoveAll(d => d.due <= time);
            DestroyNow(due.Select(d => d.target));
        }

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= scenes.Count)
            {
                Debug.LogError($"Scene with build index {index} couldn't be loaded: it is not in the build settings.");
                return;
            }
            sceneToLoad = index;
        }

        internal static int IndexOf(string name) => scenes.FindIndex(s => s.name == name);

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(o => o.InScene).ToList();

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour b) Awake(b);
        }

        internal static void AwakeTree(GameObject root)
        {
            foreach (MonoBehaviour b in root.GetComponentsInChildren<MonoBehaviour>()) Awake(b);
        }

        private static void Awake(MonoBehaviour b)
        {
            if (deferAwake > 0 || b.awoken || b.destroyed || !b.gameObject.InScene) return;
            b.awoken = true;
            Call(b, "Awake");
        }

        internal static void ActiveChanged(GameObject go)
        {
            if (go.activeInHierarchy) AwakeTree(go);
            else
                foreach (Coroutine c in coroutines.Where(c => !c.owner.gameObject.activeInHierarchy).ToList())
                    c.owner.StopCoroutine(c);
        }

        private static void EachStarted(string method)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && b.isActiveAndEnabled && !b.gameObject.IsAsset) Call(b, method);
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target == null) return;
            doomed.Add((target, time + delay));
        }

        private static void DestroyNow(IEnumerable<Object> targets)
        {
            var gone = new List<Object>();
            foreach (Object target in targets)
            {
                if (target == null) continue;
                if (target is GameObject go) Gather(go, gone);
                else gone.Add(target);
            }
            foreach (MonoBehaviour b in gone.OfType<MonoBehaviour>().Where(b => b.awoken)) Call(b, "OnDestroy");
            foreach (Object o in gone)
            {
                o.destroyed = true;
                switch (o)
                {
                    case GameObject g:
                        objects.Remove(g);
                        g.transform.parent?.children.Remove(g.transform);
                        break;
                    case Component c:
                        c.owner.components.Remove(c);
                        if (c is MonoBehaviour b)
                        {
                            behaviours.Remove(b);
                            coroutines.RemoveAll(r => r.owner == b);
                            invocations.RemoveAll(i => i.owner == b);
                        }
                        break;
                }
            }
        }

        private static void Gather(GameObject go, List<Object> gone)
        {
            gone.Add(go);
            gone.AddRange(go.components);
            foreach (Transform child in go.transform.children) Gather(child.gameObject, gone);
        }

        // Runs a coroutine to its next yield.
        internal static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e);
                more = false;
            }
            if (!more || c.done)
            {
                c.done = true;
                coroutines.Remove(c);
                // As in Unity, a coroutine that waits on this one goes on at once, in the same frame.
                foreach (Coroutine waiting in coroutines.Where(w => w.WaitsFor(c)).ToList()) Step(waiting);
                return;
            }
            c.Wait(c.routine.Current, frameCount);
        }

        private static void Call(MonoBehaviour b, string method)
        {
            MethodInfo info = Method(b.GetType(), method);
            if (info == null) return;
            try
            {
                info.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        private static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = found;
        }

        // An exception in a script's callback is printed and the frame goes on.
        private static void Report(Exception e)
        {
            string where = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Print("Exception", $"{e.GetType().Name}: {e.Message} {where}");
        }

        internal static void Print(string kind, object message) => Console.WriteLine($"[{kind}] {message ?? "Null"}");

        internal sealed class Invocation
        {
            internal readonly MonoBehaviour owner;
            internal readonly string method;
            internal readonly float rate;
            internal double next;

            internal Invocation(MonoBehaviour owner, string method, double next, float rate)
            {
                this.owner = owner;
                this.method = method;
                this.next = next;
                this.rate = rate;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        private object waitingFor;
        private int yieldFrame;
        private double until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Wait(object instruction, int frame)
        {
            waitingFor = instruction;
            yieldFrame = frame;
            until = instruction switch
            {
                WaitForSeconds w => EngineHost.time + w.seconds,
                WaitForSecondsRealtime r => EngineHost.realtime + r.seconds,
                _ => 0
            };
        }

        internal bool WaitsFor(Coroutine other) => !done && waitingFor == other;

        internal bool Ready(int frame) => waitingFor switch
        {
            WaitForSeconds _ => EngineHost.time >= until,
            WaitForSecondsRealtime _ => EngineHost.realtime >= until,
            Coroutine other => other.done,
            _ => frame > yieldFrame
        };
    }
}
