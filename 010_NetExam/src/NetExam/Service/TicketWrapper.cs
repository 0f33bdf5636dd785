/*
 * Pairs a fixed ticket Guid with a mutable access counter.
 */
using System;

namespace Dorleria.NetExam.Service;

internal class TicketWrapper
{
    public TicketWrapper(Guid id)
    {
        Ticket = id;
    }

    public int ItemAccessCount { get; set; }

    public Guid Ticket { get; }
}
