using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.Core.Helpers;
using DorsaTia.Data;

namespace DorsaTia.App.ViewModels.Database
{
	public partial class IconSelectorViewModel : ViewModelBase
	{
        /// <summary>
        /// Die https://mapicons.mapsmarker.com (MapsMarker POI Icons) Webseite, auf der alle verfügbaren
        /// PNG-Icons zu finden sind. Wird für den „IconFinder“-Link genutzt.
        /// </summary>
        public const string IconFinderUrl = "https://mapicons.mapsmarker.com/category/markers";

        private string _filter;

        /// <summary>
        /// Collection of icons available for POIs, read from the POI icon folder.
        /// </summary>
        public ObservableCollection<NamedIconViewModel> Icons { get; } =
            new ObservableCollection<NamedIconViewModel>();

		public IconSelectorViewModel()
		{
            // Subscribed before the first read, so the initial fill already raises FilteredIcons
            // changes.
            Icons.CollectionChanged += OnIconsChanged;
			ReadAvailableIcons();
        }

        /// <summary>
        /// Wird bei der expliziten Bestätigung einer Auswahl aufgerufen (siehe <see cref="SelectIcon"/>);
        /// der View schliesst damit den Dialog.
        /// </summary>
        public Action ConfirmSelection { get; set; }

        /// <summary>
        /// Wird nach jeder Änderung am Icon-Bestand aufgerufen (Löschen, neu Anlegen), wenn
        /// das angegebene Icon aus dem Zwischenspeicher entfernt werden muss (null = alles).
        /// </summary>
        public Action<string> InvalidateImageCache { get; set; }

        /// <summary>
        /// Öffnet den Dialog, in dem der Benutzer die PNG-Dateien wählt, die als Icons
        /// hinzugefügt werden sollen (der View liefert die ausgewählten Dateinamen zurück).
        /// Gibt es keine Verdrahtung, bleibt das Hinzufügen folgenlos.
        /// </summary>
        public Func<Task<IReadOnlyList<string>>> PickIconFilesAsync { get; set; }

        /// <summary>
        /// Zeigt eine kurze Fehlermeldung dem Anwender an.
        /// Wird bei fehlgeschlagenem Löschen/Hinzufügen genutzt, statt still zu scheitern.
        /// </summary>
        public Func<string, Task> ReportErrorAsync { get; set; }

        /// <summary>
        /// Öffnet die angegebene URL im Standardbrowser des Benutzers.
        /// Wird für den „IconFinder“-Link genutzt.
        /// </summary>
        public Action<string> OpenUrl { get; set; }

        /// <summary>
        /// Öffnet den FontAwesome-Auswahldialog und liefert das gewählte Symbol mit der
        /// gewählten Vordergrundfarbe zurück — oder null, wenn abgebrochen wurde. Ohne
        /// Verdrahtung passiert nichts.
        /// </summary>
        public Func<Task<FontAwesomeAuswahl>> PickFontIconAsync { get; set; }

        /// <summary>
        /// Öffnet den Icon-Zeichner und liefert das fertige Bild als Bitmap zurück — oder null,
        /// wenn abgebrochen wurde. Ohne Verdrahtung passiert nichts.
        /// </summary>
        public Func<Task<Bitmap>> DrawIconAsync { get; set; }

        /// <summary>
        /// FilteredIcons is computed on every get and has no change notification of its own, so any
        /// change to Icons must raise it explicitly.
        /// </summary>
        private void OnIconsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
            OnPropertyChanged(nameof(FilteredIcons));
        }

		/// <summary>
		/// Reads the available icons in to the Icons collection.
		/// It tries to preserve the currently selected icon by comparing its file name. This method
		/// can be used to refresh the list e.g. after creating a new icon.
		/// </summary>
		public void ReadAvailableIcons()		
		{
            // Only the file name survives the reload, because every NamedIconViewModel in Icons is
            // rebuilt from disk; if the file is gone, SelectedIcon ends up null.
            var selectedIconName = this.SelectedIcon?.OriginalName;

            Icons.Clear();

            var iconFiles = PoiIcons.ListPoiIconFiles();
            foreach (var icon in iconFiles)
			{
				// The item delegates call through this view model's current properties rather than
				// capturing their values, so wiring set after the list is read still reaches the
				// items.
				var item = new NamedIconViewModel(icon)
				{
					InvalidateImageCache = path => InvalidateImageCache?.Invoke(path),
					RenameFailed = message => ReportErrorAsync?.Invoke(message),
				};
				Icons.Add(item);
			}

            // The match ignores case, so the selection is kept even when the listing returns the
            // file name in a different casing.
            SelectedIcon = (selectedIconName == null) ? null : Icons.FirstOrDefault(i => string.Equals(i.OriginalName, selectedIconName, StringComparison.OrdinalIgnoreCase));
            // Raised again after the loop and the selection, so the view sees the finished list
            // even when nothing was added, e.g. an empty folder.
            OnPropertyChanged(nameof(FilteredIcons));
        }

