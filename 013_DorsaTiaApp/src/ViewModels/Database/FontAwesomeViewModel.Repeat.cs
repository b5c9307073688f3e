using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// View model for the Font Awesome icon selector window.
/// </summary>
public sealed partial class FontAwesomeViewModel : ViewModelBase
{
    /// <summary>
    /// Gets the collection of categories.
    /// </summary>
    public List<string> Categories { get; } = [];

    /// <summary>
    /// Gets or sets the filter category.
    /// </summary>
    public string? FilterCategory
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets the filtered icons list.
    /// </summary>
    public List<FontAwesomeSymbol> FilteredIcons { get; } = [];

    /// <summary>
    /// Gets or sets the current icon.
    /// </summary>
    public FontAwesomeSymbol? CurrentIcon
    {
        get;
        set
        {
            // Choosing an icon takes over its colours; clearing the choice goes back to the
            // default brushes, so the preview never keeps colours from an earlier icon.
            if (SetProperty(ref field, value))
            {
                if (value is not null)
                {
                    IconForeground = value.Foreground;
                    IconBackground = value.Background;
                }
                else
                {
                    IconForeground = FontAwesomeSymbol.DefaultIconForeground;
                    IconBackground = FontAwesomeSymbol.DefaultIconBackground;
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the icon foreground.
    /// </summary>
    public Avalonia.Media.IBrush? IconForeground
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets the icon background.
    /// </summary>
    public Avalonia.Media.IBrush? IconBackground
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the user confirmed the selection.
    /// </summary>
    public bool UserConfirmed { get; set; }

    /// <summary>
    /// Gets or sets the name filter.
    /// </summary>
    public string? FilterName
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets the clear filter command.
    /// </summary>
    public IRelayCommand ClearFilterCommand { get; }
}
