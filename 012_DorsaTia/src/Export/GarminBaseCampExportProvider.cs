/*
 * Presents BaseCamp as a single export target with two optimized route formats, and validates the
 * automatic-routing (AR) settings before the shared checks in the base class. RefreshUI turns on
 * the AR switch only for the auto-refine format and turns off the device list and the via-point
 * cap. RunExportAsync sends the route to GpxHelper.ExportRoutesToBaseCamp as a one-element list
 * and reports failures as false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Export
{
    public class GarminBaseCampExportProvider : ExportProviderBase
    {
    #region Fields

        /// <summary>
        /// Filled on first read of the matching property and then reused for the life of this
        /// instance.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;

    #endregion

    #region Properties

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.BaseCamp;

        /// <summary>
        /// Maps each format to the display text taken from the application resources.
        /// </summary>
        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                if (supportedExportFormats == null)
                {
                    supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    supportedExportFormats.Add(ExportRouteFormatEnum.BaseCampOptimizedRoute, Properties.Resources.ComboBoxItem_RouteExportOptionsOptimize);
                    supportedExportFormats.Add(ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine, Properties.Resources.ComboBoxItem_RouteExportOptionsOptimizeAutoRefine);
                }

                return supportedExportFormats;
            }
        }

        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                if (supportedExportTargets == null)
                {
                    supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    supportedExportTargets.Add(ExportRouteTargetEnum.BaseCamp, Properties.Resources.Text_ExportBehaviorBaseCamp);
                }

                return supportedExportTargets;
            }
        }

        public override bool IsPrefixSupported => false;

        public override bool IsShapingPointsSupported => true;

        public override bool IsRefineIgnoreHighwaysSupported => true;

        public override bool IsEmbedPOIsSupported => true;

        public override bool IsEmbedTrackSupported => true;

        public override bool IsAppendPOINameSupported => true;

        public override bool IsCloudExportSupported => false;

        public override bool IsGarminMemoryCardSupported => false;

        public override bool IsARSupported => true;

        public override bool IsOfflineSupported => true;

    #endregion

    #region Methods

        public override void RefreshUI(ExportRouteSettings settings)
        {
            settings.IsKnownDevicesListEnabled = false;
            settings.IsMaxViaPointsEnabled = false;
            // AR routing is switched on only for the auto-refine format, so picking the plain
            // optimized format clears it.
            settings.IsAREnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine;
            this.IsRefineIgnoreHighwaysSupported = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine;

            // Refreshes the instance's own ExportSettings, which may not be the object passed in
            // as settings; nothing happens when it is null.
            this.ExportSettings?.RefreshUI();
        }

        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            // With AR on, a fixed individual count must be above zero; otherwise ARMaxNumber must
            // be nonzero. For example, AR on, individual off and ARMaxNumber 0 gives false.
            if (settings.IsAREnabled)
            {
                if (!settings.IsARIndividualNumberEnabled)
                {
                    if (settings.ARMaxNumber == 0)
                    {
                        return false;
                    }
                }
                else
                {
                    if (settings.ARIndividualNumber <= 0)
                    {
                        return false;
                    }
                }
            }

            // Only settings that pass the AR checks reach the shared format, target and provider
            // checks.
            return this.ValidateCommonSettings(settings);
        }

        /// <summary>
        /// Runs synchronously and finishes before returning, because ExportToBaseCamp does no
        /// awaiting.
        /// </summary>
        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.BaseCamp:
                    return GarminBaseCampExportProvider.ExportToBaseCamp(parent, route, settings);
                default:
                    throw new NotSupportedException($"Export target not supported: {settings.ExportRouteTarget}");
            }
        }

        private static bool ExportToBaseCamp(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                Helpers.CachedFileHelper.GetCachedRouteFilePath();

                // The route is wrapped in a one-element list because the helper exports a batch of
                // routes.
                GpxHelper.ExportRoutesToBaseCamp(parent, new List<RouteViewModel>{routeViewModel});
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into false, so callers never see a throw from
                // this path.
                Trace.WriteLine($"GarminBaseCampExportProvider.ExportToFilesystem failed: {ex}", "Error");
                return false;
            }

            return true;
        }

    #endregion
    }
}
