// Stand-in for the Unity engine's player loop: Host.Step runs one frame (fixed steps with physics, Update, coroutines, Invokes, LateUpdate, end of frame, destroys); Run and Reset for the host's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        // Other stand-in pieces clear their statics here when Reset runs.
        internal static event Action onReset;
        // True while Step runs a frame.
        internal static bool inFrame;
        // Set by SceneManager when it loads a scene: timeSinceLevelLoad restarts at the end of the frame.
        internal static bool levelLoaded;

        class InvokeEntry
        {
            public MonoBehaviour target;
            public string methodName;
            public double due;
            public float repeatRate;
        }

        class PendingDestroy
        {
            public Object target;
            public double due;
        }

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // ---------- the frame loop ----------

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60.0);
            for (int i = 0; i < frames; i++) Step(1f / 60f);
        }

        public static void Step(float deltaTime)
        {
            inFrame = true;
            Time.m_unscaledDeltaTime = deltaTime;
            Time.m_deltaTime = deltaTime * Time.timeScale;
            Time.m_unscaledTime += deltaTime;
            Time.m_time += Time.m_deltaTime;
            Time.m_frameCount++;

            RunStarts();
            // Nothing caps how many fixed steps one frame runs, so a long deltaTime runs all of
            // them to catch up; Unity limits that catch-up through Time.maximumDeltaTime.
            while (Time.fixedDeltaTime > 0f && Time.m_fixedTime + Time.fixedDeltaTime <= Time.m_time + 1e-6)
            {
                Time.m_fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                RunStarts();
                CallAll("FixedUpdate");
                // WaitForFixedUpdate coroutines resume here, before Physics.Simulate, while in
                // Unity they resume after the physics step and its collision and trigger messages.
                foreach (Coroutine c in Waiting(Coroutine.Wait.FixedUpdate)) Advance(c);
                Physics.Simulate(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }

            RunStarts();
            CallAll("Update");
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && Due(c)) Advance(c);
            RunInvokes();
            CallAll("LateUpdate");
            foreach (Coroutine c in Waiting(Coroutine.Wait.EndOfFrame)) Advance(c);

            foreach (PendingDestroy d in destroys.ToArray())
            {
                if (d.due > Time.m_time) continue;
                destroys.Remove(d);
                DestroyNow(d.target);
            }
            // the new scene's time starts once the old scene's objects are gone (their OnDestroy still reads the old one)
            if (levelLoaded) { levelLoaded = false; Time.ResetLevelLoadTime(); }
            inFrame = false;
        }

        // Destroys every object (DontDestroyOnLoad ones too) and clears the stand-in's state: a fresh start for a test.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (!go.destroyed && go.m_transform.m_parent == null) DestroyNow(go);
            GameObject.all.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            levelLoaded = false;
            errors.Clear();
            Time.Reset();
            PlayerPrefs.DeleteAll();
            Input.Reset();
            Application.quitRequested = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            onReset?.Invoke();
        }

        static void RunStarts()
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c.started || !c.live || c.IsDestroyed()) continue;
                    c.started = true;
                    object result = Call(c, "Start");
                    if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, null);
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c.started && c.live && !c.IsDestroyed()) Call(c, message);
            }
        }

        // ---------- messages ----------

        // Calls a parameterless message method (any access) if the object's class has one; returns its result.
        internal static object Call(Object target, string message)
        {
            Type type = target.GetType();
            if (!messageCache.TryGetValue((type, message), out MethodInfo method))
            {
                method = null;
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, AnyInstance, null, Type.EmptyTypes, null);
                messageCache[(type, message)] = method;
            }
            if (method == null) return null;
            try { return method.Invoke(target, null); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            return null;
        }

        // Finds a method by name (any access) taking no parameter or one that accepts value.
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            MethodInfo noParam = null;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(AnyInstance))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) { if (noParam == null) noParam = m; continue; }
                    if (ps.Length != 1) continue;
                    Type p = ps[0].ParameterType;
                    if (value == null ? !p.IsValueType : p.IsInstanceOfType(value)) return m;
                }
            }
            return noParam;
        }

        // SendMessage: every MonoBehaviour of an active object that has the method gets the call.
        internal static bool Send(GameObject go, string methodName, object value)
        {
            if (!go.activeInHierarchy) return false;
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.IsDestroyed()) continue;
                MethodInfo m = FindMethod(c.GetType(), methodName, value);
                if (m == null) continue;
                received = true;
                try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value }); }
                catch (TargetInvocationException e) { Report(e.InnerException); }
            }
            return received;
        }

        // Exceptions thrown by scripts since the last Reset, for the host's part to read.
        public static readonly List<Exception> errors = new List<Exception>();

        // An exception in a script is written out and the frame goes on, as in Unity.
        internal static void Report(Exception e)
        {
            errors.Add(e);
            Console.WriteLine(e.ToString());
        }

        // ---------- components and activation ----------

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(go, type);
            // Only the first type of each RequireComponent is added, while Unity also adds the
            // second and third types that the attribute can name.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && !rc.m_Type0.IsAbstract && go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
            // A second instance of a class marked DisallowMultipleComponent is still added here,
            // while Unity refuses it with an error.
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = go;
            go.components.Add(c);
            Cloner.FillSerializedFields(c, 0);
            if (go.activeInHierarchy) Awaken(c);
            return c;
        }

        // A RectTransform (or other Transform kind) takes the place of the Transform, keeping the hierarchy and the pose.
        static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.m_transform;
            if (old.GetType() == type) return old;
            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = go;
            t.m_parent = old.m_parent;
            t.children = old.children;
            foreach (Transform child in t.children) child.m_parent = t;
            if (t.m_parent != null) t.m_parent.children[t.m_parent.children.IndexOf(old)] = t;
            t.m_localPosition = old.m_localPosition;
            t.m_localRotation = old.m_localRotation;
            t.m_localScale = old.m_localScale;
            go.components[0] = t;
            go.m_transform = t;
            old.destroyed = true;
            Cloner.FillSerializedFields(t, 0);
            return t;
        }

        static void Awaken(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Call(c, "Awake");
            if (!c.live && !c.IsDestroyed() && c.IsEnabled() && c.m_gameObject.activeInHierarchy)
            {
                c.live = true;
                Call(c, "OnEnable");
            }
        }

        // The object's activeInHierarchy changed: Awake/OnEnable or OnDisable on it and on its children that follow it.
        internal static void ActivationChanged(GameObject go, bool active)
        {
            List<GameObject> affected = new List<GameObject>();
            CollectFollowing(go.m_transform, true, affected);
            foreach (GameObject g in affected)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c.IsDestroyed()) continue;
                    if (active)
                    {
                        if (!g.activeInHierarchy) break;
                        if (!c.awoken) Awaken(c);
                        else if (!c.live && c.IsEnabled())
                        {
                            c.live = true;
                            Call(c, "OnEnable");
                        }
                    }
                    else
                    {
                        if (g.activeInHierarchy) break;
                        if (c.live)
                        {
                            c.live = false;
                            Call(c, "OnDisable");
                        }
                        if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
                    }
                }
            }
        }

        static void CollectFollowing(Transform t, bool first, List<GameObject> list)
        {
            if (!first && !t.m_gameObject.m_activeSelf) return;
            list.Add(t.m_gameObject);
            foreach (Transform child in t.children.ToArray()) CollectFollowing(child, false, list);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.IsDestroyed() || !b.m_gameObject.activeInHierarchy || !b.awoken) return;
            if (b.m_Enabled && !b.live)
            {
                b.live = true;
                Call(b, "OnEnable");
            }
            else if (!b.m_Enabled && b.live)
            {
                b.live = false;
                Call(b, "OnDisable");
            }
        }

        // ---------- destroying ----------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new PendingDestroy { target = obj, due = Time.m_time + delay });
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (obj is Component c)
            {
                if (c.IsDestroyed()) return;
                Disable(c);
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                c.m_gameObject.components.Remove(c);
            }
            else
            {
                Call(obj, "OnDisable");
                Call(obj, "OnDestroy");
                obj.destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            List<Transform> subtree = new List<Transform>();
            go.m_transform.CollectSubtree(subtree);
            foreach (Transform t in subtree)
                foreach (Component c in t.m_gameObject.components.ToArray()) Disable(c);
            foreach (Transform t in subtree)
                foreach (Component c in t.m_gameObject.components.ToArray())
                    if (c.awoken && !c.destroyed) Call(c, "OnDestroy");
            foreach (Transform t in subtree)
            {
                foreach (Component c in t.m_gameObject.components) c.destroyed = true;
                t.m_gameObject.destroyed = true;
                GameObject.all.Remove(t.m_gameObject);
            }
            if (go.m_transform.m_parent != null) go.m_transform.m_parent.children.Remove(go.m_transform);
        }

        static void Disable(Component c)
        {
            if (c.live)
            {
                c.live = false;
                Call(c, "OnDisable");
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, co => true);
                CancelInvoke(mb, null);
            }
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.owner != (object)owner || !which(co)) continue;
                co.done = true;
                coroutines.Remove(co);
            }
        }

        static List<Coroutine> Waiting(Coroutine.Wait wait)
        {
            return coroutines.FindAll(c => c.wait == wait);
        }

        static bool Due(Coroutine c)
        {
            if (Time.m_frameCount <= c.yieldFrame) return false;
            try
            {
                switch (c.wait)
                {
                    case Coroutine.Wait.Frame: return true;
                    case Coroutine.Wait.Seconds: return Time.m_time >= c.resumeTime;
                    case Coroutine.Wait.Realtime: return Time.m_unscaledTime >= c.resumeTime;
                    case Coroutine.Wait.Until: return c.predicate();
                    case Coroutine.Wait.While: return !c.predicate();
                    default: return false;
                }
            }
            catch (Exception e)
            {
                Report(e);
                Finish(c);
                return false;
            }
        }

        // Runs the coroutine to its next yield and records what it waits for.
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator e = c.stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex)
                {
                    Report(ex);
                    Finish(c);
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = e.Current;
                c.yieldFrame = Time.m_frameCount;
                switch (y)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.done) continue;
                        c.wait = Coroutine.Wait.Coroutine;
                        other.waiters.Add(c);
                        return;
                    case WaitForSeconds ws:
                        c.wait = Coroutine.Wait.Seconds;
                        c.resumeTime = Time.m_time + ws.seconds;
                        return;
                    case WaitForSecondsRealtime wr:
                        c.wait = Coroutine.Wait.Realtime;
                        c.resumeTime = Time.m_unscaledTime + wr.waitTime;
                        return;
                    case WaitForFixedUpdate _:
                        c.wait = Coroutine.Wait.FixedUpdate;
                        return;
                    case WaitForEndOfFrame _:
                        c.wait = Coroutine.Wait.EndOfFrame;
                        return;
                    case WaitUntil wu:
                        c.wait = Coroutine.Wait.Until;
                        c.predicate = wu.predicate;
                        return;
                    case WaitWhile ww:
                        c.wait = Coroutine.Wait.While;
                        c.predicate = ww.predicate;
                        return;
                    default:
                        c.wait = Coroutine.Wait.Frame;
                        return;
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            foreach (Coroutine w in c.waiters)
                if (!w.done && w.wait == Coroutine.Wait.Coroutine) Advance(w);
        }

        // ---------- Invoke ----------

        internal static void AddInvoke(MonoBehaviour target, string methodName, float time, float repeatRate)
        {
            invokes.Add(new InvokeEntry { target = target, methodName = methodName, due = Time.m_time + time, repeatRate = repeatRate });
        }

        internal static void CancelInvoke(MonoBehaviour target, string methodName)
        {
            invokes.RemoveAll(i => i.target == (object)target && (methodName == null || i.methodName == methodName));
        }

        internal static bool IsInvoking(MonoBehaviour target, string methodName)
        {
            return invokes.Exists(i => i.target == (object)target && (methodName == null || i.methodName == methodName));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.due > Time.m_time) continue;
                if (i.target.IsDestroyed()) { invokes.Remove(i); continue; }
                if (i.repeatRate > 0f) i.due += i.repeatRate;
                else invokes.Remove(i);
                MethodInfo m = FindMethod(i.target.GetType(), i.methodName, null);
                if (m == null || m.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.methodName + " couldn't be called.");
                    continue;
                }
                try { m.Invoke(i.target, null); }
                catch (TargetInvocationException e) { Report(e.InnerException); }
            }
        }
    }
}
