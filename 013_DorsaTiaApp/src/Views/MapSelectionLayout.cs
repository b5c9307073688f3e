using System;

namespace DorsaTia.App.Views;

/// <summary>
/// Pure layout helpers for the map-selection dialog, kept free of Avalonia controls.
/// </summary>
public static class MapSelectionLayout
{
	/// <summary>
	/// The TD-8 layout cap for the dialog height.
	/// </summary>
	public const double Td8MaxHeight = 800;

	/// <summary>Screen margin reserved on the working-area height when capping the dialog.</summary>
	public const double WorkingAreaMargin = 80;

	/// <summary>
	/// TD-8 layout cap for the map-selection dialog: at most <see cref="Td8MaxHeight"/> px and at
	/// most <see cref="WorkingAreaMargin"/> px short of the screen's working-area height, never
	/// less than 300 px.
	/// </summary>
	public static double MaxDialogHeight(double workingAreaHeight) =>
		Math.Max(300, Math.Min(Td8MaxHeight, workingAreaHeight - WorkingAreaMargin));
}
