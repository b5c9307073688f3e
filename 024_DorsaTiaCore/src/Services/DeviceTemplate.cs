/*
 * Holds one device profile: a display name, the device identity and four folder paths, all fixed
 * at construction.
 */
namespace DorsaTia.Core.Services;

/// <summary>
/// Vorlage für ein unterstütztes Gerät: Name, Geräteidentität und die Ordner-Konfiguration
/// als unveränderlicher Datenträger.
/// </summary>
public sealed class DeviceTemplate
{
	public string Name { get; }
	public string SupportedDevice { get; }
	public string GpxFolder { get; }
	public string MemoryCardFolder { get; }
	public string PoiFolder { get; }
	public string ScreenshotFolder { get; }

	public DeviceTemplate(string name, string supportedDevice, string gpxFolder,
		string memoryCardFolder, string poiFolder, string screenshotFolder)
	{
		// Null arguments become empty strings, so every property is non-null.
		Name = name ?? "";
		SupportedDevice = supportedDevice ?? "";
		GpxFolder = gpxFolder ?? "";
		MemoryCardFolder = memoryCardFolder ?? "";
		PoiFolder = poiFolder ?? "";
		ScreenshotFolder = screenshotFolder ?? "";
	}

	/// <summary>
	/// Only the name decides emptiness, so a template with folders but an empty name still counts
	/// as empty.
	/// </summary>
	public bool IsEmpty => string.IsNullOrEmpty(Name);

	public override string ToString() => Name;
}
