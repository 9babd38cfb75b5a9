/*
 * Plain data-transfer object for one team modification record: team GUID, timestamp, modifier
 * string and a flag, with no validation or behavior.
 */
using System;

namespace Prirarel.Cloud.Team.Core.DTO.V2019Q2.Administration
{
    public class TeamHistoryItemDTO
    {
        public Guid TeamId
        {
            get;
            set;
        }

        /// <summary>
        /// Nothing here enforces UTC; the DateTime Kind is whatever the caller assigns.
        /// </summary>
        public DateTime ModifiedDateUTC
        {
            get;
            set;
        }

        public String ModifiedBy
        {
            get;
            set;
        }

        public Boolean WasModifiedByUser
        {
            get;
            set;
        }
    }
}
