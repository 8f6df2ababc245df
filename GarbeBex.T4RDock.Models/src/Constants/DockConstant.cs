/*
 * Exposes the Revit version shared with the installer library and this assembly's own version
 * string.
 */
using GarbeBex.MsiAppInstaller;

namespace GarbeBex.T4RDock.Models.Constants
{
    public static class DockConstant
    {
        public const string CurrentRevitVersion = AppInstallConstants.CurrentRevitVersion;

        public static readonly string DockVersion = typeof(DockConstant).Assembly.GetName().Version.ToString();
    }
}
