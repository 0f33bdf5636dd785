/*
 * Merges an incremental LiteDB database into the official one when the incremental source is open
 * and reports a higher version number than the official source. Migrate upserts groups, leaf
 * groups, questions and images, then removes leaf groups that carry a replacement id. It then
 * uploads each stored file and upserts the version records last. Close shuts both sources; nothing
 * here opens them.
 */
using System.Linq;
using LiteDB;
using Dorleria.NetExam.Service;

namespace Dorleria.NetExam
{
    public class MigrationLiteDBService : IMigrationLiteDBService
    {
        private readonly IMigrationOfficialDBSource _officialDb;
        private readonly IMigrationIncrementalDBSource _incrementalDb;

        public MigrationLiteDBService(IMigrationOfficialDBSource officialDb, IMigrationIncrementalDBSource incrementalDb)
        {
            _officialDb = officialDb;
            _incrementalDb = incrementalDb;
        }

        public bool HasIncrementalDB => _incrementalDb.IsOpen;

        public int CurrentDbVersion => _officialDb.GetDBVersionNumber();

        /// <summary>
        /// When the incremental source is closed this equals CurrentDbVersion. For example,
        /// official 5 with a closed incremental gives 5, so Migrate returns at once, while an open
        /// incremental at 7 gives 7 and the merge runs.
        /// </summary>
        public int LastAvailableVersion => HasIncrementalDB ? _incrementalDb.GetDBVersionNumber() : CurrentDbVersion;

        public void Migrate()
        {
            if (LastAvailableVersion <= CurrentDbVersion)
                return;
            // Versioned documents keep their ids: a new version is a new document, a replaced one comes with its ReplacedById.
            _officialDb.Groups.Upsert(_incrementalDb.Groups.FindAll());
            _officialDb.LeafGroup.Upsert(_incrementalDb.LeafGroup.FindAll());
            // Tickets and themes are found by the questions they hold (OfficialDbService): only their current versions stay.
            _officialDb.LeafGroup.DeleteMany(Query.Not("ReplacedById", BsonValue.Null));
            _officialDb.Questions.Upsert(_incrementalDb.Questions.FindAll());
            _officialDb.Images.Upsert(_incrementalDb.Images.FindAll());
            // ToList reads the whole file list before any upload starts; each read stream is
            // disposed by the using block once its file is written.
            foreach (var file in _incrementalDb.FileStorage.FindAll().ToList())
                using (var stream = file.OpenRead())
                    _officialDb.FileStorage.Upload(file.Id, file.Filename, stream);
            _officialDb.Versions.Upsert(_incrementalDb.Versions.FindAll());
        }

        public void Close()
        {
            _officialDb.Close();
            _incrementalDb.Close();
        }
    }
}
