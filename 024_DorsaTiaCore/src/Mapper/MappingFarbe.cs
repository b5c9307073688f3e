/*
 * Holds a byte-valued ARGB colour, parses it from #RRGGBB or #AARRGGBB strings and writes it back
 * as #RRGGBB.
 */
using System;

namespace DorsaTia.Core.Mapper;

/// <summary>
/// Eine einfache ARGB-Farbe mit Bytewerten.
/// </summary>
public readonly record struct MappingFarbe(byte A, byte R, byte G, byte B)
{
    /// <summary>
    /// Völlig transparent.
    /// </summary>
    public static readonly MappingFarbe Durchsichtig = new(0, 0, 0, 0);

    /// <summary>
    /// Parst #RRGGBB bzw. #AARRGGBB.
    /// </summary>
    public static MappingFarbe AusHex(string hex)
    {
        ArgumentNullException.ThrowIfNull(hex);
        // Every leading '#' is removed, so strings without one parse as well.
        var ziffern = hex.TrimStart('#');

        // Six digits give an opaque colour, e.g. "#0000A0" → A 255, R 0, G 0, B 160; eight digits
        // take alpha from the first pair. Other lengths throw FormatException, and Convert.ToByte
        // also throws on non-hex digits.
        return ziffern.Length switch
        {
            6 => new MappingFarbe(255,
                                  Convert.ToByte(ziffern.Substring(0, 2), 16),
                                  Convert.ToByte(ziffern.Substring(2, 2), 16),
                                  Convert.ToByte(ziffern.Substring(4, 2), 16)),
            8 => new MappingFarbe(Convert.ToByte(ziffern.Substring(0, 2), 16),
                                  Convert.ToByte(ziffern.Substring(2, 2), 16),
                                  Convert.ToByte(ziffern.Substring(4, 2), 16),
                                  Convert.ToByte(ziffern.Substring(6, 2), 16)),
            _ => throw new FormatException($"Farbangabe '{hex}' ist weder #RRGGBB noch #AARRGGBB.")
        };
    }

    /// <summary>
    /// Im Format #RRGGBB (ohne Alphakanal).
    /// </summary>
    public string AlsHex() => $"#{R:X2}{G:X2}{B:X2}";

    /// <summary>
    /// Any nonzero alpha counts as visible; Durchsichtig does not.
    /// </summary>
    public bool IstSichtbar => A > 0;
}
