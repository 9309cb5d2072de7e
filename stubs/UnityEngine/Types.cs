// Stand-in for the Unity engine, written for this project (not Unity's code): the value types,
// settings, logging, time, input, assets, PlayerPrefs and JsonUtility that the scripts use.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>
    /// Application.Quit in Unity closes the player; this stub only logs and sets
    /// Engine.QuitRequested, and the app keeps running.
    /// </summary>
    public record struct Vector2(float x, float y);
    public record struct Vector3(float x, float y, float z);
    public record struct Rect(float x, float y, float width, float height);

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color white => new Color(1, 1, 1, 1);
    }

    public enum PrimitiveType { Quad }
    public enum KeyCode { Escape }

    public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public static class Mathf
    {
        public static float Ceil(float f) => MathF.Ceiling(f);
        public static float Round(float f) => MathF.Round(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Engine.Print("Warning: " + message);
    }

    /// <summary>Game time advances by what the host gives each frame; realtimeSinceStartup is the clock.</summary>
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// In Unity, time and deltaTime are read-only and the engine advances them itself. Here
        /// they are plain writable fields that only change when something outside this class sets
        /// them.
        /// </summary>
        public static float time, deltaTime;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    /// <summary>The data folders are settings: PERSISTENT_DATA_PATH and DATA_PATH (the Assets folder, src/).</summary>
    public static class Application
    {
        public static string persistentDataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "radioapp");
        public static string dataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("DATA_PATH") ?? "src");

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Engine.QuitRequested = true;
        }

        /// <summary>
        /// Unity opens the URL in the system's handler; this stub only logs it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class Screen
    {
        /// <summary>
        /// Unity reports the device's real dpi and height; here both are fixed fields.
        /// </summary>
        public static float dpi = 160;
        public static int height = 1920;
    }

    public static class Input
    {
        public static bool GetKeyUp(KeyCode key) => Engine.keysUp.Contains(key);
    }

    public class Canvas : Component
    {
        public float scaleFactor = 1;
    }

    public static class RectTransformUtility
    {
        /// <summary>Snaps a point to the canvas pixel grid.</summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas)
        {
            float scale = canvas is null ? 1 : canvas.scaleFactor;
            return new Vector2(Mathf.Round(point.x * scale) / scale, Mathf.Round(point.y * scale) / scale);
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Takes the size of a PNG image from its header.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage decodes the pixels of PNG or JPG data. This stub only reads the
            // size from a PNG header, so JPG data returns false.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// Unity uses rect and pivot to cut and place the sprite; this stub ignores both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class TextAsset : Object
    {
        public string text;
    }

    /// <summary>The Resources folder is &lt;dataPath&gt;/Resources.</summary>
    public static class Resources
    {
        public static Object Load(string path, Type systemTypeInstance)
        {
            // Unity loads an asset of the requested type. This stub ignores systemTypeInstance and
            // always gives a TextAsset holding the file's text.
            string file = Directory.GetFiles(Path.Combine(Application.dataPath, "Resources"), path + ".*").FirstOrDefault();
            return file == null ? null : new TextAsset { name = path, text = File.ReadAllText(file) };
        }
    }

    /// <summary>Kept in a file under the persistent data folder.</summary>
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Read() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        static void Write(Dictionary<string, string> prefs)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }

        public static bool HasKey(string key) => Read().ContainsKey(key);

        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            Write(prefs);
        }

        public static void DeleteKey(string key)
        {
            var prefs = Read();
            if (prefs.Remove(key)) Write(prefs);
        }
    }

    /// <summary>Public fields, nested classes, arrays and lists; empty or malformed text throws ArgumentException.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        /// <summary>Unity's rule: public and [SerializeField] fields, no properties.</summary>
        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            foreach (var property in info.Properties.Where(p => p.AttributeProvider is PropertyInfo).ToList()) info.Properties.Remove(property);
            foreach (var field in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SerializeField))))
            {
                var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                property.Get = field.GetValue;
                property.Set = field.SetValue;
                info.Properties.Add(property);
            }
        }

        public static T FromJson<T>(string json)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(json)) throw new JsonException("The document is empty.");
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }

        public static string ToJson(object obj, bool prettyPrint) =>
            JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(options) { WriteIndented = prettyPrint });
    }
}
