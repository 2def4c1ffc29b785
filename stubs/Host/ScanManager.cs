// Stand-in for the host scan manager's model (namespaces solverenScanManager.*): the scanner
// configuration read from a plug-in's .ScannerConf file, and the articulation options.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace solverenScanManager.Configuration.Model
{
    /// <summary>
    /// A .ScannerConf file: &lt;ScannerConfiguration&gt;&lt;ScanStrategy ScanType="StandardScan" RotX="0" RotY="0" RotZ="0"/&gt;...
    /// </summary>
    public class ScannerConfiguration
    {
        public const String StandardScanType = "StandardScan";

        [XmlElement("ScanStrategy")]
        public List<ScanStrategy> ScanStrategies = new List<ScanStrategy>();

        public static ScannerConfiguration Load(String file)
        {
            using (var stream = File.OpenRead(file))
                return (ScannerConfiguration)new XmlSerializer(typeof(ScannerConfiguration)).Deserialize(stream);
        }

        /// <summary>
        /// True when the configuration holds the strategy for the standard scan.
        /// </summary>
        public bool IsValidConfiguration
        {
            get
            {
                return GetStrategyForScanType(StandardScanType) != null;
            }
        }

        /// <summary>
        /// The strategy for the scan type, or else the one for the standard scan.
        /// </summary>
        public ScanStrategy GetStrategyForScanTypeOrStandard(String scanType)
        {
            return GetStrategyForScanType(scanType) ?? GetStrategyForScanType(StandardScanType);
        }

        private ScanStrategy GetStrategyForScanType(String scanType)
        {
            return ScanStrategies.Find(s => s.ScanType == scanType);
        }
    }

    /// <summary>
    /// How a scan type is scanned: its rotations about X, Y and Z, in degrees.
    /// </summary>
    public class ScanStrategy
    {
        [XmlAttribute]
        public String ScanType;

        [XmlAttribute]
        public double RotX;

        [XmlAttribute]
        public double RotY;

        [XmlAttribute]
        public double RotZ;
    }
}

namespace solverenScanManager.Model
{
    public enum ArticulationOption
    {
        ArticulatorScan,
        TransferScan
    }

    public class ArticulationOptionCollection : Collection<ArticulationOption>
    {
        /// <summary>
        /// Copies the options, so that more can be added.
        /// </summary>
        public ArticulationOptionCollection(ArticulationOption[] options)
            : base(new List<ArticulationOption>(options))
        {
        }
    }

    public enum AdditionalScanRegistrationType
    {
    }
}
