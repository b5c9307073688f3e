/*
 * Describes a Garmin navigator export option for the route export UI. It offers five route formats
 * and three targets, reports several capability flags as always true, and keeps four flags that
 * change with the user's choices. RefreshUI reads the chosen format and target, writes enable
 * flags onto the settings, updates the provider's own flags, and then asks the attached
 * ExportSettings to refresh. ValidateSettings reads IsAREnabled as RefreshUI last set it, using it
 * both to decide offline support and to decide whether the AR counts must be checked.
 */
using System.Collections.Generic;
using System.Windows;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Export
{
    /// <summary>
    /// Overrides the format list, the target list and the capability flags of
    /// GarminOtherExportProvider, and reports GarminNavigator as its provider type.
    /// </summary>
    public class GarminNavigatorExportProvider : GarminOtherExportProvider
    {
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;
        /// <summary>
        /// Backing fields for the four flags that RefreshUI and ValidateSettings recompute; they
        /// stay false until the first of those calls.
        /// </summary>
        private bool isGarminMemoryCardSupported;
        private bool isShapingPointsSupported;
        private bool usRefineIgnoreHighwaysSupported;
        private bool isOfflineSupported;

        #region Public Properties

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.GarminNavigator;

        #endregion

        #region Constructor

        public GarminNavigatorExportProvider()
        {
        }

        #endregion

        #region Public Methods
        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                // Built on first read and cached, so the resource labels are read once and every
                // later read returns the same dictionary instance.
                if (this.supportedExportFormats == null)
                {
                    this.supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.ViaPoints, Properties.Resources.ComboBoxItem_RouteExportOptionsViaPoints);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.MaxViaPoints, Properties.Resources.ComboBoxItem_RouteExportOptionsMaxViaPoints);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.Track, Properties.Resources.ComboBoxItem_ExportComplexRoutesAsTracksAutomatically);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.BaseCampOptimizedRoute, Properties.Resources.ComboBoxItem_RouteExportOptionsOptimize);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine, Properties.Resources.ComboBoxItem_RouteExportOptionsOptimizeAutoRefine);
                }
                return this.supportedExportFormats;
            }
        }

        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                // Cached the same way as the format list; Device is offered here alongside the
                // file system and instant sharing.
                if (this.supportedExportTargets == null)
                {
                    this.supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Properties.Resources.Text_ExportBehaviorFileSystem);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.Device, Properties.Resources.Text_ExportBehaviorUsbDevice);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Properties.Resources.Text_ExportBehaviorInstantSharing);
                }
                return this.supportedExportTargets;
            }
        }
        public override bool IsGarminMemoryCardSupported
        {
            get
            {
                return isGarminMemoryCardSupported;
            }
            set
            {
                SetProperty(ref isGarminMemoryCardSupported, value);
            }
        }

        public override bool IsShapingPointsSupported
        {
            get
            {
                return isShapingPointsSupported;
            }
            set
            {
                SetProperty(ref isShapingPointsSupported, value
                    );
            }
        }
        public override bool IsRefineIgnoreHighwaysSupported
        {
            get
            {
                return usRefineIgnoreHighwaysSupported;
            }
            set
            {
                SetProperty(ref usRefineIgnoreHighwaysSupported, value);
            }
        }

        /// <summary>
        /// These capabilities are fixed and do not depend on the chosen format or target.
        /// </summary>
        public override bool IsEmbedPOIsSupported => true;

        public override bool IsEmbedTrackSupported => true;

        public override bool IsAppendPOINameSupported => true;

        public override bool IsARSupported => true;

        public override bool IsCloudExportSupported => true;

        public override bool IsOfflineSupported
        {
            get
            {
                return isOfflineSupported;
            }
            set
            {
                SetProperty(ref isOfflineSupported, value);
            }
        }

        public override void RefreshUI(ExportRouteSettings settings)
        {
            // The known-device list only applies to USB device export; for example, target
            // FileSystem sets it to false.
            settings.IsKnownDevicesListEnabled = ((settings.ExportRouteTarget == ExportRouteTargetEnum.Device));
            settings.IsMaxViaPointsEnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints;
            // AR is enabled only for the auto-refine formats; the check also accepts
            // BMWConnectedRideAutoRefine, which this provider's format list does not offer.
            settings.IsAREnabled = ((settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine) || settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRideAutoRefine);

            // The provider flags follow the same choices: memory card only for Device, shaping
            // points for both BaseCamp optimized formats, and ignore-highways only for the
            // auto-refine one. For example, BaseCampOptimizedRoute gives shaping points true and
            // ignore-highways false.
            this.IsGarminMemoryCardSupported = (settings.ExportRouteTarget == ExportRouteTargetEnum.Device);
            this.IsShapingPointsSupported = ((settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRoute) || settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine);
            this.IsRefineIgnoreHighwaysSupported = (settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine);

            // Runs last so that ExportSettings sees the flags just written; nothing happens when
            // no ExportSettings is attached.
            this.ExportSettings?.RefreshUI();
        }

        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null) return false;

            // Set before any check, so offline support is updated even when validation then fails;
            // it is the inverse of the AR flag from the last RefreshUI.
            this.IsOfflineSupported = !settings.IsAREnabled;

            // MaxViaPoints needs a positive limit, so a RoutingPointsMaximum of 0 rejects the
            // settings.
            if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints && settings.RoutingPointsMaximum <= 0) return false;

            // With AR on, the count that matters depends on IsARIndividualNumberEnabled. With it
            // on, an ARIndividualNumber of 0 rejects; with it off, an ARMaxNumber of 0 rejects.
            if (settings.IsAREnabled)
            {
                if (!settings.IsARIndividualNumberEnabled && settings.ARMaxNumber == 0) return false;

                if (settings.IsARIndividualNumberEnabled && settings.ARIndividualNumber <= 0) return false;
            }

            // The shared base-class checks run only after the provider-specific ones have passed.
            if (!this.ValidateCommonSettings(settings))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
