// Stand-in for Unity's player loop and coroutines, plain: frames of a fixed 1/60 s run on demand (Frame/Run)
// calling Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnDisable/OnDestroy by reflection, coroutines
// and Invoke calls in scaled time, Destroy at the end of the frame. Exceptions are printed, as Unity logs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Frame moves the clocks forward and loads pending scenes. It then runs queued Start calls,
    /// FixedUpdate with a physics step per fixed interval, Update, coroutines, invokes and
    /// LateUpdate. Next it clears pending destroys, runs end-of-frame coroutines and drops dead
    /// entries from the static lists those steps share. Wake, Sleep, LiveChanged and DestroyNow
    /// keep each behaviour's awoken, onEnabled and started flags, so Awake, OnEnable, Start and
    /// OnDisable run once per change. BuildScene holds Wake calls back until the outermost scene
    /// builder returns.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>
    /// Unity's AsyncOperation also has allowSceneActivation, priority and a completed event; here
    /// only isDone and progress exist, and a coroutine yielding one waits until isDone is set.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal object wait;
        internal int waitFrame;
        internal float resumeAt;
        internal bool done, dead;
    }

    /// <summary>
    /// Unity's own PlayerLoop class lives in UnityEngine.LowLevel and edits the engine's update
    /// systems instead of stepping frames itself.
    /// </summary>
    public static class PlayerLoop
    {
        const float FrameTime = 1f / 60f;

        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float due, repeat;
            internal bool dead;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> deferredWake = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int loading;
        static double scaledTime, unscaledTime, fixedTime;
        internal static Transform assetRoot;

        /// <summary>Hidden root of the prefab assets: objects under it get no lifecycle calls and are not found.</summary>
        public static Transform AssetRoot
        {
            get
            {
                if (ReferenceEquals(assetRoot, null))
                {
                    var go = new GameObject("AssetRoot");
                    objects.RemoveAt(objects.Count - 1);
                    assetRoot = go.transform;
                }
                return assetRoot;
            }
        }

        /// <summary>One frame of 1/60 s unscaled time (scaled: times Time.timeScale).</summary>
        public static void Frame()
        {
            Time.frameCount++;
            unscaledTime += FrameTime;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime = (float)unscaledTime;
            float dt = FrameTime * Time.timeScale;
            scaledTime += dt;
            Time.deltaTime = dt;
            Time.time = (float)scaledTime;
            Input.NextFrame();
            SceneManagement.SceneManager.LoadPending();
            RunStarts();
            fixedTime += dt;
            while (Time.fixedDeltaTime > 0 && fixedTime >= Time.fixedDeltaTime - 1e-6)
            {
                fixedTime -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                ForEach(0);
                try { Physics.Simulate(Time.fixedDeltaTime); }
                catch (Exception e) { Debug.LogException(e); }
            }
            Time.deltaTime = dt;
            ForEach(1);
            RunCoroutines(false);
            RunInvokes();
            ForEach(2);
            // As Unity: destroyed objects are gone before rendering, so before WaitForEndOfFrame.
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            RunCoroutines(true);
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done || c.dead);
            invokes.RemoveAll(i => i.dead);
        }

        /// <summary>Runs the frames that cover that many unscaled seconds.</summary>
        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / FrameTime - 1e-3);
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>Forgets every object (they become "null"), coroutine, invoke and the time.</summary>
        public static void Reset()
        {
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            if (!ReferenceEquals(assetRoot, null)) assetRoot.gameObject.destroyed = true;
            assetRoot = null;
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            startQueue.Clear(); deferredWake.Clear();
            loading = 0;
            scaledTime = unscaledTime = fixedTime = 0;
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0;
            Time.frameCount = 0;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            Input.Clear();
            Resources.Clear();
            SceneManagement.SceneManager.Clear();
        }

        // ---- lifecycle ----

        /// <summary>Awake (once) and OnEnable when the behaviour's object is live; deferred while a scene builds.</summary>
        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.gameObject.Live) return;
            if (loading > 0)
            {
                if (!mb.deferred) { mb.deferred = true; deferredWake.Add(mb); }
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed || !mb.gameObject.Live) return;
            }
            if (mb.enabledFlag && !mb.onEnabled)
            {
                mb.onEnabled = true;
                Call(mb, "OnEnable");
                if (!mb.started && !mb.startQueued) { mb.startQueued = true; startQueue.Add(mb); }
            }
        }

        /// <summary>OnDisable if it was enabled; an object going inactive also stops its coroutines.</summary>
        internal static void Sleep(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines) mb.StopAllCoroutines();
            if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
        }

        /// <summary>The object (and its active children) became live or stopped being live.</summary>
        internal static void LiveChanged(GameObject go, bool live)
        {
            foreach (var c in go.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed) continue;
                if (live) Wake(mb); else Sleep(mb, true);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) LiveChanged(child.gameObject, live);
        }

        internal static void WakeTree(GameObject go) { if (go.Live) LiveChanged(go, true); }

        /// <summary>Runs a scene builder: Awake/OnEnable of what it creates run after it returns, in creation order.</summary>
        internal static void BuildScene(Action build)
        {
            loading++;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { loading--; }
            if (loading > 0) return;
            for (int i = 0; i < deferredWake.Count; i++) { deferredWake[i].deferred = false; Wake(deferredWake[i]); }
            deferredWake.Clear();
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                var list = startQueue;
                startQueue = new List<MonoBehaviour>();
                foreach (var mb in list)
                {
                    mb.startQueued = false;
                    if (mb.destroyed || !mb.onEnabled || mb.started) continue;
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
        }

        /// <summary>which: 0 FixedUpdate, 1 Update, 2 LateUpdate, on started enabled behaviours.</summary>
        static void ForEach(int which)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = behaviours[i];
                if (!mb.onEnabled || !mb.started || mb.destroyed) continue;
                if (mb.loop == null)
                {
                    var t = mb.GetType();
                    mb.loop = new[] { FindMethod(t, "FixedUpdate", 0), FindMethod(t, "Update", 0), FindMethod(t, "LateUpdate", 0) };
                }
                if (mb.loop[which] != null) Invoke(mb, mb.loop[which], null);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            var go = o as GameObject;
            var c = o as Component;
            if (go != null)
            {
                DestroyTree(go);
                go.transform.Attach(null);
            }
            else if (c is Transform) Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
            else if (c != null)
            {
                var mb = c as MonoBehaviour;
                if (mb != null) { Sleep(mb, true); if (mb.awoken) Call(mb, "OnDestroy"); }
                c.destroyed = true;
                c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
            }
            else o.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour && !c.destroyed) Sleep((MonoBehaviour)c, true);
            foreach (var child in go.transform.children.ToArray()) if (!child.gameObject.destroyed) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        // ---- reflection calls ----

        /// <summary>The most derived method of that name and parameter count, any visibility (below MonoBehaviour).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            MethodInfo found;
            var key = (type, name, parameters);
            if (methods.TryGetValue(key, out found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters) { found = m; break; }
            methods[key] = found;
            return found;
        }

        internal static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        /// <summary>Calls the named method (a message may take the value as its one parameter); a method that
        /// returns IEnumerator is started as a coroutine. False when there is no such method.</summary>
        internal static bool Call(MonoBehaviour mb, string name, object value = null, bool message = false)
        {
            var type = mb.GetType();
            var m = !message ? FindMethod(type, name, 0)
                : FindMethod(type, name, value != null ? 1 : 0) ?? FindMethod(type, name, value != null ? 0 : 1);
            if (m == null) return false;
            var result = Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
            if (result != null) StartCoroutine(mb, result, null);
            return true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (mb.destroyed || !mb.gameObject.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine, method = method };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.dead) return;
            if (!more) { c.done = true; ResumeWaiters(c); return; }
            object y = c.routine.Current;
            if (y is IEnumerator && !(y is CustomYieldInstruction)) y = StartCoroutine(c.owner, (IEnumerator)y, null);
            c.wait = y;
            c.waitFrame = Time.frameCount;
            var ws = y as WaitForSeconds;
            if (ws != null) c.resumeAt = Time.time + ws.seconds;
        }

        /// <summary>A coroutine waiting on one that just ended goes on at once.</summary>
        static void ResumeWaiters(Coroutine ended)
        {
            for (int i = 0; i < coroutines.Count; i++)
            {
                var c = coroutines[i];
                if (ReferenceEquals(c.wait, ended) && !c.done && !c.dead && c.owner.gameObject.Live) { c.wait = null; Step(c); }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                var c = coroutines[i];
                if (c.done || c.dead) continue;
                if (c.owner.destroyed || !c.owner.gameObject.Live) { c.dead = true; continue; }
                bool eof = c.wait is WaitForEndOfFrame;
                if (eof != endOfFrame || (!eof && c.waitFrame >= Time.frameCount)) continue;
                if (Ready(c)) Step(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            var w = c.wait;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt - 1e-5f;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            var custom = w as CustomYieldInstruction;
            if (custom == null) return true;
            try { return !custom.keepWaiting; }
            catch (Exception e) { Debug.LogException(e); c.dead = true; return false; }
        }

        static void RunInvokes()
        {
            int n = invokes.Count;
            for (int i = 0; i < n; i++)
            {
                var inv = invokes[i];
                if (inv.dead) continue;
                if (inv.owner.destroyed) { inv.dead = true; continue; }
                if (Time.time < inv.due - 1e-5f || !inv.owner.gameObject.Live) continue;
                if (inv.repeat >= 0) inv.due = Math.Max(inv.due + inv.repeat, Time.time); else inv.dead = true;
                if (!Call(inv.owner, inv.method))
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
            }
        }
    }
}
