using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Transformation;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using DorsaTia.Core.Notifications;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Frei schwebender Hinweis, der in der unteren rechten Ecke des Arbeitsbereichs auftaucht und
/// von selbst wieder verschwindet.
///
/// Das Fenster ist randlos, transparent, steht nicht in der Taskleiste, übernimmt beim Öffnen
/// keinen Fokus und blendet sich kurz ein und aus. Höchstens vier Hinweise sind zugleich zu
/// sehen; weitere warten, bis ein Platz frei wird. Die Höhe wird auf die Arbeitsfläche
/// gedeckelt, der Text ist scrollbar.
///
/// Ob eine Meldung überhaupt angezeigt wird, entscheidet <see cref="Drossel"/>. Alles hier ist
/// Darstellung und Lebenszeit des Fensters.
/// </summary>
public static class Hinweisfenster
{
    /// <summary>Soll-Breite eines Hinweises.</summary>
    public const double Breite = 350;

    /// <summary>Mindest-Höhe eines Hinweises.</summary>
    public const double Hoehe = 150;

    /// <summary>Rand und Eckenradius der Hinweiskarte.</summary>
    public const double KartenRand = 10;

    /// <summary>Mindest-Höhe der Kopfzeile mit Titel und Schließknopf.</summary>
    public const double KopfHoehe = 40;

    /// <summary>Mindest-Höhe der Textzeile.</summary>
    public const double TextZeileMin = 80;

    /// <summary>Breite der Symbolspalte.</summary>
    public const double SymbolSpalte = 100;

    /// <summary>Breite des Standard-Symbolbilds.</summary>
    public const double SymbolBreite = 60;

    /// <summary>Grundlage der Standzeit, bevor ein Hinweis ausblendet.</summary>
    public static readonly TimeSpan Standzeit = TimeSpan.FromSeconds(3);

    /// <summary>Dauer des Ein- und Ausblendens.</summary>
    private static readonly TimeSpan Animationsdauer = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// Entscheidet, ob eine Meldung angezeigt wird.
    /// </summary>
    private static readonly Hinweisdrossel Drossel = new();

    /// <summary>Alle Hinweise, die gerade zu sehen sind.</summary>
    private static readonly List<Eintrag> Sichtbar = [];

    /// <summary>
    /// Hinweise, die bereits erlaubt sind, aber noch keinen Platz im Stapel haben. Ihre Standzeit
    /// beginnt erst, wenn sie sichtbar werden.
    /// </summary>
    private static readonly List<Eintrag> Wartend = [];

    /// <summary>
    /// Abstand des Stapels zum rechten und unteren Rand des Arbeitsbereichs.
    /// </summary>
    private const double Rand = 5;

    /// <summary>
    /// Zeigt einen Hinweis ohne Aktionen, mit berechneter Standzeit und dem Standardsymbol.
    /// Ohne Besitzer dient das Hauptfenster als Anker.
    /// </summary>
    public static void Zeige(
        Window? besitzer,
        string titel,
        string meldung,
        string einzelheiten)
    {
        Zeige(besitzer, titel, meldung, einzelheiten, aktionen: null, standzeit: null, symbolDatei: null);
    }

