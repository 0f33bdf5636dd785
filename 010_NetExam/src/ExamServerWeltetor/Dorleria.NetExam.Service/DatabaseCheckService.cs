/*
 * Checks at startup that the user and official SQLite database files exist in the settings
 * directory, and recovers a missing user database by moving another file into its place.
 * InvalidateDbFile takes a file named content.sqlite3 as the source of that move, and if either
 * database is still absent it shows a warning and ends the process. CheckDbFileExistence takes the
 * updater's pending update file as the source instead, and reports failure through its return
 * value. It turns access errors, missing-file errors and any other error into localized warnings.
 * Both methods build paths from the settings directory and each database service's DBName.
 */
using System;
using System.IO;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Migrations;
using Dorleria.NetExam.Settings;
using Dorleria.Toolkit.Localization;
using NLog;


namespace Dorleria.NetExam.Service
{
    public class DatabaseCheckService : IDatabaseCheckService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        protected readonly IMsgWindowService _msgWindowService;
        protected readonly ILocalizationService _localizationService;
        private readonly IOfficialDbService _officialDbService;
        private readonly IServiceSettings _serviceSettings;
        private readonly IUserDbService _userDbService;


        public DatabaseCheckService(IMsgWindowService msgWindowService, ILocalizationService localizationService,
            IOfficialDbService officialDbService, IServiceSettings serviceSettings, IUserDbService userDbService)
        {
            _msgWindowService = msgWindowService;
            _localizationService = localizationService;
            _officialDbService = officialDbService;
            _serviceSettings = serviceSettings;
            _userDbService = userDbService;
        }


        public virtual void InvalidateDbFile()
        {
            Logger.Debug("InvalidateDbFile");

            // content.sqlite3 is only used as a fallback source; it is read only when the user
            // database file is absent.
            var pathToOldFile = Path.Combine(_serviceSettings.FullSettingsDir, "content.sqlite3");
            var pathToNewFile = Path.Combine(_serviceSettings.FullSettingsDir, _userDbService.DBName);

            // An existing user database is left as it is, and content.sqlite3 is then ignored even
            // if it is present.
            if (!File.Exists(pathToNewFile))
            {
                var isMoved = false;

                if (File.Exists(pathToOldFile))
                {
                    File.Move(pathToOldFile, pathToNewFile);

                    isMoved = true;
                }

                // isMoved stays false only when neither the user database nor content.sqlite3
                // existed.
                if (!isMoved)
                {
                    _msgWindowService.Show(_localizationService.GetValueOrDefault("Common.DBIsNotFound", "База данных не найдена."), "", MsgWindowType.MsgWarning);
                    // Exit code 0 ends the process right after the warning, so callers never get
                    // control back in this case.
                    Environment.Exit(0);
                }
            }

            // The official database is checked whatever happened to the user database above, and
            // its absence is equally fatal.
            var officialDbName = Path.Combine(_serviceSettings.FullSettingsDir, _officialDbService.DBName);
            if (!File.Exists(officialDbName))
            {
                _msgWindowService.Show(_localizationService.GetValueOrDefault("Common.DBIsNotFound", "База данных не найдена."), "", MsgWindowType.MsgWarning);
                Environment.Exit(0);
            }
        }


        public virtual bool CheckDbFileExistence()
        {
            Logger.Debug("CheckDbFileExistence");

            try
            {
                var dbFilePath = Path.Combine(_serviceSettings.FullSettingsDir, _userDbService.DBName);

                if (!File.Exists(dbFilePath))
                {
                    // With no user database and no update file, there is nothing to recover from.
                    if (!DbLookupDataUpdater.UpdateExists)
                    {
                        // Thrown on purpose so that the FileNotFoundException handler below shows
                        // the not-found warning and returns false.
                        throw new FileNotFoundException("", dbFilePath);
                    }

                    File.Move(DbLookupDataUpdater.UpdateFileName, dbFilePath);
                }

                // Setting FileAttributes.Normal clears attributes such as read-only on the
                // database file. A permission failure here goes to the UnauthorizedAccessException
                // branch.
                File.SetAttributes(dbFilePath, FileAttributes.Normal);
            }
            catch (UnauthorizedAccessException uae)
            {
                Logger.Error(uae);

                var msg = _localizationService.GetValueOrDefault("Database.NoAccess", "Нет доступа к файлу базы данных");

                _msgWindowService.Show(msg, "", MsgWindowType.MsgWarning);

                return false;
            }
            catch (FileNotFoundException ex)
            {
                Logger.Error(ex);

                var msg = _localizationService.GetValueOrDefault("Common.DBIsNotFound", "База данных не найдена.");

                _msgWindowService.Show(msg, "", MsgWindowType.MsgWarning);

                return false;
            }
            catch (Exception ex)
            {
                // Any other failure of the move or of setting attributes ends up here. The general
                // warning is shown and the method returns false rather than rethrowing.
                Logger.Error(ex);

                var msg = _localizationService.GetValueOrDefault("Database.Exception", "Ошибка при работе с базой данных");

                _msgWindowService.Show(msg, "", MsgWindowType.MsgWarning);

                return false;
            }

            // True means the user database file is now at its expected path with its attributes
            // reset.
            return true;
        }
    }
}
