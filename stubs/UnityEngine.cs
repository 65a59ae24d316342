// Stand-in for the Unity engine (UnityEngine): no engine runs here. Only the members that the wizard
// calls; GUI calls draw nothing and write one line each to the current frame's screen (StandInScreen).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        // The project path of the asset this object was loaded from or saved to.
        internal string assetPath;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            // Only OnEnable is sent here, while Unity also calls Awake on a new instance before
            // OnEnable.
            StandInScreen.SendMessage(instance, "OnEnable");
            return instance;
        }
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class GameObject : Object { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public enum ScaleMode { StretchToFill }
    public enum EventType { Layout, Repaint }

    public sealed class Event
    {
        public static Event current { get; } = new Event();
        /// <summary>
        /// This is always Repaint in this stub, whereas Unity's Event.current.type changes with the
        /// event being handled, such as Layout and then Repaint.
        /// </summary>
        public EventType type => EventType.Repaint;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    }

    public struct Rect : IEquatable<Rect>
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        /// <summary>
        /// A box or label style built from another copies nothing in this stub, unlike Unity, which
        /// copies all of that style's settings.
        /// </summary>
        public float yMax => y + height;
        public Vector2 position => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
        public bool Equals(Rect other) => x == other.x && y == other.y && width == other.width && height == other.height;
        public override bool Equals(object obj) => obj is Rect other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);
        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public sealed class RectOffset
    {
        /// <summary>
        /// The four offsets are dropped in this stub, while Unity's RectOffset keeps them as left,
        /// right, top and bottom.
        /// </summary>
        public RectOffset(int left, int right, int top, int bottom) { }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public string tooltip;
        public Texture image;

        public GUIContent() { }
        public GUIContent(string text, string tooltip = null) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { }
        public RectOffset padding { get; set; }
        /// <summary>
        /// These heights are fixed in this stub, whereas Unity measures them from the style's font
        /// and from the content's text and width.
        /// </summary>
        public float lineHeight => 16;
        public float CalcHeight(GUIContent content, float width) => 18;
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed sizes in this stub, whereas Unity reports the real screen or window
        /// size.
        /// </summary>
        public static int width => 1000;
        public static int height => 2000;
    }

    public static class Mathf
    {
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f;
        public static float InverseLerp(float a, float b, float value) => a == b ? 0 : Math.Clamp((value - a) / (b - a), 0, 1);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message, Object context = null) => Console.Error.WriteLine(message);
    }

    public static class GUI
    {
        public static bool enabled = true;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text) => StandInScreen.Label(new GUIContent(text));
        public static void Label(Rect position, GUIContent content) => StandInScreen.Label(content);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => StandInScreen.Label(content);
        public static string TextField(Rect position, string text) => StandInScreen.Control("TextField", GUIContent.none, text ?? "") ?? text;
        public static bool Button(Rect position, string text) => Button(position, new GUIContent(text));
        public static bool Button(Rect position, GUIContent content) => StandInScreen.Control("Button", content, null) != null;
        public static bool Toggle(Rect position, bool value, GUIContent content) => StandInScreen.Toggle("Toggle", content, value);
        public static void DrawTexture(Rect position, Texture image) => StandInScreen.Write("Image");
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => StandInScreen.ScrollView(scrollPosition);
        public static void EndScrollView() { }
    }

    public static class GUILayout
    {
        public static void Label(GUIContent content) { StandInScreen.NextRect(); StandInScreen.Label(content); }
        public static bool Button(GUIContent content) { StandInScreen.NextRect(); return GUI.Button(default, content); }
        public static void Box(GUIContent content) { StandInScreen.NextRect(); StandInScreen.Write("Box: " + content.text); }
        public static void Space(float pixels) => StandInScreen.NextRect(pixels);
        public static Vector2 BeginScrollView(Vector2 scrollPosition) => StandInScreen.ScrollView(scrollPosition);
        public static void EndScrollView() { }

        public static int Toolbar(int selected, string[] texts)
        {
            StandInScreen.NextRect();
            string input = StandInScreen.Control("Toolbar", new GUIContent(string.Join("|", texts)), selected.ToString());
            return input == null ? selected : int.Parse(input);
        }
    }
}
