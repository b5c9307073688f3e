using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Control that renders the tool buttons of the database view
/// </summary>
public partial class DatabaseViewButtons : UserControl
{
    /// <summary>
    /// Backing Property for the <see cref="ShowWindowButtons"/> property
    /// </summary>
    public static readonly StyledProperty<bool> ShowWindowButtonsProperty =
          AvaloniaProperty.Register<DatabaseViewButtons, bool>(nameof(ShowWindowButtons), true);

    /// <summary>
    /// Defaults to true, showing the undock and close buttons until a host turns them off.
    /// </summary>
    public bool ShowWindowButtons
    {
        get => GetValue(ShowWindowButtonsProperty);
        set => SetValue(ShowWindowButtonsProperty, value);
    }

    /// <summary>
    /// Creates a new instance of this class
    /// </summary>
    public DatabaseViewButtons()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Sets the tool visibility depending on whether it's in a window or embedded
    /// </summary>
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property != ShowWindowButtonsProperty)
        {
            return;
        }

        if (ShowWindowButtons)
        {
            // ClearValue drops the local false so the XAML bindings to CanClose and CanUndock
            // apply again; assigning true would override them and show the buttons even when
            // closing or undocking is unavailable.
            CloseButton.ClearValue(IsVisibleProperty);
            UndockButton.ClearValue(IsVisibleProperty);
        }
        else
        {
            // A local value outranks the XAML binding, so the buttons stay hidden whatever
            // CanClose or CanUndock report.
            CloseButton.IsVisible = false;
            UndockButton.IsVisible = false;
        }
    }
}
