namespace Dorleria.NetExam.Wrappers
{
    using System.Collections.Generic;

    using Dorleria.NetExam.DB.Entities;

    /// <summary>
    /// Non-generic List of Ticket entities that adds no members of its own.
    /// </summary>
    public class ListTicketCategoryWrapper : List<Ticket>
    {
    }
}
