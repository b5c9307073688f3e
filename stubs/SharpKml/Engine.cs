// Part of the SharpKml replacement (see SharpKml.csproj): KML files, KMZ archives and the Flatten walk.
using System.IO.Compression;
using SharpKml.Base;

namespace SharpKml.Engine
{
    /// <summary>A parsed KML document.</summary>
    public sealed class KmlFile
    {
        private KmlFile(Element root)
        {
            Root = root;
        }

        /// <summary>The outermost element (a Kml for well-formed files), or null.</summary>
        public Element Root { get; }

        /// <summary>Reads a KML document from the stream.</summary>
        public static KmlFile Load(Stream input)
        {
            var parser = new Parser();
            parser.Parse(input);
            return new KmlFile(parser.Root);
        }
    }

    /// <summary>A KMZ archive: a zip holding KML documents (and their images).</summary>
    public sealed class KmzFile
    {
        private readonly byte[] data;

        private KmzFile(byte[] data)
        {
            this.data = data;
        }

        /// <summary>Reads the archive from the stream.</summary>
        public static KmzFile Open(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            var kmz = new KmzFile(copy.ToArray());
            // A stream that is no zip fails here, as with the real library.
            using (new ZipArchive(new MemoryStream(kmz.data), ZipArchiveMode.Read))
            {
            }
            return kmz;
        }

        /// <summary>
        /// The default document: the first .kml entry in archive order (doc.kml by convention), or
        /// null when the archive holds none.
        /// </summary>
        public KmlFile GetDefaultKmlFile()
        {
            using var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
            var entry = archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(".kml", StringComparison.OrdinalIgnoreCase));
            if (entry == null)
                return null;
            using var entryStream = entry.Open();
            return KmlFile.Load(entryStream);
        }
    }

    /// <summary>Walks element trees.</summary>
    public static class ElementExtensions
    {
        /// <summary>The element itself followed by all its descendants, depth first in document order.</summary>
        public static IEnumerable<Element> Flatten(this Element element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            var stack = new Stack<Element>();
            stack.Push(element);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                yield return current;
                foreach (var child in current.Children.Reverse())
                    stack.Push(child);
            }
        }
    }
}
