/*
 * Provides the Entity Framework 6 context for the exam database on SQLite, plus a few small
 * helpers. A context is built from a connection string or from an existing connection, and it
 * switches on lazy loading with proxies. When the model is first built, it registers each entity
 * configuration and runs table creation on the connection through SqlDatabaseCreator. Callers then
 * add, delete, refresh and explicitly load entities through the typed sets and the wrapper methods
 * here, all of which forward to the DbContext or its underlying ObjectContext.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using IServiceProvider = System.IServiceProvider;
using System.Linq.Expressions;
using NetExam.DataAccess.DB.Entities;

namespace NetExam.DataAccess.DB
{
    /// <summary>
    /// Gives IDbSet the ObjectSet-style names AddObject and DeleteObject, forwarding straight to
    /// Add and Remove, so both call styles reach the same set.
    /// </summary>
    public static class DbSetCompatibilityExtensions
    {
        public static void AddObject<TEntity>(this IDbSet<TEntity> set, TEntity entity) where TEntity : class
        {
            set.Add(entity);
        }

        public static void DeleteObject<TEntity>(this IDbSet<TEntity> set, TEntity entity) where TEntity : class
        {
            set.Remove(entity);
        }
    }

    public static class LegacyTestProcedure
    {
        /// <summary>
        /// Lowers the codes 5, 6 and 7 by two, to 3, 4 and 5, and returns every other value
        /// unchanged; for example 6 becomes 4 and 2 stays 2. The results 3 to 5 are keys of the
        /// name table in Exam, while 6 and 7 are not.
        /// </summary>
        public static int ConvertMetodikValue(int value)
        {
            switch (value)
            {
                case 5:
                    return 3;

                case 6:
                    return 4;

                case 7:
                    return 5;

                default:
                    return value;
            }
        }
    }

    /// <summary>
    /// Holds one typed set per entity and exposes DbContext operations through INetExamDbContext;
    /// DbContext fills the public set properties on construction, which the AddTo methods rely on.
    /// </summary>
    public class NetExamDbContext : DbContext, INetExamDbContext
    {
        public void AddObject<TEntity>(TEntity entity) where TEntity : class
        {
            Set<TEntity>().Add(entity);
        }

        public void DeleteObject<TEntity>(TEntity entity) where TEntity : class
        {
            Set<TEntity>().Remove(entity);
        }

        /// <summary>
        /// Translates the mode with ToEfRefreshMode and passes it to the RefreshMode overload; a
        /// collection passed here as a plain object still takes the single-entity path, because the
        /// overload is chosen by static type.
        /// </summary>
        public void Refresh(object refreshMode, object entity)
        {
            Refresh(ToEfRefreshMode(refreshMode), entity);
        }

        public void Refresh(object refreshMode, System.Collections.IEnumerable entities)
        {
            Refresh(ToEfRefreshMode(refreshMode), entities);
        }

        /// <summary>
        /// Goes through the ObjectContext because DbContext has no Refresh of its own; StoreWins
        /// overwrites tracked values with database values, while ClientWins keeps local changes.
        /// </summary>
        public void Refresh(RefreshMode refreshMode, object entity)
        {
            ((System.Data.Entity.Infrastructure.IObjectContextAdapter)this).ObjectContext.Refresh(refreshMode, entity);
        }

        public void Refresh(RefreshMode refreshMode, System.Collections.IEnumerable entities)
        {
            ((System.Data.Entity.Infrastructure.IObjectContextAdapter)this).ObjectContext.Refresh(refreshMode, entities);
        }

        /// <summary>
        /// Each AddTo method only marks the entity as Added in its named set; nothing is written
        /// until SaveChanges.
        /// </summary>
        public void AddToAnswers(NetExam.DataAccess.DB.Entities.Answer answer) { Answers.Add(answer); }

        public void AddToExam(NetExam.DataAccess.DB.Entities.Exam exam) { Exam.Add(exam); }

        public void AddToExamArchive(NetExam.DataAccess.DB.Entities.ExamArchive examArchive) { ExamArchive.Add(examArchive); }

        public void AddToExamQuestion(NetExam.DataAccess.DB.Entities.ExamQuestion examQuestion) { ExamQuestion.Add(examQuestion); }

        public void AddToExamQuestionAnswers(NetExam.DataAccess.DB.Entities.ExamQuestionAnswer examQuestionAnswer) { ExamQuestionAnswers.Add(examQuestionAnswer); }

        public void AddToExamStudents(NetExam.DataAccess.DB.Entities.ExamStudent examStudent) { ExamStudents.Add(examStudent); }

        public void AddToGroups(NetExam.DataAccess.DB.Entities.Group group) { Groups.Add(group); }

        public void AddToImages(NetExam.DataAccess.DB.Entities.Image image) { Images.Add(image); }

        public void AddToInstructors(NetExam.DataAccess.DB.Entities.Instructor instructor) { Instructors.Add(instructor); }

        public void AddToInstructorsToGroupsLinks(NetExam.DataAccess.DB.Entities.InstructorsToGroupsLink instructorsToGroupsLink) { InstructorsToGroupsLinks.Add(instructorsToGroupsLink); }

        public void AddToQuestionCategories(NetExam.DataAccess.DB.Entities.QuestionCategory questionCategory) { QuestionCategories.Add(questionCategory); }

        public void AddToQuestions(NetExam.DataAccess.DB.Entities.Question question) { Questions.Add(question); }

        public void AddToSchool(NetExam.DataAccess.DB.Entities.School school) { School.Add(school); }

        public void AddToStudents(NetExam.DataAccess.DB.Entities.Student student) { Students.Add(student); }

        public void AddToSystemRegistry(NetExam.DataAccess.DB.Entities.SystemRegistry systemRegistry) { SystemRegistry.Add(systemRegistry); }

        public void AddToTestResults(NetExam.DataAccess.DB.Entities.TestResult testResult) { TestResults.Add(testResult); }

        public void AddToTicketCategories(NetExam.DataAccess.DB.Entities.TicketCategory ticketCategory) { TicketCategories.Add(ticketCategory); }

        public void AddToTickets(NetExam.DataAccess.DB.Entities.Ticket ticket) { Tickets.Add(ticket); }

		/// <summary>
		/// Compares the text of the value, so any enum or string whose ToString is exactly
		/// StoreWins selects StoreWins; null and every other value, such as storewins in lower
		/// case, fall back to ClientWins.
		/// </summary>
		private static RefreshMode ToEfRefreshMode(object refreshMode)
		{
			return refreshMode != null && string.Equals(refreshMode.ToString(), "StoreWins") ? RefreshMode.StoreWins : RefreshMode.ClientWins;
		}

		/// <summary>
		/// Runs once, before the first instance and so before any connection is created, so the
		/// SQLite provider reads this variable and adds BinaryGUID=True to its manifest token.
		/// </summary>
		static NetExamDbContext()
		{
			Environment.SetEnvironmentVariable("AppendManifestToken_SQLiteProviderManifest", ";BinaryGUID=True;");
		}

		/// <summary>
		/// Creates an unopened SQLite connection and lets the context own it, so disposing the
		/// context also disposes the connection.
		/// </summary>
		public NetExamDbContext(string connectionString)
            : this(SqlDatabaseConnectionFactory.CreateDbConnection(connectionString), contextOwnsConnection: true)
        {
        }

        /// <summary>
        /// When contextOwnsConnection is false, the caller stays responsible for disposing the
        /// connection.
        /// </summary>
        public NetExamDbContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
            InitializeConfiguration();
        }

        /// <summary>
        /// Lazy loading works only with proxy creation, and both depend on the virtual navigation
        /// properties the entities declare; without proxies those properties stay unloaded until
        /// loaded explicitly.
        /// </summary>
        private void InitializeConfiguration()
        {
            Configuration.LazyLoadingEnabled = true;
            Configuration.AutoDetectChangesEnabled = true;
            Configuration.ProxyCreationEnabled = true;
        }

        /// <summary>
        /// By default EF6 builds and caches the model once per context type, so this method,
        /// including database creation, runs on first use in the process and not for every
        /// instance. The model is built with the live connection to get a SQLite store model, and
        /// the creator then runs its statements on that same connection.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            AddEntityConfigurations(modelBuilder);

            DbModel model = modelBuilder.Build(Database.Connection);
            DbConnection connection = Database.Connection;

            SqlDatabaseCreator.CreateIfNotExistDatabase(connection, model);
        }

        public IDbSet<Answer> Answers { get; set; }

        public IDbSet<Exam> Exam { get; set; }

        public IDbSet<ExamArchive> ExamArchive { get; set; }

        public IDbSet<ExamQuestion> ExamQuestion { get; set; }

        public IDbSet<ExamQuestionAnswer> ExamQuestionAnswers { get; set; }

        public IDbSet<ExamStudent> ExamStudents { get; set; }

        public IDbSet<Group> Groups { get; set; }

        public IDbSet<Image> Images { get; set; }

        public IDbSet<Instructor> Instructors { get; set; }

        public IDbSet<InstructorsToGroupsLink> InstructorsToGroupsLinks { get; set; }

        public IDbSet<QuestionCategory> QuestionCategories { get; set; }

        public IDbSet<Question> Questions { get; set; }

        public IDbSet<School> School { get; set; }

        public IDbSet<Student> Students { get; set; }

        public IDbSet<SystemRegistry> SystemRegistry { get; set; }

        public IDbSet<TestResult> TestResults { get; set; }

        public IDbSet<TicketCategory> TicketCategories { get; set; }

        public IDbSet<Ticket> Tickets { get; set; }

        /// <summary>
        /// Registers one configuration class for each entity set declared above, so the mapping for
        /// a new entity is registered here as well.
        /// </summary>
        private static void AddEntityConfigurations(DbModelBuilder modelBuilder)
        {
            {
                modelBuilder.Configurations.Add(new DB.Configurations.AnswerConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.ExamConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.ExamArchiveConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.ExamQuestionConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.ExamQuestionAnswerConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.ExamStudentConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.GroupConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.ImageConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.InstructorConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.InstructorsToGroupsLinkConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.QuestionCategoryConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.QuestionConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.SchoolConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.StudentConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.SystemRegistryConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.TestResultConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.TicketCategoryConfiguration());
                modelBuilder.Configurations.Add(new DB.Configurations.TicketConfiguration());

            }
        }

        /// <summary>
        /// Overwrites the entity's current values with the database row, discarding its unsaved
        /// changes.
        /// </summary>
        public void ReloadEntity<TEntity>(TEntity entity) where TEntity : class
        {
            Entry(entity).Reload();
        }

        /// <summary>
        /// Explicitly loads one reference navigation with a query, for entities that are not
        /// proxies or when lazy loading is off; LoadCollectionReference does the same for
        /// collections and adds the loaded items to them.
        /// </summary>
        public void LoadReference<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, TProperty>> propertySelector)
            where TEntity : class
            where TProperty : class
        {
            Entry(entity).Reference(propertySelector).Load();
        }

        public void LoadCollectionReference<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, ICollection<TProperty>>> propertySelector)
            where TEntity : class
            where TProperty : class
        {
            Entry(entity).Collection(propertySelector).Load();
        }
    }
}
