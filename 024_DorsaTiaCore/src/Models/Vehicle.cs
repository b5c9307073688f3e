/*
 * Defines the JSON shape of a stored vehicle profile and two System.Text.Json converters for its
 * values. The enum converter accepts null, a number, a name or an object holding a Type member,
 * and always writes the object form. The double converter accepts quoted numbers and writes
 * doubles with a decimal point or exponent. Vehicle fixes its JSON member order, keeps unknown
 * members in ExtraData and adds ignored helpers for display. Per-culture display names are reached
 * by suffix through two switches driven by DisplayNameCultureSuffixes, and Clone copies through
 * CopyTo before assigning a new GUID.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Globalization;
using System.Linq;

namespace DorsaTia.Core.Models
{
  public sealed class TypeWrapperEnumConverter<TEnum> : JsonConverter<TEnum>
      where TEnum : struct, Enum
  {
    public override TEnum Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
      switch(reader.TokenType)
      {
        // A JSON null yields default(TEnum), the value 0, whether or not that is a defined member.
        case JsonTokenType.Null:
          
return default;
        // Enum.ToObject does not check that the number is defined, so 42 becomes (TEnum)42;
        // GetInt32 throws on a fraction or a value outside Int32.
        case JsonTokenType.Number:
          
return (TEnum) Enum.ToObject(typeof(TEnum), reader.GetInt32());
        case JsonTokenType.String:
          
// Names match case-insensitively, and Enum.TryParse also accepts numeric text, so "diesel" and "3"
// both parse; other text gives default instead of failing.
if (Enum.TryParse(reader.GetString(), ignoreCase: true, out TEnum stringValue))
            return stringValue;
          return default;
        // Scans to the object's own EndObject, which leaves the reader where the serializer
        // expects after a converter returns. A later Type member overrides an earlier one, so
        // {"Name":"x","Type":5} returns value 5.
        case JsonTokenType.StartObject:
          TEnum objectValue = default;
          while (reader.Read())
          {
            if (reader.TokenType == JsonTokenType.EndObject)
              break;
            if (reader.TokenType != JsonTokenType.PropertyName)
              continue;
            string propertyName = reader.GetString();
            reader.Read();
            if (!string.Equals(propertyName, "Type", StringComparison.OrdinalIgnoreCase))
            {
              // Skip jumps past a nested object or array, so its closing brace cannot end the
              // outer loop early.
              reader.Skip();
              continue;
            }
            if (reader.TokenType == JsonTokenType.Number)
            {
              objectValue = (TEnum) Enum.ToObject(typeof(TEnum), reader.GetInt32());
              continue;
            }
            if (reader.TokenType == JsonTokenType.String
                && Enum.TryParse(reader.GetString(), ignoreCase: true, out TEnum parsedValue))
            {
              objectValue = parsedValue;
            }
          }
          
return objectValue;
        default:
          reader.Skip();
          
return default;
      }
    }

    /// <summary>
    /// Always writes the wrapped form: value 3 becomes {"Type":3}, never a bare number or name.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, TEnum value, JsonSerializerOptions options)
    {
      writer.WriteStartObject();
      writer.WriteNumber("Type", Convert.ToInt32(value));
      writer.WriteEndObject();
    }
  }

  
public sealed class Td8DoubleConverter : JsonConverter<double>
{
  public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
    // Quoted numbers parse with the invariant culture, so "1.5" reads as 1.5 on any locale. Quoted
    // text that fails to parse reaches GetDisplayName's sibling GetDouble, which throws on a
    // string token.
    if(reader.TokenType == JsonTokenType.String && double.TryParse(reader.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed))
      return parsed;
    return reader.GetDouble();
  }

  public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
  {
    // JSON has no NaN or Infinity literal, so such values are written as 0.
    if (double.IsNaN(value) || double.IsInfinity(value))
    {
      writer.WriteNumberValue(0);
      return;
    }

    // "R" gives round-trip text. An integral 3 prints as "3" and gets ".0" appended, while 1E+20
    // already has an exponent and stays as is.
    string text = value.ToString("R", CultureInfo.InvariantCulture);
    if (text.IndexOf('.') < 0 && text.IndexOf('e') < 0 && text.IndexOf('E') < 0)
      text += ".0";
    writer.WriteRawValue(text, skipInputValidation: false);
  }
}

  public class Vehicle
  {
    /// <summary>
    /// System.Text.Json runs this constructor before applying JSON members, so a file lacking GUID,
    /// units or Pictures keeps these defaults: a new GUID, metric units and an empty list.
    /// </summary>
    public Vehicle()
    {
      GUID = Guid.NewGuid().ToString();
      DistanceUnit = DistanceUnitKm;
      FuelUnit = FuelUnitLiter;
      DimensionUnit = DimensionUnitMeter;
      WeightUnit = WeightUnitKilogram;
      Pictures = new List<string>();
    }

    /// <summary>
    /// Written JSON lists members in ascending order of these numbers, not in declaration order.
    /// </summary>
    [JsonPropertyOrder(1)]
    public int? SortingId { get; set; }
    
    /// <summary>
    /// Getter-only members like this are written to JSON but not read back. Whitespace-only names
    /// pass, because only null and empty are rejected.
    /// </summary>
    [JsonPropertyOrder(2)]
    public bool IsValidateSuccess => !string.IsNullOrEmpty(this.DisplayName) && !string.IsNullOrEmpty(this.IconName);

    [JsonPropertyOrder(3)]
    public string GUID { get; set; }

    [JsonPropertyOrder(4)]
    [JsonConverter(typeof(TypeWrapperEnumConverter<VehicleTypeEnum>))]
    public VehicleTypeEnum VehicleType { get; set; }
    
    /// <summary>
    /// Depends only on the numeric enum value: any VehicleType of 5 or more counts as a truck, so
    /// reordering enum members changes this result.
    /// </summary>
    [JsonPropertyOrder(5)]
    public bool IsTruck => (int) this.VehicleType >= 5;

    [JsonPropertyOrder(6)]
    public string DisplayName { get; set; }

    /// <summary>
    /// Adding a culture needs a property here, a case in both GetDisplayName and SetDisplayName,
    /// and an entry in DisplayNameCultureSuffixes.
    /// </summary>
    [JsonPropertyOrder(7)]
    public string DisplayName_en_GB { get; set; }

    [JsonPropertyOrder(8)]
    public string DisplayName_en_US { get; set; }

    [JsonPropertyOrder(9)]
    public string DisplayName_fr_FR { get; set; }

    [JsonPropertyOrder(10)]
    public string DisplayName_de_DE { get; set; }

    [JsonPropertyOrder(11)]
    public string DisplayName_es_ES { get; set; }

    [JsonPropertyOrder(12)]
    public string DisplayName_it_IT { get; set; }

    [JsonPropertyOrder(13)]
    public string DisplayName_nl_NL { get; set; }

    [JsonPropertyOrder(14)]
    public string DisplayName_pt_PT { get; set; }

    [JsonPropertyOrder(15)]
    public string DisplayName_zh_CN { get; set; }

    [JsonPropertyOrder(16)]
    public string DisplayName_ru_RU { get; set; }

    [JsonPropertyOrder(17)]
    public string DisplayName_ja_JP { get; set; }

    [JsonPropertyOrder(18)]
    public string DisplayName_ro_RO { get; set; }

    [JsonPropertyOrder(19)]
    public string DistanceUnit { get; set; }

    [JsonPropertyOrder(20)]
    public string FuelUnit { get; set; }

    [JsonPropertyOrder(21)]
    public string DimensionUnit { get; set; }

    [JsonPropertyOrder(22)]
    public string WeightUnit { get; set; }

    [JsonPropertyOrder(23)]
    public double? Height { get; set; }

    [JsonPropertyOrder(24)]
    public double? Width { get; set; }

    [JsonPropertyOrder(25)]
    public double? Length { get; set; }

    [JsonPropertyOrder(26)]
    public double? Weight { get; set; }

    [JsonPropertyOrder(27)]
    public int? Axles { get; set; }
    
    [JsonPropertyOrder(28)]
    public int? Trailers { get; set; }
    
    [JsonPropertyOrder(29)]
    public bool? Semi { get; set; }

    [JsonPropertyOrder(30)]
    public double? MaxGradient { get; set; }

    [JsonPropertyOrder(31)]
    public double? MinTurnRadius { get; set; }

    [JsonPropertyOrder(32)]
    public string HazardousMaterials { get; set; }

    [JsonPropertyOrder(33)]
    public string HazardousPermits { get; set; }
    
    [JsonPropertyOrder(34)]
    public string LicenseNumber { get; set; }

    [JsonPropertyOrder(35)]
    public string Brand { get; set; }
    
    [JsonPropertyOrder(36)]
    public string Model { get; set; }

    [JsonPropertyOrder(37)]
    [JsonConverter(typeof(TypeWrapperEnumConverter<FuelTypeEnum>))]
    public FuelTypeEnum FuelType { get; set; }

    [JsonPropertyOrder(38)]
    public int? Range { get; set; }

    [JsonPropertyOrder(39)]
    public double? FuelConsumption { get; set; }

    [JsonPropertyOrder(40)]
    public double? TankCapacity { get; set; }

    /// <summary>
    /// Serialized under the JSON name Icon, and checked by IsValidateSuccess.
    /// </summary>
    [JsonPropertyOrder(41)]
    [JsonPropertyName("Icon")]
    public string IconName { get; set; }

    [JsonPropertyOrder(42)]
    public string IconSource { get; set; }

    [JsonPropertyOrder(43)]
    public List<string> Pictures { get; set; }

    [JsonPropertyOrder(44)]
    public string DefaultRoutingProfileGUID { get; set; }

    /// <summary>
    /// Collects JSON members that match no property and writes them back on save, so unknown fields
    /// survive a load and save round trip.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> ExtraData { get; set; }

    [JsonIgnore]
    public bool IsElectric => FuelType == FuelTypeEnum.Electric;

    /// <summary>
    /// Derived from GUID, so a new GUID, as Clone assigns, points the profile at a different file.
    /// </summary>
    [JsonIgnore]
    public string FileName => GUID + ".json";

    /// <summary>
    /// Range 350 with DistanceUnit "km" gives "350 km", formatted invariantly; a null Range gives
    /// an empty string.
    /// </summary>
    [JsonIgnore]
    public string RangeDisplayText => !Range.HasValue ? string.Empty : Range.Value.ToString(CultureInfo.InvariantCulture) + " " + DistanceUnit;

    /// <summary>
    /// Tries DisplayName, then Brand and Model joined by a space with blank parts dropped, then
    /// LicenseNumber, then the enum name. Brand "X" with Model null gives "X".
    /// </summary>
    [JsonIgnore]
    public string DisplayNameOrFallback
    {
      get
      {
        if (!string.IsNullOrWhiteSpace(DisplayName))
          return DisplayName;
        string brandModel = string.Join(" ", new[] { Brand, Model }.Where(s => !string.IsNullOrWhiteSpace(s)));
        if (brandModel.Length > 0)
          return brandModel;
        if (!string.IsNullOrWhiteSpace(LicenseNumber))
          return LicenseNumber;
        return VehicleType.ToString();
      }
    }

    /// <summary>
    /// Returns the Pictures list instance itself, typed read-only; SetPictures replaces that
    /// instance rather than editing it.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<string> GalleryPictures => Pictures;

    /// <summary>
    /// First picture, or null when the list is empty.
    /// </summary>
    [JsonIgnore]
    public string TitleImagePath => Pictures.FirstOrDefault();

    public static readonly FuelTypeEnum[] SelectableFuelTypes =
    {
      FuelTypeEnum.Undefined,
      FuelTypeEnum.Gasoline,
      FuelTypeEnum.Diesel,
      FuelTypeEnum.Propane,
      FuelTypeEnum.Electric,
    };

    public static readonly VehicleTypeEnum[] SelectableVehicleTypes =
        Enum.GetValues(typeof(VehicleTypeEnum)).Cast<VehicleTypeEnum>().ToArray();

    
    /// <summary>
    /// The material and permit key lists differ: only materials include GoodsHarmfulToWater and
    /// Other, and only permits include AllAppropriateForLoad.
    /// </summary>
    public static readonly string[] HazardousMaterialKeys =
    {
      "Combustable",
      "Corrosive",
      "Explosive",
      "Flammable",
      "FlammableSolid",
      "Gas",
      "GoodsHarmfulToWater",
      "Organic",
      "Other",
      "Poison",
      "PoisonousInhalation",
      "Radioactive",
    };

    public static readonly string[] HazardousPermitKeys =
    {
      "AllAppropriateForLoad",
      "Combustible",
      "Corrosive",
      "Explosive",
      "Flammable",
      "FlammableSolid",
      "Gas",
      "Organic",
      "Poison",
      "PoisonousInhalation",
      "Radioactive",
    };

    /// <summary>
    /// Order matters, because LocalizedDisplayName takes the first suffix matching a language, so
    /// "en" resolves to en_GB before en_US.
    /// </summary>
    public static readonly string[] DisplayNameCultureSuffixes =
    {
      "en_GB",
      "en_US",
      "fr_FR",
      "de_DE",
      "es_ES",
      "it_IT",
      "nl_NL",
      "pt_PT",
      "zh_CN",
      "ru_RU",
      "ja_JP",
      "ro_RO",
    };

    public const string DistanceUnitKm = "km";
    public const string DistanceUnitMiles = "mi";
    public const string FuelUnitLiter = "Lit";
    public const string FuelUnitGallon = "Gal";
    public const string DimensionUnitMeter = "m";
    public const string DimensionUnitFeet = "ft";
    public const string WeightUnitKilogram = "kg";
    public const string WeightUnitPound = "lb";

    /// <summary>
    /// Matches exactly and case-sensitively: "en_gb" or an unknown suffix returns null, as does a
    /// culture whose name was never set.
    /// </summary>
    public string GetDisplayName(string cultureSuffix)
    {
      return cultureSuffix switch
      {
        "en_GB" => DisplayName_en_GB,
        "en_US" => DisplayName_en_US,
        "fr_FR" => DisplayName_fr_FR,
        "de_DE" => DisplayName_de_DE,
        "es_ES" => DisplayName_es_ES,
        "it_IT" => DisplayName_it_IT,
        "nl_NL" => DisplayName_nl_NL,
        "pt_PT" => DisplayName_pt_PT,
        "zh_CN" => DisplayName_zh_CN,
        "ru_RU" => DisplayName_ru_RU,
        "ja_JP" => DisplayName_ja_JP,
        "ro_RO" => DisplayName_ro_RO,
        _ => null,
      };
    }

    /// <summary>
    /// Unknown suffixes match no case and are ignored without error.
    /// </summary>
    public void SetDisplayName(string cultureSuffix, string value)
    {
      switch (cultureSuffix)
      {
        case "en_GB":
          DisplayName_en_GB = value;
          break;
        case "en_US":
          DisplayName_en_US = value;
          break;
        case "fr_FR":
          DisplayName_fr_FR = value;
          break;
        case "de_DE":
          DisplayName_de_DE = value;
          break;
        case "es_ES":
          DisplayName_es_ES = value;
          break;
        case "it_IT":
          DisplayName_it_IT = value;
          break;
        case "nl_NL":
          DisplayName_nl_NL = value;
          break;
        case "pt_PT":
          DisplayName_pt_PT = value;
          break;
        case "zh_CN":
          DisplayName_zh_CN = value;
          break;
        case "ru_RU":
          DisplayName_ru_RU = value;
          break;
        case "ja_JP":
          DisplayName_ja_JP = value;
          break;
        case "ro_RO":
          DisplayName_ro_RO = value;
          break;
      }
    }

    public string LocalizedDisplayName(string twoLetterIsoLanguageName)
    {
      // Builds a prefix like "de_" and matches it case-insensitively; a null or empty argument
      // gives "_", which matches no suffix.
      string suffix = DisplayNameCultureSuffixes.FirstOrDefault(s =>
          s.StartsWith(twoLetterIsoLanguageName + "_", StringComparison.OrdinalIgnoreCase));
      string localized = suffix == null ? null : GetDisplayName(suffix);
      // A blank localized name falls back to DisplayNameOrFallback, so "ja" with no Japanese name
      // still returns DisplayName or brand and model.
      return !string.IsNullOrWhiteSpace(localized) ? localized : DisplayNameOrFallback;
    }

    public void TranslateDisplayNames()
    {
      // Copies DisplayName into all twelve culture names, overwriting any set before; a blank
      // DisplayName leaves them untouched.
      string name = DisplayName;
      if (string.IsNullOrWhiteSpace(name))
        return;
      foreach (string suffix in DisplayNameCultureSuffixes)
        SetDisplayName(suffix, name);
    }

    public void SetPictures(IEnumerable<string> pictures)
    {
      // Null gives an empty list and blank entries are dropped, so ["a.jpg", " ", null] becomes
      // ["a.jpg"]. ToList builds a new list, so later edits to the source don't reach it.
      Pictures = (pictures ?? Array.Empty<string>()).Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
    }

    public Vehicle Clone()
    {
      Vehicle clone = new Vehicle();
      this.CopyTo(clone);
      // A fresh GUID gives the clone its own FileName, so saving it does not overwrite the
      // original's file.
      clone.GUID = Guid.NewGuid().ToString();
      return clone;
    }

    /// <summary>
    /// Copies every settable property except GUID, so the target keeps its identity. Pictures and
    /// ExtraData get new containers, but the JsonElement values in ExtraData are shared.
    /// </summary>
    public void CopyTo(Vehicle other)
    {
      if (other == null)
        throw new ArgumentNullException(nameof(other));
      other.DisplayName = this.DisplayName;
      foreach (string suffix in DisplayNameCultureSuffixes)
        other.SetDisplayName(suffix, this.GetDisplayName(suffix));
      other.VehicleType = this.VehicleType;
      other.FuelType = this.FuelType;
      other.Range = this.Range;
      other.FuelConsumption = this.FuelConsumption;
      other.TankCapacity = this.TankCapacity;
      other.DistanceUnit = this.DistanceUnit;
      other.FuelUnit = this.FuelUnit;
      other.DimensionUnit = this.DimensionUnit;
      other.WeightUnit = this.WeightUnit;
      other.LicenseNumber = this.LicenseNumber;
      other.Brand = this.Brand;
      other.Model = this.Model;
      other.Weight = this.Weight;
      other.Axles = this.Axles;
      other.Trailers = this.Trailers;
      other.Semi = this.Semi;
      other.Width = this.Width;
      other.Height = this.Height;
      other.Length = this.Length;
      other.MaxGradient = this.MaxGradient;
      other.MinTurnRadius = this.MinTurnRadius;
      other.HazardousMaterials = this.HazardousMaterials;
      other.HazardousPermits = this.HazardousPermits;
      other.Pictures = new List<string>(this.Pictures);
      other.ExtraData = this.ExtraData == null ? null : new Dictionary<string, JsonElement>(this.ExtraData);
      other.DefaultRoutingProfileGUID = this.DefaultRoutingProfileGUID;
      other.IconName = this.IconName;
      other.IconSource = this.IconSource;
      other.SortingId = this.SortingId;
    }

    /// <summary>
    /// Returns the fallback chain's result, which is never null.
    /// </summary>
    public override string ToString() => DisplayNameOrFallback;
  }
}
