namespace DorsaTia.Core.Services;

/// <summary>
/// Geräteprofil-Feldbündel als unveränderlicher Datenträger:
/// die fünf Geräte-Felder plattformfrei, so dass Plattformen ihre Formulare aus einer
/// geteilten Quelle füttern können.
/// </summary>
public readonly record struct DeviceFields(
	string SupportedDevice, string GpxFolder, string PoiFolder,
	string ScreenshotFolder, string MemoryCardFolder)
{
	/// <summary>"Leer"-Vorlage bzw. kein Profil bekannt.</summary>
	public static DeviceFields Empty => new("", "", "", "", "");

	/// <summary>Vorlage → Felder; die leere Vorlage/null ergibt <see cref="Empty"/>.</summary>
	public static DeviceFields FromTemplate(DeviceTemplate? template)
		=> template is { IsEmpty: false }
			? new(template.SupportedDevice, template.GpxFolder, template.PoiFolder,
				template.ScreenshotFolder, template.MemoryCardFolder)
			: Empty;

	/// <summary>Gespeichertes Gerät → Felder (fehlende Werte werden zu "").</summary>
	public static DeviceFields FromKnownDevice(KnownDevice device)
		=> new(device.Name ?? "", device.GpxFolder ?? "", device.PoiFolder ?? "",
			device.ScreenshotFolder ?? "", device.MemoryCardFolder ?? "");

	/// <summary>
	/// SupportedDevice is stored as KnownDevice.Name, the reverse of FromKnownDevice, so a round
	/// trip keeps all five fields.
	/// </summary>
	public KnownDevice ToKnownDevice()
		=> new()
		{
			Name = SupportedDevice,
			GpxFolder = GpxFolder,
			PoiFolder = PoiFolder,
			ScreenshotFolder = ScreenshotFolder,
			MemoryCardFolder = MemoryCardFolder,
		};
}