		/// <summary>
		/// Currently selected icon.
		/// </summary>
		[ObservableProperty]
		private NamedIconViewModel _selectedIcon;

		public string Filter
		{
			get
			{
				return _filter;
			}
			set
			{
				if (SetProperty(ref _filter, value))
				{
					OnPropertyChanged(nameof(FilteredIcons));
				}
			}
		}

		/// <summary>
		/// A new list on every read; filtering is by name prefix, ignoring case under the current
		/// culture. Example: the filter "ca" matches "Camping" and "cafe" but not "Bicycle".
		/// </summary>
		public List<NamedIconViewModel> FilteredIcons
		{
			get
			{
				// A null filter (after ClearFilter) and an empty filter both show all icons.
				var text = _filter ?? string.Empty;
				if (text.Length > 0)
				{
					return Icons.Where(c => c.Name.StartsWith(text, StringComparison.CurrentCultureIgnoreCase)).ToList();
				}

				return Icons.ToList();
			}
		}

        /// <summary>
        /// Removes the named PNG from the Icons folder and refreshes the list.
        /// </summary>
        [RelayCommand]
        public void DeleteIcon(string name)
        {
            if (string.IsNullOrEmpty(name)) return;

            try
            {
                // The name is combined with the icon folder as given, so it must be a bare file
                // name in that folder.
                var target = Path.Combine(TdPaths.PoiIconsFolder, name);
                if (File.Exists(target))
                {
                    File.Delete(target);
                }
                // Das Icon ist weg: aus dem Zwischenspeicher werfen, erst danach den Bestand neu einlesen.
                InvalidateImageCache?.Invoke(target);
                ReadAvailableIcons();
            }
            catch (Exception ex)
            {
                DebugLog.Write($"IconSelectorViewModel.DeleteIcon({name}) failed: {ex}");
                ReportErrorAsync?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Verknüpft das übergebene Icon als ausgewählt und schliesst den Dialog über den
        /// von außen (View) gesetzten <see cref="ConfirmSelection"/>-Delegaten.
        /// </summary>
        [RelayCommand]
		public void SelectIcon(NamedIconViewModel icon)
		{
			if (icon == null) return;
			SelectedIcon = icon;
			ConfirmSelection?.Invoke();
		}

        /// <summary>
        /// Kopiert die vom Benutzer gewählten PNGs ins POI-Icon-Verzeichnis und aktualisiert
        /// die Liste. Bereits vorhandene Dateien gleichen Namens werden nicht
        /// überschrieben, sondern übersprungen. Die Dateinamen werden über die
        /// <see cref="PickIconFilesAsync"/>-Verdrahtung abgeholt.
        /// </summary>
        [RelayCommand]
        public async Task AddNewAsync()
        {
            if (PickIconFilesAsync == null) return;

            try
            {
                var pickedFiles = await PickIconFilesAsync();
                // An empty pick is treated as a cancel and leaves the folder and cache untouched.
                if (pickedFiles.Count == 0) return;

                foreach (var src in pickedFiles)
                {
                    // Picked paths that vanished since the dialog closed are skipped silently.
                    if (!File.Exists(src)) continue;

                    // Nur Name + Endung werden übernommen; das Icon landet im POI-Icon-Ordner.
                    var dest = Path.Combine(TdPaths.PoiIconsFolder, Path.GetFileName(src));

                    // An icon with the same name is never replaced, so an existing icon cannot
                    // change under POIs that already refer to that name. The overwrite flag on the
                    // copy only matters if the file appears between the check and the copy.
                    if (!File.Exists(dest))
                    {
                        File.Copy(src, dest, true);
                    }
                }

                // Dieser Dialog fügt Dateien hinzu, daher den ganzen Zwischenspeicher verwerfen.
                InvalidateImageCache?.Invoke(null);

                ReadAvailableIcons();
            }
            catch (Exception ex)
            {
                DebugLog.Write($"IconSelectorViewModel.AddNew failed: {ex}");
                // Awaited here, unlike the synchronous commands, which start the report and do not
                // wait for it.
                if (ReportErrorAsync != null) await ReportErrorAsync(ex.Message);
            }
        }

        /// <summary>
        /// Öffnet den FontAwesome-Auswahldialog (Hinzufügen &gt; Font Awesome): der Benutzer
        /// sucht ein Symbol und wählt eine Farbe. Das Symbol wird als PNG ins POI-Icon-
        /// Verzeichnis geschrieben (unter einem freien Namen, siehe <see cref="SchriftsymbolDatei"/>),
        /// aber nicht ausgewählt.
        /// </summary>
        [RelayCommand]
        public async Task OpenFontAwesomeAsync()
        {
            if (PickFontIconAsync == null) return;

            try
            {
                var auswahl = await PickFontIconAsync();
                if (auswahl == null) return;

                // A free name is chosen so that repeated font icons never overwrite "fonticon.png"
                // from an earlier run.
                var datei = SchriftsymbolDatei();
                FontAwesomeBild.SchreibePng(auswahl.Symbol.Glyph, auswahl.Foreground, datei);
                NachDemAblegenNeuLesen(datei, auswaehlen: false);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"IconSelectorViewModel.OpenFontAwesome failed: {ex}");
                if (ReportErrorAsync != null) await ReportErrorAsync(ex.Message);
            }
        }

        /// <summary>
        /// Öffnet den Icon-Zeichner (Hinzufügen &gt; Icon Erstellen). Das fertige Bild landet als PNG
        /// im POI-Icon-Verzeichnis (unter einem freien Namen, siehe <see cref="EntwurfDatei"/>)
        /// und wird danach ausgewählt.
        /// </summary>
        [RelayCommand]
        public async Task CreateIconAsync()
        {
            if (DrawIconAsync == null) return;

            try
            {
                var bild = await DrawIconAsync();
                if (bild == null) return;

                var datei = EntwurfDatei();
                // The stream is closed before the reload, so the file is complete when the list is
                // read and selected.
                using (var ausgabe = File.Create(datei))
                {
                    bild.Save(ausgabe);
                }
                // The drawn icon is selected after the reload, while a font icon is not; that
                // difference comes only from the flag passed here.
                NachDemAblegenNeuLesen(datei, auswaehlen: true);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"IconSelectorViewModel.CreateIcon failed: {ex}");
                if (ReportErrorAsync != null) await ReportErrorAsync(ex.Message);
            }
        }

