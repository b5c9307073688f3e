/*
 * Holds the outcome of copying one file to the device: the file name, the device file list before
 * and after the copy, the difference between the two lists, and whether an existing file was
 * replaced.
 */
using System.Collections.Generic;

namespace DorsaTia.GarminExport
{
    /// <summary>Ergebnis des Kopiervorgangs.</summary>
    public sealed class GarminTransferResult
    {
        /// <summary>
        /// Only code inside the assembly creates instances, and all values are fixed from then on.
        /// </summary>
        internal GarminTransferResult(string fileName,
            IReadOnlyList<GarminFileEntry> before,
            IReadOnlyList<GarminFileEntry> after,
            GarminFileListDiff.Result diff,
            bool replaced)
        {
            FileName = fileName;
            Before = before;
            After = after;
            Diff = diff;
            Replaced = replaced;
        }

        public string FileName { get; }
        public IReadOnlyList<GarminFileEntry> Before { get; }
        public IReadOnlyList<GarminFileEntry> After { get; }
        public GarminFileListDiff.Result Diff { get; }
        public bool Replaced { get; }
    }
}
