using System.Collections.Generic;

namespace SharedNetExam
{
    /// <summary>What the client PC shows of its ticket: its blocks.</summary>
    public class TicketDetails
    {
        public List<GimsBlockContract> BlockList { get; set; } = new List<GimsBlockContract>();
    }
}
