/*
 * Extends UserTicket with a list of subsection ids and tags it with the collection name
 * usertickets.
 */
using RalveVex.SharedDTO;
using System;
using System.Collections.Generic;
using System.Data.Entity;

namespace NetExam.DataAccess.DB.Data
{
    [CollectionName("usertickets")]
    public class GimsUserTicket : UserTicket
    {
        public List<Guid> SubsectionIdList { get; set; }

    }

}
