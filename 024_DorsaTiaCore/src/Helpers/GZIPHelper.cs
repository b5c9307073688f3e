/*
 * Builds and reads gzip-compressed tar archives with SharpZipLib. WriteTextToTARGZ first saves the
 * text to a plain file and then packs that file. CreateTARGZFromFiles packs a given list of files.
 * GetFilesFromTARGZFile unpacks through ExtractTGZ into a fresh temp folder and lists what landed
 * there.
 */
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace DorsaTia.Core.Helpers;

/// <summary>Geteilte GZip-/TAR-Operationen.</summary>
public class GZIPHelper
{
    public static void WriteTextToTARGZ(string filename, string tarfilename, string text)
    {
        using var sw = new StreamWriter(filename, false, Encoding.Default);
        sw.Write(text.ToString());
        // The writer must be closed before the tar entry is created from the file, so its content
        // is on disk.
        sw.Close();

        var tw = TarArchive.CreateOutputTarArchive(new GZipOutputStream(File.Create(tarfilename)));

        // The root path is the archive's own folder, so files under it get entry names relative to
        // that folder.
        tw.RootPath = Path.GetDirectoryName(tarfilename);
        var entry = TarEntry.CreateEntryFromFile(filename);
        // The false argument writes only this entry and does not recurse.
        tw.WriteEntry(entry, false);
        tw.Close();
    }

    public static void CreateTARGZFromFiles(List<string> files, string tarfilename)
    {
        using Stream outStream = File.Create(tarfilename);
        using Stream gzoStream = new GZipOutputStream(outStream);
        var tarArchive = TarArchive.CreateOutputTarArchive(gzoStream);
        tarArchive.RootPath = Path.GetDirectoryName(tarfilename);
        foreach (var file in files)
        {
            var entry = TarEntry.CreateEntryFromFile(file);
            tarArchive.WriteEntry(entry, false);
        }

        tarArchive.Close();
    }

    public static List<string> GetFilesFromTARGZFile(string filename)
    {
        // Only the last extension is stripped. "data.tar.gz" yields a temp folder named
        // "data.tar".
        var outputDirectory = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(filename));
        if (Directory.Exists(outputDirectory))
        {
            // Clearing an earlier extraction keeps stale files out of the returned list.
            Directory.Delete(outputDirectory, true);
        }

        Directory.CreateDirectory(outputDirectory);
        ExtractTGZ(filename, outputDirectory);

        // Only top-level files are listed, so files from subfolders in the archive are left out.
        return Directory.EnumerateFiles(outputDirectory).ToList();
    }

    public static void ExtractTGZ(string gzArchiveName, string destFolder)
    {
        using Stream inStream = File.OpenRead(gzArchiveName);
        using var gzipStream = new GZipInputStream(inStream);
        // Entry names are decoded as UTF-8.
        using var tarStream = new TarInputStream(gzipStream, Encoding.UTF8);
        using var tarArchive = TarArchive.CreateInputTarArchive(tarStream, Encoding.UTF8);
        tarArchive.ExtractContents(destFolder);
        tarArchive.Close();
        gzipStream.Close();
        inStream.Close();
    }
}
