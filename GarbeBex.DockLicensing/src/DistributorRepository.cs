using System;
using System.IO;
using WixToolset.Dtf.WindowsInstaller;

namespace AcDockLicensing
{
    /// <summary>
    /// The licence server (distributor) address, kept in the shared licence store.
    /// </summary>
    public static class DistributorRepository
    {
        public static string DistributorFile => Path.Combine(SpAgentDecorator.SharedStoreFolder, "Distributor.txt");

        /// <summary>
        /// Stores the address without contacting the server; false when it could not be written.
        /// </summary>
        public static bool SaveWithoutCheck(string address, Session session)
        {
            try
            {
                File.WriteAllText(DistributorFile, address);
                session?.Log($"T4R DOCK : License server address saved to {DistributorFile}");
                return true;
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR T4R DOCK : License server address could not be saved:\n{ex.Message}");
            }
            return false;
        }
    }
}
