// Stand-in for the Unity Editor (UnityEditor): no editor runs here. Only the members that the wizard
// calls, working over the project folder (the current directory) as the editor does.
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MenuItem : Attribute
    {
        public readonly string menuItem;
        public MenuItem(string itemName) { menuItem = itemName; }
    }

    public enum MessageType { None, Info, Warning, Error }
    public enum BuildAssetBundleOptions { None }
    public enum BuildTarget { StandaloneWindows64 }
    public enum ExportPackageOptions { Default }

    public class EditorWindow : ScriptableObject
    {
        // The window the host draws.
        internal static EditorWindow open;

        public GUIContent titleContent = new GUIContent("");
        public Rect position => new Rect(0, 0, Screen.width, Screen.height);

        /// <summary>
        /// Unity can have windows of several types open at once, and it shows and focuses the one
        /// it returns; this stub holds a single open window, so asking for another type replaces
        /// the window the host draws.
        /// </summary>
        public static T GetWindow<T>() where T : EditorWindow => open as T ?? (T)(open = CreateInstance<T>());

        public void Repaint() { }

        /// <summary>
        /// Unity also destroys the window on close, which calls OnDestroy after OnDisable; this
        /// stub sends only OnDisable.
        /// </summary>
        public void Close()
        {
            if (open == this) open = null;
            StandInScreen.SendMessage(this, "OnDisable");
        }
    }

    public static class EditorApplication
    {
        public delegate void CallbackFunction();
        public static CallbackFunction update;
    }

    // Kept in Library/EditorPrefs.json of the project, so a later run reads back the values.
    public static class EditorPrefs
    {
        /// <summary>
        /// Unity keeps EditorPrefs per user outside the project (the registry on Windows, a plist
        /// on macOS); this stub keeps them in the project's Library folder.
        /// </summary>
        private const string PrefsPath = "Library/EditorPrefs.json";

        private static Dictionary<string, string> Read() => File.Exists(PrefsPath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PrefsPath))
            : new Dictionary<string, string>();

        private static void Write(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory("Library");
            File.WriteAllText(PrefsPath, JsonSerializer.Serialize(prefs));
        }

        public static bool HasKey(string key) => Read().ContainsKey(key);
        public static bool GetBool(string key) => Read().TryGetValue(key, out string value) && value == bool.TrueString;
        public static void SetBool(string key, bool value) => Write(key, value.ToString());
        public static string GetString(string key) => Read().TryGetValue(key, out string value) ? value : "";
        public static void SetString(string key, string value) => Write(key, value);
    }

    // Read from the lines 'companyName: …', 'productName: …', 'bundleVersion: …' of ProjectSettings.asset.
    public static class PlayerSettings
    {
        public static string companyName => Read("companyName");
        public static string productName => Read("productName");
        public static string bundleVersion => Read("bundleVersion");

        private static string Read(string key)
        {
            const string path = "ProjectSettings/ProjectSettings.asset";
            if (!File.Exists(path)) return "";
            string line = File.ReadLines(path).Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(key + ":"));
            return line == null ? "" : line.Substring(key.Length + 1).Trim();
        }
    }

    public static class EditorGUIUtility
    {
        public static float singleLineHeight => 18;
        /// <summary>
        /// The icon name is ignored: Unity loads the named built-in icon, while this stub always
        /// gives a blank texture.
        /// </summary>
        public static GUIContent IconContent(string name) => new GUIContent(new Texture2D());
    }

    public static class EditorStyles
    {
        public static GUIStyle helpBox { get; } = new GUIStyle();
        public static GUIStyle wordWrappedLabel { get; } = new GUIStyle();
        public static GUIStyle boldLabel { get; } = new GUIStyle();
        public static GUIStyle toolbarButton { get; } = new GUIStyle();
        public static GUIStyle centeredGreyMiniLabel { get; } = new GUIStyle();
    }

    public static class EditorGUI
    {
        public static bool showMixedValue;

        public static bool Foldout(Rect position, bool foldout, string content) => Foldout(position, foldout, new GUIContent(content));
        public static bool Foldout(Rect position, bool foldout, GUIContent content) => StandInScreen.Toggle("Foldout", content, foldout);
        public static bool Toggle(Rect position, bool value) => StandInScreen.Toggle("Toggle", GUIContent.none, value);
        public static void HelpBox(Rect position, string message, MessageType type) => StandInScreen.Write(type + ": " + message);
        public static void DrawRect(Rect rect, Color color) { }

        public static void BeginDisabledGroup(bool disabled)
        {
            StandInScreen.EnabledStates.Push(GUI.enabled);
            GUI.enabled &= !disabled;
        }

        public static void EndDisabledGroup() => GUI.enabled = StandInScreen.EnabledStates.Pop();
    }

    public static class EditorGUILayout
    {
        public static string TextField(GUIContent label, string text)
        {
            StandInScreen.NextRect();
            return StandInScreen.Control("TextField", label, text ?? "") ?? text;
        }

        public static bool Toggle(GUIContent label, bool value)
        {
            StandInScreen.NextRect();
            return StandInScreen.Toggle("Toggle", label, value);
        }

        public static bool Foldout(bool foldout, string content)
        {
            StandInScreen.NextRect();
            return StandInScreen.Toggle("Foldout", new GUIContent(content), foldout);
        }

        public static Enum EnumPopup(GUIContent label, Enum selected)
        {
            StandInScreen.NextRect();
            string input = StandInScreen.Control("EnumPopup", label, selected.ToString());
            return input == null ? selected : (Enum)Enum.Parse(selected.GetType(), input);
        }

        public static Object ObjectField(GUIContent label, Object obj, Type objType, bool allowSceneObjects)
        {
            StandInScreen.NextRect();
            string input = StandInScreen.Control("ObjectField", label, obj == null ? "None" : obj.assetPath);
            return input == null ? obj : AssetDatabase.LoadAssetAtPath(input, objType);
        }

        public static void HelpBox(string message, MessageType type)
        {
            StandInScreen.NextRect();
            StandInScreen.Write(type + ": " + message);
        }
    }

    public static class EditorUtility
    {
        private static readonly HashSet<Object> dirty = new HashSet<Object>();

        internal static IEnumerable<Object> TakeDirty()
        {
            var objects = dirty.ToList();
            dirty.Clear();
            return objects;
        }

        public static void SetDirty(Object target) => dirty.Add(target);
        /// <summary>
        /// Unity opens a dialog and gives "" on cancel; this stub ignores its arguments and returns
        /// the answer queued by the host, or "" when none is queued.
        /// </summary>
        public static string OpenFolderPanel(string title, string folder, string defaultName) => StandInScreen.TakeDialogAnswer();
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => StandInScreen.TakeDialogAnswer();
        public static void DisplayProgressBar(string title, string info, float progress) => Console.WriteLine($"Progress: {title} {info} {progress:P0}");
        public static void ClearProgressBar() { }
    }

    public static class FileUtil
    {
        // The path relative to the project folder with '/', or "" outside it.
        public static string GetProjectRelativePath(string path)
        {
            string relative = Path.GetRelativePath(Directory.GetCurrentDirectory(), Path.GetFullPath(path));
            return relative.StartsWith("..") || Path.IsPathRooted(relative) ? "" : relative.Replace('\\', '/');
        }
    }

    public static class AssetPreview
    {
        public static Texture2D GetMiniTypeThumbnail(Type type) => new Texture2D();
    }

    public struct AssetBundleBuild
    {
        public string assetBundleName;
        public string[] assetNames;
    }

    public static class BuildPipeline
    {
        // The engine's bundle format is not rebuilt: each bundle is a file listing the assets it holds.
        public static void BuildAssetBundles(string outputPath, AssetBundleBuild[] builds, BuildAssetBundleOptions options, BuildTarget target)
        {
            Directory.CreateDirectory(outputPath);
            foreach (AssetBundleBuild build in builds)
            {
                File.WriteAllLines(Path.Combine(outputPath, build.assetBundleName), build.assetNames);
            }
        }
    }

    // Assets are the files under Assets/; ScriptableObjects are kept as JSON (StandInSerializer).
    public static class AssetDatabase
    {
        private static readonly Dictionary<string, string> guidPaths = new Dictionary<string, string>();

        /// <summary>
        /// Unity's filter also matches names, labels and other types, and it searches beyond
        /// Assets; here only "t:GameObject" narrows the result (to .prefab files), and any other
        /// filter gives every non-.meta file under Assets.
        /// </summary>
        public static string[] FindAssets(string filter)
        {
            guidPaths.Clear();
            if (!Directory.Exists("Assets")) return new string[0];
            return Directory.GetFiles("Assets", "*", SearchOption.AllDirectories)
                .Select(file => file.Replace('\\', '/'))
                .Where(file => !file.EndsWith(".meta") && (filter != "t:GameObject" || file.EndsWith(".prefab")))
                .OrderBy(file => file, StringComparer.Ordinal)
                .Select(AssetPathToGUID)
                .ToArray();
        }

        // Read from the asset's .meta file, else derived from its path.
        internal static string AssetPathToGUID(string path)
        {
            string metaLine = File.Exists(path + ".meta") ? File.ReadLines(path + ".meta").FirstOrDefault(l => l.StartsWith("guid:")) : null;
            string guid = metaLine != null ? metaLine.Substring(5).Trim() : Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(path))).ToLowerInvariant();
            guidPaths[guid] = path;
            return guid;
        }

        public static string GUIDToAssetPath(string guid)
        {
            if (!guidPaths.ContainsKey(guid)) FindAssets("t:Object");
            return guidPaths.TryGetValue(guid, out string path) ? path : "";
        }

        public static string GetAssetPath(Object asset) => asset.assetPath;

        public static Type GetMainAssetTypeAtPath(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".prefab": return typeof(GameObject);
                case ".png": case ".jpg": case ".tga": case ".psd": return typeof(Texture2D);
                case ".asset": return typeof(ScriptableObject);
                default: return typeof(Object);
            }
        }

        public static T LoadAssetAtPath<T>(string path) where T : Object => (T)LoadAssetAtPath(path, typeof(T));

        public static Object LoadAssetAtPath(string path, Type type)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            Type mainType = GetMainAssetTypeAtPath(path);
            if (mainType == typeof(ScriptableObject) && typeof(ScriptableObject).IsAssignableFrom(type)) return StandInSerializer.Read(path, type);
            if (!type.IsAssignableFrom(mainType)) return null;
            // Unity returns the same loaded object for the same path each time; this stub makes a
            // new instance on every call, so two loads are never the same reference.
            var asset = (Object)Activator.CreateInstance(mainType);
            asset.assetPath = path;
            return asset;
        }

        public static void CreateAsset(Object asset, string path)
        {
            asset.assetPath = path;
            StandInSerializer.Write(asset);
        }

        public static void SaveAssets()
        {
            foreach (Object asset in EditorUtility.TakeDirty())
            {
                if (asset.assetPath != null) StandInSerializer.Write(asset);
            }
        }

        /// <summary>
        /// Unity imports files changed on disk here; this stub does nothing.
        /// </summary>
        public static void Refresh() { }

        public static bool OpenAsset(Object target)
        {
            Console.WriteLine("Opened asset " + target.assetPath);
            return true;
        }

        // A gzip-compressed tar holding each listed file, and its .meta, under its path.
        public static void ExportPackage(string[] assetPathNames, string fileName, ExportPackageOptions flags)
        {
            using FileStream file = File.Create(fileName);
            using var gzip = new GZipStream(file, CompressionLevel.Optimal);
            using var tar = new TarWriter(gzip);
            // A Unity .unitypackage files each asset under a folder named by its guid; this stub
            // files the asset and its .meta under the asset's own path.
            foreach (string path in assetPathNames.SelectMany(p => new[] { p, p + ".meta" }).Where(File.Exists))
            {
                tar.WriteEntry(path, path);
            }
        }
    }

    // Showing it puts its items on the screen until the host picks one by its text.
    public sealed class GenericMenu
    {
        public delegate void MenuFunction();

        private readonly List<(string text, MenuFunction function)> items = new List<(string, MenuFunction)>();

        /// <summary>
        /// The on flag is ignored: Unity shows a checkmark by such an item, and this stub never
        /// marks one.
        /// </summary>
        public void AddItem(GUIContent content, bool on, MenuFunction function) => items.Add((content.text, function));
        public void AddSeparator(string path) => items.Add((path, null));
        public void ShowAsContext() => StandInScreen.openMenu = this;

        internal IEnumerable<string> ScreenLines() =>
            items.Select(item => "Menu: " + (item.function != null ? item.text : string.IsNullOrEmpty(item.text) ? "---" : item.text + "/---"));

        internal bool Pick(string text)
        {
            MenuFunction function = items.FirstOrDefault(item => item.function != null && item.text == text).function;
            if (function == null) return false;
            StandInScreen.openMenu = null;
            function();
            return true;
        }
    }
}
