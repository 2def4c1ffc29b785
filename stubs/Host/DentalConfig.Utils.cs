// Stand-in for the host application's utilities (namespace DentalConfig.Utils), with only the members
// that the dental scanner base calls. There is no update server and no window here: the package check
// computes its result from the package file alone, and messages go to the error output.
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace DentalConfig.Utils
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// "Type: message ---> InnerType: inner message ..." down the chain of inner exceptions.
        /// </summary>
        public static String GetExceptionMessageIncludingInnerExceptions(Exception e)
        {
            var message = new StringBuilder();
            for (; e != null; e = e.InnerException)
            {
                if (message.Length > 0)
                    message.Append(" ---> ");
                message.Append(e.GetType().FullName).Append(": ").Append(e.Message);
            }
            return message.ToString();
        }
    }

    public static class DLLSearchPathUtil
    {
        /// <summary>
        /// Native libraries are looked up along PATH: puts the directory in front of it, once.
        /// </summary>
        public static void RegisterDLLDirectory(String directory)
        {
            var path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (Array.IndexOf(path.Split(Path.PathSeparator), directory) < 0)
                Environment.SetEnvironmentVariable("PATH", directory + Path.PathSeparator + path);
        }
    }

    public static class DynamicFileRetriever
    {
        public enum VersionCheckResult
        {
            UpToDate,
            UpdateInstalled,
            UpdateAvailable,
            UpdateFailed
        }

        /// <summary>
        /// Checks the files that a package set file lists, one "&lt;sha256&gt; &lt;file&gt;" line each (as
        /// sha256sum writes them), with paths relative to the package set file. All present and equal:
        /// UpToDate, unless forceUpdate. Otherwise an update is needed: UpdateAvailable when it may not be
        /// installed, else UpdateFailed, as there is no update server to fetch it from. Nothing is shown,
        /// whatever silent and owner say.
        /// </summary>
        public static VersionCheckResult ProcessWelnodorPackageSetFile(String packageSetFile, bool installUpdates, bool silent, bool forceUpdate, IWin32Window owner)
        {
            bool upToDate = !forceUpdate;
            String directory = Path.GetDirectoryName(packageSetFile);
            foreach (var line in File.ReadAllLines(packageSetFile))
            {
                if (line.Trim().Length == 0)
                    continue;

                var parts = line.Trim().Split(new[] { ' ', '\t' }, 2);
                if (parts.Length != 2)
                    throw new InvalidDataException("Invalid line in package set file " + packageSetFile + ": " + line);

                String file = Path.Combine(directory, parts[1].Trim().TrimStart('*'));
                if (!File.Exists(file))
                {
                    upToDate = false;
                    continue;
                }
                using (var sha256 = SHA256.Create())
                {
                    String hash = BitConverter.ToString(sha256.ComputeHash(File.ReadAllBytes(file))).Replace("-", "");
                    if (!String.Equals(hash, parts[0], StringComparison.OrdinalIgnoreCase))
                        upToDate = false;
                }
            }

            if (upToDate)
                return VersionCheckResult.UpToDate;
            return installUpdates ? VersionCheckResult.UpdateFailed : VersionCheckResult.UpdateAvailable;
        }
    }

    public static class SolverenMessageBox
    {
        public static void Show(String message)
        {
            Console.Error.WriteLine(message);
        }

        public static void Show(String message, String caption, MessageBoxButton button, MessageBoxImage image)
        {
            Console.Error.WriteLine(caption + ": " + message);
        }
    }

    public static class ErrorReporting
    {
        /// <summary>
        /// Traces the exception with its inner exceptions, and shows it too when showToUser.
        /// </summary>
        public static void HandleException(Exception e, bool showToUser)
        {
            String message = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e);
            Trace.WriteLine(message);
            if (showToUser)
                SolverenMessageBox.Show(message);
        }
    }

    /// <summary>
    /// Handed to a long operation, such as creating a model, by the host that watches it.
    /// </summary>
    public class AsyncOperationWatchDog
    {
    }
}
