using System;

namespace DentalScanner
{
    public static class DentalScannerHelper
    {
        /// <summary>
        /// The name becomes the plug-in's directory, file and type name ("DentalScanner" + name), so it
        /// may hold letters, digits and underscores only, and '#' before a variant.
        /// </summary>
        public static bool IsAllowedScannerName(String name)
        {
            foreach (char c in name)
            {
                if (!Char.IsLetterOrDigit(c) && c != '_' && c != '#')
                    return false;
            }
            return true;
        }
    }
}
