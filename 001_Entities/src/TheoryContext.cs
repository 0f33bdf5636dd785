/*
 * Entity Framework context for theory chapters and articles. A connection string becomes an
 * already opened connection that the context owns. The model comes from the two table
 * configurations, and an optional creator may create the database when the model is first built.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Diagnostics;
using System.Runtime.Remoting.Contexts;
using Dorleria.EF.Common;
using Dorleria.Toolkit.Extensions;
using NetExam.Theory.Configuration;
using NetExam.Theory.Entities;

namespace NetExam.Theory
{
    public class TheoryContext : DbContext
    {
        public IDbSet<TheoryChapter> TheoryChapters { get; set; }
        public IDbSet<TheoryArticle> TheoryArticles { get; set; }

        /// <summary>
        /// Turns off EF's own database initialization, which leaves database creation to
        /// OnModelCreating.
        /// </summary>
        static TheoryContext() { Database.SetInitializer<TheoryContext>(null); }

        public TheoryContext(DbConnection connection, bool contextOwnsConnection = false) :
            base(connection, contextOwnsConnection) { InitializePartial(); }

        public TheoryContext(string connectionString) : this(BootstrapConnection(connectionString), true) { }

        private static DbConnection BootstrapConnection(string connectionString)
        {
            // Opened before it is handed to EF, so EF keeps it open across operations instead of
            // opening and closing it for each query.
            DbConnection conn = SqlDatabaseConnectionFactory.Current.CreateConnection(connectionString);
            conn.Open();
            return conn;
        }

        private void InitializePartial()
        {
            // With lazy loading off, Chapter and Articles stay unloaded unless they are queried
            // with Include or loaded explicitly.
            this.Configuration.LazyLoadingEnabled = false;
            this.Configuration.AutoDetectChangesEnabled = true;
            this.Configuration.ProxyCreationEnabled = true;
            // Builds the model now, which runs OnModelCreating the first time this context type is
            // used in the process.
            Database.Initialize(false);
        }

        public override int SaveChanges()
        {
            // Reopens the connection if it is not reported as open before saving.
            if (!Database.Connection.Return(x => x.State == ConnectionState.Open, false))
                Database.Connection.Open();
            try
            {
                return base.SaveChanges();
            }
            catch (Exception e)
            {
                // Every exception type is written with this prefix. The rethrow keeps the original
                // exception, so callers still see it.
                Trace.WriteLine("DbUpdateConcurrencyException: " + e);
                throw;
            }
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.Configurations.Add(new ChapterConfiguration());
            modelBuilder.Configurations.Add(new ArticleConfiguration());
            // Runs only when a creator is registered. It receives a model built for the live
            // connection.
            SqlDatabaseCreator.Current?.CreateDatabaseIfNotExist(Database.Connection, modelBuilder.Build(Database.Connection));
        }

    }
}
