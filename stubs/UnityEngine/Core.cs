/*
 * Stand-in for the Unity engine (UnityEngine): logging, PlayerPrefs kept in memory, JsonUtility on
 * Newtonsoft.Json with Unity's field rule, Resources read from Resources/<path>.json beside the
 * program, and the small value types, assets and components that the project's scripts use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> store = new Dictionary<string, object>();

        private static Dictionary<string, object> values
        {
            get
            {
                Host.CheckMainThread("PlayerPrefs");
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out object value) && value is int i ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out object value) && value is string s ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
        }

        public static void DeleteAll()
        {
            values.Clear();
        }

        /// <summary>
        /// Does nothing here, and no value outlives the process, unlike Unity, which writes
        /// PlayerPrefs to disk so they last between runs.
        /// </summary>
        public static void Save()
        {
        }
    }

    /// <summary>
    /// Unity's rule: public and [SerializeField] fields, no properties; a field of a class type, or
    /// an array or list of one, only if that class is [Serializable].
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        private class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && IsSerialized(f.FieldType))
                    .ToList<MemberInfo>();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            private static bool IsSerialized(Type type)
            {
                if (type.IsArray)
                {
                    return IsSerialized(type.GetElementType());
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsSerialized(type.GetGenericArguments()[0]);
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsDefined(typeof(SerializableAttribute), false);
            }
        }
    }

    /// <summary>
    /// Reads Resources/&lt;path&gt;.json beside the program: a ScriptableObject's fields, or for a
    /// GameObject a tree {name, components: {type name: {field: value}}, children: [...]} where a
    /// reference field names an object of the tree by its path ("" for the root). A loaded
    /// GameObject sits under an inactive holder, so it never wakes.
    /// </summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            if (!Host.resources.TryGetValue(path, out Object asset))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
                if (!File.Exists(file))
                {
                    return null;
                }
                string json = File.ReadAllText(file);
                if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
                {
                    asset = (Object)Activator.CreateInstance(typeof(T), true);
                    JsonUtility.FromJsonOverwrite(json, asset);
                }
                else
                {
                    var holder = new GameObject("Resources");
                    holder.SetActive(false);
                    var fields = new List<(Component, JObject)>();
                    GameObject root = LoadTree(JObject.Parse(json), holder.transform, fields);
                    foreach ((Component component, JObject values) in fields)
                    {
                        foreach (JProperty value in values.Properties())
                        {
                            FieldInfo field = component.GetType().GetField(value.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            field.SetValue(component, typeof(Object).IsAssignableFrom(field.FieldType) ? Resolve(root, (string)value.Value, field.FieldType) : value.Value.ToObject(field.FieldType));
                        }
                    }
                    asset = root;
                }
                Host.resources[path] = asset;
            }
            return asset as T;
        }

        private static GameObject LoadTree(JObject node, Transform parent, List<(Component, JObject)> fields)
        {
            var gameObject = new GameObject((string)node["name"]);
            gameObject.transform.SetParentRaw(parent);
            foreach (JProperty component in ((JObject)node["components"] ?? new JObject()).Properties())
            {
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(component.Name)).First(t => t != null);
                var instance = (Component)Activator.CreateInstance(type, true);
                gameObject.Attach(instance);
                fields.Add((instance, (JObject)component.Value));
            }
            foreach (JObject child in (JArray)node["children"] ?? new JArray())
            {
                LoadTree(child, gameObject.transform, fields);
            }
            return gameObject;
        }

        private static Object Resolve(GameObject root, string path, Type type)
        {
            GameObject target = path == string.Empty ? root : root.transform.Find(path).gameObject;
            return type == typeof(GameObject) ? target : target.GetComponent(type);
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static int Abs(int value)
        {
            return Math.Abs(value);
        }

        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum KeyCode
    {
        None = 0,
        Space = 32,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Host.keysDown.Contains(key);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        /// <summary>
        /// The item name is ignored here; in Unity it names the entry that the attribute adds to
        /// the component's context menu in the Inspector.
        /// </summary>
        public ContextMenu(string itemName)
        {
        }
    }

    [Serializable]
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Compares exactly here, unlike Unity, whose == also counts two vectors as equal when they
        /// differ only by a very small amount.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2 a, Vector2 b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Vector2 v && this == v;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0f);
        }
    }

    [Serializable]
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 zero
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    [Serializable]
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

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }
    }

    [Serializable]
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public class TextGenerator
    {
        public int fontSizeUsedForBestFit;
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
    }

    public class Camera : Component
    {
        /// <summary>
        /// The first active camera.
        /// </summary>
        public static Camera main
        {
            // Takes whatever camera FindObjectOfType finds, whatever its tag, unlike Unity, where
            // Camera.main gives only an enabled camera tagged MainCamera.
            get { return FindObjectOfType<Camera>(); }
        }
    }

    public class ParticleSystem : Component
    {
    }

    public class Renderer : Component
    {
        public int sortingLayerID;
        public int sortingOrder;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    public class AsyncOperation
    {
        internal Task task;

        public bool isDone
        {
            get { return task.IsCompleted; }
        }
    }
}
