using System;
using System.IO;

namespace GarbeBex.DockUtilities
{
    public static class InputOutputUtils
    {
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// A new folder path under the temp folder; the folder itself is not created.
        /// </summary>
        public static string GetTemporaryPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }
    }
}
