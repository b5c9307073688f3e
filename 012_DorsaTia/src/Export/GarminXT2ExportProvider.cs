/*
 * Configures the export for one device model and reuses the parent provider's export code, which
 * it does not override, so device, file, instant-sharing and cloud exports run as in the parent.
 * It offers the same five formats and three targets as the parent. Unlike the parent, it reports
 * AR as supported and turns the memory-card option on only while the target is Device. Its own
 * backing fields hold the memory-card, shaping-point, ignore-highways and offline flags, which
 * RefreshUI and ValidateSettings update, in that order.
 */
using System.Collections.Generic;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using Resources = DorsaTia.Properties.Resources;

namespace DorsaTia.Export
{
    /// <summary>
    /// This class implements the export for Garmin XT2
    /// </summary>
    public class GarminXT2ExportProvider : GarminOtherExportProvider
    {
        #region Private Fields
        /// <summary>
        /// Caches and backing fields read by this class's own overrides below.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;
        private bool isGarminMemoryCardSupported;
        private bool isShapingPointsSupported;
        private bool usRefineIgnoreHighwaysSupported;
        private bool isOfflineSupported;
        #endregion Private Fields

        #region Overrides

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.GarminXT2;

        /// <summary>
        /// Built on first read and cached; it has the same five formats as the parent provider.
        /// </summary>
        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats =>
            supportedExportFormats ?? (supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>
            {
                // Format: Routes
                {ExportRouteFormatEnum.ViaPoints, Resources.ComboBoxItem_RouteExportOptionsViaPoints },
                {ExportRouteFormatEnum.MaxViaPoints, Resources.ComboBoxItem_RouteExportOptionsMaxViaPoints },
                // Format: Tracks
                {ExportRouteFormatEnum.Track, Resources.ComboBoxItem_ExportComplexRoutesAsTracksAutomatically },
                // Format: Basecamp optimized route
                {ExportRouteFormatEnum.BaseCampOptimizedRoute, Resources.ComboBoxItem_RouteExportOptionsOptimize },
                {ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine, Resources.ComboBoxItem_RouteExportOptionsOptimizeAutoRefine },
            });

        /// <summary>
        /// The same three targets, each handled by the inherited RunExportAsync.
        /// </summary>
        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets =>
            supportedExportTargets ?? (supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>
            {
                {ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem },
                {ExportRouteTargetEnum.Device, Resources.Text_ExportBehaviorUsbDevice },
                {ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing },
            });

        /// <summary>
        /// Recomputed in RefreshUI and true only while the target is Device. The device export
        /// itself picks its folder from the separate IsExportToMemoryCardEnabled setting.
        /// </summary>
        public override bool IsGarminMemoryCardSupported 
        {
            get => isGarminMemoryCardSupported;
            set => SetProperty(ref isGarminMemoryCardSupported, value);
        }

        public override bool IsShapingPointsSupported
        {
            get => isShapingPointsSupported;
            set => SetProperty(ref isShapingPointsSupported, value);
        }

        public override bool IsRefineIgnoreHighwaysSupported
        {
            get => usRefineIgnoreHighwaysSupported;
            set => SetProperty(ref usRefineIgnoreHighwaysSupported, value);
        }

        public override bool IsEmbedPOIsSupported => true;

        public override bool IsEmbedTrackSupported => true;

        public override bool IsAppendPOINameSupported => true;

        public override bool IsARSupported => true;

        public override bool IsCloudExportSupported => true;

        /// <summary>
        /// Set by ValidateSettings to the inverse of IsAREnabled, before any validation rule runs.
        /// </summary>
        public override bool IsOfflineSupported
        {
            get => isOfflineSupported;
            set => SetProperty(ref isOfflineSupported, value);
        }

        /// <summary>
        /// Same derivation as the parent, plus the memory-card flag. Example: the optimized
        /// auto-refine format with target FileSystem gives AR, shaping points and ignore-highways
        /// true, and the memory card false.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            settings.IsMaxViaPointsEnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints;
            settings.IsKnownDevicesListEnabled = settings.ExportRouteTarget == ExportRouteTargetEnum.Device;
            settings.IsAREnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine || settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRideAutoRefine;
            IsRefineIgnoreHighwaysSupported = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine;
            // This line drives the memory-card option; the parent leaves that option fixed to
            // false.
            IsGarminMemoryCardSupported = settings.ExportRouteTarget == ExportRouteTargetEnum.Device;
            IsShapingPointsSupported = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRoute || settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine;
            ExportSettings?.RefreshUI();
        }

        /// <summary>
        /// Same rules as the parent. IsOfflineSupported is updated first, then the via-point cap
        /// and the AR count are checked, before ValidateCommonSettings decides. For example, AR in
        /// shared mode with ARMaxNumber 0 fails.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            IsOfflineSupported = !settings.IsAREnabled;

            if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints && settings.RoutingPointsMaximum <= 0)
            {
                return false;
            }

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
            
            return ValidateCommonSettings(settings);
        }
        #endregion Overrides
    }
}
