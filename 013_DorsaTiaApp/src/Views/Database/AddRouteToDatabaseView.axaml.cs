/*
 * A modal dialog that asks what to do with one item being added to the database: ignore it,
 * replace the existing element, or insert it as a new element under an editable name. The
 * constructor sets the default action and then binds the window to itself, so the XAML reads
 * Actions, SelectedAction, OriginalName and ModifiedName directly. OK closes the dialog with an
 * AddRouteToDatabaseAction holding the chosen action and, only when inserting as new, a trimmed
 * name. Cancel closes it with AddRouteToDatabaseAction.Cancelled.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using DorsaTia.App.Services.Database;

using Loc = DorsaTia.App.Localization.Loc;

namespace DorsaTia.App.Views.Database;

public partial class AddRouteToDatabaseView : Window
{
    /// <summary>
    /// The list order is Ignore, Replace, InsertAsNewElement. The constructor picks index 0 as the
    /// default, so reordering this list changes the default action.
    /// </summary>
    public List<AddActionOption> Actions { get; } =
    [
        new() { Action = AddItemToDatabaseAction.Ignore, Text = Loc.Instance["Db_ComboboxItem_IgnoreDoNothing"] },
        new() { Action = AddItemToDatabaseAction.Replace, Text = Loc.Instance["Db_ComboboxItem_ReplaceExistingElement"] },
        new() { Action = AddItemToDatabaseAction.InsertAsNewElement, Text = Loc.Instance["Db_ComboboxItem_InsertAsNewElement"] },
    ];

    public AddActionOption? SelectedAction { get; set; }
    public string OriginalName { get; }
    public string? ModifiedName { get; set; }

    /// <summary>
    /// Chains with an empty name, so OriginalName and ModifiedName both start as empty strings.
    /// </summary>
    public AddRouteToDatabaseView() : this(string.Empty)
    {
    }

    public AddRouteToDatabaseView(string routeName)
    {
        OriginalName = routeName;
        ModifiedName = routeName;
        SelectedAction = Actions[0];
        InitializeComponent();
        DataContext = this;
    }

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        AddItemToDatabaseAction action = SelectedAction?.Action ?? AddItemToDatabaseAction.Ignore;
        // Reads the text box itself rather than ModifiedName. A whitespace-only entry trims to
        // empty and so yields no name.
        string? newName = ModifiedNameBox.Text?.Trim();
        // Example: InsertAsNewElement with "  Alpha " sends "Alpha". Replace with any text, or
        // InsertAsNewElement with a blank box, sends null.
        Close(new AddRouteToDatabaseAction(
            action,
            action == AddItemToDatabaseAction.InsertAsNewElement && !String.IsNullOrEmpty(newName) ? newName : null));
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Close(AddRouteToDatabaseAction.Cancelled);
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
    }
}

/// <summary>
/// Pairs an action with its localized label. ToString returns the label, so a control that shows
/// the object without a template displays that text.
/// </summary>
public sealed class AddActionOption
{
    public AddItemToDatabaseAction Action { get; init; }
    public string Text { get; init; } = string.Empty;
    public override string ToString() => Text;
}
