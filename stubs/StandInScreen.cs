// Stand-in for the Unity Editor's drawing: the screen of the current frame as lines of text, the
// numbered controls and the input, dialog answers and menus that the host queues for them.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;

namespace UnityEngine
{
    internal static class StandInScreen
    {
        internal static readonly List<string> Lines = new List<string>();
        internal static readonly Stack<bool> EnabledStates = new Stack<bool>();
        internal static Rect lastRect;
        internal static GenericMenu openMenu;
        internal static string dialogAnswer;
        private static int controlCount;
        private static int inputControl = -1;
        private static string inputValue;
        private static float layoutY;

        // Draws one frame of the window, giving control #inputFor the value input.
        internal static string Frame(EditorWindow window, int inputFor = -1, string input = null)
        {
            if (window == null) return "No window is open";
            Lines.Clear();
            EnabledStates.Clear();
            GUI.enabled = true;
            controlCount = 0;
            layoutY = 0;
            inputControl = inputFor;
            inputValue = input;
            Lines.Add("Window: " + window.titleContent.text);
            try
            {
                SendMessage(window, "OnGUI");
            }
            catch (TargetInvocationException e)
            {
                // As in the editor, an exception in OnGUI is logged and the editor goes on.
                Debug.LogError(e.InnerException);
            }
            finally
            {
                inputControl = -1;
            }
            if (openMenu != null) Lines.AddRange(openMenu.ScreenLines());
            return string.Join(Environment.NewLine, Lines);
        }

        // Calls one of the messages that the editor sends to its objects (OnEnable, OnGUI...).
        internal static void SendMessage(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(target, null);
                    return;
                }
            }
        }

        internal static void Write(string line) => Lines.Add(line);

        internal static void Label(GUIContent content)
        {
            if (!string.IsNullOrEmpty(content.text)) Write(content.text);
            else Write(string.IsNullOrEmpty(content.tooltip) ? "Image" : "Image: " + content.tooltip);
        }

        // Numbers an interactive control, writes it and returns the host's input for it, else null.
        internal static string Control(string kind, GUIContent caption, string value)
        {
            int number = ++controlCount;
            string text = caption == null ? "" : string.IsNullOrEmpty(caption.text) ? caption.tooltip : caption.text;
            Write($"#{number} {kind}: {text}" + (value == null ? "" : " = " + value) + (GUI.enabled ? "" : " (disabled)"));
            return GUI.enabled && number == inputControl ? inputValue : null;
        }

        internal static bool Toggle(string kind, GUIContent caption, bool value)
        {
            string input = Control(kind, caption, EditorGUI.showMixedValue ? "mixed" : value ? "true" : "false");
            return input == null ? value : bool.Parse(input);
        }

        internal static Vector2 ScrollView(Vector2 scroll)
        {
            string input = Control("ScrollView", GUIContent.none, $"{scroll.x},{scroll.y}");
            if (input == null) return scroll;
            string[] parts = input.Split(',');
            return new Vector2(float.Parse(parts[0]), float.Parse(parts[1]));
        }

        internal static Rect NextRect(float height = 18)
        {
            lastRect = new Rect(0, layoutY, Screen.width, height);
            layoutY += height;
            return lastRect;
        }

        internal static string TakeDialogAnswer()
        {
            string answer = dialogAnswer ?? "";
            dialogAnswer = null;
            return answer;
        }
    }
}
