using System;

namespace DentalScanner
{
    /// <summary>
    /// Describes the scan that the host asks a scanner to make.
    /// </summary>
    public class DentalScanDescription
    {
        /// <summary>
        /// The scan type, such as "StandardScan": it selects the scan strategy of the scanner configuration.
        /// </summary>
        public String ScanType { get; set; }

        /// <summary>
        /// True when the data of the standard scan is already stored, so StartScan only restarts scanning.
        /// </summary>
        public bool old_regOnStandardScan { get; set; }
    }
}
