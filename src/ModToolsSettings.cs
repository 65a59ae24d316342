/*
 * Holds the settings of the mod tools package as a serialized asset, with the option, security and
 * locking groups nested inside it. The developer, game name and game version each either follow
 * the player settings or use a stored value, chosen by a Sync flag at every read. IsSettingValid
 * checks one field per enum value, and InvalidSettings runs all of them, which BuildModTools uses
 * to refuse a build. SetupDefaults fills the values of a first run but does not set ToolsName, so
 * a fresh asset still fails on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UMod.BuildEngine;
using UMod.Shared;
using UnityEditor;
using UnityEngine;

namespace UMod.ModTools
{
    /// <summary>
    /// The mod tools package settings that the wizard edits, validates and ships in the package.
    /// </summary>
    public sealed class ModToolsSettings : ModScriptableAsset<ModToolsSettings>
    {
        /// <summary>
        /// ModFileExtension is the default branch of IsSettingValid, so any value not named there
        /// is checked as the extension.
        /// </summary>
        public enum ValidateSetting
        {
            ToolsName,
            ToolsVersion,
            DeveloperName,
            GameName,
            GameVersion,
            ModFileExtension,
        }

        // Kept while the matching Sync flag is on, for when it is turned off.
        [SerializeField] private string developerName = "";
        [SerializeField] private string gameName = "";
        [SerializeField] private string gameVersion = "";

        /// <summary>
        /// field: SerializeField makes Unity serialize the hidden field behind each auto-property,
        /// so these properties are saved with the asset.
        /// </summary>
        [field: SerializeField] public string ToolsName { get; set; } = "";
        [field: SerializeField] public string ToolsVersion { get; set; } = "";
        [field: SerializeField] public Texture2D ToolsIconSmall { get; set; }
        [field: SerializeField] public Texture2D ToolsIconLarge { get; set; }
        /// <summary>
        /// Stores the window type by assembly-qualified name; it resolves to null when that type is
        /// no longer loaded.
        /// </summary>
        [field: SerializeField] public ModSerializedType FirstRunWindow { get; set; } = new ModSerializedType();
        [field: SerializeField] public bool SyncDeveloperName { get; set; }
        [field: SerializeField] public bool SyncGameName { get; set; }
        [field: SerializeField] public bool SyncGameVersion { get; set; }
        [field: SerializeField] public string ModFileExtension { get; set; } = "";
        [field: SerializeField] public string CommandLineLaunchFormat { get; set; } = "";
        [field: SerializeField] public string DeveloperWebsiteURL { get; set; } = "";
        [field: SerializeField] public string OnlineDocumentationURL { get; set; } = "";
        [field: SerializeField] public string OnlineScriptingReferenceURL { get; set; } = "";
        [field: SerializeField] public ModToolsOptions Options { get; set; } = new ModToolsOptions();
        [field: SerializeField] public ModToolsSecurity Security { get; set; } = new ModToolsSecurity();
        [field: SerializeField] public ModToolsGameLocking GameLocking { get; set; } = new ModToolsGameLocking();

        /// <summary>
        /// The player settings' company name while synced, else the stored name.
        /// </summary>
        public string DeveloperName
        {
            get => SyncDeveloperName ? PlayerSettings.companyName : developerName;
            // The setter always writes the stored name, even while synced, so the value only shows
            // once SyncDeveloperName is turned off.
            set => developerName = value;
        }

        public string GameName
        {
            get => SyncGameName ? PlayerSettings.productName : gameName;
            set => gameName = value;
        }

        public string GameVersion
        {
            get => SyncGameVersion ? PlayerSettings.bundleVersion : gameVersion;
            set => gameVersion = value;
        }

        public bool IsSettingValid(ValidateSetting setting)
        {
            switch (setting)
            {
                // Whitespace-only counts as missing; synced names are checked against the player
                // settings' current value.
                case ValidateSetting.ToolsName: return !string.IsNullOrWhiteSpace(ToolsName);
                case ValidateSetting.ToolsVersion: return !string.IsNullOrWhiteSpace(ToolsVersion);
                case ValidateSetting.DeveloperName: return !string.IsNullOrWhiteSpace(DeveloperName);
                case ValidateSetting.GameName: return !string.IsNullOrWhiteSpace(GameName);
                case ValidateSetting.GameVersion: return !string.IsNullOrWhiteSpace(GameVersion);
                // A dot then one or more ASCII letters or digits: ".mod" passes, while "mod", "."
                // and ".my-mod" fail; null is tested as empty and fails.
                default: return Regex.IsMatch(ModFileExtension ?? "", @"^\.[A-Za-z0-9]+$");
            }
        }

        public bool AllSettingsValid()
        {
            return InvalidSettings().Length == 0;
        }

        public ValidateSetting[] InvalidSettings()
        {
            // Reported in declaration order; a new asset fails all six, as every string starts
            // empty and sync is off.
            return Enum.GetValues<ValidateSetting>().Where(setting => !IsSettingValid(setting)).ToArray();
        }

        /// <summary>
        /// The values of a first run of the wizard.
        /// </summary>
        public void SetupDefaults()
        {
            // After these defaults, with player settings giving names and a version, only
            // ToolsName still fails.
            SyncDeveloperName = true;
            SyncGameName = true;
            SyncGameVersion = true;
            ToolsVersion = "1.0";
            ModFileExtension = ".mod";
            // Only these two allow flags and the menu root are set; the other options keep their
            // values.
            Options.AllowAssetsInMods = true;
            Options.AllowScenesInMods = true;
            Options.MenuRoot = "Mod Tools";
        }
    }

    [Serializable]
    public sealed class ModToolsOptions
    {
        public enum ModToolsMenuAction
        {
            ShowWindow,
        }

        [Serializable]
        public sealed class ModToolsMenuEntry
        {
            /// <summary>
            /// Entries start enabled; IsSeparator and MenuAction default to false and ShowWindow.
            /// </summary>
            [field: SerializeField] public bool Enabled { get; set; } = true;
            [field: SerializeField] public bool IsSeparator { get; set; }
            [field: SerializeField] public string MenuEntryName { get; set; } = "";
            [field: SerializeField] public ModToolsMenuAction MenuAction { get; set; }
            [field: SerializeField] public ModSerializedType WindowType { get; set; } = new ModSerializedType();
        }

        [field: SerializeField] public bool AllowAssetsInMods { get; set; }
        [field: SerializeField] public bool AllowScenesInMods { get; set; }
        /// <summary>
        /// Separate from Security.AllowScriptsInMods; nothing here keeps the two in step.
        /// </summary>
        [field: SerializeField] public bool AllowScriptsInMods { get; set; }
        [field: SerializeField] public bool AllowMultipleModsPerProject { get; set; }
        [field: SerializeField] public bool AllowModReferences { get; set; }
        [field: SerializeField] public bool AllowDotNet4X { get; set; }
        [field: SerializeField] public bool IncludeMenu { get; set; }
        [field: SerializeField] public string MenuRoot { get; set; } = "";
        [field: SerializeField] public List<ModToolsMenuEntry> MenuEntries { get; set; } = new List<ModToolsMenuEntry>();
    }

    [Serializable]
    public sealed class ModToolsSecurity
    {
        [field: SerializeField] public bool PerformBuildSecurityChecks { get; set; }
        [field: SerializeField] public bool AllowScriptsInMods { get; set; }
        [field: SerializeField] public bool AllowAssembliesInMods { get; set; }
        /// <summary>
        /// An asset reference, null until one is assigned.
        /// </summary>
        [field: SerializeField] public SecurityRestrictions SecurityRestrictions { get; set; }
    }

    [Serializable]
    public sealed class ModToolsGameLocking
    {
        /// <summary>
        /// Both default to false; SetupDefaults leaves them unset.
        /// </summary>
        [field: SerializeField] public bool AllowGameLocking { get; set; }
        [field: SerializeField] public bool AllowGameVersionLocking { get; set; }
    }

    /// <summary>
    /// Marks an editor window as a mod tools window, offered as the first-run window and by menu entries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class UModToolsWindowAttribute : Attribute
    {
    }
}

namespace UMod.BuildEngine
{
    /// <summary>
    /// The security restrictions asset that the build engine enforces on mod code.
    /// </summary>
    public sealed class SecurityRestrictions : ScriptableObject
    {
    }
}
