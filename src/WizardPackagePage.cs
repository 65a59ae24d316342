/*
 * Draws the Package page of the wizard, where the mod tools name, version, icons, first-run
 * window, game details and help URLs are edited. On every draw, OnImGUI reads each value from the
 * shared ModToolsSettings, shows it in a field and assigns the returned value straight back. It
 * then checks the starred fields with IsSettingValid and puts an error icon after any that fail.
 * The Next button follows AllSettingsValid. The first-run window button scans the loaded
 * assemblies for marked EditorWindow types and opens a dropdown whose callback stores or clears
 * the chosen type.
 */
using System;
using System.Reflection;
using Trivial.ImGUI;
using UMod.ModTools;
using UMod.Shared;
using UnityEditor;
using System.Collections.Generic;
using UMod.BuildEngine;
using UnityEngine;

namespace UMod.BuildTools.Wizard
{
    class WizardPackagePage : ExtendableWizardPage
    {
        #region Private Variables

        /// <summary>
        /// Absolute pixel width of every label column, so the fields of all rows start at the same
        /// horizontal position.
        /// </summary>
        const int labelWidth = 200;

        // Set in constructor
        ModToolsSettings toolSettings = null;
        WizardEditorResources resources = null;

        // UI vars
        GUIStyle errorStyle = null;

        #endregion


        #region Public Properties

        public override bool IsNextPageAvailable
        {
            // Delegates to AllSettingsValid rather than to the per-field checks drawn below, so
            // which settings block the Next button is decided by ModToolsSettings.
            get
            {
                return toolSettings.AllSettingsValid();
            }
        }


        #endregion


        #region Constructors

        /// <summary>
        /// resources is dereferenced in the base call to get packageIcon, so a null resources
        /// argument fails before the body runs.
        /// </summary>
        public WizardPackagePage(ModToolsSettings toolSettings, WizardEditorResources resources) : base("Package", resources.packageIcon)
        {
            this.toolSettings = toolSettings;
            this.resources = resources;
        }


        #endregion


        #region Public Functions

