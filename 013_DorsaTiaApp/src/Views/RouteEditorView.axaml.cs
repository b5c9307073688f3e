/*
 * Lets the user reorder route points in a list by dragging rows. A left press on a row that is not
 * inside a text box records the row's point and the press position. Moving beyond a small
 * threshold starts a drag-drop that carries the point under a private data format. While the drag
 * is over the list, an insertion line is drawn at the top or bottom edge of the row under the
 * pointer, and near the list edges a timer scrolls the list step by step. On drop,
 * RoutenpunktZiehen computes the new index and the view model moves the point.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorsaTia.App.Converters;
using DorsaTia.App.ViewModels.RouteEditor;

namespace DorsaTia.App.Views;

public partial class RouteEditorView : UserControl
{
    /// <summary>
    /// Data format key for the dragged point; DragOver and Drop ignore any drag that lacks it, so
    /// other drag payloads are never accepted as route points.
    /// </summary>
    private const string FormatRoutenpunkt = "DorsaTia.EditGpxRoutePointViewModel";
    /// <summary>
    /// Per-axis travel that must be exceeded before a press becomes a drag: moving 3 right and 4
    /// down stays a click, while 5 along either axis starts the drag.
    /// </summary>
    private const double MindestZiehweg = 4;
    /// <summary>
    /// Distance moved by each edge-scroll step in RolleWennFaellig, in list units.
    /// </summary>
    private const double ZeilenHoehe = 80;

    private readonly ListBox? _liste;
    private readonly Canvas? _ziehHilfen;
    private readonly Grid? _einfuegelinie;
    /// <summary>
    /// Ticks every 40 ms while edge scrolling is active; each tick only asks RolleWennFaellig,
    /// which checks _rollTakt, so actual steps can come slower than the ticks.
    /// </summary>
    private readonly DispatcherTimer _rollUhr = new() { Interval = TimeSpan.FromMilliseconds(40) };

    /// <summary>
    /// Drag candidate: set together on press and cleared together on release, when a move arrives
    /// without the left button, or when the drag starts.
    /// </summary>
    private Point? _ziehStart;
    private EditGpxRoutePointViewModel? _ziehPunkt;
    /// <summary>
    /// Negative scrolls up, positive scrolls down, and zero means no edge scrolling.
    /// </summary>
    private int _rollRichtung;
    private Point _rollPunkt;
    /// <summary>
    /// Minimum time between two scroll steps, recomputed on every DragOver from speed and dwell
    /// time.
    /// </summary>
    private TimeSpan _rollTakt;
    private DateTime _letzterRollSchritt = DateTime.MinValue;
    /// <summary>
    /// Time the pointer entered an edge strip; MinValue means it is currently outside both strips.
    /// </summary>
    private DateTime _randEintritt = DateTime.MinValue;

    public RouteEditorView()
    {
        InitializeComponent();
        _liste = this.FindControl<ListBox>("ListeRoutenpunkte");
        _ziehHilfen = this.FindControl<Canvas>("ZiehHilfen");
        _einfuegelinie = this.FindControl<Grid>("Einfuegelinie");
        _rollUhr.Tick += (_, _) => RolleWennFaellig();

        if (_liste != null)
        {
            // Tunnel routing lets the view see presses and moves before the rows and their child
            // controls handle them.
            _liste.AddHandler(InputElement.PointerPressedEvent, OnRoutenpunktePointerPressed, RoutingStrategies.Tunnel);
            _liste.AddHandler(InputElement.PointerMovedEvent, OnRoutenpunktePointerMoved, RoutingStrategies.Tunnel);
            _liste.AddHandler(InputElement.PointerReleasedEvent, OnRoutenpunktePointerReleased, RoutingStrategies.Tunnel);
        }
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>Merkt den Routenpunkt unter der Maus, der Ziehversuch wird erst bei der Bewegung entschieden.</summary>
    private void OnRoutenpunktePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Cleared first so that every early return leaves no stale drag candidate behind.
        _ziehStart = null;
        _ziehPunkt = null;
        if (_liste == null)
        {
            return;
        }

        if (!e.GetCurrentPoint(_liste).Properties.IsLeftButtonPressed)
        {
            return;
        }

        if (e.Source is not Visual quelle)
        {
            return;
        }

        // Presses inside a text box are left for editing, so selecting text with the mouse never
        // starts a drag.
        if (quelle.FindAncestorOfType<TextBox>(true) != null)
        {
            return;
        }

        if (quelle.FindAncestorOfType<ListBoxItem>(true)?.DataContext is not EditGpxRoutePointViewModel punkt)
        {
            return;
        }

        _ziehPunkt = punkt;
        // Stored in list coordinates, the same space in which later move positions are compared.
        _ziehStart = e.GetPosition(_liste);
    }

    private void OnRoutenpunktePointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _ziehStart = null;
        _ziehPunkt = null;
    }

    /// <summary>
    /// Startet den Drag ab einer bestimmten Bewegung.
    /// </summary>
    private async void OnRoutenpunktePointerMoved(object? sender, PointerEventArgs e)
    {
        try
        {
            if (_liste == null || _ziehStart == null || _ziehPunkt == null)
            {
                return;
            }

            // If the left button is no longer down, the candidate is dropped instead of starting a
            // drag.
            if (!e.GetCurrentPoint(_liste).Properties.IsLeftButtonPressed)
            {
                _ziehStart = null;
                _ziehPunkt = null;
                return;
            }

            var position = e.GetPosition(_liste);
            if (Math.Abs(position.X - _ziehStart.Value.X) <= MindestZiehweg
                && Math.Abs(position.Y - _ziehStart.Value.Y) <= MindestZiehweg)
            {
                return;
            }

            // The candidate is copied and cleared before awaiting, so moves during the drag return
            // at the first check instead of starting a second drag.
            var punkt = _ziehPunkt;
            _ziehStart = null;
            _ziehPunkt = null;

            var data = new DataObject();
            data.Set(FormatRoutenpunkt, punkt);
            try
            {
                // Completes only when the drag ends; the finally block then hides the insertion
                // line and stops scrolling, whatever the outcome.
                await DragDrop.DoDragDrop(e, data, DragDropEffects.Copy | DragDropEffects.Move);
            }
            catch (Exception ex)
            {
                DorsaTia.App.Services.DebugLog.Write(
                    $"RouteEditorView: Ziehen eines Routenpunkts fehlgeschlagen: {ex}");
            }
            finally
            {
                BeendeZiehhilfen();
            }
        }
        catch (Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write($"RouteEditorView.OnRoutenpunktePointerMoved fehlgeschlagen: {ex}");
        }
    }

    private void OnRoutenpunkteDragOver(object? sender, DragEventArgs e)
    {
        try
        {
            if (_liste == null || !e.Data.Contains(FormatRoutenpunkt))
            {
                return;
            }

            // Move is the only effect offered back to the drag source for this format.
            e.DragEffects = DragDropEffects.Move;
            e.Handled = true;
            // Kept in a field so timer-driven scroll steps can redraw the insertion line without
            // waiting for a new DragOver.
            _rollPunkt = e.GetPosition(_liste);
            PruefeRandstreifen();
            AktualisiereEinfuegelinie(_rollPunkt);
        }
        catch (Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write($"RouteEditorView.OnRoutenpunkteDragOver fehlgeschlagen: {ex}");
        }
    }

    private void OnRoutenpunkteDragLeave(object? sender, DragEventArgs e)
    {
        BeendeZiehhilfen();
    }

    private void OnRoutenpunkteDrop(object? sender, DragEventArgs e)
    {
        try
        {
            // Helpers are removed first so they also disappear when the drop is rejected below.
            BeendeZiehhilfen();
            if (_liste == null || !e.Data.Contains(FormatRoutenpunkt))
            {
                return;
            }

            if (e.Data.Get(FormatRoutenpunkt) is not EditGpxRoutePointViewModel punkt)
            {
                return;
            }

            if (DataContext is not RouteEditorViewModel model || model.Route == null)
            {
                return;
            }

            var punkte = model.Route.RoutePoints;
            var quellindex = punkte.IndexOf(punkt);
            // The dragged point is not in the current route, so the drop reports no effect and
            // nothing moves.
            if (quellindex < 0)
            {
                e.DragEffects = DragDropEffects.None;
                return;
            }

            // The second value is true when the pointer is in the upper half of the row, and it is
            // passed on unchanged to BerechneZielIndex.
            var (unterMaus, weitUnten) = ZeileUnterMaus(e.GetPosition(_liste));
            // Stays -1 when no realized row is under the pointer, for example below the last row,
            // and BerechneZielIndex receives that case.
            var zielIndex = -1;
            if (unterMaus != null)
            {
                var zielpunkt = unterMaus.DataContext as EditGpxRoutePointViewModel;
                zielIndex = zielpunkt != null ? punkte.IndexOf(zielpunkt) : -1;
                // A row whose item is not found in the route aborts the drop without moving
                // anything.
                if (zielIndex < 0)
                {
                    return;
                }
            }

            var neuerIndex = RoutenpunktZiehen.BerechneZielIndex(quellindex, zielIndex, weitUnten, punkte.Count);
            // Dropping a point onto its own position leaves the route unchanged.
            if (neuerIndex == quellindex)
            {
                return;
            }

            e.DragEffects = DragDropEffects.Move;
            e.Handled = true;
            model.VerschiebeRoutenpunkt(punkt, neuerIndex);
        }
        catch (Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write($"RouteEditorView.OnRoutenpunkteDrop fehlgeschlagen: {ex}");
        }
    }

    /// <summary>
    /// Liefert die Zeile unter der Mausposition (in Listenkoordinaten) und ob die Maus in der
    /// oberen Hälfte der Zeile steht.
    /// </summary>
    private (ListBoxItem? Element, bool Oben) ZeileUnterMaus(Point punktInListe)
    {
        if (_liste == null)
        {
            return (null, false);
        }

        // Only realized rows are tested, by vertical range alone with the top edge included and
        // the bottom excluded; a row at top 160 with height 80 covers Y 160 up to below 240, Y 190
        // counts as upper half (30 < 40) and Y 210 as lower.
        foreach (var container in _liste.GetRealizedContainers())
        {
            if (container is not ListBoxItem zeile)
            {
                continue;
            }

            // Top-left of the row in list coordinates; rows that cannot be translated are skipped.
            var obenZeile = zeile.TranslatePoint(new Point(0, 0), _liste);
            if (obenZeile == null)
            {
                continue;
            }

            var oben = obenZeile.Value.Y;
            var hoehe = zeile.Bounds.Height;
            if (punktInListe.Y < oben || punktInListe.Y >= oben + hoehe)
            {
                continue;
            }

            return (zeile, punktInListe.Y - oben < hoehe / 2);
        }

        return (null, false);
    }

    /// <summary>Zeigt die Einfügelinie an der Kante der Zielzeile an, auf der der Routenpunkt landen würde.</summary>
    private void AktualisiereEinfuegelinie(Point punktInListe)
    {
        var (zeile, oben) = ZeileUnterMaus(punktInListe);
        if (zeile == null)
        {
            VersteckeEinfuegelinie();
            return;
        }

        ZeigeEinfuegelinie(zeile, oben);
    }

    private void ZeigeEinfuegelinie(ListBoxItem zeile, bool oben)
    {
        if (_ziehHilfen == null || _einfuegelinie == null)
        {
            return;
        }

        // Chooses the row's top edge for the upper half and its bottom edge otherwise, mapped into
        // the overlay canvas where the line is placed.
        var kante = zeile.TranslatePoint(new Point(0, oben ? 0 : zeile.Bounds.Height), _ziehHilfen);
        if (kante == null)
        {
            VersteckeEinfuegelinie();
            return;
        }

        _einfuegelinie.Width = zeile.Bounds.Width;
        Canvas.SetLeft(_einfuegelinie, kante.Value.X);
        Canvas.SetTop(_einfuegelinie, kante.Value.Y - 3);
        _einfuegelinie.IsVisible = true;
    }

    private void VersteckeEinfuegelinie()
    {
        if (_einfuegelinie != null)
        {
            _einfuegelinie.IsVisible = false;
        }
    }

    private void BeendeZiehhilfen()
    {
        VersteckeEinfuegelinie();
        HalteBildlauf();
    }

    /// <summary>
    /// Rollt die Liste weich, wenn die Maus in die Randstreifen am oberen oder unteren Rand greift.
    /// </summary>
    private void PruefeRandstreifen()
    {
        // Without a scroll viewer there is nothing to scroll, so any running scroll is stopped.
        if (_liste is not { Scroll: ScrollViewer scroller })
        {
            HalteBildlauf();
            return;
        }

        // Largest possible offset, e.g. extent 1200 minus viewport 500 gives 700; zero or less
        // means the content fits and no edge scrolling is needed.
        var ruecklauf = scroller.Extent.Height - scroller.Viewport.Height;
        if (ruecklauf <= 0)
        {
            HalteBildlauf();
            return;
        }

        // Converted into the scroll viewer's space because the strips are measured against its
        // bounds; the list position is used if translation fails.
        var inScroller = _liste.TranslatePoint(_rollPunkt, scroller) ?? _rollPunkt;
        RoutenpunktZiehen.BestimmeRandlauf(
            inScroller.Y, scroller.Bounds.Height, scroller.Offset.Y, ruecklauf, out var richtung, out var geschwindigkeit);

        if (richtung == 0)
        {
            HalteBildlauf();
            return;
        }

        // Set only on the first entry into a strip and reset by HalteBildlauf, so the dwell time
        // grows while the pointer stays at the edge and feeds TaktInMillisekunden.
        if (_randEintritt == DateTime.MinValue)
        {
            _randEintritt = DateTime.UtcNow;
        }

        _rollRichtung = richtung;
        _rollTakt = TimeSpan.FromMilliseconds(RoutenpunktZiehen.TaktInMillisekunden(
            geschwindigkeit, (DateTime.UtcNow - _randEintritt).TotalSeconds));
        // One immediate attempt so scrolling does not wait for the first timer tick.
        RolleWennFaellig();
        if (!_rollUhr.IsEnabled)
        {
            _rollUhr.Start();
        }
    }

    private void RolleWennFaellig()
    {
        try
        {
            if (_rollRichtung == 0 || _liste is not { Scroll: ScrollViewer scroller })
            {
                return;
            }

            // Throttles steps to at most one per _rollTakt; after HalteBildlauf the last-step time
            // is MinValue, so the first step always runs at once.
            if (DateTime.UtcNow - _letzterRollSchritt < _rollTakt)
            {
                return;
            }

            var ruecklauf = scroller.Extent.Height - scroller.Viewport.Height;
            var stand = scroller.Offset.Y;
            // Reaching either end stops scrolling, which also stops the timer.
            if (_rollRichtung < 0 && stand <= 0)
            {
                HalteBildlauf();
                return;
            }

            if (_rollRichtung > 0 && stand >= ruecklauf)
            {
                HalteBildlauf();
                return;
            }

            // Clamped to the range 0 to ruecklauf; at offset 650 scrolling down with ruecklauf
            // 700, the result is 700, not 730.
            var ziel = Math.Clamp(stand + _rollRichtung * ZeilenHoehe, 0, Math.Max(0, ruecklauf));
            scroller.Offset = new Vector(scroller.Offset.X, ziel);
            _letzterRollSchritt = DateTime.UtcNow;

            // Forces layout so that row positions and newly realized rows are current before the
            // insertion line is redrawn.
            _liste.UpdateLayout();
            AktualisiereEinfuegelinie(_rollPunkt);
        }
        catch (Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write($"RouteEditorView.RolleWennFaellig fehlgeschlagen: {ex}");
            HalteBildlauf();
        }
    }

    /// <summary>
    /// Resets direction and both timestamps, so the next edge entry starts its dwell time from zero
    /// and its first step runs immediately.
    /// </summary>
    private void HalteBildlauf()
    {
        if (_rollUhr.IsEnabled)
        {
            _rollUhr.Stop();
        }

        _rollRichtung = 0;
        _letzterRollSchritt = DateTime.MinValue;
        _randEintritt = DateTime.MinValue;
    }

    /// <summary>
    /// Builds a horizontal pair: a Segoe MDL2 Assets glyph, coloured by a converter from the bound
    /// Key, and the bound Value as white text; the data context must expose Key and Value.
    /// </summary>
    private static Control BaueFormpunktOption()
    {
        var symbol = new TextBlock
        {
            Text = "\uEB49",
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = 24,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 0, 0),
        };
        symbol.Bind(TextBlock.ForegroundProperty, new Binding("Key") { Converter = ShapingPointOptionColorConverter.Instance });

        var wert = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Brushes.WhiteSmoke,
        };
        wert.Bind(TextBlock.TextProperty, new Binding("Value"));

        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { symbol, wert },
        };
    }

    /// <summary>
    /// Returns a vertically centred white-smoke text block bound to the given binding.
    /// </summary>
    private static Control BaueTextzelle(IBinding text)
    {
        var zelle = new TextBlock
        {
            Foreground = Brushes.WhiteSmoke,
            VerticalAlignment = VerticalAlignment.Center,
        };
        zelle.Bind(TextBlock.TextProperty, text);
        return zelle;
    }
}
