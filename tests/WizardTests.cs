/*
 * Exercises the mod tools builder wizard inside a UnityProject test harness by declaring drawer
 * hooks for three wizard pages and then driving the wizard through its screen text. The first test
 * walks every page with Next, steps Back, closes the window and reads the saved settings asset.
 * The second opens with a name already given and checks which hooks were attached and which were
 * refused. ExportPageDrawer's static counter is the only state the hooks share with the tests.
 */
using System.Collections.Generic;
using System.IO;
using Trivial.ImGUI;
using UMod.BuildTools.Wizard;
using UMod.ModTools;
using UMod.Shared;
using UnityEditor;
using Xunit;

namespace ModToolsBuilder.Tests
{
    [UModToolsWindow]
    public sealed class TestToolWindow : EditorWindow
    {
    }

    [UModBuildToolsWizardDrawer("Test Drawer Page")]
    public sealed class NewPageDrawer : EditorWindowDrawerHook<UModBuildToolsWizardDrawerAttribute>
    {
        public override void OnImGUI() => ImGUILayout.Label("Drawn on the new page");
    }

    [UModBuildToolsWizardDrawer("security")]
    public sealed class SecurityPageDrawer : EditorWindowDrawerHook<UModBuildToolsWizardDrawerAttribute>
    {
        public override void OnImGUI() => ImGUILayout.Label("Drawn on the security page");
    }

    [UModBuildToolsWizardDrawer("Export")]
    public sealed class ExportPageDrawer : EditorWindowDrawerHook<UModBuildToolsWizardDrawerAttribute>
    {
        /// <summary>
        /// Static, so it keeps counting across every test in the run; tests compare against a value
        /// read beforehand rather than an absolute number.
        /// </summary>
        public static int enabledCount;
        public override void OnEnable() => enabledCount++;
    }

    public class WizardTests
    {
        [Fact]
        public void OpensFromItsMenuWalksThePagesAndSavesOnClose()
        {
            using var project = new UnityProject();
            project.Open();
            Assert.StartsWith("Window: Mod Tools Builder", project.Screen);
            // Next starts disabled because the required tools name is still empty; setting it is
            // what lets the walk below proceed.
            Assert.Contains("Button: Next (disabled)", project.Screen);
            Assert.DoesNotContain("Button: Back", project.Screen);

            project.Set("Mod Tools Name *:", "Space Tools");
            // The starting page is recorded first, and the loop stops on the first page whose
            // screen has no Next button.
            var pages = new List<string> { project.CurrentPage };
            while (project.Screen.Contains("Button: Next"))
            {
                project.Click("Button: Next");
                pages.Add(project.CurrentPage);
            }
            // A hook naming an unknown page adds that page, here placed between Security and
            // Export.
            Assert.Equal(new[] { "Package", "Project", "Content", "Asset Sharing", "Build Engine", "Security", "Test Drawer Page", "Export" }, pages);

            project.Click("Button: Back");
            Assert.Equal("Test Drawer Page", project.CurrentPage);
            Assert.Contains("Drawn on the new page", project.Screen);

            project.Do("close");
            Assert.Equal("No window is open", project.Do("show"));
            Assert.Contains("\"ToolsName\": \"Space Tools\"", File.ReadAllText("Assets/UMod/Resources/Editor/ModToolsSettings.asset"));
        }

        [Fact]
        public void DrawerHooksExtendPagesOrAreRefused()
        {
            using var project = new UnityProject();
            // Captured before Open so only the enable caused by this test is measured.
            int enabledBefore = ExportPageDrawer.enabledCount;
            project.Open("Space Tools");

            Assert.Contains("Failed to attach custom drawer hook to build tools wizard page 'Export'. Extending this page is not allowed", project.Log);
            // The refused Export hook is still enabled exactly once.
            Assert.Equal(enabledBefore + 1, ExportPageDrawer.enabledCount);

            project.GoTo("Security");
            string[] lines = project.Screen.Split('\n');
            // The security hook's label is expected third from the end of the screen text.
            Assert.Equal("Drawn on the security page", lines[lines.Length - 3]);
            Assert.DoesNotContain("Drawn on the new page", project.Screen);
        }
    }
}
