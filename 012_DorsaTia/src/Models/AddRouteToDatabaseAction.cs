/*
 * Holds the action chosen for adding a route to the database, with an optional new item name that
 * the one-argument constructor leaves null.
 */
namespace DorsaTia.Models
{
    public class AddRouteToDatabaseAction
    {
        public AddRouteToDatabaseAction(AddItemToDatabaseActionEnum action)
        {
            this.Action = action;
        }
        public AddRouteToDatabaseAction(AddItemToDatabaseActionEnum action, string newItemName)
        {
            this.Action = action;
            this.NewItemName = newItemName;
        }
        public AddItemToDatabaseActionEnum Action { get; set; }

        public string? NewItemName { get; set; }
    }
}
