/*
 * Shows one pass in a dialog and records which action the user picked. The constructor fixes the
 * pass, a country label and four permission flags. The display properties format pass fields for
 * the current culture and turn raw surface, traffic, curviness and type codes into localized text.
 * Each command calls Finish, which stores the chosen PassDialogActionEnum in Result and then
 * invokes CloseAction. The host therefore assigns CloseAction before showing the dialog and reads
 * Result after it closes.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Offline.Passes;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class PassDialogViewModel : ViewModelBase
    {
        public PassDialogViewModel(Pass pass, string countryDisplayName, bool canStartNewRoute, bool canIntegrate, bool canEndHere, bool canOpenStreetView)
        {
            Pass = pass;
            // A null or empty countryDisplayName falls back to the pass's own CountryName, and to
            // an empty string when pass is also null.
            CountryDisplay = string.IsNullOrEmpty(countryDisplayName) ? pass?.CountryName ?? string.Empty : countryDisplayName;
            CanStartNewRoute = canStartNewRoute;
            CanIntegrate = canIntegrate;
            CanEndHere = canEndHere;
            CanOpenStreetView = canOpenStreetView;
        }

        public Pass Pass { get; private set; }

        /// <summary>
        /// Keeps the enum's default value until one of the commands runs Finish.
        /// </summary>
        public PassDialogActionEnum Result { get; private set; }

        /// <summary>
        /// Set by the host of the dialog. Finish calls it after Result is written, and when it is
        /// left null the result is recorded but nothing closes.
        /// </summary>
        public Action CloseAction { get; set; }

        public bool CanStartNewRoute { get; private set; }

        public bool CanIntegrate { get; private set; }

        public bool CanEndHere { get; private set; }

        public bool CanOpenStreetView { get; private set; }

        public string Name => Pass == null ? string.Empty : Pass.Name;

        public string CountryDisplay { get; private set; }

        /// <summary>
        /// With no pass a fixed fallback color string is returned instead of the pass's own color.
        /// </summary>
        public string CountryColor => Pass == null ? "#888888" : Pass.CountryColor;

        /// <summary>
        /// Formats the elevation with the current culture and appends the metre unit, so 2757
        /// becomes "2757 m".
        /// </summary>
        public string ElevationDisplay => Pass == null ? string.Empty : Pass.Elevation.ToString(CultureInfo.CurrentCulture) + " m";

        public string TypeDisplay => Pass == null ? string.Empty : TranslateType(Pass.Type);

        /// <summary>
        /// The "0.0" format keeps one decimal, so 6.84 shows as "6.8 %" where the decimal separator
        /// is a period and "6,8 %" where it is a comma.
        /// </summary>
        public string GradientDisplay => Pass == null ? string.Empty : Pass.Gradient.ToString("0.0", CultureInfo.CurrentCulture) + " %";

        public string SurfaceDisplay => Pass == null ? string.Empty : TranslateSurface(Pass.Surface);

        public string TrafficDisplay => Pass == null ? string.Empty : TranslateTraffic(Pass.Traffic);

        public string CurvinessDisplay => Pass == null ? string.Empty : TranslateCurviness(Pass.Curviness);

        /// <summary>
        /// Shows a snowflake when the pass is marked closed in winter and a sun otherwise.
        /// </summary>
        public string WinterDisplay => Pass == null ? string.Empty : (Pass.WinterClosed ? "❄" : "☀");

        /// <summary>
        /// The Label properties pass resource strings straight through as captions for the rows
        /// above.
        /// </summary>
        public string LabelCountry => Resources.Pass_Country;

        public string LabelElevation => Resources.Pass_Elevation;

        public string LabelType => Resources.Pass_Type;

        public string LabelGradient => Resources.Pass_Gradient;

        public string LabelSurface => Resources.Pass_Surface;

        public string LabelTraffic => Resources.Pass_Traffic;

        public string LabelCurviness => Resources.Pass_Curviness;

        public string LabelWinter => Resources.Pass_Winter;

        /// <summary>
        /// Each command is created on first access and then cached, so bindings always get the same
        /// ICommand instance; its CanExecute reads the flag fixed by the constructor.
        /// </summary>
        private ICommand startNewRouteCommand;

        public ICommand StartNewRouteCommand => startNewRouteCommand ?? (startNewRouteCommand=new CommandHandler(() =>

        {
            Finish(PassDialogActionEnum.StartNewRoute);
        }, () => CanStartNewRoute));

        private ICommand integrateIntoRouteCommand;

        public ICommand IntegrateIntoRouteCommand => integrateIntoRouteCommand ?? (integrateIntoRouteCommand=new CommandHandler(() =>

        {
            Finish(PassDialogActionEnum.IntegrateIntoRoute);
        }, () => CanIntegrate));

        private ICommand endRouteHereCommand;

        public ICommand EndRouteHereCommand => endRouteHereCommand ?? (endRouteHereCommand=new CommandHandler(() =>

        {
            Finish(PassDialogActionEnum.EndRouteHere);
        }, () => CanEndHere));

        private ICommand openStreetViewCommand;

        public ICommand OpenStreetViewCommand => openStreetViewCommand ?? (openStreetViewCommand=new CommandHandler(() =>

        {
            Finish(PassDialogActionEnum.OpenStreetView);
        }, () => CanOpenStreetView));

        private ICommand cancelCommand;

        /// <summary>
        /// Cancel can always run and records PassDialogActionEnum.None as the result.
        /// </summary>
        public ICommand CancelCommand => cancelCommand ?? (cancelCommand=new CommandHandler(() =>

        {
            Finish(PassDialogActionEnum.None);
        }, () => true));

        /// <summary>
        /// Result is written before the close callback runs, so code that reacts to the close
        /// already sees the chosen action.
        /// </summary>
        private void Finish(PassDialogActionEnum action)
        {
            Result = action;
            // The local copy makes the null check and the call use the same delegate even if
            // CloseAction is reassigned in between.
            Action close = CloseAction;
            if (close != null)
            {
                close();
            }
        }

        /// <summary>
        /// Matches case-insensitively against the known surface codes, the same strings
        /// PassesManageViewModel.BuildFilter puts into its filter. "GRAVEL" yields
        /// Pass_Surface_Gravel, an unknown code such as "cobbles" comes back unchanged, and null or
        /// empty gives an empty string.
        /// </summary>
        private static string TranslateSurface(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (string.Equals(value, "asphalt", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Surface_Asphalt;
            }

            if (string.Equals(value, "gravel", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Surface_Gravel;
            }

            if (string.Equals(value, "unpaved", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Surface_Unpaved;
            }

            return value;
        }

        /// <summary>
        /// Uses the same scheme for traffic codes. The underscore forms must match apart from case,
        /// so "very low" written with a space falls through and is shown raw.
        /// </summary>
        private static string TranslateTraffic(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (string.Equals(value, "off_road", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Traffic_OffRoad;
            }

            if (string.Equals(value, "very_low", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Traffic_VeryLow;
            }

            if (string.Equals(value, "low", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Traffic_Low;
            }

            if (string.Equals(value, "medium", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Traffic_Medium;
            }

            if (string.Equals(value, "high", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Traffic_High;
            }

            if (string.Equals(value, "very_high", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Traffic_VeryHigh;
            }

            return value;
        }

        /// <summary>
        /// Curviness has three known levels, and any other stored value is shown as it is.
        /// </summary>
        private static string TranslateCurviness(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (string.Equals(value, "low", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Curviness_Low;
            }

            if (string.Equals(value, "medium", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Curviness_Medium;
            }

            if (string.Equals(value, "high", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Curviness_High;
            }

            return value;
        }

        /// <summary>
        /// Type codes are compared as stored, and the resource strings give the shown text; the
        /// filter window adds these same codes to its Types set.
        /// </summary>
        private static string TranslateType(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (string.Equals(value, "Pass", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Type_Pass;
            }

            if (string.Equals(value, "Wasserscheide", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Type_Watershed;
            }

            if (string.Equals(value, "Knackpunkt", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Pass_Type_Crux;
            }

            return value;
        }
    }
}
