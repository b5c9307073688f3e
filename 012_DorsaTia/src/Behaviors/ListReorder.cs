using System;
using System.Collections;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DorsaTia.Behaviors;

/// <summary>
/// Drag&amp;Drop-Umsortieren für eine ListBox.
/// </summary>
public static class ListReorder
{
    /// <summary>Eigenes Datenformat, damit Drops von Fremdquellen (Dateien, Text) ignoriert werden.</summary>
    private const string DatenFormat = "DorsaTia.ListReorder.Item";

    /// <summary>
    /// Takes effect only on a ListBox. Turning it on enables AllowDrop and hooks DragOver, Drop and
    /// DragLeave; turning it off removes them again.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(ListReorder),
            new PropertyMetadata(false, OnIsEnabledChanged));

    /// <summary>
    /// Runs with a null parameter after the bound list has been reordered, and only if
    /// CanExecute(null) is true.
    /// </summary>
    public static readonly DependencyProperty ReorderedCommandProperty =
        DependencyProperty.RegisterAttached(
            "ReorderedCommand",
            typeof(ICommand),
            typeof(ListReorder),
            new PropertyMetadata(null));

    /// <summary>
    /// Kennzeichnet das Element, an dem ein Drag&amp;Drop beginnen darf
    /// (im Umsortier-Modus das Aufzieh-Symbol). Die umgebende Zeile
    /// selbst bleibt frei bedienbar.
    /// </summary>
    public static readonly DependencyProperty IsDragHandleProperty =
        DependencyProperty.RegisterAttached(
            "IsDragHandle",
            typeof(bool),
            typeof(ListReorder),
            new PropertyMetadata(false, OnIsDragHandleChanged));

    public static bool GetIsEnabled(DependencyObject d) => (bool)d.GetValue(IsEnabledProperty);
    public static void SetIsEnabled(DependencyObject d, bool value) => d.SetValue(IsEnabledProperty, value);

    public static ICommand? GetReorderedCommand(DependencyObject d) => (ICommand?)d.GetValue(ReorderedCommandProperty);
    public static void SetReorderedCommand(DependencyObject d, ICommand? value) => d.SetValue(ReorderedCommandProperty, value);

    public static bool GetIsDragHandle(DependencyObject d) => (bool)d.GetValue(IsDragHandleProperty);
    public static void SetIsDragHandle(DependencyObject d, bool value) => d.SetValue(IsDragHandleProperty, value);

    /// <summary>
    /// Zeigt, ob gerade ein Drag&amp;Drop-Umsortieren aktiv ist — etwa
    /// damit das Auswählen der Zeile währenddessen entfällt.
    /// </summary>
    internal static bool IsDragging { get; private set; }

    /// <summary>
    /// Bringt das Verhalten an der ListBox an bzw. entfernt es.
    /// </summary>
    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ListBox liste)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            // Without AllowDrop the list receives no drag events. A change callback fires only
            // when the value changes, so the handlers are never attached twice.
            liste.AllowDrop = true;
            liste.DragOver += OnDragOver;
            liste.Drop += OnDrop;
            liste.DragLeave += OnDragLeave;
        }
        else
        {
            liste.AllowDrop = false;
            liste.DragOver -= OnDragOver;
            liste.Drop -= OnDrop;
            liste.DragLeave -= OnDragLeave;
        }
    }

    /// <summary>
    /// Lässt ein Element (typischerweise das Aufzieh-Symbol in einer
    /// Textbaustein-Zeile) als Drag&amp;Drop-Handle einer Listbox auftreten.
    /// </summary>
    private static void OnIsDragHandleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            element.PreviewMouseLeftButtonDown += OnHandleMouseDown;
            element.Cursor = Cursors.SizeNS;
        }
        else
        {
            element.PreviewMouseLeftButtonDown -= OnHandleMouseDown;
        }
    }

    /// <summary>
    /// Startet das Ziehen der Zeile, zu der der Griff gehört, sofern das
    /// Umsortieren an der ListBox eingeschaltet ist.
    /// </summary>
    private static void OnHandleMouseDown(object sender, MouseButtonEventArgs e)
    {
        var element = sender as FrameworkElement;
        try
        {
            var zeile = FindParent<ListBoxItem>(element);
            var listBox = zeile != null
                ? ItemsControl.ItemsControlFromItemContainer(zeile) as ListBox
                : null;
            // A grip outside a reorder-enabled ListBox leaves the click unhandled, so the row
            // behaves normally.
            if (zeile == null || listBox == null || !GetIsEnabled(listBox))
            {
                return;
            }

            // Das Ereignis nicht an die Zeile weitergeben, damit diese
            // keine eigene Selektion beim Klick auf den Griff auslöst.
            e.Handled = true;

            // The row's DataContext is the payload. OnDrop finds it again with IndexOf, so it must
            // be an element of ItemsSource.
            var daten = new DataObject(DatenFormat, zeile.DataContext);
            IsDragging = true;
            // DoDragDrop returns only when the drag ends, whether dropped or cancelled, so the
            // finally block runs once per drag.
            DragDrop.DoDragDrop(zeile, daten, DragDropEffects.Move);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ListReorder.OnHandleMouseDown failed: {ex}", "Error");
        }
        finally
        {
            // Clears the line and scrolling even when the drop happened outside the list, where no
            // Drop or DragLeave of this list ran.
            EntferneEinfuegelinie();
            HalteBildlauf();
            rollListe = null;
            // IsDragging stays true for ZiehNachlauf after the drag ends, so input that arrives
            // right after the drop still sees a drag.
            BeendeZiehanzeigeVerzoegert(element);
        }
    }

    private static readonly TimeSpan ZiehNachlauf = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Setzt <see cref="IsDragging"/> erst nach einem kurzen Nachlauf zurück.
    /// </summary>
    private static void BeendeZiehanzeigeVerzoegert(FrameworkElement? element)
    {
        if (element == null)
        {
            // Without an element there is no dispatcher for the timer, so the flag is reset at
            // once.
            IsDragging = false;
            return;
        }

        // One shared timer is created on the first handle's dispatcher and reused for every later
        // drag.
        if (ziehNachlaufUhr == null)
        {
            ziehNachlaufUhr = new System.Windows.Threading.DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.Normal,
                element.Dispatcher);
            ziehNachlaufUhr.Tick += static (_, _) =>
            {
                // One-shot: it stops itself on the first tick.
                ziehNachlaufUhr!.Stop();
                IsDragging = false;
            };
        }

        ziehNachlaufUhr.Interval = ZiehNachlauf;
        // Stop before Start restarts the countdown, so a drag ending soon after another gets the
        // full 250 ms again.
        ziehNachlaufUhr.Stop();
        ziehNachlaufUhr.Start();
    }

    private static System.Windows.Threading.DispatcherTimer? ziehNachlaufUhr;

    // ---------------------------------------------------------------
    // Mitblättern an der Ansichtskante einer ListBox
    // ---------------------------------------------------------------

    /// <summary>Breite des Randbereichs, in dem mitgeblättert wird (in Pixeln).</summary>
    private const double RandBreite = 34.0;

    /// <summary>
    /// Edge-scrolling state is static and shared by all lists; it assumes only one drag at a time.
    /// </summary>
    private static System.Windows.Threading.DispatcherTimer? rollUhr;
    private static ScrollViewer? rollFlaeche;
    private static int rollRichtung;
    private static ListBox? rollListe;
    /// <summary>
    /// In list coordinates; used to redraw the insertion line after each scroll step.
    /// </summary>
    private static Point rollPunkt;
    private static TimeSpan rollTakt;

    /// <summary>
    /// MinValue makes the first scroll step happen immediately.
    /// </summary>
    private static DateTime letzterRollSchritt;

    /// <summary>
    /// MinValue means the mouse is not in an edge strip; it is set on entry and cleared by
    /// HalteBildlauf.
    /// </summary>
    private static DateTime randEintritt;

    /// <summary>
    /// After 0.8 s at the edge, the step interval shrinks over the next 2.2 s to a quarter of its
    /// base value.
    /// </summary>
    private const double RampeBeginntNachSekunden = 0.8;

    private const double RampeDauertSekunden = 2.2;

    /// <summary>
    /// Lower bound for the step interval and the timer tick, in milliseconds.
    /// </summary>
    private const double KuerzesterTakt = 40;

    /// <summary>
    /// Aktualisiert Mitblättern und Einfügelinie für die Mausposition des
    /// Drag-Ereignisses.
    /// </summary>
    internal static void ZeigeZiehhilfen(ListBox? liste, DragEventArgs? e)
    {
        // Unlike OnDragOver, this neither checks the data format nor sets Effects or Handled.
        if (liste == null || e == null)
        {
            return;
        }

        rollListe = liste;
        rollPunkt = e.GetPosition(liste);

        PruefeRandstreifen(liste, e);
        AktualisiereEinfuegelinie(liste, rollPunkt);
    }

    /// <summary>
    /// Beendet das Mitblättern und entfernt die Einfügelinie.
    /// </summary>
    internal static void BeendeZiehhilfen()
    {
        EntferneEinfuegelinie();
        HalteBildlauf();
        rollListe = null;
    }

    /// <summary>
    /// Bestimmt den Index, auf den das Item bei einem Drop an der
    /// Mausposition verschoben würde.
    /// </summary>
    /// <param name="liste">ListBox, die das bewegte Item enthält.</param>
    /// <param name="e">Das Drag-Ereignis.</param>
    /// <param name="von">Index des bewegten Items.</param>
    /// <param name="quelle">Die Bindungsliste der ListBox.</param>
    /// <returns>Der Zielindex, oder <c>-1</c>, wenn er unbestimmt ist oder
    /// sich nichts ändern würde.</returns>
    internal static int BerechneZielplatzUnterMaus(ListBox? liste, DragEventArgs? e, int von, IList? quelle)
    {
        if (liste == null || e == null || quelle == null)
        {
            return -1;
        }

        var punkt = e.GetPosition(liste);
        var ziel = FindItemUnderMouse(liste, punkt);

        int zielIndex = -1;
        bool oben = false;
        if (ziel != null)
        {
            zielIndex = quelle.IndexOf(ziel.DataContext);
            if (zielIndex < 0)
            {
                return -1;
            }

            // The upper half of a row means inserting before it, the lower half after it.
            oben = liste.TranslatePoint(punkt, ziel).Y < ziel.ActualHeight / 2;
        }

        int ziel1 = BerechneZielIndex(von, zielIndex, oben, quelle.Count);
        return ziel1 != von ? ziel1 : -1;
    }

    private static void OnDragOver(object sender, DragEventArgs e)
    {
        if (sender is not ListBox listBox)
        {
            return;
        }

        // Foreign data stays unhandled, so its default drag effect is kept.
        if (!e.Data.GetDataPresent(DatenFormat))
        {
            return;
        }

        e.Effects = DragDropEffects.Move;
        e.Handled = true;

        rollListe = listBox;
        rollPunkt = e.GetPosition(listBox);

        PruefeRandstreifen(listBox, e);
        AktualisiereEinfuegelinie(listBox, rollPunkt);
    }

    private static void AktualisiereEinfuegelinie(ListBox listBox, Point punkt)
    {
        var ziel = FindItemUnderMouse(listBox, punkt);
        if (ziel == null)
        {
            EntferneEinfuegelinie();
            return;
        }

        // Uses the same half rule as the drop, so the line shows where the item will land.
        var oben = listBox.TranslatePoint(punkt, ziel).Y < ziel.ActualHeight / 2;
        ZeigeEinfuegelinie(ziel, oben);
    }

    private static void OnDragLeave(object sender, DragEventArgs e)
    {
        // The dwell time is reset too; re-entering the edge starts the speed ramp over.
        EntferneEinfuegelinie();
        HalteBildlauf();
    }

    /// <summary>
    /// Bestimmt, ob ein Randstreifen angesteuert wird, und startet dann das
    /// Mitblättern.
    /// </summary>
    private static void PruefeRandstreifen(ListBox listBox, DragEventArgs e)
    {
        var flaeche = FindeRollflaeche(listBox);
        // Nothing to scroll, so any running scroll stops.
        if (flaeche == null || flaeche.ScrollableHeight <= 0)
        {
            HalteBildlauf();
            return;
        }

        var punkt = e.GetPosition(flaeche);
        BestimmeRandlauf(punkt.Y, flaeche.ActualHeight, flaeche.VerticalOffset, flaeche.ScrollableHeight, out var richtung, out var tiefe);

        if (richtung == 0)
        {
            HalteBildlauf();
            return;
        }

        // Dwell time counts from the first entry into the strip, not from the latest DragOver.
        if (randEintritt == DateTime.MinValue)
        {
            randEintritt = DateTime.UtcNow;
        }

        rollFlaeche = flaeche;
        rollRichtung = richtung;
        // Example: depth 0.5 gives 280 ms with no dwell and 70 ms after 3 s or more at the edge.
        rollTakt = TimeSpan.FromMilliseconds(
            TaktInMillisekunden(tiefe, (DateTime.UtcNow - randEintritt).TotalSeconds));
        // Scrolls on the drag event itself too. The timer keeps scrolling while the mouse rests,
        // at multiples of its 40 ms tick.
        RolleWennFaellig();

        if (rollUhr == null)
        {
            rollUhr = new System.Windows.Threading.DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.Normal);
            rollUhr.Tick += static (_, _) => RolleWennFaellig();
        }

        rollUhr.Interval = TimeSpan.FromMilliseconds(KuerzesterTakt);

        if (!rollUhr.IsEnabled)
        {
            rollUhr.Start();
        }
    }

    /// <summary>
    /// Blättert eine Zeile weiter, sobald der aktuelle Takt abgelaufen ist.
    /// </summary>
    private static void RolleWennFaellig()
    {
        try
        {
            if (rollFlaeche == null || rollRichtung == 0)
            {
                return;
            }

            // Throttles to rollTakt; the timer ticks faster than this.
            if (DateTime.UtcNow - letzterRollSchritt < rollTakt)
            {
                return;
            }

            if (rollRichtung < 0)
            {
                // At the top or bottom the scrolling stops, which also resets the dwell time.
                if (rollFlaeche.VerticalOffset <= 0)
                {
                    HalteBildlauf();
                    return;
                }

                rollFlaeche.LineUp();
            }
            else
            {
                if (rollFlaeche.VerticalOffset >= rollFlaeche.ScrollableHeight)
                {
                    HalteBildlauf();
                    return;
                }

                rollFlaeche.LineDown();
            }

            letzterRollSchritt = DateTime.UtcNow;
            if (rollListe != null)
            {
                // The layout must be updated first, so the hit test finds the rows at their
                // scrolled positions.
                rollListe.UpdateLayout();
                AktualisiereEinfuegelinie(rollListe, rollPunkt);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ListReorder.RolleWennFaellig failed: {ex}", "Warning");
            HalteBildlauf();
        }
    }

    private static void HalteBildlauf()
    {
        if (rollUhr?.IsEnabled == true)
        {
            rollUhr.Stop();
        }

        rollFlaeche = null;
        rollRichtung = 0;
        letzterRollSchritt = DateTime.MinValue;
        randEintritt = DateTime.MinValue;
    }

    /// <summary>Sucht im visuellen Baum unterhalb von <paramref name="wurzel"/> den ersten ScrollViewer.</summary>
    private static ScrollViewer? FindeRollflaeche(DependencyObject wurzel)
    {
        var anzahl = VisualTreeHelper.GetChildrenCount(wurzel);
        for (var liste = 0; liste < anzahl; liste++)
        {
            var kind = VisualTreeHelper.GetChild(wurzel, liste);
            if (kind is ScrollViewer flaeche)
            {
                return flaeche;
            }

            if ((flaeche = FindeRollflaeche(kind)) != null)
            {
                return flaeche;
            }
        }

        return null;
    }

    private static void OnDrop(object sender, DragEventArgs e)
    {
        try
        {
            // Cleanup comes first, so the line and scrolling stop even when the drop is rejected.
            EntferneEinfuegelinie();
            HalteBildlauf();

            if (sender is not ListBox listBox || !e.Data.GetDataPresent(DatenFormat))
            {
                return;
            }

            object daten = e.Data.GetData(DatenFormat);
            // Needs a growable ItemsSource list. IsFixedSize excludes arrays, and a list filled
            // through Items without ItemsSource is not reordered.
            if (listBox.ItemsSource is not IList quelle || quelle.IsReadOnly || quelle.IsFixedSize)
            {
                return; // nicht umsortierbar (z.B. gebundenes Array)
            }

            // IndexOf uses Equals, so with equal duplicates the first match is moved.
            int von = quelle.IndexOf(daten);
            if (von < 0)
            {
                return;
            }

            // Zielposition über dem Item unter der Maus bestimmen; liegt die
            // Maus unter keinem Item (z.B. unterhalb der letzten Zeile),
            // ans Listenende anhängen.
            var punkt = e.GetPosition(listBox);
            var ziel = FindItemUnderMouse(listBox, punkt);
            int zielIndex = -1;
            bool oben = false;
            if (ziel != null)
            {
                zielIndex = quelle.IndexOf(ziel.DataContext);
                if (zielIndex < 0)
                {
                    return;
                }

                // Position relative to the row itself; this gives the same result as
                // TranslatePoint in BerechneZielplatzUnterMaus.
                oben = e.GetPosition(ziel).Y < ziel.ActualHeight / 2;
            }

            // Example: 5 items, von 1, dropped on the lower half of item 3 gives 3 + 1 - 1 = 3.
            int zielPosition = BerechneZielIndex(von, zielIndex, oben, quelle.Count);

            if (von == zielPosition)
            {
                return; // nichts zu tun (z.B. Drop auf die eigene Zeile)
            }

            // Bindungsliste verschieben, per Move, sofern die Liste eine solche Methode hat.
            if (quelle is System.Collections.Specialized.INotifyCollectionChanged
                && quelle.GetType().GetMethod("Move") is { } move)
            {
                // A Move method, such as ObservableCollection<T>.Move, raises one move
                // notification instead of a remove and an add.
                move.Invoke(quelle, new object[] { von, zielPosition });
            }
            else
            {
                // zielPosition already accounts for the removal, so the insert index is valid
                // after RemoveAt.
                quelle.RemoveAt(von);
                quelle.Insert(zielPosition, daten);
            }

            // Runs only after the list has changed and only when a move actually happened.
            var befehl = GetReorderedCommand(listBox);
            if (befehl != null && befehl.CanExecute(null))
            {
                befehl.Execute(null);
            }

            e.Handled = true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ListReorder.OnDrop failed: {ex}", "Error");
        }
    }

    /// <summary>Zeigt die Einfügelinie am Item an; <paramref name="oben"/> wählt zwischen
    /// der Ober- und der Unterkante.</summary>
    private static void ZeigeEinfuegelinie(ListBoxItem ziel, bool oben)
    {
        try
        {
            // Keeps the existing adorner when nothing changed, so it is not rebuilt on every
            // DragOver.
            if (insertionAdorner?.AdornedElement == ziel && insertionAdorner.IsAbove == oben)
            {
                return;
            }

            EntferneEinfuegelinie();

            var adornerLayer = AdornerLayer.GetAdornerLayer(ziel);
            if (adornerLayer == null)
            {
                return;
            }

            insertionAdorner = new InsertionAdorner(ziel, oben);
            adornerLayer.Add(insertionAdorner);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ListReorder.ZeigeEinfuegelinie failed: {ex}", "Warning");
        }
    }

    /// <summary>
    /// Entfernt die Einfügelinie, falls sie angezeigt wird.
    /// </summary>
    private static void EntferneEinfuegelinie()
    {
        try
        {
            if (insertionAdorner == null)
            {
                return;
            }

            // Removed from the layer of the element it adorns, which may no longer be the current
            // target.
            var adornerLayer = AdornerLayer.GetAdornerLayer(insertionAdorner.AdornedElement);
            adornerLayer?.Remove(insertionAdorner);
            insertionAdorner = null;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ListReorder.EntferneEinfuegelinie failed: {ex}", "Warning");
        }
    }

    private static InsertionAdorner? insertionAdorner;

    /// <summary>
    /// Berechnet die neue Position des gezogenen Items. <paramref name="zielIndex"/>
    /// ist der Index des Items unter der Maus, <c>-1</c> bedeutet Listenende;
    /// <paramref name="oben"/> gibt an, ob vor oder hinter diesem Item
    /// eingefügt wird.
    /// </summary>
    internal static int BerechneZielIndex(int von, int zielIndex, bool oben, int anzahl)
    {
        if (anzahl <= 0)
        {
            return 0;
        }

        int ziel = zielIndex < 0
            ? anzahl - 1
            : zielIndex + (oben ? 0 : 1) - (von < (zielIndex + (oben ? 0 : 1)) ? 1 : 0);
        return ziel < 0 ? 0 : ziel > anzahl - 1 ? anzahl - 1 : ziel;
    }

    /// <summary>
    /// Bestimmt, ob die Maus am Rand der Ansicht steht und wie tief sie im
    /// Randstreifen ist (0 = gerade am Eintritt, 1 = am Rand).
    /// </summary>
    internal static void BestimmeRandlauf(double y, double hoehe, double offset, double rollweg,
                                          out int richtung, out double tiefe)
    {
        richtung = 0;
        tiefe = 0;
        if (rollweg <= 0 || hoehe <= 0)
        {
            return;
        }

        double rand = Math.Min(RandBreite, hoehe / 2);
        if (y < rand && offset > 0)
        {
            richtung = -1;
            tiefe = (rand - y) / rand;
        }
        else if (y > hoehe - rand && offset < rollweg)
        {
            richtung = 1;
            tiefe = (y - (hoehe - rand)) / rand;
        }
        else
        {
            return;
        }

        // Clamps for a mouse outside the view.
        tiefe = Math.Max(0, Math.Min(1, tiefe));
    }

    /// <summary>
    /// Rechnet die Randtiefe (0..1) in den Takt in Millisekunden um:
    /// 420 ms am Eintritt in den Rand bis 140 ms ganz am Rand.
    /// </summary>
    internal static double TaktInMillisekunden(double tiefe)
    {
        return TaktInMillisekunden(tiefe, 0);
    }

    /// <summary>
    /// Wie <see cref="TaktInMillisekunden(double)"/>, bezieht aber die Zeit
    /// ein, die der Mauszeiger an der Ansichtskante verharrt.
    /// </summary>
    internal static double TaktInMillisekunden(double tiefe, double verweildauerSekunden)
    {
        if (tiefe < 0)
        {
            tiefe = 0;
        }

        if (tiefe > 1)
        {
            tiefe = 1;
        }

        // Base is 420 ms at depth 0 and 140 ms at depth 1. Example: depth 1 with 3 s dwell gives
        // 140 × 0.25 = 35, raised to 40.
        double basis = 420 - 280 * tiefe;
        double verweil = (verweildauerSekunden - RampeBeginntNachSekunden) / RampeDauertSekunden;
        if (verweil < 0)
        {
            verweil = 0;
        }

        if (verweil > 1)
        {
            verweil = 1;
        }

        double takt = basis * (1 - 0.75 * verweil);
        return takt < KuerzesterTakt ? KuerzesterTakt : takt;
    }

    private static ListBoxItem? FindItemUnderMouse(ListBox listBox, Point punkt)
    {
        // Null over an empty area, which callers treat as the end of the list.
        return FindParent<ListBoxItem>(listBox.InputHitTest(punkt) as DependencyObject);
    }

    private static T? FindParent<T>(DependencyObject? element) where T : DependencyObject
    {
        while (element != null)
        {
            if (element is T found)
            {
                return found;
            }

            // Non-visual elements, such as text content elements, continue through their logical
            // parent.
            element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }

        return null;
    }

    /// <summary>
    /// Einfuegelinie am Rand des ListBoxItems (an dessen Ober- oder Unterkante),
    /// dort wo das gezogene Item einsortiert würde.
    /// </summary>
    private sealed class InsertionAdorner : Adorner
    {
        public InsertionAdorner(UIElement adornedElement, bool isAbove) : base(adornedElement)
        {
            IsAbove = isAbove;
            // Keeps hit tests under the mouse reaching the row beneath the line.
            IsHitTestVisible = false;
        }

        public bool IsAbove { get; }

        private static readonly Pen Stift = ErzeugeStift();

        private static Pen ErzeugeStift()
        {
            var pinsel = new SolidColorBrush(Color.FromRgb(0xFF, 0xA5, 0x00));
            var stift = new Pen(pinsel, 2.5);
            // Frozen so that one static pen can be shared by all renders.
            stift.Freeze();
            return stift;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var breite = ((FrameworkElement)AdornedElement).ActualWidth;
            var hoehe = ((FrameworkElement)AdornedElement).ActualHeight;
            var y = IsAbove ? 0.0 : hoehe;

            drawingContext.DrawLine(Stift, new Point(0, y), new Point(breite, y));
            // The end dots sit 3 px inside the edges, so they stay within the row width.
            drawingContext.DrawEllipse(Stift.Brush, null, new Point(3, y), 3, 3);
            drawingContext.DrawEllipse(Stift.Brush, null, new Point(breite - 3, y), 3, 3);
        }
    }
}
