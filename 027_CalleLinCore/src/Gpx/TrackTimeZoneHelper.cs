using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using GeoTimeZone;

namespace CalleLin.Core.Gpx;

/// <summary>
/// Rechnet Track-Zeiten zwischen UTC und der Ortszeit am Ort der
/// Track-Koordinaten. Ohne Korrektur bleibt jede Uhrzeit unverändert; mit ihr
/// werden Zeiten in Ortszeit dargestellt.
/// </summary>
public static class TrackTimeZoneHelper
{
	/// <summary>
	/// Ob die Standortkorrektur gilt. Änderungen melden <see cref="CorrectionChanged"/>.
	/// </summary>
	public static bool IsCorrectionEnabled
	{
		get => _isCorrectionEnabled;
		set
		{
			if (_isCorrectionEnabled == value)
				return;
			_isCorrectionEnabled = value;
			// Raised after the field changes and only on a real change, so handlers read the new
			// value.
			CorrectionChanged?.Invoke();
		}
	}

	public static event Action? CorrectionChanged;

	/// <summary>
	/// Ortszeitzone aus der Länge und Breite.
	/// </summary>
	/// <param name="latitude">
	/// Breite in Grad (Süd negativ).
	/// </param>
	/// <param name="longitude">
	/// Länge in Grad (West negativ).
	/// </param>
	/// <returns>
	/// Die Zeitzone bzw. null, wenn keine sicher bestimmbar ist.
	/// </returns>
	public static TimeZoneInfo? TryResolveZone(double latitude, double longitude)
	{
		if (double.IsNaN(latitude) || double.IsNaN(longitude)
			|| latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180)
			return null;

		// Ergebnisse je auf drei Nachkommastellen gerundeter Koordinate
		// zwischenspeichern, auch wenn keine Zeitzone gefunden wurde.
		string key = string.Format(CultureInfo.InvariantCulture, "{0:F3}/{1:F3}", latitude, longitude);
		// Checked and later written under separate locks, so two threads may both look up the same
		// key; both store the same result.
		lock (Schloss)
			if (Zwischenspeicher.TryGetValue(key, out TimeZoneInfo? vorh))
				return vorh;

		TimeZoneInfo? gefunden = null;
		try
		{
			string? id = GeoTimeZone.TimeZoneLookup.GetTimeZone(latitude, longitude).Result;
			// "Etc/" ids are fixed offsets, not a local zone, so they resolve to no zone.
			if (!string.IsNullOrEmpty(id) && !id.StartsWith("Etc/", StringComparison.Ordinal))
				gefunden = TimeZoneInfo.FindSystemTimeZoneById(id);
		}
		catch (Exception exc)
		{
			// Absichtlicher Trace: ein fehlgeschlagener Ortszeit-Bezug soll in den
			// Protokollen erscheinen statt verschluckt werden — die Zeiten bleiben
			// dann unverändert, statt das Laden abzubrechen.
			Trace.WriteLine($"TrackTimeZoneHelper.TryResolveZone({latitude}, {longitude}) failed: {exc.Message}", "Warning");
			gefunden = null;
		}

		lock (Schloss)
			Zwischenspeicher[key] = gefunden;
		return gefunden;
	}

	/// <summary>
	/// Orts-Zeitzone für Darstellung; ohne Korrektur oder ungültigen Punkt null.
	/// </summary>
	public static TimeZoneInfo? DisplayZoneFor(double latitude, double longitude) =>
		IsCorrectionEnabled ? TryResolveZone(latitude, longitude) : null;