        /// <summary>
        /// Each row is a horizontal layout that must be closed by its own EndLayout, otherwise
        /// later rows nest inside it. Each field assigns its return value back to toolSettings, so
        /// edits take effect during the same draw.
        /// </summary>
        public override void OnImGUI()
        {
            // The SetNext calls come before the widget they configure, so keep them directly above
            // that widget when reordering.
            ImGUI.SetNextStyle(ImGUIStyle.subheading);
            ImGUI.SetNextTexture(resources.modToolsIcon);
            ImGUILayout.IconLabel("Mod Tools Info");

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The name of the mod tools package");
            ImGUILayout.Label("Mod Tools Name *:");
            toolSettings.ToolsName = ImGUILayout.TextField(toolSettings.ToolsName);
            // Validation runs after the assignment above, so the error icon reflects the text
            // entered in this draw, and it is placed before EndLayout so it stays in the row.
            if (!toolSettings.IsSettingValid(ModToolsSettings.ValidateSetting.ToolsName)) ErrorFieldImGUI();
            ImGUILayout.EndLayout();

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The version of the mod tools package");
            ImGUILayout.Label("Mod Tools Version *:");
            toolSettings.ToolsVersion = ImGUILayout.TextField(toolSettings.ToolsVersion);
            if (!toolSettings.IsSettingValid(ModToolsSettings.ValidateSetting.ToolsVersion)) ErrorFieldImGUI();
            ImGUILayout.EndLayout();

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The small icon for the mod tools package. Choose an icon size of 64 x 64 for best results");
            ImGUILayout.Label("Mod Tools Icon (64 x 64):");
            // Neither icon field is followed by a validity check, unlike the starred rows.
            toolSettings.ToolsIconSmall = ImGUILayout.ObjectField(toolSettings.ToolsIconSmall);
            ImGUILayout.EndLayout();

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The large icon for the mod tools package. Choose an icon size of 512 x 128 for best results");
            ImGUILayout.Label("Mod Tools Icon (512 x 128):");
            toolSettings.ToolsIconLarge = ImGUILayout.ObjectField(toolSettings.ToolsIconLarge);
            ImGUILayout.EndLayout();

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The first time the mod tools are imported into Unity this window will be opened automatically");
            ImGUILayout.Label("Mod Tools First Run Window:");
            // FirstRunWindow is cast to Type only when HasValidType is true; otherwise the row
            // shows None and an empty tooltip. For example, a stored type A.B.MyWindow shows
            // "(MyWindow)" with the tooltip "A.B.MyWindow".
            string windowType = !toolSettings.FirstRunWindow.HasValidType ? "None" : ((Type)toolSettings.FirstRunWindow).Name;
            string windowFullName = !toolSettings.FirstRunWindow.HasValidType ? "" : ((Type)toolSettings.FirstRunWindow).FullName;
            ImGUI.SetNextTooltip(windowFullName);
            // The returned text is discarded, so typing here changes nothing; the stored type
            // changes only through the button below.
            ImGUILayout.TextField("(" + windowType + ")");
            // A nested vertical layout 16 pixels high holds the picker button; the two EndLayout
            // calls below close it and then the row, in that order.
            ImGUI.SetNextHeight(16, ImGUISizeMode.Absolute);
            ImGUILayout.BeginLayout(ImGUILayoutType.Vertical);
            ImGUI.SetNextStyle(ImGUIStyle.centeredSquareButton);
            ImGUI.SetNextTexture(EditorGUIUtility.IconContent("eventpin on").image as Texture2D);
            // The button has an empty label and shows only the pin texture; a click builds and
            // opens the window dropdown.
            if (ImGUILayout.Button(string.Empty))
            {
                OnSelectFirstRunEditorWindow();
            }
            ImGUILayout.EndLayout();
            ImGUILayout.EndLayout();


            ImGUILayout.Space(5);


            ImGUI.SetNextStyle(ImGUIStyle.subheading);
            ImGUI.SetNextTexture(resources.gameIcon);
            ImGUILayout.IconLabel("Game Info");

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The name of the game developer");
            ImGUILayout.Label("Developer Name *:");

            // With sync on, the disabled field shows PlayerSettings.companyName and DeveloperName
            // is neither shown nor written in this draw.
            if (toolSettings.SyncDeveloperName)
            {
                EditorGUI.BeginDisabledGroup(true);
                ImGUILayout.TextField(PlayerSettings.companyName);
                EditorGUI.EndDisabledGroup();
            }
            else
            {
                toolSettings.DeveloperName = ImGUILayout.TextField(toolSettings.DeveloperName);
            }

            ImGUI.SetNextWidth(48, ImGUISizeMode.Absolute);
            ImGUI.SetNextHeight(16, ImGUISizeMode.Absolute);
            ImGUI.SetNextStyle(EditorStyles.toolbarButton);
            // The toggle is drawn 48 by 16 pixels in the toolbar button style, and its new value
            // is stored before the Sync text is placed over it.
            toolSettings.SyncDeveloperName = ImGUILayout.Toggle(toolSettings.SyncDeveloperName);
            // GetLastRect gives the toggle's rect, so the non-layout Label draws "Sync" on top of
            // the toggle at the same size, shifted 2 pixels down.
            ImGUI.SetNextPosition(ImGUILayout.GetLastRect().position + new Vector2(0, 2));
            ImGUI.SetNextSize(ImGUILayout.GetLastRect().size, ImGUISizeMode.Absolute);
            ImGUI.SetNextStyle(EditorStyles.centeredGreyMiniLabel);
            ImGUI.SetNextTooltip("Sync the developer name with the company name in the Unity player settings");
            ImGUI.Label("Sync");
            ImGUILayout.Space(5);
            // This check runs after the toggle has updated SyncDeveloperName in this draw, in both
            // the synced and the editable mode.
            if (!toolSettings.IsSettingValid(ModToolsSettings.ValidateSetting.DeveloperName)) ErrorFieldImGUI();
            ImGUILayout.EndLayout();
            ImGUILayout.Space(4);

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The name of the game that the mod tools package will target");
            ImGUILayout.Label("Game Name *:");

            // Same pattern as the developer row, with PlayerSettings.productName as the synced
            // value.
            if (toolSettings.SyncGameName)
            {
                EditorGUI.BeginDisabledGroup(true);
                ImGUILayout.TextField(PlayerSettings.productName);
                EditorGUI.EndDisabledGroup();
            }
            else
            {
                toolSettings.GameName = ImGUILayout.TextField(toolSettings.GameName);
            }

            ImGUI.SetNextWidth(48, ImGUISizeMode.Absolute);
            ImGUI.SetNextHeight(16, ImGUISizeMode.Absolute);
            ImGUI.SetNextStyle(EditorStyles.toolbarButton);
            toolSettings.SyncGameName = ImGUILayout.Toggle(toolSettings.SyncGameName);
            ImGUI.SetNextPosition(ImGUILayout.GetLastRect().position + new Vector2(0, 2));
            ImGUI.SetNextSize(ImGUILayout.GetLastRect().size, ImGUISizeMode.Absolute);
            ImGUI.SetNextStyle(EditorStyles.centeredGreyMiniLabel);
            ImGUI.SetNextTooltip("Sync the game name with the product name in the Unity player settings");
            ImGUI.Label("Sync");
            ImGUILayout.Space(5);
            if (!toolSettings.IsSettingValid(ModToolsSettings.ValidateSetting.GameName)) ErrorFieldImGUI();
            ImGUILayout.EndLayout();
            ImGUILayout.Space(4);

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The version of the game that the mod tools package will target");
            ImGUILayout.Label("Game Version *:");

            // Same pattern again, with PlayerSettings.bundleVersion as the synced value.
            if (toolSettings.SyncGameVersion)
            {
                EditorGUI.BeginDisabledGroup(true);
                ImGUILayout.TextField(PlayerSettings.bundleVersion);
                EditorGUI.EndDisabledGroup();
            }
            else
            {
                toolSettings.GameVersion = ImGUILayout.TextField(toolSettings.GameVersion);
            }

            ImGUI.SetNextWidth(48, ImGUISizeMode.Absolute);
            ImGUI.SetNextHeight(16, ImGUISizeMode.Absolute);
            ImGUI.SetNextStyle(EditorStyles.toolbarButton);
            toolSettings.SyncGameVersion = ImGUILayout.Toggle(toolSettings.SyncGameVersion);
            ImGUI.SetNextPosition(ImGUILayout.GetLastRect().position + new Vector2(0, 2));
            ImGUI.SetNextSize(ImGUILayout.GetLastRect().size, ImGUISizeMode.Absolute);
            ImGUI.SetNextStyle(EditorStyles.centeredGreyMiniLabel);
            ImGUI.SetNextTooltip("Sync the game version with the version in the Unity player settings");
            ImGUI.Label("Sync");
            ImGUILayout.Space(5);
            if (!toolSettings.IsSettingValid(ModToolsSettings.ValidateSetting.GameVersion)) ErrorFieldImGUI();
            ImGUILayout.EndLayout();
            ImGUILayout.Space(4);

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The file extension that all mod files will be given");
            ImGUILayout.Label("Mod File Extension:");
            toolSettings.ModFileExtension = ImGUILayout.TextField(toolSettings.ModFileExtension);
            // Validated like the starred fields, although its label has no star.
            if (!toolSettings.IsSettingValid(ModToolsSettings.ValidateSetting.ModFileExtension)) ErrorFieldImGUI();
            ImGUILayout.EndLayout();
            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The command line launching convention for the target game");
            ImGUILayout.Label("Command Line Format:");
            // The launch format is stored as typed, with no validity check.
            toolSettings.CommandLineLaunchFormat = ImGUILayout.TextField(toolSettings.CommandLineLaunchFormat);
            ImGUILayout.EndLayout();
            ImGUILayout.Space(5);


            ImGUI.SetNextStyle(ImGUIStyle.subheading);
            // Reuses the game icon for this heading.
            ImGUI.SetNextTexture(resources.gameIcon);
            ImGUILayout.IconLabel("Online Resources");

            ImGUI.SetNextStyle(ImGUIStyle.normalText);
            ImGUILayout.Label("The following values are used by the exporter help window. You can leave these empty if you do not use the help window in Build Engine -> Menus");

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The url of your website");
            ImGUILayout.Label("Developer Website URL:");
            // The three URLs are stored as typed with no validity check, so they can stay empty.
            toolSettings.DeveloperWebsiteURL = ImGUILayout.TextField(toolSettings.DeveloperWebsiteURL);
            ImGUILayout.EndLayout();
            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The url of your online documentation");
            ImGUILayout.Label("Online Documentation URL:");
            toolSettings.OnlineDocumentationURL = ImGUILayout.TextField(toolSettings.OnlineDocumentationURL);
            ImGUILayout.EndLayout();
            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            ImGUI.SetNextWidth(labelWidth, ImGUISizeMode.Absolute);
            ImGUI.SetNextTooltip("The url of your online scripting/API reference");
            ImGUILayout.Label("Online Scripting Reference URL:");
            toolSettings.OnlineScriptingReferenceURL = ImGUILayout.TextField(toolSettings.OnlineScriptingReferenceURL);
            ImGUILayout.EndLayout();

            // The base page draws after these fields, so its content appears below them.
            base.OnImGUI();
        }


