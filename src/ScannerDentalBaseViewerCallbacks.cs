using System;
using System.Runtime.InteropServices;

namespace DentalScanner
{
    /// <summary>
    /// The scanner's draw hooks as the viewer's draw pass takes them: pointers to functions without
    /// arguments or result, called before the objects are drawn and after the HUD.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ScannerDentalBaseViewerCallbacks
    {
        public IntPtr DrawObjectsBefore;
        public IntPtr DrawHudAfter;
    }
}
