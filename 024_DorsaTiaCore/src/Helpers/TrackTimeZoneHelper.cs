/*
 * Resolve the time zone at a position and convert track times between UTC and that zone. The
 * GeoTimeZone lookup results are cached per rounded coordinate in a shared dictionary guarded by a
 * lock. A cached null means a failed lookup, and it stays until LeereZwischenspeicher clears the
 * cache. Any conversion that throws logs a warning and returns its input unchanged.
 */
using System.Diagnostics;
using System.Globalization;
using GeoTimeZone;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Helpers;

public static class TrackTimeZoneHelper
{
	public static TimeZoneInfo? TryResolveZone(double latitude, double longitude)
	{
		if (double.IsNaN(latitude) || double.IsNaN(longitude) || latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180) return null;

		// Rounding to three decimals lets nearby points share one entry, for example
		// 48.13743/11.57549 gives "48.137/11.575".
		string schluessel = string.Format(CultureInfo.InvariantCulture, "{0:F3}/{1:F3}", latitude, longitude);

		// The lock is not held during the lookup, so two threads may resolve the same key and the
		// last write stays.
		lock (Schloss)
		{
			if (Zwischenspeicher.TryGetValue(schluessel, out TimeZoneInfo? gemerkt)) return gemerkt;
		}

		TimeZoneInfo? zone = null;

		try
		{
			string id = TimeZoneLookup.GetTimeZone(latitude, longitude).Result;
			// An empty ID or an "Etc/" ID leaves the zone null, so the caller keeps using UTC.
			if (!string.IsNullOrEmpty(id) && !id.StartsWith("Etc/", StringComparison.Ordinal))
				zone = TimeZoneInfo.FindSystemTimeZoneById(id);
		}
		catch (Exception ex)
		{
			Trace.WriteLine($"TrackTimeZoneHelper.TryResolveZone({latitude}, {longitude}) failed: {ex}", "Warning");
			zone = null;
		}

		lock (Schloss)
		{
			Zwischenspeicher[schluessel] = zone;
		}

		return zone;
	}

	public static DateTime? ToTrackTime(DateTime? utc, TimeZoneInfo? zone)
	{
		if (utc is null || zone is null) return utc;

		try
		{
			return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc), zone);
		}
		catch (Exception ex)
		{
			Trace.WriteLine($"TrackTimeZoneHelper.ToTrackTime failed: {ex}", "Warning");
			return utc;
		}
	}

	public static DateTime? FromTrackTime(DateTime? trackLocal, TimeZoneInfo? zone)
	{
		if (trackLocal is null || zone is null) return trackLocal;

		try
		{
			DateTime lokal = DateTime.SpecifyKind(trackLocal.Value, DateTimeKind.Unspecified);
			// A local time inside a clock-change gap is invalid, so it is moved one hour later,
			// for example 02:30 becomes 03:30.
			if (zone.IsInvalidTime(lokal)) lokal = lokal.AddHours(1);

			return TimeZoneInfo.ConvertTimeToUtc(lokal, zone);
		}
		catch (Exception ex)
		{
			Trace.WriteLine($"TrackTimeZoneHelper.FromTrackTime failed: {ex}", "Warning");
			return trackLocal;
		}
	}

	public static string GetOffsetText(DateTime? utc, TimeZoneInfo? zone)
	{
		if (utc is null || zone is null) return string.Empty;

		try
		{
			TimeSpan versatz = zone.GetUtcOffset(DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc));
			string vorzeichen = versatz < TimeSpan.Zero ? "-" : "+";
			TimeSpan betrag = versatz.Duration();

			// Whole hours print without minutes: +2 hours gives "UTC+2" and -3:30 gives
			// "UTC-3:30".
			return betrag.Minutes == 0 ? $"UTC{vorzeichen}{betrag.Hours}" : $"UTC{vorzeichen}{betrag.Hours}:{betrag.Minutes:00}";
		}
		catch (Exception ex)
		{
			Trace.WriteLine($"TrackTimeZoneHelper.GetOffsetText failed: {ex}", "Warning");
			return string.Empty;
		}
	}

	public static string? SetzeVersatzInKopf(string? kopf, string? versatz)
	{
		if (string.IsNullOrEmpty(kopf) || string.IsNullOrEmpty(versatz)) return kopf;

		// The first ASCII or full-width opening parenthesis marks where the offset goes, and any
		// text after it is replaced.
		int klammer = kopf.IndexOfAny(['(', '（']);
		// Example: "Zeit" with "UTC+2" gives "Zeit (UTC+2)", and "Zeit (UTC+1) x" gives "Zeit
		// (UTC+2)".
		if (klammer < 0) return kopf + " (" + versatz + ")";

		char schliessend = kopf[klammer] == '（' ? '）' : ')';

		return kopf[..(klammer + 1)] + versatz + schliessend;
	}

	public static void LeereZwischenspeicher()
	{
		lock (Schloss)
		{
			Zwischenspeicher.Clear();
		}
	}

	/// <summary>
	/// Both lookups and stores go through Schloss, because the dictionary is shared by every
	/// caller.
	/// </summary>
	private static readonly Dictionary<string, TimeZoneInfo?> Zwischenspeicher = new(StringComparer.Ordinal);

	private static readonly object Schloss = new();
}

/// <summary>
/// Holds the start and end of a route along with its ID and a count.
/// </summary>
public readonly record struct RoutenEnden(string Kennung, GeoLocation Start, GeoLocation Ende, int Anzahl);
