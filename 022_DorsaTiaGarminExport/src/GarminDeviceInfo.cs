using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace DorsaTia.GarminExport;

/// <summary>
/// Angaben aus der GarminDevice.xml eines Geraets (Ordner Garmin bzw. Geraetewurzel).
/// </summary>
public sealed class GarminDeviceInfo
{
    public GarminDeviceInfo(string model) { Model = model; }

    /// <summary>Modellname aus Device/Model/Description, z. B. "eTrex 22x"; leer, wenn er fehlt.</summary>
    public string Model { get; }

    /// <summary>
    /// Liest die Datei; <c>null</c>, wenn sie fehlt, nicht lesbar ist oder keine
    /// Geraetebeschreibung (Wurzel "Device") enthaelt.
    /// </summary>
    public static GarminDeviceInfo? TryParse(string path)
    {
        try
        {
            var root = XDocument.Load(path).Root;
            // Elements are matched by local name, so every schema version (v2, v3, ...) of the
            // Garmin namespace is read alike.
            if (root == null || root.Name.LocalName != "Device") return null;
            var model = root.Elements().FirstOrDefault(e => e.Name.LocalName == "Model");
            var description = model?.Elements().FirstOrDefault(e => e.Name.LocalName == "Description");
            return new GarminDeviceInfo(description?.Value.Trim() ?? "");
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
        {
            return null;
        }
    }

    public override string ToString() => Model;
}
