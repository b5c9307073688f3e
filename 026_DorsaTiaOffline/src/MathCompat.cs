/*
 * Clamps a value to the closed range from min to max for double, float and int, returning min
 * below it, max above it, and the value otherwise.
 */
using System;

namespace DorsaTia.Offline;

/// <summary>Clamp helpers; .NET Standard 2.0 has no Math.Clamp.</summary>
static class MathCompat
{
    public static double Clamp(double value, double min, double max) =>
        value < min ? min : value > max ? max : value;
    public static float Clamp(float value, float min, float max) =>
        value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) =>
        value < min ? min : value > max ? max : value;
}
