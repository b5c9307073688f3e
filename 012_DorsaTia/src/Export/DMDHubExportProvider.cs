/*
 * Configures route export for one provider type on top of the shared base export provider, which
 * does the actual file writing. The two lazily built maps tell the export dialog which formats and
 * targets to offer. RefreshUI recomputes the capability flags from the chosen format, and
 * ValidateSettings gates the export. RunExportAsync awaits the base export and, only if it
 * succeeded and open-after-export is chosen, shows or reuses an in-app browser window on the
 * provider's planner page. Failures are caught and reported to the user as a false result rather
 * than as an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.CustomControls;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using Views = DorsaTia.Views;

namespace DorsaTia.Export
{
    /// <summary>
    /// Inherits the whole write path from its base class and only narrows the options offered,
    /// adjusts flags and adds the browser step after export.
    /// </summary>
    public class DMDHubExportProvider : GarminOtherExportProvider
    {
        /// <summary>
        /// Each map is filled on the first read of its getter and the same instance is returned
        /// afterwards, so each Add runs once per provider; adding the same key twice would throw.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats = null;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets = null;

        /// <summary>
        /// Backing fields for the three settable capability flags; RefreshUI overwrites all of them
        /// on each call, so these initial false values hold only until the first refresh.
        /// </summary>
        private bool isGarminMemoryCardSupported = false;
        private bool isShapingPointsSupported = false;
        private bool usRefineIgnoreHighwaysSupported = false;

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.DMDHub;

        public DMDHubExportProvider() : base()
        {
        }

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                // Four formats are offered; the auto-refine entry is the one that RefreshUI treats
                // as switching AR and the highway option on.
                if (this.supportedExportFormats == null)
                {
                    this.supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.ViaPoints, Resources.ComboBoxItem_RouteExportOptionsViaPoints);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.AllPoints, Resources.ComboBoxItem_RouteExportOptionsALL);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.Track, Resources.ComboBoxItem_ExportComplexRoutesAsTracksAutomatically);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.DMDHubAutoRefine, Resources.ComboBoxItem_RouteExportDMDARStyle);
                }
                return this.supportedExportFormats;
            }
        }

        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                if (this.supportedExportTargets == null)
                {
                    // Only file-system and instant-sharing targets are offered; cloud export is
                    // separately reported as unsupported below.
                    this.supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                }
                return this.supportedExportTargets;
            }
        }

        /// <summary>
        /// Indicates whether export to Garmin memory card is supported (LEGACY, BaseCamp/HC/MRA)
        /// whereas Internal GPX/DB repository does always support this
        /// </summary>
        public override bool IsGarminMemoryCardSupported { get => this.isGarminMemoryCardSupported; set => SetProperty(ref this.isGarminMemoryCardSupported, value); }
        public override bool IsShapingPointsSupported { get => this.isShapingPointsSupported; set => SetProperty(ref this.isShapingPointsSupported, value); }
        public override bool IsRefineIgnoreHighwaysSupported { get => this.usRefineIgnoreHighwaysSupported; set => SetProperty(ref this.usRefineIgnoreHighwaysSupported, value); }
        public override bool IsOpenAfterExportSupported => true;

        public override bool IsEmbedPOIsSupported => true;
        public override bool IsEmbedTrackSupported => true;
        public override bool IsAppendPOINameSupported => true;
        public override bool IsARSupported => true;

        public override bool IsCloudExportSupported => false;     // this provider does not support cloud export
        public override bool IsOfflineSupported => false;

        /// <summary>
        /// Derives what the dialog may enable from the currently chosen format; unlike
        /// ValidateSettings it does not check settings for null. Example: with DMDHubAutoRefine,
        /// IsAREnabled and IsRefineIgnoreHighwaysSupported become true; with Track both become
        /// false, and the memory-card and shaping-point flags are false either way.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            settings.IsKnownDevicesListEnabled = false;
            settings.IsMaxViaPointsEnabled = false;

            settings.IsAREnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.DMDHubAutoRefine;
            this.IsGarminMemoryCardSupported = false;
            this.IsShapingPointsSupported = false;
            this.IsRefineIgnoreHighwaysSupported = settings.ExportRouteFormat == ExportRouteFormatEnum.DMDHubAutoRefine;

            // Runs last so the settings view refreshes against the flags just set above; skipped
            // when no ExportSettings object is attached.
            ExportSettings?.RefreshUI();
        }

        /// <summary>
        /// Any provider-specific failure returns false at once; ValidateCommonSettings is consulted
        /// only after all of these checks pass.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
                return false;
            if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints && settings.RoutingPointsMaximum <= 0)
                return false;
            // With AR on, the number source must be usable: without an individual number the
            // shared maximum must not be exactly zero, and with one the individual number must be
            // at least 1; e.g. individual enabled and ARIndividualNumber 0 returns false.
            if (settings.IsAREnabled)
            {
                if (settings.IsARIndividualNumberEnabled == false && settings.ARMaxNumber == 0)
                    return false;
                if (settings.IsARIndividualNumberEnabled == true && settings.ARIndividualNumber <= 0)
                    return false;
            }
            return ValidateCommonSettings(settings);
        }
        /// <summary>
        /// Returns the base export result unchanged when no exception occurs; the browser step
        /// never changes that result.
        /// </summary>
        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                bool success = await base.RunExportAsync(parent, route, settings);
                if (success)
                {
                    // triggering of file processing could have been come here if there is a defined file handler
                    // however this is done inline in the code for better control on autozoom behavior, possible filterings of routes etc.
                    if (settings.IsOpenAfterExportEnabled)
                    {
                        // load DMD Hub and open file - NOT possible with just links
                        ModalBrowserView2 modalBrowser = ModalBrowserView2.GetExistingInstance("DMDPlanner");
                        // The lookup key matches the one passed to the constructor below, so a
                        // repeated export reuses the open window instead of creating a second one;
                        // changing only one of the two strings would stop that reuse.
                        if (modalBrowser == null)
                        {
                            modalBrowser = new ModalBrowserView2("DMDPlanner");
                            modalBrowser.Title = "DMD - Planner";
                            // Owned by the main window, not by the export dialog passed in as
                            // parent.
                            modalBrowser.Owner = (Window)MainViewModel.GetMainWindow();
                            modalBrowser.Url = "https://hub.dmdnavigation.com/planner/";
                            modalBrowser.Show();
                        }
                        else
                        {
                            modalBrowser.BringToFront();
                        }
                    }
                }
                return success;
            }
            catch (Exception ex)
            {
                // Exceptions from the base export or from opening the browser end here: the user
                // sees the message over the parent window and the caller gets false instead of an
                // exception.
                MessageBoxEx.Show(parent, "An error occurred during export: " + ex.Message, new object[] { "Export Error", MessageBoxButton.OK, MessageBoxImage.Error });
                return false;
            }
        }
    }
}
