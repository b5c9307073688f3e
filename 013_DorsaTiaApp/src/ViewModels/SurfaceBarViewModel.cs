using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorsaTia.App.Localization;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Hält die Segmente und die Legende für den SurfaceBar-Block. 
/// </summary>
public sealed partial class SurfaceBarViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isLoadingSurface;

    public List<SurfacePoint>? SourcePoints { get; private set; }

    public ObservableCollection<SurfaceSegmentVisual> Segments { get; } = new();

    public ObservableCollection<SurfaceLegendItem> Legend { get; } = new();

    public bool HasData => SurfaceBarSegmente.HatDaten(SourcePoints);

    /// <summary>
    /// Baut die Liste der sichtbaren Segmente und die Legende. Die echte Breite
    /// wird beim Resize über <see cref="RecalculateWidths"/> gesetzt.
    /// </summary>
    public void Load(List<SurfacePoint> points)
    {
        // Points are kept even when empty, because HasData and RecalculateWidths read them later.
        SourcePoints = points;
        // Both lists are cleared before the data check, so loading empty points leaves no stale
        // segments or legend entries.
        Segments.Clear();
        Legend.Clear();

        if (!HasData)
        {
            // HasData is computed and has no setter of its own, so it must be announced by hand on
            // both paths.
            OnPropertyChanged(nameof(HasData));
            return;
        }

        foreach (SurfaceBarAbschnitt abschnitt in SurfaceBarSegmente.Bilde(points))
        {
            Segments.Add(new SurfaceSegmentVisual(abschnitt, SurfaceColor(abschnitt.Surface)));
        }

        foreach (SurfaceEnum surface in SurfaceBarSegmente.Legende(points))
        {
            Legend.Add(new SurfaceLegendItem(surface, SurfaceColor(surface)));
        }

        OnPropertyChanged(nameof(HasData));
    }

    public void RecalculateWidths(double totalWidth)
    {
        // A zero or negative width, as reported before first layout, is ignored and the old widths
        // stay.
        if (!HasData || totalWidth <= 0)
        {
            return;
        }

        // Widths are written onto the shared sections directly, so each visual is notified
        // afterwards in the loop below.
        SurfaceBarSegmente.Breiten(Segments.Select(s => s.Abschnitt).ToList(), SourcePoints!.Count, totalWidth);
        foreach (SurfaceSegmentVisual segment in Segments)
        {
            segment.BreiteNeuMelden();
        }
    }

    /// <summary>
    /// Localised display name for a <see cref="SurfaceEnum"/> value used in the Track of
    /// the Day chart and its legend. Loc keys (<c>Ug_SurfaceEnum_&lt;EnumName&gt;</c>) are
    /// resolved against the active culture; if no translation is present the enum name
    /// is used as a fallback.
    /// </summary>
    public static string Beschriftung(SurfaceEnum surface)
    {
        string schluessel = "Ug_SurfaceEnum_" + surface.ToString();
        string translated = Loc.Instance[schluessel];
        // A missing key may come back empty or as the key itself; both fall back to the raw enum
        // name.
        if (string.IsNullOrEmpty(translated) || translated == schluessel)
        {
            return surface.ToString();
        }

        return translated;
    }

    public static IBrush SurfaceColor(SurfaceEnum surface)
    {
        // Asphalt and Paved create a new brush on every call; unlisted values fall back to
        // light gray.
        return surface switch
        {
            SurfaceEnum.Asphalt => new SolidColorBrush(Avalonia.Media.Color.FromRgb(60, 60, 60)),
            SurfaceEnum.Gravel => Brushes.SaddleBrown,
            SurfaceEnum.Unpaved => Brushes.Tan,
            SurfaceEnum.Paved => new SolidColorBrush(Avalonia.Media.Color.FromRgb(128, 128, 128)),
            SurfaceEnum.Compacted => Brushes.Wheat,
            SurfaceEnum.Dirt => Brushes.Sienna,
            SurfaceEnum.Grass => Brushes.Khaki,
            SurfaceEnum.Sand => Brushes.SteelBlue,
            SurfaceEnum.Ground => Brushes.Peru,
            SurfaceEnum.Mud => Brushes.ForestGreen,
            SurfaceEnum.Rock => Brushes.Brown,
            SurfaceEnum.Wood => Brushes.Chocolate,
            SurfaceEnum.Metal => Brushes.CadetBlue,
            SurfaceEnum.Cobblestone => Brushes.OliveDrab,
            SurfaceEnum.Sett => Brushes.DarkOliveGreen,
            SurfaceEnum.PavingStones => Brushes.Goldenrod,
            SurfaceEnum.Pebblestone => Brushes.BurlyWood,
            SurfaceEnum.FineGravel => Brushes.LightSteelBlue,
            SurfaceEnum.Ice => Brushes.LightCyan,
            SurfaceEnum.Snow => Brushes.WhiteSmoke,
            _ => Brushes.LightGray
        };
    }
}
