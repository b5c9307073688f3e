/*
 * Carries a region's Id and Name; two instances are equal when both values match.
 */
namespace DorsaTia.App.ViewModels;

public sealed record OfflineQuickRegion(string Id, string Name)
{
}
