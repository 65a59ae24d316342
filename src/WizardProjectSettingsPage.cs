/*
 * Draws the Project page of the wizard, where the user chooses whether to include project settings
 * assets in the mod tools package and which ones. OnImGUI writes the include flag and each asset's
 * included flag back into the shared BuildToolsProjectSettings on every draw, and OnHide calls
 * SaveIncludedAssets.
 */
using Trivial.ImGUI;
using UnityEditor;
using UnityEngine;

namespace UMod.BuildTools.Wizard
{
    sealed class WizardProjectSettingsPage : ExtendableWizardPage
    {
        #region Private Variables

        const int labelWidth = 200;

        BuildToolsProjectSettings projectSettings = null;
        WizardEditorResources resources = null;


        #endregion


        #region Constructors

        public WizardProjectSettingsPage(BuildToolsProjectSettings projectSettings, WizardEditorResources resources) : base("Project", resources.projectIcon)
        {
            this.projectSettings = projectSettings;
            this.resources = resources;
        }


        #endregion


        #region Public Functions

        /// <summary>
        /// Toggles in OnImGUI change only the in-memory flags; this call is the page's only step
        /// that saves them.
        /// </summary>
        public override void OnHide()
        {
            projectSettings.SaveIncludedAssets();
        }

        public override void OnImGUI()
        {
            ImGUI.SetNextStyle(ImGUIStyle.subheading);
            ImGUI.SetNextTexture(resources.projectSettingsIcon);
            ImGUILayout.IconLabel("Project Settings");

            ImGUI.SetNextStyle(ImGUIStyle.normalText);
            ImGUILayout.Label("It may be desirable to include the project settings for the current project in your mod tools package so that modders are able to use the same settings that you are using for tags, input and more.");

            ImGUILayout.Space(10);
            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("Should the specified project settings be included in the mod tools package");
            ImGUILayout.Label("Include Project Settings:");
            projectSettings.IncludeProjectSettings = ImGUILayout.Toggle(projectSettings.IncludeProjectSettings);
            ImGUILayout.EndLayout();

            // The asset list is drawn inside a visual state tied to the include flag. This push
            // must be matched by PopVisualState after the loop, or the state carries over into the
            // base page's drawing.
            ImGUI.PushEnabledVisualState(projectSettings.IncludeProjectSettings);

            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("Check each project settings asset that you want to include");
            ImGUILayout.Label("Select Included Project Settings:");

            foreach (BuildToolsProjectSettings.ProjectSettingsAsset asset in projectSettings.SettingsAssets)
            {
                ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
                ImGUILayout.Space(30);
                ImGUI.SetNextWidth(20, ImGUISizeMode.Absolute);
                // Each asset's flag is written back directly, whether or not the list is shown as
                // enabled.
                asset.included = ImGUILayout.Toggle(asset.included);
                ImGUI.SetNextWidth(170, ImGUISizeMode.Absolute);
                ImGUI.SetNextTooltip("Project settings asset '" + asset.assetName + "'");
                ImGUILayout.Label(asset.assetName);
                // Any asset whose name contains "Input" (case-sensitive) gets an info box; others
                // get a zero-size space in its place.
                if (asset.assetName.Contains("Input")) ImGUILayout.HelpBox("Input settings are not recommended", MessageType.Info);
                else ImGUILayout.Space(0);
                ImGUILayout.EndLayout();
            }

            ImGUI.PopVisualState();

            // The base page draws after the asset list, outside the pushed visual state.
            base.OnImGUI();
        }


        #endregion
    }
}
