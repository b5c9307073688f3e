using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using DorsaTia.Core.Services;

namespace DorsaTia.Core.Helpers;

/// <summary>
/// Die Vorgaben, mit denen der Erstaufruf die Anwendung an Sprache und Regionaleinstellungen
/// des Systems anpasst: bestimmte Regionen bekommen Meilen, alle anderen Kilometer.
/// Die Sprache folgt der des Systems, soweit die Anwendung übersetzt ist.
///
/// Die Regionsliste bestimmt nur die Vorgabe beim Erstaufruf. Danach entscheidet allein die Einstellung.
/// </summary>
public static class RegionalVorgaben
{
	/// <summary>Durchschnittsgeschwindigkeit in km/h, die beim Erstaufruf mit Meilen eingetragen wird.</summary>
	public const int MeilenVorgabeKmh = 48;

	/// <summary>Einstellungsschlüssel des Merkers, dass die Durchschnittsgeschwindigkeit in km/h gespeichert ist.</summary>
	public const string TempoKmhMerker = "AverageSpeedStoredInKmh";

	/// <summary>Regionen mit Meilen. Alle anderen Regionen bekommen Kilometer.</summary>
	private static readonly HashSet<string> MeilenRegionen = new( StringComparer.OrdinalIgnoreCase )
	{
		"US", "PR", "GU", "VI", "AS", "MP", "UM",   // USA und US-Außengebiete
		"BS", "BZ", "KY", "PW", "LR", "MM",         // weitere Regionen mit Meilen
		"GB", "IM", "JE", "GG"                     // Großbritannien und Kronbesitze: Isle of Man, Jersey, Guernsey
	};

	/// <summary>Der gespeicherte Sprachwert (Kulturname) zu einer Anzeigesprache.</summary>
	private static string SpeicherwertFuer( string sprache )
	{
		// Languages without a translation are stored as "en-US", matching the fallback in
		// SpracheFuer.
		return sprache switch
		{
			"de" => "de-DE",
			"fr" => "fr-FR",
			"es" => "es-ES",
			"it" => "it-IT",
			"pt" => "pt-PT",
			"nl" => "nl-NL",
			_ => "en-US"
		};
	}

	/// <summary>Die Anzeigesprache (ISO 639-1) aus der Systemsprache; nicht übersetzte Sprachen ergeben "en".</summary>
	public static string SpracheFuer( CultureInfo kultur )
	{
		// A null culture counts as English.
		string sprache = kultur?.TwoLetterISOLanguageName ?? "en";
		return sprache is "de" or "fr" or "es" or "it" or "pt" or "nl" ? sprache : "en";
	}

	/// <summary>
	/// Ob das System Meilen schreibt. Die Region wird aus dem Kulturnamen gelesen.
	/// </summary>
	public static bool IstNichtMetrisch( CultureInfo kultur )
	{
		// A null culture, or a name without a two-letter region, counts as metric.
		return kultur != null && MeilenRegionen.Contains( RegionAus( kultur.Name ) );
	}

	/// <summary>
	/// Die Region ist das letzte zweibuchstabige Teilwort: "de-DE" ergibt DE, "sr-Latn-RS" ergibt RS.
	/// Keine Region (ein Wort "sr", oder Ziffern wie in "es-419") ergibt "".
	/// </summary>
	private static string RegionAus( string kulturName )
	{
		// Both '-' and '_' separate parts; index 0 is skipped so a bare two-letter language such
		// as "sr" is never taken as a region.
		string[] teile = kulturName.Split( '-', '_' );
		for( int i = teile.Length - 1; i >= 1; i-- )
		{
			if( teile[ i ].Length == 2 )
				return teile[ i ];
		}
		return "";
	}

