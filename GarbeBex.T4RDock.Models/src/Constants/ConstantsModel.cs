using System;
using System.IO;

namespace GarbeBex.T4RDock.Models.Constants
{
    public static class ConstantsModel
    {
        /// <summary>
        /// The folder the setup's assemblies run from, ending with a separator.
        /// </summary>
        public static readonly Uri InstallFolder = new Uri(Path.GetDirectoryName(typeof(ConstantsModel).Assembly.Location) + Path.DirectorySeparatorChar);
    }
}