    /// <param name="aktionen">
    /// Schaltflächen unter dem Text für Folge-Aktionen. Ein Klick schließt den Hinweis und führt
    /// die Aktion aus. Fehlt die Angabe oder ist die Liste leer, zeigt das Fenster keine
    /// Schaltflächen.
    /// </param>
    /// <param name="standzeit">
    /// Anzeigezeit; fehlt sie, richtet sie sich nach der Textlänge. Ist das Fenster beim Ablauf
    /// unter der Maus oder hat es den Tastaturfokus, läuft die Standzeit neu an.
    /// </param>
    /// <param name="symbolDatei">
    /// Dateiname der Grafik unter Assets/Notifications. Fehlt er, wird das Warnsymbol geladen.
    /// </param>
    public static void Zeige(
        Window? besitzer,
        string titel,
        string meldung,
        string einzelheiten,
        IReadOnlyList<Aktion>? aktionen,
        TimeSpan? standzeit,
        string? symbolDatei)
    {
        // Ohne laufende Anwendung gibt es nichts anzuzeigen.
        if (Application.Current is null)
        {
            return;
        }

        // Fensterarbeit nur am UI-Thread; aus anderen Threads wird der Aufruf dorthin
        // weitergereicht.
        if (!AufDemUiFaden.Sicher(() =>
                Zeige(besitzer, titel, meldung, einzelheiten, aktionen, standzeit, symbolDatei)))
        {
            return;
        }

        var uiBesitzer = besitzer ?? Hauptfenster();
        if (uiBesitzer is null)
        {
            return;
        }

        // Die Drossel entscheidet, ob die Meldung überhaupt angezeigt wird.
        var hinweis = Drossel.Anmelden(titel, meldung, einzelheiten);
        if (hinweis is null)
        {
            return;
        }

        try
        {
            // Breite und Standzeit folgen der Textlänge, die Höhe wird auf den Bildschirm gekappt.
            var textLaenge = Hinweislayout.TextLaenge(hinweis.Titel, hinweis.Meldung, hinweis.Einzelheiten);
            var screenHoehe = uiBesitzer.Screens.ScreenFromWindow(uiBesitzer)
                ?? uiBesitzer.Screens.Primary;
            // Without a screen the height cap is computed from a fixed 800 device-independent
            // pixels; WorkingArea is in physical pixels, so dividing by Scaling gives the same
            // unit as the window size (e.g. 1400 px at 1.75 gives 800).
            var schirmHoehe = screenHoehe is null ? 800d : screenHoehe.WorkingArea.Height / screenHoehe.Scaling;
            var inhalt = BaueInhalt(hinweis, out var schliessen, aktionen, symbolDatei,
                out var aktionsKnoepfe);
            var fenster = BaueFenster(
                inhalt,
                Hinweislayout.BreiteFuer(Breite, textLaenge),
                Hinweislayout.MaxHoeheFuer(schirmHoehe));

            var eintrag = new Eintrag
            {
                Fenster = fenster,
                Inhalt = inhalt,
                Besitzer = uiBesitzer,

                // Ohne eigene Angabe richtet sich die Standzeit nach der Textlänge.
                Standzeit = standzeit ?? Hinweislayout.StandzeitFuer(Standzeit, textLaenge),
            };
            foreach (var (knopf, aktion) in aktionsKnoepfe)
            {
                knopf.Click += (_, _) =>
                {
                    // The timer is stopped before closing so a pending tick cannot start a
                    // fade-out on a window that is already gone.
                    eintrag.Uhr?.Stop();
                    // Close can throw if the window is already closing; the action should still
                    // run, so the error is swallowed here.
                    try { fenster.Close(); } catch { /* nicht zu retten */ }
                    try
                    {
                        aktion.Ausfuehren();
                    }
                    catch (Exception fehler)
                    {
                        // A failing action must not escape the click handler; it is only traced,
                        // and the window stays closed.
                        System.Diagnostics.Trace.WriteLine(
                            $"Hinweisfenster-Aktion: {fehler}",
                            "Warning");
                    }
                };
            }
            schliessen.Click += (_, _) =>
            {
                eintrag.Uhr?.Stop();
                try { fenster.Close(); } catch { /* nicht zu retten */ }
            };
            // Every way of closing (button, action, timeout, system) ends here, so the stack and
            // the queue are cleaned up in one place.
            fenster.Closed += (_, _) => Entfernt(eintrag);
            fenster.PropertyChanged += (_, e) =>
            {
                // Nach dem Öffnen passt sich die Höhe dem Inhalt an; erst dann steht der
                // richtige Platz im Stapel fest.
                if (e.Property == TopLevel.ClientSizeProperty)
                {
                    // With SizeToContent the real height is only known after layout, so the stack
                    // is rearranged on every client size change, not only once after Show.
                    Stapeln();
                }
            };

            // At most four cards are visible; further ones are created fully but not shown, and
            // their display time has not started yet.
            if (Sichtbar.Count >= 4)
            {
                Wartend.Add(eintrag);
                return;
            }

            Einblenden(eintrag);
        }
        catch (Exception fehler)
        {
            // Any layout or window error stays local to this notice; the caller never sees an
            // exception.
            System.Diagnostics.Trace.WriteLine($"Hinweisfenster fehlgeschlagen: {fehler}", "Error");
        }
    }

