namespace Dorleria.NetExam.Common
{
    public class ExamSettings
    {
        /// <summary>Name of the ticket category (TicketCategories.name).</summary>
        public string CategoryName { get; set; }

        public string Description { get; set; }
    }
}