        #endregion


        #region Private Functions

        /// <summary>
        /// Builds the menu items and the types list in one pass, so a menu index maps to a list
        /// index apart from the leading None and separator entries.
        /// </summary>
        void OnSelectFirstRunEditorWindow()
        {
            List<Type> types = new List<Type>();
            bool addedNoneOption = false;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    // A type is listed only if it both has UModToolsWindowAttribute and derives
                    // from EditorWindow.
                    if (!ModReflect.HasAttribute<UModToolsWindowAttribute>(type, false))
                    {
                        continue;
                    }

                    if (!typeof(EditorWindow).IsAssignableFrom(type)) continue;
                    // Dots become slashes to give a slash-separated menu path, e.g. A.B.MyWindow
                    // becomes A/B/MyWindow.
                    string typeName = type.FullName.Replace(".", "/");

                    // None and the separator are added only before the first match, so they are
                    // present only when at least one window was found.
                    if (!addedNoneOption)
                    {
                        ImMenu.MenuItem("None");
                        ImMenu.MenuSeparator("");
                        addedNoneOption = true;
                    }

                    ImMenu.MenuItem(typeName);
                    types.Add(type);
                }
            }

            // With no matches the menu holds only this item; addedNoneOption stays false, so the
            // callback ignores any selection.
            if (types.Count == 0) ImMenu.MenuItem("No Windows Found");


