using System;
using System.IO;
using System.Security.Cryptography;
using Converter = System.Convert;
using DorsaTia.DataModel;
using DorsaTia.Managers;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Import der im TDM-Format eingebetteten PNG-Icons: validiert die Bytes, legt sie content-adressiert im
    /// POI-Icon-Ordner ab (Schlüssel tdm-&lt;sha256[:12]&gt;.png) und trägt den ThumbnailName NUR ein, wenn am
    /// Objekt noch keiner gesetzt ist (Nutzeranpassungen bleiben von einem Reimport unberührt).
    /// </summary>
    public static class PoiIconImportHelper
    {
        /// <summary>
        /// Upper limit for embedded icons: 16 KiB of decoded PNG data.
        /// </summary>
        private const int MaxPngBytes = 16 * 1024;

        /// <summary>Dekodiert + validiert das PNG und legt es content-adressiert ab. Gibt den Icon-Namen zurück (null bei ungültigen Daten).</summary>
        public static string SchreibeIconDatei(string base64Png)
        {
            try
            {
                if (string.IsNullOrEmpty(base64Png))
                {
                    return null;
                }

                byte[] bytes;
                try
                {
                    // Surrounding whitespace is trimmed first, so padded values from the import
                    // data still decode.
                    bytes = Converter.FromBase64String(base64Png.Trim());
                }
                catch (FormatException)
                {
                    return null; // kein valides Base64 -> Daten kaputt/abgeschnitten, Feature still ohne Icon
                }

                // PNG-Signatur + Größendeckel
                if (bytes.Length < 16 || bytes.Length > MaxPngBytes || bytes[0] != 137 || bytes[1] != 80 || bytes[2] != 78
                    || bytes[3] != 71)
                {
                    // Rejects anything shorter than 16 bytes, anything above the limit, and data
                    // whose first four bytes don't match the PNG signature.
                    return null;
                }

                string hashKurz;
                using (SHA256 sha256 = SHA256.Create())
                {
                    // The first 6 hash bytes become 12 lowercase hex characters. Identical images
                    // therefore always map to the same file name.
                    hashKurz = BitConverter.ToString(sha256.ComputeHash(bytes), 0, 6).Replace("-", string.Empty).ToLowerInvariant();
                }

                string iconName = "tdm-" + hashKurz + ".png";
                string iconPath = CachedFileHelper.GetPOIIconPath();
                _ = Directory.CreateDirectory(iconPath);
                string datei = Path.Combine(iconPath, iconName);
                // Same name implies same content, so an existing file is reused and not rewritten.
                // Importing the same icon again costs no extra writes.
                if (!File.Exists(datei))
                {
                    File.WriteAllBytes(datei, bytes);
                }

                return iconName;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"PoiIconImportHelper.SchreibeIconDatei failed: {ex}", "Warning");
                return null;
            }
        }

        public static void UebernimmEingebettetesIcon(POIType typ, POICategory kategorie, string base64Png)
        {
            try
            {
                // The category takes precedence. The type is only considered when no category is
                // given, and either one is filled only while its ThumbnailName is still empty.
                bool hatKat = kategorie != null && string.IsNullOrEmpty(kategorie.ThumbnailName);
                bool hatTyp = kategorie == null && typ != null && string.IsNullOrEmpty(typ.ThumbnailName);
                if (!hatKat && !hatTyp)
                {
                    return; // kein Base64 nötig, wenn das Objekt bereits ein ThumbnailName trägt
                }

                string iconName = SchreibeIconDatei(base64Png);
                if (string.IsNullOrEmpty(iconName))
                {
                    return;
                }

                // The icon is registered by its full path in the POI icon folder, the same folder
                // SchreibeIconDatei wrote to.
                string iconFile = Path.Combine(CachedFileHelper.GetPOIIconPath(), iconName);
                if (hatKat)
                {
                    POIIconManager.Current.AddIcon(kategorie, iconFile);
                }
                else
                {
                    POIIconManager.Current.AddIcon(typ, iconFile);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"PoiIconImportHelper.UebernimmEingebettetesIcon failed: {ex}", "Warning");
            }
        }
    }
}
