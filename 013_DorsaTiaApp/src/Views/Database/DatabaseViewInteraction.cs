using Avalonia.Controls;
using Avalonia.Platform.Storage;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services.Database;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Die Benutzer-Interaktion der Datenbankansicht (<see cref="IDatabaseInteraction"/>): Meldungen,
/// Rückfragen, Datei- und Ordnerauswahl und die POI-Dialoge, jeweils über das Fenster, in dem
/// die <see cref="DatabaseView"/> gerade steht (Hauptfenster oder abgedocktes Fenster).
/// </summary>
public sealed class DatabaseViewInteraction : IDatabaseInteraction
{
    private readonly DatabaseView _view;
    private readonly DatabaseDialogs.ManagerProgress _progress = new();

    public DatabaseViewInteraction(DatabaseView view) => _view = view;

    private Window Owner => TopLevel.GetTopLevel(_view) as Window
        ?? throw new InvalidOperationException("DatabaseView is not shown in a window");

    private DatabaseViewModel? Vm => _view.ViewModel;

    public Task ShowMessageAsync(string message, string? title = null, MessageBoxIcon icon = MessageBoxIcon.Information)
        => MessageBox.ShowAsync(Owner, message, title ?? string.Empty, icon);

    public Task<bool> ConfirmAsync(string message, string? title = null, MessageBoxIcon icon = MessageBoxIcon.Warning)
        => MessageBox.ConfirmAsync(Owner, message, title!, icon);

    public Task<string?> PromptAsync(string message, string? title, string? initialValue)
        => MessageBox.PromptAsync(Owner, message, title!, initialValue ?? string.Empty);

    public async Task<string?> PickFolderAsync(string title)
    {
        var folders = await Owner.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = title,
            AllowMultiple = false
        });
        return folders.FirstOrDefault()?.TryGetLocalPath();
    }

    public async Task<IReadOnlyList<string>> PickFilesAsync(
        string title, IReadOnlyList<(string DisplayName, string[] Patterns)> filters, bool allowMultiple = true)
    {
        var picked = await Owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = allowMultiple,
            FileTypeFilter = filters.Select(f => new FilePickerFileType(f.DisplayName) { Patterns = f.Patterns }).ToList()
        });
        return picked.Select(f => f.TryGetLocalPath()).Where(p => !string.IsNullOrEmpty(p)).Select(p => p!).ToList();
    }

    public async Task<string?> PickSaveFileAsync(string title, string? suggestedFileName, (string DisplayName, string[] Patterns) filter)
    {
        var file = await Owner.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedFileName,
            FileTypeChoices = new[] { new FilePickerFileType(filter.DisplayName) { Patterns = filter.Patterns } }
        });
        return file?.TryGetLocalPath();
    }

    public Task<bool> EditPoiAsync(POI poi)
        => DatabaseDialogs.ShowPoiEditAsync(Owner, Vm!.Db, poi);

    public async Task<(bool Saved, int? ObjectId)> EditPoiTypesAsync(POI poi)
        => await DatabaseDialogs.ShowLookupEditorAsync(Owner, Vm!.Db, PoiLookupKind.Type, poi);

    public async Task<(bool Saved, int? ObjectId)> EditPoiCategoriesAsync(POI poi)
        => await DatabaseDialogs.ShowLookupEditorAsync(Owner, Vm!.Db, PoiLookupKind.Category, poi);

    public Task ChangePoiTypeAsync(IReadOnlyList<POI> selected)
        => DatabaseDialogs.ShowChangeLookupAsync(Owner, Vm!.Db, PoiLookupKind.Type, selected);

    public Task ChangePoiCategoryAsync(IReadOnlyList<POI> selected)
        => DatabaseDialogs.ShowChangeLookupAsync(Owner, Vm!.Db, PoiLookupKind.Category, selected);

    /// <summary>Der Prüfdialog meldet, ob er etwas geändert hat (die Datenbankansicht lädt dann neu).</summary>
    public Task<bool> ValidatePoisAsync(IReadOnlyList<POI> selected)
        => DatabaseDialogs.ShowValidatePoisAsync(Owner, Vm!.Db, selected, Vm.Main);

    public Task<string?> RenameAsync(string title, string currentName)
        => DatabaseDialogs.ShowRenameAsync(Owner, title, currentName);

    public void ShowPoiImagePreview(string imagePath) => _view.ShowImagePreview(imagePath);

    /// <summary>Zeigt die Ansicht im eigenen Fenster und nimmt sie aus dem Hauptfenster.</summary>
    public void RequestUndock()
    {
        if (Vm is not { } vm) return;
        var owner = TopLevel.GetTopLevel(_view) as Window;
        vm.Main.HideDatabaseView();
        DatabaseWindowView.ShowFor(vm, owner);
    }

    /// <summary>Schließt das eigene Fenster und zeigt die Ansicht wieder im Hauptfenster.</summary>
    public void RequestDock()
    {
        if (Vm is not { } vm) return;
        DatabaseWindowView.CloseCurrent();
        vm.Main.ShowDatabaseView();
    }

    public void OpenProgress(string text, int maximum) => _progress.Open(text, maximum);

    public void ReportProgress(string text, int value) => _progress.Report(text, value);

    public Task CloseProgressAsync() => _progress.CloseAsync();

    public bool IsProgressCancellationRequested => _progress.IsCancellationRequested;
}
