using System;

namespace DentalScanner
{
    /// <summary>
    /// The state of a scanner. NotPresent and Stopped both count as stopped.
    /// </summary>
    public enum ScannerState
    {
        NotPresent,
        Stopped,
        IdleNotScanning
    }

    /// <summary>
    /// The kinds of a scanner, as a flag set: a scanner may count as several kinds at once.
    /// </summary>
    [Flags]
    public enum ScannerType
    {
        Desktop = 1,
        Tactile = 2,
        IntraOral = 4
    }

    public enum CameraMode
    {
        Default
    }

    public enum TextureMode
    {
        None
    }

    public enum ArticulatorDoPlateScans
    {
        Always,
        Never,
        ArticulatorScanDefault,
        TransferScanDefault
    }

    public enum ViewDirection
    {
        Default,
        Top,
        Front
    }

    public enum DevelopmentState
    {
    }

    public enum CalibrationState
    {
    }

    public enum ScannerKey
    {
    }
}
