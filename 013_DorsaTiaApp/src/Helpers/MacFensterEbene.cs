using System;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using DorsaTia.App.Services;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Ordnet zwei Fenster per AppKit übereinander.
///
/// <c>addChildWindow:ordered:</c> hängt das Kind an das Elternfenster, sodass es
/// bei jeder Änderung der Stapelreihenfolge vor ihm bleibt;
/// <see cref="Loesen"/> hebt diese Verbindung wieder auf. Auf anderen Systemen
/// geschieht nichts.
/// </summary>
public static class MacFensterEbene
{
    private const string Objc = "/usr/lib/libobjc.dylib";

    // NSWindowOrderingMode.NSWindowAbove – das Kind vor dem Elternfenster einordnen.
    private const long NSWindowAbove = 1;

    /// <summary>
    /// Selectors are looked up by name on every call; the string is passed as ANSI/C text.
    /// </summary>
    [DllImport(Objc, EntryPoint = "sel_registerName", CharSet = CharSet.Ansi)]
    private static extern IntPtr sel_registerName(string name);

    /// <summary>
    /// objc_msgSend has no fixed signature, so each argument list it is called with needs its own
    /// declaration.
    /// </summary>
    [DllImport(Objc, EntryPoint = "objc_msgSend")]
    private static extern IntPtr msgSend(IntPtr empfaenger, IntPtr auswahl);

    /// <summary>
    /// The ordering mode is an NSInteger, which is 64-bit on current macOS, hence long rather than
    /// int.
    /// </summary>
    [DllImport(Objc, EntryPoint = "objc_msgSend")]
    private static extern void msgSend(IntPtr empfaenger, IntPtr auswahl, IntPtr arg1, long arg2);

    [DllImport(Objc, EntryPoint = "objc_msgSend")]
    private static extern void msgSend(IntPtr empfaenger, IntPtr auswahl, IntPtr arg1);

    /// <summary>
    /// Hängt das Kindfenster unter macOS vor das Elternfenster.
    /// </summary>
    public static void Anhaengen(Window kind, Window eltern)
    {
        if (!OperatingSystem.IsMacOS())
        {
            return;
        }
        try
        {
            var nativesKind = NativesFenster(kind);
            var nativeEltern = NativesFenster(eltern);
            // Both windows need native handles. Without them, nothing changes and the stacking
            // order stays as it was.
            if (nativesKind == IntPtr.Zero || nativeEltern == IntPtr.Zero)
            {
                // Eine noch nicht erzeugte Fensterfläche kommt hier vor.
                DebugLog.Write("MacFensterEbene: kein natives Fenster gefunden — Stapelreihenfolge bleibt wie bisher.");
                return;
            }
            // The message goes to the parent, with the child as its argument. Calling this again
            // for the same pair is left to AppKit.
            msgSend(nativeEltern, sel_registerName("addChildWindow:ordered:"), nativesKind, NSWindowAbove);
        }
        catch (Exception ex)
        {
            DebugLog.Write("MacFensterEbene.Anhaengen fehlgeschlagen: " + ex.Message);
        }
    }

    /// <summary>
    /// Löst das Kind wieder von seinem Elternfenster.
    /// </summary>
    public static void Loesen(Window kind, Window eltern)
    {
        if (!OperatingSystem.IsMacOS())
        {
            return;
        }
        try
        {
            var nativesKind = NativesFenster(kind);
            var nativeEltern = NativesFenster(eltern);
            // Returns silently, unlike Anhaengen, because there is nothing to detach.
            if (nativesKind == IntPtr.Zero || nativeEltern == IntPtr.Zero)
            {
                return;
            }
            // This must be sent to the same parent that was used in Anhaengen.
            msgSend(nativeEltern, sel_registerName("removeChildWindow:"), nativesKind);
        }
        catch (Exception ex)
        {
            DebugLog.Write("MacFensterEbene.Loesen fehlgeschlagen: " + ex.Message);
        }
    }

    /// <summary>
    /// Das NSWindow zum Fenster: ist das Plattform-Handle schon als NSWindow
    /// beschrieben, wird es direkt geliefert, sonst wird die NSView nach ihrem
    /// Fenster gefragt.
    /// </summary>
    private static IntPtr NativesFenster(Window fenster)
    {
        var handle = fenster.TryGetPlatformHandle();
        if (handle == null || handle.Handle == IntPtr.Zero)
        {
            return IntPtr.Zero;
        }
        // The descriptor comparison ignores case. Any other descriptor is treated as an NSView.
        if (string.Equals(handle.HandleDescriptor, "NSWindow", StringComparison.OrdinalIgnoreCase))
        {
            return handle.Handle;
        }
        // For an NSView that is not yet in a window, the result can be zero, and the callers
        // handle that.
        return msgSend(handle.Handle, sel_registerName("window"));
    }
}
