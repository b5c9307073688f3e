using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.MapTileSystem
{
    // Stellt eine Kachelebene per Reflection so ein, dass sie nur noch die feinste Zoomstufe laedt.
    // Gelingt der Zugriff auf die internen Felder des Steuerelements nicht, bleibt die Ebene unveraendert.
    public static class OverlayLevelPolicy
    {
        /// <summary>
        /// The Static flag lets the lookup also find static fields, and NonPublic reaches the
        /// internal fields of the control.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The warning is written once per process; later failures only return false.
        /// </summary>
        private static bool hasReportedFailure;

        // Gibt true zurueck, wenn der "feinste Stufe"-Auswaehler gesetzt werden konnte.
        public static bool ShowOnlyFinestLevel(MapTileLayer layer)
        {
            if (layer == null) return false;

            try
            {
                // The field is looked up along the base-type chain, so it may be declared on a
                // base class of MapTileLayer.
                object pyramid = GetField(layer, "_TilePyramidRenderable");
                if (pyramid == null) return false;

                PropertyInfo choose = pyramid.GetType().GetProperty("ChooseLevelOfDetailSettings",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                // A read-only property counts as a failure, because the chooser has to be written
                // into it.
                if (choose == null || !choose.CanWrite)
                    return Fail("ChooseLevelOfDetailSettings");

                object chooser = CreateChooser(choose.PropertyType);
                if (chooser == null)
                    return Fail("DownloadFinestNLevelsOfDetailNeeded");

                // Von nun an werden nur noch die feinsten N=1 Stufen angefragt.
                choose.SetValue(pyramid, chooser, null);
                Trace.WriteLine("OverlayLevelPolicy: Ebene zeichnet ab jetzt nur noch die feinste Zoomstufe.", "Info");
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex.Message);
            }
        }

        // Die statische Hilfsfunktion lebt in der Klasse TilePyramid der Assembly, zu der der Auswaehler gehoert.
        private static object CreateChooser(Type delegateType)
        {
            // If GetTypes throws while loading types, the exception reaches the catch in
            // ShowOnlyFinestLevel and ends in Fail.
            foreach (Type type in delegateType.Assembly.GetTypes())
            {
                if (type.Name != "TilePyramid") continue;
                MethodInfo make = type.GetMethod("DownloadFinestNLevelsOfDetailNeeded",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                // The target is null, so only a static method works. The first argument is N = 1;
                // the two flags are passed as they stand.
                if (make != null) return make.Invoke(null, new object[] { 1, true, false });
            }
            return null;
        }

        private static object GetField(object instance, string name)
        {
            for (Type type = instance.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Any);
                if (field != null) return field.GetValue(instance);
            }
            return null;
        }

        private static bool Fail(string detail)
        {
            if (!hasReportedFailure)
            {
                hasReportedFailure = true;
                Trace.WriteLine("OverlayLevelPolicy: Der Auswaehler der Zoomstufen liess sich nicht setzen ("
                    + detail + "). Durchsichtige Ebenen koennen dadurch unscharf wirken.", "Warning");
            }
            return false;
        }
    }
}
