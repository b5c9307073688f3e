/*
 * Packs files into gzip-compressed tar archives and unpacks them with SharpZipLib. Writing layers
 * a TarArchive over a GZipOutputStream over the output file. Reading stacks a FileStream,
 * GZipInputStream, TarInputStream and TarArchive in the reverse order. GetFilesFromTARGZFile
 * extracts into a temporary folder named after the archive and lists what it finds there.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace CalleLin.Core.Helpers
{
    public class GZIPHelper
    {
        /// <summary>
        /// Writes the text to filename first, replacing any existing file and using
        /// Encoding.Default, then archives that single file into tarfilename; the text file stays
        /// on disk.
        /// </summary>
        public static void WriteTextToTARGZ(string filename, string tarfilename, string text)
        {
            using (StreamWriter file = new StreamWriter(filename, false, Encoding.Default))
            {
                file.Write(text.ToString());
                file.Close();

                ICSharpCode.SharpZipLib.Tar.TarArchive tarArchive = ICSharpCode.SharpZipLib.Tar.TarArchive.CreateOutputTarArchive(new GZipOutputStream(File.Create(tarfilename)));
                tarArchive.RootPath = System.IO.Path.GetDirectoryName(tarfilename);
                TarEntry tarEntry = TarEntry.CreateEntryFromFile(filename);
                tarArchive.WriteEntry(tarEntry, false);
                tarArchive.Close();
            }
        }

        public static void CreateTARGZFromFiles(List<string> files, string tarfilename)
        {
            using (Stream stream = File.Create(tarfilename))
            using (Stream gzipStream = new GZipOutputStream(stream))
            {
                TarArchive tarArchive = TarArchive.CreateOutputTarArchive(gzipStream);
                tarArchive.RootPath = System.IO.Path.GetDirectoryName(tarfilename);

                foreach (var file in files)
                {
                    TarEntry tarEntry = TarEntry.CreateEntryFromFile(file);
                    tarArchive.WriteEntry(tarEntry, false);
                }

                tarArchive.Close();
            }
        }


        public static List<string> GetFilesFromTARGZFile(string filename)
        {
            // Only the last extension is dropped, so route.tar.gz gives a folder named route.tar
            // under the temp path.
            var tempfolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileNameWithoutExtension(filename));

            // An existing folder of that name is deleted first, so files from an earlier
            // extraction are not returned.
            if (System.IO.Directory.Exists(tempfolder))
            {
                System.IO.Directory.Delete(tempfolder, true);
            }

            System.IO.Directory.CreateDirectory(tempfolder);

            ExtractTGZ(filename, tempfolder);

            // Lists only the files directly in the folder, so entries extracted into subfolders
            // are not returned.
            return System.IO.Directory.EnumerateFiles(tempfolder).ToList();
        }

        public static void ExtractTGZ(string gzArchiveName, string destFolder)
        {
            // Entry names in the archive are read as UTF-8.
            using (Stream inStream = File.OpenRead(gzArchiveName))
            using (Stream gzipStream = new GZipInputStream(inStream))
            using (TarInputStream tarInputStream = new TarInputStream(gzipStream, Encoding.UTF8))
            using (TarArchive tarArchive = TarArchive.CreateInputTarArchive(tarInputStream, Encoding.UTF8))
            {
                tarArchive.ExtractContents(destFolder);
                tarArchive.Close();
                gzipStream.Close();
                inStream.Close();

            }
        }
    }
}
