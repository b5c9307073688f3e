/*
 * Connects the archive tree views to the main window and handles moving data between the archive
 * and the track and route lists. WireArchiveHooks runs once the DataContext is a
 * MainWindowViewModel. It wires the sidebar and below-map views and follows the archive's stored
 * place, opening or closing a separate ArchiveWindow whose view gets the same handlers. Activating
 * an entry loads its GPX file. Dropping an archive file onto the list imports it. Dropping list
 * entries onto the tree writes them as GPX files into the target folder, as a copy or a move. The
 * shared state is _vm, _archiveWired and _archiveWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Views.Archive;
using DorsaTia.Core.Archiv;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.Views;

/// <summary>
/// Die GPX-Ablage — Aktionen, Drag und die Verdrahtung mit dem ArchiveViewModel.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Einmalig, sobald das Fenster das ViewModel kennt.
    /// </summary>
    public void WireArchiveHooks()
    {
        // The flag is set only after a view model is found, so an early call made before the
        // DataContext is set returns harmlessly and can be repeated later.
        if (_archiveWired) return;
        _vm ??= DataContext as MainWindowViewModel;
        if (_vm is null) return;
        _archiveWired = true;

        try
        {
            if (ArchiveInSidebar != null) VerdrahteArchivAnsicht(ArchiveInSidebar);
            if (ArchiveBelowMap != null) VerdrahteArchivAnsicht(ArchiveBelowMap);
            // Subscribing first and then applying the current place at once makes the initial
            // placement match the stored value, and keeps later changes following it.
            _vm.Archive.PlatzGewechselt += ArchivPlatzAnwenden;
            ArchivPlatzAnwenden(_vm.Archive.Platz);
        }
        catch (Exception ex)
        {
            // The flag stays true after a failure, so later calls will not retry the wiring.
            DebugLog.Write("WireArchiveHooks failed: " + ex);
        }
    }

    /// <summary>Zeigt den Baum dort, wo der gemerkte Platz ihn haben will — das eigene Fenster
    /// nur, solange niemand den Platz dafür hergibt.</summary>
    private void ArchivPlatzAnwenden(ArchivPlatz platz)
    {
        if (_vm is null) return;
        try
        {
            if (ArchivPlatzRegel.BrauchtEinEigenesFenster(platz))
            {
                // Only one archive window exists at a time: a second request just brings it
                // forward, and the Closed handler clears the field so the next request builds a
                // new one.
                if (_archiveWindow != null)
                {
                    _archiveWindow.Activate();
                    return;
                }
                // Ohne owner: das Fenster lässt sich hinter dem Programmfenster verlieren.
                _archiveWindow = new ArchiveWindow(_vm.Archive);
                // Each new window has its own view, which needs the same handlers as the embedded
                // views.
                VerdrahteArchivAnsicht(_archiveWindow.Ansicht);
                _archiveWindow.Closed += (_, _) => _archiveWindow = null;
                _archiveWindow.Show(this);
            }
            else if (_archiveWindow is { } fenster)
            {
                // The field is cleared before Close, so the window is no longer referenced as soon
                // as it starts closing.
                _archiveWindow = null;
                fenster.Close();
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write("ArchivPlatzAnwenden failed: " + ex);
        }
    }

    /// <summary>Enter und Doppelklick: Ordner klappen auf oder zu, GPX-Dateien, Spuren und
    /// Routen werden geladen.</summary>
    private void OeffneGewaehltenArchivEintrag()
    {
        // Nothing happens without a selection, and folders only toggle their expansion instead of
        // loading.
        if (_vm?.Archive.SelectedItem is not { } item) return;
        if (item.IsFolder)
        {
            item.IsExpanded = !item.IsExpanded;
            return;
        }

        if (item.IsGpxFile || item.IsTrack || item.IsRoute)
        {
            // Any preview is cleared before loading. The path then goes into the recent list, and
            // the menu is rebuilt to show it.
            _vm.PreviewItem = null;
            _vm.LoadGpxFromFile(item.FullPath);
            _vm.AddRecentFile(item.FullPath);
            UpdateRecentFilesMenu();
        }
    }

    private void VerdrahteArchivAnsicht(ArchiveView ansicht)
    {
        if (ansicht is null) return;
        // Each call adds handlers without removing any, so a view wired twice would fire every
        // handler twice. That is why each view goes through here exactly once.
        ansicht.ItemActivated += OeffneGewaehltenArchivEintrag;
        ansicht.ZiehtUeberDenBaum += OnArchivDragOver;
        ansicht.AufDemBaumAbgelegt += OnArchivDrop;
        ansicht.KnotenWirdGezogen += OnArchivDragStart;
    }

    #region Drag auf die Spurenliste

    private void OnListeDragOver(object? sender, DragEventArgs e)
    {
        // Angenommen werden nur Dateien aus dem Archivbaum.
        e.DragEffects = e.Data.Contains(FormatArchivDatei) ? DragDropEffects.Copy : DragDropEffects.None;
        // Marking the event handled also for the rejected case stops other handlers from offering
        // a different effect.
        e.Handled = true;
    }

    private void OnListeDrop(object? sender, DragEventArgs e)
    {
        if (_vm is null) return;
        // Drops without an archive path string are left unhandled.
        if (e.Data.Get(FormatArchivDatei) is not string pfad) return;
        e.Handled = true;

        try
        {
            // The file can vanish between the start of the drag and the drop.
            if (!System.IO.File.Exists(pfad))
            {
                _vm.StatusText = Loc.Instance["Arch_Import_Missing"];
                return;
            }

            // LoadGpxFromStream haengt an, und zwar in beide Listen — die bestehenden
            // trennt also die Anzahl vor dem Lauf, statt sie mühsam auseinanderzufummeln.
            var spurenVorher = _vm.TrackList.Items.Count;
            var routenVorher = _vm.RoutesList.Items.Count;
            using (var stream = System.IO.File.OpenRead(pfad))
                _vm.LoadGpxFromStream(stream, System.IO.Path.GetFileName(pfad), pfad);

            // Example: 3 tracks and 1 route before, 5 tracks and 1 route after, gives spuren 2 and
            // routen 0, which reports a non-empty import.
            var spuren = _vm.TrackList.Items.Count - spurenVorher;
            var routen = _vm.RoutesList.Items.Count - routenVorher;
            _vm.StatusText = spuren + routen == 0
                ? Loc.Instance["Arch_Import_Empty"]
                : string.Format(Loc.Instance["Arch_Import_Done"], spuren, routen);
        }
        catch (Exception ex)
        {
            // Open, parse or load errors all end in the same status message. The details go only
            // to the debug log.
            DebugLog.Write($"OnListeDrop('{pfad}') fehlgeschlagen: {ex}");
            _vm.StatusText = Loc.Instance["Arch_Import_Failed"];
        }
    }

    #endregion

    #region Ablegen ins Archiv

    internal void OnArchivDragOver(DragEventArgs e)
    {
        // Rejected drags leave Handled unset; only an accepted drag with a valid target marks the
        // event.
        if (!e.Data.Contains(FormatEintraege))
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }
        if (ArchivZielordnerAus(e) is null)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }
        // Whether the drop shows Move or Copy depends on ArchivAblage.AktionAus and the Ctrl
        // state, the same rule the drop itself uses.
        e.DragEffects = ArchivAblage.AktionAus(StrgGedrueckt(e)) == ArchivAktion.Verschieben
            ? DragDropEffects.Move
            : DragDropEffects.Copy;
        e.Handled = true;
    }

    internal async void OnArchivDrop(DragEventArgs e)
    {
        if (_vm is null) return;
        if (e.Data.Get(FormatEintraege) is not IEnumerable<RouteItemViewModel> eintraege) return;
        var zielordner = ArchivZielordnerAus(e);
        if (zielordner is null) return;
        var aktion = ArchivAblage.AktionAus(StrgGedrueckt(e));
        e.Handled = true;

        var geschrieben = 0;
        // ToList snapshots the entries, so removing moved entries from the lists does not disturb
        // the loop.
        foreach (var eintrag in eintraege.ToList())
        {
            // An entry that fails to write is neither counted nor removed, even when moving.
            if (!SchreibeInsArchiv(eintrag, zielordner)) continue;
            geschrieben++;
            if (aktion == ArchivAktion.Verschieben)
                NimmAusDerListe(eintrag);
        }

        // When nothing was written, the tree is not refreshed.
        if (geschrieben == 0)
        {
            _vm.StatusText = Loc.Instance["Arch_Drop_Failed"];
            return;
        }

        // The tree is refreshed before the count is reported so the new files show up.
        if (_vm.Archive.RefreshCommand.CanExecute(null))
            await _vm.Archive.RefreshCommand.ExecuteAsync(null);
        _vm.StatusText = string.Format(
            Loc.Instance[aktion == ArchivAktion.Verschieben ? "Arch_Drop_Moved" : "Arch_Drop_Copied"],
            geschrieben);
    }

    /// <summary>
    /// Schreibt die Spur oder Route des Eintrags als GPX unter einem freien Namen in
    /// den Zielordner. Liefert false, wenn nichts geschrieben werden konnte.
    /// </summary>
    private bool SchreibeInsArchiv(RouteItemViewModel eintrag, string zielordner)
    {
        try
        {
            // FreierPfad checks candidate names with File.Exists, so File.Create does not
            // overwrite an existing file.
            var ziel = ArchivAblage.FreierPfad(zielordner, eintrag.Name, System.IO.File.Exists);
            using var datei = System.IO.File.Create(ziel);
            using var writer = new GpxWriter(datei);
            // A source track wins over a source route when both are set.
            if (eintrag.SourceTrack is not null)
                writer.WriteTrack(eintrag.SourceTrack);
            else if (eintrag.SourceRoute is not null)
                writer.WriteRoute(eintrag.SourceRoute);
            else
                return false;
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"SchreibeInsArchiv('{eintrag.Name}') fehlgeschlagen: {ex}");
            return false;
        }
    }

    private void NimmAusDerListe(RouteItemViewModel eintrag)
    {
        if (_vm is null) return;
        // The track list is checked before the route list, and an entry in neither is left alone.
        if (_vm.TrackList.Items.Contains(eintrag))
            _vm.TrackList.Items.Remove(eintrag);
        else if (_vm.RoutesList.Items.Contains(eintrag))
            _vm.RoutesList.Items.Remove(eintrag);
    }

    /// <summary>Zielordner für das Ablegen: aus dem Knoten unter dem Zeiger, sonst die
    /// Archivwurzel. Außerhalb des Archivs gibt es kein Ziel.</summary>
    private string? ArchivZielordnerAus(DragEventArgs e)
    {
        if (_vm is null) return null;
        var ort = (e.Source as Control)?.DataContext as ArchiveItemViewModel;
        // Example: a drop over a file node or a folder node goes through ArchivAblage.Zielordner
        // with that node's path and folder flag. A drop over a control that is not an archive node
        // falls back to the root. Any path outside the root gives null, which rejects the drop.
        var pfad = ort is null ? _vm.Archive.RootPath : ArchivAblage.Zielordner(ort.FullPath, ort.IsFolder);
        return ArchivAblage.LiegtImArchiv(pfad, _vm.Archive.RootPath) ? pfad : null;
    }

    /// <summary>
    /// HasFlag also matches when other modifiers are held together with Ctrl.
    /// </summary>
    private static bool StrgGedrueckt(DragEventArgs e) => e.KeyModifiers.HasFlag(KeyModifiers.Control);
    #endregion
}
