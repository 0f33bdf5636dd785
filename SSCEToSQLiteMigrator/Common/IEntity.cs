namespace Dorleria.NetExam.Infrastructure.Common
{
    /// <summary>
    /// Marks a row of the database.
    /// </summary>
    public interface IEntity
    {
    }
}
