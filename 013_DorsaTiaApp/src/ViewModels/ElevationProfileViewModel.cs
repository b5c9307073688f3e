using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Localization;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

public record ElevationPoint(double DistanceKm, double ElevationM);

public partial class ElevationProfileViewModel : ViewModelBase
{
    public ObservableCollection<ElevationPoint> Points { get; } = [];

    [ObservableProperty] private bool _isVisible;
    [ObservableProperty] private int _dataVersion;

    /// <summary>
    /// Route locations (read-only). Null while fewer than two locations are set.
    /// </summary>
    public IReadOnlyList<GeoLocation> Locations { get; private set; }

    public double MaxElevation { get; private set; }
    public double MinElevation { get; private set; }
    public double TotalDistanceKm { get; private set; }

    /// <summary>True once the profile holds points.</summary>
    public bool HasPoints => Points.Count > 0;

    /// <summary>Average elevation in m (valid only while HasPoints).</summary>
    public double AvgElevation { get; private set; }

    /// <summary>Total ascent in m (valid only while HasPoints).</summary>
    public double ElevationGain { get; private set; }

    /// <summary>Total descent in m (valid only while HasPoints).</summary>
    public double ElevationLoss { get; private set; }

    private static string Metre => Loc.Instance["Insp_Metre"];

    /// <summary>Pre-formatted chips so the XAML binding stays culture-free.</summary>
    public string MinElevationDisplayText => $"{MinElevation:F0} {Metre}";
    public string MaxElevationDisplayText => $"{MaxElevation:F0} {Metre}";
    public string AvgElevationDisplayText => $"{AvgElevation:F0} {Metre}";
    public string ElevationGainDisplayText => $"{ElevationGain:F0} {Metre}";
    public string ElevationLossDisplayText => $"{ElevationLoss:F0} {Metre}";

    /// <summary>
    /// Locations stores a copy, so later changes to the caller's list do not reach the profile.
    /// </summary>
    public void SetData(List<GeoLocation> locations)
    {
        Points.Clear();
        // A profile needs at least 2 locations.
        Locations = locations.Count < 2 ? null : locations.ToList();
        // Bumped on every call, including the early return, so views redraw even when the point
        // list ends empty.
        DataVersion++;

        if (locations.Count < 2)
        {
            // Figures reset before notifying, so bound chips show 0 rather than the previous
            // route's values.
            ResetFigures();
            TotalDistanceKm = 0;
            IsVisible = false;
            OnPropertyChanged(nameof(TotalDistanceKm));
            RaiseFigures();
            return;
        }

        // Cumulative distance km, altitude m
        var cumulativeDist = 0d;
        // Locations without altitude take the last known height; 0 if the route carries none.
        double? firstKnown = locations.FirstOrDefault(l => l.Altitude.HasValue)?.Altitude;
        double HeightOf(GeoLocation l)
        {
            // Updating firstKnown as fixes arrive makes a missing altitude repeat the latest fix
            // seen so far, not the route's first one.
            if (l.Altitude is { } v) firstKnown = v;
            return l.Altitude.GetValueOrDefault(firstKnown.GetValueOrDefault());
        }
        // Gaps before the first fix take the first valid height.
        Points.Add(new ElevationPoint(0, HeightOf(locations[0])));

        for (var i = 1; i < locations.Count; i++)
        {
            // DistanceTo returns metres here, so dividing by 1000 keeps the axis in km; each point
            // carries the running sum, e.g. legs of 1200 m and 800 m give 1.2 and 2.0 km.
            cumulativeDist += locations[i - 1].DistanceTo(locations[i]) / 1000.0;
            Points.Add(new ElevationPoint(cumulativeDist, HeightOf(locations[i])));
        }

        TotalDistanceKm = cumulativeDist;

        // Figures fold only the real altitude fixes; without any, they are reset.
        List<double> known = locations.Where(l => l.Altitude.HasValue).Select(l => l.Altitude.Value).ToList();
        if (known.Count == 0)
        {
            ResetFigures();
        }
        else
        {
            MinElevation = known.Min();
            MaxElevation = known.Max();
            AvgElevation = known.Average();
            double gain = 0, loss = 0;
            // Gain and loss compare consecutive real fixes only, so filled gaps add nothing; fixes
            // 100, 150, 120 give 50 gain and 30 loss.
            for (var i = 1; i < known.Count; i++)
            {
                var d = known[i] - known[i - 1];
                if (d > 0) gain += d; else loss -= d;
            }
            ElevationGain = gain;
            ElevationLoss = loss;
        }
        // These three have no change notification of their own, so they must be raised after all
        // figures are set.
        OnPropertyChanged(nameof(MaxElevation));
        OnPropertyChanged(nameof(MinElevation));
        OnPropertyChanged(nameof(TotalDistanceKm));
        RaiseFigures();

        // A flat profile stays hidden even with points, since equal minimum and maximum leave no
        // vertical range to draw.
        IsVisible = Points.Count > 1 && MaxElevation > MinElevation;
    }

    /// <summary>
    /// Resets to the empty state (e.g. clearing a route).
    /// </summary>
    public void Clear()
    {
        Points.Clear();
        Locations = null;
        DataVersion++;
        MaxElevation = 0;
        MinElevation = 0;
        TotalDistanceKm = 0;
        ResetFigures();
        RaiseFigures();
        IsVisible = false;
    }

    private void ResetFigures()
    {
        MinElevation = 0;
        MaxElevation = 0;
        AvgElevation = 0;
        ElevationGain = 0;
        ElevationLoss = 0;
    }

    private void RaiseFigures()
    {
        OnPropertyChanged(nameof(HasPoints));
        OnPropertyChanged(nameof(AvgElevation));
        OnPropertyChanged(nameof(ElevationGain));
        OnPropertyChanged(nameof(ElevationLoss));
        OnPropertyChanged(nameof(MinElevationDisplayText));
        OnPropertyChanged(nameof(MaxElevationDisplayText));
        OnPropertyChanged(nameof(AvgElevationDisplayText));
        OnPropertyChanged(nameof(ElevationGainDisplayText));
        OnPropertyChanged(nameof(ElevationLossDisplayText));
    }
}
