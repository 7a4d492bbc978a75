// Stand-in for the Unity engine (UnityEngine, UnityEngine.Animations): a plain object model, with no renderer,
// physics or sound. GameObjects form a Transform hierarchy and carry plain C# components; MonoBehaviour.RunFrame
// plays one frame. Positions add up through the parents; rotations are kept but not composed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A plain object model that stands in for the engine. Every GameObject made with the public
    /// constructor joins one scene list, and Transforms link them into a tree. Instantiate and
    /// AssetBundle.LoadAsset build objects through the same attach path, so each component's Awake
    /// runs as it is attached.
    /// </summary>
    public class Object
    {
        private string _name;
        public virtual string name { get => _name; set => _name = value; }

        /// <summary>
        /// True for any non-null reference here; Unity's operator also gives false for an object
        /// that has been destroyed.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null;

        public static GameObject Instantiate(GameObject original) => original.Copy(null, original.name + "(Clone)");

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            GameObject copy = original.Copy(parent, original.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>The active components of type T on the objects of the scene (not on bundle assets).</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal Object ShallowCopy() => (Object)MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new();
        internal readonly List<Component> components = new();
        private bool activeSelf = true;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            if (inScene) scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Creates the component, attaches it and runs its Awake, public or not, as Unity does.</summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            // Awake runs here even when the object or a parent is inactive; Unity holds it back
            // until the object first becomes active.
            component.Call("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                found.AddRange(g.components.OfType<T>());
                foreach (Transform child in g.transform) Walk(child.gameObject);
            }
            Walk(this);
            return found.ToArray();
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>A copy of this object with its children and components (each copied field by field).</summary>
        internal GameObject Copy(Transform parent, string copyName)
        {
            var copy = new GameObject(copyName) { activeSelf = activeSelf };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            // Each component is copied field by field, so a field that refers to a part or list of
            // the original still refers to the original; Unity's Instantiate points references
            // inside the copied hierarchy at the copies.
            foreach (Component component in components.Skip(1)) copy.Attach((Component)component.ShallowCopy()).Call("Awake");
            foreach (Transform child in transform) child.gameObject.Copy(copy.transform, child.name);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T found) return found;
            return default;
        }

        /// <summary>Runs the engine message of that name (Awake, Update), public or not, if the component has one.</summary>
        internal void Call(string message)
        {
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private readonly List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent => _parent;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        /// <summary>
        /// A root object gives 0 here; Unity gives its index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            _parent.children.Remove(this);
            _parent.children.Insert(Math.Min(index, _parent.children.Count), this);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Quaternion rotation { get => localRotation; set => localRotation = value; }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly List<IEnumerator> coroutines = new();

        /// <summary>Runs the routine to its first yield; RunFrame resumes it.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add(routine);
        }

        /// <summary>
        /// Stand-in only, the engine's loop: one frame runs Update on each enabled MonoBehaviour of the active scene
        /// objects, then each running coroutine one step (a WaitUntil holds it until its condition is true).
        /// </summary>
        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>())
                if (behaviour.enabled) behaviour.Call("Update");
            foreach (IEnumerator routine in coroutines.ToList())
                if (!(routine.Current is WaitUntil wait && !wait.predicate()) && !routine.MoveNext()) coroutines.Remove(routine);
        }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    /// <summary>
    /// Reads the placeholder bundle: a text list, one asset a line, "name: what it carries" (component or
    /// ScriptableObject type names). No art.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private readonly Dictionary<string, string[]> contents = new();
        private readonly Dictionary<string, Object> loaded = new();

        /// <summary>Null for a file it cannot read, or one that lists no asset.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            try
            {
                foreach (string line in File.ReadAllLines(path).Where(l => !l.StartsWith('#') && l.Contains(':')))
                {
                    string[] parts = line.Split(':', 2);
                    bundle.contents[parts[0].Trim()] = parts[1].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return null;
            }
            return bundle.contents.Count > 0 ? bundle : null;
        }

        /// <summary>Makes the listed asset on its first load, named as asked; the same object on every call.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!loaded.TryGetValue(name, out Object asset) && contents.TryGetValue(name, out string[] carried))
            {
                Type[] types = carried.Select(n => typeof(AssetBundle).Assembly.GetTypes().Single(t => t.Name == n)).ToArray();
                if (typeof(ScriptableObject).IsAssignableFrom(types[0]))
                {
                    asset = (Object)Activator.CreateInstance(types[0]);
                    asset.name = name;
                }
                else
                {
                    var prefab = new GameObject(name, false);
                    // Awake runs on the prefab's components as they are added; Unity does not run
                    // Awake on a prefab asset loaded from a bundle.
                    foreach (Type type in types) prefab.AddComponent(type);
                    asset = prefab;
                }
                loaded[name] = asset;
            }
            return asset as T;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new();

        /// <summary>The shader of that name; every name the game uses exists here.</summary>
        public static Shader Find(string name) => shaders.TryGetValue(name, out Shader shader) ? shader : shaders[name] = new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new();
        public Shader shader;

        public Material(Shader shader) => this.shader = shader;

        public bool HasProperty(string name) => properties.ContainsKey(name);
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => (Color)properties[name];
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out object value) ? value as Texture : null;
    }

    public class Renderer : Component
    {
        /// <summary>
        /// Reading materials gives this array itself; Unity's getter hands back copies of the
        /// renderer's materials.
        /// </summary>
        public Material[] materials = Array.Empty<Material>();
    }

    public class Animator : Behaviour { }

    public sealed class ParticleSystem : Component
    {
        private bool playing = true; // plays on awake, Unity's default
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
    }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes a PNG's size from its header; the pixels are not decoded (no renderer here).</summary>
        public bool LoadImage(byte[] data)
        {
            // Only a PNG is accepted here; data Unity also loads, such as a JPEG, gives false.
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Trilinear }
    public enum TextureWrapMode { Clamp }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new() { w = 1f };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new(1f, 0f, 0f, 1f);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
    }

    public static class Random
    {
        private static readonly System.Random generator = new();
        public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;
        /// <summary>
        /// NextDouble stays below 1, so the result never quite reaches maxInclusive, which Unity's
        /// float Range can return.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Application
    {
        public static bool isEditor => false;
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform;
        public float weight;
    }

    public sealed class ParentConstraint : Behaviour
    {
        private List<ConstraintSource> sources = new();
        public Vector3 translationAtRest;

        public ConstraintSource GetSource(int index) => sources[index];

        public void SetSource(int index, ConstraintSource source)
        {
            // A new list each time, so a copy never shares its sources with the prefab it was cloned from.
            var changed = new List<ConstraintSource>(sources);
            while (changed.Count <= index) changed.Add(default);
            changed[index] = source;
            sources = changed;
        }
    }
}
