namespace DorsaTia.Core.Routing;

public enum TravelMode
{
    Car, Truck, Bicycle, Pedestrian, Motorcycle,
    // Von 004 (Valhalla-Wandern) und 013 (Bus/Nahverkehr) benutzt.
    Hiking, Transit
}
