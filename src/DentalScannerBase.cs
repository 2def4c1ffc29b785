/*
 * Defines the abstract base that every dental scanner plugin derives from. It offers capability
 * properties with conservative defaults for derived scanners to override, and a static factory
 * that finds, loads and version-checks a plugin assembly, attaches its configuration, icons and
 * translations, and returns the instance. Button, state, error, progress, finished and failed
 * notifications go through Invoke* methods, which post to the viewer's thread or a WPF dispatcher
 * when called from another thread. The viewer set through ViewerForScannerRendering is used by the
 * view setup, raw-model coloring and preview-gating members. Static state is shared by all
 * instances: the assembly-resolve directory, its handler flag and the settings-provider cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Serialization;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using System.Collections.ObjectModel;
using DentalBaseDotNet;

namespace DentalScanner
{
    /// <summary>
    /// Base class which must be implemented for all Dental Scanners
    /// </summary>
    public abstract partial class DentalScannerBase : IDisposable
    {
        //------------------------------------------------
        // Abstract part of the API to be implemented for
        // each scanner when running on ScannerManager V1!!
        //------------------------------------------------

        /// <summary>
        /// Must return the ScannerManagerVersions that the derived class implements
        /// </summary>
        public abstract int ScannerManagerVersion1Derived { get; }

        /// <summary>
        /// The development state of the scanner
        /// </summary>
        public abstract DevelopmentState ScannerDevelopmentState { get; }

        /// <summary>
        /// Return information about the current state of the scanner
        /// </summary>
        public abstract ScannerState State { get; }

        /// <summary>
        /// Give information about the scanner and state
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Defines the type of the dental scanner
        /// </summary>
        public abstract ScannerType ScannerType { get; }

        /// <summary>
        /// Z-axis points upw. If false, the x-axis is up.
        /// </summary>
        public abstract bool HasZAxisOrientation { get; }

        /// <summary>
        /// General information, if the scanner is detectable on the system or network.
        /// For network based scanners, is true, if scanner is up and online.
        /// </summary>
        public abstract bool IsScannerPresent { get; }

        /// <summary>
        /// Checks the current calibration state of the scanner.
        /// </summary>
        /// <returns>The calibration state of the scanner.</returns>
        public abstract CalibrationState CalibrationCheck();

        /// <summary>
        /// Start the calibration of the scanner.
        /// </summary>
        /// <returns>The calibration state of the scanner.</returns>
        public abstract CalibrationState Calibrate();

        /// <summary>
        /// Verify that the current assembly has a valid strong name.
        /// VerificationException will be thrown if there is no strong name or if it's invalid.
        /// </summary>
        /// <param name="wszFilePath">String version of the assembly path</param>
        /// <param name="fForceVerification">True to force verification of the assembly. If this value is false and verification has previously succeeded, verification is skipped.</param>
        /// <param name="pfWasVerified">True when the assembly signature was verified; otherwise, false.</param>
        /// <returns>True if verification succeeds</returns>
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        private static extern bool StrongNameSignatureVerificationEx(string wszFilePath
            , byte fForceVerification
        , ref byte pfWasVerified);

        /// <summary>
        /// Runs once, before the type is first used. If the host application's company name,
        /// lowercased with invariant culture, does not contain the ASCII text held in the Base64
        /// literal, it throws a bare Exception. The runtime then surfaces this as a
        /// TypeInitializationException on every later use of the type, including the static
        /// factory.
        /// </summary>
        static DentalScannerBase()
        {
            if (!System.Windows.Forms.Application.CompanyName.ToLowerInvariant().Contains(System.Text.Encoding.ASCII.GetString(Convert.FromBase64String("ZXhvY2FkIGdtYmg="))))
                throw new Exception();
        }

        /// <summary>
        /// A non-readonly public static, so it is one value for every scanner in the process and
        /// any code can reassign it at runtime.
        /// </summary>
        public static string PolygonSelectionMarkerOnViewerObject = "PolygonSelectionXmlString";

        /// <summary>
        /// Backing field for IsScanHolderFixationActive. Derived classes can write it directly, but
        /// that bypasses the change check and the OnScanHolderFixationActiveChanged callback.
        /// </summary>
        protected bool m_IsScanHolderFixationActive;

        /// <summary>
        /// Assigned by CreateDentalScannerInstance after the .ScannerConf file is loaded. It stays
        /// null when loading threw or the file was judged invalid, and GetRotationMatrix then falls
        /// back to identity.
        /// </summary>
        protected solverenScanManager.Configuration.Model.ScannerConfiguration m_ScannerConfiguration;

        /// <summary>
        /// Due to our architecutre, we need to know which option the user requested
        /// </summary>
        protected solverenScanManager.Model.ArticulationOption m_CurrentArticulationOption;

        /// <summary>
        /// Due to our architecutre, we need to know if magnet electronic is connected or not
        /// </summary>
        protected bool m_ArticulatorJigInstalled;

        /// <summary>
        /// Make DebugServices writing to log the debug-way
        /// </summary>
        protected static bool m_DebugScanManager = false;

        /// <summary>
        /// When set, InvokeDentalScannerScanProgressChanged posts through this dispatcher instead
        /// of the viewer. The other Invoke* methods ignore it.
        /// </summary>
        private Dispatcher m_DispatcherToTriggerGUIEventsOn;

        /// <summary>
        /// Plain storage behind PointCloudRenderingSize; the base class reads it nowhere else.
        /// </summary>
        private double m_PointCloudRenderingSize;

        /// <summary>
        /// Set by the factory to the requested name exactly as given, including any "#" suffix.
        /// When it is null or empty, ScannerName derives a name from the runtime type instead.
        /// </summary>
        private string _ScannerName;

        /// <summary>
        /// Starts at the enum's default value until the CameraMode setter or SetCameraMode changes
        /// it; DefaultCameraMode does not initialise it.
        /// </summary>
        private CameraMode m_cameraMode;

        /// <summary>
        /// Left at its default until a derived class assigns it through the protected setter.
        /// SetDefaultView tests IsEmpty on it to choose between the box and the whole scene.
        /// </summary>
        private ABox3 m_ScanVolume;

        /// <summary>
        /// Becomes true only when a plugin is loaded from its own plugin directory, which is the
        /// only path that registers MyResolveEventHandler. It is never reset to false.
        /// </summary>
        private static bool m_detachAssemblyResolveHandlerOnDispose;

        /// <summary>
        /// Detaches the assembly-resolve handler from the current AppDomain if any plugin was
        /// loaded from its directory. Removing a delegate that is not subscribed has no effect, so
        /// repeated calls are harmless. The static resolve directory is left as it is.
        /// </summary>
        public static void CleanUpResources()
        {
            if (m_detachAssemblyResolveHandlerOnDispose)
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(MyResolveEventHandler);
        }

        #region RenderMaterial Helpers
        /// <summary>
        /// A null list is ignored, and null elements are skipped by the single-object overload, so
        /// mixed lists are fine.
        /// </summary>
        public static void SetRenderMaterial(IList<ViewerObject> voList)
        {
            if (voList != null)
            {
                foreach (ViewerObject vo in voList)
                    SetRenderMaterial(vo);
            }
        }
        
        public static void SetRenderMaterial(ViewerObject vo)
        {
            if (vo != null)
            {
                // Fetches the "ScanMaterial" material on every call, so later changes to the color
                // parameters apply to objects styled afterwards.
                RenderMaterial renderMaterial = Config.ColorParams.GetRenderMaterial("ScanMaterial");

                // The backside scaling is overridden only when the nullable application setting
                // has a value; otherwise the material keeps whatever scaling it came with.
                if(ConfigBase.ApplicationSettings.ScanManagerBacksideColorParameter != null)
                    renderMaterial.BackSideColorScaling = (float)ConfigBase.ApplicationSettings.ScanManagerBacksideColorParameter;

                vo.RenderMaterial = renderMaterial;
            }
        }
        #endregion RenderMaterial Helpers

        #region ToString implmentation
        /// <summary>
        /// With DisplayName "X" the result is "DentalScanner[X]".
        /// </summary>
        public override string ToString()
        {
            String name = this.DisplayName;
            String result = "DentalScanner[" + name + "]";

            // GC.KeepAlive keeps the instance reachable until this point. This stops the
            // finalizer, which calls Dispose(false), from running while a member is still
            // executing. The same call recurs in many members below for that reason.
            GC.KeepAlive(this);

            return result;
        }
        #endregion ToString implmentation

        /// <summary>
        /// Null means the scanner has no trial limit; derived scanners may return an expiry
        /// instead.
        /// </summary>
        public virtual DateTime? TrialExpireDate
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Runs only if Dispose() was not called, because Dispose() suppresses finalization.
        /// </summary>
        ~DentalScannerBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns the ScannerManagerVersion of this base class.
        /// This is used on loading the dll of the derivd class
        /// in order to check the compatibility between ScannerManager
        /// and dll.
        /// </summary>
        public int ScannerManagerVersion1Base
        {
            // The factory requires each plugin's ScannerManagerVersion1Derived to be at least this
            // value, 3.
            get
            {
                return 3;
            }
        }

        public static bool IsPPU
        {
            get
            {
                // A constant false, so any code that branches on it always takes the non-PPU path.
                return false; //always false because no PPU version available (copied with it internal development)
            }
        }

        public virtual bool DisableContextMenusWhenScanning
        {
            get
            {
                // Read from the application settings on every access, so changing the setting
                // takes effect without recreating the scanner.
                bool returnValue = ConfigBase.ApplicationSettings.DentalScanner_DisableContextMenusWhenScanning;
                GC.KeepAlive(this);
                return returnValue;
            }
        }

        public virtual bool SupportOverviewScan
        {
            get
            {
                return true;
            }
        }

        public virtual bool PonticScanRequired
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsImpressionScanSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsScanHolderFixationActive
        {
            get
            {
                return m_IsScanHolderFixationActive;
            }
            set
            {
                // The callback fires only on a real change. Setting the same value twice triggers
                // it at most once.
                if (m_IsScanHolderFixationActive != value)
                {
                    m_IsScanHolderFixationActive = value;
                    OnScanHolderFixationActiveChanged();
                }
            }
        }

        public virtual bool ScanEachToothAsUnregisteredExtraJawScanFile
        {
            get
            {
                // A null setting counts as false because of GetValueOrDefault.
                bool returnValue = ConfigBase.ApplicationSettings.ScanEachToothAsUnregisteredExtraJawScanFile.GetValueOrDefault();
                GC.KeepAlive(this);
                return returnValue;
            }
        }

        public virtual bool ScannerSupportsModelAdjustmentOverCamera
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Refresh the rendering of raw models.
        /// </summary>
        public void UpdateRawModelColoring()
        {
            // Reads CurrentRawModels once, and it is null in the base class, so nothing happens
            // until a derived class supplies models. Each model gets either computed colors or the
            // default scan material, and the viewer is then redrawn at once. When the list is
            // non-null, a viewer must already be set, because m_Viewer is used without a null
            // check.
            var rawModels = CurrentRawModels;
            if (rawModels != null)
            {
                for (int i = 0; i < rawModels.Count; i++)
                {
                    // The virtual flag is read again for each model; the colors for model i come
                    // from CalculateRawModelColoring(i) in the partial class.
                    if (UseRawModelColoring)
                        // Apply cross-section color or heatmap colors
                        rawModels[i].SetColorDiffuseAndSpecular(CalculateRawModelColoring(i));
                    else
                        // Apply default material
                        SetRenderMaterial(rawModels[i]);
                }
                m_Viewer.EnforceDrawNow();
            }
            GC.KeepAlive(this);
        }

        private bool m_useRawModelColoring;

        /// <summary>
        /// When true - Raw model coloring (e.g. cross-section colors) are applied.
        /// When false - Default material colors are applied.
        /// </summary>
        public virtual bool UseRawModelColoring 
        {
            get
            {
                return m_useRawModelColoring;
            }
            set
            {
                // Changing the flag does not recolor anything; call UpdateRawModelColoring
                // afterwards for it to show.
                m_useRawModelColoring = value;
            }
        }

        public virtual CameraMode CameraMode 
        {
            get
            {
                return m_cameraMode;
            }
            set
            {
                // The base ScannerSupportsModelAdjustmentOverCamera returns false, so this setter
                // always throws unless a derived class enables adjustment. SetCameraMode below
                // performs no such check.
                if (!ScannerSupportsModelAdjustmentOverCamera)
                    throw new DentalScannerException("CameraModeSetOnScannerNotSupportingAjustmentOverCamera");

                // The new mode is stored before the hook runs, and the hook's boolean result is
                // ignored, so the mode stays changed even if the hook returns false. Rect.Empty is
                // passed because this setter carries no target rectangle.
                var oldMode = m_cameraMode;
                m_cameraMode = value;
                OnCameraModeSet(value, oldMode, Rect.Empty);
                GC.KeepAlive(this);
            }
        }

        public virtual CameraMode DefaultCameraMode 
        {
            get
            {
                return CameraMode.Default;
            }
        }

        /// <summary>
        /// Gets a list of camera modes which are supported by this scanner.
        /// </summary>
        public virtual List<CameraMode> ScannerSupportedCameraAjustmentModes
        {
            get 
            {
                // Returns a new empty list on each call, so changes a caller makes to it are not
                // kept.
                return new List<CameraMode>();
            }
        }

        /// <summary>
        /// Sets the camera mode.
        /// </summary>
        /// <param name="cameraMode">The new camera mode.</param>
        /// <param name="rect">The normalized rectangle coordinates [0 ... 1]x[0 ... 1] of the target rectangle which defines were and how the camera image should be displayed.</param>
        public virtual void SetCameraMode(CameraMode cameraMode, Rect rect)
        {
            // Same store-then-notify order as the CameraMode setter, but it skips the support
            // check and passes the caller's normalized rectangle through to OnCameraModeSet.
            var oldMode = m_cameraMode;
            m_cameraMode = cameraMode;
            OnCameraModeSet(cameraMode, oldMode, rect);
        }
        #region desktop scan general
        /// <summary>
        /// The scan volume is set with the region of interest or determined on loading a scan.
        /// </summary>
        public virtual ABox3 ScanVolume
        {
            get
            {
                return m_ScanVolume;
            }
            protected set
            {
                m_ScanVolume = value;
            }
        }

        public virtual Vec3 ScannerFrontDirection
        {
            get
            {
                // Default front direction is +Y. SetDefaultView also falls back to +Y when an
                // override returns a NaN, infinite or zero vector.
                return Vec3.AxisY;
            }
        }

        public virtual bool HasScanOrScanBackup
        {
            get
            {
                return false;
            }
        }

        public virtual List<ViewerObject> CurrentRawModels
        {
            get
            {
                return null;
            }
        }

        public virtual string APIVersion
        {
            get
            {
                return null;
            }
        }

        public virtual string ScannerDir
        {
            get
            {
                // Uses the assembly that defines the runtime type, so a derived plugin reports its
                // own folder rather than the folder of this base assembly.
                string dir = Assembly.GetAssembly(GetType()).Location;
                dir = Path.GetDirectoryName(dir);
                GC.KeepAlive(this);
                return dir;
            }
        }

        public virtual bool IsImplantReferenceScanner
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsImplantToothNumberUnknown
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsImplantPositionScanner
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsContactPointScanningSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsScanDataTriangulationRequired
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsScannerNetworkPossible
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsRegionOfInterestSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsPolygonalRegionOfInterestSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsAutoConnectSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsRegionOfInterestSupportedAndRequired
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasBrightness
        {
            get
            {
                return false;
            }
        }

        public virtual double Brightness
        {
            get
            {
                return 0.0;
            }
            set
            {
            }
        }

        public virtual bool IsAutomaticBrightnessAdjustmentSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool AutoAdjustBrightness()
        {
            return false;
        }

        public virtual bool SupportsSingleScanFromCurrentView
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsProgressEventSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsMeshingProgressSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsCalibrationProgressSupported
        {
            get
            {
                return false;
            }
        }

        public virtual double ScanProgress
        {
            get
            {
                // -1 is the value the base returns, since no progress is reported here.
                return -1.0;
            }
        }

        public bool IsDesktopScanner
        {
            get
            {
                // ScannerType is treated as bit flags, so a scanner whose type combines several
                // bits can report more than one of these three properties as true.
                return (ScannerType & ScannerType.Desktop) != 0;
            }
        }

        public bool IsTactileScanner
        {
            get
            {
                return (ScannerType & ScannerType.Tactile) != 0;
            }
        }

        public bool IsIntraOralScanner
        {
            get
            {
                return (ScannerType & ScannerType.IntraOral) != 0;
            }
        }

        public virtual bool NaturalTeethScanning
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public virtual bool IsCameraPreviewAvailable
        {
            get
            {
                return false;
            }
        }

        public virtual int ActiveCamera
        {
            get
            {
                return m_ActiveCamera;
            }
            set
            {
                // The hook runs on every assignment, even when the value is unchanged. The base
                // hook refreshes the camera image only while the preview is active.
                m_ActiveCamera = value;
                OnActiveCameraSet(value);
            }
        }

        public virtual bool IsCameraPreviewActive
        {
            get
            {
                return m_IsCameraPreviewActive;
            }
            set
            {
                // As with ActiveCamera, the hook runs on every assignment. The base hook requests
                // an image only when the preview is being switched on.
                m_IsCameraPreviewActive = value;
                OnIsCameraPreviewActiveSet(value);
            }
        }

        public virtual bool IsUserInteractionSupported
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsWaxupScanBothWaySupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsScanningWithEditedDataSupported
        {
            get
            {
                return false;
            }
        }

        public virtual solverenScanManager.Model.AdditionalScanRegistrationType AdditionalScansAreUnregistered
        {
            get
            {
                return default(solverenScanManager.Model.AdditionalScanRegistrationType);
            }
        }

        public virtual bool PreparationScansAreExtraJawScans
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsTextureScanningSupported
        {
            get
            {
                return false;
            }
        }

        public virtual ReadOnlyCollection<TextureMode> SupportedTextureModes
        {
            get
            {
                // Returns the same shared read-only empty collection to every caller, so nothing
                // is allocated per call.
                return m_emptyTextureModeCollection;
            }
        }

        public TextureMode TextureMode
        {
            get
            {
                // Non-virtual; derived classes change behavior through GetCurrentTextureMode and
                // OnTextureModeSet. The base reports None and ignores assignments.
                return GetCurrentTextureMode();
            }
            set
            {
                OnTextureModeSet(value);
            }
        }

        [Obsolete]
        public virtual ArticulatorDoPlateScans ArticulatorDoPlateScans
        {
            get
            {
                return ArticulatorDoPlateScans.Always;
            }
        }

        public virtual solverenScanManager.Model.ArticulationOptionCollection ArticulationOptionsSupported
        {
            get
            {
                // Maps the obsolete plate-scan setting to a list whose first entry comes first in
                // the enum names: TransferScanDefault yields [TransferScan, ArticulatorScan], and
                // the base's Always yields [ArticulatorScan]. A value not listed in the switch
                // leaves the collection empty.
                var options = new solverenScanManager.Model.ArticulationOptionCollection(new solverenScanManager.Model.ArticulationOption[0]);
                switch (ArticulatorDoPlateScans)
                {
                    case ArticulatorDoPlateScans.Always:
                        options.Add(solverenScanManager.Model.ArticulationOption.ArticulatorScan);
                        break;
                    case ArticulatorDoPlateScans.Never:
                        options.Add(solverenScanManager.Model.ArticulationOption.TransferScan);
                        break;
                    case ArticulatorDoPlateScans.ArticulatorScanDefault:
                        options.Add(solverenScanManager.Model.ArticulationOption.ArticulatorScan);
                        options.Add(solverenScanManager.Model.ArticulationOption.TransferScan);
                        break;
                    case ArticulatorDoPlateScans.TransferScanDefault:
                        options.Add(solverenScanManager.Model.ArticulationOption.TransferScan);
                        options.Add(solverenScanManager.Model.ArticulationOption.ArticulatorScan);
                        break;
                }
                GC.KeepAlive(this);
                return options;
            }
        }

        public virtual bool ArticulatorTransferScanRequiresVestibularScan
        {
            get
            {
                return true;
            }
        }

        public virtual bool ArticulatorTransferScanAllowsPreregisteredPreparations
        {
            get
            {
                return false;
            }
        }

        public virtual bool ScannerAllowScanAgainAutomatically
        {
            get
            {
                return false;
            }
        }

        public virtual bool OmitCuttingOnRawData
        {
            get
            {
                return false;
            }
        }

        public virtual bool ScannerAllowArticulatorScanning
        {
            get
            {
                return false;
            }
        }

        public virtual bool ScannerHasSpecialArticulatorJigInsertPosition
        {
            get
            {
                return true;
            }
        }

        public virtual bool ScannerRequiresInfoOnUseTransferPlateWithLowerJawScans
        {
            get
            {
                return false;
            }
        }

        public virtual bool ScannerAllowUsingScanManagerInfo
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsScanDecoratorObject(ViewerObject vo)
        {
            return false;
        }

        /// <summary>
        /// Resolves a plugin by name: it strips any "#" suffix, optionally refreshes a downloaded
        /// package, loads the assembly from the plugin folder or beside the executable, and
        /// instantiates the type named after it. It then version-checks the instance, loads its
        /// configuration, icons and language file, and returns it. Installation problems come out
        /// as DentalScannerPluginInvalidInstallationException and other failures as
        /// DentalScannerException. Configuration, icon and language errors are shown to the user
        /// and do not abort creation.
        /// </summary>
        public static DentalScannerBase CreateDentalScannerInstance(string name)
        {
            if (String.IsNullOrEmpty(name))
                throw new NullReferenceException("ScannerName");

            // The allow-list check runs on the full name, before any "#" suffix is removed.
            if (!DentalScannerHelper.IsAllowedScannerName(name))
                throw new InvalidOperationException("ScannerName " + name + " is not possible in this version.");

            String originalName = name;
            try
            {
                // "Foo#2" splits into two parts, so the lookup name becomes "Foo" while
                // originalName keeps "Foo#2". "A#B#C" gives three parts and is used unchanged.
                if (name.Contains("#"))
                {
                    var nameParts = name.Split(new[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                    if (nameParts.Length == 2)
                        name = nameParts[0];
                }

                // For "Foo" this is AppDir\plugins\DentalScanners\Foo, made absolute by
                // DirectoryInfo. Storing it in the static resolve directory means the most
                // recently created scanner decides where MyResolveEventHandler looks.
                String pluginDir = ConfigBase.ApplicationSettings.AppDir + "\\plugins\\DentalScanners\\" + name;
                pluginDir = new DirectoryInfo(pluginDir).FullName;
                m_scannerBaseResolveDir = pluginDir;
                // For "Foo", baseName is "DentalScannerFoo" and the expected file is
                // pluginDir\DentalScannerFoo.dll; the type loaded later is
                // DentalScannerFoo.DentalScannerFoo.
                String baseName = "DentalScanner" + name;
                String assemblyFile = pluginDir + "\\" + baseName + ".dll";
                Assembly assembly = null;

                // The package step runs only when auto-download is allowed, an extension is
                // configured and the file retriever is not disabled. It also needs a package file
                // beside the expected DLL with that extension.
                if (ConfigBase.ApplicationSettings.DentalScanners_AllowAutoDownload
                    && !String.IsNullOrEmpty(ConfigBase.ApplicationSettings.DentalScanners_AutoDownloadFileExtension)
                    && !ConfigBase.ApplicationSettings.DynamicFileRetrieverDisabled)
                {
                    String packageFile = Path.ChangeExtension(assemblyFile, ConfigBase.ApplicationSettings.DentalScanners_AutoDownloadFileExtension);
                    if (File.Exists(packageFile))
                    {
                        try
                        {
                            var versionCheckResult = DynamicFileRetriever.ProcessWelnodorPackageSetFile(packageFile, true, true, false, null);
                            // Any result other than UpToDate or UpdateInstalled is turned into an
                            // exception, which the catch below rewraps as an installation error.
                            if (versionCheckResult != DynamicFileRetriever.VersionCheckResult.UpToDate
                                && versionCheckResult != DynamicFileRetriever.VersionCheckResult.UpdateInstalled)
                                throw new Exception("VersionCheckResult=" + versionCheckResult.ToString());
                        }
                        catch (Exception e)
                        {
                            throw new DentalScannerPluginInvalidInstallationException(String.Concat(ConfigBase.Translation["ScannerPackageDownloadFailed: "], e));
                        }
                    }
                }

                // The serializer is created and discarded; only the side effect of building the
                // XML serializer for List<PolygonSelectionGroup> is kept.
                new XmlSerializer(typeof(List<PolygonSelectionGroup>));

                if (!File.Exists(assemblyFile))
                {
                    // Fallback when the plugin folder has no DLL: the file must exist next to the
                    // entry assembly. It is then loaded by name through normal probing, without
                    // registering the resolve handler.
                    assemblyFile = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + baseName + ".dll";
                    if (!File.Exists(assemblyFile))
                        throw new DentalScannerException("Scanner plugin not found with baseName=" + baseName);

                    try
                    {
                        assembly = Assembly.Load(baseName);
                    }
                    catch (Exception e)
                    {
                        throw new DentalScannerPluginInvalidInstallationException("System::Reflection::Assembly::Load(baseName) failed with baseName=" + baseName, e);
                    }
                }
                else
                {
                    // The handler is removed and then added again, so repeated creations leave
                    // exactly one subscription. LoadFile binds this exact path, and the handler
                    // then supplies its dependencies from the plugin folder.
                    m_detachAssemblyResolveHandlerOnDispose = true;
                    DLLSearchPathUtil.RegisterDLLDirectory(pluginDir);
                    AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(MyResolveEventHandler);
                    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(MyResolveEventHandler);
                    try
                    {
                        assembly = Assembly.LoadFile(assemblyFile);
                    }
                    catch (Exception e)
                    {
                        throw new DentalScannerPluginInvalidInstallationException("System::Reflection::Assembly::LoadFile(assemblyFile) failed with baseName=" + assemblyFile, e);
                    }
                }

                // Receives originalName, so a "#"-suffixed request is passed on with its suffix
                // intact.
                CreateOrUpdateSettings(assembly, baseName, pluginDir, originalName);

                Type scannerType = null;
                try
                {
                    // Assembly.GetType(string) returns null rather than throwing when the type is
                    // missing. In that case the CreateInstance call below fails with
                    // ArgumentNullException and is reported as an installation error.
                    scannerType = assembly.GetType(baseName + "." + baseName);
                }
                catch (Exception e)
                {
                    throw new DentalScannerPluginInvalidInstallationException("Assembly loaded, but unable to load ScannerClass-Type", e);
                }

                DentalScannerBase scanner = null;
                try
                {
                    // A type that exists but does not derive from DentalScannerBase also ends up
                    // here, through the failed cast.
                    scanner = (DentalScannerBase)Activator.CreateInstance(scannerType);
                }
                catch (Exception e)
                {
                    throw new DentalScannerPluginInvalidInstallationException("Assembly loaded, Scanner Type found, but unable to create scanner instance", e);
                }

                if (scanner != null)
                {
                    // ScannerManagerVersion1Base is non-virtual and returns 3, so the real gate is
                    // the derived check: a plugin reporting 2 is rejected, while 3 or higher
                    // passes.
                    if (3 != scanner.ScannerManagerVersion1Base)
                        throw new DentalScannerPluginInvalidInstallationException("ScannerManagerVersion1Base is invalid cpp");
                    if (scanner.ScannerManagerVersion1Derived < scanner.ScannerManagerVersion1Base)
                        throw new DentalScannerPluginInvalidInstallationException("ScannerManagerVersion1Derived is invalid cpp");
                }

                // For "Foo" the file is pluginDir\DentalScannerFoo.ScannerConf. A load error is
                // shown to the user but not thrown, so the scanner is still returned, with a null
                // configuration.
                String configurationFile = pluginDir + "\\" + baseName + ".ScannerConf";
                solverenScanManager.Configuration.Model.ScannerConfiguration configuration = null;
                try
                {
                    configuration = solverenScanManager.Configuration.Model.ScannerConfiguration.Load(configurationFile);
                }
                catch (Exception e)
                {
                    String error = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e);
                    SolverenMessageBox.Show("An error occurred while loading scanner configuration file " + configurationFile + "\r\nError message:\r\n" + error);
                }

                // A configuration without the required StandardScan strategy is discarded after
                // the message, which has the same effect as a failed load.
                if (configuration != null && !configuration.IsValidConfiguration)
                {
                    SolverenMessageBox.Show("Scanner configuration file does not contain required scan strategy for scan type \"StandardScan\"");
                    configuration = null;
                }

                // The requested name is stored with its "#" suffix, so ScannerName tells apart
                // instances that share one plugin folder.
                scanner._ScannerName = originalName;
                scanner.m_ScannerConfiguration = configuration;

                // Icons load from pluginDir\icons when that folder exists; a failure is shown as
                // an information box and creation continues.
                String iconDir = String.Format("{0}\\icons", pluginDir, name);
                if (Directory.Exists(iconDir))
                {
                    try
                    {
                        ConfigBase.Icon.Load(iconDir);
                    }
                    catch (Exception e)
                    {
                        String message = "    Error processing icon directory: {0}." + Environment.NewLine + "    ERROR: {1}";
                        message = String.Format(message, iconDir, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
                        SolverenMessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }

                // With LanguageId "en" and name "Foo" this is
                // pluginDir\languages\en\scanner_Foo-en.xml. It uses the stripped name, so "Foo#2"
                // reads the same file.
                String languageFile = String.Format("{0}\\languages\\{1}\\scanner_{2}-{1}.xml", pluginDir, ConfigBase.ApplicationSettings.LanguageId, name);
                if (File.Exists(languageFile))
                {
                    try
                    {
                        ConfigBase.Translation.Load(languageFile);
                    }
                    catch (Exception e)
                    {
                        String message = "    Error loading language database file: {0}." + Environment.NewLine + "    ERROR: {1}";
                        message = String.Format(message, languageFile, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
                        SolverenMessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }

                return scanner;
            }
            catch (DentalScannerPluginInvalidInstallationException e)
            {
                // Installation errors keep their type when rewrapped, so callers can still tell
                // them apart. Everything else, including "plugin not found", becomes a
                // DentalScannerException. Both messages use the stripped name.
                throw new DentalScannerPluginInvalidInstallationException("Could not create scanner :" + name, e);
            }
            catch (Exception e)
            {
                throw new DentalScannerException("Could not create scanner :" + name, e);
            }
        }

        protected virtual void SetDefaultView(bool zoomToScanVolume, ViewDirection viewDirection)
        {
            if (m_Viewer != null)
            {
                // m starts as identity. ViewDirection values without a case below, such as Top,
                // keep it, and the view then uses the unrotated basis.
                var m = Matrix4.Identity;
                var n = ScannerFrontDirection;
                // A degenerate front direction falls back to +Y before normalizing, so the plane
                // below always has a usable normal.
                if (n.isNaN_Or_Infinity || n.isZeroVector)
                    n = Vec3.AxisY;
                n.Normalize();

                var plane = new CPlane(n, 0.0);
                var zAxis = Vec3.AxisZ;
                // Projecting world Z onto the plane perpendicular to the front direction gives the
                // up vector v1, and v2 = n × v1 completes the basis. For n = +Y, v1 = +Z and v2 =
                // Y × Z = +X.
                var v = plane.projectVector(zAxis);
                var v1 = v.GetNormalized();
                var v2 = n.Cross(v1);
                switch (viewDirection)
                {
                    case ViewDirection.Default:
                        // Angles are negative degrees converted to radians: -45° for Default and
                        // -90° for Front, about the sideways axis v2.
                        m = Matrix4.Rotation(v2, 45.0 / -180.0 * Math.PI);
                        break;
                    case ViewDirection.Front:
                        m = Matrix4.Rotation(v2, 90.0 / -180.0 * Math.PI);
                        break;
                }
                // All three axes are passed negated and then rotated. For n = +Y with Default,
                // this is (-X, -Y, -Z) turned -45° about +X.
                m_Viewer.SetViewAxes(m * -v2, m * -n, m * -v1);
                // With zooming, the non-empty scan volume is preferred over the full scene.
                // Without it, only the view center moves: to the scan volume, else to the scene
                // box, else nowhere.
                if (zoomToScanVolume)
                {
                    if (!ScanVolume.IsEmpty)
                        m_Viewer.ZoomToBox(ScanVolume);
                    else
                        m_Viewer.ZoomToFullScene();
                }
                else
                {
                    if (!ScanVolume.IsEmpty)
                        m_Viewer.SetViewCenter(ScanVolume.Center);
                    else if (!m_Viewer.SceneBox.IsEmpty)
                        m_Viewer.SetViewCenter(m_Viewer.SceneBox.Center);
                }

                m_Viewer.EnforceDrawNow();
                GC.KeepAlive(this);
            }
        }

        public void SetDefaultView(bool zoomToScanVolume)
        {
            SetDefaultView(zoomToScanVolume, ViewDirection.Default);
        }

        public void SetViewFromTop(bool zoomToScanVolume)
        {
            SetDefaultView(zoomToScanVolume, ViewDirection.Top);
        }

        public void SetViewFromFront(bool zoomToScanVolume)
        {
            SetDefaultView(zoomToScanVolume, ViewDirection.Front);
        }

        public virtual void ResetScanner()
        {
            //0.Check if we are scanning and if we should stop it
            if (IsScannerPresent && !IsStopped)
                StopScan();

            // DiscardScan runs on every reset. StopScan runs first only for a present scanner that
            // is not already stopped.
            DiscardScan();
        }

        // trigger notifyEventListenersWithDentalScannerButtonEvent
        public event DentalScannerButtonEventHandler DentalScannerButtonEvent;
        protected void raise_DentalScannerButtonEvent(DentalScannerBase scanner, ScannerKey key, bool? downEvent_false_upEvent_true)
        {
            // Copying the delegate to a local means a handler that unsubscribes between the null
            // check and the call cannot cause a null invocation. The raise_ methods run on the
            // caller's thread and report whichever scanner is passed in.
            DentalScannerButtonEventHandler h = DentalScannerButtonEvent;

            if (h != null)
                h(scanner, key, downEvent_false_upEvent_true);
        }

        /// <summary>
        /// Unlike raise_DentalScannerButtonEvent, this always reports this instance as the sender;
        /// it also fires synchronously on the calling thread.
        /// </summary>
        public void InvokeScannerButtonEventHandler(ScannerKey key, bool? downEvent_false_upEvent_true)
        {
            DentalScannerButtonEventHandler h = DentalScannerButtonEvent;

            if (h != null)
                h(this, key, downEvent_false_upEvent_true);
        }

        // trigger notifyEventListenersWithDentalScannerStateChanged
        public event DentalScannerStateChangedEventHandler DentalScannerStateChanged;
        protected void raise_DentalScannerStateChanged(DentalScannerBase scanner)
        {
            DentalScannerStateChangedEventHandler h = DentalScannerStateChanged;

            if (h != null)
                h(scanner);
        }

        public void InvokeDentalScannerStateChanged()
        {
            // Off the viewer's thread the method posts itself asynchronously and returns at once,
            // so subscribers run later on the viewer thread. With no viewer set, they run on the
            // caller's thread.
            if (m_Viewer != null && m_Viewer.InvokeRequired)
            {
                m_Viewer.BeginInvoke(new MethodInvoker(InvokeDentalScannerStateChanged));
                GC.KeepAlive(this);
            }
            else
            {
                DentalScannerStateChangedEventHandler h = DentalScannerStateChanged;

                if (h != null)
                    h(this);
            }
        }

        // trigger notifyEventListenersWithDentalScannerError
        public event DentalScannerErrorEventHandler DentalScannerError;
        protected void raise_DentalScannerError(DentalScannerBase scanner, Exception exception, object possibleAdditionalInformation)
        {
            DentalScannerErrorEventHandler h = DentalScannerError;

            if (h != null)
                h(scanner, exception, possibleAdditionalInformation);
        }

        /// <summary>
        /// A static trampoline whose signature matches the handler delegate, so BeginInvoke can
        /// target it with an argument array that includes the scanner. A null scanner is ignored.
        /// </summary>
        public static void _InvokeDentalScannerError(DentalScannerBase scanner, Exception exception, object possibleAdditionalInformation)
        {
            if (scanner != null) scanner.InvokeDentalScannerError(exception, possibleAdditionalInformation);
        }

        public void InvokeDentalScannerError(Exception exception, object possibleAdditionalInformation)
        {
            if (m_Viewer != null && m_Viewer.InvokeRequired)
            {
                object[] invokeArgs = { this, exception, possibleAdditionalInformation };
                // BeginInvoke does not wait, so the caller continues before subscribers see the
                // error. The exception object is passed by reference, not copied.
                m_Viewer.BeginInvoke(new DentalScannerErrorEventHandler(_InvokeDentalScannerError), invokeArgs);
                GC.KeepAlive(this);
            }
            else
            {
                DentalScannerErrorEventHandler h = DentalScannerError;

                if (h != null)
                    h(this, exception, possibleAdditionalInformation);
            }
        }

        public event DentalScannerScanProgressChangedHandler DentalScannerScanProgressChanged;
        protected void raise_DentalScannerScanProgressChanged(DentalScannerBase scanner, double scanProgress)
        {
            DentalScannerScanProgressChangedHandler h = DentalScannerScanProgressChanged;

            if (h != null)
                h(scanner, scanProgress);
        }
        public static void _InvokeDentalScannerScanProgressChanged(DentalScannerBase scanner, double scanProgress)
        {
            if (scanner != null) scanner.InvokeDentalScannerScanProgressChanged(scanProgress);
        }

        public void InvokeDentalScannerScanProgressChanged(double scanProgress)
        {
            // Marshals if the dispatcher is on another thread or the viewer requires invoke. When
            // a dispatcher is set it is always the target, at Render priority, even if only the
            // viewer check asked for marshaling.
            if ((m_DispatcherToTriggerGUIEventsOn != null && !m_DispatcherToTriggerGUIEventsOn.CheckAccess())
                || (m_Viewer != null && m_Viewer.InvokeRequired))
            {
                object[] invokeArgs = { this, scanProgress };
                if (m_DispatcherToTriggerGUIEventsOn != null)
                    m_DispatcherToTriggerGUIEventsOn.BeginInvoke(new DentalScannerScanProgressChangedHandler(_InvokeDentalScannerScanProgressChanged), DispatcherPriority.Render, invokeArgs);
                else
                    m_Viewer.BeginInvoke(new DentalScannerScanProgressChangedHandler(_InvokeDentalScannerScanProgressChanged), invokeArgs);
                GC.KeepAlive(this);
            }
            else
            {
                DentalScannerScanProgressChangedHandler h = DentalScannerScanProgressChanged;

                if (h != null)
                    h(this, scanProgress);
            }
        }

        public event DentalScannerScanFinishedHandler DentalScannerScanFinished;
        protected void raise_DentalScannerScanFinished(DentalScannerBase scanner, DentalScanDescription dentalScanDescription)
        {
            DentalScannerScanFinishedHandler h = DentalScannerScanFinished;

            if (h != null)
                h(scanner, dentalScanDescription);
        }
        public static void _InvokeDentalScannerScanFinished(DentalScannerBase scanner, DentalScanDescription dentalScanDescription)
        {
            if (scanner != null) scanner.InvokeDentalScannerScanFinished(dentalScanDescription);
        }

        /// <summary>
        /// Same pattern as the error path: post through the viewer when off its thread, else fire
        /// directly. The description object reaches subscribers after this method has already
        /// returned.
        /// </summary>
        public void InvokeDentalScannerScanFinished(DentalScanDescription dentalScanDescription)
        {
            if (m_Viewer != null && m_Viewer.InvokeRequired)
            {
                object[] invokeArgs = { this, dentalScanDescription };
                m_Viewer.BeginInvoke(new DentalScannerScanFinishedHandler(_InvokeDentalScannerScanFinished), invokeArgs);
                GC.KeepAlive(this);
            }
            else
            {
                DentalScannerScanFinishedHandler h = DentalScannerScanFinished;

                if (h != null)
                    h(this, dentalScanDescription);
            }
        }

        public event DentalScannerScanFailedHandler DentalScannerScanFailed;
        protected void raise_DentalScannerScanFailed(DentalScannerBase scanner, DentalScanDescription dentalScanDescription, Exception exception, object possibleAdditionalInformation)
        {
            DentalScannerScanFailedHandler h = DentalScannerScanFailed;

            if (h != null)
                h(scanner, dentalScanDescription, exception, possibleAdditionalInformation);
        }
        public static void _InvokeDentalScannerScanFailed(DentalScannerBase scanner, DentalScanDescription dentalScanDescription, Exception exception, object possibleAdditionalInformation)
        {
            if (scanner != null) scanner.InvokeDentalScannerScanFailed(dentalScanDescription, exception, possibleAdditionalInformation);
        }

        /// <summary>
        /// Carries both the scan description and the failure. Like the other Invoke* methods, it
        /// ignores DispatcherToTriggerGUIEventsOn and marshals only through the viewer.
        /// </summary>
        public void InvokeDentalScannerScanFailed(DentalScanDescription dentalScanDescription, Exception exception, object possibleAdditionalInformation)
        {
            if (m_Viewer != null && m_Viewer.InvokeRequired)
            {
                object[] invokeArgs = { this, dentalScanDescription, exception, possibleAdditionalInformation };
                m_Viewer.BeginInvoke(new DentalScannerScanFailedHandler(_InvokeDentalScannerScanFailed), invokeArgs);
                GC.KeepAlive(this);
            }
            else
            {
                DentalScannerScanFailedHandler h = DentalScannerScanFailed;

                if (h != null)
                    h(this, dentalScanDescription, exception, possibleAdditionalInformation);
            }
        }
        #endregion desktop scan general
        public virtual void CreateModel(ViewerObject writeToThisObject, bool triangulate, AsyncOperationWatchDog watchDog)
        {
        }

        public virtual bool RestoreScanBackup()
        {
            return false;
        }
        #region DentalScanner Settings

        /// <summary>
        /// Specifies the Dispachter that will used to create External Events in the main gui thread
        /// </summary>
        public Dispatcher DispatcherToTriggerGUIEventsOn
        {
            get
            {
                return m_DispatcherToTriggerGUIEventsOn;
            }
            set
            {
                m_DispatcherToTriggerGUIEventsOn = value;
            }
        }

        public string DentalScannersBaseDir
        {
            get
            {
                // Same root the factory builds plugin paths from, ending in a separator so a
                // plugin name can be appended directly.
                string userPath = "\\plugins\\DentalScanners\\";
                string path = ConfigBase.ApplicationSettings.AppDir + userPath;
                GC.KeepAlive(this);

                return path;
            }
        }

        /// <summary>
        /// Normally, the name of this scanner is the part in the derived classname after the term "DentalScanner", for example DentalScannerThermo will result in "Thermo".
        /// If this results in a name which should be different, for example a name with whitespaces, you may set it otherwise which will override the above logic.
        /// </summary>
        public string ScannerName
        {
            get
            {
                // A name the factory stored wins. Otherwise the prefix is stripped
                // case-insensitively from the type name: "DentalScannerFoo" and "dentalscannerFoo"
                // both give "Foo", and a type without the prefix keeps its full name.
                if (!String.IsNullOrEmpty(_ScannerName))
                {
                    GC.KeepAlive(this);

                    return _ScannerName;
                }

                String name = GetType().Name;
                if (name.ToLowerInvariant().StartsWith("dentalscanner"))
                    name = name.Substring("DentalScanner".Length);

                GC.KeepAlive(this);

                return name;
            }
        }

        #endregion DentalScanner Settings

        #region implementation of DBViewerCallbacks pointer based
        private unsafe ScannerDentalBaseViewerCallbacks* m_pScannerDentalBaseViewerCallbacks;

        #endregion implementation of DBViewerCallbacks pointer based

        #region ScanWizardPositionInViewer property
        private ValueType m_scanWizardPositionInViewer;
        public ValueType ScanWizardPositionInViewer
        {
            get
            {
                return m_scanWizardPositionInViewer;
            }
            set
            {
                // The hook always receives the previous and new boxed values, even when they are
                // equal.
                ValueType oldRectangle = m_scanWizardPositionInViewer;
                m_scanWizardPositionInViewer = value;
                OnscanWizardPositionInViewerChanged(value, oldRectangle);
            }
        }
        #endregion ScanWizardPositionInViewer property

        // available to derived classes
        // provided by derived classes
        public virtual void OnViewerDrawObjectsBefore()
        {
        }

        public virtual void OnViewerDrawHudAfter()
        {
        }

        public virtual bool ScannerDeliversTrianglePatchesInsteadOfPointClouds
        {
            get
            {
                return false;
            }
        }

        public double PointCloudRenderingSize
        {
            get
            {
                return m_PointCloudRenderingSize;
            }
            set
            {
                m_PointCloudRenderingSize = value;
            }
        }

        /// <summary>
        /// Determines, if the current scanner is ordorientated at the given camera view (i.e. it is possible to scan with it).
        /// The view is described with the view matrix.
        /// </summary>
        /// <param name="mat">The view matrix with which one can scan in theory.</param>
        /// <returns>Null if no prediction is available.</returns>
        public virtual bool? IsScannableFromCurrentView(Matrix4 mat)
        {
            // Null means no prediction. GetNearestScannableView accepts only an explicit true, so
            // with this base implementation it never finds a candidate.
            return null;
        }

        /// <summary>
        /// Gets the nearest view matrix on which the current scanner is orientated.
        /// Note: For integration in viewer use it is not recommended to modify the original rotation
        /// because that reflects the real view position. But if UI shows only a scanner animation
        /// or the scanner itself is somehow moving simulating the new position, one may use it.
        /// </summary>
        /// <param name="mat">The current view on which we scan newly.</param>
        /// <returns>The transformation matrix for a view on which it seems the scanner-movement is minimal.</returns>
        public virtual Matrix4 GetNearestScannableView(Matrix4 mat)
        {
            // Brute-force search: it tries every pair of 1° rotations about two axes perpendicular
            // to the view direction, 360 × 360 = 129,600 candidates, and asks
            // IsScannableFromCurrentView about each. Among the scannable ones it keeps the one
            // whose view direction is closest in angle to the input's. With no scannable candidate
            // it returns mat unchanged, after running the full loop.
            int a, b;
            double bestAngle = double.PositiveInfinity, angle;
            Matrix4 ret = mat;

            // riht now view is front view. Transform it to along-view-y-axis view.
            Vec3 vz = Vec3.AxisZ;
            // The transposed matrix maps view-space Z back to world space, giving the direction
            // the input view looks along.
            Vec3 inv_vz_row = mat.Transposed.MultDirMatrix(vz);
            Vec3 inv_vz_row_normed = inv_vz_row.GetNormalized();

            // The components pass through float, so the direction and everything derived from it
            // carry single precision.
            double sz = (float)inv_vz_row_normed.z;
            double sy = (float)inv_vz_row_normed.y;
            double sx = (float)inv_vz_row_normed.x;

            // Both planes share the same normal; u and s are its two in-plane basis vectors and
            // serve as the rotation axes.
            CPlane plane1 = new CPlane(new Vec3(sx, sy, sz), 0.0);

            Vec3 u = plane1.BasisVector0;

            CPlane plane2 = new CPlane(new Vec3(sx, sy, sz), 0.0);

            Vec3 s = plane2.BasisVector1;

            for (b = 0; b < 360; ++b) // x-axis-y-axis in-sheet rotation
            {
                for (a = 0; a < 360; ++a) // z-axis rotation
                {
                    double ang_b = (float)((float)b / 180.0 * (float)Math.PI);
                    Matrix4 m = Matrix4.Rotation(u, ang_b);

                    double ang_a = (float)((float)a / 180.0 * (float)Math.PI);
                    Matrix4 m1 = Matrix4.Rotation(s, ang_a);

                    // Candidates are the input matrix rotated first about s by a degrees and then
                    // about u by b degrees.
                    Matrix4 matTrans = m * m1 * mat;
                    if (IsScannableFromCurrentView(matTrans) == true)
                    {
                        //Determine the angle between around view-y and scanner-front-axis (our scanner is y-axis orientated).
                        Vec3 vViewY = matTrans.Transposed.MultDirMatrix(Vec3.AxisZ);
                        Vec3 vViewYn = vViewY.GetNormalized();

                        // The comparison axis is the input view's direction (sx, sy, sz), not
                        // ScannerFrontDirection, so the search minimizes how far the view turns.
                        Vec3 scannerFrontAxis = new Vec3(sx, sy, sz);
                        angle = vViewYn.CalculateInnerAngle(scannerFrontAxis);

                        // The strict comparison keeps the first minimum found in b-then-a order,
                        // so ties go to the smallest b, then the smallest a.
                        if (bestAngle > angle)
                        {
                            bestAngle = angle;
                            ret = matTrans;
                        }
                    }
                }
            }

            GC.KeepAlive(this);

            return ret;
        }

        /// <summary>
        /// Estimates the scan which was made on a specific view.
        /// Returns null, if method is not implemented.
        /// </summary>
        public virtual bool? EstimateScanFromViewRotatationAngles(Matrix4 matView, ref int out_a, ref int out_b)
        {
            return null;
        }

        /// <summary>
        /// Moves scanner to a specified scan ordered in angles and the index should be the being one from digital motion.
        /// </summary>
        public virtual bool MoveTo(int a, int b)
        {
            return false;
        }

        public virtual bool SetRegionOfInterestByPreviewScan(ViewerObject before, ViewerObject after)
        {
            return false;
        }

        /// <summary>
        /// Forwards with no "before" object, so derived classes only need to override the
        /// two-argument overload.
        /// </summary>
        public virtual bool SetRegionOfInterestByPreviewScan(ViewerObject after)
        {
            return SetRegionOfInterestByPreviewScan(null, after);
        }

        public virtual bool ClearRegionOfInterest()
        {
            return false;
        }

        public virtual bool SetSelectionByPolygon(List<PolygonSelectionGroup> polygonSelectionGroups)
        {
            return false;
        }

        /// <summary>
        /// This is called after "new" or after exit pause. This overloaded member has no parameter and is old.
        /// </summary>
        public virtual bool InitScannerInterface()
        {
            return true;
        }

        public virtual bool InitScannerInterfaceParameters(String ScannerName, String HostNameOrNullForDefault, int portOr0ForDefault)
        {
            return true;
        }

        /// <summary>
        /// The total scanner state can be switched to scanning if the scanner itself is temporary deactivated (NotPresent ->IdleNotScanning).
        /// But the status matters on calling StartScan()! If the scanner is not present, one cannote start scanning (because of calibration machines).
        /// </summary>
        public virtual bool IsStopped
        {
            get
            {
                // Both NotPresent and Stopped count as stopped, so ResetScanner skips StopScan for
                // either state.
                return (State == ScannerState.NotPresent) || (State == ScannerState.Stopped);
            }
        }

        /// <summary>
        /// Must totaly restart the scanner if paused or put it back to prepared state.
        /// If the argument desc.old_regOnStandardScan is true, the data should already stored internally and if this method is called it should only restart scanning without storing data.
        /// </summary>
        public virtual bool StartScan(DentalScanDescription desc)
        {
            return false;
        }

        public virtual bool SimulateScanningForDebugging()
        {
            return false;
        }

        public virtual bool StopScan()
        {
            return false;
        }

        public virtual bool DiscardScan()
        {
            return false;
        }

        public virtual bool PauseScan()
        {
            return false;
        }

        public virtual bool ResetAxisPositions(bool async)
        {
            // Resetting axes means moving home; the base MoveHome does nothing and returns false.
            return MoveHome(async);
        }

        public virtual bool MoveHome(bool async)
        {
            return false;
        }

        /// <summary>
        /// This method should be called every 200 milliseconds by the viewer to force taking a new
        /// camera image if the scanner runs in preview mode.
        /// </summary>
        /// <param name="evenWhenScannerIsNotStopped">defines procedure which depends on state of scanner interface</param>
        /// <returns>true, if scanner does not supports this because there is no camera on it or there is no preview mode or for certain reasons.</returns>
        public virtual bool ForceCameraImageUpdate(bool evenWhenScannerIsNotStopped)
        {
            return false;
        }

        public Viewer ViewerForScannerRendering
        {
            get
            {
                return m_Viewer;
            }
            set
            {
                // Assignment goes through SetViewer in the partial class, while the getter returns
                // the field directly.
                SetViewer(value);
            }
        }

        public bool ViewerForScannerRendering_AllowsCameraImageUpdateByTimerNow
        {
            get
            {
                // A timer-driven image update is allowed only when the preview is active and the
                // viewer is initialized. The mouse must not be in view mode, no button may be
                // down, and no polygon selection may have clicks pending. A null or uninitialized
                // viewer gives false.
                if (IsCameraPreviewActive == false)
                    return false;

                var v = m_Viewer;

                if (v != null && v.IsInitialized)
                {
                    if (m_Viewer.IsMouseViewIsActivated)
                    {
                        GC.KeepAlive(this);

                        return false;
                    }

                    // The left button is checked both through the native viewer and through
                    // WinForms, so a press seen by either one blocks the update.
                    if (DBaseLib.isLeftMouseDown(v.getViewerNative()) == false && Control.MouseButtons == MouseButtons.None)
                    {
                        #region additional checks
                        // A polygon selection counts as in progress only when the mode is on and
                        // at least one click has been recorded; an active mode with no clicks
                        // still allows updates.
                        if (v.PolygonSelectionMode != PolygonSelectionMode.Off)
                        {
                            var coord = v.PolygonSelectionClicks;
                            if (coord != null && coord.Count > 0)
                            {
                                GC.KeepAlive(this);

                                return false;
                            }
                        }
                        #endregion additional checks

                        return true;
                    }

                    return false;
                }

                GC.KeepAlive(this);
                
                return false;
            }
        }

        public virtual void ApplyCutToPointCloud(ViewerObject vo)
        {
        }

        /// <summary>
        /// Defines the expected articulator set option by the uesr. If defined return value must be compared
        /// to the set value. Scanning procedure flag is taken directly from already set value. Getter returns
        /// just as stored value
        /// </summary>
        public virtual solverenScanManager.Model.ArticulationOption CurrentArticulationOption
        {
            get
            {
                // The static debug flag is shared by all scanners, so enabling it logs reads and
                // writes of this option for every instance.
                if (m_DebugScanManager == true)
                {
                    String option = m_CurrentArticulationOption.ToString();
                    Viewer.LogPrintf("DentalScannerBase: CurrentArticulationOption = " + option);
                }

                GC.KeepAlive(this);

                return m_CurrentArticulationOption;
            }
            set
            {
                if (m_DebugScanManager == true) 
                {
                    String option = value.ToString();
                    Viewer.LogPrintf("DentalScannerBase: CurrentArticulationOption set to " + option);
                }

                m_CurrentArticulationOption = value;
            }
        }

        /// <summary>
        /// Flag to indicate the presence of a magnet electronic or not. This is necessayr for us
        /// to rpoperly set the jig installde flag in @see SolverenScanManager.Coord.ManagementCoordinator::emitScanMovementParametersInstalled
        /// since this flag is at that time still unknown to the UX and has to be set inside the @see SolverenScanManager.Coord.ManagementCoordinator
        /// </summary>
        public virtual bool IsArticulatorJigInstalled
        {
            get
            {
                return m_ArticulatorJigInstalled;
            }
            set
            {
                m_ArticulatorJigInstalled = value;
            }
        }

        public virtual bool MoveToArticulatorJigInsertPosition()
        {
            return false;
        }

        #region Variables
        private int m_ActiveCamera;

        private bool m_IsCameraPreviewActive;

        protected virtual void OnScanHolderFixationActiveChanged()
        {
        }

        /// <summary>
        /// Passes false, so derived ForceCameraImageUpdate overrides may skip the refresh while a
        /// scan is running; the camera id itself is not forwarded.
        /// </summary>
        protected virtual void OnActiveCameraSet(int cameraId)
        {
            if (IsCameraPreviewActive)
                ForceCameraImageUpdate(false);
        }

        protected virtual void OnIsCameraPreviewActiveSet(bool isCameraPreviewActive)
        {
            if (isCameraPreviewActive)
                ForceCameraImageUpdate(false);
        }

        protected virtual void OnscanWizardPositionInViewerChanged(ValueType newRectangle, ValueType oldRectangle)
        {
        }

        protected virtual bool OnCameraModeSet(CameraMode cameraModeNew, CameraMode cameraModeOld, Rect rect)
        {
            return true;
        }

        private DentalBaseDotNet.Viewer m_Viewer;

        protected virtual TextureMode GetCurrentTextureMode()
        {
            return TextureMode.None;
        }

        protected virtual void OnTextureModeSet(TextureMode newTextureMode)
        {
        }

        /// <summary>
        /// Returns the rotation matrix to be used in the current scan. Derived classes
        /// should overwrite to generate their own custom scan rotations. By default, the rotation
        /// time from the xml configuration.
        /// </summary>
        /// <param name="scanDescr">The description of the current scan containing the scanType as the index for the underling <see cref="solverenScanManager.Configuration.Model.ScanStrategy"/>.</param>
        protected virtual Matrix4 GetRotationMatrix(DentalScanDescription scanDescr)
        {
            // Starts from identity and stays there when there is no configuration or no strategy
            // matches. Non-zero angles, in degrees, are appended in X, then Y, then Z order. For
            // example RotX = 90 with the others 0 gives a single rotation of π/2 about X.
            var rotation = Matrix4.Identity;

            if (m_ScannerConfiguration != null)
            {
                // The lookup falls back to the standard strategy when the scan type has none of
                // its own.
                var scanStrategy = m_ScannerConfiguration.GetStrategyForScanTypeOrStandard(scanDescr.ScanType);

                if (scanStrategy != null)
                {
                    var rotX = scanStrategy.RotX;
                    var rotY = scanStrategy.RotY;
                    var rotZ = scanStrategy.RotZ;

                    // Zero angles are skipped, so an all-zero strategy returns an exact identity
                    // matrix rather than a product of identity rotations.
                    if (rotX != 0)
                        rotation = rotation * Matrix4.Rotation(Vec3.AxisX, (float)((float)rotX / 180.0 * (float)Math.PI));
                    if (rotY != 0)
                        rotation = rotation * Matrix4.Rotation(Vec3.AxisY, (float)((float)rotY / 180.0 * (float)Math.PI));
                    if (rotZ != 0)
                        rotation = rotation * Matrix4.Rotation(Vec3.AxisZ, (float)((float)rotZ / 180.0 * (float)Math.PI));
                }
            }

            GC.KeepAlive(this);
            return rotation;
        }

        #endregion Variables

        #region Scanner specific settings Helper
        /// <summary>
        /// The instance of the settings provider object.
        /// </summary>
        protected static DentalScannerSettingsProviderBase ScannerSettings
        {
            get
            {
                // Asks for the exact base type, which has its own cache entry, separate from any
                // derived provider type used through GetSettings<T>.
                return GetSettings<DentalScannerSettingsProviderBase>();
            }
        }
        protected static T GetSettings<T>() where T : DentalScannerSettingsProviderBase
        {
            // The cache is keyed by the exact type T and shared by all scanners in the process.
            // Each provider type is created once, through its parameterless constructor, on first
            // request.
            var type = typeof(T);
            //increase refresh performance
            if (!m_settingsMapping.ContainsKey(type))
            {
                var mySettingsProvider = (DentalScannerSettingsProviderBase)Activator.CreateInstance(type);
                m_settingsMapping.Add(type, mySettingsProvider);
            }

            // The cast always succeeds, because the entry for typeof(T) was created as T.
            return (T)m_settingsMapping[type];
        }

        protected static void ResetSettings(DentalScannerSettingsProviderBase settingsInstance)
        {
            if (settingsInstance != null)
            {
                // Removing by runtime type means the next GetSettings for that type builds a new
                // instance. Removing a missing key is a no-op, and null is ignored.
                var settingsType = settingsInstance.GetType();
                m_settingsMapping.Remove(settingsType);
            }
        }

        private static string m_scannerBaseResolveDir = null;
        private static Assembly MyResolveEventHandler(Object sender, ResolveEventArgs args)
        {
            // Until a plugin has been created from its folder there is no directory to search, so
            // every request falls through to the runtime's normal failure.
            if (m_scannerBaseResolveDir == null)
                return null;

            Assembly assembly = null;

            if (args != null && !String.IsNullOrEmpty(args.Name))
            {
                var fileBaseName = args.Name.Split(new[] { "," }, StringSplitOptions.None)[0];
                var name = new AssemblyName(args.Name).Name;
                // Satellite resource assemblies are declined at once, so missing localized
                // resources fall back to neutral ones instead of loading files from the plugin
                // folder.
                if (name.EndsWith(".resources"))
                {
                    return null;
                }
                string file = null;
                var checkPath = m_scannerBaseResolveDir;
                {
                    file = System.IO.Path.Combine(checkPath, string.Format("{0}.{1}", fileBaseName, "dll"));
                    if (!System.IO.File.Exists(file))
                    {
                        var checkForExe = System.IO.Path.ChangeExtension(file, ".exe");
                        if (System.IO.File.Exists(checkForExe))
                            file = checkForExe;
                        else
                            file = null;
                    }
                }
                if (file == null)
                {
                    // Second location: the directory of this base assembly, searched with the same
                    // DLL-then-EXE rule.
                    checkPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    file = System.IO.Path.Combine(checkPath, string.Format("{0}.{1}", fileBaseName, "dll"));
                    if (!System.IO.File.Exists(file))
                    {
                        var checkForExe = System.IO.Path.ChangeExtension(file, ".exe");
                        if (System.IO.File.Exists(checkForExe))
                            file = checkForExe;
                        else
                            file = null;
                    }
                }
                if (file == null)
                {
                    return null;
                }
                try
                {
                    // LoadFrom is used for the file found. A load failure is reported without
                    // throwing, and null is returned so the runtime raises its own load error.
                    assembly = Assembly.LoadFrom(file);
                }
                catch (Exception e)
                {
                    ErrorReporting.HandleException(new Exception("DentalScannerBase: Could not load existing assembly: " + file, e), false);
                }
            }
            return assembly;
        }

        private static Dictionary<String, String> BuildSettingFileList(String pluginDir, String pluginName, bool scannerSpecificOnly)
        {
            // Maps each candidate settings file path to an alias, or to null for none. Entries are
            // added in a fixed order: plugin defaults, plugin settings and scanner settings in the
            // application config folder, then optionally the application defaults, settings and
            // user settings.
            var fileList = new Dictionary<String, String>();

            // For pluginName "Foo" the files are scanner-Foo-defaultsettings.xml and
            // scanner-Foo-settings.xml.
            var settingsName = String.Format("scanner-{0}", pluginName);

            String scannerSpecificConfigDir = System.IO.Path.Combine(pluginDir, "config");
            //specific defaults
            fileList.Add(System.IO.Path.Combine(scannerSpecificConfigDir, settingsName + "-defaultsettings.xml"), null);
            //specific settings
            fileList.Add(System.IO.Path.Combine(scannerSpecificConfigDir, settingsName + "-settings.xml"), null);

            // The scanner-specific file in the application config folder comes after the two
            // plugin files, so it can override plugin defaults and plugin settings.
            String applicationConfigDir = ConfigBase.ApplicationSettings.ConfigDir;

            //override default and user by specific, so no application settings should override them!
            fileList.Add(System.IO.Path.Combine(applicationConfigDir, settingsName + "-settings.xml"), null);

            // The application-wide files are tagged with the ApplicationSettingsProviderCAD alias,
            // presumably so their entries are read under that provider's name; they are skipped
            // when only scanner-specific files are wanted.
            if (!scannerSpecificOnly)
            {
                //if you hace files without settingsName in front you cannot put this in the upper if-statemnt

                //application defaults
                fileList.Add(System.IO.Path.Combine(applicationConfigDir, "defaultsettings.xml"), "ApplicationSettingsProviderCAD");
                //application settings
                fileList.Add(System.IO.Path.Combine(applicationConfigDir, "settings.xml"), "ApplicationSettingsProviderCAD");
                //application user settings
                fileList.Add(System.IO.Path.Combine(ConfigBase.ApplicationSettings.UserSettingsDirectory, "DentalCAD\\usersettings.xml"), "ApplicationSettingsProviderCAD");
            }

            return fileList;
        }

        private static Dictionary<String, String> BuildSettingFileList(String pluginDir, String pluginName)
        {
            return BuildSettingFileList(pluginDir, pluginName, false);
        }

        private static void UpdateSettingsFromFile(DentalScannerSettingsProviderBase settingsInstance, string path, string alias)
        {
            //variables
            ISet<string> aliases = new HashSet<string>();
            // A null alias leaves the set empty rather than adding a null entry.
            if (alias != null)
                aliases.Add(alias);

            //load the settings withput asking of backup (which should be unnecessary because settings should always be loadable!
            try
            {
                // A missing file is silently skipped, so optional entries from
                // BuildSettingFileList cost nothing.
                if (System.IO.File.Exists(path))
                {
                    bool? backupNeeded = null;
                    ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(path,
                    settingsInstance, null, null, aliases, false, backupNeeded);
                }
            }
            catch (Exception e)
            {
                // Errors are only traced, never thrown, so one bad file does not stop the
                // remaining files from loading.
                string error = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e);
                Trace.WriteLine(String.Format("Error processing {0} with alias {1}. Error: {2}", path, alias, error));
            }
        }

        private static ReadOnlyCollection<TextureMode> m_emptyTextureModeCollection = new ReadOnlyCollection<TextureMode>(new List<TextureMode>());
        /// <summary>
        /// Not synchronized and never cleared except through ResetSettings, so providers live for
        /// the rest of the process.
        /// </summary>
        private static Dictionary<Type, DentalScannerSettingsProviderBase> m_settingsMapping = new Dictionary<Type, DentalScannerSettingsProviderBase>();
        #endregion Scanner specific settings Helper

        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is ignored, so the same cleanup runs from Dispose() and from the
            // finalizer.
            CallDisposingStuffInMainThreadIfApplicable();
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization stops the finalizer from running the cleanup a second time
            // after an explicit Dispose().
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
