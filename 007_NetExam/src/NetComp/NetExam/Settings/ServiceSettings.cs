/*
 * Keeps the application's settings as the single row of a SettingsFile table, stored as XML in a
 * folder under the common application data directory. One static instance, built when the type is
 * first used, loads that file if it exists. Each property goes through CurrentRow, which first
 * calls InvalidateSettings so that an empty table gets a default row that is written to disk at
 * once. Setters change only memory, and SaveSettings must be called to persist them. The
 * BackupPath getter is the exception: it may save the file and create the folder.
 */
namespace NetExam.Settings
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public class ServiceSettings
    {
        private bool _settingsMigrated = false;
        private const string SETTINGS_FILE_NAME = "NetExamSettings.stts";
        /// <summary>
        /// This must stay above _settings, because the constructor reads into this table and a null
        /// field there would throw. _defaultBackupPath comes after _settings, so it is still null
        /// while the constructor runs.
        /// </summary>
        private static readonly SettingsFile _settingsFile = new SettingsFile();
        private static readonly ServiceSettings _settings = new ServiceSettings();
        private static readonly string _defaultBackupPath =
            Path.Combine( FullSettingsDir, "Backup" );

        public static ServiceSettings Current
        {
            get
            {
                return _settings;
            }
        }

        public static string FullSettingsDir
        {
            get
            {
                // The last folder is the name of the directory holding the running assembly, so
                // copies installed in different directories keep separate settings. For example,
                // an assembly in C:\Apps\NetExam gives a settings folder ending in
                // NetComp\NetExam.
                return Path.Combine(
                    Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ),
                    "Example Vendor", "NetComp", Path.GetFileName( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ) ) );
            }
        }

        private static string FullPathFile
        {
            get
            {
                return Path.Combine( FullSettingsDir, SETTINGS_FILE_NAME );
            }
        }

        public static void InvalidateSettings()
        {
            if ( _settingsFile.Settings.Any() == false )
            {
                // Default row: port 5555, the three database files in the settings folder, backup
                // off, 0 backup days, and LastBackup at DateTime.MinValue.
                _settingsFile.Settings.AddSettingsRow(
                    5555,
                    FullSettingsDir + "\\database.sqlite3",
                    _defaultBackupPath,
                    false,
                    0, DateTime.MinValue,
                    FullSettingsDir + "\\UserTheoryDB.sqlite3",
                    FullSettingsDir + "\\Tickets.sqlite3" );

                _settingsFile.WriteXml( FullPathFile );
            }
        }

        private SettingsFile.SettingsRow CurrentRow
        {
            get
            {
                // Running this on every access means row 0 always exists, even when no settings
                // file was present.
                InvalidateSettings();

                return _settingsFile.Settings[ 0 ];
            }
        }

        private ServiceSettings()
        {
            ReadSettings();
        }

        public int Port
        {
            get
            {
                return CurrentRow.Port;
            }
            set
            {
                CurrentRow.Port = value;
            }
        }

        public string DBPath
        {
            get
            {
                // GetFullPath resolves a relative stored path against the current working
                // directory.
                return Path.GetFullPath( CurrentRow.DBPath );
            }
            set
            {
                CurrentRow.DBPath = value;
            }
        }

        public string DBUserTheoryPath
        {
            get
            {
                return Path.GetFullPath( CurrentRow.DBUserTheoryPath );
            }
            set
            {
                CurrentRow.DBUserTheoryPath = value;
            }
        }

        public string DBTicketsPath
        {
            get
            {
                return Path.GetFullPath( CurrentRow.DBTicketsPath );
            }
            set
            {
                CurrentRow.DBTicketsPath = value;
            }
        }

        public bool BackupActive
        {
            get
            {
                // Any exception while reading the column gives false rather than reaching the
                // caller.
                try
                {
                    return CurrentRow.BackupActive;
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                CurrentRow.BackupActive = value;
            }
        }

        public string BackupPath
        {
            get
            {
                // An empty stored path is replaced with the default and saved at once, unlike the
                // setter.
                if ( String.IsNullOrEmpty( CurrentRow.BackupPath ) )
                {
                    CurrentRow.BackupPath = _defaultBackupPath;
                    SaveSettings();
                }

                // The folder is created if missing, so callers always get a directory that exists.
                if ( Directory.Exists( CurrentRow.BackupPath ) == false )
                {
                    Directory.CreateDirectory( CurrentRow.BackupPath );
                }

                return CurrentRow.BackupPath;
            }
            set
            {
                CurrentRow.BackupPath = value;
            }
        }

        public int BackupDays
        {
            get
            {
                try
                {
                    return CurrentRow.BackupDays;
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                CurrentRow.BackupDays = value;
            }
        }

        public void SaveSettings()
        {
            _settingsFile.WriteXml( FullPathFile );
        }

        public DateTime LastBackup
        {
            get
            {
                try
                {
                    // DateTime.MinValue on failure matches the value in the default row.
                    return CurrentRow.LastBackup;
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
            set
            {
                CurrentRow.LastBackup = value;
            }
        }

        private void ReadSettings()
        {
            // With no file the table stays empty, and the first property access creates and writes
            // the default row.
            if ( File.Exists( FullPathFile ) )
            {
                _settingsFile.ReadXml( FullPathFile );
            }
        }
    }
}
