/*
 * Opens the branch database as an EF4 ObjectContext with the databaseEntities container, and
 * exposes one ObjectSet per table. The static constructor hooks resource resolution before any
 * context is built. The instance constructor turns lazy loading on for the navigation properties
 * of the entity types.
 */
using System;
using System.Data.Entity;
using System.Data.Objects;

namespace NetExam.DB
{
    /// <summary>
    /// The database of the branch version (EF4 model DB/DatabaseModel, SQL Server Compact 4.0).
    /// </summary>
    public class databaseEntities : ObjectContext
    {
        /// <summary>
        /// Runs once, before the first context is created, so the handler is already in place when
        /// the model is loaded. It answers only for resource names starting with
        /// System.Data.Resources.; for every other name it returns null, so normal resolution
        /// continues.
        /// </summary>
        static databaseEntities()
        {
            // Mono's System.Data.Entity lacks the schemas it checks the model files against; Entity Framework 6 carries them.
            AppDomain.CurrentDomain.ResourceResolve += (sender, e) =>
                e.Name.StartsWith("System.Data.Resources.") ? typeof(DbContext).Assembly : null;
        }

        /// <summary>
        /// The connection string goes straight to ObjectContext, and databaseEntities is the
        /// default container name, which must match the container in the model.
        /// </summary>
        public databaseEntities(string connectionString)
            : base(connectionString, "databaseEntities")
        {
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Each getter calls CreateObjectSet anew. The string is the entity set name, not the type
        /// name; for example, ExamQuestions holds ExamQuestion.
        /// </summary>
        public ObjectSet<QuestionCategories> QuestionCategories => CreateObjectSet<QuestionCategories>("QuestionCategories");

        public ObjectSet<Images> Images => CreateObjectSet<Images>("Images");

        public ObjectSet<TicketCategories> TicketCategories => CreateObjectSet<TicketCategories>("TicketCategories");

        public ObjectSet<Tickets> Tickets => CreateObjectSet<Tickets>("Tickets");

        public ObjectSet<Questions> Questions => CreateObjectSet<Questions>("Questions");

        public ObjectSet<Answers> Answers => CreateObjectSet<Answers>("Answers");

        public ObjectSet<School> School => CreateObjectSet<School>("School");

        public ObjectSet<Instructors> Instructors => CreateObjectSet<Instructors>("Instructors");

        public ObjectSet<Groups> Groups => CreateObjectSet<Groups>("Groups");

        public ObjectSet<Students> Students => CreateObjectSet<Students>("Students");

        public ObjectSet<InstructorsToGroupsLinks> InstructorsToGroupsLinks => CreateObjectSet<InstructorsToGroupsLinks>("InstructorsToGroupsLinks");

        public ObjectSet<Exam> Exam => CreateObjectSet<Exam>("Exam");

        public ObjectSet<ExamQuestion> ExamQuestions => CreateObjectSet<ExamQuestion>("ExamQuestions");

        public ObjectSet<ExamStudents> ExamStudents => CreateObjectSet<ExamStudents>("ExamStudents");

        public ObjectSet<TestResults> TestResults => CreateObjectSet<TestResults>("TestResults");

        public ObjectSet<ShadowAnswers> ShadowAnswers => CreateObjectSet<ShadowAnswers>("ShadowAnswers");
    }
}
