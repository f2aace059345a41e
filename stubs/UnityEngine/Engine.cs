// Host API, not a Unity type: the player loop that stands in for the Unity engine (scenes, frames, messages, coroutines, cloning, placeholders).
// Prefabs: GameObjects created inside Engine.Prefab(build) are prefab storage: they get no messages, belong to no scene,
// are not found by FindObjectOfType and are inactive in hierarchy; Instantiate of them makes live scene objects.
// Scenes: objects created inside a RegisterScene build belong to that scene; they are filled (placeholders) and woken
// (Awake/OnEnable) after the build returns, so the build can set their fields first. Other new objects go to the active scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Nothing runs on its own. Each Frame call advances a fixed clock, then sends Start to enabled
    /// behaviours not yet started, then Update, plain coroutine steps, LateUpdate and end-of-frame
    /// coroutine steps, then runs queued scene loads and unloads, and last the queued destroys. So
    /// LoadScene finishes within the same Frame, not in the next frame as in Unity. Messages are
    /// parameterless methods found by reflection and cached per type, and any exception they throw
    /// is logged and swallowed. FixedUpdate and other physics or rendering messages are never sent.
    /// </summary>
    public static class Engine
    {
        public static float FrameTime = 1f / 60f;

        // The game's data (src/Data), copied beside the program.
        public static string DataPath => System.IO.Path.Combine(AppContext.BaseDirectory, "Data");

        public static event Action BeforeUpdate;

        // The data assets by name: JsonUtility reads a reference to a UnityEngine.Object written as a name string through it.
        public static Func<Type, string, Object> FindAsset;

        private enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy }

        private static readonly string[] msgNames = Enum.GetNames(typeof(Msg));

        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Component> placed = new List<Component>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<(string name, LoadSceneMode mode, bool unload, AsyncOperation op)> sceneQueue = new List<(string, LoadSceneMode, bool, AsyncOperation)>();
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
        internal static SceneData activeScene;
        private static SceneData buildingScene;
        private static int prefabDepth;
        private static int suspendWake;

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        public static void Reset()
        {
            // Everything is destroyed as Unity destroys it (OnDisable, OnDestroy), so statics the game keeps are let go.
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null) Guard(() => DestroyNow(go));
            }
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            placed.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            sceneQueue.Clear();
            loadedScenes.Clear();
            activeScene = null;
            buildingScene = null;
            prefabDepth = 0;
            suspendWake = 0;
            SceneManager.ClearEvents();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0;
            Input.Reset();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        public static void Frame()
        {
            Time.frameCount++;
            // Unlike Unity, deltaTime is always the fixed FrameTime, and realtimeSinceStartup also
            // advances by that step rather than with the wall clock.
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            Time.realtimeSinceStartup += FrameTime;
            Input.BeginFrame();
            Guard(() => BeforeUpdate?.Invoke());
            int count = behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (!b.started && b.enabledCalled && !b.destroyed)
                {
                    b.started = true;
                    Send(b, Msg.Start);
                }
            }
            Each(Msg.Update);
            RunCoroutines(false);
            Each(Msg.LateUpdate);
            RunCoroutines(true);
            RunSceneQueue();
            while (destroyQueue.Count > 0)
            {
                Object[] queued = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queued) DestroyNow(o);
            }
            objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            placed.RemoveAll(c => c.destroyed);
            Input.EndFrame();
        }

        // As in Unity, a behaviour enabled during this pass gets the message from the next one.
        private static void Each(Msg msg)
        {
            MonoBehaviour[] due = behaviours.FindAll(b => b.started && b.enabledCalled && !b.destroyed).ToArray();
            foreach (MonoBehaviour b in due)
            {
                if (b.started && b.enabledCalled && !b.destroyed) Send(b, msg);
            }
        }

        public static GameObject Prefab(Func<GameObject> build)
        {
            prefabDepth++;
            try
            {
                GameObject root = build();
                MarkPrefab(root.transform);
                return root;
            }
            finally
            {
                prefabDepth--;
            }
        }

        private static void MarkPrefab(Transform t)
        {
            t.gameObject.isPrefab = true;
            t.gameObject.sceneRef = null;
            foreach (Transform child in t.children) MarkPrefab(child);
        }

        // ---- registry, activation and messages ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            go.isPrefab = prefabDepth > 0;
            go.placed = buildingScene != null && !go.isPrefab;
            go.sceneRef = go.isPrefab ? null : buildingScene ?? activeScene;
        }

        private static bool Wakes(GameObject go) => !go.isPrefab && suspendWake == 0 && buildingScene == null;

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform)) ReplaceTransform(go);
                return go.transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && go.GetComponent(req.m_Type0) == null) AddComponent(go, req.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c, go);
            if (buildingScene != null || prefabDepth > 0) c.fillable = true;
            else Fill(c, false);
            if (Wakes(go) && go.activeInHierarchy) WakeComponent(c);
            return c;
        }

        private static void Attach(Component c, GameObject go)
        {
            c.gameObject = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (go.placed) placed.Add(c);
        }

        private static void ReplaceTransform(GameObject go)
        {
            Transform old = go.transform;
            RectTransform rt = new RectTransform { gameObject = go };
            rt.localPosition = old.localPosition;
            rt.localScale = old.localScale;
            rt.localEulerAngles = old.localEulerAngles;
            rt.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
            foreach (Transform child in old.children)
            {
                child.parentTransform = rt;
                rt.children.Add(child);
            }
            go.components[go.components.IndexOf(old)] = rt;
            go.transformComponent = rt;
        }

        private static void WakeComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (!b.awakened)
                {
                    b.awakened = true;
                    if (c.fillable && !c.filled) FillNew(c);
                    if (b is MonoBehaviour mb0) Send(mb0, Msg.Awake);
                }
                if (b.enabledFlag && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.enabledCalled = true;
                    if (b is MonoBehaviour mb) Send(mb, Msg.OnEnable);
                }
            }
            else if (c.fillable && !c.filled) FillNew(c);
        }

        private static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!c.destroyed && go.activeInHierarchy) WakeComponent(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.active) Activate(child.gameObject);
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && b.enabledCalled)
                {
                    b.enabledCalled = false;
                    if (b is MonoBehaviour mb) Send(mb, Msg.OnDisable);
                }
                if (c is MonoBehaviour owner) StopAllCoroutines(owner);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.active) Deactivate(child.gameObject);
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.active == value) return;
            bool was = go.activeInHierarchy;
            go.active = value;
            if (!Wakes(go)) return;
            if (was && !go.activeInHierarchy) Deactivate(go);
            else if (!was && go.activeInHierarchy) Activate(go);
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledFlag == value) return;
            b.enabledFlag = value;
            if (b.destroyed || !Wakes(b.gameObject) || !b.gameObject.activeInHierarchy) return;
            if (value) WakeComponent(b);
            else if (b.enabledCalled)
            {
                b.enabledCalled = false;
                if (b is MonoBehaviour mb) Send(mb, Msg.OnDisable);
            }
        }

        internal static void Reparent(Transform t, Transform parent)
        {
            GameObject go = t.gameObject;
            bool was = go.activeInHierarchy;
            t.parentTransform?.children.Remove(t);
            t.parentTransform = parent;
            parent?.children.Add(t);
            if (parent != null && !go.isPrefab && !parent.gameObject.isPrefab) SetScene(t, parent.gameObject.sceneRef);
            if (!Wakes(go)) return;
            if (was && !go.activeInHierarchy) Deactivate(go);
            else if (!was && go.activeInHierarchy) Activate(go);
        }

        private static void SetScene(Transform t, SceneData scene)
        {
            t.gameObject.sceneRef = scene;
            foreach (Transform child in t.children) SetScene(child, scene);
        }

        private static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        private static void Send(Object target, Msg msg)
        {
            MethodInfo m = Method(target.GetType(), msgNames[(int)msg]);
            if (m == null) return;
            object result = Guard(() => m.Invoke(target, null));
            // In Unity, of these messages only Start may be a coroutine. Here any message on a
            // MonoBehaviour that returns an IEnumerator, Update included, is started as a
            // coroutine.
            if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
        }

        private static object Guard(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        private static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Debug.LogException(e);
        }

        private static void Guard(Action call) => Guard(() => { call(); return null; });

        /// <summary>
        /// Unlike Unity's default, a name that no component answers logs no error, and only
        /// parameterless methods on MonoBehaviours are found.
        /// </summary>
        internal static void SendMessage(GameObject go, string name)
        {
            foreach (Component c in go.components.ToArray())
            {
                MethodInfo m = c is MonoBehaviour ? Method(c.GetType(), name) : null;
                if (m != null) Guard(() => m.Invoke(c, null));
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj)
        {
            if (Object.IsAlive(obj) && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && Wakes(go)) Deactivate(go);
                SendDestroy(go);
                MarkDestroyed(go);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            else if (obj is Component c && !(obj is Transform))
            {
                if (c is Behaviour b && b.enabledCalled)
                {
                    b.enabledCalled = false;
                    if (b is MonoBehaviour mb) Send(mb, Msg.OnDisable);
                }
                if (c is MonoBehaviour owner) StopAllCoroutines(owner);
                if (c is Behaviour aw && aw.awakened && c is MonoBehaviour mbd) Send(mbd, Msg.OnDestroy);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Send(obj, Msg.OnDisable);
                    Send(obj, Msg.OnDestroy);
                }
                obj.destroyed = true;
            }
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour owner) StopAllCoroutines(owner);
                if (c is Behaviour b && b.awakened && !c.destroyed && c is MonoBehaviour mb) Send(mb, Msg.OnDestroy);
            }
            foreach (Transform child in go.transform.children.ToArray()) SendDestroy(child.gameObject);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        // ---- find ----

        internal static List<Object> FindObjects(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in objects)
            {
                if (go.destroyed || go.isPrefab || (go.sceneRef != null && !go.sceneRef.loaded)) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
                }
            }
            return found;
        }

        // ---- scenes ----

        internal static AsyncOperation QueueLoad(string name, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            sceneQueue.Add((name, mode, false, op));
            return op;
        }

        internal static AsyncOperation QueueUnload(string name)
        {
            AsyncOperation op = new AsyncOperation();
            sceneQueue.Add((name, LoadSceneMode.Additive, true, op));
            return op;
        }

        private static void RunSceneQueue()
        {
            var queued = sceneQueue.ToArray();
            sceneQueue.Clear();
            foreach (var (name, mode, unload, op) in queued)
            {
                if (unload) Unload(loadedScenes.Find(s => s.name == name));
                else Load(name, mode);
                op.done = true;
            }
        }

        private static void Unload(SceneData scene)
        {
            if (scene == null) return;
            foreach (GameObject go in objects.ToArray())
            {
                if (go.sceneRef == scene && go.transform.parent == null) DestroyNow(go);
            }
            scene.loaded = false;
            loadedScenes.Remove(scene);
            if (activeScene == scene) activeScene = loadedScenes.Count > 0 ? loadedScenes[0] : null;
            Guard(() => SceneManager.RaiseUnloaded(new Scene(scene)));
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (!sceneBuilders.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in loadedScenes.ToArray()) Unload(s);
            }
            SceneData scene = new SceneData { name = name, loaded = true };
            loadedScenes.Add(scene);
            if (mode == LoadSceneMode.Single || activeScene == null) activeScene = scene;
            int first = objects.Count;
            buildingScene = scene;
            try
            {
                Guard(build);
            }
            finally
            {
                buildingScene = null;
            }
            List<GameObject> built = objects.GetRange(first, objects.Count - first).FindAll(go => !go.destroyed);
            FillAll(built);
            HashSet<GameObject> set = new HashSet<GameObject>(built);
            foreach (GameObject go in built)
            {
                if (go.transform.parent == null || !set.Contains(go.transform.parent.gameObject)) Activate(go);
            }
            Guard(() => SceneManager.RaiseLoaded(new Scene(scene), mode));
        }

        // ---- ScriptableObjects ----

        internal static ScriptableObject CreateScriptableObject(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Fill(so, false);
            Send(so, Msg.Awake);
            Send(so, Msg.OnEnable);
            return so;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) => Start(owner, routine, null);

        private static Coroutine Start(MonoBehaviour owner, IEnumerator routine, Coroutine parent)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine, parent = parent };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == owner && c == routine) Stop(c);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == owner) Stop(c);
            }
        }

        private static void Stop(Coroutine c)
        {
            c.finished = true;
            coroutines.Remove(c);
            if (c.child != null && !c.child.finished) Stop(c.child);
        }

        private static void Step(Coroutine c)
        {
            if (c.stepping) return;
            c.stepping = true;
            try
            {
                while (!c.finished)
                {
                    bool more;
                    try
                    {
                        more = c.routine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        LogException(e);
                        more = false;
                    }
                    if (!more)
                    {
                        Finish(c);
                        return;
                    }
                    object y = c.routine.Current;
                    c.child = null;
                    c.waitingOn = null;
                    c.endOfFrame = false;
                    c.resumeFrame = Time.frameCount + 1;
                    c.resumeTime = 0f;
                    if (y is IEnumerator nested)
                    {
                        c.child = Start(c.owner, nested, c);
                        if (c.child == null || c.child.finished) continue;
                    }
                    else if (y is Coroutine other)
                    {
                        if (other.finished) continue;
                        c.waitingOn = other;
                    }
                    else if (y is WaitForSeconds wait) c.resumeTime = Time.time + wait.seconds;
                    else if (y is WaitForEndOfFrame) c.endOfFrame = true;
                    else if (y is AsyncOperation op) c.waitingOn = op;
                    return;
                }
            }
            finally
            {
                c.stepping = false;
            }
        }

        private static void Finish(Coroutine c)
        {
            c.finished = true;
            coroutines.Remove(c);
            if (c.parent != null && c.parent.child == c && !c.parent.finished && !c.parent.stepping) Step(c.parent);
            foreach (Coroutine waiting in coroutines.ToArray())
            {
                if (waiting.waitingOn == c && !waiting.finished && !waiting.stepping && !waiting.owner.destroyed && waiting.owner.gameObject.activeInHierarchy) Step(waiting);
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.finished || c.child != null || c.endOfFrame != endOfFrame) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) continue;
                if (!endOfFrame && (Time.frameCount < c.resumeFrame || Time.time < c.resumeTime)) continue;
                if (c.waitingOn is Coroutine w && !w.finished) continue;
                if (c.waitingOn is AsyncOperation op && !op.isDone) continue;
                Step(c);
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldSpace)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                Send(copy, Msg.Awake);
                Send(copy, Msg.OnEnable);
                return copy;
            }
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            if (source == null) throw new ArgumentException("Can't instantiate " + original.GetType().Name);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone;
            suspendWake++;
            try
            {
                clone = CloneTree(source.transform, map).gameObject;
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
                }
                clone.name = source.name + "(Clone)";
                Transform t = clone.transform;
                if (parent == null || worldSpace)
                {
                    t.localPosition = source.transform.position;
                    t.localScale = source.transform.lossyScale;
                    t.localEulerAngles = source.transform.eulerAngles;
                }
                if (parent != null) t.SetParent(parent, worldSpace);
                List<GameObject> made = new List<GameObject>();
                foreach (Object o in map.Values)
                {
                    if (o is GameObject g) made.Add(g);
                }
                FillAll(made);
            }
            finally
            {
                suspendWake--;
            }
            if (Wakes(clone)) Activate(clone);
            return map[original];
        }

        private static Transform CloneTree(Transform source, Dictionary<Object, Object> map)
        {
            GameObject from = source.gameObject;
            GameObject go = source is RectTransform ? new GameObject(from.name, typeof(RectTransform)) : new GameObject(from.name);
            go.active = from.active;
            map[from] = go;
            map[source] = go.transform;
            CopyTransform(source, go.transform);
            foreach (Component c in from.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.fillable = c.fillable;
                Attach(copy, go);
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                map[c] = copy;
            }
            foreach (Transform child in source.children)
            {
                Transform t = CloneTree(child, map);
                t.parentTransform = go.transform;
                go.transform.children.Add(t);
                t.gameObject.sceneRef = go.sceneRef;
            }
            return go.transform;
        }

        private static void CopyTransform(Transform from, Transform to)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.FieldType.IsValueType) f.SetValue(to, f.GetValue(from));
                }
            }
        }

        private static bool IsStub(Type t) => t.Assembly == typeof(Engine).Assembly;

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    bool stub = IsStub(t);
                    if (f.IsNotSerialized || (!stub && !IsSerialized(f))) continue;
                    object value = f.GetValue(from);
                    if (value != null && !IsCopied(value, stub)) continue;
                    f.SetValue(to, CopyValue(value, map, 0));
                }
            }
        }

        private static bool IsCopied(object value, bool stub) => value is Object || value is string || value is Array || (stub && value is Delegate) || value.GetType().IsValueType || IsList(value.GetType()) || IsSerializableClass(value.GetType());

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static bool IsSerializableClass(Type t) => t.IsClass && t.IsSerializable && !t.IsArray && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case Delegate d:
                    return RemapDelegate(d, map);
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                    return arr;
            }
            Type type = value.GetType();
            if (type.IsValueType || depth > 10) return value;
            if (IsList(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (IsSerializableClass(type))
            {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Declared))
                    {
                        if (!f.IsNotSerialized) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                    }
                }
                return copy;
            }
            return value;
        }

        private static Delegate RemapDelegate(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate result = null;
            foreach (Delegate single in d.GetInvocationList())
            {
                Delegate part = single.Target is Object target && map.TryGetValue(target, out Object mapped) ? Delegate.CreateDelegate(single.GetType(), mapped, single.Method) : single;
                result = Delegate.Combine(result, part);
            }
            return result;
        }

        // ---- serialized-field placeholders ----

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        public static void Fill(Component component)
        {
            FillNew(component);
            GameObject go = component.gameObject;
            if (Wakes(go) && go.activeInHierarchy && component is Behaviour b && b.awakened) Activate(go);
        }

        private static void FillNew(Component c) => Fill(c, new List<Object>(), 0);

        private static void FillAll(IEnumerable<GameObject> built)
        {
            foreach (GameObject go in built)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c.fillable && !c.filled) FillNew(c);
                }
            }
        }

        private static void Fill(Object target, List<Object> chain, int depth)
        {
            if (target is Component c) c.filled = true;
            chain.Add(target);
            try
            {
                FillFields(target, target.GetType(), target as Component, chain, depth, true);
            }
            finally
            {
                chain.RemoveAt(chain.Count - 1);
            }
        }

        internal static void Fill(Object target, bool references)
        {
            FillFields(target, target.GetType(), target as Component, null, 0, references);
        }

        private static void FillFields(object target, Type type, Component owner, List<Object> chain, int depth, bool references)
        {
            for (Type t = type; t != null && t != typeof(object) && !IsStub(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (!IsSerialized(f)) continue;
                    object current = f.GetValue(target);
                    if (current != null)
                    {
                        // A [Serializable] object made by an earlier, reference-less fill still gets its references.
                        if (references && depth < 8 && IsSerializableClass(current.GetType()) && !IsStub(current.GetType())) FillFields(current, current.GetType(), owner, chain, depth + 1, references);
                        continue;
                    }
                    object value = Placeholder(f.FieldType, f.Name, owner, chain, depth, references && chain != null);
                    if (value != null) f.SetValue(target, value);
                }
            }
        }

        private static object Placeholder(Type type, string fieldName, Component owner, List<Object> chain, int depth, bool references)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
            if (IsList(type)) return Activator.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type))
            {
                return references && depth < 8 ? ObjectPlaceholder(type, fieldName, owner, chain, depth) : null;
            }
            if (IsSerializableClass(type) && !type.IsAbstract && !type.ContainsGenericParameters && depth < 8)
            {
                bool constructible = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
                object value = constructible ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                if (!IsStub(type)) FillFields(value, type, owner, chain, depth + 1, references);
                return value;
            }
            return null;
        }

        /// <summary>
        /// Unity leaves an unassigned object reference null, but here a null serialized reference
        /// to a game component first takes a placed component from a loaded scene, preferring the
        /// owner's scene, or else an enclosing object of that type that is being filled. Failing
        /// that, a new child GameObject named after the field carries a fresh component, or a new
        /// ScriptableObject or bare asset is made. Abstract and interface types stay null.
        /// </summary>
        private static Object ObjectPlaceholder(Type type, string fieldName, Component owner, List<Object> chain, int depth)
        {
            bool engineType = IsStub(type);
            if (!engineType && !IsWidget(type))
            {
                Object placed = typeof(Component).IsAssignableFrom(type) ? FindPlaced(type, owner) : null;
                if (placed != null) return placed;
                foreach (Object o in chain)
                {
                    if (type.IsInstanceOfType(o)) return o;
                }
            }
            if (type.IsAbstract || type.IsInterface) return null;
            if (type == typeof(GameObject)) return NewChild(fieldName, owner).gameObject;
            if (typeof(Component).IsAssignableFrom(type))
            {
                Transform child = NewChild(fieldName, owner);
                Component made = type == typeof(Transform) ? child : type == typeof(RectTransform) ? child.gameObject.AddComponent<RectTransform>() : AddQuiet(child.gameObject, type);
                if (!engineType) Fill(made, chain, depth + 1);
                foreach (Component other in child.gameObject.components.ToArray())
                {
                    if (other != made && !(other is Transform) && !other.filled && !IsStub(other.GetType())) Fill(other, chain, depth + 1);
                }
                return made;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
                so.name = fieldName;
                if (!engineType) Fill(so, chain, depth + 1);
                else Fill(so, false);
                return so;
            }
            Object asset;
            try
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                asset = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            }
            asset.name = fieldName;
            return asset;
        }

        // A game type built on an engine component (ExtendedButton : Button) is a placeholder like the engine's: always new.
        private static bool IsWidget(Type type)
        {
            for (Type t = type.BaseType; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                if (IsStub(t)) return true;
            }
            return false;
        }

        private static Component AddQuiet(GameObject go, Type type)
        {
            suspendWake++;
            try
            {
                return go.AddComponent(type);
            }
            finally
            {
                suspendWake--;
            }
        }

        private static Object FindPlaced(Type type, Component owner)
        {
            Object best = null;
            foreach (Component c in placed)
            {
                if (c.destroyed || !type.IsInstanceOfType(c) || (c.gameObject.sceneRef != null && !c.gameObject.sceneRef.loaded)) continue;
                if (owner != null && c.gameObject.sceneRef == owner.gameObject.sceneRef) return c;
                best ??= c;
            }
            return best;
        }

        private static Transform NewChild(string fieldName, Component owner)
        {
            GameObject go;
            suspendWake++;
            try
            {
                bool rect = owner != null && owner.transform is RectTransform;
                go = rect ? new GameObject(fieldName, typeof(RectTransform)) : new GameObject(fieldName);
                go.placed = false;
                if (owner != null) go.transform.SetParent(owner.transform, false);
            }
            finally
            {
                suspendWake--;
            }
            return go.transform;
        }
    }
}
