/*
 * Contract for the exam database context: one IDbSet per entity type, helpers for reloading an
 * entity and for explicitly loading navigation properties, and SaveChanges to commit. Extending
 * IDisposable makes whoever creates an instance responsible for disposing it, usually by scoping
 * it in a using block.
 */
using System;
using System.Data.Entity;
using System.Linq.Expressions;
using NetExam.DataAccess.DB.Entities;

namespace NetExam.DataAccess.DB
{
    public interface INetExamDbContext : IDisposable
    {
        /// <summary>
        /// Every set has a public setter, so an implementation can have its sets assigned from
        /// outside.
        /// </summary>
        IDbSet<Answer> Answers { get; set; }
        IDbSet<Exam> Exam { get; set; }
        IDbSet<ExamArchive> ExamArchive { get; set; }
        IDbSet<ExamQuestion> ExamQuestion { get; set; }
        IDbSet<ExamQuestionAnswer> ExamQuestionAnswers { get; set; }
        IDbSet<ExamStudent> ExamStudents { get; set; }
        IDbSet<Group> Groups { get; set; }
        IDbSet<Image> Images { get; set; }
        IDbSet<Instructor> Instructors { get; set; }
        IDbSet<InstructorsToGroupsLink> InstructorsToGroupsLinks { get; set; }
        IDbSet<QuestionCategory> QuestionCategories { get; set; }
        IDbSet<Question> Questions { get; set; }
        IDbSet<School> School { get; set; }
        IDbSet<Student> Students { get; set; }
        IDbSet<SystemRegistry> SystemRegistry { get; set; }
        IDbSet<TestResult> TestResults { get; set; }
        IDbSet<TicketCategory> TicketCategories { get; set; }
        IDbSet<Ticket> Tickets { get; set; }

        void ReloadEntity<TEntity>(TEntity entity) where TEntity : class;
        /// <summary>
        /// Takes a selector for a single navigation property; the class constraint on TProperty
        /// rules out value-typed properties.
        /// </summary>
        void LoadReference<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, TProperty>> propertySelector) where TEntity : class where TProperty : class;
        void LoadCollectionReference<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, System.Collections.Generic.ICollection<TProperty>>> propertySelector) where TEntity : class where TProperty : class;
        int SaveChanges();
    }
}
