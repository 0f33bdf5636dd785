namespace Dorleria.NetExam.Wrappers
{
    using System.Collections.Generic;

    using global::NetExam.DataAccess.DB.Entities;

    public class ListTicketCategoryWrapper : List<Ticket>
    {
    }
}
