using System.Collections;

namespace DorsaTia.Core.Helpers;

/// <summary>
/// Erweiterungsmethoden auf Aufzählungen und Listen.
/// </summary>
public static class CollectionExtensions
{
	/// <summary>
	/// Stops after the first element, so it does not enumerate the whole source. A deferred query
	/// will still be run once.
	/// </summary>
	public static bool IsNullOrEmpty(this IEnumerable source)
	{
		if (source != null)
			foreach (var _ in source)
				return false;
		return true;
	}

	public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
	{
		if (source != null)
			foreach (var _ in source)
				return false;
		return true;
	}

	/// <summary>
	/// True, wenn <paramref name="current"/> dem letzten Element gleicht; ein null-Element ist nie das letzte.
	/// </summary>
	public static bool IsLast<T>(this IEnumerable<T> list, T current)
	{
		if (current == null)
		{
			return false;
		}

		try
		{
			var item = list.LastOrDefault();
			return item.Equals(current);
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Jedes n-te Element ab dem ersten (Index 0, n, 2n, …); n = 0 liefert nichts, n &lt; 0 wirft.
	/// </summary>
	public static IEnumerable<T> JedenNten<T>(this IEnumerable<T> list, int n)
	{
		if (n < 0)
			throw new ArgumentOutOfRangeException(nameof(n));

		if (n > 0)
		{
			int i = 0;
			foreach (var item in list)
			{
				if (i % n == 0)
				{
					yield return item;
				}
				i++;
			}
		}
	}
}
