using System.Text.Json.Serialization;

namespace DorsaTia.Api.HERE;

/// <summary>
/// Ein Manoever aus <c>sections[].actions[]</c> der HERE-v8-Antwort; <see cref="Offset"/> ist der
/// Index des Polylinienpunkts im Abschnitt, an dem das Manoever beginnt.
/// </summary>
internal record HereAction
{
    [JsonPropertyName("instruction")]
    public string? Instruction { get; init; }

    [JsonPropertyName("offset")]
    public int Offset { get; init; }

    [JsonPropertyName("length")]
    public double Length { get; init; }

    [JsonPropertyName("duration")]
    public long Duration { get; init; }
}
