using System.Text.Json.Serialization;

namespace DorsaTia.Api.HERE;

internal record HereSummary
{
    [JsonPropertyName("length")]
    public double Length { get; init; }

    [JsonPropertyName("duration")]
    public long Duration { get; init; }
}
