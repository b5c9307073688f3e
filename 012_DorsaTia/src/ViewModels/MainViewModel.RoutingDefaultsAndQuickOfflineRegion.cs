using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Views;

namespace DorsaTia.ViewModels;

public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
{
    private static MainWindow mainWindow = null;

    public static DoubleCollection StrokeDashArrayWarning { get; } = new DoubleCollection { 2, 0.5 };

    public static DoubleCollection StrokeDashArrayRubberband { get; } = new DoubleCollection { 2, 2 };

    #region Private Methods

    /// <summary>
    /// Get the value indicating if a valid track or calculated route is loaded and no other view is active.
    /// </summary>
    private bool IsMapViewReadyForCurrentItem()
    {
        // A route counts only once it has more than two calculated points; a valid route with two
        // or fewer points, or none yet, still reports not ready.
        var hasValidItem = this.IsCurrentTrackValid
            || (this.IsCurrentRouteValid && this.CurrentRoute?.CalculatedPoints?.Count() > 2);
        if (!hasValidItem)
        {
            return false;
        }

        // Any one open overlay view, including settings or analysis, blocks the map view even when
        // a valid item is loaded.
        return !this.IsDatabaseViewActive
            && !this.IsStreetViewActive
            && !this.IsTrackEditorVisible
            && !this.IsSharingActive
            && !this.IsRenderVideoActive
            && !this.IsInfoSitesViewActive
            && !this.SettingsViewModel.IsSettingsViewActive
            && !this.AnalysisViewModel.IsAnalysisActive;
    }

    #endregion Private Methods

    /// <summary>
    /// Restore factory routing defaults by:
    /// - Removing all profile files from the Routingprofiles folder.
    /// - Removing all icon files from the Routingprofiles icon folder.
    /// - Clearing all cached info on the created offline profiles list for vehicles.
    /// - Copy the software embedded json profile templates to the Routingprofiles folder for initial setup.
    /// - Reload the routing profile list.
    /// </summary>
    internal void RestoreRoutingFactoryDefaults()
    {
        // Any failure outside the per-file deletes, such as a missing folder, is only traced, so
        // the reset can stop partway with the list already cleared.
        try
        {
            // Remove all profiles from the view model list.
            this.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.Clear();

            // Remove profiles on disk.
            var files = Directory.GetFiles(PathHelper.GetRoutingProfilesFolder()).ToList();
            if (files.Any())
            {
                // Remove files.
                foreach (var file in files)
                {
                    // A file that cannot be deleted is skipped silently so the remaining files are
                    // still removed; the template copy that follows may then meet that leftover
                    // file.
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }
            }

            // Remove profile icons on disk.
            var profileIconfiles = Directory.GetFiles(PathHelper.GetRoutingProfilesIconFolder()).ToList();
            if (profileIconfiles.Any())
            {
                // Remove files.
                foreach (var file in profileIconfiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }
            }

            // Clear all generated profile information.
            OfflineRoutingProfileHelper.ForgetCreatedProfiles();

            // Ensure the embedded offline routing templates are copied back.
            Current.TryCopyRoutingProfileTemplates();

            // Reload routing profile list.
            this.RoutingOptionsViewModel.RoutingProfilesViewModel.Reload();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.RestoreFactoryDefaults failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Alternatives are offered only for a plain start-to-end route: with exactly two route points.
    /// Any added via point hides them even when the route reports alternatives.
    /// </summary>
    public bool IsDisplayAlternativeRoutesEnabled => (this.CurrentRoute?.HasAlternatives == true) && this.CurrentRoute?.RoutePoints?.Count == 2;

    /// <summary>
    /// Holds the display state of one offline region; Id is fixed at construction while the other
    /// values raise change notification.
    /// </summary>
    public sealed class QuickOfflineRegion : ViewModelBase
    {
        private string name;
        private bool isInstalled;
        private bool isDownloading;
        private string statusText = string.Empty;

        public QuickOfflineRegion(string id, string name)
        {
            this.Id = id;
            this.name = name;
        }

        public string Id { get; }

        public string Name
        {
            get => this.name;
            set => this.SetProperty(ref this.name, value);
        }

        public bool IsInstalled
        {
            get => this.isInstalled;
            set => this.SetProperty(ref this.isInstalled, value);
        }

        public bool IsDownloading
        {
            get => this.isDownloading;
            set => this.SetProperty(ref this.isDownloading, value);
        }

        public string StatusText
        {
            get => this.statusText;
            set => this.SetProperty(ref this.statusText, value);
        }
    }
}
