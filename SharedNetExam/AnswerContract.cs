/*
 * Holds one answer option as sent to a client PC, and IsUserSelected carries the student's choice
 * back in SendAnswers.
 */
using System;

namespace SharedNetExam.WCF
{
    public class AnswerContract
    {
        public Guid QuestionID { get; set; }
        public int Num { get; set; }
        public string AnswerText { get; set; }
        public bool IsCorrect { get; set; }
        public bool IsUserSelected { get; set; }
    }
}
