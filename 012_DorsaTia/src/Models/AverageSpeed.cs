/*
 * Offers two lookup tables for a driving speed picker, one for kilometres per hour and one for
 * miles per hour. In each table the key is the speed value and the value is a localized label.
 * Each table is built once on first access from the Resources strings, then cached in a static
 * field and never rebuilt. The private constructor means only these two properties create
 * instances. GetMinutes and CurrentAverageSpeed read the configured speed from application
 * settings and replace any value outside 0 to 100, exclusive of 0, with Default.
 */
using System;
using DorsaTia.Extensions;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class AverageSpeed : ObservableDictionary<int, string>
    {
        /// <summary>
        /// Serves both as the fallback speed for out-of-range settings and as a key in both tables.
        /// It is 50 in whichever unit the setting uses.
        /// </summary>
        public const int Default = 50;

        /// <summary>
        /// Both caches are null until their property is first read. Nothing here resets them, so
        /// the labels keep the text they had at that first read.
        /// </summary>
        private static AverageSpeed? itemsKilometres;
        private static AverageSpeed? itemsMiles;

        public static AverageSpeed ItemsKilometres
        {
            get
            {
                if (itemsKilometres == null)
                {
                    var lookups = new AverageSpeed();
                    #region Lookup
                    // Key 0 labels automatic calculation. GetMinutes and CurrentAverageSpeed do
                    // not handle it specially: they treat 0 as out of range and use Default
                    // instead.
                    lookups.Add(0, Resources.Text_SpeedCalculateAutomatically);
                    lookups.Add(1, $"1 {Resources.Text_KilometresPerHour} ({Resources.Text_Hiking}: {Resources.Text_ShoppingWithGirlfriend})");
                    lookups.Add(2, $"2 {Resources.Text_KilometresPerHour} ({Resources.Text_Hiking}: {Resources.Text_Slow})");
                    lookups.Add(3, $"3 {Resources.Text_KilometresPerHour} ({Resources.Text_Hiking}: {Resources.Text_Relaxed})");
                    lookups.Add(5, $"5 {Resources.Text_KilometresPerHour} ({Resources.Text_Hiking}: {Resources.Text_Standard})");
                    lookups.Add(6, $"6 {Resources.Text_KilometresPerHour} ({Resources.Text_Hiking}: {Resources.Text_Advanced})");
                    lookups.Add(7, $"7 {Resources.Text_KilometresPerHour} ({Resources.Text_Hiking}: Luis Trenker)");
                    lookups.Add(8, $"8 {Resources.Text_KilometresPerHour} ({Resources.Text_Hiking}: Reinhold Messner)");
                    lookups.Add(9, $"9 {Resources.Text_KilometresPerHour} ({Resources.Text_Hiking}: Usain Bolt)");
                    lookups.Add(10, $"10 {Resources.Text_KilometresPerHour} ({Resources.Text_Bicycle}: {Resources.Text_Relaxed})");
                    lookups.Add(15, $"15 {Resources.Text_KilometresPerHour} ({Resources.Text_Bicycle}: {Resources.Text_Standard})");
                    lookups.Add(20, $"20 {Resources.Text_KilometresPerHour} ({Resources.Text_Bicycle}: {Resources.ComboBoxItem_Fast})");
                    lookups.Add(25, $"25 {Resources.Text_KilometresPerHour} ({Resources.Text_Bicycle}: {Resources.Text_Faster})");
                    lookups.Add(30, $"30 {Resources.Text_KilometresPerHour} ({Resources.Text_Bicycle}: Lars Ulrich)");
                    lookups.Add(35, $"35 {Resources.Text_KilometresPerHour} ({Resources.Text_Bicycle}: Lance Armstrong)");
                    lookups.Add(45, $"45 {Resources.Text_KilometresPerHour} ({Resources.Text_Motorbike}: Peter Fonda)");
                    lookups.Add(Default, $"50 {Resources.Text_KilometresPerHour} ({Resources.Text_Motorbike}: John Doe)");
                    lookups.Add(55, $"55 {Resources.Text_KilometresPerHour} ({Resources.Text_Motorbike}: Ben Quick)");
                    lookups.Add(60, $"60 {Resources.Text_KilometresPerHour} ({Resources.Text_Motorbike}: Rocky Rhodes)");
                    lookups.Add(65, $"65 {Resources.Text_KilometresPerHour} ({Resources.Text_Motorbike}: Steve McQueen)");
                    lookups.Add(70, $"70 {Resources.Text_KilometresPerHour} ({Resources.Text_Motorbike}: Sonny Crockett)");
                    lookups.Add(75, $"75 {Resources.Text_KilometresPerHour} ({Resources.Text_Motorbike}: Paul Walker)");
                    lookups.Add(80, $"80 {Resources.Text_KilometresPerHour} ({Resources.Text_Motorbike}: Evel Knievel)");
                    lookups.Add(85, $"85 {Resources.Text_KilometresPerHour} ({Resources.Text_GrandPrix}: James Bond)");
                    lookups.Add(90, $"90 {Resources.Text_KilometresPerHour} ({Resources.Text_GrandPrix}: Walter Röhrl)");
                    lookups.Add(95, $"95 {Resources.Text_KilometresPerHour} ({Resources.Text_GrandPrix}: Valentino Rossi)");
                    lookups.Add(100, $"100 {Resources.Text_KilometresPerHour} ({Resources.Text_GrandPrix}: Michael Schumacher)");
                    #endregion
                    itemsKilometres = lookups;
                }
                return itemsKilometres;
            }
        }

        public static AverageSpeed ItemsMiles
        {
            get
            {
                if (itemsMiles == null)
                {
                    // The miles table uses its own key set, such as 11, 18 and 28, rather than
                    // converted kilometre values. A stored key therefore only has a label in the
                    // table for the unit it was picked in.
                    var lookups = new AverageSpeed();
                    #region Lookup
                    lookups.Add(0, Resources.Text_SpeedCalculateAutomatically);
                    lookups.Add(1, $"1 {Resources.Text_MilesPerHour} ({Resources.Text_Hiking}: {Resources.Text_ShoppingWithGirlfriend})");
                    lookups.Add(2, $"2 {Resources.Text_MilesPerHour} ({Resources.Text_Hiking}: {Resources.Text_Slow})");
                    lookups.Add(3, $"3 {Resources.Text_MilesPerHour} ({Resources.Text_Hiking}: {Resources.Text_Relaxed})");
                    lookups.Add(5, $"5 {Resources.Text_MilesPerHour} ({Resources.Text_Hiking}: {Resources.Text_Standard})");
                    lookups.Add(6, $"6 {Resources.Text_MilesPerHour} ({Resources.Text_Hiking}: {Resources.Text_Advanced})");
                    lookups.Add(7, $"7 {Resources.Text_MilesPerHour} ({Resources.Text_Hiking}: Luis Trenker)");
                    lookups.Add(8, $"8 {Resources.Text_MilesPerHour} ({Resources.Text_Hiking}: Reinhold Messner)");
                    lookups.Add(9, $"9 {Resources.Text_MilesPerHour} ({Resources.Text_Hiking}: Usain Bolt)");
                    lookups.Add(10, $"10 {Resources.Text_MilesPerHour} ({Resources.Text_Bicycle}: {Resources.Text_Relaxed})");
                    lookups.Add(11, $"11 {Resources.Text_MilesPerHour} ({Resources.Text_Bicycle}: {Resources.Text_Standard})");
                    lookups.Add(12, $"12 {Resources.Text_MilesPerHour} ({Resources.Text_Bicycle}: {Resources.ComboBoxItem_Fast})");
                    lookups.Add(15, $"15 {Resources.Text_MilesPerHour} ({Resources.Text_Bicycle}: {Resources.Text_Faster})");
                    lookups.Add(18, $"18 {Resources.Text_MilesPerHour} ({Resources.Text_Bicycle}: Lars Ulrich)");
                    lookups.Add(20, $"20 {Resources.Text_MilesPerHour} ({Resources.Text_Bicycle}: Lance Armstrong)");
                    lookups.Add(28, $"28 {Resources.Text_MilesPerHour} ({Resources.Text_Motorbike}: Peter Fonda)");
                    lookups.Add(30, $"30 {Resources.Text_MilesPerHour} ({Resources.Text_Motorbike}: John Doe)");
                    lookups.Add(33, $"33 {Resources.Text_MilesPerHour} ({Resources.Text_Motorbike}: Ben Quick)");
                    lookups.Add(35, $"35 {Resources.Text_MilesPerHour} ({Resources.Text_Motorbike}: Rocky Rhodes)");
                    lookups.Add(38, $"38 {Resources.Text_MilesPerHour} ({Resources.Text_Motorbike}: Steve McQueen)");
                    lookups.Add(40, $"40 {Resources.Text_MilesPerHour} ({Resources.Text_Motorbike}: Sonny Crockett)");
                    lookups.Add(45, $"45 {Resources.Text_MilesPerHour} ({Resources.Text_Motorbike}: Paul Walker)");
                    lookups.Add(Default, $"50 {Resources.Text_MilesPerHour} ({Resources.Text_Motorbike}: Evel Knievel)");
                    lookups.Add(55, $"55 {Resources.Text_MilesPerHour} ({Resources.Text_GrandPrix}: James Bond)");
                    lookups.Add(60, $"60 {Resources.Text_MilesPerHour} ({Resources.Text_GrandPrix}: Walter Röhrl)");
                    lookups.Add(65, $"65 {Resources.Text_MilesPerHour} ({Resources.Text_GrandPrix}: Valentino Rossi)");
                    lookups.Add(70, $"70 {Resources.Text_MilesPerHour} ({Resources.Text_GrandPrix}: Michael Schumacher)");
                    #endregion
                    itemsMiles = lookups;
                }
                return itemsMiles;
            }
        }

        private AverageSpeed()
        {
        }

        /// <summary>
        /// The unit is taken from Settings.Default, not from the parameter. The distance is treated
        /// as kilometres, and the result is minutes rounded to two decimals.
        /// </summary>
        public static double GetMinutes(double distance, string averageDrivingSpeedUnit)
        {
            // Out-of-range speeds fall back to Default: for example, a setting of 120 or -5
            // becomes 50.
            double averageDrivingSpeed = Settings.Default.AverageDrivingSpeed;
            if (averageDrivingSpeed <= 0 ||
                averageDrivingSpeed > 100)
            {
                averageDrivingSpeed = Default;
            }
            // A zero distance returns 0 before any division. Negative distances are not caught and
            // produce negative minutes.
            if (distance == 0)
            {
                return 0;
            }
            // Miles?
            if (Settings.Default.AverageDrivingSpeedUnit.ToLowerInvariant().StartsWith("mi"))
            {
                // The distance is in kilometres, so the speed is converted to kilometres per hour,
                // e.g. 16.09 km at 50 is about 16.09 / 80.47 * 60 = 12 minutes.
                return Math.Round(distance / averageDrivingSpeed.MilesToKilometres() * 60, 2);
            }
            // Used whenever the unit setting does not start with "mi" in any letter case,
            // including an empty setting. For example, 25 km at 50 gives 25 / 50 * 60 = 30
            // minutes, and 10 km at 45 gives 13.33.
            return Math.Round(distance / averageDrivingSpeed * 60, 2);
        }

        /// <summary>
        /// Applies the same range fallback as GetMinutes but no unit conversion, so the value is in
        /// whatever unit SpeedUnit reports.
        /// </summary>
        public static double CurrentAverageSpeed
        {
            get
            {
                double averageDrivingSpeed = Settings.Default.AverageDrivingSpeed;
                if (averageDrivingSpeed <= 0 ||
                    averageDrivingSpeed > 100)
                {
                    averageDrivingSpeed = Default;
                }

                return averageDrivingSpeed;
            }
        }

        /// <summary>
        /// Returns the raw settings string unchanged, without the "mi" prefix test that GetMinutes
        /// applies.
        /// </summary>
        public static string SpeedUnit
        {
            get
            {
                return Settings.Default.AverageDrivingSpeedUnit;
            }
        }
    }
}
