using System;

namespace DentalScanner
{
    public class DentalScannerException : Exception
    {
        public DentalScannerException(String message)
            : base(message)
        {
        }

        public DentalScannerException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A scanner plug-in that is missing, can't be loaded or doesn't fit this base class.
    /// </summary>
    public class DentalScannerPluginInvalidInstallationException : DentalScannerException
    {
        public DentalScannerPluginInvalidInstallationException(String message)
            : base(message)
        {
        }

        public DentalScannerPluginInvalidInstallationException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
