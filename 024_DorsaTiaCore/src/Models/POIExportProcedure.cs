/*
 * Names the ways points of interest can be exported, each with a resource key for its description.
 * Procedures builds, on first read, a dictionary from POIExportProcedureEnum to key, starting with
 * the GPX file export and ending with the ASC file export. Refresh drops that dictionary so the
 * next read builds it again from the current field values.
 */
using System.Collections.Generic;
using DorsaTia.Core.Helpers;

namespace DorsaTia.Core.Models
{
    public class POIExportProcedure
    {
        public static string GPXToFileSystem = "Text_GPXExportToLocalHarddiskOrRemovableStorage";
        public static string GPSBabelToGarminDevice = "Text_GPIExportToGarminDeviceWithGPSBabel";
        public static string GPSBabelToTomTomDevice = "Text_OV2ExportToTomTomDeviceWithGPSBabel";
        public static string POILoaderToHdOrGarminDevice = "Text_GPIExportToGarminDeviceWitPOILoaderWarningsAlerts";
        public static string ASCToFileSystem = "Text_ASCExportToLocalHarddiskOrRemovableStorage";

        /// <summary>
        /// Null until Procedures is first read, and null again after Refresh. Otherwise it holds
        /// the dictionary that every read returns.
        /// </summary>
        private static Dictionary<POIExportProcedureEnum, string> procedures;
        public static Dictionary<POIExportProcedureEnum, string> Procedures
        {
            get
            {
                if (procedures == null)
                {
                    procedures = new Dictionary<POIExportProcedureEnum, string>();

                    procedures.Add(POIExportProcedureEnum.GPXToFileSystem, GPXToFileSystem);

                    if (!string.IsNullOrEmpty("TODO_GPSBabelFolder"))
                    {
                        procedures.Add(POIExportProcedureEnum.GPSBabelToGarminDevice, GPSBabelToGarminDevice);
                        procedures.Add(POIExportProcedureEnum.GPSBabelToTomTomDevice, GPSBabelToTomTomDevice);
                    }

                    if (!string.IsNullOrEmpty("TODO_POILoaderFolder"))
                    {
                        procedures.Add(POIExportProcedureEnum.POILoaderToHdOrGarminDevice, POILoaderToHdOrGarminDevice);
                    }

                    procedures.Add(POIExportProcedureEnum.ASCToFileSystem, ASCToFileSystem);
                }

                // Returns the same instance on each call until Refresh, so a change one caller
                // makes to the dictionary is seen by later callers.
                return procedures;
            }
        }

        public static void Refresh()
        {
            procedures = null;
        }
    }
}
