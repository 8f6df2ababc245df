/*
 * Installs add-in apps packaged as Windows Installer (MSI) files into a per-version tools folder
 * and registers them. The packages can come from a list of local MSI paths, from an XML options
 * file in a folder, or from an app store download chosen by keys in the installer's file name.
 * Every path ends in InstallApps, which runs one external extractor process for all packages and
 * then reads each extracted .addin manifest to build and register an AppModel. Progress and status
 * are reported as Windows Installer session messages, and the download helpers share the static
 * _session, _progress and _downloadedApp fields, so only one download or install run should be
 * active at a time.
 */
namespace GarbeBex.MsiAppInstaller.Services
{
    using Ac.Dock.AppRemover;
    using GarbeBex.Dock.Api.Model.Apps;
    using GarbeBex.DockUtilities;
    using GarbeBex.MsiAppInstaller.Controllers;
    using GarbeBex.MsiAppInstaller.Models;
    using GarbeBex.MsiAppInstaller.Utils;
    using GarbeBex.T4RDock.Models;
    using GarbeBex.T4RDock.Models.Constants;
    using GarbeBex.T4RDock.Models.Helper;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using WixToolset.Dtf.WindowsInstaller;

    /// <summary>
    /// Stateless apart from three static fields that the download path and its WebClient event
    /// handlers share, so concurrent calls would overwrite each other's progress text and session.
    /// </summary>
    public static class AppInstallerFromConfig
    {
        /// <summary>
        /// Label such as "Downloading X" that HandleDownloadProgress puts in front of each
        /// percentage; DownloadAppSync clears it and sets it at the start of every download.
        /// </summary>
        private static string _downloadedApp = "";
        /// <summary>
        /// Session used for status and progress messages by the download helpers and the WebClient
        /// callbacks, which get no session argument; InstallAppsFromMsiFileName assigns it, and
        /// until then it is null and those messages are skipped.
        /// </summary>
        private static Session _session;
        /// <summary>
        /// Highest download percentage reported so far for the current file; DownloadAppSync resets
        /// it to 0 so each download starts a new count.
        /// </summary>
        private static int _progress = 0;

