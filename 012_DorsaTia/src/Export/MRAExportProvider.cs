/*
 * Sets up route export for another provider type through the shared base provider, which writes
 * the exported file. Lazily built maps give the dialog its choice of formats and targets.
 * RefreshUI derives the capability flags from the selected format before the attached settings
 * view refreshes, and ValidateSettings must pass before export. After a successful base export,
 * RunExportAsync can open or bring forward an in-app browser window on the provider's
 * route-planning page. Any exception is shown in a message box and turned into a false result.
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
    /// Adds no file writing of its own; it only narrows the offered options, sets flags and adds
    /// the browser step after a successful export.
    /// </summary>
    public class MRAExportProvider : GarminOtherExportProvider
    {
        /// <summary>
        /// Built on the first getter call and cached afterwards, so the Add calls run once per
        /// provider instance and cannot hit a duplicate key.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats = null;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets = null;

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.MRA;

        public MRAExportProvider() : base()
        {
        }

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                // Four formats; BaseCampOptimizedRouteAutoRefine is the one that RefreshUI ties to
                // AR and to the highway option.
                if (this.supportedExportFormats == null)
                {
                    this.supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.ViaPoints, Resources.ComboBoxItem_RouteExportOptionsViaPoints);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.AllPoints, Resources.ComboBoxItem_RouteExportOptionsALL);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.Track, Resources.ComboBoxItem_ExportComplexRoutesAsTracksAutomatically);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine, Resources.ComboBoxItem_RouteExportOptionsOptimizeAutoRefine);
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
                    // File system and instant sharing are the only targets listed; cloud export is
                    // also reported as unsupported further down.
                    this.supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                }
                return this.supportedExportTargets;
            }
        }

        /// <summary>
        /// Backing fields for the settable flags; every RefreshUI call assigns all three, so their
        /// initial false lasts only until then.
        /// </summary>
        private bool isGarminMemoryCardSupported = false;
        private bool isShapingPointsSupported = false;
        private bool usRefineIgnoreHighwaysSupported = false;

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
        /// Recomputes what the dialog may enable from the selected format; settings is used without
        /// a null check. Example: choosing BaseCampOptimizedRouteAutoRefine sets IsAREnabled and
        /// IsRefineIgnoreHighwaysSupported to true, while choosing ViaPoints sets both to false;
        /// memory card and shaping points are forced false in every case.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            settings.IsKnownDevicesListEnabled = false;
            settings.IsMaxViaPointsEnabled = false;

            settings.IsAREnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine;
            this.IsGarminMemoryCardSupported = false;
            this.IsShapingPointsSupported = false;
            this.IsRefineIgnoreHighwaysSupported = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine;

            // Placed after the flag updates so the refreshed view reads the new values; nothing
            // happens when ExportSettings is null.
            ExportSettings?.RefreshUI();
        }

        /// <summary>
        /// Returns false at the first failed provider-specific check, and only after all of them
        /// pass does it defer to ValidateCommonSettings.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
                return false;
            // A maximum via-point format needs a positive limit; e.g. RoutingPointsMaximum 0 with
            // MaxViaPoints fails.
            if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints && settings.RoutingPointsMaximum <= 0)
                return false;
            // When AR is on, the shared maximum must not be exactly zero if no individual number
            // is used, and an individual number must be 1 or more if it is; e.g. ARMaxNumber 0
            // without an individual number returns false.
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
        /// Awaits the base export and passes its result through unchanged unless an exception
        /// occurs; opening the browser happens only on success with open-after-export enabled.
        /// </summary>
        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                bool success = await base.RunExportAsync(parent, route, settings);
                if(success)
                {
                    // triggering of file processing could have been come here if there is a defined file handler
                    // however this is done inline in the code for better control on autozoom behavior, possible filterings of routes etc.
                    if (settings.IsOpenAfterExportEnabled)
                    {
                        // load MRA-RouteLab and open file - NOT possible with just links
                        ModalBrowserView2 modalBrowser = ModalBrowserView2.GetExistingInstance("MRARouteLab");
                        // Lookup and constructor use the same key, so a second export brings the
                        // open window to the front instead of opening another; both strings must
                        // change together.
                        if (modalBrowser == null)
                        {
                            modalBrowser = new ModalBrowserView2("MRARouteLab");
                            modalBrowser.Title = "MRA-Routelab";
                            // The owner is the main window, not the parent dialog passed to this
                            // method.
                            modalBrowser.Owner = (Window)MainViewModel.GetMainWindow();
                            modalBrowser.Url = "https://www.myrouteapp.com/routelab";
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
                // Covers exceptions from both the base export and the browser step: the message is
                // shown over the parent window and the method returns false rather than
                // rethrowing.
                MessageBoxEx.Show(parent, "An error occurred during export: " + ex.Message, new object[] { "Export Error", MessageBoxButton.OK, MessageBoxImage.Error });
                return false;
            }
        }
    }
}
