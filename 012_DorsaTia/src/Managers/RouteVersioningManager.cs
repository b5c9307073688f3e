/*
 * Keeps an in-memory history of route snapshots, capped at MaxVersions entries, behind one shared
 * instance that is created on first use. Add turns away null routes, disabled versioning, routes
 * without points, and snapshots whose Identifier is already in the history. Each snapshot's
 * version number is one more than the number of stored snapshots with the same GUID. "Edit"
 * snapshots go into a queue behind a one-second DispatcherTimer, and only the last one is stored
 * once edits pause; other actions are stored at once. Header-only routes are handed to
 * AddShellVersion, which stores a point-less clone.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Threading;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    public class RouteVersioningManager
    {
        /// <summary>
        /// AddVersionCore enforces this cap: adding a 101st entry drops the oldest, so the list
        /// never grows past 100.
        /// </summary>
        public const int MaxVersions = 100;

        /// <summary>
        /// Liste aller Versionen
        /// </summary>
        private ObservableCollection<RouteVersionViewModel> routeVersion;
        /// <summary>
        /// The list is created on first access, so callers get an empty list, never null.
        /// </summary>
        public ObservableCollection<RouteVersionViewModel> RouteVersions
        {
            get
            {
                if (routeVersion == null)
                {
                    routeVersion = new ObservableCollection<RouteVersionViewModel>();
                }

                return routeVersion;
            }
        }

        private static RouteVersioningManager current;
        /// <summary>
        /// Shared instance, created on first access without any locking.
        /// </summary>
        public static RouteVersioningManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new RouteVersioningManager();
                }

                return current;
            }
        }


        /// <summary>
        /// Queue zum Hinzufügen von Versionen.
        /// Da sehr viele Änderungsn (Point-Add, Point-Move) hintereinander ausgeführt werden können
        /// wird nur der letzte Stand (nach 1 Sekunde ohne weitere Änderung) gespeichert.
        /// </summary>
        private List<RouteVersionViewModel> AddVersionQueue = new List<RouteVersionViewModel>();
        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher of the thread that created it, which here is
        /// the thread that first queues an edit.
        /// </summary>
        private DispatcherTimer addVersionTimer;

        private RouteVersioningManager()
        {
        }

        private DispatcherTimer AddVersionTimer
        {
            get
            {
                if (addVersionTimer == null)
                {
                    addVersionTimer = new DispatcherTimer();
                    addVersionTimer.Interval = TimeSpan.FromMilliseconds(1000);
                    addVersionTimer.Tick += AddVersionTimer_Tick;
                }

                return addVersionTimer;
            }
        }

        /// <summary>
        /// The timer is stopped first so it fires once per pause, not every second. Then only the
        /// newest queued snapshot is stored and the rest are discarded; for example, three edits
        /// within a second queue three items and only the third is kept.
        /// </summary>
        private void AddVersionTimer_Tick(object sender, EventArgs e)
        {
            AddVersionTimer.Stop();
            var lastVersion = AddVersionQueue.LastOrDefault();
            if (lastVersion != null)
            {
                this.AddVersionCore(lastVersion);
                AddVersionQueue.Clear();
            }
        }

        /// <summary>
        /// Entries are appended, so index 0 is always the oldest and is the one removed when the
        /// cap is exceeded.
        /// </summary>
        private void AddVersionCore(RouteVersionViewModel versionItem)
        {
            RouteVersions.Add(versionItem);
            if (RouteVersions.Count() > MaxVersions)
            {
                RouteVersions.RemoveAt(0);
            }
        }

        public void Add(RouteViewModel route, string action)
        {
            if (route == null || !Settings.Default.IsRouteVersioningEnabled)
            {
                return;
            }

            if (route.IsHeaderOnly)
            {
                // Kopfzeile nur zum Auflisten: Edit ist kein Anlegen einer neuen Fassung.
                if (action != "Edit")
                {
                    // Only non-"Edit" actions on a header create a version.
                    this.AddShellVersion(route, action);
                }
                return;
            }

            if (route.RoutePoints.Count == 0)
            {
                return;
            }

            // The Identifier is refreshed before the duplicate check below compares it against the
            // stored snapshots.
            route.UpdateIdentifier();

            if (!RouteVersions.Any(v => v.Route.Identifier == route.Identifier))
            {
                // The number is written onto the route before it is wrapped. For example, two
                // stored snapshots with this GUID give version 3.
                route.VersionNumber = this.RouteVersions.Count(v => v.Route.GUID == route.GUID) + 1;

                RouteVersionViewModel versionItem = new RouteVersionViewModel(route, action);
                if (action == "Edit")
                {
                    this.AddVersionQueue.Add(versionItem);
                    // Stop followed by Start restarts the full one-second interval, so every
                    // further edit postpones storing.
                    this.AddVersionTimer.Stop();
                    this.AddVersionTimer.Start();
                }
                else
                {
                    this.AddVersionCore(versionItem);
                }
            }
        }

        /// <summary>
        /// Legt von einer Kopfzeile (ohne Punkte) eine Versions-Kopie an.
        /// Die Kopie ist ebenfalls nur eine Kopfzeile.
        /// </summary>
        private void AddShellVersion(RouteViewModel route, string action)
        {
            LastLoadedGpxFile header = route.Header;
            // A header with no points is not versioned.
            if (header == null || header.PointCount <= 0)
            {
                return;
            }

            // Kopfzeile exakt gleich (z. B. unveränderte Metadaten, neu geladener Track) → nicht doppelt ablegen
            if (!string.IsNullOrEmpty(route.Identifier) && RouteVersions.Any(v => v.Route != null && v.Route.Identifier == route.Identifier))
            {
                return;
            }

            // This uses the same numbering as Add but ignores entries whose Route is null.
            route.VersionNumber = RouteVersions.Count(v => v.Route != null && v.Route.GUID == route.GUID) + 1;

            // If cloning fails, the failure is only traced and nothing is stored.
            RouteViewModel shell = route.CloneAsShell();
            if (shell == null)
            {
                Trace.WriteLine($"RouteVersioningManager.AddShellVersion: Fuer '{route.Name}' konnte keine Fassung angelegt werden.", "Error");
                return;
            }

            // The header's point count is passed along because the shell clone carries no points.
            RouteVersionViewModel versionItem = new RouteVersionViewModel(shell, action, header.PointCount);
            this.AddVersionCore(versionItem);
        }

        public void Clear()
        {
            RouteVersions.Clear();
        }

        public void Remove(RouteVersionViewModel version)
        {
            // Removing a version that is not in the list does nothing.
            if (RouteVersions.Contains(version))
            {
                RouteVersions.Remove(version);
            }
        }
    }
}
