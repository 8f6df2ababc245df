/*
 * Turns installer properties into dock settings and then writes them out. CreateFromWixSession
 * reads the properties in immediate custom actions, and CreateFromWixCustomActionData reads them
 * in deferred ones. Both give a DockConfig that starts from the field defaults and changes only
 * the keys that parse. SetDockAppearanceAndBehaviourSettings then passes each value to
 * OptionsController and clears the cached XML files. SetNetworkLicensePathAndRegister checks and
 * saves the licence server path before switching on network use. The per-machine flag is copied
 * into SettingsModel first, and GetRegistryHive reads it from there. Most failures are logged
 * through the session rather than thrown to the caller.
 */
using GarbeBex.MsiAppInstaller.Controllers;
using GarbeBex.MsiAppInstaller.Services;
using GarbeBex.DockLicensing;
using GarbeBex.DockUtilities;
using AcDockLicensing;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using WixToolset.Dtf.WindowsInstaller;

namespace GarbeBex.MsiAppInstaller.Models
{
    /// <summary>
    /// Dock settings taken from installer properties. Values the installer does not give keep the
    /// defaults: start with the design tool, store tab shown, per-user install.
    /// </summary>
    public class DockConfig
    {
        /// <summary>
        /// Backing field for the per-machine flag. It stays false, meaning a per-user install,
        /// unless INSTALLAPPSFORLOCALMACHINE parses as true.
        /// </summary>
        bool _installAppsInProgramData = false;
        public bool InstallAppsInProgramData
        {
            get => _installAppsInProgramData;
            set => _installAppsInProgramData = value;
        }
        /// <summary>
        /// Plain public field, not a property. It is written to the store as text through ToString,
        /// so an enum value with no named member goes out as digits, for example 5 becomes "5".
        /// </summary>
        public UpdateAction UpdateSettings;
        /// <summary>
        /// Stays null unless NETWORKLICENSEPATH holds non-blank text. SetNetworkLicensePath then
        /// returns false without trying to save anything.
        /// </summary>
        public string NetworkLicensePath { get; set; }
        /// <summary>
        /// Only a bool.TryParse success can clear this. "false" or "False" turn it off, but "0"
        /// fails to parse and leaves it true.
        /// </summary>
        public bool StartDockOnRevitStartup = true;
        public bool StoreTabVisibility = true;
        /// <summary>
        /// Empty on purpose: every default comes from the field initialisers above.
        /// </summary>
        public DockConfig()
        {
        }

