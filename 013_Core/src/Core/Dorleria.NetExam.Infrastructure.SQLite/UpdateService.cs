/*
 * Merges rows from a separate update database file into the main tickets database over one SQLite
 * connection. IsUpdateNeeded only reports whether that update file exists. UpdateDatabase attaches
 * it, copies answers, images, questions and tickets, then detaches it, flagging copied questions
 * and tickets as archived.
 */
using Common;
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Services;

namespace Dorleria.NetExam.Infrastructure.SQLite
{
    public class UpdateService : IDbUpdateService
    {
        public bool UpdateDatabase()
        {
            // 1. Подключаемся к БД
            using (var conn = SqlDatabaseConnectionFactory.Current.CreateConnection(
                ConnectionBuilder.CreateConnectionString(ConnectionBuilder.TicketsFileName)))
            {
                // The connection must be open before ATTACH can run, and the using block disposes
                // it even if the batch throws.
                conn.Open();

                // 2. Формируем запросы
                var cmd = conn.CreateCommand();

                // SQLite не поддерживает MERGE, используем эквивалентный синтаксис.
                cmd.CommandText = $@"
                        ATTACH DATABASE '{ConnectionBuilder.TicketsUpdateFileName.Replace("'", "''")}' AS SourceDb;
        
                        INSERT OR IGNORE INTO main.Answers SELECT * FROM SourceDb.Answers;
                        INSERT OR IGNORE INTO main.Images SELECT * FROM SourceDb.Images;
        
                        -- Помечаем вопросы как архивные при переносе из старой базы в новую
                        INSERT OR IGNORE INTO main.Questions (id, text, isReadOnly, categoryId, imageId, comments, ticket_id, OriginalNum, isArchive)
                        SELECT id, text, isReadOnly, categoryId, imageId, comments, ticket_id, OriginalNum, 1 FROM SourceDb.Questions;
        
                        -- Помечаем билеты как архивные при переносе из старой базы в новую
                        INSERT OR IGNORE INTO main.Tickets (id, name, testType_id, isReadOnly, TestKind, isArchive)
                        SELECT id, name, testType_id, isReadOnly, TestKind, 1 FROM SourceDb.Tickets;
        
                        DETACH DATABASE SourceDb;
                    ";

                // The whole batch runs in one call. The path's single quotes are doubled to keep
                // the SQL literal valid. INSERT OR IGNORE keeps existing rows and skips rows that
                // conflict with them. SELECT * needs matching column order in both files.
                cmd.ExecuteNonQuery();
            }

            // True means only that no exception was thrown, so any failure reaches the caller as
            // an exception.
            return true;
        }

        public bool IsUpdateNeeded()
        {
            return ConnectionBuilder.TicketsUpdateExists;
        }
    }
}
