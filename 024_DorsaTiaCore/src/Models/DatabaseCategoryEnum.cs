/*
 * Three categories with explicit values 0 to 2, starting at Tracks.
 */
namespace DorsaTia.Core.Models
{
    public enum DatabaseCategoryEnum
    {
        Tracks = 0,
        Routes = 1,
        POIs = 2
    }
}
