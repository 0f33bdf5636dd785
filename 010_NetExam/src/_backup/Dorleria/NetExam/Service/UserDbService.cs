/*
 * Wraps one shared Entity Framework context, reached through the static Database.DbEntity, with
 * add, create, remove and query methods for an exam database. Connect must run first; every other
 * method works on that shared context. Adds and removes only stage changes in memory until
 * SaveChanges writes them, except that GetSchool saves at once. Questions and tickets that exam
 * results still reference are flagged IsArchive instead of deleted, and two raw SQL methods move
 * one student's rows into archive tables. The database file can also be streamed out and replaced
 * in place, which reconnects the service.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Database = Dorleria.NetExam.DB.Database;
using NetExam.DataAccess.DB.Entities;
using NLog;

namespace Dorleria.NetExam.Service
{
    public class UserDbService : IUserDbService
    {
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

        #region Implementation of IUserDbService

        /// <summary>
        /// Set by Connect to a fresh Database instance; the other methods reach the context through
        /// the static Database.DbEntity rather than through this field.
        /// </summary>
        private Database _database;

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription when Connect runs
        /// again, as Deserialize does. Without the removal each reconnect would raise
        /// TicketCollectionChanged one more time per ticket change.
        /// </summary>
        public void Connect()
        {
            _database = new Database();
            Database.DbEntity.Tickets.Local.CollectionChanged -= TicketOnCollectionChanged;
            Database.DbEntity.Tickets.Local.CollectionChanged += TicketOnCollectionChanged;
        }

        public void AddAnswer(Answer answer)
        {
            // In Entity Framework 6, DbSet.Add runs DetectChanges over every tracked entity when
            // auto-detection is on; switching it off for the single Add skips that scan, and it is
            // switched back on so later saves and queries see property edits. The other Add
            // methods below use the same pattern.
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.Answers.Add(answer);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddExam(Exam exam)
        {
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.Exams.Add(exam);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddExamArchive(ExamArchiveEntry examArchiveEntry)
        {
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.ExamArchive.Add(examArchiveEntry);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddExamStudent(ExamStudent examStudent)
        {
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.ExamStudents.Add(examStudent);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddExamStudentGims(ExamStudentGims examStudentGims)
        {
            Database.DbEntity.ExamStudentsGims.Add(examStudentGims);
        }

        public void AddExamStudentArchive(ExamStudent examStudent)
        {
            // Copies each field, including Id, into a separate archive entity, so the archive row
            // shares the live row's key. The source entity itself is not removed.
            var examStudentArchive = new ExamStudentArchive
            {
                Id = examStudent.Id,
                ExamId = examStudent.ExamId,
                QuestionId = examStudent.QuestionId,
                StudentId = examStudent.StudentId,
                IsBonus = examStudent.IsBonus,
                IsCorrect = examStudent.IsCorrect,
                AnswerNumber = examStudent.AnswerNumber,
                TestingNum = examStudent.TestingNum,
            };

            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.ExamStudentsArchive.Add(examStudentArchive);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddGroup(Group group, Instructor user)
        {
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.Groups.Add(group);
            if (user != null)
            {
                // The link refers to the group and instructor through navigation properties, so
                // the context inserts it together with the new group on the next SaveChanges. A
                // null instructor adds the group with no link.
                Database.DbEntity.InstructorsToGroupsLinks.Add(new InstructorsToGroupsLink()
                {
                    Id = Guid.NewGuid(),
                    Group = group,
                    Instructor = user,
                });
            }
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddInstructorToGroupLink(InstructorsToGroupsLink instructorToGroupLink)
        {
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.InstructorsToGroupsLinks.Add(instructorToGroupLink);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddInstructor(Instructor instructor)
        {
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.Instructors.Add(instructor);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddStudent(Student student)
        {
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.Students.Add(student);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddQuestion(Question question)
        {
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.Questions.Add(question);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddTicket(Ticket ticket)
        {
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.Tickets.Add(ticket);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void AddStudentToExam(StudentToExam studentToExam)
        {
            // Any is translated to a database query, so it only sees saved rows. A pair that was
            // added but not yet saved passes this check, and the same pair added twice before
            // SaveChanges is staged twice.
            if (!Database.DbEntity.StudentToExams.Any(ste => ste.ExamId == studentToExam.ExamId && ste.StudentId == studentToExam.StudentId))
            {
                Database.DbEntity.AutoDetectChangesEnabled = false;
                Database.DbEntity.StudentToExams.Add(studentToExam);
                Database.DbEntity.AutoDetectChangesEnabled = true;
            }
        }

        public void AddStudentToExamArchive(StudentToExam studentToExam)
        {
            // Only Id, ExamId and StudentId are copied; the archive row keeps the live row's Id.
            var studentToExamArchive = new StudentToExamArchive
            {
                Id = studentToExam.Id,
                ExamId = studentToExam.ExamId,
                StudentId = studentToExam.StudentId
            };
            Database.DbEntity.AutoDetectChangesEnabled = false;
            Database.DbEntity.StudentToExamsArchive.Add(studentToExamArchive);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public InstructorsToGroupsLink CreateInstructorsToGroupsLinks()
        {
            // DbSet.Create builds a new instance, possibly a change-tracking proxy, but does not
            // add it to the set. The caller still has to pass it to the matching Add method.
            return Database.DbEntity.InstructorsToGroupsLinks.Create();
        }

        public Instructor CreateInstructor()
        {
            return Database.DbEntity.Instructors.Create();
        }

        public Student CreateStudent()
        {
            return Database.DbEntity.Students.Create();
        }

        public Group CreateGroup()
        {
            return Database.DbEntity.Groups.Create();
        }

        public INetExamDbContext GetEntity()
        {
            return Database.DbEntity;
        }

        public School GetSchool()
        {
            // Returns the first school row, creating one if the table is empty. The creation path
            // calls SaveChanges, which also writes any other changes still pending in the shared
            // context, not only the new school.
            var school = Database.DbEntity.Schools.FirstOrDefault();
            if (school == null)
            {
                school = Database.DbEntity.Schools.Create();
                school.Id = Guid.NewGuid();
                Database.DbEntity.Schools.Add(school);
                SaveChanges();
            }
            return school;
        }

        public void ReloadEntity<T>(T entity) where T : class
        {
            // Delegates to the context so the entity's values are read again from the store; any
            // unsaved edits to it are likely discarded.
            Database.DbEntity.ReloadEntity(entity);
        }

        public void RemoveAnswer(Guid answerId)
        {
            // First throws InvalidOperationException when no answer has that id. Remove only marks
            // the entity as deleted until SaveChanges. The other single-entity Remove methods
            // follow the same rule.
            var answer = Database.DbEntity.Answers.First(a => a.Id == answerId);
            Database.DbEntity.Answers.Remove(answer);
        }

        public void RemoveInstructor(Guid instructorId)
        {
            var instructor = Database.DbEntity.Instructors.First(a => a.Id == instructorId);
            Database.DbEntity.Instructors.Remove(instructor);
        }

        public void RemoveQuestion(Guid questionId)
        {
            var question = Database.DbEntity.Questions.First(a => a.Id == questionId);
            // A question that any exam result references is only flagged IsArchive, so saved
            // results keep their question. Only an unreferenced question is deleted, together with
            // its answers.
            if (Database.DbEntity.ExamStudents.Any(es => es.QuestionId == question.Id))
            {
                question.IsArchive = true;
            }
            else
            { 
                if (Database.DbEntity.Questions.Any(q => q.Id == question.Id))
                {
                    Database.DbEntity.Questions.Remove(question);
                }

                // ToList loads the matching answers before the loop, so marking them deleted does
                // not change a query that is still being enumerated. Each RemoveAnswer call then
                // looks its answer up again by id.
                var answers = SelectAnswers().Where(a => a.QuestionId == question.Id).ToList();
                foreach (var answer in answers)
                {
                    RemoveAnswer(answer.Id);
                }
            }
        }

        public void RemoveStudent(Guid studentId)
        {
            var student = Database.DbEntity.Students.First(a => a.Id == studentId);
            Database.DbEntity.Students.Remove(student);
        }

        public void RemoveExamStudent(Guid examStudentId)
        {
            // Auto-detection is switched off for both the lookup and the Remove, then switched
            // back on.
            Database.DbEntity.AutoDetectChangesEnabled = false;
            var examStudent = Database.DbEntity.ExamStudents.First(e => e.Id == examStudentId);
            Database.DbEntity.ExamStudents.Remove(examStudent);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void RemoveStudentToExam(Guid studentToExamId)
        {
            Database.DbEntity.AutoDetectChangesEnabled = false;
            var studentToExam = Database.DbEntity.StudentToExams.First(e => e.Id == studentToExamId);
            Database.DbEntity.StudentToExams.Remove(studentToExam);
            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        public void RemoveTicket(Guid ticketId)
        {
            var ticket = Database.DbEntity.Tickets.First(a => a.Id == ticketId);
            // Lazy query over the ticket's questions; each one that any exam result references is
            // flagged IsArchive instead of being touched otherwise.
            var questions = SelectQuestions().Where(q => q.TicketId == ticket.Id);
            var hasArchivedQuestions = false;
            foreach (var q in questions)
            {
                // Copying the id to a local gives the query expression a plain value to translate
                // instead of the loop variable.
                var questionId = q.Id;
                if (Database.DbEntity.ExamStudents.Any(es => es.QuestionId == questionId))
                {
                    q.IsArchive = true;
                    hasArchivedQuestions = true;
                }
            }
            // The second query reads saved IsArchive values from the database, so it cannot see
            // flags set in the loop above; hasArchivedQuestions covers those. For example, a
            // ticket with one newly referenced question is archived through the flag, and one with
            // an earlier archived question through the query. Questions of a deleted ticket are
            // not removed here.
            if (hasArchivedQuestions || SelectQuestions().Any(q => q.TicketId == ticket.Id && q.IsArchive))
                ticket.IsArchive = true;
            else
                Database.DbEntity.Tickets.Remove(ticket);
        }

        public void SaveChanges()
        {
            try
            {
                Database.DbEntity.SaveChanges();
            }
            catch (Exception ex)
            {
                // The full exception text is logged at Info level, and the bare throw rethrows it
                // with its original stack trace.
                s_logger.Info(ex.ToString());
                throw;
            }
        }

        public IQueryable<Answer> SelectAnswers(INetExamDbContext context = null)
        {
            // A null context means the shared one. Passing a context lets callers query another
            // context instance through the same method, as the other context-taking Select methods
            // also allow.
            return (context == null) ? Database.DbEntity.Answers : context.Answers;
        }

        public IQueryable<ExamArchiveEntry> SelectExamArchive()
        {
            return Database.DbEntity.ExamArchive;
        }

        public IQueryable<Exam> SelectExams()
        {
            return Database.DbEntity.Exams;
        }

        public IQueryable<ExamStudent> SelectExamStudents()
        {
            return Database.DbEntity.ExamStudents;
        }

        public IQueryable<ExamStudentArchive> SelectExamStudentsArchive()
        {
            return Database.DbEntity.ExamStudentsArchive;
        }

        public IQueryable<ExamStudentGims> SelectExamStudentsGims()
        {
            return Database.DbEntity.ExamStudentsGims;
        }

        public IQueryable<StudentToExam> SelectStudentToExam()
        {
            return Database.DbEntity.StudentToExams;
        }

        public IQueryable<StudentToExamArchive> SelectStudentToExamArchive()
        {
            return Database.DbEntity.StudentToExamsArchive;
        }

        public IQueryable<Group> SelectGroups()
        {
            return Database.DbEntity.Groups;
        }

        public IQueryable<Image> SelectImages(INetExamDbContext context = null)
        {
            return (context == null) ? Database.DbEntity.Images : context.Images;
        }

        public IQueryable<Instructor> SelectInstructors()
        {
            return Database.DbEntity.Instructors;
        }

        public IQueryable<InstructorsToGroupsLink> SelectInstructorsToGroupsLinks()
        {
            return Database.DbEntity.InstructorsToGroupsLinks;
        }

        public IQueryable<Question> SelectQuestions(INetExamDbContext context = null)
        {
            return (context == null) ? Database.DbEntity.Questions : context.Questions;
        }

        public IQueryable<StudentCategory> SelectStudentCategories()
        {
            return Database.DbEntity.StudentCategories;
        }

        public IQueryable<Student> SelectStudents()
        {
            return Database.DbEntity.Students;
        }

        public IQueryable<TicketCategory> SelectTicketCategories(INetExamDbContext context)
        {
            // The parameter has no default here, but null still falls back to the shared context.
            return (context == null) ? Database.DbEntity.TicketCategories : context.TicketCategories;
        }

        public IQueryable<Ticket> SelectTickets(INetExamDbContext context)
        {
            return (context == null) ? Database.DbEntity.Tickets : context.Tickets;
        }

        public IQueryable<StudentToExam> SelectStudentToExams()
        {
            return Database.DbEntity.StudentToExams;
        }

        public event EventHandler<NotifyCollectionChangedEventArgs> TicketCollectionChanged;

        /// <summary>
        /// Forwards change notifications from the Local ticket collection that Connect subscribes
        /// to, passing on the original sender and arguments.
        /// </summary>
        private void TicketOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            TicketCollectionChanged?.Invoke(sender, notifyCollectionChangedEventArgs);
        }

        public IQueryable<QuestionCategory> SelectQuestionCategories(INetExamDbContext context = null)
        {
            return (context == null) ? Database.DbEntity.QuestionCategories : context.QuestionCategories;
        }

        public TicketCategory GetTicketCategoryByTicketId(Guid ticketId)
        {
            var ticket = Database.DbEntity.Tickets.FirstOrDefault(t => t.Id == ticketId);
            // Returns null when the ticket does not exist or when no category has the ticket's
            // CategoryId.
            return ticket != null ? Database.DbEntity.TicketCategories.FirstOrDefault(tc => tc.Id == ticket.CategoryId) : null;
        }

        public void SqlArchiveStudentToExams(Guid studentId)
        {
            // The student id is written as an SQLite blob literal made of the Guid's ToByteArray
            // bytes in hex, so it only matches ids stored as blobs in that same byte order. The
            // insert copies every link row for the student into the archive table with the same
            // ids.
            Database.DbEntity.ExecuteNonQuery(@"INSERT INTO[StudentsToExamsLinksArchive]           ([id]           ,[exams_id]           ,[student_id])" +
                                              @"SELECT[Extent1].[id] AS [id],[Extent1].[exams_id] AS [exams_id],[Extent1].[student_id] AS [student_id]" +
                                              @"FROM  [StudentsToExamsLinks] AS [Extent1]" +
                                              @"INNER JOIN [Students] AS [Extent2] ON [Extent1].[student_id] = [Extent2].[id]"+
                                              String.Format(@"WHERE X'{0}' = [Extent2].[id]", BitConverter.ToString(studentId.ToByteArray()).Replace("-", "")));

            // Must run after the insert, because it deletes every live link row whose id is in the
            // archive table. That covers any earlier archived ids as well, not only this
            // student's.
            Database.DbEntity.ExecuteNonQuery(@"DELETE FROM [StudentsToExamsLinks]" +
                                              @"WHERE EXISTS (" +
                                              @"    SELECT [id]" +
                                              @"    FROM [StudentsToExamsLinksArchive]" +
                                              @"    WHERE [id]=[StudentsToExamsLinks].[id])");
        }

        public void SqlArchiveExamStudents(Guid studentId)
        {
            // Trace entry with the student id; the two statements below follow the same
            // insert-then-delete order as SqlArchiveStudentToExams.
            s_logger.Trace($"SqlArchiveExamStudents {studentId}");
            // Copies all of the student's exam answer rows, with their ids, into
            // ExamStudentsArchive, matching the student by the same blob literal form of the Guid.
            Database.DbEntity.ExecuteNonQuery(@"INSERT INTO [ExamStudentsArchive]           ([id]           ,[exam_id]           ,[testing_num]           ,[student_id]           ,[question_id]           ,[isBonus]           ,[isCorrect]           ,[answerNumber]                     )" +
                                              @"SELECT" +
                                              @"          [Extent1].[id] AS [id]," +
                                              @"     [Extent1].[exam_id] AS [exam_id]," +
                                              @"     [Extent1].[testing_num] AS [testing_num]," +
                                              @"    [Extent1].[student_id] AS [student_id]," +
                                              @"     [Extent1].[question_id] AS [question_id]," +
                                              @"     [Extent1].[isBonus] AS [isBonus]," +
                                              @"     [Extent1].[isCorrect] AS [isCorrect]," +
                                              @"     [Extent1].[answerNumber] AS [answerNumber]" +
                                              @"     FROM  [ExamStudents] AS [Extent1]" +
                                              @"    INNER JOIN [Students] AS [Extent2] ON [Extent1].[student_id] = [Extent2].[id]" +
                                              String.Format(@"    WHERE X'{0}' = [Extent2].[id]", BitConverter.ToString(studentId.ToByteArray()).Replace("-", "")));

            // Deletes every live ExamStudents row whose id already appears in the archive, so it
            // depends on the insert above having run.
            Database.DbEntity.ExecuteNonQuery(@"DELETE FROM [ExamStudents]" +
                                              @"WHERE EXISTS (" +
                                              @"    SELECT [id]" +
                                              @"    FROM [ExamStudentsArchive]" +
                                              @"    WHERE [id]=[ExamStudents].[id])");
        }

        #endregion

        /// <summary>
        /// Fixed file name that FileName and AcceptableNames both return. The path actually read
        /// and written comes from the service settings.
        /// </summary>
        public string DBName => "database.sqlite3";

        public string FileName => DBName;

        public string[] AcceptableNames => new[] { DBName };

        /// <summary>
        /// Opens the database file at the configured path read-only. FileShare.ReadWrite lets it
        /// open while another handle, such as the open database connection, still has the file open
        /// for writing. The caller owns the stream and must dispose it.
        /// </summary>
        public System.IO.Stream Serialize() =>
            new System.IO.FileStream(Settings.ServiceSettings.Current.DBPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

        public void Deserialize(System.IO.Stream stream)
        {
            // FileMode.Create truncates or creates the file before the incoming stream is copied
            // in. The using block closes the file before the reconnect below, so the new content
            // is fully written first.
            using (var file = new System.IO.FileStream(Settings.ServiceSettings.Current.DBPath, System.IO.FileMode.Create)) stream.CopyTo(file);
            // Reconnects after the file is replaced, creating a new Database and reattaching the
            // ticket handler once, then calls Database.Reload.
            Connect();
            Database.Reload();
        }
    }
}
