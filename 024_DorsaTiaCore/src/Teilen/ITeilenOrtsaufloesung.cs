namespace DorsaTia.Core.Teilen;

/// <summary>
/// Ortsauflösung: Ortsname und Adresse zu einer Koordinate.
/// </summary>
public interface ITeilenOrtsaufloesung
{
    /// <summary>
    /// Both return text for a coordinate, used when sharing.
    /// </summary>
    Task<string> OrtsnameAsync(double latitude, double longitude);

    Task<string> AdresseAsync(double latitude, double longitude);
}
