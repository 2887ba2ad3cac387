// Stand-in for Unity's UnityEngine: the host side of the engine core (frame loop, levels, assets, messages, destroy, clone).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static int FrameCount;
        public static bool QuitRequested;
        public static string DataPath = Path.Combine(Path.GetTempPath(), "unity-data");
        public static List<string> OpenedUrls = new List<string>();

        class PendingInvoke
        {
            public MonoBehaviour Owner;
            public string Name;
            public float At;
        }

        internal static int s_assetDepth;
        static bool s_loading;
        static List<GameObject> s_objects = new List<GameObject>();
        static List<MonoBehaviour> s_deferred = new List<MonoBehaviour>();
        static List<Object> s_destroys = new List<Object>();
        static List<string> s_levelNames = new List<string>();
        static List<Action> s_levelBuilders = new List<Action>();
        static int s_pendingLevel = -1;
        static List<Coroutine> s_coroutines = new List<Coroutine>();
        static List<PendingInvoke> s_invokes = new List<PendingInvoke>();
        static Dictionary<Type, Dictionary<string, List<MethodInfo>>> s_methods = new Dictionary<Type, Dictionary<string, List<MethodInfo>>>();

        public static void Reset()
        {
            // As when Unity quits: the scene's objects get OnDisable and OnDestroy, the level's own before the kept ones.
            foreach (bool kept in new[] { false, true })
                foreach (GameObject go in s_objects.ToArray())
                    if (!go.m_asset && go.m_keep == kept && go.transform.parent == null) DestroyNow(go);
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components) c.m_destroyed = true;
            }
            s_objects.Clear();
            s_deferred.Clear();
            s_destroys.Clear();
            s_levelNames.Clear();
            s_levelBuilders.Clear();
            s_pendingLevel = -1;
            s_coroutines.Clear();
            s_invokes.Clear();
            s_assetDepth = 0;
            s_loading = false;
            FrameCount = 0;
            QuitRequested = false;
            OpenedUrls.Clear();
            Time.s_time = 0f;
            Time.s_timeScale = 1f;
            Time.s_deltaTime = 1f / 60f;
            Random.seed = 0;
            Application.s_levelName = "";
            Application.s_level = -1;
            Application.targetFrameRate = -1;
            Camera.s_main = null;
            ResetInput();
            ResetServices();
        }

        public static void RegisterLevel(string name, Action build)
        {
            s_levelNames.Add(name);
            s_levelBuilders.Add(build);
        }

        public static GameObject BuildAsset(Func<GameObject> build)
        {
            s_assetDepth++;
            try { return build(); }
            finally { s_assetDepth--; }
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in s_objects)
                if (!go.m_asset && !go.m_destroyed) list.Add(go);
            return list;
        }

        /// <summary>
        /// Each step stands for a fixed 1/60 s scaled by timeScale, where Unity measures real frame
        /// time; no FixedUpdate is sent, and OnGUI runs once per step rather than once per GUI
        /// event as in Unity.
        /// </summary>
        public static void Step()
        {
            WWW.WaitForRequests();
            FrameCount++;
            Time.s_deltaTime = Time.s_timeScale / 60f;
            Time.s_time += Time.s_deltaTime;
            Input.NewFrame();
            GUI.NewFrame();
            foreach (MonoBehaviour b in Behaviours())
            {
                if (Runnable(b) && !b.m_started)
                {
                    b.m_started = true;
                    Message(b, "Start");
                }
            }
            Broadcast("Update", true);
            RunCoroutines();
            RunInvokes();
            Broadcast("LateUpdate", true);
            Broadcast("OnGUI", true);
            ProcessDestroys();
            if (s_pendingLevel >= 0) LoadLevelNow();
        }

        internal static void Register(GameObject go) { s_objects.Add(go); }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in s_objects)
            {
                if (go.m_asset) continue;
                foreach (Component c in go.m_components)
                    if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            }
            return list;
        }

        static bool Runnable(MonoBehaviour b)
        {
            return b.m_live && !b.m_destroyed && !b.m_doomed && !b.m_gameObject.m_doomed && b.m_gameObject.activeInHierarchy;
        }

        internal static void Broadcast(string message, bool startedOnly)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (Runnable(b) && (b.m_started || !startedOnly))
                {
                    if (message == "OnGUI") GUI.BeginOnGUI();
                    Message(b, message);
                }
        }

        // Levels

        internal static void RequestLevel(string name)
        {
            if (!s_levelNames.Contains(name))
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
            else
                s_pendingLevel = s_levelNames.IndexOf(name);
        }

        static void LoadLevelNow()
        {
            int index = s_pendingLevel;
            s_pendingLevel = -1;
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_asset && !go.m_keep && go.transform.parent == null) DestroyNow(go);
            bool first = Application.s_level < 0;
            Application.s_level = index;
            Application.s_levelName = s_levelNames[index];
            s_loading = true;
            try { s_levelBuilders[index](); }
            finally { s_loading = false; }
            MonoBehaviour[] deferred = s_deferred.ToArray();
            s_deferred.Clear();
            foreach (MonoBehaviour b in deferred) Wake(b);
            // As in Unity, the first level of the run gets no OnLevelWasLoaded.
            foreach (MonoBehaviour b in first ? new List<MonoBehaviour>() : Behaviours())
                if (!b.m_destroyed && b.m_gameObject.activeInHierarchy) Message(b, "OnLevelWasLoaded", index);
            ProcessDestroys();
        }

        // Activation and messages

        internal static void Wake(MonoBehaviour b)
        {
            if (b.m_destroyed || b.m_gameObject.m_asset) return;
            if (!b.m_awoken && b.m_gameObject.activeInHierarchy)
            {
                if (s_loading)
                {
                    s_deferred.Add(b);
                    return;
                }
                b.m_awoken = true;
                Message(b, "Awake");
            }
            Refresh(b);
        }

        internal static void Refresh(MonoBehaviour b)
        {
            bool live = b.m_awoken && !b.m_destroyed && b.m_enabled && b.m_gameObject.activeInHierarchy;
            if (live == b.m_live) return;
            b.m_live = live;
            Message(b, live ? "OnEnable" : "OnDisable");
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour) Wake((MonoBehaviour)c);
            foreach (Transform child in go.transform.m_children.ToArray())
                RefreshTree(child.gameObject);
        }

        static List<MethodInfo> Methods(Type type, string name)
        {
            Dictionary<string, List<MethodInfo>> byName;
            if (!s_methods.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, List<MethodInfo>>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (m.IsGenericMethodDefinition) continue;
                        List<MethodInfo> list;
                        if (!byName.TryGetValue(m.Name, out list)) byName[m.Name] = list = new List<MethodInfo>();
                        list.Add(m);
                    }
                }
                s_methods[type] = byName;
            }
            List<MethodInfo> found;
            return byName.TryGetValue(name, out found) ? found : null;
        }

        static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            List<MethodInfo> list = Methods(type, name);
            if (list == null) return null;
            foreach (MethodInfo m in list)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != args.Length) continue;
                bool fits = true;
                for (int i = 0; i < ps.Length; i++)
                {
                    Type pt = ps[i].ParameterType;
                    if (args[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(args[i])) fits = false;
                }
                if (fits) return m;
            }
            return null;
        }

        static void Call(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(b, args);
                // Any message whose method returns an IEnumerator is started as a coroutine,
                // Update and Awake included, where Unity does this only for Start and a few other
                // messages.
                if (result is IEnumerator) StartCoroutine(b, (IEnumerator)result);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
        }

        internal static void Message(MonoBehaviour b, string name, params object[] args)
        {
            MethodInfo m = FindMethod(b.GetType(), name, args);
            if (m != null) Call(b, m, args);
        }

        internal static void SendMessage(GameObject go, string name, object value, bool hasValue)
        {
            if (!go.m_asset && !go.activeInHierarchy) return;
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.m_destroyed) continue;
                object[] args = hasValue ? new object[] { value } : new object[0];
                MethodInfo m = FindMethod(b.GetType(), name, args);
                if (m == null && hasValue)
                {
                    args = new object[0];
                    m = FindMethod(b.GetType(), name, args);
                }
                if (m == null) continue;
                received = true;
                Call(b, m, args);
            }
            if (!received) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // Invoke and coroutines

        internal static void AddInvoke(MonoBehaviour b, string name, float time)
        {
            s_invokes.Add(new PendingInvoke { Owner = b, Name = name, At = Time.s_time + time });
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke p in s_invokes.ToArray())
            {
                if (p.At > Time.s_time) continue;
                s_invokes.Remove(p);
                if (p.Owner == null) continue;
                MethodInfo m = FindMethod(p.Owner.GetType(), p.Name, new object[0]);
                if (m == null) Debug.LogError("Trying to Invoke method: " + p.Owner.GetType().Name + "." + p.Name + " couldn't be called.");
                else Call(p.Owner, m, new object[0]);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            s_coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines)
                if (co.m_owner == owner) co.m_done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner == null || !co.m_owner.m_gameObject.activeInHierarchy) co.m_done = true;
                else if (co.Ready()) co.Advance();
            }
            s_coroutines.RemoveAll(co => co.m_done);
        }

        // Destroy

        internal static void DestroyLater(Object obj)
        {
            if (obj == null) return;
            obj.m_doomed = true;
            s_destroys.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (s_destroys.Count > 0)
            {
                Object obj = s_destroys[0];
                s_destroys.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_destroyed) return;
            if (obj is GameObject) DestroyGameObject((GameObject)obj);
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component) DestroyComponent((Component)obj);
            else obj.m_destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_dying) return;
            go.m_dying = true;
            foreach (Transform child in go.transform.m_children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (Component c in go.m_components.ToArray())
                if (!(c is Transform)) DestroyComponent(c);
            go.transform.SetParentKeepLocal(null);
            s_objects.Remove(go);
            go.transform.m_destroyed = true;
            go.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                if (b.m_live)
                {
                    b.m_live = false;
                    Message(b, "OnDisable");
                }
                if (b.m_awoken)
                {
                    b.m_awoken = false;
                    Message(b, "OnDestroy");
                }
            }
            c.m_destroyed = true;
            c.m_gameObject.m_components.Remove(c);
        }

        // Instantiate

        internal static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (source == null) throw new NotSupportedException("Instantiate of " + original.GetType().Name);
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, null, map);
            root.name = source.name + "(Clone)";
            root.transform.localPosition = placed ? position : source.transform.position;
            root.transform.localRotation = placed ? rotation : source.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
            RefreshTree(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.m_active = source.m_active;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.SetParentKeepLocal(parent);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.m_components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_children)
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Fields of game types are copied only when public, not readonly, not
                    // NonSerialized and of a serializable type, so private fields Unity would copy
                    // through SerializeField are skipped here; engine types get every field
                    // copied.
                    if (!engine && (!f.IsPublic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !Serialized(f.FieldType))) continue;
                    f.SetValue(copy, CopyValue(f.GetValue(source), map));
                }
            }
            if (source is Behaviour) ((Behaviour)copy).m_enabled = ((Behaviour)source).m_enabled;
        }

        static bool Serialized(Type t)
        {
            if (t.IsValueType || t == typeof(string) || t.IsArray || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            Object obj = value as Object;
            if ((object)obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Array array = value as Array;
            if (array != null && array.Rank == 1)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            // Instances of serializable classes come back as the same reference, so original and
            // clone share them, whereas Unity's Instantiate gives the clone its own deep copy;
            // lists and one-dimensional arrays are copied one level, each element passed back
            // through here.
            return value;
        }
    }
}
