using System;
using System.Globalization;
using Avalonia.Data.Converters;
using DorsaTia.App.Localization;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Der Kopfmenü-Text einer Umschalt-Schaltfläche, abhängig von ihrem Zustand.
///
/// Eine Schaltfläche mit zwei Zuständen bekommt zwei übersetzte Bezeichnungen —
/// diese Klasse hier wählt sie.
/// </summary>
public static class MenuToggleTexts
{
    public static string OfflineCoverage(bool isShown)
        => Get(isShown ? "Mn_HideOfflineCoverage" : "Mn_ShowOfflineCoverage");

    public static string Map3D(bool isActive)
        => Get(isActive ? "Mn_Hide3DMap" : "Mn_Show3DMap");

    public static string Inspector(bool isOpen)
        => Get(isOpen ? "Sh_HideInspector" : "Sh_DisplayInspector");

    /// <summary>
    /// A missing or empty translation shows the key itself, so a gap in the translations stays
    /// visible instead of leaving a blank button.
    /// </summary>
    private static string Get(string key)
    {
        // Fehlt die Übersetzung, ist die sichtbare Bezeichnung der Schlüssel.
        var text = Loc.Instance[key];
        return string.IsNullOrEmpty(text) ? key : text;
    }

    /// <summary>
    /// The converters are shared instances because Wandler holds only the text function.
    /// </summary>
    public static readonly IValueConverter OfflineCoverageConverter
        = new Wandler(OfflineCoverage);

    public static readonly IValueConverter Map3DConverter
        = new Wandler(Map3D);

    public static readonly IValueConverter InspectorConverter
        = new Wandler(Inspector);

    private sealed class Wandler : IValueConverter
    {
        private readonly Func<bool, string> _text;
        public Wandler(Func<bool, string> text) => _text = text;

        /// <summary>
        /// Anything that is not a boxed true, including null, counts as false and gives the "show"
        /// text.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => _text(value is true);

        /// <summary>
        /// These are display texts only, so binding back is not supported.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
