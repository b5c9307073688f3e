using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Gpx;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Tree node of the GPX archive browser. Folders are plain containers (one disk folder level each);
/// GPX files expand into their tracks and routes, listed in file order.
/// Tracks and routes are just parsed from the file — they need no DTO id; identity travels as
/// (file path, element index) for the export queue.
/// </summary>
public partial class ArchiveItemViewModel : ViewModelBase
{
    public string FullPath { get; }

    public ArchiveItemKind Kind { get; }

    [ObservableProperty]
    private string _name;

    [ObservableProperty] private bool _isExpanded;

    public bool IsFolder => Kind == ArchiveItemKind.Folder;

    /// <summary>
    /// The archive root node.
    /// </summary>
    public bool IsRoot { get; set; }

    /// <summary>
    /// The root is a folder too; this separates it from nested folder nodes for the view.
    /// </summary>
    public bool IsSubFolder => IsFolder && !IsRoot;

    public bool IsGpxFile => Kind == ArchiveItemKind.GpxFile;

    public bool IsTrack => Kind == ArchiveItemKind.Track;

    public bool IsRoute => Kind == ArchiveItemKind.Route;

    /// <summary>True for nodes that have geometry the preview map can render.</summary>
    public bool IsPreviewable => IsTrack || IsRoute;

    /// <summary>
    /// The text icon for this node kind.
    /// </summary>
    public string Icon => Kind switch
    {
        ArchiveItemKind.Folder => "📁",
        ArchiveItemKind.GpxFile => "📄",
        ArchiveItemKind.Track => "〰",
        ArchiveItemKind.Route => "➔",
        _ => "·"
    };

    /// <summary>Parsed track payload of a track node.</summary>
    public GpxTrack SourceTrack { get; set; }

    public GpxRoute SourceRoute { get; set; }

    public ObservableCollection<ArchiveItemViewModel> Children { get; } = new();

    public ArchiveItemViewModel(string path, ArchiveItemKind kind)
    {
        FullPath = path;
        Kind = kind;
        // GetFileName returns an empty string for a path ending in a separator or a bare root, so
        // the full path is the fallback name.
        _name = System.IO.Path.GetFileName(path);

        if (string.IsNullOrEmpty(_name))
        {
            _name = path;
        }
    }

    /// <summary>
    /// Populates a GPX file node with one child per track and route element, in file order.
    /// Idempotent; a read error logs and leaves the node empty.
    /// </summary>
    public void EnsureChildrenLoaded()
    {
        // Only GPX file nodes have children to parse; folders, tracks and routes return at once,
        // so expanding them does nothing.
        if (_childrenLoaded || Kind != ArchiveItemKind.GpxFile)
        {
            return;
        }

        // The flag is set before reading, so a file that throws is not read again on the next
        // expand and stays empty.
        _childrenLoaded = true;

        try
        {
            // The file is opened afresh on every first expand; nothing is cached between nodes.
            using (var stream = File.OpenRead(FullPath))
            using (var reader = new GpxReader(stream))
            {
                while (reader.Read())
                {
                    switch (reader.ObjectType)
                    {
                        case GpxObjectType.Route:
                        {
                            var route = reader.Route;
                            // Child nodes share the file's FullPath, so their constructor names
                            // them after the file until Name is set here.
                            Children.Add(new ArchiveItemViewModel(FullPath, ArchiveItemKind.Route)
                            {
                                Name = route.Name ?? "Unnamed Route",
                                SourceRoute = route
                            });
                            break;
                        }
                        case GpxObjectType.Track:
                        {
                            var track = reader.Track;
                            // A track without a name is labelled by its total point count over all
                            // segments, e.g. segments of 120 and 80 points give "Track (200
                            // Punkte)".
                            Children.Add(new ArchiveItemViewModel(FullPath, ArchiveItemKind.Track)
                            {
                                Name = string.IsNullOrEmpty(track.Name)
                                    ? $"Track ({track.Segments.Sum(s => s.TrackPoints.Count)} Punkte)"
                                    : track.Name,
                                SourceTrack = track
                            });
                            break;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a parse error midway, is only traced; children added before
            // the error stay in the tree.
            Trace.WriteLine($"EnsureChildrenLoaded({FullPath}) failed: {ex}");
        }
    }

    private bool _childrenLoaded;

    /// <summary>
    /// Fires lazy loading of a GPX file node when it gets expanded.
    /// </summary>
    partial void OnIsExpandedChanged(bool value)
    {
        // Collapsing never clears children; loading happens once per node.
        if (value)
        {
            EnsureChildrenLoaded();
        }
    }
}
