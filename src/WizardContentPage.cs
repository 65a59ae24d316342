/*
 * Editor wizard page where the user picks a mod content folder and chooses which scripts,
 * assemblies and other assets under it go into a generated mod tools package: built into every
 * mod, or shipped as additional editor or runtime content. RefreshContents scans the AssetDatabase
 * for assets under the folder and sorts them into three lists by extension. It mirrors each list
 * into a folder tree and restores each asset's state by GUID from a stored WizardIncludeContent
 * asset. OnImGUI draws the folder field and four collapsible trees over those lists; toggles
 * change list entries in place. SaveSelectedAssets writes the entries back when the page hides or
 * the folder changes. GenerateToolContents saves, rescans and turns the selections into a
 * BuildToolsContent of full file paths; tree file nodes hold indices into the lists, so each
 * rescan rebuilds both together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UMod.BuildTools;
using UMod.ModTools.Wizard;
using Trivial.ImGUI;
using Trivial.FileSystemUtil;
using UMod.Shared;
using UnityEditor;
using UnityEngine;

using UnityObject = UnityEngine.Object;

namespace UMod.BuildTools.Wizard
{
    /// <summary>
    /// Wizard page titled "Content". It keeps the selection state in the lists below and persists
    /// it through WizardIncludeContent and EditorPrefs.
    /// </summary>
    internal class WizardContentPage : ExtendableWizardPage
    {
        /// <summary>
        /// Width of the left label column for the folder field; the text field starts right after
        /// it.
        /// </summary>
        private const int labelWidth = 200;
        /// <summary>
        /// Horizontal offset added to lineRect while drawing the contents of an expanded foldout,
        /// and removed again after it.
        /// </summary>
        private const int indentSize = 20;

        /// <summary>
        /// Project-relative path of the Resources/Editor folder under the UMod install directory,
        /// where RefreshContents and SaveSelectedAssets load or create the stored
        /// WizardIncludeContent asset.
        /// </summary>
        string MainWizardContentAssetPath
        {
            get => FileUtil.GetProjectRelativePath(Path.Combine(UModUtil.UModInstallDirectory.ToString(), "Resources/Editor"));
        }
        string SharedWizardContentAssetPath
        {
            get => FileUtil.GetProjectRelativePath(Path.Combine(UModUtil.UModInstallDirectory.ToString(), "Resources/Editor"));
        }

        /// <summary>
        /// False because OnImGUI lays out its own scroll view, sized from requiredHeight.
        /// </summary>
        public override bool IsScrollLayoutRequired => false;

        public bool HasIncludedContent
        {
            get
            {
                // Checks the three lists in turn and stops at the first asset in either include
                // mode. The lists are emptied by RefreshContents and stay empty while the folder
                // is missing, so the result is false then.
                List<ContentAsset>[] assetLists = { availableScripts, availableAssemblies, availableContent };
                for (int i = 0; i < assetLists.Length; i++)
                {
                    foreach (var asset in assetLists[i])
                    {
                        if (asset.included != ContentAssetInclude.NotIncluded)
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Project-relative mod content folder, e.g. Assets/Game/ModContent. Null means not yet
        /// loaded: RefreshContents fills it from the stored asset only in that case, so an empty
        /// string typed by the user stays empty.
        /// </summary>
        private string modContentRoot = null;
        private WizardEditorResources resources = null;

        private HashSet<string> cachedModIncludedScripts = null;
        private HashSet<string> cachedIncludedScripts = null;
        private HashSet<string> cachedIncludedAssemblies = null;
        private HashSet<string> cachedIncludedContent = null;

        /// <summary>
        /// Folder trees rooted at Assets, one per asset kind. They are created once and reused
        /// across rescans, so the per-pass expansion flags kept in node userData survive. The
        /// script tree serves both script sections.
        /// </summary>
        private HierarchyStructure scriptHierarchyStructure = null;
        private HierarchyStructure assemblyHierarchyStructure = null;
        private HierarchyStructure contentHierarchyStructure = null;

        /// <summary>
        /// Scan results. Each tree file node's assetIndex points into the matching list, and each
        /// entry holds its node, so a list and its tree must be rebuilt together.
        /// </summary>
        private List<ContentAsset> availableScripts = new List<ContentAsset>();
        private List<ContentAsset> availableAssemblies = new List<ContentAsset>();
        private List<ContentAsset> availableContent = new List<ContentAsset>();

        /// <summary>
        /// Foldout states, restored from EditorPrefs in OnShow and stored in OnHide.
        /// </summary>
        private bool includeScriptsExpanded = false;
        private bool scriptsExpanded = false; //editor scripts
        private bool assembliesExpanded = false;
        private bool contentExpanded = false;

        /// <summary>
        /// Scroll offset of the page's own scroll view, kept between frames.
        /// </summary>
        private Vector2 scroll = Vector2.zero;
        /// <summary>
        /// Content height measured at the end of the previous OnImGUI pass. The scroll view size
        /// and the scrollbar decision use it one frame late.
        /// </summary>
        private float requiredHeight = 0;

        /// <summary>
        /// Rect of the last row laid out by OnListContentImGUI. It is used on the next repaint to
        /// guess whether the following row is on screen.
        /// </summary>
        private Rect lastListItem = new Rect();

        /// <summary>
        /// Created on the first DrawErrorField call, during GUI drawing, and reused after.
        /// </summary>
        private GUIStyle errorStyle = null;

        /// <summary>
        /// Keeps the shared resources for the error icon drawn beside an invalid folder path.
        /// </summary>
        public WizardContentPage(WizardEditorResources resources) : base("Content", resources.packageContentIcon)
        {
            this.resources = resources;
        }

        /// <summary>
        /// Rescans before restoring the foldout states, so the lists are current on the first draw
        /// after the page opens.
        /// </summary>
        public override void OnShow()
        {
            RefreshContents();

            // GetBool yields false for a key that was never set, so the sections start collapsed.
            includeScriptsExpanded = EditorPrefs.GetBool("umod.buildtools.wizard.includescriptsexpanded");
            scriptsExpanded = EditorPrefs.GetBool("umod.buildtools.wizard.scriptsexpanded");
            assembliesExpanded = EditorPrefs.GetBool("umod.buildtools.wizard.assembliesexpanded");
            contentExpanded = EditorPrefs.GetBool("umod.buildtools.wizard.contentexpanded");

            base.OnShow();
        }

        /// <summary>
        /// Stores the foldout states, then writes the folder and the current selections to the
        /// include asset.
        /// </summary>
        public override void OnHide()
        {
            EditorPrefs.SetBool("umod.buildtools.wizard.includescriptsexpanded", includeScriptsExpanded);
            EditorPrefs.SetBool("umod.buildtools.wizard.scriptsexpanded", scriptsExpanded);
            EditorPrefs.SetBool("umod.buildtools.wizard.assembliesexpanded", assembliesExpanded);
            EditorPrefs.SetBool("umod.buildtools.wizard.contentexpanded", contentExpanded);

            SaveSelectedAssets(false);
            base.OnHide();
        }

        public override void OnImGUI()
        {
            // Page area with 10% side margins, between the window header and footer; e.g. a
            // 1000-pixel-wide screen gives x 100 and width 800.
            Rect layoutArea = new Rect(
                Screen.width * 0.1f,
                MainWindow.HeaderHeight,
                Screen.width * 0.8f,
                Screen.height - MainWindow.HeaderHeight - MainWindow.FooterHeight - 4);

            // Checked every frame; an empty or missing folder hides the asset lists and shows a
            // warning instead.
            bool modContentExists = !string.IsNullOrEmpty(modContentRoot) && Directory.Exists(modContentRoot);

            float fieldHeight = 32;
            // When the folder is invalid, 22 pixels are taken from the text field for the error
            // icon placed just left of the browse button.
            float errorFieldWidth = modContentExists ? 0 : 22;

            Rect labelRect = new Rect(layoutArea.x, layoutArea.y, labelWidth, 16);
            // With width 800 and a missing folder the text field is 800 - 200 - 32 - 22 - 2 = 544
            // wide; with a valid folder it is 566.
            Rect textRect = new Rect(layoutArea.x + labelWidth, layoutArea.y, layoutArea.width - labelWidth - fieldHeight - errorFieldWidth - 2, 16);
            Rect buttonRect = new Rect(layoutArea.xMax - fieldHeight, layoutArea.y, fieldHeight, 16);
            Rect errorFieldRect = new Rect(buttonRect.x - errorFieldWidth, layoutArea.y - 1, errorFieldWidth, 20);

            GUI.Label(labelRect, "Modding Content Folder:");

            string newText = GUI.TextField(textRect, modContentRoot);

            if (GUI.Button(buttonRect, "..."))
            {
                string folderPath = EditorUtility.OpenFolderPanel("Select Mod Content Folder", "Assets", string.Empty);
                // A picked folder that differs from the typed text replaces it. Selections for the
                // old folder are saved first, then the path is made project-relative and the lists
                // are rescanned. The frame ends early because the rects below were computed for
                // the old folder.
                if (!string.IsNullOrEmpty(folderPath) && folderPath != newText)
                {
                    SaveSelectedAssets(false);
                    modContentRoot = FileUtil.GetProjectRelativePath(folderPath);
                    MainWindow.Repaint();
                    RefreshContents();
                    return;
                }
            }

            // Any edit of the text, including each keystroke, saves the current selections and
            // rescans the project for the new path.
            if (newText != modContentRoot)
            {
                SaveSelectedAssets(false);
                modContentRoot = newText;
                MainWindow.Repaint();
                RefreshContents();
                return;
            }

            else if (!modContentExists)
            {
                // Reached only when the text is unchanged and the folder is empty or missing: the
                // icon and warning are drawn and the lists are skipped.
                DrawErrorField(errorFieldRect);
                string requiredMessage = "You will need to select a valid mod content root folder before adding content to the mod tools build. The content folder should contain any additional assets that you want to include in the mod tools package.";
                float messageHeight = EditorStyles.helpBox.CalcHeight(new GUIContent(requiredMessage), layoutArea.width);
                Rect messageRect = new Rect(layoutArea.x, layoutArea.y + fieldHeight, layoutArea.width, messageHeight);
                EditorGUI.HelpBox(messageRect, requiredMessage, MessageType.Warning);
                return;
            }

            // The lists start one field height below the folder field.
            layoutArea.y += fieldHeight;
            layoutArea.height -= fieldHeight;

            // Reserves 16 pixels for the vertical scrollbar when last frame's content was taller
            // than the area, so rows do not run under it.
            float verticalScrollWidth = requiredHeight > layoutArea.height ? 16 : 0;

            scroll = GUI.BeginScrollView(layoutArea, scroll, new Rect(0, 0, layoutArea.width - verticalScrollWidth, requiredHeight));
            {
                Rect lineRect = default;

                // Visible window in scroll-view content coordinates. Rows outside it are not drawn
                // but still take their height.
                Rect clipRect = new Rect(scroll.x, scroll.y, layoutArea.width - verticalScrollWidth, layoutArea.height);

                //Layout Mod Included Content
                lineRect = new Rect(0, 0, layoutArea.width - verticalScrollWidth, EditorGUIUtility.singleLineHeight);
                GUI.Label(lineRect, new GUIContent("Mod Include Content",
                    "The following content will be included as part of the mod tools package and will be automatically " +
                    "built in to all mods created by this tools package. You can incude any content that every mod should be able to access such as utility " +
                    "scripts which do not exist in their own assembly"), EditorStyles.boldLabel);
                lineRect.y += 8;

                // Advances the shared lineRect by one line and returns a copy. It is passed down
                // as NextRect, so rows drawn in recursive calls move this same rect. That keeps
                // later sections, and requiredHeight, below them.
                Rect NextLine() { lineRect.y += EditorGUIUtility.singleLineHeight; return lineRect; }

                lineRect = NextLine();

                string message = "Mod Included Content will be compiled " +
                    "and included in all mods created by the mod tools package";
                float messageHeight = EditorStyles.helpBox.CalcHeight(new GUIContent(message), lineRect.width);
                Rect messageRect = new Rect(lineRect.x, lineRect.y, lineRect.width, messageHeight);
                EditorGUI.HelpBox(messageRect, message, MessageType.Info);
                // Moves down by the help box height minus 8, so the foldout that NextLine produces
                // next sits just under the box.
                lineRect.y += messageHeight - 8;

                //Layout Mod Scripts
                includeScriptsExpanded = EditorGUI.Foldout(NextLine(), includeScriptsExpanded, "Mod Include Scripts");
                // Expanded sections indent their contents, show a note, then draw a tree.
                if (includeScriptsExpanded)
                {
                    lineRect.x += indentSize;
                    Rect expandableMessage = NextLine();
                    GUIContent messageContent = new GUIContent("You will need to manually select any script dependencies in order " +
                        "to avoid compiler errors upon importing the generated mod tools package");
                    expandableMessage.height = EditorStyles.wordWrappedLabel.CalcHeight(messageContent, expandableMessage.width);
                    GUI.Label(expandableMessage, messageContent, EditorStyles.wordWrappedLabel);
                    // expandableMessage already used one line through NextLine, so only the rest
                    // of the label height is added; e.g. a 48-pixel label with 18-pixel lines adds
                    // 30.
                    lineRect.y += expandableMessage.height - EditorGUIUtility.singleLineHeight;
                    lineRect.y += 5;
                    // Script tree in ModContent mode with pass index 0. Editor scripts are left
                    // out, and scripts already chosen as additional content are shown disabled.
                    OnHierarchyContentFixedGUI(scriptHierarchyStructure, clipRect, lineRect, NextLine, availableScripts, ContentAssetInclude.ModContent, 0);
                    lineRect.y += 10;
                    lineRect.x -= indentSize;
                }
                else
                {
                    // Collapsed: adds an extra gap before the next heading.
                    lineRect.y += 16;
                }

                //Tools Editor Content
                GUI.Label(NextLine(), new GUIContent("Mod Tools Editor Content",
                    "The following content will be included" +
                    " as part of the mod tools package. You should include " +
                    "any content that may help your modders such as level building " +
                    "tools, scene setup tools or other editor utilities such as windows or custom inspectors."), EditorStyles.boldLabel);
                lineRect.y += 8;

                lineRect = NextLine();
                message = "Mod Tools Editor Content will be included in the package and will be accessible to modders at edit time only. This can be " +
                    "useful for including custom editor tools or assets to hlep your modders create content for your game";
                messageHeight = EditorStyles.helpBox.CalcHeight(new GUIContent(message), lineRect.width);
                messageRect = new Rect(lineRect.x, lineRect.y, lineRect.width, messageHeight);
                EditorGUI.HelpBox(messageRect, message, MessageType.Info);
                lineRect.y += messageHeight - 8;

                //Layout Editor Scripts
                scriptsExpanded = EditorGUI.Foldout(NextLine(), scriptsExpanded, "Include Scripts");
                if (scriptsExpanded)
                {
                    lineRect.x += indentSize;
                    Rect expandableMessage = NextLine();
                    GUIContent messageContent = new GUIContent("You will need to manually select any script dependencies in order " +
                        "to avoid compiler errors upon importing the generated mod tools package");
                    expandableMessage.height = EditorStyles.wordWrappedLabel.CalcHeight(messageContent, expandableMessage.width);
                    GUI.Label(expandableMessage, messageContent, EditorStyles.wordWrappedLabel);
                    lineRect.y += expandableMessage.height - EditorGUIUtility.singleLineHeight;
                    lineRect.y += 5;
                    // Pass 1 keeps expansion flags separate from pass 0, although both sections
                    // use the script tree.
                    OnHierarchyContentFixedGUI(scriptHierarchyStructure, clipRect, lineRect, NextLine, availableScripts, ContentAssetInclude.AdditionalContent, 1);
                    lineRect.y += 10;
                    lineRect.x -= indentSize;
                }

                //Layout Assemblies
                assembliesExpanded = EditorGUI.Foldout(NextLine(), assembliesExpanded, "Include Assemblies");
                if (assembliesExpanded)
                {
                    lineRect.x += indentSize;
                    Rect expandableMessage = NextLine();
                    GUIContent messageContent = new GUIContent("Assembly dependencies will automatically be included in the generated mod tools package.");
                    expandableMessage.height = EditorStyles.wordWrappedLabel.CalcHeight(messageContent, expandableMessage.width);
                    GUI.Label(expandableMessage, messageContent, EditorStyles.wordWrappedLabel);
                    lineRect.y += expandableMessage.height - EditorGUIUtility.singleLineHeight;
                    lineRect.y += 5;
                    // Assemblies can only be chosen as additional content; pass 2.
                    OnHierarchyContentFixedGUI(assemblyHierarchyStructure, clipRect, lineRect, NextLine, availableAssemblies, ContentAssetInclude.AdditionalContent, 2);
                    lineRect.y += 10;
                    lineRect.x -= indentSize;
                }

                //Layout Content
                contentExpanded = EditorGUI.Foldout(NextLine(), contentExpanded, "Include Content");
                if (contentExpanded)
                {
                    lineRect.x += indentSize;
                    Rect expandableMessage = NextLine();
                    GUIContent messageContent = new GUIContent("Asset dependencies will automatically be included in the generated mod tools package.");
                    expandableMessage.height = EditorStyles.wordWrappedLabel.CalcHeight(messageContent, expandableMessage.width);
                    GUI.Label(expandableMessage, messageContent, EditorStyles.wordWrappedLabel);
                    lineRect.y += expandableMessage.height - EditorGUIUtility.singleLineHeight;
                    lineRect.y += 5;
                    // Other assets in their own tree, pass 3; no gap is added after the last
                    // section.
                    OnHierarchyContentFixedGUI(contentHierarchyStructure, clipRect, lineRect, NextLine, availableContent, ContentAssetInclude.AdditionalContent, 3);
                }

                // On the first frame requiredHeight is still zero, so the view was sized with no
                // content. Repainting makes the next frame use the measured height.
                if (Mathf.Approximately(requiredHeight, 0))
                    MainWindow.Repaint();

                // Measured height: the last row's top plus two row heights, plus one more line as
                // bottom margin.
                requiredHeight = lineRect.y + lineRect.height * 2 + EditorGUIUtility.singleLineHeight;
            }

            GUI.EndScrollView();
        }

        /// <summary>
        /// Starts drawing at the tree node of the content folder rather than at Assets. The path is
        /// split on '/' and the first part skipped because the tree root already is Assets; e.g.
        /// Assets/Game/Mods walks Game, then Mods, creating folder nodes the scan did not make.
        /// </summary>
        private void OnHierarchyContentFixedGUI(HierarchyStructure hierarchy, Rect clipRect, Rect currentLineRect, Func<Rect> NextRect, List<ContentAsset> assets, ContentAssetInclude contentMode, int hierarchyPass)
        {
            var hierarchyNode = hierarchy.Root;

            string[] splitDirectories = modContentRoot.Split('/');

            for (int i = 1; i < splitDirectories.Length; i++)
                hierarchyNode = hierarchyNode.GetOrCreateChildNode(splitDirectories[i], true);

            OnHierarchyNodeContentFixedGUI(hierarchyNode, clipRect, currentLineRect, NextRect, assets, contentMode, hierarchyPass);
        }

        /// <summary>
        /// Draws one tree node and, if it is expanded, its children, pulling a new row from
        /// NextRect for each drawn row. Folder rows have an expand arrow, a group checkbox and the
        /// name; file rows have a type icon, a checkbox and the name.
        /// </summary>
        private void OnHierarchyNodeContentFixedGUI(HierarchyNode node, Rect clipRect, Rect currentLineRect, Func<Rect> NextRect, List<ContentAsset> assets, ContentAssetInclude contentMode, int hierarchyPass)
        {
            float indentLevel = 40;
            float childIndent = 16;
            float alreadyIncludedWidth = 260;
            float depthIndent = 16;

            if (node.IsFolder)
            {
                // A folder that HasFileChildren reports as empty shows a placeholder row and
                // nothing below it.
                if (!node.HasFileChildren())
                {
                    Rect lineRect = NextRect();
                    lineRect.x += 16;
                    GUI.Label(lineRect, "No content to display!");
                    return;
                }

                #region FolderGrid
                Rect foldoutRect = NextRect();

                // Each depth level indents 16 pixels.
                foldoutRect.x += (depthIndent) * node.HierarchyDepth;

                Rect hierarchyToggleRect = new Rect(foldoutRect.x, foldoutRect.y, childIndent, foldoutRect.height);
                Rect groupToggleRect = new Rect(foldoutRect.x + childIndent, foldoutRect.y, childIndent, foldoutRect.height);
                Rect displayLabelRect = new Rect(foldoutRect.x + indentLevel, foldoutRect.y, foldoutRect.width - indentLevel, foldoutRect.height);
                Rect extraRect = new Rect(foldoutRect.x + foldoutRect.width - alreadyIncludedWidth, foldoutRect.y, alreadyIncludedWidth, foldoutRect.height);
                #endregion

                // Off-screen folders have already used their row and still recurse below, so the
                // rows that follow keep their positions.
                bool visible = FastVisibilityCheck(clipRect, foldoutRect);

                // One expansion flag per pass, allocated on first draw; indices 0 to 3 match the
                // pass numbers that OnImGUI passes.
                if (node.userData == null)
                    node.userData = new bool[4];

                if (visible)
                {
                    ((bool[])node.userData)[hierarchyPass] = EditorGUI.Foldout(hierarchyToggleRect, ((bool[])node.userData)[hierarchyPass], GUIContent.none);

                    GetSelectedChildCount(node, assets, contentMode, out int count, out int selectedCount);

                    // E.g. 3 eligible files with 1 selected is neither all nor none, so the
                    // checkbox shows the mixed state. A folder with 0 eligible files never counts
                    // as all selected.
                    bool allSelected = count > 0 && count == selectedCount;

                    bool someSelected = selectedCount > 0 && count != selectedCount;

                    // showMixedValue is global editor state, so it is reset right after the
                    // toggle.
                    EditorGUI.showMixedValue = someSelected;
                    bool groupToggle = EditorGUI.Toggle(groupToggleRect, allSelected);
                    EditorGUI.showMixedValue = false;

                    // A click flips the shown value: from mixed or off it selects every eligible
                    // file below, and from all on it clears them.
                    if (groupToggle != allSelected)
                    {
                        SetAllChildrenSelected(node, assets, contentMode, groupToggle);
                    }

                    GUI.Label(displayLabelRect, node.Name);
                }

                // Children are drawn after the folder row, in the node's enumeration order.
                if (((bool[])node.userData)[hierarchyPass])
                {
                    foreach (HierarchyNode childNode in node)
                    {
                        OnHierarchyNodeContentFixedGUI(childNode, clipRect, currentLineRect, NextRect, assets, contentMode, hierarchyPass);
                    }
                }
            }

            else
            {
                // Editor scripts are not mod content, as in the list views.
                if (contentMode == ContentAssetInclude.ModContent && assets[node.assetIndex].isEditor)
                    return;

                // The row is taken before the visibility check, so skipped rows still take space.
                Rect lineRect = NextRect();

                lineRect.x += (depthIndent) * node.HierarchyDepth;
                #region FileGrid
                Rect iconRect = new Rect(lineRect.x, lineRect.y, childIndent, lineRect.height);
                Rect toggleRect = new Rect(lineRect.x + depthIndent, lineRect.y, childIndent, lineRect.height);
                Rect labelRect = new Rect(lineRect.x + indentLevel, lineRect.y, lineRect.width - indentLevel, lineRect.height);
                Rect extraRect = new Rect(lineRect.x + lineRect.width - alreadyIncludedWidth, lineRect.y, alreadyIncludedWidth, lineRect.height);
                #endregion


                if (!FastVisibilityCheck(clipRect, lineRect))
                    return;

                ContentAsset asset = assets[node.assetIndex];

                bool wasEnabled = GUI.enabled;
                // An asset included in the other mode is drawn disabled here, so a click here
                // cannot move it into this mode.
                if (asset.included != contentMode && asset.included != ContentAssetInclude.NotIncluded)
                    GUI.enabled = false;

                GUI.DrawTexture(iconRect, GetIconTextureForAssetExtension(asset.assetPath));

                // Checked means included in this section's mode. Unchecking sets NotIncluded, not
                // the other mode.
                bool contentToggleSelected = asset.included == contentMode;
                bool contentToggle = GUI.Toggle(toggleRect, contentToggleSelected, GUIContent.none);
                if (contentToggle != contentToggleSelected)
                {
                    asset.included = contentToggle ? contentMode : ContentAssetInclude.NotIncluded;
                }

                GUI.Label(labelRect, node.Name);

                // GUI.enabled is turned back on so the yellow note naming the other mode is drawn
                // at full strength.
                if (!GUI.enabled)
                {
                    GUI.enabled = true;
                    Color c = new Color(1, 0.95f, 0f, 0.3f);
                    // In the additional content sections the other mode is ModContent; in the mod
                    // include section it is AdditionalContent.
                    if (contentMode == ContentAssetInclude.AdditionalContent)
                    {
                        EditorGUI.DrawRect(extraRect, c);
                        GUI.Label(extraRect, "(Already included as 'Mod Content')");
                    }
                    else
                    {
                        EditorGUI.DrawRect(extraRect, c);
                        GUI.Label(extraRect, "(Already included as 'Additional Content')");
                    }
                }
                // Restores whatever enabled state the caller had.
                GUI.enabled = wasEnabled;

                // ContentAsset is a struct, so the changed copy must be written back into the
                // list.
                assets[node.assetIndex] = asset;
            }
        }

        /// <summary>
        /// Flat-list form of the same toggles: one row per asset showing its full path, with the
        /// same disabled-state and note rules as the tree file rows.
        /// </summary>
        private void OnListContentFixedGUI(Rect clipRect, Rect currentLineRect, Func<Rect> NextRect, List<ContentAsset> assets, ContentAssetInclude contentMode)
        {
            for (int i = 0; i < assets.Count; i++)
            {
                float indentLevel = 24;
                float alreadyIncludedWidth = 260;

                ContentAsset asset = assets[i];

                if (contentMode == ContentAssetInclude.ModContent && asset.isEditor)
                    continue;

                Rect lineRect = NextRect();

                #region ListGrid
                Rect toggleRect = new Rect(lineRect.x, lineRect.y, 16, lineRect.height);
                Rect labelRect = new Rect(lineRect.x + indentLevel, lineRect.y, lineRect.width - indentLevel, lineRect.height);
                Rect extraRect = new Rect(lineRect.x + lineRect.width - alreadyIncludedWidth, lineRect.y, alreadyIncludedWidth, lineRect.height);
                #endregion

                // Rows hidden by the clip test are skipped after NextRect, so the layout height
                // stays the same.
                if (!FastVisibilityCheck(clipRect, lineRect))
                    continue;

                bool wasEnabled = GUI.enabled;
                if (asset.included != contentMode && asset.included != ContentAssetInclude.NotIncluded)
                    GUI.enabled = false;

                bool currentlyIncluded = asset.included == contentMode;
                bool included = GUI.Toggle(toggleRect, currentlyIncluded, GUIContent.none);
                if (included != currentlyIncluded)
                {
                    asset.included = included ? contentMode : ContentAssetInclude.NotIncluded;
                }

                GUI.Label(labelRect, asset.assetPath);

                if (!GUI.enabled)
                {
                    GUI.enabled = true;
                    Color c = new Color(1, 0.95f, 0f, 0.3f);
                    if (contentMode == ContentAssetInclude.AdditionalContent)
                    {
                        EditorGUI.DrawRect(extraRect, c);
                        GUI.Label(extraRect, "(Already included as 'Mod Content')");
                    }
                    else
                    {
                        EditorGUI.DrawRect(extraRect, c);
                        GUI.Label(extraRect, "(Already included as 'Additional Content')");
                    }
                }
                GUI.enabled = wasEnabled;

                assets[i] = asset;
            }
        }

        /// <summary>
        /// Turns the selections into a BuildToolsContent for the package build. It returns null
        /// when there is no folder and nothing is included, or when the folder does not exist.
        /// </summary>
        public BuildToolsContent GenerateToolContents()
        {
            //Save current selections incase they dont end up saving elsewhere
            if (modContentRoot != null)
                SaveSelectedAssets(false);

            cachedIncludedAssemblies = null;
            cachedIncludedContent = null;
            cachedIncludedScripts = null;
            cachedModIncludedScripts = null;

            // Rescans so the lists match the project and the asset just saved; selections come
            // back by GUID.
            RefreshContents();

            // With an empty folder the lists are empty after the rescan, so this returns null. The
            // Exists check below also rejects a typed path that is not a folder.
            if (string.IsNullOrEmpty(modContentRoot) && !HasIncludedContent)
                return null;

            if (!Directory.Exists(modContentRoot))
                return null;

            BuildToolsContent buildContent = new BuildToolsContent(modContentRoot);

            foreach (var script in availableScripts)
            {
                if (script.included == ContentAssetInclude.NotIncluded)
                    continue;

                // FileInfo resolves the project-relative asset path against the process's current
                // directory, giving the full path passed to the builder.
                var scriptInfo = new FileInfo(script.assetPath);

                // Additional scripts are tagged Editor when a directory named Editor is in their
                // path, otherwise Runtime. Mod include scripts are added untagged.
                if (script.included == ContentAssetInclude.AdditionalContent)
                {
                    BuildToolsContent.IncludeExecutableType executableType = UMod.Shared.FileSystemUtil.IsDirectoryNameInPath(scriptInfo, "Editor") ?
                    BuildToolsContent.IncludeExecutableType.Editor : BuildToolsContent.IncludeExecutableType.Runtime;
                    buildContent.AddAdditionalScript(executableType, scriptInfo.FullName);
                }
                else
                {
                    buildContent.AddIncludeScript(scriptInfo.FullName);
                }
            }

            foreach (var assembly in availableAssemblies)
            {
                // Assemblies and other content are only shipped as additional content.
                if (assembly.included == ContentAssetInclude.NotIncluded || assembly.included == ContentAssetInclude.ModContent)
                    continue;

                var assemblyInfo = new FileInfo(assembly.assetPath);
                BuildToolsContent.IncludeExecutableType executableType = UMod.Shared.FileSystemUtil.IsDirectoryNameInPath(assemblyInfo, "Editor") ?
                    BuildToolsContent.IncludeExecutableType.Editor : BuildToolsContent.IncludeExecutableType.Runtime;
                buildContent.AddAdditionalAssembly(executableType, assemblyInfo.FullName);
            }

            foreach (var content in availableContent)
            {
                if (content.included == ContentAssetInclude.NotIncluded || content.included == ContentAssetInclude.ModContent)
                    continue;

                var contentInfo = new FileInfo(content.assetPath);
                // Other content carries no Editor or Runtime tag.
                buildContent.AddAdditionalContent(contentInfo.FullName);
            }

            return buildContent;
        }

        /// <summary>
        /// Layout-based list drawing through the ImGUI helper library. It culls rows against the
        /// main window's scroll position instead of a fixed clip rect.
        /// </summary>
        private void OnListContentImGUI(List<ContentAsset> assets, ContentAssetInclude contentMode)
        {
            Vector2 scrollPos = MainWindow.MainContentScroll;
            // Visible window taken from the main window's scroll offset and screen size, raised by
            // one label line.
            Rect clipperRect = new Rect(scrollPos.x, scrollPos.y - GUI.skin.label.lineHeight, Screen.width, Screen.height);

            for (int i = 0; i < assets.Count; i++)
            {
                ContentAsset asset = assets[i];

                if (contentMode == ContentAssetInclude.ModContent && asset.isEditor)
                    continue;


                // On repaint, the previous row's rect moved down one line stands in for this row.
                // If that rect is off screen, an empty label keeps the layout slot and the row is
                // skipped. Layout events always take the full path.
                if (Event.current.type == EventType.Repaint && lastListItem != default)
                {
                    Rect lastDrawnRect = new Rect(lastListItem.x, lastListItem.y + GUI.skin.label.lineHeight, lastListItem.width, lastListItem.height);

                    if (!FastVisibilityCheck(clipperRect, lastDrawnRect))
                    {
                        GUILayout.Label(GUIContent.none);
                        continue;
                    }
                }

                ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
                {
                    ImGUILayout.Space(indentSize);

                    // Assets included in the other mode are drawn in the disabled visual state,
                    // which is popped after the row under the same test.
                    if (asset.included != contentMode && asset.included != ContentAssetInclude.NotIncluded)
                        ImGUI.PushEnabledVisualState(false);

                    ImGUI.SetNextWidth(16, ImGUISizeMode.SetSize);
                    bool contentToggleSelected = asset.included == contentMode;
                    bool contentToggle = ImGUILayout.Toggle(contentToggleSelected);
                    if (contentToggle != contentToggleSelected)
                    {
                        asset.included = contentToggle ? contentMode : ContentAssetInclude.NotIncluded;
                    }

                    ImGUILayout.Label(asset.assetPath);

                    if (!GUI.enabled)
                    {
                        if (contentMode == ContentAssetInclude.AdditionalContent)
                            ImGUILayout.Label("(Already included as 'Mod Content')");
                        else
                            ImGUILayout.Label("(Already included as 'Tools Content')");
                    }

                    if (asset.included != contentMode && asset.included != ContentAssetInclude.NotIncluded)
                        ImGUI.PopVisualState();
                }
                ImGUILayout.EndLayout();

                // Remembered for the culling guess on the next row.
                lastListItem = ImGUILayout.GetLastRect();

                assets[i] = asset;
            }
        }

        /// <summary>
        /// Rebuilds the three lists from the AssetDatabase. Each project asset under the content
        /// folder, outside the UMod install and add-on folders, goes to the script list (.cs), the
        /// assembly list (.dll) or the content list (any other extension). It gets a node in the
        /// matching tree, and its mode is read from the stored include asset by GUID.
        /// </summary>
        private void RefreshContents()
        {
            // Cleared first, so an empty or missing folder leaves the lists empty rather than
            // stale.
            availableScripts.Clear();
            availableAssemblies.Clear();
            availableContent.Clear();

            var included = ModScriptableAsset<WizardIncludeContent>.Active.LoadOrCreate<WizardIncludeContent>(MainWizardContentAssetPath);

            // Only the first load takes the stored folder; later calls keep the in-memory value,
            // even an empty one.
            if (modContentRoot == null)
                modContentRoot = included.modContentRoot;

            if (string.IsNullOrEmpty(modContentRoot) || !Directory.Exists(modContentRoot))
                return;

            if (scriptHierarchyStructure == null)
                scriptHierarchyStructure = new HierarchyStructure("Assets");

            if (assemblyHierarchyStructure == null)
                assemblyHierarchyStructure = new HierarchyStructure("Assets");

            if (contentHierarchyStructure == null)
                contentHierarchyStructure = new HierarchyStructure("Assets");


            // Every asset GUID the AssetDatabase finds; the paths are filtered below.
            string[] allAssets = AssetDatabase.FindAssets("t:Object");

            int assetCount = 0;
            int totalAssets = allAssets.Length;
            int progressBarThrottle = 0;

            DirectoryInfo installDirectory = UModUtil.UModInstallDirectory;
            DirectoryInfo addonDirectory = UModUtil.UModAddOnInstallDirectory;

            HashSet<string> assetGUIDs = new HashSet<string>();

            foreach (var assetGUID in allAssets)
            {
                // Duplicate GUIDs are skipped, so an asset is never listed twice.
                if (assetGUIDs.Contains(assetGUID))
                {
                    continue;
                }
                assetGUIDs.Add(assetGUID);

                string assetPath = AssetDatabase.GUIDToAssetPath(assetGUID);

                // Counts every GUID examined, filtered or not, so progress is measured over the
                // full result.
                assetCount++;

                //Only consider project assets...
                if (assetPath.IndexOf("Assets") != 0)
                    continue;

                //If not anywhere in content folder scan...
                if (!Trivial.FileSystemUtil.FileSystemUtil.IsSubDirectoryOfRelativeOnly(modContentRoot, assetPath, true))
                    continue;

                // Coarse substring tests come first: isEditor is narrowed below to a real Editor
                // directory, and only paths containing UMod get the install folder check.
                bool isEditor = false;
                bool isUMod = false;
                if (assetPath.Contains("Editor"))
                    isEditor = true;

                if (assetPath.Contains("UMod"))
                    isUMod = true;

                if (isUMod)
                {
                    // Files inside the UMod install folder, or inside the add-on folder when there
                    // is one, are not offered.
                    if (Trivial.FileSystemUtil.FileSystemUtil.IsSubDirectoryOf(installDirectory.FullName, assetPath) ||
                                        (addonDirectory != null && Trivial.FileSystemUtil.FileSystemUtil.IsSubDirectoryOf(addonDirectory.FullName, assetPath)))
                        continue;
                }

                // Shown only for scans of more than 500 GUIDs, and then on every 252nd asset that
                // passes the filters. The counter is read before it is incremented and reset after
                // showing; it reads 0 to 251 and shows at 251.
                if (totalAssets > 500 && progressBarThrottle++ > 250)
                {
                    EditorUtility.DisplayProgressBar(
                        "Scanning Potential Assets...",
                        assetPath,
                        Mathf.InverseLerp(0, totalAssets, assetCount));

                    progressBarThrottle = 0;
                }

                // Suffix test: e.g. Assets/A.cs has length 11 and .cs at index 8 = 11 - 3.
                // Assets/A.csv has length 12 and index 8, not 9, so it falls through to content.
                if (assetPath.IndexOf(".cs") == assetPath.Length - 3)
                {
                    // Reuses the node if the path is already in the tree and points it at the new
                    // list position.
                    var node = scriptHierarchyStructure.GetOrCreateNode(assetPath);
                    node.assetIndex = availableScripts.Count;
                    availableScripts.Add(new ContentAsset()
                    {
                        assetPath = assetPath,
                        assetGUID = assetGUID,
                        included = GetScriptIncluded(included, assetGUID),
                        isEditor = isEditor && Trivial.FileSystemUtil.FileSystemUtil.IsDirectoryNameInPath(assetPath, "Editor"),
                        hierarchyNode = node
                    });
                }
                else if (assetPath.IndexOf(".dll") == assetPath.Length - 4)
                {
                    var node = assemblyHierarchyStructure.GetOrCreateNode(assetPath);
                    node.assetIndex = availableAssemblies.Count;
                    availableAssemblies.Add(new ContentAsset()
                    {
                        assetPath = assetPath,
                        assetGUID = assetGUID,
                        included = GetAssemblyIncluded(included, assetGUID),
                        isEditor = isEditor && Trivial.FileSystemUtil.FileSystemUtil.IsDirectoryNameInPath(assetPath, "Editor"),
                        hierarchyNode = node
                    });
                }
                //Anything with an extension
                else if (Path.HasExtension(assetPath))
                {
                    var node = contentHierarchyStructure.GetOrCreateNode(assetPath);
                    node.assetIndex = availableContent.Count;
                    availableContent.Add(new ContentAsset()
                    {
                        assetPath = assetPath,
                        assetGUID = assetGUID,
                        included = GetContentIncluded(included, assetGUID),
                        isEditor = isEditor && Trivial.FileSystemUtil.FileSystemUtil.IsDirectoryNameInPath(assetPath, "Editor"),
                        hierarchyNode = node
                    });
                }
            }

            // The lists are rebuilt above, so nodes of assets no longer found would index them wrongly.
            scriptHierarchyStructure.RemoveFileNodesExcept(availableScripts.Select(asset => asset.hierarchyNode));
            assemblyHierarchyStructure.RemoveFileNodesExcept(availableAssemblies.Select(asset => asset.hierarchyNode));
            contentHierarchyStructure.RemoveFileNodesExcept(availableContent.Select(asset => asset.hierarchyNode));

            // Closes the progress bar at the end of the scan, whether or not it was shown.
            EditorUtility.ClearProgressBar();
        }

        /// <summary>
        /// Writes the folder and, when saveContentFolderOnly is false and the folder exists,
        /// replaces the stored selection lists with the current states. Scripts go into
        /// modIncludeContent or additionalScripts by mode; assemblies and content go only into
        /// their additional lists.
        /// </summary>
        private void SaveSelectedAssets(bool saveContentFolderOnly)
        {
            var included = ModScriptableAsset<WizardIncludeContent>.Active.LoadOrCreate<WizardIncludeContent>(MainWizardContentAssetPath);
            included.modContentRoot = modContentRoot;

            // While the folder is missing the lists are empty, so the stored selections are kept.
            if (saveContentFolderOnly || !Directory.Exists(modContentRoot))
            {
                included.Save();
                return;
            }

            // Cleared before refilling, so deselected assets drop out of the stored lists.
            included.ClearAll();

            for (int i = 0; i < availableScripts.Count; i++)
            {
                if (availableScripts[i].included == ContentAssetInclude.NotIncluded ||
                    availableScripts[i].included == ContentAssetInclude.AdditionalContent)
                    continue;

                included.modIncludeContent.AddIncludeAsset(availableScripts[i].assetGUID);
            }

            for (int i = 0; i < availableScripts.Count; i++)
            {
                if (availableScripts[i].included == ContentAssetInclude.NotIncluded ||
                    availableScripts[i].included == ContentAssetInclude.ModContent)
                    continue;

                included.additionalScripts.AddIncludeAsset(availableScripts[i].assetGUID);
            }

            for (int i = 0; i < availableAssemblies.Count; i++)
            {
                if (availableAssemblies[i].included == ContentAssetInclude.NotIncluded ||
                    availableAssemblies[i].included == ContentAssetInclude.ModContent)
                    continue;

                included.additionalAssemblies.AddIncludeAsset(availableAssemblies[i].assetGUID);
            }

            for (int i = 0; i < availableContent.Count; i++)
            {
                if (availableContent[i].included == ContentAssetInclude.NotIncluded ||
                    availableContent[i].included == ContentAssetInclude.ModContent)
                    continue;

                included.additionalContent.AddIncludeAsset(availableContent[i].assetGUID);
            }

            included.Save();
        }

        /// <summary>
        /// Maps the stored GUID lists back to a mode. additionalScripts is checked first, so a GUID
        /// stored in both loads as additional content.
        /// </summary>
        private ContentAssetInclude GetScriptIncluded(WizardIncludeContent included, string scriptAssetGUID)
        {
            if (included.additionalScripts.IsAssetIncluded(scriptAssetGUID))
                return ContentAssetInclude.AdditionalContent;

            if (included.modIncludeContent.IsAssetIncluded(scriptAssetGUID))
                return ContentAssetInclude.ModContent;

            return ContentAssetInclude.NotIncluded;
        }

        /// <summary>
        /// Assemblies are only stored as additional content, so there is no mod content case.
        /// </summary>
        private ContentAssetInclude GetAssemblyIncluded(WizardIncludeContent included, string assemblyAssetGUID)
        {
            if (included.additionalAssemblies.IsAssetIncluded(assemblyAssetGUID))
                return ContentAssetInclude.AdditionalContent;

            return ContentAssetInclude.NotIncluded;
        }

        private ContentAssetInclude GetContentIncluded(WizardIncludeContent included, string contentAssetGUID)
        {
            if (included.additionalContent.IsAssetIncluded(contentAssetGUID))
                return ContentAssetInclude.AdditionalContent;

            return ContentAssetInclude.NotIncluded;
        }


        /// <summary>
        /// Vertical test only, and the element must lie wholly inside. E.g. with a view from 100 to
        /// 400, a row at 390 with height 18 ends at 408, so it counts as hidden and is not drawn.
        /// </summary>
        private bool FastVisibilityCheck(Rect viewArea, Rect elementRect)
        {
            if (elementRect.y < viewArea.y || elementRect.yMax > viewArea.yMax)
                return false;

            return true;
        }

        /// <summary>
        /// Picks the icon from the main asset type the AssetDatabase reports for the path, not from
        /// the extension text.
        /// </summary>
        private Texture2D GetIconTextureForAssetExtension(string assetPath)
        {
            Type type = AssetDatabase.GetMainAssetTypeAtPath(assetPath);
            return AssetPreview.GetMiniTypeThumbnail(type);
        }

        /// <summary>
        /// Counts the eligible files in the whole subtree and how many of them are in contentMode.
        /// In ModContent mode editor assets are not counted, matching the rows that are drawn.
        /// </summary>
        private void GetSelectedChildCount(HierarchyNode node, IList<ContentAsset> assets, ContentAssetInclude contentMode, out int childCount, out int selectedCount)
        {
            childCount = 0;
            selectedCount = 0;
            int nodeChildCount = node.childNodes.Count;
            for (int i = 0; i < nodeChildCount; i++)
            {
                var child = node.childNodes[i];
                if (child.isFolder)
                {
                    GetSelectedChildCount(child, assets, contentMode, out int count, out int selected);
                    childCount += count;
                    selectedCount += selected;
                    continue;
                }

                if (contentMode == ContentAssetInclude.ModContent && assets[child.assetIndex].isEditor)
                    continue;

                childCount += 1;
                if (assets[child.assetIndex].included == contentMode)
                    selectedCount += 1;
            }
        }

        /// <summary>
        /// Sets every eligible file at or under node to contentMode or NotIncluded; folders are
        /// only walked. Unlike the single-row toggle, this also changes files included in the other
        /// mode.
        /// </summary>
        private void SetAllChildrenSelected(HierarchyNode node, IList<ContentAsset> assets, ContentAssetInclude contentMode, bool selected)
        {
            if (!node.isFolder && !(contentMode == ContentAssetInclude.ModContent && assets[node.assetIndex].isEditor))
            {
                ContentAsset asset = assets[node.assetIndex];
                asset.included = selected ? contentMode : ContentAssetInclude.NotIncluded;
                assets[node.assetIndex] = asset;
            }

            int nodeChildCount = node.childNodes.Count;
            for (int i = 0; i < nodeChildCount; i++)
            {
                SetAllChildrenSelected(node.childNodes[i], assets, contentMode, selected);
            }
        }

        /// <summary>
        /// Draws the error icon beside an invalid folder path.
        /// </summary>
        private void DrawErrorField(Rect rect)
        {
            if (errorStyle == null)
            {
                errorStyle = new GUIStyle(GUI.skin.label);
            }

            GUI.Label(rect, new GUIContent(resources.errorIcon), errorStyle);
        }

        /// <summary>
        /// Per-asset scan record. It is held in the lists by value, so every change is written back
        /// by index.
        /// </summary>
        private struct ContentAsset
        {
            public string assetPath;
            public string assetGUID;
            /// <summary>
            /// Which of the two package roles the asset is in, if any.
            /// </summary>
            public ContentAssetInclude included;
            /// <summary>
            /// True only when a directory named Editor is in the path; such assets are hidden from
            /// the mod include section.
            /// </summary>
            public bool isEditor;
            /// <summary>
            /// Tree node for the asset; RefreshContents uses it to prune stale file nodes.
            /// </summary>
            public HierarchyNode hierarchyNode;
        }

        /// <summary>
        /// An asset is in at most one role at a time.
        /// </summary>
        private enum ContentAssetInclude
        {
            NotIncluded,
            AdditionalContent,
            ModContent
        }
    }
}
