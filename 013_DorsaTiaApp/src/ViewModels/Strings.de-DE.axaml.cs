using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.App.Views;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Einzelne Zeile der Tastenkürzel-Tabelle auf der Startseite: das Kürzel
/// (z. B. "F1 Key", "CTRL + P"), der lokalisierte Wirkungs-Text, die zugehörige
/// Geste aus der Maus-/Tastaturliste (<see langword="null"/>, wenn keine) und ob
/// die Aktion dort vorhanden ist.
/// </summary>
public sealed record StartPageShortcutRow(string Keys, string Effect, string? PortGesture, bool Available)
{
    /// <summary>
    /// Nicht verfügbare Zeilen werden abgeblendet, sonst volle Deckkraft.
    /// </summary>
    public double RowOpacity => Available ? 1.0 : 0.55;

    /// <summary>
    /// Unavailable rows carry the localized "not available here" text; available rows return null,
    /// so no hint is shown.
    /// </summary>
    public string? Hint => Available ? null : Localization.Loc.Instance["St_NotAvailableHere"];
}

/// <summary>
/// Statischer Katalog der Startseiten-Verknüpfungen (fest im Code).
/// Labels sind Ressourcen-Keys — sie werden zur Laufzeit gelesen, damit ein
/// Sprachwechsel die Liste neu aufbaut.
/// </summary>
public static class StartPageShortcuts
{
    // Kürzel, Label-Key, Geste ("Fn" allein oder Zeichen mit Strg; null = keines).
    private static readonly (string Key, string Label, string? Gesture)[] Rows =
    [
        ("F1 Key",     "St_Sc_Help",          "F1"),
        ("CTRL + P",   "St_Sc_AddRoutePoint", "P"),
        ("CTRL + F",   "St_Sc_QuickFind",     "F"),
        ("CTRL + S",   "St_Sc_StreetView",    "S"),
        ("CTRL + D",   "St_Sc_DatabaseView",  "D"),
        ("CTRL + H",   "St_Sc_Home",          "H"),
        ("CTRL + N",   "St_Sc_North",         "N"),
        ("CTRL + I",   "St_Sc_ZoomIn",        "I"),
        ("CTRL + O",   "St_Sc_ZoomOut",       "O"),
        ("CTRL + R",   "St_Sc_AutoRouting",   "R"),
        ("F5 Key",     "St_Sc_RenderVideo",   "F5"),
    ];

    /// <summary>
    /// Baut die Zeilen in der aktuell eingestellten Sprache. Verfügbarkeit wird
    /// anhand der Gesten der <c>MouseActionsList</c> entschieden.
    /// </summary>
    public static IReadOnlyList<StartPageShortcutRow> Build()
    {
        // The set of gestures that actually exist in the mouse/keyboard list, compared ordinally
        // (case-sensitive). A row is only available if its built gesture string matches an entry
        // exactly.
        var available = new HashSet<string>(
            new MouseActionsList().Sections.SelectMany(s => s.Rows).Select(r => r.Gesture),
            StringComparer.Ordinal);

        // Localized name of the Ctrl key, read once per build so that a language switch is
        // reflected when the rows are rebuilt.
        var ctrl = Localization.Loc.Instance["An_T_Ctrl"];
        var rows = new List<StartPageShortcutRow>();
        foreach (var (key, label, gesture) in Rows)
        {
            // Gestures longer than one character ("F1", "F5") are used as they are. Single
            // characters get the localized Ctrl prefix, e.g. "P" becomes "{ctrl} + P". A null
            // gesture stays null.
            var fullGesture = gesture == null ? null : gesture.Length > 1 ? gesture : $"{ctrl} + {gesture}";
            // A row without a gesture is never available.
            var isAvailable = fullGesture != null && available.Contains(fullGesture);
            rows.Add(new StartPageShortcutRow(key, Localization.Loc.Instance[label], fullGesture, isAvailable));
        }
        return rows;
    }
}