	/// <summary>
	/// Der Kulturname aus einer Apple-Locale. Ein Regionszusatz "rg=" hinter '@' ersetzt die Region
	/// des Kulturnamens. Leere Eingabe ergibt <c>null</c>.
	/// </summary>
	public static string? AppleLocaleAlsKulturname( string appleLocale )
	{
		// Blank or whitespace input returns null rather than an empty name.
		if( string.IsNullOrWhiteSpace( appleLocale ) )
			return null;

		string locale = appleLocale.Trim();
		int atStelle = locale.IndexOf( '@' );
		// The part before '@' is the culture name; underscores become hyphens, so
		// "en_GB@rg=uszzzz" starts as "en-GB".
		string kulturname = ( atStelle >= 0 ? locale.Substring( 0, atStelle ) : locale ).Replace( '_', '-' );
		if( atStelle >= 0 )
		{
			// Die Region für Maße steht in der Apple-Locale hinter "rg="
			int regionsmuster = locale.IndexOf( "rg=", atStelle, StringComparison.OrdinalIgnoreCase );
			// Two characters must follow "rg=", otherwise the region of the culture name is kept.
			if( regionsmuster >= 0 && locale.Length >= regionsmuster + "rg=".Length + 2 )
			{
				string sprache = kulturname.Split( '-' )[ 0 ];
				string region = locale.Substring( regionsmuster + "rg=".Length, 2 ).ToUpperInvariant();
				// Only the language survives, plus the rg region: "en-GB@rg=uszzzz" gives "en-US".
				kulturname = sprache + "-" + region;
			}
		}
		return kulturname;
	}

	/// <summary>Die Einheitenvorgabe für das System: "km" oder "mi".</summary>
	public static string DistanzEinheitFuer( CultureInfo systemKultur )
	{
		return IstNichtMetrisch( systemKultur ) ? "mi" : "km";
	}

	/// <summary>
	/// Die Kultur zum Formatieren: Sprache aus <paramref name="sprache"/>; die Form der Zahlen und Daten
	/// aus dem System, die Tages- und Monatsnamen aus der Sprache.
	/// </summary>
	public static CultureInfo FormatKultur( string sprache, CultureInfo systemKultur )
	{
		// Only the language part counts, so "fr-CA" is looked up as "fr".
		string kultur = string.IsNullOrWhiteSpace( sprache ) ? "en" : sprache.Split( '-' )[ 0 ];

		CultureInfo sprachKultur;
		try
		{
			// An unknown name throws CultureNotFoundException, so the app falls back to en-US.
			sprachKultur = CultureInfo.CreateSpecificCulture( kultur );
		}
		catch( CultureNotFoundException )
		{
			sprachKultur = CultureInfo.GetCultureInfo( "en-US" );
		}

		if( systemKultur == null || string.IsNullOrEmpty( systemKultur.Name ) )
			return sprachKultur;

		// A neutral system culture is made specific so that its name carries a region.
		CultureInfo spezifisch = systemKultur.IsNeutralCulture ? CultureInfo.CreateSpecificCulture( systemKultur.Name ) : systemKultur;

		// Ohne Region im Systemnamen: nur die Sprachkultur
		if( string.IsNullOrEmpty( spezifisch.Name ) || !spezifisch.Name.Contains( '-' ) )
			return sprachKultur;

		// Region US mit einer anderen Sprache als Englisch oder Spanisch: en-US verwenden
		bool systemUS = spezifisch.Name.EndsWith( "-US", StringComparison.OrdinalIgnoreCase ) &&
										spezifisch.TwoLetterISOLanguageName is not ("en" or "es");
		// This swaps a US region with another language, such as "de-US", for en-US formats;
		// Spanish and English keep their own.
		if( systemUS )
			spezifisch = CultureInfo.GetCultureInfo( "en-US" );

		// When the languages already match, the system culture is returned unchanged.
		if( spezifisch.TwoLetterISOLanguageName == sprachKultur.TwoLetterISOLanguageName )
			return spezifisch;

		// Regionale Formate behalten, Tages- und Monatsnamen aus der Sprache übernehmen
		CultureInfo regional = (CultureInfo)spezifisch.Clone();
		DateTimeFormatInfo fremdeDaten = sprachKultur.DateTimeFormat;
		regional.DateTimeFormat.DayNames = fremdeDaten.DayNames;
		regional.DateTimeFormat.AbbreviatedDayNames = fremdeDaten.AbbreviatedDayNames;
		regional.DateTimeFormat.ShortestDayNames = fremdeDaten.ShortestDayNames;
		regional.DateTimeFormat.MonthNames = fremdeDaten.MonthNames;
		regional.DateTimeFormat.AbbreviatedMonthNames = fremdeDaten.AbbreviatedMonthNames;
		regional.DateTimeFormat.MonthGenitiveNames = fremdeDaten.MonthGenitiveNames;
		regional.DateTimeFormat.AbbreviatedMonthGenitiveNames = fremdeDaten.AbbreviatedMonthGenitiveNames;
		return CultureInfo.ReadOnly( regional );
	}

