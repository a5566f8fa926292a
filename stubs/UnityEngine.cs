// A stand-in for the Unity engine, not the engine: only the members that src/ and example/ call,
// doing their work in a plain .NET program. The host (example/Program.cs) runs the frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies the object with its components and children under parent. A copied component's
        /// field that pointed at a part of the original points at the same part of the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            // The copy keeps the original's name; Unity's Instantiate adds "(Clone)" to it.
            GameObject copy = original.Copy(copies);
            foreach (Component component in copies.Values.OfType<Component>())
            {
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.GetValue(component) is Object part && copies.TryGetValue(part, out Object partCopy))
                    {
                        field.SetValue(component, partCopy);
                    }
                }
            }
            copy.transform.SetParent(parent);
            return copy;
        }

        /// <summary>
        /// The stub only detaches the object from its parent, so it keeps its components and
        /// children; Unity's DestroyImmediate destroys the object, its components and its children
        /// at once.
        /// </summary>
        public static void DestroyImmediate(GameObject obj)
        {
            obj.transform.SetParent(null);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// The stub only sets the flag; Unity also calls OnEnable or OnDisable on the components
        /// whose active state changes.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return Attach(new T());
        }

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal GameObject Copy(Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copies[this] = copy;
            copies[transform] = copy.transform;
            foreach (Component component in components.Where(c => c != transform))
            {
                copies[component] = copy.Attach(component.Clone());
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Copy(copies).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal Component Clone()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            SetParent(parent);
        }
    }

    public class AudioSource : Component
    {
        public bool loop;
        public bool mute;
        public bool playOnAwake;

        // A speaker stand-in: the sound is a line that names its object.
        public void Play()
        {
            Console.WriteLine("sound: " + gameObject.name);
        }
    }

    /// <summary>
    /// Kept in a small text file, a "key=value" a line, in the program's own folder.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly string path = Path.Combine(AppContext.BaseDirectory, "playerprefs.txt");

        public static int GetInt(string key, int defaultValue)
        {
            return Load().TryGetValue(key, out int value) ? value : defaultValue;
        }

        /// <summary>
        /// The stub writes the file at once on every call; Unity keeps changes in memory and writes
        /// them to disk when the application quits or PlayerPrefs.Save is called.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            var prefs = Load();
            prefs[key] = value;
            Store(prefs);
        }

        public static void DeleteKey(string key)
        {
            var prefs = Load();
            prefs.Remove(key);
            Store(prefs);
        }

        public static void DeleteAll()
        {
            Store(new Dictionary<string, int>());
        }

        private static Dictionary<string, int> Load()
        {
            if (!File.Exists(path)) return new Dictionary<string, int>();
            return File.ReadAllLines(path).Select(line => line.Split('='))
                .ToDictionary(pair => pair[0], pair => int.Parse(pair[1]));
        }

        private static void Store(Dictionary<string, int> prefs)
        {
            File.WriteAllLines(path, prefs.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public enum KeyCode
    {
        Return,
        Space
    }

    public static class Input
    {
        // The key that the host pressed in this frame.
        public static KeyCode? keyDown;

        public static bool GetKeyDown(KeyCode key)
        {
            return keyDown == key;
        }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public enum FullScreenMode
    {
        FullScreenWindow,
        Windowed
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// A 1920x1080 display; the player starts in a 1024x768 window.
    /// </summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.Windowed;
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        /// <summary>
        /// The stub takes effect at once, so width and height read right after the call already
        /// give the new size; Unity applies a resolution change only when the current frame has
        /// finished.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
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
    }

    public static class Application
    {
        // The host ends its frame loop when this is raised.
        public static event Action quitting;

        public static void Quit()
        {
            quitting?.Invoke();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
    }

    public class Text : Graphic
    {
        public string text;
    }

    public class Button : Component
    {
        public bool interactable = true;
    }

    public class InputField : Component
    {
        public string text = "";
        public Graphic placeholder;
    }
}
