/*
 * Holds the data for one exam session that the report builder reads: candidate details as display
 * strings, overall result and each question's answer.
 */
using System.Collections.Generic;

namespace NetExam.Reports
{
    public class SessionData
    {
        public string Date;
        public string Name;
        public string Job;
        public string Group;
        public string Category;
        public string Methodology;
        public string Tickets;
        public List<Question> Questions = new List<Question>();
        public bool IsDopog;
        public bool Result;

        public struct Question
        {
            public int Number;
            /// <summary>
            /// Holds the answer index as text. The report parses it and shows it plus one.
            /// </summary>
            public string YouAnswer;
            public bool IsCorrect;
        }
    }
}
