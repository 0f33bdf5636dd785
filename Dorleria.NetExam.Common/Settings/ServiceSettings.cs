/*
 * Keeps the server's settings in a single-row DataTable saved as XML in a ProgramData folder, and
 * builds the paths to the settings file and both databases in that folder. The row is loaded on
 * first access: it is read from the file if the file exists, otherwise created from the column
 * defaults and written at once. Setters only change the row in memory, so SaveSettings must be
 * called to persist them. Each new instance replaces Current.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Dorleria.NetExam.Common;

namespace Dorleria.NetExam.Settings
{
    public class ServiceSettings : IServiceSettings
    {
        private const string SettingsFileName = "NetExamSettings.stts";
        private const string BackupFolderName = "Backups";
        private static ServiceSettings s_current;
        /// <summary>
        /// Column types come from the defaults set in the constructor; ReadXml fills this table
        /// through its DataSet.
        /// </summary>
        private readonly DataTable _table = new DataSet("SettingsFile").Tables.Add("Settings");
        private string _officialDbName = "officialDb.db";
        private string _userDbName = "database.sqlite3";

        public ServiceSettings()
        {
            // A new row takes these defaults, for example Port 5555 and LastBackup
            // DateTime.MinValue.
            Column("Port", 5555);
            Column("BackupPath", string.Empty);
            Column("BackupActive", false);
            Column("BackupDays", 0);
            Column("LastBackup", DateTime.MinValue);
            Column("NetServerAddress", string.Empty);
            s_current = this;
        }

        /// <summary>The settings of this process (the last made, e.g. by the container).</summary>
        public static ServiceSettings Current => s_current ??= new ServiceSettings();

        /// <summary>
        /// Virtual, so a subclass can move the settings folder; the settings file and both database
        /// paths are built from it.
        /// </summary>
        public virtual string FullSettingsDir => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Contoso Labs",
            CommonConfiguration.ProgramDataDirectory, "Сервер");

        private string FullPathFile => Path.Combine(FullSettingsDir, SettingsFileName);

        public string DBPath => Path.Combine(FullSettingsDir, _userDbName);

        public string OfficialDBPath => Path.Combine(FullSettingsDir, _officialDbName);

        public int Port { get => Get<int>("Port"); set => Row["Port"] = value; }

        public string ServiceRootPath => $"net.tcp://{Environment.MachineName}:{Port}/";

        /// <summary>The central server's address (net mode), e.g. http://host:port.</summary>
        public string NetServerAddress { get => Get<string>("NetServerAddress"); set => Row["NetServerAddress"] = value; }

        public bool BackupActive { get => Get<bool>("BackupActive"); set => Row["BackupActive"] = value; }

        public string BackupPath
        {
            // A blank or whitespace stored path falls back to a Backups folder inside the settings
            // folder. The stored value itself stays blank.
            get => string.IsNullOrWhiteSpace(Get<string>("BackupPath")) ? Path.Combine(FullSettingsDir, BackupFolderName) : Get<string>("BackupPath");
            set => Row["BackupPath"] = value;
        }

        public int BackupDays { get => Get<int>("BackupDays"); set => Row["BackupDays"] = value; }

        public DateTime LastBackup { get => Get<DateTime>("LastBackup"); set => Row["LastBackup"] = value; }

        /// <summary>The kinds of test (as the older Database.TestCategoriesTitles).</summary>
        public IList<string> TestKindList { get; } = new List<string> { "Типовые тесты", "Мои тесты", "Официальные билеты" };

        /// <summary>
        /// Changes only the file names; DBPath and OfficialDBPath reflect them on their next read.
        /// </summary>
        public void Initialization(string officialDbName, string userDbName)
        {
            _officialDbName = officialDbName;
            _userDbName = userDbName;
        }

        public void SaveSettings()
        {
            Directory.CreateDirectory(FullSettingsDir);
            _table.DataSet.WriteXml(FullPathFile);
        }

        private DataRow Row
        {
            get
            {
                // The file is read only while the table is empty, so later reads use the in-memory
                // row and do not see changes made to the file afterwards.
                if (_table.Rows.Count == 0 && File.Exists(FullPathFile))
                    _table.DataSet.ReadXml(FullPathFile);
                if (_table.Rows.Count == 0)
                {
                    _table.Rows.Add(_table.NewRow());
                    SaveSettings();
                }
                return _table.Rows[0];
            }
        }

        /// <summary>
        /// A stored value that is not of type T, such as DBNull, yields default(T): 0 for int, null
        /// for string.
        /// </summary>
        private T Get<T>(string name) => Row[name] is T value ? value : default;

        /// <summary>
        /// The column type is taken from the default's runtime type, so the default passed here
        /// must not be null.
        /// </summary>
        private void Column(string name, object defaultValue) =>
            _table.Columns.Add(name, defaultValue.GetType()).DefaultValue = defaultValue;
    }
}
