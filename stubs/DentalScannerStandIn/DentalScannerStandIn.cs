// Stand-in scanner plug-in (name "StandIn"): it stands in for a scanner device and its vendor's driver,
// which are not here. It answers the abstract members plainly, as a scanner that is not connected.
using DentalScanner;

namespace DentalScannerStandIn
{
    public class DentalScannerStandIn : DentalScannerBase
    {
        public override int ScannerManagerVersion1Derived
        {
            get
            {
                return 3;
            }
        }

        public override DevelopmentState ScannerDevelopmentState
        {
            get
            {
                return default(DevelopmentState);
            }
        }

        public override ScannerState State
        {
            get
            {
                return ScannerState.NotPresent;
            }
        }

        public override string DisplayName
        {
            get
            {
                return "Stand-in scanner (not connected)";
            }
        }

        public override ScannerType ScannerType
        {
            get
            {
                return ScannerType.Desktop;
            }
        }

        public override bool HasZAxisOrientation
        {
            get
            {
                return true;
            }
        }

        public override bool IsScannerPresent
        {
            get
            {
                return false;
            }
        }

        public override CalibrationState CalibrationCheck()
        {
            return default(CalibrationState);
        }

        public override CalibrationState Calibrate()
        {
            return default(CalibrationState);
        }
    }
}