	/// <summary>UTC in Ortszeit umrechnen. Bei null-Zeitzone unverändert.</summary>
	/// <param name="utc">
	/// Zeit in UTC.
	/// </param>
	/// <param name="zone">
	/// Ziel-Zeitzone; null = unverändert.
	/// </param>
	/// <returns>
	/// In Ortszeit bzw. der Eingabewert.
	/// </returns>
	public static DateTime? ToTrackTime(DateTime? utc, TimeZoneInfo? zone)
	{
		if (utc is null || zone is null)
			return utc;
		try
		{
			// SpecifyKind forces Utc, since ConvertTimeFromUtc rejects a Local value.
			return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc), zone);
		}
		catch (Exception exc)
		{
			// Trace bewusst: sonst taucht eine fehlerhafte Umrechnung nur als unerklärte
			// falsche Uhrzeit an einem Punkt auf, ohne dass ein Protokolleintrag
			// erkennen lässt, woher sie stammt.
			Trace.WriteLine("TrackTimeZoneHelper.ToTrackTime failed: " + exc.Message, "Warning");
			return utc;
		}
	}

	/// <summary>Ortszeit wieder in UTC zurückrechnen. Bei null-Zeitzone unverändert.</summary>
	/// <param name="trackLocal">
	/// Ortszeit im Track.
	/// </param>
	/// <param name="zone">
	/// Quell-Zeitzone; null = unverändert.
	/// </param>
	/// <returns>
	/// In UTC bzw. der Eingabewert.
	/// </returns>
	public static DateTime? FromTrackTime(DateTime? trackLocal, TimeZoneInfo? zone)
	{
		if (trackLocal is null || zone is null)
			return trackLocal;
		try
		{
			// Eine beim Vorstellen der Uhr übersprungene Ortszeit (etwa 02:30 in der
			// Nacht der Sommerzeitumstellung) wird um eine Stunde verschoben, damit
			// die Umrechnung gelingt. Alle vorhandenen Uhrzeiten bleiben unverändert.
			DateTime local = DateTime.SpecifyKind(trackLocal.Value, DateTimeKind.Unspecified);
			if (zone.IsInvalidTime(local))
				local = local.AddHours(1);

			// An ambiguous fall-back time is left to ConvertTimeToUtc, which treats it as standard
			// time.
			return TimeZoneInfo.ConvertTimeToUtc(local, zone);
		}
		catch (Exception exc)
		{
			Trace.WriteLine("TrackTimeZoneHelper.FromTrackTime failed: " + exc.Message, "Warning");
			return trackLocal;
		}
	}

	/// <summary>"UTC+2" bzw. "UTC-6" / "UTC-7:30" je Zeitpunkt.</summary>
	/// <param name="utc">
	/// Zeit in UTC (oder null).
	/// </param>
	/// <param name="zone">
	/// Zeitzone; null = leere Zeichenkette.
	/// </param>
	/// <returns>
	/// Der Versatz.
	/// </returns>
	public static string GetOffsetText(DateTime? utc, TimeZoneInfo? zone)
	{
		if (utc is null || zone is null)
			return string.Empty;
		try
		{
			// Versatz des betrachteten Zeitpunkts, nicht der Zone in Normalzeit —
			// die Sommerzeit ändert den Versatz im Lauf des Jahres.
			TimeSpan offset = zone.GetUtcOffset(DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc));
			string sign = offset < TimeSpan.Zero ? "-" : "+";
			// Duration makes the sign separate, so -5:30 prints as "UTC-5:30" rather than with
			// negative minutes.
			TimeSpan magnitude = offset.Duration();
			return magnitude.Minutes == 0
				? $"UTC{sign}{magnitude.Hours}"
				: $"UTC{sign}{magnitude.Hours}:{magnitude.Minutes:00}";
		}
		catch
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Den Inhalt des letzten Klammerpaars einer Kopfzeile durch den Zeitzonentext
	/// ersetzen; ohne Klammerpaar wird er in Klammern angehängt.
	/// </summary>
	/// <param name="header">
	/// Kopfzeile.
	/// </param>
	/// <param name="zonenText">
	/// Neuer Inhalt.
	/// </param>
	/// <returns>
	/// Kopfzeile.
	/// </returns>
	public static string ReplaceZoneInHeader(string header, string zonenText)
	{
		if (string.IsNullOrEmpty(header) || string.IsNullOrEmpty(zonenText))
			return header ?? string.Empty;

		// Fullwidth brackets are checked after ASCII; the first pair that forms a valid span wins.
		foreach ((char open, char close) in new[] { ('(', ')'), ('（', '）') })
		{
			int starts = header.LastIndexOf(open);
			int ends = header.LastIndexOf(close);
			// Uses the last of each bracket, so "a (b) (c)" replaces only "c"; a ")" before the
			// last "(" falls through.
			if (starts >= 0 && ends > starts)
				return header.Substring(0, starts + 1) + zonenText + header.Substring(ends);
		}
		return header + " (" + zonenText + ')';
	}

	public static void LeereZwischenspeicher()
	{
		// Needed after zone data changes, since cached nulls and zones never expire.
		lock (Schloss)
			Zwischenspeicher.Clear();
	}

	static readonly Dictionary<string, TimeZoneInfo?> Zwischenspeicher = new Dictionary<string, TimeZoneInfo?>(StringComparer.Ordinal);
	static readonly object Schloss = new object();
	static bool _isCorrectionEnabled = true;
}
