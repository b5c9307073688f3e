/*
 * Wraps JSON serialization so that failure comes back as a boolean with a null string instead of
 * an exception.
 */
using Newtonsoft.Json;

namespace DorsaTia.Core.Helpers;

/// <summary>
/// Geteilte Newtonsoft.JSON Operationen
/// </summary>
public class JsonConvertHelper
{
    public static bool TrySerializeObject(object? objectToSerialize, Formatting formatting, out string? jsonString)
    {
        // A null object skips serialization. Any exception thrown while serializing is swallowed
        // and falls through to the false result.
        if (objectToSerialize is not null)
        {
            try
            {
                jsonString = JsonConvert.SerializeObject(objectToSerialize, formatting);
                return true;
            }
            catch (Exception)
            {
            }
        }

        jsonString = null;
        return false;
    }
}
