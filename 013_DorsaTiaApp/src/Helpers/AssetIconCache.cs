using System.Collections.Generic;
using System.IO;
using Avalonia.Platform;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Extrahiert gebündelte Assets aus dem Avalonia-Asset-Store in einen temporären
/// Ordner, damit sie als file:// URIs referenziert werden können.
/// </summary>
public static class AssetIconCache
{
	private static readonly string CacheDir = Path.Combine(Path.GetTempPath(), "DorsaTiaPushpins");

	private static readonly Dictionary<string, string> _resolved = new Dictionary<string, string>();

	public static string GetFileUrl(string assetRelativePath)
	{
		lock (_resolved)
		{
			if (_resolved.TryGetValue(assetRelativePath, out var value))
			{
				return value;
			}
			Directory.CreateDirectory(CacheDir);
			// Flattens the asset path into one file name, e.g. "Pins/red.png" becomes
			// "asset_Pins_red.png".
			string fileName = "asset_" + assetRelativePath.Replace('/', '_').Replace('\\', '_');
			string filePath = Path.Combine(CacheDir, fileName);
			using (Stream source = AssetLoader.Open(new Uri("avares://DorsaTia.App/Assets/" + assetRelativePath)))
			{
				using Stream destination = File.Create(filePath);
				source.CopyTo(destination);
			}
			string fileUrl = "file://" + filePath.Replace('\\', '/');
			// Stored only after a successful copy; if opening or copying throws, the exception
			// reaches the caller and the next call tries again.
			_resolved[assetRelativePath] = fileUrl;
			return fileUrl;
		}
	}
}
