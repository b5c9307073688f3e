using System;
using System.Collections.Generic;

namespace DorsaTia.TdmFormat
{
    /// <summary>
    /// The canonical symbol names and their counterparts in TD 8.x, Trip Planner Manager (TDM) and
    /// TD 9.x/10.x (TDP). One key here is the same place in every product, so a stop tagged Fuel
    /// means Fuel in all of them.
    ///
    /// The primary table gives each key its name in every application. A second table of aliases
    /// only widens what is recognised on the way in, so a mistake there can never change what a
    /// symbol is called when written.
    /// </summary>
    public static class TdmSymbolCatalog
    {
        /// <summary>The key answered for a native name that no row recognises.</summary>
        public const string KeyOther = "Other";

        /// <summary>One row: the family symbol, its name in each application, and where TDM draws it from.</summary>
        static Entry Map(string key, string td8, string tdm, int tdmGlyph, string tdp)
        {
            // A glyph of 0 means TDM has no font character for the symbol; ToTdmGlyph answers null
            // for it rather than 0.
            return new Entry(key, td8, tdm, tdmGlyph, tdp);
        }

        /// <summary>
        /// The same family icon under a second name. ToTd8 and ToTdm always answer with the primary;
        /// the extra names change only what FromTd8 and FromTdm recognise on the way in, so
        /// everything DorsaTia writes keeps the primary names.
        ///
        /// Most of the TDM aliases are German spellings.
        /// </summary>
        static Entry Alias(string key, string td8, string tdm, string tdp)
        {
            // Aliases always carry glyph 0, and To never consults this table, so an alias can add
            // a spelling that is read but never one that is written.
            return new Entry(key, td8, tdm, 0, tdp);
        }

