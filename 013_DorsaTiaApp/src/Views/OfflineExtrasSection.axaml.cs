/*
 * Gives an OfflineExtrasViewModel, taken from the data context, two confirmation callbacks that
 * show message boxes over the window containing this section. Wiring is attempted whenever the
 * data context changes and whenever the control joins the visual tree. The _wired field stops the
 * same view-model instance from being wired twice.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia;
using Avalonia.Interactivity;
using System;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;

namespace DorsaTia.App.Views;

/// <summary>
/// Abschnitt "Weitere Offline-Daten" (Optionen → Karten). Bindet das
/// <see cref="OfflineExtrasViewModel"/> und stellt dessen Rückfragen für
/// Update und Löschen bereit.
/// </summary>
public partial class OfflineExtrasSection : UserControl
{
    public static readonly StyledProperty<bool> ShowLabelsProperty =
        AvaloniaProperty.Register<OfflineExtrasSection, bool>(nameof(ShowLabels), defaultValue: true);

    public bool ShowLabels
    {
        get => GetValue(ShowLabelsProperty);
        set => SetValue(ShowLabelsProperty, value);
    }

    /// <summary>
    /// The last view model that received the callbacks, compared by reference, so a new instance is
    /// wired again and a repeated event for the same one is ignored.
    /// </summary>
    private OfflineExtrasViewModel? _wired;

    public OfflineExtrasSection()
    {
        InitializeComponent();
        // Both events call Wire, so the callbacks are set whichever happens first, and the
        // instance check makes the second call a no-op.
        DataContextChanged += (_, _) => Wire();
        AttachedToVisualTree += (_, _) => Wire();
    }

    /// <summary>
    /// Verdrahtet die Bestätigungsdialoge des ViewModels (Update, Löschen)
    /// einmal pro ViewModel-Instanz.
    /// </summary>
    private void Wire()
    {
        if (DataContext is not OfflineExtrasViewModel vm || vm == _wired) return;
        _wired = vm;

        vm.ConfirmUpdateAsync = async frage =>
        {
            var owner = this.FindAncestorOfType<Window>();
            // Without a window ancestor the update is declined, whereas the delete callback below
            // goes ahead without asking.
            if (owner is null) return false;
            return await MessageBox.ConfirmAsync(owner, frage,
                Loc.Instance["CurvyManage_Update"], MessageBoxIcon.Question);
        };
        vm.ConfirmDeleteAsync = async name =>
        {
            var owner = this.FindAncestorOfType<Window>();
            // No owner window means no dialog can be shown, so the deletion is allowed unasked.
            if (owner is null) return true;
            return await MessageBox.ConfirmAsync(owner,
                string.Format(Loc.Instance["OfflineExtras_DeleteConfirm"], name),
                Loc.Instance["OfflineMaps_Delete"], MessageBoxIcon.Warning);
        };
    }
}
