using System;
using WixToolset.Dtf.WindowsInstaller;

namespace GarbeBex.MsiExtractor
{
    /// <summary>
    /// Lays out tool packages for the setup. The arguments come in pairs, "package" "target
    /// folder", and each package gets an administrative install into its folder.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int failures = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                try
                {
                    Installer.InstallProduct(args[i], $"ACTION=ADMIN TARGETDIR=\"{args[i + 1]}\"");
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"{args[i]}: {ex.Message}");
                    failures++;
                }
            }
            return failures;
        }
    }
}
