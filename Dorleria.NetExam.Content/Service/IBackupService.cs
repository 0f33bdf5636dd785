// Own code (missing in the first commit): backup and restore of the databases to one tar.gz file (BackupService).
using System.Collections.Generic;

namespace Dorleria.NetExam.Service
{
    public interface IBackupService
    {
        bool Backup(IList<ISerializableDb> objectsToBackup, string pathToBackup);

        bool Restore(IList<ISerializableDb> objectsToRestore, string pathToRestore);
    }
}
