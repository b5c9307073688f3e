using System.Threading.Tasks;
using Avalonia.Controls;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// AddCloudTD: Bearbeiten-Dialog für TD-CLOUD.
/// </summary>
public static class TdCloudEditDialog
{
    /// <summary>Öffnet den Dialog; liefert den geänderten Eintrag oder null bei Abbruch.</summary>
    public static Task<EditItemData?> ShowDialogAsync(Window owner, EditItemData initial)
    {
        // The returned task yields null when the dialog closes without a result, which means
        // cancel.
        var dialog = new EditOnlineItemDialog(initial);
        return dialog.ShowDialog<EditItemData?>(owner);
    }
}
