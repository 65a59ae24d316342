// Stand-in for the Unity Editor's host loop: runs the commands of the example host (and the tests)
// against the editor stand-in: menu, show, set, answer, pick, update, close.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
    public static class EditorHost
    {
        // Runs one command line and returns what it prints (a screen, or a short answer).
        public static string Run(string line)
        {
            string[] words = line.Split(' ', 2);
            string argument = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "menu":
                    MethodInfo method = AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => MenuItems(assembly, argument)).FirstOrDefault();
                    if (method == null) return "No menu item " + argument;
                    method.Invoke(null, null);
                    return "";
                case "show":
                    return StandInScreen.Frame(EditorWindow.open);
                case "set":
                    string[] input = argument.Split(' ', 2);
                    StandInScreen.Frame(EditorWindow.open, int.Parse(input[0]), input.Length > 1 ? input[1] : "");
                    return StandInScreen.Frame(EditorWindow.open);
                case "answer":
                    StandInScreen.dialogAnswer = argument;
                    return "";
                case "pick":
                    return StandInScreen.openMenu != null && StandInScreen.openMenu.Pick(argument) ? "" : "No menu item " + argument;
                case "update":
                    EditorApplication.update?.Invoke();
                    return "";
                case "close":
                    EditorWindow.open?.Close();
                    return "";
                default:
                    return "Unknown command " + words[0];
            }
        }

        // The static methods of the assembly marked as the menu item with that path; none where the
        // assembly's types or attributes can't be loaded.
        private static MethodInfo[] MenuItems(Assembly assembly, string path)
        {
            try
            {
                return assembly.GetTypes()
                    .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    .Where(m => m.GetCustomAttribute<MenuItem>()?.menuItem == path)
                    .ToArray();
            }
            catch (Exception e) when (e is TypeLoadException || e is ReflectionTypeLoadException)
            {
                return new MethodInfo[0];
            }
        }
    }
}
