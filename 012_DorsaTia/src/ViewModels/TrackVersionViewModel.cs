using System;

namespace DorsaTia.ViewModels
{
    /// <summary>One recorded version of a track.</summary>
    public class TrackVersionViewModel : ViewModelBase
    {
        #region Public properties

        /// <summary>The track state at record time.</summary>
        public TrackViewModel Track { get; set; }

        private string action;
        /// <summary>How this version came to be.</summary>
        public string Action { get { return action; } set { SetProperty(ref action, value); } }

        private DateTime timeStamp;
        /// <summary>When this version was recorded.</summary>
        public DateTime TimeStamp { get { return timeStamp; } set { SetProperty(ref timeStamp, value); } }

        private int points;
        public int Points { get { return points; } set { SetProperty(ref points, value); } }

        private int trackPoints;
        public int TrackPoints { get { return trackPoints; } set { SetProperty(ref trackPoints, value); } }

        private int versionNumber;
        public int VersionNumber { get { return versionNumber; } set { SetProperty(ref versionNumber, value); } }

        /// <summary>TimeStamp as a local time string (binding helper).</summary>
        public string TimeStampDisplayText => TimeStamp.ToLocalTime().ToString();

        #endregion

        #region Construction

        /// <summary>
        /// Records a snapshot: the track is cloned, so later edits to the live track do not alter
        /// this version.
        /// </summary>
        public TrackVersionViewModel(TrackViewModel track, string action)
        {
            Track = track.Clone();
            VersionNumber = Track.VersionNumber;
            // DateTime.Now has Local kind, so ToLocalTime in TimeStampDisplayText leaves the value
            // unchanged.
            TimeStamp = DateTime.Now;
            Action = action;
            // The point count comes from the live track and is 0 when it has no point list.
            Points = track.TrackPoints?.Count ?? 0;
        }

        /// <summary>Creates an entry that uses <paramref name="shell"/> as it is, without
        /// cloning the track.</summary>
        internal TrackVersionViewModel(TrackViewModel shell, string action, int points)
        {
            // The given track instance is stored and shared, so changes made to it through another
            // reference also show in this entry.
            Track = shell;
            VersionNumber = shell.VersionNumber;
            TimeStamp = DateTime.Now;
            Action = action;
            Points = points;
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            try
            {
                // Neither constructor sets TrackPoints, so this shows 0 unless it is set
                // afterwards.
                return String.Format("{0} {1} {2} {3} {4}", Action, TimeStamp, VersionNumber, Track?.Name, TrackPoints);
            }
            catch (Exception)
            {
                // ToString never throws; on a formatting failure it falls back to the type name.
                return "TrackVersionViewModel";
            }
        }

        #endregion
    }
}
