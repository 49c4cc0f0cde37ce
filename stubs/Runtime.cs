// Stand-in for the engine's player loop (UnityEngine, internal): the registry of scene objects, the
// lifecycle messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy),
// coroutines, deferred destruction, level loads through registered builders and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Runtime
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<(string Name, bool Additive, AsyncOperation Op)> PendingLoads = new List<(string, bool, AsyncOperation)>();
        internal static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Func<GameObject>> PrefabBuilders = new Dictionary<string, Func<GameObject>>();
        internal static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        internal static readonly List<string> LoadedScenes = new List<string>();
        private static readonly List<GameObject> Deferred = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo[]> MethodCache = new Dictionary<(Type, string), MethodInfo[]>();
        private static int _deferDepth;
        private static bool _buildingAsset;
        private static float _fixedAccumulator;

        internal static string LoadedLevelName = string.Empty;

        internal static void Reset()
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (!go._destroyed && go._transform._parent == null) DestroyNow(go);
            }
            Objects.Clear();
            Behaviours.Clear();
            PendingDestroy.Clear();
            Coroutines.Clear();
            PendingLoads.Clear();
            Scenes.Clear();
            PrefabBuilders.Clear();
            Prefabs.Clear();
            LoadedScenes.Clear();
            Deferred.Clear();
            _deferDepth = 0;
            _buildingAsset = false;
            _fixedAccumulator = 0f;
            LoadedLevelName = string.Empty;
        }

        #region Registry and lifecycle

        internal static void Register(GameObject go)
        {
            if (_buildingAsset)
            {
                go._isAsset = true;
                return;
            }
            Objects.Add(go);
            if (_deferDepth > 0)
            {
                go._pendingActivation = true;
                Deferred.Add(go);
            }
        }

        private static bool IsLive(GameObject go) => !go._isAsset && !go._pendingActivation && !go._destroyed;

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c._gameObject;
            if (go._isAsset) return;
            if (c is Behaviour b) Behaviours.Add(b);
            if (IsLive(go) && go.activeInHierarchy) AwakeAndEnable(c);
        }

        private static void AwakeAndEnable(Component c)
        {
            if (!(c is Behaviour b) || b._destroyed) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b._enableCalled && !b._destroyed && b._gameObject.activeInHierarchy)
            {
                b._enableCalled = true;
                Call(b, "OnEnable");
            }
        }

        private static void Disable(Behaviour b)
        {
            if (!b._enableCalled) return;
            b._enableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            GameObject go = b._gameObject;
            if (go == null || !IsLive(go) || !b._awoken || !go.activeInHierarchy) return;
            if (b.enabled && !b._enableCalled)
            {
                b._enableCalled = true;
                Call(b, "OnEnable");
            }
            else if (!b.enabled)
            {
                Disable(b);
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (!IsLive(go)) return;
            bool isActive = go.activeInHierarchy;
            if (isActive && !wasActive)
            {
                foreach (GameObject g in Hierarchy(go))
                {
                    if (!g.activeInHierarchy) continue;
                    foreach (Component c in g._components.ToArray()) AwakeAndEnable(c);
                }
            }
            else if (!isActive && wasActive)
            {
                foreach (GameObject g in Hierarchy(go))
                {
                    foreach (Component c in g._components.ToArray())
                    {
                        if (!(c is Behaviour b)) continue;
                        Disable(b);
                        if (b is MonoBehaviour mb) StopCoroutines(mb, r => true);
                    }
                }
            }
        }

        internal static List<GameObject> Hierarchy(GameObject go)
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                list.Add(t._gameObject);
                foreach (Transform child in t._children.ToArray()) Walk(child);
            }
            Walk(go._transform);
            return list;
        }

        internal static void BeginDefer() => _deferDepth++;

        internal static void EndDefer()
        {
            if (--_deferDepth > 0) return;
            GameObject[] created = Deferred.ToArray();
            Deferred.Clear();
            foreach (GameObject go in created) go._pendingActivation = false;
            foreach (GameObject go in created)
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go._components.ToArray()) AwakeAndEnable(c);
            }
        }

        #endregion

        #region Messages

        /// <summary>Methods of that name declared on the type or its bases, most derived first.</summary>
        private static MethodInfo[] FindMethods(Type type, string name)
        {
            if (MethodCache.TryGetValue((type, name), out MethodInfo[] found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.GetParameters().Length > 1) continue;
                    if (list.Any(e => e.GetBaseDefinition() == m.GetBaseDefinition())) continue;
                    list.Add(m);
                }
            }
            found = list.ToArray();
            MethodCache[(type, name)] = found;
            return found;
        }

        internal static MethodInfo FindCoroutineMethod(Type type, string name) =>
            FindMethods(type, name).FirstOrDefault(m => typeof(IEnumerator).IsAssignableFrom(m.ReturnType));

        private static void Invoke(object target, MethodInfo method, object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static bool HasMethod(Behaviour b, string name) => FindMethods(b.GetType(), name).Any(m => m.GetParameters().Length == 0);

        internal static void Call(Behaviour b, string name)
        {
            MethodInfo method = FindMethods(b.GetType(), name).FirstOrDefault(m => m.GetParameters().Length == 0);
            if (method != null) Invoke(b, method, null);
        }

        /// <summary>Prefers the method taking the value; falls back to one without parameters.</summary>
        internal static bool InvokeMessage(Component c, string name, object value)
        {
            MethodInfo[] methods = FindMethods(c.GetType(), name);
            MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == 1
                    && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (method == null) return false;
            Invoke(c, method, method.GetParameters().Length == 0 ? null : new[] { value });
            return true;
        }

        #endregion

        #region Frame

        internal static void RunFrame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();
            RunStarts();
            _fixedAccumulator += Time.deltaTime;
            // There is no limit on fixed steps per frame, so a long frame runs every step it owes;
            // Unity stops at Time.maximumDeltaTime.
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.InFixedStep = true;
                CallAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.InFixedStep = false;
                RunStarts();
            }
            CallAll("Update");
            RunCoroutines();
            CallAll("LateUpdate");
            EndOfFrame();
        }

        private static void RunStarts()
        {
            foreach (Behaviour b in Behaviours.ToArray())
            {
                if (b._started || b._destroyed || !b._awoken || !b.enabled || !b._gameObject.activeInHierarchy) continue;
                b._started = true;
                // A Start that returns IEnumerator only builds its enumerator here, so none of its
                // body runs; Unity runs such a Start as a coroutine.
                Call(b, "Start");
            }
        }

        private static void CallAll(string name)
        {
            foreach (Behaviour b in Behaviours.ToArray())
            {
                if (!b._started || b._destroyed || !b.enabled || !HasMethod(b, name) || !b._gameObject.activeInHierarchy) continue;
                Call(b, name);
            }
        }

        /// <summary>Destroys what was marked in the frame, then runs the level loads it asked for.</summary>
        internal static void EndOfFrame()
        {
            ProcessDestroys();
            while (PendingLoads.Count > 0)
            {
                var load = PendingLoads[0];
                PendingLoads.RemoveAt(0);
                DoLoad(load.Name, load.Additive);
                load.Op.isDone = true;
                ProcessDestroys();
            }
            Behaviours.RemoveAll(b => b._destroyed);
        }

        private static void ProcessDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                Object[] pending = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (Object obj in pending) DestroyNow(obj);
            }
        }

        private static void DoLoad(string name, bool additive)
        {
            if (!Scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            if (!additive)
            {
                foreach (GameObject go in Objects.ToArray())
                {
                    if (!go._destroyed && go._transform._parent == null && !go._dontDestroyOnLoad) DestroyNow(go);
                }
                LoadedLevelName = name;
                LoadedScenes.Clear();
            }
            LoadedScenes.Add(name);
            BeginDefer();
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EndDefer();
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                List<GameObject> all = Hierarchy(go);
                go._transform._parent?._children.Remove(go._transform);
                go._transform._parent = null;
                foreach (GameObject g in all)
                {
                    foreach (Behaviour b in g._components.OfType<Behaviour>().ToArray()) Disable(b);
                }
                foreach (GameObject g in all)
                {
                    foreach (Behaviour b in g._components.OfType<Behaviour>().ToArray())
                    {
                        if (b._awoken && !b._destroyed) Call(b, "OnDestroy");
                    }
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g._components)
                    {
                        c._destroyed = true;
                        if (c is MonoBehaviour mb) StopCoroutines(mb, r => true);
                    }
                    g._destroyed = true;
                    Objects.Remove(g);
                    Physics.Forget(g);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    Disable(b);
                    if (b._awoken) Call(b, "OnDestroy");
                    if (b is MonoBehaviour mb) StopCoroutines(mb, r => true);
                }
                c._destroyed = true;
                c._gameObject._components.Remove(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { Owner = owner, Routine = routine, Name = name };
            Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in Coroutines)
            {
                if (c.Owner == (object)owner && match(c)) c.Done = true;
            }
        }

        private static void Step(Coroutine c)
        {
            try
            {
                if (!c.Routine.MoveNext())
                {
                    c.Done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c.Done = true;
                Debug.LogException(e);
                return;
            }
            object current = c.Routine.Current;
            if (current is IEnumerator nested) current = StartCoroutine(c.Owner, nested, null);
            c.Waiting = current;
            c.ResumeFrame = Time.frameCount + 1;
            if (current is WaitForSeconds wait) c.ResumeTime = Time.time + wait.Seconds;
        }

        private static bool IsReady(Coroutine c)
        {
            if (Time.frameCount < c.ResumeFrame) return false;
            switch (c.Waiting)
            {
                case WaitForSeconds _: return Time.time >= c.ResumeTime;
                case Coroutine nested: return nested.Done;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value resumes after Update on the next frame; Unity's other
                // yield instructions, such as waiting for the end of the frame or for a fixed
                // step, resume at their own times.
                default: return true;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.Done) continue;
                if (c.Owner._destroyed || !c.Owner._gameObject.activeInHierarchy)
                {
                    c.Done = true;
                    continue;
                }
                if (IsReady(c)) Step(c);
            }
            Coroutines.RemoveAll(c => c.Done);
        }

        #endregion

        #region Prefabs and cloning

        internal static GameObject LoadPrefab(string name)
        {
            if (Prefabs.TryGetValue(name, out GameObject prefab)) return prefab;
            if (!PrefabBuilders.TryGetValue(name, out Func<GameObject> build)) return null;
            bool wasBuildingAsset = _buildingAsset;
            _buildingAsset = true;
            try
            {
                prefab = build();
            }
            finally
            {
                _buildingAsset = wasBuildingAsset;
            }
            Prefabs[name] = prefab;
            return prefab;
        }

        /// <summary>
        /// Clones the whole hierarchy with its components and their field values, pointing the
        /// references inside the clone at the cloned objects, then wakes the clone.
        /// </summary>
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return null;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component From, Component To)>();
            BeginDefer();
            try
            {
                GameObject clone = CloneTree(source._transform, null, map, pairs);
                clone.name = source.name + "(Clone)";
                foreach (var pair in pairs) CopyFields(pair.From, pair.To, map);
                clone._transform.position = position ?? source._transform.position;
                clone._transform.rotation = rotation ?? source._transform.rotation;
            }
            finally
            {
                EndDefer();
            }
            return (Object)map[original];
        }

        private static GameObject CloneTree(Transform source, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject from = source._gameObject;
            GameObject to = source is RectTransform ? new GameObject(from.name, typeof(RectTransform)) : new GameObject(from.name);
            to.layer = from.layer;
            to.tag = from.tag;
            to._activeSelf = from._activeSelf;
            map[from] = to;
            map[source] = to._transform;
            pairs.Add((source, to._transform));
            if (parent != null)
            {
                to._transform._parent = parent;
                parent._children.Add(to._transform);
            }
            foreach (Component c in from._components.ToArray())
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = to;
                to._components.Add(copy);
                ComponentAdded(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source._children.ToArray()) CloneTree(child, to._transform, map, pairs);
            return to;
        }

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Runtime).Assembly;

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!engine && !((f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))) continue;
                    if (engine && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map));
                }
            }
        }

        /// <summary>The field types a scene or prefab keeps for a script.</summary>
        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return IsEngineType(t);
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        private static object CloneValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            Type t = value.GetType();
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || value is string || value is Delegate || value is Type) return value;
            // A class object that is reached twice maps to one clone, so the copy keeps the
            // sharing; Unity's serializer copies plain serializable classes by value, one copy per
            // field.
            if (map.TryGetValue(value, out object done)) return done;
            // The copy is a new, empty event, so listeners set up on the original are lost; Unity
            // copies an event's persistent listeners.
            if (value is Events.UnityEventBase) return Activator.CreateInstance(t);
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (object item in list) copy.Add(CloneValue(item, map));
                return copy;
            }
            if (value is IDictionary dictionary)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (DictionaryEntry e in dictionary) copy[CloneValue(e.Key, map)] = CloneValue(e.Value, map);
                return copy;
            }
            object clone = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            map[value] = clone;
            for (Type bt = t; bt != null; bt = bt.BaseType)
            {
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(clone, CloneValue(f.GetValue(value), map));
                }
            }
            return clone;
        }

        #endregion
    }
}
