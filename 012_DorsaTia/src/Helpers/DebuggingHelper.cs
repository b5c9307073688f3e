/*
 * Reads a value by walking a dotted property path with reflection, such as A.B[2].C, where a
 * bracketed segment indexes into an array or list property. Each segment replaces the current
 * object with the property's value. A null source, a missing property or a null value along the
 * way returns null instead of throwing.
 */
using System.Collections;
using System.Reflection;


namespace DorsaTia.Helpers
{
    public class DebuggingHelper
    {
        public static object GetPropertyValue(object srcobj, string propertyName)
        {
            if (srcobj == null)
            {
                return null;
            }
            object obj = srcobj;
            // A null propertyName throws here, because only srcobj is checked for null.
            string[] array = propertyName.Split( '.' );
            foreach (string text in array)
            {
                if (obj == null)
                {
                    return null;
                }
                if (!text.Contains("["))
                {
                    PropertyInfo property = obj.GetType().GetProperty( text );
                    if (property == (PropertyInfo)null)
                    {
                        return null;
                    }
                    obj = property.GetValue( obj, (object[])null );
                    continue;
                }
                // For the segment Items[3], length is 6, so the name is Items and the index text
                // between the brackets is 3.
                int length = text.IndexOf( "[" ) + 1;
                string name = text.Substring( 0, length - 1 );
                // int.Parse throws on an index that is not a number, and an index out of range
                // throws when it is used below.
                int index = int.Parse( text.Substring( length, text.Length - length - 1 ) );
                PropertyInfo property2 = obj.GetType().GetProperty( name );
                if (property2 == (PropertyInfo)null)
                {
                    return null;
                }
                object value = property2.GetValue( obj, (object[])null );
                if (value == null)
                {
                    return null;
                }
                // Arrays are indexed through an object[] view; other values are indexed through
                // IList.
                if (value.GetType().IsArray)
                {
                    obj = (value as object[])[index];
                }
                else if (value is IList list)
                {
                    obj = list[index];
                }
            }
            return obj;
        }
    }
}
