// Plain stand-in for Unity's player loop: lifecycle messages, coroutines, Time and deferred destruction.
// EngineHost is what the host program (the example, the tests) calls: build objects, StartScene(), Frame(dt), Unload().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Component> _components = new List<Component>();
        private static readonly List<Coroutine> _routines = new List<Coroutine>();
        private static readonly List<(Object obj, float at)> _pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static bool _started;
        private static float _fixedAccumulator;

        internal static event Action FrameEnded;
        internal static event Action Unloaded;

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static void RegisterComponent(Component c) => _components.Add(c);

        internal static IEnumerable<Component> AllComponents()
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed) yield return c;
            }
        }

        /// <summary>Marks a GameObject tree as a prefab asset: it gets no lifecycle and Find* skips it.</summary>
        public static void MakePrefab(GameObject go) => go._prefabRoot = true;

        /// <summary>Awake + OnEnable for every object built so far, in creation order.</summary>
        public static void StartScene()
        {
            _started = true;
            foreach (Component c in _components.ToArray())
            {
                if (!c._destroyed && c.gameObject.activeInHierarchy) Wake(c);
            }
        }

        public static void Frame(float deltaTime)
        {
            if (!_started) StartScene();
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += deltaTime;
            Time.frameCount++;

            _fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // The loop has no cap, so one large deltaTime runs as many FixedUpdate steps as fit
            // (0.5 s at 0.02 s gives 25); Unity limits this with its maximum allowed timestep.
            while (Time.fixedDeltaTime > 0f && _fixedAccumulator >= Time.fixedDeltaTime)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                // Time.time is not switched to fixedTime here, so FixedUpdate still sees the
                // frame's time; in Unity, Time.time read inside FixedUpdate returns
                // Time.fixedTime.
                Time.deltaTime = Time.fixedDeltaTime;
                // FixedUpdate has no check for Start, so in a component's first frame it runs
                // before Start; in Unity, Start comes before the first FixedUpdate.
                ForLive("FixedUpdate", c => Call(c, "FixedUpdate"));
                ForLive(nameof(Component.EngineFixedUpdate), c => c.EngineFixedUpdate());
            }
            Time.deltaTime = frameDelta;

            foreach (Component c in _components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb._started && IsLive(mb))
                {
                    mb._started = true;
                    Call(mb, "Start");
                }
            }
            ForLive("Update", c => { if (((MonoBehaviour)c)._started) Call(c, "Update"); });
            StepRoutines(false);
            ForLive(nameof(Component.EngineUpdate), c => c.EngineUpdate());
            ForLive("LateUpdate", c => { if (((MonoBehaviour)c)._started) Call(c, "LateUpdate"); });
            StepRoutines(true);

            foreach (var pending in _pendingDestroy.ToArray())
            {
                if (pending.at <= Time.time)
                {
                    _pendingDestroy.Remove(pending);
                    DestroyNow(pending.obj);
                }
            }
            _components.RemoveAll(c => c._destroyed);
            _objects.RemoveAll(go => go._destroyed);
            FrameEnded?.Invoke();
        }

        /// <summary>Destroys everything and resets time, as unloading the scene would.</summary>
        public static void Unload()
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go._destroyed && go.transform != null && go.transform.parent == null) DestroyNow(go);
            }
            _objects.Clear();
            _components.Clear();
            _routines.Clear();
            _pendingDestroy.Clear();
            _started = false;
            _fixedAccumulator = 0f;
            // Time.Reset also puts timeScale and fixedDeltaTime back to their defaults; Unity
            // keeps both values, and Time.time, across scene loads.
            Time.Reset();
            Unloaded?.Invoke();
        }

        // ---- Lifecycle -------------------------------------------------------

        private static bool IsLive(Component c) => !c._destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        // Calls the action on the live components whose type has the message (a MonoBehaviour method, or an
        // override of an engine hook).
        private static void ForLive(string message, Action<Component> action)
        {
            foreach (Component c in _components.ToArray())
            {
                if (Handles(c.GetType(), message) && IsLive(c)) Guard(() => action(c), c);
            }
        }

        private static bool Handles(Type type, string message)
        {
            if (!message.StartsWith("Engine")) return typeof(MonoBehaviour).IsAssignableFrom(type) && FindMessage(type, message) != null;
            if (_methods.TryGetValue((type, message), out MethodInfo hook)) return hook != null;
            hook = type.GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic);
            if (hook.DeclaringType == typeof(Component)) hook = null;
            _methods[(type, message)] = hook;
            return hook != null;
        }

        private static void Wake(Component c)
        {
            if (!c._awoken)
            {
                c._awoken = true;
                Guard(c.EngineAwake, c);
                Call(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c._destroyed && c.gameObject.activeInHierarchy && !b._onEnableCalled)
            {
                b._onEnableCalled = true;
                Call(c, "OnEnable");
            }
        }

        private static void Sleep(Component c)
        {
            if (c is Behaviour b && b._onEnableCalled)
            {
                b._onEnableCalled = false;
                Call(c, "OnDisable");
            }
        }

        internal static void OnComponentAdded(Component c)
        {
            if (_started && c.gameObject.activeInHierarchy) Wake(c);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!_started || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else Sleep(b);
        }

        internal static List<(Component, bool)> SnapshotActive(GameObject root)
        {
            var list = new List<(Component, bool)>();
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
            {
                list.Add((c, c.gameObject.activeInHierarchy));
            }
            return list;
        }

        internal static void ApplyActivation(List<(Component c, bool wasActive)> before)
        {
            if (!_started) return;
            foreach (var entry in before)
            {
                if (entry.c._destroyed) continue;
                bool now = entry.c.gameObject.activeInHierarchy;
                if (now && !entry.wasActive) Wake(entry.c);
                else if (!now && entry.wasActive)
                {
                    Sleep(entry.c);
                    StopRoutines(entry.c as MonoBehaviour, null);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => _pendingDestroy.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform._children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go._components.ToArray()) DestroyComponent(c);
                go.transform?._parent?._children.Remove(go.transform);
                go._destroyed = true;
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject._components.Remove(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (_started)
            {
                Sleep(c);
                if (c._awoken) Call(c, "OnDestroy");
            }
            StopRoutines(c as MonoBehaviour, null);
            Guard(c.EngineDestroy, c);
            c._destroyed = true;
        }

        // ---- Reflection calls ------------------------------------------------

        internal static MethodInfo FindMessage(Type type, string methodName)
        {
            if (_methods.TryGetValue((type, methodName), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == methodName && m.GetParameters().Length <= 1) { found = m; break; }
                }
                if (found != null) break;
            }
            _methods[(type, methodName)] = found;
            return found;
        }

        private static void Call(Component c, string message)
        {
            if (c is MonoBehaviour mb) Invoke(mb, message);
        }

        internal static void Invoke(Object target, string message)
        {
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m == null || m.GetParameters().Length != 0) return;
            Guard(() =>
            {
                object result = m.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }, target);
        }

        internal static void Guard(Action action, Object context)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Console.Error.WriteLine("[Exception] " + (Object.IsNull(context) ? "" : context.name + ": ") + inner);
            }
        }

        // ---- Coroutines ------------------------------------------------------

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            _routines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopRoutines(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner == null) return;
            foreach (Coroutine co in _routines.ToArray())
            {
                if (ReferenceEquals(co.Owner, owner) && (routine == null || co.Routine == routine)) co.Stop();
            }
        }

        private static void StepRoutines(bool endOfFrame)
        {
            foreach (Coroutine co in _routines.ToArray())
            {
                if (co.Done) { _routines.Remove(co); continue; }
                if (co.Ready(endOfFrame)) Advance(co);
            }
            _routines.RemoveAll(co => co.Done);
        }

        private static void Advance(Coroutine co)
        {
            Guard(() =>
            {
                if (!co.Routine.MoveNext())
                {
                    co.Stop();
                    return;
                }
                object wait = co.Routine.Current;
                if (wait is IEnumerator nested && !(wait is CustomYieldInstruction)) wait = StartRoutine(co.Owner, nested);
                co.Wait(wait);
            }, co.Owner);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = fixedTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal bool Done;
        private object _wait;
        private int _frame;
        private float _since;
        private float _sinceUnscaled;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }

        internal void Stop() => Done = true;

        internal void Wait(object wait)
        {
            _wait = wait;
            _frame = Time.frameCount;
            _since = Time.time;
            _sinceUnscaled = Time.unscaledTime;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (Object.IsNull(Owner)) { Done = true; return false; }
            if (_wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (_wait)
            {
                case WaitForSeconds w: return Time.time - _since >= w.Seconds;
                case WaitForSecondsRealtime w: return Time.unscaledTime - _sinceUnscaled >= w.waitTime;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return c.Done;
                case AsyncOperation op: return op.isDone;
                // WaitForFixedUpdate takes this case, so it resumes after the next frame's Update;
                // in Unity it resumes after the next FixedUpdate step.
                default: return Time.frameCount > _frame;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; _until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < _until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected internal set; }
    }
}
