/*
 * Drives the optional extra-tool part of an MSI install from a deserialized configuration.
 * ProceedDockAppOptions runs two steps in order. InstallToolsFromList walks every product group,
 * product and tool, resolves each tool file as given or relative to the configuration's directory,
 * tags it with its group and product names, and passes the collected apps in one batch to
 * AppInstallerFromConfig. SetVisibleInFavoritesAndRibbonMenu then hands the two visibility lists
 * to RegisterAppToRegistryController. Failures are logged through the optional installer session
 * and swallowed, so none of this stops the surrounding install.
 */
using GarbeBex.MsiAppInstaller.Services;
using GarbeBex.DockUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using GarbeBex.T4RDock.Models;
using WixToolset.Dtf.WindowsInstaller;

namespace GarbeBex.MsiAppInstaller.Models
{
    public class DockAppOpt
    {
        /// <summary>
        /// Root of the group, product and tool tree; when it is null or empty, neither installation
        /// nor visibility setup runs, even if the visibility lists are filled.
        /// </summary>
        public List<ProductGroup> InstallProductGroups { get; set; }
        /// <summary>
        /// Passed unchanged to the registry controller; together with the ribbon list, it also
        /// chooses which log message is written.
        /// </summary>
        public List<App> VisibleToolsInFavorites { get; set; }
        public List<App> VisibleToolsInRevitRibbonMenu { get; set; }
        public DockAppOpt()
        {
        }

        /// <summary>
        /// Does nothing when no product groups are listed; session may be null here.
        /// </summary>
        internal void ProceedDockAppOptions(Session session, string directory, bool installInProgramData)
        {
            if (!InstallProductGroups.IsNullOrEmptyIList())
            {
                if (session != null)
                {
                    session.Log("TOOlS4BIM DOCK : Reading tools for additional installation");
                }

                // Installation comes first, and since InstallToolsFromList catches its own
                // failures, visibility setup still runs after a failed install.
                this.InstallToolsFromList(session, directory, installInProgramData);
                this.SetVisibleInFavoritesAndRibbonMenu(session, directory);
            }
        }

