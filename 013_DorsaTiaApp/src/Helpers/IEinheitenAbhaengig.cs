/*
 * Declares one parameterless callback, EinheitGeaendert, for implementers to provide.
 */
namespace DorsaTia.App.Helpers;

public interface IEinheitenAbhaengig
{
    void EinheitGeaendert();
}
