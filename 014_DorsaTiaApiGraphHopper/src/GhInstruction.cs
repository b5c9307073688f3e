using System.Text.Json.Serialization;

namespace DorsaTia.Api.GraphHopper;

// GraphHopper turn instruction (paths[].instructions[])
internal record GhInstruction
{
    [JsonPropertyName("text")]
    public string? Text { get; init; }

    [JsonPropertyName("distance")]
    public double Distance { get; init; }

    [JsonPropertyName("time")]
    public long Time { get; init; }

    // [first, last] index into the path's points that this instruction covers
    [JsonPropertyName("interval")]
    public List<int>? Interval { get; init; }
}
