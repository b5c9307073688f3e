/*
 * Joins the non-empty strings of a params list with a separator. It returns an empty string when
 * the list is null or empty, or holds only null or empty entries.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace CalleLin.Core.Helpers
{
    public static class StringHelper
    {
        public static string GetCSVString(string separator, params string[] list)
        {
            if (list.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var finallist = list.ToList().Where(s => !string.IsNullOrEmpty(s));

            if (finallist.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var csv = new StringBuilder();

            foreach (string s in finallist)
            {
                csv.Append(s);

                // The separator is left out after the entry that IsLast reports as last, so no
                // trailing separator is written.
                if (!finallist.IsLast(s))
                {
                    csv.Append(separator);
                }
            }

            return csv.ToString();
        }
    }
}
