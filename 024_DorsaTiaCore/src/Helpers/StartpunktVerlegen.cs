/*
 * Move a route's start to another point by rotating the point order, and find the places where
 * neighbouring points coincide.
 */
namespace DorsaTia.Core.Helpers;

public static class StartpunktVerlegen
{
	/// <summary>
	/// Needs at least three points and a start index from 1 to count-1; index 0 would change
	/// nothing.
	/// </summary>
	public static bool IstMoeglich(int anzahlPunkte, int startIndex) => anzahlPunkte >= 3 && startIndex > 0 && startIndex < anzahlPunkte;

	public static IReadOnlyList<int> NeueReihenfolge(int anzahlPunkte, int startIndex, bool istRundtour)
	{
		if (!IstMoeglich(anzahlPunkte, startIndex)) return Array.Empty<int>();

		List<int> reihenfolge = new(anzahlPunkte + 1);
		// For 4 points and start 2 this gives 2,3,0,1; a round tour appends 2 again to close the
		// loop.
		for (int i = 0; i < anzahlPunkte; i++)
			reihenfolge.Add((startIndex + i) % anzahlPunkte);

		if (istRundtour) reihenfolge.Add(startIndex);

		return reihenfolge;
	}

	/// <summary>
	/// Returns each position i whose entry lies on the same spot as the entry at i-1, as judged by
	/// the caller's test.
	/// </summary>
	public static IReadOnlyList<int> DoppelteStellen(IReadOnlyList<int> folge, Func<int, int, bool> liegtAufDerselbenStelle)
	{
		List<int> doppelt = new();

		for (int i = 1; i < folge.Count; i++)
		{
			if (liegtAufDerselbenStelle(folge[i - 1], folge[i]))
				doppelt.Add(i);
		}

		return doppelt;
	}
}
