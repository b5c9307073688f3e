/*
 * Replaces every SupportedVersions row with a single row holding the given version, using its own
 * short-lived context. It does this only when the table already has rows and the version is
 * non-empty; otherwise nothing changes.
 */
using System.Linq;
using System.Windows;
using DorsaTia.DataModel;
using DorsaTia.Managers;

namespace DorsaTia.Migrations
{
  public class MigrationWorker
  {
    public static void UpdateCurrentVersion(string currentVersion)
    {
      using (var db = new GpxDataModel())
      {
        if (db.SupportedVersions.Any() && !string.IsNullOrEmpty(currentVersion))
        {
          foreach (var sv in db.SupportedVersions.ToList())
          {
            db.SupportedVersions.Remove(sv);
          }

          var supportedVersion = db.SupportedVersions.Create();
          db.SupportedVersions.Add(supportedVersion);
          supportedVersion.Version = currentVersion;
          db.SaveChanges();
        }
      }
    }
  }
}
