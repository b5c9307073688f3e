/*
 * Describes the application's selectable interface languages and converts the saved language
 * setting into other forms: a map starting point, language codes for several map and translation
 * services, and an English language name. Each language is a UiCulture object holding a display
 * name, a code and a flag icon loaded from the application folder. Most static helpers read
 * Properties.Settings.Default.CurrentUICulture on every call, so they follow a changed setting
 * straight away. The DeepL helpers are the exception: they take the code as an argument.
 */
using Microsoft.Maps.MapControl.WPF;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DorsaTia.Models
{
    public class UiCulture
    {
        public const string ISOCode_EnglishUS = "en-US";
        public const string ISOCode_English = "en-EN";
        public const string ISOCode_German = "de-DE";
        public const string ISOCode_Italian = "it-IT";
        public const string ISOCode_French = "fr-FR";
        public const string ISOCode_Spanish = "es-ES";
        public const string ISOCode_Dutch = "nl-NL";
        public const string ISOCode_Portuguese = "pt-PT";
        public const string ISOCode_Chinese = "zh-CN";
        public const string ISOCode_Russian = "ru-RU";
        public const string ISOCode_Japan = "ja-JP";
        public const string ISOCode_Romanian = "ro-RO";

        /// <summary>
        /// The expression body builds a new Location on every read, so a caller that changes the
        /// returned object leaves later reads unaffected. The same holds for the other Center
        /// properties.
        /// </summary>
        public static Location CenterOfUSA_1918 => new(39.833333, -98.583333);

        public static Location CenterOfGreatBritain => new(52.567906, -1.464667);

        public static Location CenterOfFrance => new(46.539722, 2.430278);
        public static Location CenterOfItaly => new(41.883333, 12.483333);

        public static Location CenterOfSpain => new(40.4169, -3.7036);

        public static Location CenterOfGermany => new(51.163361, 10.447683);

        public static Location CenterOfTheNetherlands => new(52.10092, 5.6462869);
        public static Location CenterOfPortugal => new(40.671751, -8.134188);

        public static Location CenterOfChina => new(31.724801, 109.589234);
        public static Location CenterOfRussia => new(55.753902, 37.620792);
        public static Location CenterOfJapan => new(36.490556, 139.008056);
        public static Location CenterOfRomania => new(46, 25);

        /// <summary>
        /// Stays null until SupportedCultures is first read, then holds the shared list.
        /// </summary>
        private static List<UiCulture> supportedCultures;

        /// <summary>
        /// Built on first read, in this order: US English first, then the other eleven codes.
        /// CurrentCulture relies on that first position for its fallback. UiCulture_Undefined,
        /// UiCulture_All and DefaultCulture are not in the list.
        /// </summary>
        public static List<UiCulture> SupportedCultures
        {
            get
            {
                if (supportedCultures == null)
                {
                    // The instances listed here are the ones created by the static initializers
                    // below. Every read therefore returns the same objects.
                    _ = supportedCultures = new List<UiCulture>
                    {
                        UiCulture_EnglishUS,
                        UiCulture_English,
                        UiCulture_German,
                        UiCulture_Italian,
                        UiCulture_French,
                        UiCulture_Spanish,
                        UiCulture_Dutch,
                        UiCulture_Portuguese,
                        UiCulture_Chinese,
                        UiCulture_Russian,
                        UiCulture_Japan,
                        UiCulture_Romanian
                    };
                }
                return supportedCultures;
            }
        }

        public static UiCulture CurrentCulture
        {
            get
            {
                // Matches the stored setting against ISOCode with an exact, case-sensitive string
                // comparison. A code stored as "de-de" would not match "de-DE".
                UiCulture culture = SupportedCultures.FirstOrDefault(c => c.ISOCode == Properties.Settings.Default.CurrentUICulture);

                // An unknown or unset code falls back to the first list entry,
                // UiCulture_EnglishUS. DefaultCulture is not used here.
                return culture != null ? culture : SupportedCultures.First();
            }
        }

        /// <summary>
        /// Chooses the map start point from the stored code. A code outside the twelve constants
        /// falls to CenterOfGermany, so an unknown setting gives German coordinates even though
        /// CurrentCulture would report US English.
        /// </summary>
        public static Location DefaultLocation => Properties.Settings.Default.CurrentUICulture switch
        {
            ISOCode_EnglishUS => CenterOfUSA_1918,
            ISOCode_English => CenterOfGreatBritain,
            ISOCode_German => CenterOfGermany,
            ISOCode_Italian => CenterOfItaly,
            ISOCode_French => CenterOfFrance,
            ISOCode_Spanish => CenterOfSpain,
            ISOCode_Dutch => CenterOfTheNetherlands,
            ISOCode_Portuguese => CenterOfPortugal,
            ISOCode_Chinese => CenterOfChina,
            ISOCode_Russian => CenterOfRussia,
            ISOCode_Japan => CenterOfJapan,
            ISOCode_Romanian => CenterOfRomania,
            _ => CenterOfGermany
        };

        public string DisplayName { get; }
        public string ISOCode { get; }
        public string IconFilename { get; }

        /// <summary>
        /// Newtonsoft.Json skips the image, so serialized output holds only the three strings. The
        /// icon can be rebuilt from IconFilename.
        /// </summary>
        [JsonIgnoreAttribute]
        public ImageSource ImageSource { get; }

        /// <summary>
        /// Creating an instance also loads its icon. For every static instance below, this happens
        /// during type initialization.
        /// </summary>
        public UiCulture(string displayName, string isoCode, string iconFilename)
        {
            DisplayName = displayName;
            ISOCode = isoCode;
            IconFilename = iconFilename;
            // Resolves the relative icon path against the executable's folder rather than the
            // working directory. For example, "Assets\\de-DE.png" becomes
            // "<base>\\Assets\\de-DE.png", which the absolute Uri treats as a file URI.
            string uri = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, iconFilename);
            ImageSource = new BitmapImage(new System.Uri(uri));
        }

        /// <summary>
        /// Each CultureInfo is created once by its initializer and shared by every reader.
        /// </summary>
        public static CultureInfo EnglishUS { get; } = new CultureInfo("en-US");
        public static CultureInfo English { get; } = new CultureInfo("en-EN");
        public static CultureInfo German { get; } = new CultureInfo("de-DE");
        public static CultureInfo Italian { get; } = new CultureInfo("it-IT");
        public static CultureInfo French { get; } = new CultureInfo("fr-FR");
        public static CultureInfo Spanish { get; } = new CultureInfo("es-ES");
        public static CultureInfo Dutch { get; } = new CultureInfo("nl-NL");
        public static CultureInfo Portuguese { get; } = new CultureInfo("pt-PT");
        public static CultureInfo Chinese { get; } = new CultureInfo("zh-CN");
        public static CultureInfo Russian { get; } = new CultureInfo("ru-RU");
        public static CultureInfo Japan { get; } = new CultureInfo("ja-JP");
        public static CultureInfo Romania { get; } = new CultureInfo("ro-RO");

        /// <summary>
        /// The Undefined and All entries share one placeholder icon and take their display names
        /// from the resource file, so those names follow the resource language in effect when the
        /// type initializes.
        /// </summary>
        public static UiCulture UiCulture_Undefined { get; } = new UiCulture(Properties.Resources.Text_UndefinedLanguage, "", "Assets\\Undefined-Culture.png");
        public static UiCulture UiCulture_All { get; } = new UiCulture(Properties.Resources.Text_AllLanguages, "", "Assets\\Undefined-Culture.png");
        public static UiCulture UiCulture_EnglishUS { get; } = new UiCulture("English (United States)", "en-US", "Assets\\en-US.png");
        public static UiCulture UiCulture_English { get; } = new UiCulture("English", "en-EN", "Assets\\en-GB.png");
        public static UiCulture UiCulture_French { get; } = new UiCulture("Français", "fr-FR", "Assets\\fr-FR.png");
        public static UiCulture UiCulture_German { get; } = new UiCulture("Deutsch", "de-DE", "Assets\\de-DE.png");
        public static UiCulture UiCulture_Spanish { get; } = new UiCulture("Español", "es-ES", "Assets\\es-ES.png");
        public static UiCulture UiCulture_Italian { get; } = new UiCulture("Italiano", "it-IT", "Assets\\it-IT.png");
        public static UiCulture UiCulture_Dutch { get; } = new UiCulture("Dutch", "nl-NL", "Assets\\nl-NL.png");
        public static UiCulture UiCulture_Portuguese { get; } = new UiCulture("Portuguese", "pt-PT", "Assets\\pt-PT.png");
        public static UiCulture UiCulture_Chinese { get; } = new UiCulture("Chinese", "zh-CN", "Assets\\zh-CN.png");
        public static UiCulture UiCulture_Russian { get; } = new UiCulture("Russian", "ru-RU", "Assets\\ru-RU.png");
        public static UiCulture UiCulture_Japan { get; } = new UiCulture("Japanese", "ja-JP", "Assets\\ja-JP.png");
        public static UiCulture UiCulture_Romanian { get; } = new UiCulture("Romanian", "ro-RO", "Assets\\ro-RO.png");

        public static CultureInfo DefaultCultureInfo { get; } = new CultureInfo("en-EN");
        /// <summary>
        /// A separate object with the same values as UiCulture_English. UiCulture does not override
        /// Equals here, so comparing the two uses references and finds them different; compare
        /// ISOCode instead.
        /// </summary>
        public static UiCulture DefaultCulture { get; } = new UiCulture("English", "en-EN", "Assets\\en-GB.png");

        /// <summary>
        /// Returns the code passed to the map control. For example, "zh-CN" becomes "zh-Hans" and
        /// "en-EN" becomes "en-GB". Any unknown setting yields "en-US".
        /// </summary>
        public static string GetBingMapsCulture() => Properties.Settings.Default.CurrentUICulture switch
        {
            ISOCode_EnglishUS => ISOCode_EnglishUS,
            ISOCode_English => "en-GB",
            ISOCode_German => "de",
            ISOCode_Italian => "it",
            ISOCode_French => "fr",
            ISOCode_Spanish => "es",
            ISOCode_Dutch => "nl",
            ISOCode_Portuguese => ISOCode_Portuguese,
            ISOCode_Chinese => "zh-Hans",
            ISOCode_Russian => "ru",
            ISOCode_Japan => "ja",
            ISOCode_Romanian => "ro",
            _ => ISOCode_EnglishUS
        };

        /// <summary>
        /// Two-letter codes for the TomTom service. Japanese and Romanian have no entry of their
        /// own and return "en", as does any unknown code. Chinese maps to "cn", not "zh".
        /// </summary>
        public static string GetTomTomCulture() => Properties.Settings.Default.CurrentUICulture switch
        {
            ISOCode_EnglishUS => "en",
            ISOCode_English => "en",
            ISOCode_German => "de",
            ISOCode_Italian => "it",
            ISOCode_French => "fr",
            ISOCode_Spanish => "es",
            ISOCode_Dutch => "nl",
            ISOCode_Portuguese => "pt",
            ISOCode_Chinese => "cn",
            ISOCode_Russian => "ru",
            ISOCode_Japan => "en",
            ISOCode_Romanian => "en",
            _ => "en"
        };

        /// <summary>
        /// Two-letter codes for the HERE service. All twelve languages map to their own language,
        /// and only unknown codes fall back to "en".
        /// </summary>
        public static string GetHERECulture() => Properties.Settings.Default.CurrentUICulture switch
        {
            ISOCode_EnglishUS => "en",
            ISOCode_English => "en",
            ISOCode_German => "de",
            ISOCode_Italian => "it",
            ISOCode_French => "fr",
            ISOCode_Spanish => "es",
            ISOCode_Dutch => "nl",
            ISOCode_Portuguese => "pt",
            ISOCode_Chinese => "zh",
            ISOCode_Russian => "ru",
            ISOCode_Japan => "ja",
            ISOCode_Romanian => "ro",
            _ => "en"
        };

        /// <summary>
        /// Gives the language's name in English whatever DisplayName holds. For example, "de-DE"
        /// gives "German" while DisplayName is "Deutsch". Both English codes return "English", and
        /// an unknown code returns "en".
        /// </summary>
        public string DisplayNameEnglish
        {
            get
            {
                switch (ISOCode)
                {
                    case ISOCode_EnglishUS:
                        return "English";
                    case ISOCode_English:
                        return "English";
                    case ISOCode_German:
                        return "German";
                    case ISOCode_Italian:
                        return "Italian";
                    case ISOCode_French:
                        return "French";
                    case ISOCode_Spanish:
                        return "Spanish";
                    case ISOCode_Dutch:
                        return "Dutch";
                    case ISOCode_Portuguese:
                        return "Portuguese";
                    case ISOCode_Chinese:
                        return "Chinese";
                    case ISOCode_Russian:
                        return "Russian";
                    case ISOCode_Japan:
                        return "Japan";
                    case ISOCode_Romanian:
                        return "Romanian";
                    default:
                        return "en";
                }
            }
        }

        // DEEPL
        public static string GetDeeplCultureSource(string culture) => culture switch
        {
            ISOCode_EnglishUS => "EN",
            ISOCode_English => "EN",
            ISOCode_German => "DE",
            ISOCode_Italian => "IT",
            ISOCode_French => "FR",
            ISOCode_Spanish => "ES",
            ISOCode_Dutch => "NL",
            ISOCode_Portuguese => "PT",
            ISOCode_Chinese => "ZH",
            ISOCode_Russian => "RU",
            ISOCode_Japan => "JA",
            ISOCode_Romanian => "RO",
            _ => "EN"
        };

        /// <summary>
        /// Target codes carry regional variants that the source codes above omit. "en-US" gives
        /// "EN-US", "en-EN" gives "EN-GB" and "pt-PT" gives "PT-PT". Unknown codes give "EN-GB"
        /// here, while the source mapping gives "EN".
        /// </summary>
        public static string GetDeeplCultureTarget(string culture) => culture switch
        {
            ISOCode_EnglishUS => "EN-US",
            ISOCode_English => "EN-GB",
            ISOCode_German => "DE",
            ISOCode_Italian => "IT",
            ISOCode_French => "FR",
            ISOCode_Spanish => "ES",
            ISOCode_Dutch => "NL",
            ISOCode_Portuguese => "PT-PT",
            ISOCode_Chinese => "ZH",
            ISOCode_Russian => "RU",
            ISOCode_Japan => "JA",
            ISOCode_Romanian => "RO",
            _ => "EN-GB"
        };
    }
}
