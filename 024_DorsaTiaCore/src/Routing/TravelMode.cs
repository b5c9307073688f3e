namespace DorsaTia.Core.Routing;

public enum TravelMode
{
    Car, Truck, Bicycle, Pedestrian, Motorcycle
}
