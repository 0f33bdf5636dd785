/*
 * Reads a SQL Server Compact database file's format version from its header and upgrades files
 * older than 4.0, repairing them first if verification fails. EnsureVersion40 calls
 * DetermineVersion and, for a pre-4.0 file, verifies it through the engine. If verification fails,
 * it asks the user on the UI thread whether to repair, and it upgrades only once the file
 * verifies. Dialogs run through InvokeOnMainThread, which blocks the caller until the dispatcher
 * has run them. If repair is declined or fails, the user is told and the application shuts down
 * instead of upgrading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Dorleria.NetExam.Common;
using Dorleria.Toolkit.WPF.Localization;
using System.Data.SqlServerCe;
using System.Threading;
using Application = System.Windows.Application;

namespace Dorleria.NetExam.DB
{
    public static class SqlCeUpgrade
    {
        /// <summary>
        /// Values rise with format age, so EnsureVersion40 can use a plain less-than comparison to
        /// find files older than 4.0.
        /// </summary>
        public enum SQLCEVersion
        {
            SQLCE20 = 0,
            SQLCE30 = 1,
            SQLCE35 = 2,
            SQLCE40 = 3
        }

        private static Dispatcher AppDispatcher => Application.Current.Dispatcher;

        /// <summary>
        /// Shared title for both the restore prompt and the failure dialog.
        /// </summary>
        private static readonly LocalizableString _corruptedDBLocalizableString = new LocalizableString() { DefaultValue = "Ошибка БД", ResourceID = "DB.DBFailureText" };

        /// <summary>
        /// Performs a check to determine the version of the SQL CE database and 
        /// optionally uprgrades it if necessary.
        /// </summary>
        /// <param name="engine">SqlCeEngineObject</param>
        /// <param name="filename">Filename of database to check/upgrade</param>
        public static void EnsureVersion40(SqlCeEngine engine, string filename)
        {
            var sqlCEVersion = DetermineVersion(filename);

            // 2.0 files are rejected here, before any engine call.
            if (sqlCEVersion == SQLCEVersion.SQLCE20)
                throw new ApplicationException("Unable to upgrade from 2.0 to 4.0");
            if (sqlCEVersion < SQLCEVersion.SQLCE40)
            {
                // RestoreDb is reached only when Verify fails, so a file that verifies or is
                // repaired successfully goes on to Upgrade.
                if (!engine.Verify() && !RestoreDb(engine))
                {
                    OnCouldNotRestoreDb();
                    return; // OnCouldNotRestoreDb should terminate Application.
                }

                engine.Upgrade();
            }
        }

        private static bool RestoreDb(SqlCeEngine engine)
        {
            // Captured by the lambda, written on the UI thread, and read only after
            // InvokeOnMainThread returns.
            bool doRestoration = false;
            InvokeOnMainThread(
                () =>
                {
                    var startText = new LocalizableString() { DefaultValue = "Файл базы данных поврежден. Программа собирается запустить автоматическую процедуру восстановления. Продолжить?", ResourceID = "DB.RestorePrompt" };

                    // Only a result equal to true sets the flag; any other result leaves
                    // restoration off.
                    doRestoration = MsgWindow.Show(startText, _corruptedDBLocalizableString, MsgWindowType.YesNo) == true;
                }
            );

            if (doRestoration)
            {
                // After recovering as many rows as possible, Verify runs again, so a repair that
                // still leaves a bad file makes this return false.
                engine.Repair(null, RepairOption.RecoverAllPossibleRows);
                return engine.Verify();
            }

            return false;
        }

        private static void OnCouldNotRestoreDb()
        {
            // The message and Shutdown are passed as separate actions, so Shutdown runs on the UI
            // thread right after the dialog closes.
            InvokeOnMainThread(
                () =>
                {
                    var startText = new LocalizableString() { DefaultValue = "Файл базы данных поврежден. Приложение будет закрыто.", ResourceID = "DB.RestoreFailed" };
                    MsgWindow.Show(startText, _corruptedDBLocalizableString, MsgWindowType.Ok);
                },
                Application.Current.Shutdown
            );
        }

        /// <summary>
        /// Wrapper for DB restoring operations, that executes them on Main Thread, whlie waiting.
        /// </summary>
        /// <param name="actions">Actions to execute on main thread.</param>
        private static void InvokeOnMainThread(params Action[] actions)
        {
            ManualResetEventSlim waitHandler;
            // With no actions, nothing is dispatched and the call returns at once.
            if (actions.Any())
            {
                waitHandler = new ManualResetEventSlim(false);
                AppDispatcher.Invoke(() => { try
                {
                    foreach (var action in actions) action();
                }
                finally
                {
                    // Set in finally so that the waiting thread is released even when an action
                    // throws.
                    waitHandler.Set();
                } });

                waitHandler.Wait();
            }
        }

        public static SQLCEVersion DetermineVersion(string filename)
        {
            var versionHash = new Dictionary<int, SQLCEVersion>()
            {
                {0x73616261, SQLCEVersion.SQLCE20},
                {0x2DD714, SQLCEVersion.SQLCE30},
                {0x357B9D, SQLCEVersion.SQLCE35},
                {0x357DD9, SQLCEVersion.SQLCE35},
                {0x3D0900, SQLCEVersion.SQLCE40}
            };
            
            int versionValue;
            // FileMode.Open requires an existing file, and the stream is closed before the table
            // lookup.
            using (var fs = new FileStream(filename, FileMode.Open))
            {
                // The version is the 4-byte integer at offset 16, which BinaryReader reads as
                // little-endian.
                fs.Seek(16, SeekOrigin.Begin);
                using (var binReader = new BinaryReader(fs))
                {
                    versionValue = binReader.ReadInt32();
                }
            }
            //The version number string from 0x10 to 0x13                     
            if (versionHash.ContainsKey(versionValue))
            {
                // Several keys can map to one version; two different values both yield SQLCE35.
                return versionHash[versionValue];
            }
            
            // Any header value not in the table ends here, and EnsureVersion40 then does not touch
            // the engine.
            throw new ApplicationException("Unable to determine database file version");
        }
    }
}
