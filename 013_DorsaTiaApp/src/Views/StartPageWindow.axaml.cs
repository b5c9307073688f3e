using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class StartPageWindow : Window
{
    // Pages laid out side by side and paged horizontally.
    public const int PageCount = 5;
    private readonly ISettingsService? _settings;
    private readonly MainWindowViewModel? _main;
    private readonly Window? _actionOwner;
    private int _page;
    private bool _dragging;
    private Point _dragStart;
    private double _dragStartOffset;

    /// <summary>
    /// The parameterless constructor runs without settings, main view model or owner, so every use
    /// of those fields must tolerate null.
    /// </summary>
    public StartPageWindow() : this(new StartPageViewModel(null), null, null, null) { }

    public StartPageWindow(StartPageViewModel vm, ISettingsService? settings,
        MainWindowViewModel? main, Window? actionOwner)
    {
        _settings = settings;
        _main = main;
        _actionOwner = actionOwner;
        DataContext = vm;
        InitializeComponent();
        // Tunnel routing with handledEventsToo catches the wheel before the scroller's own
        // handler, even if a child marked it handled, so the wheel can never leave the offset
        // between pages.
        PagesScroller.AddHandler(InputElement.PointerWheelChangedEvent, OnWheel, RoutingStrategies.Tunnel, handledEventsToo: true);
        PagesScroller.AddHandler(Gestures.ScrollGestureEndedEvent, OnScrollGestureEnded, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        PagesScroller.PointerPressed += OnDragStart;
        PagesScroller.PointerMoved += OnDragMove;
        PagesScroller.PointerReleased += OnDragEnd;
        // Losing capture ends the drag without a snap.
        PagesScroller.PointerCaptureLost += (_, _) => _dragging = false;
        // Page 0 is set again once the window opens, because the layout and page width are not
        // known in the constructor.
        Opened += (_, _) => GoToPage(0);
        // The terms of use are online only, so the button is disabled in offline mode.
        TermsOfUseButton.IsEnabled = main?.Map.IsOfflineModeActive != true;
    }

    /// <summary>Width of one page.</summary>
    private double PageWidth => Pages.Bounds.Width > 0 ? Pages.Bounds.Width / PageCount : 960;

    /// <summary>Shows the window only when the start page is checked for display (always allowed when manual).</summary>
    public static async Task ShowAsync(Window owner, ISettingsService settings, MainWindowViewModel main, bool onlyIfRequested = false)
    {
        // Settings are read only for the automatic display; a manual open ignores the flag.
        if (onlyIfRequested && !settings.Get("DisplayStartPage", true))
            return;
        var window = new StartPageWindow(new StartPageViewModel(settings), settings, main, owner);
        await window.ShowDialog(owner);
    }

    /// <summary>Scrolls so the chosen page fills the viewport.</summary>
    private void GoToPage(int page)
    {
        // Clamping keeps the arrow buttons harmless at either end, so no bounds checks are needed
        // in their handlers.
        _page = Math.Clamp(page, 0, PageCount - 1);
        PagesScroller.Offset = new Vector(_page * PageWidth, 0);
    }

    private void OnScrollLeft(object? sender, RoutedEventArgs e) => GoToPage(_page - 1);

    private void OnScrollRight(object? sender, RoutedEventArgs e) => GoToPage(_page + 1);

    /// <summary>Swallows mouse-wheel scrolling.</summary>
    private void OnWheel(object? sender, PointerWheelEventArgs e)
    {
        e.Handled = true; // pages snap one at a time; no free scrolling
    }

    private void OnScrollGestureEnded(object? sender, ScrollGestureEndedEventArgs e) => SnapToNearestPage();

    /// <summary>Snaps the scroll position to whole page widths, tolerating floating-point offsets.</summary>
    private void SnapToNearestPage()
    {
        var width = PageWidth;
        // Guards the division against a zero width.
        if (width <= 0) return;
        // Rounding picks the nearer page: with width 960, an offset of 1500 gives 1.56, so page 2;
        // 1400 gives 1.46, so page 1.
        GoToPage((int)Math.Round(PagesScroller.Offset.X / width));
    }

    /// <summary>Grab-and-drag scrolling (a left button press starts the drag).</summary>
    private void OnDragStart(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(PagesScroller).Properties.IsLeftButtonPressed)
            return;
        _dragging = true;
        _dragStart = e.GetPosition(PagesScroller);
        _dragStartOffset = PagesScroller.Offset.X;
    }

    private void OnDragMove(object? sender, PointerEventArgs e)
    {
        if (!_dragging) return;
        var dx = e.GetPosition(PagesScroller).X - _dragStart.X;
        // Clamp so a drag never scrolls past the last page; Max with 0 covers a viewport wider
        // than the content, where maxOffset would be negative.
        var maxOffset = Math.Max(0, Pages.Bounds.Width - PagesScroller.Bounds.Width);
        // Dragging right (positive dx) moves back toward earlier pages, hence the subtraction.
        var x = Math.Clamp(_dragStartOffset - dx, 0, maxOffset);
        PagesScroller.Offset = new Vector(x, PagesScroller.Offset.Y);
    }

    private void OnDragEnd(object? sender, PointerReleasedEventArgs e)
    {
        if (!_dragging) return;
        _dragging = false;
        SnapToNearestPage();
    }

    /// <summary>Opens a jump-start tile: a feature page or a Help link.</summary>
    public async void OpenTile(StartPageTileViewModel tile)
    {
        // Falls back to this window as the owner when none was given, as with the parameterless
        // constructor.
        await StartPageLaunchWindow.ShowAsync(tile, this, _actionOwner ?? this, _main, _settings);
    }

    private void OnTermsOfUseClick(object? sender, RoutedEventArgs e)
    {
        StartPageActionRunner.OpenUrl("https://www.example-vendor.example/terms-of-use");
    }

    private void OnOnlineHelpClick(object? sender, RoutedEventArgs e)
    {
        StartPageActionRunner.OpenUrl(StartPageViewModel.OnlineHelpUrl);
    }

    /// <summary>Opens the jump-start video list.</summary>
    private async void OnJumpStartClick(object? sender, RoutedEventArgs e)
    {
        await JumpStartWindow.ShowAsync(this);
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
