using System;
using System.IO;
using DentalConfig;
using DentalConfig.Utils;
using DentalScanner;

namespace Example
{
    /// <summary>
    /// The host's part: creates the scanner named by the argument from the plug-ins under the application
    /// directory, prints what a host reads of it and disposes it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            ConfigBase.ApplicationSettings.AppDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            String name = args.Length > 0 ? args[0] : "";
            try
            {
                using (DentalScannerBase scanner = DentalScannerBase.CreateDentalScannerInstance(name))
                {
                    Console.WriteLine(scanner);
                    Console.WriteLine("ScannerName: " + scanner.ScannerName);
                    Console.WriteLine("State: " + scanner.State);
                    Console.WriteLine("ScannerType: " + scanner.ScannerType);
                    Console.WriteLine("ArticulationOptionsSupported: " + String.Join(", ", scanner.ArticulationOptionsSupported));
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
                return 1;
            }
        }
    }
}
