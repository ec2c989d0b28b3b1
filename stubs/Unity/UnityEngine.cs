// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): only the members the game calls.
// One scene, never unloaded; PlayerPrefs keeps its values in a JSON file (PLAYERPREFS_PATH, by default playerprefs.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> liveObjects = new List<Object>();

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static Object FindObjectOfType(Type type)
        {
            // Returns the first added component of the type whatever its object's active state,
            // unlike Unity, which skips inactive objects.
            return liveObjects.Find(type.IsInstanceOfType);
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class GameObject : Object
    {
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T { gameObject = this };
            liveObjects.Add(component);
            // Awake runs at once even on an inactive object, where Unity waits until the object is
            // activated.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public class WWWForm
    {
        private readonly List<string> fields = new List<string>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); }
        }
    }

    public static class PlayerPrefs
    {
        static string path
        {
            get { return Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ?? "playerprefs.json"; }
        }

        static Dictionary<string, string> load()
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return load().TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> values = load();
            values[key] = value;
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }

        public static int GetInt(string key)
        {
            return int.Parse(GetString(key, "0"));
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        // Each Set is written at once.
        public static void Save()
        {
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }
}
