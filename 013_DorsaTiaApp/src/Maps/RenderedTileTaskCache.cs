namespace DorsaTia.App.Maps;

/// <summary>
/// Render cache for locally drawn tiles: single-flight (one render per tile at a time, later
/// callers share its task) plus a small LRU of the last finished tiles.
/// </summary>
internal sealed class RenderedTileTaskCache
{
    private readonly int _capacity;
    private readonly object _gate = new();
    private readonly Dictionary<(int Z, int X, int Y), LinkedListNode<Entry>> _entries = new();
    private readonly LinkedList<Entry> _order = new();

    /// <summary>A capacity below 1 is raised to 1.</summary>
    public RenderedTileTaskCache(int capacity)
    {
        _capacity = capacity < 1 ? 1 : capacity;
    }

    /// <summary>
    /// Returns the task for the tile: the running or finished one if known, else a new render.
    /// A failed render is forgotten so the next request tries again.
    /// </summary>
    public Task<byte[]?> GetOrRender(int z, int x, int y, Func<Task<byte[]?>> render)
    {
        var key = (z, x, y);
        Task<byte[]?> task;
        lock (_gate)
        {
            if (_entries.TryGetValue(key, out var node))
            {
                _order.Remove(node);
                _order.AddFirst(node);
                return node.Value.Task;
            }
            task = render();
            node = _order.AddFirst(new Entry(key, task));
            _entries[key] = node;
            while (_order.Count > _capacity)
            {
                var last = _order.Last!;
                _order.RemoveLast();
                _entries.Remove(last.Value.Key);
            }
        }
        _ = task.ContinueWith(t => Forget(key, t), CancellationToken.None,
            TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        return task;
    }

    /// <summary>Forgets every tile; renders still running finish for their own callers.</summary>
    public void Clear()
    {
        lock (_gate)
        {
            _entries.Clear();
            _order.Clear();
        }
    }

    private void Forget((int Z, int X, int Y) key, Task<byte[]?> task)
    {
        lock (_gate)
        {
            if (_entries.TryGetValue(key, out var node) && ReferenceEquals(node.Value.Task, task))
            {
                _entries.Remove(key);
                _order.Remove(node);
            }
        }
    }

    private sealed record Entry((int Z, int X, int Y) Key, Task<byte[]?> Task);
}
