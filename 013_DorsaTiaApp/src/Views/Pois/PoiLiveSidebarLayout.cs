namespace DorsaTia.App.Views.Pois;

/// <summary>
/// Zusammenfassung: Reine, globale Hilfsmethoden für die Active POI sidebar
/// </summary>
internal static class PoiLiveSidebarLayout
{
  /// <summary>
  /// Zusammenfassung: Berechnet die docked Position und Hoehe am rechten Rand der Hauptansicht
  /// </summary>
  internal static Lage Andocken(
    double ownerLeft,
    double ownerTop,
    double ownerBreite,
    double ownerHoehe,
    double breite,
    double mindestHoehe,
    bool maximiert,
    bool vollbild)
  {
    // Titlebar/Top-Inset der Hauptansicht
    var topInset = vollbild ? 5d : 40d;
    // Abstand rechts
    var randRechts = maximiert ? 20d : 10d;
    // Abstand oben
    var y = maximiert ? topInset : topInset + 5d;
    // Abstand unten
    var randUnten = maximiert ? 20d : 15d;

    // volle Hoehe bis/mit Hauptansicht
    var hoehe = ownerHoehe - topInset - randUnten;
    // Keeps the sidebar usable on short owner windows. Example: owner height 400, not maximized,
    // gives 400 - 40 - 15 = 345 unless the minimum height is larger.
    if (hoehe < mindestHoehe)
    {
      hoehe = mindestHoehe;
    }

    // Right-aligned inside the owner. Example: left 100, owner width 1200, sidebar width 300, not
    // maximized gives x = 100 + 1200 - 300 - 10 = 990.
    return new Lage(ownerLeft + ownerBreite - breite - randRechts, ownerTop + y, breite, hoehe);
  }

  /// <summary>
  /// Zusammenfassung: Berechnet die undocked Standardposition unten rechts der Hauptansicht
  /// </summary>
  internal static Lage Loesen(
    double ownerLeft,
    double ownerTop,
    double ownerBreite,
    double ownerHoehe,
    double mindestBreite,
    double mindestHoehe)
  {
    // Places the window 100 units left of the owner's right edge and 80 units above its bottom,
    // using the minimum size. The result can be negative when the owner is smaller than that.
    var left = ownerLeft + ownerBreite - mindestBreite - 100d;
    var top = ownerTop + ownerHoehe - mindestHoehe - 80d;
    return new Lage(left, top, mindestBreite, mindestHoehe);
  }

  /// <summary>
  /// Zusammenfassung: Position/Groesse des Fensters (logische Einheiten)
  /// </summary>
  internal readonly record struct Lage(double Left, double Top, double Breite, double Hoehe);
}
