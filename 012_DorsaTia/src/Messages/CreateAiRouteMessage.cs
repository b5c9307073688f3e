/*
 * Wraps one SearchResultItem, passed to the constructor and exposed through a settable property.
 */
using DorsaTia.Models;

namespace DorsaTia.Messages
{
    public class CreateAiRouteMessage
    {
        public SearchResultItem SearchResultItem { get; set; }
        public CreateAiRouteMessage(SearchResultItem searchResultItem) 
        { 
            SearchResultItem = searchResultItem;
        }
    }
}
