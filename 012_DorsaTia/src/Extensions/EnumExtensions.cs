/*
 * Tests flag enum values. IsSingle reports whether at most one declared member is contained in a
 * value, and HasFlag first checks that the flag is a defined member and then that all of its bits
 * are set.
 */
using System;

namespace DorsaTia.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// With A=1 and B=2, the value A|B contains two members and returns false. A member whose value
    /// is 0 is contained in every value, so it counts too.
    /// </summary>
    public static bool IsSingle(this Enum value)
    {
        var enums = Enum.GetValues(value.GetType());
        var counter = 0;
        foreach (var item in enums)
        {
            if (value.HasFlag((Enum)item))
                counter++;

            if (counter > 1)
                return false;
        }

        return true;
    }

    public static bool HasFlag(this Enum variable, Enum value)
    {
        if (variable == null)
            return false;

        // check if from the same type.
        if (value == null)
            throw new ArgumentNullException(nameof(value));
        if (!Enum.IsDefined(variable.GetType(), value))
            throw new ArgumentException($"Enumeration type mismatch.  The flag is of type '{value.GetType()}', was expecting '{variable.GetType()}'.");

        var num = Convert.ToUInt64(value);
        return (Convert.ToUInt64(variable) & num) == num;
    }
}
