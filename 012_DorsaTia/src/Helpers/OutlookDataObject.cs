using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Reads virtual files dropped from a mail program: "FileGroupDescriptor" gives the file
    /// names (FILEGROUPDESCRIPTORW, or the ANSI form), "FileContents" one stream per name, fetched
    /// by index through the COM data object. Every other format is passed through.
    /// </summary>
    public class OutlookDataObject
    {
        /// <summary>
        /// Size of one FILEDESCRIPTORW entry. The ANSI entry is 332 bytes. Both keep the file name
        /// 72 bytes into the entry.
        /// </summary>
        private const int FileDescriptorWSize = 592;
        private const int FileDescriptorASize = 332;
        private const int FileNameOffset = 72;

        private readonly System.Windows.IDataObject data;

        public OutlookDataObject(System.Windows.IDataObject data)
        {
            this.data = data;
        }

        public object GetData(string format)
        {
            switch (format)
            {
                case "FileGroupDescriptor":
                case "FileGroupDescriptorW":
                    return GetFileNames();
                case "FileContents":
                    // File contents depend on the descriptor, because the number of names decides
                    // how many streams are fetched.
                    return GetFileContents(GetFileNames().Length);
                default:
                    return data.GetData(format);
            }
        }

        private string[] GetFileNames()
        {
            // The Unicode descriptor is preferred whenever both forms are offered.
            bool unicode = data.GetDataPresent("FileGroupDescriptorW");
            using (var stream = (MemoryStream)data.GetData(unicode ? "FileGroupDescriptorW" : "FileGroupDescriptor"))
            {
                if (stream == null)
                {
                    return Array.Empty<string>();
                }
                byte[] bytes = stream.ToArray();
                // The first four bytes hold the entry count, and the entries follow back to back.
                // For example, the name of Unicode entry 1 starts at 4 + 592 + 72 = 668.
                int count = BitConverter.ToInt32(bytes, 0);
                int size = unicode ? FileDescriptorWSize : FileDescriptorASize;
                var names = new string[count];
                for (int i = 0; i < count; i++)
                {
                    int offset = 4 + i * size + FileNameOffset;
                    // The name field is 260 characters, which is 520 bytes in UTF-16 or 260 bytes
                    // in ANSI. It is cut at the first null.
                    string name = unicode
                        ? Encoding.Unicode.GetString(bytes, offset, 520)
                        : Encoding.Default.GetString(bytes, offset, 260);
                    int end = name.IndexOf('\0');
                    names[i] = end >= 0 ? name.Substring(0, end) : name;
                }
                return names;
            }
        }

        private MemoryStream[] GetFileContents(int count)
        {
            var streams = new MemoryStream[count];
            var comData = data as ComTypes.IDataObject;
            for (int i = 0; i < count; i++)
            {
                // Without the COM interface there is no index to ask by, so every slot gets
                // whatever single FileContents object the data object returns.
                streams[i] = comData != null ? GetFileContent(comData, i) : (MemoryStream)data.GetData("FileContents");
            }
            return streams;
        }

        private static MemoryStream GetFileContent(ComTypes.IDataObject comData, int index)
        {
            // lindex picks the file by its position in the descriptor. Either storage medium is
            // accepted, and the sender chooses one.
            var format = new ComTypes.FORMATETC
            {
                cfFormat = (short)System.Windows.DataFormats.GetDataFormat("FileContents").Id,
                dwAspect = ComTypes.DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                ptd = IntPtr.Zero,
                tymed = ComTypes.TYMED.TYMED_ISTREAM | ComTypes.TYMED.TYMED_HGLOBAL
            };
            comData.GetData(ref format, out ComTypes.STGMEDIUM medium);
            try
            {
                var result = new MemoryStream();
                if (medium.tymed == ComTypes.TYMED.TYMED_ISTREAM)
                {
                    var comStream = (ComTypes.IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
                    // Flag 1 (STATFLAG_NONAME) skips the name, so no string is allocated that
                    // would need freeing.
                    comStream.Stat(out ComTypes.STATSTG stat, 1);
                    var buffer = new byte[stat.cbSize];
                    comStream.Read(buffer, buffer.Length, IntPtr.Zero);
                    result.Write(buffer, 0, buffer.Length);
                    Marshal.ReleaseComObject(comStream);
                }
                else if (medium.tymed == ComTypes.TYMED.TYMED_HGLOBAL)
                {
                    int size = (int)GlobalSize(medium.unionmember);
                    // The block is unlocked in the finally block even when the copy throws.
                    IntPtr pointer = GlobalLock(medium.unionmember);
                    try
                    {
                        var buffer = new byte[size];
                        Marshal.Copy(pointer, buffer, 0, size);
                        result.Write(buffer, 0, size);
                    }
                    finally
                    {
                        GlobalUnlock(medium.unionmember);
                    }
                }
                // The stream is rewound so callers read from the start. A medium of any other type
                // yields an empty stream.
                result.Position = 0;
                return result;
            }
            finally
            {
                // Frees the HGLOBAL or releases the stream that GetData handed over, whichever
                // branch ran and even when reading failed.
                ReleaseStgMedium(ref medium);
            }
        }

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref ComTypes.STGMEDIUM medium);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr hMem);
    }
}
