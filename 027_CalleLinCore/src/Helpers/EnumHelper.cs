/*
 * Parses enum text without regard to case and returns default(T) instead of throwing when no
 * member matches; name lookup falls back to ToString for values that have no name.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleLin.Core.Helpers
{
    public static class EnumHelper
    {
        public static T Parse<T>(string value) where T : struct, System.Enum
        {
            if (System.Enum.TryParse(value, true, out T result))
                return result;

            return default;
        }

        public static string GetName<T>(T value) where T : struct, System.Enum
        {
            return global::System.Enum.GetName(value) ?? value.ToString();
        }
    }
}
