/*
 * Puts an Avalonia bitmap on the Windows clipboard as a CF_DIB. The pixels are copied into a
 * pinned managed buffer and placed behind a 40-byte BITMAPINFOHEADER with the rows reversed to
 * bottom-up order. That block is then copied into movable global memory and handed to the
 * clipboard. The result is false on other systems, when the clipboard cannot be opened, when
 * allocation or SetClipboardData fails, or when an exception occurs, which is logged.
 */
using System;
using System.Runtime.InteropServices;
using Avalonia.Media.Imaging;
using DorsaTia.App.Services;

namespace DorsaTia.App.Helpers;

/// <summary> Bild in die Windows-Zwischenablage legen. </summary>
public static class ZwischenablageBild
{
    /// <summary>
    /// Win32 clipboard format number for a device-independent bitmap, and the global memory flag
    /// for a movable block.
    /// </summary>
    private const UInt32 CF_DIB    = 8;
    private const UInt32 GMEM_MOVEABLE = 2;

    /// <summary>Windows-Zwischenablage verfuegbar?</summary>
    public static Boolean Unterstuetzt => OperatingSystem.IsWindows();

    /// <summary> Bild als CF_DIB in die Windows-Zwischenablage legen. </summary>
    public static Boolean Setze(Bitmap bild)
    {
        if (!Unterstuetzt)
            return false;

        try
        {
            var breite = bild.PixelSize.Width;
            var hoehe  = bild.PixelSize.Height;
            // Four bytes per pixel with no padding. Example: 100 px wide gives 400 bytes per row.
            // Because this is always a multiple of 4, it also satisfies the DWORD row alignment a
            // DIB needs.
            var zeile  = breite * 4;

            // 32-bit BGRA von oben nach unten auslesen
            var pixel  = new Byte[zeile * hoehe];
            // Pinning stops the garbage collector from moving the array while CopyPixels writes
            // through its raw address. The finally block always frees the pin.
            var griff  = GCHandle.Alloc(pixel, GCHandleType.Pinned);
            try
            {
                bild.CopyPixels(new Avalonia.PixelRect(0, 0, breite, hoehe), griff.AddrOfPinnedObject(), pixel.Length, zeile);
            }
            finally
            {
                griff.Free();
            }

            // CF_DIB: BITMAPINFOHEADER (40 Byte) + Pixel von unten nach oben
            var dib = new Byte[40 + pixel.Length];
            BitConverter.GetBytes(40).CopyTo(dib, 0);              // biSize
            BitConverter.GetBytes(breite).CopyTo(dib, 4);          // biWidth
            // A positive height marks a bottom-up DIB, which is why the loop below writes the last
            // source row first. Example: with 3 rows, source row 2 goes right after the header.
            // Header fields not written here stay zero from the array initialisation.
            BitConverter.GetBytes(hoehe).CopyTo(dib, 8);           // biHeight
            BitConverter.GetBytes((Int16)1).CopyTo(dib, 12);       // biPlanes
            BitConverter.GetBytes((Int16)32).CopyTo(dib, 14);      // biBitCount
            BitConverter.GetBytes(0).CopyTo(dib, 16);              // biCompression = BI_RGB
            BitConverter.GetBytes(pixel.Length).CopyTo(dib, 20);   // biSizeImage

            // von unten nach oben spiegeln
            for (var y = 0; y < hoehe; y++)
                Buffer.BlockCopy(pixel, (hoehe - 1 - y) * zeile, dib, 40 + y * zeile, zeile);

            // The clipboard is opened without an owner window.
            if (!OpenClipboard(IntPtr.Zero))
                return false;

            try
            {
                // Emptying the clipboard clears its earlier contents before new data is set.
                EmptyClipboard();
                var global = GlobalAlloc(GMEM_MOVEABLE, (UIntPtr)dib.Length);
                if (global == IntPtr.Zero)
                    return false;

                var locked = GlobalLock(global);
                Marshal.Copy(dib, 0, locked, dib.Length);
                GlobalUnlock(global);

                // On success the clipboard takes over the memory block, so it is not freed here.
                // On failure the block is still ours and is freed.
                if (SetClipboardData(CF_DIB, global) == IntPtr.Zero)
                {
                    GlobalFree(global);
                    return false;
                }

                return true;
            }
            finally
            {
                // The clipboard is closed on every path after a successful open, including the
                // early returns.
                CloseClipboard();
            }
        }
        catch (Exception e)
        {
            DebugLog.Write("[Zwischenablage] Bild ablegen fehlgeschlagen: " + e.Message);
            return false;
        }
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern Boolean OpenClipboard(IntPtr owner);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern Boolean CloseClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern Boolean EmptyClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetClipboardData(UInt32 format, IntPtr handle);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GlobalAlloc(UInt32 flags, UIntPtr bytes);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GlobalLock(IntPtr handle);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern Boolean GlobalUnlock(IntPtr handle);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GlobalFree(IntPtr handle);
}
