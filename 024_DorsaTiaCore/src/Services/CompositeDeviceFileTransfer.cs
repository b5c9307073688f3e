/*
 * Routes each device call to the first wrapped transfer, in constructor order, whose Supports
 * accepts the device. Supports is asked again on every call, so nothing about a device is
 * remembered between calls.
 */
using System.Linq;

namespace DorsaTia.Core.Services;

/// <summary>
/// Dispatcher: wählt den ersten Transfer, der das Gerät unterstützt.
/// </summary>
public sealed class CompositeDeviceFileTransfer : IDeviceFileTransfer
{
	private readonly System.Collections.Generic.IReadOnlyList<IDeviceFileTransfer> _transfers;

	public CompositeDeviceFileTransfer(params IDeviceFileTransfer[] transfers)
		=> _transfers = transfers;

	public bool Supports(DetectedDevice device) => _transfers.Any(t => t.Supports(device));

	public void Upload(DetectedDevice device, string localFilePath)
		=> ForDevice(device).Upload(device, localFilePath);

	/// <summary>
	/// Listing falls back to an empty array when no transfer matches, unlike Upload and Download,
	/// which throw.
	/// </summary>
	public System.Collections.Generic.IReadOnlyList<DeviceFile> ListGpxFiles(
		DetectedDevice device, string? folderOverride = null)
		=> _transfers.FirstOrDefault(t => t.Supports(device))?.ListGpxFiles(device, folderOverride)
			?? System.Array.Empty<DeviceFile>();

	public void Download(DetectedDevice device, DeviceFile file, string localTargetPath)
		=> ForDevice(device).Download(device, file, localTargetPath);

	/// <summary>
	/// Throws NotSupportedException naming the device Kind when no transfer matches, for example
	/// when the list of transfers is empty.
	/// </summary>
	private IDeviceFileTransfer ForDevice(DetectedDevice device)
		=> _transfers.FirstOrDefault(t => t.Supports(device))
		   ?? throw new System.NotSupportedException(
			   $"Kein Transfer für Gerätetyp '{device.Kind}'.");
}
