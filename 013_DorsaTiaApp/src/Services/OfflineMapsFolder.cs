using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DorsaTia.App.Services;

// Where the offline map packs (display maps + Valhalla) physically live. By default that's AppData, but the user can
// pick any folder (an SD card, a big data disk) so the packs aren't stuck on a small system drive.
// This class is the single place that (a) resolves the configured base folder, (b) validates a chosen one, and
// (c) migrates existing packs between volumes with a chunked-copy fallback that rolls back if the move fails.
//
// Kept UI-free and I/O-only.
public static class OfflineMapsFolder
{
	// Subfolders under the base folder that hold map packs; only these are moved and counted.
	public static readonly string[] PackFolders = { "displaymaps", "valhalla" };

	public const string SettingKey = "OfflineMapsFolder";

	// Filesystem-comparison rule: on a case-insensitive volume (Windows) "C:\x" and "c:\\x" are the same place.
	private const StringComparison PathComparison = StringComparison.OrdinalIgnoreCase;

	// ----------------------------------------------------------------- resolution

	// The effective base folder: the user's choice when it exists on disk, otherwise the built-in AppData folder (which
	// is the default and also the fallback when a configured volume dropped off)..
	public static string ResolveBase(string configured, string appDataFolder)
	{
		// A configured folder on a volume that is no longer mounted fails Directory.Exists, so the
		// packs are read from AppData again instead of from a missing path. A blank setting counts
		// as "no override".
		if (!string.IsNullOrWhiteSpace(configured) && Directory.Exists(configured))
			return configured;

		return appDataFolder;
	}

	// Why a candidate packs-folder value can (or can't) be accepted. Surfaced to the UI so it can explain a refusal.
	public enum ChangeValidation
	{
		Ok,
		EmptyPath,
		SameFolder,
		Recursion,    // new folder nests inside the current one or vice versa — copying would recurse into itself
	}

	// Pure normalised string compare + rule. "Old" is the effective current base (configured-or-AppData), so it's
	// never null and never misread as "no custom folder" — a caller can't mis-pick it when there's no override.
	public static ChangeValidation ValidateChange(string oldBase, string newFolder)
	{
		if (string.IsNullOrWhiteSpace(newFolder))
			return ChangeValidation.EmptyPath;

		string a, b;

		try
		{
			// Both sides go through GetFullPath and lose any trailing separator, so "D:\maps\" and
			// "D:\maps" compare equal below.
			a = Normalize(oldBase);
			b = Normalize(newFolder);
		}
		catch
		{
			// GetFullPath throws for paths containing NUL / invalid chars. Surface them as an empty/invalid path rather
			// than letting an exception escape into the settings-saved flow (which must never crash the UI).
			return ChangeValidation.EmptyPath;
		}

		// This is checked before recursion. IsUnder needs a strictly longer child, so equal paths
		// would otherwise come back as Ok.
		if (string.Equals(a, b, PathComparison))
			return ChangeValidation.SameFolder;

		// Both directions matter. A new folder inside the old base would be copied into itself,
		// and an old base inside the new folder would be both source and target.
		if (IsUnder(b, a) || IsUnder(a, b))
			return ChangeValidation.Recursion;

		return ChangeValidation.Ok;
	}

	// True when the chosen folder already contains a non-empty displaymaps/ or valhalla/ — i.e. the user pointed at one
	// they already have therefore adopt it (packs light up, no copy) rather than trying to overwrite it.
	public static bool TargetHasExistingPacks(string newFolder)
	{
		foreach (string folder in PackFolders)
		{
			// A folder holding only empty subfolders still counts as existing packs, because any
			// entry at all makes the check pass.
			string p = Path.Combine(newFolder, folder);

			if (Directory.Exists(p) && Directory.EnumerateFileSystemEntries(p).Any())
				return true;
		}

		return false;
	}

	// The pack folders to move and their combined size in bytes.
	public sealed record MovePlan(IReadOnlyList<string> Folders, long TotalBytes);

	// ----------------------------------------------------------------- migration

	// Which of displaymaps/ + valhalla/ exist (and are non-empty) under the old base, with their total size — the list
	// the UI reports moving and the byte-progress denominator. Empty plan when there are no packs yet.
	public static MovePlan PlanMove(string oldBase, string newFolder)
	{
		var folders = new List<string>();
		long total = 0;

		foreach (string folder in PackFolders)
		{
			string src = Path.Combine(oldBase, folder);

			if (!Directory.Exists(src))
				continue;

			// Only non-empty folders count as "existing" (a just-created empty displaymaps/ isn't a move candidate).
			if (!Directory.EnumerateFileSystemEntries(src).Any())
				continue;

			folders.Add(folder);
			// This size is the progress denominator. Files that can't be read add 0, so the final
			// "done" may come out larger than this total.
			total += DirectorySize(src);
		}

		return new MovePlan(folders, total);
	}

