/*
 * An Entity Framework DbContext that exposes one set for most of the exam entities and builds its
 * model from per-entity configuration classes. The static constructor turns off database
 * initialization, so the Initialize call made by each constructor only prepares the model and
 * never creates or alters the database. SaveChanges opens the connection when it is not already
 * open, saves, and traces any exception before rethrowing it. CreateModel is a static alternative
 * that registers the same configurations, with a schema argument, on a caller-supplied
 * DbModelBuilder.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Diagnostics;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.SqlCE.Configurations;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.Infrastructure.SqlCE
{
    internal class Context : DbContext
    {        
        /// <summary>
        /// DbContext fills in these public settable set properties when the context is constructed,
        /// so none is assigned here.
        /// </summary>
        public IDbSet<Answer> Answers { get; set; }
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
        public IDbSet<DbVersion> DbVersions { get; set; }


        static Context()
        {
            // A null initializer for Context means EF never creates the schema or checks it
            // against the model, so the tables must already exist.
            Database.SetInitializer<Context>(null);
        }

        /// <summary>
        /// With contextOwnsConnection left false, the caller keeps responsibility for closing and
        /// disposing the connection.
        /// </summary>
        public Context(DbConnection connection, bool contextOwnsConnection = false)
            : base(connection, contextOwnsConnection)
        {
            InitializePartial();
        }

        public Context(string connectionString) : base(connectionString)
        {
            InitializePartial();
        }

        /// <summary>
        /// When a compiled model is supplied, EF uses it as is and does not call OnModelCreating
        /// for this instance.
        /// </summary>
        public Context(string connectionString, System.Data.Entity.Infrastructure.DbCompiledModel model)
            : base(connectionString, model)
        {
            InitializePartial();
        }

        /// <summary>
        /// Every constructor ends here. Lazy loading of navigation properties depends on proxy
        /// creation, so those two flags must stay on together.
        /// </summary>
        private void InitializePartial()
        {
            Configuration.LazyLoadingEnabled = true;
            Configuration.AutoDetectChangesEnabled = true;
            Configuration.ProxyCreationEnabled = true;

            // Passing false skips initialization if it has already run for this context type in
            // the app domain; with the null initializer this mainly builds the model up front
            // instead of on first use.
            Database.Initialize(false);
        }

        public override int SaveChanges()
        {
            // The connection is opened only when the check reports it not open. EF leaves a
            // connection it did not open itself open after the save, so it stays open for later
            // calls on this context.
            if (!Database.Connection.Return(x => x.State == ConnectionState.Open, false))
            {
                Database.Connection.Open();
            }
            try
            {
                return base.SaveChanges();
            }
            catch (Exception e)
            {
                // The same prefix is written for every exception type; throw then rethrows the
                // original exception with its stack trace intact.
                Trace.WriteLine("DbUpdateConcurrencyException: " + e);
                throw;
            }
        }

        /// <summary>
        /// EF calls this when it first builds the model for this context type. Each configuration
        /// is added with its default schema argument, and ShadowAnswerConfiguration and
        /// ImageMappingConfiguration are mapped here even though they have no matching set
        /// property.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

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
            modelBuilder.Configurations.Add(new StudentCategoriesConfiguration());
            modelBuilder.Configurations.Add(new TestResultConfiguration());
            modelBuilder.Configurations.Add(new TicketConfiguration());
            modelBuilder.Configurations.Add(new TicketCategoryConfiguration());
            modelBuilder.Configurations.Add(new ImageMappingConfiguration());
            modelBuilder.Configurations.Add(new DbVersionConfiguration());
        }

        /// <summary>
        /// Registers the same nineteen configurations as OnModelCreating, but passes schema to each
        /// constructor and returns the same builder so the call can be chained.
        /// </summary>
        public static DbModelBuilder CreateModel(DbModelBuilder modelBuilder, string schema)
        {
            modelBuilder.Configurations.Add(new AnswerConfiguration(schema));
            modelBuilder.Configurations.Add(new ShadowAnswerConfiguration(schema));
            modelBuilder.Configurations.Add(new ExamConfiguration(schema));
            modelBuilder.Configurations.Add(new ExamQuestionConfiguration(schema));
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
            modelBuilder.Configurations.Add(new DbVersionConfiguration(schema));
            modelBuilder.Configurations.Add(new ImageMappingConfiguration(schema));
            return modelBuilder;
        }
    }
}
