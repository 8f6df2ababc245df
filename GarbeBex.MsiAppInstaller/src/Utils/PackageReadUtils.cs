using GarbeBex.T4RDock.Models;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using WixToolset.Dtf.WindowsInstaller;

namespace GarbeBex.MsiAppInstaller.Utils
{
    public static class PackageReadUtils
    {
        /// <summary>
        /// Loads a tool's assembly and creates the app description it holds, its SmartRevitAppBase
        /// subclass, filled with where it was found. Gives null, and logs, when there is none.
        /// </summary>
        public static SmartRevitAppBase ReadAppForDeployment(string assemblyPath, Session session)
        {
            try
            {
                var appType = Assembly.LoadFrom(assemblyPath).GetTypes()
                    .FirstOrDefault(type => type.IsSubclassOf(typeof(SmartRevitAppBase)) && !type.IsAbstract);
                if (appType != null)
                {
                    var app = (SmartRevitAppBase)Activator.CreateInstance(appType);
                    app.AppLocation = Path.GetDirectoryName(assemblyPath);
                    app.AssemblyName = assemblyPath;
                    return app;
                }
                session?.Log($"T4R DOCK : No app description found in {assemblyPath}");
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR T4R DOCK : App description could not be read from {assemblyPath}:\n{ex.Message}");
            }
            return null;
        }
    }
}