        /// <summary>
        /// Each setting is written in its own try block, so one failed write does not skip the
        /// others.
        /// </summary>
        public void SetDockAppearanceAndBehaviourSettings(Session session)
        {
            try
            {
                // Logs the value about to be written, before the write reports whether it
                // succeeded.
                session?.Log($"TOOlS4BIM DOCK : Install for Local machine will be set to : {InstallAppsInProgramData}");
                // Set before the write and reset to false if the write fails. The in-memory flag
                // then matches what was stored, and the registry hive follows it.
                SettingsModel.InstallAppsInProgramData = InstallAppsInProgramData;
                if (!OptionsController.SetInstallAppsInProgramData(InstallAppsInProgramData, session))
                {
                    session?.Log($"TOOlS4BIM DOCK : Instal in local machine was not set");
                    SettingsModel.InstallAppsInProgramData = false;
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings registry key set error1:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }
            try
            {
                // UpdateSettings is never null: when UPDATESTATE is missing it keeps the enum
                // default, which need not be UpdateAction.Allow.
                OptionsController.SetUpdatePermissions(UpdateSettings.ToString());
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings registry key set error2:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }

            try
            {
                // With no STORETABVISIBILITY property this writes the default true.
                OptionsController.SetStoreTabVisible(StoreTabVisibility);
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings registry key set error3:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }

            try
            {
                // The start-up flag is stored through the dock-visibility setter. With no property
                // given it writes true.
                OptionsController.SetDockDefaultVisible(StartDockOnRevitStartup);
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings registry key set error4:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }

            try
            {
                // Removes the cached XML files for the current design-tool version, so the dock
                // rebuilds them with the new settings. A missing folder throws and is only logged.
                string appFolderMain = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion);
                // Logs the full folder path, so a missing folder can be traced from the install
                // log.
                session?.Log($"appFolderMain = \n{appFolderMain}.");
                // Only the top folder is searched, so XML files in subfolders stay in place.
                string[] files = Directory.GetFiles(appFolderMain, "*.xml");
                foreach (string file in files)
                {
                    // If one delete throws, the loop ends and the files after it are not removed.
                    // The catch below only logs this.
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Could not delete xlm files. Error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Network licence use is switched on only after the server path has been saved.
        /// </summary>
        public void SetNetworkLicensePathAndRegister(Session session)
        {
            // This catch also receives exceptions from the store check at the top of
            // SetNetworkLicensePath, which that method does not catch itself.
            try
            {
                if (SetNetworkLicensePath(session))
                {
                    // Runs only when SetNetworkLicensePath returned true, meaning the path was
                    // valid and saved.
                    SetUseNetworkLicese(session);
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : License server network path set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}\n{ex.ToString()}");
            }
        }

        /// <summary>
        /// Static and independent of any instance. Its own catch means a failed write is only
        /// logged and never reaches the caller.
        /// </summary>
        public static void SetUseNetworkLicese(Session session)
        {
            try
            {
                OptionsController.SetUseNetwork(true);
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Use License server network error:\n{ex.ToString()}");
            }
        }

        /// <summary>
        /// Returns true only when a non-blank path passes the URL check and is saved. A blank path
        /// returns false without logging. The store check runs outside the try, so its exceptions
        /// reach the caller.
        /// </summary>
        public  bool SetNetworkLicensePath(Session session)
        {
            // Runs before the blank check, so the stores are checked even when no path was given.
            SpAgentDecorator.VerifyStoresInitialized();
            try
            {
                if (!string.IsNullOrWhiteSpace(NetworkLicensePath))
                {
                    session?.Log($"TOOlS4BIM DOCK : Trying to set license server network path {NetworkLicensePath}");
                    // The URL check must pass before shared licence storage is set up or anything
                    // is saved.
                    bool isValid = UriUtils.IsValidDistributorUrl(NetworkLicensePath);
                    if (isValid)
                    {
                        // Shared storage is set up only for a path that passed the check, and
                        // always before the save.
                        SpAgentDecorator.InitializeSharedLicenseStorage();
                        session?.Log($"TOOlS4BIM DOCK : License server network path {NetworkLicensePath} is valid");
                        // The repository's result alone decides the return value. A false result
                        // is logged, and the method then falls through to return false.
                        bool success = DistributorRepository.SaveWithoutCheck(NetworkLicensePath, session);
                        if (success)
                        {
                            return true;
                        }
                        else
                        {
                            session?.Log($"TOOlS4BIM DOCK : License server network path {NetworkLicensePath} was not set");
                        }
                    }
                    else
                    {
                        session?.Log($"ERROR TOOlS4BIM DOCK : License server network path {NetworkLicensePath} is invalid");
                    }
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : License server network path set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}\n{ex.ToString()}");
            }
            // Reached for a blank path, a failed check, a failed save, or a caught exception.
            return false;
        }

        /// <summary>
        /// Used in deferred custom actions, where only CustomActionData is readable. Each key is
        /// parsed on its own; a bad or missing value keeps the default and logs.
        /// </summary>
        public static DockConfig CreateFromWixCustomActionData(CustomActionData data, Session session)
        {
            // Starts from the defaults: start with the design tool and show the store tab (both
            // true), per-user install, UpdateSettings at its enum default, and no licence path.
            DockConfig dockConfig = new DockConfig();

            try
            {
                // A null session throws here, outside the per-key try blocks. The outer catch then
                // logs nothing, and the config is returned with all defaults.
                session.Log($"TOOlS4BIM DOCK : Parsing installer key : STARTDOCKONREVITSTARTUP");
                try
                {
                    // Any exception from the lookup goes to this key's own catch, so the next keys
                    // are still parsed.
                    string value = data["STARTDOCKONREVITSTARTUP"];
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // This initial value is replaced by TryParse in every case; only the
                        // branch on success assigns the field.
                        bool boolValue = true;
                        // On a failed parse TryParse sets its out value to false, but the field is
                        // only assigned on success, so the default stays.
                        if (bool.TryParse(value, out boolValue))
                        {
                            {
                                dockConfig.StartDockOnRevitStartup = boolValue;
                                session.Log($"TOOlS4BIM DOCK : STARTDOCKONREVITSTARTUP key set to : {boolValue}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : STORETABVISIBILITY");
                try
                {
                    string value = data["STORETABVISIBILITY"];
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        bool boolValue = true;
                        // Same rule as the start-up key: an unparsable value such as "yes" leaves
                        // the default true.
                        if (bool.TryParse(value, out boolValue))
                        {
                            {
                                dockConfig.StoreTabVisibility = boolValue;
                                session.Log($"TOOlS4BIM DOCK : STORETABVISIBILITY key set to : {boolValue}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : INSTALLAPPSFORLOCALMACHINE");
                try
                {
                    string value = data["INSTALLAPPSFORLOCALMACHINE"];
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // bool.TryParse ignores case and surrounding whitespace, so " TRUE "
                        // matches. "1" fails here and keeps false.
                        bool boolValue = false;
                        if (bool.TryParse(value, out boolValue))
                        {
                            {
                                // Sets only this object's field. SettingsModel gets the value
                                // later, in SetDockAppearanceAndBehaviourSettings.
                                dockConfig.InstallAppsInProgramData = boolValue;
                                session.Log($"TOOlS4BIM DOCK : INSTALLAPPSFORLOCALMACHINE key set to : {boolValue}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : UPDATESTATE");
                try
                {
                    string value = data["UPDATESTATE"];
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        UpdateAction updatePermissions = UpdateAction.Allow;
                        // Case-insensitive, so "allow" and "ALLOW" both match. Enum.TryParse also
                        // accepts numeric strings, even ones that name no member.
                        if (Enum.TryParse<UpdateAction>(value, true, out updatePermissions))
                        {
                            {
                                // A numeric string such as "5" that parses is stored here, and is
                                // later written to the store as "5".
                                dockConfig.UpdateSettings = updatePermissions;
                                session.Log($"TOOlS4BIM DOCK : UPDATESTATE key set to : {updatePermissions}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : NETWORKLICENSEPATH");
                try
                {
                    string value = data["NETWORKLICENSEPATH"];
                    // The value is stored untrimmed; the second check adds nothing, since
                    // IsNullOrWhiteSpace already covers whitespace.
                    if (!string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(value.Trim()))
                    {
                        {
                            dockConfig.NetworkLicensePath = value;
                            session.Log($"TOOlS4BIM DOCK : NETWORKLICENSEPATH key set to : {value}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }
            }
            catch (Exception ex)
            {
                // Reached only when a log call outside the per-key blocks throws, for example with
                // a null session.
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }

            // Always returns an object, never null, even after errors.
            return dockConfig;
        }

        /// <summary>
        /// Same parsing as CreateFromWixCustomActionData, but reads session properties directly;
        /// only usable in immediate custom actions.
        /// </summary>
        public static DockConfig CreateFromWixSession(Session session)
        {
            // Same parsing and defaults as the deferred version. The difference is that the values
            // come through the session indexer.
            DockConfig dockConfig = new DockConfig();

            try
            {
                session.Log($"TOOlS4BIM DOCK : Parsing installer key : STARTDOCKONREVITSTARTUP");
                try
                {
                    // The MSI session gives an unset property as an empty string, which the blank
                    // check skips.
                    string value = session["STARTDOCKONREVITSTARTUP"];
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        bool boolValue = true;
                        if (bool.TryParse(value, out boolValue))
                        {
                            {
                                dockConfig.StartDockOnRevitStartup = boolValue;
                                session.Log($"TOOlS4BIM DOCK : STARTDOCKONREVITSTARTUP key set to : {boolValue}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : STORETABVISIBILITY");
                try
                {
                    string value = session["STORETABVISIBILITY"];
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        bool boolValue = true;
                        if (bool.TryParse(value, out boolValue))
                        {
                            {
                                dockConfig.StoreTabVisibility = boolValue;
                                session.Log($"TOOlS4BIM DOCK : STORETABVISIBILITY key set to : {boolValue}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : INSTALLAPPSFORLOCALMACHINE");
                try
                {
                    string value = session["INSTALLAPPSFORLOCALMACHINE"];
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        bool boolValue = false;
                        if (bool.TryParse(value, out boolValue))
                        {
                            {
                                // As in the deferred version, only this object is changed here,
                                // not SettingsModel.
                                dockConfig.InstallAppsInProgramData = boolValue;
                                session.Log($"TOOlS4BIM DOCK : INSTALLAPPSFORLOCALMACHINE key set to : {boolValue}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : UPDATESTATE");
                try
                {
                    string value = session["UPDATESTATE"];
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        UpdateAction updatePermissions = UpdateAction.Allow;
                        if (Enum.TryParse<UpdateAction>(value, true, out updatePermissions))
                        {
                            {
                                dockConfig.UpdateSettings = updatePermissions;
                                session.Log($"TOOlS4BIM DOCK : UPDATESTATE key set to : {updatePermissions}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : NETWORKLICENSEPATH");
                try
                {
                    string value = session["NETWORKLICENSEPATH"];
                    if (!string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(value.Trim()))
                    {
                        {
                            dockConfig.NetworkLicensePath = value;
                            session.Log($"TOOlS4BIM DOCK : NETWORKLICENSEPATH key set to : {value}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings set error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }

            // A config is returned whatever failed. Keys that did not parse keep their defaults.
            return dockConfig;
        }

        /// <summary>
        /// Accepts "true"/"false" and integers, where only 1 means true. For example "1" gives
        /// true, "2" or "yes" give false. A missing or blank value gives false.
        /// </summary>
        public static bool GetBoolValueFromSession(Session session, string propertyId)
        {
            // Default result. It is returned for a missing, blank or unparsable value, and when
            // the lookup throws.
            bool boolValue = false;
            session.Log($"TOOlS4BIM DOCK : Parsing installer key : {propertyId}");
            try
            {
                string value = session[propertyId];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // When this fails, TryParse has already set boolValue to false, so an
                    // unmatched number below still returns false.
                    if (bool.TryParse(value, out boolValue))
                    {
                        session.Log($"TOOlS4BIM DOCK : {propertyId} key set to : {boolValue}");
                    }
                    else
                    {
                        if (int.TryParse(value, out int valueInt))
                        {
                            // Integer path: "1" or " 1 " give true, while "0", "-1" or "2" give
                            // false. This result is not logged, unlike the bool path.
                            boolValue = valueInt == 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed lookup is logged here and gives false.
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key {propertyId} get error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }
            return boolValue;
        }

        /// <summary>
        /// Unlike GetBoolValueFromSession, numeric values such as "1" are not accepted here and
        /// give false.
        /// </summary>
        public static bool GetBoolValueFromCustomActionDataByPropertyId(Session session, string propertyId)
        {
            bool boolValue = false;

            session.Log($"TOOlS4BIM DOCK : Parsing installer key : {propertyId}");
            try
            {
                // Reads session.CustomActionData, not a passed-in data object, so this works only
                // in a deferred action.
                string value = session.CustomActionData[propertyId];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (bool.TryParse(value, out boolValue))
                    {
                        session.Log($"TOOlS4BIM DOCK : {propertyId} key set to : {boolValue}");
                    }
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key {propertyId} get error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }
            // Returns true only for a text value that bool.TryParse reads as true.
            return boolValue;
        }
    }
}
