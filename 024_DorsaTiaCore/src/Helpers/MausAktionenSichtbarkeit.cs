namespace DorsaTia.Core.Helpers;

/// <summary>
/// Entscheidung, welche Einträge des Karten-Kontextmenüs sichtbar sind.
/// Bewusst als reine, statische Funktionen ohne UI-Typen: so bleiben die Bedingungen testbar.
/// </summary>
public static class MausAktionenSichtbarkeit
{
	/// <summary>"Street View": Linksklick, online, kein Video, Experte.</summary>
	public static bool StreetView(bool istLinksklick, bool offline, bool videoLaeuft, bool experte) =>
		istLinksklick && !offline && !videoLaeuft && experte;

	/// <summary>"POI hier suchen": Linksklick, online, kein Video, Fortgeschrittene.</summary>
	public static bool PoiHier(bool istLinksklick, bool offline, bool videoLaeuft, bool fortgeschritten) =>
		istLinksklick && !offline && !videoLaeuft && fortgeschritten;

	/// <summary>"POIs suchen": bewusst mit deckungsgleicher Bedingung wie <see cref="PoiHier"/>.</summary>
	public static bool PoiSuche(bool istLinksklick, bool offline, bool videoLaeuft, bool fortgeschritten) =>
		PoiHier(istLinksklick, offline, videoLaeuft, fortgeschritten);

	/// <summary>"POIs ab Routenpunkt": Rechtsklick auf einen gültigen Ort einer Route mit Punkten.</summary>
	public static bool PoiAusRoutenpunkt(bool istRechtsklick, bool offline, bool videoLaeuft, bool ortGueltig, bool routeHatPunkte) =>
		istRechtsklick && !offline && !videoLaeuft && ortGueltig && routeHatPunkte;

	/// <summary>"Neue Route erzeugen": nur wenn weder Route noch Track existieren und der Editor nicht sichtbar ist.</summary>
	public static bool RouteErzeugen(bool istLinksklick, bool offline, bool videoLaeuft, bool routeGueltig, bool trackGueltig, bool editorSichtbar) =>
		istLinksklick && !offline && !videoLaeuft && !routeGueltig && !trackGueltig && !editorSichtbar;

	/// <summary>"Bearbeitungsmodus einschalten": eine bestehende (nicht Track-)Route, Editor noch nicht sichtbar.</summary>
	public static bool Bearbeiten(bool istLinksklick, bool videoLaeuft, bool routeGueltig, bool trackGueltig, bool editorSichtbar) =>
		istLinksklick && !videoLaeuft && routeGueltig && !trackGueltig && !editorSichtbar;

	/// <summary>"Punkte hinzufügen": Editor sichtbar oder eine bestehende (nicht Track-)Route.</summary>
	public static bool Anfuegen(bool istLinksklick, bool videoLaeuft, bool editorSichtbar, bool routeGueltig, bool trackGueltig) =>
		istLinksklick && !videoLaeuft && (editorSichtbar || (!trackGueltig && routeGueltig));

	/// <summary>"Via-Punkt hier einfügen": Route hat schon mindestens zwei Punkte, kein Track.</summary>
	public static bool ViaPunktHier(bool istLinksklick, bool videoLaeuft, bool routeGueltig, int punktzahl, bool trackGueltig) =>
		istLinksklick && !videoLaeuft && routeGueltig && punktzahl >= 2 && !trackGueltig;

	/// <summary>"Punkt hierhin verschieben": genau ein Punkt ausgewählt, kein Track.</summary>
	public static bool Verschieben(bool istLinksklick, bool videoLaeuft, bool routeGueltig, int ausgewaehltePunkte, bool trackGueltig) =>
		istLinksklick && !videoLaeuft && routeGueltig && ausgewaehltePunkte == 1 && !trackGueltig;

	/// <summary>"Einfügen": Route mit mindestens zwei Punkten, genau ein Punkt ausgewählt, kein Track.</summary>
	public static bool Einfuegen(bool istLinksklick, bool videoLaeuft, bool routeGueltig, int punktzahl, int ausgewaehltePunkte, bool trackGueltig) =>
		istLinksklick && !videoLaeuft && routeGueltig && punktzahl >= 2 && ausgewaehltePunkte == 1 && !trackGueltig;

	/// <summary>"als Pause markieren": nur für Punkte, die kein Randpunkt (erster/letzter) einer Nicht-Track-Route sind.</summary>
	public static bool Pause(bool istRechtsklick, bool videoLaeuft, bool trackGueltig, bool routeGueltig, int ausgewaehltePunkte, bool istRandpunkt) =>
		istRechtsklick && !videoLaeuft && !trackGueltig && routeGueltig && ausgewaehltePunkte == 1 && !istRandpunkt;

