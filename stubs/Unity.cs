// Stand-in for the Unity engine (UnityEngine), which is not here: a plain stand-in with only what
// the plug-in uses, so that its code runs outside the game. Objects live in a registry until they
// are destroyed; a host creates GameObjects, adds components, sets the clock, keys, screen height
// and StreamingAssets path, and sends Update and OnGUI. IMGUI is the screen: GUI keeps what was
// drawn until the host clears it, so a host can print a frame and a test read it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static readonly List<Object> Live = new List<Object>();
        static int _lastId;
        readonly int _id = ++_lastId;
        bool _destroyed;

        protected Object() { Live.Add(this); }

        public int GetInstanceID() { return _id; }

        // Unity's null test: a destroyed object compares equal to null.
        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o._destroyed; }
        public static bool operator ==(Object a, Object b) { return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return this == (o as Object); }
        public override int GetHashCode() { return _id; }

        static bool Found(Object o, Type t, FindObjectsInactive inactive)
        {
            if (!t.IsInstanceOfType(o)) return false;
            var c = o as Component;
            return inactive == FindObjectsInactive.Include || c == null || c.gameObject.activeInHierarchy;
        }

        public static Object[] FindObjectsByType(Type type, FindObjectsInactive inactive, FindObjectsSortMode sort)
        {
            return Live.Where(o => Found(o, type, inactive)).ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object
        {
            return Live.Where(o => Found(o, typeof(T), inactive)).Cast<T>().ToArray();
        }

        public static Object FindObjectOfType(Type type)
        {
            return type == null ? null : FindObjectsByType(type, FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault();
        }

        // Destroying a GameObject runs OnDestroy on its components and destroys them with it.
        public static void Destroy(Object o)
        {
            if (!Alive(o)) return;
            var go = o as GameObject;
            if (go != null) foreach (Component c in go.Components.ToArray()) Destroy(c);
            else (o as Component)?.Run("OnDestroy");
            o._destroyed = true;
            Live.Remove(o);
        }
    }

    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        bool _active = true;

        public GameObject() { transform = Attach(new Transform()); }

        public Transform transform { get; }
        public bool activeInHierarchy { get { return _active; } }
        public void SetActive(bool value) { _active = value; }

        T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            Components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = Attach(new T());
            c.Run("Awake");
            return c;
        }

        public void SendMessage(string methodName)
        {
            foreach (Component c in Components.ToArray()) c.Run(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        // Calls the component's own method of that name, private ones included, as the engine does.
        internal void Run(string method)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour
    {
        public static Camera main { get { return (Camera)FindObjectOfType(typeof(Camera)); } }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f); } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Clamp(int value, int min, int max) { return Math.Min(Math.Max(value, min), max); }
        public static float Clamp01(float value) { return Math.Min(Math.Max(value, 0f), 1f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    }

    public enum KeyCode { None, F2, LeftArrow, RightArrow, UpArrow, DownArrow, LeftShift, RightShift, LeftControl, RightControl }

    // Set by the host: the clock, the screen, the keys and the game's data folder.
    public static class Time { public static float unscaledTime; }
    public static class Screen { public static int height = 1080; }
    public static class Application { public static string streamingAssetsPath = "StreamingAssets"; }

    public static class Input
    {
        // Keys held down, and keys that went down this frame.
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) { return Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return Down.Contains(key); }
    }

    public enum TextAnchor { MiddleLeft }
    public enum FontStyle { Bold }
    public enum TextClipping { Overflow }
    public enum TextureFormat { RGBA32 }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size) { return new Font(); }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public bool wordWrap, richText;
        public TextClipping clipping;
        public Font font;
        public int fontSize = 12;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal.textColor = other.normal.textColor;
            alignment = other.alignment; fontStyle = other.fontStyle; wordWrap = other.wordWrap;
            richText = other.richText; clipping = other.clipping; font = other.font; fontSize = other.fontSize;
        }

        // One line of text: half the font size wide per character, the font size plus 4 high.
        public Vector2 CalcSize(GUIContent content) { return new Vector2(content.text.Length * fontSize / 2f, fontSize + 4f); }
    }

    public class GUISkin { public GUIStyle label = new GUIStyle(); }

    public static class GUI
    {
        // One drawn label (Text) or texture (Text null), with its colour.
        public struct Drawn
        {
            public Rect Rect; public string Text; public Color Color;
        }

        public static readonly List<Drawn> Frame = new List<Drawn>();
        public static Color color = Color.white;
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, string text) { Frame.Add(new Drawn { Rect = position, Text = text, Color = color }); }
        public static void Label(Rect position, string text, GUIStyle style) { Frame.Add(new Drawn { Rect = position, Text = text, Color = style.normal.textColor }); }
        public static void DrawTexture(Rect position, Texture image) { Frame.Add(new Drawn { Rect = position, Color = color }); }
    }
}

namespace UnityEngine.Localization
{
    // The game's localized text, as the engine's localization package would give it.
    public class LocalizedString
    {
        public string Text;
        public string GetLocalizedString() { return Text; }
    }
}
