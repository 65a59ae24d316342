/*
 * Wizard page that lets the user choose where the mod tools are exported, shows a summary of
 * settings collected by the other wizard pages, and starts the build. The export choices are
 * loaded from EditorPrefs when the page is shown and written back when it is hidden. OnShow also
 * adds OnUpdate to the editor update loop, and OnHide removes it. The export buttons in OnImGUI
 * only set a flag and choose the package kind. On the next editor update that flag triggers
 * StartBuild, which closes the window, regenerates content from the sibling pages, saves and
 * reloads the tool settings, and passes everything to BuildToolsService.
 */
using System.IO;
using UnityEditor;
using UMod.Shared;
using UMod.ModTools;
using Trivial.ImGUI;

namespace UMod.BuildTools.Wizard
{
    class WizardExportPage : WizardPage
    {
        /// <summary>
        /// Pixel width of the left label column, so every value in the rows below starts at the
        /// same x position.
        /// </summary>
        private const int labelWidth = 200;

        private WizardContentPage contentPage = null;
        private WizardAssetSharingPage assetSharingPage = null;
        private ModToolsSettings toolSettings = null;

        /// <summary>
        /// Content snapshot taken in OnShow and used only by GetContentSummary; StartBuild builds
        /// its own fresh copy instead of reading this one.
        /// </summary>
        private BuildToolsContent toolContent = null;
        private BuildToolsSharedContent toolSharedContent = null;
        private BuildToolsProjectSettings projectSettings = null;

        /// <summary>
        /// These three values persist between wizard sessions through EditorPrefs, being read in
        /// OnShow and written in OnHide under the same keys.
        /// </summary>
        private bool exportInCurrentProject = false;
        private string exportPath = string.Empty;
        private string exportFolder = string.Empty;

        /// <summary>
        /// Set by the export buttons and consumed by OnUpdate, so the build starts from the editor
        /// update callback instead of inside the GUI draw call.
        /// </summary>
        private bool startBuildFlag = false;

        /// <summary>
        /// Read by OnUpdate together with startBuildFlag to pick a plain package build or a UPM
        /// folder build.
        /// </summary>
        private bool asUpmPackage = false;

        public WizardExportPage(WizardContentPage contentPage, WizardAssetSharingPage assetSharingPage, ModToolsSettings toolSettings, BuildToolsProjectSettings settings, WizardEditorResources resources)
            : base("Export", resources.buildIcon)
        {
            this.contentPage = contentPage;
            this.assetSharingPage = assetSharingPage;
            this.toolSettings = toolSettings;
            this.projectSettings = settings;
        }

        public override void OnShow()
        {
            // When a key has never been written, EditorPrefs returns false or an empty string, so
            // a first run starts with export outside the project and blank paths.
            exportInCurrentProject = EditorPrefs.GetBool("umod.buildtools.wizard.exportinproject");
            exportPath = EditorPrefs.GetString("umod.buildtools.wizard.exportpath");
            exportFolder = EditorPrefs.GetString("umod.buildtools.wizard.exportfolder");

            // Generated once per show, so the Contents summary does not change while the page
            // stays visible.
            toolContent = contentPage.GenerateToolContents();
            // Must be matched by the removal in OnHide; otherwise OnUpdate would keep running
            // after the page is hidden.
            EditorApplication.update += OnUpdate;

            base.OnShow();
        }

        public override void OnHide()
        {
            EditorPrefs.SetBool("umod.buildtools.wizard.exportinproject", exportInCurrentProject);
            EditorPrefs.SetString("umod.buildtools.wizard.exportpath", exportPath);
            EditorPrefs.SetString("umod.buildtools.wizard.exportfolder", exportFolder);
            EditorApplication.update -= OnUpdate;

            base.OnHide();
        }

        private void OnUpdate()
        {
            if (startBuildFlag)
            {
                // The flag is cleared before building, so one click starts exactly one build.
                startBuildFlag = false;
                StartBuild(asUpmPackage);
            }
        }

        public override void OnImGUI()
        {
            ImGUI.SetNextStyle(ImGUIStyle.Heading1);
            ImGUILayout.Label("Export To");
            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);

            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Pixels);
            ImGUI.SetNextTooltip("Should the mod tools package be generated in the current project. This is useful if you want to build mods inside your game project");
            ImGUILayout.Label("Export In Current Project:");
            // Turning this on hides the path row below, and StartBuild then ignores exportPath.
            exportInCurrentProject = ImGUILayout.Toggle(exportInCurrentProject);
            ImGUILayout.EndLayout();

