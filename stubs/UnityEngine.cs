// A plain stand-in for the Unity engine, which cannot run here: only the members that the mod and
// the example call. Vector and matrix math is real; StandInEngine.RunFrame plays the engine's frame.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float magnitude => Magnitude(this);
        // As in Unity, a vector too short to normalize gives zero.
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : new Vector3();

        public static float Magnitude(Vector3 v) => (float)System.Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Unity's order: z, then x, then y, which is System.Numerics' roll, pitch, yaw.
        public static Quaternion Euler(float x, float y, float z)
        {
            var q = N.Quaternion.CreateFromYawPitchRoll(y * (float)System.Math.PI / 180, x * (float)System.Math.PI / 180, z * (float)System.Math.PI / 180);
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        internal N.Quaternion ToNumerics() => new N.Quaternion(x, y, z, w);
    }

    public struct Matrix4x4
    {
        // Held transposed, in System.Numerics' row-vector form, so Unity's a * b is b * a here.
        private N.Matrix4x4 m;

        private Matrix4x4(N.Matrix4x4 m) { this.m = m; }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4(N.Matrix4x4.CreateScale(s.x, s.y, s.z)
            * N.Matrix4x4.CreateFromQuaternion(q.ToNumerics()) * N.Matrix4x4.CreateTranslation(pos.x, pos.y, pos.z));
        public static Matrix4x4 Rotate(Quaternion q) => new Matrix4x4(N.Matrix4x4.CreateFromQuaternion(q.ToNumerics()));
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.m * a.m);

        public Vector3 MultiplyPoint(Vector3 p)
        {
            var v = N.Vector4.Transform(new N.Vector4(p.x, p.y, p.z, 1), m);
            return new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
        }
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color black => new Color(0, 0, 0, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color cyan => new Color(0, 1, 1, 1);
        public static Color magenta => new Color(1, 0, 1, 1);
        public static Color white => new Color(1, 1, 1, 1);
        public static Color clear => new Color(0, 0, 0, 0);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Object
    {
        // Every component added so far, in the order it was added.
        internal static readonly List<Component> live = new List<Component>();

        /// <summary>
        /// Unlike Unity, only components are listed, never GameObjects, and nothing is ever removed
        /// from live, so every component added so far counts.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        public string name;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // Unlike Unity, no Awake or OnEnable is called here; the component is only built,
            // linked to this object and added to live.
            var component = new T { gameObject = this };
            live.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var component in live.OfType<T>())
                    if ((component as Component).transform == t)
                        return component;
            return default;
        }

        public T[] GetComponentsInChildren<T>() => live.OfType<T>().Where(component => {
            for (var t = (component as Component).transform; t != null; t = t.parent)
                if (t == transform)
                    return true;
            return false;
        }).ToArray();
    }

    // World position and rotation are kept as they are set; the parent only links the hierarchy.
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent;

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, localScale);

        public Vector3 TransformPoint(Vector3 point) => localToWorldMatrix.MultiplyPoint(point);
    }

    public class MonoBehaviour : Component { }

    public class Collider : Component { }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public class Mesh
    {
        private Vector3[] vertexArray = new Vector3[0];
        private int[] triangleArray = new int[0];

        public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = (Vector3[])value.Clone(); }
        public int[] triangles { get => (int[])triangleArray.Clone(); set => triangleArray = (int[])value.Clone(); }
    }

    public class Renderer : Component
    {
        public Material material = new Material(Shader.Find("Standard"));
    }

    public class Shader
    {
        /// <summary>
        /// Always gives a new shader, whatever the name; Unity gives null for a name it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader();
    }

    public class Material
    {
        public Color color = Color.white;

        public Material(Shader shader) { }

        /// <summary>
        /// Does nothing and always reports success, unlike Unity, which sets up the material's pass
        /// for rendering.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed height, unlike Unity, which reports the real screen or window height.
        /// </summary>
        public static int height = 1080;
    }

    public class Camera
    {
        /// <summary>
        /// Always the same camera here; Unity gives the first enabled camera tagged MainCamera, or
        /// null if there is none.
        /// </summary>
        public static Camera main { get; } = new Camera();

        // There is no screen here, so the point is returned as it is.
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public static class GL
    {
        public const int LINES = 1;
        // The segments drawn in the last frame, each in the colour that was current.
        public static readonly List<(UnityEngine.Color color, Vector3 from, Vector3 to)> lines = new List<(UnityEngine.Color, Vector3, Vector3)>();
        private static UnityEngine.Color current = UnityEngine.Color.white;
        private static Vector3? pending;

        /// <summary>
        /// The mode is ignored: vertices are always paired into line segments, whereas Unity also
        /// draws triangles, quads and strips.
        /// </summary>
        public static void Begin(int mode) { pending = null; }
        public static void End() { pending = null; }
        public static void Color(UnityEngine.Color color) { current = color; }

        public static void Vertex(Vector3 v)
        {
            if (pending == null) {
                pending = v;
                return;
            }
            lines.Add((current, pending.Value, v));
            pending = null;
        }
    }

    public static class GUI
    {
        // The labels drawn in the last frame.
        public static readonly List<(Rect position, string text)> labels = new List<(Rect, string)>();

        public static void Label(Rect position, string text) { labels.Add((position, text)); }
    }

    public static class StandInEngine
    {
        // Runs one frame as the engine would: Update on each behaviour, then OnRenderObject, then OnGUI.
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            GL.lines.Clear();
            GUI.labels.Clear();
            foreach (string message in new[] { "Update", "OnRenderObject", "OnGUI" })
                foreach (var behaviour in Object.live.OfType<MonoBehaviour>().ToList())
                    behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?.Invoke(behaviour, null);
        }
    }
}