	/// <summary>
	/// Trägt die Vorgaben ein, soweit die Einstellungen sie noch nicht enthalten: Distanzeinheit
	/// (bei Meilen auch eine Durchschnittsgeschwindigkeit in km/h samt Merker) und Sprache.
	/// </summary>
	/// <returns><c>true</c>, wenn mindestens eine Vorgabe eingetragen wurde.</returns>
	public static bool Anwenden( ISettingsService settings, CultureInfo systemKultur, CultureInfo systemSprache )
	{
		bool eingetragen = false;

		// Each default is written only when its key is missing, so existing user settings are
		// never overwritten.
		if( !settings.Contains( "DistanceUnit" ) )
		{
			string einheit = DistanzEinheitFuer( systemKultur );
			settings.Set( "DistanceUnit", einheit );
			// With miles, the speed is stored in km/h and the flag is set at once, so
			// TempoAufKmhUmstellen will not convert it again.
			if( einheit == "mi" && !settings.Contains( "AverageDrivingSpeed" ) )
			{
				settings.Set( "AverageDrivingSpeed", MeilenVorgabeKmh );
				settings.Set( TempoKmhMerker, true );
			}
			eingetragen = true;
		}

		if( !settings.Contains( "Language" ) )
		{
			settings.Set( "Language", SpeicherwertFuer( SpracheFuer( systemSprache ) ) );
			eingetragen = true;
		}
		return eingetragen;
	}

	/// <summary>
	/// Stellt eine Installation auf die km/h-Tempovorgabe um: war die Einheit Meilen, wird die gespeicherte
	/// Durchschnittsgeschwindigkeit von mph in km/h umgerechnet. Danach ist der Merker
	/// (<see cref="TempoKmhMerker"/>) gesetzt.
	/// </summary>
	/// <param name="settings">Die Einstellungen des Profils.</param>
	/// <returns><c>true</c>, wenn die Umstellung jetzt erfolgt ist.</returns>
	public static bool TempoAufKmhUmstellen( ISettingsService settings )
	{
		// Mit Merker ist das Tempo schon in km/h gespeichert
		if( settings.Contains( TempoKmhMerker ) )
			return false;

		bool warMeilen = IstMeilenEinstellung( settings.Get<string>( "DistanceUnit", "km" ) );
		if( warMeilen )
		{
			// A missing or non-positive speed is left as it is; only the flag is set.
			int altesMph = settings.Get( "AverageDrivingSpeed", 0 );
			if( altesMph > 0 )
				settings.Set( "AverageDrivingSpeed", Einheiten.AltesMphAlsKmh( altesMph ) );
		}
		// The flag is set even for km users, so later calls return false and never convert twice.
		settings.Set( TempoKmhMerker, true );
		return true;
	}

	/// <summary>
	/// Gleicht die Durchschnittsgeschwindigkeit nach einem Import an: trägt die Quelle den Merker nicht und
	/// war ihre Einheit Meilen, wird das Tempo von mph in km/h umgerechnet. Danach ist der Merker gesetzt.
	/// </summary>
	/// <param name="settings">Die Einstellungen des Nutzerprofils, in das die Werte übernommen werden.</param>
	/// <param name="quelleHatMerker">Ob die Datei den Merker schon trägt.</param>
	/// <param name="meilen">Die Einheitenvorgabe der Datei.</param>
	public static void ImportiertesTempoAngleichen( ISettingsService settings, bool quelleHatMerker, string meilen )
	{
		// Files with the flag, or with km units, keep their speed as it is; the flag is set either
		// way.
		if( !quelleHatMerker && IstMeilenEinstellung( meilen ) )
		{
			int altesMph = settings.Get( "AverageDrivingSpeed", 0 );
			if( altesMph > 0 )
				settings.Set( "AverageDrivingSpeed", Einheiten.AltesMphAlsKmh( altesMph ) );
		}
		settings.Set( TempoKmhMerker, true );
	}

	/// <summary>Ob ein Einheitenwert Meilen bedeutet.</summary>
	private static bool IstMeilenEinstellung( string? wert ) =>
		wert != null && ( Einheiten.IstMeilen( wert ) || wert.StartsWith( "Imperial", StringComparison.OrdinalIgnoreCase )
			|| wert.StartsWith( "Anglo", StringComparison.OrdinalIgnoreCase ) || wert.StartsWith( "Mile", StringComparison.OrdinalIgnoreCase ) );
}
