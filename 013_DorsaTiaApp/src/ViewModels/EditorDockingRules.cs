using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Entscheidungslogik zum Oeffnen, Abdocken und Anzeigen der Editoren als Satz testbarer
/// reiner Funktionen.
/// </summary>
public static class EditorDockingRules
{
    /// <summary>Das Haupt-Editorpanel darf erst oeffnen,
    /// wenn es nicht schon abgedockt schwebt.</summary>
    public static bool CanOpenEditor(bool isEditorUndocked) => !isEditorUndocked;

    /// <summary>Ein Editor steht im zugewiesenen Container-Slot, wenn er aktiv offen ist
    /// und nicht abgedockt schwebt.</summary>
    public static bool IsEmbeddedEditorVisible(bool isEditorOpen, bool isEditorUndocked)
        => isEditorOpen && !isEditorUndocked;

    /// <summary>Track- oder Routeneditor ist offen und noch nicht abgedockt.</summary>
    public static bool CanUndock(
        bool isTrackEditorVisible,
        bool isRouteEditorVisible,
        bool isEditorUndocked)
        => (isTrackEditorVisible || isRouteEditorVisible) && !isEditorUndocked;

    /// <summary>Kein Track- und kein Routeneditor offen.</summary>
    public static bool IsWindowEmpty(bool isTrackEditorVisible, bool isRouteEditorVisible)
        => !isTrackEditorVisible && !isRouteEditorVisible;

    /// <summary>
    /// Welcher Editor im frisch losgeloesten Fenster erscheinen soll:
    /// <list type="bullet">
    /// <item><description>Track <b>und</b> Route gueltig: Route-Editor, wenn die Routenliste
    /// zuletzt fokussiert war, sonst Track-Editor.</description></item>
    /// <item><description>Nur Track gueltig: Track-Editor.</description></item>
    /// <item><description>Nur Route gueltig: Route-Editor.</description></item>
    /// <item><description>Weder noch: <see cref="AbgedockterEditor.Keiner"/>.</description></item>
    /// </list>
    /// </summary>
    public static AbgedockterEditor WaehleAbgedocktenEditor(
        bool isTrackValid,
        bool isRouteValid,
        bool routenListeZuletztFokussiert)
    {
        // Only when both are valid does the last focused list decide; otherwise whichever one is
        // valid wins.
        if (isTrackValid && isRouteValid)
            return routenListeZuletztFokussiert
                ? AbgedockterEditor.Route
                : AbgedockterEditor.Track;
        if (isTrackValid)
            return AbgedockterEditor.Track;
        if (isRouteValid)
            return AbgedockterEditor.Route;
        // Keiner is also the enum's default value.
        return AbgedockterEditor.Keiner;
    }
}
