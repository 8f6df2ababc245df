/*
 * Tests the dock-settings side of the setup: the SetDockSettings custom action, reading installer
 * properties into DockConfig, storing the licence server address, and round trips of options
 * through the dock's registry key. Each test builds sessions through NewSession from the SetupHost
 * base and checks results through DockKey, ToolsFolder and Log. SettingsModel's properties are
 * static and shared between tests, so each test first sets the ones its assertions depend on.
 */
using System;
using System.IO;
using AcDockLicensing;
using GarbeBex.MsiAppInstaller;
using GarbeBex.MsiAppInstaller.Controllers;
using GarbeBex.MsiAppInstaller.Models;
using Microsoft.Win32;
using Xunit;

namespace GarbeBex.Tests
{
    public class SettingsTests : SetupHost
    {
        [Fact]
        public void SettingsAction_WritesTheRegistryValuesAndRemovesTheCachedXmlFiles()
        {
            Directory.CreateDirectory(ToolsFolder(false));
            // Of the two files in the tools folder, the test expects only the XML one to be
            // deleted.
            File.WriteAllText(Path.Combine(ToolsFolder(false), "Apps.xml"), "<Apps />");
            File.WriteAllText(Path.Combine(ToolsFolder(false), "Keep.txt"), "");
            // The update value is given in lower case as "auto", and the test expects it stored as
            // "Auto".
            var session = NewSession("STARTDOCKONREVITSTARTUP=False;UPDATESTATE=auto;STORETABVISIBILITY=False");

            Assert.Equal(WixToolset.Dtf.WindowsInstaller.ActionResult.Success, CustomActions.SetDockSettings(session));

            var user = DockKey(RegistryHive.CurrentUser);
            Assert.Equal("False", user.GetValue("DockDefaultVisible"));
            Assert.Equal("False", user.GetValue("StoreTabVisible"));
            Assert.Equal("Auto", user.GetValue("UpdateSettings"));
            // Unlike the other values, InstallAppsInProgramData is expected under the machine
            // hive, not the user's.
            Assert.Equal("False", DockKey(RegistryHive.LocalMachine).GetValue("InstallAppsInProgramData"));
            Assert.False(File.Exists(Path.Combine(ToolsFolder(false), "Apps.xml")));
            Assert.True(File.Exists(Path.Combine(ToolsFolder(false), "Keep.txt")));
        }

        [Fact]
        public void SessionProperties_AreParsedKeyByKey_AndABadValueKeepsTheDefault()
        {
            var session = NewSession();
            session["STARTDOCKONREVITSTARTUP"] = "False";
            // The test expects "hidden" to count as neither true nor false, so StoreTabVisibility
            // keeps its default of true. It expects "DISALLOW" in capitals to still give Disallow,
            // and a path of only spaces to read as null.
            session["STORETABVISIBILITY"] = "hidden";
            session["UPDATESTATE"] = "DISALLOW";
            session["NETWORKLICENSEPATH"] = "   ";

            var config = DockConfig.CreateFromWixSession(session);

            Assert.False(config.StartDockOnRevitStartup);
            Assert.True(config.StoreTabVisibility);
            Assert.Equal(UpdateAction.Disallow, config.UpdateSettings);
            Assert.Null(config.NetworkLicensePath);
        }

        [Fact]
        public void ValidLicenceServer_IsStoredAndSwitchesNetworkLicencesOn()
        {
            SettingsModel.InstallAppsInProgramData = false;
            // An absolute https address with a port; the test expects it written unchanged to the
            // shared store file and UseNetworkLicences set to "True".
            var config = new DockConfig { NetworkLicensePath = "https://licences.test:5093/" };

            config.SetNetworkLicensePathAndRegister(NewSession());

            Assert.Equal("https://licences.test:5093/", File.ReadAllText(DistributorRepository.DistributorFile));
            Assert.True(Directory.Exists(SpAgentDecorator.UserStoreFolder));
            Assert.Equal("True", DockKey(RegistryHive.CurrentUser).GetValue("UseNetworkLicences"));
        }

        [Fact]
        public void InvalidLicenceServer_StoresNothingAndLeavesNetworkLicencesAlone()
        {
            SettingsModel.InstallAppsInProgramData = false;
            // Sets the flag to false first so that the check below can show the rejected address
            // left it untouched.
            OptionsController.SetUseNetwork(false);
            // The ftp scheme is neither http nor https, so the test expects the address to be
            // rejected and logged as invalid.
            var config = new DockConfig { NetworkLicensePath = "ftp://licences.test" };

            config.SetNetworkLicensePathAndRegister(NewSession());

            Assert.False(File.Exists(DistributorRepository.DistributorFile));
            Assert.Equal("False", DockKey(RegistryHive.CurrentUser).GetValue("UseNetworkLicences"));
            Assert.Contains("is invalid", Log.ToString());
        }

