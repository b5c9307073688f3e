using System;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using DorsaTia.App.Maps;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Views;

/// <summary>
/// One map mode as shown in the map-selection dialog: the <see cref="MapModeDescriptor"/> drives
/// the row, with the display name, the locked-row lock and the badge resolved from the descriptor.
/// </summary>
public class MapModeChoice
{
	public MapModeChoice(MapModeDescriptor mode)
	{
		Mode = mode;
		// The thumbnail is decoded once here, so a row never reloads its asset later and a failed
		// load stays null for the row's lifetime.
		Thumbnail = LoadThumbnail(mode.ThumbnailAsset);
	}

	public MapModeDescriptor Mode { get; }

	public string DisplayName => Mode.DisplayName;
	public string Description => Mode.Description;
	public bool IsAvailableInFreeEdition => Mode.IsAvailableInFreeEdition;
	/// <summary>True for user-defined Custom maps; surfaces the Edit (pencil) affordance.</summary>
	public bool IsCustomMode => Mode.IsCustomMode;

	/// <summary>True when the user may open the custom-map editor for this row.</summary>
	public bool CanEdit => IsCustomMode && !IsLocked;

	/// <summary>True when the row isn't available in the free edition.</summary>
	public bool IsLocked => !Mode.IsAvailableInFreeEdition;

	/// <summary>True when the row shows the "PRO" badge in the row name cell.</summary>
	public bool ShowsProBadge => Mode.ShowsProBadge;

	/// <summary>45% on locked rows, full opacity otherwise.</summary>
	public double ContentOpacity => IsLocked ? 0.45 : 1.0;

	/// <summary>True when this is the only remaining pinned mode — its checkbox is disabled.</summary>
	public bool IsLastPinned { get; init; }

	/// <summary>The pinned top row has no visibility checkbox.</summary>
	public bool ShowsVisibilityCheckBox => !Mode.IsPinnedTop;

	/// <summary>
	/// The checkbox occupies its column width even when hidden; hide it on the pinned row.
	/// </summary>
	public double VisibilityCheckBoxOpacity => Mode.IsPinnedTop ? 0.0 : 1.0;

	/// <summary>
	/// Backs the visibility checkbox. Writes go to the descriptor and to the map mode catalog.
	/// </summary>
	public bool IsVisibleInMenu
	{
		get => Mode.IsVisible;
		set
		{
			// Pinned rows are never toggled, and an unchanged value returns early so the catalog
			// write and the static event fire only on a real change.
			if (Mode.IsPinnedTop || Mode.IsVisible == value) return;
			Mode.IsVisible = value;
			// Writes both the descriptor and the catalog so the row and the persisted visibility
			// agree.
			MapModeCatalog.SetVisible(Mode.Mode, value);
			// The event is static, so every subscriber hears a toggle from any row; subscribers
			// must unsubscribe or they stay alive.
			VisibilityChanged?.Invoke();
		}
	}

	/// <summary>
	/// Raised after any toggle of a row's visibility.
	/// </summary>
	public static event Action? VisibilityChanged;

	/// <summary>
	/// True for rows whose reload action opens the offline-maps manager.
	/// </summary>
	public bool IsOfflineMode => MapReloadPolicy.ActionFor(Mode.Mode) == MapReloadAction.ManageOfflineMaps;

	/// <summary>True for modes with a tile cache that may be deleted.</summary>
	public bool CanReloadCache =>
		MapReloadPolicy.CanDeleteTileCache(Mode.Mode, Mode.IsCustomMode);

	public Bitmap? Thumbnail { get; }

	internal static Bitmap? LoadThumbnail(string asset)
	{
		// A missing asset is not an error — the row just renders without a thumbnail.
		try
		{
			// Asset names are appended to a fixed avares path; an empty name yields the folder
			// path, which fails to open and returns null.
			using var stream = AssetLoader.Open(new Uri("avares://DorsaTia.App/Assets/MapModes/" + asset));
			return new Bitmap(stream);
		}
		catch { return null; }
	}
}
