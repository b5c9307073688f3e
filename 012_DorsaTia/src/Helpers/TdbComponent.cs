namespace DorsaTia.Helpers
{
    /// <summary>
    /// Bestandteile einer Sicherung von 012s eigenem Sicherungssatz (TdbBackupWriter, TdbRestoreRunner,
    /// TdbManifest), in Reihenfolge der Wiederherstellung: die Bestandteile von
    /// DorsaTia.Data.Backup.TdbComponent plus die Arbeitsumgebung (Workspace).
    /// </summary>
    public enum TdbComponent
    {
        Tracks,
        Routes,
        POIs,
        Settings,
        RoutingProfiles,
        Workspace,
        Garage,
    }
}
