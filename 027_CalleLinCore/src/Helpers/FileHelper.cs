/*
 * Holds file utilities: a guess at a text file's encoding, a directory copy that keeps existing
 * files, a search for a free numbered file name, and a search of files for a string. Encoding
 * detection first checks the first four bytes for a byte order mark. Only when no mark matches
 * does it read the whole file once or twice to look for German umlauts or ß, and it falls back to
 * Encoding.Default. The text searches report every read error as no match.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace CalleLin.Core.Helpers
{
    public class FileHelper
    {
        public static Encoding GetEncoding(string filename)
        {
            var bom = new byte[4];

            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                file.Read(bom, 0, 4);
            }

            if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) return Encoding.UTF7;  //utf7  
            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) return Encoding.UTF8;  //utf8  
            // UTF-32 little-endian is tested before UTF-16 little-endian because both start with
            // FF FE; in the other order, every UTF-32 LE file would be taken as UTF-16.
            if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0) return Encoding.UTF32; //utf32  
            if (bom[0] == 0xff && bom[1] == 0xfe) return Encoding.Unicode;  //utf16  
            if (bom[0] == 0xfe && bom[1] == 0xff) return Encoding.BigEndianUnicode;  //utf16 big endian  
            if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) return new UTF32Encoding(true, true);  //utf32 big endian  

            var encoding = CheckEncodingUTF8vsANSI(filename);
            if (encoding != null)
            {
                return encoding;
            }

            return Encoding.Default;
        }

        /// <summary>
        /// Returns UTF-8 when the letters appear under StreamReader's default UTF-8 decoding,
        /// Latin-1 when they appear only under Latin-1 decoding, and null when neither read finds
        /// them, as for pure ASCII text.
        /// </summary>
        private static Encoding CheckEncodingUTF8vsANSI(string filename)
        {
            string bom = null;
            
            using (StreamReader file = new StreamReader(filename))
            {
                bom = file.ReadToEnd();
                file.Close();
            }

            var ansiCharacters = "ÄÖÜßäüö".ToCharArray();

            if (bom != null && bom.ToCharArray().Any(c => ansiCharacters.Contains(c)))
            {
                return Encoding.UTF8;
            }

            // Latin-1 decodes every byte above 127 to one character, so this second check finds
            // those letters in single-byte text.
            using (StreamReader file = new StreamReader(filename, Encoding.Latin1, false))
            {
                bom = file.ReadToEnd();
                file.Close();
            }

            if (bom != null && bom.ToCharArray().Any(c => ansiCharacters.Contains(c)))
            {
                return Encoding.Latin1;
            }
            
            return null;
        }

        public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            target.Create();
            // copy the subdirectories recursively
            foreach (DirectoryInfo dir in source.GetDirectories())
            {
                // Each subdirectory is created under the target before the recursion, so the tree
                // shape is copied even for empty folders.
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            }

            // copy the files of the directory
            foreach (FileInfo file in source.GetFiles())
            {
                var newFilePath = Path.Combine(target.FullName, file.Name);

                // don't overwrite the file in case it exists
                if (!File.Exists(newFilePath))
                {
                    file.CopyTo(newFilePath);
                }
            }
        }

        public static string GetUniqueFilename(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return filePath;
            }

            //Conflict found, try to find unique file name.
            for (int i = 1; i < 1000; i++)
            {
                // If track.gpx exists, this tries track(1).gpx, then track(2).gpx, and so on up to
                // track(999).gpx in the same folder; the method returns null when all of them
                // exist.
                string fileNameWithSuffix = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "(" + i + ")" + Path.GetExtension(filePath));

                if (!File.Exists(fileNameWithSuffix))
                {
                    return fileNameWithSuffix;
                }
            }

            return null;
        }

        /// <summary>
        /// Any exception, such as a missing or locked file, yields false, so a read failure looks
        /// the same as text that is not there.
        /// </summary>
        public static bool TryFindTextInFile(string filePath, string textToFind)
        {
            try
            {
                using (StreamReader file = new StreamReader(filePath))
                {
                    var text = file.ReadToEnd();
                    return (text != null && text.Contains(textToFind));
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops at the first file that contains the text; an empty sequence gives false.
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