    /// <summary>
    /// Das Hauptfenster als Anker, wenn der Aufrufer keinen Besitzer angibt.
    /// </summary>
    private static Window? Hauptfenster()
    {
        return (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow;
    }

    /// <summary>
    /// Nimmt den Hinweis in den Stapel auf, zeigt ihn, startet das Einblenden und danach die
    /// Standzeit.
    /// </summary>
    private static void Einblenden(Eintrag eintrag)
    {
        Sichtbar.Add(eintrag);

        var fenster = eintrag.Fenster;
        var ecke = eintrag.Besitzer.Screens.ScreenFromWindow(eintrag.Besitzer)
            ?? eintrag.Besitzer.Screens.Primary;
        if (ecke is not null)
        {
            // The window starts at the bottom right corner of the working area, outside the
            // visible area, so it does not flash at a default position before Stapeln moves it.
            fenster.Position = new PixelPoint(
                ecke.WorkingArea.Right,
                ecke.WorkingArea.Bottom);
        }

        fenster.Show(eintrag.Besitzer);
        // Stapeln runs right after Show because the new entry is already in Sichtbar and shifts
        // the others upward.
        Stapeln();

        // The target values are set one dispatcher round later, at background priority, so the
        // starting values from BaueInhalt are rendered first and the transitions actually run.
        Dispatcher.UIThread.Post(
            () =>
            {
                eintrag.Inhalt.Opacity = 1d;
                eintrag.Inhalt.RenderTransform = TransformOperations.Parse("translateX(0px)");
            },
            DispatcherPriority.Background);

        // The display time starts when the card becomes visible, not when Zeige was called, so
        // queued notices get their full time.
        StarteUhr(eintrag);
    }

    /// <summary>
    /// Eigene Uhr pro Hinweis, weil jeder seine eigene Standzeit hat. Die Uhr wird beim ersten
    /// Start angelegt und danach nur neu gestartet.
    /// </summary>
    private static void StarteUhr(Eintrag eintrag)
    {
        if (eintrag.Uhr is null)
        {
            eintrag.Uhr = new DispatcherTimer();
            eintrag.Uhr.Tick += (_, _) =>
            {
                // The timer is one-shot: it is stopped on every tick and only restarted through
                // StarteUhr.
                eintrag.Uhr?.Stop();
                Abgelaufen(eintrag);
            };
        }

        // Stop before setting the interval so a restart always counts the full display time again
        // from now.
        eintrag.Uhr.Stop();
        eintrag.Uhr.Interval = eintrag.Standzeit;
        eintrag.Uhr.Start();
    }

    /// <summary>
    /// Blendet aus, aber nur, wenn der Hinweis noch sichtbar ist und weder unter der Maus steht
    /// noch den Tastaturfokus hat.
    /// </summary>
    private static void Abgelaufen(Eintrag eintrag)
    {
        // Schliesst guards against a second fade-out if the timer fires again during the 300 ms
        // close animation.
        if (!Sichtbar.Contains(eintrag) || eintrag.Schliesst)
        {
            return;
        }

        // Wird der Hinweis gerade benutzt, läuft die Standzeit neu an.
        if (eintrag.Fenster.IsPointerOver || eintrag.Fenster.IsKeyboardFocusWithin)
        {
            // Hover or focus only postpones the check; the card fades out at the first expiry
            // where neither applies.
            StarteUhr(eintrag);
            return;
        }

        eintrag.Schliesst = true;
        eintrag.Inhalt.Opacity = 0d;
        // The fade-out slides downward, while the fade-in came from the side.
        eintrag.Inhalt.RenderTransform = TransformOperations.Parse("translateY(40px)");
        // Closing waits for the animation length so the transition is visible; Closed then calls
        // Entfernt.
        DispatcherTimer.RunOnce(
            () =>
            {
                try { eintrag.Fenster.Close(); } catch { /* nicht zu retten */ }
            },
            Animationsdauer);
    }

    /// <summary>
    /// Nimmt einen geschlossenen Hinweis aus dem Stapel und rückt wartende Hinweise nach.
    /// </summary>
    private static void Entfernt(Eintrag eintrag)
    {
        eintrag.Uhr?.Stop();
        // Remove on Wartend also covers a queued entry whose window is closed without ever being
        // shown.
        Wartend.Remove(eintrag);

        // Entries that were not visible do not free a slot, so nothing moves up.
        if (!Sichtbar.Remove(eintrag))
        {
            return;
        }

        // Wartende rücken nach, solange Platz im Stapel ist.
        while (Wartend.Count > 0 && Sichtbar.Count < 4)
        {
            var naechster = Wartend[0];
            Wartend.RemoveAt(0);
            // Einblenden adds to Sichtbar, so the loop stops once four cards are visible again.
            Einblenden(naechster);
        }

        Stapeln();
    }

    /// <summary>
    /// Ordnet alle sichtbaren Hinweise rechts unten im Arbeitsbereich übereinander an, 5px vom
    /// Rand entfernt. Positionen werden mit der Skalierung des Bildschirms in physische Pixel
    /// umgerechnet.
    /// </summary>
    private static void Stapeln()
    {
        if (Sichtbar.Count == 0)
        {
            return;
        }

        try
        {
            // Immer der Bildschirm des Besitzers des ersten Hinweises.
            var besitzer = Sichtbar[0].Besitzer;
            var screen = besitzer.Screens.ScreenFromWindow(besitzer) ?? besitzer.Screens.Primary;
            if (screen is null)
            {
                return;
            }

            var area = screen.WorkingArea;
            var scale = screen.Scaling;

            // Der Stapel beginnt an der Unterkante des Arbeitsbereichs.
            var hoehen = Sichtbar.Select(e => HoeheVon(e.Fenster)).ToList();
            // The layout is computed in device-independent pixels and converted to physical pixels
            // only when positions are set; the bottom edge is 5 units above the working area.
            var oberkanten = Hinweislayout.StapelOberkanten(area.Bottom / scale - Rand, hoehen);

            for (var i = 0; i < Sichtbar.Count; i++)
            {
                var fenster = Sichtbar[i].Fenster;
                fenster.Position = new PixelPoint(
                    (int)Math.Round(area.Right - (fenster.Width + Rand) * scale),
                    (int)Math.Round(oberkanten[i] * scale));
            }
        }
        catch (Exception fehler)
        {
            // A layout error only leaves the cards where they are; it must not break the close or
            // show paths that call this method.
            System.Diagnostics.Trace.WriteLine("Hinweisfenster.Stapeln: " + fehler.Message);
        }
    }

    /// <summary>
    /// Aktuelle Höhe eines Hinweisfensters; ohne gültige Größe gilt die Mindest-Höhe.
    /// </summary>
    private static double HoeheVon(Window f)
    {
        var h = f.ClientSize.Height;
        // Before the first layout ClientSize can be 0 or NaN; Bounds and then the minimum height
        // are the fallbacks, so the stack never gets a zero or NaN height.
        if (h <= 0 || double.IsNaN(h))
        {
            h = f.Bounds.Height;
        }

        if (h <= 0 || double.IsNaN(h))
        {
            h = Hoehe;
        }

        return h;
    }

    /// <summary>
    /// Randloses, transparentes, nicht in der Taskleiste stehendes Fenster, das beim Öffnen
    /// keinen Fokus nimmt und über anderen Fenstern bleibt.
    /// </summary>
    internal static Window BaueFenster(Control inhalt, double breite, double maxHoehe)
    {
        var fenster = new Window
        {
            Width = breite,
            SizeToContent = SizeToContent.Height,
            MinHeight = Hoehe,
            MaxHeight = maxHoehe,
            SystemDecorations = SystemDecorations.None,
            TransparencyLevelHint = [WindowTransparencyLevel.Transparent],
            Background = Brushes.Transparent,
            ShowInTaskbar = false,
            ShowActivated = false,
            CanResize = false,
            Topmost = true,
            WindowStartupLocation = WindowStartupLocation.Manual,
            Content = inhalt,
        };

        return fenster;
    }

    /// <summary>
    /// Baut den Inhalt ohne Aktionen und mit dem Standardsymbol.
    /// </summary>
    internal static Panel BaueInhalt(Hinweis hinweis, out Button schliessen)
    {
        return BaueInhalt(
            hinweis,
            out schliessen,
            aktionen: null,
            symbolDatei: null,
            out _);
    }

    /// <summary>
    /// Baut die Hinweiskarte mit Titel, Schließknopf, Symbol, scrollbarem Text und eventuellen
    /// Aktionsschaltflächen. Der Inhalt startet unsichtbar und seitlich versetzt, damit er
    /// eingeblendet werden kann.
    /// </summary>
    internal static Panel BaueInhalt(
        Hinweis hinweis,
        out Button schliessen,
        IReadOnlyList<Aktion>? aktionen,
        string? symbolDatei,
        out List<(Button Knopf, Aktion Aktion)> aktionsKnoepfe)
    {
        var titelZeile = new Border
        {
            Background = new SolidColorBrush(Color.Parse("#FF202020")),
            CornerRadius = new CornerRadius(KartenRand),
            Margin = new Thickness(1, 1, 1, 0),
        };
        Grid.SetColumnSpan(titelZeile, 2);

        var titel = new TextBlock
        {
            Name = "Titel",
            Text = hinweis.Titel ?? string.Empty,
            Foreground = Brushes.White,
            FontSize = 16,
            FontWeight = FontWeight.Light,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(15, 8, 34, 8),
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.None,
        };
        Grid.SetColumnSpan(titel, 2);

        var schliessknopf = new Button
        {
            Content = "\uE106",
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = 18,
            Width = 20,
            Height = 20,
            Padding = new Thickness(0),
            Foreground = Brushes.White,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, KartenRand, KartenRand, 0),
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        schliessen = schliessknopf;
        Grid.SetColumn(schliessen, 1);

        var symbolbild = new Image
        {
            Source = LadeBild(symbolDatei ?? "Warning-Icon.png"),
            Width = symbolDatei is null ? SymbolBreite : TextZeileMin,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(4, KartenRand, 0, KartenRand),
        };
        Grid.SetRow(symbolbild, 1);

        // Der Textbereich ist scrollbar, damit eine lange Meldung den Hinweis nicht über den
        // Schirm hinaus vergrößert.
        var meldungsText = new SelectableTextBlock
        {
            Name = "Meldung",
            Text = hinweis.Meldung ?? string.Empty,
            Foreground = Brushes.White,
            FontSize = 16,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.None,
            SelectionBrush = Brushes.Orange,
            IsVisible = !string.IsNullOrEmpty(hinweis.Meldung),
        };
        var einzelheiten = new SelectableTextBlock
        {
            Name = "Einzelheiten",
            Text = hinweis.Einzelheiten ?? string.Empty,
            Foreground = Brushes.DarkOrange,
            FontSize = 16,
            Margin = new Thickness(0, 3, 0, 0),
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.None,
            SelectionBrush = Brushes.Orange,
            IsVisible = !string.IsNullOrEmpty(hinweis.Einzelheiten),
        };
        var textzeile = new ScrollViewer
        {
            Name = "Rolle",
            Margin = new Thickness(5, 6, 4, 8),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = new StackPanel
            {
                Orientation = Orientation.Vertical,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0),
                Children = { meldungsText, einzelheiten },
            },
        };
        aktionsKnoepfe = [];
        // An empty list is treated like null: no button row and no extra style.
        if (aktionen is { Count: > 0 })
        {
            var aktionsZeile = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, KartenRand, 0, 2),
            };
            foreach (var aktion in aktionen)
            {
                var knopf = new Button
                {
                    Content = aktion.Text,
                    Classes = { "offline", aktion.Akzent ? "accent" : "neutral" },
                    Margin = aktionsZeile.Children.Count == 0
                        ? new Thickness(0)
                        : new Thickness(8, 0, 0, 0),
                };
                aktionsZeile.Children.Add(knopf);
                aktionsKnoepfe.Add((knopf, aktion));
            }
            ((StackPanel)textzeile.Content!).Children.Add(aktionsZeile);
            // The button styles are loaded only when action buttons exist and are scoped to the
            // text area.
            textzeile.Styles.Add(new StyleInclude(new Uri("avares://DorsaTia.App/"))
            {
                Source = new Uri("avares://DorsaTia.App/Styles/OfflineButtonStyles.axaml"),
            });
        }

        Grid.SetRow(textzeile, 1);
        Grid.SetColumn(textzeile, 1);

        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions($"{SymbolSpalte},*"),
            RowDefinitions = new RowDefinitions("Auto,*")
            {
                [0] = { MinHeight = KopfHoehe },
                [1] = { MinHeight = TextZeileMin },
            },
            Children = { titelZeile, titel, schliessen, symbolbild, textzeile },
        };

        var karte = new Border
        {
            Background = new SolidColorBrush(Color.Parse("#FF282828")),
            BorderBrush = Brushes.Orange,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(KartenRand),
            Margin = new Thickness(KartenRand),
            BoxShadow = new BoxShadows(new BoxShadow
            {
                Blur = KartenRand,
                Color = Color.Parse("#CC000000"),
            }),
            Child = raster,
        };

        var inhalt = new Panel
        {
            Background = Brushes.Transparent,
            Children = { karte },
        };

        // Start values for the fade-in; Einblenden later sets opacity 1 and translateX(0), which
        // the transitions below animate.
        inhalt.Opacity = 0;
        inhalt.RenderTransform = TransformOperations.Parse("translateX(40px)");
        inhalt.Transitions =
        [
            new DoubleTransition
            {
                Property = Visual.OpacityProperty,
                Duration = Animationsdauer,
                Easing = new CubicEaseOut(),
            },
            new TransformOperationsTransition
            {
                Property = Visual.RenderTransformProperty,
                Duration = Animationsdauer,
                Easing = new CubicEaseOut(),
            },
        ];

        return inhalt;
    }

    private static Bitmap? LadeBild(string datei)
    {
        var uri = new Uri("avares://DorsaTia.App/Assets/Notifications/" + datei);
        try
        {
            using var stream = AssetLoader.Open(uri);
            return new Bitmap(stream);
        }
        catch (Exception fehler)
        {
            System.Diagnostics.Trace.WriteLine(
                $"Hinweisfenster: {datei} nicht ladbar: {fehler.Message}");
            // A missing or unreadable image leaves the icon empty instead of preventing the
            // notice.
            return null;
        }
    }

    /// <summary>Ein sichtbarer oder wartender Hinweis samt Fenster und Uhr.</summary>
    private sealed class Eintrag
    {
        public required Window Fenster { get; init; }

        public required Panel Inhalt { get; init; }

        public required Window Besitzer { get; init; }

        public required TimeSpan Standzeit { get; init; }

        public DispatcherTimer? Uhr { get; set; }

        /// <summary>
        /// Set once the fade-out has started; it is never reset, because the window is closed after
        /// the animation.
        /// </summary>
        public bool Schliesst { get; set; }
    }

    /// <summary>Schaltfläche unter dem Hinweistext mit ihrer Folge-Aktion.</summary>
    public sealed record Aktion(string Text, bool Akzent, Action Ausfuehren);
}
