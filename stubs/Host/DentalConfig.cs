// Stand-in for the host application's configuration library (namespace DentalConfig): its settings,
// translations, icons and render materials, with only the members that the dental scanner base calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using DentalBaseDotNet;

namespace DentalConfig
{
    public class ConfigBase
    {
        public static ApplicationSettingsProviderCAD ApplicationSettings { get; } = new ApplicationSettingsProviderCAD();

        public static TranslationDatabase Translation { get; } = new TranslationDatabase();

        public static IconDatabase Icon { get; } = new IconDatabase();
    }

    public class Config : ConfigBase
    {
        public static ColorParams ColorParams { get; } = new ColorParams();
    }

    /// <summary>
    /// A settings provider: its public properties are the settings, read from a settings file.
    /// </summary>
    public abstract class ApplicationSettingsProviderBase
    {
        /// <summary>
        /// Reads the settings file into the provider's properties. The file's root holds sections; the
        /// provider takes the section named sectionName (null: its type name) and those named by aliases,
        /// in file order. Each element of a section sets the property of its name from its text; names
        /// that fit no property go to unknownSettings when it is given. This stand-in only reads: it never
        /// writes the file, nor makes or restores a backup (askForBackup, backupNeeded).
        /// </summary>
        public static void LoadOrUpdateApplicationSettings(String fileName, ApplicationSettingsProviderBase settings, String sectionName, ICollection<String> unknownSettings, ISet<String> aliases, bool askForBackup, bool? backupNeeded)
        {
            var document = new XmlDocument();
            document.Load(fileName);
            sectionName = sectionName ?? settings.GetType().Name;
            foreach (XmlNode section in document.DocumentElement.ChildNodes)
            {
                if (!(section is XmlElement) || (section.Name != sectionName && (aliases == null || !aliases.Contains(section.Name))))
                    continue;

                foreach (XmlNode setting in section.ChildNodes)
                {
                    if (!(setting is XmlElement))
                        continue;

                    var property = settings.GetType().GetProperty(setting.Name);
                    if (property != null && property.CanWrite)
                        property.SetValue(settings, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(setting.InnerText));
                    else if (unknownSettings != null)
                        unknownSettings.Add(setting.Name);
                }
            }
        }
    }

    /// <summary>
    /// The application's own settings, section "ApplicationSettingsProviderCAD" of its settings files.
    /// </summary>
    public class ApplicationSettingsProviderCAD : ApplicationSettingsProviderBase
    {
        public ApplicationSettingsProviderCAD()
        {
            AppDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            ConfigDir = Path.Combine(AppDir, "config");
            UserSettingsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            LanguageId = "en";
        }

        public String AppDir { get; set; }

        public String ConfigDir { get; set; }

        public String UserSettingsDirectory { get; set; }

        public String LanguageId { get; set; }

        public bool DentalScanners_AllowAutoDownload { get; set; }

        public String DentalScanners_AutoDownloadFileExtension { get; set; }

        public bool DynamicFileRetrieverDisabled { get; set; }

        public bool DentalScanner_DisableContextMenusWhenScanning { get; set; }

        public bool? ScanEachToothAsUnregisteredExtraJawScanFile { get; set; }

        public double? ScanManagerBacksideColorParameter { get; set; }
    }

    /// <summary>
    /// Texts by key, loaded from language files of the form &lt;texts&gt;&lt;text key="..."&gt;...&lt;/text&gt;&lt;/texts&gt;.
    /// </summary>
    public class TranslationDatabase
    {
        private readonly Dictionary<String, String> m_texts = new Dictionary<String, String>();

        /// <summary>
        /// The text for the key, or the key itself when no file has translated it.
        /// </summary>
        public String this[String key]
        {
            get
            {
                String text;
                return m_texts.TryGetValue(key, out text) ? text : key;
            }
        }

        public void Load(String file)
        {
            var document = new XmlDocument();
            document.Load(file);
            foreach (XmlElement text in document.DocumentElement.GetElementsByTagName("text"))
                m_texts[text.GetAttribute("key")] = text.InnerText;
        }
    }

    /// <summary>
    /// The application's icons: the files of the loaded directories, by name without extension.
    /// </summary>
    public class IconDatabase
    {
        private readonly Dictionary<String, String> m_iconFiles = new Dictionary<String, String>();

        public void Load(String directory)
        {
            foreach (var file in Directory.GetFiles(directory))
                m_iconFiles[Path.GetFileNameWithoutExtension(file)] = file;
        }
    }

    public class ColorParams
    {
        /// <summary>
        /// A new material of that name with default parameters, so a caller may change its own copy.
        /// </summary>
        public RenderMaterial GetRenderMaterial(String name)
        {
            return new RenderMaterial(name);
        }
    }
}
