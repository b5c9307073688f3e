/*
 * A modal dialog for choosing the options of an AI route description. The constructor fills each
 * combo box with localized choices and preselects the entry that matches the passed options
 * object. ZeigeAsync shows the dialog and waits for it to close. OK writes every selection back
 * into that same object and sets a flag, so ZeigeAsync returns the object. Cancel or closing the
 * window leaves the object unwritten and yields null.
 */
using System.Threading.Tasks;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Models;
using DorsaTia.Core.Models;
using DorsaTia.Core.Teilen;

namespace DorsaTia.App.Views
{
    /// <summary>
    /// Dialog zur Auswahl der Optionen für die KI-Streckenbeschreibung.
    /// </summary>
    public partial class AiDescriptionOptionsWindow : Window
    {
        /// <summary>
        /// The caller's own instance; OK changes it in place, so no copy is returned.
        /// </summary>
        private readonly KiDokumentOptionen _optionen;
        /// <summary>
        /// Set only by OK; ZeigeAsync reads it after the window has closed.
        /// </summary>
        private bool _ok;

        /// <summary>
        /// Delegates to the main constructor with fresh default options and the route point choice
        /// enabled.
        /// </summary>
        public AiDescriptionOptionsWindow()
            : this(new KiDokumentOptionen(), true)
        {
        }

        public AiDescriptionOptionsWindow(KiDokumentOptionen optionen, bool istRoute)
        {
            _optionen = optionen;
            InitializeComponent();

            // Sprachen alphabetisch nach Anzeigename
            var sprachen = UiCulture.SupportedCultures.OrderBy(c => c.DisplayName).ToList();
            LanguageBox.ItemsSource = sprachen;
            // If no culture has the stored ISO code, nothing is selected, and OK then leaves
            // SpracheIso as it was.
            LanguageBox.SelectedItem = sprachen.FirstOrDefault(c => c.ISOCode == optionen.SpracheIso);

            var perspektiven = new System.Collections.Generic.List<KiAuswahl<AIDescriptionPerspectiveEnum>>
            {
                new(AIDescriptionPerspectiveEnum.Tourist,       T("R2T_Text_Tourist")),
                new(AIDescriptionPerspectiveEnum.Hiker,         T("R2T_Text_Hiker")),
                new(AIDescriptionPerspectiveEnum.Cyclist,       T("R2T_Text_Cyclist")),
                new(AIDescriptionPerspectiveEnum.Motorist,      T("R2T_Text_Motorist")),
                new(AIDescriptionPerspectiveEnum.Motorcyclist,  T("R2T_Text_Motorcyclist")),
                new(AIDescriptionPerspectiveEnum.TourOperator,  T("R2T_Text_TourOperator")),
                new(AIDescriptionPerspectiveEnum.TourGuide,     T("R2T_Text_TourGuide")),
            };
            PerspectiveBox.ItemsSource = perspektiven;
            PerspectiveBox.SelectedItem = perspektiven.FirstOrDefault(p => p.Key == optionen.Perspektive);

            var details = new System.Collections.Generic.List<KiAuswahl<AIDescriptionDetailsEnum>>
            {
                new(AIDescriptionDetailsEnum.Low,    T("R2T_Text_NumberOfDetailsLow")),
                new(AIDescriptionDetailsEnum.Medium, T("R2T_Text_NumberOfDetailsMedium")),
                new(AIDescriptionDetailsEnum.High,   T("R2T_Text_NumberOfDetailsHigh")),
                new(AIDescriptionDetailsEnum.Max,    T("R2T_Text_NumberOfDetailsMax")),
            };
            DetailsBox.ItemsSource = details;
            DetailsBox.SelectedItem = details.FirstOrDefault(d => d.Key == optionen.Details);

            // Temperatur: 0.0 bis 0.9 in Schritten von 0.1, dazu 1.0 als kreativste Stufe
            var temperaturen = new System.Collections.Generic.List<KiAuswahl<double>>();
            // For example, i = 3 gives the value 0.3 with seven plus signs, shown as "0.30 -
            // Precise +++++++". The invariant culture keeps the decimal point in every UI
            // language.
            for (var i = 0; i <= 9; i++)
            {
                var wert = i / 10.0;
                var plus = new string('+', 10 - i);
                temperaturen.Add(new KiAuswahl<double>(wert, $"{wert.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)} - {T("R2T_Text_Precise")} {plus}"));
            }

            // 1.0 is added outside the loop so that it gets the Creative label and a single plus
            // sign.
            temperaturen.Add(new KiAuswahl<double>(1.0, $"1.00 - {T("R2T_Text_Creative")} +"));
            TemperatureBox.ItemsSource = temperaturen;
            // Compares with a tolerance, since the stored double may not equal i / 10.0 exactly. A
            // value not in the list leaves nothing selected, and the old value is kept.
            TemperatureBox.SelectedItem = temperaturen.FirstOrDefault(t => System.Math.Abs(t.Key - optionen.Temperatur) < 0.001);

            var punktarten = new System.Collections.Generic.List<KiAuswahl<AIDescriptionRoutePointTypeEnum>>
            {
                new(AIDescriptionRoutePointTypeEnum.AllPoints,         T("R2T_Text_AllRoutePoints")),
                new(AIDescriptionRoutePointTypeEnum.ViaPoints,     T("R2T_Text_ViaPointsOnly")),
                new(AIDescriptionRoutePointTypeEnum.StartFinish, T("R2T_Text_StartAndFinish")),
            };
            RoutePointTypeBox.ItemsSource = punktarten;
            RoutePointTypeBox.SelectedItem = punktarten.FirstOrDefault(p => p.Key == optionen.Punktart);
            // When it is disabled, the preselected value is still written back on OK.
            RoutePointTypeBox.IsEnabled = istRoute;

            PoisBox.IsChecked = optionen.PoisEinbeziehen;
            SummaryBox.IsChecked = optionen.Zusammenfassung;
            IntroBox.IsChecked = optionen.Intro;
            OutroBox.IsChecked = optionen.Outro;
        }

