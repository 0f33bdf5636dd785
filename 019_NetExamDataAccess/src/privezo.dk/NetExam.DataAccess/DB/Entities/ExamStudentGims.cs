/*
 * Plain entity that holds a student id, an archive entry id, a subsection id, an optional theme id
 * and an optional user ticket id, plus block and order numbers and a question name.
 */
using System;

namespace NetExam.DataAccess.DB.Entities
{
    public class ExamStudentGims
    {
        public Guid Id { get; set; }
        public Guid ExamStudentId { get; set; }
        public Guid ExamArchiveId { get; set; }
        public int BlockNum { get; set; }
        public Guid SubsectionId { get; set; }
        public Guid? ThemeId { get; set; }
        public Guid? UserTicketId { get; set; }

        public int OrderNum { get; set; }

        public string QuestionName { get; set; }

    }
}
