/*
 * Draws the Security page of the build tools wizard as an immediate-mode GUI that redraws on every
 * call to OnImGUI. Each control reads a field of the shared ModToolsSettings and writes the
 * returned value straight back, so edits take effect on the settings object with no separate save
 * step in this page. Dependent controls are wrapped in push and pop visual state pairs keyed on
 * another setting. The file also defines a class attribute that carries an optional wizard page
 * name.
 */
using System;
using Trivial.ImGUI;
using UMod.ModTools;
using UMod.Shared;
using UnityEditor;
using UnityEngine;

namespace UMod.BuildTools.Wizard
{
    internal sealed class WizardSecurityPage : ExtendableWizardPage
    {
        /// <summary>
        /// Keeps the settings and resources so every later OnImGUI call draws from and writes to
        /// the same settings object.
        /// </summary>
        public WizardSecurityPage(ModToolsSettings toolSettings, WizardEditorResources resources) : base("Security", resources.securityIcon)
        {
            this.toolSettings = toolSettings;
            this.resources = resources;
        }

        public override void OnImGUI()
        {
            ImGUI.SetNextStyle(ImGUIStyle.Title);
            ImGUI.SetNextTexture(resources.codeIcon);
            ImGUILayout.IconLabel("Code Validation");
            
            ImGUI.SetNextStyle(ImGUIStyle.Multiline);
            ImGUILayout.Label("It is recommended that you perform code validation checks at build time as this can reduce the loading times of mods. uMod can also detect if the security restrictions have been tampered with by the modder and will use runtime security checks in addition if this is the case");
            
            ImGUILayout.Space(10);
            
            ImGUILayout.BeginLayout(ImGUILayoutType.FixedHorizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Fixed);
            ImGUI.SetNextTooltip("Should the build engine validate all mod scripts and assemblies when building mods");
            ImGUILayout.Label("Perform Build Security Checks:");
            // The toggle returns the current state each frame, so assigning it back is what stores
            // a click; without the assignment the checkbox would snap back.
            toolSettings.Security.PerformBuildSecurityChecks = ImGUILayout.Toggle(toolSettings.Security.PerformBuildSecurityChecks);
            ImGUILayout.EndLayout();

            // The two script and assembly toggles below use Options.AllowScriptsInMods for their
            // enabled look, while their values are stored under Security. This push must be
            // matched by the PopVisualState call after them.
            ImGUI.PushEnabledVisualState(toolSettings.Options.AllowScriptsInMods);
            
            ImGUILayout.BeginLayout(ImGUILayoutType.FixedHorizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Fixed);
            ImGUI.SetNextTooltip("Should the build engine allow C# scripts to be compiled and included in mods");
            ImGUILayout.Label("Allow Script Execution:");
            toolSettings.Security.AllowScriptsInMods = ImGUILayout.Toggle(toolSettings.Security.AllowScriptsInMods);
            ImGUILayout.EndLayout();
            
            ImGUILayout.BeginLayout(ImGUILayoutType.FixedHorizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Fixed);
            ImGUI.SetNextTooltip("Should the build engine allow pre-compiled managed assemblies to be included in mods");
            ImGUILayout.Label("Allow Assembly Execution:");
            toolSettings.Security.AllowAssembliesInMods = ImGUILayout.Toggle(toolSettings.Security.AllowAssembliesInMods);
            ImGUILayout.EndLayout();
            
            ImGUI.PopVisualState();

            // When the controlling option is off, an info box tells the user which option on the
            // Build Engine page turns these toggles on.
            if (!toolSettings.Options.AllowScriptsInMods)
            {
                ImGUILayout.HelpBox("Enable 'Allow Scripts In Mods' option on 'Build Engine' page to enable these options", MessageType.Info);
            }
            
            ImGUILayout.BeginLayout(ImGUILayoutType.FixedHorizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Fixed);
            ImGUI.SetNextTooltip("The security restrictions enforced by this game");
            ImGUILayout.Label("Security Restrictions Asset:");
            toolSettings.Security.SecurityRestrictions = ImGUILayout.ObjectField(toolSettings.Security.SecurityRestrictions, false);
            // Checks the asset with Unity's overloaded comparison and also as a plain object
            // reference, and shows the Edit button only when both say an asset is assigned.
            if (toolSettings.Security.SecurityRestrictions != null && (object)toolSettings.Security.SecurityRestrictions != null)
            {
                if (ImGUILayout.Button("Edit"))
                {
                    AssetDatabase.OpenAsset(toolSettings.Security.SecurityRestrictions);
                }
            }
            ImGUILayout.EndLayout();
            
            ImGUILayout.Space(5);
            
            ImGUI.SetNextStyle(ImGUIStyle.Title);
            ImGUI.SetNextTexture(resources.gameLockingIcon);
            ImGUILayout.IconLabel("Game Locking");
            ImGUI.SetNextStyle(ImGUIStyle.Multiline);
            ImGUILayout.Label("Game locking is used to ensure that mods created by the tools package is only loadable by the target game. uMod 2.0 is a generalised modding system and as such if game locking is disabled, any mods created for it may be loadable by other games which may be undesirable");
            
            ImGUILayout.Space(10);
            
            ImGUILayout.BeginLayout(ImGUILayoutType.FixedHorizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Fixed);
            ImGUI.SetNextTooltip("Should the build engine generate mods that will only be loadable by the target game");
            ImGUILayout.Label("Allow Game Locking:");
            toolSettings.GameLocking.AllowGameLocking = ImGUILayout.Toggle(toolSettings.GameLocking.AllowGameLocking);
            ImGUILayout.EndLayout();
            
            // Version locking is drawn as enabled only while game locking is on. Its toggle still
            // writes its value either way, so a stored true can remain while game locking is off.
            ImGUI.PushEnabledVisualState(toolSettings.GameLocking.AllowGameLocking);
            
            ImGUILayout.BeginLayout(ImGUILayoutType.FixedHorizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Fixed);
            ImGUI.SetNextTooltip("Should the build engine generate mods that will only be loadable by the specified version of target game");
            ImGUILayout.Label("Allow Game Version Locking:");
            toolSettings.GameLocking.AllowGameVersionLocking = ImGUILayout.Toggle(toolSettings.GameLocking.AllowGameVersionLocking);
            ImGUILayout.EndLayout();
            
            ImGUI.PopVisualState();
            
            // The base page is drawn after this page's own controls, inside the same layout pass.
            base.OnImGUI();
        }
        
        /// <summary>
        /// A fixed label width of 200 keeps every toggle and field in one column across the rows.
        /// </summary>
        private const int labelWidth = 200;
        private ModToolsSettings toolSettings = null;
        private WizardEditorResources resources = null;
    }
    
    /// <summary>
    /// May be applied once per class, and a derived class does not receive it from its base class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class UModBuildToolsWizardDrawerAttribute : Attribute
    {
        public string WizardPageName
        {
            get
            {
                return wizardPageName;
            }
        }
        
        /// <summary>
        /// The page name defaults to null when the attribute is applied with no argument, so
        /// readers of WizardPageName must allow for null.
        /// </summary>
        public UModBuildToolsWizardDrawerAttribute(string wizardPageName = null)
        {
            this.wizardPageName = wizardPageName;
        }

        private string wizardPageName = null;
    }
}
