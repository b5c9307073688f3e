/*
 * Joins the given strings with a separator, leaving out null and empty entries.
 */
using System.Linq;
using System.Text;
using DorsaTia.Extensions;

namespace DorsaTia.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// For separator ", " and the items a, null, b the result is "a, b"; no input, or only null
        /// or empty items, gives an empty string.
        /// </summary>
        public static string GetCSVString(string separator, params string[] list)
        {
            if(list.IsNullOrEmpty())
                return string.Empty;

            var notNullList = list.ToList().Where(s => !string.IsNullOrEmpty(s));

            if (notNullList.IsNullOrEmpty())
                return string.Empty;

            var builder = new StringBuilder();
            foreach(var text in notNullList)
            {
                builder.Append(text);
                if (!notNullList.IsLast(text))
                    builder.Append(separator);
            }
            return builder.ToString();
        }
    }
}
