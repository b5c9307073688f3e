/*
 * View model for the search field. A search runs through Result; if it finds items, the results
 * window is requested, otherwise it falls back to Google Maps centred on the current map view and
 * hands the link to the host through OpenInternalBrowserRequested. An empty search text skips the
 * lookup and opens Maps without a query. ClearSearchCommand is enabled only while SearchText is
 * non-empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels
{
    public partial class SearchViewModel : ViewModelBase
    {
        private readonly MainWindowViewModel _main;
        private readonly ISettingsService _settings;

        /// <summary>
        /// Die Ergebnisliste.
        /// </summary>
        public SearchResultViewModel Result { get; }

        /// <summary>
        /// Wird ausgelöst, wenn die Ergebnisliste geöffnet/fokussiert werden soll.
        /// </summary>
        public event Action? OpenResultWindowRequested;

        /// <summary>
        /// Wird ausgelöst, wenn ein Google-Maps-Link in der eingebauten Browseransicht geöffnet werden soll.
        /// </summary>
        public event Action<string>? OpenInternalBrowserRequested;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ClearSearchCommand))]
        private string _searchText = string.Empty;

        public SearchViewModel(
            MainWindowViewModel main,
            IGeocodingService geocoding,
            ISettingsService settings)
        {
            _main = main;
            _settings = settings;
            Result = new SearchResultViewModel(main, geocoding, settings);
            // The result list can trigger the same Maps fallback through this callback.
            Result.GoogleSearchRequested = RunGoogleSearch;
        }

        [RelayCommand]
        private Task Search() => StartSearchAsync();

        public async Task StartSearchAsync()
        {
            try
            {
                // With empty text no lookup runs, and Maps opens at the map position without a
                // query.
                if (string.IsNullOrEmpty(SearchText))
                {
                    RunGoogleSearch(null);
                    return;
                }

                await Result.SetParameterAndSearchAsync(SearchText);
                // The count is read only after the await, so the decision reflects the finished
                // search.
                if (Result.Items.Count > 0)
                {
                    OpenResultWindowRequested?.Invoke();
                }
                else
                {
                    RunGoogleSearch(SearchText);
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so the command completes normally and neither window
                // is requested.
                Trace.WriteLine("SearchViewModel.StartSearch failed: " + ex.Message);
            }
        }

        private bool CanClear() => !string.IsNullOrEmpty(SearchText);

        [RelayCommand(CanExecute = nameof(CanClear))]
        private void ClearSearch() => SearchText = string.Empty;

        /// <summary>
        /// Öffnet Google Maps zur aktuellen Kartenposition,
        /// optional mit einem Suchbegriff.
        /// </summary>
        public void RunGoogleSearch(string? searchParameters)
        {
            // Only these four exact UI cultures get a country domain; any other name, such as
            // "de-AT", uses google.com.
            string culture = CultureInfo.CurrentUICulture.Name switch
            {
                "de-DE" => "https://www.google.de/maps/@",
                "fr-FR" => "https://www.google.fr/maps/@",
                "es-ES" => "https://www.google.es/maps/@",
                "it-IT" => "https://www.google.it/maps/@",
                _ => "https://www.google.com/maps/@"
            };

            // Invariant formatting keeps the dot as decimal separator, so latitude 48.1, longitude
            // 11.5 and zoom 12 give "@48.1000000,11.5000000,12.0z".
            string mapsUrl = culture
                + _main.Map.CenterLatitude.ToString("0.0000000", CultureInfo.InvariantCulture) + ","
                + _main.Map.CenterLongitude.ToString("0.0000000", CultureInfo.InvariantCulture) + ","
                + _main.Map.ZoomLevel.ToString("0.0", CultureInfo.InvariantCulture) + "z";

            if (!string.IsNullOrEmpty(searchParameters))
            {
                // EscapeDataString percent-encodes spaces and reserved characters, so "Café Nord"
                // becomes "Caf%C3%A9%20Nord".
                mapsUrl += "/search?q=" + Uri.EscapeDataString(searchParameters);
            }

            OpenInternalBrowserRequested?.Invoke(mapsUrl);
        }
    }
}
