using System;
using System.IO;

namespace GarbeBex.MsiAppInstaller
{
    /// <summary>
    /// Where the setup puts the dock's tools, for the design-tool year this setup is built for.
    /// </summary>
    public static class AppInstallConstants
    {
        public const string CurrentRevitVersion = "2024";

        /// <summary>
        /// The dock's tools folder, relative to the root that GetRootFolderForInstall gives.
        /// </summary>
        public static readonly string FolderDockTools = Path.Combine("GarbeBex", "T4RDock", "Tools");

        /// <summary>
        /// The machine-wide program data folder for installs for every user, else the user's
        /// application data folder.
        /// </summary>
        public static string GetRootFolderForInstall(bool installAppsInProgramData, Environment.SpecialFolderOption option)
        {
            return Environment.GetFolderPath(installAppsInProgramData ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData, option);
        }
    }
}
