/*
 * Holds the textures that the build-tools wizard pages draw beside their headings and page tabs.
 * The page constructors and draw methods read single icons from it, such as packageIcon or
 * errorIcon.
 */
using UnityEngine;
using UMod.Shared;

namespace UMod.BuildTools.Wizard
{
    /// <summary>
    /// Adds a Create menu entry so the asset can be made in the project, with its texture fields
    /// then filled in the Inspector.
    /// </summary>
    [CreateAssetMenu(fileName = "WizardResources", menuName = "Tools/Editor Resources/Wizard Resources")]
    public class WizardEditorResources : EditorResources
    {
		// Assigned in the Unity Editor
        public Texture2D errorIcon;
        public Texture2D packageIcon;
        public Texture2D projectIcon;
        public Texture2D projectSettingsIcon;
        public Texture2D modToolsIcon;
        public Texture2D gameIcon;
        public Texture2D packageContentIcon;
        public Texture2D buildEngineIcon;
        public Texture2D optionsIcon;
        public Texture2D menusIcon;
        public Texture2D securityIcon;
        public Texture2D codeIcon;
        public Texture2D gameLockingIcon;
        public Texture2D assetSharingIcon;
        public Texture2D buildIcon;
        public Texture2D visibleIcon;
        public Texture2D hiddenIcon;
        public Texture2D separatorOnIcon;
        public Texture2D separatorOffIcon;
        public Texture2D upArrow;
        public Texture2D downArrow;
    }
}