        /// <summary>
        /// Logs and catches any failure from the registry call, so visibility setup never aborts
        /// the install.
        /// </summary>
        private void SetVisibleInFavoritesAndRibbonMenu(Session session, string directory)
        {
            if (!VisibleToolsInFavorites.IsNullOrEmptyIList()
                || !VisibleToolsInRevitRibbonMenu.IsNullOrEmptyIList())
            {
                if (session != null)
                {
                    // Picks the log text by which of the two lists has entries; the outer check
                    // guarantees at least one does.
                    if (!VisibleToolsInFavorites.IsNullOrEmptyIList()
                        && !VisibleToolsInRevitRibbonMenu.IsNullOrEmptyIList())
                    {
                        session.Log($"TOOlS4BIM DOCK : Setting apps visible in 'Favorite Tools' and 'Revit ribbon menu'");
                    }
                    else if (!VisibleToolsInFavorites.IsNullOrEmptyIList())
                    {
                        session.Log($"TOOlS4BIM DOCK : Setting apps visible in 'Favorite Tools'");
                    }
                    else if (!VisibleToolsInRevitRibbonMenu.IsNullOrEmptyIList())
                    {
                        session.Log($"TOOlS4BIM DOCK : Setting apps visible in 'Revit ribbon menu'");
                    }
                }

                try
                {
                    RegisterAppToRegistryController.SetVisibleInFavoritesAndRibbonMenu(session, VisibleToolsInFavorites, VisibleToolsInRevitRibbonMenu);
                }
                catch (Exception ex)
                {
                    if (!VisibleToolsInFavorites.IsNullOrEmptyIList()
                        && !VisibleToolsInRevitRibbonMenu.IsNullOrEmptyIList())
                    {
                        session?.Log($"TOOlS4BIM DOCK : Setting apps visibility in 'Favorite Tools' and 'Revit ribbon menu' error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                    }
                    else if (!VisibleToolsInFavorites.IsNullOrEmptyIList())
                    {
                        session?.Log($"TOOlS4BIM DOCK : Setting apps visibility in 'Favorite Tools' error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                    }
                    else if (!VisibleToolsInRevitRibbonMenu.IsNullOrEmptyIList())
                    {
                        session?.Log($"TOOlS4BIM DOCK : Setting apps visibility in 'FRevit ribbon menu' error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                    }
                }

            }
        }

        private void InstallToolsFromList(Session session, string configDirectory, bool installInProgramData)
        {
            if (!InstallProductGroups.IsNullOrEmptyIList())
            {
                try
                {
                    // Collects every resolved app so the installer is called once for the whole
                    // list rather than once per tool.
                    List<App> appsForInstall = new List<App>();
                    foreach (var productGroup in InstallProductGroups)
                    {
                        foreach (var product in productGroup.InstallProducts)
                        {
                            foreach (App app in product.InstallTools)
                            {
                                // Entries that are null or have no File are skipped without any
                                // log line.
                                if (app != null && !string.IsNullOrEmpty(app.File))
                                {
                                    string configPath = "";
                                    // Per-app handler: an I/O or path error on one tool is logged
                                    // and the loop continues with the next tool.
                                    try
                                    {
                                        session?.Log($"TOOlS4BIM DOCK : Reading File - {app.File}");

                                        // A File that exists as given, whether absolute or
                                        // relative to the current directory, is used directly;
                                        // otherwise it is tried under the configuration directory,
                                        // e.g. "Tool.dll" with directory "C:\Cfg" gives
                                        // "C:\Cfg\Tool.dll". A file found in neither place, or
                                        // missing while the directory is blank, is dropped after
                                        // only the reading log line.
                                        if (!File.Exists(app.File)
                                            && !string.IsNullOrWhiteSpace(configDirectory))
                                        {
                                            configPath = Path.Combine(configDirectory, app.File);
                                            if (File.Exists(configPath))
                                            {
                                                session?.Log($"TOOlS4BIM DOCK : Adding File - {configPath} for install");

                                                app.FinalLocation = configPath;
                                                // Names are appended, not replaced, so an App
                                                // instance reached through several products collects
                                                // every group and product name and is added to the
                                                // batch once per occurrence.
                                                app.BelongsToProductGroups.Add(productGroup.Name);
                                                app.BelongsToProducts.Add(product.Name);
                                                appsForInstall.Add(app);
                                            }
                                        }
                                        else if (File.Exists(app.File))
                                        {
                                            session?.Log($"TOOlS4BIM DOCK : Adding File - {app.File} for install");

                                            app.FinalLocation = app.File;
                                            app.BelongsToProductGroups.Add(productGroup.Name);
                                            app.BelongsToProducts.Add(product.Name);
                                            appsForInstall.Add(app);
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        session?.Log($"ERROR TOOlS4BIM DOCK : Additional app read error message:\n{exception.Message}.\nStack trace:\n{exception.StackTrace}");
                                    }
                                }
                            }
                        }
                    }


                    if (!appsForInstall.IsNullOrEmptyIList())
                    {
                        // Installs under ProgramData if either the SettingsModel flag or the
                        // caller's argument is true; a new RegistryController is created for this
                        // call.
                        AppInstallerFromConfig.InstallApps(SettingsModel.InstallAppsInProgramData || installInProgramData, appsForInstall, new RegistryController(), session);
                    }
                }
                catch (Exception exception)
                {
                    // Reached for failures outside the per-app handler, such as a null
                    // InstallProducts or InstallTools list or an error thrown by InstallApps; any
                    // of these ends the whole batch.
                    session?.Log($"ERROR TOOlS4BIM DOCK : Installing additional apps error message:\n{exception.Message}.\nStack trace:\n{exception.StackTrace}");
                }
            }
        }
    }
}
