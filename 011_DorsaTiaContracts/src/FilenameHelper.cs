/*
 * Strips characters from path and file-name strings that would make them unusable on disk or in
 * download names. Each method starts from the platform's invalid-character list and adds extra
 * separators and punctuation, so the result is the same wherever the platform list is shorter. The
 * class is internal and is called by TrackInfo and RouteInfo when they build download names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorsaTia.Contracts
{
    static class FilenameHelper
    {
        public static string RemoveInvalidCharactersFromPath(string path)
        {
            // A backslash is not added here, so backslash separators survive while forward
            // slashes, colons and the other extras are removed.
            List<char> invalidPathChars = Path.GetInvalidPathChars().ToList();

            invalidPathChars.Add('/');
            invalidPathChars.Add(':');
            invalidPathChars.Add(';');
            invalidPathChars.Add('?');
            invalidPathChars.Add(',');

            if (!String.IsNullOrEmpty(path))
            {
                // The removal loop runs only when at least one listed character occurs; duplicate
                // entries in the list do no harm, since a second Replace finds nothing.
                if (path.Any(c => invalidPathChars.Contains(c)))
                {
                    foreach (var ch in invalidPathChars)
                    {
                        path = path.Replace(ch.ToString(), "");
                    }
                }
            }
            else
            {
                // A null or empty path throws, so callers never get an empty string back for empty
                // input.
                throw new ArgumentOutOfRangeException($"Path not valid: {path}");
            }

            return path;
        }

        public static string RemoveInvalidCharactersFromFilename(string filename)
        {
            List<char> invalidFileNameChars = Path.GetInvalidFileNameChars().ToList();

            invalidFileNameChars.Add('/');
            invalidFileNameChars.Add('\\');
            invalidFileNameChars.Add(':');
            invalidFileNameChars.Add(';');
            invalidFileNameChars.Add('?');
            invalidFileNameChars.Add(',');

            if (!String.IsNullOrEmpty(filename))
            {
                // Example: "Alps: Day 1, East?" becomes "Alps Day 1 East". Characters are deleted,
                // not replaced, so neighbouring text joins up.
                if (filename.Any(c => invalidFileNameChars.Contains(c)))
                {
                    foreach(var ch in invalidFileNameChars)
                    {
                        filename = filename.Replace(ch.ToString(), "");
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException($"Filename not valid: {filename}");
            }

            return filename;
        }
    }
}
