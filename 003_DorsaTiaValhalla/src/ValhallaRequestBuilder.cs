/*
 * Turns waypoints and ValhallaRouteOptions into the JSON body of a Valhalla route request.
 * BuildRequestJson picks the costing name with CostingFor and places the result of CostingOptions
 * under that same name. It asks for alternates only with exactly two waypoints, and only when a
 * curvy route is wanted or alternates were requested. CostingOptions applies settings in a fixed
 * order: once use_highways or top_speed is set, later steps only lower it. Only the
 * preferred-unpaved step at the end overwrites earlier values.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace DorsaTia.Valhalla
{
    public static class ValhallaRequestBuilder
    {
        /// <summary>
        /// Throws for a null list or fewer than two waypoints. Null options fall back to defaults,
        /// and a null or empty language falls back to en-US.
        /// </summary>
        public static string BuildRequestJson(IReadOnlyList<ValhallaGeoPoint> waypoints,
            ValhallaRouteOptions options, string language = null, bool requestAlternates = false)
        {
            if (waypoints == null) throw new System.ArgumentNullException(nameof(waypoints));
            if (waypoints.Count < 2) throw new System.ArgumentException("Need at least 2 waypoints", nameof(waypoints));
            if (options == null) options = new ValhallaRouteOptions();

            var locations = new List<Dictionary<string, object>>(waypoints.Count);
            // The first and last points are break locations and all others are through locations,
            // so 3 waypoints give break, through, break.
            for (int i = 0; i < waypoints.Count; i++)
            {
                locations.Add(new Dictionary<string, object>
                {
                    ["lat"] = waypoints[i].Lat,
                    ["lon"] = waypoints[i].Lon,
                    ["type"] = i == 0 || i == waypoints.Count - 1 ? "break" : "through"
                });
            }

            var costing = CostingFor(options.TravelMode);
            // The costing name is also the key under costing_options, so costing auto puts its
            // settings under costing_options.auto.
            var req = new Dictionary<string, object>
            {
                ["locations"] = locations,
                ["costing"] = costing,
                ["costing_options"] = new Dictionary<string, object>
                {
                    [costing] = CostingOptions(options)
                },
                ["directions_options"] = new Dictionary<string, object>
                {
                    ["units"] = "kilometers",
                    ["language"] = string.IsNullOrEmpty(language) ? "en-US" : language
                },
                ["shape_format"] = "polyline6"
            };
            // Kurvige Routen werden aus Alternativen ausgewählt.
            // Alternativen gibt es nur bei 2-Punkt-Anfragen.
            if ((WantsCurviest(options) || requestAlternates) && waypoints.Count == 2)
                req["alternates"] = 2;
            // System.Text.Json writes each object value by its runtime type, so doubles, ints and
            // bools keep their JSON types.
            return JsonSerializer.Serialize(req);
        }

        /// <summary>
        /// Curvy selection applies only to auto and motorcycle, and only when Windingness is not
        /// Normal. The routing service passes this same test to the response parser to decide
        /// whether to pick the curviest alternate.
        /// </summary>
        public static bool WantsCurviest(ValhallaRouteOptions options)
            => (options.TravelMode == ValhallaTravelMode.Auto
             || options.TravelMode == ValhallaTravelMode.Motorcycle)
            && options.Windingness != ValhallaWindingness.Normal;

        /// <summary>
        /// Any mode not listed, Auto included, maps to auto.
        /// </summary>
        public static string CostingFor(ValhallaTravelMode mode) => mode switch
        {
            ValhallaTravelMode.Truck      => "truck",
            ValhallaTravelMode.Bicycle    => "bicycle",
            ValhallaTravelMode.Pedestrian => "pedestrian",
            ValhallaTravelMode.Motorcycle => "motorcycle",
            _ => "auto"
        };

        /// <summary>
        /// Starts from an empty map, so a setting that is off adds no key at all.
        /// </summary>
        public static Dictionary<string, object> CostingOptions(ValhallaRouteOptions options)
        {
            var o = new Dictionary<string, object>();
            var costing = CostingFor(options.TravelMode);

            if (options.AvoidHighways) o["use_highways"] = 0.1;
            if (options.AvoidTolls) o["use_tolls"] = 0.0;
            if (options.AvoidFerries) o["use_ferry"] = 0.0;
            if (options.Optimization == ValhallaOptimization.Shortest) o["shortest"] = true;

            if (costing == "bicycle")
            {
                if (options.BicycleType == ValhallaBicycleType.Road)
                    o["bicycle_type"] = "road";
                else if (options.BicycleType == ValhallaBicycleType.Mountain)
                    o["bicycle_type"] = "mountain";
                else if (options.BicycleType == ValhallaBicycleType.Cross)
                    o["bicycle_type"] = "cross";
            }

            if (options.AvoidUnpaved)
            {
                // Bicycle and pedestrian use avoid_bad_surfaces, and motorized costings use
                // exclude_unpaved; any other costing gets neither.
                if (costing == "bicycle" || costing == "pedestrian")
                    o["avoid_bad_surfaces"] = 1.0;
                else if (IsMotorizedCosting(costing))
                    o["exclude_unpaved"] = true;
            }

            // A difficulty of zero or below leaves max_hiking_difficulty unset.
            if (costing == "pedestrian" && options.HikingDifficulty > 0)
                o["max_hiking_difficulty"] = options.HikingDifficulty;

            if (WantsCurviest(options))
            {
                // Kurvig: Autobahnen unattraktiv machen und die Höchstgeschwindigkeit
                // begrenzen; ein bereits niedrigerer use_highways-Wert bleibt.
                bool very = options.Windingness == ValhallaWindingness.VeryCurvy;
                double highwayCost = very ? 0.05 : 0.2;
                // Keeps a lower value from AvoidHighways. With AvoidHighways and plain curvy mode,
                // 0.1 is below 0.2 and stays. With VeryCurvy, 0.05 replaces the 0.1.
                if (o.TryGetValue("use_highways", out var currentHighways) &&
                    currentHighways is double current && current < highwayCost)
                    highwayCost = current;
                o["use_highways"] = highwayCost;
                o["top_speed"] = very ? 70 : 90;
            }

            // Explizite Benutzerwahl gilt, sofern kein niedrigerer Wert gesetzt ist.
            if (options.UseHighways.HasValue && IsMotorizedCosting(costing))
            {
                var explicitHighways = options.UseHighways.Value;
                // The explicit value is written unless a lower one is already present. After curvy
                // mode has set 0.2, an explicit 0.5 leaves 0.2, while an explicit 0.1 replaces it.
                // Non-motorized costings never receive this value.
                if (!(o.TryGetValue("use_highways", out var current) && current is double cost &&
                      cost < explicitHighways))
                    o["use_highways"] = explicitHighways;
            }
            if (options.UseTrails.HasValue)
            {
                // use_trails nur für Motorrad und Fahrrad.
                if (costing == "motorcycle" || costing == "bicycle")
                    o["use_trails"] = options.UseTrails.Value;
            }
            if (options.UseHills.HasValue && (costing == "bicycle" || costing == "pedestrian"))
                o["use_hills"] = options.UseHills.Value;
            if (options.WalkingSpeedKmh.HasValue && costing == "pedestrian")
                o["walking_speed"] = options.WalkingSpeedKmh.Value;

            if (costing == "truck")
            {
                if (options.VehicleHeight.HasValue) o["height"] = options.VehicleHeight.Value;
                if (options.VehicleWidth.HasValue)  o["width"]  = options.VehicleWidth.Value;
                if (options.VehicleLength.HasValue) o["length"] = options.VehicleLength.Value;
                if (options.VehicleWeight.HasValue) o["weight"] = options.VehicleWeight.Value;
            }

            // Präferenz-Überschreibungen
            bool preferUnpaved = options.PreferUnpaved && !options.AvoidUnpaved;
            if (options.PreferMinorRoads && IsMotorizedCosting(costing))
            {
                // Nebenstraßen: Autobahnen meiden und Tempolimit senken;
                // bereits niedrigere Werte bleiben erhalten.
                double highwayCost = ValhallaPreferenceRules.MinorRoadsUseHighways;
                // MinorRoadsUseHighways is 0.0, so only a negative earlier value survives here.
                if (o.TryGetValue("use_highways", out var currentHighways) &&
                    currentHighways is double current && current < highwayCost)
                    highwayCost = current;
                o["use_highways"] = highwayCost;

                int speed = ValhallaPreferenceRules.MinorRoadsTopSpeed;
                // top_speed is always stored as an int, so the pattern match here finds a value
                // set by the curvy block; its 70 or 90 is above 60 and so is replaced.
                if (o.TryGetValue("top_speed", out var currentSpeed) && currentSpeed is int existingSpeed && existingSpeed < speed)
                    speed = existingSpeed;
                o["top_speed"] = speed;
            }
            // Motorcycle gets use_trails, overwriting any explicit UseTrails, and other motorized
            // costings get use_tracks; both also force shortest. Bicycle instead drops the
            // bad-surface penalty, and pedestrian gets nothing here.
            if (preferUnpaved)
            {
                if (costing == "motorcycle")
                {
                    o["use_trails"] = ValhallaPreferenceRules.PreferUnpavedTrackFactor;
                    o["shortest"] = true;
                }
                else if (IsMotorizedCosting(costing))
                {
                    o["use_tracks"] = ValhallaPreferenceRules.PreferUnpavedTrackFactor;
                    o["shortest"] = true;
                }
                else if (costing == "bicycle")
                {
                    o["avoid_bad_surfaces"] = 0.0;
                }
            }
            return o;
        }

        private static bool IsMotorizedCosting(string costing) => costing == "auto"
            || costing == "motorcycle" || costing == "truck" || costing == "bus"
            || costing == "motor_scooter" || costing == "taxi";
    }
}
