using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Video;
using DorsaTia.App.Views.Video;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Video;
using DorsaTia.Tests.Data;
using DorsaTia.Tests.OfflineMaps;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// The fly-along video on the program's own start: a user with the offline world map installed
/// loads a track and renders its fly-along video with the ffmpeg the program finds.
/// </summary>
[Collection(DataFolderCollection.Name)]
public sealed class VideoTests
{
    private const string Track = """
        <?xml version="1.0" encoding="utf-8"?>
        <gpx version="1.1" creator="test" xmlns="http://www.topografix.com/GPX/1/1">
          <trk><name>Gavia</name><trkseg>
            <trkpt lat="46.50" lon="10.40"><ele>1200</ele><time>2024-06-01T10:00:00Z</time></trkpt>
            <trkpt lat="46.52" lon="10.45"><ele>1500</ele><time>2024-06-01T10:05:00Z</time></trkpt>
            <trkpt lat="46.55" lon="10.50"><ele>1900</ele><time>2024-06-01T10:10:00Z</time></trkpt>
          </trkseg></trk>
        </gpx>
        """;

    [AvaloniaFact]
    public async Task LoadedTrackRendersAsFlyAlongVideoOverTheOfflineMap()
    {
        // The program renders with the ffmpeg it finds; without one, the missing-ffmpeg message is
        // tested in SettingsLicenceTests.
        string? ffprobe = FfmpegSuche.LinuxOrte.Select(d => Path.Combine(d, "ffprobe")).FirstOrDefault(File.Exists);
        if (ffprobe is null) return;

        // The world map as its download leaves it: one vector tile (z8) around the track.
        using var start = await RealStart.RunAsync(appData =>
        {
            var world = Directory.CreateDirectory(Path.Combine(appData, "displaymaps", DisplayMapCatalog.WorldRegionId));
            File.WriteAllBytes(Path.Combine(world.FullName, DisplayMapCatalog.MapFileName),
                PmTilesTests.Archive(PmTilesTests.Gzip(PmTilesTests.RoadTile()), 8, 135, 90, maxZoom: 8));
        });
        var vm = start.Vm;
        // The offline map picked in the map menu (a new user starts on the online map).
        vm.Map.SelectedMode = vm.Map.AvailableModes.Single(m => m.Mode == DorsaTia.Core.Maps.MapModeEnum.OfflineMap);

        string gpx = Path.Combine(start.Sandbox.Root, "gavia.gpx");
        File.WriteAllText(gpx, Track);
        vm.LoadGpxFromFile(gpx);
        Assert.True(vm.RenderVideoCommand.CanExecute(null));

        // The options dialog is accepted as it opens.
        using var accept = Window.WindowOpenedEvent.AddClassHandler<VideoOptionsWindow>((w, _) =>
            Dispatcher.UIThread.Post(() => ((VideoOptionsViewModel)w.DataContext!).CreateVideoCommand.Execute(null)));
        vm.RenderVideoCommand.Execute(null);
        string[] videos = [];
        bool watermark = false;
        for (var end = DateTime.UtcNow.AddSeconds(90); vm.IsRenderVideoActive || videos.Length == 0; await Task.Delay(50))
        {
            Dispatcher.UIThread.RunJobs();
            videos = Directory.GetFiles(MainWindowViewModel.VideoTempOrdner, "*.mp4");
            watermark |= vm.IsRenderVideoActive && start.Main.GetVisualDescendants().OfType<VideoWatermarkView>().Any(w => w.IsEffectivelyVisible);
            Assert.True(DateTime.UtcNow < end, "no video; status: " + vm.StatusText + "; windows "
                + string.Join(", ", start.Desktop.Windows.Select(w => w.GetType().Name)));
        }

        // The free edition records with its watermark over the map; saved, and the single frames are cleared away.
        Assert.True(watermark);
        string video = Assert.Single(videos);
        Assert.Equal(string.Format(Loc.Instance["Vid_Status_Saved"], video), vm.StatusText);
        Assert.Empty(Directory.GetFiles(MainWindowViewModel.VideoTempOrdner, "frame_*.png"));
        var probe = Process.Start(new ProcessStartInfo(ffprobe, "-v error -select_streams v:0 -show_entries stream=codec_name,width,height,nb_frames -of csv=p=0 \"" + video + "\"")
        { RedirectStandardOutput = true })!;
        string[] stream = (await probe.StandardOutput.ReadToEndAsync()).Trim().Split(',');
        await probe.WaitForExitAsync();
        Assert.Equal("h264", stream[0]);
        // Even sides, as the encoder's crop leaves them.
        Assert.Equal((0, 0), (int.Parse(stream[1]) % 2, int.Parse(stream[2]) % 2));
        Assert.True(int.Parse(stream[3]) > 1);
    }
}
