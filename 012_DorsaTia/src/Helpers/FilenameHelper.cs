/*
 * Inspects and reshapes file paths without changing any files: it shortens a path for display,
 * checks its form, strips disallowed characters and adds a prefix. NextAvailableFilename builds a
 * format pattern from numberPattern and hands it to GetNextFilename, which probes the disk for a
 * free numbered name. RemoveInvalidCharactersFromPath falls back to
 * RemoveInvalidCharactersFromFilename for paths without a root. AddPrefix also sanitizes its
 * result through that filename routine.
 */
using System;
using System.IO;
using System.Linq;

namespace DorsaTia.Helpers
{
    public class FilenameHelper
    {
        /// <summary>
        /// Keeps only the last folder and the file name, so C:\data\sub\file.txt gives
        /// sub\file.txt; null or empty input gives null.
        /// </summary>
        public static string GetFilenameAndParentDirectory(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                var filename = Path.GetFileName(path);
                return Path.Combine(Directory.GetParent(path).Name, filename);
            }
            return null;
        }

        /// <summary>
        /// Accepts only a rooted path with a non-empty directory part, so a bare file.txt or a
        /// drive root like C:\ fails. Any ArgumentException from path parsing counts as invalid.
        /// The file name is read only when IncludeFileName is set, so RequireFileName without
        /// IncludeFileName always returns false.
        /// </summary>
        public static bool ValidateFilePath(string path, bool RequireDirectory, bool IncludeFileName, bool RequireFileName = false)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            string root = null;

            try
            {
                root = Path.GetPathRoot(path);
            }
            catch (ArgumentException)
            {
                return false;
            }

            if (string.IsNullOrEmpty(root))
                return false;

            string dirName = null;

            try
            {
                dirName = Path.GetDirectoryName(path);
            }
            catch (ArgumentException)
            {
                return false;
            }

            if (string.IsNullOrEmpty(dirName))
                return false;

            string fileName = null;

            if (IncludeFileName)
            {
                try
                {
                    fileName = Path.GetFileName(path);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            if (RequireFileName)
            {
                if (string.IsNullOrEmpty(fileName))
                    return false;
                // Rejects a name that holds characters not allowed in file names, rather than
                // removing them.
                if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike FileHelper.GetUniqueFilename, the number goes in with a leading space and has no
        /// upper limit; C:\x\a.txt becomes the pattern C:\x\a ({0}).txt.
        /// </summary>
        public static string NextAvailableFilename(string path)
        {
            // Short-cut if already available
            if (!File.Exists(path))
                return path;

            // If path has extension then insert the number pattern just before the extension and return next filename
            if (Path.HasExtension(path))
                return GetNextFilename(path.Insert(path.LastIndexOf(Path.GetExtension(path)), numberPattern));

            // Otherwise just append the pattern to the path and return next filename
            return GetNextFilename(path + numberPattern);
        }

        /// <summary>
        /// Takes a string.Format pattern with a {0} slot and returns a free index whose predecessor
        /// exists. When taken numbers run from 1 without gaps, that is the lowest free one. It
        /// doubles max until a free index is found, then halves the range between the last taken
        /// and the first free index. For n taken files this costs about 2·log2 n existence checks.
        /// </summary>
        private static string GetNextFilename(string pattern)
        {
            string tmp = string.Format(pattern, 1);

            // Formatting a pattern that has no placeholder returns it unchanged, which is how a
            // missing {0} is detected.
            if (tmp == pattern)
                throw new ArgumentException("The pattern must include an index place-holder", "pattern");

            if (!File.Exists(tmp))
                return tmp; // short-circuit if no matches

            int min = 1, max = 2; // min is inclusive, max is exclusive/untested

            while (File.Exists(string.Format(pattern, max)))
            {
                min = max;
                max *= 2;
            }

            // Trace with 1 to 3 taken: doubling stops at min 2, max 4; pivot 3 exists, so min
            // becomes 3 and max 4 is returned.
            while (max != min + 1)
            {
                int pivot = (max + min) / 2;
                if (File.Exists(string.Format(pattern, pivot)))
                    min = pivot;
                else
                    max = pivot;
            }

            return string.Format(pattern, max);
        }

        /// <summary>
        /// Inserted before the extension by NextAvailableFilename; the {0} slot is filled by
        /// GetNextFilename.
        /// </summary>
        static string numberPattern = " ({0})";

        /// <summary>
        /// Keeps the root untouched, so the colon in C:\ survives, then strips the listed
        /// characters from the rest while leaving backslashes; C:\a:b\c?.txt becomes C:\ab\c.txt. A
        /// path without a root is treated as a single file name, which also removes backslashes.
        /// </summary>
        public static string RemoveInvalidCharactersFromPath(string path)
        {
            var invalidPathChars = Path.GetInvalidPathChars().ToList();
            invalidPathChars.Add('/');
            invalidPathChars.Add(':');
            invalidPathChars.Add(';');
            invalidPathChars.Add('?');
            invalidPathChars.Add(',');

            var pathRoot = Path.GetPathRoot(path);
            if(string.IsNullOrEmpty(pathRoot))
                return RemoveInvalidCharactersFromFilename(path);

            var rootLength = Path.GetPathRoot(path)?.Length ?? 0;
            if (!string.IsNullOrEmpty(path))
            {
                if (path.Skip(rootLength).Any(c => invalidPathChars.Contains(c)))
                {
                    foreach (var c in invalidPathChars)
                    {
                        path = path.Substring(0, rootLength) + path.Substring(rootLength).Replace(c.ToString(), "");
                    }
                }
                return path;
            }
            throw new ArgumentOutOfRangeException("Path not valid: " + path);
        }

        /// <summary>
        /// Removes every listed character, including both slash kinds, so a path passed here
        /// collapses into one name; null or empty input throws ArgumentOutOfRangeException.
        /// </summary>
        public static string RemoveInvalidCharactersFromFilename(string filename)
        {
            var invalidFileNameChars = Path.GetInvalidFileNameChars().ToList();
            invalidFileNameChars.Add('/');
            invalidFileNameChars.Add('\\');
            invalidFileNameChars.Add(':');
            invalidFileNameChars.Add(';');
            invalidFileNameChars.Add('?');
            invalidFileNameChars.Add(',');

            if (!string.IsNullOrEmpty(filename))
            {
                if (filename.Any(c => invalidFileNameChars.Contains(c)))
                {
                    foreach (var c in invalidFileNameChars)
                    {
                        filename = filename.Replace(c.ToString(), "");
                    }
                }
                return filename;
            }
            throw new ArgumentOutOfRangeException("Filename not valid: " + filename);
        }

        /// <summary>
        /// Prefixes only the file name part and sanitizes the combined name, so invalid characters
        /// in prefix are dropped too; C:\out\a.png with prefix x_ gives C:\out\x_a.png. An empty
        /// prefix returns the input unchanged.
        /// </summary>
        public static string AddPrefix(string fileName, string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
                return fileName;
            var folder = Path.GetDirectoryName(fileName);
            var filename = Path.GetFileName(fileName);
            var filenameWithSuffix = FilenameHelper.RemoveInvalidCharactersFromFilename(prefix + filename);
            return Path.Combine(folder, filenameWithSuffix);
        }
    }
}