        /// <summary>
        /// Builds an App entry from each local MSI path, reading the display name and version from
        /// the package's Property table, and passes the readable ones to InstallApps. A file whose
        /// properties cannot be read is logged and left out, but the progress bar still advances
        /// for it. Each entry is marked free, shown in the tool window, hidden from the ribbon, and
        /// assigned to a product named after itself.
        /// </summary>
        public static void InstallAppsFromFolder(Session session, string[] msiFiles)
        {
            try
            {
                var appsMsiFiles = new List<App>();

                // Sets the progress bar to one tick per MSI file; the loop below adds one tick per
                // file, including files that fail.
                ResetProgressBar(session, msiFiles.Length);
                int i = 1;
                foreach (var eachMsi in msiFiles)
                {
                    try
                    {
                        // GetAppName turns "/" into "-", and both calls throw
                        // InvalidOperationException if the package cannot be opened; that
                        // exception is caught below, so one bad file does not stop the others.
                        string appName = GetAppName(eachMsi);
                        string versionHash = GetProductVersion(eachMsi);
                        StatusMessage(session, string.Format("Reading {0}... {1}//{2}", appName, i, msiFiles.Length));
                        // Drops the " " + CurrentRevitVersion suffix so one product name serves
                        // every version. Replace removes every occurrence of that text, not only
                        // the trailing one: with version text "V", "Tool V" becomes "Tool".
                        if (appName.EndsWith(" " + AppInstallConstants.CurrentRevitVersion))
                        {
                            appName = appName.Replace(" " + AppInstallConstants.CurrentRevitVersion, "");
                        }
                        // new entry
                        App appMsiModel = new App();
                        appMsiModel.Name = appName;
                        appMsiModel.FinalLocation = eachMsi;
                        appMsiModel.File = Path.GetFileName(eachMsi);
                        appMsiModel.VersionHash = versionHash;
                        // display in tool window
                        appMsiModel.IncludeInFavoriteToolsTab = true;
                        // display in ribbon
                        appMsiModel.IncludeInRibbonMenu = false;
                        // InstallApps later passes BelongsToProducts[0] to RegisterApp, so this
                        // list must contain at least one entry.
                        appMsiModel.BelongsToProducts = new List<string>() { appMsiModel.Name };
                        appMsiModel.IsFree = true;
                        appsMsiFiles.Add(appMsiModel);
                    }
                    catch (Exception ex)
                    {
                        session.Log($"ERROR : App read error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}\n{ex}");
                    }

                    // Runs after the try/catch, so the bar moves forward for failed files too and
                    // ends full after the loop.
                    IncrementProgressBar(session, 1);
                    i++;
                }
                StatusMessage(session, "");

                // InstallApps is skipped when no package could be read. The install root comes
                // from the global SettingsModel flag, not from a parameter.
                if (!CollectionUtils.IsNullOrEmptyIList(appsMsiFiles))
                {
                    InstallApps(SettingsModel.InstallAppsInProgramData, appsMsiFiles, new RegistryController(), session);
                }
            }
            catch (Exception ex)
            {
                session.Log($"ERROR : Installing additional apps error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}\n{ex}");
            }
        }
        /// <summary>
        /// Looks in the folder for *.xml files and hands the first one that deserializes into
        /// InstallOptions to ProceedOptions, then stops. Files that fail to parse or deserialize to
        /// null are logged and the next one is tried. Directory.GetFiles returns files in no
        /// guaranteed order, so with several valid files it is not fixed which one wins. The
        /// session may be null, and all logging is null-conditional.
        /// </summary>
        public static void InstallAppsFromMsiFilesInFolder(Session session, string folder, bool installInProgramData)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder))
                {
                    // Only .xml option files are read here; MSI files in the folder are not opened
                    // directly by this method.
                    var files = Directory.GetFiles(folder, "*.xml");

                    if (files != null && files.Length > 0)
                    {
                        foreach (var file in files)
                        {
                            session?.Log($"TOOlS4BIM DOCK : Trying to read installation configuration file:{file}");

                            try
                            {
                                // The as-cast makes a file holding some other root type yield
                                // null, which is then logged as unreadable instead of throwing.
                                var installOptions = XmlSerializerUtils.DeserializeXmlFromPath(typeof(InstallOptions), file) as InstallOptions;
                                if (installOptions != null)
                                {
                                    installOptions.ProceedOptions(session, file, installInProgramData);
                                    // Only one options file is processed per call; the files after
                                    // it are never read.
                                    break;
                                }
                                else
                                {
                                    session?.Log($"ERROR : Could not open installation configuration file {file}");
                                }
                            }
                            catch (Exception ex)
                            {
                                session?.Log($"ERROR : Could not open installation configuration file {file}. Error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                            }
                        }
                    }
                }
                else
                {
                    session?.Log($"ERROR : Installation call directory '{folder}' could not be found");
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR : Installing additional apps error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Installs a batch of MSI packages in two phases. First each package gets a target folder
        /// root/FolderDockTools/CurrentRevitVersion/cleanedName/ProductVersion, and all (msi,
        /// target) pairs are passed to one run of GarbeBex.MsiExtractor.exe, which this method
        /// waits for. Then each target folder is searched for .addin manifests, the assembly each
        /// one names is read with PackageReadUtils, and an AppModel built from the App entry and
        /// the assembly metadata is registered through appRegisterController. Errors are logged per
        /// package, and a package that fails in either phase does not stop the others.
        /// </summary>
        public static void InstallApps(bool installAppsInProgramData, List<App> appsMsiFiles, RegistryController appRegisterController, Session session = null)
        {
            try
            {
                // Pairs each App with its computed target folder; only apps that reach the end of
                // the first loop are extracted and registered.
                var tuplesAppsInstallFolder = new List<Tuple<App, string>>();
                // Space-separated, quoted argument list of alternating MSI path and target folder,
                // e.g. "a.msi" "C:\root\...\A\1.0" "b.msi" "C:\root\...\B\2.0".
                string msiPathList = "";

                foreach (var tempApp in appsMsiFiles)
                {
                    try
                    {
                        var appName = GetAppName(tempApp.FinalLocation);
                        if (appName.EndsWith(" " + AppInstallConstants.CurrentRevitVersion))
                        {
                            appName = appName.Replace(" " + AppInstallConstants.CurrentRevitVersion, "");
                        }

                        var versionHash = GetProductVersion(tempApp.FinalLocation);

                        // The cleaned product name becomes a folder name: invalid path characters
                        // are replaced by "-".
                        string appFolderName = PathProvider.RemoveInvalidFilePathCharacters(appName, "-");
                        session?.Log($"TOOlS4BIM DOCK : Install folder name: {appFolderName}");

                        // The version from the MSI is the last folder level, so a new version goes
                        // into a new folder beside the older one instead of over it.
                        var path = Path.Combine(AppInstallConstants.GetRootFolderForInstall(installAppsInProgramData, Environment.SpecialFolderOption.None),
                            AppInstallConstants.FolderDockTools,
                            AppInstallConstants.CurrentRevitVersion,
                            appFolderName,
                            versionHash);

                        // Names containing this uppercase marker also store the install path
                        // through OptionsController before extraction runs.
                        if (appName.ToUpper().Contains("HOLIXA"))
                        {
                            session?.Log($"TOOlS4BIM DOCK : Adding Holixa reg entry \"UpdateRegistryEntryForHolixaToolsPath\", value {path}");
                            OptionsController.SetHolixaToolsPathValue(path);
                        }

                        session?.Log($"TOOlS4BIM DOCK : Adding app install path {path}");

                        // The first pair is written without a leading space, and every later pair
                        // is appended after a single space.
                        if (string.IsNullOrWhiteSpace(msiPathList))
                        {
                            msiPathList = "\"" + tempApp.FinalLocation + "\" \"" + path + "\"";
                        }
                        else
                        {
                            msiPathList = msiPathList + " \"" + tempApp.FinalLocation + "\" \"" + path + "\"";
                        }

                        tuplesAppsInstallFolder.Add(new Tuple<App, string>(tempApp, path));
                    }
                    catch (Exception ex)
                    {
                        session?.Log($"ERROR TOOlS4BIM DOCK : App read error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                    }
                }

                // Without any target folder no extractor is started and nothing is registered.
                if (!CollectionUtils.IsNullOrEmptyIList(tuplesAppsInstallFolder))
                {
                    var invoke = new Process();
                    invoke.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // Default location: msiextractor\GarbeBex.MsiExtractor.exe under the install
                    // folder. LocalPath is joined by plain string concatenation, so it is expected
                    // to end in a separator.
                    invoke.StartInfo.FileName = string.Concat(ConstantsModel.InstallFolder.LocalPath, "msiextractor\\GarbeBex.MsiExtractor.exe");

                    //there is no executable where expected, search for it
                    if (!InputOutputUtils.FileExists(invoke.StartInfo.FileName))
                    {
                        // Fallback search order: recursively under the install folder, then under
                        // this assembly's directory, then under the session's INSTALLFOLDER_ADDIN
                        // property. Each step runs only if the step before found nothing.
                        var executablePath = Directory.EnumerateFiles(ConstantsModel.InstallFolder.LocalPath,
                            "GarbeBex.MsiExtractor.exe", searchOption: SearchOption.AllDirectories).FirstOrDefault();

                        if (string.IsNullOrWhiteSpace(executablePath))
                        {
                            executablePath = Directory.EnumerateFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                "GarbeBex.MsiExtractor.exe", searchOption: SearchOption.AllDirectories).FirstOrDefault();
                        }

                        if (string.IsNullOrWhiteSpace(executablePath))
                        {
                            // With a null session this gives null, and the last search is skipped.
                            string sessionFolder = session?["INSTALLFOLDER_ADDIN"];
                            if (!string.IsNullOrWhiteSpace(sessionFolder) && Directory.Exists(sessionFolder))
                            {
                                session?.Log("TOOlS4BIM DOCK : Searching for GarbeBex.MsiExtractor.exe in session INSTALLFOLDER_ADDIN: " + sessionFolder);
                                executablePath = Directory.EnumerateFiles(sessionFolder,
                                    "GarbeBex.MsiExtractor.exe", searchOption: SearchOption.AllDirectories).FirstOrDefault();
                            }
                        }

                        // If every search fails, FileName keeps the default path and Start below
                        // throws, which is caught by the outer handler, so no app in the batch is
                        // registered.
                        if (executablePath != null)
                        {
                            invoke.StartInfo.FileName = executablePath;
                        }
                    }

                    if (session != null)
                    {
                        session?.Log($"TOOlS4BIM DOCK : App installer executable path: {invoke.StartInfo.FileName}");
                        session?.Log($"TOOlS4BIM DOCK : App installer executable exists: {InputOutputUtils.FileExists(invoke.StartInfo.FileName)}");
                    }

                    session?.Log($"TOOlS4BIM DOCK : Starting extraction process with arguments\n {msiPathList}");

                    session?.Log($"TOOlS4BIM DOCK : Starting extraction process {invoke.StartInfo.FileName}");

                    // A single process call extracts every package in the batch; the Verb asks the
                    // shell to run it elevated.
                    invoke.StartInfo.Arguments = msiPathList;
                    invoke.StartInfo.Verb = "runas";
                    invoke.Start();
                    // Blocks until extraction ends, because the folders it fills are read right
                    // after. The exit code is not checked; success is judged only by whether the
                    // target folders and .addin files exist.
                    invoke.WaitForExit();

                    session?.Log($"TOOlS4BIM DOCK : Extraction process completed");

                    if (!CollectionUtils.IsNullOrEmptyIList(tuplesAppsInstallFolder))
                    {
                        // The progress bar is reset again, now to one tick per app being
                        // registered.
                        ResetProgressBar(session, tuplesAppsInstallFolder.Count);

                        var index = 1;
                        foreach (var tempApp in tuplesAppsInstallFolder)
                        {
                            StatusMessage(session, $"Installing {tempApp.Item1.Name}... {index}//{tuplesAppsInstallFolder.Count}");
                            try
                            {
                                session?.Log($"TOOlS4BIM DOCK : Analyzing app directory : {tempApp.Item2}");

                                if (Directory.Exists(tempApp.Item2))
                                {
                                    session?.Log($"TOOlS4BIM DOCK : App directory exist: {tempApp.Item2}");
                                    // Manifests are searched in every subfolder, and each .addin
                                    // found is registered as its own app.
                                    var files = Directory.GetFiles(tempApp.Item2, "*.addin", SearchOption.AllDirectories);

                                    if (files.Any())
                                    {
                                        try
                                        {
                                            foreach (var eachFile in files)
                                            {
                                                session?.Log($"TOOlS4BIM DOCK : App Addin file found: {eachFile}");
                                                // The reader is disposed at the end of each loop
                                                // pass, so every manifest is closed before the next
                                                // one is opened.
                                                using var xml = XmlReader.Create(eachFile);
                                                // The manifest's Assembly element gives the assembly
                                                // path or file name, which is resolved relative to
                                                // the folder holding the .addin file.
                                                var assemblyName = XmlSerializerUtils.RetrieveXmlElementValue(xml, "Assembly");

                                                var assemblyDirectory = Path.GetDirectoryName(eachFile);

                                                string[] assemblies = null;
                                                // The Assembly value is used as a search pattern
                                                // first; if that call throws, the search is retried
                                                // with only the file-name part of the value.
                                                try
                                                {
                                                    assemblies = Directory.GetFiles(assemblyDirectory, assemblyName, SearchOption.AllDirectories);
                                                }
                                                catch
                                                {
                                                    assemblies = null;
                                                }
                                                if (assemblies == null)
                                                {
                                                    assemblies = Directory.GetFiles(assemblyDirectory, Path.GetFileName(assemblyName), searchOption: SearchOption.AllDirectories);
                                                }

                                                // When several files match, the first one returned
                                                // is used.
                                                if (assemblies != null && assemblies.Length > 0)
                                                {
                                                    var assemblyPath = assemblies.First();
                                                    session?.Log($"TOOlS4BIM DOCK : Reading app data: {assemblyPath}");

                                                    // Reads the app metadata (GUID, short name, version,
                                                    // ribbon and so on) from the assembly; a null result
                                                    // is logged and that manifest is skipped.
                                                    SmartRevitAppBase savedApp = PackageReadUtils.ReadAppForDeployment(assemblyPath, session);

                                                    if (savedApp != null)
                                                    {
                                                        // Visibility comes from the App entry, not from the
                                                        // assembly, and is copied into the registered model
                                                        // below.
                                                        savedApp.IsVisibleInAppWindow = tempApp.Item1.IncludeInFavoriteToolsTab;
                                                        savedApp.IsVisibleInRevitRibbon = tempApp.Item1.IncludeInRibbonMenu;

                                                        session?.Log($"TOOlS4BIM DOCK : Registering app {savedApp.AppName}");

                                                        //Set session
                                                        appRegisterController.session = session;

                                                        AppModel registeredApp = new AppModel();
                                                        registeredApp.Guid = savedApp.AppGUID;
                                                        // The registered name comes from the App entry (MSI
                                                        // product name or store name), not from the
                                                        // assembly, and it also becomes the ribbon panel
                                                        // name.
                                                        registeredApp.Name = tempApp.Item1.Name;
                                                        session?.Log($"TOOlS4BIM DOCK : Changed app name to:{registeredApp.Name}");
                                                        registeredApp.AppShortName = savedApp.AppShortName;
                                                        registeredApp.AppConfigLocation = savedApp.AppLocation;
                                                        session?.Log($"TOOlS4BIM DOCK : " + registeredApp.AppConfigLocation);

                                                        registeredApp.BelongsToProducts = tempApp.Item1.BelongsToProducts;
                                                        registeredApp.BelongsToProductGroups = tempApp.Item1.BelongsToProductGroups;

                                                        registeredApp.VersionHash = tempApp.Item1.VersionHash;

                                                        registeredApp.AssemblyName = savedApp.AssemblyName;
                                                        session?.Log($"TOOlS4BIM DOCK : " + registeredApp.AssemblyName);
                                                        registeredApp.Description = savedApp.Description;
                                                        registeredApp.HelpUrl = savedApp.HelpUrl;
                                                        registeredApp.IsVisibleInAppWindow = savedApp.IsVisibleInAppWindow;
                                                        registeredApp.CreateRevitToolbar = savedApp.IsVisibleInRevitRibbon;
                                                        registeredApp.Status   = savedApp.Status;
                                                        registeredApp.Version   = savedApp.Version;
                                                        registeredApp.RevitToolbarTabName = savedApp.RevitRibbon;
                                                        registeredApp.RevitToolbarPanelName = registeredApp.Name;
                                                        registeredApp.RevitVersion = savedApp.RevitVersion;



                                                        // These three named apps always get the same fixed
                                                        // product groups and a product list holding only
                                                        // their own name, whatever list the App entry
                                                        // carried.
                                                        if (registeredApp.Name == AppName.SmartBrowserFree || registeredApp.Name == AppName.CutOpeningFree || registeredApp.Name == AppName.SmartSelect)
                                                        {
                                                            if (registeredApp.Name == AppName.SmartBrowserFree)
                                                            {
                                                                registeredApp.Name = AppName.SmartBrowserFree;
                                                            }

                                                            registeredApp.BelongsToProductGroups = new List<string>() { "T4R Apps", "T4R Free" , "SmartRevit" };
                                                            registeredApp.BelongsToProducts = new List<string>() { registeredApp.Name };
                                                        }

                                                        // Only free apps get a commerce type set here; for
                                                        // other apps the AppModel keeps whatever value it
                                                        // was created with.
                                                        if (tempApp.Item1.IsFree)
                                                        {
                                                            registeredApp.AppCommerceType = AppCommercialType.Free;
                                                        }

                                                        // The first product in the list is the main product,
                                                        // so an empty BelongsToProducts makes this throw;
                                                        // the catch above then skips the rest of this app's
                                                        // manifests.
                                                        appRegisterController.RegisterApp(registeredApp, registeredApp.BelongsToProducts[0], registeredApp.BelongsToProductGroups);
                                                    }
                                                    else
                                                    {
                                                        session?.Log($"TOOlS4BIM DOCK : App could not be read {tempApp.Item1.FinalLocation}");
                                                    }
                                                }
                                                else
                                                {
                                                    session?.Log($"TOOlS4BIM DOCK : Application's \"{tempApp.Item1.File}\" install error.\nAssembly file \"{assemblyName}\" was not found.");
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            session?.Log($"ERROR : Installing additional apps error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                                        }
                                    }
                                    else
                                    {
                                        session?.Log($"ERROR : Extracted app:\n{tempApp.Item1.File},\n'addin' file was not found in:\n{tempApp.Item2}");
                                    }
                                }
                                else
                                {
                                    session?.Log($"ERROR : Extracted app:\n{tempApp.Item1.File},\nfiles were not found in:\n{tempApp.Item2}");
                                }
                            }
                            catch (Exception ex)
                            {
                                session?.Log($"ERROR : Installing additional apps error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                            }

                            IncrementProgressBar(session, 1);
                            index++;
                        }
                        StatusMessage(session, "");
                    }
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR : Installing additional apps error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }
        }



        /// <summary>
        /// MSI ProductName with "/" replaced by "-", e.g. "Tools A/B" becomes "Tools A-B". Throws
        /// InvalidOperationException when the package cannot be read.
        /// </summary>
        public static string GetAppName(string fullPathtoMSi)
        {
            return GetPropertyFromMSI(fullPathtoMSi, "ProductName").Replace("/", "-");
        }

        /// <summary>
        /// MSI ProductVersion, used in this file both as VersionHash and as the last level of the
        /// install folder.
        /// </summary>
        public static string GetProductVersion(string fullPathtoMSi)
        {
            return GetPropertyFromMSI(fullPathtoMSi, "ProductVersion");
        }

        /// <summary>
        /// Reads one row from the package's Property table through a parameterized view, with the
        /// database opened read-only. Gives "." when the path is blank or the property row does not
        /// exist, and wraps any read error in an InvalidOperationException that names the property
        /// and the path.
        /// </summary>
        public static string GetPropertyFromMSI(string fullPathtoMSi, string propertyName)
        {
            // "." is returned for a blank path or a missing property; used as a folder name, it
            // adds no real folder level.
            var property = ".";
            try
            {
                if (!string.IsNullOrWhiteSpace(fullPathtoMSi))
                {
                    // Read-only mode leaves the package unchanged, and the using blocks close the
                    // view, records and database handles in reverse order.
                    using (Database database = new Database(fullPathtoMSi, DatabaseOpenMode.ReadOnly))
                    {
                        // The property name is bound through the Record parameter, not pasted into
                        // the SQL text.
                        string sql = "SELECT Value FROM Property WHERE Property=?";
                        using View view = database.OpenView(sql);
                        using Record parameters = new Record(propertyName);
                        view.Execute(parameters);
                        using Record record = view.Fetch();
                        if (record != null)
                            property = record.GetString(1);
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException, and callers catch this per
                // package.
                throw new InvalidOperationException($"{propertyName} could not be read from {fullPathtoMSi}: {ex.Message}", ex);
            }
            return property;
        }

        /// <summary>
        /// Turns an installer file name into store downloads. The name without its extension is
        /// split on "_", and each part is looked up as a product name in the app store catalog.
        /// Matching products add their features (the installable apps) to one list, without
        /// duplicates. After each key, only the apps added since the last install are downloaded
        /// and installed. Names with fewer than four parts install nothing.
        /// </summary>
        public static void InstallAppsFromMsiFileName(Session session, string msiName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(msiName))
                {
                    // E.g. "Setup_ProdA_ProdB_x.msi" splits into four keys. Every part, including
                    // ones that are not product names, is looked up, and parts with no match add
                    // nothing.
                    var keys = Path.GetFileNameWithoutExtension(msiName).Split('_');
                    if (keys.Length >= 4)
                    {
                        // Stored for the download callbacks and for DownloadAndInstallApps, which
                        // send their status and progress through this field.
                        _session = session;
                        var provider = new AppStoreSourceProvider();
                        var products = provider.GetAllProducts();
                        List<AppModel> apps = new List<AppModel>();
                        int installedApps = 0;

                        foreach (var k in keys)
                        {
                            session.Log($"TOOlS4BIM DOCK : Looking for key: {k}");

                            // File names cannot carry the "&" of these two catalog names, so the
                            // keys are mapped back to the exact names before the lookup.
                            string productName = k;

                            if (k == "Curtain Walls Panels")
                            {
                                productName = "Curtain Walls & Panels";
                            }
                            else if (k == "Sort And Cope")
                            {
                                productName = "Sort & Cope";
                            }



                            // Exact, case-sensitive match on Name; the first match wins.
                            var installKeyModel = products.Where(p => p.Name == productName).FirstOrDefault();

                            if (installKeyModel != null)
                            {
                                List<ProductModel> productGroups = null;

                                // For a product that is not a root product, the groups are every
                                // Product-type entry that lists it among its Products, and they
                                // are recorded as the app's product groups.
                                if (!installKeyModel.IsRootProduct)
                                {
                                    productGroups = products.Where(p => p.Type == ProductType.Product
                                    && (p.Products.Any(f => f.Name == productName))).ToList();
                                }

                                // A Features product is taken only if every feature has an
                                // installer URL; if even one lacks a URL, none of its features are
                                // added.
                                if (installKeyModel.Type == ProductType.Features)
                                {
                                    if (installKeyModel != null && !CollectionUtils.IsNullOrEmptyIList(installKeyModel.Features)
                                        && installKeyModel.Features.All(x => !string.IsNullOrWhiteSpace(x.InstallerUrl)))
                                    {
                                        session.Log($"TOOlS4BIM DOCK : Install key :{productName} found");

                                        foreach (var app in installKeyModel.Features)
                                        {
                                            // Duplicates are caught by Guid or by
                                            // AppShortNameInternal, so an app shared by several
                                            // keys is downloaded only once and keeps the product
                                            // name of the first key that added it. The catalog
                                            // objects themselves are changed by the Add calls
                                            // below.
                                            if (!apps.Any(x => x.Guid == app.Guid || x.AppShortNameInternal == app.AppShortNameInternal))
                                            {
                                                app.BelongsToProducts.Add(installKeyModel.Name);

                                                if (productGroups != null && productGroups.Count > 0)
                                                {
                                                    app.BelongsToProductGroups.AddRange(productGroups.Select(s => s.Name));
                                                }

                                                session.Log($"TOOlS4BIM DOCK : Adding app :{app.Name} found");

                                                apps.Add(app);
                                            }
                                        }
                                    }
                                }
                                else if (installKeyModel.Type == ProductType.Product)
                                {
                                    // A Product key is expanded through its child products; each
                                    // child whose features all have URLs adds them, with the child
                                    // as product and the key as group.
                                    foreach (var product in installKeyModel.Products)
                                    {
                                        if (product != null && !CollectionUtils.IsNullOrEmptyIList(product.Features)
                                        && product.Features.All(x => !string.IsNullOrWhiteSpace(x.InstallerUrl)))
                                        {
                                            session.Log($"TOOlS4BIM DOCK : Install key :{product} found");

                                            foreach (var app in product.Features)
                                            {
                                                if (!apps.Any(x => x.Guid == app.Guid || x.AppShortNameInternal == app.AppShortNameInternal))
                                                {
                                                    app.BelongsToProducts.Add(product.Name);
                                                    app.BelongsToProductGroups.Add(installKeyModel.Name);
                                                    apps.Add(app);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Runs after every key, not once at the end. If one collected app
                            // lacks a URL, nothing is installed for this key and "No apps were
                            // found" is logged.
                            if (!CollectionUtils.IsNullOrEmptyIList(apps))
                            {
                                if (apps.All(x => !string.IsNullOrWhiteSpace(x.InstallerUrl)))
                                {
                                    session.Log($"TOOlS4BIM DOCK : Apps download start");

                                    // Skip hands over only apps collected since the last install.
                                    // E.g. key 1 adds 3 apps, which are installed, and
                                    // installedApps becomes 3; key 2 adds 2 more, and Skip(3)
                                    // passes just those 2. ToList gives a new list, so the
                                    // RemoveAll in DownloadApps does not shrink apps.
                                    DownloadAndInstallApps(apps.Skip(installedApps).ToList(), session);
                                    installedApps = apps.Count;
                                    continue;
                                }
                            }
                            session.Log($"TOOlS4BIM DOCK : No apps were found");
                        }
                    }
                    else
                    {
                        session.Log($"TOOlS4BIM DOCK : No key found in installer name");
                    }
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR : Installing additional apps error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Downloads the given store apps, wraps each MSI that now exists on disk in an App entry
        /// carrying the store's product data and version, and installs them in one InstallApps
        /// batch. Status and the install itself go through the static _session, not through the
        /// session argument, which is used only for logging.
        /// </summary>
        public static void DownloadAndInstallApps(List<AppModel> apps, Session session)
        {
            // Returns only the apps whose file was downloaded; failures were already logged and
            // left out.
            var appsToInstall = DownloadApps(session, apps);

            var appsList = new List<App>();
            
            foreach (var app in appsToInstall)
            {
                // Skips any app whose temporary MSI is gone, so InstallApps only gets paths that
                // exist.
                if (File.Exists(app.TempInstallLocation))
                {
                    App toolsApp = new App();

                    toolsApp.FinalLocation = app.TempInstallLocation;
                    toolsApp.File = Path.GetFileName(app.TempInstallLocation);
                    toolsApp.IncludeInFavoriteToolsTab = true;
                    toolsApp.IncludeInRibbonMenu = false;
                    toolsApp.Name = app.Name;
                    toolsApp.Url = app.InstallerUrl;
                    toolsApp.BelongsToProducts = app.BelongsToProducts;
                    toolsApp.BelongsToProductGroups = app.BelongsToProductGroups;
                    toolsApp.VersionHash = app.VersionHash;
                    appsList.Add(toolsApp);
                }
            }
            
            if (!CollectionUtils.IsNullOrEmptyIList(appsList))
            {
                session.Log($"TOOlS4BIM DOCK : Apps installation begins");

                // Uses _session, so status messages and install logging only appear after
                // InstallAppsFromMsiFileName has set it.
                StatusMessage(_session, "Installing...");
                
                InstallApps(SettingsModel.InstallAppsInProgramData, appsList, new RegistryController(), _session);
            }
        }

        /// <summary>
        /// Downloads each app's installer into a new temporary folder and returns the apps whose
        /// file exists afterwards. Entries that are null or have no InstallerUrl are removed from
        /// the passed list itself. One failed download is logged and skipped. If the folder cannot
        /// be created, or nothing succeeds, an empty list is returned, never null.
        /// </summary>
        public static List<AppModel> DownloadApps(Session session, List<AppModel> apps)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(apps))
            {
                // Changes the caller's list, so any reference the caller keeps also loses these
                // entries.
                apps.RemoveAll(x => x == null || string.IsNullOrWhiteSpace(x.InstallerUrl));

                if (!CollectionUtils.IsNullOrEmptyIList(apps))
                {
                    // One folder is shared by all apps in this call, so two installers with the
                    // same file name overwrite each other.
                    var tempFolder = InputOutputUtils.GetTemporaryPath();

                    try
                    {
                        Directory.CreateDirectory(tempFolder);
                        if (Directory.Exists(tempFolder))
                        {
                            var result = new List<AppModel>();

                            foreach (var app in apps)
                            {
                                try
                                {
                                    session.Log("TOOlS4BIM DOCK : Downloading app " + app.TempInstallLocation);

                                    var appResult = DownloadAppSync(app, tempFolder);

                                    // A download counts as done only when the file is really
                                    // there, not only when DownloadAppSync returned without an
                                    // exception.
                                    if (!string.IsNullOrWhiteSpace(appResult.TempInstallLocation) &&
                                        InputOutputUtils.FileExists(appResult.TempInstallLocation))
                                    {
                                        StatusMessage(_session, app.TempInstallLocation + " downloaded successfully");

                                        session.Log("TOOlS4BIM DOCK : App downloaded successfully " + app.Name);

                                        result.Add(appResult);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    session?.Log($"ERROR : App download error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                                }
                            }

                            if (!CollectionUtils.IsNullOrEmptyIList(result))
                            {
                                return result;
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            // Also reached when the input is null or empty, or when every download failed.
            return new List<AppModel>();
        }

        /// <summary>
        /// Downloads one installer into tempFolder and blocks until it ends, sets
        /// TempInstallLocation to the local path and returns the same app object. An existing file
        /// of that name is deleted first. A failed or cancelled download is rethrown as its error
        /// or as OperationCanceledException.
        /// </summary>
        public static AppModel DownloadAppSync(AppModel app, string tempFolder)
        {
            // One hundred ticks: HandleDownloadProgress adds one tick each time the reported
            // percentage goes up.
            ResetProgressBar(_session, 100);
            _progress = 0;
            _downloadedApp = "";


            var fileUri = app.InstallerUrl;
            // The local file name is the last path segment of the URL, e.g. ".../files/ToolA.msi"
            // is saved as tempFolder\ToolA.msi.
            var filename = Path.GetFileName(fileUri);
            var filePath = Path.Combine(tempFolder, filename);

            // The old copy is removed so a leftover file from an earlier run is never taken for a
            // new download.
            if (InputOutputUtils.FileExists(filePath))
            {
                InputOutputUtils.DeleteFile(filePath);
            }

            if (!InputOutputUtils.FileExists(filePath))
            {
                using (var wc = new WebClient())
                {
                    wc.Headers.Add("RevitVersion", DockConstant.CurrentRevitVersion);
                    wc.Headers.Add("DockVersion", DockConstant.DockVersion);

                    try
                    {
                        // GetProxy returns the destination itself when no proxy applies, and Uri
                        // equality also accepts a string, so an explicit proxy with the default
                        // network credentials is set only when a real proxy address comes back.
                        // Any error here is ignored, and the client keeps its default proxy.
                        if (AppStoreSourceProvider.UseDefaultProxy)
                        {
                            if (!object.Equals(WebRequest.DefaultWebProxy.GetProxy(new Uri(fileUri)), fileUri))
                            {
                                System.Net.WebProxy myProxy = new System.Net.WebProxy(WebRequest.DefaultWebProxy.GetProxy(new Uri(fileUri)), false);
                                myProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                                wc.Proxy = myProxy;
                            }
                        }
                    }
                    catch
                    {

                    }

                    _downloadedApp = "Downloading " + app.Name;
                    StatusMessage(_session, _downloadedApp);
                    // The progress handler reads _session and _downloadedApp, which were set just
                    // above for this download.
                    wc.DownloadProgressChanged += HandleDownloadProgress;
                    AsyncCompletedEventArgs completion = null;
                    // Registered before HandleDownloadComplete, and handlers run in the order they
                    // were added, so completion is set before the pulse wakes the waiting thread.
                    wc.DownloadFileCompleted += (sender, args) => completion = args;
                    wc.DownloadFileCompleted += HandleDownloadComplete;

                    var syncObject = new Object();
                    app.TempInstallLocation = filePath;
                    // The lock is held until Monitor.Wait releases it. The completion handler must
                    // take the same lock to pulse, so it cannot pulse before this thread is
                    // waiting and the signal cannot be lost.
                    lock (syncObject)
                    {
                        wc.DownloadFileAsync(new Uri(fileUri), filePath, syncObject);
                        // Blocks this thread until HandleDownloadComplete pulses the object passed
                        // as user state.
                        Monitor.Wait(syncObject);
                    }
                    // The completion arguments decide success; a cancel with no error becomes
                    // OperationCanceledException.
                    if (completion.Cancelled || completion.Error != null)
                    {
                        throw completion.Error ?? new OperationCanceledException();
                    }
                }
            }
            app.TempInstallLocation = filePath;
            return app;
        }

        /// <summary>
        /// Wakes the thread waiting in DownloadAppSync. UserState must be the lock object passed to
        /// DownloadFileAsync, otherwise the lock is taken on the wrong object or on null.
        /// </summary>
        public static void HandleDownloadComplete(object sender, AsyncCompletedEventArgs args)
        {
            lock (args.UserState)
            {
                Monitor.Pulse(args.UserState);
            }
        }

        /// <summary>
        /// Updates the status text and the progress bar only when the percentage goes up; repeated
        /// or lower values are ignored. Any error is swallowed so a failed message never breaks the
        /// download.
        /// </summary>
        public static void HandleDownloadProgress(object sender, DownloadProgressChangedEventArgs args)
        {
            try
            {
                // True only when the new percentage is higher than the last one stored, e.g.
                // stored 40 and reported 42.
                if (_progress - args.ProgressPercentage < 0)
                {
                    _progress = args.ProgressPercentage;
                    StatusMessage(_session, $"{_downloadedApp}... {args.ProgressPercentage}%");
                    // One tick per event, not per percent, so a jump from 10% to 25% still moves
                    // the bar by one of its 100 ticks.
                    IncrementProgressBar(_session, 1);
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Blocking download of an AppDescription installer using WebClient.DownloadFile, with the
        /// same headers, file naming, deletion of an old copy and proxy choice as DownloadAppSync.
        /// It does not use the static progress fields.
        /// </summary>
        public static AppDescription DownloadAppSync1(AppDescription app, string tempFolder)
        {
            using (var wc = new WebClient())
            {
                wc.Headers.Add("RevitVersion", DockConstant.CurrentRevitVersion);
                wc.Headers.Add("DockVersion", DockConstant.DockVersion);
                {
                    var fileUri = app.InstallerUrl;
                    var filename = Path.GetFileName(fileUri);
                    var filePath = Path.Combine(tempFolder, filename);

                    if (InputOutputUtils.FileExists(filePath))
                    {
                        InputOutputUtils.DeleteFile(filePath);
                    }

                    if (!InputOutputUtils.FileExists(filePath))
                    {
                        try
                        {
                            if (AppStoreSourceProvider.UseDefaultProxy)
                            {
                                if (!object.Equals(WebRequest.DefaultWebProxy.GetProxy(new Uri(fileUri)), fileUri))
                                {
                                    System.Net.WebProxy myProxy = new System.Net.WebProxy(WebRequest.DefaultWebProxy.GetProxy(new Uri(fileUri)), false);
                                    myProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                                    wc.Proxy = myProxy;
                                }
                            }
                        }
                        catch
                        {

                        }

                        StatusMessage(_session, "Downloading " + app.AppName);
                        wc.DownloadProgressChanged += wc_DownloadProgressChangedTask;
                        // DownloadFile blocks and throws on failure, and nothing here catches
                        // that, so the exception goes to the caller.
                        wc.DownloadFile(new Uri(fileUri), filePath);

                        // InstallTempFilePath is set only if the file now exists; otherwise the
                        // app comes back without a path.
                        if (InputOutputUtils.FileExists(filePath))
                        {
                            app.InstallTempFilePath = filePath;
                        }
                    }
                    else
                    {
                        app.InstallTempFilePath = filePath;
                    }
                }
            }

            return app;
        }

        public static void wc_DownloadProgressChangedTask(object sender, DownloadProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Sends an ActionStart message whose record holds the action name, the status text as
        /// description, and a template. A null session makes this do nothing, so callers may pass
        /// an unset _session.
        /// </summary>
        public static void StatusMessage(Session session, string status, InstallMessage installMessageEnum = InstallMessage.ActionStart)
        {
            // Windows Installer records are 1-based, so fields 1 to 3 are used and index 0 is left
            // empty.
            Record record = new Record(3);
            record[1] = "App download status";
            record[2] = status;
            record[3] = "Incrementing";

            session?.Message(installMessageEnum, record);
        }

        /// <summary>
        /// Windows Installer progress record with field 1 = 0, which resets the bar with field 2 as
        /// the total tick count; field 3 = 0 makes it move forward.
        /// </summary>
        public static void ResetProgressBar(Session session, int totalStatements)
        {
            Record record = new Record(3);
            record[1] = 0;
            record[2] = totalStatements;
            record[3] = 0;
            session?.Message(InstallMessage.Progress, record);
        }

        /// <summary>
        /// Windows Installer progress record with field 1 = 2, which moves the bar by field 2
        /// ticks. The parameter holds ticks, not a percentage; callers in this file always pass 1.
        /// </summary>
        public static void IncrementProgressBar(Session session, int progressPercentage)
        {
            Record record = new Record(3);
            record[1] = 2;
            record[2] = progressPercentage;
            record[3] = 0;
            session?.Message(InstallMessage.Progress, record);
        }

    }


}
