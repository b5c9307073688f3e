/*
 * Gathers the travel mode choices and helpers around the saved RoutingTravelMode setting.
 * CurrentTravelMode and the IsCurrentTravelMode properties read the stored integer on every
 * access, so they follow a change to the setting at once. Items and ItemsTruck are shared
 * observable dictionaries built on first read, with labels from TravelMode.GetDisplayText. Items
 * offers Car, Walking and AsTheCrowFlies, and ItemsTruck offers only Truck.
 * GetRoutingParameterName maps a mode to the parameter string for a Bing routing request.
 */
using System;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class TravelModesBing
    {
        static ObservableDictionary<TravelModeEnum, string> items = null;
        static ObservableDictionary<TravelModeEnum, string> itemsTruck = null;

        /// <summary>
        /// The cast does not check its input, so an integer with no matching enum member comes back
        /// unchanged.
        /// </summary>
        public static TravelModeEnum CurrentTravelMode
        {
            get
            {
                return (TravelModeEnum)Properties.Settings.Default.RoutingTravelMode;
            }
        }

        public static bool IsCurrentTravelModeDriving
        {
            get
            {
                // Compares the raw setting with the enum's numeric value, so the setting must hold
                // TravelModeEnum numbers for these checks to match.
                return Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Car;
            }
        }

        public static bool IsCurrentTravelModeWalking
        {
            get
            {
                return Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.Walking;
            }
        }

        public static bool IsCurrentTravelModeAsTheCrowFlies
        {
            get
            {
                return Properties.Settings.Default.RoutingTravelMode == (int)TravelModeEnum.AsTheCrowFlies;
            }
        }

        public static ObservableDictionary<TravelModeEnum, string> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableDictionary<TravelModeEnum, string>();
                    items.Add(TravelModeEnum.Car, TravelMode.GetDisplayText(TravelModeEnum.Car));
                    items.Add(TravelModeEnum.Walking, TravelMode.GetDisplayText(TravelModeEnum.Walking));
                    items.Add(TravelModeEnum.AsTheCrowFlies, TravelMode.GetDisplayText(TravelModeEnum.AsTheCrowFlies));
                }

                return items;
            }
        }

        public static ObservableDictionary<TravelModeEnum, string> ItemsTruck
        {
            get
            {
                if (itemsTruck == null)
                {
                    itemsTruck = new ObservableDictionary<TravelModeEnum, string>();
                    itemsTruck.Add(TravelModeEnum.Truck, TravelMode.GetDisplayText(TravelModeEnum.Truck));
                }

                return itemsTruck;
            }
        }


        /// <summary>
        /// Returns the Bing routing api parameter name for the given TravelModeEnum.
        /// </summary>
        /// <param name="travelModeEnum"></param>
        /// <returns></returns>
        public static string GetRoutingParameterName(TravelModeEnum travelModeEnum)
        {
            // Car and Scooter map to driving, and Bicycle and Walking map to walking; e.g. Bicycle
            // returns walking.
            switch (travelModeEnum)
            {
                case TravelModeEnum.Car: return "driving";
                case TravelModeEnum.Scooter: return "driving";
                case TravelModeEnum.Bicycle: return "walking";
                case TravelModeEnum.Walking: return "walking";
            }

            // Any mode without a case, including Truck and AsTheCrowFlies, throws
            // NotSupportedException with the mode named in the message.
            throw new NotSupportedException($"TravelModeEnum: {travelModeEnum}");
        }
    }
}
