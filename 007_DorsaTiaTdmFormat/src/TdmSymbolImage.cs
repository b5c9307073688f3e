/*
 * Holds one icon entry and judges it without decoding the whole image. Validate runs its checks in
 * a fixed order and returns the first problem it finds, and IsValid is just that result compared
 * with None. The checks run from cheap to costly: identity and declared fields, then the shape of
 * the base64 text, then the byte count implied by its length and padding, and last the PNG header.
 * Only the first 32 base64 characters are ever decoded, to read the IHDR width and height, which
 * must match Width and Height.
 */
using System;

namespace DorsaTia.TdmFormat
{
    /// <summary>Why a symbol's image failed validation.</summary>
    public enum TdmSymbolProblem
    {
        None,
        MissingId,
        UnsupportedMime,
        InvalidSize,
        MissingData,
        InvalidBase64,
        TooManyBytes,
        NotAPng,
        SizeMismatch
    }

    /// <summary>
    /// One icon bag entry, decoded just far enough to judge it.
    /// </summary>
    public class TdmSymbolImage
    {
        public string Id { get; set; }

        public string Mime { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public string Name { get; set; }

        /// <summary>PNG bytes exactly as the document carried them.</summary>
        public string Base64 { get; set; }

        public bool IsEmpty
        {
            get
            {
                // Compares the raw values with no trimming, so an Id of only spaces makes the
                // entry count as not empty, even though Validate treats that Id as missing.
                return string.IsNullOrEmpty (Id) && string.IsNullOrEmpty (Mime) && string.IsNullOrEmpty (Name)
                       && string.IsNullOrEmpty (Base64) && Width == 0 && Height == 0;
            }
        }

        public int DecodedByteCount
        {
            // Is -1 when Base64 is null, blank after trimming, or not a multiple of four
            // characters long.
            get { return CountDecodedBytes (Base64); }
        }

        public bool IsValid
        {
            get { return Validate () == TdmSymbolProblem.None; }
        }

        /// <summary>PNG's own eight byte signature.</summary>
        static readonly byte[] PngSignature =
            new byte[8] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public TdmSymbolProblem Validate ()
        {
            // The first failing check decides the result, so an entry with no id and broken data
            // reports MissingId.
            if (string.IsNullOrEmpty (TdmXml.Clean (Id)))
            {
                return TdmSymbolProblem.MissingId;
            }
            // The MIME type is trimmed and compared without regard to case, so " IMAGE/PNG "
            // passes.
            if (string.IsNullOrEmpty (Mime) || !string.Equals (Mime.Trim (), "image/png", StringComparison.OrdinalIgnoreCase))
            {
                return TdmSymbolProblem.UnsupportedMime;
            }
            if (Width <= 0 || Height <= 0 || Width > TdmConstants.SymbolMaxPixels || Height > TdmConstants.SymbolMaxPixels)
            {
                return TdmSymbolProblem.InvalidSize;
            }
            string data = TdmXml.Clean (Base64);
            if (string.IsNullOrEmpty (data))
            {
                return TdmSymbolProblem.MissingData;
            }
            if (!LooksLikeBase64 (data))
            {
                return TdmSymbolProblem.InvalidBase64;
            }
            // The count comes from the text alone. For example, 12 characters ending in one '='
            // give 3 * 3 - 1 = 8 bytes.
            int count = CountDecodedBytes (data);
            if (count <= 0)
            {
                return TdmSymbolProblem.InvalidBase64;
            }
            if (count > TdmConstants.SymbolMaxImageBytes)
            {
                return TdmSymbolProblem.TooManyBytes;
            }
            int width;
            int height;
            // Only the header is checked here; the bytes after the first 24 are never decoded.
            if (!TryReadPngSize (data, out width, out height))
            {
                return TdmSymbolProblem.NotAPng;
            }
            if (width != Width || height != Height)
            {
                return TdmSymbolProblem.SizeMismatch;
            }
            return TdmSymbolProblem.None;
        }

        /// <summary>Reads the IHDR dimensions from the front of the image without decoding it.</summary>
        public static bool TryReadPngSize (string base64, out int width, out int height)
        {
            width = 0;
            height = 0;
            string data = TdmXml.Clean (base64);
            // 32 base64 characters decode to 24 bytes: the 8 byte signature, the 4 byte chunk
            // length, the 4 byte chunk type, and 4 bytes each for width and height. A 32 character
            // slice is itself a multiple of four, so it decodes on its own.
            if (data == null || data.Length < 32)
            {
                return false;
            }
            byte[] head;
            try
            {
                head = System.Convert.FromBase64String (data.Substring (0, 32));
            }
            catch (FormatException)
            {
                return false;
            }
            // Fewer than 24 bytes result when '=' padding falls within the first 32 characters.
            if (head.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < PngSignature.Length; i++)
            {
                if (head[i] != PngSignature[i])
                {
                    return false;
                }
            }
            // IHDR must come first, chunk length thirteen, chunk type IHDR.
            if (head[8] != 0x00 || head[9] != 0x00 || head[10] != 0x00 || head[11] != 0x0D
                || head[12] != 0x49 || head[13] != 0x48 || head[14] != 0x44 || head[15] != 0x52)
            {
                return false;
            }
            // The dimensions are read big-endian. For example, bytes 00 00 01 00 give 256. A
            // leading byte of 0x80 or more makes the int negative, and the greater-than-zero test
            // below rejects it.
            width = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
            height = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
            return width > 0 && height > 0;
        }

        /// <summary>Decides whether a string is well formed base64 before its length is trusted.</summary>
        static bool LooksLikeBase64 (string data)
        {
            if (string.IsNullOrEmpty (data) || data.Length % 4 != 0)
            {
                return false;
            }
            // '=' is legal at most twice and only at the very end.
            int padding = 0;
            // Counts the trailing '=' characters so they are excluded from the character check.
            while (padding < data.Length && data[data.Length - 1 - padding] == '=')
            {
                padding++;
            }
            if (padding > 2)
            {
                return false;
            }
            if (padding >= data.Length)
            {
                return false;
            }
            // An '=' before the padding, or any whitespace or line break inside the text, falls
            // outside the allowed set and fails here.
            for (int i = 0; i < data.Length - padding; i++)
            {
                char c = data[i];
                bool ok = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')
                          || c == '+' || c == '/';
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Length implied by the padding, so the size bound is applied to the encoded
        /// text before anything is decoded.</summary>
        static int CountDecodedBytes (string base64)
        {
            string data = TdmXml.Clean (base64);
            if (data == null || data.Length % 4 != 0)
            {
                return -1;
            }
            int pad = 0;
            // Only the last two characters are inspected. For example, 8 characters ending in "=="
            // give 2 * 3 - 2 = 4 bytes.
            if (data[data.Length - 1] == '=')
            {
                pad++;
            }
            if (data.Length >= 2 && data[data.Length - 2] == '=')
            {
                pad++;
            }
            return (data.Length / 4) * 3 - pad;
        }
    }
}
