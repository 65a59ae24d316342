/*
 * Draws a two-tab Unity editor wizard page that edits a shared ModToolsSettings object in place:
 * one tab holds toggles for what mod builds may contain, the other edits the list of generated
 * toolbar menu entries. OnImGUI runs every redraw and sends control to the selected tab's drawing
 * method, and each control writes its result straight back into toolSettings.Options, so no
 * separate apply step exists here. The only state kept between redraws is the selected tab and the
 * selected list row. From the Menus tab, two buttons open popup menus: one picks an EditorWindow
 * type for a 'Show Window' entry, and the other previews the menu built from the current entries.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
using Trivial.ImGUI;
using UMod.ModTools;
using UMod.Shared;
using UMod.BuildEngine;

namespace UMod.BuildTools.Wizard
{
    internal sealed class WizardBuildEnginePage : ExtendableWizardPage
    {
        /// <summary>
        /// Shared width for the left label column, so every row's control starts at the same
        /// offset.
        /// </summary>
        private const int labelWidth = 200;

        /// <summary>
        /// Edited in place on every frame. All toggles, text fields and list reorders change this
        /// object directly.
        /// </summary>
        private ModToolsSettings toolSettings = null;
        private WizardEditorResources resources = null;
        /// <summary>
        /// Tab index returned by the toolbar. 0 draws Options and 1 draws Menus; any other value
        /// draws neither tab.
        /// </summary>
        private int selectedTab = 0;
        /// <summary>
        /// Row index handed to and returned by the menu-items Listbox; -1 is the starting value,
        /// before any row is picked.
        /// </summary>
        private int selectedMenuItem = -1;

        /// <summary>
        /// resources is dereferenced in the base-constructor call, so it must be non-null before
        /// the body runs.
        /// </summary>
        public WizardBuildEnginePage(ModToolsSettings toolSettings, WizardEditorResources resources)
            : base("Build Engine", resources.buildEngineIcon)
        {
            this.toolSettings = toolSettings;
            this.resources = resources;
        }

        public override void OnImGUI()
        {
            ImGUILayout.BeginLayout(ImGUILayoutType.Centered);
            // The toolbar items are registered before the Toolbar call, and that order sets their
            // indices: "Options" is 0 and "Menus" is 1, matching the switch below.
            ImGUI.ToolbarItem("Options");
            ImGUI.ToolbarItem("Menus");
            ImGUI.SetNextWidth(240f);
            selectedTab = ImGUILayout.Toolbar(selectedTab);
            ImGUILayout.EndLayout();
            switch (selectedTab)
            {
                case 0: OnOptionsTabImGUI(); break;
                case 1: OnMenusTabImGUI(); break;
            }
            // The base page content is drawn after the tab content, beneath it.
            base.OnImGUI();
        }

        private void OnOptionsTabImGUI()
        {
            // Options
            ImGUI.SetNextStyle(ImGUIStyle.CenteredLabel);
            ImGUI.SetNextTexture(resources.optionsIcon);
            ImGUILayout.IconLabel("Options");
            ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
            ImGUI.SetNextWidth(labelWidth);
            ImGUI.SetNextTooltip("Should the build engine allow shared assets (non-scene assets) to be incldued in mods");
            ImGUILayout.Label("Allow Assets In Mods:");
            // The toggle is fed the current value and returns the possibly changed one, so a click
            // takes effect on the same frame.
            toolSettings.Options.AllowAssetsInMods = ImGUILayout.Toggle(toolSettings.Options.AllowAssetsInMods);
            ImGUILayout.EndLayout();
            ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
            ImGUI.SetNextWidth(labelWidth);
            ImGUI.SetNextTooltip("Should the build engine allow scene assets to be incldued in mods");
            ImGUILayout.Label("Allow Scenes In Mods:");
            toolSettings.Options.AllowScenesInMods = ImGUILayout.Toggle(toolSettings.Options.AllowScenesInMods);
            ImGUILayout.EndLayout();
            ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
            ImGUI.SetNextWidth(labelWidth);
            ImGUI.SetNextTooltip("Should the build engine allow scripts or pre-compiled assemblies to be included in mods");
            ImGUILayout.Label("Allow Scripts In Mods:");
            toolSettings.Options.AllowScriptsInMods = ImGUILayout.Toggle(toolSettings.Options.AllowScriptsInMods);
            ImGUILayout.EndLayout();
            ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
            ImGUI.SetNextWidth(labelWidth);
            ImGUI.SetNextTooltip("Should multiple mod export profiles be allowed in the same Unity project");
            ImGUILayout.Label("Allow Multiple Mods Per Project:");
            toolSettings.Options.AllowMultipleModsPerProject = ImGUILayout.Toggle(toolSettings.Options.AllowMultipleModsPerProject);
            ImGUILayout.EndLayout();
            ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
            ImGUI.SetNextWidth(labelWidth);
            ImGUI.SetNextTooltip("Should the build engine allow mods to reference other mods");
            ImGUILayout.Label("Allow Mod References:");
            toolSettings.Options.AllowModReferences = ImGUILayout.Toggle(toolSettings.Options.AllowModReferences);
            ImGUILayout.EndLayout();
            ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
            ImGUI.SetNextWidth(labelWidth);
            ImGUI.SetNextTooltip("Should mods be allowed to use .Net 4.x profile. This can only be allowed if the target game is also using .Net 4.x");
            ImGUILayout.Label("Allow .Net 4.x:");
            toolSettings.Options.AllowDotNet4X = ImGUILayout.Toggle(toolSettings.Options.AllowDotNet4X);
            ImGUILayout.EndLayout();
        }

        private void OnMenusTabImGUI()
        {
            // The Menus tab starts with extra top spacing that the Options tab does not have.
            ImGUILayout.Space(10);
            
            // Menus
            ImGUI.SetNextStyle(ImGUIStyle.CenteredLabel);
            ImGUI.SetNextTexture(resources.menusIcon);
            ImGUILayout.IconLabel("Menus");
            ImGUI.SetNextStyle(ImGUIStyle.Help);
            ImGUILayout.Label($"The following options allow you to customize the toolbar menus that will be generated. If you want to create your own mod tools windows then you can decorate the type with a '{typeof(UModToolsWindowAttribute)}' attribute. You can then add a menu item with the 'Show Window' action and select your custom window");
            ImGUILayout.Space(10);
            ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
            ImGUI.SetNextWidth(labelWidth);
            ImGUI.SetNextTooltip("Should a toolbar menu be added to the package");
            ImGUILayout.Label("Include Menu:");
            toolSettings.Options.IncludeMenu = ImGUILayout.Toggle(toolSettings.Options.IncludeMenu);
            ImGUILayout.EndLayout();
            // Everything up to the matching PopVisualState at the end of this method is drawn in
            // the enabled or disabled look, depending on IncludeMenu. The push and pop must stay
            // balanced if rows are added or moved.
            ImGUI.PushEnabledVisualState(toolSettings.Options.IncludeMenu);
            ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
            ImGUI.SetNextWidth(labelWidth);
            ImGUI.SetNextTooltip("Show a quick preview of the menu that will be generated");
            ImGUILayout.Label("Menu Preview:");
            if (ImGUILayout.Button("Preview")) OnShowPreviewMenu();
            ImGUILayout.EndLayout();
            ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
            ImGUI.SetNextWidth(labelWidth);
            ImGUI.SetNextTooltip("The name of the main menu that will appear on the toolbar");
            ImGUILayout.Label("Menu Root:");
            // The true flag is passed the same way for every text field on this page, including
            // the per-entry path field.
            toolSettings.Options.MenuRoot = ImGUILayout.TextField(toolSettings.Options.MenuRoot, true);
            ImGUILayout.EndLayout();
            ImGUILayout.Space(10);
            // The lambda draws one row per entry in the list, and the row's controls edit that
            // entry object directly.
            selectedMenuItem = ImGUILayout.Listbox("Menu Items", toolSettings.Options.MenuEntries, selectedMenuItem, (entry) =>
            {
                ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
                ImGUILayout.BeginLayout(ImGUILayoutType.Vertical);
                // Only a normal item has the taller two-row layout with an action line, so this
                // spacing pushes its arrow buttons down to sit nearer the middle of the row.
                if (entry.Enabled && !entry.IsSeparator) ImGUILayout.Space(8);
                ImGUI.SetNextSize(10f, 10f);
                ImGUI.SetNextStyle(ImGUIStyle.Standard);
                ImGUI.SetNextTexture(resources.upArrow);
                ImGUI.SetNextTooltip("Move item up");
                if (ImGUILayout.Button(string.Empty))
                {
                    // The move looks the entry up by IndexOf, then removes it and reinserts it one
                    // slot earlier. For [A,B,C], pressing up on B finds index 1, leaves [A,C],
                    // then inserts at 0 to give [B,A,C]. At index 0 (or -1 if not found), nothing
                    // changes.
                    int entryIndex = toolSettings.Options.MenuEntries.IndexOf(entry);
                    if (entryIndex > 0)
                    {
                        toolSettings.Options.MenuEntries.RemoveAt(entryIndex);
                        toolSettings.Options.MenuEntries.Insert(entryIndex - 1, entry);
                    }
                }
                ImGUI.SetNextSize(10f, 10f);
                ImGUI.SetNextStyle(ImGUIStyle.Standard);
                ImGUI.SetNextTexture(resources.downArrow);
                ImGUI.SetNextTooltip("Move item down");
                if (ImGUILayout.Button(string.Empty))
                {
                    int entryIndex = toolSettings.Options.MenuEntries.IndexOf(entry);
                    // This mirrors the up move. For [A,B,C], pressing down on B finds 1, and 1 <
                    // 3-1, so the list becomes [A,C] and then [A,C,B]. The last entry, or one not
                    // found, stays put.
                    if (entryIndex >= 0 && entryIndex < toolSettings.Options.MenuEntries.Count - 1)
                    {
                        toolSettings.Options.MenuEntries.RemoveAt(entryIndex);
                        toolSettings.Options.MenuEntries.Insert(entryIndex + 1, entry);
                    }
                }
                ImGUILayout.EndLayout();
                ImGUILayout.Space(10);
                ImGUILayout.BeginLayout(ImGUILayoutType.Vertical);
                ImGUI.SetNextHeight(18);
                ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
                // Only an enabled, non-separator entry gets an editable path. A disabled entry
                // shows the disabled placeholder even if it is also a separator, because Enabled
                // is tested first in the text choice.
                if (entry.Enabled && !entry.IsSeparator)
                {
                    ImGUI.SetNextWidth(175);
                    ImGUI.SetNextTooltip("The menu path for the item. Use '/' to create sub menus");
                    ImGUILayout.Label("Menu Item Path:");
                    entry.MenuEntryName = ImGUILayout.TextField(entry.MenuEntryName, true);
                }
                else
                {
                    ImGUILayout.BeginLayout(ImGUILayoutType.Centered);
                    string text = (entry.Enabled == false) ? "<Disabled menu item>" : "<Separator menu item>";
                    ImGUI.PushEnabledVisualState(false);
                    ImGUILayout.Label(text);
                    ImGUI.PopVisualState();
                    ImGUILayout.EndLayout();
                }
                // The separator/item mode switch is offered only for enabled entries, and the icon
                // shows the current mode.
                if (entry.Enabled)
                {
                    if (entry.IsSeparator)
                    {
                        ImGUI.SetNextSize(16, 16);
                        ImGUI.SetNextTexture(resources.separatorOnIcon);
                        ImGUILayout.Image(ScaleMode.StretchToFill);
                    }
                    else
                    {
                        ImGUI.SetNextSize(16, 16);
                        ImGUI.SetNextTexture(resources.separatorOffIcon);
                        ImGUILayout.Image(ScaleMode.StretchToFill);
                    }
                    // The non-layout Button uses the layout adopted from the icon just drawn, so
                    // that icon's area becomes the click target for the toggle.
                    ImGUI.AdoptLastLayout();
                    ImGUI.SetNextStyle(ImGUIStyle.Standard);
                    ImGUI.SetNextTooltip("Toggle between menu item / menu separator mode");
                    if (ImGUI.Button(string.Empty)) entry.IsSeparator = !entry.IsSeparator;
                }
                if (entry.Enabled)
                {
                    ImGUI.SetNextSize(16, 16);
                    ImGUI.SetNextTexture(resources.visibleIcon);
                    ImGUILayout.Image(ScaleMode.StretchToFill);
                }
                else
                {
                    ImGUI.SetNextSize(16, 16);
                    ImGUI.SetNextTexture(resources.hiddenIcon);
                    ImGUILayout.Image(ScaleMode.StretchToFill);
                }
                // The same icon-as-button arrangement applies here. The enabled toggle is always
                // shown, so a disabled entry can be switched back on.
                ImGUI.AdoptLastLayout();
                ImGUI.SetNextStyle(ImGUIStyle.Standard);
                ImGUI.SetNextTooltip("Toggle enabled / disabled. A disabled menu item will not be generated but will remain in the configuration for quick changes");
                if (ImGUI.Button(string.Empty)) entry.Enabled = !entry.Enabled;
                ImGUILayout.EndLayout();
                if (entry.Enabled && !entry.IsSeparator)
                {
                    ImGUI.SetNextHeight(18);
                    ImGUILayout.BeginLayout(ImGUILayoutType.FreeForm);
                    ImGUI.SetNextWidth(175);
                    ImGUILayout.Label("Menu Action:");
                    ImGUI.SetNextWidth(125f, ImGUISizeMode.MinimumSize);
                    // Re-reading the action each frame lets the window-picker controls below
                    // appear as soon as 'Show Window' is chosen.
                    entry.MenuAction = (ModToolsOptions.ModToolsMenuAction)ImGUILayout.EnumPopup(entry.MenuAction);
                    if (entry.MenuAction == ModToolsOptions.ModToolsMenuAction.ShowWindow)
                    {
                        // A stored type that no longer resolves is cleared here, so the display
                        // falls back to "None" and no stale reference is kept.
                        if (entry.WindowType.HasValidType == false) entry.WindowType.ClearReference();
                        string nameText = (entry.WindowType.HasValidType == false) ? "None" : ((Type)entry.WindowType).Name;
                        string tooltipText = (entry.WindowType.HasValidType == false) ? "" : ((Type)entry.WindowType).FullName;
                        ImGUI.SetNextTooltip(tooltipText);
                        // The returned text is discarded, so this field only displays the chosen
                        // window's short name; the full name goes in the tooltip.
                        ImGUILayout.TextField($"({nameText})", true);
                        ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
                        ImGUI.SetNextStyle(ImGUIStyle.Popup);
                        ImGUI.SetNextTexture(EditorGUIUtility.IconContent("eventpin on").image as Texture2D);
                        if (ImGUILayout.Button(string.Empty))
                        {
                            OnSelectEditorWindow(entry);
                        }
                        ImGUILayout.EndLayout();
                    }
                    ImGUILayout.Space(18);
                    ImGUILayout.EndLayout();
                }
                ImGUILayout.EndLayout();
                ImGUILayout.EndLayout();
            });
            ImGUI.PopVisualState();
        }

        /// <summary>
        /// Scans every type in all loaded assemblies for ones that have UModToolsWindowAttribute
        /// and derive from EditorWindow, lists them in a popup menu, and stores the picked type on
        /// the entry. The callback must map the picked index back into the types list, which
        /// depends on the exact order in which items were added.
        /// </summary>
        private void OnSelectEditorWindow(ModToolsOptions.ModToolsMenuEntry menuEntry)
        {
            List<Type> types = new List<Type>();
            bool addedNoneOption = false;
            foreach (Assembly assembly in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (ModReflect.HasAttribute<UModToolsWindowAttribute>(type, false) == false) continue;
                    if (typeof(EditorWindow).IsAssignableFrom(type) == false) continue;
                    // Dots become slashes so each namespace level opens a submenu; for example, a
                    // type "A.B.Win" is listed as "A/B/Win".
                    string text = type.FullName.Replace(".", "/");
                    // The None item and its separator are added once, before the first match. As a
                    // result, menu index 0 is None, 1 is the separator, and each type follows from
                    // 2.
                    if (addedNoneOption == false)
                    {
                        ImMenu.MenuItem("None", true, false);
                        ImMenu.MenuSeparator(string.Empty);
                        addedNoneOption = true;
                    }
                    ImMenu.MenuItem(text, true, false);
                    types.Add(type);
                }
            }
            // When nothing matches, the menu holds only this item. Because addedNoneOption stays
            // false in that case, the callback ignores the choice.
            if (types.Count == 0) ImMenu.MenuItem("No Windows Found", true, false);
            ImMenu.Menu(ImMenuMode.Standard, (selected) =>
            {
                if (addedNoneOption)
                {
                    if (selected == 0)
                    {
                        menuEntry.WindowType.ClearReference();
                    }
                    else
                    {
                        // This removes the offset of the None item and the separator: picking
                        // index 2 gives types[0], and index 3 gives types[1].
                        selected -= 2;
                        if (types.Count > 0)
                        {
                            menuEntry.WindowType = (ModSerializedType)types[selected];
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Builds a throwaway popup from the current entries so the menu layout can be checked.
        /// Disabled entries are skipped, and the selection callback does nothing.
        /// </summary>
        private void OnShowPreviewMenu()
        {
            foreach (ModToolsOptions.ModToolsMenuEntry entry in toolSettings.Options.MenuEntries)
            {
                if (entry.Enabled == false) continue;
                if (entry.IsSeparator == true)
                {
                    // A separator is placed under the parent path of its own name. For example,
                    // "Tools/Build/Line" becomes "Tools/Build". A name without '/' is used whole.
                    string root = entry.MenuEntryName;
                    int lastSlash = root.LastIndexOf('/');
                    if (lastSlash >= 0) root = root.Remove(lastSlash);
                    ImMenu.MenuSeparator(root);
                }
                else
                {
                    // Disabled entries were already skipped above, so entry.Enabled is true at
                    // this point.
                    ImMenu.MenuItem(entry.MenuEntryName, entry.Enabled, false);
                }
            }
            // This counts all entries, not only enabled ones. If every entry is disabled, the
            // preview has no items and no placeholder.
            if (toolSettings.Options.MenuEntries.Count == 0) ImMenu.MenuItem("(No Menu Items Added)", true, false);
            ImMenu.Menu(ImMenuMode.Standard, (selected) =>
            {
            });
        }
    }
}
