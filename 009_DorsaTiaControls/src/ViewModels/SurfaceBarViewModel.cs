/*
 * Turns a list of surface-tagged points into colored bar segments and a legend for binding. Load
 * must run first: it stores the points, splits them into runs of equal consecutive Surface values
 * and builds one legend entry per distinct surface. RecalculateWidths runs afterwards, whenever a
 * pixel width is known. It repeats the same run walk and sizes each segment by its share of the
 * points. SourcePoints, Segments and Legend are the state the two methods share.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using DorsaTia.Controls.Models;

namespace DorsaTia.Controls.ViewModels
{
    public class SurfaceBarViewModel : ViewModelBase
    {
        /// <summary>
        /// Created lazily by the Segments getter, so the collection is never null even before Load;
        /// Load clears and refills it rather than replacing it.
        /// </summary>
        private ObservableCollection<SurfaceSegmentVisual> segments;
        private ObservableCollection<SurfaceLegendItem> legend;
        private List<SurfacePoint> sourcePoints;
        private bool isLoadingSurface;

        public ObservableCollection<SurfaceSegmentVisual> Segments
        {
            get => segments ?? (segments = new ObservableCollection<SurfaceSegmentVisual>());
        }

        public ObservableCollection<SurfaceLegendItem> Legend
        {
            get => legend ?? (legend = new ObservableCollection<SurfaceLegendItem>());
        }

        public List<SurfacePoint> SourcePoints
        {
            get => sourcePoints;
            private set => sourcePoints = value;
        }

        /// <summary>
        /// At least two points are needed to draw the bar.
        /// </summary>
        public bool HasData => SourcePoints != null && SourcePoints.Count > 1;

        public bool IsLoadingSurface
        {
            get => isLoadingSurface;
            set => SetProperty(ref isLoadingSurface, value);
        }

        public void Load(List<SurfacePoint> points)
        {
            // The list is stored as given, not copied; a null or single-point list leaves empty
            // Segments and Legend after the clears below.
            SourcePoints = points;
            Segments.Clear();
            Legend.Clear();

            if (!HasData)
                return;

            // Group consecutive surfaces
            int i = 0;
            // Each pass extends i to the last point of a run whose Surface matches the run's first
            // point. For example, Asphalt, Asphalt, Gravel, Asphalt gives three segments: 0–1, 2–2
            // and 3–3.
            while (i < SourcePoints.Count)
            {
                int start = i;
                while (i + 1 < SourcePoints.Count && SourcePoints[i + 1].Surface == SourcePoints[start].Surface)
                    i++;

                // Width starts at 0; only RecalculateWidths gives segments a visible size.
                Segments.Add(new SurfaceSegmentVisual
                {
                    Surface = SourcePoints[start].Surface,
                    Color = SurfaceColor(SourcePoints[start].Surface),
                    StartIndex = start,
                    EndIndex = i,
                    Width = 0
                });

                // Moves past the run's last point so the next pass starts a new run; the loop ends
                // once i reaches Count.
                i++;
            }

            // Build legend
            foreach (var grp in SourcePoints.GroupBy(p => p.Surface).OrderBy(g => g.Key.ToString()))
            {
                Legend.Add(new SurfaceLegendItem
                {
                    Name = grp.Key.ToString(),
                    Color = SurfaceColor(grp.Key)
                });
            }

            OnPropertyChanged(nameof(Segments));
            OnPropertyChanged(nameof(Legend));
        }

        public void RecalculateWidths(double totalWidth)
        {
            if (!HasData || totalWidth <= 0)
                return;

            double totalPoints = SourcePoints.Count;
            // Scale uses Count and each run counts all its points, so the widths add up to
            // totalWidth; e.g. 5 points over 400 px gives 80 px per point
            // and 400 px in total.
            double scale = totalWidth / totalPoints;

            // idx indexes Segments by position, so this walk must produce the same runs in the
            // same order as Load. SourcePoints must therefore not have changed since Load built
            // Segments.
            int i = 0, idx = 0;
            while (i < SourcePoints.Count)
            {
                int start = i;
                while (i + 1 < SourcePoints.Count && SourcePoints[i + 1].Surface == SourcePoints[start].Surface)
                    i++;

                // Run length times scale; a run from index 2 to 4 at 80 px per point is 3 × 80 =
                // 240 px.
                double width = (i - start + 1) * scale;
                // Each Width setter raises its own change notification through SetProperty; the
                // notification after the loop is raised for the collection property as well.
                Segments[idx].Width = width;
                idx++;
                i++;
            }
            OnPropertyChanged(nameof(Segments));
        }

        /// <summary>
        /// Asphalt and Gravel get a newly created brush on each call, while the other listed
        /// surfaces share the predefined WPF brushes. Any surface not listed falls back to
        /// LightGray.
        /// </summary>
        private Brush SurfaceColor(SurfaceEnum surface)
        {
            switch (surface)
            {
                case SurfaceEnum.Asphalt: return new SolidColorBrush(Color.FromRgb(60, 60, 60));
                case SurfaceEnum.Paved: return Brushes.SaddleBrown;
                case SurfaceEnum.Unpaved: return Brushes.Tan;
                case SurfaceEnum.Gravel: return new SolidColorBrush(Color.FromRgb(128, 128, 128));
                case SurfaceEnum.Ground: return Brushes.Wheat;
                case SurfaceEnum.Dirt: return Brushes.Sienna;
                case SurfaceEnum.Sand: return Brushes.Khaki;
                case SurfaceEnum.Rock: return Brushes.SteelBlue;
                case SurfaceEnum.Pebblestone: return Brushes.Peru;
                case SurfaceEnum.Grass: return Brushes.ForestGreen;
                case SurfaceEnum.Mud: return Brushes.Brown;
                case SurfaceEnum.Wood: return Brushes.Chocolate;
                case SurfaceEnum.Metal: return Brushes.CadetBlue;
                case SurfaceEnum.Cobblestone: return Brushes.OliveDrab;
                case SurfaceEnum.Sett: return Brushes.DarkOliveGreen;
                case SurfaceEnum.PavingStones: return Brushes.Goldenrod;
                case SurfaceEnum.Compacted: return Brushes.BurlyWood;
                case SurfaceEnum.FineGravel: return Brushes.LightSteelBlue;
                case SurfaceEnum.Ice: return Brushes.LightCyan;
                case SurfaceEnum.Snow: return Brushes.WhiteSmoke;
                default: return Brushes.LightGray;
            }
        }
    }
}
