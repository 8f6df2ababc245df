using GarbeBex.MsiAppInstaller.Controllers;
using GarbeBex.MsiAppInstaller.Models;
using GarbeBex.T4RDock.Models;
using Microsoft.Win32;
using System.Collections.Generic;
using WixToolset.Dtf.WindowsInstaller;

namespace GarbeBex.MsiAppInstaller.Services
{
    /// <summary>
    /// Registers installed tools for the dock: one key per tool, named after it, under the Apps
    /// key of the dock's settings for the year, in the hive the settings use.
    /// </summary>
    public class RegistryController
    {
        public Session session;

        /// <summary>
        /// Writes every value the app holds as text, lists as multi-strings, then its product and
        /// product groups.
        /// </summary>
        public void RegisterApp(AppModel app, string product, List<string> productGroups)
        {
            using (var key = GetAppKey(app.Name, true))
            {
                foreach (var property in typeof(AppModel).GetProperties())
                {
                    object value = property.GetValue(app);
                    if (value is List<string> list)
                    {
                        key.SetValue(property.Name, list.ToArray());
                    }
                    else if (value != null)
                    {
                        key.SetValue(property.Name, value.ToString());
                    }
                }
                key.SetValue("Product", product);
                key.SetValue("ProductGroups", productGroups.ToArray());
            }
            session?.Log($"T4R DOCK : App {app.Name} registered for product {product}");
        }

        /// <summary>
        /// The app's key, created when asked to; otherwise null when the app is not registered.
        /// </summary>
        internal static RegistryKey GetAppKey(string appName, bool create)
        {
            var appsKey = OptionsController.GetDockSettingsKey(true, SettingsModel.GetRegistryHive()).CreateSubKey("Apps");
            return create ? appsKey.CreateSubKey(appName) : appsKey.OpenSubKey(appName, true);
        }
    }
}
