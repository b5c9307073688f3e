/*
 * Modal editor for the name, description and hashtags of an online track or route: the constructor
 * fills the boxes from the given data and picks localized title and hint texts, Ok closes with a
 * new record built from the boxes, and Cancel closes with null.
 */
using DorsaTia.App.Localization;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics.CodeAnalysis;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class EditOnlineItemDialog : Window
{
    public EditOnlineItemDialog() : this(new EditItemData("","","", true))
    {
    }

    private readonly EditItemData _start;

    public string Titel { get; }

    public string Hinweis { get; }

    public EditOnlineItemDialog(EditItemData start)
    {
        _start = start;

        Titel = Loc.Instance[start.IsTrack ?
            "TdCloud_Title_EditTrack" :
            "TdCloud_Title_EditRoute"];

        Hinweis = Loc.Instance[start.IsTrack ?
            "TdCloud_Hint_EditTrack" :
            "TdCloud_Hint_EditRoute"];

        DataContext = this;
        InitializeComponent();
        
        NameBox.Text = start.Name;
        DescriptionBox.Text = start.Description;
        HashTagsBox.Text = start.HashTags;

        // Focus waits for Opened, when the window is shown, so the whole name is selected and
        // ready to overwrite.
        Opened += (_, _) =>
        {
            NameBox.Focus();
            NameBox.SelectAll();
        };
    }

    /// <summary>
    /// Ok clicked, close and return the data
    /// </summary>
    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        // Null box text becomes an empty string, and the track flag is carried over from the start
        // data.
        Close(new EditItemData(NameBox.Text ?? "",
            DescriptionBox.Text ?? "",
            HashTagsBox.Text ?? "",
            _start?.IsTrack ?? true));
    }

    /// <summary>
    /// return nothing on cancel
    /// </summary>
    private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(null);
}
