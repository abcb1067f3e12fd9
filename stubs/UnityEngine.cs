// Stand-in for the Unity engine, which no registry serves: only the members the game's scripts
// call, plus what the start needs to build the scene and run its frames. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies the object with its children and components, field values included; references
        /// into the copied objects are pointed at their copies.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copies = new Dictionary<object, object>();
            GameObject clone = original.Copy(null, copies);
            foreach (Component copy in copies.Values.OfType<Component>())
            {
                copy.Remap(copies);
            }
            GameObject.roots.Add(clone);
            return clone;
        }

        /// <summary>
        /// Takes the object and its children out of the scene and out of the frames.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            // Unlike Unity, which destroys an object only after the current Update loop, this
            // takes it out of the hierarchy at once.
            if (obj.transform.parent == null)
                GameObject.roots.Remove(obj);
            else
                obj.transform.parent.children.Remove(obj.transform);
            obj.Kill();
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> roots = new List<GameObject>();
        public Transform transform;
        public bool activeSelf = true;
        internal bool destroyed;
        internal List<Component> components = new List<Component>();

        private GameObject()
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            roots.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // This only sets the flag: Unity also calls OnEnable or OnDisable on the object's
            // scripts, and this stub calls neither.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        /// <summary>
        /// Every component of every active object in the scene, parents before children.
        /// </summary>
        internal static List<Component> Active()
        {
            var found = new List<Component>();
            foreach (GameObject root in roots)
                root.Collect(found);
            return found;
        }

        private void Collect(List<Component> found)
        {
            if (!activeSelf)
                return;
            found.AddRange(components);
            foreach (Transform child in transform.children)
                child.gameObject.Collect(found);
        }

        internal GameObject Copy(Transform parent, Dictionary<object, object> copies)
        {
            var copy = new GameObject { name = name, activeSelf = activeSelf };
            copies[this] = copy;
            foreach (Component component in components)
            {
                Component duplicate = component.Clone();
                duplicate.gameObject = copy;
                copy.components.Add(duplicate);
                copies[component] = duplicate;
            }
            copy.transform = (Transform)copies[transform];
            copy.transform.parent = parent;
            copy.transform.children = new List<Transform>();
            foreach (Transform child in transform.children)
                copy.transform.children.Add(child.gameObject.Copy(copy.transform, copies).transform);
            return copy;
        }

        internal void Kill()
        {
            destroyed = true;
            foreach (Transform child in transform.children)
                child.gameObject.Kill();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        internal Component Clone()
        {
            Component copy = (Component)MemberwiseClone();
            if (copy is MonoBehaviour behaviour)
                behaviour.started = false;
            return copy;
        }

        internal void Remap(Dictionary<object, object> copies)
        {
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(this);
                    if (value is Object && copies.TryGetValue(value, out object copy))
                        field.SetValue(this, copy);
                }
            }
        }
    }

    public class Transform : Component
    {
        public Transform parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        private Vector3 angles;

        public Vector3 position
        {
            // A world position here is the parent's position plus localPosition, ignoring the
            // parent's rotation and scale, which Unity applies.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        /// <summary>
        /// Read back between 0 and 360 degrees, as the engine gives it.
        /// </summary>
        public Vector3 eulerAngles
        {
            get { return angles; }
            set { angles = new Vector3(value.x, value.y, ((value.z % 360) + 360) % 360); }
        }

        public void Rotate(Vector3 by)
        {
            eulerAngles = angles + by;
        }

        /// <summary>
        /// A child by name, inactive ones too.
        /// </summary>
        public Transform Find(string name)
        {
            // This matches a direct child's name only; Unity's Find also takes a path such as
            // "a/b".
            return children.FirstOrDefault(child => child.gameObject.name == name);
        }

        /// <summary>
        /// Moves a new object of the scene under a parent, keeping its local position.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            // Unity's SetParent keeps the world position by default and accepts null; this keeps
            // localPosition, throws on a null parent and leaves an earlier parent's child list as
            // it was.
            GameObject.roots.Remove(gameObject);
            parent = newParent;
            parent.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        private static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        /// <summary>
        /// Calls the script's own Start or Update; what it throws is written to stderr and the
        /// frame goes on.
        /// </summary>
        internal void Call(string method)
        {
            if (!methods.TryGetValue((GetType(), method), out MethodInfo info))
            {
                info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                methods[(GetType(), method)] = info;
            }
            try
            {
                info?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    /// <summary>
    /// What the start uses to run the game: a new scene, and one frame at a time.
    /// </summary>
    public static class Engine
    {
        public static void NewScene()
        {
            GameObject.roots.Clear();
            Input.held.Clear();
            Input.EndFrame();
            Input.mousePosition = new Vector3(0, 0, 0);
            SceneManagement.SceneManager.loadedScene = null;
        }

        /// <summary>
        /// Start once for each new component, Update for each component of an active object, then
        /// the physics.
        /// </summary>
        public static void Frame(float time)
        {
            Time.deltaTime = time;
            List<MonoBehaviour> behaviours = GameObject.Active().OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.gameObject.activeInHierarchy)
                    behaviour.Call("Update");
            }
            Rigidbody2D.Simulate(time);
            Input.EndFrame();
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y); }
        }

        public Vector2 normalized
        {
            get { return magnitude > 0 ? this * (1 / magnitude) : this; }
        }

        public static Vector2 operator *(Vector2 v, float f)
        {
            return new Vector2(v.x * f, v.y * f);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static float Atan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        public static float Range(float min, float max)
        {
            // NextDouble stays below 1, so max is never returned, whereas Unity's float Range can
            // return max.
            return min + (float)generator.NextDouble() * (max - min);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Application
    {
        /// <summary>
        /// Set by the start (or a test): the folder the game keeps its files in.
        /// </summary>
        public static string dataPath;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Holds what the start sets for the frame: the names of the keys and mouse buttons held
    /// ("mouse0", "mouse1") and the mouse position.
    /// </summary>
    public static class Input
    {
        public static HashSet<string> held = new HashSet<string>();
        public static Vector3 mousePosition;
        private static HashSet<string> before = new HashSet<string>();

        public static bool GetKey(string name)
        {
            return held.Contains(name);
        }

        public static bool GetKeyDown(string name)
        {
            return held.Contains(name) && !before.Contains(name);
        }

        public static bool GetMouseButton(int button)
        {
            return held.Contains("mouse" + button);
        }

        internal static void EndFrame()
        {
            before = new HashSet<string>(held);
        }
    }

    public class Camera : Component
    {
        public static Camera main;

        /// <summary>
        /// Reads the screen point as world units from the camera's position.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            // Unity maps screen pixels through the camera's projection; here the point is only
            // added to the camera's x and y, so mousePosition acts as a world offset, and z passes
            // through unchanged.
            return new Vector3(transform.position.x + point.x, transform.position.y + point.y, point.z);
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public static class Resources
    {
        private static Dictionary<string, Sprite[]> loaded = new Dictionary<string, Sprite[]>();

        /// <summary>
        /// One Sprite per file of Resources/path beside the build, in name order.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            if (!loaded.TryGetValue(path, out Sprite[] sprites))
            {
                sprites = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", path))
                    .OrderBy(file => file, StringComparer.Ordinal)
                    .Select(file => new Sprite { name = Path.GetFileNameWithoutExtension(file) }).ToArray();
                loaded[path] = sprites;
            }
            return sprites.Cast<T>().ToArray();
        }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// Writes each sound it plays to standard output.
    /// </summary>
    public class AudioSource : Component
    {
        public AudioClip clip;

        public void Play()
        {
            Console.WriteLine("sound: " + clip.name);
        }

        public void PlayOneShot(AudioClip sound, float volume)
        {
            // The volume is ignored, where Unity scales the one-shot by it.
            Console.WriteLine("sound: " + sound.name);
        }
    }
}
