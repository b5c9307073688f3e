namespace DorsaTia.Core.Services;

/// <summary>
/// Kombiniert mehrere <see cref="IDeviceDetectionService"/>-Implementierungen:
/// die Ergebnisse aller Anbieter werden der Reihe nach zusammengeführt; ein Anbieter,
/// der eine Ausnahme wirft, wird übersprungen.
/// </summary>
public sealed class CompositeDeviceDetectionService : IDeviceDetectionService
{
	private readonly System.Collections.Generic.IReadOnlyList<IDeviceDetectionService> _providers;

	public CompositeDeviceDetectionService(params IDeviceDetectionService[] providers)
		=> _providers = providers;

	/// <summary>
	/// Providers are queried in constructor order and their lists simply concatenated, so a device
	/// seen by two providers appears twice; an empty provider array yields an empty list.
	/// </summary>
	public System.Collections.Generic.IReadOnlyList<DetectedDevice> DetectConnectedDevices()
	{
		var merged = new System.Collections.Generic.List<DetectedDevice>();

		foreach (var provider in _providers)
		{
			try
			{
				merged.AddRange(provider.DetectConnectedDevices());
			}
			catch
			{
				// Ein fehlschlagender Anbieter darf die Geräteanzeige nicht kippen
			}
		}

		return merged;
	}
}
