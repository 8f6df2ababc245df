using System;

namespace GarbeBex.T4RDock.Themes
{
    /// <summary>
    /// Values are kept as AppDomain data slots, so any code in the same AppDomain can read them by
    /// key string. They last only as long as that AppDomain.
    /// </summary>
    public class ConfigAppDomain
    {
        #region Domain vendor panel
        /// <summary>
        /// Domain key for vendor panelname
        /// </summary>
        public static string SmartDockVendorPanelNameDomainKey = "SmartDockVendorPanelName";

        /// <summary>
        /// sets the domain value
        /// </summary>
        /// <param name="code">Must be unique, e.g. <see cref="ConfigAppDomain.SmartDockVendorPanelNameDomainKey"/></param>
        /// <param name="value">Value to store</param>
        public static void SetValue(string code, string value)
        {
            // Any exception from SetData is discarded. A failed set leaves the earlier value in
            // place and the caller is not told.
            try
            {
                // Overwrites whatever is already stored under this key.
                AppDomain.CurrentDomain.SetData(code, value);
            }
            catch 
            {                
            }
        }

        /// <summary>
        /// Get current domain key value
        /// </summary>
        /// <param name="code">Must be unique, e.g. <see cref="ConfigAppDomain.SmartDockVendorPanelNameDomainKey"/></param>
        /// <param name="defaulValue">default on failure value</param>
        /// <returns></returns>
        public static string GetValue(string code, string defaulValue)
        {
            try
            {
                object appDomainData = AppDomain.CurrentDomain.GetData(code);
                if (appDomainData != null)
                {
                    // Non-string data comes back through ToString. The bool stored by
                    // SetAllowMetricsDomainValue reads as "True" or "False".
                    return appDomainData.ToString();
                }

                // The key was never set.
                return defaulValue;
            }
            catch
            {

            }

            // Reached only when GetData throws, for example on a null code.
            return defaulValue;
        }

        #endregion

        #region Language preferences

        /// <summary>
        /// Desired language domain key
        /// </summary>
        public static string DesiredLanguageDomainKey = "SmartDockDesiredLanguage";

        /// <summary>
        /// Sets the desired language (two-letter ISO code), defaulting to 'en'
        /// </summary>
        /// <param name="twoLetterIsoLanguage"></param>
        public static void SetDesiredLanguage(string twoLetterIsoLanguage)
        {
            // Whitespace-only counts as empty. The value is not otherwise checked for being a
            // two-letter code.
            if (string.IsNullOrWhiteSpace(twoLetterIsoLanguage))
            {
                twoLetterIsoLanguage = "en";
            }
            ConfigAppDomain.SetValue(DesiredLanguageDomainKey, twoLetterIsoLanguage);
        }

        /// <summary>
        /// Set panel name of the vendor panel
        /// </summary>
        /// <param name="panelName"></param>
        public static void SetSmartDockVendorPanelName(string panelName)
        {
            if (string.IsNullOrWhiteSpace(panelName))
            {
                panelName = "IXSATO Dock";
            }
            ConfigAppDomain.SetValue(SmartDockVendorPanelNameDomainKey, panelName);
        } 

        /// <summary>
        /// Get current desired language domain key value
        /// </summary>
        /// <param name="defaultValue">default on failure value</param>
        /// <returns></returns>
        public static string GetDesiredLanguage(string defaultValue)
        {
            return ConfigAppDomain.GetValue(DesiredLanguageDomainKey, defaultValue);
        }


        #endregion

        #region Vendor owner

        /// <summary>
        /// Domain key for vendor name
        /// </summary>
        public static string SmartDockVendorDomainKey = "SmartDockVendorDomainValue";

        /// <summary>
        /// Sets the vendor domain value
        /// </summary>
        /// <param name="owner">Vendor name. Defaults to 'ZALTEZA' when empty</param>
        public static void SetDockVendorDomainValue(string owner)
        {
            if (string.IsNullOrWhiteSpace(owner))
            {
                // Same fallback vendor as ThemeManager.GetVendorValue, so both sources agree when
                // nothing is configured.
                owner = "ZALTEZA";
            }
            ConfigAppDomain.SetValue(SmartDockVendorDomainKey, owner);
        }

        /// <summary>
        /// Sets the current vendor value
        /// </summary>
        public static void SetDockVendorDomainValue()
        {
            try
            {
                // GetVendorValue already falls back to "ZALTEZA" when the theme cannot be read,
                // so this publishes that value in that case.
                SetDockVendorDomainValue(ThemeManager.GetVendorValue());
            }
            catch
            {
            }
        }

        #endregion

        #region Metrics preferences

        /// <summary>
        /// Metrics allowed domain key
        /// </summary>
        public static string SmartDockAllowMetricsDomainKey = "SmartDockAllowMetricsDomainValue";

        /// <summary>
        /// Configure metrics preferences
        /// </summary>
        /// <param name="canUseMetrics"></param>
        public static void SetAllowMetricsDomainValue(bool canUseMetrics)
        {
            try
            {
                // Stored as a boxed bool, unlike the other keys, which hold strings.
                AppDomain.CurrentDomain.SetData(SmartDockAllowMetricsDomainKey, canUseMetrics);
            }
            catch
            {
            }
        }

        #endregion
    }
}
