/*
 * Static settings that last for the current process and are shared by the installer actions.
 * DockConfig.SetDockAppearanceAndBehaviourSettings sets InstallAppsInProgramData, and both
 * GetRegistryHive and the tool install call in DockAppOpt read it. The other values keep their
 * field defaults here until some caller sets them.
 */
using Microsoft.Win32;

namespace GarbeBex.MsiAppInstaller.Models
{
    /// <summary>
    /// Process-wide settings shared by the installer actions. The values last only for the current
    /// process.
    /// </summary>
    public static class SettingsModel
	{
        /// <summary>
        /// Defaults to true. Nothing in this file sets it.
        /// </summary>
        private static bool runDockOnRevitStartup = true;

        public static bool UpdateRegistryEntryForValrizoTools
        {
            get => _updateRegistryEntryForValrizoTools;
            set => _updateRegistryEntryForValrizoTools = value;
        }

        public static string UpdateRegistryEntryForValrizoToolsPath
        {
            get => _updateRegistryEntryForValrizoToolsPath;
            set => _updateRegistryEntryForValrizoToolsPath = value;
        }

        private static bool useNetworkLicences = false;
        public static bool UseNetworkLicences
        {
            get => useNetworkLicences;
            set => useNetworkLicences = value;
        }

        public static bool RunDockOnRevitStartup
        {
            get => runDockOnRevitStartup;
            set => runDockOnRevitStartup = value;
        }

        private static bool storeTabVisible = true;
        public static bool StoreTabVisible
        {
            get => storeTabVisible;
            set => storeTabVisible = value;
        }

        /// <summary>
        /// Defaults to Allow, unlike DockConfig.UpdateSettings, which starts at its enum default.
        /// </summary>
        private static UpdateAction updatePermissionsSetting = UpdateAction.Allow;
        public static UpdateAction UpdateActionSetting
        {
            get => updatePermissionsSetting;
            set => updatePermissionsSetting = value;
        }


        /// <summary>
        /// Backing fields for UpdateRegistryEntryForValrizoTools and its path. They default to
        /// false and an empty string.
        /// </summary>
        private static bool _updateRegistryEntryForValrizoTools = false;

        private static string _updateRegistryEntryForValrizoToolsPath = string.Empty;

        private static bool _installAppsInProgramData = false;
        /// <summary>
        /// DockConfig sets this before its registry write and resets it to false if the write
        /// reports failure.
        /// </summary>
        public static bool InstallAppsInProgramData
        {
            get => _installAppsInProgramData;
            set => _installAppsInProgramData = value;
        }

        /// <summary>
        /// Per-machine installs write under LocalMachine, which needs elevation; otherwise settings
        /// go under CurrentUser.
        /// </summary>
        public static RegistryHive GetRegistryHive()
        {
            // Example: with the flag false this returns CurrentUser, and after a successful
            // per-machine write it returns LocalMachine.
            if (!InstallAppsInProgramData)
            {
                return RegistryHive.CurrentUser;
            }
            else
            {
                return RegistryHive.LocalMachine;
            }

        }

        /// <summary>
        /// A fixed string, returned the same whatever the bitness of the running process.
        /// </summary>
        public static string RevitBitVersion
        {
            get
            {
                return "64-bit";
            }
        }



    }
}
