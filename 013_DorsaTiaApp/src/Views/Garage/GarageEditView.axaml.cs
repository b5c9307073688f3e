/*
 * Lets the user manage a vehicle garage and a list of routing profiles. Click handlers take the
 * row's item from the sender's Tag or from the section's selection, open a modal edit dialog,
 * confirmation box or file picker, and then change GarageService.Current or the
 * RoutingProfileStore directly. After a vehicle change, the handlers rebuild the section view
 * model's vehicle list and call NotifyOwner, which refreshes the shell's vehicle display and
 * raises DataChanged. After a profile change, they rebuild the section's profile list and call
 * ReloadRoutingProfiles, which pushes the store's profiles into the shell's routing view model and
 * also raises DataChanged. The section view model is built once, in OnViewLoaded. Every handler
 * catches its own exceptions and logs them; only the four JSON import/export handlers also show
 * the error message to the user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Garage;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Garage;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views.Garage
{
    /// <summary>
    /// Garage + Routing-Profile verwalten (Sektion im rechten Einstellungs-Content):
    /// Code-Behind, mutiert die Garage- und Routing-Profil-Services direkt.
    /// </summary><remarks>
    /// <see cref="OnViewLoaded"/> baut beim ersten Einblenden die <see cref="_section"/> aus
    /// <c>GarageService.Current</c> und dem <see cref="RoutingProfileStore"/> aus dem DI-Container.
    /// <see cref="DataChanged"/> feuert nach jeder Mutation (Garage + Profile); Garage-Änderungen
    /// aktualisieren zusätzlich <see cref="MainWindowViewModel.RefreshVehicleDisplay"/>, Profil-Änderungen
    /// laden die Routing-Profile der Shell neu.
    /// </remarks>
    public partial class GarageEditView : UserControl
    {
        /// <summary>
        /// Built once in OnViewLoaded and used as the DataContext of the GarageSectionRoot grid. It
        /// stays null until then, or if construction threw. While it is null, MoveVehicle and
        /// MoveProfile return early and the `_section?.Reload…` calls after mutations are skipped,
        /// but the services are still changed.
        /// </summary>
        private GarageSettingsViewModel? _section;

        /// <summary>Garage- oder Profil-Daten geändert.</summary>
        public event EventHandler? DataChanged;

        public GarageEditView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Einstellungs-Service aus dem DI-Container — <c>null</c>, wenn der Container noch nicht steht
        /// (Design-Time-Vorschau, frühe Verdrahtung).
        /// </summary>
        private static ISettingsService? SettingsService => App.Services?.GetService<ISettingsService>();

        /// <summary>
        /// Stammdaten-Store aus dem DI-Container — <c>null</c>, wenn der Container noch nicht steht
        /// (Design-Time-Vorschau, frühe Verdrahtung).
        /// </summary>
        private static RoutingProfileStore? ProfileStore
        {
            // Any exception from resolving the store is turned into null, so callers handle a
            // failed resolution the same way as a missing container. The lookup runs again on
            // every access; nothing is cached in this class.
            get { try { return App.Services?.GetService<RoutingProfileStore>(); } catch { return null; } }
        }

        /// <summary>Aktuell geladene Profil-Liste aus dem Store (keine eigene Kopie).</summary>
        private IReadOnlyList<RoutingProfile> Profiles =>
            ProfileStore?.Profiles ?? Array.Empty<RoutingProfile>();

        /// <summary>Parent-Fenster der Sektion — Owner für Dialoge.</summary>
        private Window? OwnerWindow => TopLevel.GetTopLevel(this) as Window;

        /// <summary>MainWindowViewModel der Shell.</summary>
        private static MainWindowViewModel? MainVm =>
            (Avalonia.Application.Current?.ApplicationLifetime as
                    Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?
                .MainWindow?.DataContext as MainWindowViewModel;

        /// <summary>
        /// Sektion beim ersten Einblenden mit den aktuellen Garage-/Profil-Daten füllen.
        /// </summary>
        private void OnViewLoaded(object? sender, RoutedEventArgs e)
        {
            // The build happens only once. Later Loaded events keep the existing view model and do
            // not reread GarageService.Current or the store.
            if (_section is not null)
                return;

            // If building the view model throws, _section stays null, so the next Loaded event
            // tries again.
            try
            {
                // ProfileStore may be null here, for example when the container isn't set up yet,
                // and it is passed on to the view model as it is.
                _section = new GarageSettingsViewModel(GarageService.Current, ProfileStore);
                // Only the named grid gets the DataContext, not the whole control. If no grid with
                // that name is found, the view model exists but nothing binds to it.
                if (this.FindControl<Grid>("GarageSectionRoot") is { } root)
                    root.DataContext = _section;
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnViewLoaded failed: " + ex);
            }
        }

        /// <summary>
        /// Wird nach jeder Garage-Mutation ausgelöst.
        /// </summary>
        private void NotifyOwner()
        {
            // MainVm is null outside a classic desktop lifetime, or when the main window's
            // DataContext is not a MainWindowViewModel. In that case only DataChanged fires.
            MainVm?.RefreshVehicleDisplay();
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Vehicles

        /// <summary>
        /// Hoch-Pfeil einer Fahrzeug-Zeile (Tag = Vehicle).
        /// </summary>
        private void OnVehicleMoveUpClick(object? sender, RoutedEventArgs e) => MoveVehicle(sender, up: true);

        /// <summary>
        /// Runter-Pfeil einer Fahrzeug-Zeile (Tag = Vehicle).
        /// </summary>
        private void OnVehicleMoveDownClick(object? sender, RoutedEventArgs e) => MoveVehicle(sender, up: false);

        /// <summary>
        /// Verschiebt ein Fahrzeug um eine Position.
        /// </summary>
        private void MoveVehicle(object? sender, bool up)
        {
            // Arrow buttons carry their row's VehicleItemViewModel in Tag. Clicks from controls
            // without that Tag, or before the section exists, are ignored. NotifyOwner runs after
            // every MoveVehicle call, whatever the section did with the item.
            if (_section is null || sender is not Avalonia.Controls.Control { Tag: VehicleItemViewModel item })
                return;
            _section.MoveVehicle(item, up);
            NotifyOwner();
        }

        /// <summary>
        /// Doppelklick auf eine Fahrzeug-Zeile öffnet den Edit-Dialog für das ausgewählte Fahrzeug.
        /// </summary>
        private void OnVehicleRowDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            // Uses the section's current selection, not the tapped row itself. If nothing is
            // selected, the double-tap does nothing. EditVehicleAsync is async void, so it runs
            // without being awaited here.
            if (_section?.SelectedVehicle is { } item)
                EditVehicleAsync(item);
        }

        /// <summary>
        /// Edit-Pencil einer Fahrzeug-Zeile (Tag = Vehicle).
        /// </summary>
        private void OnVehicleEditClick(object? sender, RoutedEventArgs e)
        {
            // The pencil button reads its row's item from Tag, so it does not depend on the
            // current selection, unlike the double-tap path.
            if (sender is Avalonia.Controls.Control { Tag: VehicleItemViewModel item })
                EditVehicleAsync(item);
        }

        /// <summary>
        /// Edit-Dialog für ein vorhandenes Fahrzeug — bei Cancel bleibt der Service unberührt.
        /// </summary>
        private async void EditVehicleAsync(VehicleItemViewModel item)
        {
            // Without a Window ancestor, for example while the control isn't attached to a window,
            // there is no owner for the modal dialog, so the edit request is dropped without any
            // message.
            if (OwnerWindow is not { } owner)
                return;

            try
            {
                // Profiles falls back to an empty array when the store can't be resolved, so the
                // dialog still opens without profiles.
                var vm = new VehicleEditViewModel(item.Vehicle, Profiles);
                // ShowDialog<bool> yields false when the window closes without a result, which is
                // handled here the same way as Cancel.
                var ok = await new VehicleEditWindow { DataContext = vm }.ShowDialog<bool>(owner);
                if (!ok)
                    return;

                // Apply and the single-vehicle Save run only after OK. Save is given the same
                // Vehicle instance the edit view model was built from.
                vm.Apply();
                GarageService.Current.Save(item.Vehicle);
                // The section's vehicle list is rebuilt with the edited vehicle's Guid passed
                // along. NotifyOwner then lets the shell pick up the saved state.
                _section?.ReloadVehicles(item.Guid);
                NotifyOwner();
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.EditVehicleAsync failed: " + ex);
            }
        }

        /// <summary>
        /// Plus unten — Neues Fahrzeug mit Default-Werten im Edit-Dialog anlegen und bei OK anhängen.
        /// </summary>
        private async void OnVehicleAddClick(object? sender, RoutedEventArgs e)
        {
            if (OwnerWindow is not { } owner)
                return;

            try
            {
                // Placeholder vehicle with a localized name, car type and gasoline fuel. It is not
                // in the garage until Add runs after OK, so Cancel simply discards it.
                var newVehicle = new Vehicle
                {
                    DisplayName = Loc.Instance["Veh_NewVehicleName"],
                    VehicleType = VehicleTypeEnum.Car,
                    FuelType = FuelTypeEnum.Gasoline
                };

                var vm = new VehicleEditViewModel(newVehicle, Profiles);
                var ok = await new VehicleEditWindow { DataContext = vm }.ShowDialog<bool>(owner);
                if (!ok)
                    return;

                // Unlike the edit path, the target vehicle is passed to ApplyTo explicitly. Only
                // then is the vehicle appended to the garage through Add.
                vm.ApplyTo(newVehicle);
                GarageService.Current.Add(newVehicle);
                _section?.ReloadVehicles(newVehicle.GUID);
                NotifyOwner();
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnVehicleAddClick failed: " + ex);
            }
        }

        /// <summary>
        /// Delete-Click (Tag = VehicleItemViewModel) — Confirm-MessageBox, dann Löschen und neu aufsetzen.
        /// </summary>
        private async void OnVehicleDeleteClick(object? sender, RoutedEventArgs e)
        {
            // Both guards run before the confirmation, so a missing owner or a wrong Tag means no
            // prompt is shown at all.
            if (OwnerWindow is not { } owner)
                return;
            if (sender is not Avalonia.Controls.Control { Tag: VehicleItemViewModel item })
                return;

            try
            {
                // The row's DisplayTitle is formatted into the localized delete template, and the
                // caption argument is null. Answering no leaves the garage untouched.
                if (!await MessageBox.ConfirmAsync(owner,
                        string.Format(Loc.Instance["Veh_ConfirmDelete"], item.DisplayTitle), null,
                        MessageBoxIcon.Warning))
                    return;

                GarageService.Current.Delete(item.Vehicle);
                // After the delete, the list is rebuilt around whatever vehicle the service now
                // reports as selected. With an empty garage, that Guid is null.
                _section?.ReloadVehicles(GarageService.Current.SelectedVehicle?.GUID);
                NotifyOwner();
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnVehicleDeleteClick failed: " + ex);
            }
        }

        /// <summary>
        /// Senden — aktuelles Garage in eine JSON-Datei exportieren (Save-File-Dialog, Inhalt
        /// immer die aktuelle Liste inkl. letztem Edit).
        /// </summary>
        private async void OnVehicleSaveListClick(object? sender, RoutedEventArgs e)
        {
            if (OwnerWindow is not { } owner)
                return;

            try
            {
                // Erst persistieren (die Garage-JSON ist dann auf dem Stand im Dialog) — der
                // Exportdialog bleibt Backup/Austausch.
                GarageService.Current.SaveAll();
                // The picker suggests Garage.json. If the user cancels, the file is null; if the
                // chosen storage item has no local path, the path is null or empty. Both cases end
                // the handler, but SaveAll above has already run.
                var file = await owner.StorageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
                {
                    Title = Loc.Instance["Veh_SaveListTip"],
                    SuggestedFileName = "Garage.json",
                    DefaultExtension = "json",
                    FileTypeChoices = new Avalonia.Platform.Storage.FilePickerFileType[]
                    {
                        new Avalonia.Platform.Storage.FilePickerFileType("JSON") { Patterns = new[] { "*.json" } }
                    }
                });
                var path = file?.TryGetLocalPath();
                if (string.IsNullOrEmpty(path))
                    return;

                // Copies the vehicles into a list before serializing. Default System.Text.Json
                // options are used apart from indentation, so property names keep their C# casing,
                // which matches the default (case-sensitive) deserialization in
                // OnVehicleLoadListClick.
                var vehicles = GarageService.Current.Vehicles.ToList();

                var json = JsonSerializer.Serialize(vehicles, new JsonSerializerOptions { WriteIndented = true });
                // Overwrites an existing file at the chosen path.
                await File.WriteAllTextAsync(path, json);
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnVehicleSaveListClick failed: " + ex);
                // owner was captured before the try block, so the error box can still be parented
                // to the window after any failure above.
                await MessageBox.ShowAsync(owner, ex.Message, Loc.Instance["Veh_GarageTitle"], MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Laden — Vehicles aus einer JSON-Datei zusätzlich übernehmen (Open-File-Dialog,
        /// GUID-Duplikate werden übersprungen statt geworfen).
        /// </summary>
        private async void OnVehicleLoadListClick(object? sender, RoutedEventArgs e)
        {
            if (OwnerWindow is not { } owner)
                return;

            try
            {
                // Multiple selection is off, and only the first returned file is used. An empty
                // result leads to a null path and an early return.
                var files = await owner.StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
                {
                    Title = Loc.Instance["Veh_LoadListTip"],
                    AllowMultiple = false,
                    FileTypeFilter = new Avalonia.Platform.Storage.FilePickerFileType[]
                    {
                        new Avalonia.Platform.Storage.FilePickerFileType("JSON") { Patterns = new[] { "*.json" } }
                    }
                });
                var path = files.FirstOrDefault()?.TryGetLocalPath();
                if (string.IsNullOrEmpty(path))
                    return;

                var json = await File.ReadAllTextAsync(path);
                // A JSON `null` document becomes an empty list, so nothing is added. Malformed
                // JSON throws, lands in the catch and is shown to the user.
                var imported = JsonSerializer.Deserialize<List<Vehicle>>(json) ?? new List<Vehicle>();

                int added = 0;
                foreach (var v in imported)
                {
                    // Entries without a GUID get a fresh one, so they are always added. For
                    // example, importing the same file twice duplicates its GUID-less vehicles but
                    // skips those that carry GUIDs.
                    if (string.IsNullOrWhiteSpace(v.GUID))
                        v.GUID = Guid.NewGuid().ToString();
                    // The comparison ignores case, so "ABC" and "abc" count as the same GUID and
                    // the imported entry is skipped. Each imported entry is checked against the
                    // whole current garage.
                    if (GarageService.Current.Vehicles.Any(x =>
                            string.Equals(x.GUID, v.GUID, StringComparison.OrdinalIgnoreCase)))
                        continue; // bereits vorhanden — nicht überschreiben
                    GarageService.Current.Add(v);
                    added++;
                }

                // The number of added vehicles is only written to the log; the user gets no count.
                DebugLog.Write($"GarageEditView: {added} Fahrzeug(e) aus {path} uebernommen.");
                // The reload and NotifyOwner run even when no vehicle was added.
                _section?.ReloadVehicles(GarageService.Current.SelectedVehicle?.GUID);
                NotifyOwner();
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnVehicleLoadListClick failed: " + ex);
                await MessageBox.ShowAsync(owner, ex.Message, Loc.Instance["Veh_GarageTitle"], MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Foto-Button einer Fahrzeug-Zeile (Tag = Bildname) — Bild über die Dateizuordnung der Shell
        /// (<c>UseShellExecute</c>) im Standard-Viewer des Betriebssystems öffnen.
        /// </summary>
        private void OnVehiclePictureClick(object? sender, RoutedEventArgs e)
        {
            // This button's Tag holds the picture name string, not a row view model.
            // ResolvePicturePath turns it into a file path, and a blank or non-existent path ends
            // the click silently.
            if (sender is not Avalonia.Controls.Control { Tag: string picture })
                return;
            var path = GarageService.ResolvePicturePath(picture);
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return;

            try
            {
                // UseShellExecute = true lets the operating system open the image file through its
                // file association instead of trying to run it as a program. Failures, such as no
                // associated viewer, are only logged.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = path, UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnVehiclePictureClick failed: " + ex);
            }
        }

        /// <summary>
        /// Übernimmt die Display-Texte aller Fahrzeuge in die übrigen Kulturen und speichert die Garage.
        /// </summary>
        private void OnVehicleTranslateNamesClick(object? sender, RoutedEventArgs e)
        {
            try
            {
                // Every vehicle is changed in memory first, and then SaveAll persists the whole
                // garage in one step.
                foreach (var v in GarageService.Current.Vehicles)
                    v.TranslateDisplayNames();
                GarageService.Current.SaveAll();
                _section?.ReloadVehicles(GarageService.Current.SelectedVehicle?.GUID);
                NotifyOwner();
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnVehicleTranslateNamesClick failed: " + ex);
            }
        }

        /// <summary>
        /// Kontextmenü „Aus Installationsdateien wiederherstellen" — nach Bestätigung die
        /// mitgelieferten Garage-Defaults wiederherstellen; der Sicherungsordner wird protokolliert.
        /// </summary>
        private async void OnRestoreGarageDefaultsClick(object? sender, RoutedEventArgs e)
        {
            if (OwnerWindow is not { } owner)
                return;

            try
            {
                if (!await MessageBox.ConfirmAsync(owner,
                        Loc.Instance["Veh_ConfirmRestoreGarage"], Loc.Instance["Veh_GarageTitle"],
                        MessageBoxIcon.Warning))
                    return;

                // RestoreFactoryDefaults returns the backup folder or null. The reload and
                // notification run in either case, and only a non-null folder is logged.
                var backupDir = GarageService.Current.RestoreFactoryDefaults();
                _section?.ReloadVehicles(GarageService.Current.SelectedVehicle?.GUID);
                NotifyOwner();
                if (backupDir is not null)
                    DebugLog.Write("GarageEditView: Sicherung vor Werkseinstellungen in " + backupDir);
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnRestoreGarageDefaultsClick failed: " + ex);
            }
        }

        #endregion

        #region Routing-Profile

        /// <summary>
        /// Hoch-Pfeil einer RP-Zeile (Tag = RP-Item).
        /// </summary>
        private void OnProfileMoveUpClick(object? sender, RoutedEventArgs e) => MoveProfile(sender, up: true);

        /// <summary>
        /// Runter-Pfeil einer RP-Zeile (Tag = RP-Item).
        /// </summary>
        private void OnProfileMoveDownClick(object? sender, RoutedEventArgs e) => MoveProfile(sender, up: false);

        /// <summary>
        /// Verschiebt ein Routing-Profil um eine Position; danach die Routing-Profile der Shell neu laden.
        /// </summary>
        private void MoveProfile(object? sender, bool up)
        {
            // Profile moves go through ReloadRoutingProfiles instead of NotifyOwner. So the
            // shell's vehicle display is not refreshed, but DataChanged still fires.
            if (_section is null || sender is not Avalonia.Controls.Control { Tag: RoutingProfileItemViewModel item })
                return;
            _section.MoveProfile(item, up);
            ReloadRoutingProfiles();
        }

        /// <summary>
        /// Doppelklick auf RP-Zeile → Edit-Dialog.
        /// </summary>
        private void OnProfileRowDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            // Like the vehicle list, this uses the section's SelectedProfile rather than the
            // tapped row, and does nothing when nothing is selected.
            if (_section?.SelectedProfile is { } item)
                EditProfileAsync(item);
        }

        /// <summary>
        /// Edit-Pencil einer RP-Zeile (Tag = RP-Item).
        /// </summary>
        private void OnProfileEditClick(object? sender, RoutedEventArgs e)
        {
            if (sender is Avalonia.Controls.Control { Tag: RoutingProfileItemViewModel item })
                EditProfileAsync(item);
        }

        /// <summary>
        /// Edit-Dialog für ein vorhandenes Profil — bei Cancel bleibt der Store unberührt. Bei OK werden
        /// die Änderungen über <see cref="RoutingProfileEditViewModel.ApplyToAll"/> übernommen und der
        /// Store gespeichert.
        /// </summary>
        private async void EditProfileAsync(RoutingProfileItemViewModel item)
        {
            // The dialog needs both an owner window and a resolvable store; if either is missing,
            // the edit request is dropped.
            if (OwnerWindow is not { } owner || ProfileStore is not { } store)
                return;

            try
            {
                // The edit view model also gets the store's full profile list, whereas
                // OnProfileAddClick builds it from the new profile alone.
                var vm = new RoutingProfileEditViewModel(item.Profile, store.Profiles);
                var ok = await new RoutingProfileEditWindow { DataContext = vm }.ShowDialog<bool>(owner);
                if (!ok)
                    return;

                // Unlike the add path, this path persists explicitly with store.Save after
                // ApplyToAll.
                vm.ApplyToAll();
                store.Save();
                // The profile list is rebuilt with vm.Profile's GUID passed along, and
                // ReloadRoutingProfiles then updates the shell.
                _section?.ReloadProfiles(vm.Profile.GUID);
                ReloadRoutingProfiles();
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.EditProfileAsync failed: " + ex);
            }
        }

        /// <summary>
        /// Plus unten — Neues Profil mit Default-Werten im Edit-Dialog anlegen und bei OK anhängen.
        /// </summary>
        private async void OnProfileAddClick(object? sender, RoutedEventArgs e)
        {
            if (OwnerWindow is not { } owner || ProfileStore is not { } store)
                return;

            try
            {
                // The new profile gets a fresh GUID in "D" format (hyphenated), an empty name and
                // fixed starting values for the numeric routing fields. The distance unit is taken
                // from Einheiten.DistanzEinheit. The profile is not in the store until Add runs
                // after OK.
                var profile = new RoutingProfile
                {
                    GUID = Guid.NewGuid().ToString("D"),
                    DisplayName = string.Empty,
                    RoutingType = 2,
                    RoutingTravelMode = 1,
                    RoutingOptimizations = 12,
                    RoutingPreferenceEnum = 1,
                    RoutingAvoids = string.Empty,
                    RoutingDistanceUnit = Einheiten.DistanzEinheit,
                };

                var vm = new RoutingProfileEditViewModel(profile);
                var ok = await new RoutingProfileEditWindow { DataContext = vm }.ShowDialog<bool>(owner);
                if (!ok)
                    return;

                // Only store.Add follows ApplyTo here; there is no separate store.Save as in the
                // edit path.
                vm.ApplyTo(profile);
                store.Add(profile);
                _section?.ReloadProfiles(profile.GUID);
                ReloadRoutingProfiles();
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnProfileAddClick failed: " + ex);
            }
        }

        /// <summary>
        /// Delete-Click (Tag = RP-Item) — Confirm-MessageBox, dann Löschen und neu aufsetzen.
        /// </summary>
        private async void OnProfileDeleteClick(object? sender, RoutedEventArgs e)
        {
            if (OwnerWindow is not { } owner || ProfileStore is not { } store)
                return;
            if (sender is not Avalonia.Controls.Control { Tag: RoutingProfileItemViewModel item })
                return;

            try
            {
                // Reuses the vehicle delete template with the profile's DisplayName. The caption
                // argument is null, as in the vehicle prompt.
                if (!await MessageBox.ConfirmAsync(owner,
                        string.Format(Loc.Instance["Veh_ConfirmDelete"], item.DisplayName), null,
                        MessageBoxIcon.Warning))
                    return;

                // Removal goes through the store, and the profile list is then rebuilt without a
                // GUID argument.
                store.Remove(item.Profile);
                _section?.ReloadProfiles();
                ReloadRoutingProfiles();
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnProfileDeleteClick failed: " + ex);
            }
        }

        /// <summary>
        /// Senden — aktuelles Routing-Profil-Inventar in eine JSON-Datei exportieren (Save-File-Dialog, Inhalt
        /// immer die aktuelle Liste inkl. letztem Edit).
        /// </summary>
        private async void OnProfileSaveListClick(object? sender, RoutedEventArgs e)
        {
            if (OwnerWindow is not { } owner)
                return;

            try
            {
                // Unlike the vehicle export, nothing is saved before the picker opens. The file
                // gets whatever Profiles returns at that moment; if the store is unavailable, that
                // is an empty array, written as `[]`.
                var file = await owner.StorageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
                {
                    Title = Loc.Instance["Veh_SaveProfilesTip"],
                    SuggestedFileName = "RoutingProfiles.json",
                    DefaultExtension = "json",
                    FileTypeChoices = new Avalonia.Platform.Storage.FilePickerFileType[]
                    {
                        new Avalonia.Platform.Storage.FilePickerFileType("JSON") { Patterns = new[] { "*.json" } }
                    }
                });
                var path = file?.TryGetLocalPath();
                if (string.IsNullOrEmpty(path))
                    return;

                // Uses the same default serializer options plus indentation as the vehicle export,
                // so OnProfileLoadListClick can read the file back.
                var json = JsonSerializer.Serialize(Profiles.ToList(),
                    new JsonSerializerOptions { WriteIndented = true });
                await File.WriteAllTextAsync(path, json);
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnProfileSaveListClick failed: " + ex);
                await MessageBox.ShowAsync(owner, ex.Message, Loc.Instance["Veh_GarageTitle"], MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Laden — Routing-Profile aus einer JSON-Datei zusätzlich übernehmen (Open-File-Dialog,
        /// GUID-Duplikate werden übersprungen statt geworfen).
        /// </summary>
        private async void OnProfileLoadListClick(object? sender, RoutedEventArgs e)
        {
            // The import needs the store as well as the owner window, because new profiles are
            // added through it.
            if (OwnerWindow is not { } owner || ProfileStore is not { } store)
                return;

            try
            {
                var files = await owner.StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
                {
                    Title = Loc.Instance["Veh_LoadProfilesTip"],
                    AllowMultiple = false,
                    FileTypeFilter = new Avalonia.Platform.Storage.FilePickerFileType[]
                    {
                        new Avalonia.Platform.Storage.FilePickerFileType("JSON") { Patterns = new[] { "*.json" } }
                    }
                });
                var path = files.FirstOrDefault()?.TryGetLocalPath();
                if (string.IsNullOrEmpty(path))
                    return;

                var json = await File.ReadAllTextAsync(path);
                // A JSON `null` becomes an empty list. Malformed JSON throws and is shown to the
                // user through the catch.
                var imported = JsonSerializer.Deserialize<List<RoutingProfile>>(json) ?? new List<RoutingProfile>();

                int added = 0;
                foreach (var p in imported)
                {
                    // Missing GUIDs are generated in the same "D" format as OnProfileAddClick.
                    // Such entries are always added, while entries with a GUID already in the
                    // store (compared ignoring case) are skipped.
                    if (string.IsNullOrWhiteSpace(p.GUID))
                        p.GUID = Guid.NewGuid().ToString("D");
                    if (store.Profiles.Any(x =>
                            string.Equals(x.GUID, p.GUID, StringComparison.OrdinalIgnoreCase)))
                        continue; // bereits vorhanden — nicht überschreiben
                    store.Add(p);
                    added++;
                }

                // The count is only logged, and the reloads below run even when nothing was added.
                DebugLog.Write($"GarageEditView: {added} Routing-Profil(e) aus {path} uebernommen.");
                _section?.ReloadProfiles();
                ReloadRoutingProfiles();
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnProfileLoadListClick failed: " + ex);
                await MessageBox.ShowAsync(owner, ex.Message, Loc.Instance["Veh_GarageTitle"], MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Übernimmt den Anzeige-Namen jedes Profils in alle Kultur-Felder und speichert.
        /// </summary>
        private void OnProfileTranslateNamesClick(object? sender, RoutedEventArgs e)
        {
            if (ProfileStore is not { } store)
                return;

            try
            {
                // Profiles with a blank DisplayName are skipped, so their existing culture names
                // aren't overwritten with empty text. The seven culture fields below are all set
                // to the same DisplayName.
                foreach (var p in store.Profiles)
                {
                    if (string.IsNullOrWhiteSpace(p.DisplayName))
                        continue;
                    p.DisplayName_en_GB = p.DisplayName;
                    p.DisplayName_de_DE = p.DisplayName;
                    p.DisplayName_fr_FR = p.DisplayName;
                    p.DisplayName_es_ES = p.DisplayName;
                    p.DisplayName_it_IT = p.DisplayName;
                    p.DisplayName_pt_PT = p.DisplayName;
                    p.DisplayName_nl_NL = p.DisplayName;
                }
                // One Save after the loop persists every changed profile together.
                store.Save();
                _section?.ReloadProfiles();
                ReloadRoutingProfiles();
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnProfileTranslateNamesClick failed: " + ex);
            }
        }

        /// <summary>
        /// Kontextmenü „Aus Installationsdateien wiederherstellen" — nach Bestätigung die vorhandenen
        /// Dateien sichern und die mitgelieferten Profil-Defaults wiederherstellen.
        /// </summary>
        private async void OnRestoreProfileDefaultsClick(object? sender, RoutedEventArgs e)
        {
            if (OwnerWindow is not { } owner || ProfileStore is not { } store)
                return;

            try
            {
                if (!await MessageBox.ConfirmAsync(owner,
                        Loc.Instance["Veh_ConfirmRestoreProfiles"], Loc.Instance["Veh_GarageTitle"],
                        MessageBoxIcon.Warning))
                    return;

                // The existing files in the store folder are moved to a backup before
                // RestoreFactoryDefaults runs. If the move throws, the restore is skipped and only
                // the log entry remains.
                var backupDir = WerkseinstellungenSicherung.VerschiebeDateien(store.Folder);
                store.RestoreFactoryDefaults();
                _section?.ReloadProfiles();
                ReloadRoutingProfiles();
                if (backupDir is not null)
                    DebugLog.Write("GarageEditView: Sicherung vor Werkseinstellungen in " + backupDir);
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.OnRestoreProfileDefaultsClick failed: " + ex);
            }
        }

        #endregion

        /// <summary>
        /// Routing-Profile der Shell aus dem Store neu laden und <see cref="DataChanged"/> auslösen.
        /// </summary>
        private void ReloadRoutingProfiles()
        {
            try
            {
                // The shell's profiles are reloaded only when the shell view model, the store and
                // the settings service are all available; otherwise this step is skipped.
                if (MainVm is { } vm && ProfileStore is { } store && SettingsService is { } settings)
                    vm.Routing.LoadProfiles(store.Profiles, settings);
            }
            catch (Exception ex)
            {
                DebugLog.Write("GarageEditView.ReloadRoutingProfiles failed: " + ex);
            }
            // DataChanged is raised outside the try block, so it fires even when the shell reload
            // was skipped or failed.
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
