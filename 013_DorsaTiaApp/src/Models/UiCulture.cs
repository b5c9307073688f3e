/*
 * Language-selector items: twelve fixed cultures, each held in a static property and gathered on
 * first use into one cached list that the lookups search. Each item loads its flag bitmap once,
 * when it is constructed, through Avalonia's asset loader, and gets null if the asset is missing
 * or fails to load. CurrentCulture tries the exact UI culture name, then a two-letter language
 * prefix, then the first list entry. FromIso matches a stored code exactly and otherwise falls
 * back to CurrentCulture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace DorsaTia.App.Models;

/// <summary>Language-selector item. Icon bitmaps resolve from an Avalonia asset URI.</summary>
public sealed class UiCulture
{
    /// <summary>
    /// Built on the first read of SupportedCultures, then returned as the same list instance to
    /// every later caller.
    /// </summary>
    private static List<UiCulture>? _supportedCultures;

    public string DisplayName { get; }

    public string ISOCode { get; }

    public string IconFilename { get; }

    public Bitmap? ImageSource { get; }

    private UiCulture(string displayName, string isoCode, string iconFilename)
    {
        DisplayName = displayName;
        ISOCode = isoCode;
        IconFilename = iconFilename;
        // The static item properties are created together when the type initializes, so all twelve
        // flag loads happen on the first use of any static member.
        ImageSource = TryLoadFlag(iconFilename);
    }

    public static List<UiCulture> SupportedCultures
    {
        get
        {
            if (_supportedCultures != null)
            {
                return _supportedCultures;
            }
            // The order here is the selector order and also decides fallbacks: First() yields
            // English (United States), and an "en" prefix search reaches en-US before en-EN.
            var list = new List<UiCulture>();
            list.Add(UiCulture_EnglishUS);
            list.Add(UiCulture_English);
            list.Add(UiCulture_German);
            list.Add(UiCulture_Italian);
            list.Add(UiCulture_French);
            list.Add(UiCulture_Spanish);
            list.Add(UiCulture_Dutch);
            list.Add(UiCulture_Portuguese);
            list.Add(UiCulture_Chinese);
            list.Add(UiCulture_Russian);
            list.Add(UiCulture_Japan);
            list.Add(UiCulture_Romanian);
            _supportedCultures = list;
            return _supportedCultures;
        }
    }

    public static UiCulture CurrentCulture
    {
        get
        {
            // Example: "en-AU" has no exact match, so its two-letter "en" picks en-US, "pt-BR"
            // picks pt-PT, and an unlisted language such as "ko" falls through to the first entry.
            var name = CultureInfo.CurrentUICulture.Name; // e.g. "en-US"
            var two = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            return SupportedCultures.FirstOrDefault(c => c.ISOCode.Equals(name, StringComparison.OrdinalIgnoreCase))
                   ?? SupportedCultures.FirstOrDefault(c => c.ISOCode.StartsWith(two, StringComparison.OrdinalIgnoreCase))
                   ?? SupportedCultures.First();
        }
    }

    public static UiCulture FromIso(string isoCode)
    {
        // A null code is compared as an empty string, which matches no item, so null and unknown
        // codes both resolve to CurrentCulture.
        return SupportedCultures.FirstOrDefault(c => c.ISOCode.Equals(isoCode ?? "", StringComparison.OrdinalIgnoreCase))
               ?? CurrentCulture;
    }

    /// <summary>Load the flag through Avalonia's asset loader; null on any miss.</summary>
    private static Bitmap? TryLoadFlag(string filename)
    {
        try
        {
            // The assembly name is built from nameof, so "DorsaTia.App" must stay in step
            // with those namespace names.
            var uri = new Uri($"avares://{nameof(DorsaTia)}.{nameof(App)}/Assets/Flags/{filename}");
            if (!AssetLoader.Exists(uri))
            {
                return null;
            }
            using var stream = AssetLoader.Open(uri);
            return new Bitmap(stream);
        }
        catch
        {
            return null; // an optional flag icon must never take down the selector
        }
    }

    public override string ToString() => DisplayName;

    public static UiCulture UiCulture_EnglishUS { get; } = new("English (United States)", "en-US", "en-US.png");
    /// <summary>
    /// Its code is en-EN while its flag is en-GB.png; only an exact "en-EN" code selects this item,
    /// because prefix lookups reach en-US first.
    /// </summary>
    public static UiCulture UiCulture_English { get; } = new("English", "en-EN", "en-GB.png");
    public static UiCulture UiCulture_French { get; } = new("Français", "fr-FR", "fr-FR.png");
    public static UiCulture UiCulture_German { get; } = new("Deutsch", "de-DE", "de-DE.png");
    public static UiCulture UiCulture_Spanish { get; } = new("Español", "es-ES", "es-ES.png");
    public static UiCulture UiCulture_Italian { get; } = new("Italiano", "it-IT", "it-IT.png");
    public static UiCulture UiCulture_Dutch { get; } = new("Dutch", "nl-NL", "nl-NL.png");
    public static UiCulture UiCulture_Portuguese { get; } = new("Portuguese", "pt-PT", "pt-PT.png");
    public static UiCulture UiCulture_Chinese { get; } = new("Chinese", "zh-CN", "zh-CN.png");
    public static UiCulture UiCulture_Russian { get; } = new("Russian", "ru-RU", "ru-RU.png");
    public static UiCulture UiCulture_Japan { get; } = new("Japanese", "ja-JP", "ja-JP.png");
    public static UiCulture UiCulture_Romanian { get; } = new("Romanian", "ro-RO", "ro-RO.png");
}
