using DorsaTia.Core.Helpers;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Regeln für "Wegpunkt hierhin verschieben" im Kontextmenü der Karte.
/// </summary>
public static class WegpunktVerschieben
{
    /// <summary>
    /// Welcher Punkt verschoben würde: im fortgeschrittenen Modus und ohne Schnellrouting genau
    /// ein ausgewählter Trackpunkt im offenen Track-Editor oder genau ein ausgewählter
    /// Routenpunkt im offenen Routen-Editor. Trifft beides zu, ist die Stelle nicht eindeutig.
    /// </summary>
    public static WegpunktZweig Entscheide(
        bool fortgeschritten, bool trackEditorSichtbar, bool routenEditorSichtbar,
        bool schnellroutingAktiv, int ausgewaehlteTrackpunkte, int ausgewaehlteRoutenpunkte)
    {
        if (!fortgeschritten || schnellroutingAktiv)
            return WegpunktZweig.Keiner;

        bool spurpunkt = trackEditorSichtbar && ausgewaehlteTrackpunkte == 1;
        bool routenpunkt = routenEditorSichtbar && ausgewaehlteRoutenpunkte == 1;
        if (spurpunkt && routenpunkt)
            return WegpunktZweig.Keiner;
        if (spurpunkt)
            return WegpunktZweig.Trackpunkt;
        if (routenpunkt)
            return WegpunktZweig.Routenpunkt;
        return WegpunktZweig.Keiner;
    }

    /// <summary>Ein gefundener Ortsname ersetzt den Punktnamen nur, wenn er nicht leer ist.</summary>
    public static bool NameUebernehmen(string? name) => !string.IsNullOrWhiteSpace(name);
}