        /// <summary>
        /// Order matters: From scans this table before Aliases and takes the first row whose native
        /// name matches, so a native name listed twice resolves to the earlier key, and FindByKey
        /// likewise answers the first row carrying a key.
        /// </summary>
        static readonly Entry[] Canonical = new Entry[]
        {
            // Places to stop
            Map ("Fuel",             "gas-station-white.png",     "Fuel",         0xE546, "Fuel.png"),
            Map ("ChargingStation",  "ev-station-white.png",      "ChargingStation", 0xE56D, null),
            Map ("Parking",          "Parking-White.png",         "Parking",      0xE54F, "Parking.png"),
            Map ("ParkingPitch",     "Parking.png",               null,              0,   null),
            Map ("RvPark",           "RV.png",                    null,              0,   "RV Park.png"),
            Map ("SpeedCamera",      "speed-camera.png",          null,              0,   null),
            Map ("Garage",           null,                        "Garage",       0xE869, "Repair.png"),
            Map ("Food",             "Restaurant.png",            "Food",         0xE56C, "Food.png"),
            Map ("Coffee",           null,                        "Coffee",       0xE541, "Coffee.png"),
            Map ("FastFood",         null,                        "FastFood",     0xEACA, null),
            Map ("Bar",              null,                        "Bar",          0xE540, null),
            Map ("Bakery",           null,                        "Bakery",       0xEA53, null),
            Map ("Hotel",            "Hotel.png",                 "Hotel",        0xE53A, "Hotel.png"),
            Map ("Accommodation",    "Accommodation.png",         null,              0,   null),
            Map ("Camping",          "Camping-White.png",         "Camping",      0xE40B, "Camp.png"),
            Map ("Shopping",         "Shopping-Cart.png",         "Shopping",     0xE8CC, "Shop.png"),
            Map ("Store",            null,                        null,              0,   "Store.png"),
            Map ("Bank",             "Bank.png",                  "ATM",          0xE53C, "Bank.png"),
            Map ("Hospital",         null,                        "Hospital",     0xE548, "Hospital.png"),
            Map ("Doctor",           null,                        "Doctor",       0xF109, null),
            Map ("Pharmacy",         null,                        "Pharmacy",     0xE54C, "Pharmacy.png"),
            Map ("Photo",            "Photo.png",                 "Photo",        0xE412, "Scenic.png"),
            Map ("Museum",           null,                        "Museum",       0xE543, "Museum.png"),
            Map ("Attraction",       "Tourist-Attraction.png",    "Attraction",   0xE85E, null),
            Map ("TrainStation",     null,                        "TrainStation", 0xE570, null),
            Map ("BusStation",       null,                        "BusStation",   0xE530, null),
            Map ("Airport",          null,                        "Airport",      0xE539, "Airport.png"),
            Map ("Transportation",   "Transportation.png",        null,              0,   null),
            Map ("Ferry",            null,                        null,              0,   "Ferry.png"),
            Map ("Toll",             null,                        null,              0,   "Toll.png"),
            Map ("Crossing",         null,                        null,              0,   "Crossing.png"),
            Map ("Anchor",           null,                        null,              0,   "Anchor.png"),
            Map ("Pass",             null,                        "Pass",         0xE564, null),
            Map ("Summit",           null,                        null,              0,   "Summit.png"),
            Map ("Cave",             null,                        null,              0,   "Cave.png"),
            Map ("Dam",              null,                        null,              0,   "Dam.png"),
            Map ("Park",             null,                        null,              0,   "Park.png"),
            Map ("Water",            null,                        null,              0,   "Water.png"),
            Map ("Swim",             null,                        null,              0,   "Swim.png"),
            Map ("Fishing",          null,                        null,              0,   "Fishing.png"),
            Map ("OffRoad",          null,                        null,              0,   "Off Road.png"),
            Map ("Picnic",           null,                        null,              0,   "Picnic.png"),

            // Between stops
            Map ("ScenicRoad",       "Kurviger.png",              null,              0,   null),
            Map ("WindingRoad",      "Winding-Road.png",          null,              0,   null),
            Map ("SuperCurvyRoad",   "Superwinding-Road.png",     null,              0,   null),
            Map ("Contact",          "Contact-2.png",             null,              0,   null),
            Map ("UserDefined",      "User-Defined.png",          null,              0,   null),
            Map ("Allanex",         "ALLANEX.png",              null,              0,   null),
            Map ("Bikermeet",        null,                        "Bikertreff",   0xE9F9, null),
            Map ("GoogleMaps",       "Google Maps.png",           null,              0,   null),
            Map ("GoogleStreetview", "Google Streetview.png",     null,              0,   null),
            Map ("BingMaps",         "Bing Maps.png",             null,              0,   null),

            // Trip Planner's collection
            Map ("Home",             null,                        null,              0,   "Home.png"),
            Map ("Church",           null,                        null,              0,   "Church.png"),
            Map ("Cemetery",         null,                        null,              0,   "Cementary.png"),
            Map ("Military",         null,                        null,              0,   "Military.png"),
            Map ("FunPark",          null,                        null,              0,   "Fun Park.png"),
            Map ("WC",               null,                        "WC",           0xE63D, "WC.png"),
            Map ("Police",           null,                        "Police",       0xE54B, "Police.png"),
            Map ("Info",             null,                        null,              0,   "Info.png"),
            Map ("Phone",            null,                        null,              0,   "Phone.png"),
            Map ("Danger",           null,                        null,              0,   "Danger.png"),
            Map ("Restricted",       null,                        null,              0,   "Restricted.png"),
            Map ("FlagBlue",         null,                        null,              0,   "Blue Flag.png"),
            Map ("FlagGreen",        null,                        null,              0,   "Green Flag.png"),
            Map ("FlagRed",          null,                        null,              0,   "Red Flag.png"),
            Map ("StartEnd",         null,                        null,              0,   "Start End.png")
        };

