/*
 * Route calculation result: failed section indices and last error; valid if none failed.
 */
namespace DorsaTia.Core.Allanex;

public sealed record AllanexBerechnung(IReadOnlyList<int> FehlendeAbschnitte, Exception? LetzterFehler)
{
    public bool IstGueltig => FehlendeAbschnitte.Count == 0;
}
