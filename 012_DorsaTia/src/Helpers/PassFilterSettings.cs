/*
 * Persists the pass-map filter, overlay visibility and section expansion state in
 * Settings.Default, and draws the map's pass pins and cluster bubbles. Each save writes the values
 * and then calls SettingsSaver.RequestSave. Each load catches exceptions and falls back to a
 * default, so a broken setting never stops the map. Sets of countries and categories are stored as
 * single strings: countries joined by '|' with "*" meaning every country, and categories joined by
 * ','. The renderer shares one cache of frozen brushes keyed by color and alpha, guarded by a
 * lock.
 */
namespace DorsaTia.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using DorsaTia.Offline.Passes;
    using DorsaTia.Properties;

    /// <summary>
    /// Loads and saves the pass-filter state (Properties.Settings.Default).
    /// </summary>
    public static class PassFilterSettings
    {
        /// <summary>
        /// Stored value for a null Countries set, meaning no country restriction; it is distinct
        /// from the empty string, which means an empty set.
        /// </summary>
        private const string AllCountriesSentinel = "*";

        /// <summary>
        /// Loads whether the pass overlay is visible.
        /// </summary>
        public static bool LoadVisible()
        {
            try
            {
                return Settings.Default.IsPassesVisible;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassFilterSettings.LoadVisible failed: {ex}", "Error");
                // A failed read hides the overlay.
                return false;
            }
        }

        /// <summary>
        /// Saves whether the pass overlay is visible.
        /// </summary>
        public static void SaveVisible(bool isVisible)
        {
            try
            {
                Settings.Default.IsPassesVisible = isVisible;
                SettingsSaver.RequestSave();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassFilterSettings.SaveVisible failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Loads the filter state.
        /// </summary>
        public static PassFilter Load()
        {
            PassFilter filter = new PassFilter();
            try
            {
                string countries = Settings.Default.PassesFilterCountries;
                // A missing value and the sentinel both give null (every country), so a fresh
                // profile shows all passes.
                if (countries == null || countries == AllCountriesSentinel)
                {
                    filter.Countries = null;
                }
                else if (countries.Length == 0)
                {
                    // An empty string gives an empty set, not null. This keeps a saved empty
                    // selection distinct from "all countries" when it is loaded back.
                    filter.Countries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }
                else
                {
                    // Entries are compared ignoring case, so "ch" and "CH" collapse into one
                    // entry.
                    filter.Countries = new HashSet<string>(countries.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
                }

                filter.ElevMin = Settings.Default.PassesFilterElevMin;
                filter.ElevMax = Settings.Default.PassesFilterElevMax;
                filter.GradMin = Settings.Default.PassesFilterGradMin;
                // Clamps an inverted range. For example, min 2000 and max 1500 load as 2000..2000
                // rather than a range that matches nothing.
                if (filter.ElevMax < filter.ElevMin)
                {
                    filter.ElevMax = filter.ElevMin;
                }

                // ApplySet fills the sets that PassFilter already holds; a null stored string
                // leaves that set's initial contents untouched.
                ApplySet(Settings.Default.PassesFilterSurfaces, filter.Surfaces);
                ApplySet(Settings.Default.PassesFilterTraffic, filter.Traffic);
                ApplySet(Settings.Default.PassesFilterCurviness, filter.Curviness);
                ApplySet(Settings.Default.PassesFilterTypes, filter.Types);

                string winter = Settings.Default.PassesFilterWinter;
                // Matches the names that Save writes through WinterFilter.ToString(); any other
                // text, including an empty string, falls back to All.
                if (string.Equals(winter, "Open", StringComparison.OrdinalIgnoreCase))
                {
                    filter.Winter = WinterFilter.Open;
                }
                else if (string.Equals(winter, "Closed", StringComparison.OrdinalIgnoreCase))
                {
                    filter.Winter = WinterFilter.Closed;
                }
                else
                {
                    filter.Winter = WinterFilter.All;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassFilterSettings.Load failed: {ex}", "Error");
                // Returns a fresh default rather than the partly filled filter, so a failure
                // halfway through never mixes stored and default values.
                return new PassFilter();
            }

            return filter;
        }

        /// <summary>
        /// Saves the filter state.
        /// </summary>
        public static void Save(PassFilter filter)
        {
            // A null filter leaves every stored value as it was.
            if (filter == null)
            {
                return;
            }

            try
            {
                // Mirrors Load: null is written as the sentinel, and an empty set becomes an empty
                // string, which Load turns back into an empty set.
                Settings.Default.PassesFilterCountries = filter.Countries == null
                    ? AllCountriesSentinel
                    : string.Join("|", filter.Countries);
                Settings.Default.PassesFilterElevMin = filter.ElevMin;
                Settings.Default.PassesFilterElevMax = filter.ElevMax;
                Settings.Default.PassesFilterGradMin = filter.GradMin;
                // Categories use ',' while countries use '|'; ApplySet splits on ',' to match.
                Settings.Default.PassesFilterSurfaces = string.Join(",", filter.Surfaces);
                Settings.Default.PassesFilterTraffic = string.Join(",", filter.Traffic);
                Settings.Default.PassesFilterCurviness = string.Join(",", filter.Curviness);
                Settings.Default.PassesFilterTypes = string.Join(",", filter.Types);
                Settings.Default.PassesFilterWinter = filter.Winter.ToString();
                SettingsSaver.RequestSave();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassFilterSettings.Save failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Loads the expansion state of the filter sections as a bit mask (1 = open).
        /// On failure -1 is returned, which opens all sections.
        /// </summary>
        public static int LoadExpandedSections()
        {
            try
            {
                return Settings.Default.PassesExpandedSections;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassFilterSettings.LoadExpandedSections failed: {ex}", "Error");
                // -1 has every bit set, so each section's bit reads as open.
                return -1;
            }
        }

        /// <summary>
        /// Saves the expansion state of the filter sections as a bit mask (1 = open).
        /// </summary>
        public static void SaveExpandedSections(int mask)
        {
            try
            {
                Settings.Default.PassesExpandedSections = mask;
                SettingsSaver.RequestSave();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PassFilterSettings.SaveExpandedSections failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Replaces the contents of target in place with the trimmed, non-empty comma-separated
        /// entries of raw. A null raw or a null target leaves the target unchanged.
        /// </summary>
        private static void ApplySet(string raw, HashSet<string> target)
        {
            if (raw == null || target == null)
            {
                return;
            }

            // Clearing first means stored categories replace the initial ones instead of being
            // added to them.
            target.Clear();
            foreach (string category in raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                target.Add(category.Trim());
            }
        }
    }

    /// <summary>
    /// Renders the colored pass markers (single pin and cluster bubble) for the map in the
    /// given color.
    /// </summary>
    public static class PassMarkerRenderer
    {
        /// <summary>
        /// Keyed by "hex|alpha" ignoring case, so "#FF0000" and "#ff0000" at the same alpha share
        /// one brush.
        /// </summary>
        private static readonly Dictionary<string, Brush> brushCache =
            new Dictionary<string, Brush>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards brushCache, because the static methods may be called from more than one thread.
        /// </summary>
        private static readonly object gate = new object();
        private static readonly Brush WhiteBrush = CreateFrozen(Colors.White);
        private static readonly Brush FallbackBrush = CreateFrozen(Color.FromRgb(0x88, 0x88, 0x88));
        /// <summary>
        /// The static fields are set in declaration order; PinGeometry is built once and shared by
        /// every pin.
        /// </summary>
        private static readonly Geometry PinGeometry = CreatePinGeometry();

        /// <summary>The pin size in device-independent pixels.</summary>
        public const double PinSize = 36;

        /// <summary>
        /// Creates a pin in the given color with a white outline and a white dot.
        /// </summary>
        public static FrameworkElement CreatePin(string hexColor)
        {
            // The canvas has a null background, so only the painted pin shapes take mouse hits.
            Canvas canvas = new Canvas { Width = PinSize, Height = PinSize, Background = null };

            System.Windows.Shapes.Path pinPath = new System.Windows.Shapes.Path
            {
                Data = PinGeometry,
                Fill = GetBrush(hexColor, 255),
                Stroke = WhiteBrush,
                StrokeThickness = 2
            };

            // The dot is 6.8 wide, so placing it at 14.6/10.6 centers it on (18, 14), the centre
            // of the pin head.
            System.Windows.Shapes.Ellipse dot = new System.Windows.Shapes.Ellipse
            {
                Width = 6.8,
                Height = 6.8,
                Fill = WhiteBrush,
                IsHitTestVisible = false
            };
            Canvas.SetLeft(dot, 14.6);
            Canvas.SetTop(dot, 10.6);

            canvas.Children.Add(pinPath);
            canvas.Children.Add(dot);
            return canvas;
        }

        /// <summary>
        /// Creates a cluster bubble with count label, sized by the count.
        /// </summary>
        public static FrameworkElement CreateCluster(string hexColor, int count)
        {
            double size = ClusterSize(count);
            // The halo sits 2 below the half-size. For count 10, ClusterSize gives 44, so outer is
            // 20, the halo is 40, the ring is min(3, 3.2) = 3, the bubble is 34 and the font is
            // max(9, 16) = 16.
            double outer = size / 2.0 - 2;
            // Small bubbles get a thinner ring: for count 1, outer is 13 and the ring is 2.08.
            double ringThickness = Math.Min(3.0, outer * 0.16);

            Grid grid = new Grid { Width = size, Height = size, Background = null };

            System.Windows.Shapes.Ellipse halo = new System.Windows.Shapes.Ellipse
            {
                Width = outer * 2,
                Height = outer * 2,
                Fill = GetBrush(hexColor, 90),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            System.Windows.Shapes.Ellipse bubble = new System.Windows.Shapes.Ellipse
            {
                Width = (outer - ringThickness) * 2,
                Height = (outer - ringThickness) * 2,
                Fill = GetBrush(hexColor, 235),
                Stroke = WhiteBrush,
                StrokeThickness = 2,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Counts above 999 show "999+" so the label stays inside the bubble.
            TextBlock label = new TextBlock
            {
                Text = count > 999 ? "999+" : count.ToString(CultureInfo.CurrentCulture),
                Foreground = WhiteBrush,
                FontWeight = FontWeights.Bold,
                FontSize = Math.Max(9, outer * 0.8),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false,
                Effect = CreateOutlineEffect()
            };

            grid.Children.Add(halo);
            grid.Children.Add(bubble);
            grid.Children.Add(label);
            return grid;
        }

        /// <summary>
        /// Gets the cluster diameter, rounded up, for the given count.
        /// </summary>
        public static double ClusterSize(int count)
        {
            // The radius grows with log10 of the count and is capped at 13 + 11 = 24, from about
            // 38 up. Count 1 (or 0, raised to 1) gives 13 and a diameter of 30; count 10 gives 20
            // and 44; any large count gives 52.
            double outer = 13 + Math.Min(11.0, Math.Log10(Math.Max(count, 1)) * 7.0);
            return Math.Ceiling(outer * 2 + 4);
        }

        private static Brush GetBrush(string hexColor, byte alpha)
        {
            if (string.IsNullOrEmpty(hexColor))
            {
                return FallbackBrush;
            }

            // An empty or null color returns FallbackBrush before reaching this point, so such
            // colors never enter the cache.
            string cacheKey = hexColor + "|" + alpha.ToString(CultureInfo.InvariantCulture);
            lock (gate)
            {
                if (brushCache.TryGetValue(cacheKey, out Brush cached))
                {
                    return cached;
                }

                Brush brush;
                try
                {
                    Color color = (Color)ColorConverter.ConvertFromString(hexColor);
                    // Only RGB is taken from the parsed color, so any alpha inside hexColor is
                    // replaced by the alpha argument.
                    brush = CreateFrozen(Color.FromArgb(alpha, color.R, color.G, color.B));
                }
                catch (Exception)
                {
                    // A color string that cannot be parsed is cached as the fallback, so it is not
                    // parsed again on each marker.
                    brush = FallbackBrush;
                }

                // Cached brushes are frozen, which lets WPF share them across elements and
                // threads.
                brushCache[cacheKey] = brush;
                return brush;
            }
        }

        private static Brush CreateFrozen(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        private static Effect CreateOutlineEffect()
        {
            // A zero-depth black shadow blurs evenly around the glyphs, giving the white count a
            // dark outline on any bubble color.
            DropShadowEffect effect = new DropShadowEffect
            {
                Color = Colors.Black,
                ShadowDepth = 0,
                BlurRadius = 3,
                Opacity = 0.85
            };
            effect.Freeze();
            return effect;
        }

        private static Geometry CreatePinGeometry()
        {
            // Round pin head of radius 12 around (18, 14) with its tip at (18, 34).
            double angle = 150.0 * Math.PI / 180.0;
            // At 150 degrees, cos is about -0.866 and sin is 0.5, so the offsets are -10.39 and 6.
            // The rim points fall at (7.61, 20) and (28.39, 20), on either side of the tip.
            double tipX = 12 * Math.Cos(angle);
            double tipY = 12 * Math.Sin(angle);
            Point leftRimStart = new Point(18 + tipX, 14 + tipY);
            Point rightRimStart = new Point(18 - tipX, 14 + tipY);

            // The figure runs from the tip (18, 34) up to the left rim, then along a large
            // clockwise arc over the top to the right rim. Closing it draws the right edge back to
            // the tip, and the head's top lands at y = 2 inside the 36-pixel canvas.
            PathFigure figure = new PathFigure { StartPoint = new Point(18, 34), IsClosed = true, IsFilled = true };
            figure.Segments.Add(new LineSegment(leftRimStart, isStroked: true));
            // isLargeArc chooses the 240-degree arc over the top instead of the short 120-degree
            // arc under the head.
            figure.Segments.Add(new ArcSegment(
                rightRimStart,
                new Size(12, 12),
                0,
                isLargeArc: true,
                SweepDirection.Clockwise,
                isStroked: true));

            PathGeometry geometry = new PathGeometry { Figures = { figure } };
            geometry.Freeze();
            return geometry;
        }
    }
}
