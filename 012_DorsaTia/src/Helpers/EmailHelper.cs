/*
 * Tests text against a shared email pattern: a local part, an at sign, a domain label, then
 * dot-suffixes of two or more word characters.
 */
using System.Text.RegularExpressions;

namespace DorsaTia.Helpers
{
  public class EmailHelper
  {
    // https://emailregex.com/;

    public static Regex EmailRegex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");

    public static bool IsEmailAdressValid(string text)
    {
      return EmailRegex.IsMatch(text);
    }
  }
}
