/*
 * Maps a curviness value from 0 to 100 to an average speed by finding the first band in a fixed
 * table whose inclusive borders contain it.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Models
{
	public static class CurvinessMap
	{
		public static double GetAverageSpeed(double curviness)
		{
			// Values outside 0–100 give 0.0 instead of a speed.
			if (curviness < 0 || curviness > 100)
			{
				return 0.0;
			}

			// Neighbouring bands share borders, so list order settles ties: 10 matches the 0–10
			// band and gives 60, not 55.
			CurvinessItem curvinessItem = map.FirstOrDefault(c => c.LowerBorder <= curviness && c.UpperBorder >= curviness);
			if (curvinessItem != null)
			{
				return curvinessItem.AverageSpeed;
			}

			// NaN reaches this line, because it fails every comparison above.
			return 0.0;
		}

		private static List<CurvinessItem> map = new List<CurvinessItem>
		{
			new CurvinessItem(0, 10, 60),
			new CurvinessItem(10, 20, 55),
			new CurvinessItem(20, 30, 50),
			new CurvinessItem(30, 40, 45),
			new CurvinessItem(40, 50, 40),
			new CurvinessItem(50, 75, 25),
			new CurvinessItem(75, 100, 20)
		};

		public class CurvinessItem
		{
			public double LowerBorder { get; }
			public double UpperBorder { get; }
			public double AverageSpeed { get; }

			public CurvinessItem(double lowerBorder, double upperBorder, double averageSpeed)
			{
				LowerBorder = lowerBorder;
				UpperBorder = upperBorder;
				AverageSpeed = averageSpeed;
			}
		}
	}
}
