/*
 * Lets windows without system decorations be resized by dragging. There are two entry points. The
 * attached Edge property turns any control into a grip for one edge. The attached Enabled property
 * makes a whole window watch its outer band, RandBreite wide, through tunnelling handlers that
 * change the cursor and catch presses. Both paths end in ZiehenStarten. Outside macOS, it hands
 * the drag to the platform. On macOS, it captures the pointer, stores the start state in the
 * static _zug, resizes on each move in BeimZiehen and clears that state in BeimLoslassen.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace DorsaTia.App.Helpers;

/// <summary> Fensterrand per Anhaltepunkt (freier mit dem Mauszeiger am Rand anfassen) and eigenes Ziehen machen. </summary>
public static partial class WindowResize
{
    /// <summary> Der Rand, der angefasst wird wenn der unterliegende Inhalt des Fensters nicht anklickbar ist. </summary>
    public static readonly AttachedProperty<WindowEdge?> EdgeProperty =
        AvaloniaProperty.RegisterAttached<Control, WindowEdge?>("Edge", typeof(WindowResize));

    /// <summary>
    /// Default for RandBreite when a window does not set it.
    /// </summary>
    private const Double Rand = 4; // px - etwas hoeher als der System-Rand damit man wirklich zum Anhaltepunkt kommt

    /// <summary> Breite der Zieh-Zone am Rand. </summary>
    public static readonly AttachedProperty<Double> RandBreiteProperty =
        AvaloniaProperty.RegisterAttached<Window, Double>("RandBreite", typeof(WindowResize), Rand);

    /// <summary> Anhaltepunkte an allen Fensterraendern schalten (eigene Zieh-Zone fuer Fenster ohne System-Fensterrand). </summary>
    public static readonly AttachedProperty<Boolean> EnabledProperty =
        AvaloniaProperty.RegisterAttached<Window, Boolean>("Enabled", typeof(WindowResize), false);

    /// <summary>
    /// State of the running manual macOS drag, or null when none is active. The field is static and
    /// shared by all windows, so starting a new drag replaces the old state.
    /// </summary>
    private static Zug _zug;

    /// <summary> Zieh-Kante an einem Griff setzen. </summary>
    public static void SetEdge(Control element, WindowEdge? value)
    {
        element.SetValue(EdgeProperty, value);
    }

    /// <summary> Zieh-Kante an einem Griff lesen. </summary>
    public static WindowEdge? GetEdge(Control element)
    {
        return element.GetValue(EdgeProperty);
    }

    static WindowResize()
    {
        // The handler is removed before it is added, so repeated Edge changes never stack
        // subscriptions. Setting Edge to null only removes it.
        EdgeProperty.Changed.AddClassHandler<Control>((c, args) =>
        {
            c.PointerPressed -= OnPointerPressed;
            if (args.NewValue is WindowEdge)
                c.PointerPressed += OnPointerPressed;
        });

        // Fensterrand-Anhaltepunkte (eigene Zieh-Zone fuer Fenster ohne System-Fensterrand) - der Inhalt am Rand faengt dieses Ziehen sonst weg
        EnabledProperty.Changed.AddClassHandler<Window>((fenster, args) =>
        {
            // Removing first keeps one handler pair per window. Setting Enabled to false leaves
            // the window with no handlers.
            fenster.RemoveHandler(InputElement.PointerPressedEvent, OnWindowPointerPressed);
            fenster.RemoveHandler(InputElement.PointerMovedEvent, OnWindowPointerMoved);
            if (args.NewValue is true)
            {
                // Tunnel routing delivers the event to the window before its child content. Edge
                // presses are therefore caught even over content that would handle them.
                fenster.AddHandler(InputElement.PointerPressedEvent, OnWindowPointerPressed, RoutingStrategies.Tunnel, handledEventsToo: false);
                fenster.AddHandler(InputElement.PointerMovedEvent, OnWindowPointerMoved, RoutingStrategies.Tunnel, handledEventsToo: false);
            }
        });
    }

    /// <summary> Breite der Zieh-Zone am Rand setzen. </summary>
    public static void SetRandBreite(Window window, Double value)
    {
        window.SetValue(RandBreiteProperty, value);
    }

    /// <summary> Breite der Zieh-Zone am Rand lesen. </summary>
    public static Double GetRandBreite(Window window)
    {
        return window.GetValue(RandBreiteProperty);
    }

    /// <summary> Fenster-Anhaltepunkte schalten. </summary>
    public static void SetEnabled(Window window, Boolean value)
    {
        window.SetValue(EnabledProperty, value);
    }

    /// <summary> Fenster-Anhaltepunkte geschaltet lesen. </summary>
    public static Boolean GetEnabled(Window window)
    {
        return window.GetValue(EnabledProperty);
    }

    /// <summary>
    /// Finds which edge zone a window-relative point lies in. It returns null when the window is
    /// maximised or full screen, or when system decorations handle resizing. Corners are tested
    /// before sides so they take priority. Example: an 800x600 window with RandBreite 4 and point
    /// (2, 598) gives links and unten, so the result is SouthWest.
    /// </summary>
    private static WindowEdge? EdgeAt(Window window, Point p)
    {
        if (window.WindowState != WindowState.Normal)
            return null;
        if (window.SystemDecorations != SystemDecorations.None)
            return null; // mit System-Fensterrand uebernimmt das System das Ziehen
        Double rand = GetRandBreite(window);
        Boolean links = p.X <= rand;
        // The zones are inclusive. At width 800 and RandBreite 4, the left zone is x <= 4 and the
        // right zone is x >= 796.
        Boolean rechts = p.X >= window.Bounds.Width - rand;
        Boolean oben = p.Y <= rand;
        Boolean unten = p.Y >= window.Bounds.Height - rand;
        if (oben && links)
            return WindowEdge.NorthWest;
        if (oben && rechts)
            return WindowEdge.NorthEast;
        if (unten && links)
            return WindowEdge.SouthWest;
        if (unten && rechts)
            return WindowEdge.SouthEast;
        if (links)
            return WindowEdge.West;
        if (rechts)
            return WindowEdge.East;
        if (oben)
            return WindowEdge.North;
        if (unten)
            return WindowEdge.South;
        return null;
    }

    private static void OnWindowPointerMoved(Object sender, PointerEventArgs e)
    {
        // Fenster-Anhaltepunkte: Maus am Fensterrand -> Resize-Cursor zeigen
        if (sender is not Window fenster || !fenster.CanResize)
            return;
        // The cursor is set again on every move, so leaving the band restores the default cursor.
        fenster.Cursor = EdgeAt(fenster, e.GetPosition(fenster)) switch
        {
            WindowEdge.North or WindowEdge.South => new Cursor(StandardCursorType.SizeNorthSouth),
            WindowEdge.East or WindowEdge.West => new Cursor(StandardCursorType.SizeWestEast),
            WindowEdge.NorthWest or WindowEdge.SouthEast => new Cursor(StandardCursorType.TopLeftCorner),
            WindowEdge.NorthEast or WindowEdge.SouthWest => new Cursor(StandardCursorType.TopRightCorner),
            _ => Cursor.Default
        };
    }

    private static void OnWindowPointerPressed(Object sender, PointerPressedEventArgs e)
    {
        // Fenster-Anhaltepunkte: ein Druck am Fensterrand startet das Groessenziehen (unabhaengig vom unterliegenden Inhalt)
        if (sender is not Window fenster || !fenster.CanResize)
            return;
        // Only a left-button press starts a drag.
        if (!e.GetCurrentPoint(fenster).Properties.IsLeftButtonPressed)
            return;
        // A press away from the edges is left alone and reaches the content normally.
        if (EdgeAt(fenster, e.GetPosition(fenster)) is not { } kante)
            return;
        // The window itself serves as the grip here, so on macOS the window gets pointer capture
        // and the move and release handlers.
        ZiehenStarten(fenster, kante, e, fenster);
        // Marking the press handled keeps the content underneath from also reacting to it.
        e.Handled = true;
    }

    private static void OnPointerPressed(Object sender, PointerPressedEventArgs e)
    {
        if (sender is not Control griff)
            return;
        if (!e.GetCurrentPoint(griff).Properties.IsLeftButtonPressed)
            return;
        // Only controls with an Edge value act as grips. A handler still attached after Edge has
        // been cleared does nothing.
        if (GetEdge(griff) is not { } kante)
            return;
        // The grip must sit inside a resizable Window, not another kind of top level.
        if (TopLevel.GetTopLevel(griff) is not Window fenster || !fenster.CanResize)
            return;
        if (fenster.WindowState != WindowState.Normal)
            return; // Maximiert/Vollbild wird nicht gezogen

        ZiehenStarten(fenster, kante, e, griff);

        e.Handled = true;
    }

    private static void ZiehenStarten(Window fenster, WindowEdge kante, PointerPressedEventArgs e, Control griff)
    {
        // Outside macOS, the platform's own resize drag does all the work, and _zug stays unused.
        if (!OperatingSystem.IsMacOS())
        {
            fenster.BeginResizeDrag(kante, e);
            return;
        }

        // macOS bewegt das Fenster in BeginResizeDrag falsch (nach innen). Daher selbst mit festem Anker
        var startZeiger  = fenster.PointToScreen(e.GetPosition(fenster));
        // Start pointer, size and position form a fixed anchor. Each move computes the new
        // geometry from the total offset since the press rather than summing small steps, so
        // rounding errors do not build up.
        _zug = new Zug
        {
            Fenster      = fenster,
            Kante        = kante,
            StartZeiger  = startZeiger,
            StartBreite  = fenster.Bounds.Width,
            StartHoehe   = fenster.Bounds.Height,
            StartLage    = fenster.Position,
            Griff        = griff
        };

        // Capture keeps move and release events coming to the grip while the pointer leaves it.
        // Those two handlers are attached only for the length of this drag.
        e.Pointer.Capture(griff);
        griff.PointerMoved   += BeimZiehen;
        griff.PointerReleased += BeimLoslassen;
    }

    private static void BeimZiehen(Object sender, PointerEventArgs e)
    {
        var z = _zug;
        if (z is null)
            return;
        try
        {
            // Screen coordinates are used because the window moves during a west or north drag.
            // Window-relative positions would then shift under the pointer.
            var jetzt = z.Fenster.PointToScreen(e.GetPosition(z.Fenster));

            // Zeigerweg von Bildschirmpixeln in logische Punkte umrechnen
            var dx = (jetzt.X - z.StartZeiger.X) / (z.Fenster.RenderScaling <= 0 ? 1 : z.Fenster.RenderScaling);
            // Screen offsets are in physical pixels, so dividing by RenderScaling gives logical
            // units. A scaling of 0 or less counts as 1. Example: scaling 2 and 100 px to the
            // right gives dx 50.
            var dy = (jetzt.Y - z.StartZeiger.Y) / (z.Fenster.RenderScaling <= 0 ? 1 : z.Fenster.RenderScaling);

            // Each corner sets two of these flags, and each side sets one.
            var westkante = z.Kante is WindowEdge.NorthWest or WindowEdge.West or WindowEdge.SouthWest;
            var ostkante = z.Kante is WindowEdge.NorthEast or WindowEdge.East or WindowEdge.SouthEast;
            var nordkante = z.Kante is WindowEdge.NorthWest or WindowEdge.North or WindowEdge.NorthEast;
            var suedkante = z.Kante is WindowEdge.SouthWest or WindowEdge.South or WindowEdge.SouthEast;

            // Example: start width 800 and dx 50 give 850 for an east drag and 750 for a west
            // drag. North and south drags keep the width.
            var breiteNeu = z.StartBreite + (ostkante ? dx : westkante ? -dx : 0);
            Double hoeheNeu = z.StartHoehe + (suedkante ? dy : nordkante ? -dy : 0);

            // An unset (NaN) minimum becomes 1, and any minimum is raised to at least 1, so the
            // window never reaches zero or negative size.
            var minBreite = Double.IsNaN(z.Fenster.MinWidth) ? 1 : Math.Max(1, z.Fenster.MinWidth);
            Double minHoehe = Double.IsNaN(z.Fenster.MinHeight) ? 1 : Math.Max(1, z.Fenster.MinHeight);

            breiteNeu = Math.Max(minBreite, breiteNeu);
            hoeheNeu = Math.Max(minHoehe, hoeheNeu);

            // Die Lage verschiebt sich nur, wenn die linke/obere Kante gezogen wird - die gegenueberliegende Kante bleibt stehen
            var lageNeu = z.StartLage;
            // The left edge moves by exactly the width change, turned back into pixels, so the
            // right edge stays put. Example: width 800 to 750 at scaling 2 moves X by +100 px. The
            // clamp is already applied, so the position stops moving once the minimum width is
            // reached.
            if (westkante)
                lageNeu = lageNeu.WithX(z.StartLage.X + (Int32)Math.Round((z.StartBreite - breiteNeu) * (z.Fenster.RenderScaling <= 0 ? 1 : z.Fenster.RenderScaling)));

            if (nordkante)
                lageNeu = lageNeu.WithY(z.StartLage.Y + (Int32)Math.Round((z.StartHoehe - hoeheNeu) * (z.Fenster.RenderScaling <= 0 ? 1 : z.Fenster.RenderScaling)));

            z.Fenster.Width  = breiteNeu;
            z.Fenster.Height = hoeheNeu;
            // The position is written only when it changed, so drags on the east and south edges
            // do not reposition the window.
            if (lageNeu != z.Fenster.Position)
                z.Fenster.Position = lageNeu;
        }
        catch (Exception f)
        {
            // Failures are logged and swallowed, and the drag stays active for the next move.
            Services.DebugLog.Write("WindowResize.BeimZiehen: " + f.Message);
        }
    }

    private static void BeimLoslassen(Object sender, PointerReleasedEventArgs e)
    {
        var z = _zug;
        if (z is null)
            return;

        // Release ends the drag: the handlers come off the grip stored at start, the capture is
        // released and the shared state is cleared.
        z.Griff.PointerMoved   -= BeimZiehen;
        z.Griff.PointerReleased -= BeimLoslassen;
        e.Pointer.Capture(null);

        _zug = null;
    }

    private sealed partial class Zug
    {
        /// <summary>
        /// Immutable snapshot taken at the press. Every property is required, so a drag cannot
        /// start without complete start values.
        /// </summary>
        public required Window Fenster            { get; init; }
        public required WindowEdge Kante          { get; init; }
        public required PixelPoint StartZeiger    { get; init; }
        public required Double StartBreite        { get; init; }
        public required Double StartHoehe         { get; init; }
        public required PixelPoint StartLage      { get; init; }
        public required Control Griff             { get; init; }
    }
}
