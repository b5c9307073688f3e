/*
 * Collects static file utilities that work directly on the file system: guessing a text file's
 * encoding, emptying or copying directory trees, picking an unused file name and searching files
 * for text. GetEncoding checks the byte order mark first and only then falls back to
 * CheckEncodingUTF8vsANSI, which reads the whole file once or twice. The methods share no state
 * beyond the read-only character table used by that fallback, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace DorsaTia.Helpers
{
    public class FileHelper
    {
        /// <summary>
        /// Extension of the dropped mail items that go through DroppedFilesMessage; its only
        /// handler (MainViewModel.MessagesAndRenderVideo, "Dropped .Msg Files") takes Outlook .msg files.
        /// </summary>
        public static string GetCloudRouteExtension()
        {
            return ".msg";
        }

        public static Encoding GetEncoding(string filename)
        {
            // Four bytes cover the longest byte order mark tested below; for files shorter than
            // that, the unread slots stay 0.
            byte[] byteOrderMark = new byte[4];

            using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
                file.Read(byteOrderMark, 0, 4);

            if (byteOrderMark[0] == 0x2b && byteOrderMark[1] == 0x2f && byteOrderMark[2] == 0x76)
                return Encoding.UTF7;
            if (byteOrderMark[0] == 0xef && byteOrderMark[1] == 0xbb && byteOrderMark[2] == 0xbf)
                return Encoding.UTF8;
            // The UTF-32LE mark must be tested before the UTF-16LE one, because both begin with FF
            // FE and the shorter test would otherwise match first.
            if (byteOrderMark[0] == 0xff && byteOrderMark[1] == 0xfe && byteOrderMark[2] == 0 && byteOrderMark[3] == 0)
                return Encoding.UTF32; //UTF-32LE
            if (byteOrderMark[0] == 0xff && byteOrderMark[1] == 0xfe)
                return Encoding.Unicode; //UTF-16LE
            if (byteOrderMark[0] == 0xfe && byteOrderMark[1] == 0xff)
                return Encoding.BigEndianUnicode; //UTF-16BE
            if (byteOrderMark[0] == 0 && byteOrderMark[1] == 0 && byteOrderMark[2] == 0xfe && byteOrderMark[3] == 0xff)
                return new UTF32Encoding(true, true); //UTF-32BE

            // No byte order mark matched, so the content decides; null from the check means
            // neither decoding showed one of the telltale characters.
            var encoding = CheckEncodingUTF8vsANSI(filename);
            if (encoding != null)
                return encoding;

            return Encoding.Default;
        }

        /// <summary>
        /// Umlauts and sharp s: finding one of them after decoding is taken as a sign that the
        /// decoding fits the file.
        /// </summary>
        static char[] ansiCharacters = new[] { 'Ä', 'Ö', 'Ü', 'ß', 'ä', 'ü', 'ö' };

        /// <summary>
        /// Reads the file first with StreamReader's default UTF-8 decoding and returns UTF8 if any
        /// character from ansiCharacters appears. Otherwise it rereads the file as Latin1 and
        /// returns Latin1 when one appears there. Returns null when neither pass finds one, as with
        /// plain ASCII text.
        /// </summary>
        private static Encoding CheckEncodingUTF8vsANSI(string filename)
        {
            string text = null;
            using (var sr = new StreamReader(filename))
            {
                text = sr.ReadToEnd();
                sr.Close();
            }

            if (text != null && text.ToCharArray().Any(c => ansiCharacters.Contains(c)))
                return Encoding.UTF8;

            using (var sr = new StreamReader(filename, Encoding.Latin1, false))
            {
                text = sr.ReadToEnd();
                sr.Close();
            }

            if (text != null && text.ToCharArray().Any(c => ansiCharacters.Contains(c)))
                return Encoding.Latin1;

            return null;
        }

        /// <summary>
        /// Empties the directory but leaves the directory itself in place. Returns the number of
        /// files that could not be deleted, plus one if enumeration failed. A null, empty or
        /// missing path returns 0 without touching anything.
        /// </summary>
        public static int TryDeleteDirectoryContents(string directory)
        {
            int failedCount = 0;

            try
            {
                if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                    return 0;

                //1. files
                foreach (var file in Directory.GetFiles(directory))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        failedCount++;
                        Trace.WriteLine("FileHelper.TryDeleteDirectoryContents: Datei bleibt stehen: " + file + " (" + ex.Message + ")", "Warning");
                    }
                }

                //2. subfolders
                foreach (var subDirectory in Directory.GetDirectories(directory))
                {
                    // Contents are cleared first because Directory.Delete without the recursive
                    // flag only removes empty folders; failed files inside add to this count.
                    failedCount += TryDeleteDirectoryContents(subDirectory);

                    try
                    {
                        // A folder that still holds an undeletable file throws here; the failure
                        // is logged but not added to failedCount.
                        Directory.Delete(subDirectory);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("FileHelper.TryDeleteDirectoryContents: Ordner bleibt stehen: " + subDirectory + " (" + ex.Message + ")", "Warning");
                    }
                }
            }
            catch (Exception ex)
            {
                failedCount++;
                Trace.WriteLine(string.Format("FileHelper.TryDeleteDirectoryContents failed: {0} ({1})", directory, ex), "Error");
            }

            return failedCount;
        }

        public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            // Creates target if it is missing and copies subfolders depth first, then files. A
            // file that already exists in the target is kept and not overwritten.
            target.Create();
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));

            foreach (FileInfo file in source.GetFiles())
            {
                string path = Path.Combine(target.FullName, file.Name);
                if (!File.Exists(path))
                    file.CopyTo(path);
            }
        }

        /// <summary>
        /// Appends (1), (2) and so on before the extension, with no space, so C:\temp\report.txt
        /// becomes C:\temp\report(1).txt when that name is free. After 999 taken names it stops and
        /// returns null.
        /// </summary>
        public static string GetUniqueFilename(string filePath)
        {
            if (!File.Exists(filePath))
                return filePath;

            var count = 1;
            while (count < 1000)
            {
                var newPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + string.Format("({0})", count) + Path.GetExtension(filePath));
                if (!File.Exists(newPath))
                    return newPath;
                count++;
            }
            return null;
        }

        /// <summary>
        /// Reads the whole file and does an ordinal, case-sensitive match. Any exception, including
        /// an unreadable file or a null textToFind, yields false instead of propagating.
        /// </summary>
        public static bool TryFindTextInFile(string filePath, string textToFind)
        {
            try
            {
                using (var reader = new StreamReader(filePath))
                {
                    var content = reader.ReadToEnd();
                    return content != null && content.Contains(textToFind);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops at the first file that contains the text; an empty sequence returns false.
        /// </summary>
        public static bool TryFindTextInFiles(IEnumerable<string> filePaths, string textToFind)
        {
            foreach (var filePath in filePaths)
            {
                if (TryFindTextInFile(filePath, textToFind))
                    return true;
            }
            return false;
        }
    }
}
