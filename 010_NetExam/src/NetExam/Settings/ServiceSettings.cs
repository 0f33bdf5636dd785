/*
 * Keeps one row of server settings (port, database path and backup options) in an XML settings
 * file under the machine-wide application data folder, shared through the single static instance
 * exposed by Current. The static constructor builds the paths, creates the row store and then
 * builds that instance, whose constructor loads the file if it exists. Every property goes through
 * CurrentRow, which creates and saves a default row when the store is empty. Property setters only
 * change memory, so callers must call SaveSettings to persist them, while a few getters save on
 * their own when they fill in defaults.
 */
using System;
using System.IO;
using System.Linq;
using NetExam.DB;

namespace NetExam.Settings
{
    public class ServiceSettings
    {
        /// <summary>
        /// The order matters: the paths and _settingsFile must exist before the instance is built,
        /// because its constructor reads FullPathFile into _settingsFile.
        /// </summary>
        static ServiceSettings()
        {
            _fullSettingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Software", "NetExam", AppDataProductFolder);
            _settingsFilePath = Path.Combine(FullSettingsDir, SettingsFileName);
            _settingsFile = new SettingsFile();
            _settings = new ServiceSettings();
        }

        public static ServiceSettings Current => _settings;
        public static string FullPathFile => _settingsFilePath;
        public static string FullSettingsDir => _fullSettingsDir;

        private const string AppDataProductFolder = "Network examination. Dangerous cargoes. Server";
        private const string BackupFolderName = @"Backups";
        private const string SettingsFileName = "NetExamSettings.stts";
        private static readonly string _settingsFilePath;
        private static SettingsFile _settingsFile;
        private static readonly string _fullSettingsDir;
        private static ServiceSettings _settings;

        /// <summary>
        /// Only the first row is used; with no rows, a default row is added (port 5555,
        /// database.sqlite3 in the settings folder, the Backups subfolder, backups off, 0 days,
        /// last backup DateTime.MinValue, empty last field) and written to disk at once.
        /// </summary>
        private SettingsFile.SettingsRow CurrentRow
        {
            get
            {
                if (_settingsFile.Settings.Count() == 0)
                {
                    SettingsFile.SettingsRow row = _settingsFile.Settings.AddSettingsRow(5555, FullSettingsDir + "\\database.sqlite3", GetInitialBackupDirectory(), false, 0, DateTime.MinValue, string.Empty);
                    SaveSettings();
                    return row;
                }
                
                return _settingsFile.Settings[0];
            }
        }

        private ServiceSettings()
        {
            ReadSettings();
        }

        public int Port
        {
            set => CurrentRow.Port = value;
            get => CurrentRow.Port;
        }

        public string DBPath
        {
            set => CurrentRow.DBPath = value;
            get => Path.GetFullPath(CurrentRow.DBPath);
        }


        public string SQLiteDBPath => Path.GetFullPath(Database.GetSQLiteDatabasePath(CurrentRow.DBPath));
        /// <summary>
        /// Only writes the file when the path actually changes; the comparison ignores case, so a
        /// path differing only in letter case is left alone.
        /// </summary>
        public void MigrateDBPathToSQLite()
        {
            var sqlitePath = Database.GetSQLiteDatabasePath(CurrentRow.DBPath);
            if (string.Equals(CurrentRow.DBPath, sqlitePath, StringComparison.OrdinalIgnoreCase))
                return;

            CurrentRow.DBPath = sqlitePath;
            SaveSettings();
        }

        /// <summary>
        /// Reading the column can throw for a row without a stored value; such reads count as
        /// inactive.
        /// </summary>
        public bool BackupActive
        {
            set => CurrentRow.BackupActive = value;
            get
            {
                bool result = false;
                try { result = CurrentRow.BackupActive; }
                catch { result = false; }
                return result;
            }
        }

        public string BackupPath
        {
            set => CurrentRow.BackupPath = value;
            get => NormalizeBackupPath(CurrentRow.BackupPath);
        }

        /// <summary>
        /// A failing read yields 0 days.
        /// </summary>
        public int BackupDays
        {
            set => CurrentRow.BackupDays = value;
            get
            {
                try { return CurrentRow.BackupDays; }
                catch { return 0; }
            }
        }

        /// <summary>
        /// Creates the settings folder first so WriteXml has a directory to write into.
        /// </summary>
        public void SaveSettings()
        {
            if (!Directory.Exists(FullSettingsDir))
                Directory.CreateDirectory(FullSettingsDir);
            
            _settingsFile.WriteXml(FullPathFile);
        }

        public DateTime LastBackup
        {
            set => CurrentRow.LastBackup = value;
            get
            {
                try { return CurrentRow.LastBackup; }
                catch
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// With no file on disk, the store stays empty and the next CurrentRow access writes the
        /// defaults.
        /// </summary>
        public void ReadSettings()
        {
            if (File.Exists(FullPathFile))
                _settingsFile.ReadXml(FullPathFile);
        }

        private string GetInitialBackupDirectory()
        {
            return Path.Combine(FullSettingsDir, BackupFolderName);
        }

        /// <summary>
        /// A null, empty or whitespace path is replaced by the default Backups folder, which is
        /// also stored and saved, so the getter can write to disk.
        /// </summary>
        private string NormalizeBackupPath(string source)
        {
            if (!string.IsNullOrWhiteSpace(source))
                return source;

            return InitializeBackupDirectory();
        }

        private string InitializeBackupDirectory()
        {
            string path = GetInitialBackupDirectory();
            CurrentRow.BackupPath = path;
            SaveSettings();
            return path;
        }
    }
}
