using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DentalBaseDotNet;

namespace DentalScanner
{
    public abstract partial class DentalScannerBase
    {
        private static readonly Color[] m_rawModelColors = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple, Color.Chocolate };

        // The draw hooks whose function pointers the viewer holds: kept alive as long as the scanner.
        private MethodInvoker m_viewerDrawObjectsBefore;
        private MethodInvoker m_viewerDrawHudAfter;

        /// <summary>
        /// Before the scanner exists: creates each settings provider of the plug-in and loads it from all
        /// the files of BuildSettingFileList, or, when it is cached already, updates it from the scanner's
        /// own files. Files are applied in the list's order, so later ones override earlier ones.
        /// Settings files are named after scannerName, variant included.
        /// </summary>
        private static void CreateOrUpdateSettings(Assembly assembly, String baseName, String pluginDir, String scannerName)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(DentalScannerSettingsProviderBase).IsAssignableFrom(type))
                    continue;

                DentalScannerSettingsProviderBase settings;
                Dictionary<String, String> fileList;
                if (m_settingsMapping.TryGetValue(type, out settings))
                    fileList = BuildSettingFileList(pluginDir, scannerName, true);
                else
                {
                    settings = (DentalScannerSettingsProviderBase)Activator.CreateInstance(type);
                    m_settingsMapping.Add(type, settings);
                    fileList = BuildSettingFileList(pluginDir, scannerName);
                }

                foreach (KeyValuePair<String, String> file in fileList)
                    UpdateSettingsFromFile(settings, file.Key, file.Value);
            }
        }

        /// <summary>
        /// Releases what the scanner holds of the viewer (its draw hooks, the viewer itself), on the
        /// viewer's thread when called from another one (Dispose or the finalizer), else at once.
        /// </summary>
        private void CallDisposingStuffInMainThreadIfApplicable()
        {
            var viewer = m_Viewer;
            if (viewer != null && viewer.InvokeRequired)
                viewer.BeginInvoke(new MethodInvoker(ReleaseViewer));
            else
                ReleaseViewer();
        }

        /// <summary>
        /// Hands the scanner its viewer: the draw hooks are unregistered from the viewer it held, and
        /// registered with the new one.
        /// </summary>
        private unsafe void SetViewer(Viewer viewer)
        {
            if (m_Viewer != null)
                m_Viewer.UnregisterScannerCallbacks((IntPtr)m_pScannerDentalBaseViewerCallbacks);

            m_Viewer = viewer;
            if (viewer != null)
            {
                if (m_pScannerDentalBaseViewerCallbacks == null)
                {
                    m_viewerDrawObjectsBefore = new MethodInvoker(OnViewerDrawObjectsBefore);
                    m_viewerDrawHudAfter = new MethodInvoker(OnViewerDrawHudAfter);
                    m_pScannerDentalBaseViewerCallbacks = (ScannerDentalBaseViewerCallbacks*)Marshal.AllocHGlobal(sizeof(ScannerDentalBaseViewerCallbacks));
                    m_pScannerDentalBaseViewerCallbacks->DrawObjectsBefore = Marshal.GetFunctionPointerForDelegate(m_viewerDrawObjectsBefore);
                    m_pScannerDentalBaseViewerCallbacks->DrawHudAfter = Marshal.GetFunctionPointerForDelegate(m_viewerDrawHudAfter);
                }
                viewer.RegisterScannerCallbacks((IntPtr)m_pScannerDentalBaseViewerCallbacks);
            }
        }

        /// <summary>
        /// Unregisters the draw hooks from the viewer, drops it and frees the hooks' pointer.
        /// </summary>
        private unsafe void ReleaseViewer()
        {
            SetViewer(null);
            if (m_pScannerDentalBaseViewerCallbacks != null)
            {
                Marshal.FreeHGlobal((IntPtr)m_pScannerDentalBaseViewerCallbacks);
                m_pScannerDentalBaseViewerCallbacks = null;
            }
        }

        /// <summary>
        /// The color of the raw model at the index when UseRawModelColoring is on. Scanners compute their
        /// cross-section or heatmap colors here; this base gives each raw model a color of its own.
        /// </summary>
        protected virtual Color CalculateRawModelColoring(int rawModelIndex)
        {
            return m_rawModelColors[rawModelIndex % m_rawModelColors.Length];
        }
    }
}
