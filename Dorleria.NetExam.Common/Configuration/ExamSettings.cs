// Own code (missing in the first commit): one exam a product offers, read from the embedded exam_settings.json.
namespace Dorleria.NetExam.Common
{
    public class ExamSettings
    {
        /// <summary>Name of the ticket category (TicketCategories.name).</summary>
        public string CategoryName { get; set; }

        public string Description { get; set; }
    }
}
