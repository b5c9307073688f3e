/*
 * Plain data holders. SurfacePoint is an indexed coordinate with a surface value, and its debug
 * text rounds to seven decimals. SurfaceSegment holds a surface, an index range and a length in
 * meters.
 */
using System;

namespace DorsaTia.Controls.Models
{
	public class SurfacePoint
	{
		public int Index { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public SurfaceEnum Surface { get; set; }

		public override string ToString()
		{
			return $"Index: {Index} Latitude:{Math.Round( Latitude, 7 )} Longitude: {Math.Round( Longitude, 7 )} Surface:{Surface}";
		}
	}

	public class SurfaceSegment
	{
		public SurfaceEnum Surface { get; set; }
		public int StartIndex { get; set; }
		public int EndIndex { get; set; }
		public double LengthMeters { get; set; }
	}
}