	/// <summary>"Pause zurücksetzen": wie <see cref="Pause"/>, aber nur am Punkt mit gesetzter Pause.</summary>
	public static bool PauseZuruecksetzen(bool istRechtsklick, bool videoLaeuft, bool trackGueltig, bool routeGueltig, int ausgewaehltePunkte, bool istRandpunkt, bool hatPause) =>
		Pause(istRechtsklick, videoLaeuft, trackGueltig, routeGueltig, ausgewaehltePunkte, istRandpunkt) && hatPause;

	/// <summary>"als Shaping-Punkt markieren": manuelles Shaping an, genau ein Punkt ausgewählt,
	/// kein Randpunkt, noch nicht als Shaping-Punkt markiert.</summary>
	public static bool AlsShapingPunkt(bool istRechtsklick, bool videoLaeuft, bool manuellesShaping, bool routeGueltig, int ausgewaehltePunkte, bool istRandpunkt, bool istSchonShapingPunkt, bool trackGueltig) =>
		istRechtsklick && !videoLaeuft && manuellesShaping && routeGueltig && ausgewaehltePunkte == 1 && !istRandpunkt && !istSchonShapingPunkt && !trackGueltig;

	/// <summary>"als Via-Punkt markieren": wie <see cref="AlsShapingPunkt"/>.</summary>
	public static bool AlsViaPunkt(bool istRechtsklick, bool videoLaeuft, bool manuellesShaping, bool routeGueltig, int ausgewaehltePunkte, bool istRandpunkt, bool istSchonViaPunkt, bool trackGueltig) =>
		istRechtsklick && !videoLaeuft && manuellesShaping && routeGueltig && ausgewaehltePunkte == 1 && !istRandpunkt && !istSchonViaPunkt && !trackGueltig;

	/// <summary>"Adresse prüfen": online, genau ein Punkt ausgewählt, kein Track, Fortgeschrittene.</summary>
	public static bool AdressePruefen(bool istLinksklick, bool offline, bool videoLaeuft, bool routeGueltig, int ausgewaehltePunkte, bool trackGueltig, bool fortgeschritten) =>
		istLinksklick && !offline && !videoLaeuft && routeGueltig && ausgewaehltePunkte == 1 && !trackGueltig && fortgeschritten;

	/// <summary>"löschen": Rechtsklick auf gültigen Ort, genau ein Punkt ausgewählt, kein Track.</summary>
	public static bool Loeschen(bool istRechtsklick, bool ortGueltig, bool videoLaeuft, bool routeGueltig, int ausgewaehltePunkte, bool trackGueltig) =>
		istRechtsklick && ortGueltig && !videoLaeuft && routeGueltig && ausgewaehltePunkte == 1 && !trackGueltig;

	/// <summary>"Wähle alle ausgewählten Punkte ab": sobald etwas gewählt ist.</summary>
	public static bool Abwaehlen(bool istLinksklick, bool videoLaeuft, bool etwasGewaehlt) =>
		istLinksklick && !videoLaeuft && etwasGewaehlt;

	/// <summary>"Wikipedia": online, gültiger Ort, Experte.</summary>
	public static bool Wikipedia(bool istLinksklick, bool offline, bool videoLaeuft, bool ortGueltig, bool experte) =>
		!offline && !videoLaeuft && istLinksklick && ortGueltig && experte;

	/// <summary>"Reisetipps bei TripAdvisor": bewusst mit deckungsgleicher Bedingung wie <see cref="Wikipedia"/>.</summary>
	public static bool TripAdvisor(bool istLinksklick, bool offline, bool videoLaeuft, bool ortGueltig, bool experte)
		=> Wikipedia(istLinksklick, offline, videoLaeuft, ortGueltig, experte);

	/// <summary>"KI-Reisetipps": online, gültiger Ort, nie in der kostenlosen Edition.</summary>
	public static bool KiReisetipps(bool istLinksklick, bool offline, bool videoLaeuft, bool ortGueltig, bool freeEdition) =>
		!offline && !videoLaeuft && istLinksklick && ortGueltig && !freeEdition;

	/// <summary>"Bild an dieser Stelle einfügen": ohne Auswahl immer, mit Auswahl nur bei Linksklick, online und ohne Video.</summary>
	public static bool BildEinfuegen(bool istLinksklick, bool offline, bool videoLaeuft, bool etwasGewaehlt) =>
		(istLinksklick && !offline && !videoLaeuft && etwasGewaehlt) || !etwasGewaehlt;

	/// <summary>"Koordinaten": sichtbar bei gültigem Ort und ohne Video.</summary>
	public static bool Koordinaten(bool videoLaeuft, bool ortGueltig) =>
		!videoLaeuft && ortGueltig;

	/// <summary>"ausgewählten Punkt einfärben": nur wenn eigene Routenfarben an, Rechtsklick,
	/// kein Track, bestehende Route, ein Punkt gewählt.</summary>
	public static bool RoutenpunktFarbe(bool eigeneFarbenAn, bool istRechtsklick, bool videoLaeuft, bool trackGueltig, bool routeGueltig, bool punktGewaehlt) =>
		eigeneFarbenAn && istRechtsklick && !videoLaeuft && !trackGueltig && routeGueltig && punktGewaehlt;
}
