/*
 * Describes a selectable pause length with a colour for a route point, and holds one shared,
 * ordered table of preset pauses. The static lookups search that table by duration and step
 * through it via GetNext, falling back to the first entry when a duration is unknown or has no
 * next entry. An instance built with a parent forwards its duration changes to that parent, so the
 * parent's HasPause and RoutePointInfo bindings refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using DorsaTia.Extensions;
using DorsaTia.Helpers;

namespace DorsaTia.ViewModels
{
    public class PauseViewModel : ViewModelBase
    {
        /// <summary>
        /// Built on first read of PauseItems and shared by every instance; nothing here resets it.
        /// </summary>
        private static List<PauseViewModel> pauseItems;
        private int? durationInMinutes;
        private Color? color;

        public static List<PauseViewModel> PauseItems
        {
            get
            {
                if (pauseItems == null)
                {
                    pauseItems = new List<PauseViewModel>();
                    pauseItems.Add(new PauseViewModel(0, "#A0A0A0"));
                    pauseItems.Add(new PauseViewModel(5, "#0077FF"));
                    pauseItems.Add(new PauseViewModel(10, "#00D0FF"));
                    pauseItems.Add(new PauseViewModel(15, "#48FF00"));
                    pauseItems.Add(new PauseViewModel(30, "#FFFF00"));
                    pauseItems.Add(new PauseViewModel(45, "#FF9900"));
                    pauseItems.Add(new PauseViewModel(60, "#EE00FF"));
                    pauseItems.Add(new PauseViewModel(120, "#FF4D00"));
                }

                return pauseItems;
            }
        }

        /// <summary>
        /// A null duration or one not in the table yields null, e.g. 30 gives the "#FFFF00" entry's
        /// colour, 20 gives null.
        /// </summary>
        public static Color? GetPauseColor(int? durationInMinutes)
        {
            if (!durationInMinutes.HasValue)
                return null;

            if (PauseItems.Any(p => p.DurationInMinutes == durationInMinutes))
                return PauseItems.First(p => p.DurationInMinutes == durationInMinutes).Color;

            return null;
        }

        /// <summary>
        /// Null and 0 give null, meaning no following pause. An unlisted value such as 20 gives the
        /// first entry's duration (0), as does a match for which GetNext returns null.
        /// </summary>
        public static int? GetNextPauseDuration(int? durationInMinutes)
        {
            if (!durationInMinutes.HasValue || durationInMinutes.Value == 0)
                return null;

            var pause = PauseItems.FirstOrDefault(p => p.DurationInMinutes == durationInMinutes);

            if (pause == null)
                return PauseItems.First().DurationInMinutes;

            var nextPause = PauseItems.GetNext(pause);

            if (nextPause == null)
                return PauseItems.First().DurationInMinutes;

            return nextPause.DurationInMinutes;
        }

        /// <summary>
        /// Unlike GetNextPauseDuration, null is treated as 0, so the result is never null while the
        /// table has entries.
        /// </summary>
        public static PauseViewModel GetNextPause(int? durationInMinutes)
        {
            if (!durationInMinutes.HasValue)
                durationInMinutes = 0;

            var pause = PauseItems.FirstOrDefault(p => p.DurationInMinutes == durationInMinutes);

            if (pause != null)
            {
                var nextPause = PauseItems.GetNext(pause);

                if (nextPause != null)
                    return nextPause;
            }

            return PauseItems.First();
        }

        public int? DurationInMinutes
        {
            get => durationInMinutes;
            // Color and HasPause depend on the duration, so their bindings are told to re-read.
            set
            {
                SetProperty(ref durationInMinutes, value);

                OnPropertyChanged(nameof(Color));
                OnPropertyChanged(nameof(HasPause));
            }
        }

        public string DisplayText
        {
            get
            {
                if (DurationInMinutes.HasValue)
                    return $"{DurationInMinutes.Value} {Properties.Resources.Text_Minutes}";

                return string.Empty;
            }
        }

        public Color? Color
        {
            get
            {
                // A null colour, including one set explicitly or found by GetPauseColor for an
                // unlisted duration, reads back as the same grey as the zero-minute entry.
                if (!color.HasValue)
                    color = ColorHelper.FromHexString("#A0A0A0");

                return color;
            }
            set => SetProperty(ref color, value);
        }

        public bool HasPause
        {
            get
            {
                // Zero or a negative value means no pause. A null duration counts as a pause.
                if (DurationInMinutes.HasValue)
                    return DurationInMinutes.Value > 0;

                return true;
            }
        }

        /// <summary>
        /// Set only by the first constructor. Table entries have no parent, so their changes notify
        /// no one else.
        /// </summary>
        private EditGpxRoutePointViewModel Parent { get; }

        public PauseViewModel(EditGpxRoutePointViewModel parent)
        {
            Parent = parent;
            DurationInMinutes = 0;
            Color = GetPauseColor(0);
        }

        public PauseViewModel(int? durationInMinutes, Color? color)
        {
            DurationInMinutes = durationInMinutes;
            Color = color;
        }

        public PauseViewModel(int? durationInMinutes, string colorHex)
        {
            DurationInMinutes = durationInMinutes;
            if (!string.IsNullOrEmpty(colorHex))
                Color = ColorHelper.FromHexString(colorHex);
        }

        /// <summary>
        /// A DurationInMinutes change re-derives Color from the table before the base notification
        /// is raised, then notifies the parent if there is one.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(DurationInMinutes))
            {
                Color = GetPauseColor(DurationInMinutes);

                if (Parent != null)
                {
                    Parent.OnPropertyChanged(nameof(Parent.HasPause));
                    Parent.OnPropertyChanged(nameof(Parent.RoutePointInfo));
                }
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Raising DurationInMinutes goes through the override above, so this also re-derives Color
        /// and notifies the parent.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(HasPause));
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(DurationInMinutes));
        }
    }
}
