// Part of the engine stand-in (UnityEngine): the engine loop. It keeps the objects of the scene, calls the scripts'
// messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause,
// OnApplicationQuit; private ones too, found by name) the way the engine does, runs coroutines, destroys objects at
// the end of the frame, clones hierarchies and loads scenes. An exception in a message is logged and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        // Objects of the scene (and those kept by DontDestroyOnLoad), in creation order.
        static readonly List<GameObject> objects = new List<GameObject>();

        // Scripts of the scene, in execution order, then creation order.
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        // Animators of the scene: their animation events are sent after Update.
        static readonly List<Animator> animators = new List<Animator>();
        static bool behavioursUnsorted;
        static int nextSequence;

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();

        static string pendingScene;
        static string pendingAsyncScene;
        static AsyncOperation pendingAsyncOperation;
        static bool inEndOfFrame;

        // While a view is being built, its objects get no messages yet.
        static int suspended;

        static Stopwatch clock = Stopwatch.StartNew();
        static double lastFrameSeconds = -1;

        internal static string sceneName;
        internal static bool quitRequested;

        internal static double ClockSeconds => clock.Elapsed.TotalSeconds;

        // ---- objects ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> live = new List<GameObject>(objects.Count);
            foreach (GameObject go in objects)
            {
                if (!go.destroyed && !go.dying)
                {
                    live.Add(go);
                }
            }
            return live;
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed && !c.dying)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (required.m_Type0 != null && go.GetComponent(required.m_Type0) == null)
                {
                    AddComponent(go, required.m_Type0);
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform))
                {
                    UseRectTransform(go);
                }
                return type.IsInstanceOfType(go.transform) ? go.transform : null;
            }
            Component c = Attach(go, type);
            if (c is MonoBehaviour mb && suspended == 0 && go.activeInHierarchy)
            {
                Activate(mb);
            }
            return c;
        }

        // Creates the component on the object; no messages.
        static Component Attach(GameObject go, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb && !go.isTemplate)
            {
                mb.sequence = ++nextSequence;
                behaviours.Add(mb);
                behavioursUnsorted = true;
            }
            if (c is Animator animator && !go.isTemplate)
            {
                animators.Add(animator);
            }
            return c;
        }

        static void UseRectTransform(GameObject go)
        {
            Transform old = go.transform;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if ((object)old.m_Parent != null)
            {
                List<Transform> siblings = old.m_Parent.children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            rt.children.AddRange(old.children);
            foreach (Transform child in rt.children)
            {
                child.m_Parent = rt;
            }
            go.components[0] = rt;
            old.destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
            {
                return;
            }
            if ((object)go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.dontDestroyOnLoad = true;
        }

        // ---- messages ----

        static int ExecutionOrder(Type type)
        {
            if (!executionOrders.TryGetValue(type, out int order))
            {
                DefaultExecutionOrder attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                order = attribute == null ? 0 : attribute.order;
                executionOrders[type] = order;
            }
            return order;
        }

        static void SortBehaviours()
        {
            behaviours.RemoveAll(b => b.destroyed);
            if (behavioursUnsorted)
            {
                behaviours.Sort((a, b) =>
                {
                    int byOrder = ExecutionOrder(a.GetType()).CompareTo(ExecutionOrder(b.GetType()));
                    // Scripts with the same execution order run in creation order here. Unity
                    // promises no order between them.
                    return byOrder != 0 ? byOrder : a.sequence.CompareTo(b.sequence);
                });
                behavioursUnsorted = false;
            }
        }

        static MethodInfo FindMessage(Type type, string message, int arguments)
        {
            (Type, string) key = (type, message);
            if (messageCache.TryGetValue(key, out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == message && m.GetParameters().Length == arguments && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            messageCache[key] = found;
            return found;
        }

        static void Send(MonoBehaviour b, string message, params object[] arguments)
        {
            MethodInfo method = FindMessage(b.GetType(), message, arguments.Length);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(b, arguments);
                if (result is IEnumerator routine && b.gameObject.activeInHierarchy)
                {
                    StartCoroutine(b, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        static void Activate(MonoBehaviour b)
        {
            if (b.destroyed)
            {
                return;
            }
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
                if (b.destroyed || !b.gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (b.m_Enabled && !b.onEnableCalled)
            {
                b.onEnableCalled = true;
                Send(b, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour b)
        {
            if (b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Send(b, "OnDisable");
            }
        }

        static List<MonoBehaviour> BehavioursBelow(GameObject root)
        {
            List<MonoBehaviour> found = new List<MonoBehaviour>();
            CollectBehaviours(root, found);
            return found;
        }

        static void CollectBehaviours(GameObject go, List<MonoBehaviour> found)
        {
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    found.Add(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                CollectBehaviours(child.gameObject, found);
            }
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (suspended > 0 || go.isTemplate)
            {
                return;
            }
            foreach (MonoBehaviour b in BehavioursBelow(go))
            {
                if (nowActive && b.gameObject.activeInHierarchy)
                {
                    Activate(b);
                }
                else if (!nowActive && !b.gameObject.activeInHierarchy)
                {
                    Disable(b);
                    StopAllCoroutines(b);
                }
            }
            if (!nowActive)
            {
                foreach (Animator a in animators)
                {
                    a.Stopped();
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour b) || suspended > 0 || b.destroyed || !b.awoken || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.m_Enabled)
            {
                Activate(b);
            }
            else
            {
                Disable(b);
            }
        }

        static void SendToAll(string message, params object[] arguments)
        {
            SortBehaviours();
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.onEnableCalled && !b.destroyed)
                {
                    Send(b, message, arguments);
                }
            }
        }

        internal static void Pause(bool paused) => SendToAll("OnApplicationPause", paused);

        internal static void Quit()
        {
            SendToAll("OnApplicationQuit");
            quitRequested = true;
            foreach (GameObject go in SceneObjects())
            {
                if ((object)go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
        }

        // ---- the frame ----

        internal static void RunFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            float? fixedDelta = EngineHost.FixedDeltaTime;
            float dt;
            if (fixedDelta.HasValue && fixedDelta.Value > 0f)
            {
                dt = fixedDelta.Value;
            }
            else
            {
                dt = lastFrameSeconds < 0 ? 1f / Math.Max(1, EngineHost.FrameRate) : (float)Math.Min(now - lastFrameSeconds, 1.0 / 3.0);
            }
            lastFrameSeconds = now;
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.keysThisFrame.Clear();
            Input.keysThisFrame.UnionWith(Input.keysNextFrame);
            Input.keysNextFrame.Clear();

            SortBehaviours();
            MonoBehaviour[] frame = behaviours.ToArray();
            foreach (MonoBehaviour b in frame)
            {
                if (b.onEnableCalled && !b.started && !b.destroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            // FixedUpdate is sent exactly once per frame, with the frame's own delta time. Unity
            // sends it zero or more times per frame on its fixed timestep.
            CallStarted(frame, "FixedUpdate");
            CallStarted(frame, "Update");
            StepAnimators();
            StepCoroutines(false);
            CallStarted(frame, "LateUpdate");
            inEndOfFrame = true;
            StepCoroutines(true);
            inEndOfFrame = false;
            ProcessDestroys();
            ProcessSceneLoads();
        }

        // An animator's events go to the scripts on its object, as the engine's animation events do.
        static void StepAnimators()
        {
            animators.RemoveAll(a => a.destroyed);
            foreach (Animator a in animators.ToArray())
            {
                foreach (string method in a.EventsThisFrame())
                {
                    foreach (Component c in a.gameObject.components.ToArray())
                    {
                        if (c is MonoBehaviour b && b.onEnableCalled && !b.destroyed)
                        {
                            Send(b, method);
                        }
                    }
                }
            }
        }

        static void CallStarted(MonoBehaviour[] frame, string message)
        {
            foreach (MonoBehaviour b in frame)
            {
                if (b.onEnableCalled && b.started && !b.destroyed)
                {
                    Send(b, message);
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if ((object)c.owner == owner)
                {
                    Finish(c);
                }
            }
        }

        static bool OwnerAlive(Coroutine c) => !c.owner.destroyed && c.owner.gameObject.activeInHierarchy;

        // Runs the coroutine up to its next wait.
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (!OwnerAlive(c))
                {
                    Finish(c);
                    return;
                }
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (!more)
                {
                    Finish(c);
                    return;
                }
                if (Wait(c, c.routine.Current))
                {
                    return;
                }
            }
        }

        // Sets what the coroutine waits for; false when it goes on at once.
        static bool Wait(Coroutine c, object instruction)
        {
            c.waitingOn = instruction;
            c.readyFrame = Time.frameCount + 1;
            c.endOfFrame = false;
            switch (instruction)
            {
                case WaitForSeconds seconds:
                    c.resumeTime = Time.time + seconds.m_Seconds;
                    return true;
                case WaitForEndOfFrame _:
                    c.endOfFrame = true;
                    c.readyFrame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                    return true;
                case Coroutine child:
                    if (!child.done)
                    {
                        child.waiter = c;
                    }
                    return true;
                case CustomYieldInstruction custom:
                    return custom.keepWaiting;
                case IEnumerator nested:
                    Coroutine inner = new Coroutine(c.owner, nested);
                    coroutines.Add(inner);
                    Step(inner);
                    if (inner.done)
                    {
                        return false;
                    }
                    inner.waiter = c;
                    c.waitingOn = inner;
                    return true;
                default:
                    return true;
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.readyFrame > Time.frameCount)
            {
                return false;
            }
            switch (c.waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= c.resumeTime;
                case Coroutine child:
                    return child.done;
                case AsyncOperation operation:
                    return operation.isDone;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                default:
                    return true;
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done)
                {
                    continue;
                }
                if (!OwnerAlive(c))
                {
                    Finish(c);
                }
                else if (c.endOfFrame == endOfFrame && Ready(c))
                {
                    Step(c);
                }
            }
        }

        static void Finish(Coroutine c)
        {
            if (c.done)
            {
                return;
            }
            c.done = true;
            coroutines.Remove(c);
            Coroutine waiter = c.waiter;
            c.waiter = null;
            if (waiter != null && !waiter.done && waiter.waitingOn == c)
            {
                Step(waiter);
            }
        }

        // ---- destroying ----

        internal static void Destroy(Object obj, float delay)
        {
            if ((object)obj == null || obj.destroyed)
            {
                return;
            }
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, delay > 0f ? Time.time + delay : float.NegativeInfinity));
        }

        static void ProcessDestroys()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (KeyValuePair<Object, float> pending in pendingDestroys.ToArray())
                {
                    if (pending.Value <= Time.time)
                    {
                        pendingDestroys.Remove(pending);
                        DestroyNow(pending.Key);
                        any = true;
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    c.dying = true;
                    if (c is MonoBehaviour mb)
                    {
                        Disable(mb);
                        StopAllCoroutines(mb);
                        if (mb.awoken)
                        {
                            Send(mb, "OnDestroy");
                        }
                    }
                    c.destroyed = true;
                    c.m_GameObject.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            MarkDying(go);
            List<MonoBehaviour> scripts = BehavioursBelow(go);
            foreach (MonoBehaviour b in scripts)
            {
                Disable(b);
                StopAllCoroutines(b);
            }
            foreach (MonoBehaviour b in scripts)
            {
                if (b.awoken && !b.destroyed)
                {
                    Send(b, "OnDestroy");
                }
            }
            if (go.destroyed)
            {
                return;
            }
            Transform parent = go.transform.m_Parent;
            if ((object)parent != null)
            {
                parent.children.Remove(go.transform);
            }
            MarkDestroyed(go);
            objects.RemoveAll(o => o.destroyed);
        }

        static void MarkDying(GameObject go)
        {
            go.dying = true;
            foreach (Component c in go.components)
            {
                c.dying = true;
            }
            foreach (Transform child in go.transform.children)
            {
                MarkDying(child.gameObject);
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        // ---- cloning ----

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return original.CloneAsset();
            }
            Dictionary<Object, Object> clones = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            suspended++;
            try
            {
                root = CloneTree(source, clones);
                root.name = source.name + "(Clone)";
                root.transform.m_LocalPosition = source.transform.position;
                root.transform.m_LocalRotation = source.transform.rotation;
                root.transform.m_LocalScale = source.transform.lossyScale;
                foreach (KeyValuePair<Object, Object> pair in clones)
                {
                    if (pair.Key is Component from && !(from is Transform))
                    {
                        Serialization.CopyFields(from, (Component)pair.Value, clones);
                    }
                }
                if (position.HasValue)
                {
                    root.transform.position = position.Value;
                    root.transform.rotation = rotation.Value;
                }
            }
            finally
            {
                suspended--;
            }
            if (root.activeInHierarchy)
            {
                foreach (MonoBehaviour b in BehavioursBelow(root))
                {
                    if (b.gameObject.activeInHierarchy)
                    {
                        Activate(b);
                    }
                }
            }
            return clones[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> clones)
        {
            GameObject go = new GameObject(source.name);
            go.m_Active = source.m_Active;
            if (source.transform is RectTransform sourceRect)
            {
                UseRectTransform(go);
                RectTransform rect = (RectTransform)go.transform;
                rect.m_SizeDelta = sourceRect.m_SizeDelta;
                rect.m_Pivot = sourceRect.m_Pivot;
            }
            go.transform.m_LocalPosition = source.transform.m_LocalPosition;
            go.transform.m_LocalRotation = source.transform.m_LocalRotation;
            go.transform.m_LocalScale = source.transform.m_LocalScale;
            clones[source] = go;
            clones[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = Attach(go, c.GetType());
                if (c is Behaviour behaviour)
                {
                    ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
                }
                clones[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, clones);
                childCopy.transform.m_Parent = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        // ---- scenes ----

        internal static void RequestSceneLoad(string name)
        {
            pendingScene = name;
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            pendingAsyncScene = name;
            pendingAsyncOperation = new AsyncOperation();
            return pendingAsyncOperation;
        }

        static void ProcessSceneLoads()
        {
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
            if (pendingAsyncOperation != null)
            {
                AsyncOperation operation = pendingAsyncOperation;
                // Progress jumps to 0.9 at the end of the frame that asked for the load, and the
                // scene loads in that same step if allowSceneActivation is set. Unity loads in the
                // background over several frames.
                operation.m_Progress = 0.9f;
                if (operation.allowSceneActivation)
                {
                    pendingAsyncOperation = null;
                    LoadSceneNow(pendingAsyncScene);
                    operation.m_Progress = 1f;
                    operation.m_IsDone = true;
                }
            }
        }

        // Drops the objects not kept by DontDestroyOnLoad, builds the scene from its view, then wakes it
        // (Awake and OnEnable of every script, in execution order); Start comes before the next Update.
        internal static void LoadSceneNow(string name)
        {
            // Scenes come from JSON view files under the host's resources folder, not from the
            // scenes in the build as in Unity. A missing file only logs an error and leaves the
            // current scene in place.
            string path = Path.Combine(EngineHost.ResourcesFolder, "Scenes", name + ".json");
            if (!File.Exists(path))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: no view file " + path);
                return;
            }
            foreach (GameObject go in SceneObjects())
            {
                if ((object)go.transform.parent == null && !go.dontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
            pendingDestroys.RemoveAll(p => p.Key.destroyed);
            sceneName = name;
            Time.levelLoadTime = Time.time;
            List<GameObject> roots;
            suspended++;
            try
            {
                roots = ViewLoader.BuildScene(path);
            }
            finally
            {
                suspended--;
            }
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            foreach (GameObject root in roots)
            {
                scripts.AddRange(BehavioursBelow(root));
            }
            scripts.Sort((a, b) =>
            {
                int byOrder = ExecutionOrder(a.GetType()).CompareTo(ExecutionOrder(b.GetType()));
                return byOrder != 0 ? byOrder : a.sequence.CompareTo(b.sequence);
            });
            foreach (MonoBehaviour b in scripts)
            {
                if (b.gameObject.activeInHierarchy)
                {
                    Activate(b);
                }
            }
        }

        internal static void Reset()
        {
            foreach (GameObject go in SceneObjects())
            {
                if ((object)go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            pendingScene = null;
            pendingAsyncScene = null;
            pendingAsyncOperation = null;
            sceneName = null;
            quitRequested = false;
            Input.keysThisFrame.Clear();
            Input.keysNextFrame.Clear();
            Time.Reset();
            clock = Stopwatch.StartNew();
            lastFrameSeconds = -1;
        }
    }
}
