// Stand-in for the Unity player loop: object registry, lifecycle calls by name, coroutines, destruction, scenes, prefabs and the frame order (UnityEngine.StandIn.Engine is what the start program drives).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Frames advance only when the host calls Step, and each one lasts exactly FrameTime seconds
    /// of game time however long it takes, unlike Unity, whose frames follow the real clock and
    /// vary in length.
    /// </summary>
    internal enum SceneKind
    {
        Loaded = 0,
        DontDestroyOnLoad = 1,
        Asset = 2
    }

    public static partial class Engine
    {
        public const float FrameTime = 0.05f;

        public static int FrameCount { get; private set; }

        // Receives every Debug message; null drops them.
        public static Action<string> Log;

        public static string DataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "Assets");

        internal static float s_Time;

        static bool s_InFrame;
        static bool s_Building;
        static bool s_LoadingScene;

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_LooseObjects = new List<Object>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
        static int s_ActiveScene = -1;
        static int s_PendingScene = -1;

        // ---------------------------------------------------------------- frame

        public static void Step()
        {
            if (s_InFrame) throw new InvalidOperationException("Engine.Step is already running.");
            s_InFrame = true;
            try
            {
                FrameCount++;
                // FixedUpdate then runs exactly once a frame, while Unity runs it zero or more
                // times a frame to keep its own fixed timestep.
                s_Time = (float)(FrameCount * (double)FrameTime);
                BeginInputFrame();

                RunPendingStarts();
                CallAll("FixedUpdate");
                StepPhysics();
                StepNavMeshAgents();
                CallAll("Update");
                ResumeCoroutines(false);
                CallAll("LateUpdate");
                s_GuiButtonsDrawing.Clear();
                s_InGui = true;
                // OnGUI is called once a frame here, while Unity can call it several times a
                // frame, once for each GUI event such as layout and repaint.
                CallAll("OnGUI");
                s_InGui = false;
                GuiButtonsDrawn = new List<string>(s_GuiButtonsDrawing);
                ResumeCoroutines(true);
                ProcessDestroys();
            }
            finally
            {
                s_InFrame = false;
                s_InGui = false;
            }
            LoadPendingScene();
            EndInputFrame();
        }

        static void RunPendingStarts()
        {
            MonoBehaviour[] pending = s_PendingStart.ToArray();
            s_PendingStart.Clear();
            foreach (MonoBehaviour b in pending)
            {
                b.m_PendingStart = false;
                if (b.m_Destroyed || b.m_Started || !b.m_OnEnableCalled || Blocked(b.m_GameObject)) continue;
                b.m_Started = true;
                Call(b, "Start");
            }
        }

        static void CallAll(string method)
        {
            MonoBehaviour[] all = s_Behaviours.ToArray();
            foreach (MonoBehaviour b in all)
            {
                if (b.m_Destroyed || !b.m_Started || !b.m_OnEnableCalled || Blocked(b.m_GameObject)) continue;
                if (!b.m_Enabled || !b.m_GameObject.activeInHierarchy) continue;
                Call(b, method);
            }
        }

        // ---------------------------------------------------------------- registry

        internal static void RegisterGameObject(GameObject go) { s_GameObjects.Add(go); }
        internal static void RegisterLooseObject(Object o) { s_LooseObjects.Add(o); }

        internal static void CheckAlive(Object o)
        {
            if (o.m_Destroyed)
                throw new MissingReferenceException("The object of type '" + o.GetType().Name + "' has been destroyed but you are still trying to access it.");
        }

        internal static bool Blocked(GameObject go)
        {
            return s_Building || go == null || go.m_Destroyed || go.m_Scene == SceneKind.Asset;
        }

        internal static void AttachComponent(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError("AddComponent: '" + type + "' is not a component type that can be added.");
                return null;
            }
            if (type == typeof(RectTransform))
                return go.transform as RectTransform ?? ReplaceWithRectTransform(go);

            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && go.GetComponent(t) == null && !t.IsAbstract)
                        AddComponent(go, t);
                }
            }

            Component c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(go, c);
            if (c is MonoBehaviour mb)
            {
                Serializer.FillDefaults(mb);
                SyncBehaviour(mb);
            }
            return c;
        }

        static RectTransform ReplaceWithRectTransform(GameObject go)
        {
            Transform old = go.transform;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children)
                child.m_Parent = rt;
            old.m_Children.Clear();
            old.m_Destroyed = true;
            go.m_Components[0] = rt;
            return rt;
        }

        internal static List<GameObject> PreOrder(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            AddPreOrder(root.transform, list);
            return list;
        }

        static void AddPreOrder(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform c in t.m_Children.ToArray())
                AddPreOrder(c, list);
        }

        internal static IEnumerable<Component> LiveComponents(Type type)
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
            {
                GameObject go = s_GameObjects[i];
                if (go.m_Destroyed || go.m_Scene == SceneKind.Asset || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                        yield return c;
            }
        }

        internal static IEnumerable<T> ComponentsInChildren<T>(GameObject root, bool includeInactive)
        {
            foreach (GameObject go in PreOrder(root))
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (c is T t) yield return t;
            }
        }

        // Every live object of the type, inactive ones and assets included.
        internal static Object[] AllObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in s_GameObjects)
            {
                if (go.m_Destroyed) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_Components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            foreach (Object o in s_LooseObjects)
                if (!o.m_Destroyed && type.IsInstanceOfType(o)) found.Add(o);
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        // ---------------------------------------------------------------- lifecycle

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // The most derived declaration of a message method, private and inherited ones included.
        internal static MethodInfo FindMessage(Type type, string name, Type argType)
        {
            if (!s_Methods.TryGetValue(type, out Dictionary<string, MethodInfo> byName))
                s_Methods[type] = byName = new Dictionary<string, MethodInfo>();
            if (byName.TryGetValue(name, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (argType == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType))
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            byName[name] = found;
            return found;
        }

        internal static void Call(MonoBehaviour b, string name) { Call(b, name, null); }

        internal static void Call(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = FindMessage(b.GetType(), name, arg?.GetType());
            if (m == null) return;
            object result;
            try
            {
                result = m.Invoke(b, arg == null ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            if (result is IEnumerator routine && b.m_GameObject.activeInHierarchy)
                StartCoroutine(b, routine);
        }

        // Brings one behaviour's Awake/OnEnable/OnDisable state in line with its object's state.
        internal static void SyncBehaviour(MonoBehaviour b)
        {
            GameObject go = b.m_GameObject;
            if (b.m_Destroyed || Blocked(go)) return;
            if (!b.m_Awoken)
            {
                if (!go.activeInHierarchy) return;
                b.m_Awoken = true;
                Call(b, "Awake");
            }
            bool want = b.m_Enabled && !b.m_Destroyed && go.activeInHierarchy;
            if (want && !b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = true;
                if (!b.m_Started && !b.m_PendingStart)
                {
                    b.m_PendingStart = true;
                    s_PendingStart.Add(b);
                }
                Call(b, "OnEnable");
            }
            else if (!want && b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                Call(b, "OnDisable");
            }
        }

        internal static void HierarchyActivationChanged(GameObject root)
        {
            if (Blocked(root)) return;
            foreach (GameObject go in PreOrder(root))
            {
                if (!go.activeInHierarchy) StopCoroutinesOf(go);
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb) SyncBehaviour(mb);
            }
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.m_GameObject.m_Name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) Finish(co);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other && other.m_Done) continue;
                co.m_Waiting = y;
                co.m_WaitFrame = FrameCount;
                if (y is WaitForSeconds w) co.m_WaitUntil = s_Time + w.m_Seconds;
                return;
            }
        }

        // A finished coroutine resumes the ones waiting on it at once.
        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            foreach (Coroutine waiter in s_Coroutines.ToArray())
                if (!waiter.m_Done && ReferenceEquals(waiter.m_Waiting, co)) Advance(waiter);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            Coroutine[] all = s_Coroutines.ToArray();
            foreach (Coroutine co in all)
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy)
                {
                    co.m_Done = true;
                    continue;
                }
                object w = co.m_Waiting;
                bool ready;
                // Any yielded value other than WaitForEndOfFrame, WaitForSeconds or a coroutine
                // waits one frame and resumes after the next Update, so nothing here resumes right
                // after the physics step as Unity does for WaitForFixedUpdate.
                if (endOfFrame)
                    ready = w is WaitForEndOfFrame;
                else if (w is WaitForEndOfFrame)
                    ready = false;
                else if (w is Coroutine other)
                    ready = other.m_Done;
                else if (w is WaitForSeconds)
                    ready = FrameCount > co.m_WaitFrame && s_Time + 1e-4f >= co.m_WaitUntil;
                else
                    ready = FrameCount > co.m_WaitFrame;
                if (ready) Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines)
                if (ReferenceEquals(c.m_Owner, owner)) c.m_Done = true;
        }

        static void StopCoroutinesOf(GameObject go)
        {
            foreach (Coroutine c in s_Coroutines)
                if (ReferenceEquals(c.m_Owner.m_GameObject, go)) c.m_Done = true;
        }

        // ---------------------------------------------------------------- destruction

        internal static void RequestDestroy(Object obj, float delay)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + ((Transform)obj).m_GameObject.m_Name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            GameObject go = obj as GameObject ?? (obj as Component)?.m_GameObject;
            if (go != null && go.m_Scene == SceneKind.Asset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, s_Time + delay));
        }

        static void ProcessDestroys()
        {
            List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
            List<KeyValuePair<Object, float>> later = new List<KeyValuePair<Object, float>>();
            foreach (KeyValuePair<Object, float> d in s_PendingDestroy)
                (s_Time + 1e-4f >= d.Value ? due : later).Add(d);
            s_PendingDestroy.Clear();
            s_PendingDestroy.AddRange(later);
            foreach (KeyValuePair<Object, float> d in due)
                DestroyNow(d.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go)
                DestroyGameObject(go);
            else if (obj is Transform t)
                Debug.LogError("Can't destroy Transform component of '" + t.m_GameObject.m_Name + "'.");
            else if (obj is Component c)
                DestroyComponent(c);
            else
            {
                obj.m_Destroyed = true;
                s_LooseObjects.RemoveAll(o => ReferenceEquals(o, obj));
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> all = PreOrder(root);
            foreach (GameObject go in all) go.m_BeingDestroyed = true;
            foreach (GameObject go in all)
            {
                StopCoroutinesOf(go);
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.m_OnEnableCalled)
                    {
                        mb.m_OnEnableCalled = false;
                        Call(mb, "OnDisable");
                    }
                }
            }
            foreach (GameObject go in all)
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && go.m_Scene != SceneKind.Asset)
                        Call(mb, "OnDestroy");

            Transform rt = root.transform;
            if (rt.m_Parent != null)
            {
                rt.m_Parent.m_Children.RemoveAll(c => ReferenceEquals(c, rt));
                rt.m_Parent = null;
            }
            foreach (GameObject go in all)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                    c.m_Destroyed = true;
            }
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                if (mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    Call(mb, "OnDisable");
                }
                if (mb.m_Awoken) Call(mb, "OnDestroy");
                s_Behaviours.RemoveAll(x => ReferenceEquals(x, mb));
            }
            c.m_GameObject.m_Components.RemoveAll(x => ReferenceEquals(x, c));
            c.m_Destroyed = true;
        }

        // ---------------------------------------------------------------- scenes and prefabs

        internal static void SetScene(GameObject root, SceneKind kind)
        {
            foreach (GameObject go in PreOrder(root)) go.m_Scene = kind;
        }

        internal static void MarkDontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (!Object.IsAlive(go) || go.m_Scene == SceneKind.Asset) return;
            // Unity applies DontDestroyOnLoad only to root objects and logs a warning for a child,
            // while here a child moves its whole root hierarchy with no warning.
            SetScene(go.transform.root.gameObject, SceneKind.DontDestroyOnLoad);
        }

        // Turns a hierarchy into an asset: out of the scene, never found, never updated, kept over scene loads.
        public static void MakePrefab(GameObject go)
        {
            CheckAlive(go);
            Transform t = go.transform;
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.RemoveAll(c => ReferenceEquals(c, t));
                t.m_Parent = null;
            }
            foreach (GameObject g in PreOrder(go))
            {
                StopCoroutinesOf(g);
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.m_OnEnableCalled)
                    {
                        mb.m_OnEnableCalled = false;
                        Call(mb, "OnDisable");
                    }
                }
            }
            SetScene(go, SceneKind.Asset);
        }

        public static void RegisterScene(string name, Action build)
        {
            s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static int SceneIndex(string name)
        {
            for (int i = 0; i < s_Scenes.Count; i++)
                if (s_Scenes[i].Key == name) return i;
            return -1;
        }

        internal static int ActiveSceneIndex { get { return s_ActiveScene; } }
        internal static string SceneName(int index) { return index >= 0 && index < s_Scenes.Count ? s_Scenes[index].Key : ""; }

        internal static void RequestLoadScene(int index)
        {
            if (index < 0 || index >= s_Scenes.Count)
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            s_PendingScene = index;
            // Outside a frame the new scene is built at once, so the load is finished when this
            // returns, whereas Unity's SceneManager.LoadScene always waits until the next frame.
            if (!s_InFrame && !s_LoadingScene) LoadPendingScene();
        }

        static void LoadPendingScene()
        {
            while (s_PendingScene >= 0)
            {
                int index = s_PendingScene;
                s_PendingScene = -1;
                LoadSceneNow(index);
            }
        }

        static void LoadSceneNow(int index)
        {
            s_LoadingScene = true;
            try
            {
                foreach (GameObject go in s_GameObjects.ToArray())
                    if (!go.m_Destroyed && go.m_Scene == SceneKind.Loaded && go.transform.m_Parent == null)
                        DestroyGameObject(go);
                s_PendingDestroy.RemoveAll(d => !Object.IsAlive(d.Key));
                s_ActiveScene = index;

                s_Building = true;
                try
                {
                    s_Scenes[index].Value();
                }
                finally
                {
                    s_Building = false;
                }

                foreach (GameObject go in s_GameObjects.ToArray())
                {
                    if (go.m_Destroyed || go.m_Scene == SceneKind.Asset) continue;
                    foreach (Component c in go.m_Components.ToArray())
                        if (c is MonoBehaviour mb) SyncBehaviour(mb);
                }
                SceneManager.RaiseSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
                // The load ends a frame: what its Awake calls destroyed goes before any Start runs.
                ProcessDestroys();
            }
            finally
            {
                s_LoadingScene = false;
            }
        }

        // Roots of the loaded scene and DontDestroyOnLoad roots, in creation order.
        public static IEnumerable<GameObject> RootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in s_GameObjects)
                if (!go.m_Destroyed && go.m_Scene != SceneKind.Asset && go.transform.m_Parent == null)
                    roots.Add(go);
            return roots;
        }

        // ---------------------------------------------------------------- layers

        static readonly List<string> s_UserLayers = new List<string>();

        // Project layers beyond the built-in ones get numbers from 8 up, in the order they are first named.
        internal static int UserLayer(string name)
        {
            // A name that nobody set up still gets a layer here, up to 24 of them, unlike Unity,
            // where a layer name must be defined in the project settings and an unknown one gives
            // -1.
            if (string.IsNullOrEmpty(name)) return -1;
            int i = s_UserLayers.IndexOf(name);
            if (i < 0)
            {
                if (s_UserLayers.Count >= 24) return -1;
                s_UserLayers.Add(name);
                i = s_UserLayers.Count - 1;
            }
            return 8 + i;
        }
    }
}
