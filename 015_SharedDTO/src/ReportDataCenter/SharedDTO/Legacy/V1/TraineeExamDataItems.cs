/*
 * One answered question, keyed by ticket and question number; AnswerNumber is nullable so an
 * unanswered question can still be recorded.
 */
namespace ReportsWebServer.SharedDTO.Legacy.V1
{
    public class TraineeExamDataItems
    {
        public int TicketNumber { get; set; }

        public int QuestionNumber { get; set; }

        public int? AnswerNumber { get; set; }

        public bool IsCorrect { get; set; }

        public bool IsAdditionalQuestion { get; set; }
    }
}
