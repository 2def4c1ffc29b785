using DentalConfig;

namespace DentalScanner
{
    /// <summary>
    /// Base of a scanner plug-in's settings. A plug-in derives its provider from it with its settings as
    /// public properties; DentalScannerBase creates it and loads it from the scanner's settings files.
    /// </summary>
    public class DentalScannerSettingsProviderBase : ApplicationSettingsProviderBase
    {
    }
}