        /// <summary>
        /// Öffnet die MapsMarker POI Icons-Seite („IconFinder“-Link) im
        /// Standardbrowser des Benutzers.
        /// </summary>
        [RelayCommand]
        public void OpenIconFinderWebPage()
        {
            try
            {
                OpenUrl?.Invoke(IconFinderUrl);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"IconSelectorViewModel.OpenIconFinderWebPage failed: {ex}");
                ReportErrorAsync?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Der Pfad für ein neues Schriftsymbol-Icon im POI-Icon-Verzeichnis — „fonticon.png“
        /// oder ein freier Name daraus, siehe
        /// <see cref="DorsaTia.Core.Helpers.FileHelper.GetUniqueFilename(string)"/>.
        /// </summary>
        internal static string SchriftsymbolDatei()
        {
            return FileHelper.GetUniqueFilename(
                Path.Combine(TdPaths.PoiIconsFolder, "fonticon.png"));
        }

        /// <summary>
        /// Der Pfad für ein neues, im Zeichner angelegtes Icon im POI-Icon-Verzeichnis — „NewIcon.png“
        /// oder ein freier Name daraus, siehe
        /// <see cref="DorsaTia.Core.Helpers.FileHelper.GetUniqueFilename(string)"/>.
        /// </summary>
        internal static string EntwurfDatei()
        {
            return FileHelper.GetUniqueFilename(
                Path.Combine(TdPaths.PoiIconsFolder, "NewIcon.png"));
        }

        /// <summary>
        /// Verwirft den Zwischenspeicher, liest die Liste neu und wählt optional die gerade angelegte Datei an.
        /// </summary>
        internal void NachDemAblegenNeuLesen(string datei, bool auswaehlen)
        {
            // The cache is dropped before the reload so the new item cannot show an older picture
            // stored under the same path.
            InvalidateImageCache?.Invoke(null);

            ReadAvailableIcons();

            if (!auswaehlen) return;

            // The comparison uses only the file name because OriginalName holds names, not full
            // paths.
            var name = Path.GetFileName(datei);
            SelectedIcon = Icons.FirstOrDefault(
                i => string.Equals(i.OriginalName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Leert das textuelle Filterfeld des Icon-Auswahldialogs.
        /// </summary>
        [RelayCommand]
        public void ClearFilter()
        {
            // Goes through the setter so that Filter and FilteredIcons both raise change
            // notifications.
            Filter = null;
        }
    }
}
