using System;
using System.Collections.Generic;

namespace DorsaTia.Core.Helpers;

/// <summary>
/// Links zu Reiseinformationen über einen Ort.
/// </summary>
public static class ReiseInfoLinks
{
	/// <summary>Die Wikipedia-Suche nach <paramref name="suchbegriff"/> in der Sprachausgabe <paramref name="sprache"/>.</summary>
	public static string Wikipedia( string suchbegriff, string sprache )
	{
		// Only the first two letters form the subdomain, so "de-DE" gives de.wikipedia.org.
		string kuerzel = string.IsNullOrWhiteSpace( sprache ) ? "en" : sprache.Trim().ToLowerInvariant();
		if( kuerzel.Length > 2 )
			kuerzel = kuerzel.Substring( 0, 2 );

		// A null search term gives an empty search rather than an exception.
		string begriff = Uri.EscapeDataString( suchbegriff ?? string.Empty );
		return "https://" + kuerzel + ".wikipedia.org/w/index.php?search=" + begriff;
	}

	/// <summary>Die TripAdvisor-Suche nach Ort und Land.</summary>
	public static string TripAdvisor( string ort, string land )
	{
		// Blank parts are left out, so a place without a country yields just the place; both blank
		// yields "q=" with nothing after it.
		List<string> teile = new();
		if( !string.IsNullOrWhiteSpace( ort ) )
			teile.Add( Uri.EscapeDataString( ort.Trim() ) );
		if( !string.IsNullOrWhiteSpace( land ) )
			teile.Add( Uri.EscapeDataString( land.Trim() ) );

		// The parts are escaped on their own and joined with '+', which then stands for a space
		// between place and country.
		return "https://www.tripadvisor.com/Search?q=" + string.Join( "+", teile );
	}
}
