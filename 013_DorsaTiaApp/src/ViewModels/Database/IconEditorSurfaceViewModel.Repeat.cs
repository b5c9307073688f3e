using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Controls;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// View model for the icon editor surface.
/// </summary>
public sealed class IconEditorSurfaceViewModel : ViewModelBase
{
    /// <summary>
    /// Gets the foreground brush of the eraser tool.
    /// </summary>
    public IBrush ZeichenfarbeStrichRadierer { get; } = new SolidColorBrush(Color.FromArgb(200, 120, 120, 120));

    /// <summary>
    /// Gets the paint foreground brush of the point eraser tool.
    /// </summary>
    public IBrush ZeichenfarbePunktRadierer { get; } = new SolidColorBrush(Color.FromArgb(200, 120, 120, 120));

    /// <summary>
    /// Gets the font size of the pencil.
    /// </summary>
    public double SchriftgroesseBleistift { get; } = 1.0;

    /// <summary>
    /// Gets the drawing foreground brush of the pencil.
    /// </summary>
    public IBrush ZeichenfarbeBleistift { get; } = new SolidColorBrush(Color.FromArgb(200, 165, 42, 42));

    /// <summary>
    /// Gets the font size of the calligraphy.
    /// </summary>
    public double SchriftgroesseKalligrafie { get; } = 2.0;

    /// <summary>
    /// Gets the drawing foreground brush of the calligraphy.
    /// </summary>
    public IBrush ZeichenfarbeKalligrafie { get; } = new SolidColorBrush(Color.FromArgb(200, 165, 42, 42));

    /// <summary>
    /// Gets the font size of the marker pen.
    /// </summary>
    public double SchriftgroesseMarker { get; } = 3.0;

    /// <summary>
    /// Gets the drawing foreground brush of the marker pen.
    /// </summary>
    public IBrush ZeichenfarbeMarker { get; } = new SolidColorBrush(Color.FromArgb(255, 0, 192, 192));

    /// <summary>
    /// Gets the font size of the highlighter.
    /// </summary>
    public double SchriftgroesseLeuchtstift { get; } = 8.0;

    /// <summary>
    /// Gets the drawing foreground brush of the highlighter.
    /// </summary>
    public IBrush ZeichenfarbeLeuchtstift { get; } = new SolidColorBrush(Color.FromArgb(100, 0, 192, 192));

    /// <summary>
    /// Gets or sets the drawing surface background brush.
    /// </summary>
    public IBrush? Untergrund
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets the drawing tool.
    /// </summary>
    public Zeichenmodus Modus
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets the pen color.
    /// </summary>
    public Color Stiftfarbe
    {
        get;
        set => SetProperty(ref field, value);
    } = Colors.Black;

    /// <summary>
    /// Gets or sets the pen width.
    /// </summary>
    public double Federbreite
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets the pen height.
    /// </summary>
    public double Federhoehe
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the highlighter is used.
    /// </summary>
    public bool IstLeuchtstift
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets a value indicating whether the drawing is confirmed.
    /// </summary>
    public bool BildBestaetigt { get; private set; }

    /// <summary>
    /// Gets the icon result.
    /// </summary>
    public Bitmap? Icon { get; private set; }

    /// <summary>
    /// Gets the icon confirmation command.
    /// </summary>
    public IRelayCommand<Bitmap?> BildBestaetigenCommand => new RelayCommand<Bitmap?>(bitmap => { if (bitmap is not null) { Icon = bitmap; BildBestaetigt = true; OnPropertyChanged(nameof(Icon)); OnPropertyChanged(nameof(BildBestaetigt)); } });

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
}
