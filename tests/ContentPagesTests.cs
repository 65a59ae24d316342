/*
 * Drives the wizard's Project, Content and Asset Sharing pages through UnityProject, checking the
 * rendered screen text and what survives closing and reopening the window. Each page test adds
 * files to a temporary project, opens the wizard with a tools name, moves there with GoTo and
 * edits controls found by the text near them. Ticks are checked twice: after Next and then Back,
 * which redraws the page, and after a close and Open, which reads them back from what was saved.
 * The last three tests call HierarchyStructure, BuildToolsSharedContent and
 * BuildToolsProjectSettings directly, without the window.
 */
using System.IO;
using System.Linq;
using UMod.BuildTools;
using UMod.BuildTools.Wizard;
using Xunit;

namespace ModToolsBuilder.Tests
{
    public class ContentPagesTests
    {
        [Fact]
        public void ProjectPageKeepsTheTickedSettingsAssets()
        {
            using var project = new UnityProject();
            project.Add("ProjectSettings/InputManager.asset");
            project.Add("ProjectSettings/TagManager.asset");
            project.Open("Space Tools");
            project.GoTo("Project");
            // Settings assets are listed even before Include Project Settings is ticked, but their
            // toggles are disabled; TagManager's toggle is control #5.
            Assert.Contains("InputManager\nInfo: Input settings are not recommended\n", project.Screen);
            Assert.Contains("#5 Toggle:  = false (disabled)\nTagManager", project.Screen);

            // Ticking Include Project Settings enables the list, and skip 2 reaches the third
            // control counted from the Select line, which is TagManager's toggle #5.
            project.Set("Include Project Settings:", "true");
            project.Set("Select Included Project Settings:", "true", 2);
            // Next and then Back redraws the page from stored state, so the tick has to outlive
            // leaving the page.
            project.Click("Button: Next");
            project.Click("Button: Back");
            Assert.Contains("#5 Toggle:  = true\nTagManager", project.Screen);
            project.Do("close");

            // Reopening with no name still shows #2 and #5 ticked, so both ticks were saved when
            // the window closed.
            project.Open();
            project.GoTo("Project");
            Assert.Contains("#2 Toggle:  = true", project.Screen);
            Assert.Contains("#5 Toggle:  = true\nTagManager", project.Screen);
        }

