/*
 * Holds one vehicle's editable data for a WPF MVVM screen: identity, localized names, unit labels,
 * dimensions and limits, fuel data, an icon file name, picture names and a default routing
 * profile. Setters store values through SetProperty, and notifications pass through the
 * OnPropertyChanged override here, which re-raises the validation flag and checks the icon file on
 * disk whenever Icon changes. The constructor chooses metric or imperial labels from settings,
 * takes the first known routing profile and subscribes to routing-profile messages so that a
 * deleted default is replaced. JSON keeps the routing profile only as its GUID, and CopyTo turns
 * that GUID back into an object from the current profile list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class VehicleViewModel : ViewModelBase
    {
        /// <summary>
        /// Neither Clone nor CopyTo copies this value.
        /// </summary>
        private int? sortingId;

        private ImageGalleryViewModel gallery;

        /// <summary>
        /// Set to a fresh value in the constructor. Clone and CopyTo overwrite it with the source's
        /// value, so a copy shares the identity and therefore the Filename.
        /// </summary>
        private string guid;
        
        private VehicleTypeViewModel vehicleType;
        
        /// <summary>
        /// ProcessTranslations overwrites this with the variant for the current UI culture, so
        /// after that call the neutral value is gone.
        /// </summary>
        private string displayName;
        /// <summary>
        /// Only ProcessTranslations reads these variants, and a null variant means the current
        /// DisplayName is kept. Clone copies them; CopyTo does not.
        /// </summary>
        private string displayName_en_GB;
        private string displayName_en_US;
        private string displayName_fr_FR;
        private string displayName_de_DE;
        private string displayName_es_ES;
        private string displayName_it_IT;
        private string displayName_nl_NL;
        private string displayName_pt_PT;
        private string displayName_zh_CN;
        private string displayName_ru_RU;
        private string displayName_ja_JP;
        private string displayName_ro_RO;

        /// <summary>
        /// These only label numbers. Nothing here converts Height, Weight, Range and the other
        /// values when a label changes.
        /// </summary>
        private string distanceUnit;
        private string fuelUnit;
        private string dimensionUnit;
        private string weightUnit;
        
        private decimal? height;
        
        private decimal? width;

        private decimal? length;

        private decimal? weight;

        private int? axles;

        private int? trailers;

        private bool? semi;

        private decimal? maxGradient;

        private decimal? minTurnRadius;

        private string hazardousMaterials;

        private string hazardousPermits;

        private string licenseNumber;

        private string brand;

        private string model;

        private FuelTypeViewModel fuelType;

        private int? range;

        private double? fuelConsumption;

        private double? tankCapacity;

        /// <summary>
        /// Always a bare file name or null, because the Icon setter strips any directory part.
        /// </summary>
        private string icon;
        /// <summary>
        /// Cached bitmap. Null means IconSource loads it again on the next read; the Icon setter
        /// resets it.
        /// </summary>
        [JsonIgnore]
        private BitmapSource iconSource;

        private ObservableCollection<string> pictures;

        /// <summary>
        /// Not serialized. DefaultRoutingProfileGUID is the persisted link, and the setter of this
        /// object keeps that GUID in step.
        /// </summary>
        private RoutingProfileViewModel defaultRoutingProfile;

        private string defaultRoutingProfileGUID;

        /// <summary>
        /// Every instance registers for messages, including the ones built inside Clone, so each
        /// reacts on its own when a profile is deleted.
        /// </summary>
        public VehicleViewModel()
        {
            GUID = Guid.NewGuid().ToString();

            // A setting of 0 selects metric labels; any other value selects imperial ones.
            if (Settings.Default.CurrentDistanceUnit == 0)
            {
                DistanceUnit = "km";
                DimensionUnit = "m";
                WeightUnit = "kg";
                FuelUnit = "Lit";
            }
            else
            {
                DistanceUnit = "mi";
                DimensionUnit = "ft";
                WeightUnit = "lb";
                FuelUnit = "Gal";
            }

            // FirstOrDefault leaves the default null when no routing profiles exist.
            DefaultRoutingProfile = MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles
                .FirstOrDefault();

            
            Messenger.Default.Register<SelectedRoutingProfileChangedMessage>(this, OnSelectedRoutingProfileChanged);
        }
        
        public int? SortingId
        {
            get => sortingId;
            set => SetProperty(ref sortingId, value);
        }

        /// <summary>
        /// Only Deleted messages are handled. A vehicle whose default is the deleted profile falls
        /// back to the first profile in the list, or to null if the list is empty.
        /// </summary>
        private void OnSelectedRoutingProfileChanged(SelectedRoutingProfileChangedMessage message)
        {
            if (message.Action == SelectedRoutingProfileChangedMessage.ActionEnum.Deleted)
            {
                if (DefaultRoutingProfile?.GUID == message.SelectedRoutingProfile.GUID)
                {
                    DefaultRoutingProfile = MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles
                        .FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// The nested call for IsValidateSuccess enters this same override, fails the first check
        /// and goes straight to base, which stops the recursion.
        /// </summary>
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (propertyName != nameof(IsValidateSuccess))
            {
                OnPropertyChanged(nameof(IsValidateSuccess));
            }

            // The icon is checked before the Icon notification is raised, so a fallback or copy
            // happens before listeners react to the new name.
            if (propertyName == nameof(Icon))
            {
                ValidateIcon(this.Icon);
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Picks the localized name for UiCulture's ISO code. Cultures not listed leave DisplayName
        /// as it is, apart from the empty-name fallback below.
        /// </summary>
        internal void ProcessTranslations()
        {
            var currentCulture = UiCulture.CurrentCulture.ISOCode;

            switch (currentCulture)
            {
                case "en-US":
                    // ?? replaces only on null, so an empty localized string does replace
                    // DisplayName and is then turned into "Unknown" below.
                    this.DisplayName = this.DisplayName_en_US ?? this.DisplayName;
                    break;

                // The British variant is chosen for the code "en-EN". A code of "en-GB" matches no
                // case and keeps DisplayName.
                case "en-EN":
                    this.DisplayName = this.DisplayName_en_GB ?? this.DisplayName;
                    break;

                case "de-DE":
                    this.DisplayName = this.DisplayName_de_DE ?? this.DisplayName;
                    break;

                case "it-IT":
                    this.DisplayName = this.DisplayName_it_IT ?? this.DisplayName;
                    break;

                case "fr-FR":
                    this.DisplayName = this.DisplayName_fr_FR ?? this.DisplayName;
                    break;

                case "es-ES":
                    this.DisplayName = this.DisplayName_es_ES ?? this.DisplayName;
                    break;

                case "nl-NL":
                    this.DisplayName = this.DisplayName_nl_NL ?? this.DisplayName;
                    break;

                case "pt-PT":
                    this.DisplayName = this.DisplayName_pt_PT ?? this.DisplayName;
                    break;

                case "zh-CN":
                    this.DisplayName = this.DisplayName_zh_CN ?? this.DisplayName;
                    break;

                case "ru-RU":
                    this.DisplayName = this.DisplayName_ru_RU ?? this.DisplayName;
                    break;

                case "ja-JP":
                    this.DisplayName = this.DisplayName_ja_JP ?? this.DisplayName;
                    break;

                case "ro-RO":
                    this.DisplayName = this.DisplayName_ro_RO ?? this.DisplayName;
                    break;
            }

            // Example: under "de-DE" with DisplayName_de_DE = "" and DisplayName = "Truck", the
            // switch sets "" and this step then sets "Unknown".
            if (string.IsNullOrEmpty(this.DisplayName))
            {
                this.DisplayName = "Unknown";
            }
        }

        /// <summary>
        /// Reads name, icon and type only. OnPropertyChanged re-raises this flag after every other
        /// property change, so bindings stay current.
        /// </summary>
        public bool IsValidateSuccess => !string.IsNullOrEmpty(this.DisplayName) &&
                                         !string.IsNullOrEmpty(this.Icon) &&
                                         this.VehicleType != null;

        /// <summary>
        /// The icon must exist in the garage Icons folder. If it does not and a file of the same
        /// name exists in the assets Garage\Icons folder, it is copied into the garage folder.
        /// Otherwise Icon is switched to "Unknown.png".
        /// </summary>
        private void ValidateIcon(string icon)
        {
            // The Icons subfolder of the garage folder is where the file must be. When the name is
            // empty, or no such file exists there, the branch below runs.
            if (!string.IsNullOrEmpty(icon) && File.Exists(Path.Combine(PathHelper.GetGarageFolder(),"Icons",icon)))
            {
                // is there
            }
            else
            {
                // The fallback icon is set only when the file cannot be copied from the assets
                // folder.

                if (string.IsNullOrEmpty(icon))
                {
                    // Nothing to look up for an empty name, so the fallback icon is set.
                    Icon = "Unknown.png";
                    return;
                }

                // This is the same path as in the first check, so within this branch the file is
                // still missing unless it appeared in between.
                var localIconPath = Path.Combine(PathHelper.GetGarageFolder(),"Icons",icon);
                if (!File.Exists(localIconPath))
                {
                    // The source is the Garage\Icons subfolder of the assets folder, matched by
                    // the same file name.
                    var fromAssetsPath=Path.Combine(PathHelper.GetAssetsFolder(), "Garage\\Icons", icon);
                    if (!File.Exists(fromAssetsPath))
                    {
                        // Assigning Icon goes through the Icon setter and OnPropertyChanged, so
                        // the fallback name is checked the same way.
                        Icon = "Unknown.png";
                    }
                    else
                    {
                        // The garage Icons directory is created first, because File.Copy fails
                        // when the target directory is missing.
                        PathHelper.EnsureDirectoryExists(System.IO.Path.GetDirectoryName(localIconPath));
                        // Copying without overwrite throws if the target exists. Here it was just
                        // found absent, and Icon keeps its name.
                        File.Copy(fromAssetsPath,localIconPath);
                    }    
                }
                
            }
        }

        /// <summary>
        /// Does nothing when there are no pictures, so images already loaded stay in the gallery;
        /// CopyTo clears the gallery before calling this.
        /// </summary>
        public void RefreshGallery()
        {
            if (this.Pictures.Any())
            {
                // ToList passes a snapshot, so later changes to Pictures do not reach the gallery
                // until the next refresh.
                this.Gallery.ReadImages(this.Pictures.ToList());
            }
        }

        /// <summary>
        /// Created on first read, rooted at the garage folder. It is not serialized and Clone does
        /// not copy it.
        /// </summary>
        [JsonIgnore]
        public ImageGalleryViewModel Gallery
        {
            get
            {
                if (this.gallery == null)
                {
                    this.gallery = new ImageGalleryViewModel(PathHelper.GetGarageFolder());
                }

                return this.gallery;
            }
        }
        
        /// <summary>
        /// A GUID g gives "g.json". Clone and CopyTo copy the GUID, so a copy maps to the same
        /// file.
        /// </summary>
        [JsonIgnore]
        public string Filename => this.GUID + ".json";

        /// <summary>
        /// Builds a new instance by assigning each property through its setter. SortingId and the
        /// gallery are not carried over.
        /// </summary>
        public VehicleViewModel Clone()
        {
            // The constructor runs first: it makes a new GUID, unit labels from settings and the
            // first routing profile, all overwritten below. Its message registration stays.
            var newProfile = new VehicleViewModel();

            newProfile.GUID = this.GUID;

            // VehicleType, FuelType and DefaultRoutingProfile are assigned as they are, not
            // duplicated.
            newProfile.VehicleType = this.VehicleType;
            newProfile.DisplayName = this.DisplayName;
            newProfile.LicenseNumber = this.LicenseNumber;
            newProfile.Weight = this.Weight;
            newProfile.FuelUnit = this.FuelUnit;
            newProfile.DimensionUnit = this.DimensionUnit;
            newProfile.DistanceUnit = this.DistanceUnit;
            newProfile.WeightUnit = this.WeightUnit;
            newProfile.Width = this.Width;
            newProfile.Height = this.Height;
            newProfile.Length = this.Length;
            newProfile.Axles = this.Axles;
            newProfile.Semi = this.Semi;
            newProfile.Trailers = this.Trailers;
            newProfile.HazardousMaterials = this.HazardousMaterials;
            newProfile.HazardousPermits = this.HazardousPermits;
            newProfile.MaxGradient = this.MaxGradient;
            newProfile.MinTurnRadius = this.MinTurnRadius;
            newProfile.FuelType = this.FuelType;
            newProfile.FuelConsumption = this.FuelConsumption;
            newProfile.TankCapacity = this.TankCapacity;
            newProfile.Range = this.Range;
            newProfile.Brand = this.Brand;
            newProfile.Model = this.Model;
            // Goes through the Icon setter, so the clone also triggers the icon check in
            // OnPropertyChanged.
            newProfile.Icon = this.Icon;

            newProfile.DefaultRoutingProfile = this.DefaultRoutingProfile;
            
            newProfile.DisplayName_en_GB = this.DisplayName_en_GB;
            newProfile.DisplayName_en_US = this.DisplayName_en_US;
            newProfile.DisplayName_fr_FR = this.DisplayName_fr_FR;
            newProfile.DisplayName_de_DE = this.DisplayName_de_DE;
            newProfile.DisplayName_es_ES = this.DisplayName_es_ES;
            newProfile.DisplayName_it_IT = this.DisplayName_it_IT;
            newProfile.DisplayName_nl_NL = this.DisplayName_nl_NL;
            newProfile.DisplayName_pt_PT = this.DisplayName_pt_PT;
            newProfile.DisplayName_zh_CN = this.DisplayName_zh_CN;
            newProfile.DisplayName_ru_RU = this.DisplayName_ru_RU;
            newProfile.DisplayName_ja_JP = this.DisplayName_ja_JP;
            newProfile.DisplayName_ro_RO = this.DisplayName_ro_RO;
            
            // The clone gets its own collection holding the same names. Its gallery loads them
            // only when RefreshGallery is called.
            foreach (var picture in this.Pictures)
            {
                newProfile.Pictures.Add(picture);
            }
            
            return newProfile;
        }

        public string GUID
        {
            get => this.guid;
            set
            {
                SetProperty(ref this.guid , value);
            }
        }

        /// <summary>
        /// IsTruck depends on this value, so its change is raised here as well.
        /// </summary>
        public VehicleTypeViewModel VehicleType
        {
            get => this.vehicleType;
            set
            {
                SetProperty(ref this.vehicleType, value);
                this.OnPropertyChanged(nameof(IsTruck));
            }
        }
        
        /// <summary>
        /// Relies on the declaration order of VehicleTypeEnum: every type ordered after Bus counts
        /// as a truck. A null type gives false.
        /// </summary>
        public bool IsTruck => VehicleType !=null && VehicleType.Type > VehicleTypeEnum.Bus;
        
        public string DisplayName
        {
            get => this.displayName;
            set
            {
                SetProperty(ref this.displayName, value);
            }
        }

        public string DisplayName_en_GB
        {
            get => displayName_en_GB;
            set { SetProperty(ref displayName_en_GB, value); }
        }

        public string DisplayName_en_US
        {
            get => displayName_en_US;
            set { SetProperty(ref displayName_en_US, value); }
        }

        public string DisplayName_fr_FR
        {
            get => displayName_fr_FR;
            set { SetProperty(ref displayName_fr_FR, value); }
        }

        public string DisplayName_de_DE
        {
            get => displayName_de_DE;
            set { SetProperty(ref displayName_de_DE, value); }
        }

        public string DisplayName_es_ES
        {
            get => displayName_es_ES;
            set { SetProperty(ref displayName_es_ES, value); }
        }

        public string DisplayName_it_IT
        {
            get => displayName_it_IT;
            set { SetProperty(ref displayName_it_IT, value); }
        }

        public string DisplayName_nl_NL
        {
            get => displayName_nl_NL;
            set { SetProperty(ref displayName_nl_NL, value); }
        }

        public string DisplayName_pt_PT
        {
            get => displayName_pt_PT;
            set { SetProperty(ref displayName_pt_PT, value); }
        }

        public string DisplayName_zh_CN
        {
            get => displayName_zh_CN;
            set { SetProperty(ref displayName_zh_CN, value); }
        }

        public string DisplayName_ru_RU
        {
            get => displayName_ru_RU;
            set { SetProperty(ref displayName_ru_RU, value); }
        }

        public string DisplayName_ja_JP
        {
            get => displayName_ja_JP;
            set { SetProperty(ref displayName_ja_JP, value); }
        }

        public string DisplayName_ro_RO
        {
            get => displayName_ro_RO;
            set { SetProperty(ref displayName_ro_RO, value); }
        }

        public string DistanceUnit
        {
            get => this.distanceUnit;
            set => SetProperty(ref this.distanceUnit, value);
        }

        public string FuelUnit
        {
            get => this.fuelUnit;
            set => SetProperty(ref this.fuelUnit, value);
        }

        public string DimensionUnit
        {
            get => this.dimensionUnit;
            set => SetProperty(ref this.dimensionUnit, value);
        }

        public string WeightUnit
        {
            get => this.weightUnit;
            set => SetProperty(ref this.weightUnit, value);
        }

        public decimal? Height
        {
            get => this.height;
            set => SetProperty(ref this.height, value);
        }

        public decimal? Width
        {
            get => this.width;
            set => SetProperty(ref this.width, value);
        }

        public decimal? Length
        {
            get => this.length;
            set => SetProperty(ref this.length, value);
        }

        public decimal? Weight
        {
            get => this.weight;
            set => SetProperty(ref this.weight, value);
        }

        public int? Axles
        {
            get => this.axles;
            set => SetProperty(ref this.axles, value);
        }

        public int? Trailers
        {
            get => this.trailers;
            set => SetProperty(ref this.trailers, value);
        }

        public bool? Semi
        {
            get => this.semi;
            set => SetProperty(ref this.semi, value);
        }

        public decimal? MaxGradient
        {
            get => this.maxGradient;
            set => SetProperty(ref this.maxGradient, value);
        }

        public decimal? MinTurnRadius
        {
            get => this.minTurnRadius;
            set => SetProperty(ref this.minTurnRadius, value);
        }

        public string HazardousMaterials
        {
            get => this.hazardousMaterials;
            set => SetProperty(ref this.hazardousMaterials, value);
        }

        public string HazardousPermits
        {
            get => this.hazardousPermits;
            set => SetProperty(ref this.hazardousPermits, value);
        }

        public string LicenseNumber
        {
            get => this.licenseNumber;
            set => SetProperty(ref this.licenseNumber, value);
        }

        public string Brand
        {
            get => this.brand;
            set => SetProperty(ref this.brand, value);
        }

        public string Model
        {
            get => this.model;
            set => SetProperty(ref this.model, value);
        }

        public FuelTypeViewModel FuelType
        {
            get => this.fuelType;
            set => SetProperty(ref this.fuelType, value);
        }
        
        /// <summary>
        /// RangeDisplayText is built from Range, so its change is raised here too.
        /// </summary>
        public int? Range {
            get => this.range;
            set
            {
                SetProperty(ref this.range, value);
                this.OnPropertyChanged(nameof(RangeDisplayText));
            }
        }
        
        public double? FuelConsumption
        {
            get => this.fuelConsumption;
            set => SetProperty(ref this.fuelConsumption, value);
        }
        
        public double? TankCapacity
        {
            get => this.tankCapacity;
            set => SetProperty(ref this.tankCapacity, value);
        }

        /// <summary>
        /// Example: Range 450 with DistanceUnit "km" gives "450 km"; no Range gives null. A change
        /// of DistanceUnit alone does not raise this property.
        /// </summary>
        [JsonIgnore]
        public string RangeDisplayText
        {
            get
            {
                if (!Range.HasValue)
                {
                    return null;
                }
                
                return $"{Range.Value} {DistanceUnit}";
            }
        }

        /// <summary>
        /// Stores only the file name: "C:\icons\truck.png" becomes "truck.png", and empty becomes
        /// null. It clears the cached bitmap and raises IconPath, but not IconSource.
        /// </summary>
        public string Icon
        {
            get => this.icon;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.SetProperty(ref this.icon, null);
                }
                else
                {
                    this.SetProperty(ref this.icon, Path.GetFileName(value));
                }
                
                this.iconSource = null;
                OnPropertyChanged(nameof(IconPath));
            }
        }

        /// <summary>
        /// Get combines the garage icons folder with the file name, or gives null without an icon.
        /// Set goes through Icon, which strips the directory, and then raises IconSource.
        /// </summary>
        [JsonIgnore]
        public string IconPath
        {
            get
            {
                if (string.IsNullOrEmpty(this.Icon))
                {
                    return null;
                }
                return Path.Combine(PathHelper.GetGarageIconsFolder(), Path.GetFileName(this.Icon));
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.Icon = null;
                }
                else
                {
                    this.Icon = Path.GetFileName(value);    
                }
                
                this.OnPropertyChanged(nameof(IconSource));
            }
        }

        public BitmapSource IconSource
        {
            get
            {
                // Loaded once and cached. Later reads return the cached bitmap until the icon
                // changes.
                if (iconSource == null)
                {
                    // IconPath is null when no icon is set, and that null is passed on as is.
                    this.iconSource = IconHelper.GetIconSource(this.IconPath);
                }

                return this.iconSource;
            }
        }

        /// <summary>
        /// Created on first read, so it never returns null. The name list is serialized, but not
        /// the gallery built from it.
        /// </summary>
        public ObservableCollection<string> Pictures
        {
            get
            {
                if (this.pictures == null)
                {
                    this.pictures = new ObservableCollection<string>();
                }

                return this.pictures;
            }
        }

        [JsonIgnore]
        public RoutingProfileViewModel DefaultRoutingProfile
        {
            get => this.defaultRoutingProfile;
            set
            {
                SetProperty(ref this.defaultRoutingProfile, value);
                // Keeps the persisted GUID equal to the object's GUID; a null profile clears it.
                this.DefaultRoutingProfileGUID = defaultRoutingProfile?.GUID;
            }
        }

        /// <summary>
        /// Setting this directly does not look up the object. CopyTo does that lookup after
        /// assigning it.
        /// </summary>
        public string DefaultRoutingProfileGUID
        {
            get => this.defaultRoutingProfileGUID;
            set => SetProperty(ref this.defaultRoutingProfileGUID, value);
        }

        /// <summary>
        /// Overwrites an existing instance in place. Localized names and SortingId are not copied,
        /// and the routing profile is resolved by GUID rather than copied as an object.
        /// </summary>
        public void CopyTo(VehicleViewModel other)
        {
            other.GUID=this.GUID;
            other.VehicleType= this.VehicleType;
            other.Icon= this.Icon;
            other.DisplayName= this.DisplayName;
            other.Model= this.Model;
            other.Brand= this.Brand;
            other.Axles= this.Axles;
            other.DimensionUnit= this.DimensionUnit;
            other.DistanceUnit= this.DistanceUnit;
            other.FuelConsumption= this.FuelConsumption;
            other.FuelType= this.FuelType;
            other.FuelUnit= this.FuelUnit;
            other.HazardousMaterials= this.HazardousMaterials;
            other.HazardousPermits= this.HazardousPermits;
            other.Height= this.Height;
            other.Width= this.Width;
            other.Weight= this.Weight;
            other.Length= this.Length;
            other.Semi= this.Semi;
            other.TankCapacity= this.TankCapacity;
            other.Trailers= this.Trailers;
            other.WeightUnit= this.WeightUnit;
            other.Range= this.Range;
            other.LicenseNumber= this.LicenseNumber;
            other.MaxGradient= this.MaxGradient;
            other.MinTurnRadius= this.MinTurnRadius;
            // Pictures and gallery are both cleared first, because RefreshGallery does nothing for
            // an empty list. Otherwise a source without pictures would leave the target's old
            // images in place.
            other.Pictures.Clear();
            
            other.Gallery.Clear();

            // Reads the field, so a source whose list was never created is not forced to build
            // one.
            if (pictures != null && pictures.Any())
            {
                foreach (var picture in this.Pictures)
                {
                    other.Pictures.Add(picture);
                }
            }
            
            other.RefreshGallery();

            // The GUID is assigned before the lookup because the lookup below reads it from the
            // target.
            other.DefaultRoutingProfileGUID = this.DefaultRoutingProfileGUID;

            if (!string.IsNullOrEmpty(other.DefaultRoutingProfileGUID))
            {
                var routingProfilesViewModel = MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel
                    .RoutingProfiles;
                
                // If no profile has that GUID, the result is null, and the DefaultRoutingProfile
                // setter then sets the GUID to null as well. Example: GUID "a" with no matching
                // profile ends with both values null.
                other.DefaultRoutingProfile = routingProfilesViewModel.FirstOrDefault(p =>
                    p.GUID == other.DefaultRoutingProfileGUID);
            }
            else
            {
                other.DefaultRoutingProfile = null;
            }
        }

        public override string ToString()
        {
            // A null VehicleType leaves an empty middle part, for example "Van -  - g".
            return $"{this.DisplayName} - {this.VehicleType?.Type} - {this.GUID}";
        }
    }
}
