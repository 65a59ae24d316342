/*
 * Builds the editor wizard that configures and exports the mod tools package. The window adds a
 * fixed sequence of pages, then attaches each drawer hook returned by EventHooks to the page whose
 * title matches, or to a new extendable page it inserts. The asset sharing page scans the project
 * for eligible GameObject assets and places each one in a folder tree of HierarchyNode objects. It
 * draws that tree as fixed-height rows with toggles for single files and for whole folders.
 * Selections persist in EditorPrefs as a semicolon-separated GUID list, written when the page
 * hides or content is generated and read back through a lazily built set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Trivial.FileSystemUtil;
using Trivial.ImGUI;
using UMod.ModTools;
using UMod.Shared;
using UnityEditor;
using UnityEngine;

namespace UMod.BuildTools.Wizard
{
    /// <summary>
    /// Represents a node in a folder hierarchy
    /// </summary>
    public class HierarchyNode : IEnumerable<HierarchyNode>
    {
        /// <summary>
        /// Compares nodes based on their file/folder type for sorting
        /// </summary>
        sealed class NodeSorter : IComparer<HierarchyNode>
        {
            /// <summary>
            /// Folders sort before files, and files sort by name with string.Compare. Two folders
            /// compare as equal, so folders are not ordered by name among themselves.
            /// </summary>
            public int Compare(HierarchyNode x, HierarchyNode y)
            {
                if (x.isFolder)
                {
                    if (y.isFolder)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else if (y.isFolder)
                {
                    return 1;
                }
                return string.Compare(x.name, y.name);
            }
        }

        /// <summary>
        /// One stateless comparer is shared by every SortNodes call.
        /// </summary>
        private static readonly NodeSorter comparer = new NodeSorter();
        private string name = null;
        /// <summary>
        /// Only GetOrCreateChildNode sets this, to the parent's depth plus one. A node made
        /// directly by the constructor, such as a root, stays at depth 0.
        /// </summary>
        private int hierarchyDepth = 0;

        /// <summary>
        /// Internal so the sharing page can walk children by index and read them without going
        /// through the enumerator.
        /// </summary>
        internal List<HierarchyNode> childNodes = new List<HierarchyNode>();
        internal bool isFolder = false;

        /// <summary>
        /// When true this node is expanded to display its children
        /// </summary>
        public bool expanded = false;

        /// <summary>
        /// Can store custom data about a node
        /// </summary>
        public object userData = null;

        /// <summary>
        /// Index of the asset associated with this node
        /// </summary>
        public int assetIndex = -1;

        /// <summary>
        /// Name of this node in the hierachy
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// True if this node is a directory
        /// </summary>
        public bool IsFolder
        {
            get
            {
                return isFolder;
            }
        }

        /// <summary>
        /// The folder hierarchy depth of this node
        /// </summary>
        public int HierarchyDepth
        {
            get
            {
                return hierarchyDepth;
            }
        }

        /// <summary>
        /// Depth is left at 0 here; child nodes get their depth from GetOrCreateChildNode instead.
        /// </summary>
        public HierarchyNode(string name, bool isFolder)
        {
            this.name = name;
            this.isFolder = isFolder;
        }

        /// <summary>
        /// Sorts the contents of this node and all of its children with directories appearing at the top
        /// </summary>
        public void SortNodes()
        {
            // Sorts this level, then recurses into every child. Children of collapsed folders are
            // sorted too.
            childNodes.Sort(comparer);

            foreach (var item in childNodes)
            {
                item.SortNodes();
            }
        }

        /// <summary>
        /// Gets a child node with the given name, creating it if it doesn't exist
        /// </summary>
        public HierarchyNode GetOrCreateChildNode(string childName, bool isFolder)
        {
            // Only folder nodes may own children; asking a file node for a child throws instead of
            // silently growing a file into a folder.
            if (!this.isFolder)
            {
                throw new InvalidOperationException("A file node cannot contain any child nodes");
            }

            foreach (var child in childNodes)
            {
                // A match needs both the same name and the same kind. A file "Tree" and a folder
                // "Tree" under one parent are kept as two separate children.
                if (child.name == childName && child.isFolder == isFolder)
                {
                    return child;
                }
            }

            HierarchyNode newNode = new HierarchyNode(childName, isFolder);
            // Depth drives row indentation when drawing. A child of the depth-0 root gets depth 1
            // and is drawn 16 pixels further right.
            newNode.hierarchyDepth = this.hierarchyDepth + 1;

            childNodes.Add(newNode);
            return newNode;
        }

        /// <summary>
        /// Returns true if this node has children that are files (not directories)
        /// </summary>
        public bool HasFileChildren()
        {
            return HasFileChildren(this);
        }

        /// <summary>
        /// Returns true if any descendant at any depth is a file. For example, a folder holding
        /// only empty subfolders returns false, so the sharing page skips it and draws no row for
        /// it.
        /// </summary>
        public static bool HasFileChildren(HierarchyNode node)
        {
            if (node.childNodes.Count == 0)
            {
                return false;
            }
            else
            {
                foreach (var item in node.childNodes)
                {
                    if (!item.isFolder)
                    {
                        return true;
                    }
                    else if (HasFileChildren(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Enumerates direct children only, in list order, which is sorted order once SortNodes has
        /// run.
        /// </summary>
        public IEnumerator<HierarchyNode> GetEnumerator()
        {
            return childNodes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return childNodes.GetEnumerator();
        }
    }

    /// <summary>
    /// Implements the wizard window for building the mod tools package
    /// </summary>
    public sealed class BuiltToolsWizardWindow : WizardWindow
    {
        /// <summary>
        /// A static constructor runs before the first instance is created, so the hook attribute is
        /// processed before any OnEnable asks for hook implementations.
        /// </summary>
        static BuiltToolsWizardWindow()
        {
            EventHooks.LoadEventHooks<UModBuildToolsWizardDrawerAttribute>();
        }

        private ModToolsSettings toolSettings = null;
        private WizardEditorResources resources = null;
        private WizardContentPage contentPage = null;
        private WizardAssetSharingPage sharedAssetsPage = null;
        private EditorWindowDrawerHook<UModBuildToolsWizardDrawerAttribute>[] drawerHooks = null;

        /// <summary>
        /// Registers the window in the Unity editor menu; ShowWizard sets the title first so the
        /// opened window uses it.
        /// </summary>
        [MenuItem("Tools/uMod 2.0/Mod Tools Builder")]
        public static void ShowWizard()
        {
            ImEditorWindow.SetNextTitle("Mod Tools Builder");
            ImEditorWindow.ShowWindow<BuiltToolsWizardWindow>();
        }

        protected override void OnEnable()
        {
            resources = EditorResources.LoadPackageData<WizardEditorResources>();

            // May yield null, for example if the settings asset cannot be loaded; every later use
            // checks for that.
            toolSettings = ModScriptableAsset<ModToolsSettings>.Active.Load();

            // Only set up defaults in the wizard...
            if (!EditorPrefs.HasKey("umod.buildtools.wizard.firstrun"))
            {
                // Defaults are applied only while the first-run preference key is absent. The key
                // is written right after, so later enables keep the user's settings.
                toolSettings?.SetupDefaults();
            }

            EditorPrefs.SetBool("umod.buildtools.wizard.firstrun", true);

            // Without settings, no pages are added and the base OnEnable is skipped;
            // OnContentImGUI then shows an error instead of the pages.
            if (toolSettings != null)
            {
                BuildToolsProjectSettings project = new BuildToolsProjectSettings();
                project.GatherProjectSettings();
                project.LoadIncludedAssets();

                // Setup our wizard pages.
                AddPage(new WizardPackagePage(toolSettings, resources));
                AddPage(new WizardProjectSettingsPage(project, resources));
                AddPage(contentPage = new WizardContentPage(resources));
                AddPage(sharedAssetsPage = new WizardAssetSharingPage());
                AddPage(new WizardBuildEnginePage(toolSettings, resources));
                AddPage(new WizardSecurityPage(toolSettings, resources));
                // The export page gets the content and sharing page instances so it can pull their
                // selections at build time; this is why those two are also kept in fields.
                AddPage(new WizardExportPage(contentPage, sharedAssetsPage, toolSettings, project, resources));

                // Call OnEnable to init all our pages
                base.OnEnable();
            }

            // Hooks are fetched even when settings failed to load; in that case Pages is expected
            // to hold nothing, so every hook goes to a newly created page.
            drawerHooks = EventHooks.GetEventHookImplementations<EditorWindowDrawerHook<UModBuildToolsWizardDrawerAttribute>, UModBuildToolsWizardDrawerAttribute>();

            foreach (var drawer in drawerHooks)
            {
                // Each hook gets a back reference to this window before it is attached or enabled.
                drawer.window = this;

                bool existingPageFound = false;
                bool extendable = false;

                // Find a existing page with the target page name
                foreach (var item in Pages)
                {
                    // Titles are compared case-insensitively, and the first match wins because of
                    // the break below.
                    if (string.Compare(item.Title, drawer.Attribute.WizardPageName, true) == 0)
                    {
                        if (item is ExtendableWizardPage)
                        {
                            (item as ExtendableWizardPage).AddCustomDrawer(drawer);
                            extendable = true;
                        }

                        existingPageFound = true;
                        break;



                    }
                }

                // We found an ExtendableWizardPage and successfully attached this drawer to it..
                if (existingPageFound && extendable)
                {
                    continue;
                }
                else if (existingPageFound && !extendable)
                {
                    // The drawer is not attached to any page here, but it still receives OnEnable
                    // in the loop below.
                    Log.Error(this, "Failed to attach custom drawer hook to build tools wizard page '" + drawer.Attribute.WizardPageName + "'. Extending this page is not allowed");
                }
                else
                {
                    // No page has this title, so a new extendable page is created with the hook's
                    // page name and the drawer attached.
                    var extendablePage = new ExtendableWizardPage(drawer.Attribute.WizardPageName);
                    extendablePage.AddCustomDrawer(drawer);
                    // Inserted at index PageCount - 1, the slot currently held by the last page.
                    InsertPage(extendablePage,PageCount - 1);
                }


            }

            // Runs after every hook is placed. Drawers attached to extendable pages also get
            // OnEnable again whenever their page is shown.
            foreach (var item in drawerHooks)
            {
                item.OnEnable();
            }
        }

        protected override void OnDisable()
        {
            // Mirrors OnEnable: settings are saved and the base pages are disabled only if they
            // were set up.
            if(toolSettings != null)
            {
                toolSettings.Save();
                base.OnDisable();
            }

            // Hooks are disabled unconditionally, matching the unconditional enable above.
            foreach (var drawer in drawerHooks)
            {
                drawer.OnDisable();
            }


        }

        protected override void OnContentImGUI()
        {
            if (toolSettings == null)
            {
                // Nothing else is drawn when settings are missing, since no pages were created for
                // them.
                ImGUILayout.HelpBox("Failed to load mod tools settings. You may need to reimport the package", MessageType.Error);
                return;
            }

            base.OnContentImGUI();
        }
    }

    /// <summary>
    /// A wizard page that can be extended with custom drawers
    /// </summary>
    public class ExtendableWizardPage : WizardPage
    {
        /// <summary>
        /// Kept in attachment order, which is also the drawing order.
        /// </summary>
        private List<EditorWindowDrawerHook<UModBuildToolsWizardDrawerAttribute>> customDrawers = new List<EditorWindowDrawerHook<UModBuildToolsWizardDrawerAttribute>>();

        public ExtendableWizardPage(string pageName) : base(pageName)
        {
        }

        public ExtendableWizardPage(string pageName, Texture2D icon) : base(pageName, icon)
        {
        }

        public void AddCustomDrawer(EditorWindowDrawerHook<UModBuildToolsWizardDrawerAttribute> drawer)
        {
            customDrawers.Add(drawer);
        }

        /// <summary>
        /// Drawers are enabled every time the page is shown and disabled every time it hides, so
        /// they may go through several enable/disable cycles per window session.
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();

            foreach (var drawer in customDrawers)
            {
                drawer.OnEnable();
            }
        }

        public override void OnHide()
        {
            base.OnHide();

            foreach (var drawer in customDrawers)
            {
                drawer.OnDisable();
            }
        }

        /// <summary>
        /// Each drawer runs in its own try block. An exception is drawn in place as an error box,
        /// and the remaining drawers still draw.
        /// </summary>
        public override void OnImGUI()
        {
            foreach (var drawer in customDrawers)
            {
                try
                {
                    drawer.OnImGUI();
                }
                catch (Exception e)
                {
                    ImGUILayout.HelpBox(e.ToString(), MessageType.Error);
                }
            }
        }
    }

    /// <summary>
    /// The asset sharing page of the wizard window
    /// </summary>
    class WizardAssetSharingPage : ExtendableWizardPage
    {
        /// <summary>
        /// Represents a shared asset selected for sharing
        /// </summary>
        class SharedAsset
        {
            /// <summary>
            /// Used by reference: the tree node's userData and the list entry point to the same
            /// object, so toggling isIncluded through either one changes both.
            /// </summary>
            public string assetGuid;
            public string assetPath;
            public bool isIncluded;
            public HierarchyNode hierarchyNode;
        }

        /// <summary>
        /// Rebuilt from scratch by every RefreshContents, in AssetDatabase scan order.
        /// </summary>
        List<SharedAsset> availableAssets = new List<SharedAsset>();
        /// <summary>
        /// Used only for the spacing before the explanation text; row drawing uses its own local
        /// 16-pixel indent.
        /// </summary>
        const int indentSize = 20;

        /// <summary>
        /// Set each frame to the window's size at the origin; together with scroll it decides which
        /// rows FastVisibilityCheck lets through.
        /// </summary>
        private Rect clipRect;
        private Vector2 scroll;
        private HierarchyStructure sharingHierarchyStructure = null;
        /// <summary>
        /// A null value means the next IsContentIncluded call reloads the saved GUIDs from
        /// EditorPrefs.
        /// </summary>
        private HashSet<string> cachedIncludedContent = null;

        private bool expanded = false;

        public WizardAssetSharingPage() : base("Asset Sharing")
        {

        }

        /// <summary>
        /// Rescans before base.OnShow, so the tree is current before attached drawers are enabled.
        /// </summary>
        public override void OnShow()
        {
            RefreshContents();
            expanded = EditorPrefs.GetBool("umod.buildtools.wizard.sharedassetsexpanded");
            base.OnShow();
        }

        public override void OnHide()
        {
            EditorPrefs.SetBool("umod.buildtools.wizard.sharedassetsexpanded", expanded);
            // Persists toggles when the page hides, so a later rescan can restore them through
            // IsContentIncluded.
            SaveSelectedAssets();
            base.OnHide();
        }

        public override void OnImGUI()
        {
            ImGUI.SetNextWidth(1000, ImGUISizeMode.Maximum);
            expanded = ImGUILayout.Foldout("Shared Assets", expanded);
            if (expanded)
            {
                ImGUILayout.BeginLayout(ImGUILayoutType.Indented);
                {
                    ImGUILayout.Space(indentSize);
                    ImGUI.SetNextStyle(ImGUIStyle.WordWrappedLabel);
                    ImGUILayout.Label("Asset sharing allows modder to make use of your game assets without needing access to the raw asset files. The selected assets will be built into asset bundles and distributed with the mod tools package which allows modders to create scenes using these assets. These assets will never be available to the modder in raw form and are serialized in the scene file via an asset guid which will be relinked at runtime as mod scenes are loaded. Any asset dependencies will be collected automatically");

                }
                ImGUILayout.EndLayout();
                ImGUILayout.Space(5);

                // Rows are placed with absolute rects starting from this rect's y, outside the
                // automatic layout.
                Rect lastExplanationRect = ImGUILayout.GetLastRect();

                ImGUILayout.Space(0);

                if (availableAssets.Count > 0)
                {
                    Rect lineRect = new Rect(0, lastExplanationRect.y, Screen.width, EditorGUIUtility.singleLineHeight);
                    clipRect = new Rect(0, 0, MainWindow.position.width, MainWindow.position.height);
                    scroll = MainWindow.MainContentScroll;
                    // The lambda captures lineRect, so every call moves the same rect down one
                    // line before returning it. The first row therefore sits one line below the
                    // explanation, and each row takes exactly one line.
                    Func<Rect> nextRect = () => { lineRect.y += EditorGUIUtility.singleLineHeight; return lineRect; };
                    OnHierarchyContentFixedGUI(sharingHierarchyStructure, lineRect, nextRect, availableAssets);

                    // One more call gives the y just past the last row, and that value is reserved
                    // as layout space. Content drawn after this, including hooked drawers, then
                    // lands below the tree.
                    ImGUILayout.Space((int)nextRect().y);
                }
                else
                {
                    ImGUILayout.HelpBox("No eligible shared assets were found in the project! Shared assets can include prefabs, materials, textures etc and must not be located inside 'Editor' or 'UMod' folders", MessageType.Info);
                }


                ImGUILayout.Space(10);

            }

            // Called last so that any attached drawers draw beneath the shared-asset tree.
            base.OnImGUI();
        }

        /// <summary>
        /// Called when the build process has requested the list of shared assets
        /// </summary>
        public BuildToolsSharedContent GenerateToolSharedContent()
        {
            // Saves current toggles and drops the cache so the rescan reads back exactly the
            // choices just saved.
            SaveSelectedAssets();
            cachedIncludedContent = null;
            RefreshContents();

            if (availableAssets.Count == 0)
            {
                // Null means the project has no eligible assets. A non-null result can still hold
                // no paths if nothing is selected.
                return null;
            }

            BuildToolsSharedContent content = new BuildToolsSharedContent();
            foreach (var item in availableAssets)
            {
                if (!item.isIncluded)
                {
                    continue;
                }

                // Each GUID is resolved again at build time; a GUID whose asset no longer resolves
                // to a path is skipped.
                string assetPath = AssetDatabase.GUIDToAssetPath(item.assetGuid);
                if (!string.IsNullOrEmpty(assetPath))
                {
                    content.AddAdditionalSharedContent(assetPath);
                }
            }

            return content;
        }

        /// <summary>
        /// Performs fixed height gui for content layout
        /// </summary>
        /// <param name="hierarchy"></param>
        /// <param name="currentLineRect"></param>
        /// <param name="NextRect"></param>
        /// <param name="assets"></param>
        private void OnHierarchyContentFixedGUI(HierarchyStructure hierarchy, Rect currentLineRect, Func<Rect> NextRect, List<SharedAsset> assets)
        {
            var rootNode = hierarchy.Root;
            OnHierarchyNodeContentFixedGUI(rootNode, currentLineRect, NextRect, assets);
        }

        /// <summary>
        /// Every visited row takes one line from NextRect even when it is off screen, so row
        /// positions stay correct under scrolling. Folders with no file descendants are skipped and
        /// take no line. Children of collapsed folders are not visited at all.
        /// </summary>
        void OnHierarchyNodeContentFixedGUI(HierarchyNode node, Rect currentLineRect, Func<Rect> NextRect, List<SharedAsset> assets)
        {
            const float treeNodeRectSize = 16f;
            const float leftOffset = treeNodeRectSize * 2.5f;
            const float togglePrefixOffset = treeNodeRectSize;
            const float bundlePrefixOffset = 260f;
            const float indentSize = 16f;

            if (node.IsFolder)
            {
                if (!node.HasFileChildren())
                {
                    return;
                }

                Rect nextNodeRect = NextRect();
                // For example, at depth 2 the row starts 32 pixels in; the toggle sits 16 further
                // and the label 40 further (16 × 2.5).
                nextNodeRect.x += indentSize * node.HierarchyDepth;

                Rect itemTreeNodeRect = new Rect(nextNodeRect.x, nextNodeRect.y, treeNodeRectSize, nextNodeRect.height);
                Rect toggleRect = new Rect(nextNodeRect.x + togglePrefixOffset, nextNodeRect.y, treeNodeRectSize, nextNodeRect.height);
                Rect labelRect = new Rect(nextNodeRect.x + leftOffset, nextNodeRect.y, nextNodeRect.width - leftOffset, nextNodeRect.height);
                Rect bundlePrefixRect = new Rect(nextNodeRect.x + nextNodeRect.width - bundlePrefixOffset, nextNodeRect.y, bundlePrefixOffset, nextNodeRect.height);

                bool isVisible = FastVisibilityCheck(clipRect, nextNodeRect);
                if (isVisible)
                {
                    node.expanded = EditorGUI.Foldout(itemTreeNodeRect, node.expanded, GUIContent.none);

                    bool allChildrenSelected = false;
                    bool selectionMixed = false;

                    int childCount;
                    int selectedCount;

                    // Counts every file at any depth below this folder. For example, two selected
                    // out of three gives a mixed toggle, and three out of three gives a checked
                    // one.
                    GetSelectedChildCount(node, assets, out childCount, out selectedCount);

                    allChildrenSelected = childCount > 0 && childCount == selectedCount;
                    selectionMixed = selectedCount > 0 && childCount != selectedCount;

                    // Mixed display is switched off right after the toggle so it does not leak
                    // into later controls.
                    EditorGUI.showMixedValue = selectionMixed;
                    bool newSelected = EditorGUI.Toggle(toggleRect, allChildrenSelected);
                    EditorGUI.showMixedValue = false;

                    if (newSelected != allChildrenSelected)
                    {
                        // A click on a folder toggle applies the new value to every file beneath
                        // it, including those in collapsed subfolders.
                        SetAllChildrenSelected(node, assets, newSelected);
                    }

                    GUI.Label(labelRect, node.Name);
                }

                // Recursion depends only on expansion, not visibility, so hidden rows still
                // advance the line position.
                if (node.expanded)
                {
                    foreach (var childItem in node)
                    {
                        OnHierarchyNodeContentFixedGUI(childItem, currentLineRect, NextRect, assets);
                    }
                }
            }
            else
            {
                Rect nextNodeRect = NextRect();
                nextNodeRect.x += indentSize * node.HierarchyDepth;

                Rect fileTexRect = new Rect(nextNodeRect.x, nextNodeRect.y, treeNodeRectSize, nextNodeRect.height);
                Rect toggleRect = new Rect(nextNodeRect.x + treeNodeRectSize, nextNodeRect.y, treeNodeRectSize, nextNodeRect.height);
                Rect labelRect = new Rect(nextNodeRect.x + leftOffset, nextNodeRect.y, nextNodeRect.width - leftOffset, nextNodeRect.height);

                if (FastVisibilityCheck(clipRect, nextNodeRect))
                {
                    #region  Item Row
                    // Linear search for the list entry owning this node. A node with no entry
                    // draws nothing, but its line has already been used.
                    SharedAsset asset = new SharedAsset();
                    int assetListEntry = -1;
                    for (int i = 0; i < assets.Count; i++)
                    {

                        if (assets[i].hierarchyNode == node)
                        {
                            asset = assets[i];
                            assetListEntry = i;
                            break;
                        }
                    }

                    if (assetListEntry == -1)
                    {
                        return;
                    }


                    GUI.DrawTexture(fileTexRect, GetIconTextureForAssetExtension(asset.assetPath));

                    bool newValue = GUI.Toggle(toggleRect, asset.isIncluded, GUIContent.none);

                    if (asset.isIncluded != newValue)
                    {
                        asset.isIncluded = newValue;
                    }

                    GUI.Label(labelRect, node.Name);
                    #endregion

                    // Writes the same object reference back into its slot; the toggle has already
                    // updated it through the shared reference.
                    assets[assetListEntry] = asset;
                }
            }

        }

        private void RefreshContents()
        {
            // The hierarchy is built once and reused by every refresh; GetOrCreateNode returns
            // existing nodes, so folder expansion survives a rescan while the asset list is
            // rebuilt from scratch; the nodes of assets no longer found are removed after it.
            if (sharingHierarchyStructure == null)
            {
                sharingHierarchyStructure = new HierarchyStructure("Assets");
            }

            availableAssets.Clear();

            // Only GameObject assets are considered as shareable candidates.
            string[] assetGuids = AssetDatabase.FindAssets("t:GameObject");
            // The install directory is made project-relative with forward slashes so it can be
            // compared with AssetDatabase paths.
            string ignoredPath = UModUtil.UModInstallDirectory.FullName.Replace('\\','/');
            ignoredPath = FileUtil.GetProjectRelativePath(ignoredPath);

            // A progress bar is shown only for scans of more than 500 candidates.
            bool showedProgressBar = assetGuids.Length > 500;

            if (showedProgressBar)
            {
                EditorUtility.DisplayProgressBar("Scanning Project For Shared Assets", "", 0f);
            }

            int itemsSinceProgressUpdate = 0;
            for (int i = 0; i < assetGuids.Length; i++)
            {
                string assetGuid = assetGuids[i];
                string assetPath = AssetDatabase.GUIDToAssetPath(assetGuid);

                // Because the check is for more than 50 items since the last update, the bar
                // refreshes every 51 assets, at i = 51, 102, 153 and so on.
                if (showedProgressBar && itemsSinceProgressUpdate > 50)
                {

                    EditorUtility.DisplayProgressBar("Scanning Project For Shared Assets", assetPath, Mathf.InverseLerp(0,assetGuids.Length, i));
                    itemsSinceProgressUpdate = 0;
                }

                itemsSinceProgressUpdate++;

                // Skips paths outside the Assets folder, such as package paths, and anything under
                // the uMod install directory.
                if (!assetPath.StartsWith("Assets") ||
                    Trivial.FileSystemUtil.FileSystemUtil.IsSubDirectoryOfRelativeOnly(ignoredPath, assetPath, false))
                {
                    continue;
                }

                if (!BuildToolsSharedContent.CanIncludeSharedAssetRelative_Fast(assetPath))
                {
                    continue;
                }

                var newNode = sharingHierarchyStructure.GetOrCreateNode(assetPath);

                var asset = new SharedAsset()
                {
                    assetGuid = assetGuid,
                    assetPath = assetPath,
                    isIncluded = IsContentIncluded(assetGuid),
                    hierarchyNode = newNode
                };

                // Links node to asset so the count and select-all helpers can reach the asset
                // straight from the tree.
                newNode.userData = asset;


                availableAssets.Add(asset);

            }

            if (showedProgressBar)
            {
                EditorUtility.DisplayProgressBar("Scanning Project For Shared Assets", "Sorting assets...", 1);
            }

            // Runs after the whole scan so that nodes for assets found again are kept and only
            // stale file nodes are removed.
            sharingHierarchyStructure.RemoveFileNodesExcept(availableAssets.Select(asset => asset.hierarchyNode));
            // Sorting after pruning gives the folders-first order used when drawing.
            sharingHierarchyStructure.SortNodes();

            if (showedProgressBar)
            {
                EditorUtility.ClearProgressBar();
            }
        }

        /// <summary>
        /// Joins the GUIDs of selected assets with ';'. For example, with assets A, B and C where A
        /// and C are ticked, the stored string is "A;C". The stored value is replaced as a whole,
        /// so GUIDs not in the current scan are dropped.
        /// </summary>
        private void SaveSelectedAssets()
        {
            StringBuilder guidBuilder = new StringBuilder();

            for (int i = 0; i < availableAssets.Count; i++)
            {
                if (!availableAssets[i].isIncluded)
                {
                    continue;
                }

                if (i > 0)
                    guidBuilder.Append(";");

                guidBuilder.Append(availableAssets[i].assetGuid);
            }

            EditorPrefs.SetString("umod.buildtools.wizard.sharedcontentguids", guidBuilder.ToString());
            // Clears the cache so the next lookup reflects what was just stored.
            cachedIncludedContent = null;
        }

        /// <summary>
        /// The set is built once per cache reset, so during a scan each asset costs one set lookup
        /// instead of re-splitting the preference string.
        /// </summary>
        private bool IsContentIncluded(string assetGuid)
        {
            if(cachedIncludedContent == null)
            {
                cachedIncludedContent = new HashSet<string>();
                string includedContent = EditorPrefs.GetString("umod.buildtools.wizard.sharedcontentguids");
                string[] guids = includedContent.Split(';');
                foreach (var item in guids)
                {
                    cachedIncludedContent.Add(item);
                }
            }

            return cachedIncludedContent.Contains(assetGuid);
        }

        /// <summary>
        /// Folders add nothing themselves; only file descendants are counted. This relies on every
        /// file node carrying its SharedAsset in userData, as set by RefreshContents. For example,
        /// a folder with files a (ticked) and b plus a subfolder with c (ticked) yields 3 and 2.
        /// </summary>
        private static void GetSelectedChildCount(HierarchyNode node, IList<SharedAsset> assets, out int childCount, out int selectedCount)
        {
            childCount = 0;
            selectedCount = 0;

            for (int i = 0, n = node.childNodes.Count; i < n; i++)
            {
                var childNode = node.childNodes[i];

                if (childNode.IsFolder)
                {
                    GetSelectedChildCount(childNode, assets, out int subChildCount, out int subSelectedCount);
                    childCount += subChildCount;
                    selectedCount += subSelectedCount;
                }
                else
                {
                    var asset = (SharedAsset)childNode.userData;

                    childCount += 1;
                    if (asset.isIncluded)
                    {
                        selectedCount += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Recurses through the whole subtree and sets isIncluded on every file node, whether or
        /// not its folder is expanded or on screen.
        /// </summary>
        private void SetAllChildrenSelected(HierarchyNode node, IList<SharedAsset> assets, bool selected)
        {
            if (!node.IsFolder)
            {
                var asset = (SharedAsset)node.userData;
                asset.isIncluded = selected;
            }

            foreach (var item in node)
            {
                SetAllChildrenSelected(item, assets, selected);
            }
        }

        /// <summary>
        /// Uses the mini type thumbnail of the asset's main type as the row icon.
        /// </summary>
        private Texture2D GetIconTextureForAssetExtension(string assetPath)
        {
            var type = AssetDatabase.GetMainAssetTypeAtPath(assetPath);
            var icon = AssetPreview.GetMiniTypeThumbnail(type);
            return icon;
        }

        /// <summary>
        /// A row counts as visible only if it lies fully inside the scrolled vertical band; x is
        /// ignored. For example, with a 600-pixel window and scroll.y 300, rows with y ≥ 300 and
        /// yMax ≤ 900 are drawn, and a row cut by either edge is not.
        /// </summary>
        private bool FastVisibilityCheck(Rect viewArea, Rect elementRect)
        {
            if (elementRect.y < (viewArea.y + scroll.y) || elementRect.yMax > (viewArea.yMax + scroll.y))
                return false;
            return true;
        }
    }
}
