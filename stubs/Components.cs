// Stand-in for the engine's rendering, animation and audio components (UnityEngine). Cameras,
// renderers, materials and textures only keep their values (nothing is drawn); animations advance
// their states' time and apply the transform curves of their clips; audio sources play for their
// clip's length.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int cullingMask = -1;
        public Color backgroundColor;
        public float depth;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderTexture targetTexture;
        public Matrix4x4 projectionMatrix = Matrix4x4.identity;

        /// <summary>The enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public void ResetProjectionMatrix()
        {
            float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float aspect = (float)Screen.width / Screen.height;
            projectionMatrix = new Matrix4x4
            {
                m00 = f / aspect,
                m11 = f,
                m22 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane),
                m23 = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane),
                m32 = -1f,
            };
        }

        /// <summary>
        /// Hands back the current projection matrix and ignores the clip plane, unlike Unity, which
        /// returns a copy whose near plane is replaced by that plane.
        /// </summary>
        public Matrix4x4 CalculateObliqueMatrix(Vector4 clipPlane) => projectionMatrix;

        /// <summary>Perspective projection onto the screen, in pixels from the bottom left.</summary>
        internal Vector2 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float f = Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float z = Math.Max(local.z, 1e-4f);
            return new Vector2(Screen.width / 2f + local.x / z * f, Screen.height / 2f + local.y / z * f);
        }
    }

    public class Renderer : Component
    {
        private Material _material;

        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];

        /// <summary>
        /// Gives a new empty material made on first read and kept, not a copy of the first of
        /// sharedMaterials as Unity's renderer does.
        /// </summary>
        public Material material => _material ?? (_material = new Material(null));
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];

        /// <summary>
        /// The mesh methods here have empty bodies; in Unity, RecalculateBounds and
        /// RecalculateNormals rebuild the bounds and normals from the vertices and triangles.
        /// </summary>
        public void MarkDynamic() { }
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
        public void OptimizeIndexBuffers() { }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always false in this stub, whereas Unity reports whether the shader can run on the
        /// current graphics device.
        /// </summary>
        public bool isSupported => false;
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        /// <summary>
        /// The shader argument is dropped, where Unity's material keeps it.
        /// </summary>
        public Material(Shader shader) { }

        public void SetColor(string propertyName, Color value) => _properties[propertyName] = value;
        public void SetTexture(string propertyName, Texture value) => _properties[propertyName] = value;
        public void SetFloat(string propertyName, float value) => _properties[propertyName] = value;
        public void SetVector(string propertyName, Vector4 value) => _properties[propertyName] = value;
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum RenderTextureFormat { Default }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public RenderTextureFormat format { get; }
        public int antiAliasing { get; set; } = 1;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height, depthBuffer, format);

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Both Blit overloads do nothing, so dest keeps its contents; Unity copies source into
        /// dest, through the material's shader when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public sealed class Sprite : Object { }

    public enum WrapMode { Once, Loop }

    /// <summary>A named length of animation with curves on the local rotation or position of transforms.</summary>
    public sealed class AnimationClip : Object
    {
        private float _length;
        internal readonly List<(string Path, string Property, AnimationCurve Curve)> Curves = new List<(string, string, AnimationCurve)>();

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get { return Math.Max(_length, Curves.Select(c => c.Curve.keys.LastOrDefault().time).DefaultIfEmpty(0f).Max()); }
            set { _length = value; }
        }

        /// <summary>Properties "localEulerAngles.x|y|z" and "localPosition.x|y|z" of a Transform.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) =>
            Curves.Add((relativePath, propertyName, curve));

        internal void Sample(Transform root, float time)
        {
            foreach (var group in Curves.GroupBy(c => c.Path))
            {
                Transform target = group.Key == string.Empty ? root : root.Find(group.Key);
                if (target == null) continue;
                Vector3 euler = Vector3.zero, position = target.localPosition;
                bool rotates = false;
                foreach (var binding in group)
                {
                    int axis = binding.Property.EndsWith(".x") ? 0 : binding.Property.EndsWith(".y") ? 1 : 2;
                    float value = binding.Curve.Evaluate(time);
                    if (binding.Property.StartsWith("localEulerAngles"))
                    {
                        euler[axis] = value;
                        rotates = true;
                    }
                    else position[axis] = value;
                }
                target.localPosition = position;
                if (rotates) target.localRotation = Quaternion.Euler(euler);
            }
        }
    }

    public sealed class AnimationState
    {
        internal Animation Owner;
        public AnimationClip clip;
        public string name;
        public float time;
        public float speed = 1f;
        public bool enabled;
        public WrapMode wrapMode;

        public float length => clip.length;

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        public float normalizedSpeed
        {
            get { return length > 0f ? speed / length : 0f; }
            set { speed = value * length; }
        }
    }

    /// <summary>
    /// Named states that play by advancing their time by deltaTime times speed; a state stops at
    /// the end of its clip (keeping the last pose) unless it loops.
    /// </summary>
    public sealed class Animation : Behaviour
    {
        private List<AnimationState> _states = new List<AnimationState>();

        public AnimationClip clip;

        public AnimationState this[string name] => _states.FirstOrDefault(s => s.name == name);

        public bool isPlaying => _states.Any(s => s.enabled);

        public void AddClip(AnimationClip clip, string newName) =>
            _states.Add(new AnimationState { Owner = this, clip = clip, name = newName, wrapMode = clip.wrapMode });

        public bool Play() => clip != null && Play(clip.name);

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState other in _states)
            {
                if (other != state) other.enabled = false;
            }
            state.enabled = true;
            return true;
        }

        /// <summary>
        /// Switches at once as Play does and ignores fadeLength, where Unity blends the playing
        /// states into this one over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);

        public void Stop()
        {
            foreach (AnimationState state in _states)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public void Rewind()
        {
            foreach (AnimationState state in _states) state.time = 0f;
        }

        private void Update()
        {
            foreach (AnimationState state in _states.ToArray())
            {
                if (!state.enabled) continue;
                state.time += Time.deltaTime * state.speed;
                if (state.wrapMode == WrapMode.Loop)
                {
                    state.time = state.length > 0f ? state.time % state.length : 0f;
                }
                else if (state.time >= state.length)
                {
                    state.clip.Sample(transform, state.length);
                    state.enabled = false;
                    state.time = 0f;
                    continue;
                }
                state.clip.Sample(transform, state.time);
            }
        }
    }

    public struct AnimatorTransitionInfo
    {
        public int userNameHash;
        public float normalizedTime;
    }

    /// <summary>Keeps its parameters; no state machine runs, so no transition is ever reported.</summary>
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetBool(int id, bool value) => _parameters[id] = value;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => new AnimatorTransitionInfo();
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays its clip for the clip's length in real time scaled by pitch.</summary>
    public sealed class AudioSource : Behaviour
    {
        private float _delay = -1f;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float time;
        public bool isPlaying { get; private set; }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            isPlaying = true;
            _delay = delay;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            // Only records the clip's name; position and volume are ignored, where Unity makes a
            // temporary object whose audio source plays the clip at that point.
            if (clip != null) EngineHost.PlayedClips.Add(clip.name);
        }

        private void Update()
        {
            if (!isPlaying) return;
            float dt = Time.unscaledDeltaTime;
            if (_delay > 0f)
            {
                _delay -= dt;
                return;
            }
            time += dt * pitch;
            if (time >= clip.length)
            {
                if (loop && clip.length > 0f) time %= clip.length;
                else Stop();
            }
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }

    public sealed class AudioReverbZone : Behaviour { }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
        public RenderMode renderMode;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam != null ? cam.WorldToScreenPoint(worldPoint) : new Vector2(worldPoint.x, worldPoint.y);

        /// <summary>Screen pixels to a point relative to the middle of the screen.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Ignores rect and cam and always returns true; Unity maps the point into the
            // rectangle's local space and returns false when it cannot reach the rectangle's
            // plane.
            localPoint = screenPoint - new Vector2(Screen.width / 2f, Screen.height / 2f);
            return true;
        }
    }
}
