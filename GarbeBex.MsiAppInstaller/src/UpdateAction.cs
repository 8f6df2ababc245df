/*
 * Defines the three update policies that OptionsController stores by name under UpdateSettings,
 * each with a localized caption key and fallback text.
 */
using Ac.Dock.AppRemover.Utils;
using GarbeBex.MsiAppInstaller.Controllers;
using GarbeBex.T4RDock.Models;
using WixToolset.Dtf.WindowsInstaller;
using Microsoft.Win32;
using GarbeBex.T4RDock.Mui;

namespace GarbeBex.MsiAppInstaller {
    /// <summary>
    /// Member names are the stored strings, so renaming one makes existing registry values fall
    /// back to the default.
    /// </summary>
    public enum UpdateAction { 
        [Localized("globalCaptionAllowUpdate", "Check for updates but let me choose whether to download and install them")]
        Allow, 
        [Localized("globalCaptionDisallowUpdate", "Never check for updates")]
        Disallow,
        [Localized("globalCaptionAutoUpdate", "Install updates automatically")]
        Auto,
    }
}
