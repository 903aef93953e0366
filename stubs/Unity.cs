// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): only the members the plugin
// calls. The math and the scene (hierarchy, components, Instantiate, frames) are real; render-only
// calls keep or drop their values. GUI.Label and AudioSource.PlayOneShot print what they draw or
// play: they are this machine's screen and speaker.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CullMode { Off }
}

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None }
    public enum LightType { Point }
    public enum LightShadows { None }
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Clamp }
    public enum TextAnchor { MiddleCenter }
    public enum ParticleSystemSimulationSpace { World }
    public enum ParticleSystemScalingMode { Shape }
    public enum ParticleSystemShapeType { Sphere }
    public enum ParticleSystemRenderMode { Billboard }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
    }

    public static class Random
    {
        private static readonly System.Random Rng = new();
        public static float value => (float)Rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }

        // Stand-in only: runs one frame of the scene (Start once, then Update, then OnGUI).
        public static void RunFrame(float seconds = 1f / 60f)
        {
            deltaTime = seconds;
            time += seconds;
            var live = Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).Where(b => b.enabled).ToList();
            foreach (var behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (var behaviour in live)
                behaviour.Call("Update");
            foreach (var behaviour in live)
                behaviour.Call("OnGUI");
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub; Unity reports the size of the real screen or window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 up => new(0f, 1f, 0f);
        public float magnitude => MathF.Sqrt(Dot(this, this));

        public float this[int i]
        {
            // Any index other than 0 or 1 reads or writes z here, where Unity throws for an index
            // outside 0 to 2.
            get => i == 0 ? x : i == 1 ? y : z;
            set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
        }

        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * MathF.PI / 360f, s = MathF.Sin(half) / axis.magnitude;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(half));
        }

        // The half-way rotation: axis from × to, w = |from||to| + from·to, then normalised.
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            var axis = Vector3.Cross(from, to);
            float w = from.magnitude * to.magnitude + Vector3.Dot(from, to);
            // Opposite vectors make both the axis and w zero, so n is zero and the result is NaN
            // here; Unity returns a half turn for them.
            float n = MathF.Sqrt(Vector3.Dot(axis, axis) + w * w);
            return new Quaternion(axis.x / n, axis.y / n, axis.z / n, w / n);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public struct Matrix4x4
    {
        private readonly float[,] m; // [row, column]
        internal Matrix4x4(float[,] m) { this.m = m; }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new float[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i, j] += a.m[i, k] * b.m[k, j];
            return new Matrix4x4(r);
        }

        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            var r = Vector3.zero;
            for (int i = 0; i < 3; i++)
                r[i] = m[i, 0] * p.x + m[i, 1] * p.y + m[i, 2] * p.z + m[i, 3];
            return r;
        }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size => extents * 2f;

        public void Encapsulate(Vector3 point)
        {
            Vector3 min = center - extents, max = center + extents;
            for (int i = 0; i < 3; i++)
            {
                min[i] = MathF.Min(min[i], point[i]);
                max[i] = MathF.Max(max[i], point[i]);
            }
            center = (min + max) * 0.5f;
            extents = (max - min) * 0.5f;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };
    }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;

        /// <summary>
        /// Does nothing here, since this scene is never unloaded; Unity keeps the object through
        /// scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        /// <summary>
        /// Removes at once and casts to GameObject, so passing a component throws here; Unity
        /// destroys a game object or a component at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => ((GameObject)obj).Remove();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Component =>
            GameObject.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        public static GameObject Instantiate(GameObject original, Transform parent) =>
            Place(original, parent, original.transform.localPosition, original.transform.localRotation);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            Place(original, null, position, rotation);

        private static GameObject Place(GameObject original, Transform parent, Vector3 position, Quaternion rotation)
        {
            var copy = original.Copy();
            copy.name += "(Clone)";
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            copy.Wake();
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new();
        internal readonly List<Component> components = new();
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Scene.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            // Only Awake is run here; Unity also calls OnEnable or OnDisable on the object's
            // behaviours.
            Wake();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is ParticleSystem)
                AddComponent<ParticleSystemRenderer>();
            Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

        // Awake runs once, when a behaviour is first active in the hierarchy.
        internal void Wake()
        {
            foreach (var behaviour in Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => !b.awoken).ToList())
            {
                behaviour.awoken = true;
                behaviour.Call("Awake");
            }
        }

        // Takes this object and its children out of the scene (Destroy, or an asset kept in Resources).
        internal void Remove()
        {
            foreach (var g in Tree())
                Scene.Remove(g);
            transform.SetParent(null, false);
        }

        internal GameObject Copy()
        {
            var copy = new GameObject(name) { layer = layer, activeSelf = activeSelf, hideFlags = hideFlags };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var component in components.Where(c => c is not Transform))
                copy.components.Add(component.CloneFor(copy));
            foreach (var child in transform.children)
                child.gameObject.Copy().transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component CloneFor(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            copy.awoken = copy.started = false;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }

        // Keeps the local pose, as worldPositionStays false does (the only form called).
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Matches direct children by name only; Unity's Find also follows a path of names split by
        /// '/'.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = parent == null ? value : parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
        public Matrix4x4 localToWorldMatrix => parent == null ? Local() : parent.localToWorldMatrix * Local();
        public Matrix4x4 worldToLocalMatrix => parent == null ? LocalInverse() : LocalInverse() * parent.worldToLocalMatrix;

        // Translation × rotation × scale: column j is the rotated axis j times scale j.
        private Matrix4x4 Local()
        {
            var m = new float[4, 4];
            for (int j = 0; j < 3; j++)
            {
                var column = localRotation * Axis(j) * localScale[j];
                for (int i = 0; i < 3; i++)
                    m[i, j] = column[i];
                m[j, 3] = localPosition[j];
            }
            m[3, 3] = 1f;
            return new Matrix4x4(m);
        }

        // Its inverse, scale⁻¹ × rotationᵀ × translation⁻¹: row i is the rotated axis i over scale i.
        private Matrix4x4 LocalInverse()
        {
            var m = new float[4, 4];
            for (int i = 0; i < 3; i++)
            {
                var row = localRotation * Axis(i) * (1f / localScale[i]);
                for (int j = 0; j < 3; j++)
                    m[i, j] = row[j];
                m[i, 3] = -Vector3.Dot(row, localPosition);
            }
            m[3, 3] = 1f;
            return new Matrix4x4(m);
        }

        private static Vector3 Axis(int i)
        {
            var axis = Vector3.zero;
            axis[i] = 1f;
            return axis;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
    }

    public static class Resources
    {
        // Stand-in only: the assets the game ships, by path. They are not in the scene.
        public static readonly Dictionary<string, Object> Assets = new();
        public static T Load<T>(string path) where T : Object => Assets.GetValueOrDefault(path) as T;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices, normals;
        public Vector2[] uv;
        public Color[] colors;
        public int[] triangles;
        public Bounds bounds;

        public void RecalculateBounds()
        {
            bounds = new Bounds(vertices[0], Vector3.zero);
            foreach (var vertex in vertices)
                bounds.Encapsulate(vertex);
        }

        /// <summary>
        /// Empty here, so normals stay as they were set; Unity computes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true, receiveShadows;
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode;
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
    }

    public class Shader : Object
    {
        public bool isSupported => true;
        /// <summary>
        /// Any name gives a shader here, and isSupported is always true; Unity's Find gives null
        /// for a shader it does not have.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        public int renderQueue;
        public Material(Shader shader) { }
        public Material(Material source) { }
        /// <summary>
        /// Always false here; Unity answers true for the properties the material's shader declares.
        /// </summary>
        public bool HasProperty(string property) => false;
        public void SetTexture(string property, Texture2D texture) { }
        public void SetColor(string property, Color color) { }
        public void SetFloat(string property, float value) { }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
        public void SetOverrideTag(string tag, string value) { }
    }

    public class Texture2D : Object
    {
        public TextureWrapMode wrapMode;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        public void SetPixels(Color[] colors) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float range, intensity;
        public LightShadows shadows;
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Only a stored value here: nothing moves the body, where Unity's physics would integrate
        /// it.
        /// </summary>
        public Vector3 velocity;
    }

    public class Collider : Component { }

    public class Gradient
    {
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { }
    }

    public struct GradientColorKey
    {
        public GradientColorKey(Color color, float time) { }
    }

    public struct GradientAlphaKey
    {
        public GradientAlphaKey(float alpha, float time) { }
    }

    public class ParticleSystem : Component
    {
        private bool emitting;
        /// <summary>
        /// main, shape and colorOverLifetime give a new detached struct on each read, so setting
        /// their fields has no effect here, while Unity's module structs write through to the
        /// system; only emission.enabled reaches the system in this stub.
        /// </summary>
        public MainModule main => new();
        public EmissionModule emission => new() { system = this };
        public ShapeModule shape => new();
        public ColorOverLifetimeModule colorOverLifetime => new();

        public struct MainModule
        {
            public bool loop, playOnAwake;
            public float duration;
            public int maxParticles;
            public MinMaxCurve startLifetime, startSpeed, startSize, startRotation, gravityModifier;
            public MinMaxGradient startColor;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public MinMaxCurve rateOverTime;
            public bool enabled { get => system.emitting; set => system.emitting = value; }
        }

        public struct ShapeModule
        {
            public bool enabled;
            public ParticleSystemShapeType shapeType;
            public float radius;
        }

        public struct ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color;
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { }
            public MinMaxCurve(float min, float max) { }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color min, Color max) { }
            public MinMaxGradient(Gradient gradient) { }
        }
    }

    public class AudioClip : Object
    {
        private float seconds;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, seconds = (float)lengthSamples / frequency };
        public bool SetData(float[] data, int offsetSamples) => true;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "\"{0}\" ({1:F2} s)", name, seconds);
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[Speaker] {0} at volume {1:F2}", clip, volumeScale));
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public GUIStyleState normal = new();
    }

    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[Screen] \"{0}\" at ({1:F0}, {2:F0}), {3:F0} x {4:F0} px, font {5}",
                text, position.x, position.y, position.width, position.height, style.fontSize));
    }
}
