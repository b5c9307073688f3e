/*
 * Computes the straight-line distance between two WPF points, for example 5 between (0,0) and
 * (3,4).
 */
using System;
using System.Windows;

namespace DorsaTia.Extensions;

public static class PointExtensions
{
    public static double GetDistance(this Point a, Point b)
    {
        var xDist = (a.X - b.X);
        var yDist = (a.Y - b.Y);
        return Math.Sqrt(xDist * xDist + yDist * yDist);
    }
}
