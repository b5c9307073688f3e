using System;
using System.Collections.Generic;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using DorsaTia.Core.Export;
using System.IO;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Loads the preview images of an export profile. A filename that names an
/// existing file is read from disk; otherwise the build-time asset of the
/// same name is used.
/// </summary>
public static class ExportImageLoader
{
    private const string Base = "avares://DorsaTia.App/Assets/ExportRouteSettings/";

    /// <summary>The profile's images, in table order. Empty when it lists none.</summary>
    public static List<Bitmap> Load(ExportProfile profile)
    {
        var bilder = new List<Bitmap>();
        // A null profile or a null filename list yields an empty list instead of throwing.
        if (profile?.ImageFilenames == null) return bilder;
        foreach (var filename in profile.ImageFilenames)
        {
            var bild = LoadOne(filename);
            // Images that fail to load are skipped, so the result can be shorter than the filename
            // list and its indexes need not match it.
            if (bild != null) bilder.Add(bild);
        }
        return bilder;
    }

    /// <summary>One image by filename (or path): an existing file first, then the bundled asset.</summary>
    public static Bitmap? LoadOne(string? filenameOrPath)
    {
        if (string.IsNullOrWhiteSpace(filenameOrPath)) return null;

        // 1. An existing file on disk.
        try
        {
            if (File.Exists(filenameOrPath))
            {
                using var stream = File.OpenRead(filenameOrPath);
                return new Bitmap(stream);
            }
        }
        catch { /* unreadable image file — fall through to the fallback assets */ }

        // 2. The build-time assets.
        var relative = filenameOrPath.Replace('\\', '/');
        // The name is tried verbatim first, then with spaces written as %20. Either attempt
        // returns null when the asset is missing or throws.
        return TryLoad(Base + relative)
               ?? TryLoad(Base + EscapeSpaces(relative));
    }

    private static string EscapeSpaces(string path) => path.Replace(" ", "%20");

    private static Bitmap? TryLoad(string uri)
    {
        try
        {
            var avaresUri = new Uri(uri);
            // A missing asset returns null here rather than depending on Open to throw.
            if (!AssetLoader.Exists(avaresUri)) return null;
            using var stream = AssetLoader.Open(avaresUri);
            return new Bitmap(stream);
        }
        catch
        {
            return null; // a broken image must never break the page
        }
    }
}
