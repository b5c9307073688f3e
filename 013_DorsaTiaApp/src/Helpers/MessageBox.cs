/*
 * Builds and shows modal dialogs in code for an Avalonia desktop app: a plain notice with the
 * program logo, notices with a status glyph, confirmations, two- and three-button choices, a free
 * list of choices and a text prompt. Each public method builds a borderless window through
 * BuildHinweis or BuildMitSymbol, which lay out a brand line, a caption, a scrollable message and
 * a button area. Callers of BuildMitSymbol fill its empty button grid with buttons from MakeKnopf
 * and, for freely worded buttons, let KnoepfeAnordnen choose between one row and a stacked column.
 * MakeRahmen wraps every layout in the same framed, draggable window that follows the UI scale.
 * Methods that return an answer settle a TaskCompletionSource on the first click, key or window
 * close, and the only state kept between calls is the cached window icon.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Helpers
{
    public static class MessageBox
    {
        // Maße laut Gestaltung
        public const double Rand             = 30;
        // Spaltenbreite des Hinweisdialogs.
        public const double HinweisSpalte    = 600;
        /// <summary>
        /// This one value sets several limits: the maximum width of title and message, the minimum
        /// width of the prompt field, the maximum height of the message scroll area, and the total
        /// button width beyond which KnoepfeAnordnen stacks the buttons.
        /// </summary>
        public const double MeldungMaxBreite = 500;
        /// <summary>
        /// Edge length of the glyph box; BuildMitSymbol keeps a 120 px right margin on the brand
        /// line so the glyph fits beside it.
        /// </summary>
        public const double SymbolGroesse    = 70;
        /// <summary>
        /// Width and height of the logo image in the plain notice.
        /// </summary>
        public const double BildGroesse      = 100;
        private const double KnopfSchrift    = 18;
        private const double KnopfInnenabstand = 28;       // Luft zwischen Text und Rand
        /// <summary>
        /// Used both as the lower bound when measuring buttons and as the fixed width of the
        /// notice's OK button.
        /// </summary>
        private const double KnopfMindestbreite = 150;

        /// <summary>
        /// Filled only after a successful load, so a failed load is retried the next time a window
        /// is built.
        /// </summary>
        private static WindowIcon? _cachedIcon;

        /// <summary>
        /// Looks up display texts through the indexer of the localization singleton.
        /// </summary>
        private static string L(string key) => Localization.Loc.Instance[key];

        /// <summary>
        /// Hinweis: [Logo 100×100]  Titel  Meldung   /   [OK]
        /// Bei Informationen ist das Symbol überflüssig – das Programmlogo
        /// tut es auch.
        /// </summary>
        public static Task ShowAsync(Window owner, string message,
            string title = "", MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // Information and None go to the logo notice; Error, Warning, Question and any other
            // value get the glyph dialog.
            if (!(icon == MessageBoxIcon.Information || icon == MessageBoxIcon.None))
                return ShowMitSymbolAsync(owner, message, title, icon);

            // The notice layout wires up its own OK button and focus, so only the message is
            // handed over.
            Window win = BuildHinweis(message);

            return win.ShowDialog(owner);
        }

        /// <summary>
        /// Hinweis mit Symbol (Fehler/Warnung). [Symbol]  Titel  Meldung  /  [OK]
        /// </summary>
        public static Task ShowMitSymbolAsync(Window owner, string message,
            string title, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // BuildMitSymbol returns the window and hands back its still empty button grid through
            // the out parameter; the buttons are added here before the dialog is shown.
            var win = BuildMitSymbol(message, title, icon, out var knoepfe);

            var ok = MakeKnopf(L("Common_Ok"));
            // The single button is both default and cancel, so Enter and Escape both press it and
            // close the window.
            ok.IsDefault = true;
            ok.IsCancel = true;
            knoepfe.Children.Add(ok);
            ok.Click += (_, _) => win.Close();

            // Immer Focus auf OK: Enter schließt, Space drückt den Knopf.
            win.Opened += (_, _) => ok.Focus();
            // The returned task is the dialog's own and completes when the window closes, carrying
            // no answer.
            return win.ShowDialog(owner);
        }

        /// <summary>
        /// Yields true only through the Yes button; No, Escape (which presses No as the cancel
        /// button) or closing the window yield false.
        /// </summary>
        public static Task<bool> ConfirmAsync(Window owner, string message,
            string title = null!, MessageBoxIcon icon = MessageBoxIcon.Warning)
        {
            // Only a missing title (null) is replaced by the localized default; an empty string
            // stays empty.
            title ??= L("Msg_ConfirmTitle");
            var tcs = new TaskCompletionSource<bool>();
            var win = BuildMitSymbol(message, title, icon, out var knoepfe);

            var ja = MakeKnopf(L("Msg_Yes"));
            var nein = MakeKnopf(L("Common_No"));
            ja.IsDefault = true;
            nein.IsCancel = true;
            knoepfe.Children.Add(ja);
            knoepfe.Children.Add(nein);

            // The result is set before Close, so the Closed handler's TrySetResult(false) then
            // finds the task already completed and changes nothing.
            ja.Click += (_, _) => { tcs.TrySetResult(true); win.Close(); };
            nein.Click += (_, _) => { tcs.TrySetResult(false); win.Close(); };
            win.Closed += (_, _) => tcs.TrySetResult(false);

            // The ShowDialog task is not awaited; the caller waits on tcs.Task instead, which
            // carries the answer.
            win.ShowDialog(owner);
            return tcs.Task;
        }

        /// <summary>
        /// Same pattern as ConfirmAsync with OK and Cancel: true only through OK, false through
        /// Cancel, Escape or closing the window.
        /// </summary>
        public static Task<bool> ConfirmOkCancelAsync(Window owner, string message,
            string title = null!, MessageBoxIcon icon = MessageBoxIcon.Error)
        {
            title ??= L("Msg_ConfirmTitle");
            var tcs = new TaskCompletionSource<bool>();
            var win = BuildMitSymbol(message, title, icon, out var knoepfe);

            var ok = MakeKnopf(L("Common_Ok"));
            var abbrechen = MakeKnopf(L("Common_Cancel"));
            ok.IsDefault = true;
            abbrechen.IsCancel = true;
            knoepfe.Children.Add(ok);
            knoepfe.Children.Add(abbrechen);

            ok.Click += (_, _) => { tcs.TrySetResult(true); win.Close(); };
            abbrechen.Click += (_, _) => { tcs.TrySetResult(false); win.Close(); };
            win.Closed += (_, _) => tcs.TrySetResult(false);

            win.ShowDialog(owner);
            return tcs.Task;
        }

        // Wahl zwischen zwei frei gewählten Knöpfen, z. B. [Importieren]
        // [An Map anzeigen]. Schließen des Fensters zählt als „nein“.
        /// <summary>
        /// Wahlmeldung mit genau zwei Antworten – z. B. „[Ja] [Nein]“
        /// oder „[Neu senden] [Erneut versuchen]“.
        /// </summary>
        public static Task<bool> ZweiKnoepfeAsync(Window owner, string message,
            string title, string knopfLinks, string knopfRechts,
            MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // The left button yields false and the right button true; closing the window yields
            // false as well.
            var tcs = new TaskCompletionSource<bool>();
            var win = BuildMitSymbol(message, title, icon, out var knoepfe);

            var links = MakeKnopf(knopfLinks);
            var rechts = MakeKnopf(knopfRechts);
            // The left button is both default and cancel, so Enter and Escape both press it and
            // give false.
            links.IsDefault = true;
            links.IsCancel = true;
            knoepfe.Children.Add(links);
            knoepfe.Children.Add(rechts);
            // The button texts are chosen by the caller, so their measured widths decide between
            // one row and a stacked column.
            KnoepfeAnordnen(knoepfe, knopfLinks, knopfRechts);

            links.Click += (_, _) => { tcs.TrySetResult(false); win.Close(); };
            rechts.Click += (_, _) => { tcs.TrySetResult(true); win.Close(); };
            win.Closed += (_, _) => tcs.TrySetResult(false);

            win.ShowDialog(owner);
            return tcs.Task;
        }

        /// <summary>
        /// Maps the three buttons to Button0, Button1 and Button2 in the given order; closing the
        /// window or Escape yields Closed.
        /// </summary>
        public static Task<MessageBoxChoice> ShowChoiceAsync(Window owner, string message,
            string title, string button0, string button1, string button2,
            MessageBoxIcon icon = MessageBoxIcon.Warning)
        {
            var tcs = new TaskCompletionSource<MessageBoxChoice>();
            var win = BuildMitSymbol(message, title, icon, out var knoepfe);

            var b0 = MakeKnopf(button0);
            var b1 = MakeKnopf(button1);
            var b2 = MakeKnopf(button2);
            // Only Button0 is the default; none of the three is the cancel button, so Escape is
            // caught by the window's KeyDown handler.
            b0.IsDefault = true;
            knoepfe.Children.Add(b0);
            knoepfe.Children.Add(b1);
            knoepfe.Children.Add(b2);
            KnoepfeAnordnen(knoepfe, button0, button1, button2);

            b0.Click += (_, _) => { tcs.TrySetResult(MessageBoxChoice.Button0); win.Close(); };
            b1.Click += (_, _) => { tcs.TrySetResult(MessageBoxChoice.Button1); win.Close(); };
            b2.Click += (_, _) => { tcs.TrySetResult(MessageBoxChoice.Button2); win.Close(); };
            win.Closed += (_, _) => tcs.TrySetResult(MessageBoxChoice.Closed);
            // Escape sets Closed before closing, so the later Closed handler finds the task
            // completed.
            win.KeyDown += (_, e) => { if (e.Key == Avalonia.Input.Key.Escape) { tcs.TrySetResult(MessageBoxChoice.Closed); win.Close(); } };

            win.ShowDialog(owner);
            return tcs.Task;
        }

        // Wahl zwischen frei benannten Knöpfen; Ergebnis ist der Text des
        // gewählten Knopfs, Schließen oder Escape ergibt null.
        public static Task<string?> ChoiceAsync(Window owner, string message,
            string title, string[] choices,
            MessageBoxIcon icon = MessageBoxIcon.Question)
        {
            var tcs = new TaskCompletionSource<string?>();
            var win = BuildMitSymbol(message, title, icon, out var knoepfe);

            // One button per entry, in array order; the foreach variable is new on each pass, so
            // each lambda returns its own text, and duplicate texts return the same string.
            foreach (var choice in choices)
            {
                var knopf = MakeKnopf(choice);
                knopf.Click += (_, _) => { tcs.TrySetResult(choice); win.Close(); };
                knoepfe.Children.Add(knopf);
            }
            // With an empty array no button exists and none becomes default; the task then
            // completes only through closing or Escape, with null.
            if (knoepfe.Children.FirstOrDefault() is Button erster)
                erster.IsDefault = true;
            KnoepfeAnordnen(knoepfe, choices);

            win.Closed += (_, _) => tcs.TrySetResult(null);
            win.KeyDown += (_, e) => { if (e.Key == Avalonia.Input.Key.Escape) { tcs.TrySetResult(null); win.Close(); } };

            win.ShowDialog(owner);
            return tcs.Task;
        }

        // Eingabefeldmeldung analog zu ConfirmAsync, mit [OK] [Abbrechen],
        // Schließen des Fensters = Abbrechen.
        public static Task<string?> PromptAsync(Window owner, string message,
            string title = null!, string initialValue = "")
        {
            title ??= L("Msg_PromptTitle");
            var tcs = new TaskCompletionSource<string?>();
            // This field is handed to BuildMitSymbol as the extra control, which places it below
            // the message inside the scroll area.
            var eingabe = new TextBox
            {
                Text = initialValue,
                FontSize = KnopfSchrift,
                Margin = new Avalonia.Thickness(0, 10, 0, 0),
                MinWidth = MeldungMaxBreite,
                Background = new SolidColorBrush(Color.Parse("#181818")),
                Foreground = Brushes.White,
                CaretBrush = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.Parse("#606060")),
                BorderThickness = new Avalonia.Thickness(1),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                TextAlignment = Avalonia.Media.TextAlignment.Left,
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            };
            // MessageBoxIcon.None makes MakeSymbol return null, so the prompt shows no glyph.
            var win = BuildMitSymbol(message, title, MessageBoxIcon.None, out var knoepfe, eingabe);

            // Shared by the OK button and Return in the field; for example "  abc " gives "abc",
            // while "   " trims to empty and gives null.
            void Bestaetigen()
            {
                var val = eingabe.Text?.Trim();
                // Leer = null (Aufrufer behandelt beides wie Abbruch).
                tcs.TrySetResult(string.IsNullOrEmpty(val) ? null : val);
                win.Close();
            }

            var ok = MakeKnopf(L("Common_Ok"));
            var abbrechen = MakeKnopf(L("Common_Cancel"));
            ok.IsDefault = true;
            abbrechen.IsCancel = true;
            knoepfe.Children.Add(ok);
            knoepfe.Children.Add(abbrechen);

            ok.Click += (_, _) => Bestaetigen();
            abbrechen.Click += (_, _) => { tcs.TrySetResult((string?)null); win.Close(); };
            // Eingabefeld bekommt sofort den Focus, Text vorausgewählt.
            win.Opened += (_, _) => { eingabe.Focus(); eingabe.SelectAll(); };
            win.Closed += (_, _) => tcs.TrySetResult((string?)null);
            // The field handles Return and Escape itself and marks the key handled, so the event
            // stops routing further.
            eingabe.KeyDown += (_, e) =>
            {
                if (e.Key == Avalonia.Input.Key.Return) { Bestaetigen(); e.Handled = true; }
                else if (e.Key == Avalonia.Input.Key.Escape) { tcs.TrySetResult((string?)null); win.Close(); e.Handled = true; }
            };

            win.ShowDialog(owner);
            return tcs.Task;
        }

        // ----- Aufbau -----

        private static Window BuildHinweis(string message)
        {
            // Read once per build; it picks both the logo file and the caption text key.
            var freeEdition = MainWindowViewModel.IsFreeEdition;
            // Rows are brand line, caption, a 20 px gap, the message, a 30 px gap and a 50 px
            // button row; the single column is fixed at 600 px, formatted with the invariant
            // culture so a fractional value would keep the decimal point.
            var inhalt = new Grid
            {
                Margin = new Avalonia.Thickness(Rand),
                RowDefinitions = new RowDefinitions("Auto,Auto,20,*,30,50"),
                ColumnDefinitions = new ColumnDefinitions(HinweisSpalte.ToString(CultureInfo.InvariantCulture)),
            };
            // FREE-Logo (FreeEdition.png) bzw. map.png rechts oben neben
            // Titel und Unterzeile.
            var logo = LadeBild(freeEdition ? "FreeEdition.png" : "map.png");
            // If the asset cannot be loaded, the notice is shown without a logo.
            if (logo != null)
            {
                var logoBild = new Avalonia.Controls.Image
                {
                    Source = logo,
                    Width = BildGroesse,
                    Height = BildGroesse,
                    Margin = new Avalonia.Thickness(0, 0, 10, 0),
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                };
                // Spanning rows 0 to 2 and aligned right, the logo sits beside the brand line and
                // caption instead of pushing them down.
                Grid.SetRowSpan(logoBild, 3);
                inhalt.Children.Add(logoBild);
            }
            var titel = MakeTitel();
            inhalt.Children.Add(titel);

            // Zweite Zeile in Weiß unter dem Haupttitel.
            var unterzeile = new TextBlock
            {
                Text = L(freeEdition ? "Title_FreeEdition" : "Common_ProEdition"),
                Foreground = Brushes.White,
                FontWeight = Avalonia.Media.FontWeight.SemiBold,
                FontSize = 24,
            };
            Grid.SetRow(unterzeile, 1);
            inhalt.Children.Add(unterzeile);

            var text = new SelectableTextBlock
            {
                Text = message,
                Foreground = Brushes.White,
                FontWeight = Avalonia.Media.FontWeight.SemiBold,
                FontSize = 16,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            };
            // Scrollbereich für die Meldung, höchstens 400 Px hoch.
            var textBereich = new ScrollViewer
            {
                Content = text,
                MaxHeight = 400,
                HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            };
            Grid.SetRow(textBereich, 3);
            inhalt.Children.Add(textBereich);

            // OK ganz unten, rechtsbündig.
            var ok = MakeKnopf(L("Common_Ok"));
            // The notice does not run KnoepfeAnordnen, so its single button gets the minimum width
            // directly.
            ok.Width = KnopfMindestbreite;
            ok.IsDefault = true;
            ok.IsCancel = true;
            var knopfReihe = new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Bottom,
            };
            knopfReihe.Children.Add(ok);
            Grid.SetRow(knopfReihe, 5);
            inhalt.Children.Add(knopfReihe);

            // 664 is the 600 px column plus twice the 30 px margin plus twice the 2 px border from
            // MakeRahmen; SizeToContent.Height lets only the height follow the content.
            var win = MakeRahmen(inhalt, SizeToContent.Height, 664);

            // Attached after MakeRahmen because the handler needs the finished window.
            ok.Click += (_, _) => win.Close();
            win.Opened += (_, _) => ok.Focus();
            return win;
        }

        /// <summary>
        /// The optional extra control is placed under the message in the same scroll area; the
        /// empty button grid goes back to the caller, who must fill it.
        /// </summary>
        private static Window BuildMitSymbol(string message, string title,
            MessageBoxIcon icon, out UniformGrid knoepfe, Control zusatz = null!)
        {
            // Rows are brand line, caption, the message area taking the remaining space, and the
            // button grid; without column definitions there is one column.
            var inhalt = new Grid
            {
                Margin = new Avalonia.Thickness(Rand),
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
            };

            // Der Titel lässt rechts Platz für das Symbol (das Symbol sitzt
            // rechts oben). Der Text wird im Zweifel umbrochen.
            var titel = MakeTitel();
            // The 120 px right margin leaves room for the 70 px glyph in the top right.
            titel.Margin = new Avalonia.Thickness(0, 0, 120, 0);
            inhalt.Children.Add(titel);

            var titelText = new TextBlock
            {
                Text = title,
                Foreground = Brushes.White,
                FontWeight = Avalonia.Media.FontWeight.SemiBold,
                FontSize = 24,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                MaxWidth = MeldungMaxBreite,
            };
            // The caption wraps and is capped at 500 px, so long titles grow downward.
            Grid.SetRow(titelText, 1);
            inhalt.Children.Add(titelText);

            // Symbol rechts oben neben Titel und Überschrift.
            var symbol = MakeSymbol(icon);
            // No glyph exists for None; otherwise it spans the brand and caption rows and is
            // aligned top right by MakeSymbol.
            if (symbol != null)
            {
                Grid.SetRowSpan(symbol, 2);
                inhalt.Children.Add(symbol);
            }

            var text = new SelectableTextBlock
            {
                Text = message,
                Foreground = Brushes.White,
                FontSize = KnopfSchrift,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                MaxWidth = MeldungMaxBreite,
                Padding = new Avalonia.Thickness(0, 10, 10, 0),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            };
            // Message and extra control share one panel so they scroll together.
            var zeilen = new StackPanel();
            zeilen.Children.Add(text);
            if (zusatz != null)
                zeilen.Children.Add(zusatz);

            // Bei langem Text bekommt das Fenster eine Bildlaufleiste, statt zu
            // wachsen.
            var scroll = new ScrollViewer
            {
                Content = zeilen,
                MaxHeight = MeldungMaxBreite,
                HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            };
            Grid.SetRow(scroll, 2);
            inhalt.Children.Add(scroll);

            // Knopfreihe rechtsbündig unter der Meldung.
            knoepfe = new UniformGrid
            {
                Rows = 1,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                Margin = new Avalonia.Thickness(0, 40, 0, 5),
            };
            Grid.SetRow(knoepfe, 3);
            inhalt.Children.Add(knoepfe);

            return MakeRahmen(inhalt);
        }

        /// <summary>
        /// A new TextBlock on each call, since a control can have only one parent and both layouts
        /// add one.
        /// </summary>
        private static TextBlock MakeTitel()
        {
            return new TextBlock
            {
                Text = "Dorsatia",
                Foreground = Brushes.Orange,
                FontWeight = Avalonia.Media.FontWeight.ExtraBold,
                FontSize = 48,
            };
        }

        /// <summary>
        /// Legt die Knopfreihe über die gemessene Breite an: passen alle
        /// Texte nebeneinander (mit Rand und mindestens 150 Px je Knopf),
        /// liegen sie in einer Reihe rechtsbündig, sonst untereinander
        /// mit gleicher Breite.
        /// </summary>
        private static void KnoepfeAnordnen(UniformGrid knoepfe, params string[] texte)
        {
            // System-Sans-Serif statt „Arial, sans-serif“ (das gibt's nicht
            // auf macOS) — sonst misst die Breite immer falsch.
            var schrift = new Typeface(FontFamily.Default);
            // summe collects the total row width and max the widest single button.
            double summe = 0, max = 0;
            foreach (var t in texte)
            {
                var ft = new FormattedText(
                    t ?? string.Empty, CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, schrift,
                    KnopfSchrift, Brushes.White);
                // For example, a text measuring 80 px gives max(150, 108) = 150, and one measuring
                // 200 px gives 228.
                double breite = Math.Max(KnopfMindestbreite, ft.Width + KnopfInnenabstand);
                // The added 2 matches the 1 px left and right margin that MakeKnopf gives each
                // button.
                summe += breite + 2;          // 1px Knopf-Rand je Seite
                max = Math.Max(max, breite);
            }

            // Three texts of 150 px each sum to 3 × 152 = 456 and stay in one row; if one is 228
            // px the sum is 152 + 152 + 230 = 534 and the buttons are stacked.
            if (summe <= MeldungMaxBreite)
            {
                knoepfe.Rows = 1;
                // Columns = 0 lets the grid derive the column count from the number of buttons.
                knoepfe.Columns = 0;
                knoepfe.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
            }
            else
            {
                // One column with the row count derived from the children stacks the buttons, and
                // Stretch plus the buttons' own Stretch gives them equal width.
                knoepfe.Rows = 0;
                knoepfe.Columns = 1;
                knoepfe.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
                // The stack is as wide as the widest button, capped at 500; in the 534 example
                // that is 228 px.
                knoepfe.Width = Math.Min(MeldungMaxBreite, max);
                // The vertical margins separate stacked buttons that would otherwise touch.
                foreach (var child in knoepfe.Children)
                    if (child is Control ctl) ctl.Margin = new Avalonia.Thickness(1, 3, 1, 3);
            }
        }

        // Optik kommt über die Stilklasse „dialog-footer“.
        private static Button MakeKnopf(string text) => new Button
        {
            Content = text,
            Margin = new Avalonia.Thickness(1, 0, 1, 0),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
            Classes = { "dialog-footer" },
        };

        /// <summary>
        /// Maps each icon value to a glyph and a color in the named font; None and any unlisted
        /// value map to empty strings.
        /// </summary>
        private static Control? MakeSymbol(MessageBoxIcon icon)
        {
            var (codepunkt, farbe) = icon switch
            {
                MessageBoxIcon.Error       => ("\uEA39", "#E81123"),
                MessageBoxIcon.Warning     => ("\uE7BA", "#FFB900"),
                MessageBoxIcon.Information => ("\uE946", "#0078D4"),
                MessageBoxIcon.Question    => ("\uE9CE", "#0078D4"),
                _                          => ("",        "")
            };
            // An empty glyph means no symbol, which BuildMitSymbol handles by adding nothing.
            if (codepunkt.Length == 0)
                return null;

            // The 64 pt glyph is centred in a 70 px square and slightly transparent.
            return new TextBlock
            {
                Text = codepunkt,
                FontFamily = new Avalonia.Media.FontFamily("Segoe MDL2 Assets"),
                FontSize = 64,
                Width = SymbolGroesse,
                Height = SymbolGroesse,
                Foreground = new SolidColorBrush(Color.Parse(farbe)),
                Opacity = 0.85,
                TextAlignment = Avalonia.Media.TextAlignment.Center,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                Margin = new Avalonia.Thickness(0, 12, 0, 0),
            };
        }

        /// <summary>
        /// By default the window sizes to its content in both directions; a given width fixes the
        /// width instead.
        /// </summary>
        private static Window MakeRahmen(Control inhalt,
            SizeToContent groesse = SizeToContent.WidthAndHeight,
            double? breite = null)
        {
            // The gray border and dark background form the visible frame, since the window itself
            // is transparent and has no system decorations.
            var rahmen = new Border
            {
                BorderBrush = new SolidColorBrush(Color.Parse("#808080")),
                BorderThickness = new Avalonia.Thickness(2),
                Background = new SolidColorBrush(Color.Parse("#303030")),
                Child = inhalt,
            };
            // Fenster ohne Titelleiste lässt sich am Rahmen verschieben.
            WindowDrag.SetEnable(rahmen, true);

            // Dialoge folgen der Oberflächenskalierung des Hauptfensters.
            var scale = UiScaleProvider.Instance.Scale;
            Control content = rahmen;
            // Wrapping is skipped for a non-positive scale or one within 0.001 of 1; a scale of
            // 1.25, for example, enlarges the whole frame by 25 % on both axes through the layout
            // transform.
            if (scale > 0 && Math.Abs(scale - 1.0) > 0.001)
            {
                var wrapper = new LayoutTransformControl
                {
                    Child = rahmen,
                    LayoutTransform = new ScaleTransform(scale, scale),
                };
                content = wrapper;
            }

            // The window has no title bar, cannot be resized, stays out of the taskbar and opens
            // centred on its owner.
            var win = new Window
            {
                Title = "Dorsatia",
                SystemDecorations = SystemDecorations.None,
                SizeToContent = groesse,
                CanResize = false,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Background = Brushes.Transparent,
                Content = content,
                Icon = TryLoadAppIcon(),
            };
            // Only BuildHinweis passes a width; the glyph dialogs keep full content sizing.
            if (breite is not null)
                win.Width = breite.Value;
            return win;
        }

        /// <summary>
        /// Opens a file from the app's Assets folder as an avares resource; any exception is
        /// written to the trace output and turns into null, and nothing is cached, so each notice
        /// loads the image again.
        /// </summary>
        private static Avalonia.Media.Imaging.Bitmap? LadeBild(string datei)
        {
            try
            {
                using var stream = Avalonia.Platform.AssetLoader.Open(
                    new Uri($"avares://DorsaTia.App/Assets/{datei}"));
                return new Avalonia.Media.Imaging.Bitmap(stream);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MessageBox: {datei} nicht ladbar: {ex.Message}");
                return null;
            }
        }

        private static WindowIcon? TryLoadAppIcon()
        {
            // Returns the icon from an earlier successful load without opening the asset again.
            if (_cachedIcon != null) return _cachedIcon;
            try
            {
                using var stream = Avalonia.Platform.AssetLoader.Open(
                    new Uri("avares://DorsaTia.App/Assets/Logo-DorsaTia.png"));
                // The cache is set only here, after the bitmap has been created, so an exception
                // leaves it empty.
                _cachedIcon = new WindowIcon(new Avalonia.Media.Imaging.Bitmap(stream));
                return _cachedIcon;
            }
            catch (Exception ex)
            {
                // A failure yields a window without an icon instead of stopping the dialog.
                Trace.WriteLine($"MessageBox icon load failed: {ex.Message}");
                return null;
            }
        }
    }
}