        /// <summary>
        /// Looks up localized text through the indexer of the Loc singleton.
        /// </summary>
        private static string T(string key) => Loc.Instance[key];

        public static async Task<KiDokumentOptionen?> ZeigeAsync(Window owner, KiDokumentOptionen optionen, bool istRoute)
        {
            var win = new AiDescriptionOptionsWindow(optionen, istRoute);
            await win.ShowDialog(owner);
            // Returns the same instance that was passed in, now filled by OnOkClick.
            return win._ok ? optionen : null;
        }

        private void OnOkClick(object? sender, RoutedEventArgs e)
        {
            // Each pattern check skips the assignment when nothing is selected, which keeps the
            // previous value.
            if (LanguageBox.SelectedItem is UiCulture c) _optionen.SpracheIso = c.ISOCode;
            if (PerspectiveBox.SelectedItem is KiAuswahl<AIDescriptionPerspectiveEnum> p) _optionen.Perspektive = p.Key;
            if (DetailsBox.SelectedItem is KiAuswahl<AIDescriptionDetailsEnum> d) _optionen.Details = d.Key;
            if (TemperatureBox.SelectedItem is KiAuswahl<double> t) _optionen.Temperatur = t.Key;
            if (RoutePointTypeBox.SelectedItem is KiAuswahl<AIDescriptionRoutePointTypeEnum> pt) _optionen.Punktart = pt.Key;
            // IsChecked is a nullable bool, so an unset or indeterminate box counts as false.
            _optionen.PoisEinbeziehen = PoisBox.IsChecked == true;
            _optionen.Zusammenfassung = SummaryBox.IsChecked == true;
            _optionen.Intro = IntroBox.IsChecked == true;
            _optionen.Outro = OutroBox.IsChecked == true;
            _ok = true;
            Close();
        }

        /// <summary>
        /// Closes without setting _ok, so ZeigeAsync returns null and the options are untouched.
        /// </summary>
        private void OnCancelClick(object? sender, RoutedEventArgs e) => Close();
    }
}
