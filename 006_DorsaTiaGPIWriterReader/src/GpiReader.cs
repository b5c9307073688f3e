/*
 * Parses a Garmin POI file, held wholly in memory, into a GpiFile. Read checks the GRMREC
 * signature and parses the two unprotected header records for format version, timestamp,
 * protection byte, file name and code page. It decodes the protected rest when asked to, then
 * walks the remaining records recursively through ReadRecords and Handle. A private Context
 * carries the state of that walk: encoding, format version, problem list and the per-group tables
 * of bitmaps, category names and sounds that later records refer to. Problems are collected, and
 * strict mode turns them into one exception at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DorsaTia.GPIWriterReader
{
    /// <summary>
    /// Reads Garmin POI files.
    /// <para>
    /// Every length announced in the file is checked against the space that is
    /// really left before it is honoured.
    /// </para>
    /// </summary>
    public static class GpiReader
    {
        // Record types.
        private const ushort RecHeader1 = 0x0000;
        private const ushort RecHeader2 = 0x0001;
        private const ushort RecWaypoint = 0x0002;
        private const ushort RecAlert = 0x0003;
        private const ushort RecBitmapRef = 0x0004;
        private const ushort RecBitmap = 0x0005;
        private const ushort RecCategoryRef = 0x0006;
        private const ushort RecCategory = 0x0007;
        private const ushort RecArea = 0x0008;
        private const ushort RecPoiGroup = 0x0009;
        private const ushort RecComment = 0x000a;
        private const ushort RecAddress = 0x000b;
        private const ushort RecContact = 0x000c;
        private const ushort RecImage = 0x000d;
        private const ushort RecDescription = 0x000e;
        private const ushort RecMedia = 0x0012;
        /// <summary>
        /// A record of this type ends the record list of the level it is found in; only at the top
        /// level does it mark the file as complete.
        /// </summary>
        private const ushort RecEnd = 0xffff;

        /// <summary>Flags word bit: the record carries extra data behind its main data.</summary>
        private const ushort FlagExtraData = 0x0008;

        // Availability bits of the address record.
        private const int AddrCity = 0x0001;
        private const int AddrCountry = 0x0002;
        private const int AddrState = 0x0004;
        private const int AddrPostalCode = 0x0008;
        /// <summary>
        /// Besides being the street bit, AddrStreet is used as the minimum main length of the first
        /// header record and as the offset of its file name, 16 bytes.
        /// </summary>
        private const int AddrStreet = 0x0010;

        /// <summary>
        /// Largest file accepted into memory.
        /// </summary>
        public const int MaxFileBytes = 512 * 1024 * 1024;

        // Limit on the nesting of records.
        private const int MaxRecordDepth = 64;

        // Largest icon edge accepted; anything above announces impossible sizes
        // rather than an icon.
        private const int MaxIconEdge = 1024;

        // Cap for the problems of a tolerant read, so a hopeless file produces no
        // unbounded list.
        private const int MaxProblems = 32;

        /// <summary>
        /// Opens and reads strictly; throws when the file is damaged.
        /// </summary>
        public static GpiFile ReadFile(string path)
        {
            return ReadFile(path, false);
        }

        /// <summary>
        /// See <see cref="Read(byte[], bool)"/> for what <paramref name="tolerant"/>
        /// does. Use the strict mode before importing unknown input.
        /// </summary>
        public static GpiFile ReadFile(string path, bool tolerant)
        {
            // The size check runs only for an existing file; a missing path is left to
            // File.ReadAllBytes, which throws. A file over MaxFileBytes (512 MiB, 536,870,912
            // bytes) is refused before any byte is loaded.
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            FileInfo info = new FileInfo(path);
            if (info.Exists && info.Length > MaxFileBytes)
            {
                throw new InvalidDataException(TooLargeMessage(info.Length));
            }
            return Read(File.ReadAllBytes(path), tolerant);
        }

        public static GpiFile Read(Stream input)
        {
            return Read(input, false);
        }

        public static GpiFile Read(Stream input, bool tolerant)
        {
            if (input == null) throw new ArgumentNullException("input");
            // The stream is read from its current position to its end, bounded by MaxFileBytes,
            // and the byte overload does all the parsing.
            return Read(ReadAllBounded(input), tolerant);
        }

        public static GpiFile Read(byte[] data)
        {
            return Read(data, false);
        }

        /// <summary>
        /// Reads the records of the file.
        /// <para>
        /// Strictly (the default) anything that is wrong raises an
        /// <see cref="InvalidDataException"/>.
        /// Tolerantly the file is read as far as it is readable - what cannot be
        /// read is skipped, every problem is listed in the resulting
        /// <see cref="GpiFile.Problems"/> and <see cref="GpiFile.IsComplete"/> is
        /// cleared - and only something that makes no sense at all (no file
        /// signature, a header of impossible length) still raises an exception.
        /// </para>
        /// </summary>
        public static GpiFile Read(byte[] data, bool tolerant)
        {
            if (data == null) throw new ArgumentNullException("data");

            // The signature GRMREC sits at offset 8 or, when the first header
            // record carries extra data, at offset 12.
            if (!MatchesAscii(data, 8, "GRMREC") && !MatchesAscii(data, 12, "GRMREC"))
            {
                throw new InvalidDataException("This is not a Garmin GPI file (signature GRMREC missing).");
            }
            // The Context is local to this call, so concurrent reads keep separate state, and all
            // problems end up in the returned file.
            Context ctx = new Context();
            GpiFile file = new GpiFile();
            ctx.File = file;

            // The header records are read before the rest is deobfuscated.
            int start = ReadHeaderRecords(data, file, ctx);
            if (ctx.Obfuscation != 0)
            {
                data = Deobfuscate(data, start);
            }
            // The encoding can only be chosen now, because the code page comes from the second
            // header record; until here the context uses ASCII.
            ctx.Encoding = GetEncoding(file.CodePage);

            // Depth 0 with no category and no point: top-level waypoints outside any POI group are
            // read but not stored, and only an end record at this depth sets SawEndRecord.
            ReadRecords(data, start, data.Length, ctx, null, null, 0);

            // A missing end record is a problem, so a cut-off file fails a strict read even when
            // every record before the cut was intact.
            if (!ctx.SawEndRecord)
            {
                ctx.Problem("The file ends without the end record (0xFFFF) - it is cut off.");
            }
            // GroupsSeen counts every POI group record, including those dropped for holding no
            // points.
            if (file.Categories.Count == 0 && ctx.GroupsSeen > 0)
            {
                ctx.Problem("Not one of the POI groups in this file yielded a single readable point.");
            }
            // Strict reading still parses the whole file first, so the message lists every problem
            // found, up to MaxProblems, joined by " | ".
            if (!tolerant && !file.IsComplete)
            {
                throw new InvalidDataException(
                    "This GPI file is damaged: " + string.Join(" | ", file.Problems.ToArray()));
            }
            return file;
        }

        /// <summary>
        /// Reads the stream up to the size limit; an oversized stream that cannot
        /// be seeked is rejected while it is read instead of after buffering all
        /// of it. Seekable streams are rejected up front.
        /// </summary>
        private static byte[] ReadAllBounded(Stream input)
        {
            // hintBytes only presizes the MemoryStream; it stays 0 for unseekable streams or when
            // Length throws NotSupportedException, which is swallowed.
            int hintBytes = 0;
            try
            {
                if (input.CanSeek)
                {
                    // For a seekable stream the size is known in advance, so an oversized one is
                    // refused before any byte is read.
                    long remaining = input.Length - input.Position;
                    if (remaining > MaxFileBytes) throw new InvalidDataException(TooLargeMessage(remaining));
                    // Within the limit the remaining length fits into an Int32.
                    if (remaining > 0) hintBytes = (int)remaining;
                }
            }
            catch (NotSupportedException)
            {
            }

            // Chunks of 81920 bytes; the running total is checked before each chunk is buffered,
            // so the buffer never grows past MaxFileBytes even for an endless stream.
            byte[] chunk = new byte[81920];
            using (MemoryStream buffer = new MemoryStream(hintBytes))
            {
                long total = 0;
                int read;
                while ((read = input.Read(chunk, 0, chunk.Length)) > 0)
                {
                    total += read;
                    if (total > MaxFileBytes) throw new InvalidDataException(TooLargeMessage(total));
                    buffer.Write(chunk, 0, read);
                }
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// When the size comes from a stream still being read it is only a lower bound, hence "at
        /// least".
        /// </summary>
        private static string TooLargeMessage(long size)
        {
            return string.Format(CultureInfo.InvariantCulture,
                "The GPI data is at least {0} bytes long and therefore larger than the accepted maximum of {1} bytes.",
                size, MaxFileBytes);
        }

        // Every header record carries the same frame: record type, flags word,
        // announced length of the record and, with flags-word bit 3, the length
        // of its main part in front of the extra area. Returns the start and end
        // of the main part and the end of the whole record.
        private static void ReadRecordFrame(byte[] data, int pos, ushort expectedType, string which,
            out int mainStart, out int mainEnd, out int recordEnd)
        {
            // The frame needs at least 8 bytes: type u16, flags u16 and announced length u32, all
            // little-endian.
            if (pos < 0 || pos + 8 > data.Length)
            {
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                    "The {0} header record is missing or cut off.", which));
            }
            ushort type = U16(data, pos);
            ushort flags = U16(data, pos + 2);
            long announced = U32(data, pos + 4);
            if (type != expectedType)
            {
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                    "The {0} record is not a header record.", which));
            }
            long extra;
            // With the extra-data flag a u32 at offset 8 gives the main part's length, while
            // announced still counts from the end of this 12-byte frame to the record end; without
            // it the whole record is main part.
            if ((flags & FlagExtraData) != 0)
            {
                if (pos + 12 > data.Length)
                {
                    throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                        "The {0} header record announces extra data but is cut off.", which));
                }
                extra = U32(data, pos + 8);
                mainStart = pos + 12;
            }
            else
            {
                extra = announced;
                mainStart = pos + 8;
            }
            // Both lengths are checked as longs against the bytes really left before being cast to
            // int. Example: mainStart 12, announced 30, extra 20 gives main part 12..32 and record
            // end 42, accepted only if the data holds at least 42 bytes.
            if (extra > announced || announced > data.Length - mainStart)
            {
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                    "The {0} header record reaches beyond the end of the file.", which));
            }
            mainEnd = mainStart + (int)extra;
            recordEnd = mainStart + (int)announced;
        }

        // Returns the position of the first record after both header records,
        // i.e. where the (possibly obfuscated) rest of the file starts.
        private static int ReadHeaderRecords(byte[] data, GpiFile file, Context ctx)
        {
            int firstStart, firstEnd, secondEnd;
            // The first header starts at offset 0, and its record end is where the second header
            // starts.
            ReadRecordFrame(data, 0, RecHeader1, "first", out firstStart, out firstEnd, out secondEnd);
            // The main part must reach byte 16, where the fields read below end: signature,
            // format, timestamp, protection byte and name length.
            if (firstEnd - firstStart < AddrStreet)
            {
                throw new InvalidDataException("The first header record is too short.");
            }
            if (!MatchesAscii(data, firstStart, "GRMREC"))
            {
                throw new InvalidDataException("This is not a Garmin GPI file (signature GRMREC missing).");
            }
            // Bytes 6 and 7 after the signature give the format version as two ASCII digits; it
            // later decides where address and contact records keep their strings.
            string format = Encoding.ASCII.GetString(data, firstStart + 6, 2);
            if (format != "00" && format != "01")
            {
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                    "FormatVersion '{0}' is unknown; this reader knows 00 and 01.", format));
            }
            ctx.FormatVersion = format;
            // Seconds since GarminEpoch; 0 and 0xFFFFFFFF both mean no timestamp and leave
            // TimestampUtc null.
            uint timestamp = U32(data, firstStart + 8);
            if (timestamp != 0 && timestamp != uint.MaxValue)
            {
                file.TimestampUtc = GarminEpoch.AddSeconds(timestamp);
            }
            // Byte 13 marks a protected file.
            ctx.Obfuscation = data[firstStart + 13];
            // The name length is a u16 at byte 14, and the name starts at byte 16, the value of
            // AddrStreet.
            int nameLength = U16(data, firstStart + 14);
            int pos = firstStart + AddrStreet;
            // The file name may be preceded by three bytes of zeros.
            if (nameLength > 0 && pos + 3 <= firstEnd &&
                data[pos] == 0 && data[pos + 1] == 0 && data[pos + 2] == 0)
            {
                // The three zero bytes are skipped only when a name is announced, so with
                // nameLength 6 the name is read from byte 19 to 25.
                pos += 3;
            }
            if (nameLength > 0)
            {
                // A name that does not fit is recorded as a problem rather than thrown, and
                // FileName keeps its default.
                if (nameLength <= firstEnd - pos)
                {
                    file.FileName = Encoding.ASCII.GetString(data, pos, nameLength);
                }
                else
                {
                    ctx.Problem("The file name in the header record reaches beyond that record.");
                }
            }

            int pos2, secondMainEnd, recordEnd;
            // The second header follows the first; its record end, not its main end, is where the
            // ordinary records begin.
            ReadRecordFrame(data, secondEnd, RecHeader2, "second", out pos2, out secondMainEnd, out recordEnd);
            if (secondMainEnd - pos2 < 10)
            {
                throw new InvalidDataException("The second header record is too short.");
            }
            // The code page is a u16 at byte 8 of the second header's main part, which is why at
            // least 10 bytes are required.
            file.CodePage = U16(data, pos2 + 8);
            return recordEnd;
        }

        /// <summary>Undoes the protection of everything from start to the end of the file.</summary>
        private static byte[] Deobfuscate(byte[] data, int start)
        {
            byte[] key = { 0x00, 0x00, 0x00, 0x00 };
            // The clone keeps the header bytes before start unchanged and leaves the caller's
            // array untouched.
            byte[] result = (byte[])data.Clone();
            for (int i = start; i < result.Length; i++)
            {
                // Each byte uses the key byte chosen by its distance from start modulo 4; its low
                // and high nibbles are each reduced by the matching key nibble and wrap within
                // four bits, so a nibble 0 minus 1 becomes 0xF.
                byte k = key[(i - start) & 3];
                int low = (result[i] & 0x0F) - (k & 0x0F);
                int high = ((result[i] >> 4) & 0x0F) - ((k >> 4) & 0x0F);
                result[i] = unchecked((byte)((((high & 0x0F) << 4) | (low & 0x0F)) & 0xFF));
            }
            return result;
        }

        /// <summary>
        /// Reads every record from pos up to the end record or end. Unknown
        /// record types are accounted for by their announced length, which is
        /// always verified against the space that is really left.
        /// </summary>
        private static void ReadRecords(byte[] data, int pos, int end, Context ctx,
            GpiCategory category, GpiPoint point, int depth)
        {
            // MaxRecordDepth (64) bounds the recursion through Handle; exceeding it throws even in
            // tolerant mode, because it is not routed through Problem.
            if (depth > MaxRecordDepth)
            {
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                    "The records of this GPI file are nested more than {0} levels deep.", MaxRecordDepth));
            }
            // Each record needs at least 8 bytes of frame; fewer trailing bytes before end are
            // ignored without a problem.
            while (pos + 8 <= end)
            {
                ushort type = U16(data, pos);
                ushort flags = U16(data, pos + 2);
                // The end record is recognised before its length is read, so it needs no valid
                // length; inside a nested record it only ends that level.
                if (type == RecEnd)
                {
                    if (depth == 0) ctx.SawEndRecord = true;
                    return;
                }
                long announced = U32(data, pos + 4);
                int mainStart;
                long extra;
                if ((flags & FlagExtraData) != 0)
                {
                    // A bad frame stops only this level: the caller resumes after the enclosing
                    // record, whose own end was already verified.
                    if (pos + 12 > end)
                    {
                        ctx.Problem(string.Format(CultureInfo.InvariantCulture,
                            "The record at offset {0} announces extra data but is cut off.", pos));
                        return;
                    }
                    extra = U32(data, pos + 8);
                    mainStart = pos + 12;
                }
                else
                {
                    extra = announced;
                    mainStart = pos + 8;
                }
                // recordEnd is a long, so a huge announced length cannot wrap; example: pos 100,
                // no flag, announced 40 gives mainStart 108 and recordEnd 148, which must not
                // exceed end.
                long recordEnd = mainStart + announced;
                // A record announcing more bytes than are left must never feed
                // the reader.
                if (extra > announced || recordEnd > end || recordEnd <= pos)
                {
                    ctx.Problem(string.Format(CultureInfo.InvariantCulture,
                        "The record of type {0} at offset {1} announces {2} bytes, but only {3} are left. Reading stopped here.",
                        type, pos, announced, end - mainStart));
                    return;
                }
                // extra is the main-part length when the flag is set and equals announced
                // otherwise, so extraStart equals recordEnd for records without extra data and
                // nested reads of that area find nothing.
                Handle(data, type, mainStart, (int)extra, mainStart + (int)extra, (int)recordEnd,
                    ctx, category, point, depth);
                // Moving to recordEnd skips any bytes Handle left unread, so unknown record types
                // are passed over by their verified length.
                pos = (int)recordEnd;
            }
        }

        /// <summary>
        /// Interprets one record. <paramref name="extraStart"/> is the start of
        /// the record's extra data, which always follows directly behind its main
        /// data, while <paramref name="recordEnd"/> is the end of the whole
        /// record.
        /// </summary>
        private static void Handle(byte[] data, ushort type, int mainStart, int mainLength,
            int extraStart, int recordEnd, Context ctx, GpiCategory category, GpiPoint point, int depth)
        {
            // Every case reads only within mainEnd or recordEnd, which ReadRecords has checked
            // against the data; records that need a point are ignored when point is null.
            int mainEnd = mainStart + mainLength;
            switch (type)
            {
                case RecPoiGroup:
                    ctx.GroupsSeen++;
                    int p = mainStart;
                    string groupName = ReadLString(data, ref p, mainEnd, ctx);
                    // A group without a readable name is called POI.
                    GpiCategory group = new GpiCategory(string.IsNullOrEmpty(groupName) ? "POI" : groupName);
                    // The lookup tables are replaced for each group, so bitmap, sound and category
                    // numbers refer only to records of the current group.
                    ctx.Bitmaps = new Dictionary<int, byte[]>();
                    ctx.CategoryNames = new Dictionary<int, string>();
                    ctx.Sounds = new Dictionary<int, GpiSoundFile>();
                    ctx.SoundsInOrder = new List<GpiSoundFile>();
                    // The extra records of the group are read first, then the
                    // records in its main data, both with the group as their category.
                    ReadRecords(data, extraStart, recordEnd, ctx, group, null, depth + 1);
                    // The main-data pass starts at p, just behind the group name. References are
                    // resolved as soon as a point's records are handled, so only bitmaps and
                    // sounds already read by then can be attached to it.
                    ReadRecords(data, p, mainEnd, ctx, group, null, depth + 1);
                    // The bitmap with number 0 is the symbol of the group.
                    if (ctx.Bitmaps.ContainsKey(0)) group.BitmapBmp = ctx.Bitmaps[0];
                    // A group without points is not added and is recorded as a problem, which
                    // makes a strict read fail.
                    if (group.Points.Count > 0)
                    {
                        ctx.File.Categories.Add(group);
                    }
                    else
                    {
                        ctx.Problem(string.Format(CultureInfo.InvariantCulture,
                            "The POI group '{0}' holds no point this reader understands.", group.Name));
                    }
                    break;

                // Only the extra area is walked and the area's main data is skipped; its points
                // land in the enclosing category, with no point passed on.
                case RecArea:
                    // Just a container of points.
                    ReadRecords(data, extraStart, recordEnd, ctx, category, null, depth + 1);
                    break;

                case RecWaypoint:
                    // The main part must hold latitude and longitude, 4 bytes each, plus the 3
                    // bytes skipped below: 11 bytes in all.
                    if (mainLength < 11)
                    {
                        ctx.Problem(string.Format(CultureInfo.InvariantCulture,
                            "A waypoint record at offset {0} is only {1} bytes long and cannot even hold its coordinates.",
                            mainStart, mainLength));
                        break;
                    }
                    // Coordinates are signed semicircles; FromSemicircles turns 0x40000000 into
                    // 90.0 degrees.
                    double latitude = FromSemicircles(I32(data, mainStart));
                    double longitude = FromSemicircles(I32(data, mainStart + 4));
                    // An out-of-range coordinate drops the point together with its nested records.
                    if (latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180)
                    {
                        ctx.Problem(string.Format(CultureInfo.InvariantCulture,
                            "A waypoint at offset {0} carries the impossible coordinate {1:F6}/{2:F6}.",
                            mainStart, latitude, longitude));
                        break;
                    }
                    int p2 = mainStart + 8;
                    // The three bytes after the coordinates are not read; the name LString follows
                    // them.
                    p2 += 3;
                    GpiPoint waypoint = new GpiPoint();
                    waypoint.Latitude = latitude;
                    waypoint.Longitude = longitude;
                    waypoint.Name = ReadLString(data, ref p2, mainEnd, ctx);
                    // The waypoint's extra area holds its alert, comment, address and other
                    // records, which fill in the point before it is added.
                    ReadRecords(data, extraStart, recordEnd, ctx, category, waypoint, depth + 1);
                    // A waypoint outside any POI group has no category and is discarded without a
                    // problem.
                    if (category != null) category.Points.Add(waypoint);
                    break;

                case RecAlert:
                    // Twelve bytes are needed: proximity u16 at 0, speed u16 at 2, activated at 8,
                    // alert type at 9, sound number at 10 and format at 11; bytes 4 to 7 are not
                    // read.
                    if (point == null || mainLength < 12) break;
                    GpiAlert alert = new GpiAlert();
                    alert.ProximityMeters = U16(data, mainStart);
                    int speed = U16(data, mainStart + 2);
                    // The raw speed is divided by 100 and multiplied by 3.6 for km/h, rounded to
                    // one decimal; 2778 gives 100.0.
                    alert.SpeedKmh = Math.Round(speed / 100.0 * 3.6, 1);
                    bool activated = data[mainStart + 8] != 0;
                    alert.AlertType = (GpiAlertType)data[mainStart + 9];
                    int locale = data[mainStart + 10];
                    int format = data[mainStart + 11];
                    // Format 0x20 marks an embedded recording; locale then counts
                    // the media records of the group, 1-based.
                    if (format == 0x20 && locale >= 1 && locale <= ctx.SoundsInOrder.Count)
                    {
                        // Example: locale 2, with two media records read so far in this group,
                        // selects the second one in file order.
                        alert.CustomSound = ctx.SoundsInOrder[locale - 1];
                    }
                    else if (format == 0x20 && ctx.Sounds.ContainsKey(locale - 1))
                    {
                        // Otherwise locale minus 1 is tried as a media number: one recording
                        // numbered 5 and locale 6 fail the first test but match here.
                        alert.CustomSound = ctx.Sounds[locale - 1];
                    }
                    else
                    {
                        // Without a matching recording the byte is taken as a built-in sound, even
                        // for format 0x20.
                        alert.Sound = (GpiSound)locale;
                    }
                    // An inactive alert, or one with neither proximity nor speed, leaves
                    // point.Alert unchanged.
                    if (!activated || alert.IsEmpty) break;
                    point.Alert = alert;
                    break;

                case RecComment:
                    if (point == null) break;
                    int p3 = mainStart;
                    string comment = ReadLString(data, ref p3, mainEnd, ctx);
                    // An empty comment leaves an earlier one in place, while a later non-empty one
                    // replaces it.
                    if (string.IsNullOrEmpty(comment)) break;
                    point.Comment = comment;
                    break;

                case RecDescription:
                    if (point == null || mainLength < 1) break;
                    int p4 = mainStart;
                    // Type 6 marks a plain u16-length string; any other type is read as a
                    // multilingual LString.
                    byte descriptionType = data[p4++];
                    string description = descriptionType == 6
                        ? ReadPString(data, ref p4, mainEnd, ctx.Encoding)
                        : ReadLString(data, ref p4, mainEnd, ctx);
                    if (string.IsNullOrEmpty(description)) break;
                    point.Description = description;
                    break;

                case RecAddress:
                    if (point == null || mainLength < 2) break;
                    ushort availability = U16(data, mainStart);
                    // Format 00 keeps the strings in the extra area up to the record end, format
                    // 01 in the main data behind the 2-byte availability word.
                    int addressEnd = ctx.FormatVersion == "00" ? recordEnd : mainEnd;
                    int p5 = ctx.FormatVersion == "00" ? extraStart : mainStart + 2;
                    GpiAddress address = new GpiAddress();
                    // Fields are read in fixed order (city, country, state, postal code, street),
                    // each only when its bit is set and bytes remain; availability 0x11 reads city
                    // and then street.
                    if ((availability & AddrCity) != 0 && p5 < addressEnd) address.City = ReadLString(data, ref p5, addressEnd, ctx);
                    if ((availability & AddrCountry) != 0 && p5 < addressEnd) address.Country = ReadLString(data, ref p5, addressEnd, ctx);
                    if ((availability & AddrState) != 0 && p5 < addressEnd) address.State = ReadLString(data, ref p5, addressEnd, ctx);
                    // The postal code is a plain u16-length string, not a multilingual one.
                    if ((availability & AddrPostalCode) != 0 && p5 < addressEnd)
                        address.PostalCode = ReadPString(data, ref p5, addressEnd, ctx.Encoding);
                    if ((availability & AddrStreet) != 0 && p5 < addressEnd) address.Street = ReadLString(data, ref p5, addressEnd, ctx);
                    if (address.IsEmpty) break;
                    point.Address = address;
                    break;

                case RecContact:
                    if (point == null || mainLength < 2) break;
                    ushort contactAvailability = U16(data, mainStart);
                    int contactEnd = ctx.FormatVersion == "00" ? recordEnd : mainEnd;
                    int p6 = ctx.FormatVersion == "00" ? extraStart : mainStart + 2;
                    // Bit 0 of the availability word announces the phone number; no other contact
                    // field is read.
                    if ((contactAvailability & 1) == 0 || p6 >= contactEnd) break;
                    point.PhoneNumber = ReadPString(data, ref p6, contactEnd, ctx.Encoding);
                    break;

                case RecBitmap:
                    // The first 36 bytes are the fixed bitmap header before the pixels; a later
                    // bitmap with the same number replaces the earlier one.
                    if (mainLength < 36) break;
                    int bitmapNumber = U16(data, mainStart);
                    try
                    {
                        ctx.Bitmaps[bitmapNumber] = GpiBitmapToBmp(data, mainStart, mainLength);
                    }
                    catch (InvalidDataException e)
                    {
                        // A damaged icon is recorded as a problem rather than thrown, so tolerant
                        // reading keeps the rest of the group.
                        ctx.Problem("The icon of a category could not be read: " + e.Message);
                    }
                    break;

                case RecCategory:
                    if (mainLength < 2) break;
                    int p8 = mainStart + 2;
                    // The name is stored under the u16 id in front of it; for a repeated id the
                    // last name wins.
                    ctx.CategoryNames[U16(data, mainStart)] = ReadLString(data, ref p8, mainEnd, ctx);
                    break;

                case RecMedia:
                    if (mainLength < 3) break;
                    int mediaNumber = U16(data, mainStart);
                    // The format byte follows the u16 media number; the sound bytes themselves sit
                    // in the extra area.
                    GpiSoundFormat soundFormat = (GpiSoundFormat)data[mainStart + 2];
                    int p9 = extraStart;
                    if (recordEnd - p9 < 10) break; // File type, code and data length
                    p9 += 4;                        // File type and code
                    string soundLocale = Encoding.ASCII.GetString(data, p9, 2);
                    p9 += 2;
                    long soundLength = U32(data, p9);
                    p9 += 4;
                    // The announced length is compared with the bytes left before the array is
                    // allocated, so a huge value cannot force a large allocation.
                    if (soundLength > recordEnd - p9)
                    {
                        ctx.Problem(string.Format(CultureInfo.InvariantCulture,
                            "An embedded sound announces {0} bytes, but only {1} are left in its record.",
                            soundLength, recordEnd - p9));
                        break;
                    }
                    byte[] sound = new byte[(int)soundLength];
                    Buffer.BlockCopy(data, p9, sound, 0, (int)soundLength);
                    GpiSoundFile soundFile = new GpiSoundFile(sound, soundFormat);
                    soundFile.Locale = soundLocale;
                    // Each recording is stored both by its number and in file order, the two ways
                    // an alert can refer to it.
                    ctx.Sounds[mediaNumber] = soundFile;
                    ctx.SoundsInOrder.Add(soundFile);
                    break;

                case RecBitmapRef:
                    if (point == null || mainLength < 2) break;
                    int reference = U16(data, mainStart);
                    // Reference 0 is skipped, since bitmap number 0 is the group symbol.
                    if (reference == 0) break;
                    byte[] bitmap;
                    // Only bitmaps already read in this group can be found; a missing one is
                    // recorded as a problem and the point keeps no symbol.
                    if (ctx.Bitmaps.TryGetValue(reference, out bitmap))
                    {
                        point.BitmapBmp = bitmap;
                    }
                    else
                    {
                        ctx.Problem(string.Format(CultureInfo.InvariantCulture,
                            "The point '{0}' refers to the symbol number {1}, which the file does not contain.",
                            point.Name, reference));
                    }
                    break;

                // Category references hold category ids, not an image, and are skipped.
                case RecCategoryRef:
                    break;

                // Images hold one byte, a u32 length and the bytes.
                case RecImage:
                    // At least 5 bytes: one unread byte and the u32 length; the image bytes start
                    // at mainStart + 5.
                    if (point == null || mainLength < 5) break;
                    long imageLength = U32(data, mainStart + 1);
                    if (imageLength > mainEnd - (mainStart + 5))
                    {
                        ctx.Problem(string.Format(CultureInfo.InvariantCulture,
                            "An embedded image announces {0} bytes, but only {1} are left in its record.",
                            imageLength, mainEnd - (mainStart + 5)));
                        break;
                    }
                    // Only the first non-empty image of a point is kept; later ones are ignored.
                    if (imageLength > 0 && point.ImageJpeg == null)
                    {
                        byte[] image = new byte[(int)imageLength];
                        Buffer.BlockCopy(data, mainStart + 5, image, 0, (int)imageLength);
                        point.ImageJpeg = image;
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts a bitmap record (number: u16, height, width, bytes per line and
        /// bits per pixel: u16, image size: u32 at 12, palette colours: u32 at 20,
        /// pixels from byte 36 followed by the palette) into the bytes of a BMP file.
        /// </summary>
        internal static byte[] GpiBitmapToBmp(byte[] data, int start, int length)
        {
            // The header fields are little-endian values at the offsets named above; its other
            // bytes are not read.
            int height = U16(data, start + 2);
            int width = U16(data, start + 4);
            int bytesPerLine = U16(data, start + 6);
            int bitsPerPixel = U16(data, start + 8);
            long imageSize = U32(data, start + 12);
            long paletteColors = U32(data, start + 20);

            // Every size is validated before any allocation, and each failure throws
            // InvalidDataException, which Handle turns into a problem.
            if (width <= 0 || height <= 0 || bytesPerLine <= 0 || imageSize <= 0)
            {
                throw new InvalidDataException("Bitmap record with unusable dimensions.");
            }
            switch (bitsPerPixel)
            {
                case 8:
                case 24:
                case 32:
                    break;
                default:
                    throw new InvalidDataException("Bitmap record with an unsupported colour depth.");
            }
            if (width > MaxIconEdge || height > MaxIconEdge)
            {
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                    "Bitmap record announces {0}x{1} pixels; a Garmin icon is 24x24 and anything above {2} is refused.",
                    width, height, MaxIconEdge));
            }
            // The pixels must be present as announced, not read out of whatever
            // follows them in the record.
            long minLineLength = ((long)width * bitsPerPixel + 7) / 8;
            // Example: width 24 at 24 bits needs (24*24+7)/8 = 72 bytes per line, so bytesPerLine
            // of 72 or more passes.
            if (bytesPerLine < minLineLength)
            {
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                    "Bitmap record: a line of {0} bytes cannot hold {1} pixels of {2} bit.",
                    bytesPerLine, width, bitsPerPixel));
            }
            // The long multiplication keeps 1024 lines of 65535 bytes from overflowing int.
            if ((long)bytesPerLine * height > imageSize)
            {
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                    "Bitmap record: {0} lines of {1} bytes do not fit into the announced {2} bytes of image data.",
                    height, bytesPerLine, imageSize));
            }

            long imageStart = start + 36L;
            long palette = imageStart + imageSize;
            // The pixels plus 4 bytes per palette colour must end within the record; all offsets
            // are longs, so a huge paletteColors cannot wrap.
            if (palette + paletteColors * 4 > (long)start + length)
            {
                throw new InvalidDataException("Bitmap record is shorter than announced.");
            }

            // 32 bits per pixel are written as 24 bit BMPs.
            int bmpBits = bitsPerPixel == 32 ? 24 : bitsPerPixel;
            // BMP lines are padded to a multiple of 4 bytes: width 5 at 24 bits gives 15 bytes,
            // rounded up to 16.
            int bmpLineLength = (int)((((long)width * bmpBits / 8) + 3) / 4 * 4);
            long bmpImageLength = (long)bmpLineLength * height;
            // The palette follows the 54-byte file and info header, and the pixels follow the
            // palette: 256 colours put them at 54 + 1024 = 1078.
            long pixelOffset = 54L + paletteColors * 4;
            // The same 512 MiB cap as for whole files limits the allocated BMP.
            if (pixelOffset + bmpImageLength > MaxFileBytes)
            {
                throw new InvalidDataException("Bitmap record would need an absurd amount of memory.");
            }
            byte[] bmp = new byte[(int)(pixelOffset + bmpImageLength)];

            // BMP header: "BM", file size at 2, pixel offset at 10, info header size 40 at 14,
            // width, height, one plane, bit depth, image size at 34 and used colours at 46; the
            // other fields stay 0.
            bmp[0] = 0x42; bmp[1] = 0x4D;
            W32(bmp, 2, bmp.Length);
            W32(bmp, 10, (int)pixelOffset);
            W32(bmp, 14, 40);
            W32(bmp, 18, width);
            W32(bmp, 22, height);
            W16(bmp, 26, 1);
            W16(bmp, 28, bmpBits);
            W32(bmp, 34, (int)bmpImageLength);
            W32(bmp, 46, (int)paletteColors);
            // Colours are stored red first in this record; BMP palettes are blue first.
            int colorCount = (int)paletteColors;
            for (int i = 0; i < colorCount; i++)
            {
                uint color = U32(data, (int)palette + i * 4);
                // Bytes 0 and 2 of each colour are swapped and byte 1 is kept; the masks clear the
                // fourth byte.
                uint swapped = ((color & 0x00FF0000) >> 16) | ((color & 0x000000FF) << 16) | (color & 0x0000FF00);
                W32(bmp, 54 + i * 4, (int)swapped);
            }
            // The lines are written in reverse order.
            for (int row = 0; row < height; row++)
            {
                int sourceLine = (int)imageStart + row * bytesPerLine;
                int destLine = (int)pixelOffset + (height - 1 - row) * bmpLineLength;
                // 32-bit pixels keep their first three bytes and drop the fourth, matching the 24
                // bits written in the header.
                if (bitsPerPixel == 32)
                {
                    for (int col = 0; col < width; col++)
                    {
                        bmp[destLine + col * 3] = data[sourceLine + col * 4];
                        bmp[destLine + col * 3 + 1] = data[sourceLine + col * 4 + 1];
                        bmp[destLine + col * 3 + 2] = data[sourceLine + col * 4 + 2];
                    }
                }
                else
                {
                    // Copying at most bmpLineLength bytes keeps a wide source line out of the next
                    // BMP line; padding not covered stays zero.
                    Buffer.BlockCopy(data, sourceLine, bmp, destLine, Math.Min(bytesPerLine, bmpLineLength));
                }
            }
            return bmp;
        }

        /// <summary>
        /// LString layout: a u32 total length, then sub-records of a 2-character language code, a
        /// u16 length and that many bytes. Example: total 10 holds "EN", length 6 and six text
        /// bytes.
        /// </summary>
        private static string ReadLString(byte[] data, ref int pos, int limit, Context ctx)
        {
            // Clamping limit to the array keeps a caller's limit from reaching past the data.
            if (limit > data.Length) limit = data.Length;
            if (pos < 0 || pos + 4 > limit) return string.Empty;
            long mainLength = U32(data, pos);
            pos += 4;
            // A zero or overlong total yields an empty string, with pos already moved past the
            // 4-byte length.
            if (mainLength <= 0 || mainLength > limit - pos) return string.Empty;
            int mainEnd = pos + (int)mainLength;

            // Sub-records until fewer than 4 bytes are left.
            string mainString = string.Empty;
            while (pos + 4 <= mainEnd)
            {
                string code = AsciiCode(data, pos);
                pos += 2;
                int subLength = U16(data, pos);
                pos += 2;
                // A sub-record longer than what is left ends the loop; pos is still set to mainEnd
                // below, so the caller continues behind the whole string.
                if (subLength > mainEnd - pos)
                {
                    break;
                }
                // Only the first sub-record with content becomes the result, yet every code goes
                // to NoteLanguage, so AvailableLanguages lists them all.
                bool takesEnglish = mainString.Length == 0 && subLength > 0;
                ctx.NoteLanguage(code, takesEnglish);
                if (takesEnglish)
                {
                    mainString = ctx.Encoding.GetString(data, pos, subLength);
                }
                pos += subLength;
            }
            pos = mainEnd;
            return mainString;
        }

        /// <summary>
        /// PString layout: a u16 length followed by that many bytes in the file's encoding; a zero
        /// or overlong length gives an empty string.
        /// </summary>
        private static string ReadPString(byte[] data, ref int pos, int limit, Encoding encoding)
        {
            if (limit > data.Length) limit = data.Length;
            if (pos < 0 || pos + 2 > limit) return string.Empty;
            int length = U16(data, pos);
            pos += 2;
            if (length <= 0 || length > limit - pos) return string.Empty;
            string result = encoding.GetString(data, pos, length);
            pos += length;
            return result;
        }

        /// <summary>Garmin scales coordinates as 2^31 units per 180 degrees.</summary>
        internal static double FromSemicircles(int value)
        {
            // Example: 2^30 units are 90 degrees and -2^31 units are -180 degrees.
            return value * (180.0 / 2147483648.0);
        }

        /// <summary>
        /// Encoding of the strings for the announced code page, falling back to
        /// 1252 and then ASCII.
        /// </summary>
        private static Encoding GetEncoding(int codePage)
        {
            // Code page 65001 gets a UTF-8 encoding built directly instead of looked up; zero or
            // negative code pages fall back to 1252.
            if (codePage == 65001)
            {
                // UTF-8 without byte order mark.
                return new UTF8Encoding(false);
            }
            if (codePage <= 0) codePage = 1252;
            // If the runtime cannot supply the code page, 1252 and then ASCII are tried, so this
            // method does not throw.
            try
            {
                return Encoding.GetEncoding(codePage);
            }
            catch (Exception)
            {
                try { return Encoding.GetEncoding(1252); } catch (Exception) { return Encoding.ASCII; }
            }
        }

        private static string AsciiCode(byte[] data, int offset)
        {
            if (offset < 0 || offset + 2 > data.Length) return string.Empty;
            // Strict: a language code is two printable characters.
            char c1 = (char)data[offset];
            char c2 = (char)data[offset + 1];
            // A non-printable code returns empty, which NoteLanguage ignores, but the text of that
            // sub-record is still read.
            if (c1 < 0x20 || c1 > 0x7e || c2 < 0x20 || c2 > 0x7e) return string.Empty;
            return new string(new[] { c1, c2 });
        }

        private static bool MatchesAscii(byte[] data, int offset, string text)
        {
            // Data too short for the text gives false instead of throwing; each character is
            // compared as a single byte.
            if (offset + text.Length > data.Length) return false;
            for (int i = 0; i < text.Length; i++)
            {
                if (data[offset + i] != (byte)text[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Mutable state of one Read call, passed down the recursion so that parsing keeps no
        /// static state.
        /// </summary>
        private sealed class Context
        {
            public GpiFile File;
            public int Obfuscation;
            public bool SawEndRecord;
            public int GroupsSeen;

            public void Problem(string text)
            {
                // Every problem clears IsComplete, even once the list is full; duplicate texts and
                // those beyond MaxProblems (32) are not added.
                File.IsComplete = false;
                if (File.Problems.Count < MaxProblems && !File.Problems.Contains(text))
                {
                    File.Problems.Add(text);
                }
            }

            /// <summary>
            /// Collects the codes of every translation in a string, and claims the
            /// main language for the first one taken.
            /// </summary>
            public void NoteLanguage(string code, bool taken)
            {
                if (string.IsNullOrEmpty(code)) return;
                if (!File.AvailableLanguages.Contains(code)) File.AvailableLanguages.Add(code);
                // Language is set once per read, to the code of the first string whose text was
                // taken; if none is, the GpiFile default stays.
                if (taken && !languageTaken)
                {
                    File.Language = code;
                    languageTaken = true;
                }
            }

            /// <summary>
            /// languageTaken stops later strings from changing the main language.
            /// </summary>
            private bool languageTaken;
            /// <summary>
            /// Replaced in Read once the code page is known, before any string record is decoded.
            /// </summary>
            public Encoding Encoding = Encoding.ASCII;
            /// <summary>
            /// Overwritten from the first header; "00" and "01" choose where address and contact
            /// records keep their strings.
            /// </summary>
            public string FormatVersion = "00";
            /// <summary>
            /// These tables serve records before the first POI group and are replaced at the start
            /// of each group.
            /// </summary>
            public Dictionary<int, byte[]> Bitmaps = new Dictionary<int, byte[]>();
            public Dictionary<int, string> CategoryNames = new Dictionary<int, string>();
            public Dictionary<int, GpiSoundFile> Sounds = new Dictionary<int, GpiSoundFile>();
            public List<GpiSoundFile> SoundsInOrder = new List<GpiSoundFile>();
        }

        /// <summary>
        /// Timestamps in the first header count seconds from this UTC instant.
        /// </summary>
        private static readonly DateTime GarminEpoch = new DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);

        // Little-endian reading and writing.
        private static ushort U16(byte[] d, int i) { return (ushort)(d[i] | (d[i + 1] << 8)); }
        /// <summary>
        /// Bytes are combined little-endian; shifting into int and casting keeps the top bit, so
        /// bytes FF FF FF FF give 0xFFFFFFFF.
        /// </summary>
        private static uint U32(byte[] d, int i) { return (uint)(d[i] | (d[i + 1] << 8) | (d[i + 2] << 16) | (d[i + 3] << 24)); }
        /// <summary>
        /// The same bits read as signed, so FF FF FF FF gives -1, as the signed semicircle
        /// coordinates need.
        /// </summary>
        private static int I32(byte[] d, int i) { return (int)U32(d, i); }
        private static void W16(byte[] d, int i, int v) { d[i] = (byte)(v & 0xFF); d[i + 1] = (byte)((v >> 8) & 0xFF); }
        /// <summary>
        /// Writes little-endian, the byte order of BMP headers.
        /// </summary>
        private static void W32(byte[] d, int i, int v)
        {
            d[i] = (byte)(v & 0xFF);
            d[i + 1] = (byte)((v >> 8) & 0xFF);
            d[i + 2] = (byte)((v >> 16) & 0xFF);
            d[i + 3] = (byte)((v >> 24) & 0xFF);
        }
    }
}
