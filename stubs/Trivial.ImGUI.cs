// Replacement of the IMGUI helper library (Trivial.ImGUI), written from its callers: the controls
// forward to the engine stand-in's GUI; sizes, positions, styles and textures only shape the drawing,
// which the stand-in does not do.
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

namespace Trivial.ImGUI
{
    public enum ImGUISizeMode { Absolute, Fixed, Pixels, SetSize, MinimumSize, Maximum }
    public enum ImGUILayoutType { Horizontal, FixedHorizontal, Vertical, FreeForm, Centered, Indented }
    public enum ImGUIStyle { Standard, Title, Heading1, subheading, normalText, Multiline, Help, HelpBox, CenteredLabel, WordWrappedLabel, centeredSquareButton, Popup }
    public enum ImMenuMode { Standard, Dropdown }

    public static class ImGUI
    {
        private static string nextTooltip;
        private static readonly List<string> toolbarItems = new List<string>();

        public static void SetNextWidth(float width, ImGUISizeMode mode = ImGUISizeMode.Absolute) { }
        public static void SetNextHeight(float height, ImGUISizeMode mode = ImGUISizeMode.Absolute) { }
        public static void SetNextSize(float width, float height, ImGUISizeMode mode = ImGUISizeMode.Absolute) { }
        public static void SetNextSize(Vector2 size, ImGUISizeMode mode) { }
        public static void SetNextPosition(Vector2 position) { }
        public static void SetNextExpandWidth(bool expand) { }
        public static void SetNextStyle(ImGUIStyle style) { }
        public static void SetNextStyle(GUIStyle style) { }
        public static void SetNextTexture(Texture2D texture) { }
        public static void SetNextTooltip(string tooltip) => nextTooltip = tooltip;
        public static void ToolbarItem(string caption) => toolbarItems.Add(caption);
        public static void AdoptLastLayout() { }

        public static void PushEnabledVisualState(bool enabled)
        {
            StandInScreen.EnabledStates.Push(GUI.enabled);
            GUI.enabled = enabled;
        }

        public static void PopVisualState() => GUI.enabled = StandInScreen.EnabledStates.Pop();

        public static void Label(string text) => GUI.Label(StandInScreen.lastRect, Next(text));
        public static bool Button(string text) => GUI.Button(StandInScreen.lastRect, Next(text));

        // The content of the next control: its text and the tooltip set for it.
        internal static GUIContent Next(string text)
        {
            var content = new GUIContent(text, nextTooltip);
            nextTooltip = null;
            return content;
        }

        internal static string[] TakeToolbarItems()
        {
            string[] items = toolbarItems.ToArray();
            toolbarItems.Clear();
            return items;
        }
    }

    public static class ImGUILayout
    {
        public static void BeginLayout(ImGUILayoutType type) { }
        public static void EndLayout() { }
        public static Rect GetLastRect() => StandInScreen.lastRect;
        public static void Space(float pixels) => GUILayout.Space(pixels);
        public static void Label(string text) => GUILayout.Label(ImGUI.Next(text));
        public static void IconLabel(string text) => GUILayout.Label(ImGUI.Next(text));
        public static void Box(string text) => GUILayout.Box(ImGUI.Next(text));
        public static void HelpBox(string message, MessageType type) => EditorGUILayout.HelpBox(message, type);
        public static string TextField(string text, bool expandWidth = false) => EditorGUILayout.TextField(ImGUI.Next(null), text);
        public static bool Toggle(bool value) => EditorGUILayout.Toggle(ImGUI.Next(null), value);
        public static bool Button(string text) => GUILayout.Button(ImGUI.Next(text));
        public static bool Foldout(string text, bool expanded) => EditorGUILayout.Foldout(expanded, text);
        public static Enum EnumPopup(Enum selected) => EditorGUILayout.EnumPopup(ImGUI.Next(null), selected);
        public static int Toolbar(int selected) => GUILayout.Toolbar(selected, ImGUI.TakeToolbarItems());

        public static T ObjectField<T>(T obj, bool allowSceneObjects = true) where T : UnityEngine.Object =>
            (T)EditorGUILayout.ObjectField(ImGUI.Next(null), obj, typeof(T), allowSceneObjects);

        public static void Image(ScaleMode scaleMode, bool alphaBlend = true)
        {
            GUILayout.Space(EditorGUIUtility.singleLineHeight);
            StandInScreen.Label(ImGUI.Next(null));
        }

        // Each item is a selectable row followed by drawItem(item); then '+' adds an item and '-'
        // removes the selected one. Returns the selected index, -1 for none.
        public static int Listbox<T>(string label, List<T> list, int selected, Action<T> drawItem) where T : new()
        {
            Label(label);
            for (int i = 0; i < list.Count; i++)
            {
                bool isSelected = EditorGUILayout.Toggle(new GUIContent(label + " [" + i + "]"), i == selected);
                if (isSelected != (i == selected)) selected = isSelected ? i : -1;
                drawItem(list[i]);
            }
            if (Button("+")) list.Add(new T());
            if (Button("-") && selected >= 0 && selected < list.Count)
            {
                list.RemoveAt(selected);
                selected = -1;
            }
            return selected;
        }
    }

    // Collects menu items, then shows them as a GenericMenu; picking item i (separators count)
    // calls onSelected(i).
    public static class ImMenu
    {
        private static readonly List<(string text, bool separator)> items = new List<(string, bool)>();

        public static void MenuItem(string text, bool enabled = true, bool on = false) => items.Add((text, false));
        public static void MenuSeparator(string path) => items.Add((path, true));

        public static void Menu(ImMenuMode mode, Action<int> onSelected)
        {
            var menu = new GenericMenu();
            for (int i = 0; i < items.Count; i++)
            {
                int index = i;
                if (items[i].separator) menu.AddSeparator(items[i].text);
                else menu.AddItem(new GUIContent(items[i].text), false, () => onSelected(index));
            }
            items.Clear();
            menu.ShowAsContext();
        }
    }

    // An EditorWindow whose OnGUI runs OnImGUI.
    public abstract class ImEditorWindow : EditorWindow
    {
        private static string nextTitle = "";

        public static void SetNextTitle(string title) => nextTitle = title;

        public static void ShowWindow<T>() where T : ImEditorWindow => GetWindow<T>().titleContent = new GUIContent(nextTitle);

        protected virtual void OnImGUI() { }

        private void OnGUI() => OnImGUI();
    }
}