        [Fact]
        public void Options_WrittenToTheRegistry_AreReadBack()
        {
            SettingsModel.InstallAppsInProgramData = false;
            SettingsModel.RunDockOnRevitStartup = false;
            SettingsModel.UseNetworkLicences = true;
            SettingsModel.StoreTabVisible = false;
            SettingsModel.UpdateActionSetting = UpdateAction.Auto;
            // After writing, every in-memory value is flipped, so the read-back can only pass by
            // taking each value from the registry.
            OptionsController.WriteOptionsToRegister();
            OptionsController.SetHolixaToolsUpdateValue(true);
            OptionsController.SetHolixaToolsPathValue("/tools/path");
            var newsDate = new DateTime(2026, 3, 4, 5, 6, 7);
            OptionsController.SetLattestNewsDate(newsDate);
            SettingsModel.RunDockOnRevitStartup = true;
            SettingsModel.UseNetworkLicences = false;
            SettingsModel.StoreTabVisible = true;
            SettingsModel.UpdateActionSetting = UpdateAction.Allow;

            OptionsController.RetrieveOptionsFromRegister(NewSession());

            Assert.False(SettingsModel.RunDockOnRevitStartup);
            Assert.True(SettingsModel.UseNetworkLicences);
            Assert.False(SettingsModel.StoreTabVisible);
            Assert.Equal(UpdateAction.Auto, SettingsModel.UpdateActionSetting);
            Assert.True(SettingsModel.UpdateRegistryEntryForValrizoTools);
            Assert.Equal("/tools/path", SettingsModel.UpdateRegistryEntryForValrizoToolsPath);
            Assert.Equal(newsDate, OptionsController.GetLattestNewsDate());
        }

        [Fact]
        public void UserOptions_CanOnlySwitchProgramDataInstallsOn_AndAnUnknownUpdateSettingKeepsTheCurrentOne()
        {
            SettingsModel.InstallAppsInProgramData = false;
            OptionsController.SetInstallAppsInProgramData(false, NewSession());
            // The user key is set to "True" directly, although the option was just written as
            // false.
            OptionsController.GetDockSettingsKey(true).SetValue("InstallAppsInProgramData", "True");
            // "Sometimes" matches no update action, so the test expects the current Disallow to
            // survive the read.
            OptionsController.SetUpdatePermissions("Sometimes");
            SettingsModel.UpdateActionSetting = UpdateAction.Disallow;

            OptionsController.RetrieveOptionsFromRegister();

            Assert.True(SettingsModel.InstallAppsInProgramData);
            Assert.Equal(UpdateAction.Disallow, SettingsModel.UpdateActionSetting);

            OptionsController.SetInstallAppsInProgramData(true, NewSession());
            // With the option already on, a "False" in the key is expected to leave it on: the
            // stored value can switch program-data installs on but not off.
            OptionsController.GetDockSettingsKey(true).SetValue("InstallAppsInProgramData", "False");
            SettingsModel.InstallAppsInProgramData = false;

            OptionsController.RetrieveOptionsFromRegister();

            Assert.True(SettingsModel.InstallAppsInProgramData);
            // Resets the shared static so that later tests do not start with program-data installs
            // on.
            SettingsModel.InstallAppsInProgramData = false;
        }

        [Fact]
        public void YesNoProperties_OnlyTheSessionTakesOne_AndYesOrTwoAreFalse()
        {
            // CustomActionData holds A=True and B=1, while the session properties are A=1, B=yes
            // and C=2. Going by the test's name and asserts, session values count "1" as true but
            // not "yes" or "2". The CustomActionData reader is expected to take "True" as true but
            // "1" as false.
            var session = NewSession("A=True;B=1");
            session["A"] = "1";
            session["B"] = "yes";
            session["C"] = "2";

            Assert.True(DockConfig.GetBoolValueFromSession(session, "A"));
            Assert.False(DockConfig.GetBoolValueFromSession(session, "B"));
            Assert.False(DockConfig.GetBoolValueFromSession(session, "C"));
            Assert.True(DockConfig.GetBoolValueFromCustomActionDataByPropertyId(session, "A"));
            Assert.False(DockConfig.GetBoolValueFromCustomActionDataByPropertyId(session, "B"));
        }
    }
}
