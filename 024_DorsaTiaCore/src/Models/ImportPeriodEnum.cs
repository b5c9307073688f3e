/*
 * Each value except All (0) is the period's length in days, e.g. LastWeek = 7.
 */
namespace DorsaTia.Core.Models;

public enum ImportPeriodEnum
{
    All = 0,
    LastDay = 1,
    LastTwoDays = 2,
    LastThreeDays = 3,
    LastFourDays = 4,
    LastFiveDays = 5,
    LastSixDays = 6,
    LastWeek = 7,
    LastTwoWeeks = 14,
    LastMonth = 31,
}
