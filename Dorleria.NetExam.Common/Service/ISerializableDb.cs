using System.IO;

namespace Dorleria.NetExam.Service
{
    /// <summary>
    /// База данных, которую BackupService сохраняет в архив (под именем FileName) и восстанавливает из него.
    /// </summary>
    public interface ISerializableDb
    {
        string FileName { get; }

        /// <summary>Имена записей архива, которые восстанавливаются в эту базу.</summary>
        string[] AcceptableNames { get; }

        Stream Serialize();

        void Deserialize(Stream stream);
    }
}
