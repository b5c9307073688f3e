using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Export
{
    /// <summary>
    /// Provides the base functionality of an export provider.
    /// </summary>
    /// <seealso cref="DorsaTia.ViewModels.ViewModelBase" />
    /// <seealso cref="DorsaTia.Export.IExportRouteProvider" />
    public abstract class ExportProviderBase : ViewModelBase, IExportRouteProvider
    {
    #region Fields

        /// <summary>
        /// Backing field raising change notification, because the UI binds to this flag.
        /// </summary>
        private bool isKnownDevicesListEnabled;

    #endregion

    #region Properties

        /// <summary>
        /// Gets the type of the provider.
        /// </summary>
        /// <value>The type of the provider.</value>
        public abstract ExportRouteProviderTypeEnum ProviderType { get; }

        /// <summary>
        /// Gets the supported export formats.
        /// </summary>
        /// <value>The supported export formats.</value>
        public abstract Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats { get; }

        /// <summary>
        /// Gets the supported export targets.
        /// </summary>
        /// <value>The supported export targets.</value>
        public abstract Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets { get; }

        /// <summary>
        /// Gets a value indicating whether this feature is supported in the free version.
        /// </summary>
        /// <value><c>true</c> if this feature is supported in the free version; otherwise, <c>false</c>.</value>
        public virtual bool IsSupportedInFreeEdition => false;

        /// <summary>
        /// Gets a value indicating whether this instance is a Garmin device.
        /// </summary>
        public virtual bool IsGarminDevice
        {
            get
            {
                // Only these four provider types count as Garmin devices; a subclass sharing one
                // of them inherits this result unless it overrides the property.
                return 
                    this.ProviderType == ExportRouteProviderTypeEnum.GarminOther || 
                    this.ProviderType == ExportRouteProviderTypeEnum.GarminXT || 
                    this.ProviderType == ExportRouteProviderTypeEnum.GarminXT2 ||
                    this.ProviderType == ExportRouteProviderTypeEnum.GarminNavigator;
            }
        }

        /// <summary>
        /// Gets the name of the provider.
        /// </summary>
        public virtual string ProviderName => ExportRouteProviderManager.GetProviderName(this.ProviderType);

        /// <summary>
        /// Gets the short name of the provider.
        /// </summary>
        public virtual string ProviderShortName => ExportRouteProviderManager.GetProviderShortName(this.ProviderType);

        /// <summary>
        /// Gets or sets a value indicating whether cloud export is supported.
        /// </summary>
        /// <value><c>true</c> if cloud export is supported; otherwise, <c>false</c>.</value>
        public virtual bool IsCloudExportSupported { get => false; set { } }

        /// <summary>
        /// Gets or sets a value indicating whether route name prefix is supported.
        /// </summary>
        /// <value><c>true</c> if route name prefix is supported; otherwise, <c>false</c>.</value>
        public virtual bool IsPrefixSupported => true;

        /// <summary>
        /// Gets or sets a value indicating whether append POI name option is supported.
        /// </summary>
        /// <value><c>true</c> if append POI name option is supported; otherwise, <c>false</c>.</value>
        public virtual bool IsAppendPOINameSupported => false;

        /// <summary>
        /// Gets or sets a value indicating whether the embed POIs option is supported.
        /// </summary>
        /// <value><c>true</c> if the embed POIs option is supported; otherwise, <c>false</c>.</value>
        public virtual bool IsEmbedPOIsSupported => false;

        /// <summary>
        /// Gets or sets a value indicating whether the embed track option is supported.
        /// </summary>
        /// <value><c>true</c> if the embed track option is supported; otherwise, <c>false</c>.</value>
        public virtual bool IsEmbedTrackSupported => false;

        /// <summary>
        /// Gets a value indicating whether an export application is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if supported; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsApplicationSupported => false;

        /// <summary>
        /// Gets a value indicating whether the open route in export application after export is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if supported; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsOpenAfterExportSupported => false;

        /// <summary>
        /// Gets a value indicating whether the open after export check box is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsCheckBoxOpenAfterExportEnabled => true;

        /// <summary>
        /// Gets a value indicating whether open in portal option is supported.
        /// </summary>
        public virtual bool IsOpenInPortalSupported => false;

        /// <summary>
        /// Gets or sets a value indicating whether this instance supports offline downloads.
        /// </summary>
        /// <value><c>true</c> if this instance is offline supported; otherwise, <c>false</c>.</value>
        public virtual bool IsOfflineSupported { get => false; set { } }

        /// <summary>
        /// Gets or sets a value indicating whether maximum via points option is supported by the provider.
        /// </summary>
        public virtual bool IsMaxViaPointsSupported { get => false; set { } }

        /// <summary>
        /// Gets or sets a value indicating whether known devices list is enabled.
        /// </summary>
        public bool IsKnownDevicesListEnabled 
        {
            get => this.isKnownDevicesListEnabled;
            set => this.SetProperty(ref this.isKnownDevicesListEnabled, value);
        }

        /// <summary>
        /// Gets a value indicating whether this is AR supported.
        /// </summary>
        public abstract bool IsARSupported { get; }

        /// <summary>
        /// Gets or sets a value indicating whether memory card export option is supported by the provider.
        /// </summary>
        public virtual bool IsGarminMemoryCardSupported { get => false; set { } }

        /// <summary>
        /// Gets or sets a value indicating whether shaping points option is supported by the provider.
        /// </summary>
        public virtual bool IsShapingPointsSupported { get => false; set { } }

        /// <summary>
        /// Gets or sets a value indicating whether the ignore highways option is supported.
        /// </summary>
        public virtual bool IsRefineIgnoreHighwaysSupported { get => false; set { } }

        /// <summary>
        /// Gets or sets a value indicating whether the auto reduce option is supported.
        /// </summary>
        public virtual bool IsAutoReduceSupported { get => false; set { } }

        /// <summary>
        /// Gets or sets a value indicating whether the auto split option is supported.
        /// </summary>
        public virtual bool IsAutoSplitSupported { get => false; set { } }

        /// <summary>
        /// Gets or sets a value indicating whether the track auto split option is supported.
        /// </summary>
        public virtual bool IsTrackAutoSplitSupported { get => false; set { } }

        /// <summary>
        /// Gets the automatic split minimum distance strings that are supported by the provider.
        /// </summary>
        public virtual Dictionary<int, string> AutoSplitMinDistanceList => null;

        /// <summary>
        /// Gets the track auto split options that are supported by the provider.
        /// </summary>
        public virtual Dictionary<TrackAutoSplitOptionEnum, string> TrackAutoSplitOptions => null;

        /// <summary>
        /// Gets or sets the selected automatic split minimum distance.
        /// </summary>
        /// <value>The automatic split minimum distance.</value>
        public virtual int AutoSplitMinDistance { get=> 100; set { } }

        /// <summary>
        /// Gets or sets the parent window for any modal behavior.
        /// </summary>
        protected System.Windows.Window Parent { get; private set; }

        /// <summary>
        /// Gets or sets the route view model.
        /// </summary>
        /// <value>The route view model.</value>
        protected RouteViewModel Route { get; private set; }

        /// <summary>
        /// Gets or sets the export settings.
        /// </summary>
        [JsonIgnore]
        public ExportRouteSettings ExportSettings { get; set; }

    #endregion

    #region Methods

        /// <summary>
        /// Refreshes the state of the user interface.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public abstract void RefreshUI(ExportRouteSettings settings);

        /// <summary>
        /// Validates the settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns><c>true</c> if the settings are valid; <c>false</c> otherwise</returns>
        public abstract bool ValidateSettings(ExportRouteSettings settings);

        /// <summary>
        /// Runs the export.
        /// </summary>
        /// <param name="parent">The modal parent window.</param>
        /// <param name="route">The route.</param>
        /// <param name="settings">The settings.</param>
        /// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
        public abstract Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings);

        /// <summary>
        /// Runs a cloud export.
        /// </summary>
        /// <param name="parent">The modal parent window.</param>
        /// <param name="route">The route.</param>
        /// <param name="settings">The settings.</param>
        /// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
        public virtual Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Performs common settings validations.
        /// </summary>
        /// <param name="settings">The settings to validate.</param>
        /// <returns><c>true</c> if the settings are valid; <c>false</c> otherwise.</returns>
        protected bool ValidateCommonSettings(ExportRouteSettings settings)
        {
            // A null settings object passes these checks, so each override returns false for null
            // before it calls this method.
            if (settings != null)
            {
                // Update validation state of features that may have been hold back to not present validation errors on initialization
                settings.OnPropertyChanged("HasExportRouteTarget");
                settings.OnPropertyChanged("HasExportRouteFormat");
                settings.OnPropertyChanged("HasARMaxNumber");
                settings.OnPropertyChanged("HasARIndividualNumber");

                // Check for unsupported settings combinations
                if (settings.IsAREnabled && settings.IsARIndividualNumberEnabled && settings.ARIndividualNumber == 0)
                {
                    return false;
                }

                // Check for incomplete required settings
                if (settings.ExportRouteFormat == ExportRouteFormatEnum.Undefined ||
                    (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints && settings.RoutingPointsMaximum == 0) ||
                    settings.ProviderType == ExportRouteProviderTypeEnum.Undefined ||
                    settings.ExportRouteTarget == ExportRouteTargetEnum.Undefined)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// These hooks are called around an export run; the base implementation does nothing.
        /// </summary>
        public virtual void BeginExportRun()
        {
        }

        public virtual void EndExportRun()
        {
        }

    #endregion
    }
}
