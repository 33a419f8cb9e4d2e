// Stand-in for Unity's value types and engine services the game calls: vectors, colours, time, random, input, screen,
// camera, particles, audio, sprites, resources, PlayerPrefs (kept in a file), Debug and the immediate-mode GUI button.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0, 0); } }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }

        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

        public static Vector3 one { get { return new Vector3(1, 1, 1); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity { get { return new Quaternion { w = 1 }; } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1, 1, 1, 1); } }

        public static Color green { get { return new Color(0, 1, 0, 1); } }

        public static Color red { get { return new Color(1, 0, 0, 1); } }

        public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Math.Max(0f, Math.Min(1f, t)); }
    }

    public static class Time
    {
        /// <summary>One frame is 1/60 s of game time.</summary>
        public static float deltaTime { get { return 1f / 60f; } }

        public static float time { get; internal set; }
    }

    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

        /// <summary>An int from min up to but not including max.</summary>
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }

        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }

    public static class Input
    {
        internal static bool mouseDown;

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Only button 0 can ever report a press here, unlike Unity, which reports any mouse
        /// button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;

        public static int height { get; internal set; } = 1920;

        /// <summary>
        /// The new size applies at once and the fullscreen and refresh-rate arguments are ignored,
        /// unlike Unity, which applies the change at the end of the frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        /// <summary>
        /// This is fixed at false, unlike Unity, where it is true while the splash screen is
        /// showing.
        /// </summary>
        public static bool isShowingSplashScreen { get { return false; } }
    }

    public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

    /// <summary>The device's activity indicator: nothing to show here.</summary>
    public static class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }

        public static void StartActivityIndicator() { }

        public static void StopActivityIndicator() { }
    }

    public class Camera : Behaviour
    {
        public static Camera main { get; } = new Camera();

        /// <summary>
        /// The point is returned unchanged, unlike Unity, which maps screen pixels through the
        /// camera's projection into world space.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    /// <summary>Particles are art: playing, stopping and clearing draw nothing here.</summary>
    public class ParticleSystem : Component
    {
        internal bool emissionEnabled = true;

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play() { }

        public void Stop() { }

        public void Clear() { }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
        }
    }

    /// <summary>Art is missing: every sprite is a blank placeholder named by its path.</summary>
    public class Sprite : Object { }

    /// <summary>Sound is missing: every clip is a blank placeholder named by its path.</summary>
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public bool loop;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop is called, unlike Unity, where it turns false once a
        /// non-looping clip ends; PlayOneShot below plays nothing.
        /// </summary>
        public void Play() { isPlaying = clip != null; }

        public void Stop() { isPlaying = false; }

        public void PlayOneShot(AudioClip clip) { }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        /// <summary>A prefab path gives the prefab built from its class; anything else gives null.</summary>
        public static Object Load(string path) { return path == null ? null : Host.LoadPrefab(path); }

        public static T Load<T>(string path) where T : Object
        {
            if (path == null) return null;
            // Any path, even one with no asset behind it, gives a cached blank object named by
            // that path, unlike Unity, which returns null for a missing asset.
            if (typeof(T) == typeof(Sprite) || typeof(T) == typeof(AudioClip))
            {
                string key = typeof(T).Name + ":" + path;
                if (!placeholders.TryGetValue(key, out Object o))
                {
                    o = (Object)Activator.CreateInstance(typeof(T));
                    o.name = path;
                    placeholders[key] = o;
                }
                return (T)o;
            }
            return Load(path) as T;
        }
    }

    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string message) : base(message) { }
    }

    /// <summary>Key/value settings kept in a file that the host chooses, written by Save().</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private static string file;

        internal static void Open(string path)
        {
            file = path;
            values.Clear();
            if (path == null || !File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n").Replace("\\\\", "\\");
            }
        }

        public static void SetString(string key, string value) { values[key] = value; }

        public static string GetString(string key) { return values.TryGetValue(key, out string v) ? v : string.Empty; }

        public static bool HasKey(string key) { return values.ContainsKey(key); }

        public static void DeleteKey(string key) { values.Remove(key); }

        public static void Save()
        {
            if (file == null) return;
            File.WriteAllLines(file, values.Select(p => p.Key + "\t" + p.Value.Replace("\\", "\\\\").Replace("\n", "\\n")), Encoding.UTF8);
        }
    }

    public static class Debug
    {
        private static readonly object gate = new object();

        /// <summary>Set by the host: Debug.Log lines are written to standard error only when true.</summary>
        public static bool echo = Environment.GetEnvironmentVariable("GAME_LOG") == "1";

        public static readonly List<string> logs = new List<string>();

        public static void Log(object message)
        {
            lock (gate)
            {
                logs.Add(Convert.ToString(message));
                if (echo) Console.Error.WriteLine(message);
            }
        }

        /// <summary>An exception in a message or coroutine is logged and the loop goes on, as in Unity.</summary>
        public static void LogException(Exception exception)
        {
            lock (gate)
            {
                logs.Add(exception.ToString());
                Console.Error.WriteLine(exception);
            }
        }
    }

    public static class GUI
    {
        public static Color color = Color.white;

        /// <summary>An immediate-mode button: true in the frame when the host presses it by its label.</summary>
        public static bool Button(Rect position, string text) { return Host.GuiButton(text); }
    }
}
