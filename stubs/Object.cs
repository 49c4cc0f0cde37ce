// Stand-in for the engine's object model (UnityEngine): Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour, coroutines and the script attributes. The lifecycle that drives them is
// in Runtime.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the core Unity object model: null-like equality for destroyed objects, game objects
    /// holding a transform and a list of components, behaviours with an enabled flag, coroutines
    /// and the inspector attributes. Lifecycle work is handed to Runtime. Objects report
    /// registration, activation and enable changes, added components, destruction and coroutine
    /// starts and stops to it.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public enum Space { World, Self }

    [Flags]
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are ignored here, unlike Unity, whose RangeAttribute keeps them in public min
        /// and max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute
    {
        /// <summary>
        /// The line count is ignored here, unlike Unity, which keeps it in a public lines field.
        /// </summary>
        public MultilineAttribute(int lines) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is dropped here, so AddComponent never adds the required component, as
        /// Unity does.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    /// <summary>
    /// Base of every engine object. A destroyed object compares equal to null and tests false.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool _destroyed;
        private string _name = string.Empty;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object o) => !IsNull(o);

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Returns the bare name here, while Unity's ToString also appends the type in parentheses.
        /// </summary>
        public override string ToString() => name;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Runtime.PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) Runtime.DestroyNow(obj);
        }

        /// <summary>Keeps the root of the object's hierarchy through non-additive level loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Runtime.Instantiate(original, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Runtime.Instantiate(original, null, null);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>Objects on active game objects, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Runtime.Objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go._components)
                {
                    if (!c._destroyed && type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal bool _pendingActivation;
        internal bool _dontDestroyOnLoad;

        public int layer;
        /// <summary>
        /// Any string can be assigned in this stub, while Unity throws when the tag is not defined.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool isRect = components.Contains(typeof(RectTransform));
            _transform = isRect ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            Runtime.Register(this);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
            }
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (_isAsset || _destroyed) return false;
                for (Transform t = _transform; t != null; t = t._parent)
                {
                    if (!t._gameObject._activeSelf) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            Runtime.ActiveChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(_transform is RectTransform)) _transform.ReplaceWith(new RectTransform());
                return _transform;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            Runtime.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>This object and its descendants, depth first; inactive ones only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(_transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            GameObject go = t._gameObject;
            if (!includeInactive && !go._isAsset && !go.activeInHierarchy) return;
            if (!includeInactive && go._isAsset && !go._activeSelf) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in t._children.ToArray()) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                T c = t._gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        internal T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            for (Transform t = _transform; t != null; t = t._parent) found.AddRange(t._gameObject.GetComponents<T>());
            return found.ToArray();
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>
        /// Calls the named method on every behaviour of this active object, private ones too; a
        /// method without parameters is called even when a value is sent.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in _components.ToArray())
                {
                    if (c._destroyed || !(c is Behaviour)) continue;
                    received |= Runtime.InvokeMessage(c, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject._transform;

        public override string name
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        internal T[] GetComponentsInParent<T>() => _gameObject.GetComponentsInParent<T>();
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            _gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => _gameObject.SendMessage(methodName, null, options);
    }

    /// <summary>A component that can be switched on and off and receives the lifecycle messages.</summary>
    public class Behaviour : Component
    {
        private bool _enabled = true;
        [NonSerialized] internal bool _awoken;
        [NonSerialized] internal bool _enableCalled;
        [NonSerialized] internal bool _started;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Runtime.EnabledChanged(this);
            }
        }

        /// <summary>
        /// Internal in this stub, while Unity exposes isActiveAndEnabled publicly.
        /// </summary>
        internal bool isActiveAndEnabled => _enabled && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine, null);

        /// <summary>Starts the named method (with one argument or none) as a coroutine.</summary>
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var method = Runtime.FindCoroutineMethod(GetType(), methodName);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var args = method.GetParameters().Length == 0 ? null : new[] { value };
            return Runtime.StartCoroutine(this, (IEnumerator)method.Invoke(this, args), methodName);
        }

        public void StopCoroutine(string methodName) => Runtime.StopCoroutines(this, c => c.Name == methodName);
        public void StopCoroutine(Coroutine routine) => Runtime.StopCoroutines(this, c => c == routine);
        public void StopAllCoroutines() => Runtime.StopCoroutines(this, c => true);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal string Name;
        internal bool Done;
        internal object Waiting;
        internal int ResumeFrame;
        internal float ResumeTime;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 or 1 here, while Unity also reports intermediate progress during a load.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }
}
