/*
 * Lists seven fixed ways to limit and order database results, each pairing an enum value with its
 * display text. Values builds the list once and reuses it afterwards. CurrentSortOrder picks the
 * entry whose enum value, cast to int, equals the stored DatabaseSortOrder setting. The other
 * properties derive the direction and the row limit from the enum value alone.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class DatabaseSortOrder
    {
        /// <summary>
        /// Cached list, null until Values is first read.
        /// </summary>
        private static List<DatabaseSortOrder> values;

        public static DatabaseSortOrder CurrentSortOrder
        {
            get
            {
                // Matches on the enum's integer value, not on Key. If the saved setting matches no
                // entry, the result is null, so callers that dereference it need a valid stored
                // setting.
                return Values.FirstOrDefault(s => (int)s.DatabaseSortOrderEnum == Settings.Default.DatabaseSortOrder);
            }
        }

        public static List<DatabaseSortOrder> Values
        {
            get
            {
                if (values == null)
                {
                    // Key runs from 0 to 6 in the order the entries are listed here.
                    values = new List<DatabaseSortOrder>
                    {
                        new DatabaseSortOrder(0, DatabaseSortOrderEnum.All             , Resources.Text_SortingAllElements),
                        new DatabaseSortOrder(1, DatabaseSortOrderEnum.AscendingTop10  , Resources.Text_SortingTOP10OldestElements),
                        new DatabaseSortOrder(2, DatabaseSortOrderEnum.DescendingTop10 , Resources.Text_SortingTOP10NewestElements),
                        new DatabaseSortOrder(3, DatabaseSortOrderEnum.AscendingTop100 , Resources.Text_SortingTOP100OldestElements),
                        new DatabaseSortOrder(4, DatabaseSortOrderEnum.DescendingTop100, Resources.Text_SortingTOP100NewestElements),
                        new DatabaseSortOrder(5, DatabaseSortOrderEnum.AscendingTop1000,Resources.Text_SortingTOP1000OldestElements),
                        new DatabaseSortOrder(6, DatabaseSortOrderEnum.DescendingTop1000,Resources.Text_SortingTOP1000NewestElements),
                    };
                }

                return values;
            }
        }

        public int Key { get; }
        public DatabaseSortOrderEnum DatabaseSortOrderEnum { get; set; }
        public string Name { get; set; }

        public DatabaseSortOrder(int key, DatabaseSortOrderEnum databaseSortOrderEnum, string name)
        {
            Key = key;
            DatabaseSortOrderEnum = databaseSortOrderEnum;
            Name = name;
        }

        public bool IsAscending
        {
            get
            {
                // All counts as ascending, so for each of the seven listed values exactly one of
                // IsAscending and IsDescending is true.
                return 
                    DatabaseSortOrderEnum == DatabaseSortOrderEnum.All ||
                    DatabaseSortOrderEnum == DatabaseSortOrderEnum.AscendingTop10 ||
                    DatabaseSortOrderEnum == DatabaseSortOrderEnum.AscendingTop100 ||
                    DatabaseSortOrderEnum == DatabaseSortOrderEnum.AscendingTop1000;
            }
        }

        public bool IsDescending
        {
            get
            {
                return 
                    DatabaseSortOrderEnum == DatabaseSortOrderEnum.DescendingTop10 ||
                    DatabaseSortOrderEnum == DatabaseSortOrderEnum.DescendingTop100 ||
                    DatabaseSortOrderEnum == DatabaseSortOrderEnum.DescendingTop1000;
            }
        }

        public int MaxItems
        {
            get
            {
                // Both directions of the same size share one limit. For example, DescendingTop100
                // yields 100, and All yields int.MaxValue so that no row limit applies in
                // practice.
                switch (DatabaseSortOrderEnum)
                {
                    case DatabaseSortOrderEnum.All               : return int.MaxValue; 
                    case DatabaseSortOrderEnum.AscendingTop10    : 
                    case DatabaseSortOrderEnum.DescendingTop10   : return 10; 
                    case DatabaseSortOrderEnum.AscendingTop100   :
                    case DatabaseSortOrderEnum.DescendingTop100  : return 100; 
                    case DatabaseSortOrderEnum.AscendingTop1000  :
                    case DatabaseSortOrderEnum.DescendingTop1000 : return 1000; 
                    // Any enum value not handled above throws NotImplementedException instead of
                    // returning a limit, so adding a new sort order needs a case here.
                    default                        : throw new System.NotImplementedException();
                }
            }
        }

        public bool IsSelectAll
        {
            get
            {
                return DatabaseSortOrderEnum == DatabaseSortOrderEnum.All;
            }
        }
    }
}
