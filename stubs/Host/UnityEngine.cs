// Stand-in for the Unity engine (UnityEngine): plain objects, components and textures, with just
// enough state that the plug-in's code runs and its results can be read. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Only a GameObject can be copied here. Given a component, the cast gives null and the
        /// copy fails, whereas Unity clones the component's whole object and returns the copy's
        /// component.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject copy = CopyObject(original as GameObject);
            copy.transform.SetParent(parent, false);
            return copy as T;
        }

        static GameObject CopyObject(GameObject original)
        {
            // The copy keeps the original's name, where Unity appends "(Clone)". Its components
            // get no Awake or OnEnable, which Unity would send.
            GameObject copy = new GameObject(original.name);
            copy.activeSelf = original.activeSelf;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
                copy.Attach(component.CopyFor(copy));
            foreach (Transform child in original.transform.children.ToList())
                CopyObject(child.gameObject).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class GameObject : Object
    {
        // every object made since the host's boot, so that Find and Singleton can see them
        internal static List<GameObject> live = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            live.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            // Only a switch to active sends a message. Deactivating sends no OnDisable, unlike
            // Unity.
            if (!wasActive && activeInHierarchy) Enable(this);
        }

        static void Enable(GameObject gameObject)
        {
            // OnEnable goes to every component, including behaviours whose enabled is false, which
            // Unity skips.
            foreach (Component component in gameObject.components.ToList()) Component.Call(component, "OnEnable");
            foreach (Transform child in gameObject.transform.children.ToList())
                if (child.gameObject.activeSelf) Enable(child.gameObject);
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            Attach(component);
            Component.Call(component, "Awake");
            if (activeInHierarchy)
            {
                Component.Call(component, "OnEnable");
                // Start runs at once here, while Unity defers it until just before the component's
                // first frame update.
                Component.Call(component, "Start");
            }
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => live.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        internal Component CopyFor(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }

        // the engine finds these messages by name, public or private
        internal static void Call(Component component, string message)
        {
            MethodInfo method = null;
            for (Type type = component.GetType(); type != null && method == null; type = type.BaseType)
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Coroutine { }

    public class MonoBehaviour : Behaviour
    {
        // coroutines run to their end at once; a yielded IEnumerator runs nested
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
                if (routine.Current is IEnumerator nested) StartCoroutine(nested);
            return new Coroutine();
        }

        public static void print(object message) => Console.WriteLine(message);
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 position { get; set; }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        /// <summary>
        /// worldPositionStays is ignored and position is never recomputed, whereas Unity keeps the
        /// world position when it is true.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.children.FirstOrDefault(c => c.gameObject.name == part);
                if (found == null) return null;
            }
            return found;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 back => new Vector3(0f, 0f, -1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Math.Max(0f, Math.Min(1f, t));
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        static byte ToByte(float f) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public class AnimationCurve { }

    public enum FilterMode { Point }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public int width { get; }
        public int height { get; }
        // bottom row first, as the engine keeps them
        internal Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class SkinnedMeshRenderer : Component
    {
        public Material[] materials { get; set; } = new Material[0];
    }

    public class SpriteRenderer : Component
    {
        public Color color { get; set; }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }
        public Vector3 size { get; set; }
    }

    // the runner does not wait: by the time a coroutine yields one, its condition holds
    public class WaitUntil
    {
        public WaitUntil(Func<bool> predicate) { }
    }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds) { }
    }

    public static class Resources
    {
        /// <summary>
        /// Only the text after the last slash counts: it is matched against the loaded cards'
        /// names, ignoring case, so the folders in the path play no part. Unity loads the asset at
        /// the exact path.
        /// </summary>
        public static T Load<T>(string path) where T : class
        {
            if (path == "prefabs/gbcui/pixelselectionborder")
            {
                GameObject prefab = new GameObject("PixelSelectionBorder");
                prefab.AddComponent<SpriteRenderer>();
                return prefab as T;
            }
            string cardName = path.Substring(path.LastIndexOf('/') + 1);
            return DiskCardGame.CardLoader.gameCards.FirstOrDefault(c => c.name.Equals(cardName, StringComparison.OrdinalIgnoreCase)) as T;
        }
    }
}
