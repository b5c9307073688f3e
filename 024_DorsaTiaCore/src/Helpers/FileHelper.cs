using System.Text;

namespace DorsaTia.Core.Helpers;

/// <summary>Geteilte Dateioperationen.</summary>
public class FileHelper
{
    /// <summary>Ermittelt die Kodierung einer Datei anhand ihrer BOM, sonst anhand enthaltener Umlaute.</summary>
    public static Encoding GetEncoding(string filename)
    {
        var bom = new byte[4];
        using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
        {
            // A file shorter than four bytes leaves the rest of the buffer zero.
            file.Read(bom, 0, 4);
        }

        // Analysiere die BOM
        if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76)
             return Encoding.UTF7;
        if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf)
             return Encoding.UTF8;
        // Must come before the UTF-16LE check, since FF FE is the prefix of both marks.
        if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0)
        {
            return Encoding.UTF32; // UTF-32LE
        }

        if (bom[0] == 0xff && bom[1] == 0xfe)
        {
            return Encoding.Unicode; // UTF-16LE
        }

        if (bom[0] == 0xfe && bom[1] == 0xff)
        {
            return Encoding.BigEndianUnicode; // UTF-16BE
        }

        if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff)
        {
            return new UTF32Encoding(true, true);
        }

        // Without a BOM the content is read to decide; this reads the whole file, up to twice.
        var checkEncoding = CheckEncodingUTF8vsANSI(filename);
        if (checkEncoding != null)
        {
            return checkEncoding;
        }

        return Encoding.Default;
    }

    private static Encoding? CheckEncodingUTF8vsANSI(string filename)
    {
        // Es wird geprüft, ob die Datei als UTF8 oder als ASCII gespeichert ist. 1. Teil: UTF8
        string? text = null;
        // Reads with StreamReader's default UTF-8 decoding; finding a German umlaut this way
        // counts as UTF-8.
        using (var sr = new StreamReader(filename))
        {
            text = sr.ReadToEnd();
            sr.Close();
        }

        // Only these seven characters are looked for; text without any of them gives null and
        // falls through to Encoding.Default.
        char[] ansiCharacters = ['Ä', 'Ö', 'Ü', 'ß', 'ä', 'ü', 'ö'];
        if (text != null && text.ToCharArray().Any(c => ansiCharacters.Contains(c)))
        {
            return Encoding.UTF8;
        }

        // 2. Teil: ASCII
        using (var sr = new StreamReader(filename, Encoding.Latin1, false))
        {
            text = sr.ReadToEnd();
            sr.Close();
        }

        if (text != null && text.ToCharArray().Any(c => ansiCharacters.Contains(c)))
        {
            return Encoding.Latin1;
        }

        return null;
    }

    /// <summary>
    /// Subdirectories are copied before files in each level; the target directories are created as
    /// needed.
    /// </summary>
    public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
    {
        target.Create();
        foreach (var dir in source.GetDirectories())
        {
            CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
        }

        foreach (var file in source.GetFiles())
        {
            // Vorhandene Dateien im Ziel werden nicht ueberschrieben.
            var zielDatei = Path.Combine(target.FullName, file.Name);
            if (!File.Exists(zielDatei))
            {
                file.CopyTo(zielDatei);
            }
        }
    }

    private const string NaechsterNameMuster = " ({0})";

    /// <summary>Liefert den Pfad selbst, solange es ihn nicht gibt, sonst einen freien Namen der Form
    /// "name (n).ext". Gesucht wird mit verdoppelter Schrittweite und anschliessender Halbierung.</summary>
    public static string NextAvailableFilename(string path, Func<string, bool>? existiert = null)
    {
        // The existence check can be injected so the search can run without touching the disk.
        existiert ??= File.Exists;
        if (!existiert(path))
        {
            return path;
        }

        // The marker goes before the last extension only: "a.tar.gz" becomes "a.tar (n).gz".
        var muster = Path.HasExtension(path)
            ? path.Insert(path.LastIndexOf(Path.GetExtension(path), StringComparison.Ordinal), NaechsterNameMuster)
            : path + NaechsterNameMuster;
        var ersteKopie = string.Format(muster, 1);
        if (!existiert(ersteKopie))
        {
            return ersteKopie;
        }

        // Schrittweite verdoppeln, bis ein Name frei ist, dann die Grenze durch Halbieren eingrenzen.
        var letzteFreie = 1;
        var erstesBesetztes = 2;
        // Example: 1 to 5 taken. Probes 2, 4, 8 (free), so letzteFreie=4, erstesBesetztes=8;
        // halving probes 6 (free), 5 (taken) and ends on 6.
        while (existiert(string.Format(muster, erstesBesetztes)))
        {
            letzteFreie = erstesBesetztes;
            erstesBesetztes *= 2;
        }

        while (erstesBesetztes != letzteFreie + 1)
        {
            // Invariant: letzteFreie is taken and erstesBesetztes is free; the loop shrinks the
            // gap until they are neighbours.
            var mitte = (erstesBesetztes + letzteFreie) / 2;
            if (existiert(string.Format(muster, mitte)))
            {
                letzteFreie = mitte;
            }
            else
            {
                erstesBesetztes = mitte;
            }
        }

        return string.Format(muster, erstesBesetztes);
    }

    /// <summary>
    /// Builds "name(n).ext" without a space, unlike NextAvailableFilename; gives null after 999
    /// taken names.
    /// </summary>
    public static string? GetUniqueFilename(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return filePath;
        }

        // Neuen Dateinamen erstellen
        for (var i = 1; i < 1000; i++)
        {
            var newFilePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + $"({i})" + Path.GetExtension(filePath));
            if (!File.Exists(newFilePath))
            {
                return newFilePath;
            }
        }

        return null;
    }

    /// <summary>Prueft, ob eine Datei den angegebenen Text enthaelt; Lesefehler ergeben false.</summary>
    public static bool TryFindTextInFile(string filePath, string textToFind)
    {
        try
        {
            using var reader = new StreamReader(filePath);
            var text = reader.ReadToEnd();
            return text != null && text.Contains(textToFind);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>Wie <see cref="TryFindTextInFile(string, string)"/> für mehrere Dateien. Liefert true, sobald eine Datei den Text enthält.</summary>
    public static bool TryFindTextInFiles(IEnumerable<string> filePaths, string textToFind)
    {
        foreach (var currentFilePath in filePaths)
        {
            if (TryFindTextInFile(currentFilePath, textToFind))
            {
                return true;
            }
        }

        return false;
    }
}
