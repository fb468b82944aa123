// Stand-in for Unity's value types and small services (UnityEngine): vectors, colours, curves, maths, random,
// PlayerPrefs kept in a JSON file in the working folder, and Debug output to the host's console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Math and small services run on plain .NET here, with PlayerPrefs in a JSON file and Debug
    /// output sent to the host's Engine.
    /// </summary>
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        // Unity's order: z, then x, then y.
        public static Quaternion Euler(Vector3 euler)
        {
            float r = Mathf.PI / 360;
            float cx = MathF.Cos(euler.x * r), sx = MathF.Sin(euler.x * r);
            float cy = MathF.Cos(euler.y * r), sy = MathF.Sin(euler.y * r);
            float cz = MathF.Cos(euler.z * r), sz = MathF.Sin(euler.z * r);
            return new Quaternion
            {
                x = cy * sx * cz + sy * cx * sz,
                y = sy * cx * cz - cy * sx * sz,
                z = cy * cx * sz - sy * sx * cz,
                w = cy * cx * cz + sy * sx * sz,
            };
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Abs(float value) => Math.Abs(value);
        public static int Abs(int value) => Math.Abs(value);
        /// <summary>
        /// Math.Clamp throws ArgumentException when min is greater than max, whereas Unity's
        /// Mathf.Clamp returns a value without throwing.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0, 1);
        public static int RoundToInt(float value) => (int)Math.Round(value, MidpointRounding.ToEven);
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed of 1 makes every run give the same sequence; Unity seeds its generator
        /// differently on each run.
        /// </summary>
        internal static System.Random state = new System.Random(1);
        public static int Range(int min, int max) => state.Next(min, max);
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // Linear between its keys, held at both ends.
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public float Evaluate(float time)
        {
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1];
                    var b = keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Write(message?.ToString());
        public static void LogException(Exception exception) => Engine.Write("Exception: " + exception.GetType().Name + ": " + exception.Message);
    }

    public static class PlayerPrefs
    {
        public static string FilePath = "playerprefs.json";

        internal class Data
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        internal static Data data;

        private static Data Prefs => data ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(FilePath)) : new Data();

        private static T Get<T>(Dictionary<string, T> values, string key, T defaultValue) => values.TryGetValue(key, out var value) ? value : defaultValue;

        private static void Set<T>(Dictionary<string, T> values, string key, T value)
        {
            values[key] = value;
            // Each set writes the whole file at once; Unity keeps changes in memory until Save is
            // called or the application quits.
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(Prefs.Ints, key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(Prefs.Floats, key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(Prefs.Strings, key, defaultValue);
        public static void SetInt(string key, int value) => Set(Prefs.Ints, key, value);
        public static void SetFloat(string key, float value) => Set(Prefs.Floats, key, value);
        public static void SetString(string key, string value) => Set(Prefs.Strings, key, value);
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
    }

    public static class Screen
    {
        public static bool fullScreen;
    }

    public enum TextAnchor
    {
        UpperLeft,
        LowerCenter,
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
    }
}
