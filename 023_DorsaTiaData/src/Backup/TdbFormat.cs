/*
 * Turns a byte count into a display string, stepping by 1024 from B through KB and MB to GB.
 */
using System;

namespace DorsaTia.Data.Backup;

/// <summary>Formatiert Byte-Groessen fuer die Anzeige.</summary>
public static class TdbFormat
{
    public static string Bytes(long bytes)
    {
        if (bytes < 1024L) return $"{bytes} B";
        // For example, 1536 bytes gives 1.5 KB.
        if (bytes < 1024L * 1024L) return $"{bytes / 1024.0:0.#} KB";
        if (bytes < 1024L * 1024L * 1024L) return $"{bytes / 1048576.0:0.#} MB";
        return $"{bytes / 1073741824.0:0.##} GB";
    }
}
