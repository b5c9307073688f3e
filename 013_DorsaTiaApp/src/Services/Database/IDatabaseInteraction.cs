using System.Collections.Generic;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Database;

/// <summary>
/// Abstraction of the user interaction of the database functions:
/// message and ask dialogs plus folder and file pickers.
/// </summary>
public interface IDatabaseInteraction
{
    /// <summary>
    /// Shows an information/error message.
    /// </summary>
    Task ShowMessageAsync(string message, string? title = null, MessageBoxIcon icon = MessageBoxIcon.Information);

    /// <summary>
    /// Asks for a decision (Yes/No); <c>true</c> = Yes.
    /// </summary>
    Task<bool> ConfirmAsync(string message, string? title = null, MessageBoxIcon icon = MessageBoxIcon.Warning);

    /// <summary>
    /// Prompts for a text input; <c>null</c> on abort.
    /// </summary>
    Task<string?> PromptAsync(string message, string? title, string? initialValue);

    /// <summary>
    /// Selection of a folder for importing; <c>null</c> on abort.
    /// </summary>
    Task<string?> PickFolderAsync(string title);

    /// <summary>
    /// Selection of import files; an empty list on abort.
    /// </summary>
    Task<IReadOnlyList<string>> PickFilesAsync(
        string title, IReadOnlyList<(string DisplayName, string[] Patterns)> filters, bool allowMultiple = true);

    /// <summary>
    /// Selection of an export filename; <c>null</c> on abort.
    /// </summary>
    Task<string?> PickSaveFileAsync(string title, string? suggestedFileName, (string DisplayName, string[] Patterns) filter);

    /// <summary>
    /// Shows the editor dialog for a POI; <c>true</c> if the user saves.
    /// </summary>
    Task<bool> EditPoiAsync(POI poi);

    /// <summary>
    /// Shows the dialog for editing the POI types.
    /// </summary>
    /// <returns>
    /// Tuple of whether a change was saved and the resulting object id.
    /// </returns>
    Task<(bool Saved, int? ObjectId)> EditPoiTypesAsync(POI poi);

    /// <summary>
    /// Shows the dialog for editing the POI categories.
    /// </summary>
    /// <returns>
    /// Tuple of whether a change was saved and the resulting object id.
    /// </returns>
    Task<(bool Saved, int? ObjectId)> EditPoiCategoriesAsync(POI poi);

    /// <summary>
    /// Changes the POI type of the selection.
    /// </summary>
    Task ChangePoiTypeAsync(IReadOnlyList<POI> selected);

    /// <summary>
    /// Changes the POI category of the selection.
    /// </summary>
    Task ChangePoiCategoryAsync(IReadOnlyList<POI> selected);

    /// <summary>
    /// Checks the coordinates of the selection; <c>true</c> if all
    /// coordinates are valid.
    /// </summary>
    Task<bool> ValidatePoisAsync(IReadOnlyList<POI> selected);

    /// <summary>
    /// New name; <c>null</c> on abort.
    /// </summary>
    Task<string?> RenameAsync(string title, string currentName);

    /// <summary>
    /// Shows the POI image preview.
    /// </summary>
    void ShowPoiImagePreview(string imagePath);

    /// <summary>
    /// Lifts the view out of the dock.
    /// </summary>
    void RequestUndock();

    /// <summary>
    /// Returns the lifted view to the dock.
    /// </summary>
    void RequestDock();

    /// <summary>
    /// Opens the progress dialog (blocks the user interaction until
    /// <see cref="CloseProgressAsync"/>).
    /// </summary>
    void OpenProgress(string text, int maximum);

    /// <summary>
    /// Updates the progress dialog.
    /// </summary>
    void ReportProgress(string text, int value);

    /// <summary>
    /// Closes the progress dialog.
    /// </summary>
    Task CloseProgressAsync();

    /// <summary>
    /// <c>true</c> as soon as the user clicks Cancel in the progress dialog.
    /// </summary>
    bool IsProgressCancellationRequested { get; }
}
