/*
 * Checks, normalises and scales colours held as "#rrggbb" strings. OfflineStyleCatalog.Normalize
 * uses NormalizeOr to repair stored element colours.
 */
using System;
using System.Globalization;

namespace DorsaTia.Core.Maps.Styles;

/// <summary>
/// Farbwerte eines selbst angelegten Offline-Stils im Format #rrggbb. Werte mit Alphakanal (#aarrggbb)
/// werden auf #rrggbb gekürzt, ungültige Werte durch eine Vorgabe ersetzt.
/// </summary>
public static class OfflineStyleColor
{
    public static bool IsValid(string? color)
    {
        if (color == null || color.Length != 7 || color[0] != '#')
            return false;
        for (var i = 1; i < 7; i++)
            if (!Uri.IsHexDigit(color[i]))
                return false;
        return true;
    }

    public static string NormalizeOr(string? color, string fallback)
    {
        // A nine-character value drops the two digits after '#', e.g. "#80112233" → "#112233".
        if (color != null && color.Length == 9 && color[0] == '#')
            color = "#" + color[3..];
        if (!IsValid(color))
            return fallback;
        // Valid colours come back in lower case, e.g. "#AABBCC" → "#aabbcc".
        return color!.ToLowerInvariant();
    }

    public static string Scale(string color, double factor)
    {
        if (!IsValid(color))
            return color;
        var red = int.Parse(color.Substring(1, 2), NumberStyles.HexNumber);
        var green = int.Parse(color.Substring(3, 2), NumberStyles.HexNumber);
        var blue = int.Parse(color.Substring(5, 2), NumberStyles.HexNumber);
        // Each channel is multiplied, rounded and clamped, e.g. 0xc8 (200) × 1.5 = 300 → 255;
        // invalid input was returned unchanged above.
        int Clamp(int value) => Math.Max(0, Math.Min(255, (int)Math.Round(value * factor)));
        return "#" + Clamp(red).ToString("x2") + Clamp(green).ToString("x2") + Clamp(blue).ToString("x2");
    }
}