        /// <summary>
        /// Every alias key must also appear in Canonical; ToTd8, ToTdm, ToTdp and IsKnown look only
        /// there, so an alias whose key has no primary row is read in but can never be written back
        /// out.
        /// </summary>
        static readonly Entry[] Aliases = new Entry[]
        {
            Alias ("Contact",    "Contact.png",    null,     null),
            Alias ("Fuel",       null,             "Tankstelle", null),
            Alias ("Parking",    null,             "Parkplatz",  null),
            Alias ("Camping",    null,             "Campingplatz", null),
            Alias ("Bakery",     null,             "B" + (char) 0xE4 + "ckerei", null),
            Alias ("Bank",       null,             "Bank",     null),
            Alias ("Hospital",   null,             "Krankenhaus", null),
            Alias ("Pharmacy",   null,             "Apotheke", null),
            Alias ("Police",     null,             "Polizei",  null),
            Alias ("Garage",     null,             "Werkstatt", null),
            Alias ("TrainStation", null,           "Bahnhof",  null),
            Alias ("BusStation", null,             "Bushaltestelle", null),
            Alias ("Airport",    null,             "Flughafen", null),
            Alias ("Pass",       null,             "Bergpass", null),
            Alias ("Photo",      null,             "Foto",     null),
            Alias ("Cemetery",   null, null,        "Cemetery"),
            Alias ("StartEnd",   null, null,        "Start/End"),
            Alias ("RvPark",     null, null,        "RV Park"),
            Alias ("FunPark",    null, null,        "Fun Park"),
            Alias ("OffRoad",    null, null,        "Off Road"),
            Alias ("FlagBlue",   null, null,        "Blue Flag"),
            Alias ("FlagGreen",  null, null,        "Green Flag"),
            Alias ("FlagRed",    null, null,        "Red Flag")
        };

        /// <summary>
        /// Any of Td8, Tdm and Tdp may be null, meaning that application has no such symbol; To
        /// turns both null and empty into null.
        /// </summary>
        sealed class Entry
        {
            public readonly string Key;
            public readonly string Td8;
            public readonly string Tdm;
            public readonly int TdmGlyph;
            public readonly string Tdp;

            public Entry (string key, string td8, string tdm, int tdmGlyph, string tdp)
            {
                Key = key;
                Td8 = td8;
                Tdm = tdm;
                TdmGlyph = tdmGlyph;
                Tdp = tdp;
            }
        }

        // ======================================================== conversions

        /// <summary>Stop and marker symbol names the way TD 8.x spells them, or null.</summary>
        public static string FromTd8 (string iconFileName)
        {
            // Null, empty or whitespace-only input answers null; a name no row knows answers
            // KeyOther rather than null.
            return From (iconFileName, "TD8");
        }

        /// <summary>Stop symbol names the way Trip Planner Manager spells them, or null.</summary>
        public static string FromTdm (string symbolName)
        {
            return From (symbolName, "TDM");
        }

        /// <summary>TD 9.x and 10.x's own icon file names likewise, so a file from any of the three
        /// programs reads back to the icon it named.</summary>
        public static string FromTdp (string iconFileName)
        {
            return From (iconFileName, "TDP");
        }

        /// <summary>TD 8.x's icon file name, or null when the icon has no equivalent there.</summary>
        public static string ToTd8 (string symbolKey)
        {
            return To (symbolKey, "TD8");
        }

        /// <summary>TDM's symbol name, or null for an icon it cannot draw.</summary>
        public static string ToTdm (string symbolKey)
        {
            return To (symbolKey, "TDM");
        }

        /// <summary>TD 9.x and 10.x's own icon file name, or null when their collection has no such icon.</summary>
        public static string ToTdp (string symbolKey)
        {
            return To (symbolKey, "TDP");
        }

        /// <summary>TDM's font glyph code for a symbol, when its font has one behind the character.</summary>
        public static int? ToTdmGlyph (string symbolKey)
        {
            Entry e = FindByKey (symbolKey);
            if (e == null || e.TdmGlyph == 0)
            {
                return null;
            }
            return e.TdmGlyph;
        }

        public static bool IsKnown (string symbolKey)
        {
            return FindByKey (symbolKey) != null;
        }