        [Fact]
        public void ContentPageTicksScriptsByFolderAndKeepsThemInTheContentAsset()
        {
            using var project = new UnityProject();
            project.Add("Assets/Content/Scripts/Mover.cs");
            project.Add("Assets/Content/Scripts/Editor/MoverEditor.cs");
            project.Add("Assets/Content/Art/notes.txt");
            project.Open("Space Tools");
            project.GoTo("Content");
            // A folder that does not exist gives a warning in place of a usable content root.
            project.Set("Modding Content Folder:", "Assets/Missing");
            Assert.Contains("Warning: You will need to select a valid mod content root folder", project.Screen);

            // The answer command sets the path that the folder dialog opened by '...' returns, and
            // the field then shows it relative to the project, as Assets/Content.
            project.Do("answer " + Path.GetFullPath("Assets/Content"));
            project.Click("Button: ...");
            Assert.Contains("TextField:  = Assets/Content\n", project.Screen);
            project.Set("Foldout: Include Assemblies", "true");
            // The project holds no assemblies, so the open foldout shows only its note and the
            // empty-tree message.
            Assert.Contains("Include Assemblies = true\nAssembly dependencies will automatically be included in the generated mod tools package.\nNo content to display!", project.Screen);

            // Each Set opens one more foldout in the mod-content script tree; the skips count
            // controls from the first Mod Include Scripts line, and that count grows as folders
            // open.
            project.Set("Foldout: Mod Include Scripts", "true");
            project.Set("Foldout: Mod Include Scripts", "true", 1);
            project.Set("Foldout: Mod Include Scripts", "true", 3);
            project.Set("Foldout: Mod Include Scripts", "true", 2);
            // The Editor folder starts unticked and Mover.cs starts ticked.
            Assert.Contains("Toggle:  = false\nEditor", project.Screen);
            Assert.Contains("Toggle:  = true\nMover.cs", project.Screen);

            project.Set("Foldout: Include Scripts", "true");
            project.Set("Foldout: Include Scripts", "true", 1);
            project.Set("Foldout: Include Scripts", "true", 3);
            project.Set("Foldout: Include Scripts", "true", 5);
            // In the Include Scripts tree, a script that is already mod content is disabled and
            // labelled as such.
            Assert.Contains("Toggle:  = false (disabled)\nMover.cs\n(Already included as 'Mod Content')", project.Screen);
            // Occurrence 1 picks the second Mover.cs line, the one in the Include Scripts tree,
            // and skip -1 picks its toggle just above it; because the toggle is disabled, it stays
            // false.
            project.Set("Mover.cs", "true", -1, 1);
            project.Set("MoverEditor.cs", "true", -1);
            Assert.Contains("Toggle:  = false (disabled)\nMover.cs", project.Screen);

            // The pattern expects a ticked Content row and then a mixed one further down; (.|\n)*
            // spans lines, so only their order is checked.
            string ticks = "Toggle:  = true\nContent(.|\n)*Toggle:  = mixed\nContent";
            project.Click("Button: Next");
            project.Click("Button: Back");
            Assert.Contains("Foldout: Include Scripts = true", project.Screen);
            Assert.Matches(ticks, project.Screen);
            project.Do("close");

            // Closing writes the content root into the wizard's include asset as JSON text.
            Assert.Contains("\"modContentRoot\": \"Assets/Content\"", File.ReadAllText("Assets/UMod/Resources/Editor/WizardIncludeContent.asset"));
            project.Open();
            project.GoTo("Content");
            Assert.Matches(ticks, project.Screen);

            // A missing folder, kept when the window closes, keeps the ticks for the folder typed back.
            project.Set("Modding Content Folder:", "Assets/Missing");
            project.Do("close");
            project.Open();
            project.GoTo("Content");
            project.Set("Modding Content Folder:", "Assets/Content");
            Assert.Matches(ticks, project.Screen);

            // A deleted script leaves the tree.
            project.Set("Foldout: Mod Include Scripts", "true", 1);
            project.Set("Foldout: Mod Include Scripts", "true", 3);
            // Mover.cs is deleted while the page is open; after the redraw from Next and Back it
            // is no longer listed, while the Include Content foldout remains.
            File.Delete("Assets/Content/Scripts/Mover.cs");
            project.Click("Button: Next");
            project.Click("Button: Back");
            Assert.DoesNotContain("\nMover.cs", project.Screen);
            Assert.Contains("Foldout: Include Content", project.Screen);
        }

        [Fact]
        public void AssetSharingPageListsThePrefabsThatCanBeSharedAndKeepsTheTicks()
        {
            using var project = new UnityProject();
            project.Open("Space Tools");
            project.GoTo("Asset Sharing");
            project.Set("Foldout: Shared Assets", "true");
            // With no prefabs in the project, the open foldout reports that nothing is eligible.
            Assert.Contains("Info: No eligible shared assets were found in the project!", project.Screen);
            project.Do("close");

            // Of these, Gizmo lies in an Editor folder and Inside lies under Assets/UMod, and
            // notes.txt is not a prefab, so none of these three may appear.
            foreach (string prefab in new[] { "Prefabs/Ship", "Prefabs/Editor/Gizmo", "UMod/Inside", "Root", "Alpha" })
            {
                project.Add("Assets/" + prefab + ".prefab");
            }
            project.Add("Assets/Prefabs/notes.txt");
            project.Open();
            project.GoTo("Asset Sharing");
            // Skip 1 opens the foldout drawn after Shared Assets, which shows the tree under
            // Assets.
            project.Set("Foldout: Shared Assets", "true", 1);
            string tree = project.Screen.Substring(project.Screen.IndexOf("Assets\n"));
            // Folders come before files and files are sorted by name: Prefabs comes before
            // Alpha.prefab even though P sorts after A, and each row is followed by an Image line.
            Assert.Matches("Assets\n.*\n.*\nPrefabs\nImage\n.*\nAlpha.prefab\nImage\n.*\nRoot.prefab\n", tree);
            Assert.DoesNotContain("Inside", tree);

            // Skip -1 is the toggle drawn just above the Root.prefab row.
            project.Set("Root.prefab", "true", -1);
            // Assets shows mixed because Alpha.prefab is still unticked, as the check after
            // deleting it confirms.
            Assert.Contains("Toggle:  = mixed\nAssets", project.Screen);
            // Opening two more foldouts shows what Prefabs holds: Ship.prefab is listed as ticked,
            // and Gizmo and notes.txt are not listed at all.
            project.Set("Foldout: Shared Assets", "true", 3);
            project.Set("Foldout: Shared Assets", "true", 4);
            Assert.Contains("Toggle:  = true\nShip.prefab", project.Screen);
            Assert.DoesNotContain("Gizmo", project.Screen);
            Assert.DoesNotContain("notes.txt", project.Screen);
            project.Do("close");

            // After reopening, both the open foldout and the ticks come back from what was saved
            // on close.
            project.Open();
            project.GoTo("Asset Sharing");
            Assert.Contains("Foldout: Shared Assets = true", project.Screen);
            Assert.Contains("Toggle:  = mixed\nAssets", project.Screen);
            project.Set("Foldout: Shared Assets", "true", 1);
            Assert.Contains("Toggle:  = true\nRoot.prefab", project.Screen);
            Assert.Contains("Toggle:  = true\nPrefabs", project.Screen);

            // A deleted prefab leaves the tree and its folder's count.
            File.Delete("Assets/Alpha.prefab");
            // With Alpha gone, every prefab left is ticked, so Assets turns from mixed to true.
            project.Click("Button: Next");
            project.Click("Button: Back");
            Assert.Contains("Toggle:  = true\nAssets", project.Screen);
        }

