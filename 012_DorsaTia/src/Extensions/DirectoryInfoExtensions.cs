/*
 * Deletes every file and then every subdirectory, with its contents, inside a directory, but keeps
 * the directory itself. A failed deletion is traced under the Error category and the loop moves on
 * to the next item.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DorsaTia.Extensions;

public static class DirectoryInfoExtensions
{
    public static bool Empty(this DirectoryInfo directory)
    {
        var ok = false;

        foreach (var file in directory.GetFiles())
            try
            {
                file.Delete();
            }
            catch (Exception ex)
            {
                ok = true;
                Trace.WriteLine($"DirectoryInfoExtensions.Empty failed: {ex}", "Error");
            }

        foreach (var subDirectory in directory.GetDirectories())
            try
            {
                subDirectory.Delete(true);
            }
            catch (Exception ex)
            {
                ok = true;
                Trace.WriteLine($"DirectoryInfoExtensions.Empty failed: {ex}", "Error");
            }
        // True means at least one item could not be deleted; false means all were removed.
        return ok;
    }
}
