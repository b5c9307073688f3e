/*
 * Turns a GpiFile into the bytes of a GPI file, either in memory or on disk. Write resolves the
 * text encoding and the language code, checks every point, and then writes two header records, one
 * POI group record for each category that has points, and an end record. Every record is a type, a
 * flags word, one or two lengths, a main part and an optional extra part. Nested records are built
 * from the inside out in MemoryStreams, so each length is known before its parent is written.
 * Within a group, the points are split by a quadtree into area records that hold waypoint records.
 * Bitmaps and sounds follow as the group's extra part.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DorsaTia.GPIWriterReader
{
    /// <summary>
    /// Writes a Garmin POI file.
    /// </summary>
    public static class GpiWriter
    {
        /// <summary>
        /// Record type codes, written as the first ushort of each record by WriteRecord.
        /// </summary>
        private const ushort RecHeader1 = 0;
        private const ushort RecHeader2 = 1;
        private const ushort RecWaypoint = 2;
        private const ushort RecAlert = 3;
        private const ushort RecBitmapRef = 4;
        private const ushort RecBitmap = 5;
        private const ushort RecArea = 8;
        private const ushort RecPoiGroup = 9;
        private const ushort RecComment = 10;
        private const ushort RecAddress = 11;
        private const ushort RecContact = 12;
        private const ushort RecImage = 13;
        private const ushort RecDescription = 14;
        private const ushort RecMedia = 18;
        private const ushort RecEnd = 0xffff;

        /// <summary>
        /// Set in a record's flags word when the record has an extra part; a second length, that of
        /// the main part alone, then follows the total length.
        /// </summary>
        private const ushort FlagExtraData = 0x0008;

        /// <summary>
        /// Bits of the address record's flags word; each set bit means the matching string follows
        /// in the extra part, in the order city, country, state, postal code, street.
        /// </summary>
        private const int AddrCity = 0x0001;
        private const int AddrCountry = 0x0002;
        private const int AddrState = 0x0004;
        private const int AddrPostalCode = 0x0008;
        private const int AddrStreet = 0x0010;

        /// <summary>
        /// Backstop for the recursion in Split; a block that reaches this depth is written as it
        /// is, even if it holds more than the per-block maximum.
        /// </summary>
        private const int MaxQuadTreeDepth = 64;

        /// <summary>
        /// An alert keeps the number of its warning tone in a single byte: 0 is the default tone, 
        /// 1 to 255 are the sound files of the group in the order Media records follow the 
        /// waypoint records (type 18).
        /// </summary>
        private const int MaxSoundsPerCategory = 0xff;

        /// <summary>
        /// Sound numbers sit at 0x2000 in the file (8192).
        /// </summary>
        private const int MediaNumberBase = 0x2000;

        /// <summary>
        /// The backdrop that semi-transparent pixels of 32-bit icons are blended over.
        /// </summary>
        private const byte BackdropRed = 0x20;
        private const byte BackdropGreen = 0x20;
        private const byte BackdropBlue = 0x20;

        /// <summary>
        /// 1989-12-31 00:00:00 UTC is the zero moment of Garmin's files.
        /// </summary>
        private static readonly DateTime GarminEpoch = new DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Writes this file to the given path.
        /// </summary>
        public static void WriteFile(GpiFile file, string path)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            // The whole file is built in memory first, so any exception from validation or
            // encoding is thrown before FileMode.Create creates or truncates the target file.
            byte[] bytes = ToArray(file);
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Returns this file as it would be found on disk.
        /// </summary>
        public static byte[] ToArray(GpiFile file)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Write(file, stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes this file.
        /// </summary>
        public static void Write(GpiFile file, Stream output)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            // The encoding and the language are resolved before anything goes to output, so a bad
            // code page or language code writes nothing. Errors found later, such as an
            // unencodable text or too many sounds, surface after earlier records are already in
            // the stream; ToArray and WriteFile are immune because they buffer.
            Encoding encoding = GetEncoding(file.CodePage);
            string language = GetLanguage(file);

            Validate(file);

            // One flag for the whole file: if any point in any category has a non-empty alert,
            // every area and waypoint record gets 1 in its alert byte, not only the points that
            // have an alert.
            bool anyAlert = file.Categories
                .SelectMany(c => c.Points)
                .Any(p => p.Alert != null && !p.Alert.IsEmpty);

            WriteHeader1(output, file, encoding);
            WriteHeader2(output, file);

            foreach (GpiCategory category in file.Categories)
            {
                WritePoiGroup(output, file, category, encoding, language, anyAlert);
            }

            // End record: type 0xffff, flags 0, length 0, no body.
            WriteRecord(output, RecEnd, new byte[0], null);
        }

        /// <summary>
        /// Range errors are caught here, with the point and the category named, before any record
        /// is built; ToSemicircles later checks only against ±180 for both axes.
        /// </summary>
        private static void Validate(GpiFile file)
        {
            foreach (GpiCategory category in file.Categories)
            {
                if (category == null)
                {
                    throw new ArgumentException("The file holds a category that is null.");
                }

                foreach (GpiPoint point in category.Points)
                {
                    if (point == null)
                    {
                        throw new ArgumentException(string.Format(
                            CultureInfo.InvariantCulture,
                            "The category '{0}' holds a point that is null.",
                            category.Name));
                    }

                    CheckDegrees(point.Latitude, 90.0, "The latitude", point, category);
                    CheckDegrees(point.Longitude, 180.0, "The longitude", point, category);

                    if (point.Alert != null)
                    {
                        CheckAlert(point.Alert, point, category);
                    }
                }
            }
        }

        /// <summary>
        /// NaN needs its own test because every comparison with NaN is false, so the range test
        /// alone would let it pass. Example: a latitude of 90.5 fails against the limit 90, a
        /// longitude of 179.9 passes against 180.
        /// </summary>
        private static void CheckDegrees(double value, double limit, string what, GpiPoint point, GpiCategory category)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value < -limit || value > limit)
            {
                throw new ArgumentOutOfRangeException("file", value, string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} of the point '{1}' in the category '{2}' is {3}; it has to lie between {4} and {5} degrees.",
                    what,
                    point.Name ?? string.Empty,
                    category.Name ?? string.Empty,
                    value.ToString("R", CultureInfo.InvariantCulture),
                    -limit,
                    limit));
            }
        }

        private static void CheckAlert(GpiAlert alert, GpiPoint point, GpiCategory category)
        {
            string subject = string.Format(
                CultureInfo.InvariantCulture,
                "the point '{0}' in the category '{1}'",
                point.Name ?? string.Empty,
                category.Name ?? string.Empty);

            // Only negative radii are rejected here; radii above 65535 m pass and are clamped to
            // 65535 in WriteAlert.
            if (alert.ProximityMeters < 0)
            {
                throw new ArgumentOutOfRangeException("file", alert.ProximityMeters, string.Format(
                    CultureInfo.InvariantCulture,
                    "The alert radius of {0} is negative. The format stores metres without a sign, so such an alert would simply not be there any more.",
                    subject));
            }

            // Speeds above about 2359 km/h (65535 hundredths of a metre per second) are not
            // rejected here; WriteAlert clamps them to that value.
            if (double.IsNaN(alert.SpeedKmh) || double.IsInfinity(alert.SpeedKmh) || alert.SpeedKmh < 0.0)
            {
                throw new ArgumentOutOfRangeException("file", alert.SpeedKmh, string.Format(
                    CultureInfo.InvariantCulture,
                    "The speed threshold of {0} is {1} and cannot be stored.",
                    subject,
                    alert.SpeedKmh.ToString("R", CultureInfo.InvariantCulture)));
            }

            // The format stores hundredths of a metre per second, so a threshold that rounds 
            // to zero there would be no speed alert at all.
            if (alert.SpeedKmh > 0.0 && Math.Round(alert.SpeedKmh / 3.6 * 100.0) < 1.0)
            {
                // Example: 0.01 km/h gives 0.01 / 3.6 * 100 ≈ 0.28, which rounds to 0 and is
                // rejected; 0.02 km/h gives ≈ 0.56, which rounds to 1 and is kept.
                throw new ArgumentOutOfRangeException("file", alert.SpeedKmh, string.Format(
                    CultureInfo.InvariantCulture,
                    "The speed threshold of {0} is {1} km/h and thus below the resolution of the format, which stores hundredths of a metre per second - one step is 0.036 km/h. Written out it would be no speed alert at all.",
                    subject,
                    alert.SpeedKmh.ToString("R", CultureInfo.InvariantCulture)));
            }
        }

        private static void WriteHeader1(Stream output, GpiFile file, Encoding encoding)
        {
            // When TimestampUtc is null the current time goes in, so two calls on the same data
            // give different bytes; set it to get identical output.
            DateTime timestamp = file.TimestampUtc ?? DateTime.UtcNow;
            // Seconds since the epoch, truncated by the cast. The subtraction ignores
            // DateTimeKind, so the value is taken as UTC as it stands. Example: 1990-01-01 00:00
            // gives 86400. Any moment before the epoch gives a negative difference, which Math.Max
            // turns into 0.
            uint seconds = (uint)Math.Max(0, (timestamp - GarminEpoch).TotalSeconds);

            using (MemoryStream main = new MemoryStream())
            {
                // Content: the signature "GRMREC", the version "00", the timestamp, two zero
                // bytes, then the file name as a ushort-length string without a language code.
                WriteAscii(main, "GRMREC");
                WriteAscii(main, "00");
                WriteUInt32(main, seconds);
                main.WriteByte(0);
                main.WriteByte(0);
                WritePString(main, file.FileName, encoding, "the file name");
                WriteRecord(output, RecHeader1, main.ToArray(), null);
            }
        }

        private static void WriteHeader2(Stream output, GpiFile file)
        {
            using (MemoryStream main = new MemoryStream())
            {
                // Content: "POI", three zero bytes, "00", the code page and a zero ushort. The
                // code page written here is the one GetEncoding used for every text, so a reader
                // decodes the texts with it.
                WriteAscii(main, "POI");
                main.WriteByte(0);
                main.WriteByte(0);
                main.WriteByte(0);
                WriteAscii(main, "00");
                WriteUInt16(main, (ushort)file.CodePage);
                WriteUInt16(main, 0);
                WriteRecord(output, RecHeader2, main.ToArray(), null);
            }
        }

        private static void WritePoiGroup(Stream output, GpiFile file, GpiCategory category, Encoding encoding, string language, bool anyAlert)
        {
            // A category without points produces no group record at all; its name and its icon are
            // left out as well.
            if (category.Points.Count == 0)
            {
                return;
            }

            // Custom sounds are deduplicated per category in the order the alerts ask for them: 
            // the number written onto an alert indexes this list, 0 stays the default tone, 
            // 1 or higher picks a sound. The same order is the order of the Media records.
            var sounds = new List<GpiSoundFile>();
            // Two alerts share a sound entry only when EqualityComparer<GpiSoundFile>.Default
            // treats their sounds as equal.
            var soundIds = new Dictionary<GpiSoundFile, int>();
            foreach (GpiPoint point in category.Points)
            {
                GpiSoundFile sound = point.Alert != null ? point.Alert.CustomSound : null;
                if (sound == null || soundIds.ContainsKey(sound))
                {
                    continue;
                }

                // The check runs before the add, so at most 255 sounds, with indexes 0 to 254, are
                // kept; the 256th distinct sound throws. WriteAlert writes index + 1, so 255 is
                // the highest number a byte must hold.
                if (sounds.Count >= MaxSoundsPerCategory)
                {
                    throw new ArgumentException(string.Format(
                        CultureInfo.InvariantCulture,
                        "The category '{0}' holds more than {1} custom sounds. The alert record keeps the number of the sound in a single byte, so beyond that points would quietly get the warning tone of a different point.",
                        category.Name,
                        MaxSoundsPerCategory));
                }

                // The index is zero-based. WriteAlert writes it plus 1, and WriteMedia numbers the
                // record MediaNumberBase + index + 1.
                soundIds.Add(sound, sounds.Count);
                sounds.Add(sound);
            }

            using (MemoryStream main = new MemoryStream())
            using (MemoryStream extra = new MemoryStream())
            {
                // Main part: the category name, then every area record, flat and in tree order.
                // Extra part: the category icon, the point symbols, then the Media records.
                WriteLString(main, category.Name, encoding, language, "the category name");

                // The symbols are numbered before the areas are written, so each waypoint's bitmap
                // reference can look up its number.
                Dictionary<byte[], int> distinctBitmaps = CollectBitmaps(category);

                // A WaypointsPerBlock of 0 or less becomes 1, so Split always has a positive
                // threshold.
                Node root = BuildQuadTree(category.Points, Math.Max(1, file.WaypointsPerBlock));

                WriteAreas(main, root, encoding, language, anyAlert, soundIds, distinctBitmaps);

                if (category.BitmapBmp != null && category.BitmapBmp.Length > 0)
                {
                    // The category icon takes bitmap number 0, the same number WriteWaypoint
                    // writes for a point that has no symbol of its own.
                    WriteRecord(extra, RecBitmap, BmpToGpiBitmap(category.BitmapBmp, 0), null);
                }

                // Sorted by number so the records come out as 1, 2, 3 …; dictionary enumeration
                // order is not guaranteed.
                foreach (KeyValuePair<byte[], int> distinct in distinctBitmaps.OrderBy(e => e.Value))
                {
                    WriteRecord(extra, RecBitmap, BmpToGpiBitmap(distinct.Key, distinct.Value), null);
                }

                // The list is in index order, so the Media records follow the same numbering the
                // alerts use.
                foreach (GpiSoundFile sound in sounds)
                {
                    WriteMedia(extra, sound, soundIds[sound]);
                }

                WriteRecord(output, RecPoiGroup, main.ToArray(), extra.ToArray());
            }
        }

        /// <summary>
        /// Numbers the distinct point symbols of a category from 1 on; equal bitmaps share a number.
        /// </summary>
        private static Dictionary<byte[], int> CollectBitmaps(GpiCategory category)
        {
            // The content comparer lets two separate arrays with the same bytes share one number.
            var bitmapIds = new Dictionary<byte[], int>(new ByteArrayComparer());
            foreach (GpiPoint point in category.Points)
            {
                byte[] bitmap = point.BitmapBmp;
                if (bitmap == null || bitmap.Length == 0 || bitmapIds.ContainsKey(bitmap))
                {
                    continue;
                }

                // The next number would be Count + 1, so numbers run from 1 up to 65535; the
                // 65536th distinct symbol throws.
                if (bitmapIds.Count + 1 > ushort.MaxValue)
                {
                    throw new ArgumentException(string.Format(
                        CultureInfo.InvariantCulture,
                        "The category '{0}' holds more than {1} different point symbols. The bitmap reference keeps the number in a ushort, so beyond that points would quietly get the symbol of a different point.",
                        category.Name,
                        ushort.MaxValue - 1));
                }

                bitmapIds.Add(bitmap, bitmapIds.Count + 1);
            }

            return bitmapIds;
        }

        /// <summary>
        /// Cuts the points into blocks of at most <b>maxPerBlock</b> points, tighter and tighter, 
        /// as deep as a block still holds more than that many.
        /// </summary>
        private static Node BuildQuadTree(IEnumerable<GpiPoint> points, int maxPerBlock)
        {
            // All points start in the root; Split moves them down into the leaves and empties
            // every inner node.
            Node root = new Node();
            root.Points.AddRange(points);
            Split(root, maxPerBlock, 0);
            return root;
        }

        private static void Split(Node node, int maxPerBlock, int depth)
        {
            // Leaf: its points are sorted by ordinal name, with null read as empty, and that is
            // the order in which WriteAreas writes their waypoints.
            if (node.Points.Count <= maxPerBlock || depth >= MaxQuadTreeDepth)
            {
                node.Points.Sort((a, b) => string.CompareOrdinal(a.Name ?? string.Empty, b.Name ?? string.Empty));
                return;
            }

            // Identical coordinates cannot be cut in two.
            double minLatitude = node.Points.Min(p => p.Latitude);
            double maxLatitude = node.Points.Max(p => p.Latitude);
            double minLongitude = node.Points.Min(p => p.Longitude);
            double maxLongitude = node.Points.Max(p => p.Longitude);
            if (minLatitude >= maxLatitude && minLongitude >= maxLongitude)
            {
                // Every point lies on the same spot, so no cut can separate them; the node stays a
                // leaf with all its points, in the order they came in.
                return;
            }

            // The cut goes through the mean, not through the middle of the bounds, so clusters are
            // split near their weight. Example: latitudes 0, 0, 0 and 10 give a mean of 2.5, so
            // three points go south and one goes north.
            double centerLatitude = node.Points.Average(p => p.Latitude);
            double centerLongitude = node.Points.Average(p => p.Longitude);

            Node[] children = new Node[4];
            foreach (GpiPoint point in node.Points)
            {
                // Index bit 1 is latitude ≥ centre and bit 0 is longitude ≥ centre: 0 south-west,
                // 1 south-east, 2 north-west, 3 north-east. A point that lies exactly on the mean
                // goes to the higher side.
                int child = (point.Latitude < centerLatitude ? 0 : 2) + (point.Longitude < centerLongitude ? 0 : 1);
                if (children[child] == null)
                {
                    children[child] = new Node();
                }
                children[child].Points.Add(point);
            }

            foreach (Node child in children)
            {
                // A child that holds every point means no cut was made; the node then stays a
                // leaf, which keeps the recursion from running again on the same set.
                if (child != null && child.Points.Count == node.Points.Count)
                {
                    return;
                }
            }

            // Inner nodes keep no points; only leaves produce area records. Children are added in
            // index order 0 to 3.
            node.Points.Clear();
            foreach (Node child in children)
            {
                if (child == null)
                {
                    continue;
                }

                Split(child, maxPerBlock, depth + 1);
                node.Children.Add(child);
            }
        }

        private static void WriteAreas(Stream output, Node node, Encoding encoding, string language, bool anyAlert, Dictionary<GpiSoundFile, int> soundIds, Dictionary<byte[], int> distinctBitmaps)
        {
            // Pre-order walk: a node with points writes an area record, then its children follow.
            // Inner nodes, which have no points, write nothing themselves.
            if (node.Points.Count > 0)
            {
                using (MemoryStream main = new MemoryStream())
                using (MemoryStream extra = new MemoryStream())
                {
                    // Bounds of the area's own points in semicircles, in the order north, east,
                    // south, west, followed by a zero uint, a ushort 1 and the file-wide alert
                    // flag.
                    WriteInt32(main, ToSemicircles(node.Points.Max(p => p.Latitude)));
                    WriteInt32(main, ToSemicircles(node.Points.Max(p => p.Longitude)));
                    WriteInt32(main, ToSemicircles(node.Points.Min(p => p.Latitude)));
                    WriteInt32(main, ToSemicircles(node.Points.Min(p => p.Longitude)));
                    WriteUInt32(main, 0);
                    WriteUInt16(main, 1);
                    main.WriteByte((byte)(anyAlert ? 1 : 0));

                    foreach (GpiPoint point in node.Points)
                    {
                        WriteWaypoint(extra, point, encoding, language, anyAlert, soundIds, distinctBitmaps);
                    }

                    WriteRecord(output, RecArea, main.ToArray(), extra.ToArray());
                }
            }

            foreach (Node child in node.Children)
            {
                WriteAreas(output, child, encoding, language, anyAlert, soundIds, distinctBitmaps);
            }
        }

        private static void WriteWaypoint(Stream output, GpiPoint point, Encoding encoding, string language, bool anyAlert, Dictionary<GpiSoundFile, int> soundIds, Dictionary<byte[], int> distinctBitmaps)
        {
            using (MemoryStream main = new MemoryStream())
            using (MemoryStream extra = new MemoryStream())
            {
                // Main part: position in semicircles, a ushort 1, the file-wide alert flag and the
                // name. Sub-records in the extra part come in a fixed order: alert, bitmap
                // reference, comment, address, phone, image, description.
                WriteInt32(main, ToSemicircles(point.Latitude));
                WriteInt32(main, ToSemicircles(point.Longitude));
                WriteUInt16(main, 1);
                main.WriteByte((byte)(anyAlert ? 1 : 0));
                WriteLString(main, point.Name, encoding, language, "the POI name");

                if (point.Alert != null && !point.Alert.IsEmpty)
                {
                    WriteAlert(extra, point.Alert, soundIds);
                }

                // Number 0 stays when the point has no symbol or its bytes are not in the table.
                int iconNumber = 0;
                byte[] bitmap = point.BitmapBmp;
                int distinctNumber;
                if (bitmap != null && bitmap.Length > 0 && distinctBitmaps != null && distinctBitmaps.TryGetValue(bitmap, out distinctNumber))
                {
                    iconNumber = distinctNumber;
                }
                // A bitmap reference is always written, even with number 0. BitConverter uses the
                // host's byte order; on little-endian hosts this matches WriteUInt16.
                WriteRecord(extra, RecBitmapRef, BitConverter.GetBytes((ushort)iconNumber), null);

                bool description = !string.IsNullOrEmpty(point.Description);
                if (!string.IsNullOrEmpty(point.Comment))
                {
                    using (MemoryStream text = new MemoryStream())
                    {
                        WriteLString(text, point.Comment, encoding, language, "the comment");
                        WriteRecord(extra, RecComment, text.ToArray(), null);
                    }
                }

                if (point.Address != null && !point.Address.IsEmpty)
                {
                    WriteAddress(extra, point.Address, encoding, language);
                }

                if (!string.IsNullOrEmpty(point.PhoneNumber))
                {
                    // Contact record: the main part holds a count of 1, the extra part holds the
                    // phone number as a ushort-length string.
                    using (MemoryStream typeCount = new MemoryStream())
                    using (MemoryStream phone = new MemoryStream())
                    {
                        WriteUInt16(typeCount, 1);
                        WritePString(phone, point.PhoneNumber, encoding, "the phone number");
                        WriteRecord(extra, RecContact, typeCount.ToArray(), phone.ToArray());
                    }
                }

                if (point.ImageJpeg != null && point.ImageJpeg.Length > 0)
                {
                    using (MemoryStream image = new MemoryStream())
                    {
                        // Image record: a zero byte, the JPEG length as a uint, then the JPEG
                        // bytes.
                        image.WriteByte(0);
                        WriteUInt32(image, (uint)point.ImageJpeg.Length);
                        image.Write(point.ImageJpeg, 0, point.ImageJpeg.Length);
                        WriteRecord(extra, RecImage, image.ToArray(), null);
                    }
                }

                if (description)
                {
                    using (MemoryStream text = new MemoryStream())
                    {
                        // A byte 1 comes before the description text.
                        text.WriteByte(1);
                        WriteLString(text, point.Description, encoding, language, "the description");
                        WriteRecord(extra, RecDescription, text.ToArray(), null);
                    }
                }

                WriteRecord(output, RecWaypoint, main.ToArray(), extra.ToArray());
            }
        }

        private static void WriteAlert(Stream output, GpiAlert alert, Dictionary<GpiSoundFile, int> soundIds)
        {
            using (MemoryStream main = new MemoryStream())
            {
                WriteUInt16(main, (ushort)Clamp(alert.ProximityMeters, 0, ushort.MaxValue));
                // Hundredths of a metre per second. Example: 50 km/h gives 50 / 3.6 * 100 ≈
                // 1388.9, which rounds to 1389.
                double speed = Math.Round(alert.SpeedKmh / 3.6 * 100.0);
                if (speed > ushort.MaxValue)
                {
                    speed = ushort.MaxValue;
                }
                if (speed < 0)
                {
                    speed = 0;
                }
                WriteUInt16(main, (ushort)speed);
                WriteUInt16(main, 0x0100);
                WriteUInt16(main, 0x0100);
                main.WriteByte(1);
                // After the radius and speed come two ushorts 0x0100, a byte 1 and the alert type,
                // then a sound byte and a marker byte.
                main.WriteByte((byte)alert.AlertType);
                int soundNumber;
                if (alert.CustomSound != null && soundIds.TryGetValue(alert.CustomSound, out soundNumber))
                {
                    // A custom sound is written as its index + 1 with marker 0x20: index 0 becomes
                    // 1 and index 254 becomes 255. Otherwise the built-in Sound value goes in with
                    // marker 0x10.
                    main.WriteByte((byte)(soundNumber + 1));
                    main.WriteByte(0x20);
                }
                else
                {
                    main.WriteByte((byte)alert.Sound);
                    main.WriteByte(0x10);
                }
                WriteRecord(output, RecAlert, main.ToArray(), null);
            }
        }

        private static void WriteMedia(Stream output, GpiSoundFile sound, int mediaId)
        {
            using (MemoryStream main = new MemoryStream())
            using (MemoryStream extra = new MemoryStream())
            {
                // Example: sound index 0 gives number 0x2001 (8193).
                WriteUInt16(main, (ushort)(MediaNumberBase + mediaId + 1));
                main.WriteByte((byte)((int)sound.Format));

                // A null or empty locale becomes "EN"; anything that is not two letters throws.
                string locale = CheckLanguageCode(sound.Locale, "GpiSoundFile.Locale");

                // A length, the language, the content's length again, the content.
                WriteUInt32(extra, (uint)(10 + sound.Content.Length));
                WriteAscii(extra, locale);
                WriteUInt32(extra, (uint)sound.Content.Length);
                extra.Write(sound.Content, 0, sound.Content.Length);
                WriteRecord(output, RecMedia, main.ToArray(), extra.ToArray());
            }
        }

        private static void WriteAddress(Stream output, GpiAddress address, Encoding encoding, string language)
        {
            // A flag is set only for a non-empty field, so empty fields take no space. The postal
            // code is written without a language code; the other fields carry one.
            int flags = 0;
            if (!string.IsNullOrEmpty(address.City)) flags |= AddrCity;
            if (!string.IsNullOrEmpty(address.Country)) flags |= AddrCountry;
            if (!string.IsNullOrEmpty(address.State)) flags |= AddrState;
            if (!string.IsNullOrEmpty(address.PostalCode)) flags |= AddrPostalCode;
            if (!string.IsNullOrEmpty(address.Street)) flags |= AddrStreet;

            using (MemoryStream main = new MemoryStream())
            using (MemoryStream extra = new MemoryStream())
            {
                WriteUInt16(main, (ushort)flags);
                if ((flags & AddrCity) != 0) WriteLString(extra, address.City, encoding, language, "the city");
                if ((flags & AddrCountry) != 0) WriteLString(extra, address.Country, encoding, language, "the country");
                if ((flags & AddrState) != 0) WriteLString(extra, address.State, encoding, language, "the state");
                if ((flags & AddrPostalCode) != 0) WritePString(extra, address.PostalCode, encoding, "the postal code");
                if ((flags & AddrStreet) != 0) WriteLString(extra, address.Street, encoding, language, "the street");
                WriteRecord(output, RecAddress, main.ToArray(), extra.ToArray());
            }
        }

        private static byte Blend(byte source, byte backdrop, byte alpha)
        {
            // Integer alpha blend with truncation. Example: source 255 over backdrop 32 at alpha
            // 128 gives (32640 + 4064) / 255 = 143. Alpha 0 gives the backdrop exactly.
            return (byte)((source * alpha + backdrop * (255 - alpha)) / 255);
        }

        /// <summary>
        /// Turns a Windows BMP of 8, 24 or 32 bits per pixel and at most 24x24 pixels into the 
        /// content of a bitmap record with the number <b>bitmapId</b>.
        /// </summary>
        internal static byte[] BmpToGpiBitmap(byte[] bmp, int bitmapId)
        {
            // 54 bytes is the 14-byte file header plus the 40-byte info header from which the
            // fields below are read.
            if (bmp.Length < 54 || bmp[0] != 0x42 || bmp[1] != 0x4d)
            {
                throw new ArgumentException("The category icon is not a Windows BMP.");
            }

            // Standard BMP header offsets: pixel data offset, info header size, width, height,
            // bits per pixel, compression, colours used.
            int pixelOffset = BitConverter.ToInt32(bmp, 10);
            int headerSize = BitConverter.ToInt32(bmp, 14);
            int width = BitConverter.ToInt32(bmp, 18);
            int height = BitConverter.ToInt32(bmp, 22);
            int bitsPerPixel = BitConverter.ToInt16(bmp, 28);
            int compression = BitConverter.ToInt32(bmp, 30);
            int colorCount = BitConverter.ToInt32(bmp, 46);

            // A negative height, as top-down BMPs use, is rejected here along with any size above
            // 24.
            if (width <= 0 || height <= 0 || width > 24 || height > 24)
            {
                throw new ArgumentException(string.Format("Icon size {0}x{1} is not supported (24x24 at most).", width, height));
            }

            if (bitsPerPixel != 8 && bitsPerPixel != 24 && bitsPerPixel != 32)
            {
                throw new ArgumentException(string.Format("Colour depth of {0} bit is not supported.", bitsPerPixel));
            }

            if (compression != 0)
            {
                throw new ArgumentException("Compressed BMP files are not supported.");
            }

            if (headerSize < 0 || pixelOffset < 0)
            {
                throw new ArgumentException("The header of the category icon is damaged.");
            }

            int paletteOffset = 14 + headerSize;
            if (bitsPerPixel == 8 && colorCount == 0)
            {
                // When the colour count is 0, the palette size is taken from the gap between the
                // end of the header and the pixel data. Example: a header size of 40 puts the
                // palette at 54, so a pixel offset of 1078 gives (1078 − 54) / 4 = 256 colours.
                colorCount = (pixelOffset - paletteOffset) / 4;
            }

            // Strides are rounded up to 4 bytes. Example: 24 pixels at 24 bits is 72 bytes in the
            // source and 96 in the target, since 24-bit rows are widened to 32 bits; pixelSize is
            // then 96 * 24 = 2304.
            int sourceStride = Align4(width * bitsPerPixel / 8);
            int targetBits = bitsPerPixel == 24 ? 32 : bitsPerPixel;
            int targetStride = Align4(width * targetBits / 8);
            int pixelSize = targetStride * height;

            // The sums are computed in long, so a huge colour count or pixel offset cannot
            // overflow int and slip past the check.
            if (colorCount < 0 || paletteOffset + colorCount * 4L > bmp.Length)
            {
                throw new ArgumentException("The colour table of the category icon reaches beyond the end of the file.");
            }

            if (pixelOffset + (long)sourceStride * height > bmp.Length)
            {
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture,
                    "The category icon announces {0}x{1} pixels but is only {2} bytes long.",
                    width,
                    height,
                    bmp.Length));
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // Record header: number, height, width, stride, bits, zero, pixel size, 44, colour
                // count, transparent colour, 1, pixel size + 44.
                WriteUInt16(stream, (ushort)bitmapId);
                WriteUInt16(stream, (ushort)height);
                WriteUInt16(stream, (ushort)width);
                WriteUInt16(stream, (ushort)targetStride);
                WriteUInt16(stream, (ushort)targetBits);
                WriteUInt16(stream, 0);
                WriteUInt32(stream, (uint)pixelSize);
                WriteUInt32(stream, 44);
                WriteUInt32(stream, (uint)colorCount);
                // Magenta marks the transparent pixels.
                WriteUInt32(stream, 0x00ff00ff);
                WriteUInt32(stream, 1);
                WriteUInt32(stream, (uint)(pixelSize + 44));

                // BMP rows run bottom-up, the record's rows top-down.
                byte[] pixels = new byte[pixelSize];
                // Example: with a height of 24, source row 0 (the bottom row of the BMP) goes to
                // target row 23.
                for (int row = 0; row < height; row++)
                {
                    int source = pixelOffset + row * sourceStride;
                    int target = (height - 1 - row) * targetStride;
                    if (bitsPerPixel == 24)
                    {
                        for (int column = 0; column < width; column++)
                        {
                            pixels[target + column * 4] = bmp[source + column * 3];
                            pixels[target + column * 4 + 1] = bmp[source + column * 3 + 1];
                            pixels[target + column * 4 + 2] = bmp[source + column * 3 + 2];
                            pixels[target + column * 4 + 3] = 0;
                        }
                    }
                    else if (bitsPerPixel == 32)
                    {
                        for (int column = 0; column < width; column++)
                        {
                            byte blue = bmp[source + column * 4];
                            byte green = bmp[source + column * 4 + 1];
                            byte red = bmp[source + column * 4 + 2];
                            byte alpha = bmp[source + column * 4 + 3];
                            if (alpha != 255)
                            {
                                blue = Blend(blue, BackdropBlue, alpha);
                                green = Blend(green, BackdropGreen, alpha);
                                red = Blend(red, BackdropRed, alpha);
                            }
                            pixels[target + column * 4] = blue;
                            pixels[target + column * 4 + 1] = green;
                            pixels[target + column * 4 + 2] = red;
                            pixels[target + column * 4 + 3] = 0;
                        }
                    }
                    else
                    {
                        // 8-bit rows are copied as they are; source and target strides are equal
                        // here because the depth is unchanged.
                        Buffer.BlockCopy(bmp, source, pixels, target, Math.Min(sourceStride, targetStride));
                    }
                }
                stream.Write(pixels, 0, pixels.Length);

                // The colour table with red and blue swapped.
                for (int index = 0; index < colorCount; index++)
                {
                    uint color = BitConverter.ToUInt32(bmp, paletteOffset + index * 4);
                    // Read little-endian, a BMP palette entry is 0x00RRGGBB; swapping gives
                    // 0x00BBGGRR, and the reserved top byte is dropped. Example: 0x00FF0000
                    // becomes 0x000000FF.
                    uint swapped = (color & 0x00ff0000u) >> 16 | (color & 0x000000ffu) << 16 | color & 0x0000ff00u;
                    WriteUInt32(stream, swapped);
                }

                return stream.ToArray();
            }
        }

        private static void WriteRecord(Stream output, ushort type, byte[] main, byte[] extra)
        {
            // Layout: type, flags, then either the main length alone or the total length followed
            // by the main length. Example: a 10-byte main part and a 30-byte extra part give 40,
            // then 10. An empty extra array still sets the flag and writes both lengths.
            WriteUInt16(output, type);
            WriteUInt16(output, extra == null ? (ushort)0 : FlagExtraData);
            if (extra == null)
            {
                WriteUInt32(output, (uint)main.Length);
            }
            else
            {
                WriteUInt32(output, (uint)(main.Length + extra.Length));
                WriteUInt32(output, (uint)main.Length);
            }

            output.Write(main, 0, main.Length);
            if (extra != null && extra.Length > 0)
            {
                output.Write(extra, 0, extra.Length);
            }
        }

        private static void WriteLString(Stream output, string text, Encoding encoding, string language, string field)
        {
            byte[] bytes = GetBytes(encoding, text, field);
            // The length is checked before any byte goes into the stream, so an over-long text
            // leaves nothing half-written there.
            CheckTextLength(bytes, field);
            // The 4 counts the two-byte language code and the two-byte length. Example: a 4-byte
            // name gives 8, "EN", 4, then the bytes.
            WriteUInt32(output, (uint)(bytes.Length + 4));
            WriteAscii(output, language);
            WriteUInt16(output, (ushort)bytes.Length);
            output.Write(bytes, 0, bytes.Length);
        }

        private static void WritePString(Stream output, string text, Encoding encoding, string field)
        {
            byte[] bytes = GetBytes(encoding, text, field);
            CheckTextLength(bytes, field);
            WriteUInt16(output, (ushort)bytes.Length);
            output.Write(bytes, 0, bytes.Length);
        }

        private static void CheckTextLength(byte[] bytes, string field)
        {
            if (bytes.Length > ushort.MaxValue)
            {
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture,
                    "The text of {0} is {1} bytes long; the GPI format stores at most {2} bytes per text.",
                    field,
                    bytes.Length,
                    ushort.MaxValue));
            }
        }

        private static byte[] GetBytes(Encoding encoding, string text, string field)
        {
            try
            {
                // A null text is written as an empty one, with length 0.
                return encoding.GetBytes(text ?? string.Empty);
            }
            catch (EncoderFallbackException exception)
            {
                // For a surrogate pair the exception reports both halves, so both are named;
                // otherwise the single character is.
                string character = exception.CharUnknownHigh != '\0'
                    ? string.Format(CultureInfo.InvariantCulture, "U+{0:X4} U+{1:X4}", (int)exception.CharUnknownHigh, (int)exception.CharUnknownLow)
                    : string.Format(CultureInfo.InvariantCulture, "U+{0:X4}", (int)exception.CharUnknown);
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture,
                    "The text of {0} holds the character {1} at position {2}, which code page {3} cannot store. Set GpiFile.CodePage to 65001 (UTF-8) or leave the character out.",
                    field,
                    character,
                    exception.Index,
                    encoding.CodePage), exception);
            }
        }

        private static string GetLanguage(GpiFile file)
        {
            return CheckLanguageCode(file.Language, "GpiFile.Language");
        }

        private static string CheckLanguageCode(string code, string what)
        {
            // A null or empty code becomes "EN"; anything else is trimmed and upper-cased, so " de
            // " becomes "DE". The result must be exactly two ASCII letters.
            string language = string.IsNullOrEmpty(code) ? "EN" : code.Trim().ToUpperInvariant();
            if (language.Length != 2 || !IsAsciiLetter(language[0]) || !IsAsciiLetter(language[1]))
            {
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} has to be a two letter code like \"EN\" or \"DE\"; '{1}' is not.",
                    what,
                    code));
            }

            return language;
        }

        private static bool IsAsciiLetter(char value)
        {
            return (value >= 'A' && value <= 'Z') || (value >= 'a' && value <= 'z');
        }

        internal static int ToSemicircles(double degrees)
        {
            if (double.IsNaN(degrees) || degrees < -180.0 || degrees > 180.0)
            {
                throw new ArgumentOutOfRangeException("degrees", degrees, "A coordinate has to lie between -180 and 180 degrees.");
            }

            // 2^31 semicircles make 180 degrees. Example: 90° gives 1073741824. +180° gives
            // 2147483648, which is one above int.MaxValue and is clamped; −180° gives int.MinValue
            // exactly.
            double semicircles = Math.Round(degrees * (2147483648.0 / 180.0));
            if (semicircles > int.MaxValue)
            {
                return int.MaxValue;
            }

            if (semicircles < int.MinValue)
            {
                return int.MinValue;
            }

            return (int)semicircles;
        }

        private static Encoding GetEncoding(int codePage)
        {
            if (codePage == 65001)
            {
                // UTF-8 with throwOnInvalidBytes set, so a lone surrogate raises
                // EncoderFallbackException in GetBytes, as the code-page encodings below do
                // through ExceptionFallback.
                return new UTF8Encoding(false, true);
            }

            if (codePage <= 0)
            {
                throw new NotSupportedException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Code page {0} means \"whatever this machine happens to be set to\". The same POIs would then produce different files on a german and on a japanese Windows. Set GpiFile.CodePage to 1252 or to 65001 (UTF-8).",
                    codePage));
            }

            try
            {
                // ExceptionFallback makes GetBytes throw on any character the code page lacks,
                // instead of writing '?'.
                return Encoding.GetEncoding(codePage, EncoderFallback.ExceptionFallback, DecoderFallback.ReplacementFallback);
            }
            catch (Exception exception)
            {
                throw new NotSupportedException(string.Format(
                    "Code page {0} is not available. Under .NET Core call Encoding.RegisterProvider(CodePagesEncodingProvider.Instance) beforehand or set GpiFile.CodePage to 65001 (UTF-8).",
                    codePage), exception);
            }
        }

        private static int Align4(int value)
        {
            // Rounds up to a multiple of 4. Example: 5 becomes 8, and 72 stays 72.
            return (value + 3) / 4 * 4;
        }

        private static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        private static void WriteAscii(Stream output, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }

        private static void WriteUInt16(Stream output, ushort value)
        {
            // Little-endian whatever the host: low byte first.
            output.WriteByte((byte)(value & 0xff));
            output.WriteByte((byte)((value >> 8) & 0xff));
        }

        private static void WriteUInt32(Stream output, uint value)
        {
            output.WriteByte((byte)(value & 0xff));
            output.WriteByte((byte)((value >> 8) & 0xff));
            output.WriteByte((byte)((value >> 16) & 0xff));
            output.WriteByte((byte)((value >> 24) & 0xff));
        }

        private static void WriteInt32(Stream output, int value)
        {
            // In the default unchecked context a negative value keeps its two's-complement bits;
            // −1 is written as FF FF FF FF.
            WriteUInt32(output, (uint)value);
        }

        private sealed class ByteArrayComparer : IEqualityComparer<byte[]>
        {
            /// <summary>
            /// Content equality: same length and same bytes, so two separate arrays with equal
            /// content match.
            /// </summary>
            public bool Equals(byte[] x, byte[] y)
            {
                if (x == y)
                {
                    return true;
                }

                if (x == null || y == null || x.Length != y.Length)
                {
                    return false;
                }

                for (int index = 0; index < x.Length; index++)
                {
                    if (x[index] != y[index])
                    {
                        return false;
                    }
                }

                return true;
            }

            public int GetHashCode(byte[] value)
            {
                if (value == null)
                {
                    return 0;
                }

                // FNV-1a offset basis and prime over at most the first 256 bytes, XORed with the
                // length. Arrays that differ only after byte 256 share a hash, and Equals still
                // tells them apart.
                int hash = -2128831035;
                int limit = Math.Min(value.Length, 256);
                for (int index = 0; index < limit; index++)
                {
                    hash = (hash ^ value[index]) * 16777619;
                }

                return hash ^ value.Length;
            }
        }

        private sealed class Node
        {
            /// <summary>
            /// Leaves hold the points and no children; after Split, inner nodes hold children and
            /// no points.
            /// </summary>
            public List<GpiPoint> Points = new List<GpiPoint>();
            public List<Node> Children = new List<Node>();
        }
    }
}
