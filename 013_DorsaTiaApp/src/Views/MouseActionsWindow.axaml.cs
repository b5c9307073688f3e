using System.Collections.Generic;
using Avalonia.Controls;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>Eine Zeile der Tabelle - die Eingabeart (Maus) bzw. Taste (Tastatur) und was sie bewirkt.</summary>
public sealed record MouseActionsRow(string Gesture, string Effect);

/// <summary>Ein Abschnitt der Liste - hervorgehobene Titelzeile und die Zeilen darunter.</summary>
public sealed record MouseActionsSection(string Header, IReadOnlyList<MouseActionsRow> Rows);

/// <summary>
/// Liste aller Maus- und Tastatur-Reaktionen - zeigt, was beim Klicken und Ziehen
/// auf der Karte, an den Profil-Markierungen sowie ueber die Tastatur
/// jeweils passiert.
///
/// Die Eingaben sind nach Abschnitten gruppiert - Karte, Routenplanung, Profil
/// und Tastatur. Jede Zeile zeigt die Eingabeart (Linksklick, Ziehen, Mausrad, Taste)
/// und was sie bewirkt.
///
/// Die Texte werden beim Zusammenstellen der Liste vom Spracharchiv geholt, damit
/// jede Zeile in der jeweiligen Sprache erscheint.
/// </summary>
public sealed class MouseActionsList
{
  /// <summary>
  /// Liefert einen Text aus dem Spracharchiv.
  /// </summary>
  private static string L(string key) => Loc.Instance[key];

  /// <summary>Verbindet mehrere Teile zu einer Zeile, getrennt durch " + ".</summary>
  private static string G(params string[] parts) => string.Join(" + ", parts);

  public MouseActionsList()
  {
    // ==========================================
    // === Bausteine fuer die Eingabenamen
    // ==========================================

    // Die Namen der Tasten und Eingabearten aus dem Spracharchiv
    var none = L("An_T_None");
    var shift = L("An_T_Shift");
    var alt = L("An_T_Alt");
    var click = L("An_T_LeftClick"); // Linksklick
    var right = L("An_T_RightClick"); // Rechtsklick
    var drag = L("An_T_Drag"); // Ziehen
    var wheel = L("An_T_Wheel"); // Mausrad
    var hover = L("An_T_Hover"); // Zeigen
    var slider = L("An_T_Slider"); // Markierung

    // ==========================================
    // === Logik
    // ==========================================

    var sections = new List<MouseActionsSection>();

    // Abschnitt - Karte
    sections.Add(new MouseActionsSection(L("An_Mouse_SecMap"),
    [
      new MouseActionsRow(click, L("An_M_Map_LeftClick")),
      new MouseActionsRow(click, L("An_M_Map_LeftClickPoi")),
      new MouseActionsRow(click, L("An_M_Map_LeftClickPass")),
      new MouseActionsRow(click, L("An_M_Map_LeftClickTraffic")),
      new MouseActionsRow(click, L("An_M_Map_LeftClickMeasure")),
      new MouseActionsRow(G(alt, click), L("An_M_Map_AltLeftClick")),
      new MouseActionsRow(right, L("An_M_Map_RightClick")),
      new MouseActionsRow(right, L("An_M_Map_RightClickPoint")),
      new MouseActionsRow(drag, L("An_M_Map_Drag")),
      new MouseActionsRow(wheel, L("An_M_Map_Wheel")),
    ]));

    // Abschnitt - Routenplanung
    sections.Add(new MouseActionsSection(L("An_Mouse_SecRoute"),
    [
      new MouseActionsRow(drag, L("An_M_Route_DragPoint")),
      new MouseActionsRow(G(none, click), L("An_M_Route_CtrlClickLine")),
      new MouseActionsRow(G(none, click), L("An_M_Route_CtrlClickAside")),
      new MouseActionsRow(G(none, shift, click), L("An_M_Route_CtrlShiftClick")),
      new MouseActionsRow(click, L("An_M_Route_QuickClick")),
      new MouseActionsRow(drag, L("An_M_Route_QuickDrag")),
    ]));

    // Abschnitt - Profil
    sections.Add(new MouseActionsSection(L("An_Mouse_SecProfile"),
    [
      new MouseActionsRow(hover, L("An_M_Prof_Hover")),
      new MouseActionsRow(slider, L("An_M_Prof_Slider")),
    ]));

    // Abschnitt - Tastatur
    sections.Add(new MouseActionsSection(L("An_Mouse_SecKeys"),
    [
      new MouseActionsRow(G(none, shift, "I"), L("An_K_Inspector")),
      new MouseActionsRow(G(none, "I"), L("An_K_ZoomIn")),
      new MouseActionsRow(G(none, "O"), L("An_K_ZoomOut")),
      new MouseActionsRow(G(none, "N"), L("An_K_North")),
      new MouseActionsRow(G(none, "H"), L("An_K_Home")),
      new MouseActionsRow("F4", L("An_K_CenterItem")),
      new MouseActionsRow(G(none, "D"), L("An_K_Database")),
      new MouseActionsRow("F8", L("An_K_Database")),
      new MouseActionsRow(G(none, "F"), L("An_K_Search")),
      new MouseActionsRow(G(none, "P"), L("An_K_AddRoutePoint")),
      new MouseActionsRow(G(none, "E"), L("An_K_Editor")),
      new MouseActionsRow(G(none, "Entf / Del"), L("An_K_DeleteRoutePoint")),
      new MouseActionsRow(G(none, "U"), L("An_K_Unselect")),
      new MouseActionsRow("F2", L("An_K_Rename")),
      new MouseActionsRow("Entf / Del", L("An_K_DeleteItem")),
      new MouseActionsRow(G(none, "-"), L("An_K_UiSmaller")),
      new MouseActionsRow(G(none, "+"), L("An_K_UiLarger")),
      new MouseActionsRow(G("F11 / " + none, alt, "F"), L("An_K_FullScreen")),
      new MouseActionsRow(G(alt, "F"), L("An_K_TitleBar")),
      new MouseActionsRow("F1", L("An_K_Help")),
      new MouseActionsRow("F7", L("An_K_Settings")),
      new MouseActionsRow(G(alt, "S"), L("An_K_SaveSettings")),
      new MouseActionsRow(G(none, "S"), L("An_K_StreetView")),
      new MouseActionsRow(G(none, "R"), L("An_K_AutoRouting")),
      new MouseActionsRow("F5", L("St_Sc_RenderVideo")),
      new MouseActionsRow(G(alt, "L"), L("An_K_License")),
      new MouseActionsRow(G(none, "Z"), L("An_K_Undo")),
      new MouseActionsRow(G(none, "Y"), L("An_K_Redo")),
      new MouseActionsRow("Esc", L("An_K_QuickRoutingEnd")),
    ]));

    // ==========================================
    // === Ausgabe
    // ==========================================

    Sections = sections;
  }

  /// <summary>Alle Abschnitte mit ihren Eingaben</summary>
  public IReadOnlyList<MouseActionsSection> Sections { get; }
}

/// <summary>
/// Liste der Maus- und Tastatur-Reaktionen - fett hervorgehobene Titelzeile und
/// je Abschnitt eine umrahmte Tabelle mit Eingabe und Wirkung.
/// </summary>
public partial class MouseActionsWindow : Window, IWindowPersistance
{
  public string PersistanceName => "MouseActionsView";

  public MouseActionsWindow()
  {
    InitializeComponent();
    WindowPositionManager.Current.Attach(this);
    DataContext = new MouseActionsList();
  }
}
