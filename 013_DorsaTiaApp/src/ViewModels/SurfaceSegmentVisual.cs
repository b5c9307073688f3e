/*
 * Wraps one SurfaceBarAbschnitt for the view. It passes the section's data through read-only and
 * keeps the width on the wrapped section itself, so code that writes Abschnitt.Width directly must
 * call BreiteNeuMelden to refresh bindings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.ViewModels;

public sealed class SurfaceSegmentVisual : ObservableObject
{
    public SurfaceSegmentVisual(SurfaceBarAbschnitt abschnitt, IBrush color)
    {
        Abschnitt = abschnitt;
        Color = color;
    }

    public SurfaceBarAbschnitt Abschnitt { get; }

    public SurfaceEnum Surface => Abschnitt.Surface;
    public int StartIndex => Abschnitt.StartIndex;
    public int EndIndex => Abschnitt.EndIndex;
    public int PointCount => Abschnitt.PointCount;
    public IBrush Color { get; }

    // Fallback für Binding-Namen: {Binding SurfaceDisplayText}
    public string SurfaceDisplayText => SurfaceBarViewModel.Beschriftung(Surface);

    public double Width
    {
        get => Abschnitt.Width;
        set
        {
            // Equal values return early, so a binding write-back raises no change notification.
            if (Abschnitt.Width.Equals(value))
            {
                return;
            }

            Abschnitt.Width = value;
            OnPropertyChanged(nameof(Width));
        }
    }

    /// <summary>
    /// Raises the Width change without comparing, because the width may have changed on Abschnitt
    /// outside the setter.
    /// </summary>
    public void BreiteNeuMelden() => OnPropertyChanged(nameof(Width));
}
