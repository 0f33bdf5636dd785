/*
 * Declares the database context contract the services work against. It exposes one IDbSet per
 * table, covering answers, exams, students, groups, instructors, questions, tickets, categories
 * and their archive tables. It also exposes Entity Framework's change-tracking controls:
 * AutoDetectChangesEnabled, DetectChanges and SaveChanges. It extends IDisposable, so whoever
 * creates a context disposes it when finished.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;

using Dorleria.NetExam.DB.Entities;
using NetExam.DataAccess.DB.Entities;

using Exception = System.Exception;
using Object = System.Object;

namespace Dorleria.NetExam.DB
{
    public interface INetExamDbContext : IDisposable
    {
        IDbSet<Answer> Answers { get; set; }
        IDbSet<ExamArchiveEntry> ExamArchive { get; set; }
        IDbSet<Exam> Exams { get; set; }
        IDbSet<ExamStudent> ExamStudents { get; set; }
        IDbSet<ExamStudentArchive> ExamStudentsArchive { get; set; }
        IDbSet<Group> Groups { get; set; }
        IDbSet<Image> Images { get; set; }
        IDbSet<Instructor> Instructors { get; set; }
        IDbSet<InstructorsToGroupsLink> InstructorsToGroupsLinks { get; set; }
        IDbSet<Question> Questions { get; set; }
        IDbSet<QuestionCategory> QuestionCategories { get; set; }
        IDbSet<School> Schools { get; set; }
        IDbSet<Student> Students { get; set; }
        IDbSet<StudentCategory> StudentCategories { get; set; }
        IDbSet<TestResult> TestResults { get; set; }
        IDbSet<Ticket> Tickets { get; set; }
        IDbSet<TicketCategory> TicketCategories { get; set; }
        IDbSet<StudentToExam> StudentToExams { get; set; }
        IDbSet<StudentToExamArchive> StudentToExamsArchive { get; set; }
        IDbSet<ExamStudentGims> ExamStudentsGims { get; set; }

        Boolean AutoDetectChangesEnabled { get; set; }

        /// <summary>
        /// Lets callers refresh one tracked entity from the store or stop tracking a batch of
        /// objects, without going through the entity sets.
        /// </summary>
        void ReloadEntity<TEntity>(TEntity entity)
            where TEntity : class;

        void DetectChanges();

        int SaveChanges();

        void DetachEntity(IEnumerable<Object> entity);

        /// <summary>
        /// Raw SQL entry point returning an Int32, for work the typed sets do not cover.
        /// </summary>
        Int32 ExecuteNonQuery(String sql);
    }
}
