/*
 * Holds one pen stroke: colour, width, height and a highlighter flag, all fixed at construction,
 * plus a point list whose contents stay mutable.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;

namespace DorsaTia.App.Controls;

/// <summary>
/// One pen stroke.
/// </summary>
public sealed class Zeichenstrich
{
    /// <summary>
    /// Starts empty for every stroke, and the list reference can never be replaced.
    /// </summary>
    public List<Point> Punkte { get; } = new List<Point>();
    public Zeichenstrich(Color farbe, double breite, double hoehe, bool istLeuchtstift)
    {
        Farbe = farbe;
        Breite = breite;
        Hoehe = hoehe;
        IstLeuchtstift = istLeuchtstift;
    }

    public Color Farbe { get; }
    public double Breite { get; }
    public double Hoehe { get; }
    public bool IstLeuchtstift { get; }
}
