using Microsoft.Win32;

namespace Ac.Dock.AppRemover.Utils
{
    public static class RegistryUtils
    {
        /// <summary>
        /// The value as text; null when the key or the value is missing.
        /// </summary>
        public static string RetrieveRegisterValue(RegistryKey key, string valueName)
        {
            return key?.GetValue(valueName)?.ToString();
        }
    }
}
