using System.Collections.Generic;
using System.Linq;
using DorsaTia.Properties;

namespace DorsaTia.Managers
{
    /// <summary>
    /// Wird dazu verwendet das Mapping zwischen Resource-Ids und Video-Namen in der Datenbank durchzuführen.
    /// Die Namen waren früher hardcoded, sie wurden dann für die Datenbank aber ausgelagert.
    /// </summary>
    public class VideoMappingManager
    {
        /// <summary>
        /// Mapping zwischen Schlüssel (in Settings) und Namen
        /// </summary>
        private static Dictionary<string, string> mappings;
        /// <summary>
        /// Built lazily on first access; the keys are the ones stored in settings and each must be
        /// unique, since Add throws on a duplicate key.
        /// </summary>
        public static Dictionary<string, string> Mappings
        {
            get
            {
                if (mappings == null)
                {
                    mappings = new Dictionary<string, string>();
                    mappings.Add("Video-01", "02 - Basics #1 - Kartenansichten [de-DE][720p].mp4");
                    mappings.Add("Video-02", "04 - POIs verwalten[de-DE][720p].mp4");
                    mappings.Add("Video-03", "06 - POI Typen & Kategorien [de-DE][720p].mp4");
                    mappings.Add("Video-04", "17 - Hashtags & Google Earth [de-DE][720p].mp4");
                    mappings.Add("Video-05", "08 - Tracks & Routen [de-DE][720p].mp4");
                    mappings.Add("Video-06", "15 - Routenplanung [de-DE][720p].mp4");
                    mappings.Add("Video-07", "38 - Routenplanung #2 [de-DE][720p].mp4");
                }

                return mappings;
            }
        }

        /// <summary>
        /// Gibt den Name des Video zu einer Resource-Id zurück
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetVideoName(string key)
        {
            // Returns null for unknown or null keys; callers must handle a missing video.
            if (Mappings.Any(i => i.Key == key))
            {
                return Mappings.First(i => i.Key == key).Value;
            }

            return null;
        }
    }
}
