/*
 * Builds the web-service URLs the dock calls. Most of them join a fixed base to the vendor name
 * that ThemeManager.GetVendorValue reads from the selected theme, so they follow whichever theme
 * is selected when the method is called. The product list also adds the current Revit year from
 * AppInstallConstants. The guid-map URL is the same for every vendor.
 */
using GarbeBex.MsiAppInstaller;

namespace GarbeBex.T4RDock.Themes
{
    public class AppStoreSourceConstants
    {
        static string AppStoreSourceUrl = @"https://api.dock.example/public/vendors/";
        /// <summary>
        /// Read by ThemeManager.GetSupportRequestUrl as the fallback when the selected theme has a
        /// blank or missing SupportRequest entry.
        /// </summary>
        public static string SupportRequestUrl = @"http://vendor.example/v1/products/dock/support";
        public static string GetAppStoreSourceUrl()
        {
            string vendor = ThemeManager.GetVendorValue();
            string revitYear = AppInstallConstants.CurrentRevitVersion;
            // Vendor and Revit year are appended unescaped. With vendor "ZALTEZA" and year "2024"
            // this gives ".../vendors/ZALTEZA/products?year=2024".
            return AppStoreSourceUrl + vendor + "/products?year=" + revitYear;
        }

        public static string GetIntroUrl()
        {
            string vendor = ThemeManager.GetVendorValue();
            return AppStoreSourceUrl + vendor + "/intro";
        }

        public static string GetProductGuidMapUrl()
        {
            return "https://api.dock.example/public/common/guidmap";
        }

        public static string GetMaintenanceDatesUrl()
        {
            string vendor = ThemeManager.GetVendorValue();
            return AppStoreSourceUrl + vendor + "/subscriptions?";
        }
        public static string GetNewsfeedUrl()
        {
            string vendor = ThemeManager.GetVendorValue();
            return AppStoreSourceUrl + vendor + "/feed";
        }

        /// <summary>
        /// Holds the same base as AppStoreSourceUrl but is a separate field, so changing one does
        /// not move the agreement URL or the others.
        /// </summary>
        static string AppStorePublic = @"https://api.dock.example/public/vendors/";

        public static string GetLicenseAgreementUrl()
        {
            string vendor = ThemeManager.GetVendorValue();
            return AppStorePublic + vendor + "/agreement";
        }
    }
}
