/*
 * Explicit values 0 to 4 fix each number; Undefined is the zero default.
 */
namespace DorsaTia.Core.Models
{
    public enum AddItemToDatabaseActionEnum
    {
        Undefined = 0,
        Insert = 1,
        InsertAsNewElement = 2,
        Replace = 3,
        Ignore = 4
    }
}
