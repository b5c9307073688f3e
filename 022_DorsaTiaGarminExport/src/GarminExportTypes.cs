namespace DorsaTia.GarminExport;

/// <summary>Art der Verbindung zum Geraet.</summary>
public enum GarminConnectionKind
{
    Mtp,
    Folder,
}

/// <summary>Fehlerarten fuer den Export.</summary>
public enum GarminExportError
{
    Unknown,
    ToolsDownloadFailed,
    ToolsChecksumMismatch,
    OsmDownloadFailed,
    OsmDataInvalid,
    RegionNotSupported,
    JavaNotStartable,
    BuildFailed,
    DeviceGone,
    NotEnoughSpace,
    TargetExists,
    TransferTimeout,
    VerificationFailed,
    ForbiddenFileName,
    OldMapRemovedNewMissing,
    BuildInProgressElsewhere,
    TransferFailed,
    FileTooLargeForFat32,
    DeleteNeedsWpd,
    PartialFileLeft,
}

/// <summary>Phasen des Export-Ablaufs.</summary>
public enum GarminExportStage
{
    Tools,
    Download,
    Split,
    Build,
    Transfer,
    Verify,
    Remove,
    Done,
}

/// <summary>Ausgabequalitaet der Karte.</summary>
public enum GarminMapQuality
{
    Compact,
    Standard,
    Detailed,
}

/// <summary>Woher eine angezeigte Groesse stammt.</summary>
public enum GarminSizeKind
{
    /// <summary>Noch nichts bekannt.</summary>
    Unknown,
    /// <summary>Echte Datei im OSM-Cache.</summary>
    Cached,
    /// <summary>Grobe Schaetzung aus der abgefragten Geofabrik-Groesse.</summary>
    EstimatedFromOsm,
    /// <summary>Schaetzung aus der erkannten Karte im Geraet.</summary>
    EstimatedFromOfflineMap,
}

/// <summary>Garmin-Navigationsspeicher (<c>WindowsMtpGarminStorage</c> via
/// Shell, <c>FolderGarminStorage</c> fuer Ordner).</summary>
public interface IGarminStorage
{
    /// <summary>Anzeigename, z. B. "eTrex 22x – Internal Storage".</summary>
    string DisplayName { get; }

    /// <summary>Name des Speicherbereichs ("Internal Storage" / "SD Card"),
    /// ohne Geraetename.</summary>
    string StorageName { get; }

    /// <summary>true, wenn erkennbar eine Speicherkarte.</summary>
    bool IsMemoryCard { get; }

    /// <summary>Freier Platz in Bytes; <c>null</c> wenn das Geraet ihn nicht meldet.</summary>
    long? FreeBytes { get; }

    /// <summary>Dateien bis zur Tiefe unter der Speicherwurzel
    /// (relativer Pfad mit Backslash-Schreibweise, Groesse; Ordner mit
    /// angehaengtem Backslash und -1).</summary>
    IReadOnlyList<GarminFileEntry> ListFiles(int maxDepth);

    /// <summary>Die Garmin-Dateien im Unterordner <c>Garmin</c>:
    /// vollstaendiger relativer Pfad mit Backslash-Schreibweise, beginnend mit
    /// "Garmin\" (z. B. "Garmin\Germany_Baden-Wuerttemberg.gmap"); Groesse,
    /// -1 wenn nicht ermittelbar. Liste kann leer sein; <c>Garmin</c> kann
    /// erst beim Kopieren angelegt werden.</summary>
    IReadOnlyList<GarminFileEntry> ListGarminFolder();

    /// <summary>Kopiert die lokale Datei in den Ordner Garmin unter dem
    /// Zielnamen. Meldet die bestaetigten Byte-Werte und prueft auf Abbruch.
    /// Wirft <see cref="GarminExportException"/> ausser bei Abbruch
    /// (<see cref="OperationCanceledException"/>).</summary>
    void CopyToGarminFolder(string localPath, string targetName,
        IProgress<long>? bytesCopied, CancellationToken cancellationToken);

    /// <summary>Loescht eine Datei direkt aus dem Ordner Garmin (genau diese
    /// Schreibweise).</summary>
    void DeleteFromGarminFolder(string name, CancellationToken cancellationToken);

    /// <summary>Liest eine Datei aus <c>Garmin\</c> lokal nach; <c>false</c>,
    /// wenn sie fehlt.</summary>
    bool TryReadGarminFile(string name, string localTargetPath);
}
