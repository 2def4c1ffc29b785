using System.Runtime.InteropServices;

namespace DentalScanner
{
    /// <summary>
    /// The scanner's draw hooks as the viewer's draw pass takes them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ScannerDentalBaseViewerCallbacks
    {
    }
}
