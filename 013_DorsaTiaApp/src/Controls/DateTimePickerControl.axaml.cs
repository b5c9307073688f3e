/*
 * Keeps a nullable date-time Value and lets the user edit it either as text or through a popup
 * holding a month day grid, hour/minute/second spinners and an analog clock. Every change to Value
 * goes through OnValueChanged, which rewrites the text box and copies the date and time parts into
 * the private fields _date, _viewMonth, _h, _m and _s. Popup handlers edit those fields and call
 * CommitFromPicker, which rebuilds a DateTime and writes it back to Value, so each commit loops
 * through OnValueChanged again. Typed text is parsed when Enter is pressed or focus is lost. The
 * clock hands exist only after BuildClockFace has run, so hand updates before the first popup
 * opening do nothing.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using System.Globalization;
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.Controls;

/// <summary>
/// Compact in-app DateTimePicker. TextBox + Button (calendar icon) →
/// custom 7x6 day grid + HH:mm:ss spinners (replaces WinForms DateTimePicker).
/// </summary>
public partial class DateTimePickerControl : UserControl
{
    /// <summary>
    /// Binds two-way by default, so each commit from the picker or the text box is pushed back to
    /// the bound source without extra binding setup.
    /// </summary>
    public static readonly StyledProperty<DateTime?> ValueProperty =
        AvaloniaProperty.Register<DateTimePickerControl, DateTime?>(
            nameof(Value), defaultValue: null, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    /// <summary>The current value as a date + time.</summary>
    public DateTime? Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>
    /// Hour, minute and second shown by the spinners and clock. The spinner handlers wrap them with
    /// modulo, which keeps them in 0-23 and 0-59.
    /// </summary>
    private int _h, _m, _s;

    /// <summary>UI culture, so DayNames/MonthNames come in the app's selected language.</summary>
    private static CultureInfo UiCulture => Loc.Instance.Culture;

    // Date selected in the picker
    private DateTime _date = DateTime.Today;

    // Which month the calendar grid shows (synced to Value / navigation)
    private DateTime _viewMonth = DateTime.Today;

    public DateTimePickerControl()
    {
        InitializeComponent(loadXaml: true);

        // Runs OnValueChanged whenever Value changes, including the changes this control makes
        // itself in CommitFromPicker and CommitDisplayText.
        Avalonia.AvaloniaObjectExtensions.GetObservable(this, ValueProperty).Subscribe(new Avalonia.Reactive.AnonymousObserver<DateTime?>(OnValueChanged));

        ApplyWeekdayHeaders();
    }

    private void ApplyWeekdayHeaders()
    {
        // In .NET this array starts with Sunday, which matches the Sunday-first layout
        // BuildDayGrid builds, so Dow0 is the Sunday column.
        var d = UiCulture.DateTimeFormat.AbbreviatedDayNames;
        for (var i = 0; i < 7; i++)
        {
            var t = this.FindControl<TextBlock>("Dow" + i);
            if (t != null && i < d.Length) t.Text = d[i];
        }
    }

    /// <summary>
    /// A null value clears the text but leaves the picker fields as they were. OnTogglePopup then
    /// falls back to the current time on the next opening.
    /// </summary>
    private void OnValueChanged(DateTime? v)
    {
        var tb = this.FindControl<TextBox>("DisplayBox");
        if (tb is null)
            return;
        tb.Text = v.HasValue ? Einheiten.DatumZeitLang(v.Value) : "";

        // Watermark with the current locale's format
        var nfo = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
        // The watermark and the parser use CurrentCulture, while the calendar labels use the app's
        // UI culture, so the two can differ.
        tb.Watermark = $"{nfo.ShortDatePattern} {nfo.LongTimePattern}";

        // Picker-Sync (for the next opening of the popup)
        if (v.HasValue)
        {
            _date = v.Value.Date;
            // Pinning the view to day 1 keeps AddMonths from clamping. For example, day 31 plus
            // one month would become day 28 or 29 and stay there.
            _viewMonth = new DateTime(_date.Year, _date.Month, 1);
            _h = v.Value.Hour;
            _m = v.Value.Minute;
            _s = v.Value.Second;
            RefreshPickerUI();
        }
    }

    private void OnTogglePopup(object? sender, RoutedEventArgs e)
    {
        var popup = this.FindControl<Popup>("PickerPopup");
        if (!popup.IsOpen)
        {
            // Each opening reloads the fields from Value, or from the current time when Value is
            // null, so the popup always starts from the committed state. The clock shapes are
            // rebuilt from scratch each time.
            var dt = Value ?? DateTime.Now;
            _date = dt.Date; _viewMonth = new DateTime(_date.Year, _date.Month, 1);
            _h = dt.Hour; _m = dt.Minute; _s = dt.Second;
            RefreshPickerUI();
            BuildClockFace();
        }
        popup.IsOpen = !popup.IsOpen;
    }

    private void OnClose(object? s, RoutedEventArgs e) => this.FindControl<Popup>("PickerPopup").IsOpen = false;

    /// <summary>
    /// Month navigation moves only the visible month. The selected date and Value stay unchanged
    /// until a day button is clicked.
    /// </summary>
    private void OnPrevMonth(object? s, RoutedEventArgs e) { _viewMonth = _viewMonth.AddMonths(-1); BuildDayGrid(); if (this.FindControl<TextBlock>("MonthLabel") is { } ml) ml.Text = _viewMonth.ToString("MMMM yyyy", UiCulture); }
    private void OnNextMonth(object? s, RoutedEventArgs e) { _viewMonth = _viewMonth.AddMonths(+1); BuildDayGrid(); if (this.FindControl<TextBlock>("MonthLabel") is { } ml) ml.Text = _viewMonth.ToString("MMMM yyyy", UiCulture); }

    private void OnHourUp(object? s, RoutedEventArgs e) { _h = (_h + 1) % 24; CommitFromPicker(); }
    /// <summary>
    /// Adding 23 instead of subtracting 1 steps back without a negative remainder, so hour 0
    /// becomes 23. The minute and second handlers add 59 for the same reason.
    /// </summary>
    private void OnHourDown(object? s, RoutedEventArgs e) { _h = (_h + 23) % 24; CommitFromPicker(); }
    private void OnMinuteUp(object? s, RoutedEventArgs e) { _m = (_m + 1) % 60; CommitFromPicker(); }
    private void OnMinuteDown(object? s, RoutedEventArgs e) { _m = (_m + 59) % 60; CommitFromPicker(); }
    private void OnSecondUp(object? s, RoutedEventArgs e) { _s = (_s + 1) % 60; CommitFromPicker(); }
    private void OnSecondDown(object? s, RoutedEventArgs e) { _s = (_s + 59) % 60; CommitFromPicker(); }

    private void CommitFromPicker()
    {
        // _date holds midnight of the chosen day, so adding the three parts gives the full
        // timestamp. For example, _h=14, _m=5, _s=0 gives 14:05:00 on that day.
        var local = _date.AddHours(_h).AddMinutes(_m).AddSeconds(_s);
        // Setting Value runs OnValueChanged, which writes the text and refreshes the picker from
        // the same fields before the refresh below runs.
        Value = local;
        RefreshPickerUI();
    }

    private void RefreshPickerUI()
    {
        var dayLabel = this.FindControl<TextBlock>("DayLabel");
        if (dayLabel != null)
            dayLabel.Text = _date.ToString("dddd, MMM d, yyyy", UiCulture);

        var monthLabel = this.FindControl<TextBlock>("MonthLabel");
        if (monthLabel != null)
            monthLabel.Text = _viewMonth.ToString("MMMM yyyy", UiCulture);

        var ht = this.FindControl<TextBlock>("HourText");
        if (ht != null) ht.Text = _h.ToString("00");

        var mt = this.FindControl<TextBlock>("MinuteText");
        if (mt != null) mt.Text = _m.ToString("00");

        var st = this.FindControl<TextBlock>("SecondText");
        if (st != null) st.Text = _s.ToString("00");

        BuildDayGrid();
        UpdateClockHands();
    }

    private void BuildDayGrid()
    {
        var grid = this.FindControl<UniformGrid>("DayGrid");
        if (grid == null) return;
        grid.Children.Clear();

        var first = new DateTime(_viewMonth.Year, _viewMonth.Month, 1);
        // Backs up to the Sunday on or before the 1st. A month starting on a Wednesday gives an
        // offset of 3, so the grid begins three days earlier.
        var offset = (int)first.DayOfWeek; // Sunday=0
        var start = first.AddDays(-offset);

        // Forty-two cells are six weeks, enough for the worst case of a 6-day offset plus 31 days
        // (37 cells).
        for (var i = 0; i < 42; i++)
        {
            // Declared inside the loop, so each button's click handler keeps its own date rather
            // than the last one.
            var captured = start.AddDays(i);
            var b = new Button { Content = captured.Day.ToString() };
            b.Classes.Add("cal-day");
            // Days from the neighbouring months are dimmed. Clicking one moves the view to that
            // month below.
            if (captured.Month != _viewMonth.Month) b.Classes.Add("dim");
            if (captured.Date == _date) b.Classes.Add("sel");
            b.Click += (_, _) =>
            {
                _date = captured.Date;
                if (_date.Month != _viewMonth.Month)
                    _viewMonth = new DateTime(_date.Year, _date.Month, 1);
                CommitFromPicker();
            };
            grid.Children.Add(b);
        }
    }

    #region Clock face (analog, shows time only)

    /// <summary>
    /// Clock geometry is in canvas pixels: the centre sits at (90,90) and the face radius is 82, so
    /// the face fills a 164-pixel square inside the canvas.
    /// </summary>
    private const double ClockCx = 90, ClockCy = 90;
    private const double FaceR = 82;
    private const double HourLen = 44;
    private const double MinLen = 60;
    private const double SecLen = 70;

    private Avalonia.Controls.Shapes.Line? _hHand, _mHand, _sHand;

    private void BuildClockFace()
    {
        var canvas = this.FindControl<Canvas>("ClockCanvas");
        if (canvas == null) return;
        canvas.Children.Clear();

        var face = new Ellipse { Width = FaceR * 2, Height = FaceR * 2, Stroke = new SolidColorBrush(Color.Parse("#CCCCCC"), 1), StrokeThickness = 2, Fill = new SolidColorBrush(Color.Parse("#1A1A1A"), 1) };
        Canvas.SetLeft(face, ClockCx - FaceR); Canvas.SetTop(face, ClockCy - FaceR);
        canvas.Children.Add(face);

        for (var i = 0; i < 60; i++)
        {
            var major = i % 5 == 0;
            // Each minute tick is 6 degrees, measured clockwise from 12 o'clock. Screen y grows
            // downward, which is why x adds r·sin(a) and y subtracts r·cos(a).
            var a = i * 6 * Math.PI / 180.0;
            // Every fifth tick starts 8 px inside the rim and is drawn thicker. The others start 4
            // px inside.
            var r1 = major ? FaceR - 8 : FaceR - 4;
            var line = new Avalonia.Controls.Shapes.Line { StartPoint = new Avalonia.Point(ClockCx + r1 * Math.Sin(a), ClockCy - r1 * Math.Cos(a)), EndPoint = new Avalonia.Point(ClockCx + FaceR * Math.Sin(a), ClockCy - FaceR * Math.Cos(a)), Stroke = new SolidColorBrush(Color.Parse("#CCCCCC"), 1), StrokeThickness = major ? 2 : 1 };
            canvas.Children.Add(line);
        }
        for (var i = 1; i <= 12; i++)
        {
            var a = i * 30 * Math.PI / 180.0;
            var r = FaceR - 18;
            var label = new TextBlock { Text = i.ToString(), Foreground = new SolidColorBrush(Color.Parse("#CCCCCC"), 1), FontSize = 12, FontWeight = Avalonia.Media.FontWeight.SemiBold, Width = 20, Height = 20, TextAlignment = Avalonia.Media.TextAlignment.Center };
            // Shifting by about half the 20×20 box centres each numeral on its point, 18 px inside
            // the rim.
            Canvas.SetLeft(label, ClockCx + r * Math.Sin(a) - 10); Canvas.SetTop(label, ClockCy - r * Math.Cos(a) - 9);
            canvas.Children.Add(label);
        }

        _hHand = new Avalonia.Controls.Shapes.Line { Stroke = Brushes.LimeGreen, StrokeThickness = 6 };
        _mHand = new Avalonia.Controls.Shapes.Line { Stroke = Brushes.RoyalBlue, StrokeThickness = 4 };
        _sHand = new Avalonia.Controls.Shapes.Line { Stroke = Brushes.Red, StrokeThickness = 2 };
        // Added after the face, ticks and numerals so the hands draw on top of them. The hub comes
        // last and covers where the hands meet.
        canvas.Children.Add(_hHand); canvas.Children.Add(_mHand); canvas.Children.Add(_sHand);

        var hub = new Ellipse { Width = 8, Height = 8, Fill = new SolidColorBrush(Color.Parse("#CCCCCC"), 1) };
        Canvas.SetLeft(hub, ClockCx - 4); Canvas.SetTop(hub, ClockCy - 4);
        canvas.Children.Add(hub);

        UpdateClockHands();
    }

    private void UpdateClockHands()
    {
        // All three hands are created together in BuildClockFace, so checking one of them is
        // enough to guard the later null-forgiving accesses.
        if (_hHand == null) return;
        // The hour hand moves 30 degrees per hour plus a share from the minutes. For example,
        // 14:30 gives (2 + 0.5) × 30 = 75 degrees.
        var ha = ((_h % 12) + _m / 60.0) * 30 * Math.PI / 180.0;
        var ma = (_m + _s / 60.0) * 6 * Math.PI / 180.0;
        var sa = _s * 6 * Math.PI / 180.0;
        _hHand.StartPoint = new Avalonia.Point(ClockCx, ClockCy);
        _hHand.EndPoint = new Avalonia.Point(ClockCx + HourLen * Math.Sin(ha), ClockCy - HourLen * Math.Cos(ha));
        _mHand!.StartPoint = new Avalonia.Point(ClockCx, ClockCy);
        _mHand.EndPoint = new Avalonia.Point(ClockCx + MinLen * Math.Sin(ma), ClockCy - MinLen * Math.Cos(ma));
        _sHand!.StartPoint = new Avalonia.Point(ClockCx, ClockCy);
        _sHand.EndPoint = new Avalonia.Point(ClockCx + SecLen * Math.Sin(sa), ClockCy - SecLen * Math.Cos(sa));
    }

    #endregion

    #region Manual text input (DisplayBox)

    private void OnDisplayKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            CommitDisplayText();
    }

    private void OnDisplayLostFocus(object? sender, RoutedEventArgs e) => CommitDisplayText();

    private void CommitDisplayText()
    {
        var raw = this.FindControl<TextBox>("DisplayBox").Text?.Trim() ?? "";
        // Clearing the text is the way to set Value to null.
        if (string.IsNullOrEmpty(raw)) { Value = null; return; }

        var sep = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
        // When the culture's date separator is not a dot, dotted input is tried first as
        // day.month.year, so it is not handed to a culture parser that expects another order.
        if (raw.Contains('.') && sep != ".")
        {
            if (DateTime.TryParseExact(raw, new[] { "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm", "d.M.yyyy HH:mm:ss", "d.M.yyyy HH:mm" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var de))
            { Value = de; return; }
        }
        if (DateTime.TryParse(raw, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var dt))
        { Value = dt; return; }

        // Last resort: invariant day-first dotted forms and year-month-day forms, either with or
        // without seconds.
        if (DateTime.TryParseExact(raw, new[] { "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed))
        { Value = parsed; return; }

        // No format matched and Value was not changed, so no change notification fires. Calling
        // the handler directly puts the last valid value back into the text box.
        OnValueChanged(Value);
    }

    #endregion
}
