/*
 * Request to open a database item identified by its type and its GUID, with the GUID kept as a
 * string rather than a Guid.
 */
using System;

namespace DorsaTia.Messages
{
    public class OpenDatabaseItemMessage
    {
        #region Public Constructors

        public OpenDatabaseItemMessage(Type itemType, string guid)
        {
            ItemType = itemType;
            GUID = guid;
        }

        #endregion Public Constructors

        #region Public Properties

        public string GUID { get; }

        public Type ItemType { get; }

        #endregion Public Properties
    }
}
