/*
 * Writes a set of serializable database objects into one gzip-compressed tar archive, and reads
 * them back from such an archive. Backup puts each object's serialized form into its own tar
 * entry, named by the object's FileName and written in list order. Restore walks the archive's
 * file entries in order. It hands each entry to the object at the same position in the given list,
 * after checking the entry name against that object's AcceptableNames. Both methods log and
 * rethrow any exception, so errors surface as exceptions, not as a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ICSharpCode.SharpZipLib.Tar;
using NLog;


namespace Dorleria.NetExam.Service
{
    public class BackupService : IBackupService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();


        public bool Backup(IList<ISerializableDb> objectsToBackup, string pathToBackup)
        {
            Logger.Info("Backup to " + pathToBackup);

            // Returns before the FileStream is created, so a null or empty list leaves no archive
            // on disk.
            if (objectsToBackup == null || !objectsToBackup.Any())
            {
                return false;
            }

            try
            {
                // The using blocks dispose tar, then gzip, then the file, so the tar
                // end-of-archive data and the gzip trailer are flushed before the file closes.
                using (var outputStream = new FileStream(pathToBackup, FileMode.Create, FileAccess.Write))
                using (var gzipStream = new GZipStream(outputStream, CompressionMode.Compress))
                using (var tarOutputStream = new TarOutputStream(gzipStream))
                {
                    foreach (var objToBackup in objectsToBackup)
                    {
                        Logger.Debug("Backup " + objToBackup.FileName);

                        var tarEntry = TarEntry.CreateTarEntry(objToBackup.FileName);

                        using (var serializedStream = objToBackup.Serialize())
                        {
                            // The tar header records the entry size, so it is set from the
                            // serialized stream's Length before PutNextEntry writes the header.
                            // That Length must equal the bytes CopyTo then writes.
                            tarEntry.Size = serializedStream.Length;
                            tarOutputStream.PutNextEntry(tarEntry);
                            serializedStream.CopyTo(tarOutputStream);
                            tarOutputStream.CloseEntry();
                        }
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }


        public bool Restore(IList<ISerializableDb> objectsToRestore, string pathToRestore)
        {
            Logger.Info("Restore from " + pathToRestore);

            try
            {
                var fileInfo = new FileInfo(pathToRestore);

                // FileInfo.Length throws for a missing file, which the catch logs and rethrows. An
                // existing empty file just yields false.
                if (fileInfo.Length == 0)
                {
                    return false; //No objects are restored
                }

                var enumerator = objectsToRestore.GetEnumerator();

                using (var inputStream = new FileStream(pathToRestore, FileMode.Open, FileAccess.Read))
                using (var gzipInputStream = new GZipStream(inputStream, CompressionMode.Decompress))
                using (var tarInputStream = new TarInputStream(gzipInputStream))
                {
                    TarEntry tarEntryToRestore;

                    while ((tarEntryToRestore = tarInputStream.GetNextEntry()) != null)
                    {
                        // Directory entries are skipped and do not consume an object. For example,
                        // entries dir/, a, b are matched to objects 0 and 1.
                        if (tarEntryToRestore.IsDirectory)
                        {
                            continue;
                        }

                        enumerator.MoveNext();

                        var nameAndObjectPair = enumerator.Current;

                        if (nameAndObjectPair == null)
                        {
                            throw new ArgumentNullException();
                        }

                        var name = tarEntryToRestore.Name;

                        Logger.Debug("Restore " + name);

                        // Matching is by position, not by name. A name outside the current
                        // object's AcceptableNames aborts the restore even if a later object would
                        // accept it. Objects already deserialized keep their restored state.
                        if (!nameAndObjectPair.AcceptableNames.Contains(name))
                        {
                            throw new ArgumentException();
                        }

                        nameAndObjectPair.Deserialize(tarInputStream);
                    }
                }

                // Reports whether the last object the enumerator reached is non-null. With no file
                // entries MoveNext was never called, so the result depends on what the
                // collection's enumerator gives before its first element.
                return enumerator.Current != null;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }
    }
}
