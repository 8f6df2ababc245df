// Plays Windows Installer's part for the setup: it builds the session that a deferred custom
// action gets, runs the named custom action and shows its log and status lines.
using System;
using GarbeBex.MsiAppInstaller;
using GarbeBex.T4RDock.Models;
using WixToolset.Dtf.WindowsInstaller;

namespace GarbeBex.Example
{
    /// <summary>
    /// The app description of the example tool, which setup/ExampleTool.msi packs with this program.
    /// </summary>
    public class ExampleToolApp : SmartRevitAppBase
    {
        public ExampleToolApp()
        {
            AppGUID = "0B7E2F4C-8A1D-4E36-9F52-C3D4E5F6A7B8";
            AppName = "Example Tool";
            Version = "1.0.0";
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: GarbeBex.Example.exe SetDockSettings|InstallAdditionalApps \"KEY=VALUE;KEY=VALUE\"");
                return 2;
            }
            var session = new Session(new CustomActionData(args[1]), Console.Out);
            object result = typeof(CustomActions).GetMethod(args[0]).Invoke(null, new object[] { session });
            Console.WriteLine($"{args[0]}: {result}");
            return 0;
        }
    }
}
