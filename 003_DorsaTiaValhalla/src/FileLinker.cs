using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DorsaTia.Valhalla;

/// <summary>
/// Brings a downloaded offline file to a second place without using the space twice: a hard
/// link where the file system allows it (same volume), else, when allowed, a copy.
/// </summary>
public static class FileLinker {
  [DllImport("kernel32.dll", EntryPoint = "CreateHardLinkW", CharSet = CharSet.Unicode, SetLastError = true)]
  private static extern bool CreateHardLinkWindows(string newFileName, string existingFileName, IntPtr securityAttributes);

  [DllImport("libc", EntryPoint = "link", SetLastError = true)]
  private static extern int LinkUnix(string existingPath, string newPath);

  /// <summary>
  /// Creates <paramref name="target"/> as a hard link of <paramref name="source"/>. False with
  /// the reason when the link cannot be made (other volume, no support, target present).
  /// </summary>
  public static bool TryCreateHardLink(string source, string target, out string detail) {
    detail = null;
    try {
      if (!File.Exists(source)) { detail = "Quelle fehlt"; return false; }
      if (File.Exists(target)) { detail = "Ziel vorhanden"; return false; }
      bool ok = OperatingSystem.IsWindows()
        ? CreateHardLinkWindows(target, source, IntPtr.Zero)
        : LinkUnix(source, target) == 0;
      if (!ok) detail = "Fehler " + Marshal.GetLastPInvokeError();
      return ok;
    } catch (Exception ex) {
      detail = ex.GetType().Name + ": " + ex.Message;
      return false;
    }
  }

  /// <summary>
  /// Links <paramref name="source"/> to <paramref name="target"/>, or copies it when linking
  /// fails and <paramref name="copyIfLinkFails"/> is set. An existing target is left alone
  /// (<see cref="LinkResult.AlreadyPresent"/>). The copy goes to a temporary file first, so an
  /// interrupted copy never leaves a half target; <paramref name="progress"/> gets the bytes
  /// copied so far. Errors of the copy are thrown.
  /// </summary>
  public static LinkResult LinkOrCopy(string source, string target, Action<long>? progress,
      CancellationToken ct, bool copyIfLinkFails) {
    if (File.Exists(target)) return LinkResult.AlreadyPresent;
    var dir = Path.GetDirectoryName(target);
    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

    if (TryCreateHardLink(source, target, out var detail)) {
      ValhallaDiag.Log("Hardlink: " + target);
      return LinkResult.HardLink;
    }
    if (!copyIfLinkFails)
      throw new IOException("Hardlink nicht möglich (" + detail + "): " + target);

    var tmp = target + ".copy";
    try {
      using (var src = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
      using (var dst = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None)) {
        var buffer = new byte[1024 * 1024];
        long done = 0;
        int read;
        while ((read = src.Read(buffer, 0, buffer.Length)) > 0) {
          ct.ThrowIfCancellationRequested();
          dst.Write(buffer, 0, read);
          done += read;
          progress?.Invoke(done);
        }
      }
      File.Move(tmp, target);
      ValhallaDiag.Log("Kopie (kein Hardlink: " + detail + "): " + target);
      return LinkResult.Copied;
    } catch {
      try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
      throw;
    }
  }
}
