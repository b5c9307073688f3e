/*
 * A drawing surface control that collects freehand strokes from left-button pointer input and
 * paints them. Press, move and release drive one of three modes: starting and extending a stroke,
 * deleting whole strokes under the pointer, or cutting the touched points out of strokes so they
 * split into pieces. The stroke list is the shared state. Pointer capture, taken on press, ties a
 * gesture together, since moves and release are only handled while the surface holds it. Edits go
 * through Fertig, which repaints and raises StricheGeaendert; a drawn stroke reports only on
 * release.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace DorsaTia.App.Controls;

/// <summary>
/// Zeichenfläche für freihändige Striche in wählbarer Farbe/Breite/‑Höhe, mit einem Strich‑
/// radierer, einem Punktradierer sowie einem Leuchtstift (halbtransparent gemalt).
/// </summary>
public partial class Zeichenflaeche: Control
{
    /// <summary>
    /// Only Hintergrund is marked AffectsRender; the pen properties need no repaint because each
    /// stroke copies them when it starts.
    /// </summary>
    static Zeichenflaeche()
    {
        HintergrundProperty = AvaloniaProperty.Register<Zeichenflaeche, IBrush?>(nameof(Hintergrund));
        ModusProperty = AvaloniaProperty.Register<Zeichenflaeche, Zeichenmodus>(nameof(Modus), Zeichenmodus.Zeichnen);
        StiftfarbeProperty = AvaloniaProperty.Register<Zeichenflaeche, Color>(nameof(Stiftfarbe), Colors.Black);
        StiftbreiteProperty = AvaloniaProperty.Register<Zeichenflaeche, double>(nameof(Stiftbreite), 15);
        StifthoeheProperty = AvaloniaProperty.Register<Zeichenflaeche, double>(nameof(Stifthoehe), 15);
        IstLeuchtstiftProperty = AvaloniaProperty.Register<Zeichenflaeche, bool>(nameof(IstLeuchtstift));

        AffectsRender<Zeichenflaeche>(HintergrundProperty);
    }

    public Zeichenflaeche()
    {
        _striche = new List<Zeichenstrich>();
        Cursor = new Cursor(StandardCursorType.Cross);
    }

    public IBrush? Hintergrund
    {
        get => GetValue(HintergrundProperty);
        set => SetValue(HintergrundProperty, value);
    }

    /// <summary>Aktuell aktive Maus‑Aktion; Zeichnen, Strich‑ oder Punktradierer.</summary>
    public Zeichenmodus Modus
    {
        get => GetValue(ModusProperty);
        set => SetValue(ModusProperty, value);
    }

    public Color Stiftfarbe
    {
        get => GetValue(StiftfarbeProperty);
        set => SetValue(StiftfarbeProperty, value);
    }

    public double Stiftbreite
    {
        get => GetValue(StiftbreiteProperty);
        set => SetValue(StiftbreiteProperty, value);
    }

    public double Stifthoehe
    {
        get => GetValue(StifthoeheProperty);
        set => SetValue(StifthoeheProperty, value);
    }

    public bool IstLeuchtstift
    {
        get => GetValue(IstLeuchtstiftProperty);
        set => SetValue(IstLeuchtstiftProperty, value);
    }

    /// <summary>Alle gezeichneten Striche; als schreibgeschützte Ansicht.</summary>
    public IReadOnlyList<Zeichenstrich> Striche => _striche;

    /// <summary>Wird nach jeder Änderung der Striche ausgelöst.</summary>
    public event EventHandler? StricheGeaendert;

    /// <summary>Entfernt alle Striche.</summary>
    public void Leeren()
    {
        // Returning early on an empty list keeps StricheGeaendert from firing when nothing
        // changed.
        if (_striche.Count == 0) return;
        _striche.Clear();
        Fertig();
    }

    /// <summary>Nimmt den zuletzt gezeichneten Strich zurück.</summary>
    public void Zuruecknehmen()
    {
        if (_striche.Count == 0) return;
        // Removes the last list entry; after a point-eraser split, that is only the last piece of
        // the split stroke.
        _striche.RemoveAt(_striche.Count - 1);
        Fertig();
    }

    #region Mausbedienung

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        // Other buttons take no capture, so the following moves and release are ignored as well.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;

        var punkt = e.GetPosition(this);
        // Capture keeps moves and release routed here even outside the bounds, and serves as the
        // "gesture active" flag checked in the other pointer handlers.
        e.Pointer.Capture(this);
        e.Handled = true;

        switch (Modus)
        {
            case Zeichenmodus.Zeichnen:
                // The stroke is added to the list right away so it is painted while it is being
                // drawn; StricheGeaendert waits until release.
                _laufend = new Zeichenstrich(Stiftfarbe, Stiftbreite, Stifthoehe, IstLeuchtstift);
                _laufend.Punkte.Add(punkt);
                _striche.Add(_laufend);
                InvalidateVisual();
                break;

            // Erasers also act on the press point, so a single click erases without moving.
            case Zeichenmodus.StrichRadierer:
                StrichWegnehmen(punkt);
                break;

            case Zeichenmodus.PunktRadierer:
                PunktWegnehmen(punkt);
                break;
        }
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);

        // Bewegungen werden nur verfolgt, solange die Fläche den Zeiger eingefangen hat.
        if (!Equals(e.Pointer.Captured, this)) return;

        var punkt = e.GetPosition(this);

        switch (Modus)
        {
            // If no stroke is running, for example because the mode was switched to Zeichnen
            // mid-gesture, this case does not match and the move is ignored.
            case Zeichenmodus.Zeichnen when _laufend is { } strich:
                // Punkte, die weniger als einen Bildpunkt vom letzten entfernt liegen, werden übergangen.
                var letzter = strich.Punkte[^1];
                // Example: the last point is (10,10) and the new one is (10.5,10.5); the distance
                // is about 0.71, so the new point is dropped.
                if (Abstand(letzter, punkt) < 1) break;
                _laufend.Punkte.Add(punkt);
                InvalidateVisual();
                break;

            case Zeichenmodus.StrichRadierer:
                StrichWegnehmen(punkt);
                break;

            case Zeichenmodus.PunktRadierer:
                PunktWegnehmen(punkt);
                break;
        }
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);

        if (!Equals(e.Pointer.Captured, this)) return;

        // Ending capture and clearing _laufend closes the gesture. Fertig runs on every release,
        // including eraser gestures that changed nothing.
        e.Pointer.Capture(null);
        _laufend = null;
        Fertig();
    }

    /// <summary>Ein Strich ist fertig — Darstellung auffrischen und Beobachter verständigen.</summary>
    private void Fertig()
    {
        InvalidateVisual();
        StricheGeaendert?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Entfernt jeden Strich, den der Punkt berührt.</summary>
    private void StrichWegnehmen(Point punkt)
    {
        // Comparing counts raises the event only if at least one stroke was removed.
        var vorher = _striche.Count;
        _striche.RemoveAll(s => Trifft(s, punkt));
        if (_striche.Count != vorher) Fertig();
    }

    /// <summary>
    /// Nimmt die Punkte, die der Punkt berührt, aus den Strichen heraus; ein Strich zerfällt dabei
    /// an den Stellen, die genommen wurden, in mehrere — so bleibt nur übrig, was nicht wegradiert
    /// wurde.  Wurde nichts getroffen, bleiben die Striche wie sie sind.
    /// </summary>
    private void PunktWegnehmen(Point punkt)
    {
        var geraeumt = PunkteRadieren(_striche, punkt);
        // null means no point was hit, so the list is left untouched.
        if (geraeumt is null) return;

        // The contents are replaced in place, so the Striche view stays bound to the same list.
        _striche.Clear();
        _striche.AddRange(geraeumt);
        Fertig();
    }

    /// <summary>Die Striche ohne die Punkte, die der Punkt berührt — oder <c>null</c>, wenn nichts getroffen wurde.</summary>
    internal static List<Zeichenstrich>? PunkteRadieren(IReadOnlyList<Zeichenstrich> striche, Point punkt)
    {
        var geraeumt = new List<Zeichenstrich>(striche.Count);
        var berührt = false;

        foreach (var strich in striche)
        {
            // Hit radius is 4 beyond half the larger pen extent; width 15 and height 10 give 4 +
            // 7.5 = 11.5.
            var radius = 4 + Math.Max(strich.Breite, strich.Hoehe) / 2.0;
            List<Zeichenstrich>? teile = null;
            Zeichenstrich? teil = null;
            var getroffen = false;

            foreach (var unterpunkt in strich.Punkte)
            {
                // A hit point closes the current piece, and the next point that is not hit opens a
                // new one. Points A B C D E with only C hit yield the pieces [A,B] and [D,E].
                if (Abstand(unterpunkt, punkt) <= radius)
                {
                    getroffen = true;
                    teil = null;
                }
                else
                {
                    if (teil is null)
                    {
                        // Pieces inherit colour, size and highlighter flag from the stroke they
                        // came from.
                        teil = new Zeichenstrich(strich.Farbe, strich.Breite, strich.Hoehe, strich.IstLeuchtstift);
                        (teile ??= []).Add(teil);
                    }
                    teil.Punkte.Add(unterpunkt);
                }
            }

            if (getroffen)
            {
                berührt = true;
                // If every point was hit, teile stays null and the stroke disappears completely.
                geraeumt.AddRange(teile ?? []);
            }
            else geraeumt.Add(strich);
        }

        return berührt ? geraeumt : null;
    }

    /// <summary>Liegt der Punkt nahe genug an der Strichlinie oder am Einzelpunkt?</summary>
    internal static bool Trifft(Zeichenstrich strich, Point punkt)
    {
        var radius = 4 + Math.Max(strich.Breite, strich.Hoehe) / 2.0;

        // A single-point stroke is tested as a dot; a stroke with no points never enters the loop
        // and returns false.
        if (strich.Punkte.Count == 1)
            return Abstand(strich.Punkte[0], punkt) <= radius;

        // Each consecutive pair of points is tested as a segment, so the pointer also hits between
        // widely spaced points.
        for (var i = 1; i < strich.Punkte.Count; i++)
            if (AbstandZurStrecke(punkt, strich.Punkte[i - 1], strich.Punkte[i]) <= radius)
                return true;

        return false;
    }

    #endregion

    #region Zeichnen

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        var rechteck = new Rect(Bounds.Size);
        context.FillRectangle(Hintergrund ?? Brushes.Transparent, rechteck);

        // Leuchtstift liegt unter den normalen Strichen.
        foreach (var strich in _striche)
        {
            if (!strich.IstLeuchtstift) continue;
            // The opacity is pushed for one stroke and popped by the using at the end of each
            // iteration.
            using var deckkraft = context.PushOpacity(0.5);
            MaleStrich(context, strich);
        }

        foreach (var strich in _striche)
        {
            if (strich.IstLeuchtstift) continue;
            MaleStrich(context, strich);
        }
    }

    /// <summary>Malt einen Strich als Ellipsen an den Punkten und Linien zwischen ihnen.</summary>
    private static void MaleStrich(DrawingContext context, Zeichenstrich strich)
    {
        var pinsel = new ImmutableSolidColorBrush(strich.Farbe);
        var radiusX = strich.Breite / 2;
        var radiusY = strich.Hoehe / 2;

        // Ellipses at every point give rounded ends and make single-point strokes visible.
        foreach (var punkt in strich.Punkte)
            context.DrawEllipse(pinsel, null, punkt, radiusX, radiusY);

        for (var i = 1; i < strich.Punkte.Count; i++)
        {
            var von = strich.Punkte[i - 1];
            var bis = strich.Punkte[i];
            var dx = bis.X - von.X;
            var dy = bis.Y - von.Y;
            var laenge = Math.Sqrt(dx * dx + dy * dy);
            // Zero-length segments are skipped because the normal below would divide by zero.
            if (laenge < 1e-6) continue;

            // Linienbreite entspricht der Ausdehnung der Ellipse quer zur Linienrichtung.
            var nx = -dy / laenge;
            var ny = dx / laenge;
            // Half the ellipse's extent along the unit normal is sqrt(rx²nx² + ry²ny²). With rx
            // 7.5, ry 2.5 and a horizontal segment, n = (0,1), so the line is 2 · 2.5 = 5 wide,
            // matching the ellipse height.
            var breite = 2 * Math.Sqrt(radiusX * radiusX * nx * nx + radiusY * radiusY * ny * ny);
            context.DrawLine(new ImmutablePen(pinsel, breite), von, bis);
        }
    }

    #endregion

    #region Geometrie

    private static double Abstand(Point a, Point b)
    {
        var dx = a.X - b.X;
        var dy = a.Y - b.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    private static double AbstandZurStrecke(Point p, Point a, Point b)
    {
        var dx = b.X - a.X;
        var dy = b.Y - a.Y;
        var laenge = dx * dx + dy * dy;

        // A degenerate segment collapses to its start point.
        if (laenge < 1e-9) return Abstand(p, a);

        // t projects p onto the line and is clamped to the segment. Example: a = (0,0), b =
        // (10,0), p = (15,3) gives t = 1.5, clamped to 1, so the distance to (10,0) is sqrt(25 +
        // 9) ≈ 5.83.
        var t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / laenge;
        t = Math.Clamp(t, 0, 1);

        return Abstand(p, new Point(a.X + t * dx, a.Y + t * dy));
    }

    #endregion
}
