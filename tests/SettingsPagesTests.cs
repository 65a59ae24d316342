/*
 * Covers the wizard's settings pages and the ModToolsSettings rules behind them. The page tests
 * open the wizard in a project whose player settings name the company Acme Games, the product
 * Space Quest and version 2.1. They check field defaults, validity markers, the Next button,
 * object pickers, the menu item editor and the security page, and they check that typed values
 * survive closing and reopening. SettingsValidationAndSyncRules checks the same rules on a
 * settings instance, without the window.
 */
using System.IO;
using UMod.ModTools;
using UnityEngine;
using Xunit;

namespace ModToolsBuilder.Tests
{
    public class SettingsPagesTests
    {
        [Fact]
        public void PackagePageAppliesDefaultsOnceValidatesAndKeepsWhatIsTyped()
        {
            using var project = new UnityProject();
            project.Open();
            // On first open the tools name is empty, so it is marked invalid and Next is disabled;
            // version and extension show their defaults, and the developer field shows the company
            // from player settings, disabled.
            Assert.Contains("Image: This field is not valid", project.Screen);
            Assert.Contains("TextField:  = 1.0", project.Screen);
            Assert.Contains("TextField:  = .mod", project.Screen);
            Assert.Contains("TextField:  = Acme Games (disabled)", project.Screen);
            Assert.Contains("Button: Next (disabled)", project.Screen);

            project.Set("Mod Tools Name *:", "Space Tools");
            Assert.DoesNotContain("Image: This field is not valid", project.Screen);
            // Appending a newline lets the check match a Next button drawn on the last line of the
            // screen.
            Assert.Contains("Button: Next\n", project.Screen + "\n");

            // The control one past the Developer Name line is turned off first; until then the
            // field stays disabled and shows the player-settings company.
            project.Set("Developer Name *:", "false", 1);
            project.Set("Developer Name *:", "Own Studio");
            // An extension without its leading dot is marked invalid.
            project.Set("Mod File Extension:", "mod");
            Assert.Contains("Image: This field is not valid", project.Screen);
            project.Set("Mod File Extension:", ".pak");
            project.Do("close");

            // Reopening shows all three typed values, so they were saved on close.
            project.Open();
            Assert.Contains("TextField:  = Space Tools", project.Screen);
            Assert.Contains("TextField:  = Own Studio", project.Screen);
            Assert.Contains("TextField:  = .pak", project.Screen);
        }

        [Fact]
        public void FirstRunWindowIsPickedFromTheToolWindows()
        {
            using var project = new UnityProject();
            project.Open("Space Tools");
            // Skip 1 is the control after the field on that line; clicking it lists None, a
            // separator and the test's tool window.
            project.Click("Mod Tools First Run Window:", 1);
            Assert.Contains("Menu: None\nMenu: ---\nMenu: ModToolsBuilder/Tests/TestToolWindow", project.Screen);

            // The pick command chooses a menu entry, and after show redraws the screen the field
            // names the chosen window type by its full name.
            project.Do("pick ModToolsBuilder/Tests/TestToolWindow");
            project.Do("show");
            Assert.Contains("TextField: ModToolsBuilder.Tests.TestToolWindow = (TestToolWindow)", project.Screen);
            Assert.DoesNotContain("Menu:", project.Screen);

            project.Click("Mod Tools First Run Window:", 1);
            // Picking None clears the choice, and the field then shows (None).
            project.Do("pick None");
            project.Do("show");
            Assert.Contains("TextField:  = (None)", project.Screen);
        }

        [Fact]
        public void SettingsValidationAndSyncRules()
        {
            using var project = new UnityProject();
            var settings = ScriptableObject.CreateInstance<ModToolsSettings>();
            settings.SetupDefaults();
            Assert.False(settings.AllSettingsValid());
            // A whitespace-only name fails the same as an empty one.
            settings.ToolsName = "  ";
            Assert.False(settings.IsSettingValid(ModToolsSettings.ValidateSetting.ToolsName));
            settings.ToolsName = "Space Tools";
            Assert.True(settings.AllSettingsValid());

            // A missing dot, a dot on its own, a hyphen after the dot and an empty string all
            // fail.
            foreach (string extension in new[] { "mod", ".", ".m-d", "" })
            {
                settings.ModFileExtension = extension;
                Assert.False(settings.IsSettingValid(ModToolsSettings.ValidateSetting.ModFileExtension), extension);
            }

            // While SyncDeveloperName is on, the getter returns the player-settings company; the
            // value set in the meantime is kept and shows once syncing is off.
            settings.DeveloperName = "Own Studio";
            Assert.Equal("Acme Games", settings.DeveloperName);
            settings.SyncDeveloperName = false;
            Assert.Equal("Own Studio", settings.DeveloperName);
            // GameVersion comes from bundleVersion in ProjectSettings.asset.
            Assert.Equal("2.1", settings.GameVersion);

            // Rewriting the player settings without productName makes the game name invalid, so
            // the name is read from the file when it is checked.
            File.WriteAllText("ProjectSettings/ProjectSettings.asset", "PlayerSettings:\n");
            Assert.False(settings.IsSettingValid(ModToolsSettings.ValidateSetting.GameName));
        }

