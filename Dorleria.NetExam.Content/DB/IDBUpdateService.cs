/*
 * Brings the database at the given connection string up to date.
 */
namespace Dorleria.NetExam.DB
{
    public interface IDBUpdateService
    {
        void Update(string connectionString);
    }
}
