/*
 * Static converters for bindings, each mapping a bool to one of two single-character icon-font
 * glyphs or to one of two brushes.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace DorsaTia.App.ViewModels;

public static class TdCloudConverters
{
    private const int ChevronUp = 0xe70e;
    private const int ChevronDown = 0xe70d;
    private const int SortUp = 0xe96d;
    private const int SortDown = 0xe96e;
    private const int LockOpen = 0xe1f7;
    private const int LockClosed = 0xe1f6;

    /// <summary>
    /// Casts the code point to a single char, which only covers values up to 0xFFFF; every constant
    /// here is in that range.
    /// </summary>
    private static string G(int codepoint) => ((char)codepoint).ToString();

    public static readonly IValueConverter Chevron = new FuncValueConverter<bool, string>(expanded => G(expanded ? ChevronUp : ChevronDown));
    public static readonly IValueConverter SortArrow = new FuncValueConverter<bool, string>(asc => G(asc ? SortUp : SortDown));
    public static readonly IValueConverter Globe = new FuncValueConverter<bool, string>(isPublic => G(isPublic ? LockOpen : LockClosed));
    public static readonly IValueConverter Lock = new FuncValueConverter<bool, string>(isPublic => G(isPublic ? LockOpen : LockClosed));
    /// <summary>
    /// True maps to Orange; false creates a new gray brush on each conversion.
    /// </summary>
    public static readonly IValueConverter PublicBrush = new FuncValueConverter<bool, IBrush>(isPublic => isPublic ? Brushes.Orange : new SolidColorBrush(Color.Parse("#A0A0A0")));
}
