using System;
using System.IO;

namespace AcDockLicensing
{
    /// <summary>
    /// The licence stores: the user's own and the machine-wide one that every user shares.
    /// </summary>
    public static class SpAgentDecorator
    {
        public static string UserStoreFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarbeBex", "Licensing");

        public static string SharedStoreFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarbeBex", "Licensing");

        /// <summary>
        /// Creates whichever store is missing; a store that cannot be made throws.
        /// </summary>
        public static void VerifyStoresInitialized()
        {
            Directory.CreateDirectory(UserStoreFolder);
            InitializeSharedLicenseStorage();
        }

        public static void InitializeSharedLicenseStorage()
        {
            Directory.CreateDirectory(SharedStoreFolder);
        }
    }
}
