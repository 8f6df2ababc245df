/*
 * Data holder for the metrics-collection choice, with a fixed file name and agreement version.
 */
namespace GarbeBex.MsiAppInstaller.Models
{
    public class MetricsCollectionConfiguration
    {
        public bool WasSetDuringInstall { get; set; }
        public bool WasSetByDock { get; set; }
        public static string FileName = "MetricsCollectionConfiguration.xml";
        public static int CurrentVersion = 1;
        /// <summary>
        /// New instances take the CurrentVersion value at construction time.
        /// </summary>
        public int AgreementVersion { get; set; } = MetricsCollectionConfiguration.CurrentVersion;
        public bool AllowMetrics { get; set; }

        public MetricsCollectionConfiguration()
        {
        }
    }
}
