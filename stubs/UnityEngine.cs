// Stand-in for the Unity engine (the host; not rebuilt): the types and members that the game calls,
// with no rendering and no physics but box triggers. Runtime is the host's part of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    // Only the Euler angles are kept; RotateAround does the real turn.
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion identity => new Quaternion();
    }

    public class Component
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        internal bool _started;

        public void StartCoroutine(System.Collections.IEnumerator routine)
        {
            Runtime.StartCoroutine(this, routine);
        }
    }

    // Positions are world positions; a parent only groups its children for Find and GetChild.
    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 eulerAngles;
        private List<Transform> _children = new List<Transform>();

        public Quaternion rotation
        {
            get => new Quaternion { eulerAngles = eulerAngles };
            set => eulerAngles = value.eulerAngles;
        }

        public Quaternion localRotation
        {
            get => rotation;
            set => rotation = value;
        }

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// Only direct children are matched by name, while Unity's Find also takes a path such as
        /// "a/b".
        /// </summary>
        public Transform Find(string name) => _children.Find(t => t.gameObject.name == name);

        public void SetParent(Transform parent)
        {
            // The child is not taken out of an earlier parent's list, whereas Unity moves it out
            // of the old parent.
            parent._children.Add(this);
        }

        public void Rotate(Vector3 eulers)
        {
            // Here the Euler angles are only summed per axis, while Unity composes the turn as a
            // rotation about the object's own axes.
            eulerAngles = eulerAngles + eulers;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            N.Quaternion turn = N.Quaternion.CreateFromAxisAngle(new N.Vector3(axis.x, axis.y, axis.z), angle * MathF.PI / 180f);
            N.Vector3 p = N.Vector3.Transform(new N.Vector3(position.x - point.x, position.y - point.y, position.z - point.z), turn);
            position = point + new Vector3(p.X, p.Y, p.Z);
            Rotate(axis * angle);
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public class Mesh
    {
        public string name;

        public Mesh(string name)
        {
            this.name = name;
        }
    }

    public class Material
    {
        public string name;

        public Material(string name)
        {
            this.name = name;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class GameObject
    {
        public string name;
        public Transform transform;
        internal List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            Runtime._objects.Add(this);
        }

        public bool activeSelf => _active;

        public void SetActive(bool value)
        {
            _active = value;
        }

        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            Runtime.Call(component, "Awake");
            return component;
        }

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            _components.Add(component);
            return component;
        }

        public static GameObject Find(string name) => Runtime._objects.Find(o => o._active && o.name == name);

        // Copies the prefab's components (all but its transform), then wakes them.
        public static GameObject Instantiate(GameObject prefab)
        {
            // The copy's transform starts at zero with no children, and each component is a
            // shallow memberwise copy; Unity also copies the prefab's position, rotation and child
            // objects.
            GameObject obj = new GameObject(prefab.name);
            foreach (Component component in prefab._components.Skip(1))
            {
                obj.Attach(component.Clone());
            }
            obj._components.ForEach(c => Runtime.Call(c, "Awake"));
            return obj;
        }
    }

    public static class Resources
    {
        internal static Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        // A registered prefab; art is missing here, so a blank Mesh or Material named after the path.
        public static T Load<T>(string path) where T : class
        {
            if (_prefabs.TryGetValue(path, out GameObject prefab))
            {
                return prefab as T;
            }
            return typeof(T) == typeof(GameObject) ? null : (T)Activator.CreateInstance(typeof(T), path);
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1f;
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed)
        {
            _random = new System.Random(seed);
        }

        public static int Range(int min, int max) => _random.Next(min, max);

        public static float Range(float min, float max) => min + (float)_random.NextDouble() * (max - min);

        public static float value => (float)_random.NextDouble();
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _prefs;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Prefs => _prefs ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static bool HasKey(string key) => Prefs.ContainsKey(key);

        public static string GetString(string key, string defaultValue = "") => Prefs.GetValueOrDefault(key, defaultValue);

        public static int GetInt(string key, int defaultValue = 0) => HasKey(key) ? int.Parse(Prefs[key]) : defaultValue;

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            // Each change is written to the file at once, while Unity keeps changes in memory
            // until PlayerPrefs.Save or quitting.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }
    }

    public enum RuntimePlatform
    {
        Android,
        IPhonePlayer,
        WindowsEditor
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.Android;

        public static string persistentDataPath =>
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
                ?? Path.Combine(AppContext.BaseDirectory, "data")).FullName;
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class HideInInspector : Attribute
    {
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
