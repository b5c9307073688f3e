using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.Services;

namespace DorsaTia.App.Views.Database;

public partial class PoiEditView : Window
{
    private readonly PoiEditViewModel _vm;

    /// <summary>
    /// Designer-/Standard-Konstruktor. Die eigentliche Nutzung geht ueber den
    /// parametrisierten Konstruktor, der die ViewModel-Instanz entgegennimmt.
    /// </summary>
    public PoiEditView() => InitializeComponent();

    /// <param name="vm">Bereits gefuellte Bearbeitungs-Instanz; sie wird als
    /// DataContext gesetzt.</param>
    /// <remarks>
    /// OK speichert ueber das ViewModel; liefert es einen Einwand, bleibt der
    /// Dialog offen und zeigt ihn an. Cancel verwirft alles.
    /// </remarks>
    public PoiEditView(PoiEditViewModel vm) : this()
    {
        _vm = vm;
        DataContext = vm;
    }

    private async void OnOkClick(object sender, RoutedEventArgs e)
    {
        // Without a view model (designer constructor) there is nothing to save, so OK closes as
        // not saved.
        if (_vm is null) { Close(false); return; }
        try
        {
            // Save returns a message string on a validation objection, or null on success.
            var einwand = _vm.Save();
            if (einwand != null)
            {
                await MessageBox.ShowAsync(this, einwand,
                    Loc.Instance["Db_Text_Error"], MessageBoxIcon.Warning);
                // After a validation objection the dialog stays open so the user can correct the
                // input.
                return;
            }
            Close(true);
        }
        catch (Exception ex)
        {
            // Exceptions are logged and shown, and the window is not closed, so the edits are not
            // lost.
            DebugLog.Write($"PoiEditView.Save failed: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, Loc.Instance["Db_Text_Error"],
                MessageBoxIcon.Error);
        }
    }

    private void OnCancelClick(object sender, RoutedEventArgs e) => Close(false);
}
