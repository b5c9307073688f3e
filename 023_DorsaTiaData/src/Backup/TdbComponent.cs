namespace DorsaTia.Data.Backup;

/// <summary>Bestandteile einer Sicherung, in Reihenfolge der Wiederherstellung.</summary>
public enum TdbComponent
{
  Tracks,
  Routes,
  POIs,
  Settings,
  RoutingProfiles,
  Garage,
}
