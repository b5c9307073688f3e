using System;
using System.Globalization;

using DorsaTia.Core.Models;

namespace DorsaTia.Core.Helpers;

/// <summary>
/// Voreinstellungen für die Ortssuche in der Datenbank: eine Suche nach einem Ort schränkt auf die
/// 1 Grad × 1 Grad große Zelle um den Ort ein.
/// </summary>
public static class OrtsSucheInDatenbank
{
	/// <summary>Koordinatenformat des Suchtextes, mit Punkt als Dezimaltrenner.</summary>
	public const string Koordinatenformat = "0.0000000";

	/// <summary>
	/// Die 1°-Zelle um einen Ort: die auf ganze Grad gerundeten Koordinaten (<c>round(x) ± 0,5</c>).
	/// </summary>
	public static BoundingBox GanzgradZelle(GeoLocation ort) =>
			GanzgradZelle(ort.Latitude, ort.Longitude);

	/// <summary>
	/// Midpoints round away from zero, so 47.5 becomes 48 and the cell spans 47.5 to 48.5; -47.5
	/// becomes -48, giving -48.5 to -47.5.
	/// </summary>
	public static BoundingBox GanzgradZelle(double breite, double laenge)
	{
		double zBreite = System.Math.Round(breite, 0, MidpointRounding.AwayFromZero);
		double zLaenge = System.Math.Round(laenge, 0, MidpointRounding.AwayFromZero);

		return new BoundingBox(new GeoLocation(zBreite - 0.5, zLaenge - 0.5),
												new GeoLocation(zBreite + 0.5, zLaenge + 0.5));
	}

	/// <summary>Der Suchtext zum Ort: immer mit allen sieben Nachkommastellen, dezimal mit Punkt.</summary>
	public static string Suchtext(GeoLocation ort) =>
			Suchtext(ort.Latitude, ort.Longitude);

	/// <summary>
	/// Invariant culture keeps the decimal point, so the comma between the two values stays the
	/// only separator; 48.1 and 11.5 give "48.1000000,11.5000000".
	/// </summary>
	public static string Suchtext(double breite, double laenge)
	{
		return breite.ToString( Koordinatenformat, CultureInfo.InvariantCulture ) +
						"," + laenge.ToString( Koordinatenformat, CultureInfo.InvariantCulture );
	}
}
