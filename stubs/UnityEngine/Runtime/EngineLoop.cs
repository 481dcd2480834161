// Stand-in for UnityEngine (Unity engine core): the frame loop that calls the messages and steps the coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The engine's frame loop, driven by the start and the tests.</summary>
    public static class EngineLoop
    {
        /// <summary>
        /// Drives frames by hand: each Frame runs FixedUpdate steps with physics, Update, then
        /// coroutines, Animator, LateUpdate, queued destroys and end-of-frame coroutines. Among
        /// frame messages it sends only FixedUpdate, Update and LateUpdate, never OnGUI or the
        /// rendering callbacks Unity also sends. RegisterScene stores a build action by scene name,
        /// and Reset destroys everything and clears every list.
        /// </summary>
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> assets = new List<Object>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<Component> deferred = new List<Component>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static int deferDepth, fixedCount;

        public static IList<string> SceneNames = new List<string>();

        public static void RegisterScene(string name, Action build) => builders[name] = build;

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        public static void Frame()
        {
            // A pending operation completes in one step at the start of the first frame where
            // allowSceneActivation is true, whereas Unity spreads loading over several frames.
            foreach (var op in operations.ToArray())
            {
                if (op.allowSceneActivation)
                {
                    operations.Remove(op);
                    try
                    {
                        op.Complete();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            RunStarts();
            while (Time.fixedD + Time.fixedDeltaTime <= Time.timeD + 1e-6)
            {
                Time.inFixedStep = true;
                Time.fixedD += Time.fixedDeltaTime;
                fixedCount++;
                foreach (var b in behaviours.ToArray())
                {
                    if (b.started && !b.isDestroyed && b.isActiveAndEnabled) CallMessage(b, "FixedUpdate");
                }
                Physics.Step(Time.fixedDeltaTime);
                StepCoroutines(2);
                Time.inFixedStep = false;
            }
            RunStarts();
            foreach (var b in behaviours.ToArray())
            {
                if (b.started && !b.isDestroyed && b.isActiveAndEnabled) CallMessage(b, "Update");
            }
            StepCoroutines(1);
            Animator.UpdateAll();
            foreach (var b in behaviours.ToArray())
            {
                if (b.started && !b.isDestroyed && b.isActiveAndEnabled) CallMessage(b, "LateUpdate");
            }
            foreach (var d in destroyQueue.ToArray())
            {
                if (d.time > Time.time) continue;
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
            StepCoroutines(3);
            Time.frameCount++;
            Time.unscaledD += Time.captureDeltaTime;
            Time.timeD += Time.captureDeltaTime * Time.timeScale;
        }

        public static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.isDestroyed && go.tr.parentT == null) DestroyNow(go);
            }
            foreach (var a in assets.ToArray()) DestroyNow(a);
            objects.Clear();
            assets.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            operations.Clear();
            deferred.Clear();
            deferDepth = 0;
            fixedCount = 0;
            Time.Reset();
            SceneManager.Init();
        }

        private static void RunStarts()
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.started || !b.awoken || b.isDestroyed || !b.isActiveAndEnabled) continue;
                b.started = true;
                if (CallMessage(b, "Start") is IEnumerator e) b.StartCoroutine(e);
            }
        }

        internal static void BeginDefer() => deferDepth++;

        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            var list = deferred.ToArray();
            deferred.Clear();
            foreach (var c in list) ((Behaviour)c).pendingAwake = false;
            foreach (var c in list) Activate(c);
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            Cloner.FillDefaults(mb, 0);
            behaviours.Add(mb);
            if (deferDepth > 0)
            {
                mb.pendingAwake = true;
                deferred.Add(mb);
            }
            else Activate(mb);
        }

        private static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.isDestroyed || mb.pendingAwake || !mb.go.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                CallMessage(mb, "Awake");
            }
            if (mb.enabledField && !mb.enableCalled && !mb.isDestroyed && mb.go.activeInHierarchy) CallEnable(mb);
        }

        internal static void CallEnable(MonoBehaviour mb)
        {
            if (mb.enableCalled) return;
            mb.enableCalled = true;
            CallMessage(mb, "OnEnable");
        }

        internal static void CallDisable(MonoBehaviour mb)
        {
            if (!mb.enableCalled) return;
            mb.enableCalled = false;
            CallMessage(mb, "OnDisable");
        }

        internal static void PropagateActive(GameObject go, bool active)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (active) Activate(mb);
                else
                {
                    CallDisable(mb);
                    StopCoroutines(mb, _ => true);
                }
            }
            foreach (var child in go.tr.children.ToArray())
            {
                if (child.go.activeSelfField) PropagateActive(child.go, active);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethodDefinition)
                    {
                        m = mi;
                        break;
                    }
                }
            }
            return methods[(type, name, args)] = m;
        }

        internal static object CallMessage(Object target, string name) => Call(target, FindMethod(target.GetType(), name, 0), null);

        private static object Call(Object target, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void SendMessage(GameObject go, string name, object value, bool requireReceiver = true)
        {
            bool found = false;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.isDestroyed) continue;
                var m = FindMethod(c.GetType(), name, 1);
                if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                {
                    found = true;
                    Call(c, m, new[] { value });
                }
                else if ((m = FindMethod(c.GetType(), name, 0)) != null)
                {
                    found = true;
                    Call(c, m, null);
                }
            }
            if (!found && requireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.owner == (object)owner && match(c)) Finish(c);
            }
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }

        private static void Step(Coroutine c)
        {
            c.stepFrame = Time.frameCount;
            c.stepFixed = fixedCount;
            c.waitFor = null;
            while (!c.done)
            {
                var e = c.stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish(c);
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                var y = e.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                c.waitFor = y;
                return;
            }
        }

        private static void StepCoroutines(int phase)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                bool ready;
                switch (c.waitFor)
                {
                    case WaitForFixedUpdate _: ready = phase == 2 && c.stepFixed < fixedCount; break;
                    case WaitForEndOfFrame _: ready = phase == 3; break;
                    case Coroutine other: ready = phase == 1 && other.done; break;
                    case AsyncOperation op: ready = phase == 1 && op.isDone; break;
                    case WaitForSeconds _: ready = phase == 1 && c.stepFrame < Time.frameCount && Time.time >= c.resumeAt; break;
                    default: ready = phase == 1 && c.stepFrame < Time.frameCount; break;
                }
                if (ready) Step(c);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.isDestroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    Collect(go, all);
                    foreach (var g in all)
                    {
                        foreach (var c in g.components.ToArray()) Disable(c);
                    }
                    foreach (var g in all)
                    {
                        foreach (var c in g.components.ToArray())
                        {
                            if (c is MonoBehaviour mb && mb.awoken && !mb.isDestroyed) CallMessage(mb, "OnDestroy");
                        }
                    }
                    go.tr.parentT?.children.Remove(go.tr);
                    foreach (var g in all)
                    {
                        foreach (var c in g.components) c.isDestroyed = true;
                        g.isDestroyed = true;
                    }
                    objects.RemoveAll(g => g.isDestroyed);
                    behaviours.RemoveAll(b => b.isDestroyed);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component comp:
                    Disable(comp);
                    if (comp is MonoBehaviour m && m.awoken) CallMessage(m, "OnDestroy");
                    comp.go.components.Remove(comp);
                    comp.isDestroyed = true;
                    if (comp is MonoBehaviour b2) behaviours.Remove(b2);
                    break;
                case ScriptableObject so:
                    CallMessage(so, "OnDisable");
                    CallMessage(so, "OnDestroy");
                    so.isDestroyed = true;
                    assets.Remove(so);
                    break;
                default:
                    obj.isDestroyed = true;
                    break;
            }
        }

        private static void Disable(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            CallDisable(mb);
            StopCoroutines(mb, _ => true);
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var c in go.tr.children) Collect(c.go, all);
        }
    }
}
