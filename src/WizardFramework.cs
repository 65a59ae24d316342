using System.Collections.Generic;
using System.Linq;
using Trivial.ImGUI;
using UnityEngine;

namespace UMod.BuildTools.Wizard
{
    /// <summary>
    /// A window that shows its pages one at a time, in the order they were added, with Back and Next.
    /// </summary>
    public abstract class WizardWindow : ImEditorWindow
    {
        private readonly List<WizardPage> pages = new List<WizardPage>();
        private int currentPage = 0;

        public float HeaderHeight
        {
            get => 40;
        }

        public float FooterHeight
        {
            get => 40;
        }

        public Vector2 MainContentScroll { get; private set; }

        public int PageCount
        {
            get => pages.Count;
        }

        public IEnumerable<WizardPage> Pages
        {
            get => pages;
        }

        public void AddPage(WizardPage page)
        {
            InsertPage(page, pages.Count);
        }

        public void InsertPage(WizardPage page, int index)
        {
            page.MainWindow = this;
            pages.Insert(index, page);
        }

        protected virtual void OnEnable()
        {
            pages[currentPage].OnShow();
        }

        protected virtual void OnDisable()
        {
            pages[currentPage].OnHide();
        }

        protected override void OnImGUI()
        {
            ImGUILayout.Label(string.Join("  ", pages.Select(page => page == pages[currentPage] ? "[" + page.Title + "]" : page.Title)));

            OnContentImGUI();

            ImGUILayout.BeginLayout(ImGUILayoutType.Horizontal);
            bool back = currentPage > 0 && ImGUILayout.Button("Back");
            bool next = false;
            if (currentPage < pages.Count - 1)
            {
                ImGUI.PushEnabledVisualState(pages[currentPage].IsNextPageAvailable);
                next = ImGUILayout.Button("Next");
                ImGUI.PopVisualState();
            }
            if (back || next)
            {
                ShowPage(back ? currentPage - 1 : currentPage + 1);
            }
            ImGUILayout.EndLayout();
        }

        /// <summary>
        /// Draws the current page, inside a scroll view when the page asks for one.
        /// </summary>
        protected virtual void OnContentImGUI()
        {
            WizardPage page = pages[currentPage];
            if (!page.IsScrollLayoutRequired)
            {
                page.OnImGUI();
                return;
            }

            MainContentScroll = GUILayout.BeginScrollView(MainContentScroll);
            page.OnImGUI();
            GUILayout.EndScrollView();
        }

        private void ShowPage(int index)
        {
            pages[currentPage].OnHide();
            currentPage = index;
            pages[currentPage].OnShow();
        }
    }

    /// <summary>
    /// One page of a wizard window.
    /// </summary>
    public abstract class WizardPage
    {
        protected WizardPage(string title)
        {
            Title = title;
        }

        protected WizardPage(string title, Texture2D icon) : this(title)
        {
        }

        public string Title { get; }

        public WizardWindow MainWindow { get; internal set; }

        public virtual bool IsNextPageAvailable
        {
            get => true;
        }

        public virtual bool IsScrollLayoutRequired
        {
            get => true;
        }

        public virtual void OnShow()
        {
        }

        public virtual void OnHide()
        {
        }

        public virtual void OnImGUI()
        {
        }

        protected void CloseWindow()
        {
            MainWindow.Close();
        }
    }

    /// <summary>
    /// A tree of folder and file nodes built from project paths.
    /// </summary>
    public sealed class HierarchyStructure
    {
        public HierarchyStructure(string rootName)
        {
            Root = new HierarchyNode(rootName, true);
        }

        public HierarchyNode Root { get; }

        /// <summary>
        /// Returns the file node of the path, creating it and its folders under the root. A path
        /// that starts with the root's name does not repeat it.
        /// </summary>
        public HierarchyNode GetOrCreateNode(string assetPath)
        {
            string[] names = assetPath.Split('/');
            HierarchyNode node = Root;
            for (int i = names[0] == Root.Name ? 1 : 0; i < names.Length - 1; i++)
            {
                node = node.GetOrCreateChildNode(names[i], true);
            }
            return node.GetOrCreateChildNode(names[names.Length - 1], false);
        }

        public void SortNodes()
        {
            Root.SortNodes();
        }

        /// <summary>
        /// Removes the file nodes that are not among the given ones, then the folders left without
        /// files; the nodes that stay keep their state.
        /// </summary>
        public void RemoveFileNodesExcept(IEnumerable<HierarchyNode> fileNodes)
        {
            RemoveFileNodesExcept(Root, new HashSet<HierarchyNode>(fileNodes));
        }

        private static void RemoveFileNodesExcept(HierarchyNode node, HashSet<HierarchyNode> fileNodes)
        {
            node.childNodes.RemoveAll(child => !child.isFolder && !fileNodes.Contains(child));
            foreach (HierarchyNode child in node.childNodes)
            {
                RemoveFileNodesExcept(child, fileNodes);
            }
            node.childNodes.RemoveAll(child => child.isFolder && !child.HasFileChildren());
        }
    }
}
