using LiteDB;
using RalveVex.SharedDTO;
using RalveVex.SharedDTO.Versioning;

namespace Dorleria.NetExam.Service
{
    public interface IMigrationDBSource
    {
        LiteCollection<Group> Groups { get; }
        LiteCollection<ImageInfo> Images { get; }
        LiteCollection<LeafGroup> LeafGroup { get; }
        LiteCollection<Question> Questions { get; }
        LiteCollection<DbVersionInfo> Versions { get; }
        LiteStorage FileStorage { get; }
        bool IsOpen { get; }
        int GetDBVersionNumber();
        DbVersionInfo GetDbVersion();
        void Close();
    }
}
