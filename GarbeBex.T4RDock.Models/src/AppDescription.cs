/*
 * Plain data holder for an app's name, installer address and temporary installer path.
 */
namespace GarbeBex.Dock.Api.Model.Apps
{
    public class AppDescription
    {
        public string AppName { get; set; }
        public string InstallerUrl { get; set; }
        public string InstallTempFilePath { get; set; }
    }
}
