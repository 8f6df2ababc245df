using GarbeBex.DockUtilities;
using GarbeBex.T4RDock.Models;
using System.Collections.Generic;
using WixToolset.Dtf.WindowsInstaller;

namespace GarbeBex.MsiAppInstaller.Services
{
    public static class RegisterAppToRegistryController
    {
        /// <summary>
        /// Marks the registered apps named in each list as shown in the favourite tools window and
        /// in the ribbon. An app that is not registered is only logged.
        /// </summary>
        public static void SetVisibleInFavoritesAndRibbonMenu(Session session, List<App> favorites, List<App> ribbon)
        {
            SetVisible(session, favorites, nameof(AppModel.IsVisibleInAppWindow));
            SetVisible(session, ribbon, nameof(AppModel.CreateRevitToolbar));
        }

        private static void SetVisible(Session session, List<App> apps, string valueName)
        {
            foreach (var app in apps ?? new List<App>())
            {
                using (var key = RegistryController.GetAppKey(app.Name, false))
                {
                    if (key == null)
                    {
                        session?.Log($"T4R DOCK : App {app.Name} is not registered, {valueName} not set");
                        continue;
                    }
                    key.SetValue(valueName, true.ToString());
                }
            }
        }
    }
}
