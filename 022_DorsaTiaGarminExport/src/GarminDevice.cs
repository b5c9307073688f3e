/*
 * Describes a connected device and the files on it as immutable values. GarminFileEntry holds a
 * relative path with its size, and a trailing backslash marks a folder. GarminDevice bundles a
 * name, its storages, optional info and the connection kind, and chooses which storage to use.
 */
using System.Collections.Generic;

namespace DorsaTia.GarminExport
{
    public sealed class GarminFileEntry : System.IEquatable<GarminFileEntry>
    {
        public GarminFileEntry(string relativePath, long size)
        { RelativePath = relativePath; Size = size; }

        public string RelativePath { get; }
        public long Size { get; }
        public bool IsFolder => RelativePath.EndsWith("\\", System.StringComparison.Ordinal);
        /// <summary>
        /// Trailing backslashes are trimmed before taking the text after the last one, so "a\b\"
        /// and "a\b" both give "b". A path with no backslash comes back whole, because LastIndexOf
        /// returns -1.
        /// </summary>
        public string Name => RelativePath.TrimEnd('\\').Substring(RelativePath.TrimEnd('\\').LastIndexOf('\\') + 1);

        public override string ToString() => RelativePath + "\t" + Size;
        /// <summary>
        /// Paths compare ignoring case and sizes compare exactly. GetHashCode uses the same ordinal
        /// ignore-case comparer, so equal entries hash alike.
        /// </summary>
        public bool Equals(GarminFileEntry other)
            => other != null
            && string.Equals(RelativePath, other.RelativePath, System.StringComparison.OrdinalIgnoreCase)
            && Size == other.Size;
        public override bool Equals(object obj) => Equals(obj as GarminFileEntry);
        public override int GetHashCode()
            => System.StringComparer.OrdinalIgnoreCase.GetHashCode(RelativePath) ^ Size.GetHashCode();
    }

    public sealed class GarminDevice
    {
        public GarminDevice(string name, IReadOnlyList<IGarminStorage> storages,
                            GarminDeviceInfo info, GarminConnectionKind kind)
        { Name = name; Storages = storages; Info = info; Kind = kind; }

        public string Name { get; }
        public IReadOnlyList<IGarminStorage> Storages { get; }
        public GarminDeviceInfo Info { get; }
        public GarminConnectionKind Kind { get; }
        /// <summary>
        /// Falls back to Name when Info is null or its model is null or empty.
        /// </summary>
        public string Model => string.IsNullOrEmpty(Info?.Model) ? Name : Info.Model;

        // Bevorzugt eine Speicherkarte; sonst den ersten Speicher.
        public IGarminStorage PreferredStorage
        {
            get
            {
                foreach (IGarminStorage s in Storages)
                    if (s.IsMemoryCard) return s;
                return Storages.Count > 0 ? Storages[0] : null;
            }
        }

        public override string ToString() => Model;
    }
}
