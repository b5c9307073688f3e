using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// View model for the icon selector window.
/// </summary>
public sealed class IconSelectorViewModel : ViewModelBase
{
    /// <summary>
    /// Gets or sets the icon result.
    /// </summary>
    public Bitmap? Icon
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets the 20x20 preview.
    /// </summary>
    public Bitmap? Vorschau20
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets the 24x24 preview.
    /// </summary>
    public Bitmap? Vorschau24
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets the 48x48 preview.
    /// </summary>
    public Bitmap? Vorschau48
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets the 128x128 preview.
    /// </summary>
    public Bitmap? Vorschau128
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets the foreground color.
    /// </summary>
    public IBrush? Vordergrund
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the user confirmed the selection.
    /// </summary>
    public bool BildBestaetigt { get; set; }

    /// <summary>
    /// Gets the open Font Awesome command.
    /// </summary>
    public IAsyncRelayCommand OpenFontAwesomeCommand { get; }

    /// <summary>
    /// Gets the drawing command.
    /// </summary>
    public IAsyncRelayCommand CreateIconCommand { get; }
}
