using System;

namespace DorsaTia.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// Convert enumeration value from unsigned int to enumeration
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uintValue"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T ToEnum<T>(this uint uintValue, T defaultValue)
        {
            // Enum.Parse accepts any number, even one with no named member. IsDefined turns such
            // numbers into the default.
            T value = (T)Enum.Parse(typeof(T), uintValue.ToString());
            if (Enum.IsDefined(typeof(T), value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Converts a string to enum.
        /// 
        /// Example for using this method: 
        /// 
        ///    Direction3d myDirection = "top".ToEnum(Direction3d.None);
        /// </summary>
        public static T ToEnum<T>(this string stringValue, T defaultValue)
        {
            // Unlike TryParseString, this throws on null or on a name that is not a member.
            T value = (T)Enum.Parse(typeof(T), stringValue);
            if (Enum.IsDefined(typeof(T), value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Converts an enumeration found in an XML entity to an internal one
        /// Example for using this method: 
        ///
        /// dicomGeometryType = parameterNode.InnerText.TryParseString(DicomGeometryTypeCodes.None);
        /// </summary>
        public static T TryParseString<T>(this string stringValue, T defaultValue)
        {

            T result = default(T);

            // Unknown or null input yields the default instead of throwing. Matching ignores case.
            if (EnumTryParse<T>(stringValue, out result))
            {
                if (Enum.IsDefined(typeof(T), result))
                {
                    return result;
                }
            }
            return defaultValue;
        }


        /// <summary>
        /// Enum TryParse
        /// 
        /// Enum.TryParse<T> is available in .NET Framework 4.0 and above.
        /// This method is available in prior version of .NET Framework (3.0, 3.5)
        /// 
        /// </summary>
        public static bool EnumTryParse<T>(string input, out T theEnum)
        {
            var enumNames = Enum.GetNames(typeof(T));

            foreach (string enumName in enumNames)
            {
                // The input is first matched against the declared names, so Parse is only reached
                // with a valid name and does not throw.
                if (enumName.Equals(input, StringComparison.CurrentCultureIgnoreCase))
                {
                    theEnum = (T)Enum.Parse(typeof(T), input, true);
                    return true;
                }
            }
            theEnum = default(T);
            return false;
        }
    }
}