            if (!exportInCurrentProject)
            {
                ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
                ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Pixels);
                ImGUI.SetNextTooltip("The path where the mod tools package should be exported to");
                ImGUILayout.Label("Export Path:");
                // An empty path is accepted; as the help box says, the default file name and the
                // project folder are used.
                exportPath = ImGUILayout.TextField(exportPath, true);
                ImGUI.SetNextWidth(30, ImGUISizeMode.Pixels);
                ImGUI.SetNextTooltip("Browse to location in save file dialog");
                if (ImGUILayout.Button("..."))
                {
                    string exportName = toolSettings.ToolsName;
                    // SaveFilePanel returns an empty string on cancel, and the check below then
                    // keeps the previous path.
                    string selectedPath = EditorUtility.SaveFilePanel("Create Mod Tools Package", "", exportName, "unitypackage");
                    if (!string.IsNullOrEmpty(selectedPath))
                    {
                        exportPath = selectedPath;
                        // Forces a redraw so the newly picked path appears in the text field at
                        // once.
                        MainWindow.Repaint();
                    }
                }
                ImGUILayout.EndLayout();
                ImGUILayout.Space(10);
                ImGUI.SetNextStyle(ImGUIStyle.HelpBox);
                ImGUILayout.Label("The mod tools package will exported to the location specified above. If no path is provided the default file name will be used and the package will be exported to the current Unity project folder");
            }
            else
            {
                ImGUILayout.Space(10);
                ImGUI.SetNextStyle(ImGUIStyle.HelpBox);
                ImGUILayout.Label("The mod tools package will be installed into the current Unity project so that you can build mods for the current project");
            }

            ImGUI.SetNextStyle(ImGUIStyle.Heading1);
            ImGUILayout.Label("Summary");
            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Pixels);
            ImGUILayout.Label("Tools Package:");
            ImGUILayout.Label($"{toolSettings.ToolsName}, {toolSettings.ToolsVersion} by {toolSettings.DeveloperName}");
            ImGUILayout.EndLayout();


            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Pixels);
            ImGUILayout.Label("Project Settings:");
            ImGUILayout.Label(GetProjectSettingsSummary());
            ImGUILayout.EndLayout();

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Pixels);
            ImGUILayout.Label("Contents:");
            ImGUILayout.Label(GetContentSummary());
            ImGUILayout.EndLayout();

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Pixels);
            ImGUILayout.Label("Options:");
            ImGUILayout.Label(GetBuildEngineSummary());
            ImGUILayout.EndLayout();

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Pixels);
            ImGUILayout.Label("Code Validation:");
            ImGUILayout.Label(GetValidationSummary());
            ImGUILayout.EndLayout();

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Pixels);
            ImGUILayout.Label("Game Locking:");
            ImGUILayout.Label(GetGameLockingSummary());
            ImGUILayout.EndLayout();

            ImGUILayout.Space(0);
            ImGUI.SetNextHeight(30, ImGUISizeMode.Pixels);
            ImGUI.SetNextTooltip("Build the mod tools package using the settings specified");
            if (ImGUILayout.Button("Export Package"))
            {
                // Plain package export; StartBuild runs on the next editor update.
                asUpmPackage = false;
                startBuildFlag = true;
            }

            // A 1-pixel-high, full-width empty box between two spacers draws a horizontal divider.
            ImGUI.SetNextExpandWidth(true);
            ImGUI.SetNextHeight(1, ImGUISizeMode.Pixels);
            ImGUILayout.Space(40);
            ImGUILayout.Box("");
            ImGUILayout.Space(40);

            ImGUI.SetNextStyle(ImGUIStyle.Heading1);
            ImGUILayout.Label("UPM Package (Experimental)");

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Pixels);
            ImGUILayout.Label("Export Folder:");
            exportFolder = ImGUILayout.TextField(exportFolder, true);
            ImGUI.SetNextWidth(30, ImGUISizeMode.Pixels);
            
            if (ImGUILayout.Button("..."))
            {
                // Cancelling returns an empty string, which leaves exportFolder unchanged.
                string selectedPath = EditorUtility.OpenFolderPanel("Select Export Folder", "", "");
                if (!string.IsNullOrEmpty(selectedPath))
                {
                    exportFolder = selectedPath;
                    MainWindow.Repaint();
                }
            }
            ImGUILayout.EndLayout();

            ImGUILayout.Space(0);
            ImGUI.SetNextHeight(30, ImGUISizeMode.Pixels);
            ImGUI.SetNextTooltip("Build the mod tools as a UPM package to be published on github");
            if (ImGUILayout.Button("Export UPM Package Contents"))
            {
                // The UPM export uses exportFolder, whatever the state of the "Export In Current
                // Project" toggle.
                asUpmPackage = true;
                startBuildFlag = true;
            }
        }

        private void StartBuild(bool buildAsUPMPackage)
        {
            // The wizard window is closed before the build begins.
            CloseWindow();

            BuildToolsService toolsService = new BuildToolsService();
            // Path precedence: a UPM build always uses exportFolder; otherwise export in the
            // current project gives null, and anything else gives exportPath. For example, toggle
            // on with UPM gives exportFolder, and toggle on without UPM gives null.
            string path = exportPath;
            if (exportInCurrentProject)
                path = null;
            if (buildAsUPMPackage)
                path = exportFolder;

            // Content is regenerated here so the build reflects the current page state, not the
            // snapshot taken in OnShow.
            BuildToolsContent toolContent = contentPage.GenerateToolContents();
            BuildToolsSharedContent sharedContent = assetSharingPage.GenerateToolSharedContent();

            // Settings are saved first and then reloaded. The reloaded instance replaces the field
            // and is the one passed to the build.
            toolSettings.Save();
            toolSettings = toolSettings.Load(false);

            toolsService.BuildModTools(path, toolSettings, toolContent, sharedContent, projectSettings);
        }

        private string GetProjectSettingsSummary()
        {
            string summary = "None included";
            // Equality is tested first, so 0 of 0 reads "All included". With 3 of 5 the result is
            // "3 included", and with 0 of 5 it stays "None included".
            if (projectSettings.IncludedCount == projectSettings.AvailableCount)
                summary = "All included";
            else if (projectSettings.IncludedCount > 0)
                summary = $"{projectSettings.IncludedCount} included";
            return summary;
        }

        private string GetContentSummary()
        {
            string summary = "No additional content";

            int toolAssemblyCount = 0;
            int toolScriptCount = 0;
            int toolContentCount = 0;

            // toolContent is null until OnShow has run, and all counts then stay at zero.
            if (toolContent != null)
            {
                // Runtime and editor items are summed. For example, 2 assemblies plus 1 editor
                // assembly, with nothing else, gives "3 assemblies, 0 scripts, 0 extra asset
                // content".
                toolAssemblyCount = toolContent.AdditionalAssemblies.Count + toolContent.AdditionalEditorAssemblies.Count;
                toolScriptCount = toolContent.AdditionalScripts.Count + toolContent.AdditionalEditorScripts.Count;
                toolContentCount = toolContent.AdditionalContents.Count;
            }

            // The default text is kept only when all three counts are zero.
            if (toolAssemblyCount > 0 || toolScriptCount > 0 || toolContentCount > 0)
            {
                summary = $"{toolAssemblyCount} assemblies, {toolScriptCount} scripts, {toolContentCount} extra asset content";
            }
            return summary;
        }

        private string GetBuildEngineSummary()
        {
            string summary = "No menu";
            // The text depends only on the IncludeMenu option.
            if (toolSettings.Options.IncludeMenu)
            {
                summary = "Include custom menu";
            }
            return summary;
        }

        private string GetValidationSummary()
        {
            string summary = "Validation disabled";
            if (toolSettings.Security.PerformBuildSecurityChecks)
            {
                summary = "Validation enabled";
                // The restrictions suffix is added only when checks are enabled and a restrictions
                // object exists.
                if (toolSettings.Security.SecurityRestrictions != null)
                    summary += " with valid restrictions";
            }

            return summary;
        }

        private string GetGameLockingSummary()
        {
            string summary = "Game locking disabled";
            if (toolSettings.GameLocking.AllowGameLocking)
            {
                summary = "Game locking enabled";
                // Version locking is reported only when game locking itself is allowed; with game
                // locking off, the version flag is not shown.
                if (toolSettings.GameLocking.AllowGameVersionLocking)
                    summary += " with version locking";
            }

            return summary;
        }
    }
}
