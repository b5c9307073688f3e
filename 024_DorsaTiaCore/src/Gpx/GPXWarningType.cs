namespace DorsaTia.Core.Gpx
{
    /// <summary>
    /// Hinweis-Typ für Wegpunkte.
    /// </summary>
    public enum GpxWarningType
    {
        /// <summary>
        /// Values are implicit in alphabetical order, so inserting a member shifts every later
        /// number; the default is Accident, not None.
        /// </summary>
        Accident,
        AdminDivisionChange,
        BlockedRoad,
        CheckTimetable,
        Congestion,
        CountryChange,
        DisabledVehicle,
        GateAccess,
        GetOffTransit,
        GetOnTransit,
        IllegalUTurn,
        MassTransit,
        Miscellaneous,
        NoIncident,
        None,
        Other,
        OtherNews,
        OtherTrafficIncidents,
        PlannedEvents,
        PrivateRoad,
        RestrictedTurn,
        RoadClosures,
        RoadHazard,
        ScheduledConstruction,
        SeasonalClosures,
        Tollbooth,
        TollRoad,
        TollZoneEnter,
        TollZoneExit,
        TrafficFlow,
        TransitLineChange,
        UnpavedRoad,
        Weather,
        // Von 015 (HERE-Hinweise) benutzt; hinten angefuegt, damit die Nummern davor bleiben.
        Info,
        Toll,
        SeasonalClosure,
        ClosureOfRoad,
        Construction,
        WeatherWarning,
        Unpaved,
        Restricted,
        OverwriteOfRestrictionsOnRoad,
        // Von 012 benutzt (Hinweise aus Routing-Fehlern); hinten angefuegt, damit die Nummern davor bleiben.
        RoutingError,
    }
}
