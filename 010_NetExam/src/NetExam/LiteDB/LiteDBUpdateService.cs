/*
 * Checks whether the official LiteDB database is behind the newest available migration. If it is,
 * a backup-then-migrate chain runs on a background task while a splash window tracks it. Update
 * decides the pending state, resets the shared static event, gets the unstarted first task and the
 * last task of the chain from PrepareUpdateTask, then starts the first. Each step passes one
 * DbUpdateState along, and DoUpdateAction runs a step only while that state still succeeds, so a
 * failed backup skips the migration. The final continuation sets the event again, which ends
 * IsUpdating, and then reports success or removes the backup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Dorleria.Toolkit.Extensions;
using Dorleria.NetExam.Forms;
using Dorleria.Toolkit.Localization;
using Application = System.Windows.Application;
using Dorleria.NetExam.Common;
using System.IO;
using Dorleria.NetExam.Service;
using System.Collections.Generic;
using Dorleria.NetExam.Settings;

namespace Dorleria.NetExam.DB
{
    public class LiteDBUpdateService
    {
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();
        private const string DummyFileName = "dummy.bak";
        private const string BackupsFolderName = "Backups";
        /// <summary>
        /// Shared by all instances; nonsignaled means an update is in progress. It starts signaled,
        /// Update resets it, and SetUpdateTaskFinishedFlag sets it again, either at once or when
        /// the last task ends.
        /// </summary>
        private static readonly ManualResetEvent _mre = new ManualResetEvent(initialState: true);
        private readonly IMigrationLiteDBService _liteDbMigration;
        /// <summary>
        /// WaitOne(0) tests the event without blocking, so this is true only between the Reset in
        /// Update and the later Set.
        /// </summary>
        public static bool IsUpdating => !_mre.WaitOne(0);

        public LiteDBUpdateService(IMigrationLiteDBService liteDbMigration)
        {
            _liteDbMigration = liteDbMigration;
        }

        public void Update()
        {
            s_logger.Info("liteDbUpdateService.Update()");

            // A second call while a chain is still running returns here instead of starting
            // another backup and migration.
            if (IsUpdating)
            {
                s_logger.Info("liteDbUpdateService.Update() IsUpdating");
                return;
            }

            DbUpdatePendingState dbUpdatePendingState = CheckIfUpdateIsRequired();
            // CheckIfUpdateIsRequired has already asked the application to shut down in this case,
            // so nothing else runs and the event stays signaled.
            if (dbUpdatePendingState == DbUpdatePendingState.DbVersionNotSupported)
            {
                s_logger.Info("CheckIfUpdateIsRequired return DbVersionNotSupported");
                return;
            }

            // Reset comes before the chain is prepared; if no migration is needed,
            // SetUpdateTaskFinishedFlag sets the event again right away.
            _mre.Reset();
            Task<DbUpdateState> updateTask = PrepareUpdateTask(dbUpdatePendingState == DbUpdatePendingState.MustBeMigrated, _liteDbMigration, out var taskToStart);

            // If taskToStart is null it means that migration process is no required, because
            // datatabase is absolutely matches current version version
            if (taskToStart != null)
            {
                s_logger.Info("RunUpdateTask");
                // The chain is built unstarted, so it only begins here; the splash is given the
                // last task of the chain, not the one being started.
                taskToStart.Start();
                DBUpdateSplash.Show(updateTask, TimeSpan.FromMilliseconds(500.0), true, delegate
                {
                    MessageBoxDelayedNotificationService.ShowMessages = true;
                });
            }
            s_logger.Info("liteDbUpdateService.Update() ended");
        }

        /// <summary>
        /// Returns the last task of the chain, the one that also signals completion, and hands out
        /// the first task through taskToStart. Both stay null when executeMigrations is false.
        /// </summary>
        private Task<DbUpdateState> PrepareUpdateTask(bool executeMigrations, IMigrationLiteDBService liteDBMigration, out Task<DbUpdateState> taskToStart)
        {
            Task<DbUpdateState> updateTask = null;
            taskToStart = null;
            if (executeMigrations)
            {
                taskToStart = CreateInitialTask();
                // The continuation receives the state produced by the backup step, so the
                // migration runs only if that state still succeeds.
                updateTask = taskToStart.ContinueWith((DbUpdateState x) => DoUpdateAction(x, delegate (DbUpdateState t)
                {
                    MigrationUpgradeAction();
                }));
            }
            else
            {
                s_logger.Info("PrepareUpdateTask NoMigrationNeeded");
            }

            // Must run on both paths: with a null task it only sets the event; otherwise it
            // appends the completion continuation and replaces updateTask with it.
            SetUpdateTaskFinishedFlag(ref updateTask);
            return updateTask;
        }

        /// <summary>
        /// Shared step wrapper. A null state marks the first step, so a fresh succeeding state is
        /// made. If the state has already failed, the action is skipped and the same state is
        /// returned; an exception from the action is recorded instead of faulting the task.
        /// </summary>
        private static DbUpdateState DoUpdateAction(DbUpdateState state, Action<DbUpdateState> action)
        {
            if (state == null)
            {
                state = new DbUpdateState
                {
                    Succeed = true,
                };
            }
            if (state.Succeed)
            {
                try
                {
                    action(state);
                }
                catch (Exception ex)
                {
                    state.AddException(ex);
                    state.Succeed = false;
                }
            }
            return state;
        }

        private Task<DbUpdateState> CreateInitialTask()
        {
            // Created without starting, so Update can start it after all continuations are
            // attached.
            return new Task<DbUpdateState>(() => DoUpdateAction(null, delegate (DbUpdateState x)
            {
                x.BackupFilePath = BackupExistingDB();
            }));
        }

        private string BackupExistingDB()
        {
            string oldDBPath = ServiceSettings.Current.OfficialDBPath;

            // The Backups folder sits beside the database file; if GetDirectoryName gives null,
            // the constant is used as the folder's parent instead.
            string backupsDir = Path.Combine(Path.GetDirectoryName(oldDBPath) ?? DummyFileName, BackupsFolderName);
            if (!Directory.Exists(backupsDir))
            {
                Directory.CreateDirectory(backupsDir);
            }
            // The name is the file name without extension, the current version and a timestamp;
            // e.g. official.db at version 3 becomes official3.<ddMMyyyy_HHmmss>.fwbackup. Only the
            // name, not the full path, is returned.
            string backupFileName = Path.GetFileNameWithoutExtension(oldDBPath) + _liteDbMigration.CurrentDbVersion.ToString() + "." + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".fwbackup";
            string text = Path.Combine(backupsDir, backupFileName);
            // File.Copy throws if that file already exists; DoUpdateAction records this as a
            // failed backup and the migration is skipped.
            File.Copy(oldDBPath, text);
            return backupFileName;
        }

        private DbUpdatePendingState CheckIfUpdateIsRequired()
        {
            s_logger.Info("DbUpdatePendingState CheckIfUpdateIsRequired");
            // Without an incremental database there is nothing to migrate, so the version numbers
            // are not read.
            if (!_liteDbMigration.HasIncrementalDB)
            {
                return DbUpdatePendingState.NoMigrationNeeded;
            }
            int currentDbVersion = _liteDbMigration.CurrentDbVersion;
            int lastAvailableVersion = _liteDbMigration.LastAvailableVersion;
            // Example: current 4 and last 3 means the database is newer than this build supports,
            // so the user is told and the application is asked to shut down.
            if (currentDbVersion > lastAvailableVersion)
            {
                MsgWindow.Show(LocalizableString.Create("AppStart.InvalidDbVersion", "База данных приложения имеет неподдерживаемую версию.\nПриложение будет закрыто."), "", MsgWindowType.OK);
                Application.Current.Shutdown();
                return DbUpdatePendingState.DbVersionNotSupported;
            }
            if (currentDbVersion == lastAvailableVersion)
            {
                return DbUpdatePendingState.NoMigrationNeeded;
            }
            return DbUpdatePendingState.MustBeMigrated;
        }

        private void MigrationUpgradeAction()
        {
            s_logger.Info("MigrationUpgradeAction");
            try
            {
                // Close follows Migrate, and the incremental database file is deleted only after
                // both succeed.
                _liteDbMigration.Migrate();
                _liteDbMigration.Close();

                string path = Path.Combine(OfficialDbService.FullDatabaseDir, MigrationIncrementalDbSource.DEFAULT_INCREMENTAL_DB_NAME);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e) 
            {
                s_logger.Error(e);
                LocalizableString title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных официальных билетов");
                LocalizableString msgContent = LocalizableString.Create("DBUpdate.ContentFileNotDeleted", "Ошибка при обновлении структуры базы данных официальных билетов.\nПодробнее: {0}.");
                msgContent.SetFormatArguments(e.Message);
                MessageBoxDelayedNotificationService.PushMessage(title, msgContent);
                // Rethrowing lets DoUpdateAction record the failure; the message queued above is
                // only for the user.
                throw;
            }

        }

        /// <summary>
        /// Takes the task by ref so the caller's variable ends up pointing at the added
        /// continuation, which is what the splash waits on.
        /// </summary>
        private static void SetUpdateTaskFinishedFlag(ref Task<DbUpdateState> updateTask)
        {
            if (updateTask == null)
            {
                _mre.Set();
                return;
            }
            updateTask = updateTask.ContinueWith(delegate (Task<DbUpdateState> x)
            {
                // The event is set before the result is handled, so IsUpdating turns false even if
                // reporting throws.
                _mre.Set();
                x.Result.Do(delegate (DbUpdateState t)
                {
                    AfterUpdateFinished(t.Succeed, t.BackupFilePath);
                });
                return x.Result;
            });
        }

        /// <summary>
        /// On failure it tries to delete the file at backupFilePath and ignores any error from
        /// that; on success it queues a message naming the backup.
        /// </summary>
        private static void AfterUpdateFinished(bool updateSucceed, string backupFilePath)
        {
            if (!updateSucceed)
            {
                try
                {
                    if (File.Exists(backupFilePath))
                    {
                        File.Delete(backupFilePath);
                    }
                }
                catch
                {
                }
            }
            else
            {
                ShowSuccessNotification(backupFilePath);
            }
        }

        private static void ShowSuccessNotification(string backupFilePath)
        {
            LocalizableString title = LocalizableString.Create("LiteDBUpdate.MsgBoxTitle", "Обновление базы данных официальных билетов");
            LocalizableString msgContent = LocalizableString.Create("LiteDBUpdate.ContentFileNotDeleted", "База данных официальных билетов успешно обновлена.\nРезервная копия старой базы сохранена в файл {0}.");
            msgContent.SetFormatArguments(backupFilePath);
            // The message is queued, not shown at once; the splash callback in Update sets
            // ShowMessages.
            MessageBoxDelayedNotificationService.PushMessage(title, msgContent);
        }

        /// <summary>
        /// The result passed along the chain: the backup name and any exceptions from the steps.
        /// </summary>
        private class DbUpdateState
        {
            private bool _succeed;

            public Exception Exception
            {
                get
                {
                    // No exceptions gives null, one gives that exception directly, and more are
                    // wrapped in an AggregateException.
                    switch (_exceptions.Count)
                    {
                        case 0:
                            return null;
                        case 1:
                            return _exceptions[0];
                        default:
                            return new AggregateException(_exceptions);
                    }
                }
            }

            public bool Succeed
            {
                get
                {
                    // Any recorded exception makes this false, whatever value was last set.
                    return _succeed && _exceptions.Count == 0;
                }
                set
                {
                    _succeed = value;
                }
            }

            public string BackupFilePath
            {
                get; set;
            }

            private readonly List<Exception> _exceptions = new List<Exception>();
            internal void AddException(Exception ex)
            {
                _exceptions.Add(ex);
            }
        }

        private enum DbUpdatePendingState
        {
            NoMigrationNeeded,
            DbVersionNotSupported,
            MustBeMigrated
        }

    }
}
