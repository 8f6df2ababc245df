/*
 * Top-level handler for a parsed install configuration: it derives the directory of the
 * configuration file and forwards it to DockAppOptions, which resolves relative tool paths against
 * it.
 */
using GarbeBex.MsiAppInstaller.Services;
using GarbeBex.DockUtilities;
using System;
using System.IO;
using WixToolset.Dtf.WindowsInstaller;

namespace GarbeBex.MsiAppInstaller.Models
{
    public class InstallOptions
    {
        public DockConfig DockConfiguration { get; set; }
        public DockAppOpt DockAppOptions { get; set; }

        public InstallOptions()
        {
        }

        public void ProceedOptions(Session session, string configPathReadFrom, bool installInProgramData)
        {
            try
            {
                // A bare file name such as "dock.xml" yields an empty directory, so nothing after
                // this check runs, not even the empty-configuration warning.
                string configDirectory = Path.GetDirectoryName(configPathReadFrom);
                if (!string.IsNullOrWhiteSpace(configDirectory))
                {
                    if (session != null)
                    {
                        session.Log($"TOOlS4BIM DOCK : Configuration file directory : {configDirectory}");
                    }

                    DockAppOptions?.ProceedDockAppOptions(session, configDirectory, installInProgramData);
                    // DockConfiguration is only tested here, never processed; the warning fires
                    // when both sections are absent.
                    if (DockAppOptions == null
                        && DockConfiguration == null)
                    {
                        if (session != null)
                        {
                            session.Log($"ERROR TOOlS4BIM DOCK : Configuration file seems to be empty");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including an invalid path rejected by GetDirectoryName, is logged
                // and swallowed.
                if (session != null)
                {
                    session.Log($"ERROR TOOlS4BIM DOCK : Installing additional apps error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }
            }
        }
    }
}
