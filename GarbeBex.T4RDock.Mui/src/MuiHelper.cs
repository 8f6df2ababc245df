/*
 * Builds a translated string by passing the executing assembly, key and default value to the
 * localization lookup.
 */
using System.Text;
using System.Reflection;

namespace GarbeBex.T4RDock.Mui
{
    public class MuiHelper
    {
        #region Translation
        public static string TranslateText(string key, string defaultValue)
        {
            return Ac.Mui.Localization.GetString(Assembly.GetExecutingAssembly(), key, defaultValue, null, false, false);
        }
        #endregion
    }
}
