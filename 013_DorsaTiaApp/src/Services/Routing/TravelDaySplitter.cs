using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DorsaTia.App.Localization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.Services.Routing
{
   public sealed record TravelDayOption(int? MaxHours, int? MaxDistance, bool IsMiles = false)
   {
      /// <summary>
      /// A fixed distance wins over hours. Otherwise the distance is hours times speed, e.g. 8 h at
      /// 50 = 400.
      /// </summary>
      public double DailyDistance(double averageSpeed) => MaxDistance ?? Math.Round((MaxHours ?? 0) * averageSpeed, 2);

      public TimeSpan DailyHours(double averageSpeed)
      {
         if (MaxHours is null)
            return TimeSpan.FromHours(averageSpeed > 0 ? (MaxDistance ?? 0) / averageSpeed : 0);
         return TimeSpan.FromHours(MaxHours.Value);
      }

      public string DisplayText
      {
         get
         {
            if (MaxHours is null)
               return $"{MaxDistance} {UnitText} - {Loc.Instance["Rt_Text_MaxTravelDistancePerDay"]}";

            return $"{MaxHours} {Loc.Instance["Rt_Text_Hours"]} - {Loc.Instance["Rt_Text_MaxTravelTimePerDay"]}";
         }
      }

      private string UnitText => IsMiles ? Loc.Instance["Rt_Text_Miles"] : Loc.Instance["Rt_Text_Kilometres"];

      public string DailyDistanceDisplayText(double averageSpeed)
      {
         if (MaxDistance is int distance)
         {
            string unit = IsMiles ? Loc.Instance["Rt_Text_Miles"] : Loc.Instance["Rt_Text_Kilometre"];
            return $"{Einheiten.ZahlKurz(distance, 2)} {unit}";
         }

         // The value is in the option's unit despite the variable name. Speed is assumed to be in
         // the same unit per hour.
         double km = (MaxHours ?? 0) * averageSpeed;
         string millasOKm = Einheiten.ZahlKurz(km, 2);
         string abkürzung = IsMiles ? " mi" : " km";

         return $"{millasOKm}{abkürzung}";
      }

      public override string ToString()
      {
         return DisplayText;
      }
   };

   public sealed record AverageSpeedItem(int Key, string Value)
   {
      public override string ToString()
      {
         return Value;
      }
   };

   /// <summary>
   /// Rechenergebnis der Tagesaufteilung für die Live-Vorschau. DistanceKm ist die
   /// Tageslänge, DistanceFromStartKm deren Start ab dem Anfang der Route.
   /// ColorHex ist die Farbe aus der RouteColorPalette.
   /// </summary>
   public sealed record TravelDayPreview(int Id, string Name, double DistanceFromStartKm, double DistanceKm,
      TimeSpan DrivingTime, DateTime Departure, string ColorHex = "#FF808080")
   {
      public string DistanceText => $"{Einheiten.DistanzWert(DistanceKm).ToString("0.0", CultureInfo.InvariantCulture)} {Einheiten.DistanzEinheit}";

      /// <summary>
      /// Hours are taken from TotalHours, so a stage longer than a day shows e.g. "26h 30m" instead
      /// of wrapping.
      /// </summary>
      public string DrivingTimeText => DrivingTime > TimeSpan.Zero ? $"{(int)DrivingTime.TotalHours}h {DrivingTime.Minutes}m" : string.Empty;

      public string DepartureText => Departure.ToString("d");
   }


   public static class TravelDaySplitter
   {
      public const int DefaultAverageSpeed = 50;
      private static readonly int[] HourValues = Enumerable.Range(1, 24).ToArray();
      private static readonly int[] DistanceValues = { 10, 25, 50, 75, 100, 150, 200, 250, 300, 350, 400, 450,
         500, 550, 600, 650, 700, 750, 800, 850, 900, 950, 1000 };

      /// <summary>
      /// The mile list leaves out 12 hours, unlike the kilometre list.
      /// </summary>
      private static readonly int[] HourValuesMiles = Enumerable.Range(1, 24).Where(h => h != 12).ToArray();
      private static readonly int[] DistanceValuesMiles = { 10, 25, 50, 75, 100, 150, 175, 200, 225, 250,
         275, 300, 325, 350, 400, 450, 500, 550, 600 };


      public static List<TravelDayOption> BuildOptions(bool miles = false)
      {
         if (miles)
         {
            var optionsMiles = HourValuesMiles.Select(h => new TravelDayOption(h, null, true)).ToList();
            optionsMiles.AddRange(DistanceValuesMiles.Select(d => new TravelDayOption(null, d, true)));
            return optionsMiles;
         }
         var options = HourValues.Select(h => new TravelDayOption(h, null)).ToList();
         options.AddRange(DistanceValues.Select(d => new TravelDayOption(null, d)));
         return options;
      }

      /// <summary>
      /// Zerteilt die Eingabe "1 2,3; 4" in die einzelnen Tagesstrecken. Leer, falls nichts
      /// davon lesbar ist. Gesplittet wird auch an "/" und ";", ohne Trennzeichen landet die
      /// ganze Eingabe als eine Strecke in der Liste.
      /// </summary>
      public static List<double> ParseSplitValues(string text)
      {
         var values = new List<double>();

         if (String.IsNullOrWhiteSpace(text))
            return values;

         foreach (string part in text.Split(new[] { ',', ';', ':', '|', ' ', '/' }, StringSplitOptions.RemoveEmptyEntries))
         {
            // Only positive whole numbers are kept. Because ',' is a separator, "2,3" becomes the
            // two stages 2 and 3, not 2.3. Unreadable parts are skipped silently.
            if (Int32.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) && value > 0)
               values.Add(value);
         }

         return values;
      }

      /// <summary>
      /// Anzahl der Reisetage bei fester Tagesstrecke; 0, wenn die Gesamtstrecke
      /// in einen Tag passt.
      /// </summary>
      public static int CalculateNumberOfTravelDays(double totalKm, double dailyKm)
      {
         // Returning 0 (not 1) when the whole route fits into one day lets callers treat 0 as "no
         // split needed". Example: 420 km at 150 km/day gives Ceiling(2.8) = 3 days; 150 km at 150
         // km/day gives 0.
         if (dailyKm <= 0 || totalKm <= dailyKm)
            return 0;
         return (int)Math.Ceiling(totalKm / dailyKm);
      }

      /// <summary>
      /// Teilstrecken als kumulative Ziel-Positionen entlang der Route: "match as many as possible".
      /// Bleibt ein angefangenes Teilstück übrig, gehört es dem letzten Teilstück.
      /// </summary>
      public static List<double> ToCumulativeTargets(IEnumerable<double> stageLengths, double totalKm)
      {
         var positions = new List<double>();
         double cumulated = 0;
         foreach (double length in stageLengths)
         {
            cumulated += length;
            // A target at or beyond the route end would cut nothing, so the loop stops there.
            // Whatever remains goes to the last stage. Example: lengths 100, 150, 200 on 300 km
            // give targets 100 and 250 only.
            if (cumulated >= totalKm)
               break;
            positions.Add(cumulated);
         }
         return positions;
      }

      /// <summary>
      /// Feste Tagesstrecke: Ziele im Abstand tagesstrecke, jedes letzte halbvolle geht
      /// im letzten Teilstück auf (nie ein Ziel vor dem Ziel)
      /// </summary>
      public static List<double> EqualTargets(double totalKm, double dailyKm)
      {
         var positions = new List<double>();
         if (dailyKm <= 0)
            return positions;
         // The 0.001 km margin keeps a target from landing on, or a hair before, the route end
         // through floating-point drift. Example: 300 km at 100 km/day yields 100 and 200, not
         // 300, so the last day takes the final 100 km.
         for (double position = dailyKm; position < totalKm - 0.001; position += dailyKm)
            positions.Add(position);
         return positions;
      }

      /// <summary>
      /// Schneidet die Route an den Zielen. Jedes Teilstück beginnt und endet mit einem Wegpunkt.
      /// </summary>
      public static List<GpxRoute> Split(GpxRoute route, IReadOnlyList<double> cumulativeTargetsKm)
      {
         var parts = new List<GpxRoute>();
         var points = route.RoutePoints.ToList();
         if (points.Count < 2 || cumulativeTargetsKm.Count == 0)
            return parts;

         double[] cumulated = RouteSurgery.CumulativeMeters(points);
         var cuts = new List<int>();
         foreach (double target in cumulativeTargetsKm)
         {
            double targetMeters = target * 1000;
            int cut = -1;
            // The search skips the first and last point, so a cut never yields a single-point
            // stage at either end. A target past every inner point produces no cut.
            for (int i = 1; i < points.Count - 1; i++)
            {
               if (cumulated[i] >= targetMeters)
               {
                  cut = i;
                  break;
               }
            }
            // Eine Schnittstelle, die nicht hinter der vorigen liegt,
            // führt nicht zu einem leeren Teilstück
            if (cut >= 0 && (cuts.Count == 0 || cut > cuts[^1]))
               cuts.Add(cut);
         }
         if (cuts.Count == 0)
            return parts;

         int start = 0;
         foreach (int end in cuts.Append(points.Count - 1))
         {
            var part = new GpxRoute();
            for (int i = start; i <= end; i++)
               part.RoutePoints.Add(RouteSurgery.CopyPoint(points[i]));
            // Guards against a one-point stage. Strictly increasing cuts normally prevent it, but
            // the check keeps every stage at least two points so both ends can be marked.
            if (part.RoutePoints.Count >= 2)
            {
               RouteSurgery.MakeWaypoint(part.RoutePoints[0], true);
               var last = part.RoutePoints;
               RouteSurgery.MakeWaypoint(last[^1], true);
               parts.Add(part);
            }
            // Starting the next stage at the previous end shares the cut point. Consecutive stages
            // meet at one point that is a waypoint in both.
            start = end;
         }
         return parts;
      }

      /// <summary>
      /// Zeiten und Namen der Teilstücke: tag-genau ab dem Startdatum,
      /// Reisezeit über die durchschnittliche Geschwindigkeit
      /// </summary>
      public static void NameAndDate(IReadOnlyList<GpxRoute> parts, string baseName, DateTime start, double averageSpeed)
      {
         for (int i = 0; i < parts.Count; i++)
         {
            var day = start.AddDays(i);
            parts[i].Name = $"{baseName} - {day.Date.ToString("d", CultureInfo.CurrentCulture)} - #{i + 1}";
            // The description uses the "g" format, so it includes the time of day of start, while
            // the name shows only the date.
            parts[i].Description = $"{baseName}{Environment.NewLine}{day.ToString("g", CultureInfo.CurrentCulture)}{Environment.NewLine}{i + 1} / {parts.Count}";

            var points = parts[i].RoutePoints.ToList();
            if (points.Count < 2 || averageSpeed <= 0)
               continue;

            double[] cumulated = RouteSurgery.CumulativeMeters(points);
            // Zeit je Punkt: Abfahrt des Tages plus die Fahrzeit bis dorthin
            // über die Durchschnittsgeschwindigkeit.
            for (int p = 0; p < points.Count; p++)
               points[p].Time = day.AddHours(cumulated[p] / 1000.0 / averageSpeed);
         }
      }

      /// <summary>
      /// Vorschau der Aufteilung an den Zielen: das letzte Teilstück nimmt den Rest der
      /// Route, Reisezeit über die Durchschnittsgeschwindigkeit.
      /// </summary>
      public static List<TravelDayPreview> BuildPreview(GpxRoute route, IReadOnlyList<double> cumulativeTargetsKm,
         DateTime start, double averageSpeed, string baseName)
      {
         var list = new List<TravelDayPreview>();
         double totalKm = RouteSurgery.TotalKilometres(route);
         if (totalKm <= 0)
            return list;

         double fromKm = 0;
         // Appending the total makes the last row cover the rest of the route. Targets beyond the
         // total are clamped by Math.Min below.
         var boundaries = cumulativeTargetsKm.Append(totalKm).ToList();
         for (int i = 0; i < boundaries.Count; i++)
         {
            var to = Math.Min(boundaries[i], totalKm);
            double lengthKm = to - fromKm;
            // Stages of 10 m or less are dropped as noise. fromKm is not advanced for them, so the
            // next row absorbs that piece. Ids stay consecutive because they come from list.Count.
            if (lengthKm <= 0.01)
               continue;

            list.Add(Zeile(list.Count + 1, baseName, fromKm, lengthKm, start, averageSpeed));
            fromKm = to;
         }
         return list;
      }

      /// <summary>
      /// Vorschau der festen Tageslängen aus der Eingabe: die Teilstücke in der Reihenfolge
      /// der Eingabe; bleibt von der Route etwas übrig, kommt es (in ganzen Kilometern) als
      /// weiterer Tag dazu.
      /// </summary>
      public static List<TravelDayPreview> BuildCustomPreview(IReadOnlyList<double> stageLengthsKm, double totalKm,
         DateTime start, double averageSpeedKmh, string baseName)
      {
         var list = new List<TravelDayPreview>();
         if (stageLengthsKm.Count == 0)
            return list;

         var lengths = stageLengthsKm.ToList();
         double summe = lengths.Sum();
         // The remainder is truncated to whole kilometres, so the preview can fall short of the
         // route by under 1 km. If the input already exceeds the route, no row is trimmed and the
         // last rows run past the end.
         if (summe < totalKm)
            lengths.Add((int)(totalKm - summe));

         double fromKm = 0;
         foreach (double lengthKm in lengths)
         {
            list.Add(Zeile(list.Count + 1, baseName, fromKm, lengthKm, start, averageSpeedKmh));
            fromKm += lengthKm;
         }
         return list;
      }

      /// <summary>
      /// Eine Tageszeile der Vorschau: Reisezeit über die Durchschnittsgeschwindigkeit,
      /// Abfahrt je Tag ab dem Start, Farbe aus der Palette
      /// </summary>
      private static TravelDayPreview Zeile(int id, string baseName, double fromKm, double lengthKm, DateTime start, double averageSpeedKmh)
      {
         // With no usable speed the driving time is zero, which DrivingTimeText shows as empty.
         TimeSpan time = averageSpeedKmh > 0 ? TimeSpan.FromHours(lengthKm / averageSpeedKmh) : TimeSpan.Zero;
         // The palette index is zero-based while ids start at 1. Departure moves one calendar day
         // per row.
         return new TravelDayPreview(id, $"{baseName} - #{id}", fromKm, lengthKm, time, start.AddDays(id - 1),
            Core.Helpers.RouteColorPalette.GetColorHex(id - 1));
      }
   }
}
