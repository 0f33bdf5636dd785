/*
 * Builds SQL Server Compact connections to database files that sit in one shared directory. The
 * static CreateConnectionString joins the static FullPathDir with a file name and fills in a
 * default file name and password when none are given. Both Create overloads wrap the resulting
 * string in a new, unopened SqlCeConnection. FullPathDir has to be set before any call, because
 * every connection path is built from it.
 */
using System.Data.SqlServerCe;
using Dorleria.NetExam.Infrastructure.Shared;
using Dorleria.Toolkit.Patterns;

namespace Dorleria.NetExam.Infrastructure.SqlCE.Sql
{
    /// <summary>
    /// Создает подключение по конфигурации
    /// </summary>
    public class SqlCeConnectionFactory : IUnitOfWorkConnectionFactory<SqlCeConnection>, IFactory<SqlCeConnection>
    {
        public const string DEFAULT_DB_FILENAME = "database.sqlite3";
        public const string DEFAULT_DB_TICKETS_FILENAME = "Tickets.sqlite3";

        /// <summary>
        /// This field is static and shared by all instances. A null value concatenates as an empty
        /// string, which gives a path such as "\database.sqlite3".
        /// </summary>
        public static string FullPathDir;

        public static string CreateConnectionString(string fileName, string password = null)
        {
            // A null name falls back to the main database file, so Create() always targets
            // DEFAULT_DB_FILENAME in FullPathDir.
            fileName ??= DEFAULT_DB_FILENAME;
            password ??= "<DB_PASSWORD>";

            var connection = new SqlCeConnectionStringBuilder
            {
                DataSource = FullPathDir + "\\" + fileName,
                MaxDatabaseSize = 2048,
                PersistSecurityInfo = true,
                Password = password
            };

            return connection.ToString();
        }

        public string TicketsDbName { get; }
        public string DefaultDbName { get; }
        public string FullDirPath { get; set; }

        /// <summary>
        /// Создает подключение к указанному файлу
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="password">Пароль</param>
        public SqlCeConnection Create(string fileName, string password = null)
        {
            var connectionString = CreateConnectionString(fileName, password);
            return new SqlCeConnection(connectionString);
        }

        /// <summary>
        /// Создает подключение по умолчанию
        /// </summary>
        public SqlCeConnection Create()
        {
            return Create(null, null);
        }
    }
}
