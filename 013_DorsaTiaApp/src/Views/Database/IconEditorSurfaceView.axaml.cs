using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using DorsaTia.App.Controls;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.Database;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Die Zeichenoberfläche für Kategorieicons. Die Ansicht reicht die Klicks auf die
/// Werkzeug-Symbole und Farbtupfer an ihr <see cref="IconEditorSurfaceViewModel"/> und an die
/// <see cref="Zeichenflaeche"/> weiter und zieht die Vorschauen nach.
/// </summary>
public partial class IconEditorSurfaceView : UserControl
{
    /// <summary>
    /// Must match the 256×256 Width and Height given to Flaeche in the XAML, so the snapshot covers
    /// the surface one to one; a different value would crop or pad the captured image.
    /// </summary>
    private const int Kante = 256;

    /// <summary>
    /// Das Sichtmodell der Zeichenoberfläche, das die Werkzeug-Zustände hält.
    /// </summary>
    private IconEditorSurfaceViewModel Vm => (IconEditorSurfaceViewModel)DataContext!;

    public IconEditorSurfaceView()
    {
        InitializeComponent();
        var viewModel = new IconEditorSurfaceViewModel();
        // The handler is attached before DataContext is set, so no Untergrund change from the new
        // view model is missed.
        viewModel.PropertyChanged += AufSichtmodellGeaendert;
        DataContext = viewModel;

        // Ändern sich die Striche (ein Strich, ein Radierer, ein Leeren, ein Zurück), werden
        // aus dem Inhalt der Oberfläche alle vier Vorschauen neu erzeugt.
        Flaeche.StricheGeaendert += (_, _) => VorschauenNachziehen();
    }

    /// <summary>Jede neue Untergrundfarbe führt dazu, dass die Vorschauen neu gefüllt werden.</summary>
    private void AufSichtmodellGeaendert(object? sender, PropertyChangedEventArgs e)
    {
        // Only the background colour changes what the previews show; pen and colour choices take
        // effect with the next stroke, which raises StricheGeaendert.
        if (e.PropertyName == nameof(IconEditorSurfaceViewModel.Untergrund))
        {
            VorschauenNachziehen();
        }
    }

    private void Leeren(object? sender, PointerReleasedEventArgs e)
    {
        Flaeche.Leeren();
        VorschauenNachziehen();
    }

    private void Zuruecknehmen(object? sender, PointerReleasedEventArgs e)
    {
        Flaeche.Zuruecknehmen();
        VorschauenNachziehen();
    }

    /// <summary>Schaltet den Strichradierer um.</summary>
    private void StrichRadierer(object? sender, PointerReleasedEventArgs e)
    {
        Vm.StrichRadiererUmschalten();
        VorschauenNachziehen();
    }

    /// <summary>Schaltet den Punktradierer um.</summary>
    private void PunktRadierer(object? sender, PointerReleasedEventArgs e)
    {
        Vm.PunktRadiererUmschalten();
        VorschauenNachziehen();
    }

    /// <summary>Schaltet die Feder auf den Bleistift.</summary>
    private void Bleistift(object? sender, PointerReleasedEventArgs e)
    {
        Vm.FederBleistiftWaehlen();
    }

    /// <summary>Schaltet die Feder auf den Schreibpinsel.</summary>
    private void Kalligrafie(object? sender, PointerReleasedEventArgs e)
    {
        Vm.FederKalligrafieWaehlen();
    }

    /// <summary>Schaltet die Feder auf den Filzstift.</summary>
    private void Marker(object? sender, PointerReleasedEventArgs e)
    {
        Vm.FederMarkerWaehlen();
    }

    /// <summary>Schaltet die Feder auf den Leuchtstift.</summary>
    private void Leuchtstift(object? sender, PointerReleasedEventArgs e)
    {
        Vm.FederLeuchtstiftWaehlen();
    }

    /// <summary>Wählt die Stiftfarbe anhand des Namens des angeklickten Farbtupfers.</summary>
    private void Zeichenfarbe(object? sender, PointerReleasedEventArgs e)
    {
        // If the sender is not an Ellipse, null is passed on as the name.
        Vm.ZeichenfarbeWaehlen((sender as Ellipse)?.Name);
    }

    /// <summary>
    /// Wählt die Untergrundfarbe anhand des Namens des angeklickten Farbtupfers.
    /// </summary>
    private void Untergrundfarbe(object? sender, PointerReleasedEventArgs e)
    {
        Vm.UntergrundWaehlen((sender as Ellipse)?.Name);
    }

    /// <summary>
    /// Aus der Oberfläche werden Vorschaubilder erzeugt — 20, 24, 48 und 128 Pixel
    /// groß. Die Vorschauen liegen im <see cref="IconEditorSurfaceViewModel"/> als
    /// <see cref="Bitmap"/>-Eigenschaften, an die das XAML bindet.
    /// </summary>
    private void VorschauenNachziehen()
    {
        try
        {
            // Eine noch nicht gemessene Oberfläche hat keine Bildfläche.
            if (Flaeche.Bounds.Width < 1 || Flaeche.Bounds.Height < 1)
            {
                return;
            }

            // Disposed at the end of the block; this is safe because each preview is drawn into
            // its own bitmap and does not refer to this one.
            using var grossesBild = new RenderTargetBitmap(new PixelSize(Kante, Kante));
            grossesBild.Render(Flaeche);

            // Each call creates a new bitmap, and assigning it replaces the old preview in the
            // view model.
            Vm.Vorschau20 = Verkleinern(grossesBild, 20);
            Vm.Vorschau24 = Verkleinern(grossesBild, 24);
            Vm.Vorschau48 = Verkleinern(grossesBild, 48);
            Vm.Vorschau128 = Verkleinern(grossesBild, kante: 128);
        }
        catch (Exception ex)
        {
            // Failures are only logged, so the previews keep their last state and the editor stays
            // usable.
            DebugLog.Write("IconEditorSurfaceView.VorschauenNachziehen failed: " + ex.Message);
        }
    }

    /// <summary>Rechnet die große Fläche auf die Vorschaugröße herab.</summary>
    private static Bitmap Verkleinern(Bitmap quelle, int kante)
    {
        var bild = new RenderTargetBitmap(new PixelSize(kante, kante));
        using var zeichner = bild.CreateDrawingContext();
        using var _ = zeichner.PushRenderOptions(new Avalonia.Media.RenderOptions
        {
            BitmapInterpolationMode = Avalonia.Media.Imaging.BitmapInterpolationMode.HighQuality,
        });
        // Scales the whole 256-pixel source into the target square, for example by a factor of 256
        // / 20 = 12.8 for the smallest preview. High-quality interpolation keeps thin strokes
        // visible at that reduction.
        zeichner.DrawImage(quelle, new Avalonia.Rect(0, 0, kante, kante));
        return bild;
    }
}
