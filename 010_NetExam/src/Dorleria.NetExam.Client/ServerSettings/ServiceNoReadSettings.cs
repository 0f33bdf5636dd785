/*
 * Service settings rooted at the process's current working directory that assign themselves to the
 * inherited Settings member, with the database file database.sdf there.
 */
using System.IO;
using System;

namespace Dorleria.NetExam.Settings
{
    public class ServiceNoReadSettings : ServiceSettings
    {
        public ServiceNoReadSettings()
        {
            FullSettingsDir = Environment.CurrentDirectory;
            Settings = this;
        }

        public string DBPath
        {
            get { return Path.Combine(FullSettingsDir, "database.sdf"); }
        }

    }
}
