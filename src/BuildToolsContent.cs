/*
 * Collects what the mod tools package is built from, in three shapes that BuildModTools reads:
 * full paths of content files sorted by role, project paths of assets to share through a bundle,
 * and the ProjectSettings assets with a tick each. The project settings list has to be gathered
 * before its ticks are loaded or saved, since both only walk the gathered entries and gathering
 * drops earlier ticks. Ticks live in editor prefs, so they outlast the list. The wizard's own GUID
 * selections live in a serialized asset instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UMod.Shared;
using UnityEditor;
using UnityEngine;

namespace UMod.BuildTools
{
    /// <summary>
    /// The files of the content folder that go into the mod tools package, as full paths.
    /// </summary>
    public sealed class BuildToolsContent
    {
        /// <summary>
        /// Picks the list that AddAdditionalScript and AddAdditionalAssembly fill: Editor goes to
        /// the editor list, and every other value goes to the runtime one.
        /// </summary>
        public enum IncludeExecutableType
        {
            Runtime,
            Editor,
        }

        public BuildToolsContent(string contentRoot)
        {
            ContentRoot = contentRoot;
        }

        public string ContentRoot { get; }

        /// <summary>
        /// Scripts built into every mod.
        /// </summary>
        public List<string> IncludeScripts { get; } = new List<string>();
        public List<string> AdditionalScripts { get; } = new List<string>();
        public List<string> AdditionalEditorScripts { get; } = new List<string>();
        public List<string> AdditionalAssemblies { get; } = new List<string>();
        public List<string> AdditionalEditorAssemblies { get; } = new List<string>();
        public List<string> AdditionalContents { get; } = new List<string>();

        /// <summary>
        /// Built anew on each read, in a fixed order from IncludeScripts to AdditionalContents; a
        /// path added to two lists comes out twice.
        /// </summary>
        public IEnumerable<string> AllFiles
        {
            get => IncludeScripts.Concat(AdditionalScripts).Concat(AdditionalEditorScripts)
                .Concat(AdditionalAssemblies).Concat(AdditionalEditorAssemblies).Concat(AdditionalContents);
        }

        public void AddIncludeScript(string path)
        {
            IncludeScripts.Add(path);
        }

        public void AddAdditionalScript(IncludeExecutableType type, string path)
        {
            (type == IncludeExecutableType.Editor ? AdditionalEditorScripts : AdditionalScripts).Add(path);
        }

        public void AddAdditionalAssembly(IncludeExecutableType type, string path)
        {
            (type == IncludeExecutableType.Editor ? AdditionalEditorAssemblies : AdditionalAssemblies).Add(path);
        }

        public void AddAdditionalContent(string path)
        {
            AdditionalContents.Add(path);
        }
    }

    /// <summary>
    /// The project assets shared with modders, built into an asset bundle and never shipped raw.
    /// </summary>
    public sealed class BuildToolsSharedContent
    {
        public List<string> SharedContents { get; } = new List<string>();

        public void AddAdditionalSharedContent(string path)
        {
            SharedContents.Add(path);
        }

        /// <summary>
        /// False for a project path inside an 'Editor' or 'UMod' folder, which can't be shared.
        /// </summary>
        public static bool CanIncludeSharedAssetRelative_Fast(string path)
        {
            // The second folder name is the first segment of the root namespace, as
            // UModInstallDirectory builds it, so renaming that namespace changes which folders are
            // refused.
            return !Trivial.FileSystemUtil.FileSystemUtil.IsDirectoryNameInPath(path, "Editor") &&
                !Trivial.FileSystemUtil.FileSystemUtil.IsDirectoryNameInPath(path, UModUtil.UModInstallDirectory.Name);
        }
    }

    /// <summary>
    /// The ProjectSettings assets of the project and which of them go into the package, kept in
    /// editor prefs.
    /// </summary>
    public sealed class BuildToolsProjectSettings
    {
        public sealed class ProjectSettingsAsset
        {
            public string assetName;
            public bool included;
        }

        /// <summary>
        /// The master switch is stored under this key itself and each asset's tick under the key
        /// plus a dot and its name, so ProjectSettings/Audio.asset uses prefsKey + ".Audio".
        /// </summary>
        private const string prefsKey = "umod.buildtools.wizard.projectsettings";

        public bool IncludeProjectSettings { get; set; }

        public List<ProjectSettingsAsset> SettingsAssets { get; } = new List<ProjectSettingsAsset>();

        public int AvailableCount
        {
            get => SettingsAssets.Count;
        }

        public int IncludedCount
        {
            // Stays 0 while project settings are off, however many assets are ticked.
            get => IncludeProjectSettings ? SettingsAssets.Count(asset => asset.included) : 0;
        }

        /// <summary>
        /// The project paths of the ticked assets while project settings are included.
        /// </summary>
        public IEnumerable<string> IncludedAssetPaths
        {
            // The switch is tested per element when the sequence is enumerated, not when the
            // property is read; asset name Audio gives "ProjectSettings/Audio.asset".
            get => SettingsAssets.Where(asset => IncludeProjectSettings && asset.included).Select(asset => "ProjectSettings/" + asset.assetName + ".asset");
        }

        public void GatherProjectSettings()
        {
            SettingsAssets.Clear();
            // A relative path, so the current directory must be the project folder; without that
            // folder the list stays empty.
            if (!Directory.Exists("ProjectSettings")) return;
            // Ordinal order keeps the list stable across file systems, with upper-case names
            // before lower-case ones.
            foreach (string file in Directory.GetFiles("ProjectSettings", "*.asset").OrderBy(file => file, StringComparer.Ordinal))
            {
                // New entries start unticked; LoadIncludedAssets restores their ticks.
                SettingsAssets.Add(new ProjectSettingsAsset { assetName = Path.GetFileNameWithoutExtension(file) });
            }
        }

        public void LoadIncludedAssets()
        {
            IncludeProjectSettings = EditorPrefs.GetBool(prefsKey);
            foreach (ProjectSettingsAsset asset in SettingsAssets)
            {
                // A name never saved reads as false, the EditorPrefs default.
                asset.included = EditorPrefs.GetBool(prefsKey + "." + asset.assetName);
            }
        }

        /// <summary>
        /// Only the gathered assets are written; ticks of assets no longer in the folder stay in
        /// prefs untouched.
        /// </summary>
        public void SaveIncludedAssets()
        {
            EditorPrefs.SetBool(prefsKey, IncludeProjectSettings);
            foreach (ProjectSettingsAsset asset in SettingsAssets)
            {
                EditorPrefs.SetBool(prefsKey + "." + asset.assetName, asset.included);
            }
        }
    }
}

namespace UMod.ModTools.Wizard
{
    /// <summary>
    /// The content page's selection: the content folder and the GUIDs ticked in each role.
    /// </summary>
    public sealed class WizardIncludeContent : ModScriptableAsset<WizardIncludeContent>
    {
        [Serializable]
        public sealed class IncludeAssetList
        {
            [SerializeField]
            private List<string> assetGuids = new List<string>();

            /// <summary>
            /// Duplicates are not checked, so a GUID added twice is stored twice; IsAssetIncluded
            /// scans the list linearly.
            /// </summary>
            public void AddIncludeAsset(string assetGuid)
            {
                assetGuids.Add(assetGuid);
            }

            public bool IsAssetIncluded(string assetGuid)
            {
                return assetGuids.Contains(assetGuid);
            }

            internal void Clear()
            {
                assetGuids.Clear();
            }
        }

        /// <summary>
        /// Null by default; ClearAll does not reset it.
        /// </summary>
        public string modContentRoot = null;
        public IncludeAssetList modIncludeContent = new IncludeAssetList();
        public IncludeAssetList additionalScripts = new IncludeAssetList();
        public IncludeAssetList additionalAssemblies = new IncludeAssetList();
        public IncludeAssetList additionalContent = new IncludeAssetList();

        public void ClearAll()
        {
            modIncludeContent.Clear();
            additionalScripts.Clear();
            additionalAssemblies.Clear();
            additionalContent.Clear();
        }
    }
}
