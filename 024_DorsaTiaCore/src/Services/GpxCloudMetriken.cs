/*
 * Carries route metrics looked up online. Every property is nullable, so null means no value was
 * supplied. As a record with init-only properties it compares by value, and changed copies are
 * made with a with expression.
 */
namespace DorsaTia.Core.Services;

/// <summary>
/// Nachgeschlagene Cloud-Strecken-Metriken (Online-Variante der GPX-Auswertung):
/// schmale, nullfähige Variante ausgewählter Auswertungsfelder.
/// </summary>
public sealed record GpxCloudMetriken
{
	public bool? IsRoundtrip { get; init; }
	public bool? IsMountainous { get; init; }
	public double? Mountainousness { get; init; }
	/// <summary>
	/// Difficulty is the only whole-number metric; the other numeric values are doubles.
	/// </summary>
	public int? Difficulty { get; init; }
	public double? DistanceKm { get; init; }
	public double? DurationHours { get; init; }
	public double? AverageSpeed { get; init; }
	public double? TopSpeed { get; init; }
	public double? CurvesTotal { get; init; }
	public double? Curviness { get; init; }
	public double? MaxElevation { get; init; }
	public double? ElevationDeltaUp { get; init; }
	public double? ElevationDeltaDown { get; init; }
	public double? ElevationDeltaTotal { get; init; }
}
