// Stand-in for the engine's physics (UnityEngine), kept plain: box colliders only, raycasts against
// oriented boxes, and bodies that take forces and gravity, move by their velocity, are pushed out
// of the solid boxes they overlap and get collision and trigger messages. No angular physics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only Force exists, and AddForce adds every force the same way whatever mode it is given;
    /// Unity also has Acceleration, Impulse and VelocityChange, and applies each one differently.
    /// </summary>
    public enum ForceMode { Force }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

    public class Collider : Component
    {
        private static int _nextId;
        [NonSerialized] internal readonly int _id = ++_nextId;

        public bool enabled = true;
        public bool isTrigger;

        /// <summary>The nearest body up the hierarchy, which moves this collider.</summary>
        internal Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal virtual bool GetBox(out Physics.Box box)
        {
            box = default(Physics.Box);
            return false;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>The world-aligned box around the oriented one.</summary>
        public override Bounds bounds
        {
            get
            {
                GetBox(out Physics.Box box);
                Vector3 extents = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 a = box.Axes[i] * box.Half[i];
                    extents += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
                }
                return new Bounds(box.Center, extents * 2f);
            }
        }

        internal override bool GetBox(out Physics.Box box)
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            box = new Physics.Box
            {
                Center = t.TransformPoint(center),
                Axes = new[] { t.right, t.up, t.forward },
                Half = Vector3.Scale(size * 0.5f, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z))),
            };
            return true;
        }
    }

    public sealed class Rigidbody : Component
    {
        [NonSerialized] internal Vector3 _force;

        public Vector3 velocity;
        /// <summary>
        /// This is stored but nothing reads it, so a body never turns; Unity rotates bodies by
        /// their angular velocity.
        /// </summary>
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        /// <summary>
        /// This is stored but nothing reads it, so every body moves the same way; Unity's
        /// continuous modes use it to sweep fast bodies between steps.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>
        /// The transform moves at once; Unity applies the move during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => this.position = position;
        public void MoveRotation(Quaternion rotation) => this.rotation = rotation;

        /// <summary>A force applied over the next fixed step.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => _force += force;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        /// <summary>
        /// This gives the transform of the collider that was hit; Unity gives the attached
        /// rigidbody's transform when there is one.
        /// </summary>
        public Transform transform => collider.transform;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        /// <summary>Points from the other collider toward the one receiving the message.</summary>
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
    }

    public static class Physics
    {
        private const float Skin = 0.01f;

        internal struct Box
        {
            public Vector3 Center;
            public Vector3[] Axes;
            public Vector3 Half;
        }

        private static readonly HashSet<(int, int)> IgnoredPairs = new HashSet<(int, int)>();
        private static readonly bool[,] IgnoredLayers = new bool[32, 32];
        private static Dictionary<(int, int), (Collider A, Collider B, Vector3 Normal, Vector3 Point)> _contacts = new Dictionary<(int, int), (Collider, Collider, Vector3, Vector3)>();
        private static Dictionary<(int, int), (Collider A, Collider B)> _triggers = new Dictionary<(int, int), (Collider, Collider)>();

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        private static (int, int) Key(Collider a, Collider b) => a._id < b._id ? (a._id, b._id) : (b._id, a._id);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) IgnoredPairs.Add(Key(collider1, collider2));
            else IgnoredPairs.Remove(Key(collider1, collider2));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            IgnoredLayers[layer1, layer2] = ignore;
            IgnoredLayers[layer2, layer1] = ignore;
        }

        private static bool Interact(Collider a, Collider b) =>
            !IgnoredLayers[a.gameObject.layer, b.gameObject.layer] && !IgnoredPairs.Contains(Key(a, b));

        internal static void Reset()
        {
            IgnoredPairs.Clear();
            Array.Clear(IgnoredLayers, 0, IgnoredLayers.Length);
            _contacts.Clear();
            _triggers.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        internal static void Forget(GameObject go)
        {
            foreach (var key in _contacts.Where(p => p.Value.A.gameObject == (object)go || p.Value.B.gameObject == (object)go).Select(p => p.Key).ToArray()) _contacts.Remove(key);
            foreach (var key in _triggers.Where(p => p.Value.A.gameObject == (object)go || p.Value.B.gameObject == (object)go).Select(p => p.Key).ToArray()) _triggers.Remove(key);
        }

        private static List<Collider> ActiveColliders() =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.GetBox(out _)).ToList();

        /// <summary>
        /// The default mask of -1 takes every layer; Unity's default mask,
        /// Physics.DefaultRaycastLayers, leaves out the Ignore Raycast layer.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = -1) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);

        /// <summary>Every box on the masked layers that the ray enters from outside, triggers included.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            direction.Normalize();
            var hits = new List<RaycastHit>();
            foreach (Collider c in ActiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                c.GetBox(out Box box);
                float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
                Vector3 normal = Vector3.zero;
                bool missed = false;
                for (int i = 0; i < 3 && !missed; i++)
                {
                    float e = Vector3.Dot(box.Axes[i], origin - box.Center);
                    float f = Vector3.Dot(box.Axes[i], direction);
                    if (Math.Abs(f) < 1e-9f)
                    {
                        missed = Math.Abs(e) > box.Half[i];
                        continue;
                    }
                    float t1 = (-box.Half[i] - e) / f, t2 = (box.Half[i] - e) / f;
                    if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                    if (t1 > tMin)
                    {
                        tMin = t1;
                        normal = f > 0f ? -box.Axes[i] : box.Axes[i];
                    }
                    tMax = Math.Min(tMax, t2);
                }
                if (missed || tMin > tMax || tMin < 0f || tMin > maxDistance) continue;
                hits.Add(new RaycastHit { point = origin + direction * tMin, normal = normal, distance = tMin, collider = c });
            }
            return hits.ToArray();
        }

        /// <summary>
        /// Separating-axis test of two boxes. True when they overlap or lie within the skin; the
        /// depth is the least overlap along a face axis and the normal points from b toward a.
        /// </summary>
        private static bool Overlap(Box a, Box b, out Vector3 normal, out float depth)
        {
            normal = Vector3.up;
            depth = float.PositiveInfinity;
            Vector3 d = a.Center - b.Center;
            var axes = new List<Vector3>(15);
            axes.AddRange(a.Axes);
            axes.AddRange(b.Axes);
            foreach (Vector3 u in a.Axes)
            {
                foreach (Vector3 v in b.Axes) axes.Add(Vector3.Cross(u, v));
            }
            for (int i = 0; i < axes.Count; i++)
            {
                Vector3 axis = axes[i];
                if (axis.sqrMagnitude < 1e-8f) continue;
                axis.Normalize();
                float ra = 0f, rb = 0f;
                for (int k = 0; k < 3; k++)
                {
                    ra += Math.Abs(Vector3.Dot(a.Axes[k], axis)) * a.Half[k];
                    rb += Math.Abs(Vector3.Dot(b.Axes[k], axis)) * b.Half[k];
                }
                float dist = Vector3.Dot(d, axis);
                float overlap = ra + rb - Math.Abs(dist);
                if (overlap < -Skin) return false;
                if (i < 6 && overlap < depth)
                {
                    depth = overlap;
                    normal = dist >= 0f ? axis : -axis;
                }
            }
            return true;
        }

        private static Vector3 ClosestPoint(Box box, Vector3 p)
        {
            Vector3 result = box.Center;
            for (int i = 0; i < 3; i++)
            {
                float e = Mathf.Clamp(Vector3.Dot(p - box.Center, box.Axes[i]), -box.Half[i], box.Half[i]);
                result += box.Axes[i] * e;
            }
            return result;
        }

        internal static void Simulate(float dt)
        {
            List<Collider> colliders = ActiveColliders();
            Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
            var owners = colliders.ToDictionary(c => c, c => c.attachedRigidbody);

            foreach (Rigidbody body in bodies)
            {
                if (body.isKinematic)
                {
                    body._force = Vector3.zero;
                    continue;
                }
                Vector3 v = body.velocity + body._force / body.mass * dt;
                if (body.useGravity) v += gravity * dt;
                body._force = Vector3.zero;
                body.transform.position += v * dt;
                for (int iteration = 0; iteration < 4; iteration++)
                {
                    bool moved = false;
                    foreach (Collider own in colliders.Where(c => owners[c] == body && !c.isTrigger))
                    {
                        foreach (Collider other in colliders)
                        {
                            if (owners[other] == body || other.isTrigger || !Interact(own, other)) continue;
                            own.GetBox(out Box a);
                            other.GetBox(out Box b);
                            if (!Overlap(a, b, out Vector3 n, out float depth) || depth <= 0f) continue;
                            body.transform.position += n * depth;
                            float into = Vector3.Dot(v, n);
                            // Only the part of the velocity going into the other box is removed,
                            // so there is no friction or bounce; Unity applies both from the
                            // colliders' physic materials.
                            if (into < 0f) v -= n * into;
                            moved = true;
                        }
                    }
                    if (!moved) break;
                }
                body.velocity = v;
            }

            var contacts = new Dictionary<(int, int), (Collider A, Collider B, Vector3 Normal, Vector3 Point)>();
            var triggers = new Dictionary<(int, int), (Collider A, Collider B)>();
            foreach (Collider own in colliders)
            {
                Rigidbody body = owners[own];
                if (body == null) continue;
                foreach (Collider other in colliders)
                {
                    if (owners[other] == body || !Interact(own, other)) continue;
                    var key = Key(own, other);
                    if (contacts.ContainsKey(key) || triggers.ContainsKey(key)) continue;
                    own.GetBox(out Box a);
                    other.GetBox(out Box b);
                    if (!Overlap(a, b, out Vector3 n, out float depth)) continue;
                    if (own.isTrigger || other.isTrigger)
                    {
                        if (depth > 0f) triggers[key] = (own, other);
                    }
                    else if (!body.isKinematic || (owners[other] != null && !owners[other].isKinematic))
                    {
                        Vector3 p = ClosestPoint(b, a.Center);
                        contacts[key] = (own, other, n, (p + ClosestPoint(a, p)) / 2f);
                    }
                }
            }

            var previousContacts = _contacts;
            var previousTriggers = _triggers;
            _contacts = contacts;
            _triggers = triggers;
            foreach (var pair in contacts)
            {
                SendCollision(previousContacts.ContainsKey(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter", pair.Value);
            }
            foreach (var pair in previousContacts)
            {
                if (!contacts.ContainsKey(pair.Key)) SendCollision("OnCollisionExit", pair.Value);
            }
            // Triggers get only enter and exit messages; Unity also sends OnTriggerStay on every
            // step while they overlap.
            foreach (var pair in triggers)
            {
                if (!previousTriggers.ContainsKey(pair.Key)) SendTrigger("OnTriggerEnter", pair.Value.A, pair.Value.B);
            }
            foreach (var pair in previousTriggers)
            {
                if (!triggers.ContainsKey(pair.Key)) SendTrigger("OnTriggerExit", pair.Value.A, pair.Value.B);
            }
        }

        private static void SendCollision(string message, (Collider A, Collider B, Vector3 Normal, Vector3 Point) c)
        {
            Send(c.A, message, new Collision { collider = c.B, contacts = new[] { new ContactPoint { point = c.Point, normal = c.Normal } } });
            Send(c.B, message, new Collision { collider = c.A, contacts = new[] { new ContactPoint { point = c.Point, normal = -c.Normal } } });
        }

        private static void SendTrigger(string message, Collider a, Collider b)
        {
            Send(a, message, b);
            Send(b, message, a);
        }

        /// <summary>To the collider's object, and to its body's object when that is another one.</summary>
        private static void Send(Collider receiver, string message, object argument)
        {
            if (receiver == null) return;
            receiver.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != receiver.gameObject) body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }
    }
}
