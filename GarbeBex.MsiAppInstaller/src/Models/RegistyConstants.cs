namespace Ac.Dock.AppRemover.Model
{
    /// <summary>
    /// Key names of Software\&lt;Owner&gt;\&lt;LauncherName&gt;\&lt;year&gt;\Dock, where the dock
    /// keeps its settings.
    /// </summary>
    public static class RegistyConstants
    {
        public const string Software = "Software";
        public const string Owner = "GarbeBex";
        public const string LauncherName = "T4RDock";
    }
}
