/*
 * Holds one part of a split route for display: its id, name, distance from the start, own
 * distance, colour, and driving and departure times kept as ready-made strings. Each setter goes
 * through SetProperty from ViewModelBase so bound views are notified of changes.
 */
using System.Windows.Media;

namespace DorsaTia.ViewModels
{
    public class SplittedRoutePreview : ViewModelBase
    {
        private int id;
        public int Id
        {
            get { return this.id; }
            set
            {
                this.SetProperty(ref this.id, value);
            }
        }
        private string name;
        public string Name
        {
            get { return this.name; }
            set
            {
                this.SetProperty(ref this.name, value);
            }
        }
        private double distanceFromStart;
        public double DistanceFromStart
        {
            get { return this.distanceFromStart; }
            set
            {
                this.SetProperty(ref this.distanceFromStart, value);
            }
        }

        private double distance;
        public double Distance
        {
            get { return this.distance; }
            set
            {
                this.SetProperty(ref this.distance, value);
            }
        }

        private Color color;
        public Color Color
        {
            get { return this.color; }
            set
            {
                this.SetProperty(ref this.color, value);
            }
        }

        private string drivingTime;
        public string DrivingTime
        {
            get { return this.drivingTime; }
            set
            {
                this.SetProperty(ref this.drivingTime, value);
            }
        }
        private string departureTime;
        public string DepartureTime
        {
            get { return this.departureTime; }
            set
            {
                this.SetProperty(ref this.departureTime, value);
            }
        }
        /// <summary>
        /// Both distances are printed with km units and current-culture number formatting, for
        /// example 3: Leg, 120.5 km, 40 km, 0:35, 09:10, and the two times appear exactly as
        /// stored.
        /// </summary>
        public override string ToString()
        {
            return $"{this.Id}: {this.Name}, {this.DistanceFromStart} km, {this.Distance} km, {this.DrivingTime}, {this.DepartureTime}";
        }
    }
}
