/*
 * Embeds a video player in a native web view and drives it from Avalonia controls. Open records
 * the path, start position and autoplay flag; once a browser exists, LoadPage has a VideoServer
 * serve the file and points the browser at the returned address, and a 200 ms timer then polls the
 * page's state through script calls. The first poll that reports a positive duration marks the
 * player ready and applies the pending start position and autoplay; later polls update the
 * position slider and pick up fullscreen requests from the page. Slider and button handlers send
 * script commands back through RunAsync, and detaching from the visual tree tears down both the
 * browser and the server.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Platform;
using DorsaTia.App.Services;
using DorsaTia.App.Views;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Controls;

public partial class VideoPlayerView : UserControl
{
	/// <summary>
	/// Created when the control is attached, and reset to null on shutdown or when creation fails;
	/// while it is null, script commands are skipped.
	/// </summary>
	private NativeWebView? _browser;
	/// <summary>
	/// Created by the first LoadPage and reused for later videos; Close only clears it, while
	/// Shutdown disposes it.
	/// </summary>
	private VideoServer? _server;
	private readonly DispatcherTimer _timer;

	private string? _videoPath;
	/// <summary>
	/// Becomes true on the first poll that reports a positive duration; until then start position
	/// and autoplay are pending, script failures are not logged, and a media error stops the
	/// player.
	/// </summary>
	private bool _ready;
	/// <summary>
	/// Set while the pointer is down on the position slider, so polling does not overwrite the
	/// value being dragged and value changes are sent to the page as seeks.
	/// </summary>
	private bool _manualSliderMove;
	/// <summary>
	/// Marks slider changes made by SetSlider so the change handler does not send them back to the
	/// page as seeks.
	/// </summary>
	private bool _updatingSlider;

	/// <summary>Verhindert, dass zwei Abfragerunden gleichzeitig laufen.</summary>
	private bool _polling;
	/// <summary>
	/// Applied once, when the page first reports a duration; a value of 0 or less means playback
	/// starts at the beginning.
	/// </summary>
	private double _startPosition;
	private bool _autoPlay;

	public VideoPlayerView()
	{
		InitializeComponent();

		// A 200 ms interval gives about five position updates per second.
		_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };

		// The handler awaits script calls, so a slow round can overlap the next tick; the _polling
		// flag skips such overlapping rounds.
		_timer.Tick += async (_, _) => await PollAsync();

		// Registered with handledEventsToo so the flag still changes when the slider itself has
		// already handled the pointer event.
		PositionSlider.AddHandler(PointerPressedEvent, (_, _) => { _manualSliderMove = true; }, RoutingStrategies.Bubble, handledEventsToo: true);
		PositionSlider.AddHandler(PointerReleasedEvent, (_, _) => { _manualSliderMove = false; }, RoutingStrategies.Bubble, handledEventsToo: true);

		PositionSlider.PropertyChanged += OnPositionSliderPropertyChanged;
		VolumeSlider.PropertyChanged += OnVolumeSliderPropertyChanged;

		// Setup happens on attach and Shutdown runs on detach, so re-attaching the control builds
		// a new browser and server.
		AttachedToVisualTree += (_, _) => InitializeBrowser();
		DetachedFromVisualTree += (_, _) => Shutdown();
	}

	/// <summary>Pfad des aktuell geladenen Videos.</summary>
	public string? VideoPath => _videoPath;

	/// <summary>Zuletzt bekannte Wiedergabeposition - damit der Wechsel in die
	/// Vollbildansicht nicht an den Anfang des Videos springt.</summary>
	public double CurrentPosition { get; private set; }

	/// <summary>Wird ausgeloest, wenn das Vollbild angefordert wird. Der Aufrufer
	/// kann dann <see cref="VideoPath"/> und <see cref="CurrentPosition"/> in die
	/// Vollbildansicht uebernehmen.</summary>
	public event EventHandler? FullScreenRequested;

	/// <summary>
	/// Resolved on each access; it is null when no provider or settings service is registered, and
	/// callers then fall back to defaults.
	/// </summary>
	private static ISettingsService? Settings => App.Services?.GetService<ISettingsService>();

	/// <summary>Schaltet die Steuerleiste fuer die Vollbildansicht um: schwarzer
	/// Hintergrund, kein Teilen, groesseres Vollbild-Symbol fuer "zurueck".</summary>
	public void UseFullScreenLayout()
	{
		Background = Brushes.Black;
		VideoHost.Background = Brushes.Black;
		ButtonShare.IsVisible = false;
		ButtonFullScreen.Content = "\uE1D8";
		ButtonFullScreen.Width = ButtonFullScreen.Height = 50;
	}

	private void InitializeBrowser()
	{
		// The saved volume is applied on every attach, even when a browser already exists; a value
		// outside 0..100 falls back to 50.
		var volumeSet = Settings?.Get<double>("VideoPlayerVolume", 50) ?? 50;

		VolumeSlider.Value = volumeSet is >= 0 and <= 100 ? volumeSet : 50;

		// Only the first attach after a shutdown creates a browser.
		if (_browser != null)
			return;

		// Without a web view runtime, a localized message is shown instead and the control stays
		// without a browser.
		if (!WebViewAvailability.IsAvailable)
		{
			NoWebViewText.Text = Loc.Instance["St_VpNoWebView"];
			NoWebViewPanel.IsVisible = true;
			return;
		}

		try
		{
			_browser = new NativeWebView();
			VideoHost.Children.Add(_browser);

			// A video opened before the control was attached is loaded now.
			if (_videoPath != null)
				LoadPage();
		}
		catch (Exception ex)
		{
			DebugLog.Write($"[Videoplayer] Eingebetteter Browser liess sich nicht anlegen: {ex.Message}");
			_browser = null;
			NoWebViewPanel.IsVisible = true;
		}
	}

	/// <summary>Laedt das uebergebene Video. Fehlt die Datei, wird der Player geleert.</summary>
	public void Open(string videoPath, double startPosition = 0, bool autoPlay = false)
	{
		// A missing file clears the player rather than keeping the previous video.
		if (videoPath == null || !File.Exists(videoPath))
		{
			Close();
			return;
		}

		_videoPath = videoPath;
		_startPosition = startPosition;
		_autoPlay = autoPlay;

		// Without a browser the path is only remembered, and InitializeBrowser loads it later.
		if (_browser != null)
			LoadPage();
	}

	/// <summary>Gibt das Video frei: anhalten, Quelle loesen und den Pufferserver
	/// leeren.</summary>
	public void Close()
	{
		_videoPath = null;
		_ready = false;
		_timer.Stop();
		// Removing the source and reloading makes the page's video element let go of the current
		// file.
		RunAsync("v.pause();v.removeAttribute('src');v.load();");
		// The server object stays alive so the next Open can reuse it.
		_server?.Clear();
		SetSlider(0, 0);
	}

	/// <summary>Laedt die Player-Seite fuer das aktuelle Video in den eingebetteten Browser.</summary>
	private void LoadPage()
	{
		if (_browser == null || _videoPath == null)
			return;

		try
		{
			_server ??= new VideoServer();

			// Serve receives the current slider volume converted by VideoPlayerPage, so the new
			// page starts at the saved level.
			var uri = _server.Serve(_videoPath, VideoPlayerPage.VolumeFromSetting(VolumeSlider.Value));

			// Resetting _ready makes polling wait for the new video's duration before it applies
			// the start position and autoplay.
			_ready = false;
			NoWebViewPanel.IsVisible = false;
			_browser.IsVisible = true;
			SetSlider(0, 0);
			_browser.Source = uri;
			_timer.Start();
		}
		catch (Exception ex)
		{
			DebugLog.Write($"[Videoplayer] Seite fuer '{_videoPath}' liess sich nicht laden: {ex.Message}");
		}
	}

	/// <summary>Stoppt Abfragen und Video, trennt die WebView vom VisualTree und
	/// beendet den Server.</summary>
	private void Shutdown()
	{
		_timer.Stop();
		_ready = false;

		// The field is cleared before the script runs and before disposal, so RunAsync calls from
		// now on find no browser.
		var browser = _browser;

		_browser = null;

		if (browser != null)
		{
			try
			{
				// Errors from the pause script are ignored because the browser is removed either
				// way.
				browser.InvokeScript("v.pause();v.removeAttribute('src');v.load();");
			}
			catch
			{
			}

			VideoHost.Children.Remove(browser);

			// Disposed only when the web view type implements IDisposable.
			if (browser is IDisposable disposable)
				disposable.Dispose();
		}

		_server?.Dispose();
		_server = null;

		DebugLog.Write("[Videoplayer] geschlossen: Browser entsorgt, Server beendet.");
	}

	/// <summary>Ob der eingebettete Player geschlossen ist (Browser entsorgt, Puffer
	/// beendet).</summary>
	public bool IsShutDown => _browser == null && _server == null;

	/// <summary>Fuehrt einen Player-Befehl aus und liefert die Antwort der Seite.</summary>
	private async Task<string?> RunAsync(string script)
	{
		// Returns null both without a browser and when the script throws; callers treat null as no
		// answer.
		if (_browser == null)
			return null;

		try
		{
			return await _browser.InvokeScript(script);
		}
		catch (Exception ex)
		{
			// Failures before the page is ready are expected while it loads, so only failures
			// after that are logged.
			if (_ready)
				DebugLog.Write("[Videoplayer] Skript fehlgeschlagen: " + ex.Message);

			return null;
		}
	}

	/// <summary>Holt den Zustand des Videos und aktualisiert Schieber und Vollbild.</summary>
	private async Task PollAsync()
	{
		// Skips the round while a previous round still runs, or when there is no browser or no
		// loaded video.
		if (_polling || _browser == null || _videoPath == null)
			return;

		_polling = true;

		try
		{
			// While the page loads, its state function may not exist yet and the script returns an
			// empty string; a null parse result ends the round.
			var state = VideoPlayerPage.ParseState(await RunAsync("window.tdState ? window.tdState() : ''"));

			if (state == null)
				return;

			// Example: with _startPosition 12.5 and _autoPlay true, the first state with a
			// duration above zero seeks to 12.5 and then starts playback; later polls skip this
			// block.
			if (!_ready && state.Value.State.Duration > 0)
			{
				_ready = true;

				if (_startPosition > 0)
					await RunAsync(VideoPlayerPage.SetPosition(_startPosition, false));

				if (_autoPlay)
					await RunAsync("v.play();");
			}

			// Only a media error reported before any duration was seen stops the timer and hides
			// the browser; once ready, rounds go on despite an error code.
			if (state.Value.State.ErrorCode != 0 && !_ready)
			{
				DebugLog.Write($"[Videoplayer] Video nicht abspielbar (MediaError {state.Value.State.ErrorCode}): {_videoPath}");

				_timer.Stop();
				NoWebViewText.Text = Loc.Instance["St_VpCannotPlay"];
				NoWebViewPanel.IsVisible = true;

				if (_browser != null)
					_browser.IsVisible = false;

				return;
			}

			// Updated even while the user drags the slider, so fullscreen resumes from the playing
			// position.
			CurrentPosition = state.Value.State.Position;

			if (!_manualSliderMove)
				SetSlider(state.Value.State.Position, state.Value.State.Duration);

			// The page signals fullscreen through a flag, which is reset first so the next poll
			// does not raise the request again.
			if (state.Value.Fullscreen)
			{
				await RunAsync("window.tdFull=false;");
				RequestFullScreen();
			}
		}
		finally
		{
			_polling = false;
		}
	}

	/// <summary>
	/// Example: SetSlider(75, 60) gives Maximum 60 and Value 60; a negative max gives Maximum 0 and
	/// Value 0.
	/// </summary>
	private void SetSlider(double value, double max)
	{
		_updatingSlider = true;

		try
		{
			PositionSlider.Maximum = Math.Max(0, max);
			PositionSlider.Value = Math.Clamp(value, 0, PositionSlider.Maximum);
		}
		finally
		{
			_updatingSlider = false;
		}
	}

	private void OnPositionSliderPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		// Only changes made while the pointer is down reach the page; changes from SetSlider and
		// value changes without a pointer press are dropped.
		if (e.Property != RangeBase.ValueProperty || _updatingSlider || !_manualSliderMove)
			return;

		// Maximum stays 0 until a duration is known, so seeks before that point are dropped.
		if (PositionSlider.Maximum <= 0)
			return;

		RunAsync(VideoPlayerPage.SetPosition(PositionSlider.Value, true));
	}

	private void OnVolumeSliderPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		// Solange der Player nicht sichtbar ist, bleibt das gemerkte Volumen unberuehrt.
		if (e.Property != RangeBase.ValueProperty || !IsVisible)
			return;

		// Volume is kept in 0..100 and sent to the page as 0..1, so 40 becomes 0.4.
		var value = VolumeSlider.Value;

		if (value is < 0 or > 100)
			return;

		// Every accepted change is written and saved at once, so the next attach restores it.
		if (Settings is { } settings)
		{
			settings.Set("VideoPlayerVolume", value);
			settings.Save();
		}

		RunAsync(VideoPlayerPage.SetVolume(value / 100.0));
	}

	private void OnPlayClick(object? sender, RoutedEventArgs e) => RunAsync("v.play();");

	private void OnPauseClick(object? sender, RoutedEventArgs e) => RunAsync("v.pause();");

	/// <summary>
	/// Pauses, rewinds to zero and plays again.
	/// </summary>
	private void OnRepeatClick(object? sender, RoutedEventArgs e) => RunAsync("v.pause();v.currentTime=0;v.play();");

	private void OnMuteClick(object? sender, RoutedEventArgs e) => RunAsync("v.muted=true;");

	private void OnUnMuteClick(object? sender, RoutedEventArgs e) => RunAsync("v.muted=false;");

	private void OnSystemPlayerClick(object? sender, RoutedEventArgs e)
	{
		if (_videoPath == null)
			return;

		// Falls back to DesktopPlatformService when no platform service is registered.
		try
		{
			(App.Services?.GetService<IPlatformService>() ?? new DesktopPlatformService()).OpenFile(_videoPath);
		}
		catch (Exception ex)
		{
			DebugLog.Write("[Videoplayer] Systemplayer liess sich nicht starten: " + ex.Message);
		}
	}

	private async void OnShareClick(object? sender, RoutedEventArgs e)
	{
		// The path is copied to a local so a Close during the awaits below does not change which
		// file is shared.
		var source = _videoPath;

		if (source == null || !File.Exists(source))
			return;

		var top = TopLevel.GetTopLevel(this);

		if (top == null)
			return;

		try
		{
			var settings = Settings;
			var folderPath = settings?.Get<string>("LastVideoFolder", null);

			// Falls back to the user's Videos folder when no stored folder exists.
			if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
				folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

			IStorageFolder? startFolder = null;

			// GetFolderPath can return an empty string, hence the second check before asking the
			// storage provider.
			if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
				startFolder = await top.StorageProvider.TryGetFolderFromPathAsync(folderPath);

			var save = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
			{
				Title = Loc.Instance["St_VpShareVideo"],
				SuggestedFileName = Path.GetFileName(source),
				DefaultExtension = "mp4",
				SuggestedStartLocation = startFolder,
				FileTypeChoices = new[]
				{
					new FilePickerFileType(Loc.Instance["St_VpVideoFiles"])
					{
						Patterns = new[] { "*.mp4" },
					},
					new FilePickerFileType(Loc.Instance["St_VpAllFiles"])
					{
						Patterns = new[] { "*.*" },
					},
				},
			});

			// A cancelled dialog, or a chosen location without a local path, ends the method here.
			var target = save?.TryGetLocalPath();

			if (string.IsNullOrEmpty(target))
				return;

			if (settings != null)
			{
				// Remembers the chosen folder as the start location for the next share.
				settings.Set("LastVideoFolder", Path.GetDirectoryName(target) ?? "");
				settings.Save();
			}

			// Full paths are compared case-insensitively, so choosing the source file itself as
			// the target skips the copy.
			if (!string.Equals(Path.GetFullPath(target), Path.GetFullPath(source), StringComparison.OrdinalIgnoreCase))
				File.Copy(source, target, overwrite: true);
		}
		catch (Exception ex)
		{
			DebugLog.Write($"[Videoplayer] Teilen fehlgeschlagen: {ex}");

			// The error box needs a Window as its owner, so it is shown only when the top level is
			// one.
			if (top is Window owner)
				await MessageBox.ShowAsync(owner, ex.Message, Loc.Instance["St_VpShareVideo"], MessageBoxIcon.Error);
		}
	}

	private void OnFullScreenClick(object? sender, RoutedEventArgs e)
	{
		RequestFullScreen();
	}

	/// <summary>Fordert das Vollbild an. Ohne abonnierten Handler wird direkt die
	/// Vollbildansicht fuer die geladene Datei geoeffnet.</summary>
	private async void RequestFullScreen()
	{
		// With a subscriber, the caller handles fullscreen through VideoPath and CurrentPosition,
		// and nothing else happens here.
		if (FullScreenRequested != null)
		{
			FullScreenRequested(this, EventArgs.Empty);
			return;
		}

		if (_videoPath == null || TopLevel.GetTopLevel(this) is not Window owner)
			return;

		// Das Hauptvideo anhalten, damit nicht zwei Videos gleichzeitig laufen.
		await RunAsync("v.pause();");

		// Uses the last polled position, so the fullscreen view continues near where the embedded
		// video stopped.
		var position = CurrentPosition;

		await VideoFullScreenWindow.ShowAsync(owner, _videoPath!, position);
	}
}
