using System;

namespace Dorleria.NetExam.TestGenerator
{
    public class QuestionDescriptor
    {
        public Guid QuestionId { get; set; }
        public int QuestionNumber { get; set; }
        public int? AnswerNumber { get; set; }
        // Признак что студент на этот вопрос ответил корректно
        public bool IsAnswerCorrect { get; set; }
        public string Name { get; set; }
    }
}
