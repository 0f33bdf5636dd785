/*
 * Saves a set of serializable databases to a backup path and restores them from it.
 */
using System.Collections.Generic;

namespace Dorleria.NetExam.Service
{
    public interface IBackupService
    {
        bool Backup(IList<ISerializableDb> objectsToBackup, string pathToBackup);

        bool Restore(IList<ISerializableDb> objectsToRestore, string pathToRestore);
    }
}
