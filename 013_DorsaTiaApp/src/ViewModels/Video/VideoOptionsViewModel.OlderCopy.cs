/*
 * Holds the choices and current selections for rendering a track video. Fixed lists cover
 * still-image counts, colours, line styles, playback speeds and frame rates, each entry paired
 * with a display text. There is one observable property per selection, plus several on/off
 * switches. The [ObservableProperty] fields generate public properties that raise change
 * notifications, so a bound view follows each selection. VideoLinie and VideoFarbe are the item
 * types of the line and colour lists, and each line style carries its own adjustable width and
 * opacity.
 */
using Avalonia.Collections;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels.Video
{
	public partial class VideoOptionsViewModel : ObservableObject
	{
		/// <summary>
		/// Offered counts for still frames at the start and end; the first two entries are labelled
		/// choices, while the rest show their own value as text.
		/// </summary>
		public IReadOnlyList<VideoAuswahl<int>> Standbilder { get; } =
		[
			new (0, Lesezeichens.Keines),
			new (VideoConstants.AlleWaypoints, Texts.AllWaypoints),
			new (0, "0"),
			new (3, "3"),
			new (5, "5"),
			new (10, "10"),
			new (20, "20"),
			new (30, "30"),
			new (40, "40"),
			new (50, "50"),
			new (60, "60"),
			new (70, "70"),
			new (80, "80"),
			new (90, "90"),
			new (100, "100"),
			new (150, "150"),
			new (200, "200"),
			new (250, "250"),
			new (300, "300"),
		];

		[ObservableProperty]
		private VideoAuswahl<int> standbildAnfang;

		[ObservableProperty]
		private VideoAuswahl<int> standbildEnde;

		public IReadOnlyList<VideoFarbe> Farben { get; } =
		[
			new (Colors.Aqua, Texts.Aqua),
			new (Colors.BlueViolet, Texts.BlueViolet),
			new (Colors.Blue, Texts.Blue),

			new (Colors.Chartreuse, Texts.Chartreuse),
			new (Colors.Coral, Texts.Coral),
			new (Colors.Crimson, Texts.Crimson),

			new (Colors.DarkRed, Texts.DarkRed),
			new (Colors.DeepPink, Texts.DeepPink),
			new (Colors.Gold, Texts.Gold),

			new (Colors.GreenYellow, Texts.GreenYellow),
			new (Colors.Green, Texts.Green),
			new (Colors.Indigo, Texts.Indigo),

			new (Colors.LightBlue, Texts.LightBlue),
			new (Colors.LimeGreen, Texts.LimeGreen),
			new (Colors.Orange, Texts.Orange),

			new (Colors.OrangeRed, Texts.OrangeRed),
			new (Colors.Tomato, Texts.Tomato),
			new (Colors.Purple, Texts.Purple),

			new (Colors.Red, Texts.Red),
			new (Colors.SlateBlue, Texts.SlateBlue),
			new (Colors.Wheat, Texts.Wheat),

			new (Colors.White, Texts.White),
		];

		[ObservableProperty]
		private VideoFarbe farbe;

		/// <summary>
		/// The Solid entry carries a null pattern, while the other two carry a dash pattern list.
		/// </summary>
		public IReadOnlyList<VideoLinie> Linien { get; } =
		[
			new (new() { 0, 3, 1, 4 }, Texts.Dotted),
			new (new() { 2, 5 }, Texts.Dashed),

			new (null, Texts.Solid),
		];

		[ObservableProperty]
		private VideoLinie linienart;

		/// <summary>
		/// Generated as a partial property with a private setter, so only this class can change the
		/// brush it reports.
		/// </summary>
		[ObservableProperty]
		public partial IBrush? LinienPinsel { get; private set; }

		/// <summary>
		/// Values are seconds computed through TimeSpan: for example, FromMinutes(5).TotalSeconds
		/// gives 300.0, which is cast to 300, and FromMinutes(20) gives 1200.
		/// </summary>
		public IReadOnlyList<VideoAuswahl<int>> Geschwindigkeiten { get; } =
		[
			new (1, Texts.RealTime),
			new ((int)TimeSpan.FromMinutes(1).TotalSeconds, Texts.OneMinutePerSecond),
			new ((int)TimeSpan.FromMinutes(5).TotalSeconds, Texts.FiveMinutesPerSecond),
			new ((int)TimeSpan.FromMinutes(20).TotalSeconds, Texts.TwentyMinutesPerSecond),
		];

		[ObservableProperty]
		private VideoAuswahl<int> geschwindigkeit;

		public IReadOnlyList<VideoAuswahl<int>> Bildraten { get; } =
		[
			new (25, "25"),
			new (30, "30"),
			new (50, "50"),
			new (60, "60"),
		];

		[ObservableProperty]
		private VideoAuswahl<int> bildrate;

		[ObservableProperty]
		private string? spielzeit;

		[ObservableProperty]
		private bool setMapBoundsManually;

		[ObservableProperty]
		private bool isTrackOrRouteInfoVisible;

		[ObservableProperty]
		private bool isFullScreen;

		[ObservableProperty]
		private bool followVehicle;

		[ObservableProperty]
		private string? verfolgenHinweis;

		public string? TooltipPlayVideo { get; }
	}

	public partial class VideoLinie(AvaloniaList<double>? strichmuster, string text) : ObservableObject
	{
		public AvaloniaList<double>? Strichmuster { get; } = strichmuster;

		public string Text { get; } = text;

		/// <summary>
		/// Each new line style starts with width 5 and full opacity until these are changed.
		/// </summary>
		[ObservableProperty]
		private double breite = 5;

		[ObservableProperty]
		private double deckkraft = 1;
	}

	public partial class VideoFarbe(Color farbe, string text) : ObservableObject
	{
		/// <summary>
		/// The brush is created once, from the colour passed to the constructor.
		/// </summary>
		[ObservableProperty]
		private IBrush? _pinsel = new SolidColorBrush(farbe);

		[ObservableProperty]
		private string? _text = text;
	}
}
