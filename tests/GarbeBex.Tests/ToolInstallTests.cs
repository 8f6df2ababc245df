/*
 * xUnit tests that drive the tool installer end to end and then check files, registry values and
 * log text. Each test builds tool packages with BuildToolMsi, runs one installer entry point with
 * a session from NewSession, or with none, and then reads what that run left behind. Registry
 * checks go through AppKey, which looks under the Apps subkey of DockKey for the current user.
 * Log.ToString() is passed as the assertion message in several places, so a failing check prints
 * the install log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GarbeBex.MsiAppInstaller;
using GarbeBex.MsiAppInstaller.Services;
using GarbeBex.T4RDock.Models;
using Microsoft.Win32;
using WixToolset.Dtf.WindowsInstaller;
using Xunit;

namespace GarbeBex.Tests
{
    public class ToolInstallTests : SetupHost
    {
        /// <summary>
        /// Gives null both when the dock key is absent, through the ?. operator, and when the app
        /// subkey is absent, since OpenSubKey returns null there; tests can therefore use
        /// Assert.Null to show that a tool was never registered.
        /// </summary>
        private static RegistryKey AppKey(string name)
        {
            return DockKey(RegistryHive.CurrentUser)?.OpenSubKey(@"Apps\" + name);
        }

        [Fact]
        public void InstallAction_InstallsTheToolsOfTheSetupConfigurationBesideTheInstaller()
        {
            BuildToolMsi("Sample Tool 2024", "1.2.3");
            File.Copy(Path.Combine("Data", "Setup.xml"), Path.Combine(WorkFolder, "Setup.xml"));
            // Setup.xml sits in WorkFolder beside the T4RDock.msi named in OriginalDatabase, which
            // is where this test expects the action to find the setup configuration.
            var session = NewSession("OriginalDatabase=" + Path.Combine(WorkFolder, "T4RDock.msi"));

            Assert.Equal(ActionResult.Success, CustomActions.InstallAdditionalApps(session));

            // The expected path nests tool name, version, Program Files and the package's own
            // name, "Sample Tool 2024", while the registry key uses "Sample Tool".
            Assert.True(File.Exists(Path.Combine(ToolsFolder(false), "Sample Tool", "1.2.3", "Program Files", "Sample Tool 2024", "Tool.addin")), Log.ToString());
            var app = AppKey("Sample Tool");
            Assert.True(app != null, Log.ToString());
            // VersionHash must equal the product version passed to BuildToolMsi.
            Assert.Equal("1.2.3", app.GetValue("VersionHash"));
            Assert.Equal("Sample Product", app.GetValue("Product"));
            Assert.Equal(new[] { "Sample Group" }, (string[])app.GetValue("ProductGroups"));
            Assert.Equal("Free", app.GetValue("AppCommerceType"));
            Assert.Equal("5A0C1E0B-0F5D-4D8C-9C39-1B2D3E4F5A6B", app.GetValue("Guid"));
            // The setup file lists the tool in both visibility lists; its entry sets neither.
            Assert.Equal("True", app.GetValue("IsVisibleInAppWindow"));
            Assert.Equal("True", app.GetValue("CreateRevitToolbar"));
            // The listed tool whose file is missing is skipped.
            Assert.Null(AppKey("Missing Tool"));
            Assert.Contains("Installing Sample Tool... 1//1", Log.ToString());
        }

        [Fact]
        public void SetupConfigurationWithoutASession_StillInstallsTheTools()
        {
            BuildToolMsi("Sample Tool 2024", "1.2.3");
            File.Copy(Path.Combine("Data", "Setup.xml"), Path.Combine(WorkFolder, "Setup.xml"));

            // A null session, as the test name says, must still register the tools listed in the
            // setup file.
            AppInstallerFromConfig.InstallAppsFromMsiFilesInFolder(null, WorkFolder, false);

            Assert.Equal("Sample Product", AppKey("Sample Tool")?.GetValue("Product"));
        }

        [Fact]
        public void InstallAppsFromFolder_RegistersEachPackageWithAManifest()
        {
            string tool = BuildToolMsi("Sample Tool 2024", "1.2.3");
            // The manifest's content is copied under a .txt name, so the second package ships no
            // addin file.
            File.Copy(Path.Combine("Data", "Tool.addin"), Path.Combine(WorkFolder, "Tool.txt"));
            string noManifest = BuildToolMsi("Bare Tool", "2.0.0", "Tool.txt");

            AppInstallerFromConfig.InstallAppsFromFolder(NewSession(), new[] { tool, noManifest });

            var app = AppKey("Sample Tool");
            Assert.True(app != null, Log.ToString());
            Assert.Equal("1.2.3", app.GetValue("VersionHash"));
            // Without a setup file, Product falls back to the tool's name rather than a product
            // from Setup.xml.
            Assert.Equal("Sample Tool", app.GetValue("Product"));
            Assert.Equal("Free", app.GetValue("AppCommerceType"));
            Assert.Equal("True", app.GetValue("IsVisibleInAppWindow"));
            // Unlike the setup-file test, nothing here asks for a toolbar, so False is expected.
            Assert.Equal("False", app.GetValue("CreateRevitToolbar"));
            // The package without a manifest still gets its version folder but, per the next
            // check, no registry key.
            Assert.True(Directory.Exists(Path.Combine(ToolsFolder(false), "Bare Tool", "2.0.0")));
            Assert.Null(AppKey("Bare Tool"));
            Assert.Contains("'addin' file was not found", Log.ToString());
        }

        [Fact]
        public void PackageProperties_AreReadFromTheMsi_AndAFileThatIsNoMsiThrows()
        {
            string tool = BuildToolMsi("Sample Tool 2024", "1.2.3");

            Assert.Equal("Sample Tool 2024", AppInstallerFromConfig.GetAppName(tool));
            Assert.Equal("1.2.3", AppInstallerFromConfig.GetProductVersion(tool));
            // Assert.Throws matches the exact exception type, so a non-MSI file and a missing file
            // must both end in InvalidOperationException and not in a subtype.
            Assert.Throws<InvalidOperationException>(() => AppInstallerFromConfig.GetAppName(Path.Combine("Data", "Tool.addin")));
            Assert.Throws<InvalidOperationException>(() => AppInstallerFromConfig.GetProductVersion(Path.Combine(WorkFolder, "none.msi")));
        }

        [Fact]
        public void InstallerNameWithFewerThanFourKeys_InstallsNothing()
        {
            AppInstallerFromConfig.InstallAppsFromMsiFileName(NewSession(), "T4RDock_Setup.msi");

            Assert.Contains("No key found in installer name", Log.ToString());
            // Nothing may be written at all: even the dock key must be absent.
            Assert.Null(DockKey(RegistryHive.CurrentUser));
        }

        [Fact]
        public async Task StoreApps_AreDownloadedWithTheDockHeadersAndInstalled()
        {
            byte[] package = File.ReadAllBytes(BuildToolMsi("Sample Tool 2024", "1.2.3"));
            // Port 0 lets the OS pick a free port; the listener is stopped right away so that
            // HttpListener can claim that port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string address = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            var store = new HttpListener();
            store.Prefixes.Add(address);
            store.Start();
            // Serves exactly one request, since GetContext blocks until it arrives, and returns
            // that request's RevitVersion header for the assertion below.
            var served = Task.Run(() =>
            {
                var context = store.GetContext();
                context.Response.OutputStream.Write(package, 0, package.Length);
                context.Response.Close();
                return context.Request.Headers["RevitVersion"];
            });
            var session = NewSession();
            // The store's product list needs the vendor theme (WPF); here it only hands over the session.
            AppInstallerFromConfig.InstallAppsFromMsiFileName(session, "Sample_Store_Product_Keys.msi");
            // The HttpListener prefix matches every path below it, so the SampleTool.msi path only
            // needs to start with the address.
            var app = new AppModel { Name = "Sample Tool", InstallerUrl = address + "SampleTool.msi", VersionHash = "1.2.3" };
            app.BelongsToProducts.Add("Store Product");

            try
            {
                AppInstallerFromConfig.DownloadAndInstallApps(new List<AppModel> { app }, session);
            }
            finally
            {
                store.Stop();
                // TempInstallLocation is never set by the test, so the delete relies on
                // DownloadAndInstallApps having filled it in.
                Directory.Delete(Path.GetDirectoryName(app.TempInstallLocation), true);
            }

            // Awaited only after Stop; if no request ever arrived, the blocked GetContext fails
            // and the await rethrows that failure.
            Assert.Equal("2024", await served);
            // The Product value comes from the app's BelongsToProducts entry, "Store Product".
            Assert.Equal("Store Product", AppKey("Sample Tool")?.GetValue("Product"));
            Assert.Contains("Downloading Sample Tool", Log.ToString());
        }
    }
}
