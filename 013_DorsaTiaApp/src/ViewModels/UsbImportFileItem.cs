/*
 * Wraps a device file as a checkable row in an import list, exposing its name and a readable size.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

public partial class UsbImportFileItem : ObservableObject
{
	[ObservableProperty]
	private bool _isChecked;

	public DeviceFile File { get; }
	public UsbImportFileItem(DeviceFile @file, bool isChecked = false)
		{
			File = @file;
			_isChecked = isChecked;
		}

	public string Name => File.Name;
	/// <summary>
	/// Non-positive sizes give an empty text, below 1024 bytes shows bytes, below 1 MiB shows KB,
	/// and larger sizes show MB, so 1536 becomes "1.5 KB".
	/// </summary>
	public string SizeText
		=> File.SizeBytes <= 0 ? string.Empty
			: File.SizeBytes < 1024 * 1024 ? File.SizeBytes < 1024 ? $"{File.SizeBytes} B" : $"{File.SizeBytes / 1024.0:0.0} KB"
			: $"{File.SizeBytes / 1048576.0:0.0} MB";
}
