/*
 * User tickets kept in a database that takes part in backups through ISerializableDb and raises
 * collection change notifications. Lookups by Guid or name return UserTicket, while the subsection
 * queries return GimsUserTicket.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using NetExam.DataAccess.DB.Data;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.Service
{
    public interface IUserTicketDbService : ISerializableDb, INotifyCollectionChanged
    {
        void Connect();
        IEnumerable<GimsUserTicket> GetTicketsBySubsectionId(Guid subsectionStableId);
        IEnumerable<GimsUserTicket> GetTicketsBySubsectionIdList(IEnumerable<Guid> subsectionStableIdList);
        UserTicket GetTicketById(Guid id);
        UserTicket GetTicketByName(string name);
        void Save(GimsUserTicket userTicket);
        void Remove(GimsUserTicket userTicket);
        GimsUserTicket NewUserTicket();
    }
}
