using System.Collections.Generic;

namespace GarbeBex.DockUtilities
{
    /// <summary>
    /// A tool to install: an entry of the setup configuration file or of an install list.
    /// </summary>
    public class App
    {
        public string Name { get; set; }
        public string File { get; set; }
        public string FinalLocation { get; set; }
        public string Url { get; set; }
        public string VersionHash { get; set; }
        public bool IncludeInFavoriteToolsTab { get; set; }
        public bool IncludeInRibbonMenu { get; set; }
        public bool IsFree { get; set; }
        public List<string> BelongsToProducts { get; set; } = new List<string>();
        public List<string> BelongsToProductGroups { get; set; } = new List<string>();
    }
}
