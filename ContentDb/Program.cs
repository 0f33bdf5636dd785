using System.IO;
using Microsoft.Data.Sqlite;

namespace ContentDb
{
    /// <summary>Writes a new SQLite file (second argument) by running an SQL script (first argument) on it.</summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            File.Delete(args[1]);
            using (var connection = new SqliteConnection($"Data Source={args[1]}"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(args[0]);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
