/*
 * Provides the Entity Framework 6 context over SQLite. A connection string is turned into a SQLite
 * connection, or an existing connection is used. Lazy loading is switched off, so related data is
 * loaded only on request. The first time the model is built, OnModelCreating registers every
 * entity configuration, builds a store model against the live connection and creates any missing
 * tables. The helper methods wrap Entry, ChangeTracker, Detach and raw SQL for callers that use
 * the context through its interface.
 */
namespace Dorleria.NetExam.DB
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Common;
    using System.Linq.Expressions;

    using Dorleria.NetExam.DB.Entities;

    using Dorleria.NetExam.DB.Configurations;

    using global::NetExam.DataAccess.DB.Configurations;
    using global::NetExam.DataAccess.DB.Entities;

    public class NetExamDbContext : DbContext, INetExamDbContext
    {
        #region Properties

        public IDbSet<Answer> Answers { get; set; }

        public IDbSet<ExamArchiveEntry> ExamArchive { get; set; }

        public IDbSet<Exam> Exams { get; set; }

        public IDbSet<ExamQuestion> ExamQuestions { get; set; }

        public IDbSet<ExamStudent> ExamStudents { get; set; }

        public IDbSet<Group> Groups { get; set; }

        public IDbSet<Image> Images { get; set; }

        public IDbSet<Instructor> Instructors { get; set; }

        public IDbSet<InstructorsToGroupsLink> InstructorsToGroupsLinks { get; set; }

        public IDbSet<Question> Questions { get; set; }

        public IDbSet<QuestionCategory> QuestionCategories { get; set; }

        public IDbSet<School> Schools { get; set; }

        public IDbSet<Student> Students { get; set; }

        public IDbSet<StudentCategory> StudentCategories { get; set; }

        public IDbSet<TestResult> TestResults { get; set; }

        public IDbSet<Ticket> Tickets { get; set; }

        public IDbSet<TicketCategory> TicketCategories { get; set; }

        public IDbSet<TestType> TestTypes { get; set; }

        public IDbSet<TestTypesToTicketCategoriesLink> TestTypesToTicketCategoriesLinks { get; set; }

        public IDbSet<ExamStudentArchive> ExamStudentsArchive { get; set; }

        public IDbSet<StudentToExam> StudentToExams { get; set; }

        public IDbSet<StudentToExamArchive> StudentToExamsArchive { get; set; }

        public IDbSet<ExamStudentGims> ExamStudentsGims { get; set; }

        /// <summary>
        /// Passes straight through to the context setting. When it is off, SaveChanges no longer
        /// scans tracked entities by itself, so DetectChanges must run first or edits to tracked
        /// entities are not saved.
        /// </summary>
        public bool AutoDetectChangesEnabled { get => Configuration.AutoDetectChangesEnabled; set => Configuration.AutoDetectChangesEnabled = value; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Runs once, before the first instance is created, so the variable is already in the
        /// process environment when the SQLite provider builds its manifest for the first model.
        /// </summary>
        static NetExamDbContext()
        {
            Environment.SetEnvironmentVariable("AppendManifestToken_SQLiteProviderManifest", ";BinaryGUID=True;");
        }

        /// <summary>
        /// The connection comes from SqlDatabaseConnectionFactory and belongs to the context, which
        /// closes and disposes it on Dispose.
        /// </summary>
        public NetExamDbContext(string connectionString)
            : this(SqlDatabaseConnectionFactory.CreateDbConnection(connectionString), true)
        {
        }

        /// <summary>
        /// When contextOwnsConnection is false, the caller keeps responsibility for disposing
        /// existingConnection.
        /// </summary>
        public NetExamDbContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
            this.InitializePartial();
        }

        #endregion

        #region Methods

        /// <summary>
        /// With lazy loading off, navigations stay null or empty until Include, LoadReference or
        /// LoadCollectionReference fills them, even on proxy instances.
        /// </summary>
        private void InitializePartial()
        {
                        this.Configuration.LazyLoadingEnabled = false;
                        this.Configuration.AutoDetectChangesEnabled = true;
                        this.Configuration.ProxyCreationEnabled = true;
        }

        /// <summary>
        /// Entity Framework calls this once per context type and caches the model. Database
        /// creation therefore happens only on the first model build, and later contexts skip it,
        /// even when they use another connection string. Each configuration receives an empty
        /// schema.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.Configurations.Add(new AnswerConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new ExamConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new ExamArchiveEntryConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new ExamQuestionConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new ExamStudentConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new GroupConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new ImageConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new InstructorConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new InstructorsToGroupsLinkConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new QuestionConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new QuestionCategoryConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new SchoolConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new StudentConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new StudentCategoriesConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new TestResultConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new TicketConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new TicketCategoryConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new TestTypeConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new TestTypeToTicketCategoryLinkConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new ExamStudentArchiveConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new StudentToExamsConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new StudentToExamsArchiveConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new ExamStudentGimsConfiguration(string.Empty));

            // Build runs against the context's own connection to get a provider-specific store
            // model. The creator then turns it into table DDL and runs that DDL on the same
            // connection before the context is used.
            SqlDatabaseCreator.CreateIfNotExistDatabase(Database.Connection, modelBuilder.Build(Database.Connection));
        }

        /// <summary>
        /// Fills a caller's builder with the given schema passed to the configurations and returns
        /// that same builder. Unlike OnModelCreating, it creates no database.
        /// </summary>
        public static DbModelBuilder CreateModel(DbModelBuilder modelBuilder, string schema)
        {
            modelBuilder.Configurations.Add(new AnswerConfiguration(schema));
            modelBuilder.Configurations.Add(new ExamConfiguration(schema));
            modelBuilder.Configurations.Add(new ExamQuestionConfiguration(schema));
            modelBuilder.Configurations.Add(new ExamArchiveEntryConfiguration(schema));
            modelBuilder.Configurations.Add(new ExamStudentConfiguration(schema));
            modelBuilder.Configurations.Add(new GroupConfiguration(schema));
            modelBuilder.Configurations.Add(new ImageConfiguration(schema));
            modelBuilder.Configurations.Add(new InstructorConfiguration(schema));
            modelBuilder.Configurations.Add(new InstructorsToGroupsLinkConfiguration(schema));
            modelBuilder.Configurations.Add(new QuestionConfiguration(schema));
            modelBuilder.Configurations.Add(new QuestionCategoryConfiguration(schema));
            modelBuilder.Configurations.Add(new SchoolConfiguration(schema));
            modelBuilder.Configurations.Add(new StudentConfiguration(schema));
            modelBuilder.Configurations.Add(new StudentCategoriesConfiguration(schema));
            modelBuilder.Configurations.Add(new TestResultConfiguration(schema));
            modelBuilder.Configurations.Add(new TicketConfiguration(schema));
            modelBuilder.Configurations.Add(new TicketCategoryConfiguration(schema));
            modelBuilder.Configurations.Add(new TestTypeConfiguration(string.Empty));
            modelBuilder.Configurations.Add(new TestTypeToTicketCategoryLinkConfiguration(string.Empty));

            return modelBuilder;
        }

        /// <summary>
        /// Overwrites the entity's current values with those from the database, so its unsaved
        /// changes are lost.
        /// </summary>
        public void ReloadEntity<TEntity>(TEntity entity) where TEntity : class
        {
            this.Entry(entity).Reload();
        }

        /// <summary>
        /// Loads a single navigation on demand, which is how related rows arrive while lazy loading
        /// is off. The entity must be tracked by this context.
        /// </summary>
        public void LoadReference<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, TProperty>> propertySelector)
            where TEntity : class where TProperty : class
        {
            var reference = this.Entry(entity).Reference(propertySelector);
            reference.Load();
        }

        /// <summary>
        /// The collection counterpart: it runs one query and fills the selected navigation
        /// collection of a tracked entity.
        /// </summary>
        public void LoadCollectionReference<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, ICollection<TProperty>>> propertySelector)
    where TEntity : class where TProperty : class
        {
            var reference = this.Entry(entity).Collection(propertySelector);
            reference.Load();
        }

        public void DetectChanges() => ChangeTracker.DetectChanges();

        /// <summary>
        /// Copies the list before the loop so that detaching cannot change the sequence being
        /// enumerated, as with a set's Local view. ObjectContext.Detach throws for an object this
        /// context does not track.
        /// </summary>
        public void DetachEntity(IEnumerable<object> entityList)
        {
            foreach (var entity in new List<object>(entityList)) ((IObjectContextAdapter)this).ObjectContext.Detach(entity);
        }

        /// <summary>
        /// Runs raw SQL outside change tracking and returns the affected-row count from the
        /// provider. Tracked entities are not refreshed.
        /// </summary>
        public int ExecuteNonQuery(string sql) => Database.ExecuteSqlCommand(sql);

        #endregion
    }
}
