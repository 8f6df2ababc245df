using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Ac.Mui
{
    /// <summary>
    /// UI text from an assembly's string table, the resource "&lt;assembly name&gt;.Strings".
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// The text for the culture (the current UI language when null), else the default, else
        /// the key.
        /// </summary>
        public static string GetString(Assembly assembly, string key, string defaultValue, CultureInfo culture, bool toUpper, bool appendColon)
        {
            var table = new ResourceManager(assembly.GetName().Name + ".Strings", assembly);
            string text = table.GetString(key, culture ?? CultureInfo.CurrentUICulture) ?? defaultValue ?? key;
            text = appendColon ? text + ":" : text;
            return toUpper ? text.ToUpper() : text;
        }

        public static string GetString(string key, string defaultValue)
        {
            return GetString(typeof(Localization).Assembly, key, defaultValue, null, false, false);
        }

        public static string GetString(string key)
        {
            return GetString(key, null);
        }
    }
}
