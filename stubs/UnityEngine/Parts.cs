// Stand-in for the Unity engine (not Unity's code): animation states, renderers, cameras, audio, saved settings,
// input, logging, and AndroidJavaClass, the plain stand-in of the game's Android ad and pay SDKs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AnimationState
    {
        public float speed = 1, time, length;
        internal bool playing;
    }

    public class Animation : Behaviour
    {
        public Dictionary<string, float> clips = new(); // set by the start: each clip's length by name
        [NonSerialized] Dictionary<string, AnimationState> states = new();
        public AnimationState this[string name] => states.TryGetValue(name, out AnimationState s) ? s : states[name] = new AnimationState { length = clips[name] };
        /// <summary>
        /// Stops every other clip at once and rewinds it, with no blend over time, unlike Unity,
        /// whose CrossFade fades one clip into the other.
        /// </summary>
        public void CrossFade(string name)
        {
            foreach (string other in clips.Keys.Where(n => n != name)) { this[other].playing = false; this[other].time = 0; }
            this[name].playing = true;
        }
        internal void Step()
        {
            foreach (AnimationState s in states.Values)
                if (s.playing && (s.time += Time.deltaTime * s.speed) >= s.length) { s.playing = false; s.time = 0; }
        }
    }

    public class Material { public Color color = Color.white; }

    public class Renderer : Component
    {
        public bool enabled = true;
        [NonSerialized] public Material material = new();
        /// <summary>
        /// This stub checks only that the renderer is enabled and its object is active; in Unity
        /// this tells whether any camera renders it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public float startWidth, endWidth;
        public bool useWorldSpace;
        public Color startColor, endColor;
        public int positionCount { get => points.Length; set => points = new Vector3[value]; }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color;
    }

    public class Sprite : Object { }
    public class AudioClip : Object { }

    public class Camera : Behaviour
    {
        internal const float near = 0.3f, far = 1000;
        public float orthographicSize = 5;
        public static Camera main; // set by the start
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float spatialBlend, minDistance;
        public bool isPlaying { get; private set; }
        public void Play()
        {
            isPlaying = true;
            if (clip != null) Engine.Plays[clip.name] = Engine.Plays.GetValueOrDefault(clip.name) + 1;
        }
        public void Stop() => isPlaying = false;
    }

    // Kept in a small text file beside the running program.
    public static class PlayerPrefs
    {
        static string File => Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, string> Read() => System.IO.File.Exists(File)
            ? System.IO.File.ReadAllLines(File).Select(l => l.Split('=')).ToDictionary(p => p[0], p => p[1]) : new();
        public static int GetInt(string key, int defaultValue = 0) => Read().TryGetValue(key, out string v) ? int.Parse(v) : defaultValue;
        public static void SetInt(string key, int value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value.ToString();
            System.IO.File.WriteAllLines(File, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class AndroidJavaClass
    {
        readonly string className;
        public AndroidJavaClass(string className) => this.className = className;
        /// <summary>
        /// This stub only prints the class and method name; no Java is called and the arguments are
        /// ignored.
        /// </summary>
        public void CallStatic(string methodName, params object[] args) => Console.WriteLine($"AndroidJavaClass {className}.{methodName}");
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine(exception.GetType().Name + ": " + exception.Message);
    }

    public enum KeyCode { Escape }

    // Set by the start for each frame: the touch ("Fire1" and the mouse) and the back key.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool touch, escape;
        internal static bool before;
        /// <summary>
        /// Any button name gives the touch state here, unlike Unity, which throws for a name not
        /// set up as a button.
        /// </summary>
        public static bool GetButton(string buttonName) => touch;
        public static bool GetButtonDown(string buttonName) => touch && !before;
        public static bool GetButtonUp(string buttonName) => !touch && before;
        public static bool GetKeyDown(KeyCode key) => escape;
    }

    public static class Screen
    {
        /// <summary>
        /// This stub gives a fixed size, not the real screen's.
        /// </summary>
        public static int width => 1280;
        internal static int height => 720;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text; }
    public class Image : Behaviour { public Sprite sprite; }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
}
