using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DentalScanner
{
    public abstract partial class DentalScannerBase
    {
        private static readonly Color[] m_rawModelColors = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple, Color.Chocolate };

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
        /// Releases what the scanner holds of the viewer, on the viewer's thread when called from another
        /// one (Dispose or the finalizer), else at once.
        /// </summary>
        private void CallDisposingStuffInMainThreadIfApplicable()
        {
            var viewer = m_Viewer;
            if (viewer != null && viewer.InvokeRequired)
                viewer.BeginInvoke(new MethodInvoker(ReleaseViewer));
            else
                ReleaseViewer();
        }

        private void ReleaseViewer()
        {
            m_Viewer = null;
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
