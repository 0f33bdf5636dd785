/*
 * Brings the main SQL CE database up to date at startup. Update first runs a file-version check on
 * a background task under a splash, then compares the database version with the newest migration.
 * When the database is newer it stops; otherwise it resets the shared static event and builds an
 * unstarted task chain. The chain backs up the database, runs schema migrations if needed, and, if
 * DbLookupDataUpdater reports an update, upgrades that update file and applies its lookup data.
 * Each step passes one DbUpdateState along and runs only while it succeeds, and the final
 * continuation sets the event and reports the outcome.
 */
using System;
using System.Data.SqlServerCe;
using System.Threading;
using NLog;
using System.Threading.Tasks;
using System.IO;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Migrations;
using Dorleria.NetExam.Forms;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using Application = System.Windows.Application;
using Dorleria.NetExam.Settings;


namespace Dorleria.NetExam.DB
{
    internal static class DBUpdateService
    {
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();
        private const string DummyFileName = "dummy.bak";
        private const string BackupsFolderName = "Backups";

        /// <summary>
        /// Nonsignaled while an update chain runs. It starts signaled, is Reset in Update, and is
        /// Set by the chain's final continuation, or at once when no chain is built.
        /// </summary>
        private static readonly ManualResetEvent _mre = new ManualResetEvent(initialState: true);

        #region Public Properties
        public static bool IsUpdating => !_mre.WaitOne(0);

        /// <summary>
        /// Exposes the same event so other code can wait for the update to finish.
        /// </summary>
        public static WaitHandle DbUpdateWaitHandle => _mre;

