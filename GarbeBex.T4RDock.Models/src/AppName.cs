namespace GarbeBex.T4RDock.Models
{
    /// <summary>
    /// Names of the free tools that are registered in the free groups whatever their setup says.
    /// </summary>
    public static class AppName
    {
        public const string SmartBrowserFree = "Smart Browser Free";
        public const string CutOpeningFree = "Cut Opening Free";
        public const string SmartSelect = "Smart Select";
    }
}
