using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.GarminExport
{
    /// <summary>
    /// Builds Garmin maps from OpenStreetMap extracts and transfers them to
    /// a device or folder.
    /// </summary>
    public sealed class GarminExportService
    {
        /// <summary>
        /// Listing depth used to compare the device before and after a change.
        /// </summary>
        public const int VerifyDepth = 3;

        /// <summary>
        /// Free space that must remain after writing the map.
        /// </summary>
        public const long SpaceReserve = 16L * 1024 * 1024;

        private readonly HttpClient _http;

        /// <summary>Largest file a FAT32 volume can hold.</summary>
        public const long Fat32MaxFileSize = 4L * 1024 * 1024 * 1024 - 1;

        /// <summary>
        /// Keep at most this many protocols per directory once a new one is
        /// written. An unbounded export log grows without limit.
        /// </summary>
        public const int MaxProtocols = 50;

        /// <summary>The most recent mkgmap log.</summary>
        public string LastBuildLog { get; private set; } = "";

        public GarminExportService(string rootFolder, HttpClient http)
        {
            RootFolder = rootFolder;
            _http = http;
            Tools = new GarminToolsProvider(Path.Combine(rootFolder, "tools"), http);
            Extracts = new OsmExtractProvider(Path.Combine(rootFolder, "osm"), http);
        }

        /// <summary>
        /// Root of all export-related folders.
        /// </summary>
        public string RootFolder { get; }

        /// <summary>Build scratch space.</summary>
        public string WorkFolder => Path.Combine(RootFolder, "work");

        /// <summary>
        /// Finished .img files.
        /// </summary>
        public string MapsFolder => Path.Combine(RootFolder, "maps");

        /// <summary>mkgmap/splitter tools provider.</summary>
        public GarminToolsProvider Tools { get; }

        /// <summary>OpenStreetMap extract provider.</summary>
        public OsmExtractProvider Extracts { get; }

        /// <summary>
        /// Builds the map file for a request, downloading and caching as
        /// needed. Returns the path of the finished .img for
        /// <see cref="GarminMapRequest.RegionKey"/>.
        /// </summary>
        public async Task<string> BuildAsync(
            GarminMapRequest request,
            bool refreshOsm,
            IProgress<GarminExportProgress> progress,
            CancellationToken ct)
        {
            var source = GarminRegionCatalog.Find(request.RegionKey)
                ?? throw new GarminExportException(GarminExportError.RegionNotSupported,
                    "Keine OSM-Quelle fuer Region " + request.RegionKey);
            // Exclusive per region, so two builds of the same region do not
            // share a workspace. The tool bundle has its own lock and is
            // ensured inside the region lock.
            GarminTools tools;
            // Both the region lock and the tools lock are released by the using blocks, also when
            // the build throws or is cancelled.
            using (GarminWorkLock.ForRegion(RootFolder, request.RegionKey))
            {
                using (GarminWorkLock.Acquire(RootFolder, "tools"))
                {
                    tools = await Tools.EnsureAsync(progress, ct).ConfigureAwait(false);
                }
                // Which extracts the build uses depends only on the catalogue entry; refreshOsm
                // only tells the provider whether to fetch again.
                var pbfs = await Extracts.EnsureAsync(source, refreshOsm, progress, ct, RootFolder)
                    .ConfigureAwait(false);
                var key = GarminMapNaming.Normalize(request.RegionKey);
                var output = Path.Combine(MapsFolder, GarminMapNaming.FileNameFor(key));

                // Cache per region: the inputs, the catalogue entry and the
                // region name together identify the build. Any of them changing
                // forces a rebuild. The name matters because it is stamped into
                // the map itself.
                var stamp = BuildKey(request, source, pbfs);
                var stampFile = output + ".key";
                // A stamp file with no .img, or an .img with no stamp file, counts as a miss and
                // leads to a rebuild.
                if (File.Exists(output) && File.Exists(stampFile)
                    && File.ReadAllText(stampFile).Trim() == stamp)
                {
                    progress?.Report(new GarminExportProgress(
                        GarminExportStage.Build, 100, "cache", 0, 0)
                    { RegionKey = key });
                    return output;
                }
                // Stale before the new build: a status check that runs while
                // this map is rebuilt must see "rebuilding", not a pair with an
                // old stamp whose .img will not survive the move below.
                GarminToolsProvider.TryDelete(stampFile);

                var builder = new GarminMapBuilder(tools, WorkFolder);
                try
                {
                    // Build privately and publish atomically by move: an
                    // interrupt must not leave a half-written .img under the
                    // name a cached build or a transfer would reuse.
                    var staging = Path.Combine(MapsFolder, ".staging-" + key);
                    // Anything left in the staging folder by an earlier interrupted build is
                    // removed first, so it cannot be taken for this build's output.
                    GarminToolsProvider.TryDeleteDir(staging);
                    var t = await builder.BuildAsync(request, source, pbfs, staging, progress, ct)
                        .ConfigureAwait(false);
                    // The old map is deleted before the move because File.Move fails when the
                    // target file already exists.
                    GarminToolsProvider.TryDelete(output);
                    Directory.CreateDirectory(MapsFolder);
                    File.Move(t, output);
                    // The stamp is written only after the .img is in place. An interrupt between
                    // the two steps leaves an .img without a stamp, and that counts as a miss.
                    File.WriteAllText(stampFile, stamp);
                    GarminToolsProvider.TryDeleteDir(staging);
                    progress?.Report(new GarminExportProgress(
                        GarminExportStage.Build, 100, null, 0, 0)
                    { RegionKey = key });
                    return output;
                }
                catch (GarminExportException e) when (e.Error == GarminExportError.BuildFailed)
                {
                    // A failed build may have left a corrupt extract in the
                    // cache; the next attempt must not reuse it.
                    foreach (var pbf in pbfs)
                    {
                        // Only extracts that fail the completeness check are deleted; complete
                        // ones stay cached for the next attempt.
                        if (!OsmExtractProvider.IsCompletePbf(pbf))
                        {
                            GarminToolsProvider.TryDelete(pbf);
                        }
                    }
                    throw;
                }
                finally
                {
                    // The log is kept on success, on failure and on cancellation, so a failed
                    // build can still be diagnosed.
                    LastBuildLog = builder.LastLog;
                }
            }
        }

        internal static string BuildKey(GarminMapRequest request, GarminRegionSource source, IReadOnlyList<string> pbfs)
        {
            // Every input the built .img depends on is a key component, so a
            // hit is the artifact the request asks for.
            var s = new System.Text.StringBuilder();
            // The "v1" prefix and the tool ids are part of the key, so changing the key format or
            // a tool version invalidates every cached map.
            s.Append("v1|").Append(GarminToolsProvider.Mkgmap.Id)
                .Append('|').Append(GarminToolsProvider.Splitter.Id).Append('|');
            s.Append(GarminMapNaming.Normalize(request.RegionKey)).Append('|')
                .Append(GarminMapNaming.DisplayNameFor(request.RegionDisplayName, request.RegionKey)).Append('|');
            s.Append(source.DriveOnLeft).Append('|').Append(source.CropToBounds).Append('|');
            if (request.Bounds != null)
            {
                // Bounds are joined with an invariant format, so the key does not depend on the
                // current culture's decimal separator.
                s.Append(string.Join(",", request.Bounds.Select(GarminMapNaming.Invariant)));
            }
            foreach (var pbf in pbfs)
            {
                var fi = new FileInfo(pbf);
                // An extract is identified by name, length and modification time, not by its
                // content. A re-download that changes any of the three forces a rebuild.
                s.Append('|').Append(fi.Name).Append(':').Append(fi.Length).Append(':').Append(fi.LastWriteTimeUtc.Ticks);
            }
            s.Append('|').Append(request.Style == null
                ? "garmin-standard"
                : GarminTypWriter.Write(request.Style, GarminMapNaming.FamilyIdFor(request.RegionKey), 1));
            // The quality level changes the .img, so it is part of the identity.
            // "standard" contributes nothing: maps built before quality levels
            // existed keep their cache key.
            if (request.Quality != GarminMapQuality.Standard)
            {
                s.Append("|quality=").Append(request.Quality.ToString().ToLowerInvariant())
                    .Append(':').Append(string.Join(" ", GarminMapBuilder.QualityArguments(request.Quality)));
            }
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                // The key is the lowercase hex of the SHA-256 hash: 64 characters without dashes,
                // compared with the trimmed contents of the .key file.
                return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s.ToString())))
                    .Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Estimated .img size for a request, or <see cref="GarminSizeEstimate.Unknown"/>
        /// when there is not enough information. The cached extract size is used
        /// when all of the request's extracts are cached and fresh; otherwise
        /// the remote size is used. <paramref name="offlineMapBytes"/> is passed
        /// on to the estimator. This makes file system access but no network
        /// access.
        /// </summary>
        public GarminSizeEstimate EstimateMapSize(GarminMapRequest request, long? remotePbfBytes, long? offlineMapBytes)
        {
            var source = GarminRegionCatalog.Find(request.RegionKey);
            if (source == null)
            {
                return GarminSizeEstimate.Unknown;
            }
            try
            {
                var pbfs = source.GeofabrikPaths.Select(Extracts.CachePathFor).ToList();
                // A single stale extract makes the whole request count as not fresh, and then the
                // remote size is used instead of the local files.
                var fresh = source.GeofabrikPaths.All(Extracts.IsFresh);

                // An identical built map: exact, no mathematics involved.
                if (fresh)
                {
                    var output = Path.Combine(MapsFolder, GarminMapNaming.FileNameFor(GarminMapNaming.Normalize(request.RegionKey)));
                    var stampFile = output + ".key";
                    if (File.Exists(output) && File.Exists(stampFile)
                        && File.ReadAllText(stampFile).Trim() == BuildKey(request, source, pbfs))
                    {
                        return new GarminSizeEstimate(new FileInfo(output).Length, GarminSizeKind.Cached);
                    }
                }

                // remotePbfBytes may be null; the estimator receives it as it is.
                var pbfBytes = fresh
                    ? pbfs.Sum(p => new FileInfo(p).Length)
                    : remotePbfBytes;
                return GarminSizeEstimator.Estimate(source, pbfBytes, offlineMapBytes, request.Quality);
            }
            catch (System.IO.IOException)
            {
                // A locked or replaced extract must not make the size estimate
                // fail; the remote-size fallback still applies.
                return GarminSizeEstimator.Estimate(source, remotePbfBytes, offlineMapBytes, request.Quality);
            }
            catch (UnauthorizedAccessException)
            {
                return GarminSizeEstimator.Estimate(source, remotePbfBytes, offlineMapBytes, request.Quality);
            }
        }

        /// <summary>
        /// Copies a finished map to Garmin\ and verifies the result.
        /// Runs under the same region lock as builds, otherwise a build can
        /// replace the file during the copy.
        /// </summary>
        public Task<GarminTransferResult> TransferAsync(
            IGarminStorage storage,
            string localImg,
            bool replaceExisting,
            IProgress<GarminExportProgress> progress,
            CancellationToken ct)
        {
            return Task.Run(() =>
            {
                var stem = Path.GetFileNameWithoutExtension(localImg);
                // The lock key comes from the file name: "TD-DE.img" gives "DE", the same key a
                // build of that region locks on. This holds when the naming gives the "TD-" +
                // normalized key form.
                var rk = stem.StartsWith("TD-", StringComparison.Ordinal) ? stem.Substring(3) : stem;
                using (GarminWorkLock.ForRegion(RootFolder, rk))
                {
                    return Transfer(storage, localImg, replaceExisting, progress, ct);
                }
            }, ct);
        }

        internal static GarminTransferResult Transfer(
            IGarminStorage storage,
            string localImg,
            bool replaceExisting,
            IProgress<GarminExportProgress> progress,
            CancellationToken ct)
        {
            var name = Path.GetFileName(localImg);
            if (!GarminMapNaming.IsOwnMapFile(name))
            {
                throw new GarminExportException(GarminExportError.ForbiddenFileName, "Keine TD-Kartendatei: " + name);
            }

            // Checked before the storage backend is involved, so the error is
            // the same for local folders and devices.
            var size = new FileInfo(localImg).Length;
            // A size above the FAT32 limit is allowed only for a folder target that is known not
            // to be FAT32. If IsFat32 is null, the limit still applies.
            if (size > Fat32MaxFileSize && !(storage is FolderGarminStorage lf && lf.IsFat32 == false))
            {
                throw new GarminExportException(GarminExportError.FileTooLargeForFat32,
                    "Karte zu gross fuer FAT32 (" + size + " B): " + name);
            }

            progress?.Report(new GarminExportProgress(GarminExportStage.Verify, null, "before", 0, 0));
            var before = storage.ListFiles(VerifyDepth);

            var expected = "Garmin\\" + name;
            var clash = before.FirstOrDefault(e => string.Equals(e.RelativePath, expected, StringComparison.OrdinalIgnoreCase));
            // A file with the same name but different letter case is left alone and the transfer
            // is refused, because on a case-insensitive volume it would be overwritten.
            if (clash != null && !string.Equals(clash.RelativePath, expected, StringComparison.Ordinal))
            {
                throw new GarminExportException(GarminExportError.ForbiddenFileName,
                    "Auf dem Geraet liegt " + clash.Name + " in anderer Schreibweise - nicht angefasst.");
            }
            var existing = clash;
            if (existing != null && !replaceExisting)
            {
                throw new GarminExportException(GarminExportError.TargetExists, "Karte liegt bereits auf dem Geraet: " + name);
            }

            // Only the net increase counts: replacing frees the old copy first,
            // and the verification below cannot run in between.
            var freeBefore = storage.FreeBytes;
            // Example: a 500 MB map that replaces a 300 MB one needs 200 MB plus the 16 MB
            // reserve. When existing.Size is zero or negative, nothing is subtracted.
            var needed = size + SpaceReserve - (existing != null && existing.Size > 0 ? existing.Size : 0);
            // When the storage cannot report its free space, the check is skipped.
            if (freeBefore != null && freeBefore.Value < needed)
            {
                throw new GarminExportException(GarminExportError.NotEnoughSpace,
                    "Zu wenig Platz: frei " + freeBefore.Value + ", benoetigt " + needed);
            }

            // This is the last point at which cancelling leaves the device untouched; after this
            // the old map may already be gone.
            ct.ThrowIfCancellationRequested();

            if (existing != null)
            {
                progress?.Report(new GarminExportProgress(GarminExportStage.Remove, null, name, 0, 0));
                try
                {
                    storage.DeleteFromGarminFolder(name, ct);
                }
                catch (GarminExportException e) when (e.Error == GarminExportError.TransferTimeout)
                {
                    // Removal blocked and its outcome is unknown. Copying now
                    // would race a delete that may still go through, so leave
                    // the device untouched and say exactly this.
                    throw new GarminExportException(GarminExportError.OldMapRemovedNewMissing,
                        "Loeschen der alten Karte nicht bestaetigt, neue nicht uebertragen: " + name, e);
                }
            }

            var copyProgress = new Progress<long>(b =>
                progress?.Report(new GarminExportProgress(
                    GarminExportStage.Transfer,
                    size > 0 ? 100.0 * b / size : 0,
                    name,
                    b,
                    size)));

            try
            {
                storage.CopyToGarminFolder(localImg, name, copyProgress, ct);
            }
            catch (OperationCanceledException e)
            {
                // Cleanup can itself throw PartialFileLeft, and that exception then replaces the
                // cancellation.
                CleanupPartial(storage, name, size, e);
                throw;
            }
            catch (GarminExportException e) when (
                e.Error == GarminExportError.TransferTimeout || e.Error == GarminExportError.DeviceGone ||
                e.Error == GarminExportError.NotEnoughSpace || e.Error == GarminExportError.TransferFailed ||
                e.Error == GarminExportError.FileTooLargeForFat32)
            {
                CleanupPartial(storage, name, size, e);
                if (existing != null)
                {
                    // When replacing, the old copy has already been deleted, so the caller is told
                    // that no map is left on the device.
                    throw new GarminExportException(GarminExportError.OldMapRemovedNewMissing,
                        "Alte Karte entfernt, neue nicht uebertragen (" + e.Error + "): " + name, e);
                }
                // Other GarminExportException errors are rethrown without cleanup.
                throw;
            }

            progress?.Report(new GarminExportProgress(GarminExportStage.Verify, null, "after", 0, 0));
            var after = storage.ListFiles(VerifyDepth);
            // The size is checked against the local file length recorded before the copy.
            var diff = GarminFileListDiff.VerifyCopy(before, after, name, size);
            var result = new GarminTransferResult(name, before, after, diff, existing != null);

            if (!diff.IsOk)
            {
                throw new GarminVerificationException(result,
                    "Dateiliste nach dem Kopieren weicht ab:\n" + string.Join("\n", diff.Problems));
            }

            progress?.Report(new GarminExportProgress(GarminExportStage.Done, 100, name, 0, 0));
            return result;
        }

        /// <summary>
        /// Removes a file that was opened for writing but never finished.
        /// The delete can fail or be inconclusive, so the folder is listed once
        /// more afterwards; a file that is still there is reported.
        /// </summary>
        static void CleanupPartial(
            IGarminStorage storage, string name, long fullSize, Exception cause)
        {
            try
            {
                // Wait, bounded, until the file stops growing, so the delete
                // cannot race the copy. A file that is not listed is gone.
                long last = -2;
                // The wait is bounded to 120 polls, about two minutes at the default interval,
                // after which the delete is tried anyway. The start value -2 cannot equal a real
                // size, so the first poll never counts as stable.
                for (int i = 0; i < 120; i++)
                {
                    var entry = storage.ListGarminFolder()
                        .FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.Ordinal));
                    if (entry == null)
                    {
                        return;
                    }
                    if (entry.Size == last || entry.Size == fullSize)
                    {
                        break;
                    }
                    last = entry.Size;
                    System.Threading.Thread.Sleep(CleanupPollInterval);
                }
                if (storage is WindowsMtpGarminStorage mtpStorage)
                {
                    // For MTP devices the extra argument is set; its effect lies in that storage
                    // class.
                    mtpStorage.DeleteFromGarminFolder(name, CancellationToken.None, true);
                }
                else
                {
                    storage.DeleteFromGarminFolder(name, CancellationToken.None);
                }
            }
            catch (GarminExportException e) when (e.Error == GarminExportError.DeviceGone)
            {
                // When the device is gone, the partial file cannot be checked, so nothing is
                // reported.
                return;
            }
            catch (Exception)
            {
            }

            bool stillThere;
            try
            {
                stillThere = storage.ListGarminFolder().Any(
                    f => string.Equals(f.Name, name, StringComparison.Ordinal));
            }
            catch (Exception)
            {
                return;
            }

            // Only a file that was seen still listed leads to an error; a failed listing returns
            // quietly instead.
            if (stillThere)
            {
                throw new GarminExportException(GarminExportError.PartialFileLeft,
                    "Unvollstaendige Datei liegt noch auf dem Geraet und muss von Hand entfernt werden: " + name, cause);
            }
        }

        /// <summary>
        /// This is static and mutable, so one value applies to every call in the process.
        /// </summary>
        internal static TimeSpan CleanupPollInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Removes a map from Garmin\ and verifies the list before and after.
        /// Only files matching <see cref="GarminMapNaming.IsOwnMapFile"/>.
        /// </summary>
        public Task<GarminTransferResult> RemoveAsync(IGarminStorage storage, string fileName, CancellationToken ct)
        {
            return Task.Run(() => Remove(storage, fileName, ct), ct);
        }

        internal static GarminTransferResult Remove(IGarminStorage storage, string fileName, CancellationToken ct)
        {
            if (!GarminMapNaming.IsOwnMapFile(fileName))
            {
                throw new GarminExportException(GarminExportError.ForbiddenFileName, "Keine TD-Kartendatei: " + fileName);
            }
            var before = storage.ListFiles(VerifyDepth);
            // Unlike Transfer, this does not take the region lock.
            storage.DeleteFromGarminFolder(fileName, ct);
            var after = storage.ListFiles(VerifyDepth);
            var diff = GarminFileListDiff.VerifyRemove(before, after, fileName);
            var result = new GarminTransferResult(fileName, before, after, diff, false);
            if (!diff.IsOk)
            {
                throw new GarminVerificationException(result,
                    "Dateiliste nach dem Entfernen weicht ab:\n" + string.Join("\n", diff.Problems));
            }
            return result;
        }

        /// <summary>
        /// Writes a bounded protocol for a transfer. Before and after are both
        /// kept; the diff is what one asks for when a map seems to be missing.
        /// </summary>
        public static void WriteProtocol(GarminTransferResult result, string folder, string prefix)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, prefix + "-vorher.txt"),
                GarminFileListDiff.Format(result.Before));
            File.WriteAllText(Path.Combine(folder, prefix + "-nachher.txt"),
                GarminFileListDiff.Format(result.After));

            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Datei: " + result.FileName + (result.Replaced ? " (ersetzt)" : ""));
            foreach (var a in result.Diff.Added) sb.AppendLine("+ " + a);
            foreach (var r in result.Diff.Removed) sb.AppendLine("- " + r);
            foreach (var c in result.Diff.Changed) sb.AppendLine("~ " + c);
            foreach (var w in result.Diff.Warnings) sb.AppendLine("? " + w);
            foreach (var p in result.Diff.Problems) sb.AppendLine("! " + p);
            sb.AppendLine(!result.Diff.IsOk ? "Ergebnis: ABWEICHUNG."
                : result.Diff.Warnings.Count > 0
                    ? "Ergebnis: erwartete Aenderung vorhanden; zusaetzlich hat sich auf dem Geraet etwas geaendert (nicht durch TD)."
                    : "Ergebnis: genau die erwartete Aenderung.");
            File.WriteAllText(Path.Combine(folder, prefix + "-vergleich.txt"), sb.ToString());
            // Pruning runs after the new triple is written, so the newest protocol always counts
            // towards the limit.
            PruneProtocols(folder);
        }

        /// <summary>
        /// Deletes all but the newest <see cref="MaxProtocols"/> protocol
        /// triples from a directory, ordered by file name. Best effort.
        /// </summary>
        internal static void PruneProtocols(string folder)
        {
            try
            {
                var stale = Directory.GetFiles(folder, "*-vergleich.txt")
                    .Select(f =>
                    {
                        var n = Path.GetFileName(f);
                        return n.Substring(0, n.Length - "-vergleich.txt".Length);
                    })
                    .OrderByDescending(n => n, StringComparer.Ordinal)
                    .Skip(MaxProtocols)
                    .ToList();
                foreach (var prefix in stale)
                {
                    foreach (var suffix in new[] { "-vorher.txt", "-nachher.txt", "-vergleich.txt" })
                    {
                        // Files of a triple that are missing, or a "-vorher"/"-nachher" file with
                        // no "-vergleich", are not considered.
                        GarminToolsProvider.TryDelete(Path.Combine(folder, prefix + suffix));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Verification after a transfer failed: the expected change in the file
    /// list did not happen.
    /// </summary>
    public sealed class GarminVerificationException : Exception
    {
        public GarminVerificationException(GarminTransferResult result, string message) : base(message)
        {
            Result = result;
        }
        public GarminTransferResult Result { get; }
        /// <summary>
        /// This fixed error code lets callers handle it like a GarminExportException, although the
        /// class does not derive from it.
        /// </summary>
        public GarminExportError Error => GarminExportError.VerificationFailed;
    }
}
