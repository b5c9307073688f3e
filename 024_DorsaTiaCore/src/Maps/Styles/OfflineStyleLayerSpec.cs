using System.Collections.Generic;

namespace DorsaTia.Core.Maps.Styles
{
    /// <summary>
    /// Eine style.json-Ebene, kompiliert für die Offline-Vektorkarte — ein
    /// kleines Objektmodell (Quellebene, Filter, Linienstärke, Beschriftung, Zoombereich).
    /// </summary>
    public sealed class OfflineStyleLayerSpec
    {
        /// <summary>Eingabeebene im Vektorkachel-Paket.</summary>
        public string SourceLayer { get; set; } = "";
        /// <summary>Filter-Ausdruck gegen die Kachel-Eigenschaften.</summary>
        public string? Filter { get; set; }

        /// <summary>Grundstärke einer Linie.</summary>
        public double WidthBase { get; set; } = 1.5;
        /// <summary>Stärkenstufen nach Zoom: (Zoomstufe, Stärke) Pärchen.</summary>
        public double[][]? WidthStops { get; set; }
        /// <summary>Stärkenstufen des Außensaums einer Straße.</summary>
        public double[][]? CasingStops { get; set; }
        /// <summary>Strich-/Leertaktung.</summary>
        public double[]? Dash { get; set; }

        /// <summary>Beschriftungsfeld.</summary>
        public string? TextField { get; set; }
        /// <summary>Schriftgröße pro Zoomstufe.</summary>
        public double[][]? TextSizeStops { get; set; }
        /// <summary>Zoomstufenuntergrenze.</summary>
        public int? MinZoom { get; set; }
        /// <summary>Zoomstufenobergrenze.</summary>
        public int? MaxZoom { get; set; }
        /// <summary>Beschriftungslage.</summary>
        public string? Placement { get; set; }
        /// <summary>Schriftart fuer die Beschriftung.</summary>
        public string? Font { get; set; }
        /// <summary>Breite des Schriftsaums.</summary>
        public double HaloWidth { get; set; } = 1.5;
    }

    /// <summary>
    /// Ein einstellbares Element einer Vektorkarte: seine Gruppe und Art,
    /// die zugehörigen style.json-Ebenen sowie die Tag- und Nacht-Vorgaben.
    /// </summary>
    public sealed class OfflineStyleElementDefinition
    {
        /// <summary>Identität, unter der ein gespeicherter Wert wiedergefunden wird.</summary>
        public string Id { get; set; } = "";
        public OfflineStyleGroup Group { get; set; }
        /// <summary>Die Art des Elements; sie steuert, welche Einstellungen angeboten werden.</summary>
        public OfflineStyleKind Kind { get; set; }
        /// <summary>
        /// Opacity is offered only for the fill, line and tunnel kinds; roads, bridges, labels and
        /// the background have none.
        /// </summary>
        public bool HasOpacity => Kind == OfflineStyleKind.Fill || Kind == OfflineStyleKind.Line
            || Kind == OfflineStyleKind.Tunnel;
        /// <summary>
        /// Width is offered for roads, lines, labels and bridges, but not for fills, tunnels or the
        /// background.
        /// </summary>
        public bool HasWidth => Kind == OfflineStyleKind.Road || Kind == OfflineStyleKind.Line
            || Kind == OfflineStyleKind.Label || Kind == OfflineStyleKind.Bridge;
        /// <summary>
        /// Only tunnels get dash settings, which correspond to the Dash pattern on their layer
        /// specs.
        /// </summary>
        public bool HasDash => Kind == OfflineStyleKind.Tunnel;
        /// <summary>Einen Außensaum haben nur Elemente der Art <see cref="OfflineStyleKind.Road"/>.</summary>
        public bool HasCasing => Kind == OfflineStyleKind.Road;
        /// <summary>Einen Schriftsaum haben nur Beschriftungen.</summary>
        public bool HasHalo => Kind == OfflineStyleKind.Label;
        /// <summary>Alles außer dem Hintergrund lässt sich ausblenden.</summary>
        public bool CanHide => Kind != OfflineStyleKind.Background;
        /// <summary>
        /// One adjustable element can drive several style.json layers, and a setting applies to all
        /// of them.
        /// </summary>
        public List<OfflineStyleLayerSpec> Layers { get; set; } = new();
        /// <summary>
        /// The day and night defaults are separate instances, created non-null, so a change to one
        /// never alters the other.
        /// </summary>
        public OfflineStyleElement DayDefault { get; set; } = new();
        public OfflineStyleElement NightDefault { get; set; } = new();
    }
}
