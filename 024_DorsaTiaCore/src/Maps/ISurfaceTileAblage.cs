using System.Collections.Generic;
using System.IO.Compression;
using Azure.Storage.Files.Shares;
using ICSharpCode.SharpZipLib.Zip;

namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Ablage der Oberflächen-Kacheln: liefert die Dateinamen und daraus
    /// deren Pfade sowie von einem Pfad aus die Huelle der Datei (fuer die Lageprüfung).
    /// </summary>
    public interface ISurfaceTileAblage
    {
        /// <summary>Alle vorhandenen Dateinamen.</summary>
        IReadOnlyCollection<string> VorhandeneDateien();

        /// <summary>Pfad einer Kachel von ihrem Schlüssel.</summary>
        string PfadZu(string kachelSchluessel);

        /// <summary>Huelle einer vorhandenen Kachel – null, wenn der Pfad nicht
        /// zu einer solchen Datei führt.</summary>
        SurfaceBBox? HuelleLesen(string pfad);
    }
}
