/*
 * Holds the options for generating an AI description of a route or a track and keeps them in the
 * application settings. The parameterless constructor loads language, perspective, detail level
 * and route point type from Settings.Default. The OnPropertyChanged override writes each of these
 * back whenever a change is raised under its property name. Temperature, the POI flag and the
 * summary, intro and outro flags have no backing field and read and write Settings.Default
 * directly. The lookup dictionaries pair enum values or temperatures with display labels, and
 * MaxTokens derives a token limit from the selected detail level.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.ViewModels
{
    public class AIDescriptionOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// These backing fields are public, and assigning them directly skips change notification
        /// and therefore skips the write-back to settings.
        /// </summary>
        public UiCulture language;
        public RouteViewModel route;
        public TrackViewModel track;

        public AIDescriptionOptionsViewModel()
        {
            // Language stays null when no supported culture has the stored ISO code. The three
            // integer settings are cast to enums without a check, so a stored number outside an
            // enum's range yields an undefined value.
            Language = Languages.FirstOrDefault(c => c.ISOCode == Settings.Default.AiRouteLanguage);
            Perspective = (AIDescriptionPerspectiveEnum)Settings.Default.AiRoutePerspective;
            Details = (AIDescriptionDetailsEnum)Settings.Default.AiRouteDetails;
            RoutePointType = (AIDescriptionRoutePointTypeEnum)Settings.Default.AiRouteRoutePointType;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so saved options are loaded before Track is
        /// set. Route stays null, which leaves IsRoutePointTypeEnabled false.
        /// </summary>
        public AIDescriptionOptionsViewModel(TrackViewModel track) : this()
        {
            Track = track;
        }

        /// <summary>
        /// Only this constructor sets Route, so only here does IsRoutePointTypeEnabled start out
        /// true.
        /// </summary>
        public AIDescriptionOptionsViewModel(RouteViewModel route) : this()
        {
            Route = route;
        }

        /// <summary>
        /// Persists a selection as soon as its change is raised. Names not checked here, such as
        /// Temperature or the flags, pass straight to the base, because their setters have already
        /// written to the settings.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(Language))
            {
                // Stores the culture's ISO code, the same key the constructor looks up.
                Settings.Default.AiRouteLanguage = Language.ISOCode;
            }
            if (propertyName == nameof(Perspective))
            {
                Settings.Default.AiRoutePerspective = (int)Perspective;
            }
            if (propertyName == nameof(Details))
            {
                Settings.Default.AiRouteDetails = (int)Details;
            }
            if (propertyName == nameof(RoutePointType))
            {
                Settings.Default.AiRouteRoutePointType = (int)RoutePointType;
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Builds a new list sorted by display name on every read.
        /// </summary>
        public List<UiCulture> Languages => UiCulture.SupportedCultures.OrderBy(c => c.DisplayName).ToList();

        public UiCulture Language
        {
            get => language;
            set => SetProperty(ref language, value);
        }

        public RouteViewModel Route
        {
            get => route;
            set
            {
                SetProperty(ref route, value);
                // IsRoutePointTypeEnabled depends on Route, so its change is raised alongside.
                OnPropertyChanged(nameof(IsRoutePointTypeEnabled));
            }
        }

        public TrackViewModel Track
        {
            get => track;
            set
            {
                SetProperty(ref track, value);
                // Raised here as well, although the value depends only on Route.
                OnPropertyChanged(nameof(IsRoutePointTypeEnabled));
            }
        }

        public bool IsRoutePointTypeEnabled => Route != null;

        private Dictionary<AIDescriptionPerspectiveEnum, string> perspectives;
        public Dictionary<AIDescriptionPerspectiveEnum, string> Perspectives
        {
            get
            {
                // Built once on first read, so the labels are taken from Resources at that moment
                // and kept afterwards.
                if (perspectives == null)
                {
                    perspectives = new Dictionary<AIDescriptionPerspectiveEnum, string>();
                    perspectives.Add(AIDescriptionPerspectiveEnum.Tourist, Resources.Text_Tourist);
                    perspectives.Add(AIDescriptionPerspectiveEnum.Hiker, Resources.Text_Hiker);
                    perspectives.Add(AIDescriptionPerspectiveEnum.Cyclist, Resources.Text_Cyclist);
                    perspectives.Add(AIDescriptionPerspectiveEnum.Motorist, Resources.Text_Motorist);
                    perspectives.Add(AIDescriptionPerspectiveEnum.Motorcyclist, Resources.Text_Motorcyclist);
                    perspectives.Add(AIDescriptionPerspectiveEnum.TourOperator, Resources.Text_TourOperator);
                    perspectives.Add(AIDescriptionPerspectiveEnum.TourGuide, Resources.Text_TourGuide);
                }
                return perspectives;
            }
        }

        public AIDescriptionPerspectiveEnum perspective;

        public AIDescriptionPerspectiveEnum Perspective
        {
            get => perspective;
            set => SetProperty(ref perspective, value);
        }

        private Dictionary<AIDescriptionDetailsEnum, string> detailList;
        public Dictionary<AIDescriptionDetailsEnum, string> DetailList
        {
            get
            {
                // Cached the same way as Perspectives, with one label per detail level.
                if (detailList == null)
                {
                    detailList = new Dictionary<AIDescriptionDetailsEnum, string>();
                    detailList.Add(AIDescriptionDetailsEnum.Low, Resources.Text_NumberOfDetailsLow);
                    detailList.Add(AIDescriptionDetailsEnum.Medium, Resources.Text_NumberOfDetailsMedium);
                    detailList.Add(AIDescriptionDetailsEnum.High, Resources.Text_NumberOfDetailsHigh);
                    detailList.Add(AIDescriptionDetailsEnum.Max, Resources.Text_NumberOfDetailsMax);
                }
                return detailList;
            }
        }
        public AIDescriptionDetailsEnum details;
        public AIDescriptionDetailsEnum Details
        {
            get => details;
            set => SetProperty(ref details, value);
        }

        private Dictionary<double, string> temperatureList;
        public Dictionary<double, string> TemperatureList
        {
            get
            {
                if (temperatureList == null)
                {
                    // Eleven entries from 0.0 to 1.0 in steps of 0.1. The plus marks fall from ten
                    // at 0.0 to one at 0.9, and 1.0 switches the label to the creative text. Keys
                    // match by exact double equality, so a Temperature outside these values
                    // matches no entry.
                    temperatureList = new Dictionary<double, string>()
                    {
                        { 0.0, $"0.00 - {Resources.Text_Precise} ++++++++++"},
                        { 0.1, $"0.10 - {Resources.Text_Precise} +++++++++"},
                        { 0.2, $"0.20 - {Resources.Text_Precise} ++++++++"},
                        { 0.3, $"0.30 - {Resources.Text_Precise} +++++++"},
                        { 0.4, $"0.40 - {Resources.Text_Precise} ++++++"},
                        { 0.5, $"0.50 - {Resources.Text_Precise} +++++"},
                        { 0.6, $"0.60 - {Resources.Text_Precise} ++++"},
                        { 0.7, $"0.70 - {Resources.Text_Precise} +++"},
                        { 0.8, $"0.80 - {Resources.Text_Precise} ++"},
                        { 0.9, $"0.90 - {Resources.Text_Precise} +"},
                        { 1.0, $"1.00 - {Resources.Text_Creative} +"},
                    };
                }
                return temperatureList;
            }
        }
        public double Temperature
        {
            // Reads and writes Settings.Default directly, and the setter notifies only when the
            // stored value differs.
            get => Settings.Default.AiTemperature;
            set
            {
                if (Settings.Default.AiTemperature != value)
                {
                    Settings.Default.AiTemperature = value;
                    OnPropertyChanged(nameof(Temperature));
                }
            }
        }

        public int MaxTokens
        {
            get
            {
                // The limit doubles with each level: Low 2048, Medium 4096, High 8192, Max 16384.
                // It is computed on every read, and no change is raised for it when Details
                // changes.
                switch (Details)
                {
                    case AIDescriptionDetailsEnum.Low:
                        return 2048;
                    case AIDescriptionDetailsEnum.Medium:
                        return 4096;
                    case AIDescriptionDetailsEnum.High:
                        return 8192;
                    case AIDescriptionDetailsEnum.Max:
                        return 16384;
                    default:
                        // Any Details value outside the four cases, such as one cast from an
                        // out-of-range stored setting, throws here.
                        throw new System.NotSupportedException();
                }
            }
        }

        private Dictionary<AIDescriptionRoutePointTypeEnum, string> routePointTypes;
        public Dictionary<AIDescriptionRoutePointTypeEnum, string> RoutePointTypes
        {
            get
            {
                if (routePointTypes == null)
                {
                    routePointTypes = new Dictionary<AIDescriptionRoutePointTypeEnum, string>();
                    routePointTypes.Add(AIDescriptionRoutePointTypeEnum.AllPoints, Resources.Text_AllRoutePoints);
                    routePointTypes.Add(AIDescriptionRoutePointTypeEnum.ViaPoints, Resources.Text_ViaPointsOnly);
                    routePointTypes.Add(AIDescriptionRoutePointTypeEnum.StartFinish, Resources.Text_StartAndFinish);
                }
                return routePointTypes;
            }
        }
        public AIDescriptionRoutePointTypeEnum routePointType;
        public AIDescriptionRoutePointTypeEnum RoutePointType
        {
            get => routePointType;
            set => SetProperty(ref routePointType, value);
        }

        public bool IsAiIncludePOIsEnabled
        {
            // Like Temperature, this flag and the three below it persist straight to settings and
            // raise a change only when the value actually differs.
            get => Settings.Default.IsAiIncludePOIsEnabled;
            set
            {
                if (Settings.Default.IsAiIncludePOIsEnabled != value)
                {
                    Settings.Default.IsAiIncludePOIsEnabled = value;
                    OnPropertyChanged(nameof(IsAiIncludePOIsEnabled));
                }
            }
        }

        public bool IsAiCreateSummaryEnabled
        {
            get => Settings.Default.IsAiCreateSummaryEnabled;
            set
            {
                if (Settings.Default.IsAiCreateSummaryEnabled != value)
                {
                    Settings.Default.IsAiCreateSummaryEnabled = value;
                    OnPropertyChanged(nameof(IsAiCreateSummaryEnabled));
                }
            }
        }

        public bool IsAiCreateIntroEnabled
        {
            get => Settings.Default.IsAiCreateIntroEnabled;
            set
            {
                if (Settings.Default.IsAiCreateIntroEnabled != value)
                {
                    Settings.Default.IsAiCreateIntroEnabled = value;
                    OnPropertyChanged(nameof(IsAiCreateIntroEnabled));
                }
            }
        }

        public bool IsAiCreateOutroEnabled
        {
            get => Settings.Default.IsAiCreateOutroEnabled;
            set
            {
                if (Settings.Default.IsAiCreateOutroEnabled != value)
                {
                    Settings.Default.IsAiCreateOutroEnabled = value;
                    OnPropertyChanged(nameof(IsAiCreateOutroEnabled));
                }
            }
        }
    }
}