	// Copy (rename-first when on the same volume) displaymaps/ + valhalla/ from the old base to the new folder, then
	// remove the originals ONLY after a successful whole-copy — so a failed copy leaves the data intact. Reports bytes
	// done/total to drive the progress bar. Does not touch settings.json or the bundled samples.
	public static void MovePacks(string oldBase, string newFolder,
		IProgress<(long done, long total)>? progress = null, CancellationToken ct = default)
	{
		var plan = PlanMove(oldBase, newFolder);

		// The target is created before the checks below, so a refused move can still leave an
		// empty newFolder behind.
		Directory.CreateDirectory(newFolder);

		if (progress is not null)
			progress.Report((0, plan.TotalBytes));

		// Clean out a stale EMPTY target folder (Directory.Move can't overwrite an existing directory even when it's
		// empty) — never delete one that still holds data; that case throws instead.
		foreach (string folder in plan.Folders)
		{
			string dst = Path.Combine(newFolder, folder);

			if (Directory.Exists(dst))
			{
				if (Directory.EnumerateFileSystemEntries(dst).Any())
					throw new IOException($"Target already contains a non-empty '{folder}' folder.");

				// The delete is non-recursive, so it only ever removes the empty folder just
				// checked and never user data.
				Directory.Delete(dst, recursive: false);
			}
		}

		if (IsSameVolume(oldBase, newFolder))
		{
			// Rename-first ONLY when source and destination appear to share a volume root. On a different volume, never
			// attempt the rename and go straight to the chunked copy. (If the roots can't be determined we ALSO fall to
			// copy, which is always correct. A rename that still fails with an IO error falls back to the copy below.)
			try
			{
				// MoveByRename runs only after the empty-target cleanup above. Directory.Move
				// fails when the destination exists.
				MoveByRename(oldBase, newFolder, plan, progress, ct);
			}
			catch (IOException)
			{
				// Rename failed mid-way; the helper rolled its own moves back. Reset the progress to zero before starting
				// the copy fallback path's accounting.
				if (progress is not null)
					progress.Report((0, plan.TotalBytes));

				MoveByCopyThenDelete(oldBase, newFolder, plan, progress, ct);
			}
		}
		else
		{
			MoveByCopyThenDelete(oldBase, newFolder, plan, progress, ct);
		}

		if (progress is not null)
			progress.Report((plan.TotalBytes, plan.TotalBytes));
	}

	// True when both absolute paths resolve to the same volume (case-insensitive on Windows). Returns false if the roots
	// can't be determined, so the caller falls through to the chunked-copy path — always correct, just slower.
	private static bool IsSameVolume(string a, string b)
	{
		try
		{
			string ra = Path.GetPathRoot(Path.GetFullPath(a))!;
			string rb = Path.GetPathRoot(Path.GetFullPath(b))!;
			// An empty root means the volume can't be identified. Returning false then sends the
			// move down the copy path.
			return !string.IsNullOrEmpty(ra) && string.Equals(ra, rb, PathComparison);
		}
		catch
		{
			return false;
		}
	}

	// Production callers go through MovePacks, which only invokes MoveByRename on a same-volume pair.
	internal static void MoveByRename(string oldBase, string newFolder, MovePlan plan,
		IProgress<(long done, long total)>? progress, CancellationToken ct)
	{
		long total = plan.TotalBytes;
		long done = 0;
		var moved = new List<(string Src, string Dst)>();

		try
		{
			foreach (string folder in plan.Folders)
			{
				// Cancellation is honoured only between folders. A single Directory.Move can't be
				// interrupted.
				ct.ThrowIfCancellationRequested();

				string src = Path.Combine(oldBase, folder);
				string dst = Path.Combine(newFolder, folder);

				// The pair is recorded only after a successful move, so rollback never tries to
				// move back a folder that never left.
				Directory.Move(src, dst);
				moved.Add((src, dst));

				// Same-volume rename is fast; still report the moved folder's size as progress.
				done += DirectorySize(dst);

				if (progress is not null)
					progress.Report((done, total));
			}
		}
		catch
		{
			// Roll back ONLY what we moved this session, so the sources are back in place.
			// Swallow rollback errors so the original exception surfaces.
			foreach (var (src, dst) in moved)
			{
				try
				{
					// A pair is restored only when the source is gone and the destination is still
					// present. This avoids moving onto an existing source or moving a folder that
					// has vanished.
					if (!Directory.Exists(src) && Directory.Exists(dst))
						Directory.Move(dst, src);
				}
				catch { }
			}

			throw;
		}
	}

