using System;

namespace Dorleria.NetExam.Settings
{
    public interface IServiceSettings
    {
        /// <summary>The folder of the settings file and of the databases.</summary>
        string FullSettingsDir { get; }

        /// <summary>The user database file.</summary>
        string DBPath { get; }

        /// <summary>Port of the exam service that the client PCs call.</summary>
        int Port { get; set; }

        /// <summary>Address the exam service listens on (without the service name).</summary>
        string ServiceRootPath { get; }

        bool BackupActive { get; set; }

        string BackupPath { get; set; }

        int BackupDays { get; set; }

        DateTime LastBackup { get; set; }

        void SaveSettings();

        /// <summary>Sets the file names of the content database and of the user database.</summary>
        void Initialization(string officialDbName, string userDbName);
    }
}
