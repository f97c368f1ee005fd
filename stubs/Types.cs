// Stand-in for the Unity engine (not the engine itself): the value types, static services and
// attributes that the game's scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 up { get { return new Vector2(0, 1); } }
        public static Vector2 right { get { return new Vector2(1, 0); } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator *(float d, Vector2 a) { return a * d; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : new Vector3(); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }

        public override string ToString()
        {
            // Prints as #RRGGBBAA hex, unlike Unity's Color.ToString, which prints the four
            // channels as RGBA(...) numbers.
            return "#" + ColorUtility.ToHtmlStringRGBA(this);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 extents { get { return size * 0.5f; } }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Min(float a, float b) { return Math.Min(a, b); }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Max(0, Math.Min(1, t));
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        // The upper bound is left out for whole numbers and kept for floats, as in the engine.
        public static int Range(int min, int max)
        {
            return max <= min ? min : random.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }

    public static class Time
    {
        public static float deltaTime, time, unscaledTime, timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these five keys exist, and their numbers are just their order from 0, not Unity's
        /// KeyCode values, so casting a key to int gives other numbers than in Unity.
        /// </summary>
        None, UpArrow, LeftShift, Escape, Mouse0
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return PlayMode.keys.Contains(key);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            PlayMode.Report(message + "");
        }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer, Android
    }

    public static class Application
    {
        public static string identifier = "com.racing.game2d";
        /// <summary>
        /// A fixed platform, not the one the program runs on, which is what Unity reports.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;

        /// <summary>Under GAME_DATA_ROOT when it is set, else under the user's local data folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("GAME_DATA_ROOT");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "racing2d");
                return Path.Combine(root, identifier, "files");
            }
        }

        public static void OpenURL(string url)
        {
            // The link is only printed, where Unity opens it.
            PlayMode.Report("[url] " + url);
        }
    }

    public enum ScreenOrientation
    {
        Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes that never follow a real window as Unity's Screen does.
        /// </summary>
        public static int width = 1280, height = 800;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
    }

    /// <summary>Kept in memory for the run: each start of the program is a fresh install.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> prefs = new Dictionary<string, string>();

        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static void SetString(string key, string value) { prefs[key] = value; }

        public static string GetString(string key)
        {
            string value;
            return prefs.TryGetValue(key, out value) ? value : string.Empty;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Json.NET stands in here, so public properties are written and dictionaries are handled
        /// too, whereas Unity's JsonUtility writes only serializable fields.
        /// </summary>
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static class ColorUtility
    {
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color();
            // Only #RRGGBB and #RRGGBBAA are read; Unity also takes #RGB, #RGBA and colour names
            // such as red. A six-digit value gets opaque alpha appended: #FF8000 becomes
            // 0xFF8000FF, giving (1, 0.50, 0, 1).
            string hex = htmlString.StartsWith("#") ? htmlString.Substring(1) : string.Empty;
            uint v;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Func<float, int> b = f => (int)Math.Round(Math.Max(0, Math.Min(1, f)) * 255);
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", b(color.r), b(color.g), b(color.b), b(color.a));
        }
    }

    public sealed class AsyncOperation : YieldInstruction
    {
        internal string scene;
        public bool isDone;
        public float progress;
        public bool allowSceneActivation = true;
    }

    public class HideInInspector : Attribute { }
    public class SpaceAttribute : Attribute { }
    public class TextAreaAttribute : Attribute { }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }
}
