/*
 * Packs files into gzip-compressed TAR archives and unpacks them into a folder using SharpZipLib.
 * ExtractTGZ reads the archive twice: ValidateEntryNames first walks every entry and rejects any
 * that would land outside the destination, and only then are the contents extracted.
 * GetFilesFromTARGZFile unpacks into a fresh per-archive folder under the GPX cache and lists the
 * files that came out.
 */
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorsaTia.Helpers
{
    public class GZIPHelper
    {
        /// <summary>
        /// Write text to a TAR.GZ file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="tarfilename">The tarfilename.</param>
        /// <param name="text">The text.</param>
        public static void WriteTextToTARGZ(string filename, string tarfilename, string text)
        {
            using (StreamWriter writer = new StreamWriter(filename, false, System.Text.Encoding.Default))
            {
                writer.Write(text.ToString());
                // Closing here flushes the text to disk before CreateEntryFromFile reads the file
                // below; the using block then disposes an already closed writer.
                writer.Close();

                TarArchive tarArchive = TarArchive.CreateOutputTarArchive(new GZipOutputStream(File.Create(tarfilename)));
                // With RootPath set to the archive's folder, entries for files inside that folder
                // are stored under names relative to it.
                tarArchive.RootPath = System.IO.Path.GetDirectoryName(tarfilename);
                TarEntry tarEntry = TarEntry.CreateEntryFromFile(filename);
                tarArchive.WriteEntry(tarEntry, false);
                tarArchive.Close();
            }
        }

        public static void CreateTARGZFromFiles(List<string> files, string tarfilename)
        {
            using (Stream outStream = File.Create(tarfilename))
            {
                using (Stream gzoStream = new GZipOutputStream(outStream))
                {
                    TarArchive tarArchive = TarArchive.CreateOutputTarArchive(gzoStream);
                    // Each file becomes one entry written with recursion off, so a directory path
                    // is not descended into.
                    tarArchive.RootPath = System.IO.Path.GetDirectoryName(tarfilename);
                    foreach (string filename in files)
                    {
                        TarEntry tarEntry = TarEntry.CreateEntryFromFile(filename);
                        tarArchive.WriteEntry(tarEntry, false);
                    }
                    tarArchive.Close();
                }
            }
        }

        /// <summary>
        /// Gets the files from TARGZ file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        public static List<string> GetFilesFromTARGZFile(string filename)
        {
            // Worked: for "trip.tar.gz" the folder is named "trip.tar", since only the last
            // extension is removed.
            string cache = System.IO.Path.Combine(PathHelper.GetGpxCache(), System.IO.Path.GetFileNameWithoutExtension(filename));
            if (Directory.Exists(cache))
            {
                // Deleting and recreating the folder means the returned list holds only files from
                // this archive, not leftovers from an earlier archive with the same name.
                Directory.Delete(cache, true);
            }
            Directory.CreateDirectory(cache);

            ExtractTGZ(filename, cache);

            // EnumerateFiles lists only the top level, so files unpacked into subfolders are not
            // returned.
            return Directory.EnumerateFiles(cache).ToList();
        }

        /// <summary>
        /// Extracts the TGZ.
        /// </summary>
        /// <param name="gzArchiveName">Name of the gz archive.</param>
        /// <param name="destFolder">The dest folder.</param>
        public static void ExtractTGZ(string gzArchiveName, string destFolder)
        {
            // Validation reads the whole archive in a separate pass; if it throws, nothing has
            // been extracted yet.
            ValidateEntryNames(gzArchiveName, destFolder);

            using (Stream inStream = File.OpenRead(gzArchiveName))
            {
                using (GZipInputStream gzipInputStream = new GZipInputStream(inStream))
                {
                    using (TarInputStream tarInputStream = new TarInputStream(gzipInputStream, System.Text.Encoding.UTF8))
                    {
                        using (TarArchive tarArchive = TarArchive.CreateInputTarArchive(tarInputStream, System.Text.Encoding.UTF8))
                        {
                            tarArchive.ExtractContents(destFolder);
                            tarArchive.Close();
                            gzipInputStream.Close();
                            inStream.Close();
                        }
                    }
                }
            }
        }

        private static void ValidateEntryNames(string gzArchiveName, string destFolder)
        {
            // The trailing separator makes the prefix test match whole folder names, so the root
            // "C:\cache\trip\" does not accept "C:\cache\trip2\a.gpx".
            string root = Path.GetFullPath(string.IsNullOrEmpty(destFolder) ? "." : destFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (Stream inStream = File.OpenRead(gzArchiveName))
            using (GZipInputStream gzipInputStream = new GZipInputStream(inStream))
            using (TarInputStream tarInputStream = new TarInputStream(gzipInputStream, System.Text.Encoding.UTF8))
            {
                TarEntry entry;
                while ((entry = tarInputStream.GetNextEntry()) != null)
                {
                    string name = entry.Name.Replace('/', Path.DirectorySeparatorChar);
                    if (Path.IsPathRooted(name))
                        name = name.Substring(Path.GetPathRoot(name).Length);
                    string fullPath = Path.GetFullPath(Path.Combine(root, name));
                    // Worked: the entry "../x.gpx" under the root "C:\cache\trip\" resolves to
                    // "C:\cache\x.gpx", fails the prefix test and throws. The second test lets
                    // through an entry that resolves to the root folder itself.
                    if (!fullPath.StartsWith(root, System.StringComparison.OrdinalIgnoreCase) && fullPath + Path.DirectorySeparatorChar != root)
                        throw new InvalidDataException("Archive entry is outside the destination folder: " + entry.Name);
                }
            }
        }
    }
}
