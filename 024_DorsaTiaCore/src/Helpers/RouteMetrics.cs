using System;
using System.Collections.Generic;

using DorsaTia.Core.Models;

namespace DorsaTia.Core.Helpers
{
	/// <summary>
	/// Kurvigkeit und Durchschnittsgeschwindigkeit einer Route.
	/// </summary>
	public static class RouteMetrics
	{
		/// <summary>Schrittweite in Metern, auf die der Weg vor der Kurvenbewertung gleichmäßig umgerechnet wird.</summary>
		private const double ResampleStepM = 25.0;

		/// <summary>Abstand in Stützpunkten zu den Nachbarn, deren Richtungen verglichen werden.</summary>
		private const int WindowPoints = 2;

		/// <summary>Winkelunterschied zweier Richtungen in Grad (0 bis 180).</summary>
		public static double BearingDiff( double a, double b )
		{
			// The % 360 handles differences beyond a full turn: 350 against 10 gives 20, not 340.
			return 180 - Math.Abs( 180 - Math.Abs( a - b ) % 360 );
		}

		public static (double value, double perKm) CalcCurves( IReadOnlyList<GeoLocation> pts )
		{
			if( pts.Count < 3 )
				return ( 0, 0 );

			double lengthKm = TotalLengthMeters( pts ) / 1000.0;
			if( lengthKm <= 0 )
				return (0, 0);

			List<GeoLocation> r = Resample( pts, ResampleStepM );
			// The loop needs WindowPoints neighbours on each side; below five resampled points
			// there is nothing to rate.
			if( r.Count < WindowPoints + 3 )         // zu wenige Stützpunkte für eine Bewertung
				return (0, 0);

			double value = 0.0;
			for( int i = WindowPoints; i < r.Count - WindowPoints; i++ )
			{
				double b1 = r[i - WindowPoints].BearingTo( r[i] );
				double b2 = r[i].BearingTo( r[i + WindowPoints] );
				value += Weight( BearingDiff( b1, b2 ) );
			}

			// Ten times the weighted turns per km, capped at 100; for example a weight of 3 over 2
			// km gives 15.
			double perKm = Math.Min( 100.0, 10.0 * value / lengthKm );
			return ( value, perKm );
		}

		private static double Weight( double bearingDiff )
		{
			if( bearingDiff <= 22.5 )
				return 0;

			// This compares an angle with the step length of 25, so the 0.1 band covers 22.5 to 25
			// degrees.
			if( bearingDiff <= ResampleStepM )
				return 0.1;

			if( bearingDiff <= 45.0 )
				return 0.3;

			if( bearingDiff <= 90.0 )
				return 0.75;

			// An exact reversal of 180 degrees scores 0, not 1.
			if( bearingDiff < 180.0 )
				return 1.0;

			return 0;
		}

		public static double TotalLengthMeters( IReadOnlyList<GeoLocation> pts )
		{
			double total = 0.0;
			for( int i = 1; i < pts.Count; i++ )
				total += pts[ i - 1 ].DistanceTo( pts[ i ] );
			return total;
		}

		/// <summary>
		/// Setzt den Weg für <see cref="CalcCurves"/> auf Stützpunkte im Abstand <paramref name="stepMeters"/> um;
		/// der letzte Punkt wird angehängt, wenn er mehr als einen halben Meter vom letzten Stützpunkt entfernt ist.
		/// </summary>
		internal static List<GeoLocation> Resample( IReadOnlyList<GeoLocation> pts, double stepMeters )
		{
			var result = new List<GeoLocation> { pts[ 0 ] };
			double pending = stepMeters;
			GeoLocation last;

			for( int i = 1; i < pts.Count; i++ )
			{
				GeoLocation a = pts[ i - 1 ], b = pts[ i ];
				double d = a.DistanceTo( b );
				// Zero-length segments are skipped so that division by d is never by zero.
				if( d <= 0 )
					continue;

				double t = 0;
				// Several samples can fall on one long segment; whatever distance is left carries
				// over to the next segment in pending.
				for( ; pending <= d - t; pending = stepMeters )
				{
					t += pending;
					double f = t / d;
					result.Add( new GeoLocation( a.Latitude + ( b.Latitude - a.Latitude ) * f,
																				a.Longitude + ( b.Longitude - a.Longitude ) * f ) );
				}
				pending -= d - t;
			}

			last = pts[ pts.Count - 1 ];
			if( result[ result.Count - 1 ].DistanceTo( last ) > 0.5 )
				result.Add( last );

			return result;
		}

		/// <summary>Geschätzte Durchschnittsgeschwindigkeit in km/h aus der Kurvigkeit pro Kilometer.</summary>
		public static double AverageSpeedFromCurviness( double curviness )
		{
			if( curviness < 5 )
				return 60;
			if( curviness < 15 )
				return 55;
			if( curviness < 25 )
				return 50;
			if( curviness < 35 )
				return 45;
			if( curviness < 45 )
				return 40;
			if( curviness < 60 )
				return 35;
			return 30;
		}
	}
}
