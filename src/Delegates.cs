/*
 * Declares the delegate types of a scanner's events; each takes the scanner that raised the event
 * as its first argument, so one handler can serve several scanners.
 */
using System;

namespace DentalScanner
{
    public delegate void DentalScannerButtonEventHandler(DentalScannerBase scanner, ScannerKey key, bool? downEvent_false_upEvent_true);

    public delegate void DentalScannerStateChangedEventHandler(DentalScannerBase scanner);

    public delegate void DentalScannerErrorEventHandler(DentalScannerBase scanner, Exception exception, object possibleAdditionalInformation);

    public delegate void DentalScannerScanProgressChangedHandler(DentalScannerBase scanner, double scanProgress);

    public delegate void DentalScannerScanFinishedHandler(DentalScannerBase scanner, DentalScanDescription dentalScanDescription);

    /// <summary>
    /// Gets the description of the scan that failed as well as the exception that ended it.
    /// </summary>
    public delegate void DentalScannerScanFailedHandler(DentalScannerBase scanner, DentalScanDescription dentalScanDescription, Exception exception, object possibleAdditionalInformation);
}
