/*
 * Entity Framework context for the exam database: it exposes one set per entity, registers each
 * entity's table mapping when the model is built, and may ask a database creator to build the
 * database from that model. A context built from a connection string opens its own connection
 * first and owns it. One built from an existing connection leaves ownership to the caller unless
 * told otherwise. Saving reopens a closed connection and traces any failure before rethrowing it.
 */
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Shared.Configurations;
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using Dorleria.EF.Common;
using Dorleria.Toolkit.Extensions;
using Trace = System.Diagnostics.Trace;

namespace Dorleria.NetExam.Infrastructure.Shared
{
    public class Context : DbContext
    {
        /// <summary>
        /// EF6 finds these public IDbSet properties and assigns a set to each when the context is
        /// constructed, so they are not null after construction.
        /// </summary>
        public IDbSet<Answer> Answers { get; set; }
        public IDbSet<DbVersion> DBVersions { get; set; }
        public IDbSet<Exam> Exams { get; set; }
        public IDbSet<ExamQuestion> ExamQuestions { get; set; }
        public IDbSet<ExamStudent> ExamStudents { get; set; }
        public IDbSet<Group> Groups { get; set; }
        public IDbSet<Image> Images { get; set; }
        public IDbSet<ImageMapping> ImageMappings { get; set; }
        public IDbSet<Instructor> Instructors { get; set; }
        public IDbSet<InstructorsToGroupsLink> InstructorsToGroupsLinks { get; set; }
        public IDbSet<InstructorTicket> InstructorTickets { get; set; }
        public IDbSet<Question> Questions { get; set; }
        public IDbSet<QuestionCategory> QuestionCategories { get; set; }
        public IDbSet<School> Schools { get; set; }
        public IDbSet<ShadowAnswer> ShadowAnswers { get; set; }
        public IDbSet<Student> Students { get; set; }
        public IDbSet<TestResult> TestResults { get; set; }
        public IDbSet<TestType> TestTypes { get; set; }
        public IDbSet<TestTypesToTicketCategoriesLink> TestTypesToTicketCategoriesLinks { get; set; }
        public IDbSet<Ticket> Tickets { get; set; }
        public IDbSet<TicketCategory> TicketCategories { get; set; }

        static Context()
        {
            // Passing null turns off EF's database initializer for this context type, so EF itself
            // neither creates nor checks the schema on first use; creation goes through
            // SqlDatabaseCreator in OnModelCreating.
            System.Data.Entity.Database.SetInitializer<Context>(null);
        }

        /// <summary>
        /// By default the caller keeps ownership of the connection, so disposing the context leaves
        /// that connection alone.
        /// </summary>
        public Context(DbConnection connection, bool contextOwnsConnection = false)
            : base(connection, contextOwnsConnection)
        {
            InitializePartial();
        }

        /// <summary>
        /// The connection is created and opened before the base constructor runs, and the context
        /// owns it, so disposing the context also disposes the connection.
        /// </summary>
        public Context(string connectionString)
            : this(BootstrapConnection(connectionString), true)
        {
        }

        private static DbConnection BootstrapConnection(string connectionString)
        {
            // Connection creation goes through the shared factory, so the concrete provider type
            // is decided by whatever factory is current.
            var connection = SqlDatabaseConnectionFactory.Current.CreateConnection(connectionString);
            connection.Open();
            return connection;
        }

        private void InitializePartial()
        {
            // With lazy loading off, navigation properties such as Answer.Question are filled only
            // by Include or explicit loading. Proxies are still created and are used for change
            // tracking.
            Configuration.LazyLoadingEnabled = false;
            Configuration.AutoDetectChangesEnabled = true;
            Configuration.ProxyCreationEnabled = true;
        }

        public override int SaveChanges()
        {
            // Return runs the state check on the connection and uses false as its fallback value,
            // so the connection is opened whenever it is not reported open.
            if (!Database.Connection.Return(x => x.State == ConnectionState.Open, false))
                Database.Connection.Open();
            try
            {
                return base.SaveChanges();
            }
            catch (Exception ex)
            {
                // Every exception is logged here under the same prefix, not only concurrency
                // failures. The bare throw then rethrows it with its original stack trace.
                Trace.WriteLine("DbUpdateConcurrencyException: " + ex);
                throw;
            }
        }

        /// <summary>
        /// EF6 normally builds the model once per context type and caches it, so this registration
        /// and the database-creation check run on first use rather than for every context.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Each configuration supplies the table name, column names, key and relationships for
            // one entity. An entity with no configuration here falls back to EF's default
            // conventions.
            modelBuilder.Configurations.Add(new AnswerConfiguration());
            modelBuilder.Configurations.Add(new ShadowAnswerConfiguration());
            modelBuilder.Configurations.Add(new ExamConfiguration());
            modelBuilder.Configurations.Add(new ExamQuestionConfiguration());
            modelBuilder.Configurations.Add(new ExamStudentConfiguration());
            modelBuilder.Configurations.Add(new GroupConfiguration());
            modelBuilder.Configurations.Add(new ImageConfiguration());
            modelBuilder.Configurations.Add(new InstructorConfiguration());
            modelBuilder.Configurations.Add(new InstructorsToGroupsLinkConfiguration());
            modelBuilder.Configurations.Add(new QuestionConfiguration());
            modelBuilder.Configurations.Add(new QuestionCategoryConfiguration());
            modelBuilder.Configurations.Add(new SchoolConfiguration());
            modelBuilder.Configurations.Add(new StudentConfiguration());
            modelBuilder.Configurations.Add(new TestResultConfiguration());
            modelBuilder.Configurations.Add(new TicketConfiguration());
            modelBuilder.Configurations.Add(new TicketCategoryConfiguration());
            modelBuilder.Configurations.Add(new ImageMappingConfiguration());
            modelBuilder.Configurations.Add(new InstructorsToTicketsLinkConfiguration());
            modelBuilder.Configurations.Add(new TestTypeConfiguration());
            modelBuilder.Configurations.Add(new TestTypeToTicketCategoryLinkConfiguration());
            modelBuilder.Configurations.Add(new DbVersionConfiguration());
            // The creator is optional: when SqlDatabaseCreator.Current is null the
            // null-conditional skips the call. Otherwise it receives the open connection and a
            // model built against it.
            SqlDatabaseCreator.Current?.CreateDatabaseIfNotExist(Database.Connection, modelBuilder.Build(Database.Connection));
        }
    }
}