        [Fact]
        public void HierarchyStructureBuildsAndSortsTheTree()
        {
            // The root path is not a node of its own: its children are Scripts and z.cs, and b.cs,
            // which sits inside Scripts, reports depth 2.
            var hierarchy = new HierarchyStructure("Assets");
            HierarchyNode file = hierarchy.GetOrCreateNode("Assets/Scripts/b.cs");
            // Asking again for the same path returns the same node rather than a new one.
            Assert.Same(file, hierarchy.GetOrCreateNode("Assets/Scripts/b.cs"));
            hierarchy.GetOrCreateNode("Assets/Scripts/a.cs");
            hierarchy.GetOrCreateNode("Assets/Scripts/Editor/c.cs");
            hierarchy.GetOrCreateNode("Assets/z.cs");
            // After SortNodes, the folder Editor comes ahead of a.cs and b.cs.
            hierarchy.SortNodes();

            Assert.Equal(new[] { "Scripts", "z.cs" }, hierarchy.Root.Select(node => node.Name));
            HierarchyNode scripts = hierarchy.Root.First();
            Assert.Equal(new[] { "Editor", "a.cs", "b.cs" }, scripts.Select(node => node.Name));
            Assert.False(file.IsFolder);
            Assert.Equal(2, file.HierarchyDepth);
        }

        [Fact]
        public void SharedAssetsOutsideEditorAndInstallFoldersOnly()
        {
            // A folder named Editors passes, while a folder named exactly Editor, or one under
            // Assets/UMod, excludes the asset.
            Assert.True(BuildToolsSharedContent.CanIncludeSharedAssetRelative_Fast("Assets/Prefabs/Ship.prefab"));
            Assert.True(BuildToolsSharedContent.CanIncludeSharedAssetRelative_Fast("Assets/Editors/Ship.prefab"));
            Assert.False(BuildToolsSharedContent.CanIncludeSharedAssetRelative_Fast("Assets/Prefabs/Editor/Ship.prefab"));
            Assert.False(BuildToolsSharedContent.CanIncludeSharedAssetRelative_Fast("Assets/UMod/Ship.prefab"));
        }

        [Fact]
        public void ProjectSettingsAreCountedOnlyWhileIncluded()
        {
            using var project = new UnityProject();
            project.Add("ProjectSettings/TagManager.asset");
            project.Add("ProjectSettings/notes.txt");
            // The list holds ProjectSettings, which UnityProject writes, and TagManager, but not
            // notes.txt.
            var settings = new BuildToolsProjectSettings();
            settings.GatherProjectSettings();
            Assert.Equal(new[] { "ProjectSettings", "TagManager" }, settings.SettingsAssets.Select(asset => asset.assetName));
            // A ticked asset counts toward IncludedCount only while IncludeProjectSettings is on,
            // which is why the count goes from 0 to 1 here.
            settings.SettingsAssets[1].included = true;
            Assert.Equal(0, settings.IncludedCount);
            settings.IncludeProjectSettings = true;
            Assert.Equal(1, settings.IncludedCount);
            settings.SaveIncludedAssets();

            // A fresh instance reads back both the include switch and each asset's tick.
            var readBack = new BuildToolsProjectSettings();
            readBack.GatherProjectSettings();
            readBack.LoadIncludedAssets();
            Assert.True(readBack.IncludeProjectSettings);
            Assert.Equal(new[] { false, true }, readBack.SettingsAssets.Select(asset => asset.included));
        }
    }
}
