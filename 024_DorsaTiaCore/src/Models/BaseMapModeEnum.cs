/*
 * Lists base map modes, numbered by declaration order from Mercator (0) to OpenStreetMap (15).
 * Most members carry a Display attribute whose GroupName names a provider group, whose Name is a
 * label and whose ShortName is an abbreviation. Inserting a member shifts every later value.
 */
using System.ComponentModel.DataAnnotations;

namespace DorsaTia.Core.Models;

public enum BaseMapModeEnum
{
    /// <summary>
    /// Name can differ from the member name, e.g. AzureRoad shows Name "Road" like Road does, so
    /// Name alone does not tell members apart across groups.
    /// </summary>
    [Display(GroupName = "Bing Maps", Name = "Mercator", ShortName = "B-Mer")] Mercator,
    [Display(GroupName = "Bing Maps", Name = "Road", ShortName = "B-Rd")] Road,
    [Display(GroupName = "Bing Maps", Name = "Aerial", ShortName = "B-Aer")] Aerial,
    [Display(GroupName = "Bing Maps", Name = "AerialNoLabels", ShortName = "B-N-L")] AerialNoLabels,
    [Display(GroupName = "Bing Maps", Name = "World", ShortName = "B-Wo")]  World,
    [Display(GroupName = "Bing Maps", Name = "Ocean", ShortName = "B-Oc")]  Ocean,
    [Display(GroupName = "Bing Maps", Name = "HillShading", ShortName = "B-H-S")]   HillShading,
    [Display(GroupName = "Bing Maps", Name = "WaterColor", ShortName = "B-W-C")] WaterColor,
    [Display(GroupName = "Bing Maps", Name = "Dark", ShortName = "B-Dk")]  Dark,
    [Display(GroupName = "Azure Maps", Name = "Road", ShortName = "A-Rd")]  AzureRoad,
    [Display(GroupName = "Azure Maps", Name = "Satellite", ShortName = "A-Sa")]  AzureSatellite,
    [Display(GroupName = "Here Maps", Name = "Standard", ShortName = "H-Sa")]  HereStandard,
    [Display(GroupName = "Here Maps", Name = "Road", ShortName = "H-Rd")]  HereRoad,
    [Display(GroupName = "Here Maps", Name = "Satellite", ShortName = "H-Sa")]  HereSatellite,
    /// <summary>
    /// GoogleRoad (14) and OpenStreetMap (15) have no Display attribute, so reading GroupName, Name
    /// or ShortName finds no attribute for them.
    /// </summary>
    GoogleRoad,
    OpenStreetMap,
}
