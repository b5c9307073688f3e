/*
 * Maps a GpxDistanceUnit to a localized unit name in singular or plural form. Kilometres pair with
 * metres and miles with feet for shorter distances, and any other unit value throws
 * NotImplementedException.
 */
using System;
using DorsaTia.Properties;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Helpers
{
	public class DistanceUnitHelper
	{
		#region Methods
		public static string GetLocalizedKilometresMiles(GpxDistanceUnit gpxDistanceUnit, bool plural)
		{
			switch (gpxDistanceUnit)
			{
				case GpxDistanceUnit.Kilometres:
					if (plural)
					{
						return Resources.Text_Kilometres;
					}
					return Resources.Text_Kilometre;
				case GpxDistanceUnit.Miles:
					if (plural)
					{
						return Resources.Text_Miles;
					}
					return Resources.Text_Mile;
				default:
					throw new NotImplementedException("GpxDistanceUnit");
			}
		}
		/// <summary>
		/// Gives the small-distance unit that goes with the chosen system, for example feet when
		/// the unit is Miles and plural is true.
		/// </summary>
		public static string GetLocalizedMetresFeet(GpxDistanceUnit gpxDistanceUnit, bool plural)
		{
			switch (gpxDistanceUnit)
			{
				case GpxDistanceUnit.Kilometres:
					if (plural)
					{
						return Resources.Text_Metres;
					}
					return Resources.Text_Metre;
				case GpxDistanceUnit.Miles:
					if (plural)
					{
						return Resources.Text_Feet;
					}
					return Resources.Text_Foot;
				default:
					throw new NotImplementedException("GpxDistanceUnit");
			}
		}
		#endregion
	}
}
