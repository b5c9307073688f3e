/*
 * Shows a modal contact import window whose view model holds the user's choices and resolves the
 * result. ShowAsync builds the view model from registered services, opens the window over the
 * given owner and returns whatever the OK or Cancel handler passes to Close. The view model calls
 * back into the window to open the lookup editor.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.ViewModels.Contacts;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.Views.Database;
using DorsaTia.Core.Services;
using DorsaTia.Data;

namespace DorsaTia.App.Views.Contacts;

/// <summary>
/// Dialog fürs Kontakte-Import: Datei + Typ + Kategorie.
/// Liefert <c>(Imported, Updated)</c> als Ergebnis, <c>null</c> bei Abbruch.
/// </summary>
public partial class ContactImportDialog : Window
{
    private readonly ContactImportDialogViewModel _vm;

    public ContactImportDialog() : this(new ContactImportDialogViewModel(null, null)) { }

    public ContactImportDialog(ContactImportDialogViewModel vm)
    {
        _vm = vm;
        DataContext = vm;
        InitializeComponent();
        // Inline-Editor für ein Typen-/Kategorien-Verzeichnis = Lookup-Editor-Dialog.
        vm.EditLookupsAsync = ZeigeEditorAsync;
    }

    private async Task ZeigeEditorAsync(PoiLookupKind art)
    {
        // Without a database the callback returns at once and no editor opens.
        if (_vm.Db is not { } db) return;
        await DatabaseDialogs.ShowLookupEditorAsync(this, db, art, null);
    }

    public static async Task<(int Imported, int Updated)?> ShowAsync(Window besitzer)
    {
        // If App.Services is null, both view model dependencies are null.
        var dlg = new ContactImportDialog(new ContactImportDialogViewModel(
            App.Services?.GetService<TdDatabase>(),
            App.Services?.GetService<ISettingsService>()));
        return await dlg.ShowDialog<(int, int)?>(besitzer);
    }

    /// <summary>
    /// The value Aufloesen returns becomes the result of ShowAsync.
    /// </summary>
    private void OnOkClick(object? sender, RoutedEventArgs e) => Close(_vm.Aufloesen());
    /// <summary>
    /// Closing with null makes ShowAsync return null, which marks a cancel.
    /// </summary>
    private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(null);
}
