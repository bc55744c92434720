// Stand-in for the Unity engine: a scene of boxes, vector math, key input and MonoBehaviour calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Only letters exist here, numbered from 1 for A, whereas Unity's KeyCode holds many more keys
    /// and gives A the value 97.
    /// </summary>
    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public static class Input
    {
        /// <summary>
        /// Key state comes from this set, which callers fill and clear around each tick, not from
        /// the keyboard as in Unity.
        /// </summary>
        public static readonly HashSet<KeyCode> KeysDownThisFrame = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => KeysDownThisFrame.Contains(key);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => default;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public record struct Quaternion(float x, float y, float z, float w)
    {
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion Euler(float x, float y, float z) => Axis(0f, 1f, 0f, y) * Axis(1f, 0f, 0f, x) * Axis(0f, 0f, 1f, z);
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        private static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            float half = degrees * MathF.PI / 360f;
            return new Quaternion(ax * MathF.Sin(half), ay * MathF.Sin(half), az * MathF.Sin(half), MathF.Cos(half));
        }

        public Vector3 eulerAngles => new Vector3(
            Degrees(MathF.Asin(Math.Clamp(-2f * (y * z - w * x), -1f, 1f))),
            Degrees(MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y))),
            Degrees(MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z))));

        private static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0f) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public record struct Bounds(Vector3 center, Vector3 size)
    {
        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;

        public void Encapsulate(Bounds other)
        {
            Vector3 lo = new Vector3(Math.Min(min.x, other.min.x), Math.Min(min.y, other.min.y), Math.Min(min.z, other.min.z));
            Vector3 hi = new Vector3(Math.Max(max.x, other.max.x), Math.Max(max.y, other.max.y), Math.Max(max.z, other.max.z));
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }
    }

    public record struct Ray(Vector3 origin, Vector3 direction);

    public record struct RaycastHit(Collider collider, Vector3 point);

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
        public Vector3 TransformPoint(Vector3 local) => position + rotation * local;
    }

    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { layer = original.layer };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (Component component in original.components)
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.SendMessage("Awake");
            return copy;
        }

        /// <summary>
        /// Only world GameObjects are removed, at once and with OnDestroy sent immediately; Unity
        /// also destroys components and defers destruction until after the current update.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go && GameObject.world.Remove(go)) go.SendMessage("OnDestroy");
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.world.SelectMany(go => go.components.Prepend<Object>(go)).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> world = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, bool inWorld = true)
        {
            this.name = name;
            if (inWorld) world.Add(this);
        }

        public int layer;
        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Looks only on this object, not up the parent chain as Unity does.
        /// </summary>
        public T GetComponentInParent<T>() where T : Component => GetComponent<T>();
        public T[] GetComponentsInChildren<T>() where T : Component => components.OfType<T>().ToArray();

        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray()) Call(component, methodName);
        }

        private static void Call(Component component, string methodName) =>
            component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(component, null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component { }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public void WakeUp() { }
    }

    /// <summary>
    /// Unity's Collider is abstract and has no size; here every collider is a box, as a BoxCollider
    /// would be.
    /// </summary>
    public class Collider : Component
    {
        public Vector3 size;
        public bool isTrigger;

        public Bounds bounds => Enumerable.Range(0, 8)
            .Select(i => new Bounds(transform.TransformPoint(new Vector3(size.x * ((i & 1) - 0.5f), size.y * ((i >> 1 & 1) - 0.5f), size.z * ((i >> 2 & 1) - 0.5f))), Vector3.zero))
            .Aggregate((box, corner) => { box.Encapsulate(corner); return box; });
    }

    public static class LayerMask
    {
        private static readonly string[] Layers = { "Default", "piece", "item", "viewblock", "vehicle" };
        public static int NameToLayer(string layerName) => Array.IndexOf(Layers, layerName);
        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
    }

    public static class Physics
    {
        public static void SyncTransforms() { }

        private static IEnumerable<Collider> CollidersOn(int layerMask) =>
            Object.FindObjectsOfType<Collider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0);

        /// <summary>
        /// Tests each collider's world-aligned bounding box rather than its rotated shape. A ray
        /// starting inside a box hits it at the origin, while Unity ignores colliders that a ray
        /// starts in.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = maxDistance;
            foreach (Collider collider in CollidersOn(layerMask))
            {
                Bounds b = collider.bounds;
                float enter = 0f, exit = float.MaxValue;
                for (int axis = 0; axis < 3; axis++)
                {
                    float t1 = (b.min[axis] - ray.origin[axis]) / ray.direction[axis];
                    float t2 = (b.max[axis] - ray.origin[axis]) / ray.direction[axis];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter <= exit && enter <= nearest)
                {
                    nearest = enter;
                    hitInfo = new RaycastHit(collider, ray.origin + ray.direction * enter);
                }
            }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            CollidersOn(layerMask).Where(c =>
            {
                Bounds b = c.bounds;
                Vector3 closest = new Vector3(Math.Clamp(position.x, b.min.x, b.max.x), Math.Clamp(position.y, b.min.y, b.max.y), Math.Clamp(position.z, b.min.z, b.max.z));
                return (closest - position).magnitude <= radius;
            }).ToArray();
    }
}
