/*
 * Builds a modal RGB colour window in code and returns a task that completes with the user's
 * choice. Three 0–255 sliders start at the given colour, or orange when none is given. Any slider
 * move rebuilds the preview brush and the hex text from the current values. OK completes the task
 * with that colour, while Cancel or closing the window completes it with null. Only the first of
 * these outcomes counts.
 */
using System.Globalization;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace DorsaTia.App.Helpers
{
    /// <summary>
    /// RGB-Farbwahl: je ein Regler für Rot, Grün und Blau (0–255), daneben die Vorschau und der
    /// Hex-Wert. [OK] liefert die Farbe, [Abbrechen] oder Schließen liefert null.
    /// </summary>
    public static class ColorPickerDialog
    {
        public static Task<Color?> ShowAsync(Window owner, Color? anfang = null)
        {
            // The result goes through this source, not through the window's own dialog task, so
            // the OK, Cancel and Closed handlers can each try to set it.
            var tcs = new TaskCompletionSource<Color?>();
            var start = anfang ?? Colors.Orange;

            var vorschau = new Border
            {
                Width = 80,
                Height = 80,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 16, 0),
            };
            var hex = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(0, 8, 0, 0) };

            var rot = Regler(start.R);
            var gruen = Regler(start.G);
            var blau = Regler(start.B);

            // Slider values are doubles. Snapping to ticks of 1 keeps them whole numbers in 0–255,
            // so the byte casts lose nothing.
            Color Aktuell() => Color.FromRgb((byte)rot.Value, (byte)gruen.Value, (byte)blau.Value);
            void Auffrischen()
            {
                var c = Aktuell();
                vorschau.Background = new SolidColorBrush(c);
                // For example, R=255, G=165, B=0 gives "#FFA500": two uppercase hex digits per
                // channel.
                hex.Text = string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
            }
            foreach (var regler in new[] { rot, gruen, blau })
                regler.PropertyChanged += (_, e) => { if (e.Property == Slider.ValueProperty) Auffrischen(); };
            // Run once up front so the preview and hex text show the start colour before any
            // slider moves.
            Auffrischen();

            var kanaele = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto"),
                Width = 260,
            };
            // Puts the caption in column 0 and the control in column 1 of the given row.
            void Zeile(int zeile, string name, Control c)
            {
                var schild = new TextBlock { Text = name, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
                Grid.SetRow(schild, zeile);
                Grid.SetRow(c, zeile);
                Grid.SetColumn(c, 1);
                kanaele.Children.Add(schild);
                kanaele.Children.Add(c);
            }
            Zeile(0, "R", rot);
            Zeile(1, "G", gruen);
            Zeile(2, "B", blau);
            // Row 3 puts the hex text under the sliders, in the same column.
            Grid.SetRow(hex, 3);
            Grid.SetColumn(hex, 1);
            kanaele.Children.Add(hex);

            var ok = new Button { Content = Localization.Loc.Instance["Common_Ok"], IsDefault = true, MinWidth = 100, Margin = new Thickness(0, 0, 8, 0) };
            var abbrechen = new Button { Content = Localization.Loc.Instance["Common_Cancel"], IsCancel = true, MinWidth = 100 };
            var knoepfe = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 16, 0, 0),
                Children = { ok, abbrechen },
            };

            var oben = new StackPanel { Orientation = Orientation.Horizontal, Children = { vorschau, kanaele } };
            var win = new Window
            {
                Title = Localization.Loc.Instance["Mw_ChooseColor"],
                SizeToContent = SizeToContent.WidthAndHeight,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Background = new SolidColorBrush(Color.Parse("#303030")),
                Content = new StackPanel { Margin = new Thickness(20), Children = { oben, knoepfe } },
            };

            // The colour is set before Close. Close then raises Closed, whose TrySetResult(null)
            // is ignored because the task already has a result.
            ok.Click += (_, _) => { tcs.TrySetResult(Aktuell()); win.Close(); };
            abbrechen.Click += (_, _) => { tcs.TrySetResult(null); win.Close(); };
            // Closing by the title bar or by the system also completes the task, with null.
            win.Closed += (_, _) => tcs.TrySetResult(null);

            // The returned dialog task is not awaited. The caller waits on tcs.Task, which the
            // buttons or Closed complete.
            win.ShowDialog(owner);
            return tcs.Task;
        }

        private static Slider Regler(byte wert) => new Slider
        {
            Minimum = 0,
            Maximum = 255,
            Value = wert,
            IsSnapToTickEnabled = true,
            TickFrequency = 1,
        };
    }
}
