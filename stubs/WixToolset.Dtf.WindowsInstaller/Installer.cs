// Stand-in for Windows Installer, which these machines lack: it carries out the one install that
// the setup asks for, the administrative install, with msiextract from Debian's msitools.
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace WixToolset.Dtf.WindowsInstaller
{
    public static class Installer
    {
        /// <summary>
        /// commandLine holds PROPERTY=value pairs; ACTION=ADMIN lays the package's files out under
        /// TARGETDIR. A package that cannot be opened fails the install, as in Windows Installer.
        /// </summary>
        public static void InstallProduct(string packagePath, string commandLine)
        {
            var properties = Regex.Matches(commandLine, "(\\w+)=(\"[^\"]*\"|\\S*)");
            string action = null, targetDir = null;
            foreach (Match property in properties)
            {
                string value = property.Groups[2].Value.Trim('"');
                if (property.Groups[1].Value == "ACTION") action = value;
                if (property.Groups[1].Value == "TARGETDIR") targetDir = value;
            }
            if (action != "ADMIN" || string.IsNullOrEmpty(targetDir))
            {
                throw new NotSupportedException("Only administrative installs (ACTION=ADMIN TARGETDIR=...) are carried out here");
            }
            new Database(packagePath, DatabaseOpenMode.ReadOnly).Dispose();
            var extract = Process.Start(new ProcessStartInfo("msiextract", $"-C \"{targetDir}\" \"{packagePath}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            extract.StandardOutput.ReadToEnd();
            string errors = extract.StandardError.ReadToEnd();
            extract.WaitForExit();
            if (extract.ExitCode != 0)
            {
                throw new InvalidOperationException($"Windows Installer: {packagePath}: {errors}");
            }
        }
    }
}
