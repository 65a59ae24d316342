/*
 * Checks how the mod tools package is exported, both from the wizard's Export page and by calling
 * BuildToolsService directly. ProjectWithContent gives both tests a settings asset, a script, a
 * plain content file and a prefab. PackageEntries opens a built package as a gzipped tar and maps
 * each entry name to its text. The first test ticks something on each page, reads the Export
 * summary and expects the file only after the editor's next update. The second calls BuildModTools
 * with a null path, an empty path, a folder and a file name, and finally with settings that fail
 * validation.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Formats.Tar;
using UMod.BuildTools;
using UMod.ModTools;
using UMod.Shared;
using Xunit;

namespace ModToolsBuilder.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Reads every entry of the gzip-compressed tar into memory as text, keyed by entry name,
        /// so a later entry with the same name overwrites an earlier one.
        /// </summary>
        private static Dictionary<string, string> PackageEntries(string path)
        {
            var entries = new Dictionary<string, string>();
            using var tar = new TarReader(new GZipStream(File.OpenRead(path), CompressionMode.Decompress));
            for (TarEntry entry = tar.GetNextEntry(); entry != null; entry = tar.GetNextEntry())
            {
                entries[entry.Name] = new StreamReader(entry.DataStream).ReadToEnd();
            }
            return entries;
        }

        private static UnityProject ProjectWithContent()
        {
            var project = new UnityProject();
            project.Add("ProjectSettings/TagManager.asset", "tags");
            project.Add("Assets/Content/Scripts/Mover.cs", "class Mover {}");
            project.Add("Assets/Content/Art/notes.txt", "notes");
            project.Add("Assets/Root.prefab", "prefab");
            return project;
        }

        [Fact]
        public void ExportPackageBuildsTheChosenPackageOnTheNextUpdate()
        {
            using UnityProject project = ProjectWithContent();
            project.Open("Space Tools");
            project.GoTo("Project");
            // One choice is made on each page (TagManager, the content tree, the prefab tree and a
            // custom menu) so that every summary line checked below has something to report.
            project.Set("Include Project Settings:", "true");
            project.Set("TagManager", "true", -1);
            project.GoTo("Content");
            project.Set("Modding Content Folder:", "Assets/Content");
            project.Set("Foldout: Include Content", "true");
            project.Set("Foldout: Include Content", "true", 2);
            project.GoTo("Asset Sharing");
            project.Set("Foldout: Shared Assets", "true");
            project.Set("Foldout: Shared Assets", "true", 2);
            project.GoTo("Build Engine");
            project.Set("Toolbar: Options|Menus", "1");
            project.Set("Include Menu:", "true");
            project.GoTo("Security");
            project.Set("Allow Game Locking:", "true");
            project.GoTo("Export");
            Assert.Contains("Tools Package:\nSpace Tools, 1.0 by Acme Games\n", project.Screen);
            Assert.Contains("Project Settings:\n1 included\n", project.Screen);
            // The summary counts 0 scripts even though Mover.cs sits in the folder; notes.txt is
            // the one extra asset.
            Assert.Contains("Contents:\n0 assemblies, 0 scripts, 1 extra asset content\n", project.Screen);
            Assert.Contains("Options:\nInclude custom menu\n", project.Screen);
            Assert.Contains("Code Validation:\nValidation disabled\n", project.Screen);
            Assert.Contains("Game Locking:\nGame locking enabled\n", project.Screen);

            string packagePath = Path.Combine(project.Folder, "tools.unitypackage");
            // This sets the path that the save dialog behind '...' returns, and that path then
            // appears in the field.
            project.Do("answer " + packagePath);
            project.Click("Button: ...");
            Assert.Contains("= " + packagePath, project.Screen);
            // The click only schedules the export: no file exists until the update runs, and after
            // the update no window is open.
            project.Click("Button: Export Package");
            Assert.False(File.Exists(packagePath));
            project.Do("update");
            Assert.Equal("No window is open", project.Do("show"));

            Dictionary<string, string> entries = PackageEntries(packagePath);
            // The package holds the settings asset, the ticked content file, the ticked project
            // setting and a sharedassets list with one path per line.
            Assert.Equal(new[] { "Assets/UMod/Resources/Editor/ModToolsSettings.asset", "Assets/Content/Art/notes.txt", "ProjectSettings/TagManager.asset", "Assets/UMod/Resources/Editor/sharedassets" }, entries.Keys);
            Assert.Contains("\"AllowGameLocking\": true", entries["Assets/UMod/Resources/Editor/ModToolsSettings.asset"]);
            Assert.Equal("Assets/Root.prefab\n", entries["Assets/UMod/Resources/Editor/sharedassets"]);
            Assert.Contains("Mod tools package exported to " + packagePath, project.Log);
        }

        [Fact]
        public void TheBuildGoesWhereThePathSays()
        {
            using UnityProject project = ProjectWithContent();
            // The defaults alone leave the settings invalid, so a tools name is set before
            // building.
            ModToolsSettings settings = ModScriptableAsset<ModToolsSettings>.Active.Load();
            settings.SetupDefaults();
            settings.ToolsName = "Space Tools";
            var content = new BuildToolsContent("Assets/Content");
            content.AddIncludeScript(Path.GetFullPath("Assets/Content/Scripts/Mover.cs"));
            var shared = new BuildToolsSharedContent();
            shared.AddAdditionalSharedContent("Assets/Root.prefab");
            var projectSettings = new BuildToolsProjectSettings();
            projectSettings.GatherProjectSettings();
            projectSettings.SettingsAssets.ForEach(asset => asset.included = true);
            var service = new BuildToolsService();

            // A null path writes no package, but the shared assets list is still written into the
            // project.
            service.BuildModTools(null, settings, content, shared, projectSettings);
            Assert.Empty(Directory.GetFiles(".", "*.unitypackage"));
            Assert.Equal("Assets/Root.prefab\n", File.ReadAllText("Assets/UMod/Resources/Editor/sharedassets"));

            // An empty path writes '<tools name>.unitypackage' in the current folder. Shared
            // content is null and IncludeProjectSettings is still off, so only the settings asset
            // and the script go in.
            service.BuildModTools("", settings, content, null, projectSettings);
            Assert.Equal(new[] { "Assets/UMod/Resources/Editor/ModToolsSettings.asset", "Assets/Content/Scripts/Mover.cs" }, PackageEntries("Space Tools.unitypackage").Keys);

            // Building into an existing folder lays the files out without the leading Assets/ and
            // adds a package.json whose name joins the lowercased developer and tools names with
            // their spaces removed.
            Directory.CreateDirectory("upm");
            projectSettings.IncludeProjectSettings = true;
            service.BuildModTools("upm", settings, content, shared, projectSettings);
            Assert.True(File.Exists("upm/UMod/Resources/Editor/ModToolsSettings.asset"));
            Assert.True(File.Exists("upm/Content/Scripts/Mover.cs"));
            Assert.True(File.Exists("upm/ProjectSettings/TagManager.asset"));
            Assert.True(File.Exists("upm/UMod/Resources/Editor/sharedassets"));
            string package = File.ReadAllText("upm/package.json");
            Assert.Contains("\"name\": \"com.acmegames.spacetools\"", package);
            Assert.Contains("\"author\": \"Acme Games\"", package);

            // An extension without a leading dot fails validation, so the error is logged and no
            // file is written.
            settings.ModFileExtension = "mod";
            service.BuildModTools("invalid.unitypackage", settings, content, shared, projectSettings);
            Assert.Contains("Invalid settings: ModFileExtension", project.Log);
            Assert.False(File.Exists("invalid.unitypackage"));
        }
    }
}