        public static string DbConnectionString
        {
            get
            {
                // Built from DBPath on each read, so it follows the current settings.
                return DefaultConfiguration.GetConnectionString(ServiceSettings.Current.DBPath);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Perform db update if required
        /// </summary>
        public static void Update()
        {
            s_logger.Info("DBUpdateService.Update()");
            // Returns while an earlier chain is still running, so the file-version check and
            // migration do not run twice.
            if(IsUpdating)
            {
                return;
            }

            // Runs before the version check; EnsureDBFileVersion catches its own errors, so this
            // step does not stop the update.
            RunDbFileVersionInvalidationTask();

            DbMigration<NetExamDbContext> migrationContext = DbMigration.CreateDefault<NetExamDbContext>();
            DbUpdatePendingState dbUpdatePendingState = CheckIfUpdateIsRequired(migrationContext);
            // The user has been told and the application asked to shut down; returning before
            // Reset leaves IsUpdating false.
            if(dbUpdatePendingState == DbUpdatePendingState.DbIsNewer)
            {
                //app will be closed. No sence to start db update.
                return;
            }
            // From here IsUpdating is true until SetUpdateTaskFinishedFlag sets the event.
            _mre.Reset();

            Task<DbUpdateState> updateTask = PrepareUpdateTask(dbUpdatePendingState == DbUpdatePendingState.MustBeMigrated, 
                migrationContext, out var taskToStart);

            //If taskToStart is null it means that migration process is no required, because 
            //datatabase is absolutely matches current version version
            if(taskToStart != null)
            {
                s_logger.Info("RunUpdateTask");
                // Only the first task is started here; the splash watches updateTask, the last
                // continuation in the chain.
                taskToStart.Start();
                DBUpdateSplash.Show(updateTask, TimeSpan.FromMilliseconds(500.0), true, () => { MessageBoxDelayedNotificationService.ShowMessages = true; });
            }

            s_logger.Info("DBUpdateService.Update() ended");
            
        }       
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs task to create simple connection to db to invalidate sql ce datafile version update
        /// </summary>
        private static void RunDbFileVersionInvalidationTask()
        {
            s_logger.Info("RunDbFileVersionInvalidationTask");
            Task task = new Task(EnsureDBFileVersion);
            task.Start();
            DBUpdateSplash.Show(task, TimeSpan.FromSeconds(2.0), true, null);
        }

        private static void AfterUpdateFinished(bool updateSucceed, string backupFilePath)
        {
            s_logger.Info("AfterUpdateFinished");
            // On failure it tries to delete the file at backupFilePath, ignoring any error; on
            // success it queues a message naming the backup.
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
            s_logger.Info("ShowSuccessNotification");
            LocalizableString title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
            LocalizableString msgContent = LocalizableString.Create("DBUpdate.ContentFileNotDeleted", "База данных успешно обновлена.\nРезервная копия старой базы сохранена в файл {0}.");
            msgContent.SetFormatArguments(backupFilePath);
            MessageBoxDelayedNotificationService.PushMessage(title, msgContent);
        }

        /// <summary>
        /// Builds the chain without starting it. taskToStart is the backup task whenever any work
        /// is needed, and the returned task is the final one. Example: no migration and no lookup
        /// update leave both null, and the event is set immediately.
        /// </summary>
        private static Task<DbUpdateState> PrepareUpdateTask(bool executeMigrations, DbMigration<NetExamDbContext> migrationContext, out Task<DbUpdateState> taskToStart)
        {
            s_logger.Info("PrepareUpdateTask");
            Task<DbUpdateState> updateTask = null;
            taskToStart = null;
            if(executeMigrations)
            {
                Action migration = CreateMigrationAction(migrationContext);
                taskToStart = CreateInitialTask();
                // The migration runs as the second step and is skipped if the backup step recorded
                // an exception.
                updateTask = taskToStart.ContinueWith((DbUpdateState x) => DoUpdateActionAsync(x, t => migration()));
            }
            // The lookup data update does not depend on migrations; when no migration was needed,
            // it adds the backup step itself.
            if(DbLookupDataUpdater.UpdateExists)
            {
                CreateUpdateContentTask(ref updateTask, ref taskToStart);
            }

            SetUpdateTaskFinishedFlag(ref updateTask);
            return updateTask;
        }

        /// <summary>
        /// A null state starts a new succeeding one. When the state has already failed, the action
        /// is skipped. An exception is recorded so Succeed becomes false, while the task itself
        /// completes normally.
        /// </summary>
        private static DbUpdateState DoUpdateActionAsync(DbUpdateState state, Action<DbUpdateState> action)
        {
            s_logger.Info("DoUpdateActionAsync");
            if(state == null)
            {
                state = new DbUpdateState { Succeed = true };
            }
            if(state.Succeed)
            {
                try
                {
                    action(state);
                }
                catch(Exception ex)
                {
                    s_logger.Error(ex);
                    state.AddException(ex);
                }
            }
            return state;
        }

        /// <summary>
        /// First update task. Creates instance of updateing task.
        /// </summary>
        private static Task<DbUpdateState> CreateInitialTask()
        {
            s_logger.Info("CreateInitialTask");

            // Only the backup file name is stored in the state, for the final report.
            return new Task<DbUpdateState>(() => DoUpdateActionAsync(null, x => x.BackupFilePath = BackupExistingDB()));
        }

        private static void SetUpdateTaskFinishedFlag(ref Task<DbUpdateState> updateTask)
        {
            s_logger.Info("SetUpdateTaskFinishedFlag");
            if(updateTask == null)
            {
                _mre.Set();
                return;
            }

            // The event is set before the outcome is reported, so waiters on DbUpdateWaitHandle
            // are released even if reporting throws.
            updateTask = updateTask.ContinueWith(x =>
            {
                _mre.Set();
                x.Result.Do(t => AfterUpdateFinished(t.Succeed, t.BackupFilePath));
                return x.Result;
            });
        }

        private class DbUpdateState
        {
            private bool _succeed;

            public Exception Exception
            {
                get
                {
                    // Null for none, the single exception for one, and an AggregateException for
                    // several.
                    switch(_exceptions.Count)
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
                // Setting true does not clear failures: any recorded exception keeps this false.
                get { return _succeed && _exceptions.Count == 0; }
                set { _succeed = value; }
            }

            public string BackupFilePath
            {
                get; set;
            }

            private readonly System.Collections.Generic.List<Exception> _exceptions = new System.Collections.Generic.List<Exception>();
            internal void AddException(Exception ex)
            {
                s_logger.Error(ex);
                _exceptions.Add(ex);
            }
        }

        private static void CreateUpdateContentTask(ref Task<DbUpdateState> updateTask, ref Task<DbUpdateState> taskToStart)
        {
            s_logger.Info("CreateUpdateContentTask");
            Action upgradeContentDb = () =>
            {
                // The content-update file gets the same EnsureVersion40 call as the main database
                // before its data is applied.
                using(SqlCeEngine sqlCeEngine = new SqlCeEngine(DefaultConfiguration.GetConnectionString(DbLookupDataUpdater.UpdateFileName)))
                {
                    sqlCeEngine.EnsureVersion40(DbLookupDataUpdater.UpdateFileName);
                }
            };
            // When no migration was needed no chain exists yet, so the backup task becomes both
            // the first task and the current last one.
            if(updateTask == null)
            {
                taskToStart = CreateInitialTask();
                updateTask = taskToStart;
            }

            // Upgrading the update file runs before applying its data, and each continuation reads
            // the previous task's Result.
            updateTask = updateTask
                .ContinueWith(x => UpgradeDbContentDB(x, upgradeContentDb))
                .ContinueWith(x => UpdateDbContent(x));
        }

        private static DbUpdateState UpdateDbContent(Task<DbUpdateState> x)
        {
            s_logger.Info("UpdateDbContent");
            x.Result.Do(t =>
              {
                  if(t.Succeed)
                  {
                      try
                      {
                          // Applies lookup data only when the backup, migration and file upgrade
                          // steps all left the state succeeding.
                          new DbLookupDataUpdater().Update();
                          t.Succeed = true;
                      }
                      catch(Exception ex)
                      {
                          s_logger.Error(ex);
                          t.AddException(ex);
                      }
                  }
              });
            return x.Result;
        }
        private static DbUpdateState UpgradeDbContentDB(Task<DbUpdateState> x, Action upgradeContentDb)
        {
            s_logger.Info("UpgradeDbContentDB");
            x.Result.Do(t =>
                        {
                            if(t.Succeed)
                            {
                                try
                                {
                                    // Skipped after any earlier failure; an error here is
                                    // recorded, so UpdateDbContent is skipped too.
                                    upgradeContentDb();
                                    t.Succeed = true;
                                }
                                catch(Exception ex)
                                {
                                    s_logger.Error(ex);
                                    t.AddException(ex);
                                }
                            }
                        });
            return x.Result;
        }

        private static Action CreateMigrationAction(DbMigration<NetExamDbContext> migrationContext)
        {
            s_logger.Info("CreateMigrationAction");

            return () =>
            {
                try
                {
                    migrationContext.Upgrade();
                }
                catch(Exception ex)
                {
                    s_logger.Error(ex);
                    LocalizableString title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
                    LocalizableString msgContent = LocalizableString.Create("DBUpdate.ContentMigrationFailed", "Ошибка при обновлении структуры базы данных.\nПодробнее: {0}.");
                    msgContent.SetFormatArguments(ex.Message);
                    MessageBoxDelayedNotificationService.PushMessage(title, msgContent);
                    // Rethrowing lets DoUpdateActionAsync record the failure; the queued message
                    // is only for the user.
                    throw;
                }
            };
        }

        /// <summary>
        /// Compares db version and returns if update or migration is required.
        /// </summary>
        private static DbUpdatePendingState CheckIfUpdateIsRequired(DbMigration<NetExamDbContext> migrationContext)
        {
            s_logger.Info("CheckIfUpdateIsRequired");
            // Example: version 5 with 7 available gives MustBeMigrated, 7 with 7 gives
            // NoMigrationNeeded, and 8 with 7 gives DbIsNewer.
            int dbVersion = migrationContext.CurrentDbVersion;
            int validDbVersion = migrationContext.LastAvailableVersion;
            if(dbVersion > validDbVersion)
            {
                MsgWindow.Show(LocalizableString.Create("AppStart.InvalidDbVersion", "База данных приложения имеет неподдерживаемую версию.\nПриложение будет закрыто."), "", MsgWindowType.OK);
                // Shutdown is requested here, and Update returns without touching the event.
                Application.Current.Shutdown();
                return DbUpdatePendingState.DbIsNewer;
            }

            if(dbVersion == validDbVersion)
            {
                return DbUpdatePendingState.NoMigrationNeeded;
            }

            return DbUpdatePendingState.MustBeMigrated;
        }

        private enum DbUpdatePendingState
        {
            NoMigrationNeeded,
            DbIsNewer,
            MustBeMigrated
        }

        

       
        /// <summary>
        /// Tries to open connection to db to invalidate sql file version
        /// </summary>
        private static void EnsureDBFileVersion()
        {
            s_logger.Info("EnsureDBFileVersion");
            try
            {
                string dbPath = ServiceSettings.Current.DBPath;
                using(SqlCeEngine sqlCeEngine = new SqlCeEngine(DefaultConfiguration.GetConnectionString(dbPath)))
                {
                    sqlCeEngine.EnsureVersion40(dbPath);
                }
            }
            catch(Exception ex)
            {
                // Errors inside the try are only logged, so the version-check task completes
                // normally and Update goes on.
                s_logger.Error(ex);
                //succediung even if failed.
            }
        }

        private static string BackupExistingDB()
        {
            s_logger.Info("BackupExistingDB");
            string oldDBPath = ServiceSettings.Current.DBPath;

            // The Backups folder sits beside the database file; a null directory falls back to the
            // constant as its parent.
            string backupsDir = Path.Combine(Path.GetDirectoryName(oldDBPath) ?? DummyFileName, BackupsFolderName);
            if(!Directory.Exists(backupsDir))
            {
                Directory.CreateDirectory(backupsDir);
            }
            // The name is the file name, a timestamp and .bak, with no version; e.g. netexam.sdf
            // becomes netexam.<ddMMyyyy_HHmmss>.bak. Only the name is returned.
            string backupFileName = Path.GetFileNameWithoutExtension(oldDBPath) + "." + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".bak";
            string text = Path.Combine(backupsDir, backupFileName);
            // Throws if the target already exists; the wrapper records that, and every later step
            // is skipped.
            File.Copy(oldDBPath, text);
            return backupFileName;
        }

        #endregion
    }
}
