/*
 * Loads and saves dock settings between the static SettingsModel and the Windows registry. Every
 * value lives under a Dock subkey that GetDockSettingsKey reaches by walking Software, owner,
 * launcher and version subkeys. The hive is either the current-user default, the one
 * SettingsModel.GetRegistryHive picks, or LocalMachine for the machine-wide
 * InstallAppsInProgramData flag. Typed read helpers fall back to the model's current value when a
 * key or value is missing or unreadable, so RetrieveOptionsFromRegister leaves defaults in place.
 * Writes store every value as a string, with booleans as "True" or "False", which is the form the
 * readers expect.
 */
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Utils;
using GarbeBex.MsiAppInstaller.Models;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using WixToolset.Dtf.WindowsInstaller;

namespace GarbeBex.MsiAppInstaller.Controllers {
    public class OptionsController {
        public static void RetrieveOptionsFromRegister(Session session = null) {
            // The LocalMachine value is read first, so it becomes the baseline that the user-level
            // read below may only raise from false to true.
            SettingsModel.InstallAppsInProgramData = RetrieveBoolValue(GetDockSettingsKey(false, RegistryHive.LocalMachine, null), "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData);
            session?.Log($"TOOlS4BIM DOCK : Extracted from local machine registry settings for Local Machine : {SettingsModel.InstallAppsInProgramData}");
            
            // One key serves all the following reads; if it is null, each helper just returns the
            // default passed in.
            var key = GetDockSettingsKey(false, registryHive: SettingsModel.GetRegistryHive());
            SettingsModel.RunDockOnRevitStartup = RetrieveBoolValue(key, "DockDefaultVisible", SettingsModel.RunDockOnRevitStartup);
            SettingsModel.UseNetworkLicences = RetrieveBoolValue(key, "UseNetworkLicences", SettingsModel.UseNetworkLicences);
            // Registry value names differ from the model property names here;
            // SetHolixaToolsUpdateValue and SetHolixaToolsPathValue write the same registry names,
            // so keep them in step.
            SettingsModel.UpdateRegistryEntryForValrizoTools = RetrieveBoolValue(key, "UpdateRegistryEntryForHolixaTools", SettingsModel.UpdateRegistryEntryForValrizoTools);
            SettingsModel.UpdateRegistryEntryForValrizoToolsPath = RetrieveStringValue(key, "UpdateRegistryEntryForHolixaToolsPath", SettingsModel.UpdateRegistryEntryForValrizoToolsPath);

            //try get local installation setting for user
            session?.Log($"TOOlS4BIM DOCK : Before extracting from user settings for Local Machine : {SettingsModel.InstallAppsInProgramData}");
            // The user-level copy is read with the machine value as default, so a missing user
            // value yields the machine value.
            bool fromLocalSettings = RetrieveBoolValue(key, "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData, session);
            session?.Log($"TOOlS4BIM DOCK : Extracted from user registry settings for Local Machine : {fromLocalSettings}");
            // Only a true user value is applied: with machine True and user False,
            // fromLocalSettings is False and the machine True stays.
            if (fromLocalSettings) {
                SettingsModel.InstallAppsInProgramData = fromLocalSettings;
            }
            SettingsModel.StoreTabVisible = RetrieveBoolValue(key, "StoreTabVisible", SettingsModel.StoreTabVisible);
            // A present but unparsable name keeps the current setting, as traced in
            // RetrieveEnumValue.
            SettingsModel.UpdateActionSetting = RetrieveEnumValue(key, "UpdateSettings", SettingsModel.UpdateActionSetting);
        }

        /// <summary>
        /// Reads just the machine-wide flag, leaving the model unchanged if the key can't be opened
        /// or any step throws.
        /// </summary>
        private static void RetrieveOptionsFromRegisterForLocalMachine() {
            try {
                var key = GetDockSettingsKey(false, RegistryHive.LocalMachine);
                if (key != null) {
                    SettingsModel.InstallAppsInProgramData = RetrieveBoolValue(key, "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData);
                }
            } catch {
            }
        }

        /// <summary>
        /// Returns true only for the exact string "True", as written by bool.ToString(); "False",
        /// "true" or "1" give false. A missing value, or one literally equal to the "NotFound"
        /// sentinel, returns defaultValue. A non-string value such as a DWORD makes the cast throw,
        /// and the catch turns that into defaultValue.
        /// </summary>
        private static bool RetrieveBoolValue(RegistryKey baseKey, string keyName, bool defaultValue, Session session = null) {
            try {
                if (baseKey != null) {
                    session?.Log("TOOlS4BIM DOCK : Extracting value from " + baseKey.Name + " for key " + keyName);
                    string stringValue = (string)baseKey.GetValue(keyName, "NotFound");
                    session?.Log("TOOlS4BIM DOCK : Extracted value for " + keyName + " : " + stringValue);
                    if (stringValue != "NotFound") {
                        return stringValue == "True";
                    } else {
                        return defaultValue;
                    }
                }
                session?.Log("TOOlS4BIM DOCK :basekey is null");
            } catch {

            }
            return defaultValue;
        }
        /// <summary>
        /// Same sentinel and fallback rules as RetrieveBoolValue, but returns the stored string
        /// unchanged, including an empty string.
        /// </summary>
        private static string RetrieveStringValue(RegistryKey baseKey, string keyName, string defaultValue, Session session = null) {
            try {
                if (baseKey != null) {
                    session?.Log("TOOlS4BIM DOCK : Extracting value from " + baseKey.Name + " for key " + keyName);
                    string stringValue = (string)baseKey.GetValue(keyName, "NotFound");
                    session?.Log("TOOlS4BIM DOCK : Extracted value for " + keyName + " : " + stringValue);
                    if (stringValue != "NotFound") {
                        return stringValue;
                    } else {
                        return defaultValue;
                    }
                }
                session?.Log("TOOlS4BIM DOCK :basekey is null");
            } catch {

            }
            return defaultValue;
        }

        /// <summary>
        /// Parses the stored name with Enum.TryParse, which is case-sensitive here and also accepts
        /// numeric strings such as "2". A present but unparsable value skips both inner returns and
        /// reaches the final defaultValue.
        /// </summary>
        private static UpdateAction RetrieveEnumValue(RegistryKey baseKey, string keyName, UpdateAction defaultValue) {
            try {
                if (baseKey != null) {
                    string stringValue = (string)baseKey.GetValue(keyName, "NotFound");
                    if (stringValue != "NotFound") {
                        if (Enum.TryParse(stringValue, out UpdateAction updateAction)) {
                            return updateAction;
                        }
                    } else {
                        return defaultValue;
                    }
                }
            }
            catch {

            }
            return defaultValue;
        }

        /// <summary>
        /// Persists the per-hive settings, then the machine-wide flag; the HolixaTools values are
        /// not written here and rely on their own setters.
        /// </summary>
        public static void WriteOptionsToRegister() {
            try {
                // If this key can't be opened, the first CreateUpdateValueKey throws on null and
                // the catch ends the method, so the LocalMachine write is skipped too.
                var key = GetDockSettingsKey(true, registryHive: SettingsModel.GetRegistryHive());
                CreateUpdateValueKey(key, "DockDefaultVisible", SettingsModel.RunDockOnRevitStartup.ToString());
                CreateUpdateValueKey(key, "UseNetworkLicences", SettingsModel.UseNetworkLicences.ToString());
                CreateUpdateValueKey(key, "StoreTabVisible", SettingsModel.StoreTabVisible.ToString());
                CreateUpdateValueKey(key, "UpdateSettings", SettingsModel.UpdateActionSetting.ToString());
                // Opening LocalMachine for writing normally needs elevation; a null key here just
                // skips the flag.
                key = GetDockSettingsKey(true, RegistryHive.LocalMachine);
                if (key != null) {
                    CreateUpdateValueKey(key, "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData.ToString());
                }
            } catch {

            }
        }

        /// <summary>
        /// Sets InstallAppsInProgramData for LocalMachine
        /// </summary>
        public static bool SetInstallAppsInProgramData(bool value, Session session) {
            // Stays false unless the LocalMachine key opened and the write returned without
            // throwing.
            bool result = false;
            try {
                session.Log($"TOOlS4BIM DOCK : Settings for local machine is set to : {SettingsModel.InstallAppsInProgramData}");
                try {
                    session.Log($"TOOlS4BIM DOCK : Setting for local machine");
                    var key = GetDockSettingsKey(true, RegistryHive.LocalMachine, session);
                    if (key != null) {
                        CreateUpdateValueKey(key, "InstallAppsInProgramData", value.ToString());
                        result = true;
                    } else {
                        session?.Log("TOOlS4BIM DOCK : SetInstallAppsInProgramData : Could not access LocalMachine registry. In order to change this settings - Administrator rights are required and installation must be \"Run As Administrator\".");
                    }
                }
                catch {

                }
            } catch {
            }
            return result;
        }
        /// <summary>
        /// Gets the Register Key for given Current User and Revit Version
        /// </summary>
        /// <returns>The register key for current user and revit version</returns>
        public static RegistryKey GetDockSettingsKey(bool writable, RegistryHive registryHive = RegistryHive.CurrentUser, Session session = null) {
            // Builds the path hive\Software\Owner\LauncherName\CurrentRevitVersion\Dock from the
            // RegistyConstants and AppInstallConstants values, creating any missing level. The
            // using declarations dispose each intermediate key when the method returns; only the
            // returned Dock key stays open and belongs to the caller. Any failure yields null.
            try {
                using var baseKey = GetBaseRegisterKey(registryHive);
                if (baseKey != null) {
                    using var softwareKey = RetrieveCreateRegisterKey(baseKey, RegistyConstants.Software, writable, session);
                    if (softwareKey != null) {
                        using var ownerKey = RetrieveCreateRegisterKey(softwareKey, RegistyConstants.Owner, writable, session);
                        if (ownerKey != null) {
                            using var productKey = RetrieveCreateRegisterKey(ownerKey, RegistyConstants.LauncherName, writable, session);
                            if (productKey != null) {
                                using var versionKey = RetrieveCreateRegisterKey(productKey, AppInstallConstants.CurrentRevitVersion, writable, session);
                                if (versionKey != null) {
                                    // The writable flag only governs subkeys that already exist;
                                    // newly created ones come back writable, as
                                    // RetrieveCreateRegisterKey shows.
                                    return RetrieveCreateRegisterKey(versionKey, "Dock", writable, session);
                                } else {
                                    session?.Log("TOOlS4BIM DOCK: Dock " + AppInstallConstants.CurrentRevitVersion + " registry key not found");
                                }
                            } else {
                                session?.Log("TOOlS4BIM DOCK: Dock registry key not found");
                            }
                        } else {
                            session?.Log("TOOlS4BIM DOCK: Vendor registry key not found");
                        }
                    } else {
                        session?.Log("TOOlS4BIM DOCK: Software registry key not found");
                    }
                } else {
                    session?.Log("TOOlS4BIM DOCK: Base registry key not found");
                }
            } catch {

            }
            return null;
        }

        /// <summary>
        /// Uses the default CurrentUser hive, not SettingsModel.GetRegistryHive(), and stores
        /// date.ToString() in the current culture's format, which GetLattestNewsDate parses back
        /// with the same culture.
        /// </summary>
        public static void SetLattestNewsDate(DateTime date) {
            try {
                var key = GetDockSettingsKey(true);
                CreateUpdateValueKey(key, "LastNewsDate", date.ToString());
            } catch {

            }
        }

        /// <summary>
        /// Returns DateTime.Now when the key, the value or the parse fails, so callers get the
        /// current time rather than an error.
        /// </summary>
        public static DateTime GetLattestNewsDate() {
            try {
                var key = GetDockSettingsKey(true);
                if (DateTime.TryParse(RegistryUtils.RetrieveRegisterValue(key, "LastNewsDate"), out DateTime date)) {
                    return date;
                }
            } catch {

            }
            return DateTime.Now;
        }

        /// <summary>
        /// Wrapped in try, so a missing key or a denied write is silently ignored.
        /// </summary>
        public static void SetUseNetwork(bool useNetwork) {
            try {
                var key = GetDockSettingsKey(true, registryHive: SettingsModel.GetRegistryHive());
                CreateUpdateValueKey(key, "UseNetworkLicences", useNetwork.ToString());
            } catch {

            }
        }
        /// <summary>
        /// Unlike SetUseNetwork, these setters have no try block: a null key gives a
        /// NullReferenceException and a denied write an exception, both reaching the caller.
        /// </summary>
        public static void SetStoreTabVisible(bool value) {
            var key = GetDockSettingsKey(true, registryHive: SettingsModel.GetRegistryHive());
            CreateUpdateValueKey(key, "StoreTabVisible", value.ToString());
        }
        public static void SetUpdatePermissions(string value) {
            var key = GetDockSettingsKey(true, registryHive: SettingsModel.GetRegistryHive());
            CreateUpdateValueKey(key, "UpdateSettings", value);
        }
        public static void SetDockDefaultVisible(bool value) {
            var key = GetDockSettingsKey(true, registryHive: SettingsModel.GetRegistryHive());
            CreateUpdateValueKey(key, "DockDefaultVisible", value.ToString());
        }

        public static void SetHolixaToolsUpdateValue(bool value) {
            var key = GetDockSettingsKey(true, registryHive: SettingsModel.GetRegistryHive());
            CreateUpdateValueKey(key, "UpdateRegistryEntryForHolixaTools", value.ToString());
        }

        /// <summary>
        /// value.ToString() throws on null, so callers must pass a string.
        /// </summary>
        public static void SetHolixaToolsPathValue(string value) {
            var key = GetDockSettingsKey(true, registryHive: SettingsModel.GetRegistryHive());
            CreateUpdateValueKey(key, "UpdateRegistryEntryForHolixaToolsPath", value.ToString());
        }
        /// <summary>
        /// Opens keyName with the requested access, or creates it when absent; CreateSubKey returns
        /// a writable key and adds the subkey even when writable is false, so pure reads can add
        /// empty keys. Errors, such as lacking rights on LocalMachine, are logged with message and
        /// stack trace and return null.
        /// </summary>
        private static RegistryKey RetrieveCreateRegisterKey(RegistryKey baseKey, string keyName, bool writable, Session session = null) {
            try {
                RegistryKey key = baseKey.OpenSubKey(keyName, writable);
                session?.Log($"TOOlS4BIM DOCK : Registry key {keyName} was found : {key != null}");
                if (key != null) {
                    return key;
                } else {
                    return baseKey.CreateSubKey(keyName);
                }
            } catch (Exception ex) {
                session?.Log("ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key " + keyName + " access error:\n" + ex.Message + ".\nStack trace:\n" + ex.StackTrace);
            }
            return null;
        }
        private static RegistryKey GetBaseRegisterKey(RegistryHive registryHive = RegistryHive.CurrentUser) {
            try {
                // The exact string "64-bit" selects the 64-bit registry view so that a 32-bit
                // process still reaches the 64-bit keys; any other value uses the process's
                // default view.
                if (SettingsModel.RevitBitVersion == "64-bit") {
                    return RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
                } else {
                    return RegistryKey.OpenBaseKey(registryHive, RegistryView.Default);
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// SetValue with a string stores a REG_SZ value, matching the readers' string casts;
        /// baseKey must not be null.
        /// </summary>
        public static void CreateUpdateValueKey(RegistryKey baseKey, string keyName, string value) {
            baseKey.SetValue(keyName, value);
        }
    }
}
