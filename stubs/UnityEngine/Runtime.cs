// Stand-in for the rest of UnityEngine's runtime that the scripts use: Time, Input, Camera, Physics2D,
// Debug and the log event, PlayerPrefs (kept in a file), Resources, audio, Application and Sprite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    /// <summary>The host sets what is down this frame; it is cleared after the frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keys_down = new HashSet<KeyCode>();
        static bool mouse_down, mouse_up;
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; private set; }
        public static bool GetKeyDown(KeyCode key) => keys_down.Contains(key);
        /// <summary>
        /// Only button 0 is tracked here, so buttons 1 and 2 give false; Unity also reports the
        /// right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouse_down;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouse_up;

        public static void SimulateKeyDown(KeyCode key) => keys_down.Add(key);
        public static void SimulateMouseDown(Vector2 screen_point) { mousePosition = screen_point; mouse_down = true; }
        public static void SimulateMouseUp(Vector2 screen_point) { mousePosition = screen_point; mouse_up = true; }
        internal static void Clear() { keys_down.Clear(); mouse_down = mouse_up = false; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size here; Unity reports the size of the actual screen or window.
        /// </summary>
        public static int width => 720;
        public static int height => 1280;
    }

    /// <summary>
    /// A camera sees Screen.width x Screen.height world units centred on its position; a screen pixel is
    /// one world unit.
    /// </summary>
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var o in EngineHost.objects)
                    if (o is Camera c && c.isActiveAndEnabled && c.tag == "MainCamera") return c;
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var p = transform.position;
            return new Ray(new Vector3(p.x - Screen.width / 2f + pos.x, p.y - Screen.height / 2f + pos.y, p.z), Vector3.forward);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(position.x - p.x + Screen.width / 2f, position.y - p.y + Screen.height / 2f, position.z - p.z);
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        internal virtual bool OverlapPoint(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        internal override bool OverlapPoint(Vector2 point)
        {
            // Uses only the position and offset, so the box ignores the object's rotation and
            // scale, which Unity's collider follows.
            Vector2 c = (Vector2)transform.position + offset;
            return Math.Abs(point.x - c.x) <= size.x / 2f && Math.Abs(point.y - c.y) <= size.y / 2f;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        /// <summary>Finds the active 2D colliders under the ray's origin.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            // Direction and distance are not used here; Unity casts along the direction up to the
            // distance and orders the hits by distance.
            var hits = new List<RaycastHit2D>();
            foreach (var o in EngineHost.objects.ToArray())
                if (o is Collider2D c && c.isActiveAndEnabled && c.OverlapPoint(origin))
                    hits.Add(new RaycastHit2D { collider = c });
            return hits.ToArray();
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Log lines go to Application.logMessageReceived (the scene's Reporter shows them).</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message?.ToString(), string.Empty);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString(), string.Empty);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString(), string.Empty);
        public static void LogException(Exception exception) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty);

        static void Write(LogType type, string message, string stack)
        {
            if (type == LogType.Error || type == LogType.Exception) EngineHost.Errors.Add(message);
            Application.Log(message, stack, type);
        }
    }

    public enum SystemLanguage { Chinese = 6, English = 10, Japanese = 22, Korean = 23, Thai = 36, ChineseSimplified = 40, ChineseTraditional = 41 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Log(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);

        static string persistent_path;
        /// <summary>
        /// Where PlayerPrefs are kept: the PERSISTENT_DATA_PATH setting, else a folder beside the
        /// program. A test may point it at a folder of its own.
        /// </summary>
        public static string persistentDataPath
        {
            get => persistent_path ??= Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is string s && s != string.Empty
                ? s : Path.Combine(AppContext.BaseDirectory, "persistentData");
            set => persistent_path = value;
        }

        /// <summary>From the machine's locale (LC_ALL, else LANG).</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = Environment.GetEnvironmentVariable("LC_ALL");
                if (string.IsNullOrEmpty(lang)) lang = Environment.GetEnvironmentVariable("LANG") ?? string.Empty;
                if (lang.StartsWith("ja")) return SystemLanguage.Japanese;
                if (lang.StartsWith("ko")) return SystemLanguage.Korean;
                if (lang.StartsWith("th")) return SystemLanguage.Thai;
                if (lang.StartsWith("zh_TW") || lang.StartsWith("zh-TW")) return SystemLanguage.ChineseTraditional;
                if (lang.StartsWith("zh")) return SystemLanguage.ChineseSimplified;
                return SystemLanguage.English;
            }
        }

        public static void Quit() { EngineHost.QuitRequested = true; }
    }

    /// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath, written on each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string loaded_from;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null || loaded_from != FilePath)
                {
                    loaded_from = FilePath;
                    values = File.Exists(loaded_from)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(loaded_from))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        internal static void Unload() { values = null; }

        static void Set(string key, JsonElement value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(loaded_from, JsonSerializer.Serialize(values));
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        public static void SetInt(string key, int value) => Set(key, JsonSerializer.SerializeToElement(value));
    }

    public class Sprite : Object { }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }

    public class AudioClip : Object { }

    /// <summary>Loads from the Resources folder beside the program; the same path gives the same asset.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out var asset)) return asset;
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
            {
                string ext = Path.GetExtension(file);
                if (ext == ".bytes" || ext == ".txt")
                    asset = new TextAsset { name = Path.GetFileName(full), bytes = File.ReadAllBytes(file) };
                else if (ext == ".wav" || ext == ".ogg" || ext == ".mp3")
                    asset = new AudioClip { name = Path.GetFileName(full) };
                if (asset != null) return cache[path] = asset;
            }
            return null;
        }
    }

    /// <summary>Keeps clip, volume, loop and whether it plays; one-shots are recorded.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        public readonly List<AudioClip> oneShots = new List<AudioClip>();
        /// <summary>
        /// Play and PlayOneShot log the clip's name, which Unity's AudioSource does not.
        /// </summary>
        public void Play() { isPlaying = clip != null; if (isPlaying) Debug.Log("[Audio] " + clip.name); }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { oneShots.Add(clip); Debug.Log("[Audio] " + clip.name); }
    }
}
