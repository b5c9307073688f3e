/*
 * Declares one method, Starte, taking a Core.Teilen.MailVersuch and returning a bool.
 */
namespace DorsaTia.App.Services.Teilen;

public interface IProzessStarter
{
    bool Starte(Core.Teilen.MailVersuch versuch);
}
