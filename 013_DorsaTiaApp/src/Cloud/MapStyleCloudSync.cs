using System;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Core.Cloud;
using DorsaTia.Core.Maps.Styles;
using DorsaTia.Core.Support;

namespace DorsaTia.App.Cloud;

/// <summary>
/// The result of one cloud operation, deliberately not an exception: the
/// Settings view decides what to show, and every one of these cases is
/// expected – offline, cancelled, signed out, quota, conflict lost.
/// </summary>
public sealed class MapStyleSyncOutcome
{
    public bool Success { get; set; }
    public bool Cancelled { get; set; }
    /// <summary>True only for a download that replaced the local file.</summary>
    public bool LocalReplaced { get; set; }
    public OfflineMapStyle Style { get; set; }
    public int Version { get; set; }
    public MapStyleCloudStatus Status { get; set; }
    public string Message { get; set; }
}

/// <summary>
/// Glue between <see cref="MapStyleCloudClient"/>, the offline style store and
/// the conflict dialog – the only part of the cloud feature that knows both the
/// server's and the app's vocabulary. No UI here: the caller asks, the caller
/// shows price and prose.
/// </summary>
public sealed class MapStyleCloudSync
{
    /// <summary>
    /// Sent with every upload as the product tag of this app.
    /// </summary>
    public const string Product = "TDMac";

    private readonly MapStyleCloudClient client;
    private readonly OfflineStyleStore store;
    private readonly Func<DateTime> clock;

    /// <summary>
    /// Without a clock, link timestamps use UTC now; pass one to pin the time.
    /// </summary>
    public MapStyleCloudSync(MapStyleCloudClient client, OfflineStyleStore store, Func<DateTime> clock = null)
    {
        this.client = client ?? throw new ArgumentNullException(nameof(client));
        this.store = store ?? throw new ArgumentNullException(nameof(store));
        Links = new OfflineStyleCloudLinks(store.Folder);
        this.clock = clock ?? (() => DateTime.UtcNow);
    }

    public MapStyleCloudClient Client => client;
    public OfflineStyleCloudLinks Links { get; }
    public string DeviceName { get; set; } = SafeMachineName();

    /// <summary>
    /// Asked only when both sides genuinely changed. Returning
    /// <see cref="MapStyleConflictChoice.Cancel"/> cancels the whole operation.
    /// </summary>
    public Func<OfflineMapStyle, CloudMapStyle, bool, MapStyleConflictChoice> ResolveConflict { get; set; }

    /// <summary>
    /// The logged-in client: one portal base, one logged-in identity, one
    /// legacy gate, so styles always reach the portal the support requests
    /// go to, including a dev portal on a loopback origin.
    /// </summary>
    public static MapStyleCloudClient CreateDefaultClient()
    {
        // Client and support requests read the same portal base, so both reach the same server.
        var portal = DorsaTia.App.Support.SupportPackageFactory.ResolvePortalBase();
        // A loopback portal always gets the legacy key, whatever the gate says.
        var local = portal.IsLoopback;
        return new MapStyleCloudClient(
            DorsaTia.App.Support.SupportPackageFactory.Http,
            portal,
            () => DorsaTia.App.Support.SupportPackageFactory.CurrentJws(),
            () => (SupportRequestClient.MayLegacyKeyGoTo(
                       portal,
                       DorsaTia.App.Support.SupportPackageFactory.IsPortalOverridden)
                   || local)
                   ? DorsaTia.App.Support.SupportPackageFactory.LegacyLicenseKey()
                   : null);
    }

    // ------------------------------------------------------------------
    // Upload / Copy
    // ------------------------------------------------------------------

    public async Task<MapStyleSyncOutcome> UploadAsync(OfflineMapStyle style, byte[] dayPng, byte[] nightPng, CancellationToken ct = default)
    {
        if (style == null || style.IsFactory)
        {
            return new MapStyleSyncOutcome { Status = MapStyleCloudStatus.Invalid, Message = "factory" };
        }

        // No link means never synced, so the upload claims base version 0.
        var linked = Links.Get(style.Id);
        var upload = new CloudMapStyleUpload
        {
            Id = style.Id,
            Name = style.Name,
            StyleJson = OfflineStyleStore.Serialize(style),
            DayPng = dayPng,
            NightPng = nightPng,
            Device = DeviceName,
            Product = Product,
            BaseVersion = linked?.Version ?? 0,
        };

        var result = await client.UploadAsync(upload, ct).ConfigureAwait(false);

        // A conflict without the server's copy cannot be shown, so it falls through as a plain
        // failure.
        if (result.Status == MapStyleCloudStatus.Conflict && result.ConflictServer != null)
        {
            var choice = Ask(style, result.ConflictServer, true);
            if (choice == MapStyleConflictChoice.Cancel)
            {
                return new MapStyleSyncOutcome { Cancelled = true, Status = MapStyleCloudStatus.Conflict };
            }
            if (choice == MapStyleConflictChoice.TakeServer)
            {
                return TakeServer(result.ConflictServer);
            }
            // Keeping mine forces the upload against the server's current version, so the retry
            // does not meet the same conflict.
            upload.Force = true;
            upload.BaseVersion = result.ConflictServer.Info.Version;
            // The retry's result replaces the first one; a second conflict is reported as a
            // failure, not asked again.
            result = await client.UploadAsync(upload, ct).ConfigureAwait(false);
        }

        if (!result.Success)
        {
            MapStyleCloudTrace.WriteLine($"MapStyleCloudSync.Upload {style.Id}: {result}", "Warning");
            return new MapStyleSyncOutcome { Status = result.Status, Message = result.Message ?? result.ServerCode };
        }

        // Only a successful upload moves the link, so a failed one leaves the style marked as
        // changed.
        Links.Set(style.Id, result.Value.Version, style, clock());
        return new MapStyleSyncOutcome
        {
            Success = true,
            Style = style,
            Version = result.Value.Version,
            Status = MapStyleCloudStatus.Ok,
        };
    }

