/*
 * Carries a license reply's integer success value and string code through DataContract
 * serialization.
 */
using System.Runtime.Serialization;

namespace GarbeBex.T4RDock.Activation.Models
{
    [DataContract]
    public class LicenseResponceModel
    {
        /// <summary>
        /// With no Name given, DataMember serializes under the property name, so keys stay
        /// lowercase.
        /// </summary>
        [DataMember]
        public int success { get; set; }

        [DataMember]
        public string code { get; set; }
    }
}
