/*
 * Tests the map export pieces. GarminRegionCatalog resolves region names typed freely, while
 * GarminSizeEstimator and GarminSpaceCheck decide whether a map fits. GarminFileListDiff compares
 * device file lists before and after a copy, and GarminTypWriter turns a style into TYP source
 * text. GarminExportService copies a map to a device simulated by a plain folder and removes it
 * again. Each test instance gets its own temporary folder, created in the constructor and deleted
 * in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.GarminExport;
using Xunit;

namespace DorsaTia.Tests.Garmin;

public sealed class GarminExportTests : IDisposable
{
    private readonly string _tmp = Path.Combine(Path.GetTempPath(), "dorsatia-garmin-" + Guid.NewGuid().ToString("N"));

    public GarminExportTests() => Directory.CreateDirectory(_tmp);

    public void Dispose()
    {
        try { Directory.Delete(_tmp, recursive: true); } catch (IOException) { }
    }

    private static GarminFileEntry E(string path, long size) => new GarminFileEntry(path, size);

    [Fact]
    public void RegionCatalogFindsSourcesAndRejectsUnknownRegions()
    {
        // Find tolerates surrounding spaces, underscores and repeated spaces, and yields the
        // hyphenated lower-case key.
        GarminRegionSource man = GarminRegionCatalog.Find(" Isle_of  Man ")!;
        Assert.Equal("isle-of-man", man.RegionKey);
        Assert.True(man.DriveOnLeft);
        Assert.False(man.CropToBounds);
        // A region built from one source path yields exactly one download URL.
        Assert.Equal(new Uri("https://download.geofabrik.de/europe/isle-of-man-latest.osm.pbf"), Assert.Single(man.Urls));

        GarminRegionSource pyrenees = GarminRegionCatalog.Find("pyrenees")!;
        Assert.True(pyrenees.CropToBounds);
        Assert.False(pyrenees.DriveOnLeft);
        // A cropped region is put together from several source paths, eight here, while Ireland
        // maps to a single one.
        Assert.Equal(8, pyrenees.GeofabrikPaths.Count);
        Assert.Equal("europe/ireland-and-northern-ireland", Assert.Single(GarminRegionCatalog.Find("ireland")!.GeofabrikPaths));

        // Unknown, blank and punctuation-only names all return null rather than throwing.
        Assert.Null(GarminRegionCatalog.Find("atlantis"));
        Assert.Null(GarminRegionCatalog.Find("  "));
        Assert.Null(GarminRegionCatalog.Find("!!!"));
    }

    [Fact]
    public void SizeEstimateAndSpaceCheckFollowTheTransferRules()
    {
        GarminRegionSource germany = GarminRegionCatalog.Find("germany")!;   // whole country
        GarminRegionSource corsica = GarminRegionCatalog.Find("corsica")!;   // cropped

        // Kind records which input the estimate came from, and none of these estimates counts as
        // exact.
        GarminSizeEstimate whole = GarminSizeEstimator.Estimate(germany, 1_000_000, 5_000_000, GarminMapQuality.Detailed);
        Assert.Equal(715_000, whole.Bytes);
        Assert.Equal(GarminSizeKind.EstimatedFromOsm, whole.Kind);
        Assert.False(whole.IsExact);
        GarminSizeEstimate cropped = GarminSizeEstimator.Estimate(corsica, 1_000_000, 100_000, GarminMapQuality.Standard);
        Assert.Equal(130_000, cropped.Bytes);
        Assert.Equal(GarminSizeKind.EstimatedFromOfflineMap, cropped.Kind);
        Assert.Equal(495_000, GarminSizeEstimator.Estimate(corsica, 1_000_000, 0, GarminMapQuality.Compact).Bytes);
        // With both sizes null the shared Unknown instance is returned, so callers can compare by
        // reference.
        Assert.Same(GarminSizeEstimate.Unknown, GarminSizeEstimator.Estimate(germany, null, null, GarminMapQuality.Standard));

        // 500 MB new, replacing 300 MB, plus one map of unknown size.
        GarminSpaceCheck.Result tight = GarminSpaceCheck.Check(new (long?, long)[] { (500_000_000, 300_000_000), (null, 0) }, 200_000_000);
        // RequiredBytes counts the net growth, 500 MB new minus 300 MB replaced = 200 MB, plus
        // SpaceReserve. The map of unknown size adds nothing but sets HasUnknown, so 200 MB free
        // falls short by exactly the reserve.
        Assert.Equal(200_000_000 + GarminExportService.SpaceReserve, tight.RequiredBytes);
        Assert.True(tight.HasUnknown);
        Assert.False(tight.Fits);
        // A shrink never lowers the reserve; an unreported free space always fits.
        Assert.Equal(GarminExportService.SpaceReserve, GarminSpaceCheck.Check(new (long?, long)[] { (100, 300) }, 0).RequiredBytes);
        // 1 << 40 bytes is about 1.1 TB, yet with no free space reported the check still fits.
        Assert.True(GarminSpaceCheck.Check(new (long?, long)[] { (1L << 40, 0) }, null).Fits);
    }

    [Fact]
    public void FileListDiffAcceptsTheCopyAndReportsWhatWentWrong()
    {
        var before = new[] { E("Garmin\\gmapbmap.img", 100), E("Garmin\\TD-Alps.img", 50) };
        var map = E("Garmin\\TD-Germany.img", 1234);

        // The expected map plus an unrelated new device file: the map passes, and the other file
        // only becomes a warning.
        var ok = GarminFileListDiff.VerifyCopy(before, before.Append(map).Append(E("Garmin\\GarminDevice.xml", 7)), "TD-Germany.img", 1234);
        Assert.True(ok.IsOk);
        Assert.Single(ok.Warnings);   // the device's own new file is shown, not failed

        // Each failing case gives exactly one problem text: the map is missing, it has the wrong
        // size (999 against 1234), an earlier file is gone, or an earlier file changed size (50 to
        // 51) and is named in the text.
        Assert.Contains("fehlt", Assert.Single(GarminFileListDiff.VerifyCopy(before, before, "TD-Germany.img", 1234).Problems));
        Assert.Contains("Groesse", Assert.Single(GarminFileListDiff.VerifyCopy(before,
            before.Append(E("Garmin\\TD-Germany.img", 999)), "TD-Germany.img", 1234).Problems));
        Assert.Contains("verschwunden", Assert.Single(GarminFileListDiff.VerifyCopy(before,
            new[] { before[1], map }, "TD-Germany.img", 1234).Problems));
        Assert.Contains("TD-Alps", Assert.Single(GarminFileListDiff.VerifyCopy(before,
            new[] { before[0], E("Garmin\\TD-Alps.img", 51), map }, "TD-Germany.img", 1234).Problems));
    }

    [Fact]
    public void TypTextCarriesHeaderAndColoursOfVisibleElements()
    {
        // The name holds quotes and a non-ASCII letter, both expected as underscores in the
        // header. Forest is hidden and must not appear.
        var style = new GarminTypStyle
        {
            Name = "Tag \"hell\" ä",
            Elements =
            {
                new GarminStyleElement { Id = "earth", DayColor = "#ffffff", NightColor = "#000000" },
                new GarminStyleElement { Id = "water", DayColor = "#0000ff", NightColor = "#000080", DayOpacity = 0.5 },
                new GarminStyleElement { Id = "highway", DayColor = "#f80", NightColor = "#884400", WidthPercent = 150,
                    BorderVisible = true, DayBorderColor = "#000000" },
                new GarminStyleElement { Id = "forest", Visible = false },
            }
        };

        // 7422 becomes the FID in the [_id] block. For the water, 0.5 opacity over the white earth
        // gives each channel 0.5 × 0 + 0.5 × 255 = 127.5, written as 0x80, so #0000ff turns into
        // #8080FF.
        string typ = GarminTypWriter.Write(style, 7422);

        Assert.Contains("\"Tag _hell_ _\"", typ);
        Assert.Contains("[_id]\r\nFID=7422\r\nProductCode=1\r\nCodePage=1252\r\n[end]", typ);
        Assert.Contains("[_drawOrder]\r\nType=0x03b,6\r\nType=0x03c,6\r\n", typ);   // sorted by level, then type
        // Half-transparent water is mixed with the day earth colour.
        Assert.Contains("Type=0x3c\r\nString1=0x04,Lake\r\nXpm=\"0 0 2 0\"\r\n\"1 c #8080FF\"\r\n\"2 c #000080\"", typ);
        // Highway at 150 % width gives LineWidth 9 with a border of 1, and the short #f80 is
        // expanded to #FF8800. The day colour and day border come first, followed by the night
        // colour.
        Assert.Contains("Type=0x01\r\nString1=0x04,Motorway\r\nUseOrientation=Y\r\nLineWidth=9\r\nBorderWidth=1\r\n" +
                        "Xpm=\"0 0 4 0\"\r\n\"1 c #FF8800\"\r\n\"2 c #000000\"\r\n\"3 c #884400\"\r\n\"4 c #000000\"", typ);
        Assert.DoesNotContain("Forest", typ);
        Assert.DoesNotContain("Trunk road", typ);   // not in the style
    }

    [Fact]
    public async Task TransfersMapToFolderDeviceAndRemovesIt()
    {
        // A folder with a Garmin subfolder plays the device; gmapbmap.img is a file the export
        // must leave alone, as checked at the end.
        string root = Path.Combine(_tmp, "device");
        Directory.CreateDirectory(Path.Combine(root, "Garmin"));
        string foreign = Path.Combine(root, "Garmin", "gmapbmap.img");
        File.WriteAllBytes(foreign, new byte[10]);
        string img = Path.Combine(_tmp, "maps", "TD-Germany.img");
        Directory.CreateDirectory(Path.GetDirectoryName(img)!);
        File.WriteAllBytes(img, new byte[4096]);
        var service = new GarminExportService(Path.Combine(_tmp, "export"), new HttpClient());
        var storage = new FolderGarminStorage(root, "gps", false, "eTrex");

        // With the third argument false, a second copy of the same map is refused with
        // TargetExists; with true it replaces the map and reports Replaced.
        GarminTransferResult result = await service.TransferAsync(storage, img, false, null!, CancellationToken.None);

        Assert.True(result.Diff.IsOk);
        Assert.Equal(new[] { "Garmin\\TD-Germany.img" }, result.Diff.Added);
        // IsOnDevice finds the region germany in the listing of the device's Garmin folder after
        // the copy, and no longer after the removal.
        Assert.True(GarminDeviceHint.IsOnDevice("germany", storage.ListGarminFolder()));

        var exists = await Assert.ThrowsAsync<GarminExportException>(
            () => service.TransferAsync(storage, img, false, null!, CancellationToken.None));
        Assert.Equal(GarminExportError.TargetExists, exists.Error);
        Assert.True((await service.TransferAsync(storage, img, true, null!, CancellationToken.None)).Replaced);
        // RemoveAsync refuses gmapbmap.img with ForbiddenFileName, and the file stays on the
        // device.
        var foreignName = await Assert.ThrowsAsync<GarminExportException>(
            () => service.RemoveAsync(storage, "gmapbmap.img", CancellationToken.None));
        Assert.Equal(GarminExportError.ForbiddenFileName, foreignName.Error);

        GarminTransferResult removed = await service.RemoveAsync(storage, "TD-Germany.img", CancellationToken.None);

        Assert.True(removed.Diff.IsOk);
        Assert.False(GarminDeviceHint.IsOnDevice("germany", storage.ListGarminFolder()));
        Assert.True(File.Exists(foreign));
    }
}
