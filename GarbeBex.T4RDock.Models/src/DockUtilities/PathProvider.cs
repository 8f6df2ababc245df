using System.IO;
using System.Linq;

namespace GarbeBex.DockUtilities
{
    public static class PathProvider
    {
        /// <summary>
        /// Replaces every character that a file or folder name may not hold.
        /// </summary>
        public static string RemoveInvalidFilePathCharacters(string name, string replacement)
        {
            return string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? replacement : c.ToString()));
        }
    }
}