    // ------------------------------------------------------------------
    // Download
    // ------------------------------------------------------------------

    /// <summary>
    /// Overwrite this device from the portal. Asks first when the local copy
    /// has been changed since it was last synced – silent loss of offline work
    /// is exactly what the conflict dialog exists to prevent.
    /// </summary>
    public async Task<MapStyleSyncOutcome> DownloadAsync(string id, CancellationToken ct = default)
    {
        var result = await client.GetAsync(id, ct).ConfigureAwait(false);
        if (!result.Success)
        {
            MapStyleCloudTrace.WriteLine($"MapStyleCloudSync.Download {id}: {result}", "Warning");
            return new MapStyleSyncOutcome { Status = result.Status, Message = result.Message ?? result.ServerCode };
        }

        var server = result.Value;
        // A style that exists only on the server is taken without asking.
        var local = store.LoadUserStyles().Find(s => s.Id == server.Info.Id);
        if (local != null)
        {
            var parsed = ParseServer(server);
            // Content equal to the local copy is no conflict, even if the version moved;
            // unparseable server JSON never counts as equal.
            var identical = parsed != null
                && OfflineStyleCloudLinks.HashOf(parsed) == OfflineStyleCloudLinks.HashOf(local);
            // A local copy unchanged since its last sync is overwritten silently.
            if (!identical && Links.IsChangedSinceSync(local))
            {
                var choice = Ask(local, server, false);
                if (choice == MapStyleConflictChoice.Cancel)
                {
                    return new MapStyleSyncOutcome { Cancelled = true, Status = MapStyleCloudStatus.Conflict };
                }
                if (choice == MapStyleConflictChoice.KeepMine)
                {
                    // Re-link as "in sync with this version" so the next
                    // upload is not the same conflict all over again.
                    Links.Set(local.Id, server.Info.Version, OfflineMapStyle_Unsynced(local), clock());
                    return new MapStyleSyncOutcome
                    {
                        Success = true,
                        Style = local,
                        Version = server.Info.Version,
                        Status = MapStyleCloudStatus.Ok,
                    };
                }
            }
        }

        return TakeServer(server);
    }

    /// <summary>
    /// A deliberately different linked state: "unsynced" so the next change
    /// detection never mistakes it for the server's version.
    /// </summary>
    private static OfflineMapStyle OfflineMapStyle_Unsynced(OfflineMapStyle local)
    {
        var keep = local.Clone();
        // The NUL character cannot come from a typed name, so this copy never hashes like any real
        // style.
        keep.Name = local.Name + "\0unsynced";
        return keep;
    }

    private MapStyleConflictChoice Ask(OfflineMapStyle local, CloudMapStyle server, bool uploading)
    {
        // Read once, so a handler swapped meanwhile cannot turn into a null call.
        var resolve = ResolveConflict;
        if (resolve == null)
        {
            // Without a handler nothing can be decided, so a conflict always cancels.
            return MapStyleConflictChoice.Cancel;
        }
        try
        {
            return resolve(local, server, uploading);
        }
        catch (Exception ex)
        {
            MapStyleCloudTrace.WriteLine($"MapStyleCloudSync.ResolveConflict: {ex}", "Error");
            return MapStyleConflictChoice.Cancel;
        }
    }

    // ------------------------------------------------------------------ parse

    /// <summary>
    /// A downloaded style.json is an untrusted file exactly like an imported
    /// one: parsed, never executed.
    /// </summary>
    public static OfflineMapStyle ParseServer(CloudMapStyle server)
    {
        try
        {
            var style = OfflineStyleStore.Deserialize(server.StyleJson);
            if (style == null)
            {
                return null;
            }
            // The server's identity wins over whatever id is inside the JSON.
            style.Id = server.Info.Id;
            // A downloaded style must never be treated as a factory style.
            style.IsFactory = false;
            // A blank server name keeps the name from the JSON.
            if (!string.IsNullOrWhiteSpace(server.Info.Name))
            {
                style.Name = server.Info.Name;
            }
            return style;
        }
        catch (Exception ex)
        {
            MapStyleCloudTrace.WriteLine($"MapStyleCloudSync.ParseServer: {ex.Message}", "Warning");
            return null;
        }
    }

    private MapStyleSyncOutcome TakeServer(CloudMapStyle server)
    {
        var style = ParseServer(server);
        if (style == null)
        {
            return new MapStyleSyncOutcome { Status = MapStyleCloudStatus.Invalid, Message = "style_invalid" };
        }
        // Save comes before linking, so the link never points at a version that was not written.
        store.Save(style);
        Links.Set(style.Id, server.Info.Version, style, clock());
        return new MapStyleSyncOutcome
        {
            Success = true,
            LocalReplaced = true,
            Style = style,
            Version = server.Info.Version,
            Status = MapStyleCloudStatus.Ok,
        };
    }

    private static string SafeMachineName()
    {
        // MachineName can throw; an empty device name is sent instead.
        try { return Environment.MachineName; }
        catch { return ""; }
    }
}

/// <summary>
/// Trace for the cloud layer, written to the shared
/// <see cref="DorsaTia.App.Services.DebugLog"/>.
/// </summary>
internal static class MapStyleCloudTrace
{
    public static void WriteLine(string message, string category)
    {
        DorsaTia.App.Services.DebugLog.Write(category + ": " + message);
    }
}
