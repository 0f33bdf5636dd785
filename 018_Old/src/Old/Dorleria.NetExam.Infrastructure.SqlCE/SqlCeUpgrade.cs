/*
 * Detects the SQL Server Compact format of a database file from its header and brings 3.0 and 3.5
 * files up to the 4.0 format in place. EnsureVersion40 takes the data source path from the
 * connection string and asks DetermineVersion for the format. For 2.0 or unrecognised files it
 * throws a localised ApplicationException. For the older supported formats it verifies the file,
 * repairs it through the 3.5 engine when verification fails, and then runs the 4.0 engine upgrade.
 * Files already in the 4.0 format are left untouched.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Dorleria.NetExam.Infrastructure.SqlCE.Sql.Wrappers.Engines;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using SharedNetExam;

namespace Dorleria.NetExam.Infrastructure.SqlCE
{
    /// <summary>
    ///     Реализует перенос данных в базу SQL CE версии 4.0
    /// </summary>
    public static class SqlCeUpgrade
    {
        /// <summary>
        /// This property is optional; when it is set, entries looked up by the exception keys
        /// supply the messages in place of the built-in defaults.
        /// </summary>
        public static ILocalizationService LocalizationService { get; set; }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        internal enum SQLCEVersion
        {
            /// <summary>
            /// The values are ordered by release so that EnsureVersion40 can test version &lt;
            /// SQLCE40; the negative unknown value is handled by its own case before that test.
            /// </summary>
            SQLCE_UNKNOWN = -1,
            SQLCE20 = 0,
            SQLCE30 = 1,
            SQLCE35 = 2,
            SQLCE40 = 3
        }

        static Exception CreateException(string key, string defaultValue)
        {
            var msg = LocalizationService
                .Return(x => x.GetValueOrDefault(key, defaultValue), 
                    defaultValue);

            return new ApplicationException(msg);
        }

        public static void EnsureVersion40(string connectionString)
        {
            var csb = new SqlCeConnectionStringBuilder(connectionString);

            var version = DetermineVersion(csb.DataSource);
            switch (version)
            {
                case SQLCEVersion.SQLCE20:
                    throw CreateException("Exception.InconsistentDBVersion", "Невозможно произвести обновление файла базы данных с версии 2.0 до версии 4.0");

                case SQLCEVersion.SQLCE_UNKNOWN:
                    throw CreateException("Exception.DBCorrupted", "Файл базы данных имеет неподдерживаемую версию или поврежден.");

                // This branch is reached for 3.0, 3.5 and 4.0; for 4.0 the comparison is false and
                // the method does nothing.
                default:
                    if (version < SQLCEVersion.SQLCE40)
                    {
                        using (var engine = new SqlCeEngine(connectionString))
                        {
                            // встроенный в 4.0 упгрейтер нормально работает до версии 3.5
                            if (!engine.Verify())
                            {
                                using (var oldEngine = new SqlCe35Context(connectionString))
                                {
                                    // Without the 3.5 driver, a file that fails verification
                                    // cannot be repaired, so the method stops with an error
                                    // instead of upgrading it.
                                    if (!oldEngine.IsAvailable)
                                    {
                                        throw CreateException("Exception.NoSqlCe35CanNotRepair", "Драйвер базы данных версии 3.5 не найден. Без него невозможно восстановить файл базы данных.");
                                    }
                                    
                                    oldEngine.Repair();
                                }
                            }

                            engine.Upgrade();
                        }
                    }
                    break;
            }
        }

        static SQLCEVersion DetermineVersion(string filename)
        {
           // Maps the 32-bit header value of each known format to its version; any other value
           // counts as unknown.
           var signatures = new Dictionary<int, SQLCEVersion>
           {
               { 0x73616261, SQLCEVersion.SQLCE20 },
               { 0x002DD714, SQLCEVersion.SQLCE30 },
               { 0x00357B9D, SQLCEVersion.SQLCE35 },
               { 0x003D0900, SQLCEVersion.SQLCE40 }
           };

            int sig;
            using (var fs = new FileStream(
                filename, 
                FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The version value starts at byte offset 16. BinaryReader reads it as a
                // little-endian Int32, and a file shorter than 20 bytes throws
                // EndOfStreamException. A missing file throws from the FileStream constructor.
                fs.Seek(16, SeekOrigin.Begin);
                // Disposing the reader also closes the underlying stream.
                using (var br = new BinaryReader(fs))
                { 
                    sig = br.ReadInt32();
                }
            }
 
            return signatures.ContainsKey(sig)
                ? signatures[sig] 
                : SQLCEVersion.SQLCE_UNKNOWN;
        }
    }
}
