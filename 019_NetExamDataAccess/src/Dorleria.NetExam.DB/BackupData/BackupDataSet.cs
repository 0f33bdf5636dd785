/*
 * Root object that XmlSerializer writes and reads for a whole backup, with one list per table.
 * PrepareData fills it and Restore feeds it back. A list left null makes Restore return false when
 * it reaches that table.
 */
using System.Collections.Generic;

namespace Dorleria.NetExam.DB.BackupData
{
    public class BackupDataSet
    {
        public List<ExamArchiveEntry> ExamArchive { get; set; }
        public List<Exam> Exams { get; set; }
        public List<ExamQuestion> ExamQuestions { get; set; }
        public List<ExamStudent> ExamStudents { get; set; }
        public List<Group> Groups { get; set; }
        public List<Instructor> Instructors { get; set; }
        public List<InstructorsToGroupsLink> InstructorsToGroupsLinks { get; set; }
        public List<School> Schools { get; set; }
        public List<Student> Students { get; set; }
        public List<TestResult> TestResults { get; set; }
    }
}