        [Fact]
        public void BuildEnginePageEditsOptionsAndMenuEntries()
        {
            using var project = new UnityProject();
            project.Open("Space Tools");
            project.GoTo("Build Engine");
            project.Set("Allow Scripts In Mods:", "true");
            // The toggle is drawn on the line after its label.
            Assert.Contains("Toggle:  = true", project.Screen.Split("Allow Scripts In Mods:")[1].Split('\n')[1]);

            // Toolbar index 1 switches to the Menus tab.
            project.Set("Toolbar: Options|Menus", "1");
            project.Set("Include Menu:", "true");
            // Two clicks add two menu items, and occurrence 1 then addresses the second item's
            // field and buttons.
            project.Click("Button: +");
            project.Click("Button: +");
            project.Set("Menu Item Path:", "Tools/First");
            project.Set("Menu Item Path:", "Tools/Second", occurrence: 1);
            // Moving the second item up puts Tools/Second first.
            project.Click("Button: Move item up", occurrence: 1);
            Assert.True(project.Screen.IndexOf("= Tools/Second") < project.Screen.IndexOf("= Tools/First"));

            // Tools/Second, now first, becomes a separator, and Tools/First, now second, is
            // disabled.
            project.Click("Toggle between menu item / menu separator mode");
            project.Click("Toggle enabled / disabled", occurrence: 1);
            Assert.Contains("<Separator menu item>", project.Screen);
            Assert.Contains("<Disabled menu item>", project.Screen);

            // The preview shows the separator under its path's folder as Tools/--- and leaves the
            // disabled item out.
            project.Click("Button: Preview");
            Assert.Contains("Menu: Tools/---", project.Screen);
            Assert.DoesNotContain("Menu: Tools/First", project.Screen);

            // The item is re-enabled, and then skip 2 from the first Menu Action line opens an
            // object picker, where the test's tool window is picked.
            project.Click("Toggle enabled / disabled", occurrence: 1);
            project.Click("Menu Action:", 2);
            project.Do("pick ModToolsBuilder/Tests/TestToolWindow");
            project.Do("show");
            Assert.Contains("TextField: ModToolsBuilder.Tests.TestToolWindow = (TestToolWindow)", project.Screen);

            // After the row for element 0, the separator, is set, '-' removes that separator.
            project.Set("Menu Items [0]", "true");
            project.Click("Button: -");
            Assert.DoesNotContain("<Separator menu item>", project.Screen);
        }

        [Fact]
        public void SecurityPageFollowsTheScriptsOptionAndEditsTheRestrictions()
        {
            using var project = new UnityProject();
            project.Add("Assets/Restrictions.asset", "{}");
            project.Open("Space Tools");
            project.GoTo("Security");
            // Script execution stays off and disabled, with a hint, while Allow Scripts In Mods is
            // off, and Edit shows only once a restrictions asset is set.
            Assert.Contains("Toggle:  = false (disabled)", project.Screen.Split("Allow Script Execution:")[1].Split('\n')[1]);
            Assert.Contains("Info: Enable 'Allow Scripts In Mods' option", project.Screen);
            Assert.DoesNotContain("Button: Edit", project.Screen);

            project.Set("Security Restrictions Asset:", "Assets/Restrictions.asset");
            // Edit only logs which asset it opened.
            project.Click("Button: Edit");
            Assert.Contains("Opened asset Assets/Restrictions.asset", project.Log);

            // Back leads to Build Engine to allow scripts, and Next returns here with the toggle
            // enabled but still unticked.
            project.Click("Button: Back");
            project.Set("Allow Scripts In Mods:", "true");
            project.Click("Button: Next");
            Assert.EndsWith("Toggle:  = false", project.Screen.Split("Allow Script Execution:")[1].Split('\n')[1]);
            Assert.DoesNotContain("Info: Enable 'Allow Scripts In Mods' option", project.Screen);
        }
    }
}
