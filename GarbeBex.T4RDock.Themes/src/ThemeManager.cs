/*
 * Loads vendor-specific WPF resource dictionaries (themes) and reads branding strings and URLs
 * from the selected one. Every getter goes through SelectedThemeResources, which loads the
 * selected theme's XAML once with Application.LoadComponent and caches it by theme name. The
 * getters return fallbacks when a key is missing or loading fails. ApplyTheme merges a theme's
 * dictionary into the application's or an element's resources, after removing the dictionary it
 * merged there before, which it tracks per object. Setting SelectedTheme changes only what the
 * getters return, not dictionaries that are already applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace GarbeBex.T4RDock.Themes
{
    /// <summary>
    /// Manages themes.
    /// </summary>
    public static class ThemeManager
    {
        // Weakly keyed: an element that is no longer used is collected, and its entry with it.
        private static readonly ConditionalWeakTable<DispatcherObject, ResourceDictionary> CurrentThemes = new ConditionalWeakTable<DispatcherObject, ResourceDictionary>();

        /// <summary>
        /// Cache keyed by Theme.Name. ZALTEZA and ZALTEZAProgramFiles share a Uri but have
        /// different names, so each gets its own loaded dictionary. These dictionaries have no
        /// locking, so calls are expected from a single thread.
        /// </summary>
        private static readonly IDictionary<string, ResourceDictionary> LoadedThemes = new Dictionary<string, ResourceDictionary>();

        /// <summary>
        /// Each Theme pairs a name with a relative pack URI into this assembly's VendorInfo.xaml.
        /// LoadTheme caches by name, so two themes with the same name would share the dictionary
        /// that was loaded first.
        /// </summary>
        public static Theme DALDANEX = new Theme("DALDANEX theme", new Uri("/GarbeBex.T4RDock.Themes;component/DALDANEX/VendorInfo.xaml", UriKind.Relative));

        public static Theme ZALTEZA = new Theme("ZALTEZA theme", new Uri("/GarbeBex.T4RDock.Themes;component/ZALTEZA/VendorInfo.xaml", UriKind.Relative));
        public static Theme ZaltezaTst = new Theme("ZaltezaTst theme", new Uri("/GarbeBex.T4RDock.Themes;component/ZaltezaTst/VendorInfo.xaml", UriKind.Relative));

        public static Theme IXSATO = new Theme("IXSATO theme", new Uri("/GarbeBex.T4RDock.Themes;component/IXSATO/VendorInfo.xaml", UriKind.Relative));

        public static Theme IxsatoAu = new Theme("IxsatoAu theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoAu/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoBeLx = new Theme("IxsatoBeLx theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoBeLx/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoCz = new Theme("IxsatoCz theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoCz/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoEs = new Theme("IxsatoEs theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoEs/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoIn = new Theme("IxsatoIn theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoIn/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoFi = new Theme("IxsatoFi theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoFi/VendorInfo.xaml", UriKind.Relative));
        /// <summary>
        /// The name string, with "HU" in capitals, is the cache key. The default Dictionary
        /// comparer is case-sensitive, so it must match exactly.
        /// </summary>
        public static Theme IxsatoHu = new Theme("IxsatoHU theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoHu/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoNL = new Theme("IxsatoNL theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoNL/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoPL = new Theme("IxsatoPL theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoPL/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoPr = new Theme("IxsatoPr theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoPr/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoTr = new Theme("IxsatoTr theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoTr/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoUk = new Theme("IxsatoUk theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoUk/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoUS = new Theme("IxsatoUS theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoUS/VendorInfo.xaml", UriKind.Relative));
        public static Theme IxsatoExternal = new Theme("IxsatoExternal theme", new Uri("/GarbeBex.T4RDock.Themes;component/IxsatoExternal/VendorInfo.xaml", UriKind.Relative));

        public static Theme DALSARA = new Theme("DALSARA theme", new Uri("/GarbeBex.T4RDock.Themes;component/DALSARA/VendorInfo.xaml", UriKind.Relative));
        public static Theme SELRABEX = new Theme("SELRABEX theme", new Uri("/GarbeBex.T4RDock.Themes;component/SELRABEX/VendorInfo.xaml", UriKind.Relative));
        public static Theme TALMELIX = new Theme("TALMELIX theme", new Uri("/GarbeBex.T4RDock.Themes;component/TALMELIX/VendorInfo.xaml", UriKind.Relative));
        public static Theme Reseller = new Theme("Reseller theme", new Uri("/GarbeBex.T4RDock.Themes;component/Reseller/VendorInfo.xaml", UriKind.Relative));
        /// <summary>
        /// This is the fallback theme. When something is wrong, T4R Dock should fallback to ZALTEZA for safety reasons
        /// </summary>
        public static Theme ZALTEZAProgramFiles = new Theme("ZALTEZAProgramFiles theme", new Uri("/GarbeBex.T4RDock.Themes;component/ZALTEZA/VendorInfo.xaml", UriKind.Relative));

        /// <summary>
        /// Lists all 23 themes declared above. Static initializers run in text order, so every
        /// entry is already built here. A theme left out of this array is rejected by ApplyTheme.
        /// </summary>
        public static IEnumerable<Theme> MyThemes = new[] { ZALTEZA, ZaltezaTst, IXSATO, IxsatoAu, IxsatoBeLx, IxsatoCz, IxsatoEs, IxsatoIn, IxsatoFi, IxsatoHu, IxsatoNL, IxsatoPL, IxsatoPr, IxsatoTr, IxsatoUk, IxsatoUS, IxsatoExternal, DALDANEX, DALSARA, SELRABEX, TALMELIX, Reseller, ZALTEZAProgramFiles };

        /// <summary>
        /// Until SelectedTheme is set, every vendor value is read from IxsatoNL. A null theme
        /// makes LoadTheme throw, so the getters below return their fallbacks.
        /// </summary>
        static Theme _selectedTheme = IxsatoNL;
        /// <summary>
        /// The setter takes any value without checks, including null or a theme outside
        /// AvailableThemes. Nothing is reapplied to elements when it changes.
        /// </summary>
        public static Theme SelectedTheme
        {
            get { return _selectedTheme; }
            set { _selectedTheme = value; }
        }
        /// <summary>
        /// Each access calls LoadTheme. The first access for a theme loads its XAML and later
        /// accesses hit the cache. Getters that read this property twice do two cache lookups.
        /// </summary>
        static ResourceDictionary SelectedThemeResources
        {
            get
            {
                return LoadTheme(SelectedTheme);
            }
        }

        /// <summary>
        /// Gets the selected Vendor logo
        /// </summary>
        public static string VendorLogo
        {
            get { return GetVendorLogo(); }
        }

        /// <summary>
        /// Gets the selected Vendor logo
        /// </summary>
        /// <returns></returns>
        public static string GetVendorLogo()
        {
            string ret = "";
            try
            {
                // The ResourceDictionary indexer gives null for a missing key, so ToString throws
                // and the catch leaves "".
                ret = SelectedThemeResources["LogoResourceName"].ToString();
            }
            catch { }

            return ret;
        }

        public static string GetValue(string key)
        {
            try
            {
                // The null-conditional turns a missing key into an empty string without an
                // exception. The catch only covers failures in loading the theme.
                return SelectedThemeResources[key]?.ToString() ?? string.Empty;
            }
            catch { }

            return "";
        }

        public static string GetVendorValue()
        {
            // A missing or blank Vendor entry, or any load failure, gives this literal, so the
            // result is never empty. The URL builders and ConfigAppDomain depend on this.
            var defaults = "ZALTEZA";

            try
            {
                string val = SelectedThemeResources["Vendor"].ToString();
                return string.IsNullOrWhiteSpace(val) ? defaults : val;

            }
            catch { return defaults; }
        }

        /// <summary>
        /// Gets the vendor's tool-suite name
        /// </summary>
        /// <returns></returns>
        public static string GetVendorSuiteName()
        {
            string ret = "T4R Suite";
            try
            {
                // The Contains check keeps a missing key on the normal path, so the suite-name
                // default applies to both missing and blank values.
                if (SelectedThemeResources.Contains("VendorSuiteName"))
                {
                    string val = SelectedThemeResources["VendorSuiteName"].ToString();
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        ret = val;
                    }
                }
            }
            catch { }

            return ret;
        }

        /// <summary>
        /// Gets the vendor's support Url
        /// </summary>
        /// <returns></returns>
        public static string GetSupportRequestUrl()
        {
            string ret = "";
            try
            {
                // GetValue gives "" for a missing key, which leads to the constant fallback below.
                ret = GetValue("SupportRequest");
            }
            catch { }
            if (string.IsNullOrWhiteSpace(ret))
            {
                ret = AppStoreSourceConstants.SupportRequestUrl;
            }

            return ret;
        }

        /// <summary>
        /// GetContentURL
        /// </summary>
        /// <returns></returns>
        public static string GetContentURL()
        {
            string ret = "";
            try
            {
                // A missing key throws at ToString and the catch returns "". The default URL below
                // therefore applies only when the key exists but is blank.
                ret = SelectedThemeResources["ContentTabURL"].ToString();
                if (string.IsNullOrWhiteSpace(ret))
                {
                    ret = @"http://appstore.vendor.example/2014/Content/ContentTab.xml";
                }
            }
            catch { }

            return ret;
        }

        internal static string GetGettingStartedLink()
        {
            string ret = "";
            try
            {
                // As in GetContentURL, the default link replaces only a blank value. A missing key
                // gives "".
                ret = SelectedThemeResources["GettingStartedURL"].ToString();
                if (string.IsNullOrWhiteSpace(ret))
                {
                    ret = @"http://www.startpage.example/";
                }
            }
            catch { }

            return ret;
        }

        internal static string GetXPATH()
        {
            string ret = "";
            try
            {
                // Same rule: a blank value becomes the "//item" XPath, which selects every item
                // element in the feed, but a missing key gives "".
                ret = SelectedThemeResources["RssNewsFeedXPATH"].ToString();
                if (string.IsNullOrWhiteSpace(ret))
                {
                    ret = @"//item";
                }
            }
            catch { }

            return ret;
        }

        public static int GetValueInt(string key)
        {
            // There is no try here. GetValue gives "" for a missing key, so int.Parse throws
            // FormatException to the caller, and a number outside the int range throws
            // OverflowException.
            return int.Parse(ThemeManager.GetValue(key));
        }

        public static bool GetValueBoolean(string key)
        {
            try
            {
                // bool.Parse accepts "true" or "false" in any case, with surrounding whitespace. A
                // missing key or any other text ends in the catch and gives false.
                return bool.Parse(SelectedThemeResources[key].ToString());
            }
            catch { }

            return false;
        }


        /// <summary>
        /// Gets or sets the available themes.
        /// </summary>
        /// <value>All available themes.</value>
        public static IEnumerable<Theme> AvailableThemes { get; set; }

        /// <summary>
        /// This runs after the field initializers, so MyThemes is already filled. A caller can
        /// later replace AvailableThemes with its own set.
        /// </summary>
        static ThemeManager()
        {
            AvailableThemes = MyThemes;
        }

        /// <summary>
        /// Applies the theme to the Application element.
        /// </summary>
        /// <param name="theme">The theme to apply.</param>
        public static void ApplyTheme(Theme theme)
        {
            try
            {
                // If AvailableThemes is null, every theme is rejected. This exception, and any
                // later one such as a null Application.Current, is swallowed, so this overload
                // never throws.
                if ((AvailableThemes ?? Enumerable.Empty<Theme>()).All(x => x != theme))
                {
                    throw new ArgumentException("Unknown theme!");
                }

                // The Application object is the key in CurrentThemes, so its previously merged
                // theme is swapped out rather than stacked.
                ApplyThemeImpl(Application.Current, Application.Current.Resources, theme);
            }catch { }
        }

        /// <summary>
        /// Applies theme to the given FrameworkElement element.
        /// </summary>
        /// <param name="control">The FrameworkElement to apply the theme to.</param>
        /// <param name="theme">The theme to apply.</param>
        /// <exception cref="System.ArgumentException">Unknown theme!</exception>
        public static void ApplyTheme(FrameworkElement control, Theme theme)
        {
            // Unlike the Application overload, this one lets the exception and any loading failure
            // reach the caller.
            if ((AvailableThemes ?? Enumerable.Empty<Theme>()).All(x => x != theme))
            {
                throw new ArgumentException("Unknown theme!");
            }

            ApplyThemeImpl(control, control.Resources, theme);
        }

        /// <summary>
        /// Applies theme to the given DispatcherObject.
        /// </summary>
        /// <param name="object">The DispatcherObject to apply theme to.</param>
        /// <param name="resources">The ResourseDictionary that theme should be applied to.</param>
        /// <param name="theme">The theme to apply to the DispatcherObject.</param>
        private static void ApplyThemeImpl(DispatcherObject @object, ResourceDictionary resources, Theme theme)
        {
            ResourceDictionary currentTheme;
            // Removing the dictionary this object received before keeps themes from piling up in
            // MergedDictionaries when ApplyTheme is called again.
            if (CurrentThemes.TryGetValue(@object, out currentTheme))
            {
                resources.MergedDictionaries.Remove(currentTheme);
            }

            // A null theme or Uri still removes the current dictionary but adds none, so the
            // object ends up with no theme.
            if (theme != null && theme.Uri != null)
            {
                ResourceDictionary rd = LoadTheme(theme);
                // The "as" cast in LoadTheme gives null when the XAML root is not a
                // ResourceDictionary. In that case the old theme stays removed and no new one is
                // added.
                if (rd != null)
                {
                    // Theme resources are always added last.
                    resources.MergedDictionaries.Add(rd);

                    // ConditionalWeakTable.Add throws if the key is present, so the old entry is
                    // removed first.
                    CurrentThemes.Remove(@object);
                    CurrentThemes.Add(@object, rd);
                }
            }
        }

        private static ResourceDictionary LoadTheme(Theme theme)
        {
            // theme.Name is read with no null check, so a null theme throws NullReferenceException
            // here. The getters catch it and return their fallbacks.
            if (LoadedThemes.ContainsKey(theme.Name))
            {
                return LoadedThemes[theme.Name];
            }
            else
            {
                // If LoadComponent throws, nothing is cached and the next call tries again. A null
                // from the cast is cached, so it is never reloaded.
                var rd = Application.LoadComponent(theme.Uri) as ResourceDictionary;
                LoadedThemes.Add(theme.Name, rd);
                return rd;
            }
        }

        internal static void ApplyCurrentTheme(FrameworkElement control)
        {
            
        }
    }
}
