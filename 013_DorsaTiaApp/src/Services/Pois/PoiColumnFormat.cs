// The POI import's CSV column meanings are the core's POIColumnFormatEnum (the values stored per column
// in the settings); the import code names it PoiColumnFormat.
global using PoiColumnFormat = DorsaTia.Core.Models.POIColumnFormatEnum;
