/*
 * One traffic-laws question as answered; the given and correct answer numbers are nullable, so
 * either may be missing.
 */
namespace ReportsWebServer.SharedDTO
{
    public class TrafficLawsDriverDataItems
    {
        public int TicketNumber { get; set; }

        public int QuestionNumber { get; set; }

        public int? AnswerNumber { get; set; }

        public bool IsCorrect { get; set; }

        public bool IsAdditionalQuestion { get; set; }

        public int? CorrectAnswerNumber { get; set; }
    }
}
