/*
 * Exposes a LiteDB source for migration: typed collections of groups, images, leaf groups,
 * questions and version records, and a file store keyed by string ids. It also has version
 * readers, an open flag and Close.
 */
using LiteDB;
using RalveVex.SharedDTO;
using RalveVex.SharedDTO.Versioning;

namespace Dorleria.NetExam.Service
{
    public interface IMigrationDBSource
    {
        ILiteCollection<Group> Groups { get; }
        ILiteCollection<ImageInfo> Images { get; }
        ILiteCollection<LeafGroup> LeafGroup { get; }
        ILiteCollection<Question> Questions { get; }
        ILiteCollection<DbVersionInfo> Versions { get; }
        ILiteStorage<string> FileStorage { get; }
        bool IsOpen { get; }
        int GetDBVersionNumber();
        DbVersionInfo GetDbVersion();
        void Close();
    }
}