            // The callback runs after the menu closes and captures types and addedNoneOption,
            // which must not change after this point.
            ImMenu.Menu(ImMenuMode.Dropdown, (selected) =>
            {
                if (addedNoneOption)
                {
                    if (selected == 0)
                    {
                        toolSettings.FirstRunWindow.ClearReference();
                    }
                    else
                    {
                        // The offset of 2 counts None and the separator as indices, so selected 3
                        // maps to types[1] and selected 2 to types[0].
                        selected -= 2;
                        if (types.Count > 0)
                        {
                            // The explicit conversion from Type to ModSerializedType replaces the
                            // stored reference with the chosen window type.
                            toolSettings.FirstRunWindow = (ModSerializedType)types[selected];
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Draws a 15 by 15 error icon with a tooltip at the current layout position; callers call
        /// it inside a row before EndLayout so it sits to the right of the field.
        /// </summary>
        void ErrorFieldImGUI()
        {
            // The style is built on first use during drawing, because GUI.skin is only available
            // inside GUI calls, and then reused on later draws.
            if (errorStyle == null)
            {
                errorStyle = new GUIStyle(GUI.skin.label);
                // Padding of 6 at the top and 5 at the bottom shifts the icon vertically, and
                // Space(-3) below pulls it 3 pixels toward the field.
                errorStyle.padding = new RectOffset(0, 0, 6, 5);
            }

            ImGUILayout.Space(-3);
            ImGUI.SetNextStyle(errorStyle);
            ImGUI.SetNextSize(15, 15, ImGUISizeMode.Absolute);
            ImGUI.SetNextTexture(resources.errorIcon);
            ImGUI.SetNextTooltip("This field is not valid");
            ImGUILayout.Image(ScaleMode.StretchToFill, true);
        }


        #endregion
    }
}
