/*
 * A batch version of the add dialog: it offers the same three actions but no name field, because
 * inserted items keep their own names. It binds to itself and defaults to the first action,
 * Ignore. OK always closes with a null name, and Cancel closes with
 * AddRouteToDatabaseAction.Cancelled.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using DorsaTia.App.Services.Database;

using Loc = DorsaTia.App.Localization.Loc;

namespace DorsaTia.App.Views.Database;

public partial class AddRoutesToDatabaseView : Window
{
    public List<AddActionOption> Actions { get; } =
    [
        new() { Action = AddItemToDatabaseAction.Ignore, Text = Loc.Instance["Db_ComboboxItem_IgnoreDoNothing"] },
        new() { Action = AddItemToDatabaseAction.Replace, Text = Loc.Instance["Db_ComboboxItem_ReplaceExistingElement"] },
        new() { Action = AddItemToDatabaseAction.InsertAsNewElement, Text = Loc.Instance["Db_ComboboxItem_InsertAsNewElementWithSameName"] },
    ];

    public AddActionOption? SelectedAction { get; set; }

    public AddRoutesToDatabaseView()
    {
        SelectedAction = Actions[0];
        InitializeComponent();
        DataContext = this;
    }

    /// <summary>
    /// A null SelectedAction falls back to Ignore, so OK never returns an undefined action.
    /// </summary>
    private void OnOkClick(object? sender, RoutedEventArgs e) =>
        Close(new AddRouteToDatabaseAction(SelectedAction?.Action ?? AddItemToDatabaseAction.Ignore, null));

    private void OnCancelClick(object? sender, RoutedEventArgs e) =>
        Close(AddRouteToDatabaseAction.Cancelled);
}
