/*
 * Plain data types for a daily weather forecast reply, deserialized with Newtonsoft.Json through
 * JsonProperty names that map camelCase JSON keys onto PascalCase fields. ServiceResponse holds a
 * Summary and a list of Forecast entries. Each Forecast nests temperature ranges, degree-day
 * totals, air and pollen readings, and separate Day and Night blocks. Numeric, boolean and date
 * fields are nullable, so a key missing from the reply stays null instead of becoming zero or
 * false. Many leaf types repeat the same value, unit and unitType shape.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization.Json;

namespace DorsaTia.AzureMaps.Api.WeatherForecastRespose
{
  /// <summary>
  /// One air-quality or pollen reading: a numeric value, plus a category given both as text and as
  /// a number.
  /// </summary>
  public class AirAndPollen
  {
    [JsonProperty("name")]
    public string Name;

    [JsonProperty("value")]
    public int? Value;

    [JsonProperty("category")]
    public string Category;

    [JsonProperty("categoryValue")]
    public int? CategoryValue;

    [JsonProperty("type")]
    public string Type;
  }

  /// <summary>
  /// Cooling degree-day total with its unit; Heating, Ice, Rain, Snow, Speed, TotalLiquid, Minimum
  /// and Maximum share the same value, unit and unitType shape.
  /// </summary>
  public class Cooling
  {
    [JsonProperty("value")]
    public double? Value;

    [JsonProperty("unit")]
    public string Unit;

    [JsonProperty("unitType")]
    public int? UnitType;
  }

  /// <summary>
  /// Daytime half of a forecast; Night declares the same fields under the same JSON names.
  /// </summary>
  public class Day
  {
    [JsonProperty("iconCode")]
    public int? IconCode;

    [JsonProperty("iconPhrase")]
    public string IconPhrase;

    [JsonProperty("hasPrecipitation")]
    public bool? HasPrecipitation;

    [JsonProperty("shortPhrase")]
    public string ShortPhrase;

    [JsonProperty("longPhrase")]
    public string LongPhrase;

    /// <summary>
    /// Probabilities are whole numbers held as int?, left null when the reply omits them.
    /// </summary>
    [JsonProperty("precipitationProbability")]
    public int? PrecipitationProbability;

    [JsonProperty("thunderstormProbability")]
    public int? ThunderstormProbability;

    [JsonProperty("rainProbability")]
    public int? RainProbability;

    [JsonProperty("snowProbability")]
    public int? SnowProbability;

    [JsonProperty("iceProbability")]
    public int? IceProbability;

    /// <summary>
    /// Each of these nested objects is null when its key is absent, so reading Wind.Speed.Value
    /// needs a null check at every step.
    /// </summary>
    [JsonProperty("wind")]
    public Wind Wind;

    [JsonProperty("windGust")]
    public WindGust WindGust;

    [JsonProperty("totalLiquid")]
    public TotalLiquid TotalLiquid;

    [JsonProperty("rain")]
    public Rain Rain;

    [JsonProperty("snow")]
    public Snow Snow;

    [JsonProperty("ice")]
    public Ice Ice;

    /// <summary>
    /// Hour counts are doubles, so fractional hours deserialize without loss.
    /// </summary>
    [JsonProperty("hoursOfPrecipitation")]
    public double? HoursOfPrecipitation;

    [JsonProperty("hoursOfRain")]
    public double? HoursOfRain;

    [JsonProperty("hoursOfSnow")]
    public double? HoursOfSnow;

    [JsonProperty("hoursOfIce")]
    public double? HoursOfIce;

    [JsonProperty("cloudCover")]
    public int? CloudCover;
  }

  /// <summary>
  /// Pairs the heating and cooling degree-day totals for one forecast date.
  /// </summary>
  public class DegreeDaySummary
  {
    [JsonProperty("heating")]
    public Heating Heating;

    [JsonProperty("cooling")]
    public Cooling Cooling;
  }

  /// <summary>
  /// Wind direction as a numeric bearing, plus a localized text description.
  /// </summary>
  public class Direction
  {
    [JsonProperty("degrees")]
    public double? Degrees;

    [JsonProperty("localizedDescription")]
    public string LocalizedDescription;
  }

  /// <summary>
  /// One forecast date: Newtonsoft parses date into a DateTime?, and Day and Night hold the two
  /// halves.
  /// </summary>
  public class Forecast
  {
    [JsonProperty("date")]
    public DateTime? Date;

    [JsonProperty("temperature")]
    public Temperature Temperature;

    [JsonProperty("realFeelTemperature")]
    public RealFeelTemperature RealFeelTemperature;

    [JsonProperty("realFeelTemperatureShade")]
    public RealFeelTemperatureShade RealFeelTemperatureShade;

    /// <summary>
    /// A double, so part hours of sun are kept.
    /// </summary>
    [JsonProperty("hoursOfSun")]
    public double? HoursOfSun;

    [JsonProperty("degreeDaySummary")]
    public DegreeDaySummary DegreeDaySummary;

    /// <summary>
    /// Holds one entry per air-quality or pollen type reported for the date.
    /// </summary>
    [JsonProperty("airAndPollen")]
    public List<AirAndPollen> AirAndPollen;

    [JsonProperty("day")]
    public Day Day;

    [JsonProperty("night")]
    public Night Night;

    /// <summary>
    /// Lists the source names given for this forecast as plain strings.
    /// </summary>
    [JsonProperty("sources")]
    public List<string> Sources;
  }

  public class Heating
  {
    [JsonProperty("value")]
    public double? Value;

    [JsonProperty("unit")]
    public string Unit;

    [JsonProperty("unitType")]
    public int? UnitType;
  }

  public class Ice
  {
    [JsonProperty("value")]
    public double? Value;

    [JsonProperty("unit")]
    public string Unit;

    [JsonProperty("unitType")]
    public int? UnitType;
  }

  /// <summary>
  /// Upper bound of a temperature range; Minimum is the lower bound with the same shape.
  /// </summary>
  public class Maximum
  {
    [JsonProperty("value")]
    public double? Value;

    [JsonProperty("unit")]
    public string Unit;

    [JsonProperty("unitType")]
    public int? UnitType;
  }

  public class Minimum
  {
    [JsonProperty("value")]
    public double? Value;

    [JsonProperty("unit")]
    public string Unit;

    [JsonProperty("unitType")]
    public int? UnitType;
  }

  /// <summary>
  /// Night-time half of a forecast, with the same fields and JSON names as Day.
  /// </summary>
  public class Night
  {
    [JsonProperty("iconCode")]
    public int? IconCode;

    [JsonProperty("iconPhrase")]
    public string IconPhrase;

    [JsonProperty("hasPrecipitation")]
    public bool? HasPrecipitation;

    [JsonProperty("shortPhrase")]
    public string ShortPhrase;

    [JsonProperty("longPhrase")]
    public string LongPhrase;

    [JsonProperty("precipitationProbability")]
    public int? PrecipitationProbability;

    [JsonProperty("thunderstormProbability")]
    public int? ThunderstormProbability;

    [JsonProperty("rainProbability")]
    public int? RainProbability;

    [JsonProperty("snowProbability")]
    public int? SnowProbability;

    [JsonProperty("iceProbability")]
    public int? IceProbability;

    [JsonProperty("wind")]
    public Wind Wind;

    [JsonProperty("windGust")]
    public WindGust WindGust;

    [JsonProperty("totalLiquid")]
    public TotalLiquid TotalLiquid;

    [JsonProperty("rain")]
    public Rain Rain;

    [JsonProperty("snow")]
    public Snow Snow;

    [JsonProperty("ice")]
    public Ice Ice;

    [JsonProperty("hoursOfPrecipitation")]
    public double? HoursOfPrecipitation;

    [JsonProperty("hoursOfRain")]
    public double? HoursOfRain;

    [JsonProperty("hoursOfSnow")]
    public double? HoursOfSnow;

    [JsonProperty("hoursOfIce")]
    public double? HoursOfIce;

    [JsonProperty("cloudCover")]
    public int? CloudCover;
  }

  public class Rain
  {
    [JsonProperty("value")]
    public double? Value;

    [JsonProperty("unit")]
    public string Unit;

    [JsonProperty("unitType")]
    public int? UnitType;
  }

  /// <summary>
  /// Minimum and maximum of the felt temperature; RealFeelTemperatureShade and Temperature use the
  /// same pair of types.
  /// </summary>
  public class RealFeelTemperature
  {
    [JsonProperty("minimum")]
    public Minimum Minimum;

    [JsonProperty("maximum")]
    public Maximum Maximum;
  }

  public class RealFeelTemperatureShade
  {
    [JsonProperty("minimum")]
    public Minimum Minimum;

    [JsonProperty("maximum")]
    public Maximum Maximum;
  }

  /// <summary>
  /// Root of the reply: one Summary for the period and one Forecast per returned date.
  /// </summary>
  public class ServiceResponse
  {
    [JsonProperty("summary")]
    public Summary Summary;

    [JsonProperty("forecasts")]
    public List<Forecast> Forecasts;
  }

  public class Snow
  {
    [JsonProperty("value")]
    public double? Value;

    [JsonProperty("unit")]
    public string Unit;

    [JsonProperty("unitType")]
    public int? UnitType;
  }

  /// <summary>
  /// Wind speed with its unit, used by both Wind and WindGust.
  /// </summary>
  public class Speed
  {
    [JsonProperty("value")]
    public double? Value;

    [JsonProperty("unit")]
    public string Unit;

    [JsonProperty("unitType")]
    public int? UnitType;
  }

  /// <summary>
  /// Headline for the whole forecast period: start date, severity number, phrase and category.
  /// </summary>
  public class Summary
  {
    [JsonProperty("startDate")]
    public DateTime? StartDate;

    [JsonProperty("severity")]
    public int? Severity;

    [JsonProperty("phrase")]
    public string Phrase;

    [JsonProperty("category")]
    public string Category;
  }

  /// <summary>
  /// Plain air temperature range for the date, built from the same Minimum and Maximum types as the
  /// felt temperatures.
  /// </summary>
  public class Temperature
  {
    [JsonProperty("minimum")]
    public Minimum Minimum;

    [JsonProperty("maximum")]
    public Maximum Maximum;
  }

  /// <summary>
  /// Combined precipitation amount for a half-day, beside the separate Rain, Snow and Ice totals.
  /// </summary>
  public class TotalLiquid
  {
    [JsonProperty("value")]
    public double? Value;

    [JsonProperty("unit")]
    public string Unit;

    [JsonProperty("unitType")]
    public int? UnitType;
  }

  /// <summary>
  /// Wind and WindGust share the same direction and speed pair, each a separate object that can be
  /// null.
  /// </summary>
  public class Wind
  {
    [JsonProperty("direction")]
    public Direction Direction;

    [JsonProperty("speed")]
    public Speed Speed;
  }

  public class WindGust
  {
    [JsonProperty("direction")]
    public Direction Direction;

    [JsonProperty("speed")]
    public Speed Speed;
  }
}
