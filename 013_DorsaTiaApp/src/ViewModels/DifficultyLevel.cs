/*
 * Grades a route or track by testing fixed threshold rules in order and returning the grade of the
 * first rule that holds, so inserting or moving a rule changes the grade of every input it now
 * catches earlier; Unknown comes back only when no rule holds.
 */
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Schwierigkeitsgrad einer Route oder eines Tracks aus Fahrzeit, Strecke, Kurven und Höhe.
/// </summary>
public static class DifficultyLevel
{
    public static DifficultyEnum CalculateDifficulty(
        double totalHours,
        double totalDistance,
        double curves,
        double curviness,
        double elevationMax,
        double elevationSum)
    {
        // A short ride (under 3 hours or under 10 distance) with under 1000 total climb is
        // Beginner whatever its curves; e.g. 2.5 hours, 120 distance and 800 climb return Beginner
        // here.
        if ((totalHours < 3 || totalDistance < 10) && elevationSum < 1000)
        {
            return DifficultyEnum.Beginner;
        }

        if (totalHours < 2 &&
            totalDistance < 100 &&
            curves < 200 &&
            curviness < 3 &&
            elevationMax < 500)
        {
            return DifficultyEnum.Beginner;
        }

        if (totalHours < 3 &&
            totalDistance < 150 &&
            curves < 300 &&
            curviness < 4 &&
            elevationMax < 900)
        {
            return DifficultyEnum.Easy;
        }

        if (totalHours < 4 &&
            totalDistance < 200 &&
            curves < 1000 &&
            curviness < 10 &&
            elevationMax < 1200)
        {
            return DifficultyEnum.Medium;
        }

        if (totalHours < 2 &&
            totalDistance < 100 &&
            curves < 500 &&
            curviness < 30 &&
            elevationMax < 1200)
        {
            return DifficultyEnum.Medium;
        }

        if (totalHours < 4 &&
            totalDistance < 200 &&
            curves < 1000 &&
            curviness < 30 &&
            elevationMax < 1500)
        {
            return DifficultyEnum.Advanced;
        }

        // Example: 5 hours, 250 distance, 800 curves, curviness 12, highest point 1000 and climb
        // 3000 fail every earlier rule, because each one needs fewer hours, and land here as
        // Advanced.
        if (totalHours < 8 &&
            totalDistance < 400 &&
            curves < 3000 &&
            curviness < 20 &&
            elevationMax < 1700)
        {
            return DifficultyEnum.Advanced;
        }

        if (totalHours > 12 ||
            totalDistance > 600 ||
            curves > 4000 ||
            curviness < 30 ||
            elevationMax < 2000 ||
            elevationSum > 10000)
        {
            return DifficultyEnum.Pro;
        }

        if (totalHours > 12 ||
            totalDistance > 600 ||
            curves > 5000 ||
            curviness > 30 ||
            elevationMax > 2000 ||
            elevationSum > 10000)
        {
            return DifficultyEnum.Pro;
        }

        return DifficultyEnum.Unknown;
    }
}
