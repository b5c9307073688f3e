/*
 * Builds shareable documents from the current route or track item and handles the main window's
 * shell duties. The three Shell*Create methods each gather sources with TeilenDatenBauer, write a
 * Word or Excel file to an intermediate path from TeilenAusgabe, and pass it to
 * DokumentAusliefernAsync. That method either opens the file in an installed Office app or copies
 * it to a target picked in a save dialog, remembering the folder per document type. Each generator
 * opens a progress entry keyed by TeilenFortschritt and closes it in a finally block.
 * WireShellHooks runs once and connects clipboard, jump-to-point, map-click altitude,
 * menu-visibility and title-bar handlers. The remaining Shell* methods forward to existing click
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Threading;
using BruTile.Predefined;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Projections;
using Mapsui.UI.Avalonia;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Controls;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Teilen;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Core.Teilen;

namespace DorsaTia.App.Views;

// DorsaTia.App.Views – MainWindow
//
// Hauptfenster der Avalonia-DorsaTia.
public partial class MainWindow : Window
{
    // ===================================================================
    // Shell-Teilen-Zweige (Teilen-Baum der Oberflaeche)
    // -------------------------------------------------------------------
    // Reiseplan als MS-Word-DOCX (Track mit Hoehenprofilbild), KI-Variante
    // mit Dialog und Lizenz, Excel-Tabelle. Hier werden nur die Quellen
    // zusammengestellt und die Dokumente ausgeliefert.
    // ===================================================================
    internal async Task ShellSharingCreateDocxAsync()
    {
        // Returns silently, with no message, when there is no current item or the view model
        // reports that a DOCX cannot be created.
        var item = _vm?.CurrentItem;
        if (item == null || !_vm!.KannDocxErzeugen) return;

        // The outer try covers both generation and delivery, so any failure is logged with its
        // full exception and shown to the user with only its message.
        try
        {
            // All sources are built before the progress entry opens, so a failure here never
            // leaves progress open.
            var texte = TeilenDatenBauer.Texte();
            var orte = NeueOrtsaufloesung();
            var karte = TeilenDatenBauer.Bild(_vm.SharingImage);
            // Starts with the POIs visible on the map; the route branch below widens this list.
            var pois = TeilenDatenBauer.SichtbarePois(_vm);

            // Fortschritt zeigt, was gerade laeuft (Vorgang + Baustelle) -
            // nicht, welcher % das ist.
            ProgressInfoManager.Current.Open(T("R2T_Progress_CreateDOCX"), 0, 10, 0, TeilenFortschritt);
            // Assigned in both branches, so delivery always has a path once the inner try finishes
            // without an exception.
            string datei;
            // The inner try/finally closes progress before delivery starts and also when
            // generation throws.
            try
            {
                // The track layout is used only for a pure track. An item with a source route,
                // including one that also has a track, takes the route branch.
                if (item.SourceTrack != null && item.SourceRoute == null)
                {
                    var track = TeilenDatenBauer.Track(item, _vm);
                    // A profile image is attempted only when the item has elevation data.
                    // HoehenprofilBild can still return null, and that null is passed on as is.
                    var profilbild = item.HasElevationData ? HoehenprofilBild(item) : null;
                    datei = TeilenAusgabe.Zwischenspeicherpfad(item.Name, ".docx");
                    await RoadbookDocx.ErzeugeTrackAsync(datei, track, karte, profilbild, pois, texte, orte);
                }
                else
                {
                    var route = TeilenDatenBauer.Route(item, _vm);
                    // Pairs POIs referenced by the source route in the database with the map POIs.
                    // MitReferenzierten then merges the referenced ones into the visible list for
                    // this route.
                    var zuordnung = new TeilenPoiZuordnung(
                        TeilenDatenBauer.ReferenziertePois(item.SourceRoute, _vm.Database),
                        TeilenDatenBauer.KartenPois(_vm));
                    pois = zuordnung.MitReferenzierten(pois, route);
                    datei = TeilenAusgabe.Zwischenspeicherpfad(route.Name, ".docx");
                    // The callback appends each stage text s to the DOCX progress title, so the
                    // user sees which part is being built.
                    await RoadbookDocx.ErzeugeRouteAsync(datei, route, karte, pois, texte, orte,
                        zuordnung, _vm.IsShapingPointsEnabled,
                        s => ProgressInfoManager.Current.SetText(
                            T("R2T_Progress_CreateDOCX") + " " + s, TeilenFortschritt));
                }
            }
            finally { ProgressInfoManager.Current.Close(TeilenFortschritt); }

            // Delivery runs after progress is closed. "LastDocXFolder" is the settings key for the
            // remembered save folder.
            await DokumentAusliefernAsync(datei, TeilenAusgabe.IstWordInstalliert,
                T("R2T_Title_SaveRoadbook"), FilterName(T("R2T_Text_FilterWordDocumentDocxAllFiles")),
                "docx", "LastDocXFolder");
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Teilen] DOCX fehlgeschlagen: {ex}");
            await MessageBox.ShowAsync(this, T("Suite_DocxFailed") + ": " + ex.Message,
                T("R2T_Text_Error"), MessageBoxIcon.Error);
        }
    }

    internal async Task ShellSharingCreateAiDocxAsync()
    {
        var item = _vm?.CurrentItem;
        // The AI document needs a source route, so tracks are skipped along with items the view
        // model rejects.
        if (item == null || item.SourceRoute == null || !_vm!.KannKiDocxErzeugen) return;
        try
        {
            // Ohne KI-Freigabe erst die Pro-Erklaerung zeigen und danach
            // erneut pruefen.
            if (!DorsaTia.Core.Licensing.ProFeatures.IsAiAllowed)
            {
                // The Pro dialog may unlock AI, so the permission is checked again afterwards, and
                // the method returns quietly if it is still denied.
                await ShowGoProAsync("R2T_GoPro_Text", "R2T_Title_ProEdition");
                if (!DorsaTia.Core.Licensing.ProFeatures.IsAiAllowed) return;
            }
            // Settings may be null when no service container exists; loading and saving receive
            // that null unchanged.
            var settings = App.Services?.GetService(typeof(ISettingsService)) as ISettingsService;
            var optionen = KiDokumentEinstellungen.Lade(settings);
            // A null result means the options dialog was cancelled. The options are persisted only
            // after the dialog is confirmed.
            if (await AiDescriptionOptionsWindow.ZeigeAsync(this, optionen, true) == null) return;
            KiDokumentEinstellungen.Speichere(settings, optionen);

            // Die Ablauf-Schicht (Prompt bauen, Beschreibung holen) bekommt
            // hier die Nominatim-Orte und den KI-Dienst als Provider.
            var texte = TeilenDatenBauer.Texte();
            // A fresh resolver for each call (see NeueOrtsaufloesung); it serves both the prompt
            // layer and the document.
            var orte = NeueOrtsaufloesung();
            var karte = TeilenDatenBauer.Bild(_vm.SharingImage);
            var route = TeilenDatenBauer.Route(item, _vm);
            var referenziertePois = TeilenDatenBauer.ReferenziertePois(item.SourceRoute, _vm.Database);
            var kartenPois = TeilenDatenBauer.KartenPois(_vm);
            var zuordnung = new TeilenPoiZuordnung(referenziertePois, kartenPois);
            // Same merge as the plain route roadbook: visible POIs plus those the route
            // references.
            var pois = zuordnung.MitReferenzierten(TeilenDatenBauer.SichtbarePois(_vm), route);

            // Range 0 to 3 starting at 1. After this only SetText is called, so the bar shows the
            // current stage as text rather than a percentage.
            ProgressInfoManager.Current.Open(T("R2T_Progress_AidenIsWorkingForYou"), 0, 3, 1, TeilenFortschritt);
            try
            {
                // Prompt templates are read from Settings/AIOptions.json under the data folder.
                var vorlagen = KiDokumentPrompt.LadeVorlagen(
                    Path.Combine(DorsaTia.Data.TdPaths.DataFolder, "Settings", "AIOptions.json"));
                // If no AiRoutingService is registered, one is built with a null argument so the
                // request path still has an instance.
                var ki = App.Services?.GetService(typeof(AiRoutingService)) as AiRoutingService
                         ?? new AiRoutingService(null);
                // Map POIs go into the prompt only while POIs are shown on the map; otherwise an
                // empty list is passed. The lambda is the AI provider: it switches the progress
                // text to waiting and sends the prompt with the license hash and the UI culture's
                // ISO code.
                var beschreibung = await KiDokumentAblauf.BeschreibungAsync(
                    route, _vm.ArePoisVisibleOnMap ? kartenPois : new List<TeilenPoi>(), optionen,
                    vorlagen, _vm.IsShapingPointsEnabled, orte,
                    (prompt, maxTokens, temperatur) =>
                    {
                        ProgressInfoManager.Current.SetText(
                            T("R2T_Text_WaitingForAiResults"), TeilenFortschritt);
                        return ki.RequestRouteHtmlAsync(prompt, maxTokens, temperatur,
                            LizenzSha1(), null, DorsaTia.App.Models.UiCulture.CurrentCulture.ISOCode);
                    });

                ProgressInfoManager.Current.SetText(T("R2T_Progress_CreateDOCX"), TeilenFortschritt);
                var datei = TeilenAusgabe.Zwischenspeicherpfad(route.Name, ".docx");
                // The document combines the generated description with the route points selected
                // by the options' Punktart.
                await RoadbookDocx.ErzeugeKiRouteAsync(datei, route, karte, pois,
                    KiDokumentPrompt.PunkteFuerDokument(route, optionen.Punktart), beschreibung,
                    texte, orte, zuordnung, _vm.IsShapingPointsEnabled);
                // Progress is closed before the save dialog or Office opens. The finally block
                // below closes it again on every path, including errors.
                ProgressInfoManager.Current.Close(TeilenFortschritt);
                await DokumentAusliefernAsync(datei, TeilenAusgabe.IstWordInstalliert,
                    T("R2T_Title_SaveRoadbook"), FilterName(T("R2T_Text_FilterWordDocumentDocxAllFiles")),
                    "docx", "LastDocXFolder");
            }
            finally { ProgressInfoManager.Current.Close(TeilenFortschritt); }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Teilen] KI-DOCX fehlgeschlagen: {ex}");
            await MessageBox.ShowAsync(this, T("Suite_DocxFailed") + ": " + ex.Message,
                T("R2T_Text_Error"), MessageBoxIcon.Error);
        }
    }

    internal async Task ShellSharingCreateXlsxAsync()
    {
        var item = _vm?.CurrentItem;
        // XLSX export likewise needs a source route.
        if (item == null || item.SourceRoute == null || !_vm!.KannXlsxErzeugen) return;
        try
        {
            var route = TeilenDatenBauer.Route(item, _vm);
            // No map POIs are passed here, so only route-referenced POIs are merged into the
            // visible list.
            var pois = new TeilenPoiZuordnung(
                TeilenDatenBauer.ReferenziertePois(item.SourceRoute, _vm.Database), null)
                .MitReferenzierten(TeilenDatenBauer.SichtbarePois(_vm), route);
            var datei = TeilenAusgabe.Zwischenspeicherpfad(route.Name, ".xlsx");
            // The progress maximum is points plus POIs, for example 40 points and 5 POIs give
            // 0..45. Math.Max keeps the maximum at 1 when both are zero.
            var gesamt = route.Punkte.Count + pois.Count;
            ProgressInfoManager.Current.Open(T("R2T_Progress_CreatingDocument") + "...",
                0, Math.Max(1, gesamt), 0, TeilenFortschritt);
            try
            {
                var version = typeof(App).Assembly.GetName().Version;
                var ver = version == null ? "" : $"{version.Major}.{version.Minor}.{version.Build}";
                // The generator reports a count n, and each report moves the progress bar forward.
                await RoadbookXlsx.ErzeugeAsync(datei, route, pois, ver, NeueOrtsaufloesung(),
                    _vm.IsShapingPointsEnabled, n =>
                        ProgressInfoManager.Current.Report(n, TeilenFortschritt));
            }
            finally { ProgressInfoManager.Current.Close(TeilenFortschritt); }

            // "LastXlsXFolder" keeps the Excel save folder separate from the Word one.
            await DokumentAusliefernAsync(datei, TeilenAusgabe.IstExcelInstalliert,
                "Save Excel-Sheet", "Excel", "xlsx", "LastXlsXFolder");
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Teilen] XLSX fehlgeschlagen: {ex}");
            await MessageBox.ShowAsync(this, T("Suite_XlsxFailed") + ": " + ex.Message,
                T("R2T_Text_Error"), MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Each call makes a new resolver. The geocoding service is passed as null when no container or
    /// registration exists.
    /// </summary>
    private static NominatimOrtsaufloesung NeueOrtsaufloesung() =>
        new(App.Services?.GetService(typeof(IGeocodingService)) as IGeocodingService);

    /// <summary>"DOC-Dateien (*.doc)|*.doc" -> "DOC-Dateien".</summary>
    private static string FilterName(string td8Filter) =>
        td8Filter.Split('|')[0];

    /// <summary>Dokument ausliefern: mit installierter Office-App direkt
    /// oeffnen, sonst wie beim Kopieren ein Ziel waehlen (letzter Ordner
    /// wird gemerkt).</summary>
    private async Task DokumentAusliefernAsync(string datei, bool officeDa, string titel,
        string filterName, string endung, string ordnerSchluessel)
    {
        // With Office present, the intermediate file itself is opened. No copy is made and no
        // folder is remembered. If no platform service is registered, nothing happens.
        if (officeDa)
        {
            (App.Services?.GetService(typeof(IPlatformService)) as IPlatformService)
                ?.OpenFile(datei);
            return;
        }

        var settings = App.Services?.GetService(typeof(ISettingsService)) as ISettingsService;
        // A remembered folder is used as the picker's start only if it still exists on disk;
        // otherwise the picker uses its default.
        var gemerkt = settings?.Get<string>(ordnerSchluessel, null);
        IStorageFolder? start = null;
        if (!string.IsNullOrEmpty(gemerkt) && Directory.Exists(gemerkt))
            start = await TopLevel.GetTopLevel(this)!.StorageProvider.TryGetFolderFromPathAsync(gemerkt);

        // The picker suggests the intermediate file's name and offers a single filter built from
        // filterName and the extension.
        var ziel = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = titel,
            DefaultExtension = endung,
            SuggestedFileName = Path.GetFileName(datei),
            SuggestedStartLocation = start,
            FileTypeChoices = new[] { new FilePickerFileType(filterName) { Patterns = new[] { "*." + endung } } }
        });
        // Cancelling the picker ends delivery and leaves the intermediate file where it is.
        if (ziel == null) return;
        // Copies the bytes from the intermediate file to the chosen target stream; both streams
        // are disposed afterwards.
        await using (var quelle = File.OpenRead(datei))
        await using (var schreiben = await ziel.OpenWriteAsync())
            await quelle.CopyToAsync(schreiben);

        // Only targets with a local path update the remembered folder, so a target without one
        // leaves the setting unchanged.
        var lokalerPfad = ziel.TryGetLocalPath();
        if (!string.IsNullOrEmpty(lokalerPfad) && settings != null)
        {
            // Stores the chosen file's directory under the per-type key and saves settings at
            // once, so the next save starts there.
            settings.Set(ordnerSchluessel, Path.GetDirectoryName(lokalerPfad) ?? "");
            settings.Save();
        }
    }

    /// <summary>Profilbild (800x300) des Hoehenprofilsteuerelements ohne
    /// Anzeige rendern.</summary>
    private TeilenBild? HoehenprofilBild(RouteItemViewModel item)
    {
        try
        {
            // A separate profile view model is filled from the item's points, so the visible
            // profile panel is not touched.
            var profil = new ElevationProfileViewModel();
            profil.SetData(item.Points);
            // With no usable points there is no image, and the roadbook is built without a
            // profile.
            if (!profil.HasPoints) return null;

            // Layout size is 800 by SeitenspalteVorgabe, while the bitmap below is fixed at 800 by
            // 300 pixels.
            var groesse = new Avalonia.Size(800, SeitenspalteVorgabe);
            var steuerelement = new ElevationProfileControl { Profile = profil, Width = 800, Height = SeitenspalteVorgabe };
            // Measure and Arrange must run before Render, because the control is never attached to
            // a window that would lay it out.
            steuerelement.Measure(groesse);
            steuerelement.Arrange(new Avalonia.Rect(groesse));
            using var roh = new RenderTargetBitmap(new Avalonia.PixelSize(800, 300));
            roh.Render(steuerelement);
            return TeilenDatenBauer.Bild(roh);
        }
        catch (Exception ex)
        {
            // Any rendering failure is logged and turned into null, so the document is still
            // created without the profile.
            DebugLog.Write("[Teilen] Hoehenprofil-Bild fehlgeschlagen: " + ex.Message);
            return null;
        }
    }

    internal void ShellShareToCloud()
    {
        if (_vm == null) return;
        // A selected route takes precedence over a selected track; with neither selected, nothing
        // is uploaded.
        if (_vm.IsRouteSelected) OnUploadRouteToCloudClick(this, new Avalonia.Interactivity.RoutedEventArgs());
        else if (_vm.IsTrackSelected) OnUploadTrackToCloudClick(this, new Avalonia.Interactivity.RoutedEventArgs());
    }

    internal void WireShellHooks()
    {
        // The flag makes repeated calls harmless; without it every handler below would be
        // subscribed again on each call.
        if (_shellHooksWired || _vm == null) return;
        _shellHooksWired = true;

        // The view model's shell is initialized before its events are subscribed.
        _vm.InitializeShell();

        _vm.ShellCopyToClipboardRequested += text =>
        {
            try { Clipboard?.SetTextAsync(text); }
            catch (Exception ex) { DebugLog.Write("[Shell] Zwischenablage: " + ex.Message); }
        };
        // Suche "Springe zu Punkt": Karte auf den Punkt zentrieren, Zoom bleibt.
        _vm.JumpedToPointRequested += (lat, lon) => _vm.CenterMapAt(lat, lon, null);
        // Map clicks feed OnShellMapInfo, which records the position and looks up its altitude.
        MapControl.Map.Info += OnShellMapInfo;
        ReserveSpaceForSystemCaptionButtons();
        if (Hauptmenue != null)
        {
            // Registered for direct and bubbling routes, with handled events skipped, so opening
            // any submenu in the main menu reapplies the visibility rules first.
            Hauptmenue.AddHandler(MenuItem.SubmenuOpenedEvent,
                (_, _) => ProfilsperrenAnwenden(),
                Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble, false);
        }

        // Sichtbarkeit des Zwischenablage-Knopfs jetzt setzen und bei
        // Profil- oder Einstellungswechsel nachziehen.
        ZwischenablageKnopfSichtbarkeit();
        // The clipboard button is recomputed whenever the profile mode changes or the settings
        // panel is shown or hidden.
        UserProfileService.Instance.ModeChanged += _ => ZwischenablageKnopfSichtbarkeit();
        _vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MainWindowViewModel.IsSettingsVisible))
                ZwischenablageKnopfSichtbarkeit();
        };
    }

    /// <summary>Zwischenablage-Knopf links in der Kartenspalte: nur, solange
    /// der Zwischenablage-Beobachter verfuegbar ist UND das Profil
    /// mindestens Expert ist.</summary>
    private void ZwischenablageKnopfSichtbarkeit()
    {
        try
        {
            // The button container is looked up by name; if it is absent, visibility is left
            // untouched.
            var huelle = MapControlsLeftBar?.FindControl<Avalonia.Controls.Grid>("ZwischenablageHuelle");
            if (huelle is null) return;
            // GetRequiredService throws when no container exists or the service is not registered;
            // the catch below logs that case.
            var settings = App.Services!.GetRequiredService<ISettingsService>();
            var beobachter = settings.Get<bool>("IsClipboardMonitorAvailable", false);
            huelle.IsVisible = beobachter
                               && UserProfileService.Instance.AtLeastExpert;
        }
        catch (Exception ex) { DebugLog.Write("[Shell] Zwischenablage-Knopf: " + ex.Message); }
    }

    /// <summary>Vor dem Oeffnen eines Untermenues: Menueeintraege nach
    /// Profil, Offline-Modus und offenen Fenstern ein- oder ausblenden.</summary>
    private void ProfilsperrenAnwenden()
    {
        // Without a view model, offline mode is treated as inactive.
        var advanced = UserProfileService.Instance.AtLeastAdvanced;
        var offline = _vm?.Map.IsOfflineModeActive ?? false;
        _vm?.MeldeMenueBedingungen();
        // The delete-all entry appears only while routing overlays exist.
        if (MenuDeleteAllRoutingOverlays != null)
            MenuDeleteAllRoutingOverlays.IsVisible = RoutingOverlays.HasOverlays;
        // Haekchen am Streckenmessung-Menueeintrag spiegelt das
        // tatsaechliche Fenster.
        if (_vm != null) _vm.IsMeasureDistancesVisible = _measureWindow?.IsVisible == true;
        // These two update calls set the base state of the hotel search and Street View entries.
        // The lines below only narrow it further with profile, offline and dock conditions.
        UpdateHotelSearchMenuState();
        UpdateStreetViewMenuState();
        if (MenuOpenHotelSearch != null)
            MenuOpenHotelSearch.IsVisible = MenuOpenHotelSearch.IsVisible && advanced && !offline;
        if (MenuHideHotelSearch != null)
            MenuHideHotelSearch.IsVisible = MenuHideHotelSearch.IsVisible && advanced && !IsStreetViewDockOpen;
        if (MenuOpenStreetView != null)
            MenuOpenStreetView.IsVisible = MenuOpenStreetView.IsVisible && advanced;
    }

    /// <summary>
    /// Rechte Gruppe der Titelleiste nach dem WindowDecorationMargin
    /// ausrichten und bei jeder Aenderung neu ausrichten.
    /// </summary>
    private void ReserveSpaceForSystemCaptionButtons()
    {
        // Without the right-hand title bar group there is nothing to align, and no subscription is
        // made.
        if (TitleBarRightGroup == null) return;
        UpdateTitleBarRightMargin();
        // Aligns once now and again on every change of the decoration margin.
        this.GetObservable(WindowDecorationMarginProperty).Subscribe(new AnonymousObserver(_ => UpdateTitleBarRightMargin()));
    }

    /// <summary>
    /// macOS-Ampelzone freihalten: die Titelleiste um die linke
    /// Dekorationsbreite (sonst AmpelzoneBreite) plus Rand einruecken,
    /// abzueglich des Fensterpaddings, damit sie am sichtbaren Rand
    /// buendig startet.
    /// </summary>
    private void AmpelzoneFreihalten()
    {
        if (TitleBarGrid == null) return;
        // If the system reports no left decoration width, the fixed AmpelzoneBreite is used
        // instead.
        double zone = WindowDecorationMargin.Left;
        if (zone <= 0) zone = AmpelzoneBreite;
        double padRand = RootBorder?.Padding.Left ?? 5;
        const double rand = 6;
        // Indent is zone + 6 - padding, clamped at 0. For example, a zone of 70 with a padding of
        // 6 gives 70. If RootBorder is missing, a padding of 5 is assumed.
        TitleBarGrid.Margin = new Thickness(
            Math.Max(0, zone + rand - padRand), 0, 0, 0);
    }
    
    protected override void OnInitialized()
    {
        base.OnInitialized();
        // On Windows the system chrome is removed because the window draws its own caption
        // buttons.
        if (EigeneFensterknoepfe)
        {
            // Eigene Fensterknoepfe: die Systemknoepfe aus dem Chrome nehmen,
            // sonst liegen beide uebereinander.
            ExtendClientAreaChromeHints = Avalonia.Platform.ExtendClientAreaChromeHints.NoChrome;
        }
        // Posted at Loaded priority so that the named controls exist before their visibility and
        // padding are set.
        Dispatcher.UIThread.Post(
            () =>
            {
                if (EigeneFensterknoepfe && LinuxCaptionButtons != null) LinuxCaptionButtons.IsVisible = true;
                RandNachFensterzustand();
                // Window state changes reapply the border padding and, on macOS, the title bar
                // indent. The initial state is applied just above.
                this.GetObservable(WindowStateProperty).Subscribe(new Beobachter<WindowState>(_ =>
                {
                    RandNachFensterzustand();
                    if (OperatingSystem.IsMacOS()) AmpelzoneFreihalten();
                }));
            }, DispatcherPriority.Loaded);
    }

    /// <summary>Eigene Fensterknoepfe gibt es unter Windows.</summary>
    private static bool EigeneFensterknoepfe => OperatingSystem.IsWindows();

    /// <summary>Fensterrand nur im normalen Zustand; maximiert oder im
    /// Vollbild ohne Rand.</summary>
    private void RandNachFensterzustand()
    {
        // Maximized or full screen gives no padding; Normal and Minimized keep 6.
        bool gamzRaus = WindowState == WindowState.FullScreen
                        || WindowState == WindowState.Maximized;
        if (RootBorder != null)
            RootBorder.Padding = gamzRaus ? new Thickness(0) : new Thickness(6);
    }

    /// <summary>
    /// Klick auf die Karte: Position merken und die Hoehe des Punkts in
    /// der Statusleiste zeigen.
    /// </summary>
    private async void OnShellMapInfo(object? sender, MapInfoEventArgs args)
    {
        // Clicks that provide no world position are ignored.
        if (_vm == null || args.WorldPosition == null) return;
        try
        {
            // Koordinaten des Klicks als zuletzt angeklickte Kartenposition.
            var (lon, lat) = Mapsui.Projections.SphericalMercator.ToLonLat(args.WorldPosition.X, args.WorldPosition.Y);
            _vm.LastClickedMapLocation = new GeoLocation(lat, lon);

            // Statusleiste zeigt die Hoehe des Punkts, sobald sie ermittelt ist.
            _vm.StatusAltitudeText = "";
            var punkt = new GpxPoint { Latitude = lat, Longitude = lon };
            // The altitude is shown only when at least one point was filled and the point actually
            // received an elevation value.
            if (await _vm.Elevation.FillElevationAsync(new[] { punkt }) > 0 && punkt.Elevation is { } hoehe)
                _vm.StatusAltitudeText = Einheiten.Hoehe(hoehe);
        }
        catch (Exception ex) { DebugLog.Write("[Shell] Hoehenabfrage: " + ex.Message); }
    }

    /// <summary>
    /// Shell commands reuse the existing menu click handlers, passing the window as sender and a
    /// fresh RoutedEventArgs.
    /// </summary>
    internal void ShellUsbImport()
    {
        OnUsbImportClick(this, new Avalonia.Interactivity.RoutedEventArgs());
    }

    internal void ShellSaveAll()
    {
        OnSaveAllClick(this, new Avalonia.Interactivity.RoutedEventArgs());
    }

    internal void ShellCloseAll()
    {
        OnCloseAllClick(this, new Avalonia.Interactivity.RoutedEventArgs());
    }

    internal void ShellAddTrack()
    {
        OnOpenGpxClick(this, new Avalonia.Interactivity.RoutedEventArgs());
    }
    /// <summary>
    /// Same forwarding pattern for line thickness and opacity, and below for settings.
    /// </summary>
    internal void ShellStrokeThickness()
    {
        OnStrokeThicknessClick(this, new Avalonia.Interactivity.RoutedEventArgs());
    }

    internal void ShellStrokeOpacity()
    {
        OnStrokeOpacityClick(this, new Avalonia.Interactivity.RoutedEventArgs());
    }

    internal void ShellSettings()
    {
        OnSettingsClick(this, new Avalonia.Interactivity.RoutedEventArgs());
    }
}
