/*
 * A distinct exception type whose three constructors pass their arguments unchanged to Exception.
 */
using System;

namespace GarbeBex.DockLicensing
{
    public class DockLicensingException : Exception
    {
        public DockLicensingException() : base() { }
        public DockLicensingException(string message) : base(message) { }
        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        public DockLicensingException(string message, Exception inner) : base(message, inner) { }
    }
}
