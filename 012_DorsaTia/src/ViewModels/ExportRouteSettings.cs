/*
 * Holds one export route configuration as a bindable view model that keeps its derived flags
 * consistent, and saves to JSON except for the members marked JsonIgnore. A provider type is
 * turned into an IExportRouteProvider through ExportRouteProviderManager, and the provider's
 * ExportSettings is pointed back at this instance, so each side holds a reference to the other.
 * Property notifications pass through the OnPropertyChanged override, which sets the auto-refine
 * flags and calls Validate; Validate asks the provider to judge these settings and stores the
 * answer in IsValid. Clone copies the settings under a new GUID, and IsTrackAutoSplitValid decides
 * whether track auto-split applies to a given route.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using DorsaTia.Extensions;
using DorsaTia.Export;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public class ExportRouteSettings : ViewModelBase
    {
        /// <summary>
        /// Holds the last result of Validate; it stays false until a provider reports the settings
        /// as valid.
        /// </summary>
        [JsonIgnore]
        private bool isValid;
        /// <summary>
        /// Leaves ProviderType at its default and Provider null until SetProvider runs or a
        /// ProviderType notification reaches OnPropertyChanged.
        /// </summary>
        public ExportRouteSettings()
        {
        }

        public ExportRouteSettings(ExportRouteProviderTypeEnum providerType)
        {
            ProviderType = providerType;

            // Resolves the provider right away for the given type, so Provider and its
            // back-reference exist as soon as the constructor returns.
            SetProviderCore(providerType);
        }

        public ExportRouteSettings(ExportRouteProviderTypeEnum providerType, List<string> filenames)
        {
            ProviderType = providerType;

            SetProviderCore(providerType);

            // A null or empty list is skipped, so ImageFilenames stays an empty list rather than
            // failing.
            if (filenames?.Any() == true)
            {
                ImageFilenames.AddRange(filenames);
            }
        }

        public bool IsValid
        {
            get => isValid;
            set => SetProperty(ref isValid, value);
        }

        public void Validate()
        {
            // Exceptions from the provider's check are swallowed, so a failed check keeps the
            // previous IsValid value instead of setting it to false.
            try
            {
                if (Provider != null)
                {
                    IsValid = Provider.ValidateSettings(this);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// These members are computed from other state and have no setter of their own that could
        /// notify, so they are raised here to make bindings read them again. None of these names is
        /// handled by the cascades in OnPropertyChanged, so each goes straight to the base
        /// notification.
        /// </summary>
        public void RefreshUI()
        {
            try
            {
                OnPropertyChanged(nameof(ExportRouteTargetIcon));
                OnPropertyChanged(nameof(ExportRouteTargetDisplayName));
                OnPropertyChanged(nameof(ExportFormat));
                OnPropertyChanged(nameof(ExportFormatShortName));
                OnPropertyChanged(nameof(IsValid));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"ExportRouteSettings.RefreshUI: failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Cascades dependent state before the base notification, so listeners of a property see
        /// its dependents already updated. The format, AR count and individual number branches
        /// revalidate through Validate, so a null Provider leaves IsValid unchanged.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Only a non-null provider is asked to refresh; a failure inside the provider is
            // logged and does not stop the other cascades or the base notification.
            if (propertyName == nameof(Provider) && Provider != null)
            {
                try
                {
                    Provider.RefreshUI(this);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"ExportRouteSettings.OnPropertyChanged: Provider.RefreshUI(this) failed: {ex}", "Error");
                }
            }

            // The flag image depends on Culture. The nested call ends at the base notification,
            // because CultureImageSource matches none of the branches.
            if (propertyName == nameof(Culture))
            {
                OnPropertyChanged(nameof(CultureImageSource));
            }

            // A changed ProviderType replaces Provider with the matching provider instance and
            // links it back to these settings.
            if (propertyName == nameof(ProviderType))
            {
                SetProviderCore(ProviderType);
            }

            if (propertyName == nameof(ExportRouteFormat))
            {
                // Auto-refine is turned on only for the two AutoRefine formats; every other
                // format, Undefined included, turns it off.
                if (ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine ||
                            ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRideAutoRefine)
                {
                    IsAREnabled = true;
                }
                else
                {
                    IsAREnabled = false;
                }

                // This nested notification enters the IsAREnabled branch below, which calls
                // Validate, so a format change runs Validate twice.
                OnPropertyChanged(nameof(IsAREnabled));
                Validate();
            }

            if (propertyName == nameof(IsAREnabled))
            {
                Validate();
            }

            if (propertyName == nameof(ARMaxNumber))
            {
                // For example, ARMaxNumber 0 turns individual entry on and marks it missing; 5
                // turns it off and clears missing; -1 turns it off but still marks it missing.
                IsARIndividualNumberEnabled = ARMaxNumber == 0;
                IsARIndividualNumberMissing = ARMaxNumber <= 0;
                Validate();
            }

            if (propertyName == nameof(ARIndividualNumber))
            {
                // Zero or a negative number counts as missing; for example, 3 clears the flag.
                IsARIndividualNumberMissing = ARIndividualNumber <= 0;
                Validate();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Provider is not serialized, so this rebuilds it from the stored ProviderType, for
        /// example after the settings were loaded.
        /// </summary>
        public void SetProvider()
        {
            SetProviderCore(ProviderType);
        }

        private void SetProviderCore(ExportRouteProviderTypeEnum exportRouteProviderType)
        {
            // Any failure during lookup or linking is logged to Trace and not rethrown, so callers
            // never see an exception from here.
            try
            {
                Provider = ExportRouteProviderManager.GetProviderByType(exportRouteProviderType);
                Provider.ExportSettings = this;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"ExportRouteSettings.SetProvider failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Unlike the two-argument constructor, this one does not check for null: a null list makes
        /// AddRange throw ArgumentNullException. No provider is resolved here either.
        /// </summary>
        public ExportRouteSettings(List<string> imageFilenames)
        {
            ImageFilenames.AddRange(imageFilenames);
        }

        private string guid;
        public string GUID
        {
            get { return guid; }
            set { SetProperty(ref guid, value); }
        }

        private bool isEnabled;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref isEnabled, value); }
        }

        private string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { SetProperty(ref displayName, value); }
        }

        private string culture;
        public string Culture
        {
            get { return culture; }
            set { SetProperty(ref culture, value); }
        }

        [JsonIgnore]
        public string SortingKey => Culture + " " + DisplayName;


        [JsonIgnore]
        public ImageSource CultureImageSource
        {
            get
            {
                // The image is looked up by an exact ISOCode match among the supported cultures;
                // an empty Culture or one with no match gives null.
                if (!string.IsNullOrEmpty(Culture))
                {
                    UiCulture uiCulture = UiCulture.SupportedCultures.FirstOrDefault(c => c.ISOCode == Culture);
                    if (uiCulture != null)
                    {
                        return uiCulture.ImageSource;
                    }
                }

                return null;
            }
        }

        private ExportRouteProviderTypeEnum providerType;
        public ExportRouteProviderTypeEnum ProviderType
        {
            get { return providerType; }
            set { SetProperty(ref providerType, value); }
        }

        private IExportRouteProvider provider;
        /// <summary>
        /// Excluded from JSON, so a loaded instance needs SetProvider or a ProviderType change
        /// before Validate can do anything.
        /// </summary>
        [JsonIgnore]
        public IExportRouteProvider Provider
        {
            get { return provider; }
            set { SetProperty(ref provider, value); }
        }

        private ExportRouteFormatEnum exportRouteFormat;
        public ExportRouteFormatEnum ExportRouteFormat
        {
            get { return exportRouteFormat; }
            set { SetProperty(ref exportRouteFormat, value); }
        }

        [JsonIgnore]
        public bool HasExportRouteFormat => ExportRouteFormat != ExportRouteFormatEnum.Undefined;

        /// <summary>
        /// These values are worked out from ExportRouteFormat each time they are read, so RefreshUI
        /// has to raise them after a format change.
        /// </summary>
        public string ExportFormat => ExportRouteFormats.GetDisplayText(ExportRouteFormat);

        public string ExportFormatShortName => ExportRouteFormats.GetShortName(ExportRouteFormat);

        private ExportRouteTargetEnum exportRouteTarget;
        public ExportRouteTargetEnum ExportRouteTarget
        {
            get { return exportRouteTarget; }
            set { SetProperty(ref exportRouteTarget, value); }
        }

        [JsonIgnore]
        public bool HasExportRouteTarget => ExportRouteTarget != ExportRouteTargetEnum.Undefined;

        [JsonIgnore]
        public string ExportRouteTargetDisplayName => ExportRouteTargets.GetDisplayText(ExportRouteTarget);

        [JsonIgnore]
        public string ExportRouteTargetIcon => ExportRouteTargets.GetIcon(ExportRouteTarget);

        private USBDeviceDescription exportRouteUSBDeviceDescription;
        public USBDeviceDescription ExportRouteUSBDeviceDesription
        {
            get { return exportRouteUSBDeviceDescription; }
            set { SetProperty(ref exportRouteUSBDeviceDescription, value); }
        }

        private int routingPointsMaximum;
        public int RoutingPointsMaximum
        {
            get { return routingPointsMaximum; }
            set { SetProperty(ref routingPointsMaximum, value); }
        }

        private bool isMaxViaPointsEnabled;
        public bool IsMaxViaPointsEnabled
        {
            get { return isMaxViaPointsEnabled; }
            set { SetProperty(ref isMaxViaPointsEnabled, value); }
        }

        private bool isAREnabled;
        public bool IsAREnabled
        {
            get { return isAREnabled; }
            set { SetProperty(ref isAREnabled, value); }
        }

        /// <summary>
        /// Starts as true because ARIndividualNumber starts at 0, which the &lt;= 0 rule already
        /// treats as missing.
        /// </summary>
        private bool isARIndividualNumberMissing = true;

        private bool isKnownDevicesListEnabled;
        public bool IsKnownDevicesListEnabled
        {
            get { return isKnownDevicesListEnabled; }
            set { SetProperty(ref isKnownDevicesListEnabled, value); }
        }

        private bool isExportShapingPointsEnabled;
        public bool IsExportShapingPointsEnabled
        {
            get { return isExportShapingPointsEnabled; }
            set { SetProperty(ref isExportShapingPointsEnabled, value); }
        }

        private bool isExportSubPointsEnabled;
        public bool IsExportSubPointsEnabled
        {
            get { return isExportSubPointsEnabled; }
            set { SetProperty(ref isExportSubPointsEnabled, value); }
        }

        private bool isExportToMemoryCardEnabled;
        public bool IsExportToMemoryCardEnabled
        {
            get { return isExportToMemoryCardEnabled; }
            set { SetProperty(ref isExportToMemoryCardEnabled, value); }
        }

        private bool isAppendPOINameToRoutePointsEnabled;
        public bool IsAppendPOINameToRoutePointsEnabled
        {
            get { return isAppendPOINameToRoutePointsEnabled; }
            set { SetProperty(ref isAppendPOINameToRoutePointsEnabled, value); }
        }

        private bool isEmbedPOIsIntoRouteEnabled;
        public bool IsEmbedPOIsIntoRouteEnabled
        {
            get { return isEmbedPOIsIntoRouteEnabled; }
            set { SetProperty(ref isEmbedPOIsIntoRouteEnabled, value); }
        }

        private bool isEmbedTrackIntoRouteEnabled;
        public bool IsEmbedTrackIntoRouteEnabled
        {
            get { return isEmbedTrackIntoRouteEnabled; }
            set { SetProperty(ref isEmbedTrackIntoRouteEnabled, value); }
        }

        private bool isRefineIgnoreHighwaysEnabled;
        public bool IsRefineIgnoreHighwaysEnabled
        {
            get { return isRefineIgnoreHighwaysEnabled; }
            set { SetProperty(ref isRefineIgnoreHighwaysEnabled, value); }
        }

        private bool isAutoReduceEnabled;
        public bool IsAutoReduceEnabled
        {
            get { return isAutoReduceEnabled; }
            set { SetProperty(ref isAutoReduceEnabled, value); }
        }

        private bool isAutoSplitEnabled;
        public bool IsAutoSplitEnabled
        {
            get { return isAutoSplitEnabled; }
            set { SetProperty(ref isAutoSplitEnabled, value); }
        }

        private bool isTrackAutoSplitEnabled;
        public bool IsTrackAutoSplitEnabled
        {
            get { return isTrackAutoSplitEnabled; }
            set { SetProperty(ref isTrackAutoSplitEnabled, value); }
        }

        private TrackAutoSplitOptionEnum trackAutoSplitOption;
        public TrackAutoSplitOptionEnum TrackAutoSplitOption
        {
            get { return trackAutoSplitOption; }
            set { SetProperty(ref trackAutoSplitOption, value); }
        }

        private int autoSplitMinDistance;
        public int AutoSplitMinDistance
        {
            get { return autoSplitMinDistance; }
            set { SetProperty(ref autoSplitMinDistance, value); }
        }

        private string exportFilenamePrefix;
        public string ExportFilenamePrefix
        {
            get { return exportFilenamePrefix; }
            set { SetProperty(ref exportFilenamePrefix, value); }
        }

        /// <summary>
        /// Defaults to Auto rather than the enum's first value, so new settings get automatic
        /// shaping-point handling.
        /// </summary>
        private ShapingPointOptionEnum shapingPointOption = ShapingPointOptionEnum.Auto;
        public ShapingPointOptionEnum ShapingPointOption
        {
            get { return shapingPointOption; }
            set { SetProperty(ref shapingPointOption, value); }
        }

        [JsonIgnore]
        public bool HasExportFilenamePrefix => !string.IsNullOrEmpty(exportFilenamePrefix);

        private string description;
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        private string application;
        public string Application
        {
            get { return application; }
            set { SetProperty(ref application, value); }
        }

        private List<string> imageFilenames;
        public List<string> ImageFilenames
        {
            // The list is created lazily on first read, so callers never get null and always share
            // this one instance; the property has no setter.
            get
            {
                if (imageFilenames == null)
                {
                    imageFilenames = new List<string>();
                }

                return imageFilenames;
            }
        }

        private int arMaxNumber;
        public int ARMaxNumber
        {
            get { return arMaxNumber; }
            set { SetProperty(ref arMaxNumber, value); }
        }

        [JsonIgnore]
        public bool HasARMaxNumber => (ARMaxNumber > 0);

        private bool isARIndividualNumberEnabled;
        public bool IsARIndividualNumberEnabled
        {
            get { return isARIndividualNumberEnabled; }
            set { SetProperty(ref isARIndividualNumberEnabled, value); }
        }

        private int arIndividualNumber;
        public int ARIndividualNumber
        {
            get { return arIndividualNumber; }
            set { SetProperty(ref arIndividualNumber, value); }
        }

        [JsonIgnore]
        public bool HasARIndividualNumber => (ARIndividualNumber > 0);

        [JsonIgnore]
        public bool IsARIndividualNumberMissing
        {
            get => isARIndividualNumberMissing;
            set => SetProperty(ref isARIndividualNumberMissing, value);
        }


        public object RefereshCultureImageSource { get; private set; }

        public ExportRouteSettings Clone()
        {
            try
            {
                // The type comes from Provider, not from the ProviderType field, so a null
                // Provider throws here; the catch then logs it and the method returns null. The
                // image names are copied into the new instance's own list. The initializer
                // assignments run in the listed order after the constructor, so later values such
                // as IsAREnabled and IsARIndividualNumberEnabled overwrite anything derived while
                // earlier ones were set. ExportFilename is not copied.
                return new ExportRouteSettings(Provider.ProviderType, ImageFilenames)
                {
                    GUID = Guid.NewGuid().ToString(),
                    IsEnabled = IsEnabled,
                    ExportRouteTarget = ExportRouteTarget,
                    ExportRouteFormat = ExportRouteFormat,
                    Culture = Culture,
                    DisplayName = DisplayName,
                    Description = Description,
                    ExportRouteUSBDeviceDesription = ExportRouteUSBDeviceDesription,
                    ExportFilenamePrefix = ExportFilenamePrefix,
                    Application = Application,
                    RoutingPointsMaximum = RoutingPointsMaximum,
                    IsAREnabled = IsAREnabled,
                    ARMaxNumber = ARMaxNumber,
                    ARIndividualNumber = ARIndividualNumber,
                    IsARIndividualNumberEnabled = IsARIndividualNumberEnabled,
                    IsAutoReduceEnabled = IsAutoReduceEnabled,
                    IsAutoSplitEnabled = IsAutoSplitEnabled,
                    IsOpenAfterExportEnabled = IsOpenAfterExportEnabled,
                    IsTrackAutoSplitEnabled = IsTrackAutoSplitEnabled,
                    TrackAutoSplitOption = TrackAutoSplitOption,
                    AutoSplitMinDistance = AutoSplitMinDistance,
                    ShapingPointOption = ShapingPointOption,
                    IsOpenInPortalEnabled = IsOpenInPortalEnabled,
                    IsAppendPOINameToRoutePointsEnabled = IsAppendPOINameToRoutePointsEnabled,
                    IsEmbedPOIsIntoRouteEnabled = IsEmbedPOIsIntoRouteEnabled,
                    IsEmbedTrackIntoRouteEnabled = IsEmbedTrackIntoRouteEnabled,
                    IsExportShapingPointsEnabled = IsExportShapingPointsEnabled,
                    IsExportSubPointsEnabled = IsExportSubPointsEnabled,
                    IsExportToMemoryCardEnabled = IsExportToMemoryCardEnabled,
                    IsRefineIgnoreHighwaysEnabled = IsRefineIgnoreHighwaysEnabled,
                    IsMaxViaPointsEnabled = IsMaxViaPointsEnabled,
                    IsKnownDevicesListEnabled = IsKnownDevicesListEnabled
                };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"ExportRouteSettings.Clone failed: {ex}", "Error");
            }

            return null;
        }

        public bool IsTrackAutoSplitValid(RouteViewModel route)
        {
            try
            {
                // A disabled option, a missing route, a route without calculated points or
                // metrics, or an Undefined option all give false before any option-specific check.
                if (IsTrackAutoSplitEnabled == false)
                {
                    return false;
                }

                if (route == null || route.HasCalculatedPoints == false || route.HasRouteMetrics == false || TrackAutoSplitOption == TrackAutoSplitOptionEnum.Undefined)
                {
                    return false;
                }

                if (TrackAutoSplitOption == TrackAutoSplitOptionEnum.AllRoutePoints)
                {
                    // More than two points are needed, for example start, one middle point and
                    // end, which is three.
                    return route.RoutePoints.Count() > 2;
                }

                if (TrackAutoSplitOption == TrackAutoSplitOptionEnum.ViaPoints)
                {
                    // A null IsViaPoint counts as not a via point. Four or more via points, or a
                    // pause at any point, make the split valid.
                    if (route.RoutePoints.Count(p => p.IsViaPoint.GetValueOrDefault()) > 3)
                    {
                        return true;
                    }

                    if (route.RoutePoints.Any(p => p.HasPause))
                    {
                        return true;
                    }

                    return false;
                }

                if (TrackAutoSplitOption == TrackAutoSplitOptionEnum.POIs)
                {
                    var pois = MainViewModel.Current.POIs.ToList();
                    if (pois.IsNullOrEmpty())
                    {
                        return false;
                    }

                    // This changes shared state: it updates the distance of every POI held by
                    // MainViewModel.Current to this route before filtering them.
                    pois.ForEach(p => p.UpdateDistanceToRoute(route));
                    // At least one POI has to lie within a distance of 1 of the route; otherwise
                    // the split is not valid.
                    if (pois.Where(p => p.DistanceToRoute <= 1).ToList().IsNullOrEmpty())
                    {
                        return false;
                    }

                    return true;
                }

                // Each limit is twice the number in the option's name; for example, MinDistance50
                // needs Distance above 100, so a route of exactly 100 gives false. Options not
                // listed fall through to false.
                switch (TrackAutoSplitOption)
                {
                    case TrackAutoSplitOptionEnum.MinDistance25:
                        return route.Distance > 50;
                    case TrackAutoSplitOptionEnum.MinDistance50:
                        return route.Distance > 100;
                    case TrackAutoSplitOptionEnum.MinDistance75:
                        return route.Distance > 150;
                    case TrackAutoSplitOptionEnum.MinDistance100:
                        return route.Distance > 200;
                    case TrackAutoSplitOptionEnum.MinDistance125:
                        return route.Distance > 250;
                    case TrackAutoSplitOptionEnum.MinDistance150:
                        return route.Distance > 300;
                    case TrackAutoSplitOptionEnum.MinDistance200:
                        return route.Distance > 400;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the method then returns false.
                System.Diagnostics.Trace.WriteLine($"ExportRouteSettings.IsTrackAutoSplitValid failed: {ex}", "Error");
            }

            return false;
        }

        private bool isOpenAfterExportEnabled;
        public bool IsOpenAfterExportEnabled
        {
            get { return isOpenAfterExportEnabled; }
            set { SetProperty(ref isOpenAfterExportEnabled, value); }
        }

        private bool isOpenInPortalEnabled;
        public bool IsOpenInPortalEnabled
        {
            get { return isOpenInPortalEnabled; }
            set { SetProperty(ref isOpenInPortalEnabled, value); }
        }

        private string exportFilename;
        /// <summary>
        /// Excluded from JSON and not copied by Clone, so it is kept only for the current session.
        /// </summary>
        [JsonIgnore]
        public string ExportFilename
        {
            get { return exportFilename; }
            set { SetProperty(ref exportFilename, value); }
        }
    }
}
