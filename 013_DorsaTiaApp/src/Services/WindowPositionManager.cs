/*
 * Remembers the size, position and state of windows in a JSON file and puts them back when the
 * windows open again. Attach hooks a window's events: before opening the startup location is
 * switched to manual if a saved entry exists, on opening the saved geometry is applied and then
 * applied again after layout and after rendering, and moves, resizes, hiding and closing record
 * the current state. Entries are keyed by window type, the persistence name from the DataContext
 * or the window, and a key built from the current monitor layout. The entry list is read from the
 * file once on first use and rewritten whole on each save; the Eingeschaltet switch turns
 * recording and restoring off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;

namespace DorsaTia.App.Services
{
    public sealed class WindowPositionManager
    {
        /// <summary>Globale Instanz.</summary>
        public static WindowPositionManager Current => _current.Value;
        /// <summary>
        /// Builds the default instance on the first access of Current; Lazy in its default mode
        /// creates it only once even under concurrent access.
        /// </summary>
        private static readonly Lazy<WindowPositionManager> _current =
            new Lazy<WindowPositionManager>(() => new WindowPositionManager());
        private readonly string _filePath;
        /// <summary>
        /// Lock taken around loading and around lookups and changes of _entries.
        /// </summary>
        private readonly object _gate = new object();

        /// <summary>
        /// In-memory copy of the file; Load and ResetAll replace it as a whole, MerkeStand and
        /// Reset change it in place.
        /// </summary>
        private List<WindowPositionEntry> _entries = new List<WindowPositionEntry>();
        /// <summary>
        /// Set as soon as loading starts, so EnsureLoaded reads the file at most once; later reads
        /// happen only through a direct Load call.
        /// </summary>
        private bool _loaded;
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };
        /// <summary>Schaltet Speichern und Wiederherstellen ab.</summary>
        public bool Eingeschaltet { get; set; } = true;
        /// <summary>
        /// Per-window flag; until it is set after the restore on Opened, MerkeStand ignores the
        /// window.
        /// </summary>
        private sealed class FensterZustand
        {
            public bool Wiederhergestellt;
        }

        /// <summary>
        /// Holds one state object per attached window without keeping the window alive, and lets
        /// Attach detect a second call for the same window.
        /// </summary>
        private readonly ConditionalWeakTable<Window, FensterZustand> _angehaengt =
            new ConditionalWeakTable<Window, FensterZustand>();
        private WindowPositionManager()
        {
            string basis;
            try
            {
                // The default file lives in the app data folder; if resolving that folder throws,
                // a folder under the temp path is used instead.
                basis = new Platform.DesktopPlatformService().GetAppDataFolder();
            }
            catch
            {
                basis = Path.Combine(Path.GetTempPath(), "DorsaTia-Mac");
            }

            _filePath = Path.Combine(basis, "WindowPositions.json");
        }
        /// <summary>
        /// Uses the given file path as is; the file is read lazily on first use.
        /// </summary>
        public WindowPositionManager(string filePath)
        {
            _filePath = filePath;
        }
        public void Attach(Window window)
        {
            if (window == null) return;
            // A window already attached is left alone, so its handlers are never added twice.
            if (_angehaengt.TryGetValue(window, out _)) return;
            _angehaengt.Add(window, new FensterZustand());

            // Runs before the window opens so the startup location is already Manual when an entry
            // exists; it is repeated on DataContext changes because the persistence name can come
            // from the DataContext.
            VorabAufManuellStellen(window);
            window.DataContextChanged += (_, _) => VorabAufManuellStellen(window);

            // Opened restores the saved state; moves and resizes only update the in-memory entry,
            // while hiding and closing also write the file.
            window.Opened += (_, _) => WiederherstellenUndNachziehen(window);
            window.PositionChanged += (_, _) => MerkeStand(window);
            window.SizeChanged += (_, _) => MerkeStand(window);
            window.PropertyChanged += (_, e) =>
            {
                // Beim Verstecken den Stand sichern.
                if (e.Property == Avalonia.Visual.IsVisibleProperty && e.NewValue is bool sichtbar && !sichtbar)
                    Speichern();
            };
            window.Closing += (_, _) =>
            {
                // The last geometry is recorded before writing, so the file holds the state at
                // closing time.
                MerkeStand(window);
                Speichern();
            };
        }

        /// <summary>
        /// Nur wenn es für dieses Fenster einen gemerkten Eintrag gibt, wird auf
        /// manuelle Platzierung gestellt.
        /// </summary>
        private void VorabAufManuellStellen(Window window)
        {
            if (!Eingeschaltet) return;
            try
            {
                // Without a saved entry the window keeps its declared startup location.
                if (FindeEintrag(window) == null) return;
                window.WindowStartupLocation = WindowStartupLocation.Manual;
            }
            catch { }
        }
        /// <summary>
        /// Nach dem Öffnen: gemerkten Stand wiederherstellen, danach die Geometrie
        /// nach dem Layout und nach dem Rendern noch einmal auflegen.
        /// </summary>
        private void WiederherstellenUndNachziehen(Window window)
        {
            // Recording is enabled only after the saved state has been applied, so changes made
            // during the restore are not taken as the new state.
            RestoreWindowPosition(window);
            if (_angehaengt.TryGetValue(window, out var zustand))
                zustand.Wiederhergestellt = true;

            // Erst nach dem Layout prüfen, sonst ist Width/Height womöglich noch leer oder 0.
            Avalonia.Threading.Dispatcher.UIThread.Post(() => GeometrieAuflegen(window),
                DispatcherPriority.Loaded);

            // Nach dem Rendern ein zweites Mal.
            Avalonia.Threading.Dispatcher.UIThread.Post(() => GeometrieAuflegen(window),
                DispatcherPriority.Background);
        }

        /// <summary>
        /// Legt die gemerkte Größe auf und zieht die Position gegen die Monitorgrenzen
        /// fest, nur im Normalzustand eines sichtbaren Fensters. Unterlässt es ohne
        /// gemerkten Eintrag.
        /// </summary>
        private void GeometrieAuflegen(Window window)
        {
            if (!Eingeschaltet) return;
            try
            {
                // Hidden windows and windows that are maximized, minimized or full screen are
                // skipped, since their bounds are not the normal geometry.
                if (!window.IsVisible) return;
                if (window.WindowState != WindowState.Normal) return;

                var entry = FindeEintrag(window);
                if (entry == null) return;

                if (entry.Width > 0) window.Width = entry.Width;
                if (entry.Height > 0) window.Height = entry.Height;

                // Falls back to the current rendered Bounds when the entry has no stored size.
                var pos = ClampOrCenter(new PixelPoint(entry.X, entry.Y),
                    (int)Math.Round(entry.Width > 0 ? entry.Width : window.Bounds.Width),
                    (int)Math.Round(entry.Height > 0 ? entry.Height : window.Bounds.Height),
                    GetScreenRects(window));

                // Position is assigned only when it differs, avoiding a redundant set.
                if (window.Position != pos) window.Position = pos;
            }
            catch { }
        }

        /// <summary>
        /// Entfernt alle Einträge mit diesem Namen aus der Datei. Gibt die Anzahl
        /// entfernter Einträge zurück. Schreibt nur, wenn welche entfernt wurden.
        /// </summary>
        public int Reset(string persistanceName)
        {
            // A blank name removes nothing and returns 0 without loading the file.
            if (string.IsNullOrWhiteSpace(persistanceName)) return 0;
            EnsureLoaded();
            int entfernt;
            // Names are matched ignoring case here, while the lookups elsewhere compare all keys
            // exactly.
            lock (_gate)
                entfernt = _entries.RemoveAll(e =>
                    string.Equals(e.PersistanceName, persistanceName, StringComparison.OrdinalIgnoreCase));
            if (entfernt > 0) Save();
            return entfernt;
        }
        public void MerkeStand(Window window)
        {
            if (window == null || !Eingeschaltet) return;
            try
            {
                // Hidden windows are not recorded.
                if (!window.IsVisible) return;

                // Vor dem Auflegen des zuletzt gemerkten Standes darf nichts gespeichert werden,
                // sonst überschreiben Größe und Position 0/0 aus dem leeren Anfangszustand den
                // gemerkten Eintrag bei jedem Start neu.
                if (_angehaengt.TryGetValue(window, out var zustand) && !zustand.Wiederhergestellt)
                    return;

                // Windows without a persistence name are never stored.
                var (typeName, persistanceName) = Identify(window);
                if (persistanceName == null) return;

                // Width and Height can be NaN or 0 before they are set or laid out; then the
                // rendered Bounds size is taken.
                var breite = window.Width > 0 && !double.IsNaN(window.Width) ? window.Width : window.Bounds.Width;
                var hoehe = window.Height > 0 && !double.IsNaN(window.Height) ? window.Height : window.Bounds.Height;
                MerkeStand(typeName, persistanceName, ComputeDisplaysKey(window),
                    window.Position, breite, hoehe, window.WindowState);
            }
            catch { }
        }
        /// <summary>
        /// Exact match on layout key, type name and persistence name; null when none matches.
        /// </summary>
        public WindowPositionEntry Finde(string typeName, string persistanceName, string displays)
        {
            EnsureLoaded();
            lock (_gate)
                return _entries.FirstOrDefault(e =>
                    e.Displays == displays &&
                    e.TypeName == typeName &&
                    e.PersistanceName == persistanceName);
        }

        /// <summary>Stellt einen Eintrag manuell in die Merkliste.</summary>
        public void MerkeStand(string typeName, string persistanceName, string displays,
            PixelPoint position, double breite, double hoehe, WindowState zustand)
        {
            // An entry is keyed by the triple of display layout, type name and persistence name; a
            // missing triple creates a new entry.
            if (!Eingeschaltet || string.IsNullOrEmpty(persistanceName)) return;
            EnsureLoaded();

            lock (_gate)
            {
                var e = _entries.FirstOrDefault(x =>
                    x.Displays == displays && x.TypeName == typeName && x.PersistanceName == persistanceName);

                if (e == null)
                {
                    e = new WindowPositionEntry
                    {
                        PersistanceName = persistanceName,
                        TypeName = typeName,
                        Displays = displays
                    };
                    _entries.Add(e);
                }

                // Geometry is taken only in Normal state; a window saved while maximized keeps its
                // last normal position and size, so it has bounds to return to when un-maximized.
                if (zustand == WindowState.Normal)
                {
                    e.X = position.X;
                    e.Y = position.Y;
                    if (breite > 0) e.Width = breite;
                    if (hoehe > 0) e.Height = hoehe;
                }
                // The state is always stored, including Minimized, which RestoreWindowPosition
                // maps back to Normal.
                e.WindowState = zustand;
            }
        }

        public void Speichern()
        {
            if (!Eingeschaltet) return;
            // Loading first means a save before any lookup writes the file's entries back instead
            // of an empty list.
            EnsureLoaded();
            Save();
        }

        public void SpeichereAlle(IEnumerable<Window> offeneFenster = null)
        {
            if (!Eingeschaltet) return;
            try
            {
                // An exception while recording one window ends the loop, but the file is still
                // written afterwards.
                if (offeneFenster != null)
                    foreach (var w in offeneFenster)
                        MerkeStand(w);
            }
            catch { }
            Speichern();
        }
        private WindowPositionEntry FindeEintrag(Window window)
        {
            EnsureLoaded();
            var (typeName, persistanceName) = Identify(window);
            if (persistanceName == null) return null;
            var displays = ComputeDisplaysKey(window);
            lock (_gate)
                return _entries.FirstOrDefault(e =>
                    e.Displays == displays &&
                    e.TypeName == typeName &&
                    e.PersistanceName == persistanceName);
        }
        private void EnsureLoaded()
        {
            if (_loaded) return;
            Load();
        }
        public void Load()
        {
            lock (_gate)
            {
                // Set before reading, so a missing or unreadable file leaves an empty list and
                // EnsureLoaded does not try again.
                _loaded = true;
                try
                {
                    if (File.Exists(_filePath))
                    {
                        var json = File.ReadAllText(_filePath);
                        // A file holding the JSON literal null also yields an empty list.
                        _entries = JsonSerializer.Deserialize<List<WindowPositionEntry>>(json) ?? new List<WindowPositionEntry>();
                    }
                    else
                    {
                        _entries = new List<WindowPositionEntry>();
                    }
                }
                catch
                {
                    _entries = new List<WindowPositionEntry>();
                }
            }
        }
        private void Save()
        {
            try
            {
                // Creates the folder on the first save; I/O and serialization errors are caught
                // and ignored.
                var directory = Path.GetDirectoryName(_filePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var json = JsonSerializer.Serialize(_entries, JsonOptions);
                File.WriteAllText(_filePath, json);
            }
            catch { }
        }
        public void RestoreWindowPosition(Window window)
        {
            if (window == null || !Eingeschaltet) return;
            try
            {
                EnsureLoaded();

                var (typeName, persistanceName) = Identify(window);
                if (persistanceName == null) return;

                // The lookup is keyed on the current monitor layout, so a position saved under a
                // different layout is not used.
                var displays = ComputeDisplaysKey(window);
                WindowPositionEntry entry;
                lock (_gate)
                {
                    entry = _entries.FirstOrDefault(e =>
                        e.Displays == displays &&
                        e.TypeName == typeName &&
                        e.PersistanceName == persistanceName);
                }
                if (entry == null) return;

                // Die gemerkte Geometrie wird aufgelegt.
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                if (entry.Width > 0) window.Width = entry.Width;
                if (entry.Height > 0) window.Height = entry.Height;

                var screens = GetScreenRects(window);
                // Without a stored size the window's current Width and Height feed the on-screen
                // check.
                var breite = entry.Width > 0 ? entry.Width : window.Width;
                var hoehe = entry.Height > 0 ? entry.Height : window.Height;

                var pos = ClampOrCenter(new PixelPoint(entry.X, entry.Y),
                    (int)Math.Round(breite), (int)Math.Round(hoehe), screens);

                window.Position = pos;
                // Minimized is turned into Normal so the window does not reopen minimized; other
                // states are restored as saved.
                window.WindowState = entry.WindowState == WindowState.Minimized
                    ? WindowState.Normal
                    : entry.WindowState;
            }
            catch { }
        }

        /// <summary>
        /// Leert alle gemerkten Positionen und Zustände ohne Fragen.
        /// </summary>
        public void ResetAll()
        {
            // Marking the list as loaded keeps the next access from reading the old file back
            // before Save overwrites it with an empty list.
            lock (_gate)
            {
                _loaded = true;
                _entries = new List<WindowPositionEntry>();
            }
            Save();
        }

        public void UpdateAndSave(Window window)
        {
            if (window == null || !Eingeschaltet) return;
            // Records the window's current state in memory, then writes the file.
            MerkeStand(window);
            Speichern();
        }
        private static (string TypeName, string PersistanceName) Identify(Window window)
        {
            // The DataContext is checked first and the window itself second; if neither supplies a
            // name, the window is not persisted.
            var persistence = (window.DataContext as IWindowPersistance)
                              ?? (window as IWindowPersistance);
            return (window.GetType().FullName ?? window.GetType().Name,
                    persistence?.PersistanceName);
        }
        private static string ComputeDisplaysKey(Window window)
        {
            try
            {
                var screens = window.Screens?.All;
                // Without screen information the key is "none", shared by all such windows.
                if (screens == null || screens.Count == 0)
                    return "none";

                // Screens are sorted by X then Y so the key is the same whatever order they are
                // reported in; two side-by-side screens give "0,0,1920,1080;1920,0,2560,1440".
                var ordered = screens.Select(s => s.Bounds).OrderBy(b => b.X).ThenBy(b => b.Y);
                return string.Join(";", ordered.Select(b => $"{b.X},{b.Y},{b.Width},{b.Height}"));
            }
            catch
            {
                return "none";
            }
        }
        private static List<PixelRectInt> GetScreenRects(Window window)
        {
            var list = new List<PixelRectInt>();
            try
            {
                var screens = window.Screens?.All;
                if (screens == null) return list;
                foreach (var s in screens)
                {
                    // Uses the working area rather than the full screen bounds used for the layout
                    // key.
                    var b = s.WorkingArea;
                    list.Add(new PixelRectInt(b.X, b.Y, b.Width, b.Height));
                }
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Überschneidet das Fenster keinen bekannten Monitor, kommt es in die Mitte
        /// des ersten.
        /// </summary>
        public static PixelPoint ClampOrCenter(PixelPoint pos, int w, int h,
            IReadOnlyList<PixelRectInt> screens)
        {
            // Without screen rectangles the position is returned unchanged.
            if (screens == null || screens.Count == 0)
                return pos;

            bool onAnyScreen = false;
            foreach (var s in screens)
            {
                var left = s.X;
                var top = s.Y;
                var right = s.X + s.Width;
                var bottom = s.Y + s.Height;

                // Any overlap counts, even one pixel, while merely touching an edge does not; a
                // 800x600 window at 2500,100 misses a 0,0,1920,1080 screen because 2500 is at or
                // beyond its right edge 1920.
                if (pos.X >= right || pos.X + w <= left || pos.Y >= bottom || pos.Y + h <= top)
                    continue;
                onAnyScreen = true;
                break;
            }

            if (onAnyScreen)
                return pos;

            var s0 = screens[0];
            // Centers on the first screen; for that 800x600 window on a 1920x1080 screen at 0,0
            // this gives 560,240, and Max keeps the top-left corner on screen when the window is
            // larger than the screen.
            var cx = s0.X + Math.Max(0, (s0.Width - w) / 2);
            var cy = s0.Y + Math.Max(0, (s0.Height - h) / 2);
            return new PixelPoint(cx, cy);
        }
    }
    /// <summary>
    /// Integer rectangle holding a screen working area for ClampOrCenter.
    /// </summary>
    public readonly record struct PixelRectInt(int X, int Y, int Width, int Height);
}
