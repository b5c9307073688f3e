using System;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Services.Garage;

/// <summary>
/// Umrechnung der Fahrzeugwerte zwischen metrischen und imperialen Einheiten. Gespeichert wird
/// metrisch (km, Liter, l/100 km, m, kg); Dateien mit imperialen Einheiten werden beim Lesen
/// umgerechnet.
/// </summary>
public static class FahrzeugEinheiten
{
    /// <summary>l/100 km mal mpg (US-Gallone) ergibt diese Konstante.</summary>
    private const double VerbrauchsKonstante = 235.214583;

    private const double MeilenJeKilometer = 0.621371192237334;
    private const double GallonenJeLiter = 0.26417205235814845;
    private const double FussJeMeter = 3.280839895013123;
    private const double PfundJeKilogramm = 2.20462262185;

    /// <summary>
    /// Kehrt den Verbrauch um: l/100 km in mpg und mpg in l/100 km (dieselbe Formel in beide
    /// Richtungen). Null, Null-Werte und negative Werte ergeben null.
    /// </summary>
    public static double? VerbrauchUmkehren(double? verbrauch)
    {
        if (!verbrauch.HasValue || verbrauch.Value <= 0 || double.IsNaN(verbrauch.Value))
            return null;
        return VerbrauchsKonstante / verbrauch.Value;
    }

    /// <summary>
    /// Rechnet die Werte eines Fahrzeugs, dessen Einheiten imperial angegeben sind, in metrische
    /// Einheiten um und setzt die Einheiten auf die metrischen Werte.
    /// </summary>
    public static void AufMetrisch(Vehicle vehicle)
    {
        if (vehicle is null)
            return;

        if (Ist(vehicle.DistanceUnit, Vehicle.DistanceUnitMiles))
        {
            if (vehicle.Range.HasValue)
                vehicle.Range = (int)Math.Round(vehicle.Range.Value / MeilenJeKilometer);
        }
        vehicle.DistanceUnit = Vehicle.DistanceUnitKm;

        if (Ist(vehicle.FuelUnit, Vehicle.FuelUnitGallon))
        {
            if (vehicle.TankCapacity.HasValue)
                vehicle.TankCapacity = vehicle.TankCapacity.Value / GallonenJeLiter;
            if (vehicle.FuelConsumption.HasValue)
                vehicle.FuelConsumption = VerbrauchUmkehren(vehicle.FuelConsumption);
        }
        vehicle.FuelUnit = Vehicle.FuelUnitLiter;

        if (Ist(vehicle.DimensionUnit, Vehicle.DimensionUnitFeet))
        {
            vehicle.Height = Teilen(vehicle.Height, FussJeMeter);
            vehicle.Width = Teilen(vehicle.Width, FussJeMeter);
            vehicle.Length = Teilen(vehicle.Length, FussJeMeter);
            vehicle.MinTurnRadius = Teilen(vehicle.MinTurnRadius, FussJeMeter);
        }
        vehicle.DimensionUnit = Vehicle.DimensionUnitMeter;

        if (Ist(vehicle.WeightUnit, Vehicle.WeightUnitPound))
            vehicle.Weight = Teilen(vehicle.Weight, PfundJeKilogramm);
        vehicle.WeightUnit = Vehicle.WeightUnitKilogram;
    }

    private static bool Ist(string? einheit, string wert)
        => string.Equals(einheit?.Trim(), wert, StringComparison.OrdinalIgnoreCase);

    private static double? Teilen(double? wert, double faktor)
        => wert.HasValue ? wert.Value / faktor : null;
}
