using System.Text;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Helpers;

/// <summary>
/// Sammelt Erweiterungsmethoden auf <see cref="string"/>.
/// </summary>
public static class StringExtensions
{
	public static string ToBase64String(this string input) => Convert.ToBase64String(Encoding.UTF8.GetBytes(input));

	public static string FromBase64String(this string base64)
	{
		byte[] data = Convert.FromBase64String(base64);
		return Encoding.UTF8.GetString(data);
	}

	/// <summary>
	/// Umrechnung einer Entfernung in Kilometern auf Miles.
	/// </summary>
	public static double KilometresToMiles(this double km) => km * 0.621371192237334;

	/// <summary>
	/// Umrechnung einer Entfernung in Miles auf Kilometer.
	/// </summary>
	public static double MilesToKilometres(this double miles) => miles * 1.609344;
}

/// <summary>
/// Statische Hilfsmethoden für <see cref="string"/>.
/// </summary>
public static class StringHelper
{
	/// <summary>
	/// Returns an empty string when the list is empty or holds only empty entries.
	/// </summary>
	public static string GetCSVString(string separator, params string[] list)
	{
		if (list.IsNullOrEmpty()) return string.Empty;

		// Empty and null entries are dropped, so no doubled separators appear.
		IEnumerable<string> listToUse = list.ToList().Where(s => !string.IsNullOrEmpty(s));

		if (listToUse.IsNullOrEmpty()) return string.Empty;

		StringBuilder sb = new();

		foreach (string item in listToUse)
		{
			_ = sb.Append(item);
			// No separator follows the last item.
			if (!listToUse.IsLast(item)) _ = sb.Append(separator);
		}

		return sb.ToString();
	}
}
