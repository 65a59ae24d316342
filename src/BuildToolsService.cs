/*
 * Turns the wizard's choices into one list of project paths and delivers it in one of three ways.
 * Settings are validated first, and any failure logs and stops before anything is built or
 * written. The list starts with the settings asset, then adds content files, ticked project
 * settings and, when shared assets exist, a freshly built asset bundle. The path argument then
 * decides between refreshing the project, copying into a package folder with a package.json, or
 * exporting a .unitypackage.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UMod.ModTools;
using UMod.Shared;
using UnityEditor;
using UnityEngine;

namespace UMod.BuildTools
{
    /// <summary>
    /// Builds the mod tools package from the wizard's choices.
    /// </summary>
    public sealed class BuildToolsService
    {
        private const string sharedAssetsBundleName = "sharedassets";

        /// <summary>
        /// Path null installs into the current project, an existing folder receives the UPM package
        /// contents, any other path (empty for the default name in the project folder) a .unitypackage.
        /// </summary>
        public void BuildModTools(string path, ModToolsSettings settings, BuildToolsContent content, BuildToolsSharedContent sharedContent, BuildToolsProjectSettings projectSettings)
        {
            // Failures are joined by enum name, e.g. "ToolsName, ModFileExtension".
            ModToolsSettings.ValidateSetting[] invalidSettings = settings.InvalidSettings();
            if (invalidSettings.Length > 0)
            {
                Log.Error(settings, "Failed to build the mod tools package. Invalid settings: " + string.Join(", ", invalidSettings));
                return;
            }

            string settingsPath = AssetDatabase.GetAssetPath(settings);
            List<string> files = new List<string> { settingsPath };
            if (content != null)
            {
                files.AddRange(content.AllFiles.Select(FileUtil.GetProjectRelativePath));
            }
            files.AddRange(projectSettings.IncludedAssetPaths);

            // Shared assets go in built into one bundle beside the settings asset, never raw.
            if (sharedContent != null && sharedContent.SharedContents.Count > 0)
            {
                // Backslashes from GetDirectoryName are turned into slashes so the bundle path
                // matches the other project paths and the Assets/ prefix test in WriteUpmPackage.
                string bundleFolder = Path.GetDirectoryName(settingsPath).Replace('\\', '/');
                AssetBundleBuild bundle = new AssetBundleBuild { assetBundleName = sharedAssetsBundleName, assetNames = sharedContent.SharedContents.ToArray() };
                // Always built for 64-bit Windows, whatever the editor's active build target.
                BuildPipeline.BuildAssetBundles(bundleFolder, new[] { bundle }, BuildAssetBundleOptions.None, BuildTarget.StandaloneWindows64);
                files.Add(bundleFolder + "/" + sharedAssetsBundleName);
            }

            // The bundle is built even here; the collected list is not used, as the files are
            // already in this project.
            if (path == null)
            {
                AssetDatabase.Refresh();
                Debug.Log("Mod tools package installed into the current project");
                return;
            }

            if (Directory.Exists(path))
            {
                WriteUpmPackage(path, settings, files);
            }
            else
            {
                // Relative to the current directory: tools name "My Tools" gives My
                // Tools.unitypackage in the project folder.
                if (path == string.Empty)
                {
                    path = settings.ToolsName + ".unitypackage";
                }
                AssetDatabase.ExportPackage(files.ToArray(), path, ExportPackageOptions.Default);
            }
            Debug.Log("Mod tools package exported to " + Path.GetFullPath(path));
        }

        /// <summary>
        /// Copies each file under its path below Assets (project settings under ProjectSettings/)
        /// and writes the package.json.
        /// </summary>
        private static void WriteUpmPackage(string folder, ModToolsSettings settings, List<string> files)
        {
            foreach (string file in files)
            {
                // Assets/Scripts/A.cs lands at folder/Scripts/A.cs, while
                // ProjectSettings/Audio.asset keeps its prefix; existing files are overwritten.
                string target = Path.Combine(folder, file.StartsWith("Assets/") ? file.Substring("Assets/".Length) : file);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }

            // The name joins the cleaned developer and tools names, e.g. "My Studio" and "Cool
            // Tools" give com.mystudio.cooltools; the version is copied unchecked.
            Dictionary<string, string> package = new Dictionary<string, string>
            {
                ["name"] = "com." + PackageNamePart(settings.DeveloperName) + "." + PackageNamePart(settings.ToolsName),
                ["version"] = settings.ToolsVersion,
                ["displayName"] = settings.ToolsName,
                ["author"] = settings.DeveloperName,
            };
            File.WriteAllText(Path.Combine(folder, "package.json"), JsonSerializer.Serialize(package, new JsonSerializerOptions { WriteIndented = true }));
        }

        private static string PackageNamePart(string text)
        {
            // Keeps only ASCII letters and digits after lower-casing, so a name with none of them
            // yields an empty part.
            return new string(text.ToLowerInvariant().Where(c => (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')).ToArray());
        }
    }
}
