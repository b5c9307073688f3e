/*
 * Shares one render task among concurrent callers asking for the same key, and lets the render
 * check whether anyone still wants its result. GetOrRender looks the key up under a lock, joins a
 * live entry or creates a new one, queues it for FIFO eviction, and starts the render outside the
 * lock. An entry leaves the dictionary once its render finishes or fails, so finished tiles are
 * not kept; only running renders are deduplicated. Each Entry tracks its callers' wanted-checks.
 * Once every check reports false, the entry is abandoned and the next caller starts a fresh
 * render.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorsaTia.Offline
{
    /// <summary>
    /// Bounded single-flight cache for rendered tiles.
    ///
    /// A given key is rendered at most once concurrently. All callers for that
    /// key share the same task.
    /// </summary>
    internal sealed class RenderedTileTaskCache
    {
        private readonly int capacity;
        private readonly object gate = new object();
        private readonly Dictionary<string, Entry> entries =
            new Dictionary<string, Entry>(StringComparer.Ordinal);
        private readonly Queue<KeyValuePair<string, Entry>> order =
            new Queue<KeyValuePair<string, Entry>>();

        public RenderedTileTaskCache(int capacity = 16)
        {
            // A capacity below 1 becomes 1.
            this.capacity = capacity < 1 ? 1 : capacity;
        }

        public Task<byte[]> GetOrRender(
            string key,
            Func<bool> isStillWanted,
            Func<Func<bool>, Task<byte[]>> render)
        {
            Entry entry;

            lock (gate)
            {
                if (entries.TryGetValue(key, out entry))
                {
                    // A false result means the entry was abandoned; control falls through and a
                    // fresh entry replaces it under the same key.
                    if (entry.AddWanter(isStillWanted))
                    {
                        return entry.Completion.Task;
                    }
                }

                entry = new Entry();
                entry.AddWanter(isStillWanted);
                entries[key] = entry;
                // Each new entry is queued once, replacements included. The queue can therefore
                // still hold pairs whose entry already left the dictionary, and these count
                // towards capacity until dequeued.
                order.Enqueue(new KeyValuePair<string, Entry>(key, entry));

                // Example with capacity 16: the 17th new entry dequeues the oldest pair. If that
                // render is still running, it is only forgotten: it keeps running and still
                // completes its callers' task, but a later request for that key starts a second
                // render.
                while (order.Count > capacity)
                {
                    KeyValuePair<string, Entry> oldest = order.Dequeue();
                    RemoveIfCurrent(oldest.Key, oldest.Value);
                }
            }

            // Started outside the lock; render is invoked synchronously on the calling thread up
            // to its first await. The returned task is not awaited, because the outcome goes into
            // Completion.
            RunAsync(key, entry, render);
            return entry.Completion.Task;
        }

        private async Task RunAsync(
            string key,
            Entry entry,
            Func<Func<bool>, Task<byte[]>> render)
        {
            try
            {
                byte[] value = await render(entry.IsStillWantedByAnyone).ConfigureAwait(false);
                // Removal comes before completing the task. A caller arriving after removal
                // therefore finds no entry and starts a new render instead of joining a finished
                // one.
                RemoveIfCurrent(key, entry);
                entry.Close();
                entry.Completion.TrySetResult(value);
            }
            catch (Exception ex)
            {
                RemoveIfCurrent(key, entry);
                entry.Close();
                entry.Completion.TrySetException(ex);
            }
        }

        private void RemoveIfCurrent(string key, Entry entry)
        {
            lock (gate)
            {
                Entry current;
                // The reference check stops an older render or a stale queue pair from removing a
                // newer entry stored under the same key.
                if (entries.TryGetValue(key, out current) && ReferenceEquals(current, entry))
                {
                    entries.Remove(key);
                }
            }
        }

        /// <summary>
        /// Running renders continue and complete their tasks; their later RemoveIfCurrent calls
        /// then find nothing.
        /// </summary>
        public void Clear()
        {
            lock (gate)
            {
                entries.Clear();
                order.Clear();
            }
        }

        private sealed class Entry
        {
            /// <summary>
            /// Continuations run asynchronously, so awaiting callers do not execute inline on the
            /// thread that completes the render.
            /// </summary>
            public readonly TaskCompletionSource<byte[]> Completion =
                new TaskCompletionSource<byte[]>(
                    TaskCreationOptions.RunContinuationsAsynchronously);

            private readonly List<Func<bool>> wanters = new List<Func<bool>>();
            /// <summary>
            /// Set by a null wanted-check; once it is set, the entry never counts as abandoned.
            /// </summary>
            private bool alwaysWanted;
            private bool closed;
            private bool abandoned;

            public bool AddWanter(Func<bool> isStillWanted)
            {
                lock (wanters)
                {
                    if (abandoned)
                    {
                        return false;
                    }

                    if (closed)
                    {
                        return true;
                    }

                    if (isStillWanted == null)
                    {
                        alwaysWanted = true;
                    }
                    else
                    {
                        wanters.Add(isStillWanted);
                    }

                    return true;
                }
            }

            /// <summary>
            /// Polls only the delegates added since the last batch, and calls them outside the lock
            /// so a delegate cannot block AddWanter. Example: wanters A and B both return false;
            /// the first pass checks both, the second finds no new ones and abandons the entry. A
            /// delegate that throws counts as still wanting.
            /// </summary>
            public bool IsStillWantedByAnyone()
            {
                int seen = 0;

                while (true)
                {
                    Func<bool>[] batch;

                    lock (wanters)
                    {
                        if (alwaysWanted)
                        {
                            return true;
                        }

                        if (wanters.Count == seen)
                        {
                            if (seen == 0)
                            {
                                // An empty list, as after Close cleared it, is treated as wanted.
                                return true;
                            }

                            // Every wanter delegate has been polled at least
                            // once. Abandon the shared entry, and let the next
                            // client create and own a fresh one.
                            abandoned = true;
                            wanters.Clear();
                            return false;
                        }

                        batch = new Func<bool>[wanters.Count - seen];
                        wanters.CopyTo(seen, batch, 0, batch.Length);
                        seen = wanters.Count;
                    }

                    foreach (Func<bool> wanted in batch)
                    {
                        try
                        {
                            if (wanted())
                            {
                                return true;
                            }
                        }
                        catch
                        {
                            return true;
                        }
                    }
                }
            }

            /// <summary>
            /// After this, AddWanter returns true without storing anything, so a late caller simply
            /// gets the completed task.
            /// </summary>
            public void Close()
            {
                lock (wanters)
                {
                    closed = true;
                    wanters.Clear();
                }
            }
        }
    }
}
