namespace Dorleria.NetExam.Infrastructure.Common
{
    /// <summary>
    /// A row of the database with its key.
    /// </summary>
    public interface IEntity<T>
    {
        T Id { get; set; }
    }
}
