using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Export
{
    /// <summary>
    /// The part of an export provider that the export settings and the export dialogs use.
    /// </summary>
    /// <seealso cref="DorsaTia.Export.ExportProviderBase" />
    public interface IExportRouteProvider
    {
        /// <summary>
        /// Gets the type of the provider.
        /// </summary>
        ExportRouteProviderTypeEnum ProviderType { get; }

        /// <summary>
        /// Gets or sets the export settings the provider works with.
        /// </summary>
        ExportRouteSettings ExportSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the provider can export while offline.
        /// </summary>
        bool IsOfflineSupported { get; set; }

        /// <summary>
        /// Gets a value indicating whether the provider hands the route to an application.
        /// </summary>
        bool IsApplicationSupported { get; }

        /// <summary>
        /// Refreshes the UI state of the given settings.
        /// </summary>
        void RefreshUI(ExportRouteSettings settings);

        /// <summary>
        /// Validates the given settings.
        /// </summary>
        bool ValidateSettings(ExportRouteSettings settings);

        /// <summary>
        /// Runs the export of a route.
        /// </summary>
        Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings);

        /// <summary>
        /// Runs the cloud export of a route.
        /// </summary>
        Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings);

        /// <summary>
        /// Begins an export run over several routes.
        /// </summary>
        void BeginExportRun();

        /// <summary>
        /// Ends an export run over several routes.
        /// </summary>
        void EndExportRun();
    }
}