        /// <summary>True when the symbol has both a TDM and a TD 9.x/10.x counterpart.</summary>
        public static bool IsUniversal (string symbolKey)
        {
            Entry e = FindByKey (symbolKey);
            if (e == null)
            {
                return false;
            }
            // A TDM glyph alone counts as a TDM counterpart even when the row has no TDM name.
            bool tdm = !string.IsNullOrEmpty (e.Tdm) || e.TdmGlyph != 0;
            bool tdp = !string.IsNullOrEmpty (e.Tdp);
            return tdm && tdp;
        }

        static string From (string nativeName, string app)
        {
            // Names are trimmed and matched case-insensitively, so " fuel.png " reads the same as
            // "Fuel.png".
            string clean = TdmXml.Clean (nativeName);
            if (clean == null)
            {
                return null;
            }
            Entry e = FindIn (Canonical, clean, app);
            if (e == null)
            {
                e = FindIn (Aliases, clean, app);
            }
            // Distinguishes "no name given" (null, returned above) from "a name nobody recognises"
            // (KeyOther).
            return e == null ? KeyOther : e.Key;
        }

        static string To (string symbolKey, string app)
        {
            Entry e = FindByKey (symbolKey);
            if (e == null)
            {
                return null;
            }
            string native = Native (e, app);
            // Empty is folded into null so callers test only for null.
            return string.IsNullOrEmpty (native) ? null : native;
        }

        /// <summary>Matched case-insensitively against the primary table's keys.</summary>
        static Entry FindByKey (string symbolKey)
        {
            string clean = TdmXml.Clean (symbolKey);
            if (clean == null)
            {
                return null;
            }
            for (int i = 0; i < Canonical.Length; i++)
            {
                // OrdinalIgnoreCase keeps the match culture-independent, so "fuel" finds Fuel
                // under any current culture.
                if (string.Equals (Canonical[i].Key, clean, StringComparison.OrdinalIgnoreCase))
                {
                    return Canonical[i];
                }
            }
            return null;
        }

        static Entry FindIn (Entry[] entries, string name, string app)
        {
            for (int i = 0; i < entries.Length; i++)
            {
                string native = Native (entries[i], app);
                // An application name other than TD8, TDM or TDP makes Native null for every row,
                // so From then answers KeyOther.
                if (native != null && string.Equals (native, name, StringComparison.OrdinalIgnoreCase))
                {
                    return entries[i];
                }
            }
            return null;
        }

        static string Native (Entry entry, string app)
        {
            if (string.Equals (app, "TD8", StringComparison.OrdinalIgnoreCase))
            {
                return entry.Td8;
            }
            if (string.Equals (app, "TDM", StringComparison.OrdinalIgnoreCase))
            {
                return entry.Tdm;
            }
            if (string.Equals (app, "TDP", StringComparison.OrdinalIgnoreCase))
            {
                return entry.Tdp;
            }
            // Unknown application names answer null instead of throwing.
            return null;
        }

        /// <summary>
        /// Returned in table order; a duplicated key would appear twice.
        /// </summary>
        public static IEnumerable<string> KnownKeys ()
        {
            var keys = new List<string> (Canonical.Length);
            for (int i = 0; i < Canonical.Length; i++)
            {
                keys.Add (Canonical[i].Key);
            }
            return keys;
        }

        /// <summary>Every native name any row or alias recognises for the application.</summary>
        public static IEnumerable<string> KnownNativeNames (string app)
        {
            // Duplicates are kept: "Bank" appears once from its primary row and once from its
            // alias for TDM, and "Hotel.png" is listed for both TD8 and TDP under their own app
            // names.
            var names = new List<string> ();
            for (int i = 0; i < Canonical.Length; i++)
            {
                string native = Native (Canonical[i], app);
                if (!string.IsNullOrEmpty (native))
                {
                    names.Add (native);
                }
            }
            for (int i = 0; i < Aliases.Length; i++)
            {
                string native = Native (Aliases[i], app);
                if (!string.IsNullOrEmpty (native))
                {
                    names.Add (native);
                }
            }
            return names;
        }
    }
}
