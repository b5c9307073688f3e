/*
 * Parses a byte array that starts with the six-byte signature into waypoints, routes, an optional
 * source file name and a count of 'T' records. Lies walks length-prefixed records through the
 * Leser cursor and decodes 'W' records at once. It keeps 'R' records as raw bytes until every
 * waypoint is known, because routes are rebuilt by finding waypoint names inside each route
 * record. For each leg between two route points, LiesAbschnitt looks for a point count whose
 * fixed-size blocks end exactly at the next name. Reading past an end throws
 * ArgumentOutOfRangeException, which each level catches to keep what was read so far or to drop
 * that one record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DorsaTia.Core.Import
{
    /// <summary>
    /// Liest Wegpunkte und Routen aus einer Garmin-GDB-Datei, die mit der
    /// Kennung `MsRcf` beginnt.
    /// </summary>
    public static class GarminGdb
    {
        /// <summary>
        /// Die ersten fünf Bytes einer GDB-Datei, gefolgt von dem nullenden Byte.
        /// </summary>
        public static readonly byte[] Kennung = [(byte)'M', (byte)'s', (byte)'R', (byte)'c', (byte)'f', 0];
        /// <summary>
        /// A signed 32-bit semicircle value is scaled so that 2^31 equals 180 degrees, e.g.
        /// 1073741824 × 180 / 2147483648 = 90.0.
        /// </summary>
        public const double GradJeSemicircle = 180.0 / 2147483648.0;
        /// <summary>
        /// LiesRoutenPunkt skips this many bytes, then VorKoordinateBytes more, before the
        /// coordinates.
        /// </summary>
        public const int UnterklasseBytes = 18;
        /// <summary>
        /// Also used as the width of the 4-byte point count that LiesAbschnitt probes before each
        /// leg.
        /// </summary>
        public const int VorKoordinateBytes = 4;
        /// <summary>
        /// The stride between leg points. LiesBloecke reads only the first 8 bytes of each block.
        /// </summary>
        public const int AbschnittBlockBytes = 103;
        /// <summary>
        /// Höchstens so weit hinter dem Zeiger suchen, bis die Punktzahl
        /// mit der bis zum nächsten Routenpunkt vorhandenen Länge aufgeht.
        /// </summary>
        public const int PunktzahlSuchfenster = 96;
        /// <summary>
        /// Caps point counts in both the route header and each leg. A larger route count yields a
        /// route without points, and a larger leg count skips that candidate.
        /// </summary>
        public const int HoechsteAbschnittsPunkte = 200000;
        /// <summary>
        /// Weiteste Entfernung, auf die zwei im Weg aufeinanderfolgende
        /// Punkte voneinander liegen dürfen.
        /// </summary>
        public const double HoechsterSprungKm = 2.0;
        /// <summary>
        /// Weiteste Entfernung, auf die der letzte Punkt des Wegs vom Ziel liegen darf.
        /// </summary>
        public const double HoechsteEndabweichungKm = 2.0;

        /// <summary>
        /// Erkennt eine GDB-Datei an der Kennung am Anfang.
        /// </summary>
        public static bool IstGdb(ReadOnlySpan<byte> daten) =>
            daten.Length >= Kennung.Length && daten[..Kennung.Length].SequenceEqual(Kennung);

        /// <summary>
        /// Example: -536870912 gives -45.0 degrees.
        /// </summary>
        public static double AusSemicircles(int wert) => wert * GradJeSemicircle;

        /// <summary>
        /// Besides the range check, a point within 1e-9 degrees of (0, 0) is rejected, so zeroed
        /// coordinates count as missing.
        /// </summary>
        public static bool IstBrauchbar(double breite, double laenge) =>
            breite is >= -90 and <= 90 && laenge is >= -180 and <= 180 &&
            !(Math.Abs(breite) < 1e-9 && Math.Abs(laenge) < 1e-9);

        /// <summary>
        /// Throws only for null or a wrong signature. Truncated data ends parsing early and returns
        /// what was collected up to that point.
        /// </summary>
        public static GdbBestand Lies(byte[] daten)
        {
            if (daten == null) throw new ArgumentNullException(nameof(daten));
            if (!IstGdb(daten))
                throw new InvalidDataException("Keine GDB-Datei - die Kennung MsRcf fehlt.");

            List<GdbWegpunkt> wegpunkte = [];
            List<byte[]> routen = [];
            int verlaufe = 0;
            string? quelldatei = null;
            // The cursor starts right after the six signature bytes.
            var r = new Leser(daten, Kennung.Length);
            try
            {
                // Up to two header records, each an int32 length, a class byte and a body. Only an
                // 'A' body is used, as the source file name.
                for (int kopf = 0; kopf < 2 && r.HatNoch(5); kopf++)
                {
                    int laenge = r.Int32();
                    byte klasse = r.Byte();
                    // A negative length, or one longer than the remaining bytes, ends the loop
                    // instead of throwing.
                    if (laenge < 0 || !r.HatNoch(laenge)) break;
                    byte[] inhalt = r.Bytes(laenge);
                    if (klasse == (byte)'A')
                        quelldatei = ErsterText(inhalt);
                }
                // Skips one zero-terminated text. Without a terminator the cursor moves to the end
                // and the record loop never runs.
                r.UeberspringeText();
                // Each record needs at least 5 bytes: a 4-byte length plus the class byte.
                while (r.HatNoch(5))
                {
                    int laenge = r.Int32();
                    byte klasse = r.Byte();
                    if (laenge < 0 || !r.HatNoch(laenge)) break;
                    byte[] satz = r.Bytes(laenge);
                    if (klasse == (byte)'W')
                    {
                        // Waypoints that are truncated or have unusable coordinates are dropped
                        // silently.
                        var wp = LiesWegpunkt(satz);
                        if (wp != null) wegpunkte.Add(wp);
                    }
                    else if (klasse == (byte)'R') routen.Add(satz);
                    else if (klasse == (byte)'T') verlaufe++;
                    else if (klasse == (byte)'V')
                        // Dateiende.
                        break;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // Rand erreicht: was bis dahin da war, ist das Ergebnis.
            }
            // Routes are decoded only here, after all 'W' records have been seen. 'T' records are
            // counted but not decoded.
            return new GdbBestand(wegpunkte, LiesRouten(routen, wegpunkte), quelldatei, verlaufe);
        }

        /// <summary>
        /// The layout is a name text, an int32 symbol and the latitude and longitude in
        /// semicircles; any bytes after that are ignored.
        /// </summary>
        internal static GdbWegpunkt? LiesWegpunkt(byte[] satz)
        {
            try
            {
                var r = new Leser(satz, 0);
                string name = r.Text();
                int symbol = r.Int32();
                double breite = AusSemicircles(r.Int32());
                double laenge = AusSemicircles(r.Int32());
                return IstBrauchbar(breite, laenge)
                    ? new GdbWegpunkt(name, breite, laenge, symbol) : null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps the record order and leaves out routes that LiesRoute rejected.
        /// </summary>
        private static List<GdbRoute> LiesRouten(List<byte[]> saetze,
            IReadOnlyList<GdbWegpunkt> wegpunkte)
        {
            var routen = new List<GdbRoute>();
            foreach (byte[] satz in saetze)
            {
                var route = LiesRoute(satz, wegpunkte);
                if (route != null) routen.Add(route);
            }
            return routen;
        }

        /// <summary>
        /// The layout is a name, one skipped byte and an int32 point count. A count of zero or
        /// less, or one above the cap, gives a route with no points, its count clamped at 0 (-5
        /// becomes 0, 300000 stays 300000).
        /// </summary>
        internal static GdbRoute? LiesRoute(byte[] satz, IReadOnlyList<GdbWegpunkt> wegpunkte)
        {
            try
            {
                var r = new Leser(satz, 0);
                string name = r.Text();
                r.Ueberspringe(1);
                int anzahl = r.Int32();
                if (anzahl <= 0 || anzahl > HoechsteAbschnittsPunkte)
                    return new GdbRoute(name, Array.Empty<GdbStuetzpunkt>(), Math.Max(anzahl, 0));

                var stuetzpunkte = new List<GdbStuetzpunkt>();
                // Only the first point is parsed field by field. Later points are located by
                // searching for waypoint names.
                var von = LiesRoutenPunkt(r);
                if (von == null)
                    return new GdbRoute(name, stuetzpunkte, anzahl);

                // The search for the next point and the bytes of the next leg both start at this
                // position.
                int zeiger = r.Stand;
                for (int i = 1; i < anzahl; i++)
                {
                    // If no waypoint name occurs any more, the route ends with fewer points than
                    // anzahl.
                    var naechster = NaechsterBekannterName(satz, zeiger, wegpunkte);
                    if (naechster == null) break;
                    var (kopf, wp) = naechster.Value;
                    // The leg bytes lie between the current position and the start of the next
                    // name.
                    var weg = LiesAbschnitt(satz, zeiger, kopf, von.Breite, von.Laenge,
                        wp.Breite, wp.Laenge);
                    // The previous point is copied with its path attached. The next point takes
                    // its coordinates and class from the waypoint list, not from the route bytes.
                    stuetzpunkte.Add(von with { WegZumNaechsten = weg });
                    von = new GdbStuetzpunkt(wp.Name, wp.Breite, wp.Laenge, wp.Klasse,
                        Array.Empty<GdbPunkt>());
                    // Advances past the name and its zero byte, counted in UTF-8 bytes: "Köln" is
                    // 5 bytes, so zeiger becomes kopf + 6.
                    zeiger = kopf + Encoding.UTF8.GetByteCount(wp.Name) + 1;
                }
                // The last point is added without a path to a following point.
                stuetzpunkte.Add(von);
                return new GdbRoute(name, stuetzpunkte, anzahl);
            }
            catch (ArgumentOutOfRangeException)
            {
                // A truncated route record drops the whole route.
                return null;
            }
        }

        /// <summary>Ein Routenpunkt: Name, Klasse, ein weiterer Text, übersprungene Bytes, Koordinaten.</summary>
        internal static GdbStuetzpunkt? LiesRoutenPunkt(Leser r)
        {
            // Fields are read in order. The second text and the skipped bytes are discarded.
            string name = r.Text();
            int klasse = r.Int32();
            r.Text();
            r.Ueberspringe(UnterklasseBytes);
            r.Ueberspringe(VorKoordinateBytes);
            double breite = AusSemicircles(r.Int32());
            double laenge = AusSemicircles(r.Int32());
            // Unusable coordinates return null, and LiesRoute then gives a route without points.
            return IstBrauchbar(breite, laenge)
                ? new GdbStuetzpunkt(name, breite, laenge, klasse,
                    Array.Empty<GdbPunkt>())
                : null;
        }

        /// <summary>
        /// Der Wegpunkt, dessen Name ab dem Zeiger als erster im Satz vorkommt,
        /// samt der Stelle, an der er steht.
        /// </summary>
        internal static (int Kopf, GdbWegpunkt Wegpunkt)? NaechsterBekannterName(
            byte[] satz, int ab, IReadOnlyList<GdbWegpunkt> wegpunkte)
        {
            // Starting at int.MaxValue lets any match win. With the strict < below, a tie keeps
            // the waypoint that comes first in the list.
            int bestes = int.MaxValue;
            GdbWegpunkt? wegpunkt = null;
            foreach (var wp in wegpunkte)
            {
                // An empty name would make the search pattern just the zero byte.
                if (string.IsNullOrEmpty(wp.Name)) continue;
                // The extra array slot stays 0, so the pattern includes the terminator: "Ber" will
                // not match inside "Berlin\0".
                var nadel = new byte[Encoding.UTF8.GetByteCount(wp.Name) + 1];
                Encoding.UTF8.GetBytes(wp.Name, 0, wp.Name.Length, nadel, 0);
                int stelle = Finde(satz, nadel, ab);
                if (stelle >= 0 && stelle < bestes)
                {
                    bestes = stelle;
                    wegpunkt = wp;
                }
            }
            return wegpunkt == null ? null : (bestes, wegpunkt);
        }

        /// <summary>
        /// Der Weg zwischen zwei Routenpunkten: die Punktzahl wird so gesucht,
        /// dass ihre Blöcke genau bis zum nächsten Routenpunkt reichen und
        /// der Weg vom Start zum Ziel stimmig ist.
        /// </summary>
        internal static IReadOnlyList<GdbPunkt> LiesAbschnitt(byte[] satz, int von, int bis,
            double startBreite, double startLaenge, double zielBreite, double zielLaenge)
        {
            // An empty or reversed range, or one outside the record, gives an empty path.
            if (von < 0 || bis > satz.Length || bis <= von)
                return Array.Empty<GdbPunkt>();

            // Candidate count positions run from von to at most von + 96, and no later than bis -
            // 4 so the count fits before bis.
            int bisStart = Math.Min(von + PunktzahlSuchfenster, bis - VorKoordinateBytes);
            for (int s = von; s <= bisStart; s++)
            {
                // Every byte offset is probed, not only 4-aligned ones.
                int anzahl = BitConverter.ToInt32(satz, s);
                if (anzahl <= 0 || anzahl > HoechsteAbschnittsPunkte) continue;
                // Computed in long, so a large candidate count cannot overflow. Example: with s =
                // 120 and anzahl = 2, the end is 120 + 4 + 206 = 330.
                long ergebend = s + VorKoordinateBytes + (long)anzahl * AbschnittBlockBytes;
                // Only a count whose blocks end exactly where the next name starts is considered.
                if (ergebend != bis) continue;
                var weg = LiesBloecke(satz, s + VorKoordinateBytes, anzahl);
                // The first candidate that parses and passes the distance checks is taken. If none
                // does, the leg has no path.
                if (weg != null && IstStimmig(weg, startBreite, startLaenge,
                        zielBreite, zielLaenge))
                    return weg;
            }
            return Array.Empty<GdbPunkt>();
        }

        /// <summary>
        /// Latitude is read at block offset 0 and longitude at offset 4. Any bound or coordinate
        /// failure returns null, so the candidate is rejected.
        /// </summary>
        private static List<GdbPunkt>? LiesBloecke(byte[] satz, int ab, int anzahl)
        {
            var punkte = new List<GdbPunkt>(anzahl);
            for (int i = 0; i < anzahl; i++)
            {
                int o = ab + i * AbschnittBlockBytes;
                // The 8 bytes for both coordinates must lie within the record.
                if (o < 0 || o + 8 > satz.Length) return null;
                double breite = AusSemicircles(BitConverter.ToInt32(satz, o));
                double laenge = AusSemicircles(BitConverter.ToInt32(satz, o + 4));
                if (!IstBrauchbar(breite, laenge)) return null;
                punkte.Add(new GdbPunkt(breite, laenge));
            }
            return punkte;
        }

        /// <summary>
        /// The first point must be within 2 km of the start, each step at most 2 km, and the last
        /// point within 2 km of the target. An empty path fails.
        /// </summary>
        internal static bool IstStimmig(IReadOnlyList<GdbPunkt> weg, double startBreite,
            double startLaenge, double zielBreite, double zielLaenge)
        {
            if (weg.Count == 0) return false;
            if (EntfernungKm(startBreite, startLaenge, weg[0].Breite, weg[0].Laenge) > HoechsterSprungKm)
                return false;
            for (int i = 1; i < weg.Count; i++)
                if (EntfernungKm(weg[i - 1].Breite, weg[i - 1].Laenge,
                        weg[i].Breite, weg[i].Laenge) > HoechsterSprungKm)
                    return false;
            var letzter = weg[^1];
            return EntfernungKm(letzter.Breite, letzter.Laenge, zielBreite, zielLaenge)
                <= HoechsteEndabweichungKm;
        }

        /// <summary>Große-Kreis-Weite nach Haversine, in Kilometern.</summary>
        internal static double EntfernungKm(double b1, double l1, double b2, double l2)
        {
            // Haversine on a sphere with radius 6371 km. For example, one degree of latitude gives
            // 6371 × π / 180 ≈ 111.2 km.
            double dB = (b2 - b1) * Math.PI / 180.0;
            double dL = (l2 - l1) * Math.PI / 180.0;
            double a = Math.Sin(dB / 2) * Math.Sin(dB / 2)
                       + Math.Cos(b1 * Math.PI / 180.0) * Math.Cos(b2 * Math.PI / 180.0)
                       * Math.Sin(dL / 2) * Math.Sin(dL / 2);
            return 2.0 * 6371.0 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>
        /// Skips bytes below 0x20 and bytes 0x80 to 0xC1, none of which can start a UTF-8
        /// character, then decodes up to the next zero byte.
        /// </summary>
        private static string? ErsterText(byte[] inhalt)
        {
            int a = 0;
            // Steuerzeichen und Folgebytes vor dem Text überspringen.
            while (a < inhalt.Length && (inhalt[a] < 0x20 ||
                    (inhalt[a] >= 0x80 && inhalt[a] < 0xC2)))
                a++;
            int ende = Array.IndexOf(inhalt, (byte)0, a);
            // If there is no zero byte (IndexOf returns -1) or the text is empty, the result is
            // null.
            return ende > a ? Encoding.UTF8.GetString(inhalt, a, ende - a) : null;
        }

        /// <summary>Erste Stelle, an der nadel in heu vorkommt, ab ab.</summary>
        private static int Finde(byte[] heu, byte[] nadel, int ab)
        {
            // A plain byte-by-byte search: it returns the first match at or after ab, and -1 for
            // an empty pattern or a negative start.
            if (nadel.Length == 0 || ab < 0) return -1;
            for (int o = ab; o + nadel.Length <= heu.Length; o++)
            {
                bool gleich = true;
                for (int i = 0; i < nadel.Length; i++)
                    if (heu[o + i] != nadel[i]) { gleich = false; break; }
                if (gleich) return o;
            }
            return -1;
        }

        /// <summary>
        /// Liest Zahlen, Bytes und Texte fortlaufend aus einem Satz; Lesen über
        /// das Ende hinaus wirft <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        internal sealed class Leser
        {
            /// <summary>
            /// The buffer is shared, not copied, and only Stand changes as reading goes on.
            /// </summary>
            private readonly byte[] _bytes;
            public Leser(byte[] bytes, int stand)
            {
                _bytes = bytes;
                Stand = stand;
            }

            public int Stand { get; private set; }

            /// <summary>
            /// Unlike the read methods, this check does not throw, so loops can test it before
            /// reading.
            /// </summary>
            public bool HatNoch(int anzahl) => anzahl >= 0 && Stand + anzahl <= _bytes.Length;

            public byte Byte()
            {
                Fordere(1);
                return _bytes[Stand++];
            }

            public int Int32()
            {
                Fordere(4);
                // BitConverter uses the machine's byte order.
                int wert = BitConverter.ToInt32(_bytes, Stand);
                Stand += 4;
                return wert;
            }

            public byte[] Bytes(int anzahl)
            {
                Fordere(anzahl);
                var heraus = new byte[anzahl];
                Array.Copy(_bytes, Stand, heraus, 0, anzahl);
                Stand += anzahl;
                return heraus;
            }

            public string Text()
            {
                // A missing terminator throws the same exception type as the other reads, so
                // callers' catch blocks cover it too.
                int ende = Array.IndexOf(_bytes, (byte)0, Stand);
                if (ende < 0)
                    throw new ArgumentOutOfRangeException(nameof(Stand), "Text ohne Abschluss.");
                string heraus = Encoding.UTF8.GetString(_bytes, Stand, ende - Stand);
                Stand = ende + 1;
                return heraus;
            }

            public void Ueberspringe(int anzahl)
            {
                Fordere(anzahl);
                Stand += anzahl;
            }

            /// <summary>Bis hinter den nächsten Abschluss, falls vorhanden, sonst ans Ende.</summary>
            public void UeberspringeText()
            {
                int ende = Array.IndexOf(_bytes, (byte)0, Stand);
                // Never throws, even when no terminator follows.
                Stand = ende < 0 ? _bytes.Length : ende + 1;
            }

            private void Fordere(int anzahl)
            {
                // Every fixed-size read goes through this check before the buffer is touched.
                if (anzahl < 0 || Stand + anzahl > _bytes.Length)
                    throw new ArgumentOutOfRangeException(nameof(anzahl), "Satz zu kurz.");
            }
        }
    }
}
