// Stand-in for the Unity engine: the player loop, messages by name, coroutines, Destroy and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        static readonly List<(string Name, LoadSceneMode Mode)> PendingLoads = new List<(string, LoadSceneMode)>();
        static readonly List<Object> PendingDestroy = new List<Object>();
        static readonly List<Object> PendingRefresh = new List<Object>();
        static readonly List<Coroutine> Routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string, int), MethodInfo> Messages = new Dictionary<(Type, string, int), MethodInfo>();
        static int Suspended;
        static bool InFrame, Loading;
        static GameObject MouseDownTarget;

        internal static int FrameCount { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static event Action<LogType, string> LogReceived;

        public static void RegisterScene(string name, Action build) => Scenes[name] = build;

        public static List<GameObject> AllGameObjects()
        {
            var list = new List<GameObject>(Objects.Count);
            foreach (GameObject go in Objects)
                if (!go.Destroyed) list.Add(go);
            return list;
        }

        /// <summary>
        /// Sends neither FixedUpdate nor OnGUI, both of which Unity also calls in its player loop.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            InFrame = true;
            FrameCount++;
            try
            {
                Time.Advance(deltaTime);
                AudioSource.Advance(deltaTime);
                MouseMessages();
                List<MonoBehaviour> live = LiveBehaviours();
                foreach (MonoBehaviour m in live)
                    if (m.EnabledSent && !m.Started)
                    {
                        m.Started = true;
                        Send(m, "Start");
                    }
                foreach (MonoBehaviour m in live)
                    if (m.EnabledSent && m.Started) Send(m, "Update");
                StepCoroutines();
                foreach (MonoBehaviour m in live)
                    if (m.EnabledSent && m.Started) Send(m, "LateUpdate");
                ProcessDestroys();
                ProcessLoads();
            }
            finally
            {
                Input.EndFrame();
                InFrame = false;
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in Objects)
            {
                go.Destroyed = true;
                foreach (Component c in go.Components) c.Destroyed = true;
            }
            Objects.Clear();
            Scenes.Clear();
            PendingLoads.Clear();
            PendingDestroy.Clear();
            PendingRefresh.Clear();
            Routines.Clear();
            Suspended = 0;
            InFrame = Loading = false;
            MouseDownTarget = null;
            FrameCount = 0;
            QuitRequested = false;
            Input.Reset();
            Time.Reset();
            Cursor.lockState = CursorLockMode.None;
            AudioSource.Playing.Clear();
            EventSystem.Enabled.Clear();
        }

        public static void SendApplicationFocus(bool focus)
        {
            foreach (MonoBehaviour m in LiveBehaviours()) if (m.EnabledSent) Send(m, "OnApplicationFocus", focus);
            foreach (MonoBehaviour m in LiveBehaviours()) if (m.EnabledSent) Send(m, "OnApplicationPause", !focus);
        }

        public static void SendApplicationQuit()
        {
            foreach (MonoBehaviour m in LiveBehaviours()) if (m.EnabledSent) Send(m, "OnApplicationQuit");
        }

        // Marks a built tree as an asset: out of the scene, no messages, kept by scene loads; Instantiate copies it.
        public static GameObject MakePrefab(GameObject go)
        {
            MarkAsset(go);
            Objects.RemoveAll(o => o.IsAsset);
            return go;
        }

        static void MarkAsset(GameObject go)
        {
            go.IsAsset = true;
            foreach (Component c in go.Components)
                if (c is Behaviour b) b.EnabledSent = false;
            foreach (Transform child in go.transform.Children) MarkAsset(child.gameObject);
        }

        internal static void Register(GameObject go) => Objects.Add(go);
        internal static List<GameObject> Scene => Objects;   // for lookups that call no scripts while iterating
        internal static void Log(LogType type, string message) => LogReceived?.Invoke(type, message);

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Objects)
                if (!go.Destroyed)
                    foreach (Component c in go.Components)
                        if (c is MonoBehaviour m && m.EnabledSent) list.Add(m);
            return list;
        }

        // Finds a message method by name on the script's own classes (private ones too), cached per type.
        static void Send(MonoBehaviour target, string message, params object[] args)
        {
            if (target.Destroyed) return;
            Type type = target.GetType();
            if (!Messages.TryGetValue((type, message, args.Length), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == message && m.GetParameters().Length == args.Length && !m.IsGenericMethodDefinition)
                        {
                            method = m;
                            break;
                        }
                Messages[(type, message, args.Length)] = method;
            }
            if (method == null) return;
            try
            {
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // Awake and Update included. Unity runs only some messages, such as Start, that
                // way.
                if (method.Invoke(target, args) is IEnumerator routine) StartCoroutine(target, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        static void SendToObject(GameObject go, string message)
        {
            foreach (Component c in go.Components.ToArray())
                if (c is MonoBehaviour m && m.EnabledSent) Send(m, message);
        }

        // Awake / OnEnable / OnDisable as an object or component becomes active or inactive; held back while suspended.
        internal static void Refresh(Object o)
        {
            if (Suspended > 0)
            {
                PendingRefresh.Add(o);
                return;
            }
            if (o is GameObject go)
            {
                if (go.Destroyed) return;
                foreach (Component c in go.Components.ToArray()) RefreshComponent(c);
                foreach (Transform child in go.transform.Children.ToArray()) Refresh(child.gameObject);
            }
            else RefreshComponent((Component)o);
        }

        static void RefreshComponent(Component c)
        {
            if (c.Destroyed || c.gameObject.IsAsset || !(c is Behaviour b)) return;
            bool active = c.gameObject.activeInHierarchy;
            if (c is MonoBehaviour m && active && !m.Awoken)
            {
                m.Awoken = true;
                Send(m, "Awake");
                active = c.gameObject.activeInHierarchy;
            }
            bool on = active && b.enabled && !b.Destroyed;
            if (on == b.EnabledSent) return;
            b.EnabledSent = on;
            if (on) b.EngineEnable();
            else b.EngineDisable();
            if (b is MonoBehaviour mb) Send(mb, on ? "OnEnable" : "OnDisable");
        }

        internal static void Suspend() => Suspended++;

        internal static void Resume()
        {
            if (--Suspended > 0) return;
            Object[] pending = PendingRefresh.ToArray();
            PendingRefresh.Clear();
            foreach (Object o in pending) Refresh(o);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { Routine = routine, Owner = owner };
            Routines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            c.WaitFor = null;
            c.WakeTime = 0f;
            c.NextFrame = FrameCount + 1;
            if (!more)
            {
                c.Done = true;
                foreach (Coroutine waiting in Routines.ToArray())
                    if (waiting.WaitFor == c && !waiting.Done) Step(waiting);
                return;
            }
            // Any other yielded value, null included, only waits for the next frame. Unity times
            // some of its own yield instructions differently, such as WaitForEndOfFrame and
            // WaitForFixedUpdate.
            switch (c.Routine.Current)
            {
                case WaitForSeconds w: c.WakeTime = Time.Now + w.Seconds; break;
                case Coroutine other: c.WaitFor = other; break;
                case IEnumerator nested: c.WaitFor = StartCoroutine(c.Owner, nested); break;
            }
        }

        static void StepCoroutines()
        {
            foreach (Coroutine c in Routines.ToArray())
            {
                if (c.Done) continue;
                if (c.Owner.Destroyed || c.Owner.gameObject.IsAsset || !c.Owner.gameObject.activeInHierarchy) c.Done = true;
                else if (FrameCount >= c.NextFrame && Time.Now >= c.WakeTime && (c.WaitFor == null || c.WaitFor.Done)) Step(c);
            }
            Routines.RemoveAll(c => c.Done);
        }

        internal static void Destroy(Object o)
        {
            if (!Object.IsNull(o) && !PendingDestroy.Contains(o)) PendingDestroy.Add(o);
        }

        static void ProcessDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                Object[] list = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            Objects.RemoveAll(go => go.Destroyed);
        }

        static void DestroyNow(Object o)
        {
            if (o.Destroyed) return;
            if (o is GameObject go)
            {
                go.transform.parent?.Children.Remove(go.transform);
                DestroyTree(go);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                DestroyComponent(c);
                c.gameObject.Components.Remove(c);
            }
            else o.Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.Components.ToArray()) DestroyComponent(c);
            foreach (Transform child in go.transform.Children.ToArray()) DestroyTree(child.gameObject);
            go.Destroyed = true;
            if (ReferenceEquals(MouseDownTarget, go)) MouseDownTarget = null;
        }

        static void DestroyComponent(Component c)
        {
            if (c.Destroyed) return;
            if (c is Behaviour b && b.EnabledSent)
            {
                b.EnabledSent = false;
                b.EngineDisable();
                if (b is MonoBehaviour mb) Send(mb, "OnDisable");
            }
            if (c is MonoBehaviour m && m.Awoken) Send(m, "OnDestroy");
            c.Destroyed = true;
        }

        internal static void LoadScene(string name, LoadSceneMode mode)
        {
            PendingLoads.Add((name, mode));
            // Outside RunFrame the load runs at once, before LoadScene returns, and during a frame
            // it runs at the end of that same frame. Unity's SceneManager.LoadScene finishes only
            // on a later frame.
            if (!InFrame && !Loading) ProcessLoads();
        }

        static void ProcessLoads()
        {
            Loading = true;
            try
            {
                while (PendingLoads.Count > 0)
                {
                    (string name, LoadSceneMode mode) = PendingLoads[0];
                    PendingLoads.RemoveAt(0);
                    if (!Scenes.TryGetValue(name, out Action build))
                    {
                        Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                        continue;
                    }
                    if (mode == LoadSceneMode.Single)
                    {
                        foreach (GameObject go in Objects.ToArray())
                            if (!go.Destroyed && go.transform.parent is null && !go.KeepOnLoad) DestroyNow(go);
                        Objects.RemoveAll(go => go.Destroyed);
                        Time.LevelLoaded();
                    }
                    Suspend();
                    try
                    {
                        build();
                    }
                    finally
                    {
                        Resume();
                    }
                }
            }
            finally
            {
                Loading = false;
            }
        }

        // OnMouseOver / OnMouseDown / OnMouseUp for the collider under the mouse (ray from Camera.main).
        static void MouseMessages()
        {
            Camera camera = Camera.main;
            GameObject over = null;
            if (camera != null && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, float.PositiveInfinity, ~(1 << 2)))
                over = hit.collider.gameObject;
            if (over != null)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    MouseDownTarget = over;
                    SendToObject(over, "OnMouseDown");
                }
                SendToObject(over, "OnMouseOver");
            }
            if (Input.GetMouseButtonUp(0) && !(MouseDownTarget is null))
            {
                GameObject target = MouseDownTarget;
                MouseDownTarget = null;
                if (target) SendToObject(target, "OnMouseUp");
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.LoadScene(sceneName, mode);
    }
}
