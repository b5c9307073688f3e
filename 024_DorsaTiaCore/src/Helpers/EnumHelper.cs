/*
 * Parses enum names case-insensitively and gives a name for a value even when no member matches
 * it.
 */
namespace DorsaTia.Core.Helpers;

/// <summary>
/// Hilfsmethoden für Enums:
/// String-Parse, Int erhalten usw.
/// </summary>
public static class EnumHelper
{
    public static T Parse<T>(string value)
        where T : struct, Enum
    {
        // A null, unknown or empty string makes TryParse fail, so the zero value of T comes back.
        if (Enum.TryParse<T>(value, true, out var ret))
        {
            return ret;
        }

        return default;
    }

    public static string GetName<T>(T value)
        where T : struct, Enum
        => Enum.GetName(value) ?? value.ToString();
}
