// Stand-in for the engine's Transform and RectTransform (UnityEngine): a real hierarchy with local
// and world position, rotation and scale, sibling order and child lookup by path.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [System.NonSerialized] internal Transform _parent;
        [System.NonSerialized] internal List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value); }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t._parent != null) t = t._parent;
                return t;
            }
        }

        public int childCount => _children.Count;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Only multiplies the local scales up the chain and ignores rotation, unlike Unity, whose
        /// lossy scale takes parent rotation into account.
        /// </summary>
        internal Vector3 lossyScale
        {
            get
            {
                Vector3 s = _localScale;
                for (Transform t = _parent; t != null; t = t._parent) s = Vector3.Scale(s, t._localScale);
                return s;
            }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) =>
            Rotate(Quaternion.Euler(xAngle, yAngle, zAngle), relativeTo);

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) =>
            Rotate(Quaternion.AngleAxis(angle, axis), relativeTo);

        private void Rotate(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) _localRotation = _localRotation * q;
            else rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>Keeps the world pose unless told otherwise.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == _parent) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = _gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = newParent;
            _parent?._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
                _localScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }
            Runtime.ActiveChanged(_gameObject, wasActive);
        }

        private static float Div(float a, float b) => b == 0f ? a : a / b;

        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// A root always reports 0 here, unlike Unity, which gives its index among the scene's root
        /// objects.
        /// </summary>
        internal int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

        public void SetAsLastSibling()
        {
            // A root does not move in this stub, unlike Unity, which reorders it among the scene's
            // root objects.
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }

        /// <summary>Finds a descendant by a slash-separated path of names, or null.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current._children)
                {
                    if (child.name == part) { next = child; break; }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string path) => Find(path);

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        /// <summary>Puts another transform in this one's place, keeping pose, parent and children.</summary>
        internal void ReplaceWith(Transform other)
        {
            other._gameObject = _gameObject;
            other._localPosition = _localPosition;
            other._localRotation = _localRotation;
            other._localScale = _localScale;
            other._parent = _parent;
            if (_parent != null) _parent._children[_parent._children.IndexOf(this)] = other;
            other._children = _children;
            foreach (Transform child in _children) child._parent = other;
            _gameObject._components[_gameObject._components.IndexOf(this)] = other;
            _gameObject._transform = other;
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// A plain field that is not tied to localPosition, unlike Unity, where setting it moves
        /// the transform.
        /// </summary>
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>The size, centred on the pivot.</summary>
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
    }
}
