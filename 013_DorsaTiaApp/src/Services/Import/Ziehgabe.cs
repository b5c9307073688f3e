using DorsaTia.Core.Import;

namespace DorsaTia.App.Services.Import;

/// <summary>Gezogene Daten mit ihrem Format und ihrer Art.</summary>
public sealed record Ziehgabe(string Format, byte[] Daten, ZiehgabenArt Art);
