using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Dialog zum Umbenennen eines POI -- zeigt den aktuellen Namen an und belegt
/// die Eingabe damit vor; der Text ist beim Oeffnen markiert, so dass die erste
/// Eingabe ihn ersetzt.
/// </summary>
public partial class RenamePoiDialog : Window
{
    /// <summary>Titel des Dialogs.</summary>
    public string DialogTitle { get; }

    /// <summary>Aktueller Name, nur zur Anzeige neben <see cref="NewName"/>.</summary>
    public string CurrentName { get; }

    /// <summary>Eingabewert, beim Oeffnen mit <see cref="CurrentName"/> vorbelegt.</summary>
    public string NewName { get; set; }

    public RenamePoiDialog() : this(string.Empty, string.Empty)
    {
    }

    /// <param name="title">Titel des Dialogs.</param>
    /// <param name="currentName">Bisheriger Name, wird angezeigt und als Eingabe vorbelegt.</param>
    public RenamePoiDialog(string title, string currentName)
    {
        DialogTitle = title;
        CurrentName = currentName;
        // Pre-filling with the current name lets the user confirm unchanged or overtype it, since
        // the text is fully selected on open.
        NewName = currentName;
        InitializeComponent();
        DataContext = this;
        Opened += (_, _) =>
        {
            NewNameBox.Focus();
            NewNameBox.SelectAll();
        };
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        // The value is read from the text box directly, not from NewName, so the result does not
        // depend on the binding having updated.
        var trimmed = NewNameBox.Text?.Trim();
        // A blank entry returns null, the same as cancel; an unchanged name is returned as is.
        Close(string.IsNullOrEmpty(trimmed) ? null : trimmed);
    }

    private void OnCancelClick(object sender, RoutedEventArgs e) => Close(null);
}
