using GarbeBex.MsiAppInstaller.Controllers;
using GarbeBex.MsiAppInstaller.Models;
using GarbeBex.MsiAppInstaller.Services;
using System.IO;
using WixToolset.Dtf.WindowsInstaller;

namespace GarbeBex.MsiAppInstaller
{
    /// <summary>
    /// The setup's deferred custom actions, which Windows Installer starts with the installer
    /// properties in CustomActionData. Each logs its own errors and lets the setup go on.
    /// </summary>
    public class CustomActions
    {
        [CustomAction]
        public static ActionResult SetDockSettings(Session session)
        {
            var dockConfig = DockConfig.CreateFromWixCustomActionData(session.CustomActionData, session);
            dockConfig.SetDockAppearanceAndBehaviourSettings(session);
            dockConfig.SetNetworkLicensePathAndRegister(session);
            return ActionResult.Success;
        }

        /// <summary>
        /// Installs the tools that a setup configuration beside the installer lists, then those
        /// that the installer's file name names. OriginalDatabase carries the installer's path.
        /// </summary>
        [CustomAction]
        public static ActionResult InstallAdditionalApps(Session session)
        {
            OptionsController.RetrieveOptionsFromRegister(session);
            bool installInProgramData = DockConfig.GetBoolValueFromCustomActionDataByPropertyId(session, "INSTALLAPPSFORLOCALMACHINE");
            string installerPath = session.CustomActionData["OriginalDatabase"];
            AppInstallerFromConfig.InstallAppsFromMsiFilesInFolder(session, Path.GetDirectoryName(installerPath), installInProgramData);
            AppInstallerFromConfig.InstallAppsFromMsiFileName(session, Path.GetFileName(installerPath));
            return ActionResult.Success;
        }
    }
}
