/*
 * Gives installer tests a clean, isolated machine state. Each test object gets a fresh temporary
 * work folder, and the setup's registry keys (in both the user and machine hives) and its
 * application-data folders are wiped before the test starts and again on Dispose. Tests create
 * sessions that all write to one shared log, look up the dock registry key and the tool folders,
 * and build tool packages by running wixl in the work folder. Parallel test runs are turned off
 * for the whole assembly because every test touches the same registry keys and folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using GarbeBex.T4RDock.Models;
using Microsoft.Win32;
using WixToolset.Dtf.WindowsInstaller;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarbeBex.Tests
{
    /// <summary>
    /// The app description that the test tool packages carry: this assembly is the tool.
    /// </summary>
    public class SampleToolApp : SmartRevitAppBase
    {
        public SampleToolApp()
        {
            AppGUID = "5A0C1E0B-0F5D-4D8C-9C39-1B2D3E4F5A6B";
            AppName = "Sample Tool";
            Version = "1.2.3";
        }
    }

    /// <summary>
    /// Plays Windows Installer's part for a test, and removes the registry keys and folders that
    /// the setup makes, before and after each test.
    /// </summary>
    public abstract class SetupHost : IDisposable
    {
        /// <summary>
        /// Every session made by NewSession writes to this one writer, so a test can inspect all
        /// session output in one place.
        /// </summary>
        protected readonly StringWriter Log = new StringWriter();
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test object gets its own
        /// folder name.
        /// </summary>
        protected readonly string WorkFolder = Path.Combine(Path.GetTempPath(), "GarbeBexTests-" + Guid.NewGuid().ToString("N"));

        protected SetupHost()
        {
            // Wiping first means leftovers from an aborted earlier run cannot affect this test.
            RemoveSetupTraces();
            Directory.CreateDirectory(WorkFolder);
        }

        protected Session NewSession(string customActionData = "")
        {
            return new Session(new CustomActionData(customActionData), Log);
        }

        protected static RegistryKey DockKey(RegistryHive hive)
        {
            // OpenSubKey returns null when the key is absent, so tests can check whether setup
            // created it.
            return RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(@"Software\GarbeBex\T4RDock\2024\Dock");
        }

        protected static string ToolsFolder(bool programData)
        {
            // True selects the machine-wide folder; false selects the roaming user folder.
            return Path.Combine(Environment.GetFolderPath(programData ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData), "GarbeBex", "T4RDock", "Tools", "2024");
        }

        /// <summary>
        /// Builds a tool package with wixl from Data/Tool.wxs: the manifest and this assembly.
        /// </summary>
        protected string BuildToolMsi(string productName, string version, string manifest = "Tool.addin")
        {
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            string package = Path.Combine(WorkFolder, productName.Replace(" ", "") + ".msi");
            // wixl runs with WorkFolder as its working directory, so the inputs are copied there
            // to be found by bare name. Overwrite is on so several builds in one test can reuse
            // the copies.
            foreach (string file in new[] { Path.Combine(data, "Tool.wxs"), Path.Combine(data, "Tool.addin"), typeof(SetupHost).Assembly.Location })
            {
                File.Copy(file, Path.Combine(WorkFolder, Path.GetFileName(file)), true);
            }
            // Spaces are removed only from the file name; the quoted Name define keeps them. For
            // example, "Sample Tool" builds SampleTool.msi with Name=Sample Tool.
            var wixl = Process.Start(new ProcessStartInfo("wixl", $"-D \"Name={productName}\" -D Version={version} -D Manifest={manifest} -D Assembly=GarbeBex.Tests.dll -o \"{package}\" Tool.wxs")
            {
                UseShellExecute = false,
                WorkingDirectory = WorkFolder,
            });
            wixl.WaitForExit();
            // A failed build stops the test here, rather than later on a missing package.
            Assert.Equal(0, wixl.ExitCode);
            return package;
        }

        private static void RemoveSetupTraces()
        {
            foreach (var hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                // Passing false makes deleting a key that does not exist a no-op.
                RegistryKey.OpenBaseKey(hive, RegistryView.Default).DeleteSubKeyTree(@"Software\GarbeBex", false);
            }
            foreach (var folder in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.CommonApplicationData })
            {
                string path = Path.Combine(Environment.GetFolderPath(folder), "GarbeBex");
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
        }

        public void Dispose()
        {
            RemoveSetupTraces();
            Directory.Delete(WorkFolder, true);
        }
    }
}