	// Production callers go through MovePacks.
	internal static void MoveByCopyThenDelete(string oldBase, string newFolder, MovePlan plan,
		IProgress<(long done, long total)>? progress, CancellationToken ct)
	{
		long total = plan.TotalBytes;
		long done = 0;

		// If a copy fails or is cancelled part-way, every destination folder created during this call is removed so
		// the target is left as it was and the originals stay untouched. Cleanup failures are swallowed so the
		// original exception still propagates.
		var createdFolders = new System.Collections.Generic.List<string>();

		try
		{
			foreach (string folder in plan.Folders)
			{
				ct.ThrowIfCancellationRequested();

				string src = Path.Combine(oldBase, folder);
				string dst = Path.Combine(newFolder, folder);
				// The folder is registered before the copy starts, so a failure part-way through
				// still removes the partial destination. MovePacks has already ensured no
				// pre-existing data sits at dst.
				createdFolders.Add(dst);
				// The offset is captured so each folder's chunk callback adds onto earlier
				// folders. For example, 300 MB done plus 5 MB copied in the second folder reports
				// 305 MB.
				long baseDone = done;

				CopyDirectory(src, dst, ct, copied =>
				{
					progress?.Report((baseDone + copied, total));
				});

				// The running figure is re-based on the measured destination size, so it stays
				// consistent with how PlanMove counted.
				done = baseDone + DirectorySize(dst);
				progress?.Report((done, total));
			}
		}
		catch
		{
			// Roll back every destination folder created during this call.
			foreach (string df in createdFolders)
			{
				try { if (Directory.Exists(df)) Directory.Delete(df, recursive: true); }
				catch { }
			}

			throw;
		}

		// Copy succeeded → now it's safe to drop the originals. (createdFolders is unused past this point.)
		foreach (string folder in plan.Folders)
		{
			// Deleting the originals is best effort. If a delete fails, the packs exist in both
			// places and the new copy is the one used.
			string src = Path.Combine(oldBase, folder);

			try
			{
				if (Directory.Exists(src))
					Directory.Delete(src, recursive: true);
			}
			catch { /* best effort */ }
		}
	}

	// Total byte size of every file under a directory (recursively). Returns 0 when the dir doesn't exist;
	// swallows IO errors so a single unreadable file doesn't abort an otherwise-fine size report.
	public static long DirectorySize(string dir)
	{
		if (!Directory.Exists(dir))
			return 0;

		long total = 0;

		try
		{
			foreach (string f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
			{
				// A file that can't be read contributes 0, so the total is a lower bound.
				try { total += new FileInfo(f).Length; }
				catch { /* skip an unreadable file */ }
			}
		}
		catch { /* skip an unreadable directory */ }

		return total;
	}

	// ----------------------------------------------------------------- helpers

	private static string Normalize(string path) =>
		Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));

	// True when childFull sits strictly under parentFull (prefix + separator), case-insensitive for Windows.
	private static bool IsUnder(string childFull, string parentFull)
	{
		// The trailing separator stops a sibling prefix from matching. With it, "D:\maps2" is not
		// treated as being under "D:\maps".
		string p = Path.EndsInDirectorySeparator(parentFull) ? parentFull : parentFull + Path.DirectorySeparatorChar;
		string c = childFull + Path.DirectorySeparatorChar;

		// The strict length check excludes the path itself. Equality is handled separately as
		// SameFolder.
		return c.Length > p.Length
			&& c.StartsWith(p, StringComparison.OrdinalIgnoreCase);
	}

	// Recursive copy whose progress callback fires per 1 MB chunk rather than per file, so large files still move the
	// bar steadily. The callback receives the running total of bytes copied so far.
	private static void CopyDirectory(string src, string dst, CancellationToken ct, Action<long>? onCopied)
	{
		long copied = 0;

		void Walk(string s, string d)
		{
			ct.ThrowIfCancellationRequested();

			Directory.CreateDirectory(d);

			foreach (string file in Directory.GetFiles(s))
			{
				string to = Path.Combine(d, Path.GetFileName(file));

				CopyFileChunked(file, to, ct, chunk =>
				{
					// The count accumulates across every file and subfolder of this directory, not
					// per file.
					copied += chunk;
					onCopied?.Invoke(copied);
				});
			}

			foreach (string sub in Directory.GetDirectories(s))
				Walk(sub, Path.Combine(d, Path.GetFileName(sub)));
		}

		// Wipe the partial destination on failure/cancel so a cancel mid-recursion can't leave a half-copied folder.
		// Swallows cleanup failures so the original exception always propagates.
		try
		{
			Walk(src, dst);
		}
		catch
		{
			try { if (Directory.Exists(dst)) Directory.Delete(dst, recursive: true); } catch { }

			throw;
		}
	}

	private static void CopyFileChunked(string src, string dst, CancellationToken ct, Action<long> onBytes)
	{
		// 1 MB buffers and progress ticks.
		using (var from = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.Read, 1_048_576))
		using (var to = new FileStream(dst, FileMode.Create, FileAccess.Write, FileShare.None, 1_048_576))
		{
			var buf = new byte[1_048_576];
			int read;

			while ((read = from.Read(buf, 0, buf.Length)) > 0)
			{
				// Cancellation is checked after each read and before the write. The half-written
				// file is removed by CopyDirectory's cleanup.
				ct.ThrowIfCancellationRequested();
				to.Write(buf, 0, read);
				onBytes(read);
			}
		}
	}
}
