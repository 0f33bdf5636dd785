/*
 * Defines the Entity Framework 6 context for the exam database, exposing one entity set per table
 * and the interface members that callers use for tracking control and raw SQL. Every constructor
 * funnels into InitializePartial, so lazy loading, proxies and automatic change detection start
 * enabled however the context is built. The model comes from one configuration class per entity,
 * registered in OnModelCreating with an empty schema argument or in CreateModel with a
 * caller-chosen schema. Database initialization is switched off once per process, so the context
 * never creates or alters the schema itself.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Configurations;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Settings;

namespace Dorleria.NetExam.DB
{
    #region NetExamDbContext

    public class NetExamDbContext : DbContext, INetExamDbContext
    {
        #region Properties
        public IDbSet<Answer> Answers { get; set; }
        public IDbSet<ExamArchiveEntry> ExamArchive { get; set; }
        public IDbSet<Exam> Exams { get; set; }
        public IDbSet<ExamStudent> ExamStudents { get; set; }
        public IDbSet<ExamStudentArchive> ExamStudentsArchive { get; set; }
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
        public IDbSet<StudentToExam> StudentToExams { get; set; }
        public IDbSet<StudentToExamArchive> StudentToExamsArchive { get; set; }
        /// <summary>
        /// Lets callers switch off automatic change detection, for example around bulk inserts;
        /// while it is off, call DetectChanges before SaveChanges or edits to tracked entities can
        /// be missed.
        /// </summary>
        public bool AutoDetectChangesEnabled
        {
            get { return Configuration.AutoDetectChangesEnabled; }
            set { Configuration.AutoDetectChangesEnabled = value; }
        }
        #endregion Properties

        static NetExamDbContext()
        {
            // Passing null disables the initializer for this context type, so no create-or-migrate
            // step runs and the database schema must already match the model.
            Database.SetInitializer<NetExamDbContext>(null);
        }

        public NetExamDbContext()
            : base(GetDefaultConnectionString())
        {
            InitializePartial();
        }

        /// <summary>
        /// Reads ServiceSettings.Current.DBPath on every call, so each default-constructed context
        /// picks up the current path rather than one cached at startup.
        /// </summary>
        public static string GetDefaultConnectionString()
        {
            return DefaultConfiguration.GetConnectionString(ServiceSettings.Current.DBPath);
        }

        public NetExamDbContext(string connectionString)
            : base(connectionString)
        {
            InitializePartial();
        }

        public NetExamDbContext(string connectionString, DbCompiledModel model) : base(connectionString, model)
        {
            InitializePartial();
        }

        /// <summary>
        /// When contextOwnsConnection is true, disposing the context also disposes the supplied
        /// connection; when false, the caller keeps that responsibility.
        /// </summary>
        public NetExamDbContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
            InitializePartial();
        }

        private void InitializePartial()
        {
            // Lazy loading depends on proxy creation, so both flags are set together; navigation
            // properties then load on first access while the context is still alive.
            Configuration.LazyLoadingEnabled = true;
            Configuration.AutoDetectChangesEnabled = true;
            Configuration.ProxyCreationEnabled = true;
        }

        #region Methods

        #region override OnModelCreating
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The configurations below receive an empty string as their constructor argument,
            // unlike CreateModel, which passes the caller's schema.
            base.OnModelCreating(modelBuilder);

            modelBuilder.Configurations.Add(new AnswerConfiguration(""));
            modelBuilder.Configurations.Add(new ExamConfiguration(""));
            modelBuilder.Configurations.Add(new ExamArchiveEntryConfiguration(""));
            modelBuilder.Configurations.Add(new ExamStudentConfiguration(""));
            modelBuilder.Configurations.Add(new ExamStudentArchiveConfiguration(""));
            modelBuilder.Configurations.Add(new GroupConfiguration(""));
            modelBuilder.Configurations.Add(new ImageConfiguration(""));
            modelBuilder.Configurations.Add(new InstructorConfiguration(""));
            modelBuilder.Configurations.Add(new InstructorsToGroupsLinkConfiguration(""));
            modelBuilder.Configurations.Add(new QuestionConfiguration(""));
            modelBuilder.Configurations.Add(new QuestionCategoryConfiguration(""));
            modelBuilder.Configurations.Add(new SchoolConfiguration(""));
            modelBuilder.Configurations.Add(new StudentConfiguration(""));
            modelBuilder.Configurations.Add(new StudentCategoriesConfiguration(""));
            modelBuilder.Configurations.Add(new TestResultConfiguration(""));
            modelBuilder.Configurations.Add(new TicketConfiguration(""));
            modelBuilder.Configurations.Add(new TicketCategoryConfiguration(""));
            modelBuilder.Configurations.Add(new StudentToExamsConfiguration(""));
            modelBuilder.Configurations.Add(new StudentToExamsArchiveConfiguration(""));
        }
        #endregion

        /// <summary>
        /// Registers the same nineteen configurations as OnModelCreating but with the given schema
        /// and without calling the base method; the returned builder can be built and compiled into
        /// a DbCompiledModel for the constructor that accepts one.
        /// </summary>
        public static System.Data.Entity.DbModelBuilder CreateModel(System.Data.Entity.DbModelBuilder modelBuilder, string schema)
        {
            modelBuilder.Configurations.Add(new AnswerConfiguration(schema));
            modelBuilder.Configurations.Add(new ExamConfiguration(schema));
            modelBuilder.Configurations.Add(new ExamArchiveEntryConfiguration(schema));
            modelBuilder.Configurations.Add(new ExamStudentConfiguration(schema));
            modelBuilder.Configurations.Add(new ExamStudentArchiveConfiguration(schema));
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
            modelBuilder.Configurations.Add(new StudentToExamsConfiguration(schema));
            modelBuilder.Configurations.Add(new StudentToExamsArchiveConfiguration(schema));

			return modelBuilder;
        }

        public void ReloadEntity<TEntity>(TEntity entity) where TEntity : class
        {
            // Overwrites the entity's current and original values with the database row,
            // discarding unsaved edits to that entity.
            Entry(entity).Reload();
        }

        /// <summary>
        /// Rolls back pending work by detaching only Added, Deleted and Modified entries; Unchanged
        /// entities stay tracked. A detached Added entity is simply not inserted, and a detached
        /// Modified one keeps its edited values in memory but is no longer saved.
        /// </summary>
        public void DetachAllEntities()
        {
            foreach (var entry in ChangeTracker.Entries().Where(e => e.State == EntityState.Added ||
                                                                     e.State == EntityState.Deleted ||
                                                                     e.State == EntityState.Modified))
            {
                Entry(entry.Entity).State = EntityState.Detached;
            }
        }

        public void DetectChanges()
        {
            ChangeTracker.DetectChanges();
        }

        public void DetachEntity(IEnumerable<object> entityList)
        {
            // Copies the sequence first, so a lazy query or a collection that changes as entities
            // leave the context is enumerated exactly once before any Detach call.
            List<object> entities = new List<object>(entityList);
            foreach (var entity in entities)
            {
                ((IObjectContextAdapter)this).ObjectContext.Detach(entity);
            }
        }
        #endregion Methods

        /// <summary>
        /// Sends the SQL straight to the database outside the change tracker and returns the
        /// affected row count reported by the provider; tracked entities are not refreshed
        /// afterwards.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            return Database.ExecuteSqlCommand(sql);
        }
    }

    #endregion
}
