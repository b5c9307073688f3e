/*
 * Wraps one Vehicle for editing and display, reading and writing its fields directly. Every setter
 * goes through Set, which applies the change, raises notices for the edited property and all
 * derived display texts, and marks the item dirty. When miles are active, distances, volumes,
 * weights and lengths are converted on read and converted back on write, while the Vehicle keeps
 * metric values. The converting setters skip the write when the new value equals the one currently
 * shown. Routing profile details are looked up by GUID in a store taken from the application's
 * service provider.
 */
using System;
using System.Linq;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Garage;
using DorsaTia.App.Services.Routing;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels.Garage
{
    public sealed class VehicleItemViewModel : ObservableObject
    {
        public VehicleItemViewModel(Vehicle vehicle)
        {
            Vehicle = vehicle;
        }

        public Vehicle Vehicle { get; }

        public string Guid => Vehicle.GUID;

        /// <summary>
        /// Runs the mutation first so the notices that follow report the new state. The derived
        /// texts are raised on every change because any field may feed them. IsDirty is set even
        /// when the value is the same, since only the converting setters compare first.
        /// </summary>
        private void Set(Action apply, string propertyName)
        {
            apply();
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(DisplayTitle));
            OnPropertyChanged(nameof(SubTitle));
            OnPropertyChanged(nameof(BrandText));
            OnPropertyChanged(nameof(ModelText));
            OnPropertyChanged(nameof(FuelText));
            OnPropertyChanged(nameof(RangeText));
            OnPropertyChanged(nameof(TitleImagePath));
            OnPropertyChanged(nameof(HasTitleImage));
            OnPropertyChanged(nameof(DefaultRoutingProfileName));
            OnPropertyChanged(nameof(DefaultRoutingProfileIcon));
            OnPropertyChanged(nameof(HasDefaultRoutingProfile));
            OnPropertyChanged(nameof(IsTruck));
            OnPropertyChanged(nameof(IsValidateSuccess));
            OnPropertyChanged(nameof(DistanceUnitText));
            OnPropertyChanged(nameof(FuelUnitText));
            OnPropertyChanged(nameof(DimensionUnitText));
            OnPropertyChanged(nameof(WeightUnitText));
            IsDirty = true;
        }

        /// <summary>
        /// Set to true by every change made through Set; nothing in this class resets it.
        /// </summary>
        public bool IsDirty { get; set; }

        public string DisplayName
        {
            get => Vehicle.DisplayName;
            set => Set(() => Vehicle.DisplayName = value, nameof(DisplayName));
        }

        public string Brand
        {
            get => Vehicle.Brand;
            set => Set(() => Vehicle.Brand = value, nameof(Brand));
        }

        public string Model
        {
            get => Vehicle.Model;
            set => Set(() => Vehicle.Model = value, nameof(Model));
        }

        public string LicenseNumber
        {
            get => Vehicle.LicenseNumber;
            set => Set(() => Vehicle.LicenseNumber = value, nameof(LicenseNumber));
        }

        public string HazardousMaterials
        {
            get => Vehicle.HazardousMaterials;
            set => Set(() => Vehicle.HazardousMaterials = value, nameof(HazardousMaterials));
        }

        public string HazardousPermits
        {
            get => Vehicle.HazardousPermits;
            set => Set(() => Vehicle.HazardousPermits = value, nameof(HazardousPermits));
        }

        // Einheiten werden nach Maßsystem angezeigt. Die Zahlenfelder bleiben unverändert hinterlegt
        // und werden bei Nutzung umgerechnet, siehe Range/FuelConsumption/TankCapacity/Weight.
        // Der Kraftstoffverbrauch wird dabei umgekehrt.
        public string DistanceUnitText => Einheiten.Meilen ? "mi" : "Km";
        /// <summary>
        /// These texts follow the current setting on each read; after the setting changes,
        /// RefreshAll makes bindings read them again.
        /// </summary>
        public string FuelUnitText => Einheiten.Meilen ? "Gal" : "Lit";
        public string DimensionUnitText => Einheiten.Meilen ? "ft" : "m";
        public string WeightUnitText => Einheiten.Meilen ? "lb" : "Kg";

        public bool IsTruck => Vehicle.IsTruck;

        public bool IsValidateSuccess => Vehicle.IsValidateSuccess;

        private static bool Meilen => Einheiten.Meilen;

        /// <summary>
        /// Converts a stored metric value for display only when a value exists and miles are
        /// active: it multiplies by the factor and rounds to the given digits. For example, 60
        /// litres times 0.26417 gives 15.85, shown as 15.9 gallons; otherwise the value is returned
        /// unchanged.
        /// </summary>
        private static double? Anzeige(double? wert, double faktor, int stellen)
            => wert.HasValue && Meilen ? Math.Round(wert.Value * faktor, stellen) : wert;

        /// <summary>
        /// Reverses Anzeige by dividing by the same factor without rounding, so 15.9 gallons is
        /// stored as about 60.19 litres; null and metric input pass through.
        /// </summary>
        private static double? Eingabe(double? wert, double faktor)
            => wert.HasValue && Meilen ? wert.Value / faktor : wert;

        public int? Range
        {
            // Stored in kilometres; 100 km shows as 62 mi after rounding to a whole number.
            get => Vehicle.Range.HasValue && Meilen
                ? (int)Math.Round(Vehicle.Range.Value * 0.621371192237334)
                : Vehicle.Range;
            set
            {
                // Compares with the shown value, so writing back the same displayed number keeps
                // the stored kilometres instead of a rounded round trip. Entering 61 mi stores 98
                // km.
                if (value == Range) return;
                Set(() => Vehicle.Range = value.HasValue && Meilen
                    ? (int)Math.Round(value.Value * 1.609344)
                    : value, nameof(Range));
            }
        }

        public double? FuelConsumption
        {
            // Shows the inverted consumption rounded to one digit when miles are active and the
            // inversion yields a value; otherwise the stored value is shown as is.
            get => Meilen && FahrzeugEinheiten.VerbrauchUmkehren(Vehicle.FuelConsumption) is double umgekehrt
                ? Math.Round(umgekehrt, 1)
                : Vehicle.FuelConsumption;
            set
            {
                if (value == FuelConsumption) return;
                // The same inversion turns the entered value back into the stored form.
                Set(() => Vehicle.FuelConsumption = Meilen ? FahrzeugEinheiten.VerbrauchUmkehren(value) : value, nameof(FuelConsumption));
            }
        }

        public double? TankCapacity
        {
            get => Anzeige(Vehicle.TankCapacity, 0.26417205235814845, 1);
            set
            {
                if (value == TankCapacity) return;
                Set(() => Vehicle.TankCapacity = Eingabe(value, 0.26417205235814845), nameof(TankCapacity));
            }
        }

        public double? Weight
        {
            // Weight is shown in whole pounds, e.g. 1000 kg as 2205 lb.
            get => Anzeige(Vehicle.Weight, 2.20462262185, 0);
            set
            {
                if (value == Weight) return;
                Set(() => Vehicle.Weight = Eingabe(value, 2.20462262185), nameof(Weight));
            }
        }

        public int? Axles
        {
            get => Vehicle.Axles;
            set => Set(() => Vehicle.Axles = value, nameof(Axles));
        }

        public int? Trailers
        {
            get => Vehicle.Trailers;
            set => Set(() => Vehicle.Trailers = value, nameof(Trailers));
        }

        public bool? Semi
        {
            get => Vehicle.Semi;
            set => Set(() => Vehicle.Semi = value, nameof(Semi));
        }

        // Die Maße liegen in Metern, Imperial heißt Fuß.
        public double? Width
        {
            get => Fuss(Vehicle.Width);
            set
            {
                if (value == Width) return;
                // Entered in feet when miles are active and divided back to metres; the comparison
                // uses the rounded shown value.
                Set(() => Vehicle.Width = Eingabe(value, 3.280839895013123), nameof(Width));
            }
        }

        public double? Height
        {
            get => Fuss(Vehicle.Height);
            set
            {
                if (value == Height) return;
                Set(() => Vehicle.Height = Eingabe(value, 3.280839895013123), nameof(Height));
            }
        }

        public double? Length
        {
            get => Fuss(Vehicle.Length);
            set
            {
                if (value == Length) return;
                Set(() => Vehicle.Length = Eingabe(value, 3.280839895013123), nameof(Length));
            }
        }

        public double? MaxGradient
        {
            get => Vehicle.MaxGradient;
            set => Set(() => Vehicle.MaxGradient = value, nameof(MaxGradient));
        }

        public double? MinTurnRadius
        {
            get => Fuss(Vehicle.MinTurnRadius);
            set
            {
                if (value == MinTurnRadius) return;
                Set(() => Vehicle.MinTurnRadius = Eingabe(value, 3.280839895013123), nameof(MinTurnRadius));
            }
        }

        /// <summary>
        /// Metres to feet with two digits, e.g. 2.5 m shows as 8.2 ft and 4 m as 13.12 ft.
        /// </summary>
        private static double? Fuss(double? meter) => Anzeige(meter, 3.280839895013123, 2);

        public NamedOption<VehicleTypeEnum> SelectedVehicleType
        {
            // The option list is rebuilt on each read; a vehicle type that is not in the
            // selectable list gives null.
            get => GarageOptions.VehicleTypes.FirstOrDefault(o => o.Value == Vehicle.VehicleType);
            // A null selection is ignored, leaving the vehicle's type unchanged.
            set { if (value != null) Set(() => Vehicle.VehicleType = value.Value, nameof(SelectedVehicleType)); }
        }

        public NamedOption<FuelTypeEnum> SelectedFuelType
        {
            // Unlike the vehicle type, an unmatched fuel type falls back to the first selectable
            // option, while the vehicle itself keeps its value.
            get => GarageOptions.FuelTypes.FirstOrDefault(o => o.Value == Vehicle.FuelType)
                   ?? GarageOptions.FuelTypes[0];
            set { if (value != null) Set(() => Vehicle.FuelType = value.Value, nameof(SelectedFuelType)); }
        }

        public string? IconName
        {
            get => Vehicle.IconName;
            set
            {
                // Set does not notify IconPath, so it is raised here after the icon name changes.
                Set(() => Vehicle.IconName = value, nameof(IconName));
                OnPropertyChanged(nameof(IconPath));
            }
        }

        public string IconPath => GarageService.ResolveIconPath(Vehicle);

        public string? DefaultRoutingProfileGuid
        {
            get => Vehicle.DefaultRoutingProfileGUID;
            set => Set(() => Vehicle.DefaultRoutingProfileGUID = value, nameof(DefaultRoutingProfileGuid));
        }

        // ---------- Darstellung ----------

        public string DisplayTitle => Vehicle.LocalizedDisplayName(Loc.Instance.Culture.TwoLetterISOLanguageName);
        public string BrandText => Vehicle.Brand ?? string.Empty;
        public string ModelText => Vehicle.Model ?? string.Empty;
        /// <summary>
        /// Undefined fuel yields an empty text instead of a localized label.
        /// </summary>
        public string FuelText => Vehicle.FuelType != FuelTypeEnum.Undefined
            ? GarageOptions.TextFor(Vehicle.FuelType)
            : string.Empty;

        // Reichweite in Meilen wird aus dem Feld gebildet, sonst gilt der Anzeigetext des Fahrzeugs.
        public string RangeText => Meilen && Range is int r
            ? Einheiten.Zahl(r, 0) + " mi"
            : Vehicle.RangeDisplayText;

        public string? TitleImagePath => Vehicle.TitleImagePath;
        public bool HasTitleImage => !string.IsNullOrWhiteSpace(TitleImagePath);

        /// <summary>
        /// The profile is looked up afresh on each read, as it is for the icon and
        /// HasDefaultRoutingProfile; a blank or unknown GUID gives an empty name.
        /// </summary>
        public string DefaultRoutingProfileName
        {
            get
            {
                var p = FindProfile(Vehicle.DefaultRoutingProfileGUID);
                return p != null ? RoutingProfileItemViewModel.ResolveDisplayName(p) : string.Empty;
            }
        }

        public Bitmap? DefaultRoutingProfileIcon
        {
            get
            {
                var p = FindProfile(Vehicle.DefaultRoutingProfileGUID);
                return p != null ? RoutingProfileImages.Icon(p.Icon ?? "") : null;
            }
        }

        public bool HasDefaultRoutingProfile => FindProfile(Vehicle.DefaultRoutingProfileGUID) != null;

        /// <summary>
        /// Returns null for a blank GUID, when no service provider or store is available, when no
        /// profile matches ignoring case, or when the lookup throws.
        /// </summary>
        private static RoutingProfile? FindProfile(string? guid)
        {
            if (string.IsNullOrWhiteSpace(guid)) return null;
            try
            {
                return (App.Services?.GetService(typeof(Core.Routing.RoutingProfileStore))
                        as Core.Routing.RoutingProfileStore)
                    ?.Profiles.FirstOrDefault(p => string.Equals(p.GUID, guid, StringComparison.OrdinalIgnoreCase));
            }
            catch { return null; }
        }

        public string SubTitle
        {
            get
            {
                // Unlike the separate display texts, this uses the localized fuel text even for an
                // undefined fuel, and the vehicle's own range text without mile conversion.
                var parts = new[]
                {
                    GarageOptions.TextFor(Vehicle.VehicleType),
                    GarageOptions.TextFor(Vehicle.FuelType),
                    Vehicle.RangeDisplayText,
                };
                // Blank parts are dropped so no empty separators appear; a missing range text
                // leaves just type and fuel.
                return string.Join("  ·  ", parts.Where(s => !string.IsNullOrWhiteSpace(s)));
            }
        }

        /// <summary>Alle angezeigten Werte neu auswerten.</summary>
        public void RefreshAll() => OnPropertyChanged(string.Empty);
    }
}
