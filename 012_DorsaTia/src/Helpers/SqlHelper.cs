using System;
using System.Data;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Typed reads from a data reader by column name; a database NULL gives the default value.
    /// </summary>
    public static class SqlHelper
    {
        public static T Read<T>(IDataRecord record, string columnName)
        {
            object value = record[columnName];
            if (value == null || value is DBNull)
            {
                return default(T);
            }

            Type targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(targetType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, targetType, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
