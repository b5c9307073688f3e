using System;
using System.Collections.Generic;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services.Pois;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.ViewModels.Pois
{
    /// <summary>
    /// Wrapper um ein <see cref="PoiImportItem"/> für die Anzeige in der Liste im Schnellsuche Dialog.
    /// </summary>
    public partial class PowerSearchResultViewModel : ViewModelBase
    {
        public PowerSearchResultViewModel(PoiImportItem item, double distanceKm)
        {
            // Item is only set here and never replaced, so the derived texts follow only changes
            // made inside the item.
            Item = item;
            // Goes through the generated property, so OnDistanceKmChanged also runs here.
            DistanceKm = distanceKm;
        }

        /// <summary>
        /// Das Poi-Element.
        /// </summary>
        public PoiImportItem Item { get; }


        /// <summary>
        /// Entfernung in km von den Suchkoordinaten.
        /// </summary>
        [ObservableProperty]
        private double _distanceKm;

        /// <summary>
        /// Formatierung der Entfernung als String in der aktuellen Kultur für die Anzeige in der Liste.
        /// Wertet die Einstellungen für Längenmaße aus.
        /// </summary>
        public string DistanceText => (Einheiten.DistanzWert(DistanceKm)).ToString("0.0#", CultureInfo.CurrentCulture) +
                                      " " +
                                      Einheiten.DistanzEinheit;

        /// <summary>
        /// Liefert entweder die ersten anzahl zeichen eines Textes oder den gesamten text
        /// </summary>
        /// <param name="text">Gebender Text</param>
        /// <param name="anzahl">anzahl der ersten zeichen</param>
        /// <returns></returns>
        static string MaxFirstChars(string text, int anzahl)
        {
            // An empty or null text returns an empty string, so the list never shows null.
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Texts longer than the limit are cut hard with no ellipsis; a 120-character
            // description shows only its first 60 characters.
            if (text.Length > anzahl)
                return text.Substring(0,anzahl);
            else
                return text;
        }

        /// <summary>
        /// Name des Poi
        /// </summary>
        public string NameText =>
            MaxFirstChars(Item.DisplayName, 50);

        /// <summary>
        /// Typname des Poi
        /// </summary>
        public string TypeText =>
             Item.TypeName ?? string.Empty;

        /// <summary>
        /// Kategoriename des Pois
        /// </summary>
        public string CategoryText =>
             Item.CategoryName ?? string.Empty;


        /// <summary>
        /// Beschreibung des Poi
        /// </summary>
        public string DescriptionText =>
             MaxFirstChars(Item.Description, 60);

        /// <summary>
        /// Kommentar des Poi
        /// </summary>
        public string CommentText =>
             MaxFirstChars(Item.Comment, 75);
        /// <summary>
        /// Höhe des Poi
        /// </summary>
        public string ElevationText =>
            Item.Elevation.HasValue ? Item.Elevation.GetValueOrDefault().ToString("N0", CultureInfo.CurrentCulture) : string.Empty;

        /// <summary>
        /// Koordinaten des Poi
        /// </summary>
        public string LocationText
        {
            get
            {
                // Up to five decimals, with trailing zeros dropped; 47.123400 shows as 47.1234.
                // Because no culture is given, the current culture picks the decimal separator.
                return $"{Item.Latitude:0.#####}  {Item.Longitude:0.#####}";
            }
        }

        /// <summary>
        /// Symbol des Poi als Grafik
        /// </summary>
        public string IconPath =>
            // Das aufgelöste Symbol hat Vorrang
            Symbolaufloeser?.Invoke(Item) ??
            PoiIcons.ResolveIconPath("POI.png") ??
            PoiIcons.DefaultAssetUri;

        /// <summary>
        /// Symbollöser
        /// </summary>
        public Func<PoiImportItem, string> Symbolaufloeser { get; init; }

        /// <summary>
        /// Löst einem Reload des Symbols aus.
        /// Alle Properties welche die Symbole beeinflussen müssen benachrichtigt werden
        /// </summary>
        public void SymbolAktualisieren()
        {
            // DistanceText, NameText and the other texts are computed properties with no stored
            // value, so the UI only re-reads them when a change is raised. IconPath depends on the
            // resolver, and the resolver may use type and category, so all three are raised
            // together.
            OnPropertyChanged(nameof(IconPath));
            OnPropertyChanged(nameof(TypeText));
            OnPropertyChanged(nameof(CategoryText));
        }


        /// <summary>
        /// IsChecked starts as true, so new rows are ticked until the user clears them.
        /// </summary>
        [ObservableProperty]
        private bool _isFallbackItem;

        [ObservableProperty]
        private bool _isChecked = true;

        /// <summary>
        /// Notifies dependent UI whenever <see cref="DistanceKm"/> changes.
        /// </summary>
        partial void OnDistanceKmChanged(double value) =>
            OnPropertyChanged(nameof(DistanceText));
    }
}
