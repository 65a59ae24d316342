using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace UMod.Shared
{
    /// <summary>
    /// Finds the classes marked with a hook attribute in the loaded assemblies and creates the hooks.
    /// </summary>
    public static class EventHooks
    {
        private static readonly Dictionary<Type, List<Type>> hookTypes = new Dictionary<Type, List<Type>>();

        public static void LoadEventHooks<TAttribute>() where TAttribute : Attribute
        {
            hookTypes[typeof(TAttribute)] = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => ModReflect.HasAttribute<TAttribute>(type, false))
                .ToList();
        }

        /// <summary>
        /// A new instance of each loaded hook class that derives from THook, with its Attribute set.
        /// </summary>
        public static THook[] GetEventHookImplementations<THook, TAttribute>() where TAttribute : Attribute
        {
            hookTypes.TryGetValue(typeof(TAttribute), out List<Type> types);
            return (types ?? new List<Type>())
                .Where(type => typeof(THook).IsAssignableFrom(type) && !type.IsAbstract)
                .Select(type =>
                {
                    var hook = (THook)Activator.CreateInstance(type);
                    typeof(THook).GetProperty("Attribute").SetValue(hook, type.GetCustomAttribute<TAttribute>(false));
                    return hook;
                })
                .ToArray();
        }
    }

    /// <summary>
    /// Base of the classes that draw on an editor window, named by their TAttribute.
    /// </summary>
    public abstract class EditorWindowDrawerHook<TAttribute> where TAttribute : Attribute
    {
        public EditorWindow window = null;

        public TAttribute Attribute { get; internal set; }

        public virtual void OnEnable() { }
        public virtual void OnDisable() { }
        public virtual void OnImGUI() { }
    }

    public static class Log
    {
        public static void Error(UnityEngine.Object context, string message)
        {
            Debug.LogError(message, context);
        }
    }

    public static class UModUtil
    {
        /// <summary>
        /// The project's folder under Assets named after the root namespace.
        /// </summary>
        public static DirectoryInfo UModInstallDirectory
        {
            get => new DirectoryInfo(Path.GetFullPath("Assets/" + typeof(UModUtil).Namespace.Split('.')[0]));
        }

        /// <summary>
        /// The add-on folder, or null when the project has none.
        /// </summary>
        public static DirectoryInfo UModAddOnInstallDirectory
        {
            get
            {
                DirectoryInfo addOnDirectory = new DirectoryInfo(UModInstallDirectory.FullName + "AddOns");
                return addOnDirectory.Exists ? addOnDirectory : null;
            }
        }

        /// <summary>
        /// The project path of the install folder's Resources/Editor, where the package's assets live.
        /// </summary>
        internal static string EditorResourcesFolder
        {
            get => FileUtil.GetProjectRelativePath(Path.Combine(UModInstallDirectory.FullName, "Resources/Editor"));
        }
    }

    /// <summary>
    /// A scriptable asset stored in the install folder's Resources/Editor, reached through Active.
    /// </summary>
    public abstract class ModScriptableAsset<T> : ScriptableObject where T : ModScriptableAsset<T>
    {
        private static ModScriptableAsset<T> active = null;
        private static T loaded = null;
        private static string loadedPath = null;

        /// <summary>
        /// The loader for T.
        /// </summary>
        public static ModScriptableAsset<T> Active
        {
            get => active ?? (active = CreateInstance<Loader>());
        }

        /// <summary>
        /// Returns the stored asset of T, creating and saving it when none exists yet. The loaded
        /// instance is kept; useLoaded false reads it again from disk.
        /// </summary>
        public T Load(bool useLoaded = true)
        {
            // The instance is kept for one project folder; another one (or a deleted asset) loads again.
            string folder = UModUtil.EditorResourcesFolder;
            string path = Path.GetFullPath(AssetPath<T>(folder));
            if (!useLoaded || loaded == null || loadedPath != path || !File.Exists(path))
            {
                loaded = LoadOrCreate<T>(folder);
                loadedPath = path;
            }
            return loaded;
        }

        public TAsset LoadOrCreate<TAsset>(string folder) where TAsset : ScriptableObject
        {
            TAsset asset = AssetDatabase.LoadAssetAtPath<TAsset>(AssetPath<TAsset>(folder));
            if (asset == null)
            {
                asset = CreateInstance<TAsset>();
                AssetDatabase.CreateAsset(asset, AssetPath<TAsset>(folder));
            }
            return asset;
        }

        public void Save()
        {
            EditorUtility.SetDirty(this);
            AssetDatabase.SaveAssets();
        }

        private static string AssetPath<TAsset>(string folder)
        {
            return folder + "/" + typeof(TAsset).Name + ".asset";
        }

        private sealed class Loader : ModScriptableAsset<T>
        {
        }
    }

    /// <summary>
    /// Base of the assets that hold a package's editor resources.
    /// </summary>
    public abstract class EditorResources : ScriptableObject
    {
        /// <summary>
        /// The package's resources asset of type T when there is one, else a new instance.
        /// </summary>
        public static T LoadPackageData<T>() where T : EditorResources
        {
            return AssetDatabase.LoadAssetAtPath<T>(UModUtil.EditorResourcesFolder + "/" + typeof(T).Name + ".asset") ?? CreateInstance<T>();
        }
    }

    /// <summary>
    /// Keeps a type by its assembly-qualified name.
    /// </summary>
    [Serializable]
    public sealed class ModSerializedType
    {
        [SerializeField]
        private string assemblyQualifiedName = "";

        public bool HasValidType
        {
            get => ResolveType() != null;
        }

        public void ClearReference()
        {
            assemblyQualifiedName = "";
        }

        private Type ResolveType()
        {
            if (string.IsNullOrEmpty(assemblyQualifiedName)) return null;
            return Type.GetType(assemblyQualifiedName, name => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name), null, false);
        }

        public static explicit operator ModSerializedType(Type type)
        {
            return new ModSerializedType { assemblyQualifiedName = type.AssemblyQualifiedName };
        }

        public static explicit operator Type(ModSerializedType serializedType)
        {
            return serializedType.ResolveType();
        }
    }

    public static class ModReflect
    {
        /// <summary>
        /// False also when the type's attributes can't be loaded, as none of them is then a T.
        /// </summary>
        public static bool HasAttribute<T>(Type type, bool inherit) where T : Attribute
        {
            try
            {
                return type.IsDefined(typeof(T), inherit);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
    }

    public static class FileSystemUtil
    {
        /// <summary>
        /// True when one of the file's folders has that name.
        /// </summary>
        public static bool IsDirectoryNameInPath(FileInfo file, string directoryName)
        {
            return Trivial.FileSystemUtil.FileSystemUtil.IsDirectoryNameInPath(file.FullName, directoryName);
        }
    }
}
