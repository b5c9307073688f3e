/*
 * Shows the stored routing profiles for picking one, or, in manage mode, for adding, editing,
 * deleting, reordering and restoring them. Only the constructor that takes a RoutingViewModel
 * resolves the profile store and settings; built without it, every handler that needs the store
 * returns early. After each change to the store, ReloadRouting pushes the profiles into the
 * routing model first, and then RefreshItems rebuilds the list and selects a profile by GUID. That
 * order lets the delete and restore paths reselect whatever the routing model holds after
 * reloading.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DorsaTia.App.Helpers;
using System.Runtime;
using System.Runtime.InteropServices;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Garage;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.TdmFormat;

namespace DorsaTia.App.Views
{
    public partial class RoutingProfilesWindow : Window
    {
        /// <summary>
        /// Created during field initialisation, so it already exists when the constructor assigns
        /// it as DataContext.
        /// </summary>
        readonly RoutingProfilesViewModel _vm = new();
        RoutingViewModel _routing;
        RoutingProfileStore _store;
        ISettingsService _settings;
        /// <summary>
        /// Set only while the list is rebuilt. A selection change raised during the reload is then
        /// ignored instead of being written to the routing model or closing the window.
        /// </summary>
        bool _suppressSelection;

        public RoutingProfilesWindow()
        {
            InitializeComponent();
            DataContext = _vm;
        }

        // Mit Routing-Modell: Auswahl und Änderungen werden dorthin übernommen.
        public RoutingProfilesWindow(RoutingViewModel routing) : this()
        {
            _routing = routing;
            _store = App.Services.GetRequiredService<RoutingProfileStore>();
            _settings = App.Services.GetRequiredService<ISettingsService>();
            // The routing model's current profile is preselected; when it has none, a null GUID is
            // passed.
            RefreshItems(routing.SelectedRoutingProfile?.GUID);
        }

        void RefreshItems(string selectGuid)
        {
            if (_store == null) return;
            _suppressSelection = true;
            _vm.Reload(_store.Profiles, selectGuid);
            _suppressSelection = false;
        }

        // Bevorzugt das gleichnamige Profil aus der Routing-Liste, sonst das des Eintrags.
        void ApplySelection(RoutingProfileItemViewModel item)
        {
            if (_routing == null) return;
            // Matching is by GUID, so the routing model keeps its own instance when it has one; a
            // profile missing from its list is assigned directly from the item.
            _routing.SelectedRoutingProfile =
                _routing.Profiles.FirstOrDefault(p => p.GUID == item.Profile.GUID) ?? item.Profile;
        }

        void OnProfileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_suppressSelection || _vm.SelectedItem == null) return;
            ApplySelection(_vm.SelectedItem);
            if (!_vm.IsManageMode) Close(); // im Auswahlmodus schließt die Auswahl das Fenster
        }

        void OnProfileDoubleTapped(object sender, TappedEventArgs e)
        {
            // Unlike a plain selection change, a double tap applies the profile and closes the
            // window in both modes.
            if (_vm.SelectedItem == null) return;
            ApplySelection(_vm.SelectedItem);
            Close();
        }

        void OnCloseClick(object sender, RoutedEventArgs e) => Close();
        void OnToggleManageClick(object sender, RoutedEventArgs e) => _vm.IsManageMode = !_vm.IsManageMode;

        void OnOpenOnlineHelpClick(object sender, RoutedEventArgs e)
        {
            // UseShellExecute hands the address to the operating system, which picks the program
            // that opens it.
            try { Process.Start(new ProcessStartInfo("http://www.routenplaner.example/routing-profile") { UseShellExecute = true }); }
            catch { /* Browser nicht verfügbar – Funktion ist ohnehin best-effort */ }
        }

        async void OnRestoreFactoryClick(object sender, RoutedEventArgs e)
        {
            if (_store == null) return;
            // If the user declines, no files are moved and the store is left unchanged.
            if (!await MessageBox.ConfirmAsync(this, Loc.Instance["Rp_RestoreConfirm"], null, MessageBoxIcon.Warning))
                return;
            // The store folder's files are moved aside before the restore; the target is logged
            // only when VerschiebeDateien returns one.
            var gesichert = WerkseinstellungenSicherung.VerschiebeDateien(_store.Folder);
            if (gesichert != null)
                DebugLog.Write($"RoutingProfilesWindow: Sicherung vor Werkseinstellungen in {gesichert}");
            _store.RestoreFactoryDefaults();
            ReloadRouting();
            // This reads the selected GUID only after ReloadRouting, so it reflects whatever
            // LoadProfiles left selected.
            RefreshItems(_routing?.SelectedRoutingProfile?.GUID);
        }

        async void OnAddProfileClick(object sender, RoutedEventArgs e)
        {
            if (_store == null) return;
            // The new profile gets a fresh GUID in hyphenated "D" format, an empty name and the
            // current distance unit; the remaining numeric fields are fixed starting values.
            var neu = new RoutingProfile
            {
                GUID = Guid.NewGuid().ToString("D"),
                DisplayName = "",
                RoutingType = 2,
                RoutingTravelMode = 1,
                RoutingOptimizations = 12,
                RoutingPreferenceEnum = 1,
                RoutingAvoids = "",
                RoutingDistanceUnit = Einheiten.DistanzEinheit,
            };
            var editVm = new RoutingProfileEditViewModel(neu);
            // When the edit view model raises PremiumAnbieterAbgelehnt, a hint is shown that is
            // owned by this window.
            editVm.PremiumAnbieterAbgelehnt += async () => await PremiumHinweis.ZeigeRoutingAsync(this);
            var win = new RoutingProfileEditWindow { DataContext = editVm };
            // If the dialog is cancelled or returns false, the new profile is discarded and never
            // reaches the store.
            if (!await win.ShowDialog<bool>(this)) return;
            // The edited values are copied into the new profile before the store adds it, so it is
            // stored already complete.
            editVm.ApplyTo(neu);
            _store.Add(neu);
            ReloadRouting();
            RefreshItems(neu.GUID);
        }

        async void OnEditProfileClick(object sender, RoutedEventArgs e)
        {
            if (_store == null || (sender as Control)?.Tag is not RoutingProfileItemViewModel item) return;
            // The edit view model also receives the store's full profile list, together with the
            // profile being edited.
            var editVm = new RoutingProfileEditViewModel(item.Profile, _store.Profiles);
            editVm.PremiumAnbieterAbgelehnt += async () => await PremiumHinweis.ZeigeRoutingAsync(this);
            var win = new RoutingProfileEditWindow { DataContext = editVm };
            if (!await win.ShowDialog<bool>(this)) return;
            // The profile is already in the store, so it is not added again; the changes are
            // applied and then written with Save.
            editVm.ApplyToAll();
            _store.Save();
            ReloadRouting();
            RefreshItems(editVm.Profile.GUID);
        }

        void OnDeleteProfileClick(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its item in Tag; a sender without such a Tag is ignored.
            if (_store == null || (sender as Control)?.Tag is not RoutingProfileItemViewModel item) return;
            // The profile is removed without asking for confirmation. The selection then falls
            // back to the routing model's profile after reloading.
            _store.Remove(item.Profile);
            ReloadRouting();
            RefreshItems(_routing?.SelectedRoutingProfile?.GUID);
        }

        void OnMoveUpClick(object sender, RoutedEventArgs e) => MoveProfile(sender, up: true);
        void OnMoveDownClick(object sender, RoutedEventArgs e) => MoveProfile(sender, up: false);

        /// <summary>
        /// The moved profile stays selected after the list is rebuilt; what happens at either end
        /// of the list is left to the store.
        /// </summary>
        void MoveProfile(object sender, bool up)
        {
            if (_store == null || (sender as Control)?.Tag is not RoutingProfileItemViewModel item) return;
            if (up) _store.MoveUp(item.Profile);
            else _store.MoveDown(item.Profile);
            ReloadRouting();
            RefreshItems(item.Profile.GUID);
        }

        // Profilliste des Routing-Modells aus dem Store neu laden.
        void ReloadRouting()
        {
            // All three are set only by the RoutingViewModel constructor; without them the routing
            // model's list is not updated.
            if (_routing != null && _store != null && _settings != null)
                _routing.LoadProfiles(_store.Profiles, _settings);
        }
    }
}
