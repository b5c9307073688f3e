/*
 * Opens an exported route in an external program chosen in the settings. It offers a fixed set of
 * route formats and a single target. RefreshUI sets enable flags on the settings and on the
 * provider itself from the chosen format and target. ValidateSettings checks the values specific
 * to this provider and then defers to ValidateCommonSettings. RunExportAsync writes the route as a
 * GPX file into the temp folder and then starts the configured application with that file's path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Export
{
    public class ApplicationExportProvider : GarminXT2ExportProvider
    {

        /// <summary>
        /// Both maps pair an enum key with a localized display string from Resources; each is built
        /// on its first get and cached.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.Application;

        public ApplicationExportProvider() : base()
        {
        }

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                // Built only once, so every later call returns the same dictionary instance and
                // any change a caller makes to it persists.
                if (supportedExportFormats is null)
                {
                    supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();

                    supportedExportFormats.Add(ExportRouteFormatEnum.AllPoints, Resources.ComboBoxItem_RouteExportOptionsALL);
                    supportedExportFormats.Add(ExportRouteFormatEnum.ViaPoints, Resources.ComboBoxItem_RouteExportOptionsViaPoints);
                    supportedExportFormats.Add(ExportRouteFormatEnum.MaxViaPoints, Resources.ComboBoxItem_RouteExportOptionsMaxViaPoints);
                    supportedExportFormats.Add(ExportRouteFormatEnum.BMWConnectedRide, Resources.ComboBoxItem_RouteExportBMWConnectedRideApp);
                    supportedExportFormats.Add(ExportRouteFormatEnum.BaseCampOptimizedRoute, Resources.ComboBoxItem_RouteExportOptionsOptimize);
                    supportedExportFormats.Add(ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine, Resources.ComboBoxItem_RouteExportOptionsOptimizeAutoRefine);
                    supportedExportFormats.Add(ExportRouteFormatEnum.Track, Resources.ComboBoxItem_ExportComplexRoutesAsTracksAutomatically);
                    supportedExportFormats.Add(ExportRouteFormatEnum.ITN, Resources.ComboboxItem_ExportTomTomITN);
                    supportedExportFormats.Add(ExportRouteFormatEnum.WayPointList, Resources.ComboBoxItem_RouteExportOptionWaypoints);
                    supportedExportFormats.Add(ExportRouteFormatEnum.BMWBimmerXML, Resources.ComboBoxItem_RouteExportOptionBMWBimmer);
                    supportedExportFormats.Add(ExportRouteFormatEnum.JSON, Resources.ComboBoxItem_RouteExportOptionJSON);
                }

                return supportedExportFormats;
            }
        }

        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                if (supportedExportTargets is null)
                {
                    supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    // Application is the only target this provider offers.
                    supportedExportTargets.Add(ExportRouteTargetEnum.Application, Resources.ComboBoxItem_RouteExportOptionsOpenInApplication);
                }

                return supportedExportTargets;
            }
        }

        public override bool IsGarminMemoryCardSupported => false;

        public override bool IsApplicationSupported => true;

        public override bool IsCloudExportSupported => false;

        public override bool IsARSupported => false;

        /// <summary>
        /// The flags on settings and on this provider are recomputed on each call from the current
        /// format and target, so calling this again after a selection changes keeps them in step.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            settings.IsKnownDevicesListEnabled = (settings.ExportRouteTarget == ExportRouteTargetEnum.Device);
            settings.IsMaxViaPointsEnabled = (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints);
            // AR is switched on only for the two auto-refine formats; ValidateSettings then
            // enforces the AR number rules whenever this flag is true.
            settings.IsAREnabled = (settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine || settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRideAutoRefine);

            this.IsGarminMemoryCardSupported = (settings.ExportRouteTarget == ExportRouteTargetEnum.Device);
            // Shaping points apply to both BaseCamp-optimized formats, but the ignore-highways
            // refinement applies only to the auto-refine variant.
            this.IsShapingPointsSupported = (settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRoute || settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine);
            this.IsRefineIgnoreHighwaysSupported = (settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine);

            // ExportSettings may be null, in which case the UI refresh is skipped.
            ExportSettings?.RefreshUI();
        }

        /// <summary>
        /// Returns false at the first rule that fails, so the later checks, including the common
        /// ones, never run for settings that are already invalid.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            // A maximum is only required for the MaxViaPoints format. For example, MaxViaPoints
            // with RoutingPointsMaximum 0 fails, while AllPoints with 0 passes this check.
            if ((settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints && settings.RoutingPointsMaximum <= 0))
            {
                return false;
            }

            // With the Application target, an empty program path would leave nothing to launch in
            // RunExportAsync.
            if (settings.ExportRouteTarget == ExportRouteTargetEnum.Application && string.IsNullOrEmpty(settings.Application))
            {
                return false;
            }

            // The two AR modes use different fields. With individual numbering off, ARMaxNumber
            // must be non-zero. With it on, ARIndividualNumber must be at least 1, so 0 or -2
            // fails.
            if (settings.IsAREnabled)
            {
                if (!settings.IsARIndividualNumberEnabled && settings.ARMaxNumber == 0)
                {
                    return false;
                }
                if (settings.IsARIndividualNumberEnabled && settings.ARIndividualNumber <= 0)
                {
                    return false;
                }
            }

            // The base class's shared checks run only after all the checks specific to this
            // provider have passed.
            return ValidateCommonSettings(settings);
        }

        /// <summary>
        /// Returns true once the launch has been issued and false on any failure. Each failure is
        /// also reported to the user in a message box owned by parent.
        /// </summary>
        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                // The prefix from settings is added to the route's GPX filename, and the result
                // goes into the temp folder, not a folder the user picks.
                var filenameGpx = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                var outputPathFile = Path.Combine(PathHelper.GetTempFolder(), filenameGpx);

                var result = await GpxHelper.ExportRouteCoreV6Async(route, outputPathFile, settings);
                // The exporter's return value is treated as the written file's path, and a missing
                // file counts as a failed export.
                if (File.Exists(result))
                {
                    var psi = new ProcessStartInfo(settings.Application);
                    psi.WindowStyle = ProcessWindowStyle.Maximized;
                    // The path is wrapped in quotes so a temp path containing spaces reaches the
                    // program as a single argument.
                    psi.Arguments = "\"" + result + "\"";
                    // The started process is not waited on, so true means only that the launch was
                    // issued, not that the program opened the file.
                    Process.Start(psi);
                    return true;
                }

                MessageBoxEx.Show(parent, Resources.Text_ExportingTheRoutesFailed, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
            catch (Exception ex)
            {
                // Any exception, including one from Process.Start when the program path is bad, is
                // shown with its message, and the method returns false.
                MessageBoxEx.Show(parent, Resources.Error_AnErrorOccured + " " + ex.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }

            return false;
        }
    }
}
