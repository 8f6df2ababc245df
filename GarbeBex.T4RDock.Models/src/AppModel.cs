/*
 * Plain data describing one tool, carrying both its store listing and its dock registration
 * fields. Only the two product lists are initialised, to empty lists, so callers can add to them
 * at once without a null check.
 */
using System.Collections.Generic;

namespace GarbeBex.T4RDock.Models
{
    public enum AppCommercialType
    {
        Commercial,
        Free,
    }

    /// <summary>
    /// A tool as the app store lists it and as the dock registers it.
    /// </summary>
    public class AppModel
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string AppShortName { get; set; }
        public string AppShortNameInternal { get; set; }
        public string AppConfigLocation { get; set; }
        public string AssemblyName { get; set; }
        public string Description { get; set; }
        public string HelpUrl { get; set; }
        public string Status { get; set; }
        public string Version { get; set; }
        public string VersionHash { get; set; }
        public string RevitVersion { get; set; }
        public string RevitToolbarTabName { get; set; }
        public string RevitToolbarPanelName { get; set; }
        public bool IsVisibleInAppWindow { get; set; }
        public bool CreateRevitToolbar { get; set; }
        /// <summary>
        /// Holds one of two values, Commercial or Free, and defaults to Commercial, its first
        /// member, when never set.
        /// </summary>
        public AppCommercialType AppCommerceType { get; set; }
        public string InstallerUrl { get; set; }
        public string TempInstallLocation { get; set; }
        /// <summary>
        /// Starts empty rather than null, so a tool built in code can add its product names
        /// straight away.
        /// </summary>
        public List<string> BelongsToProducts { get; set; } = new List<string>();
        public List<string> BelongsToProductGroups { get; set; } = new List<string>();
    }
}
