using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

/// <summary>
/// Its philosophy: it must never disappear unexpectedly.
/// - Clicking X / ESC closes it (hides it); the view itself is kept.
/// </summary>
public partial class RoutingResultsWindow : Window, IWindowPersistance
{
	public const string KeySideBar = "RoutingResultsViewSideBar";
	public const string KeyIsPinned = "RoutingResultsViewIsPinned";
	public string PersistanceName => "RoutingResultsView";

	/// <summary>
	/// Subtracts a fixed 140 DIPs; unmeasured (NaN) or narrow widths up to 140 yield 0 rather than
	/// a negative width.
	/// </summary>
	public static readonly IValueConverter WidthWithMargin =
		new FuncValueConverter<double, double>(w => double.IsNaN(w) || w <= 140 ? 0 : w - 140);

	private readonly ISettingsService? _settings;
	private readonly WarningFilterStore? _filter;

	private bool _isSideBar;
	private bool _isPinned;

	public event Action? ClosedByUser;

	public RoutingResultsWindow()
	{
		InitializeComponent();

		WindowPositionManager.Current.Attach(this);

		UpdateTitleButtons();
	}

	/// <summary>
	/// State for the filter store + settings persistence (DataContext is only a view model)
	/// </summary>
	public RoutingResultsWindow(RoutingResultsViewModel vm, ISettingsService settings, WarningFilterStore filter) : this()
	{
		_settings = settings;
		_filter = filter;
		DataContext = vm;

		// Sidebar mode defaults to on and pinning to off when nothing is stored yet.
		_isSideBar = settings.Get(KeySideBar, true);
		_isPinned = settings.Get(KeyIsPinned, false);

		UpdateTitleButtons();

		// Re-filters through the current DataContext on each change, so a replaced view model is
		// picked up.
		FilterView.FilterChanged += () => Vm?.RefreshFilter();

		Closing += OnClosingHideInstead;
	}

	private RoutingResultsViewModel? Vm => DataContext as RoutingResultsViewModel;

	public bool IsPinned
	{
		get => _isPinned;
		private set
		{
			if (_isPinned == value) return;
			_isPinned = value;
			_settings?.Set(KeyIsPinned, value);
			UpdateTitleButtons();
		}
	}

	public bool IsSideBar
	{
		get => _isSideBar;
		private set
		{
			// Skips redundant settings writes and button updates when the value is unchanged.
			if (_isSideBar == value) return;
			_isSideBar = value;

			// Exit maximized state when switching to sidebar mode.
			if (WindowState == WindowState.Maximized)
				WindowState = WindowState.Normal;

			_settings?.Set(KeySideBar, value);
			UpdateTitleButtons();
		}
	}

	// ---- Calculation start / end notifications ----

	/// <summary>
	/// Hands this route's warnings (an empty list when there is no route) and the filter store to the filter view.
	/// Does nothing while no filter store is set.
	/// </summary>
	public void Refresh(GpxRoute? route)
	{
		if (_filter == null) return;
		FilterView.Refresh(route?.Warnings ?? [], _filter);
	}

	// ---- Title bar ----

	private void UpdateTitleButtons()
	{
		QuitSidebarButton!.IsVisible = _isSideBar;
		ToSidebarButton.IsVisible = !_isSideBar;
		PinButton.IsVisible = !_isPinned;
		UnpinButton.IsVisible = _isPinned;
	}

	private void OnPinClick(object? sender, RoutedEventArgs e) => IsPinned = true;
	private void OnUnpinClick(object? sender, RoutedEventArgs e) => IsPinned = false;

	// Sidebar transition / release: change physically so the title button always stays in the top right in sidebar mode
	private void OnToSidebarClick(object? sender, RoutedEventArgs e)
	{
		IsSideBar = true;

		if (Owner is not Window main)
			return;
		var screen = Screens.ScreenFromWindow(main) ?? Screens.Primary;
		if (screen == null)
			return;

		var scaling = screen.Scaling;
		// Top gap in DIPs left above the sidebar: 5 when the main view model reports full screen,
		// otherwise 40.
		var dipHeight = (main.DataContext as MainWindowViewModel)?.IsFullScreen == true ? 5 : 40;
		if (main.WindowState is WindowState.Maximized or WindowState.FullScreen)
		{
			// Full screen: right end of the screen
			var wa = screen.WorkingArea;
			// Working area is in physical pixels; dividing by scaling gives DIPs for Height, while
			// Position stays in pixels. Example: 2160 px at scaling 1.5 with dipHeight 40 gives
			// 1440 - 40 - 20 = 1380 DIPs.
			Height = wa.Height / scaling - dipHeight - 20;
			Position = new PixelPoint(
				(int)(wa.Right - (Width * scaling) - (20 * scaling)),
				(int)(wa.Y + dipHeight * scaling));
		}
		else
		{
			// If normal: the right end of the main window
			Height = main.Bounds.Height - dipHeight - 15;
			// Bounds and Width are DIPs, so the offset is scaled before adding to the main
			// window's pixel position. Example: width 1200, sidebar 396, scaling 1.25 puts it
			// (1200 - 396 - 10) * 1.25 = 992 px right of the main window.
			Position = new PixelPoint(
				(int)(main.Position.X + ((main.Bounds.Width - Width - 10) * scaling)),
				(int)(main.Position.Y + ((dipHeight + 5) * scaling)));
		}
	}

	private void OnQuitSidebarClick(object? sender, RoutedEventArgs e)
	{
		IsSideBar = false;
		if (Owner is not Window main)
			return;

		// Normal: position it at the bottom right of the main window
		var scaling = (Screens.ScreenFromWindow(main) ?? Screens.Primary)?.Scaling ?? 1.0;
		// Leaving the sidebar shrinks to the minimum size before Position uses Width and Height,
		// so the window sits 80 DIPs inside the main window's bottom right.
		Height = MinHeight;
		Width = MinWidth;
		Position = new PixelPoint(
			(int)(main.Position.X + ((main.Bounds.Width - Width - 80) * scaling)),
			(int)(main.Position.Y + ((main.Bounds.Height - Height - 80) * scaling)));
	}

	// ---- Closing: hide instead, preserving the display state ----

	private void OnClosingHideInstead(object? sender, WindowClosingEventArgs e)
	{
		// Without this guard the handler would cancel every close, so a hidden window could never
		// be closed for real.
		if (!IsVisible) return;        // Already hidden -> let it be (just in case WM/explicit Close invokes it)

		e.Cancel = true;               // App specification: just hide on close, do not terminate the view
		Vm?.BeforeClose();
		Hide();
		// Raised only here, after hiding, so listeners see a user close; HideQuietly never raises
		// it.
		ClosedByUser?.Invoke();
	}

	/// <summary>Invisible only when it is visible (differs from OnClosingHideInstead on whether to fire ClosedByUser)</summary>
	public void HideQuietly()
	{
		if (!IsVisible) return;
		Vm?.BeforeClose();
		Hide();
	}
}
