namespace GarbeBex.T4RDock.Models
{
    /// <summary>
    /// A tool's description of itself: each tool assembly holds one subclass, which the setup
    /// creates to register the tool.
    /// </summary>
    public abstract class SmartRevitAppBase
    {
        public string AppGUID { get; set; }
        public string AppName { get; set; }
        public string AppShortName { get; set; }
        public string Description { get; set; }
        public string HelpUrl { get; set; }
        public string Status { get; set; }
        public string Version { get; set; }
        public string RevitRibbon { get; set; }
        public string RevitVersion { get; set; }

        /// <summary>
        /// The folder the assembly was found in.
        /// </summary>
        public string AppLocation { get; set; }

        /// <summary>
        /// The full path of the assembly.
        /// </summary>
        public string AssemblyName { get; set; }

        public bool IsVisibleInAppWindow { get; set; }
        public bool IsVisibleInRevitRibbon { get; set; }
    }
}
