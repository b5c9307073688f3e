using System;
using System.IO;

namespace DorsaTia.Common.Downloads
{
    /// <summary>
    /// Files of one installed offline pack inside its region folder: the pack file itself plus
    /// the leftovers of an unfinished download (".part" and its ".part.etag" meta).
    /// </summary>
    public static class OfflinePackFiles
    {
        /// <summary>
        /// Deletes the pack file and its download leftovers in <paramref name="regionDir"/>, then
        /// the folder when nothing else is left in it (a region folder may also hold the packs of
        /// other catalogs). False with the reason when a file cannot be deleted, e.g. because it is
        /// in use; the pack file then stays untouched.
        /// </summary>
        public static bool DeletePack(string regionDir, string packFileName, out string reason)
        {
            reason = null;
            try
            {
                if (string.IsNullOrEmpty(regionDir) || !Directory.Exists(regionDir)) return true;
                var pack = Path.Combine(regionDir, packFileName);
                // The pack goes first: when it is held open, nothing else is removed either.
                foreach (var file in new[] { pack, pack + ".part", pack + ".part.etag" })
                {
                    if (File.Exists(file)) File.Delete(file);
                }

                if (Directory.GetFileSystemEntries(regionDir).Length == 0)
                    Directory.Delete(regionDir);
                return true;
            }
            catch (Exception ex)
            {
                reason = ex.GetType().Name + ": " + ex.Message;
                return false;
            }
        }
    }
}
